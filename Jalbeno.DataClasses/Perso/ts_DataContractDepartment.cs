using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework.Tools;

namespace Jalbeno.DataClasses.Perso
{
    /// <summary>
    /// A contract served in a work area from Start to End; SortKey orders the contracts of a work area.
    /// </summary>
    public partial class ts_DataContractDepartment : ts_DataClass
    {
        public int ContractDepartmentId { get; set; }
        public int ContractId { get; set; }
        public int WorkAreaId { get; set; }
        public int SortKey { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        public ts_DataContract Contract => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataContract_C, ts_DataContract>(ContractId);

        public ts_DataWorkArea WorkArea => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataWorkArea_C, ts_DataWorkArea>(WorkAreaId);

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

    public partial class ts_DataContractDepartment_C : ts_DataCollection<ts_DataContractDepartment>
    {
        /// <summary>
        /// The contract departments of the work areas whose days meet those of the period.
        /// </summary>
        public ts_DataContractDepartment_C(TsDBA connection, IEnumerable<ts_DataWorkArea> workAreas, Zeitraum period) : base(connection)
        {
            Load("workareaid = ANY(@p0) AND start::date <= @p1 AND \"end\"::date >= @p2",
                workAreas.Select(w => w.WorkAreaId).ToArray(), period.End.Date, period.Start.Date);
        }
    }
}
