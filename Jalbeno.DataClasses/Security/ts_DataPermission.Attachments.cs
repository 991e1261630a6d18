namespace Jalbeno.DataClasses.Security
{
    public partial class ts_DataPermission
    {
        /// <summary>
        /// Further rights of the area as flags (e.g. a role's CastDataPermissions); 0 when none.
        /// </summary>
        public int OptionsFlag { get; set; }
    }
}
