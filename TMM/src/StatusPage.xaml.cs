/*
 * Shows GNSS status above satellite status in one scrolling page.
 */
using TMM.Pages.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM
{
	internal class StatusPage : BasePage
	{
		/// <summary>
		/// Kept in a field so its setup and cleanup follow the page lifecycle.
		/// </summary>
		private SatelliteStatusView satelliteStatusView;

		public StatusPage()
		{
			Title = "status".Translate();

			var stackLayout = new MainContentLayout()
			{
				Orientation = StackOrientation.Vertical,
			};

			stackLayout.Children.Add(new GNSSStatusView());
			satelliteStatusView = new SatelliteStatusView();
			stackLayout.Children.Add(satelliteStatusView);

			var contentView = new ScrollView { Orientation = ScrollOrientation.Vertical };
			contentView.Content = stackLayout;
			Content = contentView;
		}

		protected override void OnDisappearing()
		{
			// Cleanup runs before the base OnDisappearing, and setup runs before the base
			// OnAppearing.
			satelliteStatusView.DissappearingCleanup();
			base.OnDisappearing();
		}

		protected override void OnAppearing()
		{
			satelliteStatusView.AppearingSetup();
			base.OnAppearing();
		}
	}
}
