/*
 * Shows "On" or "Off" for location sharing, reading the setting once when the view is built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationSharingStatusView : ContentView
    {
        public LocationSharingStatusView()
        {
            // The text is fixed here, since the property is get-only and never raises a change.
            StatusText = DependencyService.Get<Settings>().IsSharingLocation ? "On" : "Off";
            InitializeComponent();
        }

        public string StatusText { get; }
    }
}
