/*
 * Page whose whole content is a LoginGateView, under the title BasePage sets.
 */
namespace TMM
{
    using TMM.Pages.Views;

    using Xamarin.Forms;

    class LoginGatePage : BasePage
    {
        /// <summary>
        /// Create LoginGatePage
        /// </summary>
        public LoginGatePage()
        {
            Content = new LoginGateView();
        }
    }
}
