using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Host;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites;
using Brimeto.Ssi.DriverManagement;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;
using Xamarin.Forms;
using Xunit;
using Device = AndroidDevice.Program;

namespace TMM.Tests
{
	/// <summary>
	/// The receiver jobs behind the licence gate: the position source, connect and disconnect, home,
	/// status and sky plot, with the simulated R-series receiver the device has paired.
	/// </summary>
	[Collection("App")]
	public class ReceiverTests
	{
		// The app id of the receiver's licence checks and of its driver manager, and the device product the
		// instrument types are licensed for.
		const string AppId = "YOUR_APP_ID";
		const string DeviceProductId = "6077c51d-23ad-40ec-9e8a-0fbca7e75bd7";
		const string DriverLicence = "BrimetoRSeries";
		static readonly Android.Bluetooth.BluetoothDevice Receiver = Device.Receivers[0];
		readonly AppFixture app;

		public ReceiverTests(AppFixture app)
		{
			this.app = app;
			app.Home();
		}

		static ApplicationModel Model => DependencyService.Get<ApplicationModel>();

		// Hands in a licence group that lets the R-series and SP-series drivers be chosen, with Catalyst licence days
		// (unless the test takes the group without), and the R-series driver licence (unless none). Then GNSS is
		// stopped and the position source, the licences and the receiver's reach are put back.
		internal void Licensed(Action body, Action<TestLicence> withoutDays = null, bool driverLicence = true)
		{
			var settings = DependencyService.Get<Settings>();
			var (type, address, name) = (settings.CurrentInstrumentType, settings.BluetoothAddress, settings.KnownBluetoothDeviceName);
			var licence = new TestLicence(AppId, DeviceProductId)
				.With("TPSDK-DRIVERS", TimeSpan.FromDays(30), "{\"Drivers\":\"BrimetoRSeries,SpectraPrecisionGNSS\"}", feature: "TPSDK.SSI.DeviceType");
			if (withoutDays == null)
				licence.With("CAT-PRO", TimeSpan.FromDays(30));
			else
				withoutDays(licence);
			if (driverLicence)
				DriverManager.HandInLicense(AppId, DriverLicence);
			try
			{
				licence.HandIn();
				settings.AvailableInstrumentTypesCache.Update();
				body();
			}
			finally
			{
				lock (Phone.Sync)
					if (!Phone.Bluetooth.Devices.Contains(Receiver))
						Phone.Bluetooth.Devices.Insert(0, Receiver);
				app.Run("menu", "tap Positions");
				Phone.Send(() => Model.IsGnssRunning = false);
				// The page says so at once; the receiver is disconnected a little later.
				app.WaitFor("NOT CONNECTED");
				Until(() => !Model.GnssHelper.Connected() && Model.GnssHelper.GnssStatusInfo != TPSDKHelper.CatalystStatusStates.stopping_catalyst, false);
				Phone.Send(() => (settings.CurrentInstrumentType, settings.BluetoothAddress, settings.KnownBluetoothDeviceName) = (type, address, name));
				licence.Dispose();
				DriverManager.TakeBackLicense(AppId, DriverLicence);
			}
		}

		// Waits for the app (20 s at most); a test fails when it waits in vain, the clean-up goes on.
		static void Until(Func<bool> done, bool failing = true)
		{
			var clock = Stopwatch.StartNew();
			while (!done() && clock.Elapsed < TimeSpan.FromSeconds(20))
				Thread.Sleep(100);
			Assert.True(!failing || done(), "timed out");
		}

		// The person scans, picks the R-series receiver and answers the connect popup.
		internal string Choose(string answer) =>
			app.Run("menu", "tap Position Source", "tap Scan Bluetooth") + app.WaitFor("row: ") + app.Run("tap " + Receiver.Name, "screen", "tap " + answer);

		[Fact]
		public void PositionSource_TypedOrScannedReceiverIsKeptInTheSettings()
		{
			Licensed(() =>
			{
				app.Run("menu", "tap Position Source", "type Bluetooth address 00:0E:A5:10:42:02");
				var typed = File.ReadAllText(Path.Combine(DependencyService.Get<IOsSpecific>().StorageLocation, "settings.json"));

				var output = Choose("Cancel");

				Assert.Contains("\"BluetoothAddress\": \"00:0E:A5:10:42:02\"", typed);
				Assert.Contains("row: Bluetooth Device Name | SP85 1042 | Bluetooth Device Address | 00:0E:A5:10:42:02", output);
				Assert.Contains("label: CONNECT WITH DEVICE?", output);
				var settings = DependencyService.Get<Settings>();
				Assert.Equal((InstrumentType.RSeries, Receiver.Address, Receiver.Name), (settings.CurrentInstrumentType, settings.BluetoothAddress, settings.KnownBluetoothDeviceName));
				Assert.Contains("entry Bluetooth address: \"" + Receiver.Address + "\"", app.Run("screen"));
			}, driverLicence: false);
		}

		[Fact]
		public void Connect_PositionSolutionAccuracyAndBatteryReachHome_SwitchOffDisconnects()
		{
			Licensed(() =>
			{
				Choose("<< Connect >>");

				var home = app.WaitFor("label: Autonomous");
				Assert.Contains("switch R45 5823: on", home);
				Assert.Matches(@"label: \d+\.\d+ m\s+label: Autonomous", home);
				Assert.Matches(@"label: Latitude:\s+label: \d+°", home);
				Assert.Matches(@"label: \d+%", home);
				Assert.True(Model.LatestPosition.IsValid());
				Assert.NotNull(Model.GnssHelper.ReceiverBatteryLevel);
				app.Run("toggle R45 5823");
				Assert.Contains("switch R45 5823: off", app.WaitFor("NOT CONNECTED"));
			});
		}

		[Theory]
		[InlineData("Status", "tap Show More")]
		[InlineData("Skyplot", "screen")]
		public void TheReceiversSatellitesShowOn(string page, string open)
		{
			Licensed(() =>
			{
				Choose("<< Connect >>");
				Until(() => Satellites().Length > 0);

				app.Run("menu", "tap " + page, open);
				var before = Satellites();
				var screen = app.Run("screen");

				// The receiver changes its satellites now and then: those held before and after are on the screen.
				var names = before.Intersect(Satellites()).ToList();
				Assert.NotEmpty(names);
				Assert.All(names, name => Assert.Contains("label: " + name + Environment.NewLine, screen));
			});
		}

		static string[] Satellites() => Phone.Send(() => Model.Satellites.Select(s => s.PRN).ToArray());

		[Fact]
		public void WithoutTheDriverLicence_TheConnectEndsInItsLicenceMessage()
		{
			Licensed(() =>
			{
				var output = Choose("<< Connect >>") + app.Run("wait 2") + app.WaitFor("NOT CONNECTED");

				Assert.Contains("toast: No licence held for driver BrimetoRSeries.", output);
				Assert.Contains("switch R45 5823: off", output);
			}, driverLicence: false);
		}

		[Fact]
		public void WithoutLicenceDays_TheConnectWaitsUntilTheLicenceHasDays()
		{
			TestLicence licence = null;
			Licensed(() =>
			{
				var waiting = Choose("<< Connect >>") + app.Run("wait 3", "screen");
				licence.With("CAT-PRO", TimeSpan.FromDays(30));

				Assert.Contains("label: Connecting to Antenna", waiting);
				Assert.DoesNotContain("Autonomous", waiting);
				app.WaitFor("label: Autonomous");
			}, l => licence = l);
		}

		[Fact]
		public void ReceiverOutOfReach_LinkClosesAndPositionsStopUntilItIsBack()
		{
			Licensed(() =>
			{
				Choose("<< Connect >>");
				app.WaitFor("label: Autonomous");

				lock (Phone.Sync)
					Phone.Bluetooth.Devices.Remove(Receiver);
				var lost = app.WaitFor("toast: Connection link closed.") + app.WaitFor("label: Connecting to Antenna");
				lock (Phone.Sync)
					Phone.Bluetooth.Devices.Insert(0, Receiver);

				Assert.Matches(@"label: Latitude:\s+label: --", lost);
				Assert.Contains("switch R45 5823: on", app.WaitFor("label: Autonomous"));
			});
		}

		// The accuracy indicator's good and bad thresholds: a Catalyst instrument's come from its licence, other
		// receivers have 5 cm and 60 cm, and without a licence there are none (the indicator shows bad).
		[Theory]
		[InlineData(InstrumentType.CatalystDA1, true, 0.02, 0.1)]
		[InlineData(InstrumentType.RSeries, true, 0.05, 0.6)]
		[InlineData(InstrumentType.CatalystDA1, false, double.NaN, double.NaN)]
		public void AccuracyThresholds(InstrumentType instrument, bool licensed, double good, double bad)
		{
			var settings = DependencyService.Get<Settings>();
			var before = settings.CurrentInstrumentType;
			using var licence = new TestLicence(AppId).With("CAT-PRO", TimeSpan.FromDays(30), "{\"Accuracy\":0.01,\"GoodAccuracyThreshold\":0.02,\"BadAccuracyThreshold\":0.1}");
			try
			{
				if (licensed)
					licence.HandIn();
				Phone.Send(() => settings.CurrentInstrumentType = instrument);

				var account = Model.CurrentUserAccount;
				Assert.Equal((good, bad), (account.GetGoodPrecisionThreshold(AppId), account.GetBadPrecisionThreshold(AppId)));
			}
			finally
			{
				Phone.Send(() => settings.CurrentInstrumentType = before);
			}
		}

		// Used before tracked, per constellation: the counts the status page shows.
		[Fact]
		public void SatellitesAreCountedPerConstellation()
		{
			static TrackingState Satellite(SatelliteType type, int number, bool used, double snr) =>
				new TrackingState(new Satellite { SatelliteType = type, Number = number, Used = used, SNR1 = snr, Enabled = true });
			var position = new Position
			{
				Tracking =
				{
					Satellite(SatelliteType.GPS, 3, true, 45), Satellite(SatelliteType.GPS, 7, false, 38), Satellite(SatelliteType.GPS, 9, false, 0),
					Satellite(SatelliteType.Galileo, 11, false, 41),
				},
			};
			try
			{
				Phone.Send(() => Model.LatestPosition = position);
				Phone.WaitIdle();

				var counts = Model.ConstellationTable.Where(c => c.Tracked > 0).Select(c => (c.Type, c.Used, c.Tracked));
				Assert.Equal(new[] { (SatelliteType.GPS, 1, 2), (SatelliteType.Galileo, 0, 1) }, counts);
				Assert.Equal(("1", "3"), (Model.SatelliteCountUsedText, Model.SatelliteCountTrackedText));
			}
			finally
			{
				Phone.Send(() => Model.LatestPosition = new Position());
			}
		}

		// A new position with the satellite list of the last one still refreshes the accuracy.
		[Fact]
		public void NewPositionWithTheSameSatellitesRefreshesTheAccuracy()
		{
			var refreshed = 0;
			EventHandler count = (sender, e) => Interlocked.Increment(ref refreshed);
			var position = new Position { SatelliteListChanged = false };
			Model.UpdateAccuracyEvent += count;
			try
			{
				Phone.Send(() => Model.LatestPosition = position);
				Phone.WaitIdle();

				Assert.Equal(1, refreshed);
			}
			finally
			{
				Model.UpdateAccuracyEvent -= count;
				Phone.Send(() => Model.LatestPosition = new Position());
			}
		}
	}

	/// <summary>
	/// The Catalyst Service companion app, from the start command: not installed, and the install
	/// opens its store page.
	/// </summary>
	[Collection("Device")]
	public class CompanionAppTests
	{
		[Fact]
		public void InstallSoftwareOpensTheStorePageOfTheMissingService()
		{
			var output = DeviceSession.Run("wait 1", "allow", "wait 2", "tap Accept", "wait 3", "type user alice", "tap Sign in", "wait 5",
				"menu", "tap Position Source", "screen", "tap Install Software", "screen");

			var page = output.Substring(output.IndexOf("> menu"));
			Assert.Matches(@"label: Catalyst Service Version\s+label: Not installed", page);
			Assert.Contains("There is a newer version of Brimeto Catalyst App. Please update the service.", page);
			Assert.Contains("other app: android.intent.action.VIEW market://details?id=com.brimeto.bluebottle", DeviceSession.LastScreen(output));
		}
	}
}
