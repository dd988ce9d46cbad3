/*
 * Drives the app through scripted UI steps and direct ProcessPosition calls. It checks that
 * receiver positions reach the phone's mock-location test providers and WebSocket clients, and
 * that the distance unit is stored, converted and shown. Positions come either from connecting the
 * receiver through the ReceiverTests helpers or from a Fix built here and injected. Each test in
 * SharingAndSettingsTests changes shared state, such as the mock location app, the sharing switch,
 * the service port, the battery exemption or the stored unit. It puts that state back in a finally
 * block, because the tests share one app.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Android.Host;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;
using TMM.WebSocketServer;
using Xamarin.Forms;
using Xunit;

namespace TMM.Tests
{
	/// <summary>
	/// Mock-location sharing, the WebSocket position stream, the distance unit and battery
	/// optimisation, on the app shared by the "App" collection.
	/// </summary>
	[Collection("App")]
	public class SharingAndSettingsTests
	{
		/// <summary>
		/// Both controls are found by their full visible text, so any change to that wording breaks
		/// every step that names them.
		/// </summary>
		const string SetupButton = "Set Up GNSS Sharing is required for Android 13 or above for Catalyst corrections with third-party applications.";
		const string ShareSwitch = "Share GNSS information from the Catalyst service with other applications on this device using the Android system's built in Mock Locations. NOTE: This feature is not recommended. GNSS Receivers are not built to be treated as a mock GNSS in the first place, using this feature may cause other applications to react unexpectedly, use at your own risk.";
		readonly AppFixture app;

		public SharingAndSettingsTests(AppFixture app)
		{
			// ReceiverTests is built on the same fixture, so its licence and connect helpers act
			// on this class's app.
			this.app = app;
			receiver = new ReceiverTests(app);
		}

		readonly ReceiverTests receiver;

		// The R-series receiver connected behind the licence gate, until the home page shows its fix.
		void Connected(Action body) => receiver.Licensed(() =>
		{
			// The receiver is picked by its displayed entry. body only runs after the Autonomous
			// label appears.
			receiver.Choose("<< Connect >>");
			app.WaitFor("label: Autonomous");
			body();
		});

		/// <summary>
		/// The model is fetched on every access rather than cached.
		/// </summary>
		static ApplicationModel Model => DependencyService.Get<ApplicationModel>();

		// Application Settings, then the set-up page: the developer options it opens choose the app as mock location app.
		void SetUpMockLocation()
		{
			// The share switch is waited for before returning, so callers can toggle it straight
			// away.
			app.Run("menu", "tap Application Settings", "tap " + SetupButton, "tap Open Mock Locations", "allow");
			app.WaitFor("switch " + ShareSwitch);
		}

		// Sharing off, no mock location app, set-up forgotten, the main page.
		void PutBackMockLocation()
		{
			// Model changes go through Phone.Send, while the mock location app is set on Phone
			// directly. Clearing IsMockLocationSharingSetup lets the next SetUpMockLocation go
			// through the set-up button again.
			Phone.Send(() => Model.Settings.IsSharingLocation = false);
			Phone.MockLocationApp = null;
			Phone.Send(() => Model.IsMockLocationSharingSetup = false);
			app.Run("menu", "tap Positions");
		}

		/// <summary>
		/// Undulation is derived as 130.5 minus elevation: an elevation of 100.5 gives 30, and a
		/// NaN elevation gives NaN. HPrecision 0.02 is what the published accuracy is later
		/// compared with.
		/// </summary>
		static Position Fix(SolutionType type, RTXPositionType rtx, int station, double elevation, int? battery) => new Position
		{
			Latitude = 52.2297, Longitude = 21.0122, Height = 130.5, Elevation = elevation, Undulation = 130.5 - elevation,
			HPrecision = 0.02, VPrecision = 0.03, SolutionType = type, RtxPositionType = rtx, ReferenceStationID = station, BatteryLevel = battery,
		};

		[Fact]
		public void SharingPublishesTheConnectedReceiversPositionsUntilSwitchedOff()
		{
			SetUpMockLocation();
			try
			{
				// The output is captured before the receiver is connected, so the mock service
				// must start from the switch alone.
				var on = app.Run("toggle " + ShareSwitch, "wait 1");
				Connected(() =>
				{
					// Two seconds after connecting, all three providers are expected to hold a
					// published autonomous fix (diffStatus 1).
					var published = app.Run("wait 2", "location");
					// Switching off from the settings page must leave only the plain service
					// notification and no published location.
					var off = app.Run("menu", "tap Application Settings", "toggle " + ShareSwitch, "wait 1", "location");

					Assert.Contains("| Mock Location Service is running", on);
					foreach (var provider in new[] { "gps", "network", "fused" })
						Assert.Matches($"location {provider}: .* diffStatus=1 .* receiverModel=Mock ", published);
					Assert.Contains("notification: Positions Service | Positions is running" + Environment.NewLine, off);
					Assert.Contains("location: none published", off);
				});
			}
			finally
			{
				PutBackMockLocation();
			}
		}

		/// <summary>
		/// The false,false row is left out. Only true,true may start the mock service and fill the
		/// gps test provider.
		/// </summary>
		[Theory]
		[InlineData(true, true)]
		[InlineData(true, false)]
		[InlineData(false, true)]
		public void PositionsAreSharedOnlyWhileTheSwitchIsOnAndTheAppIsTheMockApp(bool mockApp, bool switchOn)
		{
			SetUpMockLocation();
			try
			{
				if (!mockApp)
					Phone.MockLocationApp = "com.example.other";
				// Without the toggle there is no output, so the running check is made against an
				// empty string.
				var output = switchOn ? app.Run("toggle " + ShareSwitch, "wait 1") : "";
				Model.GnssHelper.TMMLocationProcessor.ProcessPosition(Fix(SolutionType.FixedRtk, RTXPositionType.NoPosition, 42, 100.5, 80));

				Assert.Equal(mockApp && switchOn, output.Contains("| Mock Location Service is running"));
				Assert.Equal(mockApp && switchOn, Phone.Location.TestProviders.ContainsKey("gps"));
			}
			finally
			{
				PutBackMockLocation();
			}
			// After clean-up no test provider may remain, whichever row ran.
			Assert.Empty(Phone.Location.TestProviders);
		}

		// A position that came while another app was the mock location app is not shared; once the app is again, positions are.
		[Fact]
		public void SharingStartsAgainOnceTheAppIsTheMockAppAgain()
		{
			SetUpMockLocation();
			try
			{
				// The same fix is processed twice. The first call, made while another app is the
				// mock app, must not publish. The second, made after the role returns, must
				// publish, so one refused position does not stop sharing for good.
				var fix = Fix(SolutionType.FixedRtk, RTXPositionType.NoPosition, 42, 100.5, 80);
				app.Run("toggle " + ShareSwitch, "wait 1");
				Phone.MockLocationApp = "com.example.other";
				Model.GnssHelper.TMMLocationProcessor.ProcessPosition(fix);
				Phone.MockLocationApp = Phone.PackageName;
				Model.GnssHelper.TMMLocationProcessor.ProcessPosition(fix);

				Assert.True(Phone.Location.TestProviders.ContainsKey("gps"));
			}
			finally
			{
				PutBackMockLocation();
			}
		}

		// The extras of the published location: correction state and station from the solution, values the receiver lacks left out.
		[Theory]
		[InlineData(SolutionType.FixedRtk, RTXPositionType.NoPosition, 42, 100.5, 80, 3, "0042")]
		[InlineData(SolutionType.RTX, RTXPositionType.RtxFast, 42, 100.5, 80, 3, "0006")]
		[InlineData(SolutionType.RTX, RTXPositionType.NoPosition, 42, 100.5, 80, 2, "0002")]
		[InlineData(SolutionType.Autonomous, RTXPositionType.NoPosition, 0, double.NaN, null, 1, "-1")]
		[InlineData(SolutionType.None, RTXPositionType.NoPosition, 42, double.NaN, null, 0, "0042")]
		public void PublishedLocationCarriesThePositionAsPointLocationExtras(SolutionType type, RTXPositionType rtx, int station, double elevation, int? battery, int diffStatus, string diffId)
		{
			SetUpMockLocation();
			try
			{
				app.Run("toggle " + ShareSwitch);
				Model.GnssHelper.TMMLocationProcessor.ProcessPosition(Fix(type, rtx, station, elevation, battery));

				var location = Phone.Location.TestProviders["gps"].Location;
				Assert.Equal(52.2297, location.Latitude);
				// Accuracy is HPrecision 0.02 taken as a float.
				Assert.Equal(0.02f, location.Accuracy);
				var extras = location.Extras;
				// From the rows: FixedRtk gives 3 and the station padded to four digits (42
				// becomes 0042). RTX with RtxFast gives 3 and 0006 whatever the station. RTX with
				// NoPosition gives 2 and 0002. Autonomous with station 0 gives 1 and -1. None
				// gives 0 but still the padded station.
				Assert.Equal(diffStatus, extras.Get("diffStatus"));
				Assert.Equal(diffId, extras.Get("diffID"));
				// A null battery and a NaN elevation must leave these extras out, so Get yields
				// null. Otherwise mslHeight is 100.5 and undulation is 130.5 - 100.5 = 30.
				Assert.Equal(battery, (int?)extras.Get("battery"));
				Assert.Equal(double.IsNaN(elevation) ? null : (float?)elevation, (float?)extras.Get("mslHeight"));
				Assert.Equal(double.IsNaN(elevation) ? null : (float?)30f, (float?)extras.Get("undulation"));
				// The network provider must carry the same location as gps.
				Assert.Equal(location.Latitude, Phone.Location.TestProviders["network"].Location.Latitude);
			}
			finally
			{
				PutBackMockLocation();
			}
		}

		[Fact]
		public void WebSocketServerStreamsTheReceiversPositionsWhileGnssRuns()
		{
			// The port is chosen before connecting, so the service started with GNSS listens where
			// Connect looks.
			UseFreePort();
			try
			{
				Connected(() =>
				{
					using var client = Connect();
					// A message with the connected receiver's model must arrive before any other
					// step.
					Assert.Contains("\"receiverModel\":\"Mock\"", Receive(client));

					// Toggling R45 5823 must end the stream. Messages are read until Receive
					// returns null for the close, and a message still arriving after ten seconds
					// fails the test.
					app.Run("toggle R45 5823");
					var clock = System.Diagnostics.Stopwatch.StartNew();
					while (Receive(client) != null)
						Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "still streaming");
				});
			}
			finally
			{
				// 8765 is restored as the port the other tests use.
				WebSocketService.Port = 8765;
			}
		}

		// A port of its own, so that test runs side by side do not meet.
		static void UseFreePort()
		{
			// Port 0 makes the system pick a free loopback port. The listener is stopped so the
			// service can bind that port itself.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			WebSocketService.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
		}

		[Fact]
		public void EveryOpenWebSocketClientGetsEachPositionAndAClosedOneIsDropped()
		{
			UseFreePort();
			// The service runs here without a connected receiver, so only the injected positions
			// reach the clients.
			WebSocketService.StartInstance();
			try
			{
				using var first = Connect();
				using var second = Connect();
				Model.GnssHelper.TMMLocationProcessor.ProcessPosition(Fix(SolutionType.FixedRtk, RTXPositionType.NoPosition, 42, 100.5, 80));
				// Both clients must get the same message; the two asserts check different fields
				// of it.
				Assert.Contains("\"latitude\":52.2297", Receive(first));
				Assert.Contains("\"diffID\":\"0042\"", Receive(second));

				first.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(5000);
				Assert.Equal(WebSocketState.Closed, first.State);
				// The pause gives the server time to drop the closed client before the next
				// position. The open client must still get that position, an Autonomous fix with
				// diffStatus 1.
				Thread.Sleep(200);
				Model.GnssHelper.TMMLocationProcessor.ProcessPosition(Fix(SolutionType.Autonomous, RTXPositionType.NoPosition, 42, 100.5, 80));
				Assert.Contains("\"diffStatus\":1", Receive(second));

				WebSocketService.StopInstance();
				// Stopping the service closes the remaining connection, which Receive reports as
				// null.
				Assert.Null(Receive(second));
			}
			finally
			{
				// StopInstance runs again in finally so that a failed assert does not leave the
				// service listening.
				WebSocketService.StopInstance();
				WebSocketService.Port = 8765;
			}
		}

		// A client connected to the service, once it listens.
		static ClientWebSocket Connect()
		{
			// A failed ConnectAsync is retried 100 ms later while tries is below 20, so the 21st
			// failure is not caught and fails the test. The 200 ms pause after connecting gives
			// the server time to take on the client.
			for (var tries = 0; ; tries++)
			{
				var client = new ClientWebSocket();
				try
				{
					client.ConnectAsync(new Uri($"ws://127.0.0.1:{WebSocketService.Port}/"), CancellationToken.None).Wait(5000);
					Thread.Sleep(200);
					return client;
				}
				catch (AggregateException) when (tries < 20)
				{
					client.Dispose();
					Thread.Sleep(100);
				}
			}
		}

		// The next text message, or null when the server closed the connection.
		static string Receive(ClientWebSocket client)
		{
			var buffer = new byte[65536];
			var count = 0;
			WebSocketReceiveResult result;
			do
			{
				// Each read appends at count, so a message split over several frames is decoded as
				// one string.
				var read = client.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), CancellationToken.None);
				// Each read waits at most five seconds; a silent server fails the test with "no
				// message".
				Assert.True(read.Wait(5000), "no message");
				result = read.Result;
				count += result.Count;
			}
			while (!result.EndOfMessage);
			// A Close frame becomes null, which the callers use to see the server end the
			// connection.
			return result.MessageType == WebSocketMessageType.Close ? null : Encoding.UTF8.GetString(buffer, 0, count);
		}

		[Fact]
		public void BatteryOptimisationButtonOpensTheSystemSettingUntilTheAppIsExempt()
		{
			try
			{
				var opened = app.Run("menu", "tap Application Settings", "tap Open Battery Optimization", "screen");
				// The opened system screen must request the exemption for this app's own package.
				Assert.Contains("other app: android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS package:" + Phone.PackageName, opened);

				// allow grants the exemption, and going to Positions and back rebuilds the
				// settings page. Only the text after the last screen marker is searched, so the
				// earlier screen cannot match.
				var after = app.Run("allow", "menu", "tap Positions", "menu", "tap Application Settings", "screen");
				Assert.DoesNotContain("Battery Optimization", after.Substring(after.LastIndexOf("> screen")));
			}
			finally
			{
				lock (Phone.Sync)
					Phone.BatteryOptimizationExempt.Remove(Phone.PackageName);
				app.Run("menu", "tap Positions");
			}
		}

		[Fact]
		public void PickedDistanceUnitIsKeptAndTheHomePageShowsAccuracyAndHeightsInIt()
		{
			var file = System.IO.Path.Combine(DependencyService.Get<IOsSpecific>().StorageLocation, "settings.json");
			try
			{
				app.Run("menu", "tap Application Settings", "pick Distance Unit ft");
				// The pick must be written to settings.json in the platform storage location, with
				// DIF as the code for feet.
				Assert.Contains("\"DistanceUnit\": \"DIF\"", System.IO.File.ReadAllText(file));
				Connected(() =>
				{
					var home = app.Run("screen");

					// The accuracy label before Autonomous and the ellipsoidal height, with two
					// decimals, must both be shown in ft.
					Assert.Matches(@"label: [\d.]+ ?ft\s+label: Autonomous", home);
					Assert.Matches(@"label: Ellipsoidal Height\s+label: -?\d+\.\d\d ft", home);
				});
			}
			finally
			{
				// Metres are put back through the UI, so later tests read heights in m.
				app.Run("menu", "tap Application Settings", "pick Distance Unit m", "menu", "tap Positions");
			}
		}

		// A caller's unit overrides the setting for its own session; only the trusted caller's is kept.
		[Theory]
		[InlineData("6077c51d-23ad-40ec-9e8a-0fbca7e75bd7", "DIF")]
		[InlineData("some-other-app", "M")]
		public void CallersDistanceUnitOverridesAndIsKeptOnlyForTheTrustedCaller(string caller, string kept)
		{
			// The instance is built through Phone.Send and disposed by using at the end of the
			// test.
			using var instance = Phone.Send(() => new ApplicationInstance(AppMode.MainScreen) { CallingApplicationId = caller });
			try
			{
				Phone.Send(() => instance.DistanceUnit = "DIF");

				// In both rows the instance reports DIF for its own session. The stored setting
				// becomes DIF only for the first caller id and stays M for the other.
				Assert.Equal("DIF", instance.DistanceUnit);
				Assert.Equal(kept, Model.Settings.DistanceUnit.Code);
			}
			finally
			{
				Phone.Send(() => Model.Settings.SetDistanceUnit("M"));
			}
		}

		// The legacy code reads as international feet, an unknown one as metres; setting the same unit again changes nothing.
		[Theory]
		[InlineData("FD", "DIF")]
		[InlineData("XYZ", "M")]
		[InlineData("DUSF", "DUSF")]
		public void StoredUnitCodeIsReadBackAsAnAvailableUnit(string stored, string code)
		{
			var settings = Model.Settings;
			var changes = 0;
			// Only DistanceUnit change events are counted, and the handler is attached only around
			// the second call.
			System.ComponentModel.PropertyChangedEventHandler count = (s, e) => changes += e.PropertyName == nameof(Settings.DistanceUnit) ? 1 : 0;
			try
			{
				Phone.Send(() =>
				{
					// The first call sets the unit and the second repeats it, so changes must stay
					// 0. For FD this means the repeat is not taken as a change even though the
					// code reads back as DIF.
					settings.SetDistanceUnit(stored);
					settings.PropertyChanged += count;
					settings.SetDistanceUnit(stored);
					settings.PropertyChanged -= count;
				});

				Assert.Equal(code, settings.DistanceUnit.Code);
				Assert.Equal(0, changes);
			}
			finally
			{
				Phone.Send(() => settings.SetDistanceUnit("M"));
			}
		}
	}

	public class DistanceUnitConversionTests
	{
		[Theory]
		[InlineData("M", 10, 10)]
		[InlineData("DIF", 10, 3.048)]
		[InlineData("DUSF", 10, 3.048006096)]
		public void UnitsConvertToMetresAndBack(string code, double inUnit, double metres)
		{
			// Both directions are compared to nine decimal places. For example, 10 DIF gives 3.048
			// m, from 0.3048 m per foot.
			Assert.Equal(metres, Settings.DistanceUnitToMeters(inUnit, code), 9);
			Assert.Equal(inUnit, Settings.MetersToDistanceUnit(metres, code), 9);
		}
	}
}
