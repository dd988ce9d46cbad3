// Stand-in for Mono.Android: Android.Content.PM - the packages installed on the device, which a host may add to.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Host;

namespace Android.Content.PM
{
	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}

	[Flags]
	public enum PackageInfoFlags
	{
		Activities = 1,
		Signatures = 64,
		SigningCertificates = 134217728,
	}

	[Flags]
	public enum ApplicationInfoFlags
	{
		Debuggable = 2,
	}

	public class ApplicationInfo : Java.Lang.Object
	{
		public ApplicationInfoFlags Flags { get; set; }
		public string NativeLibraryDir { get; set; } = AppContext.BaseDirectory;
	}

	public class Signature : Java.Lang.Object
	{
		readonly byte[] bytes;

		public Signature(byte[] signature)
		{
			bytes = signature;
		}

		public byte[] ToByteArray() => (byte[])bytes.Clone();
	}

	public sealed class SigningInfo : Java.Lang.Object
	{
		readonly Signature[] signers;

		internal SigningInfo(Signature[] signers)
		{
			this.signers = signers;
		}

		public bool HasMultipleSigners => signers.Length > 1;

		public Signature[] GetApkContentsSigners() => signers;

		/// <summary>
		/// Returns the signers even when there are several, unlike Android, which gives null then.
		/// </summary>
		public Signature[] GetSigningCertificateHistory() => signers;
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public string VersionName { get; set; }
		public long LongVersionCode { get; set; }
		public int VersionCode => (int)LongVersionCode;
		public IList<Signature> Signatures { get; set; } = new List<Signature>();
		public SigningInfo SigningInfo => new SigningInfo(Signatures.ToArray());
		public ApplicationInfo ApplicationInfo { get; set; } = new ApplicationInfo();
	}

	public class PackageManager : Java.Lang.Object
	{
		public const string FeatureUsbHost = "android.hardware.usb.host";
		internal static readonly PackageManager Instance = new PackageManager();
		readonly Dictionary<string, PackageInfo> installed = new Dictionary<string, PackageInfo>();

		// The device's packages by name; the app's own package is there from the start.
		public IDictionary<string, PackageInfo> Installed
		{
			get
			{
				lock (Phone.Sync)
				{
					if (!installed.ContainsKey(Phone.PackageName))
						installed[Phone.PackageName] = new PackageInfo { PackageName = Phone.PackageName, VersionName = "1.0", LongVersionCode = 1 };
					return installed;
				}
			}
		}

		public HashSet<string> Features { get; } = new HashSet<string> { FeatureUsbHost };

		// "Install unknown apps", as the person allowed it for this app.
		public bool InstallsAllowed { get; set; }

		/// <summary>
		/// Flags are ignored, so Signatures and SigningInfo are always filled, unlike Android,
		/// which fills them only when Signatures or SigningCertificates is asked for.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			lock (Phone.Sync)
				return Installed.TryGetValue(packageName ?? "", out var info) ? info : throw new NameNotFoundException(packageName);
		}

		public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName, flags).ApplicationInfo;

		public bool CanRequestPackageInstalls() => InstallsAllowed;

		public bool HasSystemFeature(string name) => Features.Contains(name);

		// The stand-in reads no package archive, so it finds none, as Android does for a file it cannot parse.
		public virtual PackageInfo GetPackageArchiveInfo(string archiveFilePath, PackageInfoFlags flags) => null;

		public class NameNotFoundException : Java.Lang.Exception
		{
			public NameNotFoundException(string message) : base(message)
			{
			}
		}
	}
}
