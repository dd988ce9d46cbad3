/*
 * Tests of the account, licence, pay-as-you-go, intent, bound-service and usage-counter behaviour,
 * run against the one app the "App" collection shares. Each test drives the app with the device's
 * text commands through AppFixture and checks what the device printed. State is set up with
 * TestLicence, which is handed in and then taken back by Dispose, and with the stub server's
 * PayForTest and RefundForTest. Settings are changed on the app's thread with Phone.Send and
 * restored in finally blocks, and tests that open pages return to Positions there, so each test
 * starts from the state the constructor makes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using Android.Content.PM;
using Android.Host;
using OBVIBEX;
using Servers;
using TMM.Model.BusinessLogic;
using Xamarin.Forms;
using Xunit;

namespace TMM.Tests
{
	// Account, subscriptions, pay-as-you-go, licences, the intents and the bound service for other apps, usage upload.
	[Collection("App")]
	public class AccountTests
	{
		// The other app on the device and the app id it calls with.
		const string Caller = "com.example.caller";
		const string CallerAppId = "caller-app-id";
		// The id ApplicationModel looks its licence up by.
		const string AppModelId = "APP_ID_PLACEHOLDER";

		readonly AppFixture app;
		/// <summary>
		/// This is the app's live model, so any setting a test changes here also changes the shared
		/// app; that is why each test that changes one puts it back.
		/// </summary>
		readonly ApplicationModel model = DependencyService.Get<ApplicationModel>();

		/// <summary>
		/// xUnit builds a new instance for every test, so this reset runs before each one. Home
		/// closes whatever the previous test left open.
		/// </summary>
		public AccountTests(AppFixture app)
		{
			this.app = app;
			app.Home();
			// Signed in as "tester" with live tokens, no server error left over.
			ServersTests.CurrentAccount(ServersTests.SignIn("tester"));
			model.Status.HadRecentServerError = false;
		}

		/// <summary>
		/// Keeps the translated text before the first '{', which is the fixed part of a format
		/// string. A toast whose placeholders were filled in can then still be found with Contains;
		/// a text with no '{' is kept whole.
		/// </summary>
		static string Prefix(string key) => key.Translate().Split('{')[0];

		[Fact]
		public void AccountPageShowsNoSubscriptionUntilATestHandsOneIn()
		{
			try
			{
				app.Run("menu", "tap Catalyst Account");
				// WaitFor returns the screen that holds the not-licensed label, so this checks
				// that the failure text shows on that same screen.
				Assert.Contains("failedToGetLicenseFromServer".Translate(), app.WaitFor("label: " + "notLicensed".Translate()));

				using (new TestLicence(AppModelId).With("CAT-PRO", TimeSpan.FromDays(20)).HandIn())
				{
					// The menu entry is tapped again so the page opens anew with the handed-in
					// licence in place.
					app.Run("menu", "tap Catalyst Account");
					Assert.Contains("label: " + "expiry".Translate() + ": ", app.WaitFor("label: PRO"));
				}
			}
			finally
			{
				// Runs even after a failed assertion, so the next test does not start on the
				// account page.
				app.Run("menu", "tap Positions");
			}
		}

		[Theory]
		[InlineData(InstrumentType.CatalystDA1, true)]
		[InlineData(InstrumentType.RSeries, false)]
		public void CatalystAccountOpensOnlyForAnInstrumentOnTheCatalystLicence(InstrumentType type, bool opens)
		{
			var before = model.Settings.CurrentInstrumentType;
			try
			{
				Phone.Send(() => model.Settings.CurrentInstrumentType = type);
				// The page title is printed as a "# " line, so the page opened only if its title
				// appears in the screen dump.
				Assert.Equal(opens, app.Run("menu", "tap Catalyst Account", "screen").Contains("# " + "catalystAccount".Translate()));
			}
			finally
			{
				Phone.Send(() => model.Settings.CurrentInstrumentType = before);
				app.Run("menu", "tap Positions");
			}
		}

		/// <summary>
		/// Clearing (empty SKU) succeeds without payment. A SKU the user has not paid for is
		/// refused, and the same SKU is taken once the stub server has a payment for it.
		/// </summary>
		[Theory]
		[InlineData("", false, "requestSuccessfulSubscriptionCleared")]
		[InlineData("CAT-PRO", false, "subscriptionRequestFailed")]
		[InlineData("CAT-PRO", true, "requestSuccessfulSubscriptionChanged")]
		public void SubscriptionOverrideIsTakenForClearingOrAPaidSkuOnly(string sku, bool paid, string toast)
		{
			try
			{
				if (paid)
					Server.PayForTest("tester", 21, "Pro", 60, sku);
				model.SubscriptionManager.ApplyNewSku(sku);
				app.WaitFor("toast: " + Prefix(toast));
			}
			finally
			{
				Server.RefundForTest("tester");
			}
		}

		// A claim starts the session; the licence server then has the prepaid licence, here the test's.
		[Fact]
		public void OnDemandClaimStartsASessionWhoseNotificationCountsDownExtendsAndExpires()
		{
			var duration = model.Settings.OnDemandClaimDuration;
			// 3.5 minutes, so the page and the notification show 3 whole minutes, as the checks
			// below expect.
			var licence = new TestLicence(Constants.ApplicationId).With("CAT-PAYG", TimeSpan.FromMinutes(3.5), type: "PREPAID");
			try
			{
				Phone.Send(() => model.Settings.OnDemandClaimDuration = 60);
				Server.PayForTest("tester", 31, "Field crew", 600, "CAT-PAYG");
				app.Run("menu", "tap Catalyst Account");
				app.WaitFor("button: " + model.PaygVM.StartDurationAction);
				app.Run("tap " + model.PaygVM.StartDurationAction);
				licence.HandIn();
				app.Run("tap " + "yes".Translate());
				app.WaitFor("toast: " + Prefix("paygStarted"));
				app.WaitFor("label: 3min");
				// Gives the notification time to be posted after the label has appeared.
				Thread.Sleep(500);
				var shade = Phone.Notifications.Shown.Values;
				Assert.Contains(shade, n => n.Lines.Contains("catalystOnDemand".Translate() + " 0h 3min"));
				Assert.Contains(shade, n => n.Text == "paygClaimExpiresInMinutes".Translate() + " 3 minutes");

				app.Run("tap " + "extendSession".Translate());
				app.WaitFor("toast: " + Prefix("paygExtended"));
				// After the extension, no notification offers an action any more.
				Assert.DoesNotContain(Phone.Notifications.Shown.Values, n => n.Actions.Any());

				// The session runs out: at the timer's next tick the notification says so, and Dismiss takes it away.
				// (A tick of the app's own timer that read the licence before may still post the countdown: the next one expires it.)
				licence.Dispose();
				var clock = System.Diagnostics.Stopwatch.StartNew();
				do
				{
					// Calls the update directly rather than waiting for the app's timer, then
					// waits until the phone is idle. The loop gives up after 20 s, and the
					// assertion below then reports the failure.
					model.PaygVM.UpdatePaygVM(null);
					Phone.WaitIdle();
				}
				while (!Phone.Notifications.Shown.Values.Any(n => n.Text == "catalystOnDemandExpired".Translate()) && clock.Elapsed < TimeSpan.FromSeconds(20));
				Assert.Contains(Phone.Notifications.Shown.Values, n => n.Text == "catalystOnDemandExpired".Translate());
				Assert.DoesNotContain(Phone.Notifications.Shown.Values, n => n.Lines.Any(l => l.StartsWith("catalystOnDemand".Translate())));
				app.Run("tap " + "dismiss".Translate());
				Assert.DoesNotContain(Phone.Notifications.Shown.Values, n => n.Actions.Any());
			}
			finally
			{
				licence.Dispose();
				Server.RefundForTest("tester");
				// Reloads the claims after the refund, so the model does not keep the test's pool
				// for later tests.
				model.SubscriptionManager.LoadPaygClaims();
				Phone.Send(() => model.Settings.OnDemandClaimDuration = duration);
				app.Run("menu", "tap Positions");
			}
		}

		// Behind the gate with the R-series receiver connected (the receiver tests' connect): its RTX subscription is listed.
		[Fact]
		public void HardwareLicencesListTheConnectedReceiversSubscription()
		{
			var receiver = new ReceiverTests(app);
			receiver.Licensed(() =>
			{
				// Before the receiver is connected, the page only asks for a connection.
				Assert.Contains("label: " + "hardwareLicenseNotAvailableConnect".Translate(), app.Run("menu", "tap Hardware Licenses", "screen"));
				receiver.Choose("<< Connect >>");
				app.WaitFor("label: Autonomous");

				Assert.Contains("label: CenterPoint", app.Run("menu", "tap Hardware Licenses", "screen"));
			});
		}

		// An option code typed on Hardware Licenses goes to the connected receiver; one it does not know is refused there.
		[Theory]
		[InlineData("initpos:0.8,-0.2,300;", "HardwareLicensesSuccessApplyOption")]
		[InlineData("nocode", "HardwareLicensesFailedApplyOption")]
		public void OptionCodeGoesToTheConnectedReceiver(string code, string toast)
		{
			var receiver = new ReceiverTests(app);
			receiver.Licensed(() =>
			{
				receiver.Choose("<< Connect >>");
				app.WaitFor("label: Autonomous");
				var shown = app.Run("menu", "tap Hardware Licenses", "type " + "hardwareLicenseInstallOption".Translate() + " " + code, "tap " + "hardwareLicenseApply".Translate());

				Assert.Contains("toast: " + toast.Translate(), shown);
			});
		}

		/// <summary>
		/// Cases: a paid 600-minute pool starts a claim; a second start while one runs extends it.
		/// A 30-minute pool cannot cover the 60 set as the claim duration. An unpaid user has no
		/// pool 41. When offline, no claim starts or extends.
		/// </summary>
		[Theory]
		[InlineData(true, 600, false, true, "paygStarted")]
		[InlineData(true, 600, true, true, "paygExtended")]
		[InlineData(true, 30, false, true, "Only 30 minutes left in the pool")]
		[InlineData(false, 0, false, true, "No pay-as-you-go pool 41")]
		[InlineData(true, 600, false, false, "paygNeedsToBeOnlineToStartOrExtend")]
		public void OnDemandClaimStartsOnlineWithinThePoolAndExtendsARunningOne(bool paid, int poolMinutes, bool running, bool online, string toast)
		{
			var duration = model.Settings.OnDemandClaimDuration;
			// The claim always says 600, whatever the test paid; the pool on the stub server
			// decides the outcome.
			var claim = PaygClaim.Parse("{\"id\":41,\"name\":\"Crew\",\"quantity\":600,\"sku\":\"CAT-PAYG\"}");
			try
			{
				Phone.Send(() => model.Settings.OnDemandClaimDuration = 60);
				if (paid)
					Server.PayForTest("tester", 41, "Crew", poolMinutes, "CAT-PAYG");
				if (running)
					PayAsYouGo.StartPayg(claim, "").Wait();
				// Set after the optional first start, so only the measured call can be offline.
				Phone.NetworkConnected = online;
				PayAsYouGo.StartPayg(claim, "").Wait();
				Assert.Contains("toast: " + Prefix(toast), app.Run("screen"));
			}
			finally
			{
				Phone.NetworkConnected = true;
				Server.RefundForTest("tester");
				model.SubscriptionManager.LoadPaygClaims();
				Phone.Send(() => model.Settings.OnDemandClaimDuration = duration);
			}
		}

		[Theory]
		[InlineData(null, "notLicensedMsg")]
		[InlineData(0, "licenseExpiredMsg")]
		[InlineData(3, "licenseExpiryMsgFormat")]
		[InlineData(20, null)]
		public void LicencesPageWarnsAWeekBeforeTheLicenceExpires(int? days, string warning)
		{
			// For null, the licence is built but never handed in, so the page shows not licensed.
			// Otherwise 0 days gives expired, 3 falls within the week's warning and 20 gives no
			// warning.
			using var licence = new TestLicence(Constants.ApplicationId).With("CAT-PRO", TimeSpan.FromDays(days ?? 0));
			if (days != null)
				licence.HandIn();
			try
			{
				var page = app.Run("menu", "tap Licenses", "screen");

				Assert.Contains("label: " + "availableSubscriptions".Translate(), page);
				foreach (var key in new[] { "notLicensedMsg", "licenseExpiredMsg", "licenseExpiryMsgFormat" })
					Assert.Equal(key == warning, page.Contains(string.Format(key.Translate(), Format.DayCount(days ?? 0))));
			}
			finally
			{
				app.Run("menu", "tap Positions");
			}
		}

		// What the device printed for the command, until the calling app got its result.
		string Result(string command)
		{
			var output = app.Run(command);
			// Polls at most 100 times at 0.2 s (about 20 s) and returns what it has, even with no
			// result line.
			for (int i = 0; i < 100 && !output.Contains("result:"); i++)
				output += app.Run("wait 0.2");
			return output;
		}

		[Theory]
		[InlineData("com.brimeto.tmm.LOGIN", true, null, "result: Ok Logout=False noInstall=False accountName=tester accountTID=")]
		[InlineData("com.brimeto.tmm.LOGIN", false, null, "result: Canceled msg=Unauthorized App")]
		[InlineData("com.brimeto.tmm.ONDEMAND", true, "# Catalyst On-Demand", "result: Ok currentClaim=No Catalyst On-Demand license to apply claimCountdown=")]
		[InlineData("com.brimeto.tmm.ONDEMAND", false, null, "result: Canceled msg=Unauthorized App")]
		[InlineData("com.brimeto.obvibex.IMUBIASCALIBRATION", false, null, "result: Canceled msg=Unauthorized App")]
		public void IntentsAnswerACallerTheLicenceKnowsAndRefuseOthers(string action, bool known, string page, string result)
		{
			// The licence is handed in for every case; only "known" adds the calling package. The
			// IMU-bias case is refused despite the licence.
			using var licence = new TestLicence(CallerAppId).With("CAT-PRO", TimeSpan.FromDays(20)).HandIn();
			if (known)
				licence.KnownApps.Add(Caller);

			var intent = $"intent {action} applicationID={CallerAppId}";
			// Where the caller's page waits, the person goes back to the caller.
			var output = page == null ? Result(intent) : app.Run(intent) + app.WaitFor(page) + Result("back");

			Assert.Contains(result, output);
		}

		[Theory]
		[InlineData("applicationID=" + CallerAppId, "result: Ok info=Refresh succeeded.")]
		[InlineData("", "result: Canceled error=Parameter 'applicationID' is missing in the intent.")]
		public void RefreshUserTokenIntentRefreshesTheSignedInUsersTokens(string extras, string result)
		{
			Assert.Contains(result, Result("intent com.brimeto.tmm.RefreshUserToken " + extras));
		}

		/// <summary>
		/// Cases: no package and a debuggable package are valid without a licence. Otherwise the
		/// caller must be in KnownApps of a handed-in licence that has not expired: -1 days is
		/// expired, and null never hands the licence in.
		/// </summary>
		[Theory]
		[InlineData("", null, false, true)]
		[InlineData("com.example.debug", null, false, true)]
		[InlineData(Caller, 30, true, true)]
		[InlineData(Caller, 30, false, false)]
		[InlineData(Caller, -1, true, false)]
		[InlineData(Caller, null, false, false)]
		public void CallerIsValidWhenDebuggableOrWithoutPackageOrKnownToAnUnexpiredLicence(string package, int? licenceDays, bool knows, bool valid)
		{
			using var licence = new TestLicence(CallerAppId) { Expires = DateTime.UtcNow.AddDays(licenceDays ?? 0) };
			if (knows)
				licence.KnownApps.Add(Caller);
			if (licenceDays != null)
				licence.HandIn();
			// A debuggable package is installed for every case; the finally removes it so it does
			// not leak into other tests.
			Phone.Packages.Installed["com.example.debug"] = new PackageInfo { PackageName = "com.example.debug", ApplicationInfo = new ApplicationInfo { Flags = ApplicationInfoFlags.Debuggable } };
			try
			{
				Assert.Equal(valid, model.CurrentUserAccount.IsCallerValid(CallerAppId, package));
			}
			finally
			{
				Phone.Packages.Installed.Remove("com.example.debug");
			}
		}

		// Two Catalyst licences: the unexpired one with the best (least) accuracy counts; its days no longer than the group's.
		[Theory]
		[InlineData(30, 10, 0.5, 20, 0.02, 20, 0.02, "CAT-B", 20)]
		[InlineData(5, 10, 0.5, 20, 0.02, 5, 0.02, "CAT-B", 20)]
		[InlineData(30, 10, 0.5, -1, 0.01, 10, 0.5, "CAT-A", 10)]
		[InlineData(30, -1, 0.5, -1, 0.02, 0, double.NaN, "", 0)]
		public void BestUnexpiredCatalystLicenceGivesTheAccuracyTheDaysLeftAndTheExpiry(int groupDays, int daysA, double accuracyA, int daysB, double accuracyB,
			int days, double accuracy, string sku, int expiryDays)
		{
			// Invariant formatting writes the accuracy with a dot, so the JSON is valid in any
			// culture.
			using var licence = new TestLicence(CallerAppId) { Expires = DateTime.UtcNow.AddDays(groupDays) }
				.With("CAT-A", TimeSpan.FromDays(daysA), FormattableString.Invariant($"{{\"Accuracy\":{accuracyA}}}"))
				.With("CAT-B", TimeSpan.FromDays(daysB), FormattableString.Invariant($"{{\"Accuracy\":{accuracyB}}}"))
				.HandIn();
			var account = model.CurrentUserAccount;

			// Tuple equality compares the doubles with double.Equals, which treats NaN as equal to
			// NaN, so the all-expired case can expect NaN. The expiry is rounded to whole days.
			Assert.Equal((days, accuracy, sku, expiryDays), (account.GetLicenseDaysRemaining(CallerAppId), account.GetPrecisionLimit(CallerAppId),
				account.GetCatalystLicenseSKU(CallerAppId), (int)Math.Round((account.GetLicenseExpiry(CallerAppId) - DateTime.UtcNow).TotalDays)));
		}

		[Fact]
		public void BoundServiceAnswersACallerWithTheUserTheLicenceAndTheGeoidFile()
		{
			var tid = model.CurrentUserAccount.AccountTID;
			// Runs one bound-service call and keeps the text after "answer: ".
			string Call(string call) => app.Run("bind com.brimeto.tmmservice " + call).Split("answer: ")[1].Trim();
			var file = new GeoData().AvailableGeoidModels.Single(x => x.Filename == "ww15mgh.ggf").AbsoluteFilePath;

			Assert.Equal("tester", Call($"GetUserName {CallerAppId} {tid}"));
			Assert.Equal("null", Call($"GetLicenseGroup {CallerAppId} {tid}"));
			using (new TestLicence(CallerAppId).With("CAT-PRO", TimeSpan.FromDays(20)).HandIn())
				Assert.Contains($"\"AppID\":\"{CallerAppId}\"", Call($"GetLicenseGroup {CallerAppId} {tid}"));
			// An unknown geoid file answers -1 instead of an id.
			Assert.Equal("-1", Call($"OpenGeoidFile {CallerAppId} {tid} none.ggf"));
			var id = Call($"OpenGeoidFile {CallerAppId} {tid} ww15mgh.ggf");
			Assert.Equal(new FileInfo(file).Length.ToString(), Call("GetGeoidFileSize " + id));
			// Convert.ToHexString gives uppercase hex, so the service's checksum must be uppercase
			// too.
			Assert.Equal(Convert.ToHexString(MD5.HashData(File.ReadAllBytes(file))), Call("GetGeoidFileChecksum " + id));
			Call("CloseGeoidFile " + id);
			// Once closed, the id no longer answers, so the size call returns -1.
			Assert.Equal("-1", Call("GetGeoidFileSize " + id));
		}

		[Fact]
		public void CounterCountsGoodPoorAndBadSecondsAndPostsTheClosedSession()
		{
			using var licence = new TestLicence(CallerAppId)
				.With("CAT-PRO", TimeSpan.FromDays(20), "{\"Accuracy\":0.02,\"GoodAccuracyThreshold\":0.05,\"BadAccuracyThreshold\":0.5}").HandIn();
			var counter = new ConnectionCounter("h15-device");
			counter.CreateNewSession(CallerAppId, model.CurrentUserAccount);
			var start = new DateTime(2026, 1, 1);
			// Second 0 good (a good second stays good), 1 poor, 2 bad; second 3 is still open.
			foreach (var (second, precision) in new[] { (0, 0.01), (0, 0.2), (1, 0.2), (2, 1.0), (3, 0.01) })
				counter.Record(new Position { Latitude = 52, Longitude = 21, Height = 100, HPrecision = precision, GPSTime = start.AddSeconds(second) }, "antenna");
			counter.CloseSession();

			// Ten minutes pass (the push time is due) until the usage server has the session.
			var due = typeof(ConnectionCounter).GetField("NextPushTime", BindingFlags.NonPublic | BindingFlags.Static);
			System.Text.Json.Nodes.JsonObject session = null;
			// Tries for about 20 s, at 200 ms a pass, finding the session by the device id given
			// to the counter.
			for (int i = 0; i < 100 && session == null; i++)
			{
				due.SetValue(null, 0L);
				counter.MaybePushToCloud();
				Thread.Sleep(200);
				lock (Usage.Recorded)
					session = Usage.Recorded.Select(x => x.Session).FirstOrDefault(x => (string)x["DeviceId"] == "h15-device");
			}

			Assert.NotNull(session);
			var epoch = (long)(start - new DateTime(1970, 1, 1)).TotalSeconds;
			// The end time is three seconds after the start, the time of the last recorded
			// position, even though that second was still open when the session closed.
			Assert.Equal((true, CallerAppId, model.CurrentUserAccount.AccountTID, "CAT-PRO", epoch, epoch + 3, 1L, 1L, 1L),
				((bool)session["Closed"], (string)session["AppId"], (string)session["TidUuid"], (string)session["SKU"], (long)session["GpsStartTime"],
				(long)session["GpsEndTime"], (long)session["CounterSecondsGood"], (long)session["CounterSecondsPoor"], (long)session["CounterSecondsBad"]));
			Assert.False(counter._AbortSession);
		}

		[Fact]
		public void SignOutIsRefusedOffline()
		{
			try
			{
				// The network is turned off before opening the menu, so the logout is refused and
				// the user stays signed in.
				Assert.Contains("toast: " + "canNotLogoutWhileOffline".Translate(), app.Run("network off", "menu", "tap logout"));
				Assert.True(model.CurrentUserAccount.IsLoggedIn());
			}
			finally
			{
				// Turns the network back on and backs out of the menu, even when an assertion
				// failed.
				app.Run("network on", "back");
			}
		}
	}
}
