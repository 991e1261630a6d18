// Stand-in for System.ServiceModel.ServiceConfiguration of .NET Framework 4.5, which Mono's WCF lacks.
// .NET calls a service class's static Configure(ServiceConfiguration) while the ServiceHost is built; Apply
// does the same for a host built by Mono. EnableProtocol adds an endpoint for each [ServiceContract]
// interface of the service at each base address of the binding's scheme.
using System.Linq;
using System.Reflection;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace System.ServiceModel
{
    public class ServiceConfiguration
    {
        private readonly ServiceHost m_host;

        public ServiceConfiguration(ServiceHost host)
        {
            m_host = host;
        }

        public ServiceDescription Description => m_host.Description;

        public void EnableProtocol(Binding binding)
        {
            var contracts = Description.ServiceType.GetInterfaces()
                .Where(i => i.GetCustomAttributes(typeof(ServiceContractAttribute), false).Any());
            foreach (var baseAddress in m_host.BaseAddresses.Where(a => a.Scheme == binding.Scheme))
            {
                foreach (var contract in contracts)
                {
                    m_host.AddServiceEndpoint(contract, binding, baseAddress);
                }
            }
        }

        /// <summary>
        /// Calls the service's static Configure(ServiceConfiguration), if it has one. Returns false if not.
        /// </summary>
        public static bool Apply(ServiceHost host)
        {
            var configure = host.Description.ServiceType.GetMethod("Configure",
                BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy, null,
                new[] { typeof(ServiceConfiguration) }, null);
            if (configure == null)
            {
                return false;
            }

            configure.Invoke(null, new object[] { new ServiceConfiguration(host) });
            return true;
        }
    }
}
