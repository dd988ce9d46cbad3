// Stand-in for Mono.Android: ActivityManager and AppOpsManager in Android.App.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;

namespace Android.App
{
	public class ActivityManager : Java.Lang.Object
	{
		internal static readonly ActivityManager Instance = new ActivityManager();

		public IList<RunningServiceInfo> GetRunningServices(int maxNum)
		{
			lock (Phone.Sync)
				return Phone.Services.Select(s => Phone.ServiceName(s.GetType())).Concat(Phone.OtherRunningServices)
					.Take(maxNum).Select(c => new RunningServiceInfo { Service = c }).ToList();
		}

		/// <summary>
		/// TotalMem is the .NET runtime's available memory for this process in this stub, not the
		/// device's total RAM that Android reports.
		/// </summary>
		public void GetMemoryInfo(MemoryInfo outInfo) => outInfo.TotalMem = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

		public class MemoryInfo : Java.Lang.Object
		{
			public long TotalMem { get; internal set; }
		}

		public class RunningServiceInfo : Java.Lang.Object
		{
			public ComponentName Service { get; internal set; }
		}
	}

	public enum AppOpsManagerMode
	{
		Allowed = 0,
		Errored = 2,
	}

	public class AppOpsManager : Java.Lang.Object
	{
		internal static readonly AppOpsManager Instance = new AppOpsManager();

		// Mock locations are allowed only to the app chosen as mock location app in the developer options.
		public AppOpsManagerMode CheckOp(string op, int uid, string packageName)
		{
			if (op != "android:mock_location")
				return AppOpsManagerMode.Allowed;
			return Phone.MockLocationApp == packageName ? AppOpsManagerMode.Allowed : AppOpsManagerMode.Errored;
		}
	}
}
