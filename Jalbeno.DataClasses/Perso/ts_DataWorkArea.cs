/*
 * Work-area row tied to a department by DepartmentId, plus a collection that loads on
 * construction.
 */
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;

namespace Jalbeno.DataClasses.Perso
{
    /// <summary>
    /// A work area (e.g. an instrument group) of a department.
    /// </summary>
    public partial class ts_DataWorkArea : ts_DataClass
    {
        public int WorkAreaId { get; set; }
        public string Name { get; set; }
        public int Sort { get; set; }
        public int DepartmentId { get; set; }

        /// <summary>
        /// Not stored: each read asks the shared ts_evt.DataCache by DepartmentId, so a changed
        /// DepartmentId shows at once.
        /// </summary>
        public ts_DataDepartment Department => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataDepartment_C, ts_DataDepartment>(DepartmentId);
    }

    public partial class ts_DataWorkArea_C : ts_DataCollection<ts_DataWorkArea>
    {
        public ts_DataWorkArea_C(TsDBA connection) : base(connection)
        {
            Load();
        }
    }
}
