/*
 * Builds the on-demand page: a PAYG view followed by an error hint, inside a scroll view. The hint
 * is visible when either the receiver check or the claim check on the app model fails, and that is
 * decided once at construction, not on each appearance. Appearing with network connectivity
 * reloads PAYG claims in the background and then enables the subscription picker; Back is always
 * consumed and, when allowed, passes to AfterIntentPage.
 */
using System.Threading.Tasks;
using Brimeto.Ssi.Interfaces.Subscriptions;
using TMM.Pages.Views;
using Xamarin.Forms;

namespace TMM
{
    public class OnDemandPage : BasePage
    {
        private readonly ApplicationInstance instance;
        private readonly MainContentLayout mainContentLayout;

        public OnDemandPage(ApplicationInstance instance)
        {
            this.instance = instance;
            Title = "payg".Translate();

            mainContentLayout = new MainContentLayout() { Orientation = StackOrientation.Vertical };
            mainContentLayout.Children.Add(new PaygView(true));
            var scrollLayout = new ScrollView() { Orientation = ScrollOrientation.Vertical, Content = mainContentLayout };
            Content = scrollLayout;

            var appModel = DependencyService.Get<ApplicationModel>();
            var onDemandHint = new ErrorView("genericErrorHeader", "OnDemandNotAvailableError") { IsVisible = !appModel.GnssHelper.IsCatalystReceiver || !appModel.PaygVM.CanExtendOrStartClaim };
            mainContentLayout.Children.Add(onDemandHint);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var appModel = DependencyService.Get<ApplicationModel>();
            if (DependencyService.Get<IOsSpecific>().HasNetworkConnectivity)
            {
                // ShowPicker is set on the same background task right after LoadPaygClaims
                // returns.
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
                return true;
            }

            instance.AfterIntentPage();

            return true;
        }
    }
}
