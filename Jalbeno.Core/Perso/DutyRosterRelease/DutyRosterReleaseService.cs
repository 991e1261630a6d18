using System.Linq;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Perso;
using Jalbeno.DataClasses.Perso.DutyRosterRelease;
using Jalbeno.Framework;
using Jalbeno.Framework.Tools;

namespace Jalbeno.Perso.DutyRosterRelease
{
    public interface IDutyRosterReleaseService
    {
        OperationResult SetPeriodStatus(ts_DataDepartment department, Zeitraum period, ts_DataDutyRosterPeriodStatus status);
    }

    /// <summary>
    /// Sets the status (e.g. released) of a department's duty roster periods.
    /// </summary>
    public class DutyRosterReleaseService : IDutyRosterReleaseService
    {
        /// <summary>
        /// Gives the department's periods whose days meet those of <paramref name="period"/> the status; where
        /// there is none, the period becomes one.
        /// </summary>
        public OperationResult SetPeriodStatus(ts_DataDepartment department, Zeitraum period, ts_DataDutyRosterPeriodStatus status)
        {
            var periods = new ts_DataDutyRosterPeriod_C(ts_evt.aktConnection, new[] { department })
                .Where(p => p.Start.Date <= period.End.Date && p.End.Date >= period.Start.Date)
                .ToList();
            if (periods.Count == 0)
            {
                var newPeriod = ts_evt.DataCache.GetDataNew<ts_DataDutyRosterPeriod_C, ts_DataDutyRosterPeriod>();
                newPeriod.DepartmentId = department.DepartmentId;
                newPeriod.Start = period.Start.Date;
                newPeriod.End = period.End.Date;
                periods.Add(newPeriod);
            }

            foreach (var dutyRosterPeriod in periods)
            {
                dutyRosterPeriod.Status = status;
                dutyRosterPeriod.Save();
            }

            return OperationResult.Succeeded();
        }
    }
}
