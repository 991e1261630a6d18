/*
 * Builds the service host through a Unity container: after initialising Jalbenov4Utilities, it
 * adds logging and registers the settings service and the implementation for its contract, so the
 * service constructor's dependencies resolve.
 */
using Unity;
using Jalbeno.Framework.Logging.Unity;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    public class MeasureParticipationAttachmentServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory
    {
        protected override void ConfigureContainer(IUnityContainer container)
        {
            Jalbenov4Utilities.Initialize();

            container.AddNewExtension<LogExtension>();

            container.RegisterType<Core.Settings.ISettingsService, Core.Settings.SettingsService>();

            container.RegisterType<IMeasureParticipationAttachmentService, MeasureParticipationAttachmentService>();
        }
    }
}
