/*
 * Opens the shared Xamarin.Forms App in GNSS status mode when another app sends the GNSS_STATUS
 * intent action. OnCreate sets up the launching activity and an ApplicationInstance, installs a
 * finish action that just closes the activity, and loads the App. The lifecycle, activity-result
 * and permission callbacks are passed on to OSSpecific_Android, and OnDestroy disposes the
 * instance.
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
    [Activity(Label = "GNSSStatusActivity", Theme = "@style/MainTheme")]
    [IntentFilter(new[] { "com.brimeto.obvibex.GNSS_STATUS" },
        Categories = new[] { "android.intent.category.DEFAULT" })]
    public class GNSSStatusActivity : FormsAppCompatActivity
    {
        private ApplicationInstance appInstance;

        protected override void OnCreate(Bundle bundle)
        {
            // Assigned before base.OnCreate and LoadApplication so that the Forms activity builds
            // its content with this toolbar layout.
            ToolbarResource = Resource.Layout.toolbar;

            base.OnCreate(bundle);

            // The launching activity is set up first, then the instance is created in its mode and
            // registered with the same bundle.
            BaseTasks.SetupLaunchingActivity(this, bundle);
            appInstance = new ApplicationInstance(AppMode.GnssStatus);
            BaseTasks.SetupApplicationInstance(this, bundle, appInstance);

            // The result code and data handed to the finish action are ignored, so the caller gets
            // no result extras from this screen.
            appInstance.SetFinishInstanceAction((result, data) => Finish());

            LoadApplication(new App(appInstance));
        }

        protected override void OnResume()
        {
            // Points the shared static Activity at this screen before base.OnResume. Code such as
            // NotificationDrawer.PxFromDIP reads its Resources.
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

            // Dispose the instance
            appInstance.Dispose();
        }

        // Results from activities started by shared code come back here and are forwarded after
        // the base handling.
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
