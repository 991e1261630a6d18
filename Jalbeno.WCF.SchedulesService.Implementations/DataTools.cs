/*
 * Converts plan layouts and their permissions into the service's schedule and season contracts,
 * and loads plans, permissions and productions through ts_evt.aktConnection. LoadPlans and
 * LoadPlan build PlanData objects. ConvertPlanToSchedule turns one of these into a Schedule by
 * running the type, period and production helpers on the wrapped plan. Those helpers test the
 * plan's runtime type and fall back to defaults for any other layout, including null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Plan;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework.Annotations;
using Jalbeno.WCF.SchedulesService.Contracts.DataContracts;
using ts_DataPlanLayout = Jalbeno.DataClasses.Plan.ts_DataPlanLayout;

namespace Jalbeno.WCF.SchedulesService.Implementations
{
    public static class DataTools
    {
        /// <summary>
        /// Holds exactly the six layout types that ConvertPlanArtToScheduleType maps to something
        /// other than ScheduleType.Default. LoadPlans drops plans of every other type, so
        /// planungsart_dienstplan, planungsart_dienstplan_grafik and planungsart_monatsplan plans
        /// never come out of it.
        /// </summary>
        private static readonly HashSet<ts_DataPlanLayout.PlanLayoutType> PlanLayoutTypes = new HashSet<ts_DataPlanLayout.PlanLayoutType>
        {
            ts_DataPlanLayout.PlanLayoutType.planungsart_dienstplan_ap,
            ts_DataPlanLayout.PlanLayoutType.planungsart_dienstplan_fv,
            ts_DataPlanLayout.PlanLayoutType.planungsart_dienstplan_zv,
            ts_DataPlanLayout.PlanLayoutType.planungsart_monatsplan_gesamt,
            ts_DataPlanLayout.PlanLayoutType.planungsart_monatsplan_info,
            ts_DataPlanLayout.PlanLayoutType.planungsart_s_plan
        };

        /// <summary>
        /// Several layout types share ScheduleType.Default, and any value without a case throws
        /// ArgumentOutOfRangeException naming the parameter.
        /// </summary>
        public static ScheduleType ConvertPlanArtToScheduleType(ts_DataPlanLayout.PlanLayoutType planLayoutType)
        {
            switch (planLayoutType)
            {
                case ts_DataPlanLayout.PlanLayoutType.planungsart_dienstplan:
                case ts_DataPlanLayout.PlanLayoutType.planungsart_dienstplan_grafik:
                case ts_DataPlanLayout.PlanLayoutType.planungsart_monatsplan:
                    return ScheduleType.Default;
                case ts_DataPlanLayout.PlanLayoutType.planungsart_dienstplan_fv:
                    return ScheduleType.AirCrewActivityBased;
                case ts_DataPlanLayout.PlanLayoutType.planungsart_dienstplan_zv:
                    return ScheduleType.CabinCrewActivityBased;
                case ts_DataPlanLayout.PlanLayoutType.planungsart_s_plan:
                    return ScheduleType.ActivityBased;
                case ts_DataPlanLayout.PlanLayoutType.planungsart_monatsplan_gesamt:
                    return ScheduleType.CompanyActivityBased;
                case ts_DataPlanLayout.PlanLayoutType.planungsart_monatsplan_info:
                    return ScheduleType.GraphTool;
                case ts_DataPlanLayout.PlanLayoutType.planungsart_dienstplan_ap:
                    return ScheduleType.GroundForcesActivityBased;
                default:
                    throw new ArgumentOutOfRangeException(nameof(planLayoutType));
            }
        }

        /// <summary>
        /// The contract's End is taken from the season's Ende.
        /// </summary>
        public static Common.Contracts.DataContracts.Season ConvertSeason(ts_DataSeason seasonData)
        {
            return new Common.Contracts.DataContracts.Season
            {
                SeasonId = seasonData.SeasonId,
                Name = seasonData.Name,
                Period = new Common.Contracts.DataContracts.Period
                {
                    Start = seasonData.Start,
                    End = seasonData.Ende
                }
            };
        }

        public static SchedulePeriodType GetSchedulePeriodType(ts_DataPlanLayout planLayout)
        {
            // This test runs before the activity-based cast, so a daily schedule is always
            // MonthBased. A null layout fails both tests and falls through to WeekBased.
            if (planLayout is ts_DataDailySchedule)
            {
                return SchedulePeriodType.MonthBased;
            }

            ts_DataActivityBasedPlanBase activityBasedPlan = planLayout as ts_DataActivityBasedPlanBase;
            if (activityBasedPlan != null)
            {
                return activityBasedPlan.PlanSettings.PeriodType;
            }

            return SchedulePeriodType.WeekBased;
        }

        /// <summary>
        /// The id, name and derived values come from the wrapped plan. The output period comes from
        /// PlanData's Start and End, which LoadPlans and LoadPlan take as the earliest permission
        /// start and the latest permission end.
        /// </summary>
        public static Schedule ConvertPlanToSchedule(PlanData planData)
        {
            var plan = planData.Plan;
            return new Schedule
            {
                Id = plan.PlanLayoutId,
                Name = plan.Name,
                Type = ConvertPlanArtToScheduleType(plan.PlanArtId),
                SchedulePeriodType = GetSchedulePeriodType(plan),
                SchedulePeriodCount = GetSchedulePeriodCount(plan),
                IsProductionRequired = GetIsProductionRequired(plan),
                AvailableOutputPeriod = new Common.Contracts.DataContracts.Period
                {
                    Start = planData.Start,
                    End = planData.End
                }
            };
        }

        public static bool GetIsProductionRequired(ts_DataPlanLayout planLayout)
        {
            // A master plan is tested first and answers from its own setting. An activity plan
            // answers from OnlyProductionFilter, and any other layout, or null, yields false.
            var masterPlan = planLayout as ts_DataMasterPlan;
            if (masterPlan != null)
            {
                return masterPlan.MasterPlanSettings.WithProductionFilter;
            }

            var plan = planLayout as ts_DataActivityPlan;
            return plan != null && plan.ActivitySettings.OnlyProductionFilter;
        }

        public static int GetSchedulePeriodCount(ts_DataPlanLayout planLayout)
        {
            // Any layout that is not activity based, and null, counts as one period; an
            // activity-based plan with PeriodCount 4 yields 4.
            var activityBasedPlan = planLayout as ts_DataActivityBasedPlanBase;
            if (activityBasedPlan == null)
            {
                return 1;
            }
            return activityBasedPlan.PlanSettings.PeriodCount;
        }

        /// <summary>
        /// Loads the plan permissions for a user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>Liste aller Plan-Berechtigungen</returns>
        private static IEnumerable<ts_DataPlanLayoutPermission> GetPlanPermissionsForUser([CanBeNull] ts_DataUser user)
        {
            // Runs lazily, so nothing is queried until the caller enumerates. A null user, or a
            // user without groups, is limited to public permissions; otherwise the user's groups
            // go into the filter.
            var filter = new PlanPermissionSettingsFilter();

            if (user == null)
            {
                filter.OnlyPublicUsers = true;
            }
            else
            {
                var userGroups = user.MemberOfGroups;
                if ((userGroups == null) || (userGroups.Count == 0))
                {
                    filter.OnlyPublicUsers = true;
                }
                else
                {
                    filter.Users = userGroups;
                    filter.FilterByUserOrAllPublic = true;
                }
            }

            var permissions = new ts_DataPlanLayoutPermission_C(ts_evt.aktConnection, filter);
            // Loads every referenced layout in one query, keyed by the permissions' PlanLayoutId
            // values.
            var schedules = new ts_DataPlanLayout_C(ts_evt.aktConnection, permissions.Select(n => n.PlanLayoutId));
            foreach (var permission in permissions)
            {
                ts_DataPlanLayout plan;
                // A permission whose layout did not load is dropped. Permissions on the same
                // layout get the same dictionary instance as Plan, which lets LoadPlans group them
                // by that object.
                if (schedules.PrimaryKeyDataDictionary.TryGetValue(permission.PlanLayoutId, out plan))
                {
                    permission.Plan = plan;
                    yield return permission;
                }
            }
        }

        /// <summary>
        /// Lädt die Pläne
        /// </summary>
        /// <returns>Plans</returns>
        public static IEnumerable<PlanData> LoadPlans([CanBeNull] ts_DataUser user)
        {
            // Hidden permissions are removed before grouping, so a plan whose permissions are all
            // hidden disappears. ToDictionary runs when LoadPlans is called, so the database work
            // happens here; the Select below stays lazy and builds new PlanData objects on each
            // enumeration.
            var plans = GetPlanPermissionsForUser(user).Where(p => p.PublishInWeb != SharingStatus.Hidden).GroupBy(p => p.Plan)
                .ToDictionary(gp => gp.Key, gp => gp.ToList()).Where(n => PlanLayoutTypes.Contains(n.Key.PlanArtId));
            // Every group holds at least one permission, so Min and Max cannot fail. Example: one
            // public permission for days 1 to 10 and another non-hidden one for days 5 to 20 give
            // IsPublic true, Start day 1 and End day 20.
            return plans.Select(p => new PlanData
            {
                Plan = p.Key,
                IsPublic = p.Value.Any(n => n.PublishInWeb == SharingStatus.Public),
                Start = p.Value.Min(n => n.Start),
                End = p.Value.Max(n => n.End)
            });
        }

        public static PlanData LoadPlan(int planId)
        {
            // First throws InvalidOperationException when no layout has this id. Unlike LoadPlans,
            // this counts hidden permissions and does not check PlanLayoutTypes.
            var plan = new ts_DataPlanLayout_C(ts_evt.aktConnection, planId).First();
            var permissions = new ts_DataPlanLayoutPermission_C(ts_evt.aktConnection, new PlanPermissionSettingsFilter
            {
                Plan = plan
            });


            // Min and Max throw InvalidOperationException when the plan has no permissions at all.
            return new PlanData
            {
                Plan = plan,
                IsPublic = permissions.Any(n => n.PublishInWeb == SharingStatus.Public),
                Start = permissions.Min(n => n.Start),
                End = permissions.Max(n => n.End)
            };
        }

        [CanBeNull]
        public static ts_DataActivityBasedPlanBase LoadActivityBasedPlan(Contracts.DataContracts.Schedule schedule)
        {
            // Returns null for the two non-activity types, and also when the id matches no layout
            // or matches one that is not activity based. Any other ScheduleType throws.
            switch (schedule.Type)
            {
                case ScheduleType.ActivityBased:
                case ScheduleType.CabinCrewActivityBased:
                case ScheduleType.GroundForcesActivityBased:
                case ScheduleType.CompanyActivityBased:
                case ScheduleType.AirCrewActivityBased:
                    return new ts_DataPlanLayout_C(ts_evt.aktConnection, schedule.Id).FirstOrDefault() as ts_DataActivityBasedPlanBase;
                case ScheduleType.Default:
                case ScheduleType.GraphTool:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        [CanBeNull]
        public static ts_DataProduction LoadProduction(int productionId)
        {
            // Null when no production has this id.
            return new ts_DataProduction_C(ts_evt.aktConnection, productionId).FirstOrDefault();
        }

    }
}
