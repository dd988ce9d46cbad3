// Stand-in for the vendor GNSS SDK: driver base of the subscriptions interface (Brimeto.Ssi.DriverCommon.Interfaces.Subscriptions).
using System.Collections.Generic;
using Brimeto.Ssi.Interfaces.Subscriptions;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Subscriptions
{
	public abstract class SsiSubscriptionsBase : ISsiSubscriptions
	{
		public abstract IEnumerable<SubscriptionType> ListSupportedSubscriptionTypes();
		public abstract bool HasSubscription(SubscriptionType subscriptionType);
		public abstract ISubscription GetSubscription(SubscriptionType subscriptionType);

		public T GetSubscription<T>(SubscriptionType subscriptionType) where T : class, ISubscription
		{
			return GetSubscription(subscriptionType) as T;
		}
	}
}
