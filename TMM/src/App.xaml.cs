/*
 * Hosts an ApplicationInstance as the app's binding context, lets it choose the page shown, and
 * turns its AllowBackButton flag off while the app sleeps and back on at start or resume.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TMM.Pages;

namespace TMM
{
	public partial class App : Application
	{
		private readonly ApplicationInstance appInstance;

		public App ()
		{
			InitializeComponent ();
		}

		public App(ApplicationInstance appInstance)
        {
            InitializeComponent();
            BindingContext = appInstance;

            // Set before Start() so that a page Start() shows can already become MainPage.
            appInstance.SetVisiblePage = SetMainPage;
			appInstance.Start();
			this.appInstance = appInstance;
        }

		private void SetMainPage(Page page)
        {
            MainPage = page;
        }

        protected override void OnStart()
        {
            appInstance.AllowBackButton = true;
        }

        protected override void OnSleep()
        {
            // OnResume sets the flag back to true.
            appInstance.AllowBackButton = false;
        }

        protected override void OnResume()
        {
            appInstance.AllowBackButton = true;
        }
	}
}
