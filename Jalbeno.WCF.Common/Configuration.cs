/*
 * Extension method that applies a fixed set of behaviors and a single HTTP or HTTPS binding to a
 * WCF service configured in code. Values come from the passed Settings, except the data-service
 * options, which come from Settings.Default. Behaviors go into a collection keyed by type, and
 * only the ASP.NET compatibility attribute is removed before it is added again. EnableTLS then
 * chooses between a transport-secured BasicHttpsBinding and an unsecured BasicHttpBinding. Both
 * share the same timeouts, unlimited sizes and streamed transfer.
 */
using Jalbeno.Framework.Authentication;
using Jalbeno.WCF.Common.Properties;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;

namespace Jalbeno.WCF.Common
{
    /// <summary>
    /// Functionility for configuring a <see cref="ServiceConfiguration"/> programmatically.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public static class Configuration
    {
        /// <summary>
        /// Configures a service for the specified <paramref name="config"/>uration. 
        /// Applies behaviours based on the <paramref name="settings"/>, using a secure https endpoint when TLS is enabled.
        /// Also configures the protocol (http/https) and bindings.
        /// </summary>
        /// <typeparam name="T">The type of the <see cref="ServiceConfiguration"/>.</typeparam>
        /// <param name="config">The config.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="messageEncoding">If not set, service settings will be used instead.</param>
        public static void ConfigureServiceForHttp<T>(this ServiceConfiguration config, Settings settings, WSMessageEncoding? messageEncoding = null)
        {
             
            var isSecureChannel = settings.EnableTLS;
            var serviceMetadataPublished = settings.PublishServiceMetadata;
            var includeExceptionDetail = settings.IncludeExceptionDetailInFaults;
            // An explicit argument wins. Otherwise only the setting "Text", in any case, gives
            // Text encoding, and any other value, null included, falls back to Mtom. Example:
            // "text" gives Text, "Binary" gives Mtom.
            if (messageEncoding == null)
            {
                messageEncoding = string.Equals("Text",
                    settings.MessageEncoding,
                    StringComparison.OrdinalIgnoreCase)
                    ? WSMessageEncoding.Text
                    : WSMessageEncoding.Mtom;
            }

            // The attribute may already be applied to the service class. Removing it first keeps
            // Add from failing on a duplicate type and forces the Allowed mode.
            var existingAttribute = config.Description.Behaviors.FirstOrDefault(x => x is AspNetCompatibilityRequirementsAttribute);
            if (existingAttribute != null)
            {
                config.Description.Behaviors.Remove<AspNetCompatibilityRequirementsAttribute>();
            }

            var aspNetCompatibilityRequirementsAttribute = new AspNetCompatibilityRequirementsAttribute()
                                                           {
                                                               RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed
                                                           };
            config.Description.Behaviors.Add(aspNetCompatibilityRequirementsAttribute);

            // Options are read from the application's default settings, not from the settings
            // argument.
            var options = new JalbenoDataServiceOptions
                (Settings.Default.DataServiceOptionsConfiguration);

            // Custom principal mode with a JwtAuthorizationManager built from those options means
            // that manager performs the access check for each incoming message.
            config.Description.Behaviors.Add(new ServiceAuthorizationBehavior
                                             {
                                                 PrincipalPermissionMode = PrincipalPermissionMode.Custom,
                                                 ServiceAuthorizationManager =
                                                     new JwtAuthorizationManager
                                                     (options)
                                             });

            // Metadata is served over exactly one scheme, the one that matches the binding.
            // Published with TLS gives HTTPS GET only, published without TLS gives HTTP GET only,
            // and unpublished gives neither.
            var httpGetEnabled = serviceMetadataPublished && !isSecureChannel;
            var httpsGetEnabled = serviceMetadataPublished && isSecureChannel;

            config.Description.Behaviors.Add(new ServiceMetadataBehavior { HttpGetEnabled = httpGetEnabled, HttpsGetEnabled = httpsGetEnabled });

            config.Description.Behaviors.Add(new ServiceDebugBehavior { IncludeExceptionDetailInFaults = includeExceptionDetail });

            // Installs the logging error handler on every channel dispatcher when the host opens.
            config.Description.Behaviors.Add(new CommonLoggingServiceBehavior());

            //Binding protocol
            if (isSecureChannel)
            {
                // Open uses the same five minutes as close, while receive allows ten minutes.
                var closeTimeout = TimeSpan.FromMinutes(5);
                var receiveTimeout = TimeSpan.FromMinutes(10);
                var sendTimeout = TimeSpan.FromMinutes(5);

                // Size limits are int.MaxValue and transfer is streamed, so large messages are not
                // rejected for size and are not buffered whole.
                var basicHttpsBinding = new BasicHttpsBinding()
                {
                    CloseTimeout = closeTimeout,
                    OpenTimeout = closeTimeout,
                    ReceiveTimeout = receiveTimeout,
                    SendTimeout = sendTimeout,
                    AllowCookies = true,
                    BypassProxyOnLocal = false,
                    HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                    MaxBufferSize = int.MaxValue,
                    MaxBufferPoolSize = int.MaxValue,
                    MaxReceivedMessageSize = int.MaxValue,
                    MessageEncoding = messageEncoding.Value,
                    TransferMode = TransferMode.Streamed,
                    TextEncoding = Encoding.UTF8,
                    UseDefaultWebProxy = true,
                };
                // Reader quotas are lifted to int.MaxValue as well, so deeply nested or long XML
                // content passes the reader without quota errors.
                basicHttpsBinding.ReaderQuotas.MaxDepth = int.MaxValue;
                basicHttpsBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                basicHttpsBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                basicHttpsBinding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
                basicHttpsBinding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
                // Transport security provides TLS only. Clients present no HTTP credential, which
                // leaves authentication to the authorization manager added above.
                basicHttpsBinding.Security.Mode = BasicHttpsSecurityMode.Transport;
                basicHttpsBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;

                config.EnableProtocol(basicHttpsBinding);
            }
            else
            {
                // Same timeouts as the HTTPS branch: open and close five minutes, receive ten.
                var closeTimeout = TimeSpan.FromMinutes(5);
                var receiveTimeout = TimeSpan.FromMinutes(10);
                var sendTimeout = TimeSpan.FromMinutes(5);

                // Matches the HTTPS binding settings, so switching EnableTLS changes only the
                // scheme and the security mode.
                var basicHttpBinding = new BasicHttpBinding()
                {
                    CloseTimeout = closeTimeout,
                    OpenTimeout = closeTimeout,
                    ReceiveTimeout = receiveTimeout,
                    SendTimeout = sendTimeout,
                    AllowCookies = true,
                    BypassProxyOnLocal = false,
                    HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                    MaxBufferSize = int.MaxValue,
                    MaxBufferPoolSize = int.MaxValue,
                    MaxReceivedMessageSize = int.MaxValue,
                    MessageEncoding = messageEncoding.Value,
                    TransferMode = TransferMode.Streamed,
                    TextEncoding = Encoding.UTF8,
                    UseDefaultWebProxy = true,
                };
                basicHttpBinding.ReaderQuotas.MaxDepth = int.MaxValue;
                basicHttpBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                basicHttpBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                basicHttpBinding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
                basicHttpBinding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
                // No transport or message security on this binding, so requests travel as plain
                // HTTP.
                basicHttpBinding.Security.Mode = BasicHttpSecurityMode.None;
                basicHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;

                config.EnableProtocol(basicHttpBinding);
            }
        }
    }
}
