// Stand-in for AndroidX: NotificationCompat, ContextCompat, FileProvider and AppCompatActivity.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : Activity
	{
	}
}

namespace AndroidX.Core.App
{
	public class NotificationCompat : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			readonly Notification notification = new Notification();

			public Builder(Context context)
			{
			}

			public Builder(Context context, string channelId)
			{
				notification.ChannelId = channelId;
			}

			Builder Set(System.Action<Notification> set)
			{
				set(notification);
				return this;
			}

			/// <summary>
			/// The icon is dropped; only the title and intent are kept.
			/// </summary>
			public Builder AddAction(int icon, string title, PendingIntent intent) => Set(n => n.Actions.Add((title, intent)));
			public Builder SetAutoCancel(bool autoCancel) => Set(n => n.AutoCancel = autoCancel);
			public Builder SetContentIntent(PendingIntent intent) => Set(n => n.ContentIntent = intent);
			public Builder SetFullScreenIntent(PendingIntent intent, bool highPriority) => Set(n => n.FullScreenIntent = intent);
			public Builder SetContentText(string text) => Set(n => n.Text = text);
			public Builder SetSmallIcon(int icon) => Set(n => n.SmallIcon = icon);
			/// <summary>
			/// The bitmap is ignored, as is SetShowWhen's flag; NotificationCompat keeps both on
			/// the notification.
			/// </summary>
			public Builder SetLargeIcon(Bitmap icon) => this;
			public Builder SetWhen(long when) => Set(n => n.When = when);
			public Builder SetShowWhen(bool show) => this;
			public Notification Build() => notification.Copy();
		}
	}
}

namespace AndroidX.Core.Content
{
	public class ContextCompat : Java.Lang.Object
	{
		public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);

		public static void StartForegroundService(Context context, Intent intent) => context.StartForegroundService(intent);

		// No drawable resources are packaged with the stand-in.
		public static Drawable GetDrawable(Context context, int id) => throw new Java.Lang.RuntimeException("Resources$NotFoundException: Resource ID #0x" + id.ToString("x"));
	}

	// A content: uri for a file of the app, which the device's ContentResolver opens.
	public class FileProvider : Java.Lang.Object
	{
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
			Android.Net.Uri.FromPath("content://" + authority + "/" + System.Uri.EscapeDataString(file.Name), file.AbsolutePath);
	}
}
