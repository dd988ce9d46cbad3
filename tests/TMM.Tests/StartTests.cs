/*
 * Runs scripted sessions on the device and checks the text transcript that comes back. Each
 * command is echoed as "> command", so the text between two echoes is what the screen printed for
 * the steps in between, and LastScreen gives the final screen. The tests cover the permission
 * prompt, the offline retry page, licence acceptance, sign-in, the menu and sign-out.
 */
using Xunit;

namespace TMM.Tests
{
	/// <summary>
	/// The start through the splash screen and the gates, as the person at the device goes through
	/// them.
	/// </summary>
	[Collection("Device")]
	public class StartTests
	{
		[Fact]
		public void PermissionsThenLicenceAgreement()
		{
			var output = DeviceSession.Run("wait 1", "screen", "allow", "wait 2", "screen");

			// If an echo is missing, IndexOf yields -1 and Substring throws, which fails the test.
			var first = output.Substring(0, output.IndexOf("> allow"));
			Assert.Contains("Required permissions are missing", first);
			Assert.Contains("prompt: Allow the app to", first);
			var next = DeviceSession.LastScreen(output);
			Assert.Contains("# License Agreement", next);
			Assert.Contains("button: Accept", next);
		}

		[Fact]
		public void OfflineShowsTheNetworkPageUntilRetryOnline()
		{
			var output = DeviceSession.Run("network off", "wait 1", "allow", "wait 2", "screen", "network on", "tap Retry", "wait 3", "screen");

			var offline = output.Substring(0, output.IndexOf("> network on"));
			Assert.Contains("button: Retry", offline);
			Assert.DoesNotContain("License Agreement", offline);
			Assert.Contains("# License Agreement", DeviceSession.LastScreen(output));
		}

		[Fact]
		public void AcceptedLicenceAndSignInReachTheMainPage_SignOutReturnsToSignIn()
		{
			var output = DeviceSession.Run("wait 1", "allow", "wait 2", "tap Accept", "wait 3", "screen",
				"type user alice", "tap Sign in", "wait 5", "menu", "screen", "tap logout", "wait 2", "screen");

			// The slice length is the end echo's index minus the start echo's index, which covers
			// the Accept step up to the typed name.
			var signIn = output.Substring(output.IndexOf("> tap Accept"), output.IndexOf("> type user") - output.IndexOf("> tap Accept"));
			Assert.Contains("sign-in: entry user", signIn);
			var menu = output.Substring(output.IndexOf("> menu"), output.IndexOf("> tap logout") - output.IndexOf("> menu"));
			Assert.Contains("label: alice", menu);
			Assert.Contains("link: Positions", menu);
			// After logout, the sign-in page shows the user entry empty.
			Assert.Contains("sign-in: entry user: \"\"", DeviceSession.LastScreen(output));
		}

		// A failed sign-in (no user name) shows the sign-in page again once, and a name then signs in.
		[Fact]
		public void EmptyUserNameShowsTheSignInPageAgain()
		{
			var output = DeviceSession.Run("wait 1", "allow", "wait 2", "tap Accept", "wait 3", "tap Sign in", "wait 2", "screen",
				"type user carol", "tap Sign in", "wait 5", "screen");

			// The range slice covers the same span that Substring takes above: from the first Sign
			// in echo up to the typed name.
			var failed = output[output.IndexOf("> tap Sign in")..output.IndexOf("> type user")];
			// Counting the matches makes a repeated attempt fail the test, where Contains would
			// not.
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(failed, "toast: Connecting"));
			Assert.Contains("sign-in: entry user: \"\"", failed);
			var home = DeviceSession.LastScreen(output);
			Assert.Contains("# Positions", home);
			// The Positions heading with no sign-in entry shows that the main page replaced the
			// sign-in page.
			Assert.DoesNotContain("sign-in:", home);
		}
	}
}
