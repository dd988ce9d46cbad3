/*
 * Handles the app's internal broadcasts and turns each action into a call on TMMService. Login
 * updates user status and sets mock-location sharing from the model, while logout only updates
 * user status. Snooze, add and push actions dismiss, start or refresh the on-demand notification.
 * The start and stop mock-location actions switch sharing, where start takes effect only for a
 * logged-in user. CreateIntentFilter lists the actions the receiver is registered for.
 */
using Android.Content;
using Xamarin.Forms;
using System;

namespace TMM
{
    [BroadcastReceiver(Enabled = true)]
    class TMMInternalBroadcastReceiver : BroadcastReceiver
    {
        public const string TmmStopOnDemandNotifcation = "TMM.StopOnDemandNotifcation";
        public const string TmmUserLoggedIn = "TMM.UserLoggedIn";
        public const string TmmUserLoggedOut = "TMM.UserLoggedOut";
        public const string TmmPushOnDemandNotifcation = "TMM.PushOnDemandNotifcation";
        public const string TmmSnoozeOnDemandNotifcation = "TMM.SnoozeOnDemandNotifcation";
        public const string TmmOnDemandHours = "TMM.OnDemandHours";
        public const string TmmOnDemandMinutes = "TMM.OnDemandMinutes";
        public const string TmmOnDemandSeconds = "TMM.OnDemandSeconds";
        internal const string TmmAddOnDemand = "TMM.AddOnDemand";
        internal const string TmmStartMockLocation = "TMM.StartMockLocation";
        internal const string TmmStopMockLocation = "TMM.StopMockLocation";

        /// <summary>
        /// The method is async void because the add-on-demand branch awaits StartPayg; actions with
        /// no matching branch are ignored.
        /// </summary>
        public async override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == TmmUserLoggedIn)
            {
                TMMService.UpdateUserStatus(context.ApplicationContext, true);
                var model = DependencyService.Get<ApplicationModel>();
                // On login, sharing is resumed only if mock locations are set up on the device and
                // the user's setting has sharing turned on.
                var sharingState = model.IsMockLocationSharingSetup && model.Settings.IsSharingLocation;
                TMMService.UpdateMockLocationStatus(context.ApplicationContext, sharingState);
            }
            else if (intent.Action == TmmUserLoggedOut)
            {
                TMMService.UpdateUserStatus(context.ApplicationContext, false);
            }
            else if (intent.Action == TmmSnoozeOnDemandNotifcation)
            {
                TMMService.DismissFullScreenNotification(this, context.ApplicationContext);
            }
            else if (intent.Action == TmmAddOnDemand)
            {
                TMMService.DismissFullScreenNotification(this, context.ApplicationContext);
                // The full-screen notification is dismissed first; the paid session is started
                // only when a claim is present.
                if (DependencyService.Get<ApplicationModel>().PaygVM.PaygClaim != null)
                {
                    await DependencyService.Get<ApplicationModel>().PaygVM.StartPayg();
                }
            }
            else if (intent.Action == TmmPushOnDemandNotifcation)
            {
                // A missing time extra counts as zero, so an intent with only minutes set to 5
                // updates with 0 hours, 5 minutes and 0 seconds.
                var hours = intent.GetIntExtra(TmmOnDemandHours, 0);
                var minutes = intent.GetIntExtra(TmmOnDemandMinutes, 0);
                var seconds = intent.GetIntExtra(TmmOnDemandSeconds, 0);

                TMMService.UpdateOnDemand(this, context.ApplicationContext, hours, minutes, seconds);
            }
            else if (intent.Action == TmmStartMockLocation)
            {
                var user = DependencyService.Get<ApplicationModel>().CurrentUserAccount;
                var isLogin = user != null && user.IsLoggedIn();
                // A start request turns sharing on only for a logged-in user; with no current user
                // it turns sharing off.
                TMMService.UpdateMockLocationStatus(context.ApplicationContext, isLogin);
            }
            else if (intent.Action == TmmStopMockLocation)
            {
                TMMService.UpdateMockLocationStatus(context.ApplicationContext, false);
            }
        }

        /// <summary>
        /// Builds a new filter on each call covering every action constant declared in this class.
        /// </summary>
        public static IntentFilter CreateIntentFilter()
        {
            IntentFilter filter = new IntentFilter();
            filter.AddAction(TmmAddOnDemand);
            filter.AddAction(TmmPushOnDemandNotifcation);
            filter.AddAction(TmmSnoozeOnDemandNotifcation);
            filter.AddAction(TmmStopOnDemandNotifcation);
            filter.AddAction(TmmUserLoggedIn);
            filter.AddAction(TmmUserLoggedOut);
            filter.AddAction(TmmStartMockLocation);
            filter.AddAction(TmmStopMockLocation);

            return filter;
        }
    }
}
