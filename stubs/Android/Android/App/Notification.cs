// Stand-in for Mono.Android: notifications in Android.App - what a notification shows, and the device's notification shade.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Media;

namespace Android.App
{
	public enum NotificationImportance
	{
		Default = 3,
		High = 4,
	}

	public class Notification : Java.Lang.Object
	{
		public string ChannelId { get; internal set; }
		public string Title { get; internal set; }
		public string Text { get; internal set; }
		public string Ticker { get; internal set; }
		public IList<string> Lines { get; internal set; } = new List<string>();
		public int SmallIcon { get; internal set; }
		public long When { get; internal set; }
		public bool AutoCancel { get; internal set; }
		public PendingIntent ContentIntent { get; internal set; }
		public PendingIntent FullScreenIntent { get; internal set; }
		public IList<(string Title, PendingIntent Intent)> Actions { get; } = new List<(string, PendingIntent)>();

		public abstract class Style : Java.Lang.Object
		{
		}

		public class InboxStyle : Style
		{
			internal readonly List<string> Lines = new List<string>();

			public InboxStyle AddLine(string cs)
			{
				Lines.Add(cs);
				return this;
			}
		}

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

			public Builder SetChannelId(string channelId) => Set(n => n.ChannelId = channelId);
			public Builder SetContentIntent(PendingIntent intent) => Set(n => n.ContentIntent = intent);
			public Builder SetContentText(string text) => Set(n => n.Text = text);
			public Builder SetContentTitle(string title) => Set(n => n.Title = title);
			public Builder SetTicker(string tickerText) => Set(n => n.Ticker = tickerText);
			public Builder SetStyle(Style style) => Set(n => n.Lines = (style as InboxStyle)?.Lines.ToList() ?? new List<string>());
			public Builder SetSmallIcon(int icon) => Set(n => n.SmallIcon = icon);
			/// <summary>
			/// The Icon is dropped in this stub and SmallIcon keeps any earlier resource id, while
			/// Android shows the given icon.
			/// </summary>
			public Builder SetSmallIcon(Icon icon) => this;
			public Builder SetWhen(long when) => Set(n => n.When = when);
			/// <summary>
			/// Show-when, sound and vibration are ignored in this stub and nothing of them is kept,
			/// unlike Android, which applies them.
			/// </summary>
			public Builder SetShowWhen(bool show) => this;
			public Builder SetSound(Net.Uri sound, AudioAttributes audioAttributes) => this;
			public Builder SetVibrate(long[] pattern) => this;
			public Notification Build() => notification.Copy();
		}

		internal Notification Copy()
		{
			var copy = (Notification)MemberwiseClone();
			copy.Lines = Lines.ToList();
			return copy;
		}
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
			Name = name;
			Importance = importance;
		}

		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }

		/// <summary>
		/// Lights, vibration and sound settings are not stored in this stub, while Android records
		/// them on the channel.
		/// </summary>
		public void EnableLights(bool lights)
		{
		}

		public void EnableVibration(bool vibration)
		{
		}

		public void SetSound(Net.Uri sound, AudioAttributes audioAttributes)
		{
		}
	}

	// The device's notification shade: the shown notifications by id, and the channels.
	public class NotificationManager : Java.Lang.Object
	{
		internal static readonly NotificationManager Instance = new NotificationManager();
		readonly Dictionary<int, Notification> shown = new Dictionary<int, Notification>();
		readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

		public static NotificationManager FromContext(Context context) => Instance;

		public IDictionary<int, Notification> Shown
		{
			get { lock (Phone.Sync) return new Dictionary<int, Notification>(shown); }
		}

		public IList<NotificationChannel> Channels
		{
			get { lock (Phone.Sync) return channels.Values.ToList(); }
		}

		public void Notify(int id, Notification notification)
		{
			lock (Phone.Sync) shown[id] = notification;
		}

		public void Cancel(int id)
		{
			lock (Phone.Sync) shown.Remove(id);
		}

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			lock (Phone.Sync) channels.TryAdd(channel.Id, channel);
		}

		public void CreateNotificationChannels(IList<NotificationChannel> channels)
		{
			foreach (var channel in channels)
				CreateNotificationChannel(channel);
		}

		public void DeleteNotificationChannel(string channelId)
		{
			lock (Phone.Sync) channels.Remove(channelId);
		}

		// The person taps a notification: its intent is sent, and an auto-cancel notification goes away.
		public void Tap(int id)
		{
			Notification notification;
			lock (Phone.Sync)
				if (!shown.TryGetValue(id, out notification))
					return;
			if (notification.AutoCancel)
				Cancel(id);
			notification.ContentIntent?.Send();
		}
	}
}
