/*
 * Decides whether a user may output a plan's schedule for a period by querying the plan's
 * permission entries for the user's groups, or the public entries when the user has none.
 */
using System.Linq;
using Jalbeno.Core.Interfaces;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Plan;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework.Tools;

namespace Jalbeno.Core.Plan
{
    public class PlanPermissionsSettingsService : IPlanPermissionsSettingsService
    {
        public bool IsUserAllowedToOutputSchedule(ts_DataUser user, ts_DataPlanLayout plan, Zeitraum period)
        {
            // A user without groups (or no user) has only the permissions given to the public.
            var groups = user?.MemberOfGroups;
            var filter = new PlanPermissionSettingsFilter
            {
                Plan = plan,
                OnlyPublicUsers = groups == null || groups.Count == 0,
                Users = groups,
                FilterByUserOrAllPublic = true
            };
            // The user is allowed when any entry is not Hidden and its date range, with inclusive
            // bounds, covers the whole period.
            return new ts_DataPlanLayoutPermission_C(ts_evt.aktConnection, filter)
                .Any(p => p.PublishInWeb != SharingStatus.Hidden && p.Start.Date <= period.Start.Date && period.End.Date <= p.End.Date);
        }
    }
}
