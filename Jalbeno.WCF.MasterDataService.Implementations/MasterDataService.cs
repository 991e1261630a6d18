/*
 * Per-call WCF service whose GetSeasons loads the season collection on the current connection and
 * maps it to Season contracts with the injected IMapper.
 */
using AutoMapper;
using System.ServiceModel;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;
using Jalbeno.WCF.Common;
using Jalbeno.WCF.Common.Contracts.DataContracts;
using Jalbeno.WCF.Common.Properties;
using Jalbeno.WCF.MasterDataService.Contracts.ServiceContracts;

namespace Jalbeno.WCF.MasterDataService.Implementations
{
    /// <summary>
    /// Serves master data: the seasons, mapped by MasterDataServiceMappingProfile.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class MasterDataService : IMasterDataService
    {
        private readonly IMapper m_mapper;

        public MasterDataService(IMapper mapper)
        {
            m_mapper = mapper;
        }

        public Season[] GetSeasons()
        {
            // Runs on every call, before ts_evt.aktConnection is read.
            Jalbenov4Utilities.Initialize();
            return m_mapper.Map<Season[]>(new ts_DataSeason_C(ts_evt.aktConnection));
        }

        /// <summary>
        /// WCF calls a public static Configure(ServiceConfiguration) on the service class when
        /// building the host; here it sets up the HTTP endpoint for IMasterDataService from
        /// Settings.Default.
        /// </summary>
        public static void Configure(ServiceConfiguration config)
        {
            config.ConfigureServiceForHttp<IMasterDataService>(Settings.Default);
        }
    }
}
