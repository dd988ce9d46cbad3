using TMM.Pages;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckGeoidUpdatePopupView : Rg.Plugins.Popup.Pages.PopupPage
    {
        public string GeoidName { get; set; }
        
        /// <summary>
        /// The constructor for "CheckGeoidUpdatePopupView".
        /// This page is shown while checking for a geoid update.
        /// </summary>
        /// <param name="geoidName">Name of the geoid shown in the popup.</param>
        public CheckGeoidUpdatePopupView(string geoidName)
        {

            // Assigned before BindingContext and InitializeComponent because GeoidName raises no
            // change notification, so the label only reads the value present when the binding is
            // first applied.
            GeoidName = geoidName;

            //set the DataContext 
            this.BindingContext = this;

            InitializeComponent(); // loads associated xaml file
        }
    }
}
