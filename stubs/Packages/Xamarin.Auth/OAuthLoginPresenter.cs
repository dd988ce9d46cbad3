// Stand-in for Xamarin.Auth: the login presenter, which hands the login to SignIn (the device's sign-in screen) or cancels it.
using System;
using Android.App;
using Android.OS;

namespace Xamarin.Auth.Presenters
{
	public class OAuthLoginPresenter
	{
		// Set by the device: it ends the authenticator with OnSucceeded, OnCancelled or OnError.
		// Unset, every login ends cancelled.
		public static Action<Authenticator> SignIn { get; set; }

		public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

		public void Login(Authenticator authenticator)
		{
			authenticator.Completed += AuthenticatorCompleted;
			if (SignIn == null)
				authenticator.OnCancelled();
			else
				SignIn(authenticator);
		}

		void AuthenticatorCompleted(object sender, AuthenticatorCompletedEventArgs e)
		{
			((Authenticator)sender).Completed -= AuthenticatorCompleted;
			Completed?.Invoke(sender, e);
		}
	}
}

namespace Xamarin.Auth.Presenters.XamarinAndroid
{
	public static class AuthenticationConfiguration
	{
		// The presenter shows no Android screen, so it needs no activity.
		public static void Init(Activity activity, Bundle bundle)
		{
		}
	}
}
