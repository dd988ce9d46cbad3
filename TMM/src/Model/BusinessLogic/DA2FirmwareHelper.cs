/*
 * Keeps a cached copy of the receiver firmware version file up to date and decides whether to show
 * the firmware-update notification. EvaluateFirmwareUpdate is throttled twice: at most once per
 * ten seconds while the connection state is unchanged, and a network download of the version file
 * only when the last check time stored in Settings is old enough. A new version file that differs
 * from the previous one deletes any cached firmware package and release notes. DownloadFirmware
 * and DownloadReleaseInfoFile fetch those again, and every download goes through DownloadFile.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TMM.Model.BusinessLogic
{
    internal static class DA2FirmwareHelper
    {
        private const string FirmwareURL = "https://firmware.vendor.example/rx/da2/";
        private const string FirmwareStgURL = "https://firmware.stg.vendor.example/rx/da2/";
        private const string FirmwareFile = "upgrade.tgz";
        private const string VersionFile = "version";
        private const string ReleaseInfoFile = "release.txt";

        /// <summary>
        /// Chooses the staging base when Settings holds exactly "Staging" (a case-sensitive
        /// comparison) and the production base otherwise, then appends the file name and passes the
        /// result through Constants.ServerUrl.
        /// </summary>
        public static string BuildURL(string filename)
        {
            if (DependencyService.Get<Settings>().UsedServerType == "Staging")
            {
                return Constants.ServerUrl(FirmwareStgURL + filename);
            }
            return Constants.ServerUrl(FirmwareURL + filename);
        }
        /// <summary>
        /// Time the last evaluation passed the ten-second throttle; MinValue lets the next call
        /// pass immediately.
        /// </summary>
        private static DateTime evaluateRunningStartTime = DateTime.MinValue;
        /// <summary>
        /// Stops overlapping runs of the async void method; finally clears it on every exit path,
        /// including early returns and exceptions.
        /// </summary>
        private static bool evaluationRunning;
        private const int EVALUATE_DELAY_SECONDS = 10;

        /// <summary>
        /// Because this is async void, callers can neither await it nor see its failures, so every
        /// exception is caught and logged here.
        /// </summary>
        public static async void EvaluateFirmwareUpdate(ApplicationModel applicationModel)
        {
            if (evaluationRunning)
            {
                return;
            }
            try
            {
                evaluationRunning = true;
                bool isCurrConnected = applicationModel.GnssHelper.Connected();
                // A change in connection state resets the throttle so the notification reacts at
                // once. For example, evaluated at t=0 while connected and then disconnected at
                // t=5: the reset lets the t=5 call run and hide the notification.
                if (previouslyWasConnected != isCurrConnected)
                {
                    evaluateRunningStartTime = DateTime.MinValue;
                }
                previouslyWasConnected = isCurrConnected;
                if ((DateTime.UtcNow - evaluateRunningStartTime).TotalSeconds < EVALUATE_DELAY_SECONDS)
                {
                    return;
                }
                // The throttle is stamped before the connection check, so a disconnected receiver
                // also waits ten seconds before its next evaluation unless the state changes.
                evaluateRunningStartTime = DateTime.UtcNow;
                if (!isCurrConnected)
                {
                    applicationModel.IsDA2FirmwareUpdateNotificationVisible = false;
                    return;
                }
                string firmwareDir = Path.Combine(DependencyService.Get<IOsSpecific>().StorageLocation, FirmwareFileLocation);
                string versionFilename = Path.Combine(firmwareDir, VersionFile);
                string releaseInfoFilename = Path.Combine(firmwareDir, ReleaseInfoFile);
                string firmwareFilename = Path.Combine(firmwareDir, FirmwareFile);
                Settings settings = DependencyService.Get<Settings>();
                // A missing folder means there is no cached version file; backdating the check
                // time beyond the evaluation period forces a download on this run.
                if (!Directory.Exists(firmwareDir))
                {
                    Directory.CreateDirectory(firmwareDir);
                    if (Directory.Exists(firmwareDir))
                    {
                        // set to earlier to force load firmware info file
                        settings.LastDA2FirmwareCheckTime = DateTime.UtcNow.Subtract(TimeSpan.FromDays(2));
                    }
                }

                DateTime lastCheckTime = settings.LastDA2FirmwareCheckTime;
                // Minimum time between network checks of the version file.
                TimeSpan evalPeriod = TimeSpan.FromHours(14);
                if ((DateTime.UtcNow.Year == 2021) && (DateTime.UtcNow.Month < 5))
                {
                    evalPeriod = TimeSpan.FromHours(1);
                }
                // Within the period, only the cached version file is re-evaluated, so the
                // notification stays shown while the receiver still differs.
                if ((DateTime.UtcNow - lastCheckTime) < evalPeriod)
                {
                    if (File.Exists(versionFilename))
                    {
                        // prevent to stop GUI indication
                        applicationModel.IsDA2FirmwareUpdateNotificationVisible = DifferentVersionAvailable(applicationModel);
                    }
                    return;
                }
                // From this point - perform check again only after 14 hours
                settings.LastDA2FirmwareCheckTime = DateTime.UtcNow;

                // The current version file is moved aside so a failed download can restore it and
                // a successful one can be compared with it.
                string oldVersionFilename = Path.ChangeExtension(versionFilename, ".old");
                if (File.Exists(oldVersionFilename))
                {
                    File.Delete(oldVersionFilename);
                }
                if (File.Exists(versionFilename))
                {
                    File.Move(versionFilename, oldVersionFilename);
                }

                LOG.I("Checking fw update version: " + BuildURL(VersionFile));
                // This progress callback always returns true, so this background check is never
                // cancelled.
                if (!await DownloadFile(BuildURL(VersionFile), versionFilename, (long l, long l1) =>
                {
                    return true;
                }))
                {
                    // The stored check time was already advanced, so after a failure the next
                    // network attempt waits another full period.
                    if (File.Exists(oldVersionFilename))
                    {
                        File.Move(oldVersionFilename, versionFilename);
                    }
                    return;
                }
                if (File.Exists(oldVersionFilename))
                {
                    // A changed version invalidates the cached firmware package and release notes,
                    // which belonged to the previous version.
                    if (File.ReadAllText(oldVersionFilename) != File.ReadAllText(versionFilename))
                    {
                        if (File.Exists(firmwareFilename))
                        {
                            File.Delete(firmwareFilename);
                        }
                        if (File.Exists(releaseInfoFilename))
                        {
                            File.Delete(releaseInfoFilename);
                        }
                    }
                    File.Delete(oldVersionFilename);
                }
                applicationModel.IsDA2FirmwareUpdateNotificationVisible = DifferentVersionAvailable(applicationModel);
                return;
            }
            catch (Exception ex)
            {
                LOG.E("EvaluateFirmwareUpdate", ex);
                return;
            }
            finally
            {
                evaluationRunning = false;
            }
        }

        /// <summary>
        /// True only when the receiver is connected and the cached version file names a version
        /// other than the receiver's.
        /// </summary>
        private static bool DifferentVersionAvailable(ApplicationModel applicationModel)
        {
            if (applicationModel.GnssHelper.Connected() == false)
            {
                return false;
            }
            // Normalizes the receiver string before comparing; for example, "6.20-0.1" becomes
            // "6.20.1".
            string receiverFirmwareVersion = applicationModel.GnssHelper.Firmware.Replace("-0.", ".");
            string fileFirmwareVersion = ReadFileFWVersion();
            if (String.IsNullOrEmpty(fileFirmwareVersion))
            {
                return false;
            }
            return fileFirmwareVersion != receiverFirmwareVersion;
        }

        /// <summary>
        /// Reads a line of the form FW_VERSION="x", cutting the prefix and trimming the quotes, so
        /// FW_VERSION="1.2" yields 1.2. Single throws unless exactly one line has that prefix. A
        /// missing file returns a translated placeholder text instead of a version.
        /// </summary>
        public static string ReadFileFWVersion()
        {
            string dir = Path.Combine(Path.Combine(DependencyService.Get<IOsSpecific>().StorageLocation, FirmwareFileLocation), VersionFile);
            if (File.Exists(dir) == false)
            {
                return "notAvailable".Translate();
            }
            string[] lines = File.ReadAllLines(dir);
            const string versionStr = "FW_VERSION=";
            var line = lines.Single(x => x.StartsWith(versionStr));
            return line.Substring(versionStr.Length).Trim('"');
        }

        /// <summary>
        /// Reports progress to the caller as the fraction current/max of the response's content
        /// length; a false return from the callback cancels the download.
        /// </summary>
        public static async Task<bool> DownloadReleaseInfoFile(Func<double, bool> progressCallback)
        {
            string storageDir = Path.Combine(DependencyService.Get<IOsSpecific>().StorageLocation, FirmwareFileLocation, ReleaseInfoFile);
            return (await DownloadFile(BuildURL(ReleaseInfoFile), storageDir, (current, max) =>
            {
                return progressCallback((double)current / (double)max);
            }));
        }

        public static async Task<bool> DownloadFirmware(Func<double, bool> progressCallback)
        {
            IOsSpecific service = DependencyService.Get<IOsSpecific>();
            ApplicationModel applicationModel = DependencyService.Get<ApplicationModel>();
            // The remote file name is built from the cached version and the receiver's secure
            // flag; for example, version 1.2 on a secure receiver gives secure-upgrade-1.2.tgz.
            // The package is always saved locally under the fixed name upgrade.tgz.
            string secure = applicationModel.GnssHelper.DA2IsSecure() ? "secure-" : "";
            string fwVersion = ReadFileFWVersion();
            string url = BuildURL(secure + Path.GetFileNameWithoutExtension(FirmwareFile) + $"-{fwVersion}.tgz");

            string saveFilename = Path.Combine(service.StorageLocation, FirmwareFileLocation, FirmwareFile);
            return (await DownloadFile(url, saveFilename, (current, max) =>
            {
                return progressCallback((double)current / (double)max);
            }));
        }

        /// <summary>
        /// Streams url into a .tmp sibling of saveFilename, then deletes the old file and moves the
        /// temporary one into place, so an interrupted download never leaves a partial file under
        /// the final name. progress receives the bytes read so far and ContentLength. A false
        /// return throws and is handled like any other error: the temp file is removed and false is
        /// returned.
        /// </summary>
        public static async Task<bool> DownloadFile(string url, string saveFilename, Func<long, long, bool> progress)
        {
            string tempFilename = Path.ChangeExtension(saveFilename, ".tmp");
            if (File.Exists(tempFilename))
            {
                File.Delete(tempFilename);
            }
            // This first call runs on the caller's thread; later calls come from the Task.Run
            // worker thread.
            progress(0, 1);
            return await Task.Run(() =>
            {
                try
                {
                    LOG.D($"Downloading file: {url}");
                    byte[] buffer = new byte[4096];
                    var request = HttpWebRequest.Create(url);
                    // GetResponse and Read block; running them inside Task.Run keeps them off the
                    // caller's thread.
                    var response = request.GetResponse();
                    var max = response.ContentLength;
                    var current = 0L;

                    using (var stream = response.GetResponseStream())
                    {
                        using (FileStream fileStream = System.IO.File.Create(tempFilename))
                        {
                            while (true)
                            {
                                int bytesRead = stream.Read(buffer, 0, buffer.Length);
                                if (bytesRead == 0)
                                {
                                    break;
                                }
                                fileStream.Write(buffer, 0, bytesRead);
                                current += bytesRead;
                                if (progress(current, max) == false)
                                {
                                    throw new Exception("Canceled by user");
                                }
                            }
                        }
                    }
                    if (File.Exists(saveFilename))
                    {
                        File.Delete(saveFilename);
                    }
                    if (File.Exists(tempFilename))
                    {
                        File.Move(tempFilename, saveFilename);
                    }
                    LOG.D($"Download completed");
                    return true;
                }
                catch (Exception e)
                {
                    LOG.E("Failed to download fw file", e);
                    if (File.Exists(tempFilename))
                    {
                        File.Delete(tempFilename);
                    }
                    return false;
                }
            });
        }

        /// <summary>
        /// Folder under the platform storage location that holds the version file, the release
        /// notes and the firmware package.
        /// </summary>
        public const string FirmwareFileLocation = "DA2Update";
        /// <summary>
        /// Connection state seen by the previous evaluation, compared against the current one to
        /// detect a change.
        /// </summary>
        private static bool previouslyWasConnected;

        /// <summary>
        /// Same path that DownloadFirmware writes to.
        /// </summary>
        public static string GetFirmwareFile()
        {
            return Path.Combine(DependencyService.Get<IOsSpecific>().StorageLocation, FirmwareFileLocation, FirmwareFile);
        }


        /// <summary>
        /// Same path that DownloadReleaseInfoFile writes to.
        /// </summary>
        public static string GetReleaseInfoFile()
        {
            return Path.Combine(DependencyService.Get<IOsSpecific>().StorageLocation, FirmwareFileLocation, ReleaseInfoFile);
        }
    }
}
