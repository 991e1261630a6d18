using Jalbeno.DataClasses.Global;

namespace Jalbeno.DataClasses.Perso
{
    /// <summary>
    /// Whose duty roster entries the users with a permission on a department enter: none through this way, the
    /// persons their own, or all.
    /// </summary>
    public enum ts_PermissionDataEntry
    {
        None = 0,
        OwnData = 1,
        AllData = 2
    }

    public partial class ts_DataDepartment
    {
        public ts_PermissionDataEntry PermissionDataEntry { get; set; }

        public int? DutyRosterPrintLayoutId { get; set; }

        /// <summary>
        /// The department's layout of the printed duty roster; null for the default.
        /// </summary>
        public ts_DataDutyRosterPrintLayout DutyRosterPrintLayout =>
            ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataDutyRosterPrintLayout_C, ts_DataDutyRosterPrintLayout>(DutyRosterPrintLayoutId);
    }
}
