using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;

namespace Jalbeno.DataClasses.Security
{
    public enum GroupRight
    {
        NoPermission = 0,
        ReadOnly = 1,
        ReadWrite = 2
    }

    /// <summary>
    /// A user's (or group's) right on the data of one owner group in one area.
    /// </summary>
    public partial class ts_DataPermission : ts_DataClass
    {
        public enum ts_PermissionArea
        {
            Department = 1,
            Orchester = 2,
            Invoice = 3,
            Budget = 4,
            PersonenAttachments = 5,
            DocumentOwner = 6,
            Certificate = 7,
            DispoObject = 8,
            Attachments = 9,
            Role = 10,
            Travel = 11
        }

        public int PermissionId { get; set; }
        public int UserId { get; set; }
        public int OwnerGroupId { get; set; }
        public ts_PermissionArea PermissionArea { get; set; }
        public GroupRight HasWritePermission { get; set; }

        /// <summary>
        /// True when the entry was taken over from a group rather than given to the user itself.
        /// </summary>
        public bool IsInherited { get; set; }

        /// <summary>
        /// Further settings of the area, as XML text; empty when none.
        /// </summary>
        public string Options { get; set; }

        public bool HasWriteRight => HasWritePermission == GroupRight.ReadWrite;

        public ts_DataOwnerGroup OwnerGroup => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataOwnerGroup_C, ts_DataOwnerGroup>(OwnerGroupId);

        /// <summary>
        /// Values of <see cref="HasWritePermission"/> under their permission names.
        /// </summary>
        public static class ts_PermissionValue
        {
            public const GroupRight Denied = GroupRight.NoPermission;
        }

        /// <summary>
        /// Further rights of the area as flags (e.g. a role's CastDataPermissions); 0 when none.
        /// </summary>
        public int OptionsFlag { get; set; }
    }

    public partial class ts_DataPermission_C : ts_DataCollection<ts_DataPermission>
    {
        /// <summary>
        /// The user's own permissions in the area.
        /// </summary>
        public ts_DataPermission_C(TsDBA connection, ts_DataUser user, ts_DataPermission.ts_PermissionArea permissionArea) : base(connection)
        {
            Load("userid = @p0 AND permissionarea = @p1", user.UserID, permissionArea);
        }
    }

    /// <summary>
    /// The group that owns data; permissions are given on an owner group's data.
    /// </summary>
    public partial class ts_DataOwnerGroup : ts_DataClass
    {
        public int OwnerGroupId { get; set; }
        public string Name { get; set; }

        public ts_Module Modul { get; set; }
    }

    public partial class ts_DataOwnerGroup_C : ts_DataCollection<ts_DataOwnerGroup>
    {
        public ts_DataOwnerGroup_C(TsDBA connection) : base(connection)
        {
            Load();
        }
    }

    /// <summary>
    /// The security context: the user the current call was made by.
    /// </summary>
    public class ts_Security
    {
        public ts_DataUser User =>
            ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataUser_C, ts_DataUser>(
                Jalbeno.Framework.Authentication.IdentityExtensions.GetUserId(System.Threading.Thread.CurrentPrincipal.Identity));
    }
}
