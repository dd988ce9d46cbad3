namespace TMM
{
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;
    using Android.Widget;
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;

    /// <summary>
    /// A login activity to support launching the TMM app in the login mode from another app
    /// </summary>
    [Activity(
        Label = "LoginActivity",
        Theme = "@style/MainTheme")]
    [IntentFilter(
        new string[] { "com.brimeto.tmm.LOGIN" },
        Categories = new string[] { "android.intent.category.DEFAULT" })]
    public class LoginActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// application instance holder
        /// </summary>
        private ApplicationInstance instance;

        protected override void OnCreate(Bundle bundle)
        {
            // The toolbar layout is set before base.OnCreate so it is in place while Forms builds
            // the activity.
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.XF_Toolbar;
            base.OnCreate(bundle);

            BaseTasks.SetupLaunchingActivity(this, bundle);

            // The instance must exist before SetupApplicationInstance, which receives it, and
            // before App is constructed with it.
            this.instance = new ApplicationInstance(AppMode.LoginOnly);

            BaseTasks.SetupApplicationInstance(this, bundle, this.instance);

            // Log that an intent for Licensing Login landed
            LOG.I($"{nameof(LoginActivity)} : Intent");

            // SetResult and Finish happen only here, so the caller gets a result only when the app
            // invokes this finish action.
            this.instance.SetFinishInstanceAction(
            (result, data) =>
            {
                // Set the result to if we completed
                var intentResult = result == ActivityResultCode.OK
                    ? Result.Ok
                    : Result.Canceled;

                // Package up the result as a return intent to the calling application.
                var returnIntent = new Intent();
                foreach (var d in data)
                {
                    // Booleans stay boolean extras so the caller can read them as booleans; every
                    // other value is sent as its string form, and null becomes an empty string.
                    if (d.Item2 is bool b)
                        returnIntent.PutExtra(d.Item1, b);
                    else
                        returnIntent.PutExtra(d.Item1, d.Item2?.ToString() ?? "");
                }

                // Log the results for debug purposes
                LOG.I($"{nameof(LoginActivity)} : setResult {intentResult}");

                // Return the result
                this.SetResult(intentResult, returnIntent);

                // Log that we're done finishing this activity
                LOG.I($"{nameof(LoginActivity)} : finish()");

                // Close this activity
                this.Finish();
            });

            // Finally load the application
            this.LoadApplication(new App(this.instance));
        }
        protected override void OnDestroy()
        {
            OSSpecific_Android.OnActvityDestroy();

            base.OnDestroy();

            // Disposal assumes OnCreate assigned the instance, and runs after the base teardown.
            instance.Dispose();
        }

        protected override void OnResume()
        {
            // The static activity reference is set before the resume hook runs.
            OSSpecific_Android.Activity = this;
            OSSpecific_Android.OnActvityResume();
            base.OnResume();
        }

        protected override void OnPause()
        {
            OSSpecific_Android.OnActvityPause();
            base.OnPause();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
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
