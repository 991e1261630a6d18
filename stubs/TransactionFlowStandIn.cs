// Stand-in for .NET's transaction flow binding element on a client channel, which does nothing while the
// binding does not flow transactions: Mono's, which NetTcpBinding always adds, opens a TransactionScope on
// the thread that opens the channel factory and never disposes it, so that the thread's later database
// work fails ("The current TransactionScope is already complete"). Mono's element flows no transaction,
// so leaving it out loses nothing.
using System.Linq;
using System.ServiceModel.Channels;

namespace Jalbeno.Stubs.Wcf
{
    public static class TransactionFlowStandIn
    {
        public static Binding WithoutTransactionFlow(Binding binding)
        {
            return new CustomBinding(binding.CreateBindingElements().Where(e => !(e is TransactionFlowBindingElement)));
        }
    }
}
