// Stand-in for Xamarin.Auth: the OAuth2 authenticator with its events and account; nothing signs in here but OAuthLoginPresenter.SignIn.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
	public class Account
	{
		public Account(IDictionary<string, string> properties)
		{
			Properties = new Dictionary<string, string>(properties);
		}

		public Dictionary<string, string> Properties { get; }
	}

	public class AuthenticatorCompletedEventArgs : EventArgs
	{
		public AuthenticatorCompletedEventArgs(Account account)
		{
			Account = account;
		}

		public Account Account { get; }

		public bool IsAuthenticated => Account != null;
	}

	public class AuthenticatorErrorEventArgs : EventArgs
	{
		public AuthenticatorErrorEventArgs(string message)
		{
			Message = message;
		}

		public string Message { get; }
	}

	public delegate Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

	public abstract class Authenticator
	{
		bool completed;

		public string Title { get; set; }

		public bool ShowErrors { get; set; }

		public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

		public event EventHandler<AuthenticatorErrorEventArgs> Error;

		// An authenticator completes once; later outcomes are dropped.
		public void OnSucceeded(Account account)
		{
			if (completed)
				return;
			completed = true;
			Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
		}

		public void OnCancelled()
		{
			OnSucceeded(null);
		}

		public void OnError(string message)
		{
			Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
		}
	}

	public class OAuth2Authenticator : Authenticator
	{
		/// <summary>
		/// Neither constructor keeps its arguments in this stub, while the library's authenticator
		/// stores them to build its authorize and token requests.
		/// </summary>
		public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl,
			GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
		{
		}

		public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
			Uri accessTokenUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
		{
		}

		public bool ClearCookiesBeforeLogin { get; set; }

		public bool IsLoadableRedirectUri { get; set; }

		public bool ShouldEncounterOnPageLoaded { get; set; }

		public bool ShouldEncounterOnPageLoading { get; set; }

		// No browser loads pages here, so these are only the points a subclass hooks into.
		public virtual void OnPageLoaded(Uri url)
		{
		}

		protected virtual void OnRedirectPageLoaded(Uri url, IDictionary<string, string> query, IDictionary<string, string> fragment)
		{
		}
	}
}
