/*
 * Code-behind for a Xamarin.Forms content view whose layout is compiled from XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationView : ContentView
    {
        public LocationView()
        {
            // Builds the controls declared in the XAML; without it the view stays empty.
            InitializeComponent();
        }
    }
}
