/*
 * Builds the Unity container for the production attachment service host, adding logging and
 * mapping settings and the service contract to their implementations.
 */
using Jalbeno.Core.Settings;
using Jalbeno.Framework.Logging.Unity;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using Unity;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    public class ProductionAttachmentServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory
    {
        protected override void ConfigureContainer(IUnityContainer container)
        {
            Jalbenov4Utilities.Initialize();

            container.AddNewExtension<LogExtension>();
	        container.RegisterType<ISettingsService, SettingsService>();
			// The host resolves the service from this registration, with the settings service and
			// logger injected into its constructor.
			container.RegisterType<IProductionAttachmentService, ProductionAttachmentService>();
        }
    }
}
