/*
 * Sets up a Unity container for a service host factory: it runs a one-time utility initialization,
 * adds a logging extension, then maps the settings and instrument attachment interfaces to their
 * implementations.
 */
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using Unity;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    public class InstrumentAttachmentServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory
    {
        protected override void ConfigureContainer(Unity.IUnityContainer container)
        {
            Jalbenov4Utilities.Initialize();
            container.AddNewExtension<Framework.Logging.Unity.LogExtension>();
            // With no lifetime manager given, Unity creates a new instance on each resolve.
            container.RegisterType<Core.Settings.ISettingsService, Core.Settings.SettingsService>();
            container.RegisterType<IInstrumentAttachmentService, InstrumentAttachmentService>();
        }
    }
}
