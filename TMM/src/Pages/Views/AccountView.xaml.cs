using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    /// <summary>
    /// Contents of account information dialog
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountView : ContentView
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AccountView()
        {
            // Builds the XAML content; its AppModel bindings resolve against the BindingContext
            // inherited from the hosting dialog.
            InitializeComponent();
        }
    }
}
