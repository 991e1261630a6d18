/*
 * Unity-backed WCF host factory: it initializes the shared utilities, adds the logging extension
 * that supplies ILog to UpdateService's constructor, and maps IUpdateService so the container
 * builds each per-call instance.
 */
using Common.Logging;
using Unity;
using Unity.Lifetime;
using Unity.Strategies;
using Unity.Wcf;
using Jalbeno.WCF.Common;
using Jalbeno.WCF.UpdateService.Contracts.ServiceContracts;
using Jalbeno.Framework.Logging.Unity;

namespace Jalbeno.WCF.UpdateService.Implementations {
    public class UpdateServiceFactory : UnityServiceHostFactory {

        protected override void ConfigureContainer(IUnityContainer container) {
            Jalbenov4Utilities.Initialize();
            container.AddNewExtension<LogExtension>();
            container.RegisterType<IUpdateService, UpdateService>();
        }
    }
    
}
