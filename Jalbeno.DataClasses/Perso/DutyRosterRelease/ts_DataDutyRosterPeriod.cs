using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;
using Jalbeno.Framework.Tools;

namespace Jalbeno.DataClasses.Perso.DutyRosterRelease
{
    /// <summary>
    /// A period of a department's duty roster and its release status.
    /// </summary>
    public partial class ts_DataDutyRosterPeriod : ts_DataClass, ts_IDataChangeTimes
    {
        public int DutyRosterPeriodId { get; set; }

        public int DepartmentId { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public int DutyRosterPeriodStatusId { get; set; }

        public Zeitraum Period => new Zeitraum(Start, End);

        public ts_DataDepartment Department => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataDepartment_C, ts_DataDepartment>(DepartmentId);

        public ts_DataDutyRosterPeriodStatus Status
        {
            get => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataDutyRosterPeriodStatus_C, ts_DataDutyRosterPeriodStatus>(DutyRosterPeriodStatusId);
            set => DutyRosterPeriodStatusId = value.DutyRosterPeriodStatusId;
        }

        /// <summary>
        /// The period's status document is an attachment that the period refers to itself.
        /// </summary>
        public int? AttachmentId { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }
    }

    public partial class ts_DataDutyRosterPeriod_C : ts_DataCollection<ts_DataDutyRosterPeriod>
    {
        /// <summary>
        /// The periods of the departments.
        /// </summary>
        public ts_DataDutyRosterPeriod_C(TsDBA connection, IEnumerable<ts_DataDepartment> departments) : base(connection)
        {
            Load("departmentid = ANY(@p0)", departments.Select(d => d.DepartmentId).ToArray());
        }
    }

    /// <summary>
    /// A status of a duty roster period; in a released one the duty roster is published.
    /// </summary>
    public partial class ts_DataDutyRosterPeriodStatus : ts_DataClass
    {
        public int DutyRosterPeriodStatusId { get; set; }
        public string Name { get; set; }
        public bool IsReleasedStatus { get; set; }
    }

    public partial class ts_DataDutyRosterPeriodStatus_C : ts_DataCollection<ts_DataDutyRosterPeriodStatus>
    {
        public ts_DataDutyRosterPeriodStatus_C(TsDBA connection) : base(connection)
        {
            Load();
        }
    }
}
