/*
 * Defines a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
namespace TMM.Pages.Views {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ConnectReceiverView : global::Xamarin.Forms.ContentView {
        public ConnectReceiverView() {
            // Loads the view's XAML-defined children; without this call the view renders empty.
            this.InitializeComponent();
        }
    }
}
