/*
 * Builds a scrollable account page that stacks a subscription view with notes, a PAYG view and a
 * subscription selector. Whenever it appears with network connectivity, it reloads PAYG claims on
 * a background task and only then turns on the subscription picker. Back is always consumed; when
 * the instance allows Back, it first hands control to AfterIntentPage.
 */
using System.Threading.Tasks;
using Brimeto.Ssi.Interfaces.Subscriptions;
using TMM.Pages.Views;
using Xamarin.Forms;

namespace TMM
{
    public class AccountAndSubscriptionsPage : BasePage
    {
        private readonly ApplicationInstance instance;

        public AccountAndSubscriptionsPage(ApplicationInstance instance)
        {
            this.instance = instance;
            Title = "catalystAccount".Translate();

            var pageContent = new MainContentLayout() { Orientation = StackOrientation.Vertical };

            pageContent.Children.Add(new SubscriptionView() { ShowNotes = true });

            var appModel = DependencyService.Get<ApplicationModel>();

            pageContent.Children.Add(new PaygView(true));
            pageContent.Children.Add(new SubscriptionSelectorView());

            var scrollLayout = new ScrollView() { Orientation = ScrollOrientation.Vertical, Content = pageContent };
            Content = scrollLayout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var appModel = DependencyService.Get<ApplicationModel>();
            if (DependencyService.Get<IOsSpecific>().HasNetworkConnectivity)
            {
                // Runs off the UI thread; ShowPicker is set only after LoadPaygClaims returns, so
                // the picker follows the reload.
                Task.Run(() =>
                {
                    appModel.SubscriptionManager.LoadPaygClaims();
                    appModel.SubscriptionManager.ShowPicker = true;
                });
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (!instance.AllowBackButton)
            {
                // Returning true stops Xamarin.Forms from popping the page itself.
                return true;
            }

            instance.AfterIntentPage();

            return true;
        }
    }
}
