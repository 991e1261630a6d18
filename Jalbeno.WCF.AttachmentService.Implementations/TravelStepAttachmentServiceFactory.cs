/*
 * Unity-based service host factory for the travel-step attachment service. It initializes
 * Jalbenov4Utilities, adds the logging extension, and registers the settings service and the
 * implementation so the service constructor's dependencies resolve.
 */
using Jalbeno.Core.Settings;
using Jalbeno.Framework.Logging.Unity;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using Unity;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    public class TravelStepAttachmentServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory
    {
        protected override void ConfigureContainer(IUnityContainer container)
        {
            Jalbenov4Utilities.Initialize();

            container.AddNewExtension<LogExtension>();
            container.RegisterType<ISettingsService, SettingsService>();
            container.RegisterType<ITravelStepAttachmentService, TravelStepAttachmentService>();
        }
    }
}
