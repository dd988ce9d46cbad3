/*
 * Code-behind for a Xamarin.Forms view whose layout comes from its build-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NmeaSettingsView : ContentView
    {
        public NmeaSettingsView()
        {
            // Creates the XAML-declared elements, so they exist only after this call.
            InitializeComponent();         
        }
    }
}
