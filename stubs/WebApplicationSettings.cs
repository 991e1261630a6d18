// Stand-in for ASP.NET's reading of application settings from the application's Web.config: in an ASP.NET
// application domain, Mono's settings provider reads them from machine.config instead. Apply points it at the
// domain's own configuration file; call it in the domain before any settings are read.
using System;
using System.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Jalbeno.Stubs.Web
{
    public static class WebApplicationSettings
    {
        public static void Apply()
        {
            var provider = typeof(LocalFileSettingsProvider).Assembly.GetType("System.Configuration.CustomizableFileSettingsProvider");
            RuntimeHelpers.RunClassConstructor(provider.TypeHandle);
            provider.GetField("webConfigurationFileMapType", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, typeof(ApplicationConfigurationFileMap));
        }

        /// <summary>
        /// Created by Mono's settings provider, which takes its file as the one to read settings from.
        /// </summary>
        public class ApplicationConfigurationFileMap : ConfigurationFileMap
        {
            public ApplicationConfigurationFileMap() : base(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
            {
            }
        }
    }
}
