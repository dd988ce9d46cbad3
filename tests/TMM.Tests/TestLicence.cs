using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimeto.Licensing;
using Brimeto.Licensing.V2;
using Xamarin.Forms;

namespace TMM.Tests
{
	/// <summary>
	/// A licence group that a test hands in under the app ids it names (the licence server never
	/// grants one): Catalyst licences with their accuracy and expiry, and the calling apps it knows.
	/// Dispose takes it back and makes the signed-in account forget the groups it read.
	/// </summary>
	sealed class TestLicence : ILicenseGroup, IDisposable
	{
		readonly string[] appIds;
		readonly List<Licence> licences = new List<Licence>();

		public TestLicence(params string[] appIds)
		{
			this.appIds = appIds;
		}

		public DateTime Expires { get; set; } = DateTime.UtcNow.AddDays(30);

		public List<string> KnownApps { get; } = new List<string>();

		// A licence with one feature, the Catalyst one unless named; data is its feature's JSON ("Accuracy", thresholds), or null for none.
		public TestLicence With(string sku, TimeSpan left, string data = "{\"Accuracy\":0.02}", string type = "SUBSCRIPTION", string feature = "Receiver.Catalyst")
		{
			licences.Add(new Licence { Feature = feature, Source = sku, ShortName = sku.Split('-').Last(), Type = type, Expires = DateTime.UtcNow + left, Data = data });
			return this;
		}

		public TestLicence HandIn()
		{
			foreach (var appId in appIds)
				LicensingFactory.TestLicenseGroups[appId] = this;
			return this;
		}

		public void Dispose()
		{
			foreach (var appId in appIds)
				LicensingFactory.TestLicenseGroups.Remove(appId);
			// The refused download is the account's own way to drop the groups it keeps.
			DependencyService.Get<ApplicationModel>().CurrentUserAccount.DownloadLicense(Constants.ApplicationId);
		}

		public string AppID => appIds.FirstOrDefault();
		public string UserTID => "";
		public DateTime Issued => DateTime.UtcNow;
		public bool HasExpired => Expires <= DateTime.UtcNow;
		public int DaysSinceLastFetched() => 0;
		public int DaysUntilExpired() => Days(Expires);
		public IEnumerable<ILicenseMessage> Messages => new ILicenseMessage[0];
		public IEnumerable<ILicenseInfo> Licenses => licences;
		public bool IsAppKnown(string packageName) => KnownApps.Contains(packageName);

		static int Days(DateTime expires) => Math.Max(0, (int)Math.Ceiling((expires - DateTime.UtcNow).TotalDays));

		class Licence : ILicenseInfo, ILicenseFeatureInfo
		{
			public string Data { get; set; }
			public string Source { get; set; }
			public string ProductId => Source;
			public string Name => "Catalyst " + ShortName;
			public string ShortName { get; set; }
			public bool HasExpired => Expires <= DateTime.UtcNow;
			public string UTCExpiryDateTime => Expires.ToString("s", CultureInfo.InvariantCulture);
			public DateTime Expires { get; set; }
			public string Type { get; set; }
			public int DaysUntilExpired() => Days(Expires);
			public string Feature { get; set; }
			public ILicenseFeatureInfo GetLicenseFeature(string featureName) => featureName == Feature && Data != null ? this : null;
			string ILicenseFeatureInfo.Name => Feature;
			public string GetDataField(string fieldName) => Newtonsoft.Json.Linq.JObject.Parse(Data).Value<string>(fieldName);
		}
	}
}
