/*
 * Plain data holder for one licensed subscription, with a copy constructor that copies its three
 * string properties into a new instance.
 */
namespace TMM
{
    /// <summary>
    /// A licensed subscription of the current user
    /// </summary>
    public class Subscription
    {
        public Subscription()
        {
        }

        public Subscription(Subscription subscription)
        {
            Sku = subscription.Sku;
            Name = subscription.Name;
            ExpirationDate = subscription.ExpirationDate;
        }

        public string Sku { get; set; }

        public string Name { get; set; }

        public string ExpirationDate { get; set; }
    }
}
