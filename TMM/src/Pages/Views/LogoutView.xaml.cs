using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    /// <summary>
    /// View for when a user is logged out
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogoutView : ContentView
    {
        /// <summary>
        /// Initialize logout view
        /// </summary>
        public LogoutView()
        {
            // Loads the compiled XAML; the label text comes from the translation key signingOut,
            // and the view binds no data.
            InitializeComponent();
        }
    }
}
