/*
 * Shows a calibration menu of up to three buttons and swaps the page content for whichever
 * calibration view is chosen. Each button is shown only when the GNSS helper reports support for
 * that calibration. Every calibration view gets ShowSelectionView as a callback, so it returns to
 * the menu by rebuilding it. Content is always a ScrollView wrapping a MainContentLayout, and
 * OnBackButtonPressed depends on that shape to find the active view and cancel it.
 */
using System.Linq;
using System.Windows.Input;
using TMM.Model.BusinessLogic;
using TMM.Pages.Views;
using Xamarin.Forms;

namespace TMM.Pages
{
    class CalibrationPage : BasePage
    {
        public CalibrationPage()
        {
            Title = "calibration".Translate();
            ShowSelectionView();
        }

        /// <summary>
        /// Rebuilds the whole menu on each call, so button visibility and enabled state are read
        /// again from the helper every time a view returns here.
        /// </summary>
        private void ShowSelectionView()
        {
            var tpsdkHelper = DependencyService.Get<ApplicationModel>().GnssHelper;

            var mainContentLayout = new MainContentLayout {Orientation = StackOrientation.Vertical};
            mainContentLayout.Children.Add(new Button
            {
                Text = "tiltCalibration".Translate(),
                Command = ShowTiltCalibrationCommand,
                IsVisible = tpsdkHelper.IsTiltCalibrationSupported()
            });
            // An unsupported bias calibration hides the button. A supported one with inertial
            // navigation mode off leaves the button visible but disabled.
            mainContentLayout.Children.Add(new Button
            {
                Text = "biasCalibration".Translate(),
                Command = ShowBiasCalibrationCommand,
                IsVisible = tpsdkHelper.IsBiasCalibrationSupported(),
                IsEnabled = !tpsdkHelper.IsInertialNavigationModeOff()
            });
            mainContentLayout.Children.Add(new Button
            {
                Text = "poleBiasCalibration".Translate(),
                Command = ShowPoleBiasCalibrationCommand,
                IsVisible = tpsdkHelper.IsPoleBiasCalibrationSupported()
            });

            Content = new ScrollView { Orientation = ScrollOrientation.Vertical, Content = mainContentLayout };
        }

        /// <summary>
        /// Each read of this property creates a new RelayCommand. The menu reads it once, when it
        /// builds the button.
        /// </summary>
        public ICommand ShowBiasCalibrationCommand => new RelayCommand(ExecuteShowBiasCalibrationCommand);

        private void ExecuteShowBiasCalibrationCommand(object obj)
        {
            var mainContentLayout = new MainContentLayout {Orientation = StackOrientation.Vertical};
            // Passing ShowSelectionView lets the view restore the menu when it finishes or is
            // dismissed.
            mainContentLayout.Children.Add(new BiasCalibrationView(ShowSelectionView));

            Content = new ScrollView { Orientation = ScrollOrientation.Vertical, Content = mainContentLayout };
        }

        public ICommand ShowTiltCalibrationCommand => new RelayCommand(ExecuteShowTiltCalibrationCommand);

        private void ExecuteShowTiltCalibrationCommand(object obj)
        {
            var mainContentLayout = new MainContentLayout {Orientation = StackOrientation.Vertical};
            mainContentLayout.Children.Add(new TiltCalibrationView(ShowSelectionView));

            Content = new ScrollView { Orientation = ScrollOrientation.Vertical, Content = mainContentLayout };
        }

        public ICommand ShowPoleBiasCalibrationCommand => new RelayCommand(ExecuteShowPoleBiasCalibrationCommand);

        private void ExecuteShowPoleBiasCalibrationCommand(object obj)
        {
            var mainContentLayout = new MainContentLayout {Orientation = StackOrientation.Vertical};
            mainContentLayout.Children.Add(new PoleBiasCalibrationView(ShowSelectionView));

            Content = new ScrollView { Orientation = ScrollOrientation.Vertical, Content = mainContentLayout };
        }

        protected override bool OnBackButtonPressed()
        {
            // Walks ScrollView, then MainContentLayout, then its first child. If any step has an
            // unexpected type, or the binding context is not an IMUCalibrationHelper (as on the
            // menu), helper is null and nothing is cancelled.
            var helper = ((Content as ScrollView)?.Children.First() as MainContentLayout)?.Children.First()?.BindingContext as IMUCalibrationHelper;
            // Cancelling before the base back handling stops a running calibration when the user
            // leaves the page.
            helper?.CancelCommand.Execute(null);

            return base.OnBackButtonPressed();
        }

    }
}
