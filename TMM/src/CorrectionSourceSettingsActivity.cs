/*
 * Android activity started by the correction-source-settings intent action. It hosts the shared
 * Forms app in that mode. OnCreate runs the common setup, builds an ApplicationInstance, and gives
 * it a finish action that turns the app's result and key/value pairs into an activity result with
 * string extras, then closes the activity. Lifecycle, activity-result and permission callbacks are
 * passed on to OSSpecific_Android.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;

using Xamarin.Forms.Platform.Android;

namespace TMM
{
[Activity
	(Label = "CorrectionSourceSettingsActivity"
	, Theme = "@style/MainTheme"
)]
[IntentFilter(new string[] { "com.brimeto.tmm.CORRECTIONSOURCESETTINGS" }, Categories = new string[] { "android.intent.category.DEFAULT" })]
public class CorrectionSourceSettingsActivity : FormsAppCompatActivity
{
	private ApplicationInstance instance;

	protected override void OnCreate(Bundle bundle)
	{
		// Set before base.OnCreate so the base activity uses this toolbar layout when it builds
		// its views.
		ToolbarResource = Resource.Layout.toolbar;
		base.OnCreate(bundle);
		BaseTasks.SetupLaunchingActivity(this, bundle);
		this.instance = new ApplicationInstance(AppMode.CorrectionSourceSettings);
        // Must follow SetupLaunchingActivity, which initializes Forms and authentication on first
        // launch.
        BaseTasks.SetupApplicationInstance(this, bundle, instance);
		this.instance.SetFinishInstanceAction(
			(result, data) =>
			{
				// Any result other than OK is reported as Canceled.
				Result resultCode = result == ActivityResultCode.OK ? Result.Ok : Result.Canceled;
				Intent intent = new Intent();
				foreach (var pair in data)
				{
					// Every value is sent as a string. For example, true becomes "True" and null
					// becomes "".
					intent.PutExtra(pair.Item1, pair.Item2?.ToString()??"");
				}
				LOG.I("CorrectionSourceSettingsActivity : setResult " + resultCode.ToString());
				SetResult(resultCode, intent);
				LOG.I("CorrectionSourceSettingsActivity : finish()");
				this.Finish();
			});
        LoadApplication(new App(instance));
	}

	protected override void OnResume()
	{
#pragma warning disable CS0618 // Type or member is obsolete
        // Reassigned on each resume so OS-specific calls target this visible activity, since the
        // shared setup stores an activity only on the first launch.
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
		base.OnDestroy();
		// The instance is disposed after the base teardown has run.
		instance.Dispose();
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
