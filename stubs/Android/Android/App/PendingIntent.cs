// Stand-in for Mono.Android: Android.App.PendingIntent and TaskStackBuilder - intents kept to be sent later by the system.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;

namespace Android.App
{
	[Flags]
	public enum PendingIntentFlags
	{
		UpdateCurrent = 134217728,
	}

	public sealed class PendingIntent : Java.Lang.Object
	{
		readonly Intent[] intents;
		readonly bool broadcast;

		internal PendingIntent(bool broadcast, params Intent[] intents)
		{
			this.broadcast = broadcast;
			this.intents = intents;
		}

		/// <summary>
		/// requestCode and flags are ignored and each call makes a new object, unlike Android,
		/// where a matching intent and request code reuse one pending intent, updated by
		/// UpdateCurrent.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(false, intent);

		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(true, intent);

		public void Send() => Send(null);

		// The system sends it, adding its own extras (fillIn) to the intent.
		internal void Send(Intent fillIn)
		{
			foreach (var intent in intents)
			{
				if (fillIn != null)
					foreach (var key in fillIn.Extras.KeySet())
						intent.Extras.Put(key, fillIn.Extras.Get(key));
				if (broadcast)
					Phone.SendBroadcast(intent);
				else
					Phone.StartActivity(Phone.Application, intent, -1);
			}
		}
	}

	public sealed class TaskStackBuilder : Java.Lang.Object
	{
		readonly Context context;
		readonly List<Intent> intents = new List<Intent>();

		TaskStackBuilder(Context context)
		{
			this.context = context;
		}

		public static TaskStackBuilder Create(Context context) => new TaskStackBuilder(context);

		public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass)
		{
			intents.Add(new Intent(context, sourceActivityClass.Type));
			return this;
		}

		public TaskStackBuilder AddNextIntent(Intent nextIntent)
		{
			intents.Add(nextIntent);
			return this;
		}

		public PendingIntent GetPendingIntent(int requestCode, PendingIntentFlags flags) => new PendingIntent(false, intents.ToArray());
	}
}
