/*
 * A popup page whose bindings come from a view model built by SetRequest, and which closes that
 * view model whenever the popup disappears.
 */
using Rg.Plugins.Popup.Pages;
using TMM.Model.Data.VerticalAdjustment;
using TMM.Pages.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadGeoidPopupView : PopupPage
    {
        public DownloadGeoidPopupView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call this before the popup disappears, because OnDisappearing expects BindingContext to
        /// hold this view model.
        /// </summary>
        public void SetRequest(DownloadGeoidRequest request)
        {
            BindingContext = new DownloadGeoidViewModel(request);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            (BindingContext as DownloadGeoidViewModel).Close();
        }
    }
}
