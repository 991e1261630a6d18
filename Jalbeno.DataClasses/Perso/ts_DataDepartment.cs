using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Formulas;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;

namespace Jalbeno.DataClasses.Perso
{
    /// <summary>
    /// A department, e.g. an orchestra, with its work areas (instrument groups). Its data belongs to its owner
    /// group, on which permissions are given.
    /// </summary>
    public partial class ts_DataDepartment : ts_DataClass
    {
        public int DepartmentId { get; set; }
        public string Name { get; set; }
        public int OwnerGroupId { get; set; }

        /// <summary>
        /// An inactive department is left out of the department lists unless they ask for it.
        /// </summary>
        public bool IsInactive { get; set; }

        public ts_DataOwnerGroup OwnerGroup => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataOwnerGroup_C, ts_DataOwnerGroup>(OwnerGroupId);

        /// <summary>
        /// The work areas of the department.
        /// </summary>
        public List<ts_DataWorkArea> Arbeitsbereiche => DataMapping.Load<ts_DataWorkArea>(ts_evt.aktConnection, "departmentid = @p0", DepartmentId);

        /// <summary>
        /// The department's formula configurations.
        /// </summary>
        public IList<IFormulaConfiguration> FormulaConfigurations => LoadFormulaConfigurations(false);

        /// <summary>
        /// The formula configurations for the web client, or null when the department has none of its own.
        /// </summary>
        public IList<IFormulaConfiguration> WebFormulaConfigurations
        {
            get
            {
                var configurations = LoadFormulaConfigurations(true);
                return configurations.Count == 0 ? null : configurations;
            }
        }

        private IList<IFormulaConfiguration> LoadFormulaConfigurations(bool isWeb)
        {
            return DataMapping.Load<ts_DataFormulaConfiguration>(ts_evt.aktConnection, "departmentid = @p0 AND isweb = @p1", DepartmentId, isWeb)
                .Cast<IFormulaConfiguration>().ToList();
        }

        public ts_PermissionDataEntry PermissionDataEntry { get; set; }

        public int? DutyRosterPrintLayoutId { get; set; }

        /// <summary>
        /// The department's layout of the printed duty roster; null for the default.
        /// </summary>
        public ts_DataDutyRosterPrintLayout DutyRosterPrintLayout =>
            ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataDutyRosterPrintLayout_C, ts_DataDutyRosterPrintLayout>(DutyRosterPrintLayoutId);
    }

    public partial class ts_DataDepartment_C : ts_DataCollection<ts_DataDepartment>
    {
        public ts_DataDepartment_C(TsDBA connection, int departmentId) : base(connection)
        {
            LoadByKey(departmentId);
        }

        /// <summary>
        /// The departments of a module; inactive ones only <paramref name="withInactive"/>.
        /// </summary>
        public ts_DataDepartment_C(TsDBA connection, bool withInactive, ts_Module modul) : base(connection)
        {
            Load("(@p0 OR NOT isinactive) AND ownergroupid IN (SELECT ownergroupid FROM ts_dataownergroup WHERE modul = @p1)", withInactive, modul);
        }
    }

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
}
