/*
 * Builds the service host's Unity container: it initializes utilities, adds logging support, and
 * maps the settings and service interfaces to their classes, so each resolved
 * ResourceAttachmentService receives those dependencies through its constructor.
 */
using Jalbeno.Core.Settings;
using Jalbeno.Framework.Logging.Unity;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using Unity;
using Unity.Extension;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    public class ResourceAttachmentServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory
    {
        protected override void ConfigureContainer(IUnityContainer container)
        {
            Jalbenov4Utilities.Initialize();

            container.AddNewExtension<LogExtension>();
            container.RegisterType<ISettingsService, SettingsService>();
            container.RegisterType<IResourceAttachmentService, ResourceAttachmentService>();
        }
    }
}
