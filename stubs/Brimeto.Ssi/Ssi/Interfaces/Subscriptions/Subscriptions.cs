// Stand-in for the vendor GNSS SDK: subscriptions (Brimeto.Ssi.Interfaces.Subscriptions).
using System;

namespace Brimeto.Ssi.Interfaces.Subscriptions
{
	/// <summary>
	/// A kind of subscription; its text is the display name.
	/// </summary>
	public class SubscriptionType
	{
		readonly string name;

		public SubscriptionType(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}
	}

	public interface ISubscription
	{
		SubscriptionType SubscriptionType { get; }
		DateTime Start { get; }
		DateTime End { get; }
	}

	public class Subscription : ISubscription
	{
		public Subscription(SubscriptionType type, DateTime startDate, DateTime expiryDate, string description)
		{
			SubscriptionType = type;
			Start = startDate;
			End = expiryDate;
		}

		public SubscriptionType SubscriptionType { get; }
		public DateTime Start { get; }
		public DateTime End { get; }
	}

	public interface ISsiSubscriptions : ISsiInterface
	{
		bool HasSubscription(SubscriptionType subscriptionType);
		T GetSubscription<T>(SubscriptionType subscriptionType) where T : class, ISubscription;
	}
}
