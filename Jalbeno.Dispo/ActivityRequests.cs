// The interface that Jalbeno.WCF.Common implements with a no-op class, as that class declares it.
using Jalbeno.DataClasses.Dispo;
using Jalbeno.Framework;

namespace Jalbeno.Dispo.ActivityRequests
{
    public interface IActivityRequestNotifyingService
    {
        OperationResult NotifyPlaningManager(ts_DataActivity activity);
        OperationResult NotifyRequester(ts_DataActivity activity);
        ActivityRequestSettings ActivityRequestSettings { get; }
    }

    public class ActivityRequestSettings
    {
    }
}
