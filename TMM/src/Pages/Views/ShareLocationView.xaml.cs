/*
 * Xamarin.Forms content view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareLocationView : ContentView
    {
        /// <summary>
        /// InitializeComponent loads the XAML-declared child elements into this view.
        /// </summary>
        public ShareLocationView() => InitializeComponent();
    }
}
