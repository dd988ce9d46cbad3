/*
 * Android implementation of IMessage, registered as a Xamarin.Forms dependency, that shows toasts
 * and modal dialogs, broadcasts login state and on-demand countdowns, and posts a battery-low
 * notification. Both alert methods reuse one toast per instance and update its text and duration.
 * The dialog methods build a TMMAlertDialog on the main thread and return a task that the dismiss
 * listener completes, so callers can await the user's choice. A static flag backs
 * IsMessageBoxCurrentlyDisplayed. Confirm and StickyAlert set it, and their button, cancel and
 * dismiss callbacks clear it. MsgBox never touches it.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using TMM;
using TMM.Droid;
using TMM.OSSpecific;
using Xamarin.Forms;

[assembly: Dependency(typeof(MessageAndroid))]

namespace TMM.Droid
{
    public class MessageAndroid : IMessage
    {
        /// <summary>
        /// Static, so it is shared by every instance. Confirm and StickyAlert set it before the UI
        /// work is queued, so it already reads true before the dialog appears.
        /// </summary>
        private static bool messageBoxCurrentlyDisplayed = false;
        /// <summary>
        /// Shared by LongAlert and ShortAlert and only touched inside main-thread callbacks.
        /// </summary>
        private global::Android.Widget.Toast _theToast;

        public void LongAlert(string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ToastLength theToastDuration = ToastLength.Long;

                // The first call creates the toast. Later calls reuse the same toast object with
                // the new text and duration.
                if (_theToast == null)
                {
                    _theToast = MakeToast(message, theToastDuration);
                }
                else
                {
                    _theToast.Duration = theToastDuration;
                    _theToast.SetText(message);
                }

                _theToast.Show();
            });
        }

        public void ShortAlert(string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Same reuse path as LongAlert; only the duration differs.
                ToastLength theToastDuration = ToastLength.Short;

                if (_theToast == null)
                {
                    _theToast = MakeToast(message, theToastDuration);
                }
                else
                {
                    _theToast.Duration = theToastDuration;
                    _theToast.SetText(message);
                }

                _theToast.Show();
            });
        }

        /// <summary>
        /// Creates a toast on the application context and, only when it exposes a View, centres its
        /// built-in message TextView.
        /// </summary>
        private static global::Android.Widget.Toast MakeToast(string message, ToastLength theToastDuration)
        {
            var theToast = global::Android.Widget.Toast.MakeText(global::Android.App.Application.Context, message, theToastDuration);

            // Center the text.
            if (theToast.View != null)
            {
                ((TextView)theToast.View.FindViewById(global::Android.Resource.Id.Message)).Gravity = GravityFlags.Center;
            }

            return theToast;
        }

        /// <summary>
        /// Resolves true only after the positive button. The button and cancel callbacks set ret,
        /// and the dismiss listener, which runs after them, publishes it. Tapping outside, for
        /// example, cancels the dialog, leaves ret false, and the task yields false.
        /// </summary>
        public Task<bool> Confirm(string title, string message)
        {
            var tcs = new TaskCompletionSource<bool>();

            messageBoxCurrentlyDisplayed = true;

            Device.BeginInvokeOnMainThread(() =>
            {
                var builder = new TMMAlertDialog.Builder(OSSpecific_Android.Activity);
                var ret = false;
                builder
                    .SetTitle(title)
                    .SetMessage(message)
                    .SetPositiveButton("yes".Translate(), (sender, args) =>
                    {
                        ret = true;
                        messageBoxCurrentlyDisplayed = false;
                    })
                    .SetNegativeButton("no".Translate(), (sender, args) =>
                    {
                        ret = false;
                        messageBoxCurrentlyDisplayed = false;
                    })
                    .SetOnCancelListener(new OnCancelListener(() => { ret = false; messageBoxCurrentlyDisplayed = false; }))
                    .SetOnDismissListener(new OnDismissListener(() => { tcs.SetResult(ret); messageBoxCurrentlyDisplayed = false; }))
                    .Show();
            });

            return tcs.Task;
        }

        /// <summary>
        /// Completes on either cancel or dismiss. TrySetResult lets both listeners fire without
        /// throwing on the second completion. The bool result is not visible to callers, because
        /// the return type is a plain Task.
        /// </summary>
        public Task StickyAlert(string title, string message)
        {
            var tcs = new TaskCompletionSource<bool>();

            messageBoxCurrentlyDisplayed = true;

            Device.BeginInvokeOnMainThread(() =>
            {
                var builder = new TMMAlertDialog.Builder(OSSpecific_Android.Activity);
                var ret = false;
                builder
                    .SetTitle(title)
                    .SetMessage(message)
                    .SetPositiveButton("ok".Translate(), (sender, args) =>
                    {
                        ret = true;
                        messageBoxCurrentlyDisplayed = false;
                    })
                    .SetOnCancelListener(new OnCancelListener(() => { tcs.TrySetResult(ret); messageBoxCurrentlyDisplayed = false; }))
                    .SetOnDismissListener(new OnDismissListener(() => { tcs.TrySetResult(ret); messageBoxCurrentlyDisplayed = false; }))
                    .Show();
            });

            return tcs.Task;
        }

        /// <summary>
        /// Announces login state to other Android components as a system broadcast that carries
        /// only the action string.
        /// </summary>
        public void UserLoggedIn()
        {
            var intent = new Intent("TMM.UserLoggedIn");
            OSSpecific_Android.Context.SendBroadcast(intent);
        }

        public void UserLoggedOut()
        {
            var intent = new Intent("TMM.UserLoggedOut");
            OSSpecific_Android.Context.SendBroadcast(intent);
        }

        /// <summary>
        /// Adapts a C# Action to the Java dismiss-listener interface. Deriving from
        /// Java.Lang.Object lets the Android dialog hold and call it.
        /// </summary>
        private sealed class OnDismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener
        {
            private readonly Action action;

            public OnDismissListener(Action action)
            {
                this.action = action;
            }

            public void OnDismiss(IDialogInterface dialog)
            {
                action();
            }
        }

        private sealed class OnCancelListener : Java.Lang.Object, IDialogInterfaceOnCancelListener
        {
            private readonly Action action;

            public OnCancelListener(Action action)
            {
                this.action = action;
            }

            public void OnCancel(IDialogInterface dialog)
            {
                action();
            }
        }

        /// <summary>
        /// Works like Confirm with a single OK button, but it leaves the shared displayed flag
        /// unchanged.
        /// </summary>
        public Task<bool> MsgBox(string title, string message)
        {
            var tcs = new TaskCompletionSource<bool>();

            Device.BeginInvokeOnMainThread(() =>
            {
                var builder = new TMMAlertDialog.Builder(OSSpecific_Android.Activity);
                var ret = false;
                builder
                    .SetTitle(title)
                    .SetMessage(message)
                    .SetPositiveButton("ok".Translate(), (sender, args) =>
                    {
                        ret = true;
                    })
                    .SetOnCancelListener(new OnCancelListener(() => { ret = false; }))
                    .SetOnDismissListener(new OnDismissListener(() => { tcs.SetResult(ret); }))
                    .Show();
            });

            return tcs.Task;
        }

        /// <summary>
        /// Sends the remaining on-demand time as three integer extras in one broadcast. Any
        /// exception is logged and swallowed, so callers continue.
        /// </summary>
        public void UpdateOnDemandNotification(int remainingHours, int remainingMinutes, int remainingSeconds)
        {
            try
            {
                var intent = new Intent("TMM.PushOnDemandNotifcation");

                intent.PutExtra("TMM.OnDemandHours", remainingHours);
                intent.PutExtra("TMM.OnDemandMinutes", remainingMinutes);
                intent.PutExtra("TMM.OnDemandSeconds", remainingSeconds);

                OSSpecific_Android.Context.SendBroadcast(intent);
            }
            catch (Exception ex)
            {
                LOG.E("UpdateOnDemandNotification exception:", ex);
            }
        }

        /// <summary>
        /// Hash code of a fresh object, fixed for the life of the process. It is used both as the
        /// notification id and as a channel-id suffix, so within one run each battery-low
        /// notification replaces the previous one.
        /// </summary>
        private static readonly int notificationChannelId = new object().GetHashCode();

        private static readonly string channel = "ChannelExternalReceiverBatteryLow";

        /// <summary>
        /// The receiver name and battery level are passed to the translated format string as
        /// arguments 0 and 1. Tapping the notification dismisses it (auto-cancel).
        /// </summary>
        public void UpdateExternalReceiverBatteryLowNotification(string receiverName, int batteryLevel)
        {
            var notification = CreateNotificationBuilder()
                .SetContentText(string.Format("externalReceiverBatteryLowNotification".Translate(), receiverName, batteryLevel))
                .SetSmallIcon(Resource.Drawable.notification_icon)
                .SetLargeIcon(BitmapFactory.DecodeResource(((Context)OSSpecific_Android.Activity).Resources, Resource.Drawable.icon_launcher))
                .SetAutoCancel(true)
                .Build();

            NotificationManager.Notify(notificationChannelId, notification);
        }

        private NotificationCompat.Builder CreateNotificationBuilder()
        {
            // Android O and later need a channel. Creating a channel that already exists with the
            // same values does nothing, so running this for every notification is harmless. Older
            // versions use the builder without a channel.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var notificationChannel = new NotificationChannel(channel + notificationChannelId, this.GetType().FullName, NotificationImportance.High);
                NotificationManager.CreateNotificationChannel(notificationChannel);

                return new NotificationCompat.Builder(OSSpecific_Android.Context, channel + notificationChannelId);
            }

            return new NotificationCompat.Builder(OSSpecific_Android.Context);
        }

        private NotificationManager notificationManager_;

        /// <summary>
        /// Fetches the system notification manager on first use and caches it.
        /// </summary>
        private NotificationManager NotificationManager
        {
            get
            {
                if (notificationManager_ != null)
                {
                    return notificationManager_;
                }

                notificationManager_ = NotificationManager.FromContext(OSSpecific_Android.Context);

                return notificationManager_;
            }
        }

        public bool IsMessageBoxCurrentlyDisplayed()
        {
            return messageBoxCurrentlyDisplayed;
        }

        private const int TmmOndemandNotificationChannel = 1;

        public MessageAndroid() { }
    }
}
