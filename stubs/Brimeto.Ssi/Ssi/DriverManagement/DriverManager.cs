// Stand-in for the vendor GNSS SDK: driver discovery and the driver licence check (Brimeto.Ssi.DriverManagement).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Brimeto.Ssi.DriverManagement
{
	public class NewDriverEventArgs : EventArgs
	{
		public NewDriverEventArgs(IDriver driver)
		{
			Driver = driver;
		}

		public IDriver Driver { get; }
	}

	/// <summary>
	/// Finds the [SensorDriver] class of a registered assembly and opens it with the licence the
	/// application holds for the driver's licence name; without one it raises LicenseException.
	/// </summary>
	public class DriverManager
	{
		class HeldLicense : IApplicationLicense
		{
			public string ApplicationId;
			public string LicenseName;
		}

		static readonly List<HeldLicense> heldLicenses = new List<HeldLicense>();

		readonly string applicationId;

		public DriverManager(LicensingMode licensingMode, string applicationId, Android.Content.Context context)
		{
			this.applicationId = applicationId;
		}

		public static string DriverLogFilePath { get; set; }

		public event EventHandler<NewDriverEventArgs> NewDriver;

		public event EventHandler<Exception> LicenseException;

		/// <summary>
		/// Hands in a licence for the drivers named <paramref name="licenseName"/>. Only tests call
		/// this: nothing in the SDK stand-in grants a licence by itself.
		/// </summary>
		public static void HandInLicense(string applicationId, string licenseName)
		{
			lock (heldLicenses)
			{
				heldLicenses.Add(new HeldLicense { ApplicationId = applicationId, LicenseName = licenseName });
			}
		}

		/// <summary>
		/// Takes back a licence a test handed in.
		/// </summary>
		public static void TakeBackLicense(string applicationId, string licenseName)
		{
			lock (heldLicenses)
			{
				heldLicenses.RemoveAll(l => l.ApplicationId == applicationId && l.LicenseName == licenseName);
			}
		}

		public void SetBrimetoUser(string tid)
		{
		}

		public void RegisterDriverAssembly(Assembly assembly)
		{
			foreach (var type in assembly.GetTypes())
			{
				var attribute = type.GetCustomAttribute<SensorDriverAttribute>();
				if (attribute == null)
				{
					continue;
				}

				var information = (IDriverInformation)Activator.CreateInstance(attribute.DriverInformationType, true);
				HeldLicense license;
				lock (heldLicenses)
				{
					license = heldLicenses.FirstOrDefault(l => l.ApplicationId == applicationId && l.LicenseName == information.LicenseName);
				}

				if (license == null)
				{
					LicenseException?.Invoke(this, new LicenseException("No licence held for driver " + information.LicenseName + "."));
					continue;
				}

				var driver = (IDriver)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
					null, new object[] { license }, null);
				NewDriver?.Invoke(this, new NewDriverEventArgs(driver));
			}
		}
	}
}
