namespace Jalbeno.DataClasses.Dispo
{
    public partial class ts_DataRole
    {
        /// <summary>
        /// The owner group whose users may work with the role's job steps.
        /// </summary>
        public int OwnerGroupId { get; set; }
    }
}
