/*
 * Android activity started by the calibration intent action. It hosts the Forms app in calibration
 * mode. OnCreate runs the common setup, ensures a calibration helper exists, shelves the current
 * settings, optionally points them at a Bluetooth instrument named in the intent, and holds a
 * dim-screen wake lock. The finish action and OnDestroy both release the lock and unshelve the
 * settings. The IsHeld check and the clearing of shelvedSettings keep each step from running twice
 * when both paths run. Result values go back as typed extras.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.OS;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace TMM
{
[Activity(
	Label = "ImuCalibrationActivity"
	, Theme = "@style/MainTheme"
	)]
[IntentFilter(new string[] { "com.brimeto.tmm.EBUBBLECALIBRATION" }, Categories = new string[] { "android.intent.category.DEFAULT" })]
public class EBubbleCalibrationActivity : FormsAppCompatActivity
{
    private ApplicationInstance appInstance;
    // Kept so OnDestroy can release the same lock the finish action captures.
    private PowerManager.WakeLock wakeLock;
    // Non-null only while settings are shelved. It is cleared right after unshelving, so the
    // restore happens once.
    private Settings shelvedSettings;

	protected override void OnCreate(Bundle bundle)
	{
		ToolbarResource = Resource.Layout.toolbar;
		base.OnCreate(bundle);

		BaseTasks.SetupLaunchingActivity(this, bundle);
        

        appInstance = new ApplicationInstance(AppMode.EbubbleCalibration);
        BaseTasks.SetupApplicationInstance(this, bundle, appInstance);
		
		LOG.I("EBubbleCalibrationActivity : Intent");

        appInstance.EnsureCalibrationHelperExists();

		var settings = DependencyService.Get<Settings>();
		// Settings are shelved here and restored in the finish action or OnDestroy, so the instrument values
		// below only last for this calibration.
		settings.ShelveSettings();
		shelvedSettings = settings;

		// Set Instrument stuff, does not persist
		if (Intent.HasExtra("bluetooth_address"))
		{
			// The presence of a Bluetooth address alone selects the R-series instrument type.
			settings.CurrentInstrumentType = InstrumentType.RSeries;
			settings.BluetoothAddress = Intent.GetStringExtra("bluetooth_address");
		}
		
		var pm = (PowerManager)GetSystemService(Context.PowerService);
		// Keeps the screen on, dimmed, during calibration. The lock is released in the finish
		// action or OnDestroy.
		var wl = pm.NewWakeLock(WakeLockFlags.ScreenDim, "DeviceManagerWakeLock");

		// Acquired with no timeout, so it stays held until one of the release paths runs.
		wl.Acquire();
		wakeLock = wl;

		appInstance.SetFinishInstanceAction(
			(result, data) =>
			{
				// turn off screen dimming
				if (wl.IsHeld)
				{
					wl.Release();
				}
				if (shelvedSettings != null)
				{
					shelvedSettings.UnshelveSettings();
					shelvedSettings = null;
				}
				Result resultCode = result == ActivityResultCode.OK ? Result.Ok : Result.Canceled;
				Intent intent = new Intent();
				foreach (var pair in data)
				{
					// Only bool, double and int keep their type. Any other value, such as a long 3
					// or a float 1.5, is sent as the string "3" or "1.5", and null is sent as "".
					if (pair.Item2 is bool)
						intent.PutExtra(pair.Item1, (bool)pair.Item2);
					else if (pair.Item2 is double)
						intent.PutExtra(pair.Item1, (double)pair.Item2);
					else if (pair.Item2 is int)
						intent.PutExtra(pair.Item1, (int)pair.Item2);
					else
						intent.PutExtra(pair.Item1, pair.Item2?.ToString() ?? "");
				}
				// The lock and settings are restored before the result is set and the activity
				// finishes.
				SetResult(resultCode, intent);
				this.Finish();
			});
		LoadApplication(new App(appInstance));
	}

	protected override void OnResume()
	{
#pragma warning disable CS0618 // Type or member is obsolete
		OSSpecific_Android.Activity = this;
#pragma warning restore CS0618 // Type or member is obsolete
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
		// Covers the case where the activity is destroyed without the finish action running.
		if (wakeLock != null && wakeLock.IsHeld)
		{
			wakeLock.Release();
		}
		if (shelvedSettings != null)
		{
			shelvedSettings.UnshelveSettings();
			shelvedSettings = null;
		}
		// Disposed before the base teardown here, after the lock and settings are restored.
		appInstance.Dispose();
		base.OnDestroy();
	}

	protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
	{
		base.OnActivityResult(requestCode, resultCode, data);
		OSSpecific_Android.OnActivityResult(requestCode, resultCode, data);
	}

	public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
	{
		base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		OSSpecific_Android.OnRequestPermissionsResult(requestCode, permissions, grantResults);
	}
}
}
