/*
 * Service behavior that adds one shared CommonLoggingErrorHandler to every channel dispatcher of
 * the host. Validation and binding parameters are left untouched.
 */
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Jalbeno.WCF.Common
{
    public class CommonLoggingServiceBehavior : IServiceBehavior
    {
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            var errorHandler = new CommonLoggingErrorHandler();
            // Runs when the host builds its dispatchers. The cast expects each dispatcher to be a
            // ChannelDispatcher. A single handler instance serves all of them, because it holds
            // only a static logger.
            foreach (ChannelDispatcherBase dispatcher in serviceHostBase.ChannelDispatchers)
            {
                ((ChannelDispatcher) dispatcher).ErrorHandlers.Add(errorHandler);
            }
        }
    }
}
