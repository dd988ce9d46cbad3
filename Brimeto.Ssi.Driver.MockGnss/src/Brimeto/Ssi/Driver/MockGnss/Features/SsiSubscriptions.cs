/*
 * Reports a fixed subscription state for a mock receiver: xFill and RTX are listed as supported,
 * but only RTX is reported as held and returned.
 */
using System.Collections.Generic;
using Brimeto.Ssi.DriverCommon.Interfaces;
using Brimeto.Ssi.DriverCommon.Interfaces.Subscriptions;
using Brimeto.Ssi.Interfaces.Gnss.Subscriptions;
using Brimeto.Ssi.Interfaces.Subscriptions;

namespace Brimeto.Ssi.Driver.MockGnss.Features
{
    public class SsiSubscriptions : SsiSubscriptionsBase
    {
        public override IEnumerable<SubscriptionType> ListSupportedSubscriptionTypes()
        {
            yield return SubscriptionTypeGnss.xFill;
            yield return SubscriptionTypeGnss.RTX;
        }

        public override bool HasSubscription(SubscriptionType subscriptionType) => subscriptionType == SubscriptionTypeGnss.RTX;

        /// <summary>
        /// Each call builds a new subscription that runs from the current local time to 30 days
        /// later; any other type, xFill included, yields null.
        /// </summary>
        public override ISubscription GetSubscription(SubscriptionType subscriptionType) => HasSubscription(subscriptionType)
                ? new Subscription(subscriptionType, System.DateTime.Now, System.DateTime.Now.AddDays(30), "")
                : null;
    }
}
