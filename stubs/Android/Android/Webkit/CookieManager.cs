// Stand-in for Mono.Android: Android.Webkit.CookieManager - the web views' cookies; no web view loads pages on this device, so there are none.
namespace Android.Webkit
{
	public interface IValueCallback
	{
		void OnReceiveValue(Java.Lang.Object value);
	}

	public sealed class CookieManager : Java.Lang.Object
	{
		public static CookieManager Instance { get; } = new CookieManager();

		// Nothing to remove; the app passes no callback.
		public void RemoveAllCookies(IValueCallback callback)
		{
		}
	}
}
