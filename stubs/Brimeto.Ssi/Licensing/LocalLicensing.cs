// Stand-in for the vendor GNSS SDK: the licensing service; users sign in from their tokens, the licence server refuses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using Brimeto.Licensing.V2;

namespace Brimeto.Licensing
{
	internal class LocalLicensing : ILicensing
	{
		// Signed-in users by TID, shared by every instance as the device's store is.
		private static readonly Dictionary<string, BrimetoUser> users = new Dictionary<string, BrimetoUser>();

		private string deviceFriendlyName;
		private Endpoint endpoint;

		public ISerialNumber SerialNumber { get; } = new DeviceSerialNumber(Environment.MachineName);

		public IBrimetoUser Login(string tid)
		{
			lock (users)
			{
				if (tid != null && users.TryGetValue(tid, out var user))
				{
					return user;
				}
			}
			throw new LicenseException("Unknown user " + tid);
		}

		public IBrimetoUser Login(string accessToken, string refreshToken, string idToken)
		{
			var user = new BrimetoUser(ReadClaims(idToken));
			user.SetTokens(accessToken, refreshToken);
			lock (users)
			{
				users[user.TID] = user;
			}
			return user;
		}

		public void Logout(IBrimetoUser user, string appId)
		{
			lock (users)
			{
				users.Remove(user.TID);
			}
		}

		public void SetUserTokens(IBrimetoUser user, string accessToken, string refreshToken)
		{
			((BrimetoUser)user).SetTokens(accessToken, refreshToken);
		}

		public void SetDeviceFriendlyName(string name)
		{
			deviceFriendlyName = name;
		}

		public void SelectEndpoint(Endpoint endpoint)
		{
			this.endpoint = endpoint;
		}

		public void DownloadRefresh(IBrimetoUser user)
		{
			throw new LicenseException("Licence server refused the refresh");
		}

		public ILicenseGroup GetLicenseGroup(IBrimetoUser user, string appId)
		{
			return LicensingFactory.TestLicenseGroups.TryGetValue(appId, out var group) ? group : null;
		}

		public string GetJWE(IBrimetoUser user, string appId)
		{
			throw new LicenseException("License file not found");
		}

		public long GetLastModified(IBrimetoUser user, string appId)
		{
			throw new LicenseException("License file not found");
		}

		public void DownloadLicense(IBrimetoUser user, string appId)
		{
			throw new LicenseException("Licence server refused the download");
		}

		public bool IsAppKnown(string packageName)
		{
			return LicensingFactory.TestLicenseGroups.Values.Any(x => x.IsAppKnown(packageName));
		}

		// The claims of an OpenID id token (a JWT): the JSON of its middle part.
		private static Dictionary<string, string> ReadClaims(string idToken)
		{
			try
			{
				var payload = idToken.Split('.')[1].Replace('-', '+').Replace('_', '/');
				payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
				using (var json = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload))))
				{
					return json.RootElement.EnumerateObject().ToDictionary(x => x.Name, x => x.Value.ToString());
				}
			}
			catch (Exception ex)
			{
				throw new LicenseException("Invalid id token: " + ex.Message);
			}
		}

		private class DeviceSerialNumber : ISerialNumber
		{
			public DeviceSerialNumber(string serial)
			{
				Serial = serial;
			}

			public string Serial { get; }
		}

		private class BrimetoUser : IBrimetoUser
		{
			private readonly Dictionary<string, string> claims;
			private DateTime tokensSet;

			public BrimetoUser(Dictionary<string, string> claims)
			{
				this.claims = claims;
				TID = GetDetail("sub") ?? throw new LicenseException("Id token without subject");
				Name = GetDetail("name") ?? TID;
			}

			public string TID { get; }
			public string Name { get; }
			public string AccessToken { get; private set; }
			public string RefreshToken { get; private set; }

			public void SetTokens(string accessToken, string refreshToken)
			{
				AccessToken = accessToken;
				RefreshToken = refreshToken;
				tokensSet = DateTime.UtcNow;
			}

			public long TokenAgeMillisec()
			{
				return (long)(DateTime.UtcNow - tokensSet).TotalMilliseconds;
			}

			public string GetDetail(string claimUri)
			{
				return claims.TryGetValue(claimUri, out var value) ? value : null;
			}
		}
	}
}
