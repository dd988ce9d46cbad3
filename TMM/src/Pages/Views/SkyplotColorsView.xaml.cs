/*
 * Content view whose layout comes from compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SkyplotColorsView : ContentView
    {
        public SkyplotColorsView()
        {
            // Without this call the view shows nothing.
            InitializeComponent();
        }
    }
}
