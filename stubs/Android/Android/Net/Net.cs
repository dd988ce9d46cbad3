// Stand-in for Mono.Android: Android.Net - uris and the device's network state.
using Android.Host;

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string text;

		Uri(string text, string localPath)
		{
			this.text = text;
			LocalPath = localPath;
		}

		// The file a file: uri, or a FileProvider content: uri, stands for.
		internal string LocalPath { get; }

		public string Scheme => text.Contains(":") ? text.Substring(0, text.IndexOf(':')) : null;

		/// <summary>
		/// Gives everything after the first colon, still encoded and with any fragment; Android
		/// decodes this part and stops it at '#'.
		/// </summary>
		public string SchemeSpecificPart => text.Substring(text.IndexOf(':') + 1);

		public static Uri Parse(string uriString) =>
			new Uri(uriString, uriString.StartsWith("file://") ? System.Uri.UnescapeDataString(uriString.Substring(7)) : null);

		public static Uri FromFile(Java.IO.File file) => FromPath("file://" + file.AbsolutePath, file.AbsolutePath);

		internal static Uri FromPath(string uriString, string localPath) => new Uri(uriString, localPath);

		public override string ToString() => text;
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected { get; internal set; }
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		internal static readonly ConnectivityManager Instance = new ConnectivityManager();

		public NetworkInfo ActiveNetworkInfo => Phone.NetworkConnected ? new NetworkInfo { IsConnected = true } : null;
	}
}
