// Stand-in for Google Play Services: the API client, the location settings check and the fused client's mock location.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Host;
using Android.Locations;
using Android.OS;

namespace Android.Gms.Common
{
	public class ConnectionResult : Java.Lang.Object
	{
	}
}

namespace Android.Gms.Common.Api.Internal
{
	public interface IConnectionCallbacks
	{
		void OnConnected(Bundle connectionHint);

		void OnConnectionSuspended(int cause);
	}

	public interface IOnConnectionFailedListener
	{
		void OnConnectionFailed(ConnectionResult result);
	}
}

namespace Android.Gms.Common.Apis
{
	public sealed class Api : Java.Lang.Object
	{
	}

	public interface IResult
	{
		Statuses Status { get; }
	}

	public abstract class PendingResult : Java.Lang.Object
	{
		internal abstract Task<IResult> Await();
	}

	public sealed class Statuses : Java.Lang.Object, IResult
	{
		internal const string ActionResolution = "com.google.android.gms.location.settings.CHECK_SETTINGS";

		internal Statuses(int statusCode)
		{
			StatusCode = statusCode;
		}

		public int StatusCode { get; }

		public Statuses Status => this;

		// Shows the system's "turn on location" screen; the person's answer comes back in OnActivityResult.
		public void StartResolutionForResult(Activity activity, int requestCode) => activity.StartActivityForResult(new Intent(ActionResolution), requestCode);
	}

	// Play services is there on the device, so Connect always succeeds.
	public abstract class GoogleApiClient : Java.Lang.Object
	{
		public abstract bool IsConnected { get; }
		public abstract void Connect();
		public abstract void Disconnect();
		public abstract void RegisterConnectionCallbacks(IConnectionCallbacks listener);
		public abstract void RegisterConnectionFailedListener(IOnConnectionFailedListener listener);
		public abstract void UnregisterConnectionCallbacks(IConnectionCallbacks listener);
		public abstract void UnregisterConnectionFailedListener(IOnConnectionFailedListener listener);

		public interface IConnectionCallbacks
		{
			void OnConnected(Bundle connectionHint);

			void OnConnectionSuspended(int cause);
		}

		public interface IOnConnectionFailedListener
		{
			void OnConnectionFailed(ConnectionResult result);
		}

		public sealed class Builder : Java.Lang.Object
		{
			readonly Client client = new Client();

			public Builder(Context context)
			{
			}

			public Builder AddApi(Api api) => this;

			public Builder AddConnectionCallbacks(IConnectionCallbacks listener)
			{
				client.RegisterConnectionCallbacks(listener);
				return this;
			}

			public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener)
			{
				client.RegisterConnectionFailedListener(listener);
				return this;
			}

			/// <summary>
			/// Each Build on one builder returns the same client here; Android makes a new client
			/// each time.
			/// </summary>
			public GoogleApiClient Build() => client;
		}

		sealed class Client : GoogleApiClient
		{
			readonly HashSet<IConnectionCallbacks> callbacks = new HashSet<IConnectionCallbacks>();
			volatile bool connected;

			public override bool IsConnected => connected;

			public override void Connect() => Phone.Post(() =>
			{
				if (connected)
					return;
				connected = true;
				IConnectionCallbacks[] registered;
				lock (callbacks) registered = new List<IConnectionCallbacks>(callbacks).ToArray();
				foreach (var callback in registered)
					callback.OnConnected(null);
			});

			public override void Disconnect() => connected = false;

			public override void RegisterConnectionCallbacks(IConnectionCallbacks listener)
			{
				lock (callbacks) callbacks.Add(listener);
			}

			public override void UnregisterConnectionCallbacks(IConnectionCallbacks listener)
			{
				lock (callbacks) callbacks.Remove(listener);
			}

			/// <summary>
			/// Failure listeners are not kept, so OnConnectionFailed is never called in this stub.
			/// </summary>
			public override void RegisterConnectionFailedListener(IOnConnectionFailedListener listener)
			{
			}

			public override void UnregisterConnectionFailedListener(IOnConnectionFailedListener listener)
			{
			}
		}
	}
}

namespace Android.Gms.Extensions
{
	public static class PendingResultExtensions
	{
		public static TaskAwaiter<IResult> GetAwaiter(this PendingResult pendingResult) => pendingResult.Await().GetAwaiter();
	}
}

namespace Android.Gms.Tasks
{
	public abstract class Task : Java.Lang.Object
	{
		/// <summary>
		/// Tasks here are complete when returned, unlike Android, where IsSuccessful stays false
		/// until the task finishes.
		/// </summary>
		public bool IsSuccessful { get; internal set; }
		public Java.Lang.Exception Exception { get; internal set; }
	}
}

namespace Android.Gms.Location
{
	public class LocationRequest : Java.Lang.Object
	{
		public const int PriorityHighAccuracy = 100;

		public static LocationRequest Create() => new LocationRequest();

		/// <summary>
		/// Priority and intervals are dropped here, unlike Android, which keeps them on the
		/// request.
		/// </summary>
		public LocationRequest SetPriority(int priority) => this;

		public LocationRequest SetInterval(long millis) => this;

		public LocationRequest SetFastestInterval(long millis) => this;
	}

	public sealed class LocationSettingsRequest : Java.Lang.Object
	{
		public sealed class Builder : Java.Lang.Object
		{
			/// <summary>
			/// The request and SetAlwaysShow are dropped, so the settings check looks only at
			/// whether location is on, unlike Android, which weighs the requested priority.
			/// </summary>
			public Builder AddLocationRequest(LocationRequest request) => this;

			public Builder SetAlwaysShow(bool show) => this;

			public LocationSettingsRequest Build() => new LocationSettingsRequest();
		}
	}

	public static class LocationSettingsStatusCodes
	{
		public const int Success = 0;
		public const int ResolutionRequired = 6;
	}

	public interface ISettingsApi
	{
		PendingResult CheckLocationSettings(GoogleApiClient client, LocationSettingsRequest locationSettingsRequest);
	}

	public static class LocationServices
	{
		public static Api API { get; } = new Api();

		public static ISettingsApi SettingsApi { get; } = new Settings();

		public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => new FusedLocationProviderClient();

		// Location settings are satisfied when the device's location is on; otherwise the person can turn it on.
		sealed class Settings : ISettingsApi
		{
			public PendingResult CheckLocationSettings(GoogleApiClient client, LocationSettingsRequest locationSettingsRequest) =>
				new Result(new Statuses(LocationManager.Instance.IsLocationEnabled ? LocationSettingsStatusCodes.Success : LocationSettingsStatusCodes.ResolutionRequired));
		}

		sealed class Result : PendingResult
		{
			readonly IResult result;

			public Result(IResult result)
			{
				this.result = result;
			}

			internal override Task<IResult> Await() => Task.FromResult(result);
		}
	}

	// Mock mode and mock locations need the app to be the chosen mock location app; otherwise the task fails.
	public class FusedLocationProviderClient : Java.Lang.Object
	{
		static Tasks.Task Run(System.Action action)
		{
			try
			{
				LocationManager.CheckMockLocationApp();
				action();
				return new Done { IsSuccessful = true };
			}
			catch (Java.Lang.Exception e)
			{
				return new Done { Exception = e };
			}
		}

		public Tasks.Task SetMockMode(bool isMockMode) => Run(() => LocationManager.Instance.FusedMockMode = isMockMode);

		public Tasks.Task SetMockLocation(Android.Locations.Location mockLocation) => Run(() =>
		{
			if (!LocationManager.Instance.FusedMockMode)
				throw new Java.Lang.SecurityException("Mock mode is off");
			LocationManager.Instance.FusedMockLocation = mockLocation;
		});

		sealed class Done : Tasks.Task
		{
		}
	}
}
