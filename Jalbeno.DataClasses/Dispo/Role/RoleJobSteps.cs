using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;

namespace Jalbeno.DataClasses.Dispo.Role
{
    /// <summary>
    /// The rights on a role's costume and props steps, kept in a permission's OptionsFlag. The _T rights allow
    /// reading only.
    /// </summary>
    [Flags]
    public enum CastDataPermissions
    {
        None = 0,
        Costume_T = 1,
        Costume = 2,
        Props_T = 4,
        Props = 8
    }

    /// <summary>
    /// A step of the work on a role (e.g. a costume fitting).
    /// </summary>
    public partial class ts_DataRoleJobStep : ts_DataClass
    {
        public int RoleJobStepId { get; set; }
        public int RoleId { get; set; }
        public int RoleJobStepCategoryId { get; set; }

        public ts_DataRole Role => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataRole_C, ts_DataRole>(RoleId);

        public ts_DataRoleJobStepCategory RoleJobStepCategory =>
            DataMapping.Load<ts_DataRoleJobStepCategory>(Connection ?? ts_evt.aktConnection, "rolejobstepcategoryid = @p0", RoleJobStepCategoryId).FirstOrDefault();
    }

    public partial class ts_DataRoleJobStep_C : ts_DataCollection<ts_DataRoleJobStep>
    {
        public ts_DataRoleJobStep_C(TsDBA connection, int roleJobStepId) : base(connection)
        {
            LoadByKey(roleJobStepId);
        }

        public ts_DataRoleJobStep_C(TsDBA connection, int[] roleJobStepIds) : base(connection)
        {
            LoadByKeys(roleJobStepIds);
        }
    }

    /// <summary>
    /// The category of a role's job step: a preparation (costume) or a scene (props) step.
    /// </summary>
    public partial class ts_DataRoleJobStepCategory : ts_DataClass
    {
        public enum PreparationOrSceneStep
        {
            Preparation = 1,
            Scene = 2
        }

        public int RoleJobStepCategoryId { get; set; }
        public PreparationOrSceneStep IsPreparationOrSceneStep { get; set; }
    }

    /// <summary>
    /// Ties an attachment to a role's job step.
    /// </summary>
    public partial class ts_DataRoleJobStepAttachment : ts_DataClass, ts_IDataChangeTimes
    {
        public int RoleJobStepAttachmentId { get; set; }
        public int RoleJobStepId { get; set; }
        public int AttachmentId { get; set; }
        public string Note { get; set; }
        public int Sort { get; set; }
        public DateTime CreateAt { get; set; }
        public DateTime LastModified { get; set; }
    }

    public partial class ts_DataRoleJobStepAttachment_C : ts_DataCollection<ts_DataRoleJobStepAttachment>
    {
        public ts_DataRoleJobStepAttachment_C(TsDBA connection, ts_DataRoleJobStep roleJobStep) : this(connection, new[] { roleJobStep })
        {
        }

        public ts_DataRoleJobStepAttachment_C(TsDBA connection, IEnumerable<ts_DataRoleJobStep> roleJobSteps) : base(connection)
        {
            Load("rolejobstepid = ANY(@p0)", roleJobSteps.Select(s => s.RoleJobStepId).ToArray());
        }
    }
}
