using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace Jalbeno.WCF.DutyRosterService.Contracts.DataContracts
{
    /// <summary>
    /// A department with a released duty roster: the end of its last released period, and whether it is printed
    /// by month or by week.
    /// </summary>
    [DataContract]
    public class Department
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime LastReleasedWeek { get; set; }

        [DataMember]
        public DutyRosterPrintPeriod PrintPeriod { get; set; }
    }

    [DataContract]
    public enum DutyRosterPrintPeriod
    {
        [EnumMember] Week,
        [EnumMember] Month
    }

    /// <summary>
    /// A contract's duty roster entry of a day with its shifts; without DutyRosterEntryId a day without one.
    /// </summary>
    [DataContract]
    public class DutyRosterEntryDTO
    {
        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public int? DutyRosterEntryId { get; set; }

        [DataMember]
        public int? ContractId { get; set; }

        [DataMember]
        public ShiftEntryDTO[] ShiftEntries { get; set; }

        [DataMember]
        public bool IsEditable { get; set; }

        /// <summary>
        /// The status of the duty roster period of the day.
        /// </summary>
        [DataMember]
        public string StatusName { get; set; }

        [DataMember]
        public int OtherWorkingMinutes { get; set; }

        [DataMember]
        public int RegularWorkingMinutes { get; set; }

        [DataMember]
        public ValidationInfoDTO[] ValidationInfos { get; set; }

        [DataMember]
        public string Note { get; set; }
    }

    /// <summary>
    /// A shift of a duty roster entry. ShiftEntryKey: "WS{entry}-{index}" for a work shift, "CS{cast}_..." for
    /// casts, "Date{yyyy-MM-dd}" for a new one on a day without shifts.
    /// </summary>
    [DataContract]
    public class ShiftEntryDTO
    {
        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public string ShiftEntryKey { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        /// <summary>
        /// At or before Start's time of day: on the next day.
        /// </summary>
        [DataMember]
        public DateTime? End { get; set; }

        [DataMember]
        public int? ContractId { get; set; }

        [DataMember]
        public bool IsEditable { get; set; }

        [DataMember]
        public string Note { get; set; }

        [DataMember]
        public int WorkingMinutes { get; set; }

        [DataMember]
        public Color? BackColor { get; set; }

        [DataMember]
        public Color? ForeColor { get; set; }

        [DataMember]
        public Color? NoteBackColor { get; set; }

        [DataMember]
        public Color? NoteForeColor { get; set; }

        [DataMember]
        public string ShiftTypeName { get; set; }

        [DataMember]
        public int? ShiftTypeId { get; set; }

        [DataMember]
        public string ActivityCastInformation { get; set; }

        [DataMember]
        public ValidationInfoDTO[] ValidationInfos { get; set; }
    }

    [DataContract]
    public class ValidationInfoDTO
    {
        public ValidationInfoDTO(string text)
        {
            Text = text;
        }

        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public byte Priority { get; set; }
    }

    [DataContract]
    public class CreateDutyRosterPrintParameter
    {
        [DataMember]
        public int DepartmentId { get; set; }

        [DataMember]
        public DateTime PeriodStart { get; set; }

        /// <summary>
        /// In weeks.
        /// </summary>
        [DataMember]
        public int PeriodLength { get; set; }

        [DataMember]
        public bool PrintTableHeaderOnEachPage { get; set; }
    }

    [DataContract]
    public class SetDutyRosterPeriodStatusParameter
    {
        [DataMember]
        public int DepartmentId { get; set; }

        [DataMember]
        public int PeriodStatusId { get; set; }

        /// <summary>
        /// The first day of the week whose status is set.
        /// </summary>
        [DataMember]
        public DateTime PeriodStart { get; set; }
    }
}
