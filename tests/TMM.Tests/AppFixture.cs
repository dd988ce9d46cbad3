using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Host;
using Xunit;
using Device = AndroidDevice.Program;

namespace TMM.Tests
{
	/// <summary>
	/// The app's process in this test process, started by the device as the README's start command
	/// starts it (servers on free ports), gone through the gates by the person's commands: the
	/// permissions allowed, the licence agreement accepted, signed in as "tester". One process
	/// can hold one app, so every test that drives it belongs to the "App" collection.
	/// </summary>
	public class AppFixture : IDisposable
	{
		public Servers.Server Servers { get; }

		public AppFixture()
		{
			Phone.StorageRoot = Directory.CreateTempSubdirectory("app").FullName;
			Servers = Device.Start(0, 0);
			WaitFor("prompt:");
			Run("allow");
			WaitFor("button: Accept");
			Run("tap Accept");
			WaitFor("sign-in:");
			Run("type user tester", "tap Sign in");
			WaitFor("NOT CONNECTED");
			Settle();
		}

		/// <summary>
		/// The person's commands, as typed at the device; returns what the device printed.
		/// </summary>
		public string Run(params string[] commands) => printed = string.Concat(commands.Select(Device.Run));

		// What the device printed for the test's last commands: a toast or notification it reported there is not reported again.
		string printed = "";

		/// <summary>
		/// Looks at what the test's last commands printed, then at the screen until it shows the text (20 s at most), and returns that.
		/// </summary>
		public string WaitFor(string text)
		{
			var clock = Stopwatch.StartNew();
			string screen = printed;
			while (!screen.Contains(text) && !(screen = Run("screen")).Contains(text))
			{
				Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), $"no '{text}' on the screen:\n{screen}");
				Thread.Sleep(200);
			}
			printed = "";
			return screen;
		}

		/// <summary>
		/// Brings the app back to where the fixture left it, as a person would before the next job: GNSS stopped,
		/// what is in front closed with back (dialogs, prompts, other apps, a calling app's activity, pages opened
		/// over the menu's page), popups closed, signed in again where a test signed out, and the Positions page open.
		/// </summary>
		public void Home()
		{
			StopGnss();
			var clock = Stopwatch.StartNew();
			while (true)
			{
				var screen = Run("screen");
				Assert.True(clock.Elapsed < TimeSpan.FromSeconds(60), "the app does not come back to its home page:\n" + screen);
				if (screen.Contains("sign-in:"))
					Run("type user tester", "tap Sign in", "wait 0.5");
				else if (Regex.IsMatch(screen, "^(dialog|prompt|other app):", RegexOptions.Multiline) || Phone.Activities.Length > 1 || Phone.Send(OverTheMenu))
					Run("back", "wait 0.2");
				else if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
					Phone.Send(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync());
				else
					break;
			}
			Run("menu", "tap Positions");
			WaitFor("NOT CONNECTED");
			Settle();
		}

		// The work the app started on workers is done (the home page reloads the pay-as-you-go claims on one, refreshing
		// the account's tokens): no claims load and no queued work, looking three times.
		static void Settle()
		{
			var subscriptions = Xamarin.Forms.DependencyService.Get<ApplicationModel>().SubscriptionManager;
			var clock = Stopwatch.StartNew();
			for (var quiet = 0; quiet < 3 && clock.Elapsed < TimeSpan.FromSeconds(20); Thread.Sleep(100))
				quiet = subscriptions.IsPaygLoading || ThreadPool.PendingWorkItemCount > 0 ? 0 : quiet + 1;
		}

		static bool OverTheMenu()
		{
			var page = Xamarin.Forms.Application.Current?.MainPage;
			return page != null && (page.Navigation.ModalStack.Count > 0 || (page as Xamarin.Forms.FlyoutPage)?.Detail is Xamarin.Forms.NavigationPage { StackDepth: > 1 });
		}

		static void StopGnss()
		{
			Xamarin.Forms.DependencyService.Get<AppController>().StopAllGPS();
			var clock = Stopwatch.StartNew();
			while (Xamarin.Forms.DependencyService.Get<ApplicationModel>().GnssHelper.Connected() && clock.Elapsed < TimeSpan.FromSeconds(20))
				Thread.Sleep(100);
		}

		// A receiver left connected by a failed test would keep the simulator's thread, and so this process, alive.
		public void Dispose()
		{
			StopGnss();
			Servers.Dispose();
		}
	}

	[CollectionDefinition("App")]
	public class AppCollection : ICollectionFixture<AppFixture>
	{
	}
}
