/*
 * Builds the Unity container for the JWT-authorizing WCF host factory, initializing the framework
 * and registering the types OrderAttachmentService is resolved with.
 */
using Jalbeno.Core.Settings;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using Unity;
using Unity.Extension;
using Unity.Lifetime;

namespace Jalbeno.WCF.AttachmentService.Implementations {
    public class OrderAttachmentServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory {
        /// <summary>
        /// For registering types, configure Jalbeno4 Framework.. Add more types if required
        /// </summary>
        /// <param name="container">Container</param>
        protected override void ConfigureContainer(IUnityContainer container) {
            Jalbenov4Utilities.Initialize();

            container.AddNewExtension<Jalbeno.Framework.Logging.Unity.LogExtension>();
            // Without a lifetime manager, Unity creates a new instance on every resolution, which
            // matches the per-call instancing of the service.
            container.RegisterType<ISettingsService, SettingsService>();
            container.RegisterType<IOrderAttachmentService, OrderAttachmentService>();
        }
    }
}
