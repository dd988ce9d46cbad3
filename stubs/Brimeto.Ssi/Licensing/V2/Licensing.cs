// Stand-in for the vendor GNSS SDK: the licensing service's interfaces and the user and licence data it hands out.
using System;
using System.Collections.Generic;

namespace Brimeto.Licensing.V2
{
	public enum Endpoint
	{
		Production,
		PreProduction,
		Staging,
		Development
	}

	public interface ISerialNumber
	{
		string Serial { get; }
	}

	public interface IBrimetoUser
	{
		string TID { get; }
		string Name { get; }
		string AccessToken { get; }
		string RefreshToken { get; }
		long TokenAgeMillisec();
		string GetDetail(string claimUri);
	}

	public interface ILicensing
	{
		ISerialNumber SerialNumber { get; }
		IBrimetoUser Login(string tid);
		IBrimetoUser Login(string accessToken, string refreshToken, string idToken);
		void Logout(IBrimetoUser user, string appId);
		void SetUserTokens(IBrimetoUser user, string accessToken, string refreshToken);
		void SetDeviceFriendlyName(string name);
		void SelectEndpoint(Endpoint endpoint);
		void DownloadRefresh(IBrimetoUser user);
		ILicenseGroup GetLicenseGroup(IBrimetoUser user, string appId);
		string GetJWE(IBrimetoUser user, string appId);
		long GetLastModified(IBrimetoUser user, string appId);
		void DownloadLicense(IBrimetoUser user, string appId);
		bool IsAppKnown(string packageName);
	}

	public interface ILicenseMessage
	{
		string Id { get; }
		string Source { get; }
		string Status { get; }
		string Error { get; }
		string Detail { get; }
	}

	public interface ILicenseGroup
	{
		string AppID { get; }
		string UserTID { get; }
		DateTime Issued { get; }
		DateTime Expires { get; }
		bool HasExpired { get; }
		int DaysSinceLastFetched();
		int DaysUntilExpired();
		IEnumerable<ILicenseMessage> Messages { get; }
		IEnumerable<ILicenseInfo> Licenses { get; }
		bool IsAppKnown(string packageName);
	}

	public interface ILicenseInfo
	{
		string Source { get; }
		string ProductId { get; }
		string Name { get; }
		string ShortName { get; }
		bool HasExpired { get; }
		string UTCExpiryDateTime { get; }
		DateTime Expires { get; }
		string Type { get; }
		int DaysUntilExpired();
		ILicenseFeatureInfo GetLicenseFeature(string featureName);
	}

	public interface ILicenseFeatureInfo
	{
		string Name { get; }
		string Data { get; }
		string GetDataField(string fieldName);
	}

	public interface IApplicationLicenseV2 : Brimeto.Ssi.IApplicationLicense
	{
		string ApplicationId { get; }
		event EventHandler LicenseFileChangedNotification;
		ILicenseGroup GetLicenseGroup(string applicationId);
	}
}
