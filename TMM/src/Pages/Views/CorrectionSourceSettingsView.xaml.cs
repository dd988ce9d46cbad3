/*
 * Connects the correction source settings controls to their view model: the epoch and server field
 * handlers pass their events straight through, while changing the GNSS or correction source
 * selection calls a caller-supplied callback to rebuild the view. Finish saves the settings and
 * then notifies the mount point updater.
 */
using TMM.Pages.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CorrectionSourceSettingsView : ContentView
    {
        public readonly MountPointUpdater MountPointUpdater;

        private System.Action recreateView;
        
        public CorrectionSourceSettingsView(System.Action recreateView)
        {
            InitializeComponent();
            // The updater gets whatever BindingContext holds after InitializeComponent has loaded
            // the XAML.
            MountPointUpdater = new MountPointUpdater(ViewModel);
            // A null callback is allowed; the source change handlers then skip the rebuild.
            this.recreateView = recreateView;
        }

        /// <summary>
        /// The cast runs on every access, so it follows later BindingContext changes and throws if
        /// that context is another type.
        /// </summary>
        private CorrectionSourceSettingsViewModel ViewModel => (CorrectionSourceSettingsViewModel)BindingContext;

        private void GnssSourceIndexChanged(object sender, System.EventArgs e)
        {
            // The view model is updated before the rebuild.
            ViewModel.GnssSourceIndexChanged();
            recreateView?.Invoke();
        }

        private void CorrectionSourceIndexChanged(object sender, System.EventArgs e)
        {
            recreateView?.Invoke();
        }

        private void EpochSwitchToggled(object sender, ToggledEventArgs e)
        {
            ViewModel.EpochSwitchToggled(sender, e);
        }

        private void EpochTextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.EpochTextChanged(sender, e);
        }

        private void EpochUnfocused(object sender, FocusEventArgs e)
        {
            ViewModel.EpochUnfocused(sender, e);
        }

        internal void Finish()
        {
            // Settings are saved before the updater is told the view is disappearing.
            ViewModel.SaveSettings();
            MountPointUpdater.OnDisappearing();
        }

        private void ServerURL_OnUnfocused(object sender, FocusEventArgs e)
        {
            ViewModel.ServerURL_OnUnfocused(sender, e);
        }
        private void ServerPort_OnUnfocused(object sender, FocusEventArgs e)
        {
            ViewModel.ServerPort_OnUnfocused(sender, e);
        }

        private void ServerAccount_OnUnfocused(object sender, FocusEventArgs e)
        {
            ViewModel.ServerAccount_OnUnfocused(sender, e);
        }

        private void ServerPassword_OnUnfocused(object sender, FocusEventArgs e)
        {
            ViewModel.ServerPassword_OnUnfocused(sender, e);
        }
    }
}
