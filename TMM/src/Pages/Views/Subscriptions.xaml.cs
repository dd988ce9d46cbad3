/*
 * Rebuilds the subscription list and the license warning from the application model. Refresh
 * clears the container, adds four views per subscription (SKU, name, expiry text, divider), then
 * checks the current account's remaining license days. AlertMessage turns that day count into the
 * warning text.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Subscriptions : ContentView
    {
        /// <summary>
        /// The warning shows at or below this many days: 7 shows it, 8 hides it.
        /// </summary>
        private const int EXPIRY_ALL_OK = 7;
        /// <summary>
        /// An expiration date equal to this string is treated as no date, so the expiry label stays
        /// empty.
        /// </summary>
        private const string NULL_DATE = "2500-12-31T23:59:59";

		public Subscriptions ()
		{
            InitializeComponent ();
		}
        public void Refresh()
        {
            Color textColor = (Color)Application.Current.Resources["col_brimeto_gray"];
            // Clearing first lets Refresh run again without duplicating rows.
            SubscriptionContainer.Children.Clear();
            foreach (Subscription s in DependencyService.Get<ApplicationModel>().SubscriptionManager.Subscriptions)
			{
                string expiry = string.Empty;
                if (!s.ExpirationDate.Equals(string.Empty) && !s.ExpirationDate.Equals(NULL_DATE))
				{
                    expiry = "expiry".Translate() + ": " + s.ExpirationDate + " UTC";
				}
                Label sku = new Label() { Text = s.Sku, TextColor = textColor };
                Label name = new Label() { Text = s.Name, TextColor = textColor };
                Label date = new Label() { Text = expiry, TextColor = textColor };
                BoxView divider = new BoxView() { HeightRequest = 1, BackgroundColor = (Color)Application.Current.Resources["col_gray_light"] };

                SubscriptionContainer.Children.Add(sku);
                SubscriptionContainer.Children.Add(name);
                SubscriptionContainer.Children.Add(date);
                SubscriptionContainer.Children.Add(divider);
            }

            Account a = DependencyService.Get<ApplicationModel>().CurrentUserAccount;
            bool isPayg = a.GetPaygDetails() != null;
            int daysRemaining = a.GetLicenseDaysRemaining(Constants.ApplicationId);
            // Pay-as-you-go accounts (non-null details) never see the warning, whatever the day
            // count.
            if((daysRemaining <= EXPIRY_ALL_OK) && !isPayg)
			{
                ExpireLabel.IsVisible = true;
                ExpireLabel.Text = AlertMessage(daysRemaining);
			}
			else
			{
                ExpireLabel.IsVisible = false;
            }
        }
        public string AlertMessage(int daysRemaining)
        {
            // Only -1 and 0 get fixed messages; any other value, including numbers below -1, goes
            // through the day-count format.
            if (daysRemaining == -1)
            {
                return "notLicensedMsg".Translate();
            }
            if (daysRemaining == 0)
            {
                return "licenseExpiredMsg".Translate();
            }
            return String.Format("licenseExpiryMsgFormat".Translate(), Format.DayCount(daysRemaining));
        }
    }
}
