using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.Collective;
using Jalbeno.Core;
using Jalbeno.DataClasses;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Perso;
using Jalbeno.Disposition;
using Jalbeno.Framework;
using Jalbeno.Framework.Tools;

namespace Jalbeno.Chor
{
    /// <summary>
    /// The time plan of a department for a period: one DayColSet per day with a column per activity of the day
    /// (by start), the contract departments of the shown work areas in the period (CastPerAuffManager.Contracts,
    /// by SortKey), and per column and contract the roles the contract's person is cast in.
    /// </summary>
    public class DepartmentTimePlanManager
    {
        private readonly List<ts_DataWorkArea> m_workAreas;
        private readonly List<ts_DataActivity> m_activities;

        /// <param name="filteredWorkareas">The work areas shown; null for all of the department's.</param>
        /// <param name="useProdContractFilter">True to show only the contracts cast in the period.</param>
        /// <param name="showCancelledCasts">True to show cancelled casts too.</param>
        /// <param name="colorService">Gives the days their colour; null leaves them without.</param>
        /// <remarks>
        /// The plain time plan does not vary with the other arguments (its callers pass no production, no
        /// activity types and no user settings): it shows every activity of the period by month.
        /// </remarks>
        public DepartmentTimePlanManager(ts_DataDepartment department, ICastService castFuncs, Zeitraum period,
            ts_DataProduction production, CollectivDispositionSettings settings, IEnumerable<ts_DataWorkArea> filteredWorkareas,
            bool useProdContractFilter, bool useBufferDays, bool showCancelledCasts, bool useMonthView, bool showFullName,
            IEnumerable<ts_DataActivityType> activityTypes, OrchestraCastViewSettings userSettings, IColorService colorService,
            IActivityDepartmentInformationService activityDepartmentInformationService)
        {
            Department = department;
            Period = period;
            m_workAreas = (filteredWorkareas ?? department.Arbeitsbereiche).ToList();
            m_activities = new ts_DataActivity_C(ts_evt.aktConnection, period).OrderBy(a => a.Start).ToList();

            var contracts = new ts_DataContractDepartment_C(ts_evt.aktConnection, m_workAreas, period).OrderBy(c => c.SortKey).ToList();
            CastPerAuffManager = new CastPerAuffManager(contracts, m_activities, showCancelledCasts, useProdContractFilter);

            DayCols = Enumerable.Range(0, period.NumDays)
                .Select(i => CreateDayColSet(period.Start.Date.AddDays(i), colorService))
                .ToArray();
        }

        public ts_DataDepartment Department { get; }

        public Zeitraum Period { get; }

        public CastPerAuffManager CastPerAuffManager { get; }

        public DayColSet[] DayCols { get; }

        /// <summary>
        /// For each activity of a production and each shown work area that plays roles in it: how many roles the
        /// work area plays (Item1) and how many of them are cast (Item2).
        /// </summary>
        public Dictionary<(int ActivityId, int WorkAreaId), (int Needed, int Cast)> WorkAreaNeedsDict => (
                from activity in m_activities
                where activity.ProductionId != null
                let roles = new ts_DataRole_C(ts_evt.aktConnection, new RoleFilter { Production = activity.Production, Season = activity.Season, Modul = ts_Module.Chor })
                let castRoleIds = CastPerAuffManager.GetCasts(activity).Select(c => c.RoleId).ToList()
                from workArea in m_workAreas
                let workAreaRoles = roles.Where(r => r.WorkAreaId == workArea.WorkAreaId).ToList()
                where workAreaRoles.Count > 0
                select (key: (activity.ActivityId, workArea.WorkAreaId), needs: (workAreaRoles.Count, workAreaRoles.Count(r => castRoleIds.Contains(r.RoleId)))))
            .ToDictionary(x => x.key, x => x.needs);

        /// <summary>
        /// The shown casts of the period of each contract that has some.
        /// </summary>
        public Dictionary<ts_DataContract, List<ts_DataCast>> GetCastByContract()
        {
            return CastPerAuffManager.Contracts.Select(c => c.Contract).Distinct()
                .Select(contract => (contract, casts: m_activities.SelectMany(a => CastPerAuffManager.GetCasts(a, contract)).ToList()))
                .Where(x => x.casts.Count > 0)
                .ToDictionary(x => x.contract, x => x.casts);
        }

        /// <summary>
        /// The cell of a column and a contract: the names of the roles the contract's person is cast in for the
        /// column's activity, each in the colour of its cast status when <paramref name="useCastStatusColor"/>.
        /// </summary>
        public TsCellSettings CastTextFunction(ActivityOrPeriodCol col, ts_DataContractDepartment contract, bool useCastStatusColor)
        {
            var cell = new TsCellSettings();
            foreach (var cast in CastPerAuffManager.GetCasts(col.Activity, contract.Contract))
            {
                cell.Text.Add(new FormattedText
                {
                    Text = cast.Role.Name,
                    Format = { ForeColor = useCastStatusColor ? cast.CastStatus.ForeColor : 0 }
                });
            }

            return cell;
        }

        private DayColSet CreateDayColSet(DateTime day, IColorService colorService)
        {
            var dayColSet = new DayColSet { Day = day, BackColor = colorService?.GetDayBackColor(day) ?? 0 };
            dayColSet.Cols.AddRange(m_activities.Where(a => a.Date.Date == day)
                .Select(a => new ActivityOrPeriodCol { Activity = a, Caption = a.Title, Period = new Zeitraum(a.Start, a.End) }));
            return dayColSet;
        }
    }
}
