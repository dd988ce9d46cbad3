// Stand-in for the vendor GNSS SDK: GNSS subscription types (Brimeto.Ssi.Interfaces.Gnss.Subscriptions).
using Brimeto.Ssi.Interfaces.Subscriptions;

namespace Brimeto.Ssi.Interfaces.Gnss.Subscriptions
{
	public static class SubscriptionTypeGnss
	{
		public static readonly SubscriptionType xFill = new SubscriptionType("xFill");
		public static readonly SubscriptionType RTX = new SubscriptionType("RTX Standard");
		public static readonly SubscriptionType RTXFast = new SubscriptionType("RTX Fast");
		public static readonly SubscriptionType FieldPointRTX = new SubscriptionType("FieldPoint RTX");
		public static readonly SubscriptionType RangePointRTX = new SubscriptionType("RangePoint RTX");
		public static readonly SubscriptionType ViewPointRTX = new SubscriptionType("ViewPoint RTX");
	}
}
