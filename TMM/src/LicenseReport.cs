/*
 * Holds the user's license report as a JObject in Details. The constructor fills Details from an
 * encrypted per-user cache file. DownloadLicenseReport replaces it after an HTTP GET whose status
 * is from 200 up to but not including 299. Before the request, the download refreshes the user
 * token and sends it as a Bearer header together with a JSON device description, then writes the
 * parsed body back to the cache. Cache reads and writes take one static lock, and Entitlements
 * names the JSON keys used to read subscriptions from Details.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brimeto.Licensing.V2;
using TMM.Model.Data;
using Xamarin.Forms;

namespace TMM
{
    public class LicenseReport
    {
        /// <summary>
        /// Static, so every instance in the process serializes its reads and writes of the cache
        /// files on this one lock.
        /// </summary>
        static readonly object syncFileAccess = new object();

        /// <summary>
        /// Null when there is no cache, the cache cannot be read, or the last response body was not
        /// a JSON object.
        /// </summary>
        internal JObject Details { get; set; }

        public LicenseReport(IBrimetoUser user)
        {
            // The cache is read synchronously on construction, and a null user leaves Details
            // null.
            LoadLicenseReport(user);
        }

        // Used from APPModel
        // - On app cold start, default land on ScreenSelector
        // - On TIDchange / login
        // - test 14.1.8 "Login - Not connected to an instrument"
        // - test 18.4.5 "Back to top - No instrument"
        public async void DownloadLicenseReport(IBrimetoUser user)
        {
            try
            {
                // If the token refresh fails, the request is skipped and the existing Details and
                // cache are kept.
                if (!DependencyService.Get<ApplicationModel>().RefreshUserToken("YOUR_LICENSING_APP_ID", out var errorInfo))
                {
                    LOG.D($"DownloadLicenseReport - {errorInfo}");
                    return;
                }

                HttpClient client = new HttpClient();

                string uri = Constants.BrimetoGetLicenseReportUrl();

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(@"Bearer", user.AccessToken);
                client.DefaultRequestHeaders.Add("Device", GetDeviceHeader());

                var httpResponse = await client.GetAsync(uri);
                var httpCode = (int)httpResponse.StatusCode;

                // Any other status leaves Details and the cache file unchanged.
                if (httpCode >= 200 && httpCode < 299)
                {
                    // "as JObject" yields null for a body that is valid JSON but not an object,
                    // such as an array; Details then becomes null and SaveLicenseReport deletes
                    // the cache.
                    JObject licenses = JsonConvert.DeserializeObject(await httpResponse.Content.ReadAsStringAsync()) as JObject;

                    Details = licenses;
                    SaveLicenseReport(user);
                }
            }
            catch (Exception ex)
            {
                LOG.E("downloadLicenseReport", ex);
            }
        }

        private string GetDeviceHeader()
        {
            // Builds the Device header value as JSON text from the platform hardware info.
            var hardwareInfo = DependencyService.Get<IOsSpecific>().HardwareInfo;
            var info = new JObject();
            info.Add("platform", hardwareInfo.Platform);
            info.Add("vendor", hardwareInfo.Vendor);
            info.Add("model", hardwareInfo.Model);
            info.Add("variant", hardwareInfo.Variant);
            info.Add("serial", hardwareInfo.Serial);
            info.Add("osversion", hardwareInfo.OsVersion);
            return info.ToString();
        }



        #region Cached file handling

        /// <summary>
        /// A failed create is only logged; the next file access throws and is caught by
        /// LoadLicenseReport or SaveLicenseReport.
        /// </summary>
        private void EnsureDirectoryExists(string directoryName)
        {
            var directory = new DirectoryInfo(directoryName);

            if (!directory.Exists)
            {
                try
                {
                    directory.Create();
                }
                catch
                {
                    LOG.D($"Failed to create directory: {directoryName}");
                }
            }
        }

        private string LicenseReportFilePath(IBrimetoUser user)
        {
            string storagesubdir = "Brimeto/Reports/Licenses";
            string storageLocation = Path.Combine(DependencyService.Get<IOsSpecific>().StorageLocation, storagesubdir);

           EnsureDirectoryExists(storageLocation);

            // The TID is lower-cased, so TIDs differing only in case share one cache file.
            string filePathName = Path.Combine(storageLocation, $"Licenses_{user.TID.ToLowerInvariant()}");

            return filePathName;
        }

        private void LoadLicenseReport(IBrimetoUser user)
        {
            if (user == null)
            {
                return;
            }

            try
            {
                lock (syncFileAccess)
                {
                    // A missing file throws here and is caught below, leaving Details null.
                    string cachedata = File.ReadAllText(LicenseReportFilePath(user));
                    try
                    {
                        // The cached data is encrypted since v2
                        string decryptedCacheData = Crypto.Decrypt(cachedata);
                        // If decryption or parsing fails, the inner catch retries the raw text as
                        // plain JSON, and if that also fails the outer catch sets Details to null.
                        Details = JsonConvert.DeserializeObject(decryptedCacheData) as JObject;
                    }
                    catch
                    {
                        // fallback since v1 of caching, which was not encrypted
                        Details = JsonConvert.DeserializeObject(cachedata) as JObject;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.E(nameof(LoadLicenseReport), ex);

                Details = null;
            }
        }

        private void SaveLicenseReport(IBrimetoUser user)
        {
            if (user == null)
            {
                return;
            }

            try
            {
                lock (syncFileAccess)
                {
                    string filename = LicenseReportFilePath(user);

                    if (Details == null)
                    {
                        // Deleting the file when Details is null means a later LoadLicenseReport
                        // finds no report rather than an older one.
                        File.Delete(filename);
                    }
                    else
                    {
                        // Create a file to write to.
                        using (var writer = new StreamWriter(filename))
                        {
                            writer.Write(Crypto.Encrypt(Details.ToString()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.E(nameof(SaveLicenseReport), ex);
            }
        }

        #endregion Cached file handling

        #region License report response handling

        // JSON structure contained in— getlicensereport-v2.sample.json or response to a 
        // v2 get licenses request

        // Helper properties naming the keys of the Json structure.
        public static class Entitlements
        {
            /// <summary>
            /// Key of the array of entitlement objects; the other tags name fields read from each
            /// element.
            /// </summary>
            public static string ENTITLEMENTS_ARRAY_TAG => "subscriptions";
            public static string ENTITLEMENT_SKU_TAG => "sku";
            public static string ENTITLEMENT_NAME_TAG => "name";
            public static string ENTITLEMENT_UTC_EXPIRY_DATETIME_TAG => "utcExpiryDateTime";
        }

        #endregion License report response handling
    }
}
