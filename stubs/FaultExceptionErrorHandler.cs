// Stand-in for .NET's dispatcher sending a FaultException that an operation throws to the client as a fault
// with its reason and code: Mono's dispatcher sends such a fault (unless its detail type is a declared fault
// contract) as a generic "internal error".
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Jalbeno.Stubs.Wcf
{
    public class FaultExceptionErrorHandler : IErrorHandler, IServiceBehavior
    {
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (fault == null && error is FaultException faultException)
            {
                var messageFault = faultException.CreateMessageFault();
                if (string.IsNullOrEmpty(messageFault.Code?.Name))
                {
                    // Mono gives FaultException(reason) a code without a name, which it cannot write.
                    messageFault = MessageFault.CreateFault(FaultCode.CreateSenderFaultCode(null), faultException.Reason);
                }

                fault = Message.CreateMessage(version, messageFault, faultException.Action);
            }
        }

        public bool HandleError(Exception error) => false;

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                channelDispatcher.ErrorHandlers.Add(this);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }
    }
}
