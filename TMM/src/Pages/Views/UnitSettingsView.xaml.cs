/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitSettingsView : ContentView
    {
        public UnitSettingsView()
        {
            // Builds the controls declared in the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
