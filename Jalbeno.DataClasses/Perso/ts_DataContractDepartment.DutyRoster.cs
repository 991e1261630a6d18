using Jalbeno.DataClasses.Security;

namespace Jalbeno.DataClasses.Perso
{
    public partial class ts_DataContractDepartment
    {
        /// <summary>
        /// True when the contract is the user's own (the user is its person) and the department lets persons
        /// enter their own duty roster entries.
        /// </summary>
        public bool CanCurrentUserWriteOwnData(ts_DataUser user) =>
            user.PersonId == Contract.PersonId && WorkArea.Department.PermissionDataEntry >= ts_PermissionDataEntry.OwnData;

        /// <summary>
        /// The regular data (the work shifts) of one's own contract are written under the same rule as its entries.
        /// </summary>
        public bool CanCurrentUserWriteOwnRegularData(ts_DataUser user) => CanCurrentUserWriteOwnData(user);
    }
}
