/*
 * A firmware-upgrade view that exposes a bindable command; invoking it calls the static
 * FirmwareUpdateActivity.UpdateEnded.
 */
using TMM.FirmwareUpdate.activity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirmwareUpgradeView : ContentView
    {
        public FirmwareUpgradeView()
        {
            InitializeComponent();
        }
        #region Bind Commands
        /// <summary>
        /// Every read of this property builds a fresh RelayCommand around UpdateEnded.
        /// </summary>
        public RelayCommand OnUpdateEndedTappedCommand => new RelayCommand(UpdateEnded);

        #endregion
        #region Event Handelers

        /// <summary>
        /// The command parameter is ignored.
        /// </summary>
        private void UpdateEnded(object obj)
        {
            FirmwareUpdateActivity.UpdateEnded();
        }
        #endregion
    }
}
