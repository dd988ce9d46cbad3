/*
 * Shows the subscriptions view and keeps it current while the page is visible. On appearing, it
 * subscribes to PaygVM property changes and refreshes once. On disappearing, it unsubscribes.
 */
using System.ComponentModel;
using TMM.Pages.Views;
using Xamarin.Forms;

// ReSharper disable once CheckNamespace

namespace TMM.Pages
{
    class LicensesPage : BasePage
    {
        /// <summary>
        /// Held as a field so OnAppearing and the event handler refresh the same instance that was
        /// added to the layout.
        /// </summary>
        private Subscriptions subscriptionsView;

        public LicensesPage()
        {
            Title = "licenses".Translate();

            var mainContentLayout = new MainContentLayout { Orientation = StackOrientation.Vertical };

            subscriptionsView = new Subscriptions();
            mainContentLayout.Children.Add(subscriptionsView);

            Content = new ScrollView { Orientation = ScrollOrientation.Vertical, Content = mainContentLayout };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            DependencyService.Get<ApplicationModel>().PaygVM.PropertyChanged += PaygVmOnPropertyChanged;
            subscriptionsView.Refresh();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Without this, the model's event would keep a reference to the page and keep
            // refreshing the view after the page has gone.
            DependencyService.Get<ApplicationModel>().PaygVM.PropertyChanged -= PaygVmOnPropertyChanged;
        }

        private void PaygVmOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change triggers a full refresh. It is queued onto the main thread
            // because the event may be raised from another thread.
            Device.BeginInvokeOnMainThread(() => subscriptionsView.Refresh());
        }
    }
}
