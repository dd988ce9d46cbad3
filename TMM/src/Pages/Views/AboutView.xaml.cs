/*
 * Backs an about screen: its commands open web pages in the system browser, push a license
 * agreement page, start a support email, and count rapid taps on the about area to open a
 * developer gateway page. The tap counter and the last tap time are the only mutable state, and
 * they carry over between calls to the tap handler.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutView : ContentView
    {
        /// <summary>
        /// Returns to zero after five counted taps or after a gap longer than one second.
        /// </summary>
        private int clickCount = 0;
        private DateTime lastClick;
        
        public AboutView()
        {
            InitializeComponent();
        }
        
        private readonly Uri onlineHelpPortal = new Uri("https://help.vendor.example/TMM/Home.htm");
        private readonly Uri brimetoCommunity = new Uri("https://community.vendor.example/mapping-and-gis/");

        /// <summary>
        /// Each read of this and the other command properties builds a new RelayCommand.
        /// </summary>
        public RelayCommand AboutAreaTappedCommand => new RelayCommand(HandleAboutAreaTapped);

        private void HandleAboutAreaTapped(object obj)
        {
            // The clickCount > 0 check lets the first tap through, because lastClick starts at
            // DateTime.MinValue and the gap would otherwise always exceed a second. A tap that
            // comes after a longer pause only resets the count and is not counted itself, so the
            // next tap starts again at one.
            if ((DateTime.Now - this.lastClick).TotalSeconds > 1 && this.clickCount > 0)
            {
                this.clickCount = 0;
                return;
            }

            this.clickCount++;
            this.lastClick = DateTime.Now;

            // Example: taps at 0, 0.5, 1.0, 1.4 and 1.8 seconds reach five and push the developer
            // page, and then the count restarts.
            if (this.clickCount >= 5)
            {
                Navigation.PushAsync(new BasePage { Content = new DeveloperGatewayView() });
                this.clickCount = 0;
            }
        }

        public RelayCommand LicenseAgreementCommand => new RelayCommand(ShowLicenseAgreementScreen);

        private void ShowLicenseAgreementScreen(object obj)
        {
            // Without connectivity, a short translated alert is shown and no page is pushed.
            if (!DependencyService.Get<IOsSpecific>().HasNetworkConnectivity)
            {
                DependencyService.Get<IMessage>().ShortAlert("missingNetworkConnectivity".Translate());
                return;
            }

            Navigation.PushAsync(new LegalDocumentPage(null));
        }

        public RelayCommand PrivacyPolicyCommand => new RelayCommand(ShowPrivacyPolicyScreen);

        private void ShowPrivacyPolicyScreen(object obj)
        {
            Device.OpenUri(new Uri("https://www.vendor.example/privacy"));
        }

        public RelayCommand ShowThirdPartyTermsCommand => new RelayCommand(ShowThirdPartyTermsScreen);

        private void ShowThirdPartyTermsScreen(object obj)
        {
            Device.OpenUri(new Uri("https://geospatial.vendor.example/legal/third-party-terms"));
        }

        public RelayCommand OpenOnlineHelpPortalCommand => new RelayCommand(OpenOnlineHelpPortal);

        private void OpenOnlineHelpPortal(object obj)
        {
            Device.OpenUri(this.onlineHelpPortal);
        }

        public RelayCommand VisitBrimetoCommunityLinkCommand => new RelayCommand(VisitBrimetoCommunityLink);

        private void VisitBrimetoCommunityLink(object obj)
        {
            Device.OpenUri(this.brimetoCommunity);
        }

        public RelayCommand SendLogFileCommand => new RelayCommand(SendLogFile);

        private void SendLogFile(object obj)
        {
            DependencyService.Get<ApplicationModel>().Support.EmailSupport();
        }
    }
}
