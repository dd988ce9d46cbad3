/*
 * Lets another app request a point measurement. The HERE intent opens the shared App in
 * point-measurement-only mode, optional extras seed the averager data and display unit, and the
 * finish action returns the measured values as result extras. A dimmed-screen wake lock is held
 * from OnCreate until the finish action or OnDestroy, whichever comes first. Both check IsHeld, so
 * the second one skips the release.
 */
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
	[Activity(Label = "HereActivity", Theme = "@style/MainTheme")]
	[IntentFilter(new[] { "com.brimeto.obvibex.HERE" },
		Categories = new[] { "android.intent.category.DEFAULT" })]
    public class HereActivity : FormsAppCompatActivity
    {
		private ApplicationInstance appInstance;
		// Kept as a field so OnDestroy can release the lock when the activity ends without the
		// finish action running.
		private PowerManager.WakeLock wakeLock;

        protected override void OnCreate(Bundle bundle)
        {
            ToolbarResource = Resource.Layout.toolbar;

            base.OnCreate(bundle);

            BaseTasks.SetupLaunchingActivity(this, bundle);
            appInstance = new ApplicationInstance(AppMode.PointMessurementOnly);
            BaseTasks.SetupApplicationInstance(this, bundle, appInstance);

            LOG.I("HereActivity : Intent");

            // Use intents to determine
            appInstance.EnsurePointAveragerExists();

            // Name is optional
            if (Intent.HasExtra("name"))
            {
                // If the name extra is absent, PointName keeps whatever the averager data already
                // holds.
                appInstance.PointAveragerData.PointName = Intent.GetStringExtra("name");
            }

            // If a comment is provided, supply it to the averager data object
            if (Intent.HasExtra("comment"))
            {
                appInstance.PointAveragerData.Comments = Intent.GetStringExtra("comment");
            }

            // This is the antenna height (hMeasured)
            if (Intent.HasExtra("antennaHeight"))
            {
                // A present extra that is not a double yields the default 0, and a NaN sent by the
                // caller is also turned into 0, so this path never stores NaN.
                double value = Intent.GetDoubleExtra("antennaHeight", 0);
                if (double.IsNaN(value))
                    value = 0;
                appInstance.PointAveragerData.AntennaHeight = value;
            }

            // This is the display unit in meters or feet
            if (Intent.HasExtra("distanceUnit"))
            {
                // The string is passed on as given, with no check here against known unit names.
                appInstance.DistanceUnit = Intent.GetStringExtra("distanceUnit");
            }

            // Acquire the power manager
            PowerManager powerManager = (PowerManager)GetSystemService(Context.PowerService);
            // Keeps the screen on (dimmed) for the whole measurement. It is released in the
            // finish action below or in OnDestroy.
            PowerManager.WakeLock wl = powerManager.NewWakeLock(WakeLockFlags.ScreenDim, "FieldPointReceiver");
            wl.Acquire();
            // The lambda below captures the local wl, but OnDestroy can only reach the lock
            // through this field.
            wakeLock = wl;

            // Runs when the shared App ends the measurement. It releases the screen lock, maps the
            // result, packs the data into an Intent, and finishes.
            appInstance.SetFinishInstanceAction((result, data) =>
            {
                // Release the power manager
                if (wl.IsHeld)
                    wl.Release();

                // This is the standard result code
                Android.App.Result androidResult = result == ActivityResultCode.OK ? Android.App.Result.Ok : Android.App.Result.Canceled;

                // Build the data portion, see http://stackoverflow.com/q/9717917
                var androidData = new Intent();
                // Each entry is a key (Item1) and value (Item2). Boxed bool, double and int keep
                // their type, and anything else is sent as a string. For example, ("count", 7)
                // becomes an int extra, ("id", 7L) becomes the string "7", and a null value
                // becomes "".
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
                // SetResult comes first, because the result must be set before Finish to reach the
                // caller.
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

            // After the finish action has already released the lock, IsHeld is false and this
            // release is skipped.
            if (wakeLock != null && wakeLock.IsHeld)
                wakeLock.Release();

            // The instance is disposed before base.OnDestroy, after the wake lock is freed.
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
