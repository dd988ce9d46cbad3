/*
 * Shows the connection view, GNSS status and satellite status in a scrolling stack, starting the
 * satellite view's work when the page appears and ending it when the page disappears. Every back
 * press is consumed: it does nothing while the application instance disallows back, and otherwise
 * it calls AfterIntentPage.
 */
using Xamarin.Forms;
using TMM.Pages.Views;

namespace TMM
{
    class GnssStatusPage : BasePage
    {
        readonly ApplicationInstance instance;
        SatelliteStatusView satelliteStatusView;

        public GnssStatusPage(ApplicationInstance instance) : base()
        {
            Title = "gnssStatus".Translate();

            this.instance = instance;
            var mainLayout = new MainContentLayout { Orientation = StackOrientation.Vertical };
            mainLayout.Children.Add(new ConnectView());
            mainLayout.Children.Add(new GNSSStatusView());
            satelliteStatusView = new SatelliteStatusView();
            mainLayout.Children.Add(satelliteStatusView);
            ScrollView scrollableMainLayout = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                Content = mainLayout
            };
            Content = scrollableMainLayout;
        }

        protected override void OnDisappearing()
        {
            // Cleanup on disappearing and setup on appearing keep the satellite view's work paired
            // with each time the page is visible.
            satelliteStatusView.DissappearingCleanup();
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            satelliteStatusView.AppearingSetup();
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            if (!instance.AllowBackButton)
                return true;

            instance.AfterIntentPage();
            return true;
        }
    }
}
