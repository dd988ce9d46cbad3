/*
 * Builds the GNSS settings page from a correction source view, a position output view and a
 * vertical adjustment view inside a scroll view. The correction source view gets CreateView as a
 * callback, so it can rebuild the whole page content, and the field points at the latest instance.
 * Appearing attaches the mount point updater's event handler; disappearing, or an outside call to
 * Finish, calls the view's Finish.
 */
using TMM.Pages.Views;
using Xamarin.Forms;

namespace TMM
{
    public class GnssSettingsPage : BasePage
    {
        private readonly ApplicationInstance instance;
        /// <summary>
        /// Replaced on every CreateView call; OnAppearing, OnDisappearing and Finish act on
        /// whichever instance is current.
        /// </summary>
        private CorrectionSourceSettingsView correctionSourceSettingsView;

        public GnssSettingsPage(ApplicationInstance instance)
        {
            this.instance = instance;
            Title = "GNSSConfiguration".Translate();
            CreateView();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            correctionSourceSettingsView.MountPointUpdater.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            correctionSourceSettingsView.Finish();
            base.OnDisappearing();
        }

        /// <summary>
        /// Reached only when the page was opened for a calling app; from the menu, MainPage
        /// handles Back. Leaving goes through AfterIntentPage, which returns OK to the caller.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!instance.AllowBackButton)
                return true;

            instance.AfterIntentPage();
            return true;
        }

        internal void Finish()
        {
            correctionSourceSettingsView.Finish();
        }

        private void CreateView()
        {
            var contentLayout = new MainContentLayout() { Orientation = StackOrientation.Vertical };

            // Passing CreateView lets this view trigger a full rebuild, which discards it and
            // creates a fresh one.
            correctionSourceSettingsView = new CorrectionSourceSettingsView(CreateView);

            contentLayout.Children.Add(correctionSourceSettingsView);
            contentLayout.Children.Add(new PositionOutputView() { Margin = new Thickness(0)});
            contentLayout.Children.Add(new VerticalAdjustmentSettingsView());

            var scrollLayout = new ScrollView { Orientation = ScrollOrientation.Vertical, Content = contentLayout };

            Content = scrollLayout;
        }
    }
}
