/*
 * Internal contract gathering the platform services the shared code needs. These cover device and
 * app info, permissions, logging, Bluetooth and USB, and package inspection and installation. They
 * also cover firmware update, battery checks, date formatting, instrument support and licensing.
 * The assembly attribute registers OSSpecific_Android with the Xamarin.Forms DependencyService, so
 * shared code can resolve the Android implementation of these members through it. Several checks
 * come in paired forms, such as a boolean Bluetooth test and a task-returning variant that takes
 * an action.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Messaging;
using OBVIBEX;

[assembly: Xamarin.Forms.Dependency(typeof(TMM.OSSpecific_Android))]

namespace TMM
{
	interface IOsSpecific
	{
		TMM.Model.Data.IHardwareInfo HardwareInfo { get; }
		string DeviceName { get; }
		string AppVersion { get; }
		string OSVersion { get; }

		CatalystSupportResult IsCatalystDA1Supported();
		bool IsBBServiceRunning();

		/// <summary>
		/// Takes the connected antenna by ref, so the implementation can replace the caller's
		/// variable or set it to null.
		/// </summary>
		void CheckAndConnectDA1(ref CatalystDevice connectedAntenna);

		bool HasOTGSupport();

		string StorageLocation { get; }
		long UsedMemory { get; }

		void LogInfo(string tag, string message);

		void LogDebug(string tag, string message);

		void LogError(string tag, string message);

		void NotifyOldLogfile(FileInfo file);

		bool PermissionRequestRunning { get; }

		bool ShouldShowPermissionRationale { get; }

		bool HasCriticalPermissions { get; }

		bool HasNetworkConnectivity { get; }

		void RequestCriticalPermissions();

		bool IsDebuggable(string packageName);
		/// <summary>
		/// Returns a sequence, so one package can yield several signature strings.
		/// </summary>
		IEnumerable<string> GetProcessSignature(string packageName);
		bool IsPrimaryUser();

		Brimeto.Ssi.Connection.IConnectionParameter GetServiceConnectionParameter(Brimeto.Ssi.ISensor sensor);

		string GetAdvertisingDeviceId();

		void CheckBatteryLevel();

		bool InstallNonMarketAppsAllowed();
		long GetAPKVersion(FileInfo apk);
		string GetPackageName(FileInfo apk);
		long GetPackageVersion(string packageName);
		string GetPackageVersionStr(string packageName);
		FileInfo ExtractAPK(string filePrefix, string apkName);
		string FindAssetFile(string prefix);

		void InstallPackage(InstallHelper.PackageDetails details);

		void RegisterUSBChangeListener(Action action);

		bool CheckBluetoothIsEnabled(); // https://stackoverflow.com/questions/16273093/how-to-programmatically-check-bluetooth-is-on-or-off

		Task CheckBluetoothIsEnabledAndRun(Action doScan);

		Task<List<BluetoothDeviceInfo>> ScanBluetoothDevices();

		void OpenMockSystemSettings();

		/// <summary>
		/// Start Android App Install
		/// https://stackoverflow.com/questions/39230450/xamarin-android-programmatically-install-or-update-app
		/// </summary>
		void DoFirmwareUpdate();

		double GetAvailableFirmwareVersion();

		// https://stackoverflow.com/questions/9356258/determine-text-width-dynamically-in-android/13423803#13423803
		double CalculateWidth(string text, double fontSize);

		int GetRecentBBService(string packageName);

		bool IsBluetoothIsEnabled();

		void StartMockLocationKeepAliveService();

		void StopMockLocationKeepAliveService();

		string FormatAsDateString(DateTime date);

		string FormatAsDateTimeString(DateTime date);

		bool IsUIActive();

		bool ShouldShowBatteryOptimizationView();
		void OpenBatteryOptimizationSettings();

		void UpdateWhenUIIsActive(string key, Action action);

		List<InstrumentType> ListInstrumentsSupportedByHardware();

		InstrumentType DefaultInstrumentType { get; }

		string GeoidFileLink(string fileName);

		Brimeto.Licensing.V2.ILicensing LicensingInstance { get; }

		void GetCatalystServiceLogfile(Action<string> callback);

		void ShowExternalFile(string filename);

		void InitializeRgPlugin();
	}
}
