// Stand-in for Mono.Android: Android.Content.Context and ContextWrapper - every context reaches the one device (Android.Host.Phone).
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string ActivityService = "activity";
		public const string AppOpsService = "appops";
		public const string ConnectivityService = "connectivity";
		public const string LocationService = "location";
		public const string PowerService = "power";
		public const string UsbService = "usb";
		public const string UserService = "user";

		public virtual ApplicationInfo ApplicationInfo => PackageManager.GetApplicationInfo(PackageName, 0);

		public virtual AssetManager Assets => AssetManager.Instance;

		public virtual ContentResolver ContentResolver => ContentResolver.Instance;

		public virtual Context ApplicationContext => Phone.Application;

		public virtual Java.IO.File ExternalCacheDir => Dir("cache");

		public virtual PackageManager PackageManager => PackageManager.Instance;

		/// <summary>
		/// Every context gives the system Resources here, unlike Android, where a context's
		/// Resources also hold the app's own.
		/// </summary>
		public virtual Resources Resources => Resources.System;

		public virtual string PackageName => Phone.PackageName;

		public virtual Java.IO.File GetExternalFilesDir(string type) => Dir(type == null ? "files" : Path.Combine("files", type));

		static Java.IO.File Dir(string name)
		{
			var path = Path.Combine(Phone.StorageRoot, "Android", "data", Phone.PackageName, name);
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case ActivityService: return App.ActivityManager.Instance;
				case AppOpsService: return App.AppOpsManager.Instance;
				case ConnectivityService: return Net.ConnectivityManager.Instance;
				case LocationService: return Locations.LocationManager.Instance;
				case PowerService: return OS.PowerManager.Instance;
				case UsbService: return Hardware.Usb.UsbManager.Instance;
				case UserService: return OS.UserManager.Instance;
				default: return null;
			}
		}

		public virtual Permission CheckSelfPermission(string permission) => Phone.CheckPermission(permission);

		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			if (receiver != null)
				Phone.RegisterReceiver(receiver, filter, this);
			return Phone.Sticky(filter);
		}

		public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Phone.UnregisterReceiver(receiver);

		public virtual void SendBroadcast(Intent intent) => Phone.SendBroadcast(intent);

		public virtual void StartActivity(Intent intent) => Phone.StartActivity(this, intent, -1);

		public virtual ComponentName StartForegroundService(Intent service) => Phone.StartService(service);

		public virtual bool StopService(Intent name) => Phone.StopService(name);

		public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => Phone.BindService(service, conn);

		public virtual void UnbindService(IServiceConnection conn) => Phone.UnbindService(conn);
	}

	/// <summary>
	/// No base context is taken or passed on here, unlike Android's ContextWrapper, whose
	/// constructor takes the context it delegates to.
	/// </summary>
	public class ContextWrapper : Context
	{
	}
}
