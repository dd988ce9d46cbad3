/*
 * Code-behind for a Xamarin.Forms content view whose layout is defined in XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TMM.Pages.ViewModels;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HardwareLicensesView : ContentView
    {
        public HardwareLicensesView()
        {
            // Builds the child controls from the paired XAML; the view stays empty without this
            // call.
            InitializeComponent();
        }
    }
}
