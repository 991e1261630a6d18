/*
 * Lets WCF configuration attach CommonLoggingServiceBehavior to a service: WCF reads BehaviorType
 * for the type and calls CreateBehavior to get a fresh instance.
 */
using System;
using System.ServiceModel.Configuration;

namespace Jalbeno.WCF.Common
{
    public class CommonLoggingBehaviorExtensionElement : BehaviorExtensionElement
    {
        protected override object CreateBehavior()
        {
            return new CommonLoggingServiceBehavior();
        }

        public override Type BehaviorType
        {
            get
            {
                return typeof (CommonLoggingServiceBehavior);
            }
        }
    }
}
