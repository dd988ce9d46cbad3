// Stand-in for Mono.Android: Android.Manifest and the platform's Android.Resource ids.
namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
			public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
			public const string Bluetooth = "android.permission.BLUETOOTH";
			public const string Internet = "android.permission.INTERNET";
			public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
			public const string WakeLock = "android.permission.WAKE_LOCK";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
		}
	}

	public static class Resource
	{
		public static class Drawable
		{
			public const int BottomBar = 17301658;
		}

		public static class Id
		{
			public const int Message = 16908299;
		}

		public static class String
		{
			public const int Cancel = 17039360;
		}
	}
}
