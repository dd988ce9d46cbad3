/*
 * Exposes the user's license entitlements to the UI and switches the active subscription.
 * Entitlements are parsed from the current account's license JSON on every read. Only SKUs
 * starting with "CAT-" are offered, listed after a leading no-override entry. Picking one posts a
 * level request on a background task, downloads the license again and stops all GPS. A second part
 * loads pay-as-you-go claims, picks one for the application's PaygVM and follows its changes,
 * while busy and visibility flags raise notifications for themselves and for the derived ShowDemos
 * and ShowPaygViewOrLoading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using TMM.Pages;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;
using Xamarin.Forms;

namespace TMM
{
    /// <summary>
    /// Class to manage subscription status
    /// </summary>
    public class SubscriptionManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Passed to the license SKU lookup, the token refresh and the license download.
        /// </summary>
        private const string CatalystProductIdentifier = "<catalyst-product-id>";

        private bool running;
        public bool Running                                           // ApplyNewSku ui busy controls
        {
            get => running;
            // ShowPicker is set before the equality check, so the picker is hidden or shown even
            // when Running keeps its value. ShowDemos is notified because it depends on both
            // flags.
            set
            {
                ShowPicker = !value;                                  // show picker when not busy
                if (value == running) return;
                running = value;
                OnPropertyChanged();
                OnPropertyChanged("ShowDemos");
            }
        }

        private bool showPicker = true;
        public bool ShowPicker                                        // ApplyNewSku ui 
        {
            get => showPicker;
            set
            {
                // With zero or one Catalyst subscription, the picker stays hidden whatever is
                // requested. Each evaluation reparses the license through OnlineSubscriptions.
                value &= OnlineSubscriptions.Count > 1;               // show picker only when more than default subscription is available
                if (value == showPicker) return;
                showPicker = value;
                OnPropertyChanged();
                OnPropertyChanged("ShowDemos");
            }
        }

        public bool ShowDemos => Running || ShowPicker;               // show either the running or the picker subscription

        private int aktiveSkuIndex = -1;                              // initialize: index of aktive subscription
        public int AktiveSkuIdx
        {
            get 
            {
                // Resolved lazily on first read. Index 0 is the no-override entry, and a match at
                // OnlineSubscriptions position i gives i + 1; for example, an active SKU that is
                // the second Catalyst subscription yields 2. The comparison ignores case through
                // ToUpper, and no match leaves 0.
                if (aktiveSkuIndex == -1)                             // uninitialized...
                {
                    aktiveSkuIndex = 0;                               // default index of aktiveSkuIndex

                    int i = 0;                                        // start at index 0
                    foreach (Subscription theSubscription in OnlineSubscriptions)
                    {
                        // is this the active catalyst license SKU?
                        if (theSubscription.Sku.ToUpper().Equals(
                            DependencyService.Get<ApplicationModel>().CurrentUserAccount
                                .GetCatalystLicenseSKU(CatalystProductIdentifier).ToUpper()))   // current user has a subscription from onlineSubscriptions
                        {
                            aktiveSkuIndex = i + 1;                    // picker neds '+1' because of '- no override -' as first picker value
                            break;                                     // set only one subscription
                        }

                        i++;                                           // next subscription
                    }
                }

                return aktiveSkuIndex;
            }                               

            set
            {
                // A new index is notified and then applied. 0 clears the override by posting an
                // empty SKU, and a positive value maps back to OnlineSubscriptions[value - 1]. -1
                // only resets the index, so the next read recomputes it from the license.
                if (aktiveSkuIndex == value) return;
                                                                      // set new index of aktiveSkuIndex
                aktiveSkuIndex = value;
                OnPropertyChanged();

                if (value == -1)                                      // initialization, not active
                {
                    aktiveSkuIndex = value;            
                }
                else if (value == 0)                                  // no override
                {
                    ApplyNewSku("");                                  // clearSku
                }
                else
                {
                    ApplyNewSku(OnlineSubscriptions[value - 1].Sku);  // one of our other subscriptions
                }
            }
        }

        public List<Subscription> Subscriptions
        {
            get
            {
                var result = new List<Subscription>();

                // A new list is built on every read. Null Details gives an empty list.
                var licenseJSONDetails = DependencyService.Get<ApplicationModel>().CurrentUserAccount.LicenseDetails().Details;
                if (licenseJSONDetails == null)
                {
                    return result;
                }

                // Any parse error, such as a missing array or an unexpected token type, is logged,
                // and the entries parsed before it are still returned.
                try
                {
                    var entitlements = (JArray)licenseJSONDetails[LicenseReport.Entitlements.ENTITLEMENTS_ARRAY_TAG];

                    var count = entitlements.Count;
                    for (var i = 0; i < count; i++)
                    {
                        var aLicense = (JObject)entitlements[i];
                        var sku = aLicense[LicenseReport.Entitlements.ENTITLEMENT_SKU_TAG].ToObject<string>();
                        var name = aLicense[LicenseReport.Entitlements.ENTITLEMENT_NAME_TAG].ToObject<string>();
                        // The expiry is kept as the raw string and is not parsed into a date.
                        var expiration = aLicense[LicenseReport.Entitlements.ENTITLEMENT_UTC_EXPIRY_DATETIME_TAG].Value<string>();
                        result.Add(new Subscription {Sku = sku, Name = name, ExpirationDate = expiration});
                    }
                }
                catch (Exception ex)
                {
                    LOG.E("SubscriptionManager get Subscription encountered an error", ex);
                }

                return result;
            }
        }

        public List<Subscription> OnlineSubscriptions
        {
            get
            {
                var result = new List<Subscription>();
                // Keeps only Catalyst SKUs and adds copies made with the copy constructor.
                foreach (var sub in Subscriptions)
                {
                    if (IsCatalystSKU(sub.Sku))
                    {
                        result.Add(new Subscription(sub));
                    }
                }
                
                return result;
            }
        }

        public List<string> OnlineSubscriptionNames
        {
            get
            {
                // Positions match AktiveSkuIdx: entry 0 is the translated no-override text and
                // entry i + 1 is OnlineSubscriptions[i].
                var result = new List<string> {"NoOverrideSubscription".Translate()};  // "- no override -" as the first entry
                foreach (var subscription in OnlineSubscriptions)
                {
                    result.Add(subscription.Name);
                }

                return result;                                                         //return ["- no override -", "Point-and-Goal", "Catalyst Base", ...] 
            }
        }

        private bool IsCatalystSKU(string sku)
        {
            // Case-sensitive prefix test, so a SKU starting with "cat-" is not treated as
            // Catalyst.
            return sku.StartsWith("CAT-");
        }
        
        public void ApplyNewSku(string sku)                                         // apply the user selected subscription
        {
            // Running acts both as a guard against a second apply and as the UI busy flag. Each
            // early return and the normal end of the task set it back to false.
            if (Running) return;                                                    // do not interrupt currently running apply SKU - ui busy control
            Running = true;

            // The work runs on a thread-pool task, so the method returns at once and the user
            // learns the outcome only through alerts.
            Task.Run(() =>
            {
                if (!DependencyService.Get<IOsSpecific>().HasNetworkConnectivity)   // no net access?
                {
                    DependencyService.Get<IMessage>().LongAlert("missingNetworkConnectivity".Translate());
                    Running = false;
                    return;
                }

                // The user token is refreshed before the level request. If that fails, the message
                // is logged and no request is sent.
                if (!DependencyService.Get<ApplicationModel>().RefreshUserToken(CatalystProductIdentifier, out var message))
                {
                    LOG.E("ApplyNewSku failed with: " + message);                   // user might not have subscription with any tolerance values
                    DependencyService.Get<IMessage>().LongAlert("subscriptionRequestFailed".Translate());
                    Running = false;
                    return;
                }

                // The result is cast to an int HTTP status. Any 2xx counts as success, 401 is
                // reported as an invalid token, and everything else as a generic failure.
                var result = (int) DependencyService.Get<ApplicationModel>().CurrentUserAccount.PostLevelRequest(sku); // http status return code
                if (result >= 200 && result <= 299)                             // status of level request suceeded
                {
                    LOG.I("New Subscription (SKU " + sku + ") activated.");
                    // On success, the license is downloaded again and every GPS instance is
                    // stopped. An empty SKU means the override was cleared, and that decides which
                    // alert text is shown.
                    DependencyService.Get<ApplicationModel>().CurrentUserAccount.DownloadLicense(CatalystProductIdentifier);
                    DependencyService.Get<AppController>().StopAllGPS();                 // Force complete stop of all GPS instances
                    if (string.IsNullOrEmpty(sku))                              // clear subscription  
                    {
                        DependencyService.Get<IMessage>()
                            .LongAlert("requestSuccessfulSubscriptionCleared".Translate());
                    }
                    else                                                        // set subscription
                    {
                        DependencyService.Get<IMessage>()
                            .LongAlert("requestSuccessfulSubscriptionChanged".Translate());
                    }
                }
                else if (result == 401)                                         // token expired
                {
                    DependencyService.Get<IMessage>().LongAlert("requestRejectedInvalidToken".Translate());
                }
                else                                                            // other failure
                {
                    DependencyService.Get<IMessage>().LongAlert("subscriptionRequestFailed".Translate());
                }

                Running = false;                                                // unlock ui
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private bool isPaygLoading;
        /// <summary>
        /// True while claims are loading or when the claim view should be shown. Both backing
        /// setters notify it.
        /// </summary>
        public bool ShowPaygViewOrLoading => IsPaygLoading || ShowPaygView;
        public bool IsPaygLoading
        {
            get => isPaygLoading;
            set
            {
                if (value == isPaygLoading) return;
                isPaygLoading = value;
                OnPropertyChanged();
                OnPropertyChanged("ShowPaygViewOrLoading");
            }
        }

        private bool showPaygView;
        public bool ShowPaygView
        {
            get => showPaygView;
            set
            {
                if (value == showPaygView) return;
                showPaygView = value;
                OnPropertyChanged();
                OnPropertyChanged("ShowPaygViewOrLoading");
            }
        }

        /// <summary>
        /// LoadPaygClaims and ResetAvailablePaygClaims replace the list with a new one rather than
        /// clearing it. Setting this property directly raises no notification.
        /// </summary>
        public List<PaygClaim> AvailablePaygClaims { get; set; }
        public PaygClaim SelectedPaygClaim
        {
            // The selection is not stored here. Reading goes to the application's PaygVM; writing
            // sets the PaygVM claim and saves its string form to settings. A null write is ignored
            // and leaves the current claim in place.
            get => DependencyService.Get<ApplicationModel>().PaygVM?.PaygClaim;
            set
            {
                if (value == null) return;

                var appModel = DependencyService.Get<ApplicationModel>();
                appModel.PaygVM.PaygClaim = value;
                appModel.Settings.ActivePaygClaim = value.ToString();
                OnPropertyChanged();
            }
        }

        public void LoadPaygClaims()
        {
            // The lock makes checking and setting IsPaygLoading one step for callers locking this
            // object, so a second caller returns while a load is in progress. If settings say the
            // instrument does not use a Catalyst license, loading ends without fetching; if
            // reading that setting throws, loading continues.
            lock (this)
            {
                if (IsPaygLoading) return;
                IsPaygLoading = true;
                ShowPaygView = false;
                try
                {
                    if (!DependencyService.Get<ApplicationModel>().Settings.InstrumentUsesCatalystLicense)
                    {
                        IsPaygLoading = false;
                        return;
                    }
                }
                catch   // No pole connected, resume with claims retrieval
                {
                }
            }

            // Fetching happens outside the lock.
            AvailablePaygClaims = new List<PaygClaim>();                 // clear available claim
            try
            {
                var paygVM = DependencyService.Get<ApplicationModel>().PaygVM;

                // Online, the available claims are fetched. With none, the saved claim is cleared
                // and the PaygVM gets null. With one, that claim is saved and applied. With
                // several, the saved claim is applied again if it is still available.
                if (MissingNetworkConnectivityPage.HasNetworkConnectivity)
                {
                    AvailablePaygClaims = PayAsYouGo.AvailablePaygClaims(3);

                    //Reset the saved configuration when the list of available claims is empty
                    if (!AvailablePaygClaims.Any())
                    {
                        LOG.I(
                            "No on-demand claims available for the user. Resetting the saved configuration.");
                        DependencyService.Get<ApplicationModel>().Settings.ActivePaygClaim = null;
                    }

                    if (AvailablePaygClaims.Count == 0)
                    {                                                       // no claim
                        paygVM.UpdatePaygClaim(null);
                    }
                    else if (AvailablePaygClaims.Count == 1)
                    {                                                       // one claim, use this
                        var savedClaim = AvailablePaygClaims.First().ToString();
                        DependencyService.Get<ApplicationModel>().Settings.ActivePaygClaim = savedClaim;
                        paygVM.UpdatePaygClaim(savedClaim);
                    }
                    else
                    {
                        var settingsClaim = DependencyService.Get<ApplicationModel>().Settings
                            .ActivePaygClaim;

                        // multiple claims, before starting with the first always check if there are previously used settings available - this allows to finish a project.
                        if (!string.IsNullOrEmpty(settingsClaim) && AvailablePaygClaims.Any(x =>
                                x.Equals(PaygClaim.Parse(settingsClaim))))
                        {
                            paygVM.UpdatePaygClaim(settingsClaim);
                        }

                        // A claim the PaygVM already held is kept even when the saved one did not
                        // match. For example, with three claims, no match and no current claim,
                        // the first claim is applied without being saved to settings.
                        if (paygVM.PaygClaim == null)
                        {
                            // multiple claims, user another one as default
                            var savedClaim = AvailablePaygClaims.First().ToString();
                            paygVM.UpdatePaygClaim(savedClaim);
                        }
                    }

                    OnPropertyChanged("AvailablePaygClaims");
                    OnPropertyChanged("SelectedPaygClaim");
                    // The claim view is shown only when at least one claim was fetched.
                    ShowPaygView = AvailablePaygClaims.Any();
                }
                else
                {
                    // Offline, the saved claim is applied again without checking whether it is
                    // available. The view is shown only if paygVM.IsPaygRunning is true.
                    var settingsClaim = DependencyService.Get<ApplicationModel>().Settings
                        .ActivePaygClaim;
                    if (!string.IsNullOrEmpty(settingsClaim))
                    {
                        paygVM.UpdatePaygClaim(settingsClaim);
                        if (paygVM.IsPaygRunning)
                        {
                            ShowPaygView = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The user is alerted, AvailablePaygClaims keeps whatever was assigned before the
                // exception, and the loading flag is still cleared below.
                LOG.E(ex.Message, ex);
                DependencyService.Get<IMessage>().LongAlert("subscriptionRequestFailed".Translate());
                LOG.I(
                    "Unable to fetch on-demand claims available for the user. Resetting the saved configuration.");
            }

            lock (this)
            {
                IsPaygLoading = false;
            }
        }

        public void UpdatePaygClaimList(PaygClaim claim)
        {
            SelectedPaygClaim = claim;
        }

        public void ResetAvailablePaygClaims()
        {
            SelectedPaygClaim = null;
            AvailablePaygClaims = new List<PaygClaim>();
        }

        public void LinkEvents(PaygVM paygVm)
        {
            // When the PaygVM claim changes, the quantity of the matching available claim, found
            // by Id, is copied from the selected claim. SelectedPaygClaim is then notified again.
            paygVm.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(PaygVM.PaygClaim))
                {
                    var available = SelectedPaygClaim != null
                        ? AvailablePaygClaims.FirstOrDefault(x => x.Id == SelectedPaygClaim.Id)
                        : null;
                    if (available != null)
                    {
                        available.Quantity = SelectedPaygClaim.Quantity;
                    }

                    OnPropertyChanged("SelectedPaygClaim");
                }
            };
        }
    }
}
