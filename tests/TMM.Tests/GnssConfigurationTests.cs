using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;
using Brimeto.Ssi.DriverManagement;
using OBVIBEX;
using TMM.Model.BusinessLogic;
using TMM.Pages.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TMM.Tests
{
	// GNSS configuration: correction source and mount points, output reference frame, geoid, NMEA output, the
	// CORRECTIONSOURCESETTINGS intent. The correction settings are sealed with the redacted Crypto secret, so every
	// save ends in the app's saving error and every load in its defaults: what a page chose lives only in memory.
	[Collection("App")]
	public class GnssConfigurationTests
	{
		readonly AppFixture app;
		readonly CorrectionSettings settings = DependencyService.Get<Settings>().CorrectionSettings;

		public GnssConfigurationTests(AppFixture app)
		{
			this.app = app;
			app.Home();
			ServersTests.CurrentAccount(ServersTests.SignIn("tester"));
		}

		// Opens GNSS Configuration from the menu.
		string OpenSettings()
		{
			app.Run("menu", "tap GNSS Configuration");
			return app.WaitFor("# GNSS Configuration");
		}

		static void Until(Func<bool> condition, string what)
		{
			var clock = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), what);
				Thread.Sleep(200);
			}
		}

		// The custom caster of the servers: the mount points of its source table, or the app's own account error.
		[Theory]
		[InlineData("demo", "DEMO_WAW,DEMO_MUC", "")]
		[InlineData("wrong", "", "Authorization error")]
		public void CustomCasterFillsTheMountPointsOrShowsTheAccountError(string password, string mountPoints, string status)
		{
			var model = new CorrectionSourceSettingsViewModel();
			var updater = new MountPointUpdater(model);
			updater.OnAppearing();
			try
			{
				model.SelectedPrimarySourceIndex = 1;
				model.ServerAccountName = "demo";
				model.ServerAccountPassword = password;
				model.ServerURL = "127.0.0.1";
				model.ServerPort = (ushort)app.Servers.NtripPort;

				Until(() => model.MountPointStatusText == status && string.Join(",", model.AvailableMountPoints) == mountPoints,
					$"status '{model.MountPointStatusText}', mount points '{string.Join(",", model.AvailableMountPoints)}'");
			}
			finally
			{
				updater.OnDisappearing();
				settings.LoadSettings();
			}
		}

		// The page's save on leaving writes back only what was edited: the loaded server, port and account stay.
		[Fact]
		public void SavingKeepsTheServerAndAccountNobodyEdited()
		{
			var model = new CorrectionSourceSettingsViewModel();
			model.ServerAccount_OnUnfocused(null, null);
			model.SaveSettings();

			Assert.Equal(("", 2101, "", ""), (settings.ServerURL, settings.ServerPort, settings.ServerAccountName, settings.ServerAccountPassword));
		}

		// A custom source epoch is a four-digit year within 10 years of the frame's reference epoch (ITRF2014: 2010).
		[Theory]
		[InlineData("2020", null)]
		[InlineData("2000.5", null)]
		[InlineData("2021", "Orange")]
		[InlineData("1999", "Orange")]
		[InlineData("20x0", "Red")]
		[InlineData("999", "Red")]
		public void CustomEpochIsAYearWithinTenYearsOfTheReferenceEpoch(string epoch, string error)
		{
			var model = new CorrectionSourceSettingsViewModel();
			try
			{
				model.GNSSSourceReferenceFrame = ReferenceFrameHelper.ReferenceFrameExt.ITRF2014;
				model.SourceFrameEpoch = epoch;
				model.EpochTextChanged(null, null);

				Assert.Equal(error != null, model.EpochErrorLabelVisible);
				Assert.Equal(error == null ? Color.Default : error == "Red" ? Color.Red : Color.Orange, model.EpochErrorLabelColor);
			}
			finally
			{
				settings.LoadSettings();
			}
		}

		// The chosen output frame is kept in the correction settings; storing it ends in the saving error.
		[Theory]
		[InlineData(ReferenceFrameHelper.ReferenceFrameExt.Off)]
		[InlineData(ReferenceFrameHelper.ReferenceFrameExt.AutoSelection)]
		public void OutputReferenceFrameChoiceIsKept(ReferenceFrameHelper.ReferenceFrameExt frame)
		{
			// In the app's language, which a test before may have changed.
			var mode = ReferenceFrameHelper.ReferenceFrameToDisplayString(frame);
			OpenSettings();
			try
			{
				var output = app.Run("pick Target Reference Frame Mode " + mode, "screen");

				Assert.True(output.Contains("toast: " + "saveSharedUserSettingsError".Translate()), output);
				Assert.Contains($"picker Target Reference Frame Mode: {mode} (", output);
				Assert.DoesNotContain("picker Target Reference Frame: ", output);
				Assert.Equal(frame, settings.GNSSTargetReferenceFrame);
			}
			finally
			{
				app.Run("menu", "tap Positions");
				settings.LoadSettings();
			}
		}

		// The geoid list is the database's models; a model the geodata server has no grid for fails to download and a
		// cancel goes back to the model before.
		[Fact]
		public void GeoidWithoutAGridOnTheServerFailsAndCancelKeepsThePreviousModel()
		{
			var opened = OpenSettings();
			try
			{
				Assert.Contains("picker Transformation Geoid: EGM96 (Global) (of EGM96 (Global), GEOID12B (Conus))", opened);

				app.Run("pick Transformation Geoid GEOID12B (Conus)");
				app.WaitFor("Failed to request file");

				Assert.Contains("picker Transformation Geoid: EGM96 (Global) (", app.Run("tap Cancel", "screen"));
			}
			finally
			{
				app.Run("menu", "tap Positions");
			}
		}

		// A coordinate database that cannot be read lists no geoid model instead of failing.
		[Fact]
		public void UnreadableCoordinateDatabaseListsNoGeoid()
		{
			var cache = typeof(GeoData).GetField("geoidModelCache", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			var database = Path.Combine(GeoData.StorageLocation, "CoordSystemDatabase.xml");
			var kept = File.ReadAllText(database);
			try
			{
				cache.SetValue(null, null);
				File.WriteAllText(database, "<not a database");

				Assert.Empty(new GeoData().AvailableGeoidModels);
			}
			finally
			{
				File.WriteAllText(database, kept);
				cache.SetValue(null, null);
			}
		}

		// A download reports its progress up to the file's size and writes the grid and its MD5; the grid is then up to
		// date until the server has a newer one.
		[Fact]
		public async Task GeoidDownloadReportsProgressAndIsUpToDateUntilTheServerHasANewerGrid()
		{
			var geoData = new GeoData();
			var model = geoData.DefaultGeoidModel;
			var served = Path.Combine(AppContext.BaseDirectory, "GeoData", model.Filename);
			var progress = new System.Collections.Generic.List<(long, long)>();

			Assert.Equal("success", await geoData.DownloadGeoidModel(model, (received, total) => progress.Add((received, total))));

			var size = new FileInfo(served).Length;
			Assert.Equal((0, size), progress.First());
			Assert.Equal((size, size), progress.Last());
			Assert.Equal(File.ReadAllBytes(served), File.ReadAllBytes(model.AbsoluteFilePath));
			Assert.Equal(System.Security.Cryptography.MD5.HashData(File.ReadAllBytes(served)), GeoData.GetGeoidHash(model.AbsoluteFilePath));
			Assert.True(await geoData.IsGeoidModelUpToDate(model));
			var written = File.GetLastWriteTimeUtc(served);
			try
			{
				File.SetLastWriteTimeUtc(served, DateTime.UtcNow.AddDays(1));
				Assert.False(await geoData.IsGeoidModelUpToDate(model));
			}
			finally
			{
				File.SetLastWriteTimeUtc(served, written);
			}
		}

		// A download that is cancelled or breaks off leaves the grid as it was and no partial file.
		[Theory]
		[InlineData(true, "cancelled")]
		[InlineData(false, "Failed to download Geoid file")]
		public async Task InterruptedGeoidDownloadLeavesTheGridAsItWas(bool cancel, string result)
		{
			var geoData = new GeoData();
			var model = geoData.DefaultGeoidModel;
			var grid = File.ReadAllBytes(model.AbsoluteFilePath);
			try
			{
				Assert.Equal(result, await geoData.DownloadGeoidModel(model, (received, total) =>
				{
					if (received > 0 && cancel)
						geoData.DownloadCancelled = true;
					else if (received > 0)
						throw new IOException("connection lost");
				}));

				Assert.Equal(grid, File.ReadAllBytes(model.AbsoluteFilePath));
				Assert.False(File.Exists(Path.ChangeExtension(model.AbsoluteFilePath, ".tmp")));
			}
			finally
			{
				File.WriteAllBytes(model.AbsoluteFilePath, grid);
			}
		}

		// With the receiver connected behind the licence gate, the NMEA page lists the receiver's ports and applies
		// the chosen messages; once the receiver is gone, applying says to connect first.
		[Fact]
		public void NmeaOutputListsTheReceiversPortsAndAppliesTheMessages()
		{
			var receiver = new ReceiverTests(app);
			receiver.Licensed(() =>
			{
				receiver.Choose("<< Connect >>");
				app.WaitFor("label: Autonomous");

				var page = app.Run("menu", "tap USB / Pass-Through Output", "screen");
				var applied = app.Run("pick USB SerialOne", "toggle GGA", "tap Apply Settings", "wait 1");
				Phone.Send(() => DependencyService.Get<ApplicationModel>().IsGnssRunning = false);
				Until(() => !DependencyService.Get<ApplicationModel>().GnssHelper.Connected(), "still connected");
				var gone = app.Run("tap Apply Settings");

				Assert.Contains("picker USB: BluetoothOne (of BluetoothOne, BluetoothTwo, BluetoothThree, SerialOne, SerialTwo)", page);
				Assert.DoesNotContain("Failed to set NMEA Output", applied);
				Assert.Contains("toast: Failed to set NMEA Output. Please connect to RSeries first.", gone);
			});
		}

		// A calling app the licence knows opens the GNSS configuration and gets OK when the person goes back.
		[Fact]
		public void CorrectionSourceSettingsIntentOpensTheSettingsAndAnswersOk()
		{
			using var licence = new TestLicence("caller-app-id").HandIn();
			licence.KnownApps.Add("com.example.caller");

			app.Run("intent com.brimeto.tmm.CORRECTIONSOURCESETTINGS applicationID=caller-app-id");
			app.WaitFor("# GNSS Configuration");

			Assert.Contains("result: Ok", app.Run("back"));
		}
	}
}
