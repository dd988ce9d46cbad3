using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
		}

		/// <summary>
		/// The person's commands, as typed at the device; returns what the device printed.
		/// </summary>
		public string Run(params string[] commands) => string.Concat(commands.Select(Device.Run));

		/// <summary>
		/// Looks at the screen until it shows the text (20 s at most) and returns that screen.
		/// </summary>
		public string WaitFor(string text)
		{
			var clock = Stopwatch.StartNew();
			string screen;
			while (!(screen = Run("screen")).Contains(text))
			{
				Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), $"no '{text}' on the screen:\n{screen}");
				Thread.Sleep(200);
			}
			return screen;
		}

		// A receiver left connected by a failed test would keep the simulator's thread, and so this process, alive.
		public void Dispose()
		{
			Xamarin.Forms.DependencyService.Get<AppController>().StopAllGPS();
			var clock = Stopwatch.StartNew();
			while (Xamarin.Forms.DependencyService.Get<ApplicationModel>().GnssHelper.Connected() && clock.Elapsed < TimeSpan.FromSeconds(20))
				Thread.Sleep(100);
			Servers.Dispose();
		}
	}

	[CollectionDefinition("App")]
	public class AppCollection : ICollectionFixture<AppFixture>
	{
	}
}
