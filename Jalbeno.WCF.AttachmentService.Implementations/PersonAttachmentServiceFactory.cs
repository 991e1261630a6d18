/*
 * Fills the Unity container for a host factory with JWT authorization, registering logging,
 * settings and the person attachment service so the service and its dependencies can be resolved.
 */
using Unity;

using Jalbeno.Core.Settings;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.Framework.Logging.Unity;

using Jalbeno.WCF.Common;


namespace Jalbeno.WCF.AttachmentService.Implementations
{
    public class PersonAttachmentServiceFactory: JwtAuthorizationManagerUnityServiceHostFactory
    {
        protected override void ConfigureContainer(Unity.IUnityContainer container)
        {
            Jalbenov4Utilities.Initialize();

            container.AddNewExtension<LogExtension>();
            container.RegisterType<ISettingsService, SettingsService>();

            // No lifetime manager is given, so Unity builds a new instance on each resolve.
            container.RegisterType<IPersonAttachmentService, PersonAttachmentService>();
        }
    }
}
