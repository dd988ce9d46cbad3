/*
 * Code-behind for a Xamarin.Forms view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionSelectorView : ContentView {
        public SubscriptionSelectorView() {
            // Builds the controls declared in the XAML, so it must run before they are used.
            InitializeComponent();
        }
    }
}
