/*
 * Hosts a popover menu page beside a detail area and swaps the detail when a menu item is
 * selected. A selection runs the item's Execute factory, sets any listed parameters on the new
 * page by reflection, wraps it in a navigation page and closes the menu. The Show methods forward
 * to the menu page, and the back button returns to the summary page unless nothing or the connect
 * item is selected.
 */
using System;
using Xamarin.Forms;

namespace TMM
{
    public class MainPage : MasterDetailPage
    {
        readonly ApplicationInstance instance;
        readonly MenuPage menuPage;

        public MainPage(ApplicationInstance instance, NavigationPage initialPage)
        {
            this.instance = instance;
            menuPage = new MenuPage(instance);
            menuPage.ItemSelected += (sender, e) => {
                NavigateTo(e.SelectedItem as MenuPage.MenuItem);
            };
            MasterBehavior = MasterBehavior.Popover;

            Master = menuPage;
                       
            IsPresentedChanged += OnIsPresentedChanged;

            if (initialPage != null)
            {
                Detail = initialPage;
            }
            else
            {
                // Without an initial page, the summary is chosen through the menu page rather than
                // by setting Detail directly.
                ShowSummaryPage();
            }
        }

        void OnIsPresentedChanged(object sender, EventArgs e)
        {
           menuPage.IsPresentedChanged();
        }

        public void ShowSummaryPage()
        {
            menuPage.SelectConnectPage();
            menuPage.IsPresentedChanged();
        }

        public void ShowGNSSDetailsPage()
        {
            menuPage.ShowGNSSDetailsPage();
        }

        public void ShowAccountsPage()
        {
            menuPage.ShowAccountsPage();
        }

        public void ShowPositionSourcePage()
        {
            menuPage.ShowPositionSourcePage();
        }

        void NavigateTo(MenuPage.MenuItem menu)
        {
            // A null Execute or a null page leaves the detail, the parameters and the menu state
            // unchanged.
            Page displayPage =menu.Execute?.Invoke();

            if (displayPage == null)
                return;

            if (menu.MenuParameters != null)
            {
                foreach(string paramName in menu.MenuParameters.Keys)
                {
                    // Each key must name a public writable instance property on the page's runtime
                    // type, or InvokeMember throws before the detail changes; a key Mode with
                    // value 2 runs displayPage.Mode = 2.
                    displayPage.GetType().InvokeMember(paramName,
                        System.Reflection.BindingFlags.SetProperty
                      | System.Reflection.BindingFlags.Public
                      | System.Reflection.BindingFlags.Instance, 
                      Type.DefaultBinder, displayPage, new object[] { menu.MenuParameters[paramName] });
                }
            }
            Detail = new Pages.NavigationPage(displayPage);
            // Parameters are cleared after use, so selecting the item again builds the page
            // without them.
            menu.MenuParameters = null;

            IsPresented = false;
        }

        protected override bool OnBackButtonPressed()
        {
            if (!instance.AllowBackButton)
                return true;

            // When nothing is selected or the connect page is showing, the default back handling
            // applies; any other item returns to the summary and the press is consumed.
            if (menuPage.SelectedItem == null)
                return base.OnBackButtonPressed();

            MenuPage.ItemId? id = menuPage.SelectedItem?.Id;

            if (id == MenuPage.ItemId.Connect)
            {
                return base.OnBackButtonPressed();
            }

            if (id == MenuPage.ItemId.Calibration)
            {
                // The calibration detail receives the back press before it is replaced by the
                // summary.
                Detail.SendBackButtonPressed();
            }
            ShowSummaryPage();
            return true;
        }
    }
}
