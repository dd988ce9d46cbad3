/*
 * Drives the app's account code against the local token, licence, billing and NTRIP caster servers
 * held by an AppFixture shared across the "App" collection. SignIn posts a name as the
 * authorization code and returns the parsed token JSON. CurrentAccount turns that JSON into the
 * model's current account and waits for the pay-as-you-go load, so later assertions read settled
 * state. Tests that need an account build it through these two helpers, and the caster theory only
 * needs the fixture's NTRIP port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Android.Host;
using Newtonsoft.Json.Linq;
using Servers;
using TMM.Model.BusinessLogic;
using Xamarin.Forms;
using Xunit;

namespace TMM.Tests
{
	// Account calls against the local servers, in the app that the device started.
	[Collection("App")]
	public class ServersTests
	{
		readonly Server server;

		public ServersTests(AppFixture app)
		{
			server = app.Servers;
			// xUnit builds a new instance for every test while the fixture stays shared, so this
			// runs before each test.
			app.Home();
		}

		// What the device's sign-in screen does with the typed name: the name is the OAuth code at the app's token URL.
		internal static JObject SignIn(string userName)
		{
			var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "authorization_code", ["code"] = userName });
			// The call blocks on Result, and EnsureSuccessStatusCode below throws on any non-2xx
			// reply, so a refused sign-in fails the test here rather than yielding an error body.
			var reply = new HttpClient().PostAsync(Constants.TokenServerUrl(), form).Result;
			return JObject.Parse(reply.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result);
		}

		// The account LoginManager makes from the tokens, made the app's current one.
		internal static Account CurrentAccount(JObject tokens)
		{
			var account = new Account((string)tokens["access_token"], (string)tokens["refresh_token"], (string)tokens["id_token"]);
			var model = DependencyService.Get<ApplicationModel>();
			model.SetAccount(account);
			// A claims load the app started before refreshes the new account's tokens; the test goes on once it is done.
			var clock = System.Diagnostics.Stopwatch.StartNew();
			// The wait gives up after 60 seconds and returns the account anyway, polling every 100
			// ms.
			while (model.SubscriptionManager.IsPaygLoading && clock.Elapsed < TimeSpan.FromSeconds(60))
				System.Threading.Thread.Sleep(100);
			return account;
		}

		[Fact]
		public void SignInGivesALoggedInAccountWithTheUsersName()
		{
			var account = CurrentAccount(SignIn("Anna Nowak"));

			Assert.True(account.IsLoggedIn());
			Assert.Equal("Anna Nowak", account.AccountName);
			Assert.Equal("Anna Nowak", account.FirstnameLastname);
			// A second sign-in with the same name must map to the same account id.
			Assert.Equal(account.AccountTID, CurrentAccount(SignIn("Anna Nowak")).AccountTID);
		}

		[Fact]
		public void LicenceDownloadIsRefusedAndLeavesNoLicence()
		{
			var account = CurrentAccount(SignIn("Jan Kowalski"));

			Assert.Equal(ActivityResultCode.Cancelled, account.DownloadLicense(Constants.ApplicationId));
			Assert.Equal(-1, account.GetLicenseDaysRemaining(Constants.ApplicationId));
			Assert.Equal("failedToGetLicenseFromServer".Translate(), account.GetLicenseNotes(Constants.ApplicationId));
		}

		[Fact]
		public void RefreshReplacesADeadAccessTokenAndAUsedRefreshTokenIsRefused()
		{
			var model = DependencyService.Get<ApplicationModel>();
			var tokens = SignIn("Ewa Lis");
			var account = new Account("expired", (string)tokens["refresh_token"], (string)tokens["id_token"]);
			// With a bogus access token the level request is refused; after the refresh the same
			// call gets 204 No Content.
			Assert.Equal(HttpStatusCode.Unauthorized, account.PostLevelRequest(""));
			model.SetAccount(account);

			Assert.True(model.RefreshUserToken(Constants.ApplicationId, out var message), message);
			Assert.Equal(HttpStatusCode.NoContent, account.PostLevelRequest(""));

			// Reinstates an account that holds the refresh token already spent by the refresh
			// above, so the next refresh must be refused with that message.
			CurrentAccount(tokens);
			Assert.False(model.RefreshUserToken(Constants.ApplicationId, out message));
			Assert.Equal("Refresh failed.", message);
		}

		[Fact]
		public void BillingListsNoPoolUntilATestPays()
		{
			CurrentAccount(SignIn("Piotr Zielinski"));
			Assert.Empty(PayAsYouGo.AvailablePaygClaims(1));

			Server.PayForTest("Piotr Zielinski", 7, "Field crew", 600, "CAT-PAYG");
			var claim = Assert.Single(PayAsYouGo.AvailablePaygClaims(1));
			// Comparing tuples checks id, name, quantity and SKU in one assertion.
			Assert.Equal((7, "Field crew", 600, "CAT-PAYG"), (claim.Id, claim.Name, claim.Quantity, claim.Sku));
		}

		[Theory]
		[InlineData(NtripCaster.Password, new[] { "DEMO_WAW", "DEMO_MUC" }, "")]
		[InlineData("wrong", new string[0], "Authorization error")]
		public void CasterListsItsMountPointsToItsAccountOnly(string password, string[] mountPoints, string accountError)
		{
			var records = MountPointTable.RetrieveMountPointList("127.0.0.1", server.NtripPort, NtripCaster.User, password);

			Assert.Equal(mountPoints, records.Select(x => x.MountPointName));
			// accountError is static, so it reflects only the latest RetrieveMountPointList call.
			Assert.Equal(accountError, MountPointTable.accountError);
		}
	}
}
