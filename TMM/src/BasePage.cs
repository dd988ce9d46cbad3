/*
 * Sets the page title from the toolbarTitle key through Translate; subclasses may replace it.
 */
using Xamarin.Forms;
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
