using TMM.Pages.Views;
using Xamarin.Forms;

namespace TMM
{
    public class GnssSettingsPage : BasePage
    {
        private CorrectionSourceSettingsView correctionSourceSettingsView;

        /// <summary>
        /// CreateView is also handed to the settings view as a callback, so the whole page content
        /// can be rebuilt from there.
        /// </summary>
        public GnssSettingsPage()
        {
            Title = "GNSSConfiguration".Translate();
            CreateView();
        }

        /// <summary>
        /// Subscribes to mount point list changes only while the page is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            correctionSourceSettingsView.MountPointUpdater.OnAppearing();
        }

        /// <summary>
        /// Finish runs before the base handler so the settings view is shut down first.
        /// </summary>
        protected override void OnDisappearing()
        {
            correctionSourceSettingsView.Finish();
            base.OnDisappearing();
        }

        internal void Finish()
        {
            correctionSourceSettingsView.Finish();
        }

        private void CreateView()
        {
            var contentLayout = new MainContentLayout() { Orientation = StackOrientation.Vertical };

            // A fresh settings view replaces the field on every rebuild, so Finish and OnAppearing
            // always act on the current one.
            correctionSourceSettingsView = new CorrectionSourceSettingsView(CreateView);

            contentLayout.Children.Add(correctionSourceSettingsView);
            contentLayout.Children.Add(new PositionOutputView() { Margin = new Thickness(0)});
            contentLayout.Children.Add(new VerticalAdjustmentSettingsView());

            var scrollLayout = new ScrollView { Orientation = ScrollOrientation.Vertical, Content = contentLayout };

            Content = scrollLayout;
        }
    }
}
