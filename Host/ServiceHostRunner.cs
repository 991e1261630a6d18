using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Description;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Hosting;
using Jalbeno.Stubs.Web;
using Jalbeno.Stubs.Wcf;
using Unity.Wcf;

namespace Host
{
    /// <summary>
    /// Serves the .svc files of a web folder as IIS would: in an ASP.NET application domain on the folder, it
    /// builds each service's host with the factory the .svc names and opens it at
    /// http://127.0.0.1:PORT/Name.svc.
    /// </summary>
    public class ServiceHostRunner : MarshalByRefObject
    {
        private readonly List<ServiceHost> m_hosts = new List<ServiceHost>();

        /// <summary>
        /// Creates the application domain on <paramref name="webDir"/> (whose bin folder holds this assembly)
        /// and opens every service there. Returns the addresses served, once the services answer.
        /// </summary>
        public static ServiceHostRunner Start(string webDir, int port, out string[] addresses)
        {
            var runner = (ServiceHostRunner)ApplicationHost.CreateApplicationHost(typeof(ServiceHostRunner), "/",
                Path.GetFullPath(webDir).TrimEnd('/') + "/");
            addresses = runner.Open(port);
            return runner;
        }

        public string[] Open(int port)
        {
            var webDir = HostingEnvironment.ApplicationPhysicalPath;
            // Relative paths in the web folder's settings are relative to the web folder.
            Directory.SetCurrentDirectory(webDir);
            WebApplicationSettings.Apply();
            var assemblies = Directory.GetFiles(Path.Combine(webDir, "bin"), "*.dll")
                .Concat(Directory.GetFiles(Path.Combine(webDir, "bin"), "*.exe"))
                .Select(f => Assembly.Load(AssemblyName.GetAssemblyName(f)))
                .ToList();

            // Mono's WCF keeps two pool workers waiting for each channel dispatcher (a service has two: its
            // endpoint's and the help page's), and once past its minimum the pool adds workers slowly. Raised in
            // time, the minimum lets the pool add them at its fastest, ten a second.
            var svcFiles = Directory.GetFiles(webDir, "*.svc").OrderBy(f => f).ToList();
            ThreadPool.GetMinThreads(out var workers, out var io);
            ThreadPool.SetMinThreads(workers + 4 * svcFiles.Count, io);
            foreach (var svc in svcFiles)
            {
                var directive = File.ReadAllText(svc);
                var serviceType = FindType(assemblies, Regex.Match(directive, "Service=\"([^\"]+)\"").Groups[1].Value);
                var factoryType = FindType(assemblies, Regex.Match(directive, "Factory=\"([^\"]+)\"").Groups[1].Value);
                var address = new Uri($"http://127.0.0.1:{port}/{Path.GetFileName(svc)}");

                // What .NET's ServiceHostFactory.CreateServiceHost(string, Uri[]) does, which Mono lacks.
                var factory = Activator.CreateInstance(factoryType);
                var host = (ServiceHost)factoryType.GetMethod("CreateServiceHost", BindingFlags.Instance | BindingFlags.NonPublic,
                        null, new[] { typeof(Type), typeof(Uri[]) }, null)
                    .Invoke(factory, new object[] { serviceType, new[] { address } });

                if (!(host is UnityServiceHost))
                {
                    ApplyConfigure(host);
                }

                // Mono's AspNetCompatibilityRequirementsAttribute throws NotImplementedException when validated;
                // with ASP.NET compatibility off (as here) .NET's checks nothing for a service that allows it.
                host.Description.Behaviors.Remove<AspNetCompatibilityRequirementsAttribute>();
                host.Description.Behaviors.Add(new AuthorizationStepBehavior());
                host.Description.Behaviors.Add(new FaultExceptionErrorHandler());
                host.Open();
                m_hosts.Add(host);
                Console.WriteLine($"Serving {serviceType.FullName} at {address}");
            }

            // A service answers once the workers it waits with are there.
            while (BusyWorkers() < 2 * m_hosts.Sum(h => h.ChannelDispatchers.Count))
            {
                Thread.Sleep(100);
            }

            return m_hosts.SelectMany(h => h.BaseAddresses).Select(a => a.ToString()).ToArray();
        }

        private static int BusyWorkers()
        {
            ThreadPool.GetMaxThreads(out var max, out _);
            ThreadPool.GetAvailableThreads(out var available, out _);
            return max - available;
        }

        public void Close()
        {
            m_hosts.ForEach(h => h.Abort());
            m_hosts.Clear();
        }

        public override object InitializeLifetimeService() => null;

        /// <summary>
        /// Calls the service's Configure(ServiceConfiguration) on a host that Mono built, to the state .NET
        /// reaches: Configure runs before the default behaviors exist, and the factory's authorization
        /// manager is the one that stays.
        /// </summary>
        private static void ApplyConfigure(ServiceHost host)
        {
            var manager = host.Authorization.ServiceAuthorizationManager;
            host.Description.Behaviors.Remove<ServiceAuthorizationBehavior>();
            host.Description.Behaviors.Remove<ServiceDebugBehavior>();
            ServiceConfiguration.Apply(host);

            var authorization = host.Description.Behaviors.Find<ServiceAuthorizationBehavior>();
            if (authorization == null)
            {
                authorization = new ServiceAuthorizationBehavior();
                host.Description.Behaviors.Add(authorization);
            }

            authorization.ServiceAuthorizationManager = manager;
            if (host.Description.Behaviors.Find<ServiceDebugBehavior>() == null)
            {
                host.Description.Behaviors.Add(new ServiceDebugBehavior());
            }
        }

        private static Type FindType(IEnumerable<Assembly> assemblies, string name)
        {
            return assemblies.Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
                   ?? throw new TypeLoadException($"Type {name} is not in the web folder's bin.");
        }
    }
}
