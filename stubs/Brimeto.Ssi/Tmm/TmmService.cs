// Stand-in for the vendor GNSS SDK: the app's bound licensing service (its binder base) and the licence data it passes on.
using System;
using System.Collections.Generic;

namespace Brimeto.Tmm
{
	public abstract class ITMMServiceStub : Android.OS.Binder
	{
		public abstract string GetDeviceIdentifier();
		public abstract LicenseGroupParcelable GetLicenseGroup(string appId, string tid);
		public abstract string GetEncryptedLicense(string appId, string tid);
		public abstract string GetLastModified(string appId, string tid);
		public abstract LicenseFeatureInfoParcelable GetLicenseFeature(string appId, string tid, string licenseInfoSource, string name);
		public abstract string GetUserName(string appId, string tid);
		public abstract bool DownloadLicense(string appId, string tid);
		public abstract bool IsAppKnown(string appId, string tid, string packageName, string unused);
		public abstract string GetCorrectionSettings(string appId, string tid);
		public abstract int OpenGeoidFile(string appId, string tid, string filename);
		public abstract byte[] GetGeoidFileData(int fileId, int length, long offset);
		public abstract void CloseGeoidFile(int fileId);
		public abstract long GetGeoidFileSize(int fileId);
		public abstract byte[] GetGeoidFileChecksum(int fileId);
		public abstract void Ping();
	}

	public class LicenseGroupParcelable
	{
		private readonly List<LicenseInfoParcelable> licenses = new List<LicenseInfoParcelable>();

		public string AppID { get; set; }
		public string UserTID { get; set; }
		public DateTime Issued { get; set; }
		public bool HasExpired { get; set; }
		public int DaysSinceLastFetched { get; set; }
		public int DaysUntilExpired { get; set; }
		public DateTime Expires { get; set; }
		public IList<LicenseV2MessageParcelable> Messages { get; } = new List<LicenseV2MessageParcelable>();

		public IList<LicenseInfoParcelable> GetLicenses()
		{
			return licenses;
		}
	}

	public class LicenseV2MessageParcelable
	{
		public string Id { get; set; }
		public string Source { get; set; }
		public string Status { get; set; }
		public string Error { get; set; }
		public string Detail { get; set; }
	}

	public class LicenseInfoParcelable
	{
		public string Source { get; set; }
		public string ProductId { get; set; }
		public string Name { get; set; }
		public string ShortName { get; set; }
		public bool HasExpired { get; set; }
		public string UTCExpiryDateTime { get; set; }
		public DateTime Expires { get; set; }
		public string Type { get; set; }
		public int DaysUntilExpired { get; set; }
	}

	public class LicenseFeatureInfoParcelable
	{
		public string Name { get; set; }
		public string Data { get; set; }
	}
}
