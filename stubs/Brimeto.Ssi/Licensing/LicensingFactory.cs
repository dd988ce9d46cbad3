// Stand-in for the vendor GNSS SDK: the factory of the licensing service; no licence is granted here.
using System.Collections.Generic;
using Android.Content;
using Brimeto.Licensing.V2;

namespace Brimeto.Licensing
{
	public static class LicensingFactory
	{
		public static string Version => typeof(LicensingFactory).Assembly.GetName().Version.ToString();

		/// <summary>For tests only: the licence groups a test hands in, by app id. Nothing else fills it.</summary>
		public static readonly Dictionary<string, ILicenseGroup> TestLicenseGroups = new Dictionary<string, ILicenseGroup>();

		public static ILicensing CreateV2Licensing(Context context)
		{
			return new LocalLicensing();
		}
	}
}
