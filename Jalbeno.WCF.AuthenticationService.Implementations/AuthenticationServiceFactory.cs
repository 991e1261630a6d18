using Jalbeno.WCF.AuthenticationService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common;
using Jalbeno.Framework.Logging.Unity;
using Jalbeno.Core.Settings;
using Unity;

namespace Jalbeno.WCF.AuthenticationService.Implementations
{
    /// <summary>
    /// Initializes the Unity Container with Type Mappings specific to this service
    /// </summary>
    public class AuthenticationServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory
	{
        /// <summary>
        /// Runs once per host start-up, before any call is served, so every later resolve sees
        /// these mappings.
        /// </summary>
        protected override void ConfigureContainer(IUnityContainer container)
		{
			Jalbenov4Utilities.Initialize();
			
			// Added ahead of the registrations that follow it.
			container.AddNewExtension<LogExtension>();
            // Register service type mappings here
            container.RegisterType<IAuthenticationService, AuthenticationService>();
            container.RegisterType<ISettingsService, SettingsService>();
        }
    }
}
