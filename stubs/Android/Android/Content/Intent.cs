// Stand-in for Mono.Android: Android.Content.Intent and IntentFilter - an action, a target, data and extras.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 1,
		NewTask = 268435456,
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
		public const string ActionEdit = "android.intent.action.EDIT";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionInstallPackage = "android.intent.action.INSTALL_PACKAGE";
		public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
		public const string ActionView = "android.intent.action.VIEW";
		public const string CategoryDefault = "android.intent.category.DEFAULT";

		public Intent()
		{
		}

		/// <summary>
		/// The class name here is the .NET full name, unlike Xamarin, where it is the Java name the
		/// type is registered under.
		/// </summary>
		public Intent(Context packageContext, Type type)
		{
			ComponentType = type;
			Component = new ComponentName(packageContext.PackageName, type.FullName);
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public string Action { get; private set; }

		public Net.Uri Data { get; private set; }

		public string Type { get; private set; }

		public ActivityFlags Flags { get; private set; }

		public ComponentName Component { get; private set; }

		/// <summary>
		/// Never null here, unlike Android, where Extras is null until an extra is put.
		/// </summary>
		public Bundle Extras { get; } = new Bundle();

		internal Type ComponentType;

		Intent With(Action set)
		{
			set();
			return this;
		}

		public Intent AddFlags(ActivityFlags flags) => With(() => Flags |= flags);
		public Intent SetFlags(ActivityFlags flags) => With(() => Flags = flags);
		public Intent SetAction(string action) => With(() => Action = action);
		public Intent SetClassName(string packageName, string className) => With(() => (Component, ComponentType) = (new ComponentName(packageName, className), null));
		/// <summary>
		/// Keeps any type already set, unlike Android, where SetData clears the type.
		/// </summary>
		public Intent SetData(Net.Uri data) => With(() => Data = data);
		/// <summary>
		/// Keeps any data already set, unlike Android, where SetType clears the data.
		/// </summary>
		public Intent SetType(string type) => With(() => Type = type);
		public Intent SetDataAndType(Net.Uri data, string type) => With(() => (Data, Type) = (data, type));
		public Intent PutExtra(string name, bool value) => With(() => Extras.Put(name, value));
		public Intent PutExtra(string name, double value) => With(() => Extras.Put(name, value));
		public Intent PutExtra(string name, int value) => With(() => Extras.Put(name, value));
		public Intent PutExtra(string name, string value) => With(() => Extras.Put(name, value));
		public Intent PutExtra(string name, Java.Lang.Object value) => With(() => Extras.Put(name, value));

		public bool HasExtra(string name) => Extras.ContainsKey(name);

		public string GetStringExtra(string name) => Extras.GetString(name);

		public bool GetBooleanExtra(string name, bool defaultValue) => Extras.Get(name) is bool b ? b : defaultValue;

		public double GetDoubleExtra(string name, double defaultValue) => Extras.Get(name) is double d ? d : defaultValue;

		public int GetIntExtra(string name, int defaultValue) => Extras.Get(name) is int i ? i : defaultValue;

		public Java.Lang.Object GetParcelableExtra(string name) => Extras.Get(name) as Java.Lang.Object;

		public override string ToString() => "Intent { act=" + Action + " dat=" + Data + " cmp=" + Component + " }";
	}

	public class IntentFilter : Java.Lang.Object
	{
		public IntentFilter()
		{
		}

		public IntentFilter(string action)
		{
			AddAction(action);
		}

		internal readonly List<string> Actions = new List<string>();

		public void AddAction(string action) => Actions.Add(action);
	}

	public sealed class ComponentName : Java.Lang.Object
	{
		public ComponentName(string pkg, string cls)
		{
			PackageName = pkg;
			ClassName = cls;
		}

		public string PackageName { get; }

		public string ClassName { get; }

		public override string ToString() => PackageName + "/" + ClassName;
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public interface IServiceConnection
	{
		void OnServiceConnected(ComponentName name, IBinder service);

		void OnServiceDisconnected(ComponentName name);
	}

	[Flags]
	public enum Bind
	{
		Important = 64,
	}

	public class ActivityNotFoundException : Java.Lang.RuntimeException
	{
		public ActivityNotFoundException(string message) : base(message)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public bool Enabled { get; set; }
	}

	public class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();

		// file: and FileProvider content: uris open the file they stand for.
		public System.IO.Stream OpenInputStream(Net.Uri uri)
		{
			if (uri.LocalPath == null)
				throw new System.IO.FileNotFoundException("No content provider: " + uri);
			return System.IO.File.OpenRead(uri.LocalPath);
		}
	}
}
