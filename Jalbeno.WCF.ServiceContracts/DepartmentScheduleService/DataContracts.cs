/*
 * Declares the data contracts that carry a department's schedule and the records around it.
 * DepartmentScheduleData is the root. Contracts lists the contracts, each with its person and work
 * area, and DayColumns groups the columns by day. ScheduledData ties each column and contract pair
 * to a CellData, whose text is split into FormattedText fragments styled by FontFormat and
 * FontInfo. FormulaResults ties each contract and Formula pair to a result. Cast, CastableRole,
 * PersonStatus and the filter, security and print records stand on their own. Colours travel as
 * ARGB ints, and WorkAreaNeeds is keyed by a Tuple of two ints, which compares by value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Jalbeno.WCF.Common.Contracts.DataContracts;

namespace Jalbeno.WCF.DepartmentScheduleService.Contracts.DataContracts
{
    /// <summary>
    /// A department's schedule for a period: its days' columns, its contracts, per column and contract the cell,
    /// and the formula results per contract.
    /// </summary>
    [DataContract]
    public class DepartmentScheduleData
    {
        [DataMember]
        public Period Period { get; set; }

        [DataMember]
        public Department Department { get; set; }

        [DataMember]
        public List<ContractData> Contracts { get; set; }

        [DataMember]
        public List<DayColumnSet> DayColumns { get; set; }

        /// <summary>
        /// The key is a Tuple of a ContractData and a Formula. Tuple compares its items with
        /// Equals, and neither class overrides it, so a lookup matches only the very instances held
        /// in the key, not copies with equal content.
        /// </summary>
        [DataMember]
        public Dictionary<Tuple<ContractData, Formula>, FormulaResult> FormulaResults { get; set; }

        [DataMember]
        public List<Formula> Formulas { get; set; }

        /// <summary>
        /// Keyed like FormulaResults by a Tuple of object references. ActivityOrPeriodColumn and
        /// ContractData compare by reference, so a cell is found only by building the Tuple from
        /// the same column and contract objects that form its key. A pair with no entry has no
        /// CellData.
        /// </summary>
        [DataMember]
        public Dictionary<Tuple<ActivityOrPeriodColumn, ContractData>, CellData> ScheduledData { get; set; }

        /// <summary>
        /// Per activity id and work area id, how many of the activity's roles the work area plays.
        /// </summary>
        [DataMember]
        public Dictionary<Tuple<int, int>, int> WorkAreaNeeds { get; set; }
    }

    [DataContract]
    public class ContractData
    {
        [DataMember]
        public int ContractId { get; set; }

        [DataMember]
        public ContractType ContractType { get; set; }

        [DataMember]
        public int OrderKey { get; set; }

        [DataMember]
        public Period Period { get; set; }

        [DataMember]
        public Person Person { get; set; }

        [DataMember]
        public WorkArea WorkArea { get; set; }
    }

    [DataContract]
    public class Department
    {
        [DataMember]
        public int DepartmentId { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    public class WorkArea
    {
        [DataMember]
        public int WorkAreaId { get; set; }

        [DataMember]
        public Department Department { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int OrderIndex { get; set; }
    }

    [DataContract]
    public class ContractType
    {
        [DataMember]
        public int ContractTypeId { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Type is the enum ContractTypeSubType; left unset, it reads as Permanent, its 0 value.
        /// </summary>
        [DataMember]
        public ContractTypeSubType Type { get; set; }
    }

    [DataContract]
    public class Formula
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Code { get; set; }
    }

    /// <summary>
    /// Value is text, so a numeric result arrives already formatted. In ARGB, alpha sits in the top
    /// byte, so opaque colours are negative ints: opaque red is unchecked((int)0xFFFF0000), which
    /// is -65536.
    /// </summary>
    [DataContract]
    public class FormulaResult
    {
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// ARGB value; null for the default colour.
        /// </summary>
        [DataMember]
        public int? Color { get; set; }
    }

    /// <summary>
    /// The columns of one day; colours are ARGB values, 0 for none.
    /// </summary>
    [DataContract]
    public class DayColumnSet
    {
        /// <summary>
        /// In ARGB, opaque white 0xFFFFFFFF is stored as -1. The value 0, which would also be
        /// transparent black, means no colour.
        /// </summary>
        [DataMember]
        public int BackgroundColor { get; set; }

        /// <summary>
        /// Each column object here is also the first item of ScheduledData keys; lookups need these
        /// same instances.
        /// </summary>
        [DataMember]
        public List<ActivityOrPeriodColumn> Columns { get; set; }

        [DataMember]
        public DateTime Day { get; set; }
    }

    [DataContract]
    public class ActivityOrPeriodColumn
    {
        [DataMember]
        public FontStyleAndColor FontStyleAndColor { get; set; }

        [DataMember]
        public Activity Activity { get; set; }

        [DataMember]
        public string Caption { get; set; }

        [DataMember]
        public Period Period { get; set; }
    }

    /// <summary>
    /// A cell of the schedule; colours are ARGB values, 0 for none.
    /// </summary>
    [DataContract]
    public class CellData
    {
        /// <summary>
        /// Same encoding as DayColumnSet: 0 leaves the cell uncoloured, and an opaque colour is a
        /// negative int, for example -16777216 for opaque black 0xFF000000.
        /// </summary>
        [DataMember]
        public int BackgroundColor { get; set; }

        [DataMember]
        public int ForegroundColor { get; set; }

        [DataMember]
        public FontStyle FontStyle { get; set; }

        /// <summary>
        /// The cell text as an ordered list of fragments, each with its own FontFormat; a bold
        /// number followed by plain text makes two entries.
        /// </summary>
        [DataMember]
        public List<FormattedText> TextFragments { get; set; }
    }

    [DataContract]
    public class FormattedText
    {
        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public FontFormat Format { get; set; }
    }

    [DataContract]
    public class FontFormat
    {
        [DataMember]
        public FontInfo Font { get; set; }

        [DataMember]
        public int BackgroundColor { get; set; }

        [DataMember]
        public int ForegroundColor { get; set; }
    }

    /// <summary>
    /// Each style flag is a DefaultBoolean rather than a bool, so a fragment can leave a style to
    /// the default instead of forcing it on or off.
    /// </summary>
    [DataContract]
    public class FontInfo
    {
        [DataMember]
        public string FontFamily { get; set; }

        /// <summary>
        /// Size is a float, so fractional sizes such as 10.5 can be sent.
        /// </summary>
        [DataMember]
        public float Size { get; set; }

        [DataMember]
        public DefaultBoolean Bold { get; set; }

        [DataMember]
        public DefaultBoolean Italic { get; set; }

        [DataMember]
        public DefaultBoolean Underline { get; set; }

        [DataMember]
        public DefaultBoolean Capitalized { get; set; }

        [DataMember]
        public DefaultBoolean Strikeout { get; set; }
    }

    [DataContract]
    public class Activity
    {
        [DataMember]
        public int ActivityId { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public DateTime End { get; set; }

        [DataMember]
        public string ProductionName { get; set; }

        /// <summary>
        /// Nullable, as is ProductionId, so either may be absent; check HasValue before use.
        /// </summary>
        [DataMember]
        public int? StageId { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public ActivityStatus Status { get; set; }

        [DataMember]
        public ActivityType Type { get; set; }

        [DataMember]
        public int? ProductionId { get; set; }
    }

    [DataContract]
    public class ActivityType
    {
        [DataMember]
        public int ActivityTypeId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ShortName { get; set; }
    }

    [DataContract]
    public class Cast
    {
        [DataMember]
        public int CastId { get; set; }

        [DataMember]
        public Activity Activity { get; set; }

        [DataMember]
        public Person Person { get; set; }

        [DataMember]
        public string RoleName { get; set; }

        /// <summary>
        /// Status is a full CastStatus record rather than an id, so each cast carries the status's
        /// name, short name, colour and Type.
        /// </summary>
        [DataMember]
        public CastStatus Status { get; set; }

        /// <summary>
        /// True when the user may not delete the cast.
        /// </summary>
        [DataMember]
        public bool IsReadOnly { get; set; }
    }

    [DataContract]
    public class CastStatus
    {
        [DataMember]
        public int CastStatusId { get; set; }

        [DataMember]
        public int ForegroundColor { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int OrderIndex { get; set; }

        [DataMember]
        public string ShortName { get; set; }

        /// <summary>
        /// An enum CastStatusTypeSubType; left unset, it reads as Free, its 0 value.
        /// </summary>
        [DataMember]
        public CastStatusTypeSubType Type { get; set; }
    }

    /// <summary>
    /// A role the contract's person may be cast in for an activity.
    /// </summary>
    [DataContract]
    public class CastableRole
    {
        [DataMember]
        public int ContractId { get; set; }

        /// <summary>
        /// True when the role needs no qualification or one the contract is for.
        /// </summary>
        [DataMember]
        public bool IsContractual { get; set; }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// True when the user may not add the cast.
        /// </summary>
        [DataMember]
        public bool CreationProhibited { get; set; }
    }

    [DataContract]
    public class WorkAreaFilterItem
    {
        [DataMember]
        public int WorkAreaId { get; set; }

        [DataMember]
        public string WorkAreaName { get; set; }

        [DataMember]
        public bool IsSelected { get; set; }
    }

    [DataContract]
    public class DepartmentWithSecurityInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int DepartmentId { get; set; }

        [DataMember]
        public bool CanRead { get; set; }

        [DataMember]
        public bool CanWrite { get; set; }

        /// <summary>
        /// The ids of the work areas the user manages; null when none are given.
        /// </summary>
        [DataMember]
        public int[] ManageableInstrumentGroups { get; set; }
    }

    [DataContract]
    public class Role
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    public class Stage
    {
        [DataMember]
        public int StageId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ShortName { get; set; }

        [DataMember]
        public int OrderIndex { get; set; }
    }

    [DataContract]
    public class StatusType
    {
        [DataMember]
        public int StatusTypeId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public int OrderIndex { get; set; }

        [DataMember]
        public int BackgroundColor { get; set; }

        [DataMember]
        public int BarColor { get; set; }
    }

    /// <summary>
    /// Dates and times are separate: StartTime and EndTime are nullable TimeSpans kept next to the
    /// DateTime dates, so a status can be given by dates alone.
    /// </summary>
    [DataContract]
    public class PersonStatus
    {
        [DataMember]
        public DateTime EndDate { get; set; }

        [DataMember]
        public TimeSpan? EndTime { get; set; }

        [DataMember]
        public string Note { get; set; }

        [DataMember]
        public int PersonId { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public TimeSpan? StartTime { get; set; }

        [DataMember]
        public int Status { get; set; }

        [DataMember]
        public int StatusTypeId { get; set; }
    }

    [DataContract]
    public class PrintCastParameter
    {
        [DataMember]
        public int DepartmentId { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime End { get; set; }

        [DataMember]
        public PrintFileFormat FileFormat { get; set; }
    }

    /// <summary>
    /// As a DataContract enum, only members marked EnumMember can be sent, and they go by name, so
    /// renaming a member changes the wire format while renumbering does not.
    /// </summary>
    [DataContract]
    public enum ContractTypeSubType
    {
        [EnumMember] Permanent = 0,
        [EnumMember] Temporary = 1,
        [EnumMember] Guest = 2
    }

    /// <summary>
    /// Default is 0, so an unset field means Default rather than False. Casting a bool's int value
    /// is wrong here: false as 0 becomes Default, and only true as 1 lines up.
    /// </summary>
    [DataContract]
    public enum DefaultBoolean
    {
        [EnumMember] Default = 0,
        [EnumMember] True = 1,
        [EnumMember] False = 2
    }

    /// <summary>
    /// Planned is 0, so an Activity whose Status is never set reads as Planned.
    /// </summary>
    [DataContract]
    public enum ActivityStatus
    {
        [EnumMember] Planned = 0,
        [EnumMember] Confirmed = 1,
        [EnumMember] Canceled = 2
    }

    [DataContract]
    public enum CastStatusTypeSubType
    {
        [EnumMember] Free = 0,
        [EnumMember] NotCast = 1,
        [EnumMember] SureCast = 2
    }
}
