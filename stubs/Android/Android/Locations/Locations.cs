// Stand-in for Mono.Android: Android.Locations - locations, and the device's location switch and test providers (they keep what the app publishes).
using System.Collections.Generic;
using Android.Host;
using Android.OS;

namespace Android.Locations
{
	public enum Power
	{
		Low = 1,
	}

	public class Location : Java.Lang.Object
	{
		public Location(string provider)
		{
			Provider = provider;
		}

		public string Provider { get; }
		public Bundle Extras { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double Altitude { get; set; }
		public float Accuracy { get; set; }
		public float VerticalAccuracyMeters { get; set; }
		public float Bearing { get; set; }
		public float Speed { get; set; }
		public long Time { get; set; }
		public long ElapsedRealtimeNanos { get; set; }
	}

	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		public const string NetworkProvider = "network";
		internal static readonly LocationManager Instance = new LocationManager();
		readonly Dictionary<string, TestProvider> providers = new Dictionary<string, TestProvider>();

		public bool IsLocationEnabled { get; set; } = true;

		// The test providers by name, with the last location the app set on each.
		public IDictionary<string, TestProvider> TestProviders
		{
			get { lock (Phone.Sync) return new Dictionary<string, TestProvider>(providers); }
		}

		// What the app pushed through the fused location client while in mock mode.
		public bool FusedMockMode { get; internal set; }
		public Location FusedMockLocation { get; internal set; }

		internal static void CheckMockLocationApp()
		{
			if (Phone.MockLocationApp != Phone.PackageName)
				throw new Java.Lang.SecurityException(Phone.PackageName + " is not allowed to perform MOCK_LOCATION");
		}

		public void AddTestProvider(string name, bool requiresNetwork, bool requiresSatellite, bool requiresCell, bool hasMonetaryCost, bool supportsAltitude, bool supportsSpeed, bool supportsBearing, Power powerRequirement, Hardware.SensorStatus accuracy)
		{
			CheckMockLocationApp();
			// The provider's capability arguments are all dropped here, unlike Android, which
			// keeps them on the test provider.
			lock (Phone.Sync) providers[name] = new TestProvider();
		}

		public void RemoveTestProvider(string provider)
		{
			CheckMockLocationApp();
			lock (Phone.Sync)
				if (!providers.Remove(provider))
					throw new Java.Lang.IllegalArgumentException("Provider \"" + provider + "\" unknown");
		}

		public void SetTestProviderEnabled(string provider, bool enabled) => Provider(provider).Enabled = enabled;

		/// <summary>
		/// Any location is stored, even one with no time or accuracy; Android rejects such an
		/// incomplete location with IllegalArgumentException.
		/// </summary>
		public void SetTestProviderLocation(string provider, Location loc) => Provider(provider).Location = loc;

		TestProvider Provider(string name)
		{
			CheckMockLocationApp();
			lock (Phone.Sync)
				return providers.TryGetValue(name, out var provider) ? provider : throw new Java.Lang.IllegalArgumentException("Provider \"" + name + "\" unknown");
		}

		public class TestProvider
		{
			public bool Enabled { get; internal set; }
			public Location Location { get; internal set; }
		}
	}
}
