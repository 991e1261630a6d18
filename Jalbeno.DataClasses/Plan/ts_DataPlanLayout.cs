using System.Collections.Generic;
using System.Data;
using Jalbeno.DataClasses.Connection;
using Jalbeno.Framework.Tools;

namespace Jalbeno.DataClasses.Plan
{
    /// <summary>
    /// A plan (layout) of one of the planning types. A row is read as the class of its type: activity-based
    /// types as daily schedules, master plans or activity plans, the others as plain plan layouts.
    /// </summary>
    public class ts_DataPlanLayout : ts_DataClass
    {
        public enum PlanLayoutType
        {
            planungsart_dienstplan = 1,
            planungsart_dienstplan_grafik = 2,
            planungsart_monatsplan = 3,
            planungsart_dienstplan_fv = 4,
            planungsart_dienstplan_zv = 5,
            planungsart_s_plan = 6,
            planungsart_monatsplan_gesamt = 7,
            planungsart_monatsplan_info = 8,
            planungsart_dienstplan_ap = 9
        }

        public int PlanLayoutId { get; set; }
        public string Name { get; set; }
        public PlanLayoutType PlanArtId { get; set; }

        protected internal override ts_DataClass CreateFromRecord(IDataRecord record)
        {
            switch ((PlanLayoutType)record.GetInt32(record.GetOrdinal("planartid")))
            {
                case PlanLayoutType.planungsart_dienstplan_fv:
                case PlanLayoutType.planungsart_dienstplan_zv:
                case PlanLayoutType.planungsart_dienstplan_ap:
                    return new ts_DataDailySchedule();
                case PlanLayoutType.planungsart_monatsplan_gesamt:
                    return new ts_DataMasterPlan();
                case PlanLayoutType.planungsart_s_plan:
                    return new ts_DataActivityPlan();
                default:
                    return this;
            }
        }

        /// <summary>
        /// Settings stored as XML text; default settings when none are stored.
        /// </summary>
        protected static T ReadSettings<T>(string xml) where T : new()
        {
            return ts_Serialization.TryDeserializeFromXmlString(xml, out T settings) ? settings : new T();
        }
    }

    public class ts_DataPlanLayout_C : ts_DataCollection<ts_DataPlanLayout>
    {
        public ts_DataPlanLayout_C(TsDBA connection, int planLayoutId) : base(connection)
        {
            LoadByKey(planLayoutId);
        }

        public ts_DataPlanLayout_C(TsDBA connection, IEnumerable<int> planLayoutIds) : base(connection)
        {
            LoadByKeys(planLayoutIds);
        }
    }
}
