/*
 * Configures the Unity container that the JWT-authorizing host factory uses to build
 * MeasureTypeAttachmentService for each call, supplying its logging and settings dependencies.
 */
using Jalbeno.Core.Settings;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.Framework.Logging.Unity;
using Jalbeno.WCF.Common;

using Unity;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    public class MeasureTypeAttachmentServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory
    {
        protected override void ConfigureContainer(IUnityContainer container)
        {
            Jalbenov4Utilities.Initialize();

            container.AddNewExtension<LogExtension>();
            container.RegisterType<ISettingsService, SettingsService>();
            container.RegisterType<IMeasureTypeAttachmentService, MeasureTypeAttachmentService>();
        }
    }
}
