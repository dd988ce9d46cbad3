/*
 * Tracks whether the Catalyst service package needed by a Catalyst DA1 instrument is installed at
 * a required version, and starts its installation. Package queries and installation go through the
 * IOsSpecific dependency, and results are kept in one static PackageDetails shared by every
 * instance, with changes announced through PropertyChanged for binding. The constructor fills that
 * record on the UI thread, from a bundled APK when side-loading is allowed or from the fixed
 * minimum version otherwise, and UpdateInstallStatus refreshes it. DoInstall and DoInstallServices
 * start an install and poll until the record reports installed.
 */
using Android.Content;
using Android.Content.PM;
using Android.OS;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using TMM.Annotations;
using Xamarin.Forms;


namespace TMM
{
    public class InstallHelper : INotifyPropertyChanged
    {
        private const string TAG = "InstallHelper";
        private const bool ALLOW_SIDE_LOADING = false;
        private const string BB_PackageName = "com.brimeto.bluebottle";
        /// <summary>
        /// Required installed version when side-loading is off; compared with the installed
        /// package's numeric version, not with VersionStr.
        /// </summary>
        const long BB_MinimumVersion = 2048;

        public class PackageDetails
        {
            public FileInfo LocalAPK = null;
            public string PackageName = "";
            public long Version =0;
            public string VersionStr = "";
            public bool IsInstalled = false;
            /// <summary>
            /// Starts true; UpdateInstallStatus sets it from IsBBServiceRecent.
            /// </summary>
            public bool UpToDate = true;
        }

        /// <summary>
        /// Static, so it outlives instances and is shared; null until the constructor's queued work
        /// runs, or when no bundled APK was found.
        /// </summary>
        private static PackageDetails BBAPK;
        
        public InstallHelper()
        {
            // Queued on the main thread, so right after construction the properties may still see
            // a null record.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                if (AllowSideloading())
                {
                    LoadAssetFiles();
                }
                else
                {
                    PrepareMinimumVersions();
                }
                UpdateInstallStatus();
                LOG.I($"Catalyst Service min version {BB_MinimumVersion}");
            });
        }

        public static bool AllowSideloading()
        {
            return ALLOW_SIDE_LOADING;
        }

        public bool CatalystServiceIsOkay
        {
            get
            {
                // Also true when the selected instrument is not a Catalyst DA1, which is the only one
                // that needs the service.
                return (BBAPK != null && BBAPK.IsInstalled) ||
                    DependencyService.Get<Settings>().CurrentInstrumentType != InstrumentType.CatalystDA1;
            }
        }

        public bool CatalystServiceUpdatesAvailable
        {
            get
            {
                return BBAPK != null && !BBAPK.UpToDate;
            }
        }
        private void LoadAssetFiles()
        {
            // Loads only once: an existing record with a local APK is kept.
            if (BBAPK == null || BBAPK.LocalAPK == null)
            {
                string prefix = "CatalystService";
                string APKName = FindAssetFile(prefix);
                if (APKName != null)
                {
                    BBAPK = new PackageDetails();
                    BBAPK.LocalAPK = ExtractAPK(prefix, APKName);
                    BBAPK.PackageName = PackageName(BBAPK.LocalAPK);
                    // IsInstalled means the installed version is at least the bundled APK's
                    // version; VersionStr holds the installed version text, not the bundle's.
                    BBAPK.Version = APKVersion(BBAPK.LocalAPK);
                    BBAPK.VersionStr = PackageVersionStr(BBAPK.PackageName);
                    BBAPK.IsInstalled = PackageVersion(BBAPK.PackageName) >= BBAPK.Version;
                    OnPropertyChanged("CatalystServiceIsOkay");
                }
            }
        }

        private void PrepareMinimumVersions()
        {
            BBAPK = new PackageDetails();
            BBAPK.LocalAPK = null;
            BBAPK.PackageName = BB_PackageName;
            BBAPK.Version = BB_MinimumVersion;
            BBAPK.VersionStr = PackageVersionStr(BBAPK.PackageName);
            BBAPK.IsInstalled = PackageVersion(BBAPK.PackageName) >= BBAPK.Version;
            OnPropertyChanged("CatalystServiceIsOkay");
        }

        private long APKVersion(FileInfo apk)
        {
            return DependencyService.Get<IOsSpecific>().GetAPKVersion(apk);
        }

        private string PackageName(FileInfo apk)
        {
            return DependencyService.Get<IOsSpecific>().GetPackageName(apk);
        }

        private long PackageVersion(string packageName)

        {
            return DependencyService.Get<IOsSpecific>().GetPackageVersion(packageName);
        }

        public string PackageVersionStr(string packageName)
        {
            return DependencyService.Get<IOsSpecific>().GetPackageVersionStr(packageName);
        }

        private FileInfo ExtractAPK(string filePrefix, string APKName)
        {
            return DependencyService.Get<IOsSpecific>().ExtractAPK(filePrefix, APKName);
        }

        private string FindAssetFile(string prefix)
        {
            return DependencyService.Get<IOsSpecific>().FindAssetFile(prefix);
        }

        public bool UpdateInstallStatus()
        {
            bool updated = false;
            // With no record nothing is checked, but both property notifications still fire and
            // false is returned.
            if (BBAPK != null)
            {
                bool usesCatalyst = true;
                // If reading the instrument type throws, the check proceeds as for a Catalyst DA1.
                try
                {
                    // Without a Catalyst DA1 the service is not needed and its status is left as it
                    // was.
                    if (DependencyService.Get<Settings>().CurrentInstrumentType != InstrumentType.CatalystDA1)
                    {
                        usesCatalyst = false;
                    }
                }
                catch
                {

                }

                if (usesCatalyst)
                {
                    long bbVersion = PackageVersion(BBAPK.PackageName);
                    bool isInstalled = bbVersion >= BBAPK.Version;
                    // updated becomes true only when IsInstalled changes or a newer installed
                    // version is found.
                    if (BBAPK.IsInstalled != isInstalled)
                    {
                        BBAPK.IsInstalled = isInstalled;
                        updated = true;
                    }

                    BBAPK.UpToDate = true;
                    if (!IsBBServiceRecent())
                    {
                        BBAPK.UpToDate = false;
                        // A stale service clears UpToDate and the result so far; only a higher
                        // installed version below can set it again.
                        updated = false;
                    }

                    // The required version is raised to the installed one, so later checks compare
                    // against it.
                    if (bbVersion > BBAPK.Version)
                    {
                        BBAPK.Version = bbVersion;
                        BBAPK.VersionStr = PackageVersionStr(BBAPK.PackageName);
                        updated = true;
                    }
                }
            }
            OnPropertyChanged("CatalystServiceIsOkay");
            OnPropertyChanged("CatalystServiceUpdatesAvailable");
            return updated;
        }

        /// <summary>
        /// Requires BBAPK to be non-null; compares the installed version with the one returned by
        /// GetRecentBBService.
        /// </summary>
        public bool IsBBServiceRecent()
        {
            long bbVersion = PackageVersion(BBAPK.PackageName);

            int hardCodedversion = DependencyService.Get<IOsSpecific>().GetRecentBBService(BBAPK.PackageName);

            return bbVersion >= hardCodedversion;
        }

        public string BBServiceVersion()
        {
            return BBAPK ==  null ? null : BBAPK.VersionStr;
        }

        public void DoInstallServices(bool manual = false)
        {
            UpdateInstallStatus();

            // Installs when forced, or when the record says the package is missing.
            if ((manual || (BBAPK != null && !BBAPK.IsInstalled)))
            {
                LOG.D("InstallHelper> Installing BB Service");
                InstallPackage(BBAPK);

                System.Threading.Timer timer = null;
                // Polls every 2 s starting after 2 s; once the record is installed or gone the
                // timer is disposed, though that tick still runs UpdateInstallStatus. The variable
                // is assigned before the first tick, so the callback sees the timer.
                timer = new Timer((state) => {
                    if (BBAPK == null || BBAPK.IsInstalled)
                    {
                        timer?.Dispose();
                    }
                    UpdateInstallStatus();
                    }, null, 2000, 2000);
            }
        }

        private void InstallPackage(PackageDetails bbapk)
        {
            DependencyService.Get<IOsSpecific>().InstallPackage(bbapk);
        }

        public void DoInstall(bool manual = false)
        {
            // Forced installs always run; otherwise only when CatalystServiceIsOkay is false.
            if (manual || !CatalystServiceIsOkay)
            {
                DoInstallServices(manual);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
