using Jalbeno.Framework.Composite.Ioc;
using Unity;

namespace Jalbeno.Framework.Composite.Ioc
{
    public interface IContainerRegistry
    {
    }

    public interface IContainerProvider
    {
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
    }
}

namespace Jalbeno
{
    /// <summary>
    /// The product's wrapper of a Unity container, registered under the container interfaces.
    /// </summary>
    public class UnityContainerExtension : IContainerExtension
    {
        public UnityContainerExtension(IUnityContainer container)
        {
            Instance = container;
        }

        public IUnityContainer Instance { get; }
    }
}
