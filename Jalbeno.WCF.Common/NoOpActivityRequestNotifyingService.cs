/*
 * Activity request notifier that sends nothing: both notifications report success, and no settings
 * are provided.
 */
using Jalbeno.Framework;
using Jalbeno.Dispo.ActivityRequests;
using Jalbeno.DataClasses.Dispo;

namespace Jalbeno.WCF.Common
{
    public class NoOpActivityRequestNotifyingService : IActivityRequestNotifyingService
    {
        public OperationResult NotifyPlaningManager(ts_DataActivity activity)
        {
            return OperationResult.Succeeded();
        }

        public OperationResult NotifyRequester(ts_DataActivity activity)
        {
            return OperationResult.Succeeded();
        }

        /// <summary>
        /// Returns null, not an empty settings object.
        /// </summary>
        public ActivityRequestSettings ActivityRequestSettings
        {
            get { return null; }
        }
    }
}
