using Jalbeno.DataClasses.Connection;

namespace Jalbeno.DataClasses.Dispo
{
    /// <summary>
    /// The type of an activity, e.g. rehearsal or performance.
    /// </summary>
    public partial class ts_DataActivityType : ts_DataClass
    {
        public int ActivityTypeId { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
    }

    public partial class ts_DataActivityType_C : ts_DataCollection<ts_DataActivityType>
    {
        public ts_DataActivityType_C(TsDBA connection) : base(connection)
        {
            Load();
        }
    }

    /// <summary>
    /// The state of an activity (Aufführung).
    /// </summary>
    public enum ts_AuffStatus
    {
        Planned = 0,
        Confirmed = 1,
        Canceled = 2
    }

    /// <summary>
    /// A named activity status of one of the states.
    /// </summary>
    public partial class ts_DataActivityStatus : ts_DataClass
    {
        public int ActivityStatusId { get; set; }
        public string Name { get; set; }
        public ts_AuffStatus Status { get; set; }
    }

    public partial class ts_DataActivityStatus_C : ts_DataCollection<ts_DataActivityStatus>
    {
        public ts_DataActivityStatus_C(TsDBA connection) : base(connection)
        {
            Load();
        }
    }

    /// <summary>
    /// How many shifts an activity counts for a department.
    /// </summary>
    public partial class ts_DataActivityDepartmentInformation : ts_DataClass
    {
        public int ActivityDepartmentInformationId { get; set; }
        public int ActivityId { get; set; }
        public int DepartmentId { get; set; }
        public double ShiftCount { get; set; }
    }
}
