/*
 * Holds service endpoints, API credentials and a redirect address for four deployment tiers, with
 * getters that hand each group of four to Account.SelectEndpoint, which returns one of them. Every
 * getter except RedirectUrl, ApiKey and ApiSecret then passes the chosen URL through ServerUrl, so
 * an environment variable can move all HTTP endpoints to another host without editing these
 * tables. The constants form parallel blocks with the same base name and a _DEV, _STG, _PRE or no
 * suffix, and each getter passes them in that development, staging, pre-production, production
 * order.
 */
using System;

namespace TMM
{

    static class Constants
    {
        /// <summary>
        /// The application id and the three legal and policy links are not tier-specific and are
        /// not passed through ServerUrl here.
        /// </summary>
        internal const string ApplicationId = "<application-id>";
        internal const string EULA_URL = "https://geospatial.example/legal/catalyst-eula";
        internal const string THIRDPARTYTERMS_URL = "https://geospatial.example/legal/catalyst-third-party-terms";
        internal const string PRIVACY_POLICY_URL = "https://www.example/privacy";

        /// <summary>
        /// Development tier: its identity URLs are the same as staging's, while its licensing and
        /// usage paths carry a -dev suffix on the API name.
        /// </summary>
        const string TOKEN_SERVER_URL_DEV = "https://identity-stg.example/token";
        const string AUTHORIZATION_SERVER_URL_DEV = "https://identity-stg.example/i/oauth2/authorize";
        const string AUTHORIZATION_SERVER_URL_DEV_TID = "https://identity-stg.example/i/oauth2";
        const string BRIMETO_GET_LICENSE_REPORT_URL_DEV = "https://api-stg.example/t/tenant/catalyst-licensing-dev/1.0/subscriptions";
        const string CATALYST_COUNTER_URL_DEV = "https://api-stg.example/t/tenant/catalyst-usage-dev/1.0/sessions";
        const string PUT_DEMO_SKU_URL_DEV = "https://api-stg.example/t/tenant/catalyst-licensing-dev/1.0/preferences";
        const string GET_LIST_CLAIM_URL_DEV = "https://api-stg.example/t/tenant/catalyst-licensing-dev/1.0/catalyst-payg-pools";
        const string GET_MAKE_CLAIM_URL_DEV = "https://api-stg.example/t/tenant/catalyst-licensing-dev/1.0/catalyst-payg-pools/{poolId}/consume";
        const string API_KEY_DEV = "<staging-api-key>";
        const string API_SECRET_DEV = "<staging-api-secret>";
        const string REDIRECT_URI_DEV = "https://catalyst.example/loginsuccess.html";

        /// <summary>
        /// Staging tier: same hosts as development but the unsuffixed API names; the redirect
        /// address is the same in all four tiers.
        /// </summary>
        const string TOKEN_SERVER_URL_STG = "https://identity-stg.example/token";
        const string AUTHORIZATION_SERVER_URL_STG = "https://identity-stg.example/i/oauth2/authorize";
        const string AUTHORIZATION_SERVER_URL_STG_TID = "https://identity-stg.example/i/oauth2";
        const string BRIMETO_GET_LICENSE_REPORT_URL_STG = "https://api-stg.example/t/tenant/catalyst-licensing/1.0/subscriptions";
        const string CATALYST_COUNTER_URL_STG = "https://api-stg.example/t/tenant/catalyst-usage/1.0/sessions";
        const string PUT_DEMO_SKU_URL_STG = "https://api-stg.example/t/tenant/catalyst-licensing/1.0/preferences";
        const string GET_LIST_CLAIM_URL_STG = "https://api-stg.example/t/tenant/catalyst-licensing/1.0/catalyst-payg-pools";
        const string GET_MAKE_CLAIM_URL_STG = "https://api-stg.example/t/tenant/catalyst-licensing/1.0/catalyst-payg-pools/{poolId}/consume";
        const string API_KEY_STG = "<staging-api-key>";
        const string API_SECRET_STG = "<staging-api-secret>";
        const string REDIRECT_URI_STG = "https://catalyst.example/loginsuccess.html";

        // for production
        const string TOKEN_SERVER_URL = "https://identity.example/token";
        /// <summary>
        /// The _TID authorization form stops at the oauth2 base without the /authorize segment and
        /// is returned only by AuthorizationServerUrl(true).
        /// </summary>
        const string AUTHORIZATION_SERVER_URL = "https://identity.example/i/oauth2/authorize";
        const string AUTHORIZATION_SERVER_URL_TID = "https://identity.example/i/oauth2";
        const string BRIMETO_GET_LICENSE_REPORT_URL = "https://api.example/t/tenant/catalyst-licensing/1.0/subscriptions";
        const string CATALYST_COUNTER_URL = "https://api.example/t/tenant/catalyst-usage/1.0/sessions";
        const string PUT_DEMO_SKU_URL = "https://api.example/t/tenant/catalyst-licensing/1.0/preferences";
        const string GET_LIST_CLAIM_URL = "https://api.example/t/tenant/catalyst-licensing/1.0/catalyst-payg-pools";
        const string GET_MAKE_CLAIM_URL = "https://api.example/t/tenant/catalyst-licensing/1.0/catalyst-payg-pools/{poolId}/consume";
        const string API_KEY = "<production-api-key>";
        const string API_SECRET = "<production-api-secret>";
        const string REDIRECT_URI = "https://catalyst.example/loginsuccess.html";

        // for pre-production
        const string TOKEN_SERVER_URL_PRE = "https://identity.example/token";
        /// <summary>
        /// Pre-production shares production's identity URLs and key and secret values but points
        /// licensing and usage at -pre API names.
        /// </summary>
        const string AUTHORIZATION_SERVER_URL_PRE = "https://identity.example/i/oauth2/authorize";
        const string AUTHORIZATION_SERVER_URL_PRE_TID = "https://identity.example/i/oauth2";
        const string BRIMETO_GET_LICENSE_REPORT_URL_PRE = "https://api.example/t/tenant/catalyst-licensing-pre/1.0/subscriptions";
        const string CATALYST_COUNTER_URL_PRE = "https://api.example/t/tenant/catalyst-usage-pre/1.0/sessions";
        const string PUT_DEMO_SKU_URL_PRE = "https://api.example/t/tenant/catalyst-licensing-pre/1.0/preferences";
        const string GET_LIST_CLAIM_URL_PRE = "https://api.example/t/tenant/catalyst-licensing-pre/1.0/catalyst-payg-pools";
        const string GET_MAKE_CLAIM_URL_PRE = "https://api.example/t/tenant/catalyst-licensing-pre/1.0/catalyst-payg-pools/{poolId}/consume";
        const string API_KEY_PRE = "<production-api-key>";
        const string API_SECRET_PRE = "<production-api-secret>";
        const string REDIRECT_URI_PRE = "https://catalyst.example/loginsuccess.html";

        // When TMM_SERVER_URL is set (e.g. http://127.0.0.1:8085), a server URL goes to that base instead, keeping its path.
        internal static string ServerUrl(string url)
        {
            // The variable is read on every call, so a change at runtime affects all later
            // lookups.
            var server = Environment.GetEnvironmentVariable("TMM_SERVER_URL");
            return string.IsNullOrEmpty(server) ? url : server.TrimEnd('/') + url.Substring(url.IndexOf('/', url.IndexOf("//") + 2));
        }

        // getters
        public static string RedirectUrl()
        {        
            // The redirect address is not passed through ServerUrl, so TMM_SERVER_URL leaves it
            // unchanged.
            return Account.SelectEndpoint(REDIRECT_URI_DEV, REDIRECT_URI_STG, REDIRECT_URI_PRE, REDIRECT_URI);
        }
        /// <summary>
        /// The key and secret are picked per tier like the URLs but are never rewritten by
        /// ServerUrl.
        /// </summary>
        public static string ApiKey()
        {
            return Account.SelectEndpoint(API_KEY_DEV, API_KEY_STG, API_KEY_PRE, API_KEY);
        }

        public static string ApiSecret()
        {
            return Account.SelectEndpoint(API_SECRET_DEV, API_SECRET_STG, API_SECRET_PRE, API_SECRET);
        }

        public static string TokenServerUrl()
        {
            return ServerUrl(Account.SelectEndpoint(TOKEN_SERVER_URL_DEV, TOKEN_SERVER_URL_STG, TOKEN_SERVER_URL_PRE, TOKEN_SERVER_URL));
        }

        public static string AuthorizationServerUrl(bool brimetoIdentity=false)
        {
            // True returns the oauth2 base without /authorize; the default false returns the full
            // authorize endpoint, and both go through ServerUrl.
            if (brimetoIdentity)
            {
                return ServerUrl(Account.SelectEndpoint(AUTHORIZATION_SERVER_URL_DEV_TID, AUTHORIZATION_SERVER_URL_STG_TID, AUTHORIZATION_SERVER_URL_PRE_TID, AUTHORIZATION_SERVER_URL_TID));
            }
            return ServerUrl(Account.SelectEndpoint(AUTHORIZATION_SERVER_URL_DEV, AUTHORIZATION_SERVER_URL_STG, AUTHORIZATION_SERVER_URL_PRE, AUTHORIZATION_SERVER_URL));
        }

        public static string BrimetoGetLicenseReportUrl()
        {
            return ServerUrl(Account.SelectEndpoint(BRIMETO_GET_LICENSE_REPORT_URL_DEV, BRIMETO_GET_LICENSE_REPORT_URL_STG, BRIMETO_GET_LICENSE_REPORT_URL_PRE, BRIMETO_GET_LICENSE_REPORT_URL));
        }

        public static string CatalystCounterUrl()
        {
            return ServerUrl(Account.SelectEndpoint(CATALYST_COUNTER_URL_DEV, CATALYST_COUNTER_URL_STG, CATALYST_COUNTER_URL_PRE, CATALYST_COUNTER_URL));
        }

        public static string PutDemoSkuUrl()
        {
            return ServerUrl(Account.SelectEndpoint(PUT_DEMO_SKU_URL_DEV, PUT_DEMO_SKU_URL_STG, PUT_DEMO_SKU_URL_PRE, PUT_DEMO_SKU_URL));
        }

        public static string GetListPaygClaimsUrl()
        {
            return ServerUrl(Account.SelectEndpoint(GET_LIST_CLAIM_URL_DEV, GET_LIST_CLAIM_URL_STG, GET_LIST_CLAIM_URL_PRE, GET_LIST_CLAIM_URL));
        }

        /// <summary>
        /// The result keeps the literal {poolId} token, which this class never fills in, so
        /// substitution has to happen in the caller.
        /// </summary>
        public static string GetMakeClaimUrl()
        {
            return ServerUrl(Account.SelectEndpoint(GET_MAKE_CLAIM_URL_DEV, GET_MAKE_CLAIM_URL_STG, GET_MAKE_CLAIM_URL_PRE, GET_MAKE_CLAIM_URL));
        }
    }
}
