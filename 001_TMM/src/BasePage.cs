using Xamarin.Forms;
using static Brimeto.Ssi.Localization.Global;
namespace TMM
{
    public class BasePage : ContentPage
    {
        public BasePage()
        {
            this.Title = "toolbarTitle".Translate();
        }
    }
}
