/*
 * Shows a popup asking whether to connect to the current instrument, with the page itself as its
 * binding context. Connect either restarts RTK on a running GNSS session or starts GNSS, then
 * closes the popup and shows the summary page; Cancel only closes the popup.
 */
using Rg.Plugins.Popup.Pages;
using TMM.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectPopupView : PopupPage
    {
        public ConnectPopupView()
        {
            // The instrument name fills the translated format text and "?" is added after it, all
            // before BindingContext is set, since this getter-only property raises no change
            // notice.
            ConnectText = string.Format("connectWithDevice".Translate(), DependencyService.Get<ApplicationModel>().CurrentInstrumentDisplayName) + "?";
            InitializeComponent();
            BindingContext = this;
        }

        public string ConnectText { get; }

        /// <summary>
        /// Each read of this property builds a new RelayCommand.
        /// </summary>
        public RelayCommand ConnectCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    ApplicationModel appModel = DependencyService.Get<ApplicationModel>();
                    // A session that is already running gets only an RTK restart rather than a
                    // second start.
                    if (appModel.IsGnssRunning)
                    {
                        appModel.GnssHelper.RestartRtk();
                    }
                    else
                    {
                        DependencyService.Get<ApplicationModel>().IsGnssRunning = true;
                    }
                    // PopAsync is not awaited, so the summary page is requested without waiting
                    // for the popup to close; if MainPage is not a MainPage, no page is shown.
                    RgPluginsPopupManager.PopAsync(true);
                    (Application.Current.MainPage as MainPage)?.ShowSummaryPage();
                });
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    RgPluginsPopupManager.PopAsync(true);
                });
            }
        }
    }
}
