/*
 * Builds the home page as a vertically scrolling stack of connection, receiver, subscription,
 * pay-as-you-go, location and sharing-status views, using the application model from
 * DependencyService. The subscription and pay-as-you-go views are shown only while the GNSS
 * helper's IsCatalystReceiver is true, through one-way bindings to that helper. Pay-as-you-go
 * claims are reloaded on a background task each time the page appears and again whenever
 * IsCatalystReceiver changes to true.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace TMM
{
    // page showing the connect account and view page
    public class ConnectAndSharePage : BasePage
    {
        public ConnectAndSharePage()
        {
            Title = "home".Translate();
            var mainLayout = new MainContentLayout { Orientation = StackOrientation.Vertical };
            mainLayout.Children.Add(new Pages.Views.ConnectView());
            mainLayout.Children.Add(new Pages.Views.ConnectReceiverView());
            var gnssHelper = DependencyService.Get<ApplicationModel>().GnssHelper;
            var subscriptionView = new Pages.Views.SubscriptionView { ShowNotes = false };
            subscriptionView.SetBinding(
                VisualElement.IsVisibleProperty, 
                new Binding("IsCatalystReceiver", BindingMode.OneWay, source: gnssHelper));
            mainLayout.Children.Add(subscriptionView);
            // The handler does not touch visibility, which the bindings already cover; it only
            // starts a claims reload when the receiver flag turns true.
            gnssHelper.PropertyChanged += GnnsHelper_PropertyChanged;
            var paygView = new Pages.Views.PaygView(false);
            paygView.SetBinding(
                VisualElement.IsVisibleProperty,
                new Binding("IsCatalystReceiver", BindingMode.OneWay, source: gnssHelper));
            mainLayout.Children.Add(paygView);
            mainLayout.Children.Add(new Pages.Views.LocationView());
            mainLayout.Children.Add(new Pages.Views.LocationSharingStatusView());
            ScrollView scrollableMainLayout = new ScrollView {
                Orientation = ScrollOrientation.Vertical
            };
            scrollableMainLayout.Content = mainLayout;
            Content = scrollableMainLayout;
        }

        private void GnnsHelper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "IsCatalystReceiver")
            {
                TPSDKHelper gnssHelper = (TPSDKHelper)sender;
                if(gnssHelper.IsCatalystReceiver)
                {
                    ReloadPayg();
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ReloadPayg();
        }

        private void ReloadPayg()
        {
            var appModel = DependencyService.Get<ApplicationModel>();
            // Claims load off the UI thread, and ShowPicker is set only after LoadPaygClaims
            // returns, so the picker is asked for once the load has finished; nothing awaits the
            // task, so OnAppearing and the event handler return at once.
            System.Threading.Tasks.Task.Run(()=>{
                appModel.SubscriptionManager.LoadPaygClaims();
                appModel.SubscriptionManager.ShowPicker = true;
            });
        }
    }
}
