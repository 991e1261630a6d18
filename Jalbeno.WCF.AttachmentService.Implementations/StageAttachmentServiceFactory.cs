/*
 * Builds the Unity container for the JWT-authorizing service host factory. It initializes the
 * shared utilities and adds the logging extension so ILog can be injected. It then maps the
 * settings and stage attachment contracts to their implementations.
 */
using System.ServiceModel;
using Common.Logging;
using Unity;
using Jalbeno.Core;
using Jalbeno.Core.Settings;
using Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using IStageAttachmentService = Jalbeno.WCF.AttachmentService.Contracts.ServiceContracts.IStageAttachmentService;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
	public class StageAttachmentServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory
	{
		protected override void ConfigureContainer(IUnityContainer container)
		{
			Jalbenov4Utilities.Initialize();
			container.AddNewExtension<Jalbeno.Framework.Logging.Unity.LogExtension>();
			container.RegisterType<ISettingsService, SettingsService>();

			container.RegisterType<IStageAttachmentService, StageAttachmentService>();
		}
	}
}
