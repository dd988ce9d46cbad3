// Stand-in for Mono.Android: Android.OS.PowerManager - wake locks and the battery optimisation exemptions.
using Android.Host;

namespace Android.OS
{
	public enum WakeLockFlags
	{
		ScreenDim = 6,
	}

	public sealed class PowerManager : Java.Lang.Object
	{
		internal static readonly PowerManager Instance = new PowerManager();

		public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock { Tag = tag };

		public bool IsIgnoringBatteryOptimizations(string packageName)
		{
			lock (Phone.Sync) return Phone.BatteryOptimizationExempt.Contains(packageName);
		}

		public sealed class WakeLock : Java.Lang.Object
		{
			public string Tag { get; internal set; }

			public bool IsHeld { get; private set; }

			public void Acquire() => IsHeld = true;

			/// <summary>
			/// Clears the lock outright; Android counts acquires and throws on an unheld release.
			/// </summary>
			public void Release() => IsHeld = false;
		}
	}
}
