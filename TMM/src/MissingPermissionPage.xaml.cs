/*
 * Holds the app on a waiting page until the platform reports the critical permissions as granted,
 * then starts logging and runs the supplied continuation on the main thread. A timer polls every
 * 300 ms. Each tick returns early while a permission request is running. Otherwise it either
 * finishes or asks the platform again, first swapping the message for the rationale text when the
 * platform says one should be shown. DisplayText raises change notifications so bound UI follows
 * it.
 */
using System;
using System.Threading;
using TMM;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MissingPermissionPage : ContentPage
	{
		private readonly Action nextTask;
        private Timer checkTimer;
        private string displayText;

		public MissingPermissionPage(Action nextTask)
		{
			this.nextTask = nextTask;

			InitializeComponent();

            DisplayText = "missingPermissions".Translate();
            // Due time 0 runs the first check at once, and callbacks arrive on a timer thread, so
            // UI work in the check is posted to the main thread.
            checkTimer = new Timer(TimedCheckPermissions, null, 0, 300);
			LOG.I("Requesting permissions");
		}

        private void TimedCheckPermissions(object state)
        {
            CheckAndAwaitPermissions();
        }

        public string DisplayText
        {
            get
            {
                return displayText;
            }

            set
            {
                // Equal values return early, so no PropertyChanged event is raised for them.
                if (value == displayText) return;

                displayText = value;
                OnPropertyChanged();
            }
        }

        private void CheckAndAwaitPermissions()
        {
            var osSpecific = DependencyService.Get<IOsSpecific>();
            if (osSpecific.PermissionRequestRunning)
            {
                return;
            }
            if (osSpecific.HasCriticalPermissions)
            {
                // Stops polling once the permissions are in place.
                checkTimer?.Dispose();

				DependencyService.Get<ApplicationModel>().StartLogging();
                LOG.I("Acquired permissions");

				Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
				{
					nextTask.Invoke();
				});
				return;
            }
            if (osSpecific.ShouldShowPermissionRationale)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => DisplayText = "missingPermissionsRationale".Translate());
            }

            // Request permissions needs the main thread
            Xamarin.Forms.Device.BeginInvokeOnMainThread(osSpecific.RequestCriticalPermissions);
		}

		/// <summary>
		/// Queries the platform service directly, with no page instance needed.
		/// </summary>
		public static bool HasCriticalPermissions => DependencyService.Get<IOsSpecific>().HasCriticalPermissions;
	}
}
