using Android.OS;
using Android.App;
using Android.Content;
using Android.Content.PM;

using Android.Graphics;
using Android.Text;

using Xamarin.Auth;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using Android.Util;
using TMM;

namespace OBVIBEX
{
	/// <summary>
	/// Entry point for the POLEBIASADJUSTMENT action. It runs pole bias adjustment and returns the
	/// results to the caller as extras.
	/// </summary>
	[Activity(Label = "ImuCalibrationActivity", Theme = "@style/MainTheme")]
	[IntentFilter(new[] { "com.brimeto.obvibex.POLEBIASADJUSTMENT" },
		Categories = new[] { "android.intent.category.DEFAULT" })]
	public class PoleBiasAdjustmentActivity : FormsAppCompatActivity
	{
		private ApplicationInstance appInstance;
		private PowerManager.WakeLock wakeLock;
		private Settings shelvedSettings;

		protected override void OnCreate(Bundle bundle)
		{
			ToolbarResource = Resource.Layout.toolbar;

			base.OnCreate(bundle);

			BaseTasks.SetupLaunchingActivity(this, bundle);
			appInstance = new ApplicationInstance(AppMode.PoleBiasAdjustment);
			BaseTasks.SetupApplicationInstance(this, bundle, appInstance);

			LOG.I("PoleBiasAdjustmentActivity : Intent");
			appInstance.EnsureCalibrationHelperExists();

			// Obtain Settings, currently used for two-boxes only
			Settings settings = DependencyService.Get<Settings>();
			// Current settings are saved here and restored in the finish action or OnDestroy, so
			// instrument changes made for this caller do not persist.
			settings.ShelveSettings();
			shelvedSettings = settings;

			// For Two-boxes, the Bluetooth connection is made when the user starts the external app.  We'll configure here
			if (Intent.HasExtra("bluetooth_address"))
			{
				// With a bluetooth_address extra, the session targets an R-series receiver at that
				// address instead of the stored instrument.
				settings.CurrentInstrumentType = InstrumentType.RSeries;
				settings.BluetoothAddress = Intent.GetStringExtra("bluetooth_address");
			
			}

			// Acquire the power manager 
			PowerManager powerManager = (PowerManager)GetSystemService(Context.PowerService);
			// Keeps the screen on for the whole adjustment. It is released when the finish
			// action runs or when the activity is destroyed.
			PowerManager.WakeLock wl = powerManager.NewWakeLock(WakeLockFlags.ScreenDim, "FieldPointReceiver");
			wl.Acquire();
			wakeLock = wl;

			appInstance.SetFinishInstanceAction((result, data) =>
			{
				// Release the power manager
				if (wl.IsHeld)
					wl.Release();

				// Restores the settings shelved in OnCreate before the result is returned.
				settings.UnshelveSettings();
				shelvedSettings = null;

				// This is the standard result code
				Android.App.Result androidResult = result == ActivityResultCode.OK ? Android.App.Result.Ok : Android.App.Result.Canceled;

				// Build the data portion, see http://stackoverflow.com/q/9717917
				var androidData = new Intent();
				// Bool, double and int keep their type. Any other value is sent as a string, and
				// null as an empty string.
				foreach (var kv in data)
				{
					if (kv.Item2 is bool)
						androidData.PutExtra(kv.Item1, (bool)kv.Item2);
					else if (kv.Item2 is double)
						androidData.PutExtra(kv.Item1, (double)kv.Item2);
					else if (kv.Item2 is int)
						androidData.PutExtra(kv.Item1, (int)kv.Item2);
					else
						androidData.PutExtra(kv.Item1, kv.Item2 != null ? kv.Item2.ToString() : "");
				}

				// Set the result and finish this activity instance
				SetResult(androidResult, androidData);
				// Called after SetResult so the caller receives the extras.
				Finish();
			});

			LoadApplication(new App(appInstance));
		}

		protected override void OnResume()
		{
			OSSpecific_Android.Activity = this;

			OSSpecific_Android.OnActvityResume();

			base.OnResume();
		}

		protected override void OnPause()
		{
			OSSpecific_Android.OnActvityPause();

			base.OnPause();
		}

		protected override void OnDestroy()
		{
			OSSpecific_Android.OnActvityDestroy();

			if (wakeLock != null && wakeLock.IsHeld)
				wakeLock.Release();

			if (shelvedSettings != null)
			{
				shelvedSettings.UnshelveSettings();
				shelvedSettings = null;
			}

			appInstance.Dispose();

			base.OnDestroy();
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			OSSpecific_Android.OnActivityResult(requestCode, resultCode, data);
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			OSSpecific_Android.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}
	}
}
