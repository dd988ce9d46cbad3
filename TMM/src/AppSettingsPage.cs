/*
 * Builds a scrolling settings page that stacks three views in order: location sharing, battery
 * optimization and unit settings. The battery view is kept in a field so that each time the page
 * appears, its view model can refresh the battery settings it displays.
 */
using TMM.Pages;
using Brimeto.Ssi.Interfaces.Corrections;
using Xamarin.Forms;

namespace TMM
{
    public class AppSettingsPage : BasePage
    {
        private Pages.Views.SetupBatteryOptimizationView batteryView;
        public AppSettingsPage(ApplicationInstance instance)
        {
            Title = "Application Settings";

            MainContentLayout layout = new MainContentLayout { Orientation = StackOrientation.Vertical };

            #region Share Location Settings
            // added to start of list to share position
            layout.Children.Add(new Pages.Views.ShareLocationView());
            #endregion

            #region Battery Optimization Settings
            // added to list to do battery optimization

            batteryView = new Pages.Views.SetupBatteryOptimizationView();
            layout.Children.Add(batteryView);
            #endregion

            #region Start Setup
            layout.Children.Add(
	            new Pages.Views.UnitSettingsView {Margin = new Thickness(0) });

            #endregion

            var scrollView = new ScrollView { Orientation = ScrollOrientation.Vertical };
            scrollView.Content = layout;
            Content = scrollView;

        }
		
		protected override void OnAppearing() {
			base.OnAppearing();
			// The view model is read from the battery view's BindingContext with a
			// null-conditional call. If no SetupBatteryOptimizationViewModel is bound, the refresh
			// is skipped.
			var vm = batteryView.BindingContext as Pages.ViewModels.SetupBatteryOptimizationViewModel;
			vm?.UpdateDisplayedBatterySettings();
		}
	}
}
