using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;

namespace Jalbeno.DataClasses.Security
{
    /// <summary>
    /// A user, or a group of users (IsGroup). A user's groups are its MemberOfGroups; the names of these
    /// groups are the user's roles.
    /// </summary>
    public partial class ts_DataUser : ts_DataClass
    {
        public int UserID { get; set; }
        public string LoginName { get; set; }

        /// <summary>
        /// The SHA-256 hash of the password, as lower case hex digits.
        /// </summary>
        public string Password { get; set; }

        public bool IsGroup { get; set; }

        /// <summary>
        /// The groups the user is a member of.
        /// </summary>
        public List<ts_DataUser> MemberOfGroups =>
            DataMapping.Load<ts_DataUser>(Connection ?? ts_evt.aktConnection,
                "userid IN (SELECT groupid FROM ts_datausermembership WHERE userid = @p0)", UserID);

        /// <summary>
        /// The permissions granted to this user (or group) itself, in all areas.
        /// </summary>
        public List<ts_DataPermission> UserGroups =>
            DataMapping.Load<ts_DataPermission>(Connection ?? ts_evt.aktConnection, "userid = @p0", UserID);

        /// <summary>
        /// This user's own permission on the owner group's data of an area, or null.
        /// </summary>
        public ts_DataPermission GetUserGroup(int ownerGroupId, ts_DataPermission.ts_PermissionArea permissionArea)
        {
            return UserGroups.FirstOrDefault(p => p.OwnerGroupId == ownerGroupId && p.PermissionArea == permissionArea);
        }

        public ts_DataPermission GetUserGroup(ts_DataOwnerGroup ownerGroup, ts_DataPermission.ts_PermissionArea permissionArea)
        {
            return ownerGroup == null ? null : GetUserGroup(ownerGroup.OwnerGroupId, permissionArea);
        }

        /// <summary>
        /// The person the user is, if any.
        /// </summary>
        public int? PersonId { get; set; }

        /// <summary>
        /// Whether the user has a permission on the travels of the owner group.
        /// </summary>
        public bool CanReadTravels(ts_DataOwnerGroup ownerGroup)
        {
            return GetUserGroup(ownerGroup, ts_DataPermission.ts_PermissionArea.Travel) != null;
        }

        /// <summary>
        /// Whether the user may change the travels of the owner group.
        /// </summary>
        public bool CanWriteTravels(ts_DataOwnerGroup ownerGroup)
        {
            return GetUserGroup(ownerGroup, ts_DataPermission.ts_PermissionArea.Travel)?.HasWriteRight == true;
        }
    }

    public partial class ts_DataUser_C : ts_DataCollection<ts_DataUser>
    {
        public ts_DataUser_C(TsDBA connection, string loginName) : base(connection)
        {
            Load("loginname = @p0", loginName);
        }
    }

    /// <summary>
    /// A user's membership in a group.
    /// </summary>
    public partial class ts_DataUserMembership : ts_DataClass
    {
        public int UserMembershipId { get; set; }
        public int UserId { get; set; }
        public int GroupId { get; set; }
    }
}
