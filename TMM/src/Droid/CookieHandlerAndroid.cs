using Android.Webkit;
using TMM.Droid;
using TMM.Model.BusinessLogic;
using Xamarin.Forms;

[assembly: Dependency(typeof(CookieHandlerAndroid))]

namespace TMM.Droid
{
    /// <summary>
    /// Android implementation of ICookieHandler: clears the cookies of the app's web views, so the
    /// next web login starts without a session.
    /// </summary>
    public class CookieHandlerAndroid : ICookieHandler
    {
        public void ClearAllCookies()
        {
            CookieManager.Instance.RemoveAllCookies(null);
        }
    }
}
