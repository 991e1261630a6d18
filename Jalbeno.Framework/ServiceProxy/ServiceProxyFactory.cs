/*
 * Gives callers a wrapper that runs code against a WCF service of contract T. The wrapper keeps
 * only the binding and address; each Use or Return builds a new ChannelFactory and channel, runs
 * the delegate, then closes the channel and the factory. Any exception aborts the factory and is
 * rethrown, so the caller sees the original error.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Jalbeno.Framework.ServiceProxy
{
    /// <summary>
    /// Calls a WCF service of contract T; each call goes over a channel of its own.
    /// </summary>
    public interface IServiceProxyWrapper<T>
    {
        void Use(Action<T> action);

        TResult Return<TResult>(Func<T, TResult> func);
    }

    public static class ServiceProxyFactory
    {
        public static IServiceProxyWrapper<T> Create<T>(Binding binding, EndpointAddress address)
        {
            return new ServiceProxyWrapper<T>(binding, address);
        }

        private class ServiceProxyWrapper<T> : IServiceProxyWrapper<T>
        {
            private readonly Binding m_binding;
            private readonly EndpointAddress m_address;

            public ServiceProxyWrapper(Binding binding, EndpointAddress address)
            {
                m_binding = Jalbeno.Stubs.Wcf.TransactionFlowStandIn.WithoutTransactionFlow(binding);
                m_address = address;
            }

            public void Use(Action<T> action)
            {
                // Routed through Return with a null result, so both share the same open, close and
                // abort steps.
                Return<object>(s =>
                {
                    action(s);
                    return null;
                });
            }

            /// <summary>
            /// Opens a channel, calls <paramref name="func"/> with it and closes it; aborts it on failure.
            /// </summary>
            public TResult Return<TResult>(Func<T, TResult> func)
            {
                var factory = new ChannelFactory<T>(m_binding, m_address);
                try
                {
                    var channel = factory.CreateChannel();
                    // The result is returned only if both closes succeed; a failing close throws
                    // and discards it.
                    var result = func(channel);
                    ((IClientChannel)channel).Close();
                    factory.Close();
                    return result;
                }
                catch
                {
                    factory.Abort();
                    throw;
                }
            }
        }
    }
}
