// Stand-in for the identity server: issues OAuth2 tokens for the user name the device's sign-in screen hands in as the code, and refreshes them.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Web;

namespace Servers
{
	static class Identity
	{
		// Longer than the two hours after which the app refreshes its tokens.
		static readonly TimeSpan accessTokenLifetime = TimeSpan.FromHours(8);

		// Live access tokens with their user and expiry, and unused refresh tokens with their user.
		static readonly Dictionary<string, (string User, DateTime Expires)> accessTokens = new Dictionary<string, (string, DateTime)>();
		static readonly Dictionary<string, string> refreshTokens = new Dictionary<string, string>();

		// The token endpoint: grant_type=authorization_code with code=<user name>, or grant_type=refresh_token with
		// refresh_token=<a refresh token this server issued and that was not used yet>.
		internal static void Token(HttpListenerContext context, Match path, string signedIn)
		{
			var form = HttpUtility.ParseQueryString(Server.Body(context.Request));
			string user = null;
			lock (refreshTokens)
			{
				if (form["grant_type"] == "authorization_code")
					user = form["code"]?.Trim();
				else if (form["grant_type"] == "refresh_token")
					refreshTokens.Remove(form["refresh_token"] ?? "", out user);
				else
				{
					Server.Reply(context, 400, Server.Error("unsupported_grant_type", form["grant_type"]));
					return;
				}
			}
			if (string.IsNullOrEmpty(user))
			{
				Server.Reply(context, 400, Server.Error("invalid_grant", "Unknown code or refresh token"));
				return;
			}
			Server.Reply(context, 200, Issue(user, form["client_id"], context.Request.Url.GetLeftPart(UriPartial.Authority)));
		}

		// The user name of the request's bearer token, or null when it has none that is live.
		internal static string UserOf(HttpListenerRequest request)
		{
			var header = request.Headers["Authorization"] ?? "";
			lock (refreshTokens)
			{
				return header.StartsWith("Bearer ") && accessTokens.TryGetValue(header.Substring(7), out var token) && token.Expires > DateTime.UtcNow ? token.User : null;
			}
		}

		static JsonObject Issue(string user, string clientId, string issuer)
		{
			var now = DateTime.UtcNow;
			var accessToken = NewToken();
			var refreshToken = NewToken();
			lock (refreshTokens)
			{
				accessTokens[accessToken] = (user, now + accessTokenLifetime);
				refreshTokens[refreshToken] = user;
			}
			// The OpenID id token: the user's id (the same for the same name), name and the name claims the app shows.
			var names = user.Split(' ', 2);
			var claims = new JsonObject
			{
				["iss"] = issuer,
				["sub"] = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(user.ToLowerInvariant()))).ToString(),
				["aud"] = clientId,
				["iat"] = new DateTimeOffset(now).ToUnixTimeSeconds(),
				["exp"] = new DateTimeOffset(now + accessTokenLifetime).ToUnixTimeSeconds(),
				["name"] = user,
				["http://wso2.org/claims/firstname"] = names[0],
				["http://wso2.org/claims/lastname"] = names.Length > 1 ? names[1] : "",
			};
			return new JsonObject
			{
				["access_token"] = accessToken,
				["refresh_token"] = refreshToken,
				["id_token"] = Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(claims.ToJsonString()) + ".",
				["token_type"] = "Bearer",
				["expires_in"] = (int)accessTokenLifetime.TotalSeconds,
			};
		}

		static string NewToken()
		{
			return Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
		}

		static string Base64Url(string text)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}
	}
}
