using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    /// <summary>
    /// Allow access after login
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginGateView : ContentView
    {
        /// <summary>
        /// Allow access after login
        /// </summary>
        public LoginGateView()
        {
            // Loads the compiled XAML; the status label binds to AppModel.SigninState, so the
            // binding context must expose AppModel or the label stays empty.
            InitializeComponent();        
        }
    }
}
