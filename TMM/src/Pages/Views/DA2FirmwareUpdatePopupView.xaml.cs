/*
 * Firmware update popup that routes the hardware back button to its view model's cancel command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DA2FirmwareUpdatePopupView : Rg.Plugins.Popup.Pages.PopupPage
    {
        public DA2FirmwareUpdatePopupView()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            ((ViewModels.DA2FirmwareUpdatePopupViewModel)BindingContext).CancelCommand.Execute(null);
            // Returning true marks the press as handled, so the default back-button behavior does
            // not run.
            return true;
        }
    }
}
