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
	/// Entry point for the IMUBIASCALIBRATION action. It calibrates the tilt sensor and returns the
	/// results to the caller.
	/// </summary>
	[Activity(Label = "ImuCalibrationActivity", Theme = "@style/MainTheme")]
	[IntentFilter(new[] { "com.brimeto.obvibex.IMUBIASCALIBRATION" },
		Categories = new[] { "android.intent.category.DEFAULT" })]
	public class ImuCalibrationActivity : FormsAppCompatActivity
	{
		private ApplicationInstance appInstance;
		private PowerManager.WakeLock wakeLock;
		private Settings shelvedSettings;

		protected override void OnCreate(Bundle bundle)
		{
			ToolbarResource = Resource.Layout.toolbar;

			base.OnCreate(bundle);

			BaseTasks.SetupLaunchingActivity(this, bundle);
			appInstance = new ApplicationInstance(AppMode.IMUCalibration);
			BaseTasks.SetupApplicationInstance(this, bundle, appInstance);

			LOG.I("ImuCalibrationActivity : Intent");
			appInstance.EnsureCalibrationHelperExists();

            // For RSeries, the Bluetooth connection is made when the user starts the external app.  We'll configure here
            Settings settings = DependencyService.Get<Settings>();
            // The current settings are shelved and later restored in the finish action or
            // OnDestroy, so the R-series override below lasts only for this session.
            settings.ShelveSettings();
            shelvedSettings = settings;
            if (Intent.HasExtra("bluetooth_address"))
            {
                // The caller's bluetooth_address selects an R-series receiver at that address.
                settings.CurrentInstrumentType = InstrumentType.RSeries;
                settings.BluetoothAddress = Intent.GetStringExtra("bluetooth_address");
			}

			// Acquire the power manager 
			PowerManager powerManager = (PowerManager)GetSystemService(Context.PowerService);
			// Dimmed screen stays on during calibration until the finish action or OnDestroy
			// releases it.
			PowerManager.WakeLock wl = powerManager.NewWakeLock(WakeLockFlags.ScreenDim, "FieldPointReceiver");
			wl.Acquire();
			wakeLock = wl;

			appInstance.SetFinishInstanceAction((result, data) =>
			{
				// Release the power manager
				if (wl.IsHeld)
					wl.Release();

                // Undoes ShelveSettings from OnCreate, after the wake lock is released.
                settings.UnshelveSettings();
                shelvedSettings = null;

                // This is the standard result code
                Result androidResult = result == ActivityResultCode.OK ? Result.Ok : Result.Canceled;

				// Build the data portion, see http://stackoverflow.com/q/9717917
				var androidData = new Intent();
				// Typed extras for bool, double and int. Anything else becomes a string, with null
				// sent as an empty string.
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
				// Finish follows SetResult so the caller gets the data.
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
