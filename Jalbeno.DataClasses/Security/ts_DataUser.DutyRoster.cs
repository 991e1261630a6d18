namespace Jalbeno.DataClasses.Security
{
    public partial class ts_DataUser
    {
        /// <summary>
        /// The person the user is, if any.
        /// </summary>
        public int? PersonId { get; set; }
    }
}
