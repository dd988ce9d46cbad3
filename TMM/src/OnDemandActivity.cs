/*
 * Runs the Forms app in on-demand mode for another component that starts it through the ONDEMAND
 * action, and returns a result to that caller. OnCreate creates the instance and registers a
 * finish action: it maps the app's result onto the activity result, copies each data pair into
 * intent extras as strings, then finishes the activity. Lifecycle, activity-result and permission
 * callbacks are forwarded to OSSpecific_Android.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using System;
using Xamarin.Forms.Platform.Android;
using ActivityResult = Android.App.Result;

namespace TMM
{
    [Activity(Label = "OnDemandActivity", Theme = "@style/MainTheme", MainLauncher = false)]
    [IntentFilter(new[] { "com.brimeto.tmm.ONDEMAND" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class OnDemandActivity : FormsAppCompatActivity
    {
        private ApplicationInstance instance;

        protected override void OnCreate(Bundle bundle)
        {
            ToolbarResource = Resource.Layout.toolbar;
            base.OnCreate(bundle);
            BaseTasks.SetupLaunchingActivity(this, bundle);

            instance = new ApplicationInstance(AppMode.ShowOnDemand);
            BaseTasks.SetupApplicationInstance(this, bundle, instance);

            // Define a custom Action to get called when the App part is done.
            this.instance.SetFinishInstanceAction((result, data) =>
            {
                // Only an OK result maps to Ok; every other result code is reported as Canceled.
                ActivityResult resultCode = result == ActivityResultCode.OK ? ActivityResult.Ok : ActivityResult.Canceled;
                var intent = new Android.Content.Intent();
                foreach (var entry in data)
                {
                    // Each pair becomes a string extra keyed by its first item; a null value is
                    // sent as an empty string.
                    intent.PutExtra(entry.Item1, entry.Item2?.ToString() ?? "");
                }
                // NOTE: THERE IS NO API TO FINISH ALL ACTIVITIES IN AN APPLICATION.
                // THIS IS A KNOWN WORKAROUND.
                LOG.I($"OnDemandActivity : setResult {resultCode.ToString()}");
                SetResult(resultCode, intent);
                LOG.I("OnDemandActivity : finish()");
                Finish();
            });

            LoadApplication(new App(instance));
        }

        protected override void OnResume()
        {
            // The current activity is set before the resume notification so that handlers reached
            // from it see this activity.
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
            base.OnDestroy();
            // The application instance is disposed only after the platform teardown in
            // base.OnDestroy has run.
            this.instance.Dispose();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] ActivityResult resultCode, Android.Content.Intent data)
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
