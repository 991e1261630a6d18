using Jalbeno.WCF.SchedulesService.Contracts.DataContracts;

namespace Jalbeno.DataClasses.Plan
{
    /// <summary>
    /// A plan made of activities, output in periods of its settings.
    /// </summary>
    public abstract class ts_DataActivityBasedPlanBase : ts_DataPlanLayout
    {
        /// <summary>
        /// The XML text of <see cref="PlanSettings"/>.
        /// </summary>
        public string PlanSettingsXml { get; set; }

        public PlanSettings PlanSettings => ReadSettings<PlanSettings>(PlanSettingsXml);
    }

    public class PlanSettings
    {
        public SchedulePeriodType PeriodType { get; set; }
        public int PeriodCount { get; set; } = 1;
    }

    /// <summary>
    /// A plan of the activities of each day.
    /// </summary>
    public class ts_DataDailySchedule : ts_DataActivityBasedPlanBase
    {
    }

    /// <summary>
    /// The overall plan of all activities.
    /// </summary>
    public class ts_DataMasterPlan : ts_DataActivityBasedPlanBase
    {
        /// <summary>
        /// The XML text of <see cref="MasterPlanSettings"/>.
        /// </summary>
        public string MasterPlanSettingsXml { get; set; }

        public MasterPlanSettings MasterPlanSettings => ReadSettings<MasterPlanSettings>(MasterPlanSettingsXml);
    }

    public class MasterPlanSettings
    {
        /// <summary>
        /// True when the plan is output for one production, which must then be given.
        /// </summary>
        public bool WithProductionFilter { get; set; }
    }

    /// <summary>
    /// A plan of selected activities.
    /// </summary>
    public class ts_DataActivityPlan : ts_DataActivityBasedPlanBase
    {
        /// <summary>
        /// The XML text of <see cref="ActivitySettings"/>.
        /// </summary>
        public string ActivitySettingsXml { get; set; }

        public ActivityPlanSettings ActivitySettings => ReadSettings<ActivityPlanSettings>(ActivitySettingsXml);
    }

    public class ActivityPlanSettings
    {
        /// <summary>
        /// True when the plan shows only the activities of one production, which must then be given.
        /// </summary>
        public bool OnlyProductionFilter { get; set; }
    }
}
