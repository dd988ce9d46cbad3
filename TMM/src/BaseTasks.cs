/*
 * Holds the start-up steps that the app's activities share. On the first call,
 * SetupLaunchingActivity initializes Forms and the plot renderer, sets the native library path,
 * logs unhandled exceptions, configures authentication, stores the activity for OS-specific code
 * and starts the service. Later calls only reinitialize authentication for the new activity.
 * SetupApplicationInstance copies launch options from the activity's intent into an
 * ApplicationInstance, resolves the calling package, and logs its signature and debuggable flag.
 * Activities call SetupLaunchingActivity first, then create the instance and pass it to
 * SetupApplicationInstance.
 */
using Brimeto.Licensing.V2;
using Brimeto.Ssi.DriverCommon.Core.Android;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Xamarin.Auth.Presenters.XamarinAndroid;
using System.Linq;
using Android.Content.PM;

namespace TMM
{
	/// <summary>
	/// These tasks need to be done when all activities are initialized.
	/// </summary>
	static class BaseTasks
	{
		/// <summary>
		/// Static, so it lasts for the process. It is set only after every setup step succeeds, so
		/// an exception partway through leaves it false and the next launch repeats the full setup.
		/// </summary>
		static bool _setupWasDone = false;
		/// <summary>
		/// Setup/Initialize apps on entry point.
		/// </summary>
		public static void SetupLaunchingActivity(Android.App.Activity activity, Bundle bundle)
		{
			// reinitialize the authentication permission.
			if (_setupWasDone)
			{
				// On later launches OSSpecific_Android.Activity is not set here. The activities
				// shown assign it themselves in OnResume.
				AuthenticationConfiguration.Init(activity, bundle);
				return;
			}
            
			Forms.Init(activity, bundle);
			OxyPlot.Xamarin.Forms.Platform.Android.PlotViewRenderer.Init();
			
			NativeDependencyLoader.Instance.LibDir = activity.ApplicationInfo.NativeLibraryDir;

			// Both handlers only log. Because the flag gates this block, each handler is
			// registered once, and no exception is logged twice by the same handler.
			System.AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
			Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += UnhandledExceptionHandler;

			AuthenticationConfiguration.Init(activity, bundle);

#pragma warning disable CS0618 // Type or member is obsolete
            OSSpecific_Android.Activity = activity;
#pragma warning restore CS0618 // Type or member is obsolete
			StartTMMService(activity);
			_setupWasDone = true;
		}

		/// <summary>
		/// Start the TMM service.
		/// </summary>
		static void StartTMMService(Activity activity)
		{
			TMMService.StartService(activity);
		}

		private static void UnhandledExceptionHandler(object sender, System.UnhandledExceptionEventArgs e)
		{
			LOG.E("UnhandledException", (System.Exception)e.ExceptionObject);
		}

		private static void UnhandledExceptionHandler(object sender, RaiseThrowableEventArgs e)
		{
			LOG.E("UnhandledException", e.Exception);
		}

		/// <summary>
		/// Fill object from Activity caller.
		/// </summary>
		public static void SetupApplicationInstance(Android.App.Activity activity, Bundle bundle, ApplicationInstance instance)
		{
			// if activity was restared with a new intent (seems it only happens when one of SetupEngine or one of the correctionsettings are is already open)
			// this ensures the the data is up to date.

			var intent = activity.Intent;
			// Each extra replaces the instance's value only when present. The current value serves
			// as the fallback or the default, so a relaunch without the extra keeps the earlier
			// setting.
			instance.CallingApplicationId = intent.GetStringExtra("applicationID") ?? instance.CallingApplicationId;

			instance.CallerNoInstall = intent.GetBooleanExtra("noInstall", instance.CallerNoInstall);
			instance.CallerLogout = intent.GetBooleanExtra("Logout", instance.CallerLogout);

			if(intent.HasExtra("distanceUnit"))
            {
				instance.DistanceUnit = intent.GetStringExtra("distanceUnit");
            }

			// CallingPackage is null when the activity was not started for a result, so an empty
			// string stands in for it.
			var callingPackage = activity.CallingPackage ?? "";
			// When that specific forwarding package is the caller, its "callingPackage" extra
			// names the app behind it, and that name is recorded instead.
			if (activity.CallingPackage == "com.brimeto.brimetomobilemanager" && intent.HasExtra("callingPackage"))
            {
				callingPackage = intent.GetStringExtra("callingPackage");
			}
			instance.CallingPackage = callingPackage;

			string fullSignature = "";
			bool debuggable = false;
			try
			{
				// Any failure here is swallowed, for example an empty or unknown package name.
				// Logging then shows an empty signature and false.
				debuggable = activity.PackageManager.GetApplicationInfo(callingPackage, 0).Flags.HasFlag(ApplicationInfoFlags.Debuggable);
				var sig = DependencyService.Get<IOsSpecific>().GetProcessSignature(callingPackage).ToArray();
				// Several signatures are joined with "; ", so A and B become "A; B". A single
				// signature is used as is, and none gives null.
				fullSignature = sig.Length > 1 ? sig.Aggregate((a, b) => a + "; " + b) : sig.FirstOrDefault();
			}
			catch (System.Exception)
			{
			}
			LOG.I("Login: " + callingPackage);
			LOG.I("Signature: " + fullSignature);
			LOG.I("Debuggable: " + debuggable);
			LOG.I("CallerLogout: " + instance.CallerLogout);
			LOG.I("CallerNoInstall: " + instance.CallerNoInstall);

			// Only logs the problem; setup still completes.
			if (string.IsNullOrEmpty(instance.CallingApplicationId))
			{
				LOG.E("Unknown application id for caller! Components dependent on the id will not work correctly!");
			}
		}
	}

}
