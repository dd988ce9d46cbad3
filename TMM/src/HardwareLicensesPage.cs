/*
 * Shows the hardware licences view in a vertical scroll view under a translated title; the page
 * keeps no state and leaves lifecycle and Back handling to BasePage.
 */
using TMM.Pages.Views;
using Xamarin.Forms;

namespace TMM
{
    public class HardwareLicensesPage : BasePage
    {
        public HardwareLicensesPage()
        {
            Title = "HardwareLicenses".Translate();

            var paygPage = new MainContentLayout() { Orientation = StackOrientation.Vertical };
            paygPage.Children.Add(new HardwareLicensesView());

            var scrollLayout = new ScrollView() { Orientation = ScrollOrientation.Vertical };
            scrollLayout.Content = paygPage;

            Content = scrollLayout;
        }
    }
}
