/*
 * Sets up the Unity container for the master data service host by initializing shared utilities,
 * adding logging, mapping the service contract to its implementation and registering one mapper
 * built from a mapping profile.
 */
using AutoMapper;
using Unity;
using System.ServiceModel;
using Jalbeno.Framework.Logging.Unity;
using Jalbeno.WCF.Common;
using Jalbeno.WCF.MasterDataService.Contracts.ServiceContracts;

namespace Jalbeno.WCF.MasterDataService.Implementations
{
    public class MasterDataServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory
    {
		protected override void ConfigureContainer(IUnityContainer container)
		{
			Jalbenov4Utilities.Initialize();
			container.AddNewExtension<LogExtension>();

			container.RegisterType<IMasterDataService, MasterDataService>();

			var mapper = new MapperConfiguration(
				cfg => { cfg.AddProfile<MasterDataServiceMappingProfile>(); }).CreateMapper();

			// The mapper is registered as one instance under IMapper, so every resolution shares
			// the same mapper.
			container.RegisterInstance(mapper);
		}
	}
}
