/*
 * Wraps a licensing service for one signed-in user. It creates one shared licensing instance on
 * first use, points it at the server type chosen in settings, and logs the user in from a saved
 * TID or from supplied tokens. License questions are then answered from a per-account cache of
 * license groups keyed by app id. Most queries go through LicenseGroup, which fetches a group
 * once, caches it and hides expired groups unless asked not to, and DownloadLicense clears that
 * cache afterwards. Token refresh posts the stored refresh token to the token server and feeds the
 * parsed reply into the application's current account through SetTokens.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Plugin.Messaging;
using Brimeto.Licensing.V2;
using Xamarin.Forms;

namespace TMM
{
    public class Account
    {
        /// <summary>
        /// Shared by all instances and set only in UpdateLicensingSetup from the server type
        /// setting; SelectEndpoint reads it after calling Licensing() so first use has had a chance
        /// to set it.
        /// </summary>
        private static Endpoint _endpoint;
        /// <summary>
        /// Created lazily by Licensing() and reused by every instance afterwards; null until the
        /// first call.
        /// </summary>
        private static ILicensing _licensing;
        /// <summary>
        /// Last refresh was before this point?
        /// </summary>
        internal const long RefreshTimeLimit = 7200*1000; // 7200 seconds / 2 hours. older than this and we should refresh
        /// <summary>
        /// Static, so clearing it in one instance clears it for all. It starts true, so
        /// RefreshRecommended reports a refresh until the tokens constructor, SetTokens or a
        /// successful LicenseGroup lookup sets it false.
        /// </summary>
        private static bool _forceLoginRefresh = true;

        /// <summary>
        /// Uptime in milliseconds and tracking id of the last LicenseException that was logged;
        /// LicenseGroup uses both to throttle repeated identical error logs.
        /// </summary>
        private long lastLELog = 0;
        private string lastLELogId = null;
        /// <summary>
        /// Null means logged out; IsLoggedIn and the string getters all key off this field.
        /// </summary>
        private IBrimetoUser user;
        /// <summary>
        /// Kept separately because IDToken reads it from here rather than from the user object; it
        /// is returned only while user is non-null.
        /// </summary>
        private string userIDToken;

        /// <summary>
        /// Retrieves the last refresh time in local time.
        /// </summary>
        /// <returns> A nullable DateTime Object representing the time of the last refresh if there is one, otherwise null.</returns>
        public DateTime? RefreshTokenTimeStamp { get; private set; }

        /// <summary>
        /// Returns one of four values for the current licensing endpoint. Licensing() runs first so
        /// that on first use the endpoint is set from settings before the comparisons. Any endpoint
        /// other than the three named ones falls through to the production value.
        /// </summary>
        internal static string SelectEndpoint(string development, string staging, string preproduction, string production)
        {
            Licensing();
            if (_endpoint == Endpoint.Development)
            {
                return development;
            }
            if (_endpoint == Endpoint.Staging)
            {
                return staging;
            }
            if (_endpoint == Endpoint.PreProduction)
            {
                return preproduction;
            }

            return production;
        }

        /// <summary>
        /// Retrieves the refresh token or returns an empty string.
        /// </summary>
        /// <returns>The string representation of the refresh token or an empty string.</returns>
        public string RefreshToken
        {
            get
            {
                // An empty string rather than null when logged out; DoRefreshAccessToken treats
                // that as nothing to refresh.
                if (user != null)
                {
                    return user.RefreshToken;
                }
                return "";
            }
        }

        /// <summary>
        /// Retrieves the licensing information from the ILicensingInstance which is device specific (Incl. iOS).
        /// </summary>
        /// <returns>ILicensing The licensing information</returns>
        private static ILicensing Licensing()
        {
            // Only the first call creates and configures the instance; later calls return the
            // cached one, so a changed server type setting takes effect only through an explicit
            // UpdateLicensingSetup call.
            if (_licensing == null)
            {
                LOG.I("Create V2 LSI");
                // The instance comes from the platform-specific service, so each OS supplies its
                // own implementation.
                _licensing = DependencyService.Get<IOsSpecific>().LicensingInstance;
                LOG.I("LSI Version : " + Brimeto.Licensing.LicensingFactory.Version);

                UpdateLicensingSetup();
            }
            return _licensing;
        }

        /// <summary>
        /// Reapplies the device name and server type to an existing licensing instance and does
        /// nothing before Licensing() has created one. Server type strings are matched exactly, so
        /// any other value, including null or a different casing, selects production.
        /// </summary>
        public static void UpdateLicensingSetup()
        {
            if (_licensing != null)
            {
                _licensing.SetDeviceFriendlyName(DependencyService.Get<IOsSpecific>().DeviceName);

                switch (DependencyService.Get<Settings>().UsedServerType)
                {
                    case "PreProduction":
                        _endpoint = Endpoint.PreProduction;
                        LOG.I("Licensing Endpoint: PreProd");
                        break;

                    case "Staging":
                        _endpoint = Endpoint.Staging;
                        LOG.I("Licensing Endpoint: Staging");
                        break;

                    case "Development":
                        _endpoint = Endpoint.Development;
                        LOG.I("Licensing Endpoint: Development");
                        break;

                    default:
                        _endpoint = Endpoint.Production;
                        LOG.I("Licensing Endpoint: Production");
                        break;
                }
                // Pushed after the switch so the static field and the instance always agree on the
                // endpoint.
                _licensing.SelectEndpoint(_endpoint);
            }
        }

        /// <summary>
        /// Dictionary containing license groups for a select number of appIDs 
        /// </summary>
        private readonly Dictionary<string, ILicenseGroup> licenseGroupCache = new Dictionary<string, ILicenseGroup>();

        /// <summary>
        /// Restores the previously saved user by TID. A missing or empty TID, or any exception from
        /// the login, leaves the account logged out rather than failing construction.
        /// </summary>
        public Account()
        {
            try
            {
                var savedTID = DependencyService.Get<Settings>().CurrentUserTID;
                user = string.IsNullOrEmpty(savedTID) ? null : Licensing().Login(savedTID);
            }
            catch (Exception ex)
            {
                LOG.E("Login", ex);
                user = null;
            }
        }

        public Account(string accessToken, string refreshToken, string idToken)
        {
            // Cleared for every instance before the login is attempted, so it stays false even
            // when the login then fails.
            _forceLoginRefresh = false;
            try
            {
                if (!string.IsNullOrEmpty(accessToken))
                {
                    // Login user using access and refresh tokens
                    user = Licensing().Login(accessToken, refreshToken, idToken);
                    userIDToken = idToken;
                    // Recorded only after Login returns, so a failed token login leaves the
                    // timestamp null.
                    RefreshTokenTimeStamp = DateTime.Now;
                }
                else
                {
                    user = null;
                }
            }
            catch (Exception ex)
            {
                LOG.E("Login with tokens", ex);
                user = null;
            }
        }

        /// <summary>
        /// Downloads licenses for appID (Constants.ApplicationId when empty) and also for
        /// Constants.ApplicationId when appID differs. A download runs only when no unexpired group
        /// is available; when one already exists, a refresh runs after the report is fetched.
        /// Returns Cancelled when logged out or when a download throws. After the login check, the
        /// group cache is cleared, legacy files are synced, license info is logged and the
        /// instrument type cache is updated whatever the outcome.
        /// </summary>
        public ActivityResultCode DownloadLicense(string appID)
        {
            // NOTE: The server returns NULL license if the caller is appID=Pivot, produces message on Pivot status bar so TMM app cannot enable Pivot

            if (string.IsNullOrEmpty(appID))
            {
                appID = Constants.ApplicationId; //default to TMM appId
            }

            if (!IsLoggedIn())
            {
                LOG.I("Not logged in");
                return ActivityResultCode.Cancelled;
            }

            LOG.I("Download licenses for " + user.Name);

            var result = ActivityResultCode.OK;
            try
            {
                // Set when an unexpired group already exists for either id, which makes
                // DownloadRefresh run after the report is downloaded.
                bool token_test = false;

                //There is no license for the TMM app so first check to see if a license exists before attempting to download.
                if (LicenseGroup(appID, false) == null)
                {
                    LOG.I("Download app licenses for " + user.Name);
                    Licensing().DownloadLicense(user, appID);
                    LOG.I("Download app licenses for " + user.Name + " completed");
                }
                else
                {
                    token_test = true;
                }

                // Example: appID "X" checks X and then Constants.ApplicationId; when appID already
                // equals Constants.ApplicationId this block is skipped so the same id is not
                // checked twice.
                if (!appID.Equals(Constants.ApplicationId))
                {
                    //We must always download a TMM license in order to support paywall and to determine if a user is a super user to change a user demo level
                    if (LicenseGroup(Constants.ApplicationId, false) == null)
                    {
                        LOG.I("Download TMM licenses for " + user.Name);
                        Licensing().DownloadLicense(user, Constants.ApplicationId);
                        LOG.I("Download TMM licenses for " + user.Name + " completed");
                    }
                    else
                    {
                        token_test = true;
                    }
                }

                // Report or refresh failures are logged and set Details to null but leave the
                // result OK; only failures in the outer block turn it into Cancelled.
                LicenseReport report = new LicenseReport(user);
                try
                {
                    report.DownloadLicenseReport(user);
                    
                    if (token_test)
                    {
                        LOG.I("License refresh for " + user.Name);
                        Licensing().DownloadRefresh(user); // facilitate IT-038794: TMM fails to access license SKU
                        LOG.I("License refresh for " + user.Name + " completed");
                    }
                }
                catch (Exception ex)
                {
                    LOG.E("Download License Report", ex);
                    report.Details = null;
                }
            }
            catch (Exception ex)
            {
                LOG.E("DownloadLicenses ", ex);
                result = ActivityResultCode.Cancelled;
            }
            // Cleared after downloading so the next LicenseGroup call fetches from the licensing
            // instance instead of returning a group cached before the download.
            ClearLicenseGroupCache();
            DependencyService.Get<AppController>().SyncLegacyFiles();
            LogLicenseInfo(user, Constants.ApplicationId);
            // Not awaited: the method returns before the cache update finishes, and exceptions
            // from that task are not observed here.
            Task.Run(() => DependencyService.Get<Settings>().AvailableInstrumentTypesCache.Update());
            return result;
        }

        /// <summary>
        /// The subscription line is logged on every call; the user and per-license dump only when
        /// the LogLicenseInfo setting is on. Expired groups are included in the dump.
        /// </summary>
        private void LogLicenseInfo(IBrimetoUser brimetoUser, string appID)
        {
            LogCurrentSubscription(appID);
            if (!DependencyService.Get<Settings>().LogLicenseInfo)
            {
                return;
            }
            LOG.I($"Current user: {brimetoUser?.Name}, TID: {brimetoUser?.TID}, tokenAge: {brimetoUser?.TokenAgeMillisec()}");

            var licenseGroup = LicenseGroup(appID, true);
            if (licenseGroup == null)
            {
                LOG.I("License Group = empty");
                return;
            }

            LOG.I($"License Group Expires: {licenseGroup.Expires}, HasExpired: {licenseGroup.HasExpired}, Issued: {licenseGroup.Issued}, DaysSinceLastFetch: {licenseGroup.DaysSinceLastFetched()}, DaysUntilExpired: {licenseGroup.DaysUntilExpired()}");

            foreach (var license in licenseGroup.Licenses)
            {
                LOG.I($"License Name: {license.Name}, ShortName: {license.ShortName}, Expires: {license.Expires}, HasExpired: {license.HasExpired}, UTCExpiryDT: {license.UTCExpiryDateTime}, Type: {license.Type}, Source: {license.Source}, DaysUntilExpired: {license.DaysUntilExpired()}");
            }
        }

        /// <summary>
        /// Reads from the application's current account rather than this instance. Days remaining
        /// of 0 reports expired. Otherwise a NaN precision limit, which needs the license-based
        /// setting on and no unexpired group, reports no subscription; a missing group gives -1
        /// days and so reaches that check.
        /// </summary>
        private void LogCurrentSubscription(string appID)
        {
            var account = DependencyService.Get<ApplicationModel>().CurrentUserAccount;
            if (account.GetLicenseDaysRemaining(appID) == 0)
            {
                LOG.I("Current subscription is expired");
            }
            else if (double.IsNaN(account.GetPrecisionLimit(appID)))
            {
                LOG.I("Current subscription does not exist");
            }
            else
            {
                // A SKU equal to the fixed literal is reported as free; any other SKU, including
                // an empty one, is reported by short name and SKU.
                LOG.I(account.GetCatalystLicenseSKU(appID) == "CAT-AUTO-FREE"
                    ? "Current subscription is 'Free'"
                    : $"Current subscription is {account.GetCatalystLicenseShortName(appID)} ({account.GetCatalystLicenseSKU(appID)})");
            }
        }

        private void ClearLicenseGroupCache()
        {
            // Locked because LicenseGroup reads and fills the same dictionary, and some calls run
            // on background tasks such as the one started in GetPaygDetails.
            lock (licenseGroupCache)
            {
                licenseGroupCache.Clear();
            }
        }

        /// <summary>
        /// Returns the license group for appID, fetching and caching it on first request. It
        /// returns null when logged out, when appID is empty, when the instance has no group, when
        /// the group has expired and returnGroupEvenIfExpired is false, or when the fetch throws.
        /// Expired groups stay cached, so the flag only filters what is returned. Any non-null
        /// return clears the shared forced-refresh flag.
        /// </summary>
        private ILicenseGroup LicenseGroup(string appID, bool returnGroupEvenIfExpired)
        {
            if (!IsLoggedIn())
            {
                return null;
            }

            if (string.IsNullOrEmpty(appID))
            {
                return null;
            }

            try
            {
                ILicenseGroup licenseGroup;
                lock (licenseGroupCache)
                {

                    if (!licenseGroupCache.ContainsKey(appID))
                    {
                        LOG.I("Get License from LSI");
                        var group = Licensing().GetLicenseGroup(user, appID);
                        // A null group is not cached, so the next call asks the licensing instance
                        // again.
                        if (group is null)
                        {
                            return null;
                        }
                        licenseGroupCache.Add(appID, group);
                    }
                    licenseGroup = licenseGroupCache[appID];
                }
                if (!returnGroupEvenIfExpired)
                {
                    if (licenseGroup.HasExpired)
                    {
                        return null;
                    }
                }
                _forceLoginRefresh = false;
                return licenseGroup;
            }
            catch (Exception ex)
            {
                var le = ex as LicenseException;

                if (le != null)
                {
                    long now = Hardware.uptimeMillis(); // It would be nice if we logged each unique error but not if they occur constantly 
                    // Logs when more than 500 ms have passed since the last logged
                    // LicenseException or when the tracking id changes. Example: the same id at
                    // uptime 1000 and 1300 is logged once, but a different id at 1300 is logged
                    // again.
                    if (now - lastLELog > 500 || lastLELogId != le.LicenseError.TrackingId)
                    {
                        LOG.E("LicenseGroup - " + le.LicenseError.Message + " (" + le.LicenseError.TrackingId + ")");
                        lastLELog = now;
                        lastLELogId = le.LicenseError.TrackingId;
                    }
                }
                else
                {
                    LOG.E("LicenseGroup", ex);
                }
                return null;
            }
        }

        public bool IsLoggedIn()
        {
            return (user != null);
        }

        /// <summary>
        /// Checks to see if a login refresh is required or recommended.
        /// Refresh is required if the refresh token has expired, forced, or there is no refresh token
        /// Refresh is recommended when we are about to expire and the network is available
        /// </summary>
        /// <returns> true if a refresh is required or recommended and FALSE if a refresh is not recommended because there is no network.</returns>
        public bool RefreshRecommended(string appId)
        {
            // A logged-out account always gets true. For a logged-in user a refresh is recommended
            // when forced, when the token is older than RefreshTimeLimit, or when days remaining
            // is 0 or less, which includes -1 when no group is available. Offline, the user is
            // alerted, but the same value is still returned.
            if (IsLoggedIn())
            {
                LOG.I($"ForceLoginRefresh :{_forceLoginRefresh} UserToken Age:{user.TokenAgeMillisec()} msec, Remaining LSI Days: {GetLicenseDaysRemaining(appId)}");
                var recommended = _forceLoginRefresh || user.TokenAgeMillisec() > RefreshTimeLimit || GetLicenseDaysRemaining(appId) <= 0;
                if (recommended && !MissingNetworkConnectivityPage.HasNetworkConnectivity)
                {
                    DependencyService.Get<IMessage>().LongAlert("needToRefreshButIsOffline".Translate());
                }
                return recommended;
            }
            return true;
        }

        public int GetLicenseDaysRemaining(string appId)
        {
            // Expired groups are passed on too, so the shared calculation decides their count; -1
            // is reserved for no group at all.
            var group = LicenseGroup(appId, true);
            return group == null ? -1 : SharedBusinessLogic.DaysUntilExpired(group);
        }


        public DateTime GetLicenseExpiry(string appId)
        {
            var group = LicenseGroup(appId, true);
            // Falls back to the current UTC time when no group is available, so callers get an
            // expiry of now rather than a null.
            return @group == null ? DateTime.UtcNow : group.GetExpiry();
        }

        public LicenseReport LicenseDetails()
        {
            // Creates a new report object around the current user on each call, which is null when
            // logged out.
            return new LicenseReport(user);
        }

        public string AccountName
        {
            get
            {
                // An empty string when logged out, as with the other name and TID getters, so
                // callers need no null check.
                if (!IsLoggedIn()) return "";
                return user.Name;
            }
        }

        public string FirstnameLastname
        {
            get
            {
                if (!IsLoggedIn()) return "";
                // Joins the two claim values with a space and trims, so an empty first or last
                // name leaves no stray space.
                return (user.GetDetail("http://wso2.org/claims/firstname") + " " + user.GetDetail("http://wso2.org/claims/lastname")).Trim();
            }
        }

        public string AccountTID
        {
            get
            {
                if (!IsLoggedIn()) return "";
                return user.TID;
            }
        }

        /// <summary>
        /// Save the current TID for future use.
        /// </summary>
        public static void SaveCurrentUser()
        {
            // Persists the TID of the application's current account, not of this instance. An
            // empty string is stored when that account is logged out, so the parameterless
            // constructor then starts logged out.
            var applicationModel = DependencyService.Get<ApplicationModel>();
            var currentUserTID = "";
            if (applicationModel.CurrentUserAccount?.user != null)
            {
                currentUserTID = applicationModel.CurrentUserAccount.user.TID;
            }
            DependencyService.Get<Settings>().CurrentUserTID = currentUserTID;
        }

        /// <summary>
        /// Access token to be used the next time we access the licensing server.
        /// </summary>
        public string AccessToken => user == null ? "" : user.AccessToken;

        /// <summary>
        /// Identity token for the current user as supplied by the bootstrap server.
        /// </summary>
        public string IDToken => user == null ? "" : userIDToken;

        /// <summary>
        /// Save new credentials
        /// </summary>
        private void SetTokens(string accessToken, string refreshToken, string idToken)
        {
            // Clears the forced-refresh flag even when nobody is logged in. New tokens are applied
            // only to a logged-in user, and a null access token logs that user out instead.
            // StoreRefreshAccessTokenResponse calls this with the parsed token server reply.
            _forceLoginRefresh = false;
            if (user != null)
            {
                if(accessToken == null)
                {
                    user = null;
                }
                else
                {
                    userIDToken = idToken;
                    Licensing().SetUserTokens(user, accessToken, refreshToken);
                    
                    DependencyService.Get<AppController>().SyncLegacyFiles();
                }
            }
        }

        /// <summary>
        /// Simply logout if you want to prevent getting any more new licensing info.
        /// The user name and permissions will stay.
        /// </summary>
        private void Logout()
        {
            // Only persists the current TID; the user object and the server session are left as
            // they are.
            if (IsLoggedIn())
            {
                SaveCurrentUser();
            }
        }

        public void AttemptServerLogout() // Called when closing the app BY THE USER ONLY
        {
            // With no user here, only the saved TID is rewritten, taken from the application's
            // current account.
            if (user == null)
            {
                SaveCurrentUser();
                return;
            }

            try
            {
                // user is cleared only after the server logout succeeds, so a failure leaves the
                // account logged in and the saved TID unchanged. Only LicenseException failures
                // are shown to the user; others are dropped.
                Licensing().Logout(user, Constants.ApplicationId);
                user = null;
                DependencyService.Get<AppController>().SyncLegacyFiles();
                SaveCurrentUser(); // clear TID
            }
            catch (Exception ex)
            {
                if (ex is LicenseException)
                {
                    DependencyService.Get<IMessage>().ShortAlert("Failed to logout " + ex.Message);
                }
            }
        }

        public IBrimetoUser BrimetoUser => user;

        /// <summary>
        /// Joins the non-empty Detail values of the group's non-null messages with ", ". Example:
        /// details ["a", "", "b"] give "a, b". A missing group gives the translated failure text,
        /// and no usable details give an empty string. Expired groups are read too.
        /// </summary>
        internal string GetLicenseNotes(string appID)
        {
            var licenseGroup = LicenseGroup(appID, true);
            if (licenseGroup == null)
            {
                return "failedToGetLicenseFromServer".Translate();
            }
            var details = licenseGroup.Messages.Where(x => x != null).Select(x => x.Detail).ToArray();
            if (details.Length == 0)
            {
                return "";
            }
            details = details.Where(x => !string.IsNullOrEmpty(x)).ToArray();
            if (details.Length == 0)
            {
                return "";
            }
            if (details.Length == 1)
            {
                return details[0];
            }
            return details.Aggregate((a, b) => a + ", " + b);
        }

        public string GetCatalystLicenseSKU(string appID)
        {
            // Uses only unexpired groups, unlike GetLicenseNotes, so an expired license yields an
            // empty string; the name and short name getters below follow the same rule.
            var licenseGroup = LicenseGroup(appID, false);
            return licenseGroup == null ? "" : licenseGroup.GetCalalystLicenseSku();
        }

        private string GetCatalystLicenseName(string appID)
        {
            var licenseGroup = LicenseGroup(appID, false);
            return licenseGroup == null ? "" : licenseGroup.GetCalalystLicenseName();
        }

        public string GetCatalystLicenseShortName(string appID)
        {
            var licenseGroup = LicenseGroup(appID, false);
            return licenseGroup == null ? "" : licenseGroup.GetCalalystLicenseShortName();
        }

        public double GetPrecisionLimit(string appID)
        {
            // When the setting is off, the fixed 0.001 is returned without touching licenses. When
            // it is on, NaN signals no unexpired group, which LocationSharingEnabled and
            // LogCurrentSubscription read as no subscription.
            if (DependencyService.Get<Settings>().InstrumentUsesCatalystLicense)
            {
                var licenseGroup = LicenseGroup(appID, false);
                return licenseGroup == null ? double.NaN : licenseGroup.GetCatalystAccuracyLimit();
            }
            return 0.001;
        }

        public double GetBadPrecisionThreshold(string appID)
        {
            // Unlike GetPrecisionLimit, a missing or expired group gives NaN even when the fixed
            // value would otherwise be used; GetGoodPrecisionThreshold below checks in the same
            // order.
            var licenseGroup = LicenseGroup(appID, false);
            if (licenseGroup == null)
            {
                return double.NaN;
            }
            if (DependencyService.Get<Settings>().InstrumentUsesCatalystLicense)
            {
                return licenseGroup.GetCatalystBadAccuracyThreshold();
            }
            return 0.6;
        }

        public double GetGoodPrecisionThreshold(string appID)
        {
            var licenseGroup = LicenseGroup(appID, false);
            if (licenseGroup == null)
            {
                return double.NaN;
            }
            if (DependencyService.Get<Settings>().InstrumentUsesCatalystLicense)
            {
                return licenseGroup.GetCatalystGoodAccuracyThreshold();
            }
            return 0.05;
        }

        /// <summary>
        /// Are we providing location based > 1cm data?
        /// </summary>
        private bool LocationSharingEnabled()
        {
            // True whenever GetPrecisionLimit returns a number, which includes the fixed value
            // used when the license-based setting is off.
            return !double.IsNaN(GetPrecisionLimit(Constants.ApplicationId));
        }

        private bool ProcessIsDebuggable(string callingPackage)
        {
            return DependencyService.Get<IOsSpecific>().IsDebuggable(callingPackage);
        }

        private IEnumerable<string> ProcessSignatures(string callingPackage)
        {
            return DependencyService.Get<IOsSpecific>().GetProcessSignature(callingPackage);
        }
        /// <summary>
        /// Validate the caller of the AIDL interface.
        /// Assumes the caller has been matched against API key ok.
        /// </summary>
        /// <param name="appID">TMM appId</param>
        /// <param name="callingPackage">The other app's package id. NULL uid 0 is legacy in LGO whereby GRM sends no package ID.</param>
        public bool IsCallerValid(string appID, string callingPackage)
        {
            // Checks run in order: a debuggable caller passes, then an empty package id passes,
            // and only then is the package checked against the app's unexpired license group. No
            // group means the caller is rejected.
            if (ProcessIsDebuggable(callingPackage))
            {
                // Debugging support
                return true;
            }

            if (string.IsNullOrEmpty(callingPackage))
            {
                LOG.I("Null calling package ID");
                return true; //This is a legacy path that is still required by LGO (uid 0). If we fail it, LGO will report a NO GPS error.
            }

            var licenseGroup = LicenseGroup(appID, false);
            if (licenseGroup != null)
            {
                var arr = ProcessSignatures(callingPackage).ToArray();
                // Signatures are joined with "; " for logging only, and a single or empty list
                // gives that one value or null. The result depends only on the package id.
                var sig = arr.Length > 1 ? arr.Aggregate((a, b) => a + "; " + b) : arr.FirstOrDefault();
                if (DependencyService.Get<Settings>().LogLicenseInfo)
                {
                    LOG.I($"Checking AppId {appID} Package {callingPackage}, Signatures {sig}");
                }

                // Entitlement check
                var ok = licenseGroup.IsAppKnown(callingPackage);
                if (!ok)
                {
                    LOG.I($"Caller validation failed:{callingPackage}, {sig}");
                }

                return ok;
            }
            else
            {
                //Caller validation not in license yet
                return false;
            }
        }

        private static bool IsPrimaryUser()
        {
            return DependencyService.Get<IOsSpecific>().IsPrimaryUser();
        }

        /// <summary>
        /// Posts a refresh-token grant as form data and returns the body on a 2xx status. Transport
        /// and other exceptions are logged and give an empty string. A 4xx other than 408, 425 and
        /// 429 throws with the body, or with the status when the body is empty. Every other status,
        /// such as 408 or 500, gives an empty string.
        /// </summary>
        private static string GetRefreshAccessTokenResponse(string refreshToken)
        {
            int httpStatusCode;
            string content = string.Empty;
            System.Net.Http.HttpResponseMessage response = null;

            try
            {
                var tokenServerUrl = Constants.TokenServerUrl();
                var keyValues = new Dictionary<string, string>
                {
                    {"grant_type", "refresh_token"},
                    {"client_id", Constants.ApiKey()},
                    {"client_secret", Constants.ApiSecret()},
                    {"refresh_token", refreshToken},
                    { "tenantDomain", "brimeto.com"},
                };

                var client = new System.Net.Http.HttpClient();
                // Blocks on the async calls, so the calling thread waits for the whole round trip.
                response = client.PostAsync(tokenServerUrl, new System.Net.Http.FormUrlEncodedContent(keyValues)).Result;
                httpStatusCode = ((int) response.StatusCode);
                content = response.Content.ReadAsStringAsync().Result;
            }
            catch (System.Net.Http.HttpRequestException e)
            {
                LOG.E("Server Login refresh failed (2)", e);
                return "";
            }
            catch (Exception e)
            {
                LOG.E("Login Refresh", e);
                return "";
            }

            // A status between 400 and 499 is a major error
            // A 401 response to a refresh token often means the refresh token has expired.

            // A retry is recommended for the following response codes:
            // 408 - timeout
            // 425 - too early
            // 429 - too many attempts
            if (httpStatusCode >= 400 && httpStatusCode <= 499 && httpStatusCode != 408 && httpStatusCode != 425 && httpStatusCode != 429)
            {
                if (response.Headers.Contains("TPaaS-Request-Id"))
                {
                    // Header values are de-duplicated and joined with ";" for the single log
                    // entry.
                    string tpaasRequestId = response.Headers.GetValues("TPaaS-Request-Id").Distinct().Aggregate((a, b) => a + ";" + b);
                    LOG.E($"GetRefreshAccessTokenResponse failed to refresh token. TPAAS-Request-ID: {tpaasRequestId}");
                }
                else
                {
                    LOG.E($"GetRefreshAccessTokenResponse failed to refresh token. TPAAS-Request-ID missing!");
                }
                // DoRefreshAccessToken calls this outside its try block, so this exception reaches
                // that method's caller rather than turning into false.
                throw new Exception(!string.IsNullOrEmpty(content) ? content : $"HTTP Error {httpStatusCode}");
            }

            // A status between 200 and 299 is success
            if (httpStatusCode >= 200 && httpStatusCode <= 299)
            {
                return content;
            }

            // We should never get here!
            return "";
        }

        private static void StoreRefreshAccessTokenResponse(string response)
        {
            // Expects access_token, refresh_token and id_token members. A missing member makes the
            // indexer return null and the ToObject call throw, which DoRefreshAccessToken catches
            // and reports as false. The tokens go to the application's current account.
            var objJson = JObject.Parse(response);
            var accessToken = objJson["access_token"].ToObject<string>();
            var refreshToken = objJson["refresh_token"].ToObject<string>();
            var idToken = objJson["id_token"].ToObject<string>();

            DependencyService.Get<ApplicationModel>().CurrentUserAccount.SetTokens(accessToken, refreshToken, idToken);
        }

        /// <summary>
        /// Refresh the server access token.
        /// This involves a call to the token server. Careful.
        /// </summary>
        internal bool DoRefreshAccessToken()
        {
            // Reads the refresh token from the application's current account rather than this
            // instance; an empty token (logged out) returns false without a network call.
            var rTok = DependencyService.Get<ApplicationModel>().CurrentUserAccount.RefreshToken;

            if (string.IsNullOrEmpty(rTok))
            {
                return false;
            }

            string response = GetRefreshAccessTokenResponse(rTok);

            // Empty here means a transport failure or a status that was neither success nor
            // rejected outright, such as 429 or 503.
            if (string.IsNullOrEmpty(response))
            {
                return false;
            }

            try
            {
                StoreRefreshAccessTokenResponse(response);
                return true;
            }
            catch (Exception ex)
            {
                LOG.E("DoRefreshAccessToken", ex);
            }

            return false;
        }

        /// <summary>
        /// Put the selected Catalyst SKU on the server.
        /// </summary>
        /// <returns>HTTP status code for the request</returns>
        public System.Net.HttpStatusCode PostLevelRequest(string newSku)
        {
            // Sends {"CatalystSku": newSku} as JSON with the current access token as bearer and
            // returns the server's status as is. When the request throws, Continue is returned
            // while offline and NotAcceptable otherwise, so callers can tell the two apart by
            // status alone.
            try
            {
                var client = new System.Net.Http.HttpClient();
                string url = Constants.PutDemoSkuUrl();

                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", AccessToken);
                JObject json = new JObject();
                json.Add("CatalystSku", newSku);
                var putContent = new System.Net.Http.StringContent(json.ToString(), System.Text.Encoding.UTF8, "application/json");

                System.Net.Http.HttpResponseMessage response = client.PutAsync(url, putContent).Result;
                return response.StatusCode;
            }
            catch (Exception e)
            {
                if (!DependencyService.Get<IOsSpecific>().HasNetworkConnectivity)
                {
                    return System.Net.HttpStatusCode.Continue;
                }
                LOG.I("PostLevelRequest failed to set SKU. Response: " + e.Message);
                return System.Net.HttpStatusCode.NotAcceptable;
            }
        }

        public bool IsInstrumentSupported(string appId, InstrumentType instrumentType)
        {
            // NONE is always supported. Any other type must have its license name appear in the
            // Drivers field of the license carrying the device type feature, and expired groups
            // are considered.
            if (instrumentType == InstrumentType.NONE)
            {
                return true;
            }

            var licenseGroup = LicenseGroup(appId, true);
            // Expects at most one license with the device type feature; SingleOrDefault throws
            // when two or more have it, and that exception is not caught here.
            var driverLicense = licenseGroup?.Licenses?.Select(x => x.GetLicenseFeature("TPSDK.SSI.DeviceType")).SingleOrDefault(x => x != null);
            var driversText = driverLicense?.GetDataField("Drivers");

            // A plain substring test on the text; a null group, license or field anywhere along
            // the chain gives false.
            return driversText?.Contains(instrumentType.LicenseName()) ?? false;
        }

        public ILicenseInfo GetPaygDetails()
        {
            // Returns the single PREPAID license of the Constants.ApplicationId group while its
            // UTC expiry is still ahead. Once it has passed, a background download starts and null
            // is returned; a later call can then see the renewed license, because DownloadLicense
            // clears the group cache.
            var group = LicenseGroup(Constants.ApplicationId, true);
            var license = group?.Licenses?.SingleOrDefault(x => x.Type == "PREPAID"); // a multi-prepaid license
            if (license == null)
            {
                return null;
            }

            // Example: an expiry one second in the past gives -1 seconds and counts as expired,
            // and an expiry of exactly now counts as well. DateTime.Parse here uses the current
            // culture.
            if ((DateTime.Parse(license.UTCExpiryDateTime) - DateTime.UtcNow).TotalSeconds <= 0)
            {
                LOG.I("GetPaygDetails: Prepaid license expired.");
                Task.Run(() =>
                {
                    LOG.I("GetPaygDetails: Downloading license");
                    DownloadLicense(Constants.ApplicationId);
                });

                return null;
            }

            return license;
        }

        public void RefreshTokenLicenseNotes()
        {
            // no longer required
        }

        public int EvaluateSubscriptionType()
        {
            // Non-receiver devices, missing or expired groups, and groups whose receiver-feature
            // licenses have all expired give 100; All is true on an empty array, so a group with
            // no such license also gives 100. A running PaygVM session gives 5. Otherwise the
            // smallest Accuracy value picks the level.
            var isMaestro = DependencyService.Get<ApplicationModel>().GnssHelper.IsCatalystReceiver;
            if (!isMaestro)
            {
                // not Catalyst
                return 100;
            }

            var licenseGroup = LicenseGroup(Constants.ApplicationId, true);
            if (licenseGroup == null || licenseGroup.HasExpired)
            {
                // free
                return 100;
            }

            var allLicenses = licenseGroup.Licenses.Where(x => x.GetLicenseFeature("Receiver.Catalyst") != null).ToArray();
            if (allLicenses.All(x => x.HasExpired))
            {
                // free
                return 100;
            }

            if (DependencyService.Get<ApplicationModel>().PaygVM.IsPaygRunning)
            {
                return 5;
            }

            // Parsed with the invariant culture so "0.01" reads the same on every device; expired
            // licenses are included here. Example: values 0.5 and 0.05 give a minimum of 0.05,
            // which is below 0.11 but not below 0.011, so 3 is returned; a minimum of 1 or more
            // gives 1.
            var catalystCapabilities = allLicenses.Select(x => x.GetLicenseFeature("Receiver.Catalyst")).Select(x => double.Parse(x.GetDataField("Accuracy"), CultureInfo.InvariantCulture)).ToArray();
            if (catalystCapabilities.Any())
            {
                var accuracy = catalystCapabilities.Min();
                if (accuracy < 0.011)
                {
                    return 4;
                }
                if (accuracy < 0.11)
                {
                    return 3;
                }
                if (accuracy < 1)
                {
                    return 2;
                }
                return 1;
            }
            return 0;
        }
    }
}
