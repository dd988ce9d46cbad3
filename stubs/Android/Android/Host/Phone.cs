// Stand-in for Mono.Android: the device itself, its main thread and the state a device host and tests read and drive.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;

namespace Android.Host
{
	// The person at the device answers these: a runtime permission request or a USB permission request.
	public class Prompt
	{
		readonly Action<bool> answer;

		internal Prompt(string text, Action<bool> answer)
		{
			Text = text;
			this.answer = answer;
		}

		public string Text { get; }

		public void Answer(bool allow)
		{
			if (Phone.Remove(Phone.PromptList, this))
				Phone.Send(() => answer(allow));
		}
	}

	// An activity of another app (browser, settings, file picker, system dialog) that the app started.
	// The person ends it with Answer; a caller that asked for a result gets it in OnActivityResult.
	public class OutsideActivity
	{
		internal Activity Caller;

		public Intent Intent { get; internal set; }

		public int RequestCode { get; internal set; }

		public void Answer(Result result, Intent data)
		{
			if (!Phone.Remove(Phone.OutsideList, this))
				return;
			Phone.Send(() =>
			{
				if (result == Result.Ok)
					Phone.SystemAnswered(Intent);
				Phone.Uncover(Caller, RequestCode, result, data);
			});
		}
	}

	public static class Phone
	{
		// Lock this to change the collections below while the app runs.
		public static readonly object Sync = new object();
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		static readonly Thread mainThread;
		static readonly List<Activity> stack = new List<Activity>();
		static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
		static readonly List<(IServiceConnection Connection, Type Type, Intent Intent)> bindings = new List<(IServiceConnection, Type, Intent)>();
		static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
		internal static readonly List<Prompt> PromptList = new List<Prompt>();
		internal static readonly List<OutsideActivity> OutsideList = new List<OutsideActivity>();
		internal static readonly List<Dialog> DialogList = new List<Dialog>();
		static readonly HashSet<Activity> asking = new HashSet<Activity>();
		static Application application;

		static Phone()
		{
			Settings["android_id"] = Guid.NewGuid().ToString("N").Substring(0, 16);
			mainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
			mainThread.Start();
		}

		// What the device and its person have set up.
		public static string PackageName { get; set; } = "com.brimeto.brimetomobilemanager";
		public static int Uid { get; set; } = 10100;
		public static string MockLocationApp { get; set; }
		public static bool NetworkConnected { get; set; } = true;
		public static int BatteryLevel { get; set; } = 100;
		public static int BatteryTemperature { get; set; } = 250;
		public static string StorageRoot { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-device");
		// The app's assets: the Assets folder the app's build puts next to it.
		public static string AssetsDir { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets");
		public static readonly HashSet<string> GrantedPermissions = new HashSet<string>
		{
			Manifest.Permission.Internet, Manifest.Permission.AccessNetworkState, Manifest.Permission.Bluetooth, Manifest.Permission.WakeLock,
		};
		// Permissions the person has turned down once: the app should then explain why it asks.
		public static readonly HashSet<string> DeniedPermissions = new HashSet<string>();
		public static readonly HashSet<string> BatteryOptimizationExempt = new HashSet<string>();
		public static readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
		public static readonly Dictionary<string, string> SystemProperties = new Dictionary<string, string>();
		public static readonly List<ComponentName> OtherRunningServices = new List<ComponentName>();
		public static readonly List<string> LoadedLibraries = new List<string>();
		// Actions that the device's other apps and system screens answer.
		public static readonly HashSet<string> OtherAppActions = new HashSet<string>
		{
			Intent.ActionView, Intent.ActionEdit, Intent.ActionGetContent, Intent.ActionInstallPackage,
			Android.Bluetooth.BluetoothAdapter.ActionRequestEnable, Android.Gms.Common.Apis.Statuses.ActionResolution,
			Android.Provider.Settings.ActionApplicationDevelopmentSettings, Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings,
			Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations,
		};

		// What the device shows and records.
		public static Application Application
		{
			get { lock (Sync) return application ??= new Application(); }
		}
		public static Activity[] Activities => Snapshot(stack);
		public static Activity Top => Activities.LastOrDefault();
		public static Service[] Services { get { lock (Sync) return services.Values.ToArray(); } }
		public static Prompt[] Prompts => Snapshot(PromptList);
		public static OutsideActivity[] OutsideActivities => Snapshot(OutsideList);
		public static Dialog[] Dialogs => Snapshot(DialogList);
		public static readonly List<string> Toasts = new List<string>();
		public static PackageManager Packages => PackageManager.Instance;
		public static NotificationManager Notifications => NotificationManager.Instance;
		public static Android.Locations.LocationManager Location => Android.Locations.LocationManager.Instance;
		public static Android.Hardware.Usb.UsbManager Usb => Android.Hardware.Usb.UsbManager.Instance;
		// The Catalyst DA1 antenna the person can plug into the USB port.
		public static Antenna Antenna { get; } = new Antenna();
		public static Android.Bluetooth.BluetoothAdapter Bluetooth => Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
		public static readonly List<Intent> Broadcasts = new List<Intent>();
		public static readonly List<Exception> Crashes = new List<Exception>();

		// The main thread: activities, services, receivers and Forms run their callbacks here.
		public static bool IsMainThread => Thread.CurrentThread == mainThread;

		public static void Post(Action action) => queue.Add(action);

		public static void Send(Action action) => Send<object>(() => { action(); return null; });

		public static T Send<T>(Func<T> func)
		{
			if (IsMainThread)
				return func();
			var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			Post(() =>
			{
				try { done.SetResult(func()); }
				catch (Exception e) { done.SetException(e); }
			});
			return done.Task.GetAwaiter().GetResult();
		}

		// Returns once everything posted so far, and everything that posted, has run.
		public static void WaitIdle()
		{
			do Send(() => { }); while (queue.Count > 0);
		}

		static void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new MainContext());
			foreach (var action in queue.GetConsumingEnumerable())
			{
				try { action(); }
				catch (Exception e)
				{
					lock (Sync) Crashes.Add(e);
					AndroidEnvironment.Raise(e);
				}
			}
		}

		class MainContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));

			public override void Send(SendOrPostCallback d, object state) => Phone.Send(() => d(state));
		}

		// Starts the app's process: its Application object is created, as Android does before any activity.
		public static void Boot(Application app)
		{
			lock (Sync) application = app;
			Send(app.OnCreate);
		}

		// Another app starts one of the app's activities; callingPackage is set when it asks for a result.
		public static Activity Launch(Intent intent, string callingPackage)
		{
			var type = FindActivity(intent) ?? throw new ActivityNotFoundException("No Activity found to handle " + intent);
			return Send(() => Create(type, intent, null, -1, callingPackage));
		}

		// The person presses Back.
		public static void Back() => Send(() => Top?.OnBackPressed());

		internal static T[] Snapshot<T>(List<T> list)
		{
			lock (Sync) return list.ToArray();
		}

		internal static void Add<T>(List<T> list, T item)
		{
			lock (Sync) list.Add(item);
		}

		internal static bool Remove<T>(List<T> list, T item)
		{
			lock (Sync) return list.Remove(item);
		}

		static IEnumerable<Type> AppTypes<T>()
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly != typeof(Phone).Assembly && !assembly.GetReferencedAssemblies().Any(a => a.Name == "Mono.Android"))
					continue;
				Type[] types;
				try { types = assembly.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (var type in types)
					if (typeof(T).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters)
						yield return type;
			}
		}

		static Type FindActivity(Intent intent)
		{
			if (intent.ComponentType != null)
				return typeof(Activity).IsAssignableFrom(intent.ComponentType) ? intent.ComponentType : null;
			if (intent.Component != null)
				return intent.Component.PackageName != PackageName ? null
					: AppTypes<Activity>().FirstOrDefault(t => t.FullName == intent.Component.ClassName || t.GetCustomAttribute<ActivityAttribute>()?.Name == intent.Component.ClassName);
			// Only the action is matched, and the first type with such a filter wins; Android also
			// checks the intent's categories and data, and lets the person choose when several
			// activities match.
			return intent.Action == null ? null
				: AppTypes<Activity>().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
		}

		internal static void StartActivity(Context from, Intent intent, int requestCode)
		{
			var caller = from as Activity;
			var type = FindActivity(intent);
			if (type != null)
			{
				Post(() => Create(type, intent, caller, requestCode, caller != null && requestCode >= 0 ? PackageName : null));
				return;
			}
			bool otherApp = intent.Component != null ? Packages.Installed.ContainsKey(intent.Component.PackageName) && intent.Component.PackageName != PackageName
				: intent.Action != null && OtherAppActions.Contains(intent.Action);
			if (!otherApp)
				throw new ActivityNotFoundException("No Activity found to handle " + intent);
			var outside = new OutsideActivity { Caller = caller, Intent = intent, RequestCode = requestCode };
			Post(() =>
			{
				Add(OutsideList, outside);
				Cover();
			});
		}

		static Activity Create(Type type, Intent intent, Activity caller, int requestCode, string callingPackage)
		{
			var activity = (Activity)Activator.CreateInstance(type);
			activity.Intent = intent;
			activity.Caller = caller;
			activity.RequestCode = requestCode;
			activity.CallingPackage = callingPackage;
			var previous = Top;
			previous?.PerformPause();
			Add(stack, activity);
			activity.PerformCreate();
			if (activity.IsFinishing)
				return activity;
			activity.PerformResume();
			if (previous != null)
			{
				previous.PerformStop();
				if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
					previous.Finish();
			}
			return activity;
		}

		// Another app's screen comes over the app.
		static void Cover()
		{
			var top = Top;
			top?.PerformPause();
			top?.PerformStop();
		}

		// The screen over the app went away: its result goes to the caller, then the top activity comes back.
		internal static void Uncover(Activity caller, int requestCode, Result result, Intent data)
		{
			if (caller != null && requestCode >= 0 && Activities.Contains(caller))
				caller.PerformActivityResult(requestCode, result, data);
			if (OutsideActivities.Length == 0)
				Top?.PerformResume();
		}

		internal static void Destroy(Activity activity)
		{
			bool top = activity == Top;
			if (!Remove(stack, activity))
				return;
			activity.PerformPause();
			activity.PerformStop();
			if (top)
				Uncover(activity.Caller, activity.RequestCode, activity.ResultCode, activity.ResultData);
			activity.PerformDestroy();
		}

		// The system answers for its own screens: Bluetooth on, location on, battery optimisation off, the app chosen as mock location app.
		internal static void SystemAnswered(Intent intent)
		{
			if (intent.Action == Android.Bluetooth.BluetoothAdapter.ActionRequestEnable)
				Bluetooth.IsEnabled = true;
			else if (intent.Action == Android.Provider.Settings.ActionApplicationDevelopmentSettings)
				MockLocationApp = PackageName;
			else if (intent.Action == Android.Gms.Common.Apis.Statuses.ActionResolution)
				Location.IsLocationEnabled = true;
			else if (intent.Action == Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations)
				lock (Sync) BatteryOptimizationExempt.Add(intent.Data?.SchemeSpecificPart ?? PackageName);
		}

		// Runtime permissions: already granted ones are answered at once, the rest wait for the person.
		internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			void Deliver() => activity.OnRequestPermissionsResult(requestCode, permissions,
				permissions.Select(p => CheckPermission(p)).ToArray());
			var missing = permissions.Where(p => CheckPermission(p) != Permission.Granted).ToArray();
			if (missing.Length == 0)
			{
				Post(Deliver);
				return;
			}
			// Like Android, an activity asks one set at a time: a request while one waits is cancelled (empty results).
			lock (Sync)
				if (!asking.Add(activity))
				{
					Post(() => activity.OnRequestPermissionsResult(requestCode, new string[0], new Permission[0]));
					return;
				}
			Add(PromptList, new Prompt("Allow the app to " + string.Join(", ", missing) + "?", allow =>
			{
				lock (Sync)
				{
					asking.Remove(activity);
					(allow ? GrantedPermissions : DeniedPermissions).UnionWith(missing);
				}
				Deliver();
			}));
		}

		internal static bool ShouldShowRationale(string permission)
		{
			lock (Sync) return !GrantedPermissions.Contains(permission) && DeniedPermissions.Contains(permission);
		}

		internal static Permission CheckPermission(string permission)
		{
			lock (Sync) return GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
		}

		internal static Prompt AddPrompt(string text, Action<bool> answer)
		{
			var prompt = new Prompt(text, answer);
			Add(PromptList, prompt);
			return prompt;
		}

		// Services: started and bound by type; a binding made before the service runs connects once it is created.
		static Type FindService(Intent intent)
		{
			if (intent.ComponentType != null)
				return typeof(Service).IsAssignableFrom(intent.ComponentType) ? intent.ComponentType : null;
			return intent.Component == null || intent.Component.PackageName != PackageName ? null
				: AppTypes<Service>().FirstOrDefault(t => t.FullName == intent.Component.ClassName || t.GetCustomAttribute<ServiceAttribute>()?.Name == intent.Component.ClassName);
		}

		internal static ComponentName ServiceName(Type type) => new ComponentName(PackageName, type.GetCustomAttribute<ServiceAttribute>()?.Name ?? type.FullName);

		internal static ComponentName StartService(Intent intent)
		{
			var type = FindService(intent);
			if (type == null)
				return null;
			// Starting only creates the service the first time; Android also calls onStartCommand
			// on every startService call, which this stub never does.
			Post(() => Running(type));
			return ServiceName(type);
		}

		static Service Running(Type type)
		{
			Service service;
			lock (Sync)
				if (services.TryGetValue(type, out service))
					return service;
			service = (Service)Activator.CreateInstance(type);
			lock (Sync) services[type] = service;
			service.OnCreate();
			foreach (var binding in Snapshot(bindings).Where(b => b.Type == type))
				Connect(binding.Connection, service, binding.Intent);
			return service;
		}

		static void Connect(IServiceConnection connection, Service service, Intent intent)
		{
			// One binder is kept for all intents; Android calls onBind again for an intent that is
			// not filterEquals to one it has already bound.
			service.Binder ??= service.OnBind(intent);
			connection.OnServiceConnected(ServiceName(service.GetType()), service.Binder);
		}

		internal static bool StopService(Type type)
		{
			Service service;
			lock (Sync)
				if (type == null || !services.TryGetValue(type, out service))
					return false;
			// The service is destroyed even while connections are bound to it; Android keeps a
			// started service alive until its bindings made with BIND_AUTO_CREATE are gone.
			Post(() =>
			{
				if (!Remove(services, type))
					return;
				if (service.ForegroundId != 0)
					Notifications.Cancel(service.ForegroundId);
				service.OnDestroy();
			});
			return true;
		}

		internal static bool StopService(Intent intent) => StopService(FindService(intent));

		static bool Remove(Dictionary<Type, Service> map, Type type)
		{
			lock (Sync) return map.Remove(type);
		}

		internal static bool BindService(Intent intent, IServiceConnection connection)
		{
			var type = FindService(intent);
			if (type == null)
				return false;
			Add(bindings, (connection, type, intent));
			// Binding never creates the service; Android creates it when the bind asks for
			// BIND_AUTO_CREATE.
			Post(() =>
			{
				Service service;
				lock (Sync)
					if (!services.TryGetValue(type, out service) || !bindings.Contains((connection, type, intent)))
						return;
				Connect(connection, service, intent);
			});
			return true;
		}

		internal static void UnbindService(IServiceConnection connection)
		{
			// Unbinding only drops the record; Android also calls onUnbind once the last client
			// leaves, and destroys a service that was only bound.
			lock (Sync)
				if (bindings.RemoveAll(b => b.Connection == connection) == 0)
					throw new Java.Lang.IllegalArgumentException("Service not registered: " + connection);
		}

		// The person swipes the app away from the recent apps.
		public static void RemoveTask()
		{
			Send(() =>
			{
				var root = Activities.FirstOrDefault()?.Intent;
				foreach (var activity in Activities.Reverse())
					Destroy(activity);
				foreach (var service in Services)
					service.OnTaskRemoved(root);
			});
		}

		// Broadcasts: registered receivers whose filter has the action, or the receiver class an explicit intent names.
		internal static void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, Context context) => Add(receivers, (receiver, filter, context));

		internal static void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (Sync)
				if (receivers.RemoveAll(r => r.Receiver == receiver) == 0)
					throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
		}

		internal static void SendBroadcast(Intent intent)
		{
			Add(Broadcasts, intent);
			Post(() =>
			{
				if (intent.ComponentType != null)
				{
					if (typeof(BroadcastReceiver).IsAssignableFrom(intent.ComponentType))
						((BroadcastReceiver)Activator.CreateInstance(intent.ComponentType)).OnReceive(Application, intent);
					return;
				}
				// Receivers are matched by action alone; Android's IntentFilter also checks the
				// intent's categories and data.
				foreach (var r in Snapshot(receivers).Where(r => r.Filter.Actions.Contains(intent.Action)))
					r.Receiver.OnReceive(r.Context, intent);
			});
		}

		// The sticky battery broadcast.
		internal static Intent Sticky(IntentFilter filter)
		{
			// Only the battery broadcast is sticky here, and its intent carries just level, scale
			// and temperature, while Android's also holds extras such as status, plugged and
			// voltage.
			if (!filter.Actions.Contains(Intent.ActionBatteryChanged))
				return null;
			return new Intent(Intent.ActionBatteryChanged)
				.PutExtra(Android.OS.BatteryManager.ExtraLevel, BatteryLevel)
				.PutExtra(Android.OS.BatteryManager.ExtraScale, 100)
				.PutExtra("temperature", BatteryTemperature);
		}
	}
}
