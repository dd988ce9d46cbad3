/*
 * Xamarin.Forms view whose content is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GNSSAccuracyView : ContentView
    {
        public GNSSAccuracyView()
        {
            // Builds the XAML-declared content into this view.
            InitializeComponent();
        }
    }
}
