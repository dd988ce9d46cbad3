/*
 * Shows the about view in a vertical scroll layout. Each time the page appears, it starts an
 * install-status update.
 */
using System.Threading.Tasks;
using TMM.Pages.Views;
using Xamarin.Forms;

namespace TMM.Pages
{
    class HelpPage : BasePage
    {
        public HelpPage()
        {
            Title = "about".Translate();

            var mainContentLayout = new MainContentLayout { Orientation = StackOrientation.Vertical };
            mainContentLayout.Children.Add(new AboutView());

            Content = new ScrollView { Orientation = ScrollOrientation.Vertical, Content = mainContentLayout };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Task.Run moves the update off the UI thread. The task is not awaited, so appearing
            // never waits on it and its exceptions are not seen here.
            Task.Run(() => DependencyService.Get<InstallHelper>().UpdateInstallStatus());
        }
    }
}
