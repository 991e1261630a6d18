using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Security;

namespace Jalbeno.DataClasses.Plan
{
    /// <summary>
    /// Whether a plan is shown in the web.
    /// </summary>
    public enum SharingStatus
    {
        Hidden = 0,
        Public = 1
    }

    /// <summary>
    /// Gives a group (UserId), or the public when UserId is null, a plan for output from Start to End.
    /// </summary>
    public class ts_DataPlanLayoutPermission : ts_DataClass
    {
        public int PlanLayoutPermissionId { get; set; }
        public int PlanLayoutId { get; set; }
        public int? UserId { get; set; }
        public SharingStatus PublishInWeb { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        /// <summary>
        /// The plan, where the loader has set it.
        /// </summary>
        public ts_DataPlanLayout Plan { get; set; }
    }

    /// <summary>
    /// Which plan permissions to load; with nothing set, all of them.
    /// </summary>
    public class PlanPermissionSettingsFilter
    {
        /// <summary>
        /// Only the permissions given to the public.
        /// </summary>
        public bool OnlyPublicUsers { get; set; }

        /// <summary>
        /// Only the permissions given to these users or groups (and, with <see cref="FilterByUserOrAllPublic"/>,
        /// those given to the public).
        /// </summary>
        public List<ts_DataUser> Users { get; set; }

        public bool FilterByUserOrAllPublic { get; set; }

        /// <summary>
        /// Only the permissions of this plan.
        /// </summary>
        public ts_DataPlanLayout Plan { get; set; }
    }

    public class ts_DataPlanLayoutPermission_C : ts_DataCollection<ts_DataPlanLayoutPermission>
    {
        public ts_DataPlanLayoutPermission_C(TsDBA connection, PlanPermissionSettingsFilter filter) : base(connection)
        {
            var conditions = new List<string>();
            var args = new List<object>();
            if (filter.Plan != null)
            {
                conditions.Add("planlayoutid = @p" + args.Count);
                args.Add(filter.Plan.PlanLayoutId);
            }

            if (filter.OnlyPublicUsers)
            {
                conditions.Add("userid IS NULL");
            }
            else if (filter.Users != null)
            {
                conditions.Add($"(userid = ANY(@p{args.Count})" + (filter.FilterByUserOrAllPublic ? " OR userid IS NULL)" : ")"));
                args.Add(filter.Users.Select(u => u.UserID).ToArray());
            }

            Load(conditions.Count == 0 ? null : string.Join(" AND ", conditions), args.ToArray());
        }
    }
}
