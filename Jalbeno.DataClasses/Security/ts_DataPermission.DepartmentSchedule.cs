namespace Jalbeno.DataClasses.Security
{
    public partial class ts_DataPermission
    {
        /// <summary>
        /// Values of <see cref="HasWritePermission"/> under their permission names.
        /// </summary>
        public static class ts_PermissionValue
        {
            public const GroupRight Denied = GroupRight.NoPermission;
        }
    }

    public partial class ts_DataOwnerGroup
    {
        public ts_Module Modul { get; set; }
    }
}
