/*
 * Wraps a single NmeaSettingsView in a vertical MainContentLayout inside a vertical ScrollView, so
 * the settings scroll as one page under a translated title.
 */
using TMM.Pages.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM
{
	public class NmeaSettingsPage : BasePage
	{
		public NmeaSettingsPage()
		{
			Title = "NMEAsettings".Translate();

			var stackLayout = new MainContentLayout()
			{
				Orientation = StackOrientation.Vertical
			};

			stackLayout.Children.Add(new NmeaSettingsView());

			var contentView = new ScrollView { Orientation = ScrollOrientation.Vertical };
			contentView.Content = stackLayout;
			Content = contentView;
		}
	}
}
