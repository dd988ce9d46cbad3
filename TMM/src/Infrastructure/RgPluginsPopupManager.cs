using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace TMM.Infrastructure
{
    /// <summary>
    /// Opens and closes the app's popups on the main thread. The popup plug-in is bound to the
    /// activity, so it is set up again whenever an activity resumes.
    /// </summary>
    public static class RgPluginsPopupManager
    {
        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            return Device.InvokeOnMainThreadAsync(() => PopupNavigation.Instance.PushAsync(page, animate));
        }

        public static Task PopAsync(bool animate = true)
        {
            return Device.InvokeOnMainThreadAsync(() => PopupNavigation.Instance.PopAsync(animate));
        }

        public static void TriggerReinitialization()
        {
            DependencyService.Get<IOsSpecific>().InitializeRgPlugin();
        }
    }
}
