/*
 * Shows the mock location setup view and checks once a second, starting after one second, whether
 * the GNSS helper reports mock locations as set up. When it does, onFinish runs on the main thread
 * and the timer is disposed. Pressing back runs onFinish directly and consumes the press.
 */
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TMM
{
	public class SetupMockLocationPage : BasePage
	{
		private readonly Action onFinish;

		private Timer checkLocationsSetupTimer;
		/// <summary>
		/// Used as both due time and period, in milliseconds.
		/// </summary>
		private const int CheckLocationSetupInterval = 1000;

		public SetupMockLocationPage(Action onFinish)
		{
            checkLocationsSetupTimer = new Timer(CheckLocationSetup, null, CheckLocationSetupInterval, CheckLocationSetupInterval);
			this.onFinish = onFinish;
			Content = new SetupMockLocationView();
		}

		private void CheckLocationSetup(object state)
		{
			if (DependencyService.Get<ApplicationModel>().GnssHelper.IsMockLocationSetup())
			{
				Device.BeginInvokeOnMainThread(onFinish);
				checkLocationsSetupTimer.Dispose();
			}
		}

		protected override bool OnBackButtonPressed()
		{
			onFinish();
			checkLocationsSetupTimer.Dispose();
			return true;
		}
	}
}
