/*
 * Converts exceptions that escape service operations into a generic ServiceException fault, and
 * logs each of them through Common.Logging.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Common.Logging;
using Jalbeno.WCF.Common.Contracts.DataContracts;

namespace Jalbeno.WCF.Common
{
    public class CommonLoggingErrorHandler : IErrorHandler
    {
        static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // Faults the service raised on purpose reach the client unchanged; only other
            // exceptions are replaced.
            if (error is FaultException)
            {
                return;
            }
            // The replacement is always flagged critical and carries a fixed message, so the
            // exception text appears only in the log.
            FaultException<ServiceException> genericFault = new FaultException<ServiceException>(ExceptionManager.HandleException("Unknown internal service error. For details see log file.", true));
            fault = Message.CreateMessage(version, genericFault.CreateMessageFault(), genericFault.Action);
        }

        public bool HandleError(Exception error)
        {
            Logger.Error("Unhandled Exception", error);
            return false;
        }
    }
}
