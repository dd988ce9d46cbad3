/*
 * Xamarin.Forms content view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuEntryView : ContentView
    {
        public MenuEntryView()
        {
            // Loads the paired XAML layout into this view.
            InitializeComponent();
        }
    }
}
