/*
 * Builds a page holding only a PositionSourceView, placed in a vertical MainContentLayout and
 * wrapped in a vertical ScrollView, under a translated title.
 */
using TMM.Pages.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM
{
	public class PositionSourcePage : BasePage
	{
		public PositionSourcePage()
		{
			Title = "PositionSource".Translate();

			var stackLayout = new MainContentLayout()
			{
				Orientation = StackOrientation.Vertical
			};

			stackLayout.Children.Add(new PositionSourceView());

			var contentView = new ScrollView { Orientation = ScrollOrientation.Vertical };
			contentView.Content = stackLayout;
			Content = contentView;
		}
	}
}
