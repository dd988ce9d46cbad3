/*
 * Blocks progress until the device is online: a connectivity check runs on the main thread after
 * construction and on each retry, and the supplied continuation runs only when the platform
 * service reports a connection.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MissingNetworkConnectivityPage : ContentPage
    {
        private readonly Action nextTask;

        public MissingNetworkConnectivityPage(Action nextTask)
        {
            this.nextTask = nextTask;
            InitializeComponent();
            // The page is its own binding source for its translated texts and retry command.
            BindingContext = this;

            Device.BeginInvokeOnMainThread(CheckAndAwaitNetworkConnectivity);
        }

        public RelayCommand RecheckNetworkConnectivity => new RelayCommand((o) => Device.BeginInvokeOnMainThread(CheckAndAwaitNetworkConnectivity));
        public string LoginNotAvailable => "loginNotAvailable".Translate() + "\n\n" + "noInternetConnection".Translate();
        public string Retry => "retry".Translate();

        private void CheckAndAwaitNetworkConnectivity()
        {
            if (HasNetworkConnectivity)
            {
                // Offline, nothing happens until a retry succeeds.
                nextTask();
            }
        }

        public static bool HasNetworkConnectivity => DependencyService.Get<IOsSpecific>().HasNetworkConnectivity;
    }
}
