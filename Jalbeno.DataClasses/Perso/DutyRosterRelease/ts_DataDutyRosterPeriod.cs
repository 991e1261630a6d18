namespace Jalbeno.DataClasses.Perso.DutyRosterRelease
{
    /// <summary>
    /// A period of a department's duty roster and its release status.
    /// </summary>
    public partial class ts_DataDutyRosterPeriod : ts_DataClass
    {
        public int DutyRosterPeriodId { get; set; }
    }
}
