// Stand-in for Mono.Android: Android.Provider.Settings - the device's settings (Android.Host.Phone.Settings) and the settings screens' actions.
using Android.Content;
using Android.Host;

namespace Android.Provider
{
	public class Settings : Java.Lang.Object
	{
		public const string ActionApplicationDevelopmentSettings = "android.settings.APPLICATION_DEVELOPMENT_SETTINGS";
		public const string ActionIgnoreBatteryOptimizationSettings = "android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS";
		public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";

		/// <summary>
		/// Secure and Global read one shared map here and ignore the resolver, unlike Android,
		/// which keeps them as separate tables.
		/// </summary>
		static string Get(string name)
		{
			lock (Phone.Sync) return Phone.Settings.TryGetValue(name, out var value) ? value : null;
		}

		static int GetInt(string name, int def) => int.TryParse(Get(name), out var value) ? value : def;

		public class Secure : Java.Lang.Object
		{
			public const string DevelopmentSettingsEnabled = "development_settings_enabled";
			public const string MockLocation = "mock_location";

			public static string GetString(ContentResolver resolver, string name) => Get(name);

			public static int GetInt(ContentResolver cr, string name, int def) => Settings.GetInt(name, def);
		}

		public class Global : Java.Lang.Object
		{
			public const string DevelopmentSettingsEnabled = "development_settings_enabled";

			public static int GetInt(ContentResolver cr, string name, int def) => Settings.GetInt(name, def);
		}
	}
}
