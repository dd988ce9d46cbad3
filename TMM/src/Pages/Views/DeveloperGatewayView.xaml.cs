/*
 * Routes developer actions to the shared ApplicationModel obtained from DependencyService and
 * shows its feedback as short alerts. The parameter "open" instead navigates to the developer
 * settings view and takes the page hosting this view off the navigation stack, while any other
 * parameter is passed on as text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeveloperGatewayView
    {
        public DeveloperGatewayView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each read of the property builds a fresh RelayCommand.
        /// </summary>
        public RelayCommand RestoreDefaultDeveloperSettingsCommand =>
            new RelayCommand(HandleRestoreDefaultDeveloperSettingsCommand);

        private void HandleRestoreDefaultDeveloperSettingsCommand(object obj)
        {
            DependencyService.Get<ApplicationModel>().HandleRestoreDefaultDeveloperSettingsCommand();
            DependencyService.Get<IMessage>().ShortAlert("DeveloperGatewayRestoreDefaultSettings".Translate());
        }

        public RelayCommand ApplyDeveloperOptionCommand => new RelayCommand(HandleApplyDeveloperOptionsCommand);

        private void HandleApplyDeveloperOptionsCommand(object obj)
        {
            if(obj == null) return;

            // Matches only a string exactly equal to "open", case-sensitively; any other object
            // falls through to ToString below.
            if ("open".Equals(obj))
            {
                //https://docs.microsoft.com/en-us/xamarin/xamarin-forms/app-fundamentals/navigation/hierarchical
                Navigation.PushAsync(
                    new BasePage
                    {
                        Title = "devSettingsTitle".Translate(),
                        Content = new DeveloperSettingsView()
                    }); 

                // Removing the hosting page after pushing the settings page keeps the gateway off
                // the back stack.
                Navigation.RemovePage(this.Parent as Page);

                return;
            } 
            var result = DependencyService.Get<ApplicationModel>().HandleApplyDeveloperOptionCommand(obj.ToString());
            // A null or empty result shows no alert.
            if(!string.IsNullOrEmpty(result)) DependencyService.Get<IMessage>().ShortAlert(result);
        }
    }
}
