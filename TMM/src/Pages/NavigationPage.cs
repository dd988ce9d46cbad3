/*
 * Navigation page that adds a black shadow effect, radius 5 with no offset, to itself each time it
 * appears.
 */
using TMM.Pages.Effects;

namespace TMM.Pages
{
    public class NavigationPage : Xamarin.Forms.NavigationPage
    {
        public NavigationPage(Xamarin.Forms.Page page) : base(page)
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Effects.Add(new ShadowEffect { Radius = 5, DistanceX = 0, DistanceY = 0, Color = Xamarin.Forms.Color.Black });
        }
    }
}
