using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Host;
using Brimeto.Ssi.DriverManagement;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;
using TMM.Model;
using TMM.Pages.Views;
using Xamarin.Forms;
using Xunit;

namespace TMM.Tests
{
	/// <summary>
	/// The calibrations, point measurement and the status and calibration intents, behind the
	/// licence gate on the app shared by the "App" collection.
	/// </summary>
	[Collection("App")]
	public class CalibrationTests
	{
		const string Caller = "h16.caller";
		static readonly string Receiver = AndroidDevice.Program.Receivers[0].Address;
		readonly AppFixture app;

		public CalibrationTests(AppFixture app)
		{
			this.app = app;
			app.Home();
		}

		static Settings Settings => DependencyService.Get<Settings>();

		/// <summary>
		/// The app's licence (licence days before connect) and the caller's (it knows the device's calling app),
		/// and the R-series driver's; taken back at the end.
		/// </summary>
		sealed class Licensed : IDisposable
		{
			readonly TestLicence licence = CallerLicence("YOUR_APP_ID", Caller);

			public Licensed()
			{
				DriverManager.HandInLicense("YOUR_APP_ID", "BrimetoRSeries");
			}

			public void Dispose()
			{
				DriverManager.TakeBackLicense("YOUR_APP_ID", "BrimetoRSeries");
				licence.Dispose();
			}
		}

		static TestLicence CallerLicence(params string[] appIds)
		{
			var licence = new TestLicence(appIds).With("CAT-PRO", TimeSpan.FromDays(30));
			licence.KnownApps.Add("com.example.caller");
			return licence.HandIn();
		}

		/// <summary>
		/// The instrument chosen in the settings for the test (an R-series receiver by its address), put back at
		/// the end.
		/// </summary>
		sealed class Instrument : IDisposable
		{
			readonly (InstrumentType, string, string) before = (Settings.CurrentInstrumentType, Settings.BluetoothAddress, Settings.KnownBluetoothDeviceName);

			public Instrument(InstrumentType type, string address = null, string name = null) => Choose((type, address, name));

			public void Dispose() => Choose(before);

			static void Choose((InstrumentType Type, string Address, string Name) choice) => Phone.Send(() =>
			{
				Settings.CurrentInstrumentType = choice.Type;
				Settings.BluetoothAddress = choice.Address;
				Settings.KnownBluetoothDeviceName = choice.Name;
				DependencyService.Get<ApplicationModel>().UpdateInstrumentInfo();
			});
		}

		static T Find<T>(Element element) where T : Element =>
			element as T ?? ((IElementController)element).LogicalChildren.Select(Find<T>).FirstOrDefault(found => found != null);

		void Until(Func<string, bool> shown, int seconds = 20)
		{
			var clock = Stopwatch.StartNew();
			string screen;
			while (!shown(screen = app.Run("screen")))
			{
				Assert.True(clock.Elapsed < TimeSpan.FromSeconds(seconds), screen);
				app.Run("wait 0.5");
			}
		}

		/// <summary>
		/// Answers each dialog with Ok until the device showed what the test waits for and then, looking twice half
		/// a second apart, no dialog; returns what the device showed.
		/// </summary>
		string AnswerDialogsUntil(string awaited, string shown = "")
		{
			var clock = Stopwatch.StartNew();
			for (var quiet = 0; quiet < 2;)
			{
				Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30), shown);
				var screen = app.Run("screen");
				var dialog = screen.Contains("dialog:");
				shown += screen;
				quiet = shown.Contains(awaited) && !dialog ? quiet + 1 : 0;
				shown += app.Run(dialog ? "tap Ok" : "wait 0.5");
			}
			return shown;
		}

		string AnswerUntilResult(string shown = "") => AnswerDialogsUntil("result:", shown);

		// The receiver connected as the receiver tests connect it, then the test; the receiver's clean-up is theirs.
		void WithConnectedReceiver(Action test)
		{
			var receiver = new ReceiverTests(app);
			receiver.Licensed(() =>
			{
				receiver.Choose("<< Connect >>");
				app.WaitFor("label: Autonomous");
				try
				{
					test();
				}
				finally
				{
					for (var i = 0; i < 3 && app.Run("menu").Contains("no menu"); i++)
						app.Run("back", "wait 1");
				}
			});
		}

		// The menu's calibration entry shows while the connected receiver offers a calibration.
		[Fact]
		public void MenuCalibrationShowsWithTheReceiverAndRunsTheTiltCalibration()
		{
			WithConnectedReceiver(() =>
			{
				app.Run("menu", "tap Calibration", "tap Motion Sensor Calibration");
				app.WaitFor("button: Start");

				var shown = AnswerDialogsUntil("dialog:", app.Run("tap Start"));

				Assert.Contains("The calibration was completed successfully", shown);
				Assert.Contains("button: Bias Calibration", app.Run("screen"));

				// The pole bias calibration opens from the selection too; its start needs a float or fixed solution.
				app.Run("tap Pole Bias Calibration");
				app.WaitFor("entry Antenna height");
				var poleBias = app.Run("screen");
				Assert.Contains("entry Correction Status", poleBias);
				Assert.Contains("button: Pole Bias Calibration (disabled)", poleBias);
			});
			app.Run("menu");
			Until(menu => !menu.Contains("link: Calibration"));
			app.Run("tap Positions");
		}

		// The IMU bias calibration shows its failure text when it fails (here: the person cancels it).
		[Fact]
		public void MenuBiasCalibrationShowsItsFailureText() => WithConnectedReceiver(() =>
		{
			app.Run("menu", "tap Calibration", "tap Bias Calibration");
			app.WaitFor("button: Start");

			var shown = AnswerDialogsUntil("dialog:", app.Run("tap Start", "tap Cancel"));

			Assert.Contains("The calibration was incomplete or was not accepted.", shown);
			Assert.Contains("button: Bias Calibration", app.Run("screen"));
		});

		// Each calibration intent connects the caller's receiver (bluetooth_address) and runs as the person
		// confirms its steps: OK when it succeeds, Canceled when the person cancels it.
		[Theory]
		[InlineData("com.brimeto.tmm.EBUBBLECALIBRATION", false, "The calibration was completed successfully", "Ok")]
		[InlineData("com.brimeto.obvibex.IMUBIASCALIBRATION", false, "The calibration was completed successfully", "Ok")]
		[InlineData("com.brimeto.tmm.EBUBBLECALIBRATION", true, "The calibration has been cancelled", "Canceled")]
		[InlineData("com.brimeto.obvibex.IMUBIASCALIBRATION", true, "The calibration was incomplete", "Canceled")]
		public void CalibrationIntentReturnsOkOnlyWhenTheCalibrationSucceeds(string action, bool cancel, string text, string result)
		{
			using var licensed = new Licensed();
			app.Run($"intent {action} applicationID={Caller} bluetooth_address={Receiver}");
			app.WaitFor("button: Start");

			var shown = AnswerUntilResult(app.Run("tap Start") + (cancel ? app.Run("tap Cancel") : ""));

			Assert.Contains(text, shown);
			Assert.Matches($"result: {result}\r?\n", shown);
		}

		// A receiver the app already holds serves the calibration intent at once.
		[Fact]
		public void CalibrationIntentUsesTheReceiverTheAppHolds() => WithConnectedReceiver(() =>
		{
			using var caller = CallerLicence(Caller);
			app.Run($"intent com.brimeto.tmm.EBUBBLECALIBRATION applicationID={Caller} bluetooth_address={Receiver}");
			app.WaitFor("button: Start");

			Assert.Matches("result: Ok\r?\n", AnswerUntilResult(app.Run("tap Start")));
		});

		// The nine IMU bias steps come in their order, each with its instruction, as the person confirms them.
		[Fact]
		public void BiasCalibrationStepsComeInTheirOrder() => WithConnectedReceiver(() =>
		{
			var instructions = new List<string>();
			var succeeded = new TaskCompletionSource<bool>();

			DependencyService.Get<ApplicationModel>().GnssHelper.StartBiasCalibration(step =>
			{
				lock (instructions)
					if (instructions.LastOrDefault() != step.Instruction)
						instructions.Add(step.Instruction);
				step.ConfirmAction();
			}, succeeded.SetResult);

			Assert.True(succeeded.Task.Wait(TimeSpan.FromSeconds(30)) && succeeded.Task.Result);
			Assert.Equal(new[] { "InitBiasCalibration", "PlaceReceiverUprightAndBrace", "PlaceReceiverFaceDown", "PlaceReceiverFaceUp", "PlaceReceiverOnRight",
				"PlaceReceiverOnLeft", "PlaceReceiverUpsideDown", "PlaceReceiverUpright", "FinishBiasCalibration" }.Select(StringExtensions.Translate), instructions);
		});

		// The simulated receiver gives no float or fixed solution here, so the start button stays disabled as written; the
		// antenna height and the start go through the view's own binding and command.
		void StartPoleBias(string antennaHeight)
		{
			app.Run($"intent com.brimeto.obvibex.POLEBIASADJUSTMENT applicationID={Caller} bluetooth_address={Receiver}");
			app.WaitFor("entry Antenna height");
			Phone.Send(() =>
			{
				var calibration = (PoleBiasCalibration)Find<PoleBiasCalibrationView>(Application.Current.MainPage).BindingContext;
				calibration.AntennaHeight = antennaHeight;
				calibration.StartCalibration.Execute(null);
			});
		}

		// The person starts, turns the pole to the second face as the app asks (it confirms that step itself),
		// continues and stores: the caller gets the receiver's old and new pitch and roll.
		[Fact]
		public void PoleBiasAdjustmentReturnsTheOldAndNewPitchAndRoll()
		{
			using var licensed = new Licensed();
			StartPoleBias("2");
			app.WaitFor("button: Start");
			app.Run("tap Start");
			Until(screen => screen.Contains("button: Continue") && !screen.Contains("Rotate"));
			app.Run("tap Continue");
			app.WaitFor("button: Store");

			var shown = AnswerUntilResult(app.Run("tap Store"));

			var extras = Regex.Match(shown, "result: Ok old_Pitch=(\\S+) old_Roll=(\\S+) new_Pitch=(\\S+) new_Roll=(\\S+)");
			Assert.True(extras.Success, shown);
			Assert.Equal(new[] { 0.0, 0.0 }, new[] { extras.Groups[1], extras.Groups[2] }.Select(g => double.Parse(g.Value)));
			Assert.All(new[] { extras.Groups[3], extras.Groups[4] }, g => Assert.InRange(Math.Abs(double.Parse(g.Value)), 1e-9, 0.005));
		}

		// A fixed solution is a good enough correction for the pole bias calibration, as a float one is.
		[Fact]
		public void PoleBiasCorrectionIsOkWithAFixedSolution()
		{
			using var licensed = new Licensed();
			app.Run($"intent com.brimeto.obvibex.POLEBIASADJUSTMENT applicationID={Caller} bluetooth_address={Receiver}");
			app.WaitFor("entry Antenna height");
			var ok = false;
			Phone.Send(() =>
			{
				var calibration = (PoleBiasCalibration)Find<PoleBiasCalibrationView>(Application.Current.MainPage).BindingContext;
				calibration.PropertyChanged += (sender, e) => ok |= calibration.CorrectionIsOk;
				DependencyService.Get<ApplicationModel>().LatestPosition = new Position
				{
					Latitude = 52.2297, Longitude = 21.0122, Height = 130.5, HPrecision = 0.02, SolutionType = SolutionType.FixedRtk,
				};
			});
			Phone.WaitIdle();

			Assert.True(ok);
			Assert.Matches("result: Canceled\r?\n", AnswerUntilResult(app.Run("tap Cancel")));
		}

		// Without an antenna height the receiver refuses the calibration and the app tells why; cancelling before
		// the start ends it too. Neither returns OK or pitch and roll.
		[Theory]
		[InlineData("0")]
		[InlineData(null)]
		public void PoleBiasAdjustmentThatFailsOrIsCancelledReturnsCanceled(string antennaHeight)
		{
			using var licensed = new Licensed();
			string shown;
			if (antennaHeight == null)
			{
				app.Run($"intent com.brimeto.obvibex.POLEBIASADJUSTMENT applicationID={Caller} bluetooth_address={Receiver}");
				shown = AnswerUntilResult(app.WaitFor("entry Antenna height") + app.Run("tap Cancel"));
			}
			else
			{
				StartPoleBias(antennaHeight);
				shown = AnswerUntilResult();
				Assert.Contains("IsAntennaHeightInvalid".Translate(), shown);
			}

			Assert.Matches("result: Canceled\r?\n", shown);
			Assert.DoesNotContain("crash:", shown);
		}

		// The receiver's positions under the caller's bad precision threshold are averaged; Finish hands the point
		// back with the caller's name, comment and antenna height (the height at ground is below the antenna).
		[Fact]
		public void HereAveragesThePointAndReturnsItToTheCaller()
		{
			using var licensed = new Licensed();
			using var instrument = new Instrument(InstrumentType.RSeries, Receiver);
			app.Run($"intent com.brimeto.obvibex.HERE applicationID={Caller} name=p1 comment=c1 antennaHeight=1.5");
			// The receiver's code solutions are 0.5 to 2.5 m; the bad threshold is 0.6 m, so few are kept.
			Until(screen => screen.Contains("button: Finish"), 120);

			var shown = AnswerUntilResult(app.Run("tap Finish"));

			var result = Regex.Match(shown, "result: Ok accountName=tester accountTID=\\S+ name=p1 comment=c1 latitude=\\S+ longitude=\\S+ height=(\\S+) elevation=\\S+ heightAtGround=(\\S+) antennaHeight=1.5 horizontalPrecision=\\S+ verticalPrecision=\\S+ sampleCount=(\\d+)");
			Assert.True(result.Success, shown);
			Assert.Equal(double.Parse(result.Groups[1].Value) - 1.5, double.Parse(result.Groups[2].Value), 1e-9);
			Assert.True(int.Parse(result.Groups[3].Value) >= 1);
		}

		// Without a selected instrument (an R-series receiver with no address) each intent cancels at once.
		[Theory]
		[InlineData("com.brimeto.obvibex.HERE")]
		[InlineData("com.brimeto.tmm.EBUBBLECALIBRATION")]
		[InlineData("com.brimeto.obvibex.IMUBIASCALIBRATION")]
		[InlineData("com.brimeto.obvibex.POLEBIASADJUSTMENT")]
		public void IntentsCancelWithoutASelectedInstrument(string action)
		{
			using var licensed = new Licensed();
			using var instrument = new Instrument(InstrumentType.RSeries);

			var shown = AnswerUntilResult(app.Run($"intent {action} applicationID={Caller}"));

			Assert.Matches("result: Canceled\r?\n", shown);
			Assert.DoesNotContain("Calibration", shown);
			Assert.DoesNotContain("Point Averager", shown);
		}

		static ApplicationInstance PointMeasurement(string callingApplicationId)
		{
			var instance = new ApplicationInstance(AppMode.PointMessurementOnly) { CallingApplicationId = callingApplicationId };
			instance.EnsurePointAveragerExists();
			return instance;
		}

		// On a Catalyst instrument the precision limit is the caller's licence's; without it the point
		// measurement page closes at once.
		[Theory]
		[InlineData("{\"Accuracy\":0.02}", false)]
		[InlineData("{}", true)]
		public void PointMeasurementClosesWithoutTheCallersPrecisionLimit(string licenceData, bool closed)
		{
			using var licence = new TestLicence("h16.limit").With("CAT-PRO", TimeSpan.FromDays(30), licenceData).HandIn();
			using var instrument = new Instrument(InstrumentType.CatalystDA1);
			using var instance = PointMeasurement("h16.limit");
			var cancelled = false;

			Phone.Send(() => new PointMessurementPage(instance, () => cancelled = true));

			Assert.Equal(closed, cancelled);
		}

		// The caller's thresholds (Catalyst licence): at or over the bad one a position is dropped; a green one
		// (at or under the good one) restarts the average; then a not-green one is skipped. A better solution type
		// restarts it too, and a worse one is skipped.
		[Fact]
		public void AveragerKeepsTheBestClassUnderTheCallersThresholds()
		{
			using var licence = new TestLicence("h16.averager")
				.With("CAT-PRO", TimeSpan.FromDays(30), "{\"Accuracy\":0.02,\"GoodAccuracyThreshold\":0.05,\"BadAccuracyThreshold\":0.5}").HandIn();
			using var instrument = new Instrument(InstrumentType.CatalystDA1);
			using var instance = PointMeasurement("h16.averager");
			var processor = instance.PointAveragerData.PositionProcessor;

			var counts = new[] { 0.5, 0.3, 0.2, 0.04, 0.3, 0.03 }.Select(precision =>
			{
				processor.ProcessPosition(new Position { Latitude = 52, Longitude = 21, Height = 100, HPrecision = precision, VPrecision = precision });
				return instance.PointAveragerData.PointCount;
			});

			Assert.Equal(new[] { 0, 1, 2, 1, 1, 2 }, counts);

			// A fixed RTK average is not restarted by an SBAS position, which is skipped.
			var fixedCounts = new[] { SolutionType.Fixed, SolutionType.Sbas, SolutionType.Fixed }.Select(type =>
			{
				processor.ProcessPosition(new Position { Latitude = 52, Longitude = 21, Height = 100, HPrecision = 0.03, VPrecision = 0.03, SolutionType = type });
				return instance.PointAveragerData.PointCount;
			});

			Assert.Equal(new[] { 1, 1, 2 }, fixedCounts);
		}
	}

	/// <summary>
	/// On a fresh device: the intents go through the permission, licence agreement and sign-in gates
	/// first; the status intent needs no sign-in.
	/// </summary>
	[Collection("Device")]
	public class IntentGateTests
	{
		[Fact]
		public void CalibrationIntentPassesThePermissionLicenceAgreementAndSignInGatesFirst()
		{
			var output = DeviceSession.Run("wait 1", "intent com.brimeto.obvibex.IMUBIASCALIBRATION applicationID=h16 bluetooth_address=00:0E:A5:58:23:01",
				"wait 1", "screen", "allow", "wait 2", "screen", "tap Accept", "wait 3", "screen", "type user bob", "tap Sign in", "wait 5");

			var screens = Regex.Split(output, "> screen");
			Assert.Contains("prompt: Allow the app to", screens[1]);
			Assert.Contains("# License Agreement", screens[2]);
			Assert.Contains("sign-in: entry user", screens[3]);
			// The licence server refuses: the caller gets no calibration.
			Assert.Contains("result: Canceled", screens[3]);
			Assert.DoesNotContain("Bias Calibration", output);
		}

		[Fact]
		public void StatusIntentShowsTheStatusWithoutSignIn()
		{
			var output = DeviceSession.Run("wait 1", "allow", "wait 2", "tap Accept", "wait 2", "intent com.brimeto.obvibex.GNSS_STATUS", "wait 2", "screen");

			var screen = DeviceSession.LastScreen(output);
			Assert.Contains("# GNSS Status", screen);
			Assert.Contains("label: Position status", screen);
			Assert.Contains("sign-in: entry user", screen);
		}
	}
}
