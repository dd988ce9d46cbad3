/*
 * Hosts the Xamarin.Forms app in an Android activity, with an ApplicationInstance in main-screen
 * mode. OnCreate sets the toolbar layout and runs the base setup. It then hands this activity and
 * the new instance to BaseTasks and ties the instance's finish action to Finish. Only after that
 * does it load the App, using that same instance. The lifecycle, activity-result and
 * permission-result callbacks each call the base class and OSSpecific_Android, which is pointed at
 * this activity on every resume, and OnDestroy disposes the instance that OnCreate made.
 */
namespace TMM
{
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Runtime;
    using Xamarin.Forms.Platform.Android;

    /// <summary>
    /// The app's main screen, started by the splash screen and by the service's notification.
    /// </summary>
    [Activity(
        Label = "Brimeto Mobile Manager",
        Theme = "@style/MainTheme")]
    public class MainActivity : FormsAppCompatActivity
    {
        private ApplicationInstance instance;

        protected override void OnCreate(Bundle bundle)
        {
            // FormsAppCompatActivity reads ToolbarResource during its own OnCreate, so it must be
            // set before the base call.
            ToolbarResource = Resource.Layout.toolbar;
            base.OnCreate(bundle);

            BaseTasks.SetupLaunchingActivity(this, bundle);

            instance = new ApplicationInstance(AppMode.MainScreen);
            BaseTasks.SetupApplicationInstance(this, bundle, instance);

            LOG.I($"{nameof(MainActivity)} : start");

            // Leaving the main screen ends the activity; there is no caller to answer.
            instance.SetFinishInstanceAction((result, data) => Finish());

            LoadApplication(new App(instance));
        }

        protected override void OnDestroy()
        {
            OSSpecific_Android.OnActvityDestroy();
            base.OnDestroy();
            // The instance field is only assigned in OnCreate; it is disposed here, after the
            // platform hooks and the base class have handled the destroy.
            instance.Dispose();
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
