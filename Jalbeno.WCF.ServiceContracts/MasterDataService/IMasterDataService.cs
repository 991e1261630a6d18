using System.ServiceModel;
using Jalbeno.WCF.Common.Contracts.DataContracts;

namespace Jalbeno.WCF.MasterDataService.Contracts.ServiceContracts
{
    [ServiceContract]
    public interface IMasterDataService
    {
        /// <summary>
        /// All seasons with their periods.
        /// </summary>
        [OperationContract]
        Season[] GetSeasons();
    }
}
