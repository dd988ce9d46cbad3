// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init installs the platform services Xamarin.Forms needs, running on the device's main thread.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Host;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(Context activity, Bundle bundle)
		{
			Device.PlatformServices = new AndroidPlatformServices();
			Device.Info = new AndroidDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
			IsInitialized = true;
		}

		sealed class AndroidPlatformServices : IPlatformServices
		{
			static readonly HttpClient http = new HttpClient();

			public bool IsInvokeRequired => !Phone.IsMainThread;

			/// <summary>
			/// Always Light; Xamarin.Forms on Android reads night mode from the device's
			/// configuration.
			/// </summary>
			public OSAppTheme RequestedTheme => OSAppTheme.Light;

			public string RuntimePlatform => Device.Android;

			public void BeginInvokeOnMainThread(Action action) => Phone.Post(action);

			public Ticker CreateTicker() => new MainThreadTicker();

			public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

			public string GetHash(string input) => GetMD5Hash(input);

			public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

			// Android's text sizes, in scaled pixels.
			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
			{
				switch (size)
				{
					case NamedSize.Micro: return 10;
					case NamedSize.Medium: return 17;
					case NamedSize.Large: return 22;
					case NamedSize.Body: return 16;
					case NamedSize.Caption: return 12;
					case NamedSize.Header: return 96;
					case NamedSize.Subtitle: return 16;
					case NamedSize.Title: return 24;
					default: return 14;
				}
			}

			/// <summary>
			/// Every name gives Color.Default; Xamarin.Forms on Android maps the platform's named
			/// colors.
			/// </summary>
			public Color GetNamedColor(string name) => Color.Default;

			public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

			/// <summary>
			/// Throws, where Xamarin.Forms on Android hands out the app's isolated storage.
			/// </summary>
			public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on this device");

			// Android opens a web address in the device's browser, another app.
			public void OpenUriAction(Uri uri) => global::Android.App.Application.Context.StartActivity(
				new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())).AddFlags(ActivityFlags.NewTask));

			// Like Android's handler: the callback runs on the main thread, and again after the interval while it returns true.
			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				void Tick()
				{
					if (callback())
						Schedule();
				}
				void Schedule() => Task.Delay(interval).ContinueWith(_ => Phone.Post(Tick));
				Schedule();
			}

			public void QuitApplication()
			{
				foreach (var activity in Phone.Activities)
					activity.Finish();
			}

			// Nothing is drawn on this device, so native views take no room.
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
		}

		sealed class MainThreadTicker : Ticker
		{
			volatile bool enabled;

			protected override void EnableTimer()
			{
				if (enabled)
					return;
				enabled = true;
				Schedule();
			}

			protected override void DisableTimer() => enabled = false;

			void Schedule() => Task.Delay(16).ContinueWith(_ => Phone.Post(() =>
			{
				if (!enabled)
					return;
				SendSignals(-1);
				Schedule();
			}));
		}

		sealed class AndroidDeviceInfo : DeviceInfo
		{
			static global::Android.Util.DisplayMetrics Metrics => global::Android.Content.Res.Resources.System.DisplayMetrics;

			public override Size PixelScreenSize => new Size(Metrics.WidthPixels, Metrics.HeightPixels);

			public override Size ScaledScreenSize => new Size(Metrics.WidthPixels / Metrics.Density, Metrics.HeightPixels / Metrics.Density);

			public override double ScalingFactor => Metrics.Density;
		}

		sealed class SystemResourcesProvider : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources() => new ResourceDictionary();
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
		{
		}
	}
}
