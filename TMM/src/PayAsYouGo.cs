/*
 * Lists and claims pay-as-you-go usage pools from a web service for the signed-in account. Each
 * request first refreshes the user token through ApplicationModel, then sends the bearer token and
 * a JSON Device header describing the hardware. StartPayg is the entry for claiming: it runs
 * ClaimHour on a worker task, downloads the license afterwards, and turns failures into short
 * alerts. AvailablePaygClaims wraps the listing call with retries. The HTTP calls block their
 * calling thread on .Result.
 */
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using TMM.Model.Data;
using Xamarin.Forms;

namespace TMM
{
    static class PayAsYouGo
    {
        /// <summary>
        /// Client id passed to every token refresh and to the license download.
        /// </summary>
        private const string OAuthClientId = "YOUR_OAUTH_CLIENT_ID";

        public static List<PaygClaim> AvailablePaygClaims(int numRetries = 3)
        {
            var claims = new List<PaygClaim>();
            // At least one attempt is made; numRetries 3 gives up to three, ending early on the
            // first non-empty result. Exceptions and empty lists both count as failed attempts,
            // and after the last one an empty list is returned.
            do
            {
                try
                {
                    claims = GetAvailablePaygClaims();
                    if (claims.Any())
                    {
                        break;
                    }
                }
                catch
                {
                }
            }
            while (--numRetries > 0);

            if (claims.Any())
            {
                LOG.I("Available PaygClaims");
                foreach (var claim in claims)
                {
                    LOG.I($"Claim :{claim}");
                }
            }
            return claims;
        }

        private static List<PaygClaim> GetAvailablePaygClaims()
        {
            var applicationModel = DependencyService.Get<ApplicationModel>();

            // A failed token refresh returns an empty list rather than throwing, which the caller
            // treats as a failed attempt.
            if (!applicationModel.RefreshUserToken(OAuthClientId, out string err))
            {
                LOG.D("GetAvailablePaygClaims - " + err);
                return new List<PaygClaim>();
            }

            var httpClient = new HttpClient();

            var url = Constants.GetListPaygClaimsUrl();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", applicationModel.CurrentUserAccount.AccessToken);
            httpClient.DefaultRequestHeaders.Add("Device", GetDeviceHeader());
            
            // Blocking wait; transport failures surface as AggregateException.
            var httpResponseMessage = httpClient.GetAsync(url).Result;
            var statusCode = (int)httpResponseMessage.StatusCode;

            // A 404 means the account has no claims.
            if (statusCode == 404)
            {
                // not found -> no claims
                return new List<PaygClaim>();
            }

            string responseStr = httpResponseMessage.Content.ReadAsStringAsync().Result;
            if (statusCode == 200)
            {
                // A 200 body is a JSON array; each element is passed to PaygClaim.Parse.
                return JArray.Parse(responseStr)
                    .Children()
                    .Select(PaygClaim.Parse)
                    .ToList();
            }
            
            LOG.E("GetAvailablePaygClaims failed to retrieve claims. Response: " + responseStr);
            if (httpResponseMessage.Headers.Contains("TPaaS-Request-Id"))
            {
                // The header may repeat; its distinct values are joined with ";".
                string requestId = httpResponseMessage.Headers.GetValues("TPaaS-Request-Id").Distinct().Aggregate((a, b) => a + ";" + b);
                LOG.E("GetAvailablePaygClaims failed to retrieve claims. TPAAS-Request-ID: " + requestId);
            }
            else
            {
                LOG.E($"GetAvailablePaygClaims failed to retrieve claims. TPAAS-Request-ID missing!");
            }

            // Error text comes from fault.message and fault.description, or from a top-level
            // message when there is no fault object; a body that is not a JSON object makes
            // JObject.Parse throw instead.
            var responseData = JObject.Parse(responseStr);
            var fault = responseData.GetValue("fault");
            var message = fault?.Value<string>("message") ?? responseData.Value<string>("message");
            var description = fault?.Value<string>("description") ?? "";
            throw new Exception($"{message} - {description}");
        }

        /// <summary>
        /// Serialized without indentation so the whole object fits on one header line.
        /// </summary>
        private static string GetDeviceHeader()
        {
            var hardwareInfo = DependencyService.Get<IOsSpecific>().HardwareInfo;
            var deviceHeaderJson = new JObject();
            deviceHeaderJson.Add("Serial", hardwareInfo.Serial);
            deviceHeaderJson.Add("Vendor", hardwareInfo.Vendor);
            deviceHeaderJson.Add("Platform", hardwareInfo.Platform);
            deviceHeaderJson.Add("Model", hardwareInfo.Model);
            deviceHeaderJson.Add("Variant", hardwareInfo.Variant);
            deviceHeaderJson.Add("OsVersion", hardwareInfo.OsVersion);
            return deviceHeaderJson.ToString(Formatting.None);
        }

        private static void ClaimHour(PaygClaim claim, string reference)
        {
            try
            {
                var applicationModel = DependencyService.Get<ApplicationModel>();

                // On refresh failure the user is alerted and the request still goes ahead with the
                // current access token.
                if (!applicationModel.RefreshUserToken(OAuthClientId, out string err))
                {
                    LOG.D("GetAvailablePaygClaims - " + err);
                    DependencyService.Get<IMessage>().LongAlert("paygFailed".Translate());
                }

                var httpClient = new HttpClient();

                // The pool id placeholder in the URL template is replaced with the claim's id.
                var url = Constants.GetMakeClaimUrl().Replace("{poolId}", claim.Id.ToString());
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer",
                    applicationModel.CurrentUserAccount.AccessToken);
                httpClient.DefaultRequestHeaders.Add("Device", GetDeviceHeader());

                var durationMinutes = DependencyService.Get<ApplicationModel>().Settings.OnDemandClaimDuration;
                var content = new StringContent(claim.ToMakeClaimString(durationMinutes, reference), Encoding.UTF8, "application/json");

                var httpResponseMessage = httpClient.PostAsync(url, content).Result;
                var statusCode = (int) httpResponseMessage.StatusCode;
                // Duration in minutes shown as hours and minutes: 90 gives "1h 30min".
                var timeStr = $"{durationMinutes / 60}h {durationMinutes % 60}min";

                switch (statusCode)
                {
                    // 200 and 201 mean a new claim started, 204 an existing one extended; both
                    // alert, log and store the claim from the response.
                    case 200:
                    case 201:
                        {
                            var message = "paygStarted".Translate().Replace("{H}", timeStr).Replace("{N}", claim.Name);
                            DependencyService.Get<IMessage>().LongAlert(message);
                            LOG.I(message);
                            UpdatePaygClaimFromHttpResponse(httpResponseMessage, ref claim);
                            break;
                        }
                    case 204:
                        {
                            var message = "paygExtended".Translate().Replace("{H}", timeStr).Replace("{N}", claim.Name);
                            DependencyService.Get<IMessage>().LongAlert(message);
                            LOG.I(message);
                            UpdatePaygClaimFromHttpResponse(httpResponseMessage, ref claim);
                            break;
                        }
                    case 400:
                    case 403:
                        {
                            // 400 and 403 carry an "error" field that becomes the exception
                            // message.
                            var responseStr = httpResponseMessage.Content.ReadAsStringAsync().Result;
                            var f = JObject.Parse(responseStr).Value<string>("error");
                            throw new Exception(f);
                        }
                    // 401 only alerts and does not throw, so StartPayg still goes on to download
                    // the license.
                    case 401:
                        {
                            var message = "paygFailed".Translate();
                            DependencyService.Get<IMessage>().LongAlert(message);
                            LOG.I(message);
                            break;
                        }
                    default:
                        throw new Exception($"Failed to claim hour. Server error code {statusCode}");
                }
            }
            catch (Exception e)
            {
                // Every failure is logged here and rethrown to StartPayg.
                LOG.E("ClaimHour", e);
                throw;
            }
        }

        /// <summary>
        /// The parsed claim replaces the argument, is saved as text in Settings as the active
        /// claim, and is handed to the subscription manager; any parse or update failure is only
        /// logged.
        /// </summary>
        private static void UpdatePaygClaimFromHttpResponse(HttpResponseMessage response, ref PaygClaim claim)
        {
            try
            {
                string str = response.Content.ReadAsStringAsync().Result;

                claim = PaygClaim.Parse(str);
                DependencyService.Get<Settings>().ActivePaygClaim = claim.ToString();
                DependencyService.Get<ApplicationModel>().SubscriptionManager.UpdatePaygClaimList(claim);
                
            }
            catch (Exception e)
            {
                LOG.E("Failed to parse payg response", e);
                return;
            }
        }

        public static Task StartPayg(PaygClaim claim, string reference)
        {
            // A null claim completes at once without any request.
            if(claim == null)
            {
                return Task.CompletedTask;
            }

            return Task.Run(() =>
            {
                try
                {
                    
                    // Connectivity is checked once before claiming; when offline only an alert is
                    // shown.
                    if (MissingNetworkConnectivityPage.HasNetworkConnectivity)
                    {
                        Account account = DependencyService.Get<ApplicationModel>().CurrentUserAccount;

                        ClaimHour(claim, reference);
                     
                        // Runs only if ClaimHour returns without throwing.
                        account.DownloadLicense(OAuthClientId);
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("paygNeedsToBeOnlineToStartOrExtend".Translate());
                    }
                }
                catch (AggregateException e) when (e.InnerException is HttpRequestException || e.InnerException is WebSocketException || e.InnerException is IOException || e.InnerException is SocketException)
                {
                    // Network-level failures arrive wrapped in AggregateException from the
                    // blocking calls, so the inner message is shown.
                    LOG.E($"StartPayg exeption", e);
                    DependencyService.Get<IMessage>().ShortAlert($"{e.InnerException.Message}");
                }
                catch (Exception e)
                {
                    // Any other failure shows its own message, so these failures do not fault the
                    // returned task.
                    LOG.E($"StartPayg exeption", e);
                    DependencyService.Get<IMessage>().ShortAlert($"{e.Message}");
                }
            });
        }

    }
}
