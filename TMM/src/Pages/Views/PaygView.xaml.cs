/*
 * A XAML-compiled view that shows or hides its pool selection picker, as set by a constructor
 * flag.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaygView : ContentView
    {
        public PaygView(bool showPoolSelection)
        {
            InitializeComponent();
            // Must run after InitializeComponent, which creates the named picker from the XAML.
            PoolSelectionPicker.IsVisible = showPoolSelection;
        }
    }
}
