/*
 * Declares a resource object with an optional resource id, and a collection that loads one object
 * by its key.
 */
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;

namespace Jalbeno.DataClasses.Dispo
{
    public partial class ts_DataResourceObject : ts_DataClass
    {
        public int ResourceObjectId { get; set; }

        public int? ResourceId { get; set; }

        /// <summary>
        /// Looked up in the shared cache on each read; it is get-only, so it maps to no column.
        /// </summary>
        public ts_DataResource Resource => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataResource_C, ts_DataResource>(ResourceId);
    }

    public partial class ts_DataResourceObject_C : ts_DataCollection<ts_DataResourceObject>
    {
        public ts_DataResourceObject_C(TsDBA connection, int resourceObjectId) : base(connection)
        {
            LoadByKey(resourceObjectId);
        }
    }
}
