using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Perso;

namespace Jalbeno.Chor
{
    /// <summary>
    /// The contracts of a time plan and the casts of its activities (Aufführungen).
    /// </summary>
    public class CastPerAuffManager
    {
        private readonly Dictionary<int, List<ts_DataCast>> m_castsByActivity;

        /// <param name="onlyContractsWithCasts">True to keep only the contracts cast in one of the activities.</param>
        public CastPerAuffManager(IList<ts_DataContractDepartment> contracts, IList<ts_DataActivity> activities, bool withCanceledCasts,
            bool onlyContractsWithCasts)
        {
            m_castsByActivity = activities.ToDictionary(a => a.ActivityId,
                a => new ts_DataCast_C(ts_evt.aktConnection, new CastFilter(a) { WithCanceledCast = withCanceledCasts, WithCover = true }).ToList());
            Contracts = onlyContractsWithCasts
                ? contracts.Where(c => activities.Any(a => GetCasts(a, c.Contract).Any())).ToList()
                : contracts;
        }

        public IList<ts_DataContractDepartment> Contracts { get; }

        public IEnumerable<ts_DataCast> GetCasts(ts_DataActivity activity) => m_castsByActivity[activity.ActivityId];

        /// <summary>
        /// The casts of the activity under the contract, and those of the contract's person under none.
        /// </summary>
        public IEnumerable<ts_DataCast> GetCasts(ts_DataActivity activity, ts_DataContract contract)
        {
            return GetCasts(activity).Where(c => c.ContractId == contract.ContractId || c.ContractId == null && c.PersonId == contract.PersonId);
        }
    }
}
