/*
 * Builds the Unity container behind the JWT-authorizing service host. It initializes the
 * utilities, adds logging, and maps the settings service and the activity attachment contract, so
 * ActivityAttachmentService is created with its dependencies.
 */
#nullable disable
using Unity;
using Jalbeno.Core.Settings;
using Jalbeno.Framework.Logging.Unity;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    public class ActivityAttachmentServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory
    {
        protected override void ConfigureContainer(IUnityContainer container)
        {
            Jalbenov4Utilities.Initialize();

            container.AddNewExtension<LogExtension>();
            container.RegisterType<ISettingsService, SettingsService>();
            container.RegisterType<IActivityAttachmentService, ActivityAttachmentService>();
        }
    }
}
