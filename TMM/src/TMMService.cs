/*
 * Runs as a foreground service whose single status notification is rebuilt from a priority-keyed
 * map of entries and reposted under one fixed id. Its static helpers start the service, bind to it
 * with a one-shot Connection, run an action on the live instance, then unbind. Binding works
 * in-process because OnBind returns a LicensingServiceBinder, and that binder's TMMService
 * property leads back to this instance. Login state controls whether an on-demand publisher and
 * timer exist. A separate full-screen notification, with its own id and channel, reports on-demand
 * expiry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Brimeto.Tmm;
using TMM.Droid;
using Xamarin.Forms;
using Brimeto.Ssi.Interfaces.Gnss;
using TMM.Model.ViewModel;
using Android.Graphics;
using TMM.Model.BusinessLogic;
using AndroidX.Core.App;
using OBVIBEX;

namespace TMM
{
    // Foreground service that keeps the app's status notification and hands out the licensing binder to other applications.
    [Service(
        Icon = "@drawable/icon_launcher",
        RoundIcon = "@drawable/icon_launcher_round",
        Label = "TMM_Service",
        Name = "com.brimeto.tmmservice",
        Exported = true,
        Enabled = true)]
    public class TMMService : Android.App.Service
    {
        /// <summary>
        /// One line of the combined status notification; Pioritization is both its dictionary key
        /// and its sort key, so at most one entry per priority exists.
        /// </summary>
        internal class NotificationObject
        {
            internal Icon CustomIcon { get; set; }
            internal string Text { get; set; }
            internal NotificationPrioritization Pioritization { get; set; }
            internal long When { get; set; }

            /// <summary>
            /// Declaration order matters: OrderBy sorts by the underlying value, so the OnDemand
            /// line is listed before the MockLocation line.
            /// </summary>
            internal enum NotificationPrioritization
            {
                OnDemand,
                MockLocation
            }

        }
        /// <summary>
        /// Id of the default channel, and also the prefix of the full-screen channel id built in
        /// CreateNotificationBuilder.
        /// </summary>
        internal static string ChannelId = "tmm_notification_channel_id2";

        /// <summary>
        /// AddNotification and RemoveNotification lock this dictionary; GenerateNotificationContent
        /// reads it without its own lock and is only called while that lock is held.
        /// </summary>
        internal Dictionary<NotificationObject.NotificationPrioritization, NotificationObject> NotificationObjects { get; } = new Dictionary<NotificationObject.NotificationPrioritization, NotificationObject>();

        /// <summary>
        /// Shared by StartForeground and by the Notify calls in AddNotification and
        /// RemoveNotification, so each update replaces the foreground notification instead of
        /// posting a second one.
        /// </summary>
        public static readonly int NOTIFICATION = 5648;

        /// <summary>
        /// Taken once from a new object's hash code, not a fixed literal; it is used both as the
        /// full-screen notification's id and as the suffix of its channel id.
        /// </summary>
        public static readonly int TmmOndemandFullScreenNotificationChannel = new object().GetHashCode();

        private static readonly ForegroundServiceLauncher<TMMService> Launcher = new ForegroundServiceLauncher<TMMService>();
        private NotificationManager _notificationManager;
        /// <summary>
        /// Non-null only after UpdateUserStatus(true); the null-conditional call in UpdateOnDemand
        /// makes updates a no-op while logged out.
        /// </summary>
        private OnDemandNotificationPublisher _onDemandNotificationPublisher;

        public TMMService()
        {
        }

        /// <summary>
        /// Fetched from this service's context on first use and cached in _notificationManager.
        /// </summary>
        internal NotificationManager NotificationManager => _notificationManager ?? (_notificationManager = NotificationManager.FromContext(this));
        /// <summary>
        /// StartForeground needs a notification up front; building the default one also creates the
        /// notification channels on API 26 and later.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();

            var notification = CreateDefaultNotification();

            StartForeground(NOTIFICATION, notification);

            Launcher.OnServiceCreated(this);
            LOG.I("TMMService.onCreate");
        }

        /// <summary>
        /// Failures are only logged, so helpers such as UpdateOnDemand still go on to call
        /// BindService afterwards.
        /// </summary>
        public static void StartService(Context context)
        {
            try
            {
                Launcher.StartService(context);
            }
            catch (Exception e)
            {
                LOG.E("Start  on-demand service failed", e);
            }
        }

        public static void StopService(Context context)
        {
            try
            {
                Launcher.StopService(context);
            }
            catch (Exception e)
            {
                LOG.E("Stop  on-demand service failed", e);
            }
        }

        /// <summary>
        /// Current time as Unix milliseconds, the unit the notification builders' SetWhen takes.
        /// </summary>
        public static long GetWhen()
        {
            return DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        internal Notification CreateDefaultNotification()
        {
            return CreateNotificationBuilder().Build();
        }

        public override void OnDestroy()
        {
            // Notification channels exist only from API 26, so deletion is skipped on older
            // versions.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                NotificationManager?.DeleteNotificationChannel(ChannelId);
            }

            base.OnDestroy();
        }

        // Called when a client binds to our service.
        // Hand out the licensing binder for the bound client.
        public override IBinder OnBind(Intent intent)
        {
            // A new binder is made for each bind; Connection casts it back to reach this service
            // instance.
            return new LicensingServiceBinder(this.ApplicationContext, this);
        }

        /// <summary>
        /// Same pattern as the other static helpers: start the service so it exists, then bind, and
        /// the lambda runs once the connection is made.
        /// </summary>
        internal static void UpdateOnDemand(BroadcastReceiver broadcastReceiver, Context context, int hours, int minutes, int seconds)
        {
            StartService(context);

            context.BindService(new Intent(context, typeof(TMMService)), new Connection(context, service =>
            {
                service._onDemandNotificationPublisher?.UpdateOnDemand(hours, minutes, seconds);
            }), Bind.Important);
        }

        internal static void DismissFullScreenNotification(BroadcastReceiver broadcastReceiver, Context context)
        {
            StartService(context);

            context.BindService(new Intent(context, typeof(TMMService)), new Connection(context, service =>
            {
                service.DismissFullScreenNotification();
            }), Bind.Important);
        }

        /// <summary>
        /// Cancels by the same id ShowOnDemandFullScreenNotification posts with.
        /// </summary>
        private void DismissFullScreenNotification()
        {
            NotificationManager.Cancel(TmmOndemandFullScreenNotificationChannel);
        }

        /// <summary>
        /// When the app's task is removed, GPS is stopped, both entries are cleared, the publisher
        /// and timer are dropped and the service stops itself; errors are logged so
        /// base.OnTaskRemoved still runs.
        /// </summary>
        public override void OnTaskRemoved(Intent rootIntent)
        {
            LOG.I("TMM Service handling OnTaskRemoved");
            try
            {
                DependencyService.Get<AppController>().StopAllGPS();
                RemoveNotification(NotificationObject.NotificationPrioritization.OnDemand);
                RemoveNotification(NotificationObject.NotificationPrioritization.MockLocation);
                _onDemandNotificationPublisher = null;
                ((TMMApp)Application).StopOnDemandTimer();
                StopSelf();
                if ((int)Build.VERSION.SdkInt >= 26)
                {
                    NotificationManager?.DeleteNotificationChannel(ChannelId);
                }
            }
            catch (Exception e)
            {
                LOG.E("Exception when TMM Service handled OnTaskRemoved", e);
            }
            base.OnTaskRemoved(rootIntent);
        }

        public static void UpdateUserStatus(Context context, bool userLoggedIn)
        {
            StartService(context);

            context.BindService(new Intent(context, typeof(TMMService)), new Connection(context, service =>
            {
                service.UpdateUserStatus(userLoggedIn);
            }), Bind.Important);
        }
        /// <summary>
        /// Logging in creates a fresh publisher and starts the timer; logging out removes both
        /// notification entries and stops the timer.
        /// </summary>
        void UpdateUserStatus(bool userLoggedIn)
        {
            if (userLoggedIn)
            {
                _onDemandNotificationPublisher = new OnDemandNotificationPublisher(this);
                ((TMMApp)Application).StartOnDemandTimer();
            }
            else
            {
                RemoveNotification(NotificationObject.NotificationPrioritization.OnDemand);
                RemoveNotification(NotificationObject.NotificationPrioritization.MockLocation);
                _onDemandNotificationPublisher = null;
                ((TMMApp)Application).StopOnDemandTimer();
            }
        }

        /// <summary>
        /// Called on every rebuild, so on API 26+ channel creation runs each time; Android keeps an
        /// existing channel's importance and sound settings.
        /// </summary>
        Notification.Builder CreateNotificationBuilder()
        {
            Notification.Builder builder;
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                var channel = new NotificationChannel(ChannelId, GetType().FullName, NotificationImportance.Default);
                channel.EnableVibration(false);
                channel.EnableLights(false);
                channel.SetSound(null, null);

                // create a high priority channel (required for full screen notifications, which heads up notifications use)
                var channelFullScreen = new NotificationChannel(ChannelId + TmmOndemandFullScreenNotificationChannel, GetType().FullName, NotificationImportance.High);

                NotificationManager.CreateNotificationChannels(new List<NotificationChannel>() { channel, channelFullScreen });
                builder = new Notification.Builder(this, ChannelId);
            }
            else
            {
                // Before API 26 there are no channels, so silence is set per builder: a {0}
                // vibration pattern and no sound, matching the default channel.
                builder = new Notification.Builder(this);
                builder.SetVibrate(new long[] { 0 });
                builder.SetSound(null, null);
            }

            // Tapping the status notification opens MainActivity.
            var intent = new Intent(this, typeof(MainActivity));
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.UpdateCurrent);

            builder.SetContentIntent(pendingIntent);

            if ((int)Build.VERSION.SdkInt >= 26)
            {
                builder.SetChannelId(ChannelId);
            }

            var displayText = "tmmServiceNotification".Translate();
            builder.SetSmallIcon(Resource.Drawable.BackgroundDrawable)
                .SetTicker(displayText)
                .SetContentTitle("tmmServiceLabel".Translate())
                .SetContentText(displayText)
                .SetWhen(GetWhen())
                .SetShowWhen(true);

            return builder;
        }

        /// <summary>
        /// Replaces any entry with the same priority, then reposts the merged notification under
        /// NOTIFICATION.
        /// </summary>
        internal void AddNotification(NotificationObject notificationObject)
        {
            lock (NotificationObjects)
            {
                NotificationObjects[notificationObject.Pioritization] = notificationObject;
                NotificationManager.Notify(NOTIFICATION, GenerateNotificationContent());
            }
        }

        /// <summary>
        /// With no entries, returns the default notification. Otherwise entries become inbox lines
        /// in priority order, and the small icon is the first non-null CustomIcon in that order. It
        /// is applied only when SdkInt is above 23, and otherwise the drawable resource stays.
        /// </summary>
        Notification GenerateNotificationContent()
        {
            if (NotificationObjects.Count == 0)
            {
                return CreateNotificationBuilder().Build();
            }
            else
            {
                var sorted = NotificationObjects.Values.ToList().OrderBy(o => o.Pioritization);
                Icon iconLatest = null;

                var inboxStyle = new Notification.InboxStyle();
                foreach (var notificationObject in sorted)
                {
                    inboxStyle.AddLine(notificationObject.Text);

                    if (iconLatest == null)
                    {
                        iconLatest = notificationObject.CustomIcon;
                    }
                }

                var notificationBuilder = CreateNotificationBuilder()
                    .SetWhen(GetWhen())
                    .SetStyle(inboxStyle)
                    .SetContentTitle("tmmServiceLabel".Translate())
                    .SetSmallIcon(Resource.Drawable.BackgroundDrawable)
                    .SetShowWhen(true);

                if ((int)Build.VERSION.SdkInt > 23)
                {
                    if (iconLatest != null)
                    {
                        notificationBuilder.SetSmallIcon(iconLatest);
                    }
                }

                return notificationBuilder.Build();
            }
        }

        /// <summary>
        /// Removing an absent key changes nothing in the map, but the notification is still rebuilt
        /// and reposted.
        /// </summary>
        internal void RemoveNotification(NotificationObject.NotificationPrioritization notificationPrioritization)
        {
            lock (NotificationObjects)
            {
                NotificationObjects.Remove(notificationPrioritization);
                NotificationManager.Notify(NOTIFICATION, GenerateNotificationContent());
            }
        }

        /// <summary>
        /// One-shot connection that runs its action once, then unbinds at once, so each helper call
        /// holds the binding only briefly. The cast in OnServiceConnected relies on OnBind
        /// returning a LicensingServiceBinder within the same process.
        /// </summary>
        private class Connection : Java.Lang.Object, IServiceConnection
        {
            private readonly Context _context;
            private readonly Action<TMMService> _action;

            internal Connection(Context context, Action<TMMService> action)
            {
                _context = context;
                _action = action;
            }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                _action(((LicensingServiceBinder)service).TMMService);
                _context.UnbindService(this);
            }

            public void OnServiceDisconnected(ComponentName name)
            {
            }
        }

        /// <summary>
        /// Tapping the notification, or its full-screen intent, opens OnDemandActivity with
        /// MainActivity as its parent in the back stack. The dismiss and extend buttons send
        /// broadcasts to TMMInternalBroadcastReceiver.
        /// </summary>
        internal void ShowOnDemandFullScreenNotification(int minutes, int seconds)
        {
            var intentOnDemand = new Intent(this, typeof(OnDemandActivity));
            intentOnDemand.PutExtra("applicationID", "YOUR_APPLICATION_ID");

            var stackBuilder = Android.App.TaskStackBuilder.Create(this);
            stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(MainActivity)));
            stackBuilder.AddNextIntent(intentOnDemand);
            var pendingIntent = stackBuilder.GetPendingIntent(0, PendingIntentFlags.UpdateCurrent);

            // Both broadcast PendingIntents use request code 0, but their differing actions keep
            // them distinct.
            var intentSnooze = new Intent(this, typeof(TMMInternalBroadcastReceiver));
            intentSnooze.SetAction("TMM.SnoozeOnDemandNotifcation");
            var pendingIntentSnooze = PendingIntent.GetBroadcast(this, 0, intentSnooze, 0);

            var intentAdd = new Intent(this, typeof(TMMInternalBroadcastReceiver));
            intentAdd.SetAction("TMM.AddOnDemand");
            var pendingIntentAdd = PendingIntent.GetBroadcast(this, 0, intentAdd, 0);

            AndroidX.Core.App.NotificationCompat.Builder notificationCompat;
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                notificationCompat = new NotificationCompat.Builder(this, ChannelId + TmmOndemandFullScreenNotificationChannel);
            }
            else
            {
                notificationCompat = new NotificationCompat.Builder(this);
            }

            notificationCompat.SetSmallIcon(Resource.Drawable.BackgroundDrawable)
                      .AddAction(global::Android.Resource.Drawable.BottomBar, "dismiss".Translate(), pendingIntentSnooze)
                      .AddAction(global::Android.Resource.Drawable.BottomBar, "extendSession".Translate(), pendingIntentAdd)
                      .SetLargeIcon(BitmapFactory.DecodeResource(Resources, Resource.Drawable.TransparentLogo))
                      .SetFullScreenIntent(pendingIntent, true)
                      .SetContentIntent(pendingIntent)
                      .SetWhen(GetWhen())
                      .SetShowWhen(true)
                      .SetAutoCancel(true);

            // Zero time left shows the expired text; otherwise only minutes are shown, so 0
            // minutes and 30 seconds reads as "0 minutes".
            if (minutes + seconds == 0)
            {
                notificationCompat.SetContentText("catalystOnDemandExpired".Translate());
            }
            else
            {
                notificationCompat.SetContentText("paygClaimExpiresInMinutes".Translate() + $" {minutes} minutes");
            }

            // Posted under its own id rather than NOTIFICATION, so it does not replace the
            // foreground status notification.
            NotificationManager.Notify(TmmOndemandFullScreenNotificationChannel, notificationCompat.Build());
 
        }

        /// <summary>
        /// Starting adds a MockLocation entry with text and no icon; stopping removes that entry,
        /// and both repost the status notification.
        /// </summary>
        public static void UpdateMockLocationStatus(Context context, bool start)
        {
            StartService(context);

            context.BindService(new Intent(context, typeof(TMMService)), new Connection(context, service =>
            {
                if (start)
                {
                    var notificationObject = new NotificationObject()
                    {
                        Text = "mockLocationServiceNotification".Translate(),
                        Pioritization = NotificationObject.NotificationPrioritization.MockLocation
                    };
                    service.AddNotification(notificationObject);

                }
                else
                {
                    service.RemoveNotification(NotificationObject.NotificationPrioritization.MockLocation);
                }
            }), Bind.Important);
        }
    }
}
