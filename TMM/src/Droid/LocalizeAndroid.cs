using System.Globalization;
using System.Threading;
using TMM.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(LocalizeAndroid))]

namespace TMM.Droid
{
    /// <summary>
    /// Android implementation of ILocalize: the culture comes from the device's locale.
    /// </summary>
    public class LocalizeAndroid : ILocalize
    {
        /// <summary>
        /// Android names some locales .NET does not know; then the language alone is used, and
        /// English when that is unknown too.
        /// </summary>
        public CultureInfo GetCurrentCultureInfo()
        {
            var locale = Java.Util.Locale.Default;
            try
            {
                return new CultureInfo(locale.ToString().Replace("_", "-"));
            }
            catch (CultureNotFoundException)
            {
                try
                {
                    return new CultureInfo(locale.Language);
                }
                catch (CultureNotFoundException)
                {
                    return new CultureInfo("en");
                }
            }
        }

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
