/*
 * Code-behind for a content view whose XAML layout is compiled at build time.
 */
namespace TMM.Pages.Views
{
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PointMessurementView : Xamarin.Forms.ContentView
    {
        public PointMessurementView()
        {
            // Named XAML elements exist only after this call.
            InitializeComponent();
        }
    }
}
