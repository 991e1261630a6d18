/*
 * Fills the Unity container handed to ConfigureContainer: it first calls
 * Jalbenov4Utilities.Initialize, then adds the logging extension and maps ISettingsService and
 * IScoreAttachmentService to SettingsService and ScoreAttachmentService.
 */
using System.ServiceModel;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using Unity;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    public class ScoreAttachmentServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory
    {
        protected override void ConfigureContainer(Unity.IUnityContainer container)
        {
            Jalbenov4Utilities.Initialize();
            container.AddNewExtension<Framework.Logging.Unity.LogExtension>();
            container.RegisterType<Core.Settings.ISettingsService, Core.Settings.SettingsService>();
            container.RegisterType<IScoreAttachmentService, ScoreAttachmentService>();
        }
    }
}
