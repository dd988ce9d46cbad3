/*
 * Handles a request, delivered by an implicit intent with a fixed action, to refresh the logged-in
 * user's token for a caller-supplied application ID, and returns the outcome to the calling
 * activity. OnCreate hands the work to a background task. That task checks for a current user and
 * a non-blank "applicationID" extra, then asks the shared ApplicationModel to do the refresh. Each
 * branch puts an "error" or "info" string in a result intent, sets the result and finishes the
 * activity.
 */
namespace TMM
{
    using Android.App;
    using Android.OS;
    using Xamarin.Forms;
    using System;
    using Android.Content;
    using System.Threading.Tasks;

    /// <summary>
    /// This Activity would be launched by an intent to refresh the token of the current logged in user.
    /// </summary>
    [Activity(Label = "RefreshUserTokenActivity", Theme = "@style/MainTheme")]
    [IntentFilter(new string[] { "com.brimeto.tmm.RefreshUserToken" }, Categories = new[] { global::Android.Content.Intent.CategoryDefault })]

    public class RefreshUserTokenActivity : Activity
    {
        /// <summary>
        /// Event who will be called on an activity creation
        /// </summary>
        /// <param name="bundle">Previous saved state.</param>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            LOG.I("RefreshUserTokenActivity : Intent");

            // The work runs on a thread-pool thread, so OnCreate returns at once, and SetResult
            // and Finish are called from that background thread.
            Task.Run(() =>
            {
                // ApplicationModel is looked up through the Xamarin.Forms DependencyService, and
                // its CurrentUserAccount stands for the logged-in user.
                var applicationModel = DependencyService.Get<ApplicationModel>();
                var user = applicationModel.CurrentUserAccount;
                Intent resultIntent = new Intent();
                if (user == null)
                {
                    LOG.E("RefreshUserTokenActivity - No user logged in.");
                    resultIntent.PutExtra("error", "No user logged in.");
                    SetResult(global::Android.App.Result.Canceled, resultIntent);
                    Finish();
                    return;
                }
                // A missing extra and a blank one give the same error text, so the caller cannot
                // tell the two cases apart.
                if (!Intent.HasExtra("applicationID"))
                {
                    LOG.E("RefreshUserTokenActivity - Parameter 'applicationID' is missing in the intent.");
                    resultIntent.PutExtra("error", "Parameter 'applicationID' is missing in the intent.");
                    SetResult(global::Android.App.Result.Canceled, resultIntent);
                    Finish();
                    return;                    
                }
                var applicationID = Intent.GetStringExtra("applicationID");
                // Trimming first means a whitespace-only ID such as "  " is rejected like an empty
                // one.
                if (String.IsNullOrEmpty(applicationID.Trim()))
                {
                    LOG.E("RefreshUserTokenActivity - Parameter 'applicationID' is missing in the intent.");
                    resultIntent.PutExtra("error", "Parameter 'applicationID' is missing in the intent.");
                    SetResult(global::Android.App.Result.Canceled, resultIntent);
                    Finish();
                    return;
                }
                string msg = "";
                // RefreshUserToken reports success through its return value and a message through
                // msg. The message goes to "info" with Result.Ok on success, and to "error" with
                // Result.Canceled on failure.
                if (applicationModel.RefreshUserToken(applicationID, out msg))
                {
                    resultIntent.PutExtra("info", msg);
                    SetResult(global::Android.App.Result.Ok, resultIntent);
                }
                else
                {
                    resultIntent.PutExtra("error", msg);
                    SetResult(global::Android.App.Result.Canceled, resultIntent);
                }
                Finish();
                return;
            });
        }

    }
}
