// Stand-in for Mono.Android: Android.App.Activity - the lifecycle the device drives, intents, results and permission requests.
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;

namespace Android.App
{
	/// <summary>
	/// Only Canceled and Ok exist in this stub, while Mono.Android's Result also has FirstUser (1).
	/// </summary>
	public enum Result
	{
		Canceled = 0,
		Ok = -1,
	}

	public class Activity : ContextWrapper
	{
		readonly TaskCompletionSource<bool> destroyed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
		bool started, resumed;
		internal Activity Caller;
		internal int RequestCode = -1;

		public Intent Intent { get; set; }

		public string CallingPackage { get; internal set; }

		public bool IsFinishing { get; private set; }

		// What the activity hands back when it finishes, and when it has finished (for the device host).
		public Result ResultCode { get; private set; } = Result.Canceled;

		public Intent ResultData { get; private set; }

		public Task Finished => destroyed.Task;

		// As on Android, the caller gets the result as it stood at Finish.
		public void SetResult(Result resultCode, Intent data)
		{
			if (IsFinishing)
				return;
			ResultCode = resultCode;
			ResultData = data;
		}

		public virtual void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			Phone.Post(() => Phone.Destroy(this));
		}

		public override void StartActivity(Intent intent) => Phone.StartActivity(this, intent, -1);

		public void StartActivityForResult(Intent intent, int requestCode) => Phone.StartActivity(this, intent, requestCode);

		public void RequestPermissions(string[] permissions, int requestCode) => Phone.RequestPermissions(this, permissions, requestCode);

		public bool ShouldShowRequestPermissionRationale(string permission) => Phone.ShouldShowRationale(permission);

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
		}

		public virtual void OnBackPressed() => Finish();

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		/// <summary>
		/// This stub always passes a null bundle, while Android passes the saved state when it
		/// recreates an activity.
		/// </summary>
		internal void PerformCreate() => OnCreate(null);

		internal void PerformResume()
		{
			if (!started)
			{
				started = true;
				OnStart();
			}
			if (!resumed)
			{
				resumed = true;
				OnResume();
			}
		}

		internal void PerformPause()
		{
			if (!resumed)
				return;
			resumed = false;
			OnPause();
		}

		internal void PerformStop()
		{
			PerformPause();
			if (!started)
				return;
			started = false;
			OnStop();
		}

		internal void PerformDestroy()
		{
			PerformStop();
			OnDestroy();
			destroyed.TrySetResult(true);
		}

		internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
	}

	public class Application : ContextWrapper
	{
		public static Context Context => Phone.Application;

		public virtual void OnCreate()
		{
		}
	}

	public abstract class Service : ContextWrapper
	{
		internal IBinder Binder;
		internal int ForegroundId;

		public Application Application => Phone.Application;

		public abstract IBinder OnBind(Intent intent);

		public virtual void OnCreate()
		{
		}

		public virtual void OnDestroy()
		{
		}

		public virtual void OnTaskRemoved(Intent rootIntent)
		{
		}

		// A foreground service shows its notification until it stops.
		public void StartForeground(int id, Notification notification)
		{
			ForegroundId = id;
			NotificationManager.Instance.Notify(id, notification);
		}

		public void StopSelf() => Phone.StopService(GetType());
	}
}
