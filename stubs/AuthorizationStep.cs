// Stand-in for the authorization step of .NET's WCF dispatcher, which Mono's WCF never runs: before each
// call it gives the call an (empty) security context where the binding has none, asks the host's
// ServiceAuthorizationManager, refuses the call when the manager says no, and with
// PrincipalPermissionMode.Custom makes the "Principal" of the authorization context the thread's principal.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IdentityModel.Policy;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;
using System.Threading;

namespace Jalbeno.Stubs.Wcf
{
    public class AuthorizationStepBehavior : IServiceBehavior
    {
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            var step = new AuthorizationStep(serviceDescription.Behaviors.Find<ServiceAuthorizationBehavior>());
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                foreach (var endpointDispatcher in channelDispatcher.Endpoints)
                {
                    foreach (var operation in endpointDispatcher.DispatchRuntime.Operations)
                    {
                        operation.CallContextInitializers.Insert(0, step);
                    }
                }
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

    public class AuthorizationStep : ICallContextInitializer
    {
        private readonly ServiceAuthorizationBehavior m_authorization;

        public AuthorizationStep(ServiceAuthorizationBehavior authorization)
        {
            m_authorization = authorization;
        }

        public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
        {
            var operationContext = OperationContext.Current;
            if (operationContext.IncomingMessageProperties.Security == null)
            {
                operationContext.IncomingMessageProperties.Security = new SecurityMessageProperty
                {
                    ServiceSecurityContext = new ServiceSecurityContext(new ReadOnlyCollection<IAuthorizationPolicy>(new List<IAuthorizationPolicy>()))
                };
            }

            var manager = m_authorization?.ServiceAuthorizationManager;
            if (manager != null && !manager.CheckAccess(operationContext, ref message))
            {
                throw new FaultException(new FaultReason("Access is denied."), FaultCode.CreateSenderFaultCode("FailedAuthentication", "http://schemas.xmlsoap.org/ws/2005/02/sc"));
            }

            var previous = Thread.CurrentPrincipal;
            if (m_authorization?.PrincipalPermissionMode == PrincipalPermissionMode.Custom
                && operationContext.ServiceSecurityContext.AuthorizationContext.Properties.TryGetValue("Principal", out var principal)
                && principal is IPrincipal)
            {
                Thread.CurrentPrincipal = (IPrincipal)principal;
            }

            return previous;
        }

        public void AfterInvoke(object correlationState)
        {
            Thread.CurrentPrincipal = (IPrincipal)correlationState;
        }
    }
}
