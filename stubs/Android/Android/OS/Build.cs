// Stand-in for Mono.Android: Android.OS.Build - what the device says about itself; a host may set other values.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Android.OS
{
	public enum BuildVersionCodes
	{
		JellyBean = 16,
		M = 23,
		O = 26,
	}

	public static class Build
	{
		public static string Brand { get; set; } = "generic";
		public static string Device { get; set; } = "generic";
		public static string Display { get; set; } = "";
		public static string Manufacturer { get; set; } = "Generic";
		public static string Model { get; set; } = "Android Device";
		public static IList<string> Supported64BitAbis { get; set; } = RuntimeInformation.OSArchitecture == Architecture.Arm64 ? new[] { "arm64-v8a" }
			: RuntimeInformation.OSArchitecture == Architecture.X64 ? new[] { "x86_64" } : new string[0];

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt { get; set; } = (BuildVersionCodes)33;
			public static string Release { get; set; } = "13";
			public static string Incremental { get; set; } = "1";
		}
	}

	public class BatteryManager : Java.Lang.Object
	{
		public const string ExtraLevel = "level";
		public const string ExtraScale = "scale";
	}

	public static class Process
	{
		public static int MyUid() => Host.Phone.Uid;
	}

	public static class SystemClock
	{
		/// <summary>
		/// Gives Environment.TickCount64, not the device's uptime clock, which on Android stops
		/// during deep sleep.
		/// </summary>
		public static long UptimeMillis() => System.Environment.TickCount64;
	}

	public class UserManager : Java.Lang.Object
	{
		internal static readonly UserManager Instance = new UserManager();

		public bool IsSystemUser { get; set; } = true;
	}
}
