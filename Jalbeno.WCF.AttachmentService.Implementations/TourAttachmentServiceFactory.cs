/*
 * Sets up the Unity container behind the JWT-authorizing service host. It initializes
 * Jalbenov4Utilities, adds LogExtension, and maps ISettingsService and ITourAttachmentService to
 * their concrete classes so the service can be built with its constructor arguments.
 */
using Jalbeno.Core.Settings;
using Jalbeno.Framework.Logging.Unity;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using Unity;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    public class TourAttachmentServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory
    {
        protected override void ConfigureContainer(IUnityContainer container)
        {
            Jalbenov4Utilities.Initialize();
            container.AddNewExtension<LogExtension>();
            container.RegisterType<ISettingsService, SettingsService>();
            container.RegisterType<ITourAttachmentService, TourAttachmentService>();
        }
    }
}
