using Jalbeno.Core.InversionOfControl;
using Unity;

namespace Jalbeno.Core.InversionOfControl
{
    /// <summary>
    /// The service locator: resolves from the container that InitializeServiceLocator made current.
    /// </summary>
    public static class Dependency
    {
        public static IUnityContainer Container { get; set; }

        public static T Resolve<T>() => Container.Resolve<T>();

        public static T Resolve<T>(string name) => Container.Resolve<T>(name);
    }
}

namespace Jalbeno.Core.Composite
{
    public static class UnityContainerServiceLocatorExtensions
    {
        /// <summary>
        /// Makes the container the one behind Dependency.Resolve.
        /// </summary>
        public static IUnityContainer InitializeServiceLocator(this IUnityContainer container)
        {
            Dependency.Container = container;
            return container;
        }
    }
}
