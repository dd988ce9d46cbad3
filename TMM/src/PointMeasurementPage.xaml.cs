/*
 * Hosts the point averaging view in a scrolling page and sends every exit through Cancel. Cancel
 * stops the GPS feeding the averager's position processor, then runs the caller's cancel action.
 * The page cancels itself during construction when no precision limit is set for the calling
 * application.
 */
using System;
using TMM.Pages.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM
{
	internal class PointMessurementPage : ContentPage
	{
		private readonly ApplicationInstance instance;
		private readonly Action cancelAction;

		public PointMessurementPage(ApplicationInstance instance, Action cancelAction)
		{
            Title = "pointAverager".Translate();
            this.instance = instance;
			this.cancelAction = cancelAction;
			var stackLayout = new StackLayout() { Orientation = StackOrientation.Vertical };
			stackLayout.Children.Add(new PointMessurementView());

			var contentView = new ScrollView { Orientation = ScrollOrientation.Vertical };
			contentView.Content = stackLayout;
			Content = contentView;

			// If we have not yet set a defined precision, close the page
			if (double.IsNaN(instance.AppModel.CurrentUserAccount.GetPrecisionLimit(instance.CallingApplicationId)))
				Cancel();
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true consumes the press, so the page stays open while the instance
			// disallows going back.
			if (!instance.AllowBackButton)
                return true;

			return Cancel();
		}

		private bool Cancel()
		{
			DependencyService.Get<AppController>().StopGPS(instance.PointAveragerData.PositionProcessor);
            cancelAction();
			// Uses the base back-button result. When Cancel is called from the constructor, this
			// value is ignored.
			return base.OnBackButtonPressed();
		}
	}
}
