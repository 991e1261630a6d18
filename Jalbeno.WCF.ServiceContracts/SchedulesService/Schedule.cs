using System.Runtime.Serialization;
using Jalbeno.WCF.Common.Contracts.DataContracts;

namespace Jalbeno.WCF.SchedulesService.Contracts.DataContracts
{
    /// <summary>
    /// A plan as a schedule that can be output for the period its permissions allow.
    /// </summary>
    [DataContract]
    public class Schedule
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ScheduleType Type { get; set; }

        [DataMember]
        public SchedulePeriodType SchedulePeriodType { get; set; }

        /// <summary>
        /// How many periods of the period type one output covers.
        /// </summary>
        [DataMember]
        public int SchedulePeriodCount { get; set; }

        [DataMember]
        public bool IsProductionRequired { get; set; }

        [DataMember]
        public Period AvailableOutputPeriod { get; set; }
    }

    [DataContract]
    public enum ScheduleType
    {
        [EnumMember] Default,
        [EnumMember] AirCrewActivityBased,
        [EnumMember] CabinCrewActivityBased,
        [EnumMember] ActivityBased,
        [EnumMember] CompanyActivityBased,
        [EnumMember] GraphTool,
        [EnumMember] GroundForcesActivityBased
    }

    /// <summary>
    /// The unit of a schedule's period; activity-based plans store it in their settings.
    /// </summary>
    [DataContract]
    public enum SchedulePeriodType
    {
        [EnumMember] WeekBased,
        [EnumMember] MonthBased
    }
}
