namespace Jalbeno.DataClasses.Security
{
    public partial class ts_DataUser
    {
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
}
