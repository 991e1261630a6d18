/*
 * Builds the Unity container that WCF hosting uses to create ResourceObjectAttachmentService
 * instances, with JWT authorization from the base factory. Registering logging and
 * ISettingsService lets Unity satisfy the service constructor.
 */
using Unity;
using Jalbeno.Core.Settings;
using Jalbeno.Framework.Logging;
using Jalbeno.Framework.Logging.Unity;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    public class ResourceObjectAttachmentServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory
    {
        protected override void ConfigureContainer(IUnityContainer container)
        {
            Jalbenov4Utilities.Initialize();

            container.AddNewExtension<LogExtension>();

            container.RegisterType<ISettingsService, SettingsService>();

            container.RegisterType<IResourceObjectAttachmentService, ResourceObjectAttachmentService>();
        }
        
    }
}
