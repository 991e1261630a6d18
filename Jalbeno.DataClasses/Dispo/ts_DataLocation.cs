/*
 * Declares a stage where activities take place, with names and a sort order, and a collection that
 * loads one location by its key.
 */
using Jalbeno.DataClasses.Connection;

namespace Jalbeno.DataClasses.Dispo
{
    /// <summary>
    /// A location (stage) where activities take place.
    /// </summary>
    public partial class ts_DataLocation : ts_DataClass
    {
        public int LocationId { get; set; }

        public string Name { get; set; }
        public string ShortName { get; set; }
        public int Sort { get; set; }
    }

    public partial class ts_DataLocation_C : ts_DataCollection<ts_DataLocation>
    {
        public ts_DataLocation_C(TsDBA connection, int locationId) : base(connection)
        {
            LoadByKey(locationId);
        }
    }
}
