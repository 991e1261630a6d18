// Stand-in for Unity.Wcf's UnityServiceHostFactory (the Unity.Wcf package is not served here): each host
// gets its own container, which the subclass fills in ConfigureContainer; every service instance is
// built from that container. The host calls the service's Configure(ServiceConfiguration) while it is
// built, as .NET does (see ServiceConfiguration.cs).
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Unity.Wcf
{
    public abstract class UnityServiceHostFactory : ServiceHostFactory
    {
        protected abstract void ConfigureContainer(IUnityContainer container);

        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            var container = new UnityContainer();
            ConfigureContainer(container);
            return new UnityServiceHost(container, serviceType, baseAddresses);
        }
    }

    public class UnityServiceHost : ServiceHost
    {
        public UnityServiceHost(IUnityContainer container, Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
            Description.Behaviors.Add(new UnityInstanceBehavior(container));
        }

        protected override void ApplyConfiguration()
        {
            ServiceConfiguration.Apply(this);
            base.ApplyConfiguration();
        }
    }

    public class UnityInstanceBehavior : IServiceBehavior, IInstanceProvider
    {
        private readonly IUnityContainer m_container;
        private Type m_serviceType;

        public UnityInstanceBehavior(IUnityContainer container)
        {
            m_container = container;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            m_serviceType = serviceDescription.ServiceType;
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                foreach (var endpointDispatcher in channelDispatcher.Endpoints)
                {
                    endpointDispatcher.DispatchRuntime.InstanceProvider = this;
                }
            }
        }

        /// <summary>
        /// Resolves straight from the host's container and, on release, disposes the instance if it
        /// is IDisposable; Unity.Wcf instead resolves from a child container made for each instance
        /// context and disposes that child container on release.
        /// </summary>
        public object GetInstance(InstanceContext instanceContext) => m_container.Resolve(m_serviceType);

        public object GetInstance(InstanceContext instanceContext, Message message) => GetInstance(instanceContext);

        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
            (instance as IDisposable)?.Dispose();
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
