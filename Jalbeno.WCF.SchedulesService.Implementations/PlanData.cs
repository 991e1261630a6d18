/*
 * Carries one plan layout with its public flag and output period, as built by DataTools.
 */
using System;
using Jalbeno.DataClasses.Plan;

namespace Jalbeno.WCF.SchedulesService.Implementations
{
    public class PlanData
    {
        public ts_DataPlanLayout Plan { get; set; }
        public bool IsPublic { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
}
