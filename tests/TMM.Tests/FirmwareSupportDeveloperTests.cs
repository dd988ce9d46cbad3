/*
 * Drives the app with scripted device commands and checks the printed screen text for permissions,
 * the developer gateway, antenna and receiver firmware updates, the support mail, the about page
 * and developer settings. PermissionAndDeveloperGatewayTests start a fresh device process for each
 * test through DeviceSession. FirmwareSupportDeveloperTests share one running app through
 * AppFixture and change settings through Phone.Send. Every app test puts back what it changed in a
 * finally block (settings, plugged hardware, open screens, licences, temporary files), because
 * later tests run against the same app. Until polls a condition every 100 ms and fails the test on
 * timeout.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Host;
using Brimeto.Ssi.DriverManagement;
using ICSharpCode.SharpZipLib.Zip;
using OBVIBEX;
using TMM.FirmwareUpdate;
using Xamarin.Forms;
using Xunit;

namespace TMM.Tests
{
	/// <summary>
	/// On a fresh device: the permission page's explanation and the developer gateway's lock-out.
	/// </summary>
	[Collection("Device")]
	public class PermissionAndDeveloperGatewayTests
	{
		/// <summary>
		/// Allows the permissions, accepts the licence agreement and signs in, with a wait after
		/// each step for the next screen.
		/// </summary>
		static readonly string[] SignedIn = { "wait 1", "allow", "wait 2", "tap Accept", "wait 3", "type user alice", "tap Sign in", "wait 5" };
		/// <summary>
		/// Opens Info from the menu, then five more taps on Info bring up the developer gateway, as
		/// the developer settings test below also does.
		/// </summary>
		static readonly string[] Gateway = { "menu", "tap Info", "wait 1", "tap Info", "tap Info", "tap Info", "tap Info", "tap Info", "wait 1" };

		[Fact]
		public void DeniedPermissionsAreExplainedAndAskedAgain()
		{
			var output = DeviceSession.Run("wait 1", "deny", "wait 1", "screen", "allow", "wait 2", "screen");

			// Takes only the output between the deny and allow commands, so the explanation must
			// appear while the permissions are still denied.
			var denied = output.Substring(output.IndexOf("> deny"), output.IndexOf("> allow") - output.IndexOf("> deny"));
			Assert.Contains("needs the following permissions to work", denied);
			Assert.Contains("prompt: Allow the app to", denied);
			// Once allowed, the last screen has moved on to the licence agreement.
			Assert.Contains("# License Agreement", DeviceSession.LastScreen(output));
		}

		[Fact]
		public void GatewayLocksAfterFourWrongCodes()
		{
			// Each code becomes a type-and-Apply pair; the fourth, fw, is one the gateway accepts.
			var codes = new[] { "x1", "x2", "x3", "fw", "x4", "log" }.SelectMany(c => new[] { "type Action Code " + c, "tap Apply" });
			var output = DeviceSession.Run(SignedIn.Concat(Gateway).Concat(codes).ToArray());

			// Toasts from the first typed code onward, one for each applied code in the order
			// typed; toasts mentioning the settings are left out.
			var toasts = output.Substring(output.IndexOf("> type Action Code")).Split('\n')
				.Where(l => l.StartsWith("toast: ") && !l.Contains("the settings")).Select(l => l.Trim()).ToArray();
			Assert.Equal(new[]
			{
				"toast: Device Action Code is invalid.", "toast: Device Action Code is invalid.", "toast: Device Action Code is invalid.",
				"toast: Allow Firmware Update", "toast: Device Action Code is invalid.", "toast: DevCode received, GNSS Receiver Diagnostics disabled.",
			}, toasts);
		}
	}

	/// <summary>
	/// In the running app: the DA1 antenna update over USB, the support e-mail, about and help,
	/// developer settings.
	/// </summary>
	[Collection("App")]
	public class FirmwareSupportDeveloperTests
	{
		readonly AppFixture app;

		public FirmwareSupportDeveloperTests(AppFixture app)
		{
			this.app = app;
			// xUnit creates a new instance for each test, so every test starts from the home
			// screen of the shared app.
			app.Home();
		}

		static Settings Settings => DependencyService.Get<Settings>();

		static void Until(Func<bool> condition, int seconds = 20)
		{
			var clock = Stopwatch.StartNew();
			// The condition is checked before any sleep, so one that is already true returns at
			// once; otherwise it is retried every 100 ms until the limit, 20 seconds by default.
			while (!condition())
			{
				Assert.True(clock.Elapsed < TimeSpan.FromSeconds(seconds), "timed out");
				Thread.Sleep(100);
			}
		}

		// Plugs the antenna in, allows it, turns the developer option on and starts the update, up to the boot loader's prompt.
		void StartAntennaUpdate()
		{
			app.Run("menu", "tap Positions", "antenna in");
			app.WaitFor("prompt: Allow the app to access Catalyst DA1");
			app.Run("allow");
			// The test waits for the Update Firmware button only after this option is on.
			Phone.Send(() => Settings.AntennaFirmwareUpdate = true);
			app.WaitFor("button: Update Firmware");
			app.Run("tap Update Firmware");
			app.WaitFor("prompt: Allow the app to access DFU boot loader");
		}

		// Pulls the antenna out, puts the developer option back and leaves an update screen that still shows.
		void EndAntennaUpdate()
		{
			app.Run("antenna out");
			Phone.Send(() => Settings.AntennaFirmwareUpdate = false);
			// If the screen no longer shows the update in progress there is nothing to close;
			// otherwise the update is waited out and its result button tapped.
			if (!app.Run("screen").Contains("label: Detecting Antenna"))
				return;
			string screen = null;
			// The lambda keeps the last screen it read, so the tap below matches the button that
			// ended the wait.
			Until(() => (screen = app.Run("screen")).Contains("button: Success") || screen.Contains("button: Failed"));
			app.Run(screen.Contains("button: Success") ? "tap Success" : "tap Failed");
		}

		[Fact]
		public void AntennaFirmwareUpdateWalksItsStepsToSuccess()
		{
			try
			{
				StartAntennaUpdate();
				// This allow answers the boot loader prompt that StartAntennaUpdate waited for;
				// the next one answers the installer's.
				app.Run("allow");
				app.WaitFor("prompt: Allow the app to access Installer");
				app.Run("allow");
				app.WaitFor("button: Success");

				// The update ends with a core reset, and the first 2048 bytes of flash are
				// expected to be zero.
				Assert.Equal("resetCore", Phone.Antenna.Commands.Last());
				Assert.All(Phone.Antenna.Flash.Take(2048), b => Assert.Equal(0, b));
				// After the reset the antenna asks for access again under its normal name.
				app.WaitFor("prompt: Allow the app to access Catalyst DA1");
				app.Run("allow", "tap Success");
				Assert.Contains("label: NOT CONNECTED", app.WaitFor("button: Update Firmware"));
			}
			finally
			{
				EndAntennaUpdate();
			}
		}

		[Fact]
		public void AntennaPulledOutDuringTheUpdateEndsInFailure()
		{
			try
			{
				StartAntennaUpdate();
				// The antenna is pulled while the boot loader prompt is still pending.
				app.Run("antenna out");

				app.WaitFor("button: Failed");
				// Toasts is read while holding Phone.Sync.
				lock (Phone.Sync)
					Assert.Equal("firmwareUpdateFailed".Translate(), Phone.Toasts.Last());
				app.Run("tap Failed");
			}
			finally
			{
				EndAntennaUpdate();
			}
		}

		// The app's DFU detach, boot loader download and installer commands against the plain antenna: an image
		// that fills neither the installer's buffer nor a page nor a whole word.
		[Fact]
		public void DfuAndInstallerCommandsProgramAndVerifyTheImage()
		{
			var antenna = new Antenna();
			// Both buffers are wrapping arithmetic series, e.g. installer byte 40 is 280 mod 256 =
			// 24, so a misplaced byte shows up in the comparisons.
			var installer = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
			var image = Enumerable.Range(0, 1500).Select(i => (byte)(i * 13 + 1)).ToArray();
			antenna.PlugIn();
			try
			{
				// The commands run on another task because each connection waits on a permission
				// prompt. The loop below answers every pending prompt with yes until the task
				// ends, and GetResult rethrows anything the task threw.
				var update = Task.Run(() =>
				{
					Context context = Phone.Application;
					new DfuDetach(context).Run(antenna.Device);
					var boot = new LpcScryptBoot(context);
					boot.Connect(antenna.Device);
					boot.DownloadFirmware(installer);
					var download = new LpcScryptDownload(context);
					download.Connect(antenna.Device);
					download.Program(image, new long[] { 0 });
					download.VerifyImage(image, new long[] { 0 });
					download.ExecuteResetCoreCommand();
					download.CloseSession();
				});
				Until(() =>
				{
					foreach (var prompt in Phone.Prompts)
						prompt.Answer(true);
					return update.IsCompleted;
				});
				update.GetAwaiter().GetResult();

				Assert.Equal(installer, antenna.Installer);
				Assert.Equal(image, antenna.Flash.Take(image.Length));
				// The 1500-byte image leaves bytes 1500 to 1535, up to 0x600, erased at 0xFF.
				Assert.All(antenna.Flash.Skip(image.Length).Take(0x600 - image.Length), b => Assert.Equal(0xFF, b));
				Assert.Equal(new[] { "batchmode 1", "print 12321", "queryFlash" }, antenna.Commands.Take(3));
				// Two program calls 0x400 apart cover the 1500 bytes, each is verified in the same
				// order, then the core is reset.
				Assert.Equal(new[] { "programPage 14000000 4", "programPage 14000400 2", "verifyPage 14000000 4", "verifyPage 14000400 2", "resetCore" },
					antenna.Commands.Where(c => c.Contains("Page") || c == "resetCore"));
				Assert.Equal(0x99E, antenna.Device.VendorId);
			}
			finally
			{
				antenna.PullOut();
			}
		}

		[Theory]
		[InlineData("Catalyst DA1 Receiver - 2.08.003", true)]
		[InlineData("Catalyst DA1 Receiver - 2.10.005", false)]
		public void UpdateNoticeOnlyForAnAntennaOlderThanTheFirmwareAsset(string antennaName, bool notice)
		{
			var model = DependencyService.Get<ApplicationModel>();
			// The model's cached version field is set to NaN before and after the test, so this
			// test's asset is not mixed with other tests' state.
			var cached = typeof(ApplicationModel).GetField("firmwareVersion", BindingFlags.NonPublic | BindingFlags.Instance);
			var assets = Directory.CreateTempSubdirectory("assets");
			// A 256-byte asset header with three little-endian words at offsets 0, 4 and 8; the
			// available version read from it is expected to be 2.010005.
			var header = new byte[256];
			BitConverter.GetBytes(0x00474D49).CopyTo(header, 0);
			BitConverter.GetBytes(1).CopyTo(header, 4);
			BitConverter.GetBytes(0x00020A05).CopyTo(header, 8);
			File.WriteAllBytes(Path.Combine(assets.FullName, "Serializer_2.10.5.bin"), header);
			var assetsDir = Phone.AssetsDir;
			var antenna = new Antenna(antennaName);
			try
			{
				// The previous Phone.AssetsDir was saved above and is restored in finally.
				Phone.AssetsDir = assets.FullName;
				cached.SetValue(model, double.NaN);
				app.Run("menu", "tap Positions");
				antenna.PlugIn();
				app.WaitFor("prompt: Allow the app to access " + antennaName);
				app.Run("allow");
				Until(() => CatalystDA1HardwareHelper.ConnectedAntenna() != null);
				Thread.Sleep(1500);

				// With the asset at 2.010005, the antenna at 2.08.003 is older and gets the
				// notice; the one at 2.10.005 matches and doesn't.
				Assert.Equal(2.010005, DependencyService.Get<IOsSpecific>().GetAvailableFirmwareVersion(), 9);
				Assert.Equal(notice, app.Run("screen").Contains("button: Update Firmware"));
			}
			finally
			{
				antenna.PullOut();
				Phone.AssetsDir = assetsDir;
				cached.SetValue(model, double.NaN);
				assets.Delete(true);
			}
		}

		// The DA2 receiver connected behind the licence gate (the app's licence and the R-series driver's, taken back at
		// the end) with the Positions page's switch, until the Position Source page offers its firmware update.
		void WithDa2UpdateOffered(Action test)
		{
			// The three instrument settings are saved as one tuple, and Choose in finally puts
			// them back.
			var before = (Settings.CurrentInstrumentType, Settings.BluetoothAddress, Settings.KnownBluetoothDeviceName);
			void Choose((InstrumentType Type, string Address, string Name) choice) => Phone.Send(() =>
			{
				(Settings.CurrentInstrumentType, Settings.BluetoothAddress, Settings.KnownBluetoothDeviceName) = choice;
				DependencyService.Get<ApplicationModel>().UpdateInstrumentInfo();
			});
			// The app licence is disposed when the method returns; the driver licence is taken
			// back explicitly in finally.
			using var licence = new TestLicence("YOUR_APP_ID").With("CAT-PRO", TimeSpan.FromDays(30)).HandIn();
			DriverManager.HandInLicense("YOUR_APP_ID", "BrimetoRSeries");
			try
			{
				Choose((InstrumentType.RSeries, "00:0E:A5:60:42:03", "DA2 6042"));
				app.Run("menu", "tap Positions", "toggle DA2 6042");
				app.WaitFor("label: Autonomous");
				app.Run("menu", "tap Position Source");
				// The model checks the firmware server on its ticks, every 30 s.
				Until(() => app.Run("screen").Contains("button: Update Firmware"), 40);
				test();
			}
			finally
			{
				var popup = app.Run("screen");
				// Closes a finished update's popup; when neither result button shows, this only
				// reads the screen.
				app.Run(popup.Contains("button: Success") ? "tap Success" : popup.Contains("button: Failed") ? "tap Failed" : "screen");
				// The update disconnects the receiver when it ends; else the switch does.
				var gnss = DependencyService.Get<ApplicationModel>().GnssHelper;
				app.Run("menu", "tap Positions");
				var clock = Stopwatch.StartNew();
				// Waits up to 5 seconds for the update's own disconnect before turning the switch
				// off by hand.
				while (gnss.IsConnected && clock.Elapsed < TimeSpan.FromSeconds(5))
					Thread.Sleep(200);
				if (app.Run("screen").Contains("switch DA2 6042: on"))
					app.Run("toggle DA2 6042");
				// The licence is taken back and the settings restored only after the receiver has
				// disconnected.
				Until(() => !gnss.IsConnected);
				DriverManager.TakeBackLicense("YOUR_APP_ID", "BrimetoRSeries");
				Choose(before);
			}
		}

		[Fact]
		public void Da2FirmwareFromTheServerIsTransferredAndInstalled()
		{
			WithDa2UpdateOffered(() =>
			{
				Assert.Contains("label: 6.24", app.Run("screen"));
				app.Run("tap Show Release Information");
				Assert.Contains("editor: \"DA2 receiver firmware 6.24", app.WaitFor("button: Ok"));
				app.Run("tap Ok", "tap Update Firmware");
				var shown = "";
				// Every polled screen is appended, so progress labels that showed only briefly are
				// still in shown.
				Until(() => (shown += app.Run("screen")).Contains("button: Success"));

				// Splits at the first install message: both the transfer before it and the install
				// after it must show a percentage from 10% to 90%.
				var installing = shown.IndexOf("Installing version");
				Assert.Matches("label: [1-9]0%", shown.Substring(0, installing));
				Assert.Matches("label: [1-9]0%", shown.Substring(installing));
				// The file the helper downloaded must match, byte for byte, the firmware file
				// shipped next to the tests.
				Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Firmware", "upgrade-6.24.tgz")),
					File.ReadAllBytes(Model.BusinessLogic.DA2FirmwareHelper.GetFirmwareFile()));
			});
		}

		[Fact]
		public void Da2FirmwareTransferCanBeCancelled()
		{
			WithDa2UpdateOffered(() =>
			{
				app.Run("tap Update Firmware");
				// Cancels once the transfer shows 20%, before installing starts.
				app.WaitFor("label: 20%");
				app.Run("tap Cancel");
				app.WaitFor("dialog: Cancel Firmware Upgrade?");
				app.Run("tap Yes");

				Assert.DoesNotContain("Installing version", app.WaitFor("button: Failed"));
				// The cancel toast only needs to be among the last three.
				lock (Phone.Sync)
					Assert.Contains("The firmware update has been cancelled.", Phone.Toasts.TakeLast(3));
			});
		}

		[Fact]
		public void SupportMailCarriesTheZippedLogs()
		{
			var tpsdkLog = Path.Combine(AndroidTPSDKHelper.GetTpsdkLogFilePath(), "receiver.log");
			File.WriteAllText(tpsdkLog, "driver log");
			try
			{
				var output = app.Run("menu", "tap Info", "tap Send");

				// Single fails if there is no mail line or more than one.
				var mail = output.Split('\n').Single(l => l.StartsWith("mail: ")).Trim();
				Assert.StartsWith("mail: to catalyst_support@vendor.example | Question about", mail);
				Assert.Contains("Account: tester", mail);
				// The attachment path is whatever follows " | attachment ", with the " (zip)"
				// marker removed.
				var zip = mail.Substring(mail.IndexOf(" | attachment ") + " | attachment ".Length).Replace(" (zip)", "");
				using var archive = new ZipFile(zip);
				var entries = archive.Cast<ZipEntry>().ToDictionary(e => e.Name);
				// The old log is ignored because it may or may not exist; the other entries are
				// compared in ordinal order.
				Assert.Equal(new[] { "TMM_Log.txt", "receiver.log" }, entries.Keys.Where(n => n != "TMM_Log.old.txt").OrderBy(n => n, StringComparer.Ordinal));
				using var entry = new StreamReader(archive.GetInputStream(entries["receiver.log"]));
				Assert.Equal("driver log", entry.ReadToEnd());
			}
			finally
			{
				File.Delete(tpsdkLog);
				app.Run("menu", "tap Positions");
			}
		}

		[Fact]
		public void AboutShowsTheAppAndOpensHelpInTheBrowser()
		{
			try
			{
				var about = app.Run("menu", "tap Info", "screen");
				Assert.Contains("link: " + DependencyService.Get<ApplicationModel>().AppVersion, about);

				app.Run("tap Open Online Help Portal");
				// The help link opens another app's view action; finally presses back out of it.
				Assert.Contains("other app: android.intent.action.VIEW https://help.vendor.example/TMM/Home.htm", app.Run("screen"));
			}
			finally
			{
				// Back is pressed only while the other app is showing.
				if (app.Run("screen").Contains("other app:"))
					app.Run("back");
				app.Run("menu", "tap Positions");
			}
		}

		[Fact]
		public void DeveloperSettingsOpenedByCodeSetServerTypeAndLogging()
		{
			var tpsdkLog = Path.Combine(AndroidTPSDKHelper.GetTpsdkLogFilePath(), "receiver.log");
			File.WriteAllText(tpsdkLog, "driver log");
			try
			{
				app.Run("menu", "tap Info", "wait 1", "tap Info", "tap Info", "tap Info", "tap Info", "tap Info");
				app.WaitFor("label: Developer Gateway");
				// The code open is the one that leads on to the developer settings page.
				app.Run("type Action Code open", "tap Apply");
				app.WaitFor("# Developer Settings");
				app.Run("pick Test Schedule Server Type Staging", "toggle Enable Positions SDK logging", "tap Execute");

				Assert.Equal("Staging", Settings.UsedServerType);
				Assert.True(Settings.TpsdkLogging);
				// Executing with logging on removes the existing receiver log file.
				Assert.False(File.Exists(tpsdkLog));
			}
			finally
			{
				File.Delete(tpsdkLog);
				Phone.Send(() =>
				{
					Settings.UsedServerType = "Production";
					Settings.TpsdkLogging = false;
				});
				// Back leaves the pushed developer page; on the main page it would close the app.
				var screen = app.Run("screen");
				if (screen.Contains("# Developer Settings") || screen.Contains("label: Developer Gateway"))
					app.Run("back");
				app.Run("menu", "tap Positions");
			}
		}
	}
}
