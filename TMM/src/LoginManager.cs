/*
 * Runs a login for a calling application as a state machine on the main thread, stepping through
 * token refresh, optional logout, OAuth web login, a Catalyst service install check, a firmware
 * check and a license download, then reporting the result through finishAction. The constructor
 * either finishes at once through QuickReturn or shows a logout or login-gate page and posts the
 * first pass. Each step either advances CurrentState synchronously, so the same pass falls into
 * the next step, or starts background work or UI that later re-posts the machine.
 * WaitingForActivityResult pauses passes while a page or install is pending, and OnActivityResult
 * feeds page and login outcomes back in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Brimeto.Licensing;
using Brimeto.Ssi.DriverManagement;
using TMM.Model.BusinessLogic;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;
using OBVIBEX;

namespace TMM
{
    class LoginManager
    {
        /// <summary>
        /// Authenticator that turns a page load while offline, or an exception from the base page
        /// handling, into an error followed by cancellation.
        /// </summary>
        private class MyAuthenticator : OAuth2Authenticator
        {
            public MyAuthenticator(
                string clientId,
                string scope,
                Uri authorizeUrl,
                Uri redirectUrl,
                GetUsernameAsyncFunc getUsernameAsync = null,
                bool isUsingNativeUI = false)
                : base(
                    clientId, scope, authorizeUrl, redirectUrl, getUsernameAsync, isUsingNativeUI)
            {
                ShouldEncounterOnPageLoaded = false;
                ShouldEncounterOnPageLoading = true;
            }

            public MyAuthenticator(
                string clientId,
                string clientSecret,
                string scope,
                Uri authorizeUrl,
                Uri redirectUrl,
                Uri accessTokenUrl,
                GetUsernameAsyncFunc getUsernameAsync = null,
                bool isUsingNativeUI = false)
                : base(clientId, clientSecret, scope, authorizeUrl,
                    redirectUrl, accessTokenUrl, getUsernameAsync, isUsingNativeUI)
            {
                ShouldEncounterOnPageLoaded = false;
                ShouldEncounterOnPageLoading = true;
                // Only the constructor that takes a token URL also marks the redirect URI as not
                // loadable.
                IsLoadableRedirectUri = false;
            }

            public override void OnPageLoaded(Uri url)
            {
                // about:blank is allowed through while offline; any other URL without connectivity
                // ends the login.
                if (!MissingNetworkConnectivityPage.HasNetworkConnectivity &&
                    !url.Equals(new Uri("about:blank")))
                {
                    OnError("Lost network connectivity");
                    OnCancelled();
                    return;
                }

                try
                {
                    base.OnPageLoaded(url);
                }
                catch
                {
                    // Any failure in the base handler is reported the same way as lost
                    // connectivity.
                    OnError("Lost network connectivity");
                    OnCancelled();
                }
            }

            protected override void OnRedirectPageLoaded(Uri url, IDictionary<string, string> query, IDictionary<string, string> fragment)
            {
                LOG.D("OnRedirectPageLoaded: " + url);
                base.OnRedirectPageLoaded(url, query, fragment);
            }
        }

        /// <summary>
        /// Request codes that tell OnActivityResult which flow produced a result; the login-gate
        /// code is handled exactly like the network-gate code.
        /// </summary>
        private const int RESULT_WEB_LOGIN_ACTIVITY = 43;
        private const int RESULT_NETWORK_GATE_ACTIVITY = 44;
        private const int RESULT_LOGIN_GATE = 45;

        private readonly ApplicationInstance instance;
        private readonly Action<ActivityResultCode, IEnumerable<Tuple<string, object>>, bool> finishAction;
        private ApplicationModel AppModel { get { return instance.AppModel; } }

        /// <summary>
        /// Guard flags for the background tasks: Started stops a second task from launching on
        /// repeated passes, and Completed lets the step advance on the pass after the task
        /// finishes.
        /// </summary>
        private bool DownloadStarted;
        private bool TokenRefreshStarted;
        private bool TokenRefreshCompleted;
        private bool LogoutStarted;
        private bool LogoutCompleted;
        private bool LoggingIn;

        /// <summary>
        /// Any value other than OK makes the next StateMachine pass jump straight to STATE_RETURN.
        /// </summary>
        private ActivityResultCode DialogResultCode = ActivityResultCode.OK;
        private OAuthLoginPresenter presenter;

        private bool WaitingForActivityResult;

        /// <summary>
        /// Steps run in ascending numeric order, and most of them move on with CurrentState++, so
        /// this numbering is the order of the flow.
        /// </summary>
        private const int STATE_REFRESH = 0;
        private const int STATE_PENDINGLOGOUT = 1;
        private const int STATE_WEBLOGIN = 2;
        private const int STATE_INSTALLCHECK = 3;
        private const int STATE_FIRMWARECHECK = 4;
        private const int STATE_DOWNLOAD = 5;
        private const int STATE_RETURN = 6;
        private int CurrentState = STATE_REFRESH;

        private OAuth2Authenticator authenticator;
        /// <summary>
        /// Passed to finishAction. It is reset on every OnActivityResult and set only when a failed
        /// web login in LoginOnly mode cancels.
        /// </summary>
        private bool _returnToCaller;

        public LoginManager(ApplicationInstance instance, Action<ActivityResultCode, IEnumerable<Tuple<string, object>>, bool> finishAction)
        {
            this.instance = instance;
            this.finishAction = finishAction;
            // A quick return has already called finishAction, so no page is shown and the state
            // machine never starts.
            if (QuickReturn())
            {
                return;
            }

            if (instance.CallerLogout)
            {
                instance.SetVisiblePage(new BasePage
                {
                    Content = new TMM.Pages.Views.LogoutView()
                });
                // Only an alert; the state machine still starts, and the refresh step deals with
                // the offline case.
                if (!DependencyService.Get<IOsSpecific>().HasNetworkConnectivity)
                {
                    DependencyService.Get<IMessage>().LongAlert("missingNetworkConnectivity".Translate());
                }
            }
            else
            {
                instance.SetVisiblePage(new LoginGatePage());
            }
            Post_StateMachine();
        }


        /// <summary>
        /// True while a login is marked in progress or its presenter has not been released; the
        /// refresh and web-login steps use it to avoid opening a second login.
        /// </summary>
        public bool WebLoginDisplayed()
        {
            return LoggingIn || presenter != null;
        }

        /// <summary>
        /// Skipped when already logged in. Offline, it cancels and returns directly. Otherwise it
        /// presents a new authenticator, and the outcome comes back through OnAuthCompleted or
        /// OnAuthError. While the login is displayed, later passes leave the state unchanged.
        /// </summary>
        private void WebLogin()
        {
            if (AppModel.CurrentUserAccount.IsLoggedIn())
            {
                CurrentState++;
                return;
            }

            if (!MissingNetworkConnectivityPage.HasNetworkConnectivity)
            {
                DialogResultCode = ActivityResultCode.Cancelled;
                Return();
                return;
            }

            if (!WebLoginDisplayed())
            {
                LoggingIn = true;
                LOG.I("Web Login");
                instance.SetVisiblePage(new LoginGatePage());
                // A new GUID follows "openid" in the scope on every attempt.
                authenticator = new MyAuthenticator(
                Constants.ApiKey(),
                Constants.ApiSecret(),
                "openid " + Guid.NewGuid(),
                new Uri(Constants.AuthorizationServerUrl(false)),
                new Uri(Constants.RedirectUrl()),
                new Uri(Constants.TokenServerUrl())) {
                    Title = "authenticatorTitle".Translate(),
                    ShowErrors = false };
                authenticator.ClearCookiesBeforeLogin = false;
                authenticator.Completed += OnAuthCompleted;
                authenticator.Error += OnAuthError;
                AppModel.Status.HadRecentServerError = false;
                // An existing presenter is reused until PresenterCompleted clears it.
                if (presenter == null)
                {
                    presenter = new OAuthLoginPresenter();
                    presenter.Completed += PresenterCompleted;
                }
                presenter.Login(authenticator);
            }
        }

        /// <summary>
        /// Marks a server error, so the refresh step shows the network gate on its next run unless
        /// the user is logged in. The Failed result goes through OnActivityResult's retry handling.
        /// </summary>
        private void OnAuthError(object sender, AuthenticatorErrorEventArgs e)
        {
            LOG.I("OnAuthError: " + e.Message);
            AppModel.Status.HadRecentServerError = true;
            OnActivityResult(RESULT_WEB_LOGIN_ACTIVITY, ActivityResultCode.Failed);
            WaitingForActivityResult = false;
        }

        /// <summary>
        /// On success the three tokens are read from the account properties. A missing key throws,
        /// and the catch reports that as Failed.
        /// </summary>
        private void OnAuthCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            try
            {
                LOG.I($"AuthCompleted. Authenticated: {e.IsAuthenticated}");
                LoggingIn = false;
                if (!e.IsAuthenticated)
                {
                    AppModel.Status.HadRecentServerError = true;
                    OnActivityResult(RESULT_WEB_LOGIN_ACTIVITY, ActivityResultCode.Failed);
                    return;
                }

                var data = new Dictionary<string, object> {
                    {"accessToken", e.Account.Properties["access_token"]},
                    {"refreshToken", e.Account.Properties["refresh_token"]},
                    {"idToken", e.Account.Properties["id_token"]}};

                AppModel.Status.HadRecentServerError = false;
                OnActivityResult(RESULT_WEB_LOGIN_ACTIVITY, ActivityResultCode.OK, data);
            }
            catch
            {
                AppModel.Status.HadRecentServerError = true;
                OnActivityResult(RESULT_WEB_LOGIN_ACTIVITY, ActivityResultCode.Failed);
            }
        }

        /// <summary>
        /// If a login is still marked in progress, the presenter's result is handled as the auth
        /// result. Otherwise OnAuthCompleted has already run, and the presenter, and with it
        /// WebLoginDisplayed, stays set for another 3000 ms on this thread before release.
        /// </summary>
        private void PresenterCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            LOG.I($"PresenterCompleted. Authenticated: {e.IsAuthenticated}");
            if (LoggingIn)
            {
                OnAuthCompleted(sender, e);
                presenter = null;
            }
            else
            {
                Thread.Sleep(3000);
                presenter = null;
            }
        }

        /// <summary>
        /// True only when the caller is not logging out, no refresh is recommended for the calling
        /// app, and installs are suppressed or the Catalyst service is okay. It then starts a
        /// license download and returns OK at once without waiting for the download.
        /// </summary>
        private bool QuickReturn()
        {
            if (instance.CallerLogout)
            {
                return false;
            }

            if (AppModel.CurrentUserAccount.RefreshRecommended(instance.CallingApplicationId))
            {
                return false;
            }

            var installHelper = DependencyService.Get<InstallHelper>();
            if (!instance.CallerNoInstall && !installHelper.CatalystServiceIsOkay)
            {
                return false;
            }

            LOG.I("Quick returning");
            DialogResultCode = ActivityResultCode.OK;
            // false keeps the download task from advancing CurrentState or posting the state
            // machine, which has not been started.
            DoDownloadLicenses(false);
            Return();
            return true;
        }

        /// <summary>
        /// Order of checks: defer to an active web login; when offline or after a server error,
        /// return if logged in or otherwise show the network gate and wait; skip when there is no
        /// refresh token or the refresh is done; otherwise refresh once in the background.
        /// </summary>
        private void RefreshAccessToken()
        {
            if (WebLoginDisplayed())
            {
                CurrentState++;
                return;
            }

            if (!DependencyService.Get<IOsSpecific>().HasNetworkConnectivity ||
                AppModel.Status.HadRecentServerError)
            {
                if (AppModel.CurrentUserAccount.IsLoggedIn())
                {
                    LOG.I("Already logged in");
                    CurrentState = STATE_RETURN;
                    return;
                }

                WaitingForActivityResult = true;
                instance.SetVisiblePage(new MissingNetworkConnectivityPage(() =>
                    OnActivityResult(RESULT_NETWORK_GATE_ACTIVITY, ActivityResultCode.OK)));
                return;
            }

            if (string.IsNullOrEmpty(AppModel.CurrentUserAccount.RefreshToken) ||
                TokenRefreshCompleted)
            {
                CurrentState++;
                return;
            }

            if (TokenRefreshStarted)
            {
                return;
            }

            LOG.I("Refresh tokens");
            TokenRefreshStarted = true;
            // Runs off the main thread and posts the state machine when finished. The state is not
            // advanced here; the next pass sees TokenRefreshCompleted and moves on.
            Task.Run(() =>
            {
                // When offline, this forces the return state but still attempts the refresh below.
                if (!DependencyService.Get<IOsSpecific>().HasNetworkConnectivity)
                {
                    CurrentState = STATE_RETURN;
                    if (instance.CallerLogout)
                    {
                        DialogResultCode = ActivityResultCode.Failed;
                    }
                }

                // A failed refresh clears the account and flags a server error, so the next
                // refresh pass enters the offline/server-error branch above, unless a Failed
                // result sends it to Return first.
                if (!AppModel.RefreshUserToken(instance.CallingApplicationId, out string _))
                {
                    if (instance.CallerLogout)
                    {
                        DialogResultCode = ActivityResultCode.Failed;
                    }
                    AppModel.SetAccount(null);
                    AppModel.Status.HadRecentServerError = true;
                }
                TokenRefreshCompleted = true;
                Post_StateMachine();
            });
        }

        /// <summary>
        /// Final step. Unless cancelled, it validates the caller: an invalid caller while offline
        /// or after a server error gets the network gate, and otherwise gets Cancelled with an
        /// "Unauthorized App" message. A Failed result loops back to web login. The remaining path
        /// repairs settings, loads claims, notifies login and reports the flags, plus the account
        /// details when logged in.
        /// </summary>
        private void Return()
        {
            var account = DependencyService.Get<ApplicationModel>().CurrentUserAccount;

            if (DialogResultCode != ActivityResultCode.Cancelled)
            {
                if (!account.IsCallerValid(instance.CallingApplicationId, instance.CallingPackage))
                {
                    if (!DependencyService.Get<IOsSpecific>().HasNetworkConnectivity ||
                        AppModel.Status.HadRecentServerError)
                    {
                        WaitingForActivityResult = true;
                        instance.SetVisiblePage(new MissingNetworkConnectivityPage(() =>
                            OnActivityResult(RESULT_NETWORK_GATE_ACTIVITY, ActivityResultCode.OK)));
                        return;
                    }

                    LOG.I("Unauthorized App calling Login");
                    var data = new List<Tuple<string, object>> { new Tuple<string, object>("msg", "Unauthorized App") };
                    finishAction(ActivityResultCode.Cancelled, data, _returnToCaller);
                    return;
                }

                if (DialogResultCode == ActivityResultCode.Failed)
                {
                    // Example: a failed logout sets Failed, the next pass jumps to STATE_RETURN,
                    // and this resets the code to OK and retries web login.
                    CurrentState = STATE_WEBLOGIN;
                    DialogResultCode = ActivityResultCode.OK;
                    Post_StateMachine();
                    return;
                }
            }

            // Also reached for a Cancelled result, which skips the caller check.
            RepairUserSettingsIfNecessary(account);
            DependencyService.Get<ApplicationModel>().SubscriptionManager.LoadPaygClaims();
            DependencyService.Get<IMessage>().UserLoggedIn();
            LOG.I("LoginActivity : Return()");
            var resultData = new List<Tuple<string, object>>
            {
                new Tuple<string, object>("Logout", instance.CallerLogout),
                new Tuple<string, object>("noInstall", instance.CallerNoInstall)
            };
            if (DependencyService.Get<ApplicationModel>().CurrentUserAccount.IsLoggedIn())
            {
                LOG.I("LoginActivity : returning account details");
                resultData.Add(new Tuple<string, object>("accountName", account.AccountName));
                resultData.Add(new Tuple<string, object>("accountTID", account.AccountTID));
                resultData.Add(new Tuple<string, object>("accountJWT", account.IDToken));
                resultData.Add(new Tuple<string, object>("accountAT", account.AccessToken));
            }

            // Fire-and-forget; finishAction runs without waiting for the cache update.
            Task.Run(() => DependencyService.Get<Settings>().AvailableInstrumentTypesCache.Update());
            finishAction(DialogResultCode, resultData, _returnToCaller);
        }

        /// <summary>
        /// Loads the account's internet corrections and saves them straight back, then copies
        /// default geo files to the file system if needed.
        /// </summary>
        private void RepairUserSettingsIfNecessary(Account account)
        {
            var internetCorrections = new InternetCorrectionDefn();
            internetCorrections.Load(account);
            internetCorrections.Save(account);

            Model.BusinessLogic.GeoData.CopyDefaultFilesFromResourceToFileSystemIfNecessary();
        }

        /// <summary>
        /// Turns a page or login outcome into state changes, then always clears the wait flag and
        /// posts a new pass. An OK web-login result requires data holding all three tokens.
        /// </summary>
        protected void OnActivityResult(int requestCode, ActivityResultCode resultCode, Dictionary<string, object> data = null)
        {
            _returnToCaller = false;
            if (requestCode == RESULT_WEB_LOGIN_ACTIVITY)
            {
                if (resultCode == ActivityResultCode.OK)
                {
                    string accessToken = (string)data["accessToken"];
                    string refreshToken = (string)data["refreshToken"];
                    string jwt = (string)data["idToken"];
                    var account = new Account(accessToken, refreshToken, jwt);
                    AppModel.SetAccount(account);
                    // Moves one state on, from web login to the install check when the result
                    // comes from that step.
                    CurrentState++;
                }
                else if (resultCode == ActivityResultCode.Cancelled)
                {
                    CurrentState = STATE_RETURN;
                    DialogResultCode = ActivityResultCode.Cancelled;
                }
                else if (resultCode == ActivityResultCode.Retry || resultCode == ActivityResultCode.Failed)
                {
                    // LoginOnly mode gives up and returns Cancelled with _returnToCaller set;
                    // other modes restart from token refresh.
                    if (instance.AppMode == AppMode.LoginOnly)
                    {
                        CurrentState = STATE_RETURN;
                        DialogResultCode = ActivityResultCode.Cancelled;
                        _returnToCaller = true;
                    }
                    else
                    {
                        RestartChecks();
                    }
                }
            }
            else if (requestCode == RESULT_NETWORK_GATE_ACTIVITY ||
                    requestCode == RESULT_LOGIN_GATE)
            {
                // OK from either gate clears the server-error flag and restarts the checks; any
                // other result cancels.
                if (resultCode == ActivityResultCode.OK)
                {
                    DependencyService.Get<IMessage>().ShortAlert("connecting".Translate());
                    AppModel.Status.HadRecentServerError = false;
                    RestartChecks();
                }
                else
                {
                    CurrentState = STATE_RETURN;
                    DialogResultCode = ActivityResultCode.Cancelled;
                }
            }
            WaitingForActivityResult = false;
            Post_StateMachine();
        }

        /// <summary>
        /// The Started and Completed flags are not reset, so a token refresh or logout that already
        /// finished is not repeated.
        /// </summary>
        private void RestartChecks()
        {
            CurrentState = STATE_REFRESH;
            DialogResultCode = ActivityResultCode.OK;
            WaitingForActivityResult = false;
        }

        /// <summary>
        /// Queues a pass on the UI thread; background tasks hand control back through this.
        /// </summary>
        private void Post_StateMachine()
        {
            Device.BeginInvokeOnMainThread(StateMachine);
        }

        /// <summary>
        /// One pass checks the states through consecutive ifs, so a step that advances CurrentState
        /// synchronously lets the next step run in the same pass. A step that waits leaves the
        /// state unchanged until a later post.
        /// </summary>
        private void StateMachine()
        {
            try
            {
                if (WaitingForActivityResult)
                {
                    return;
                }

                if (DialogResultCode != ActivityResultCode.OK)
                {
                    CurrentState = STATE_RETURN;
                }

                if (CurrentState == STATE_REFRESH)
                {
                    RefreshAccessToken();
                }
                if (CurrentState == STATE_PENDINGLOGOUT)
                {
                    MaybeLogout();
                }
                if (CurrentState == STATE_WEBLOGIN)
                {
                    WebLogin();
                }
                if (CurrentState == STATE_INSTALLCHECK)
                {
                    DoCatalystServiceInstallCheck();
                }
                if (CurrentState == STATE_FIRMWARECHECK)
                {
                    DoFirmwareCheck();
                }
                if (CurrentState == STATE_DOWNLOAD)
                {
                    DoDownloadLicenses(true);
                }
                if (CurrentState == STATE_RETURN)
                {
                    Return();
                }
            }
            catch (Exception ex)
            {
                LOG.E("Unexpected exception in LOGIN", ex);
                Return();
            }
        }

        /// <summary>
        /// Only one download runs at a time; while one is pending, a call returns at once and the
        /// state does not change. After the download, the result is set to OK, and when called from
        /// the state machine the state advances and a new pass is posted.
        /// </summary>
        public void DoDownloadLicenses(bool isStateMachineCall)
        {
            LOG.D("Started downloading");
            if (DownloadStarted)
            {
                return;
            }

            DownloadStarted = true;
            Task.Run(()=>{
                AppModel.CurrentUserAccount.DownloadLicense(instance.CallingApplicationId);
                AppModel.UpdateUI();
                DialogResultCode = ActivityResultCode.OK;
                DownloadStarted = false;
                if (isStateMachineCall)
                {
                    CurrentState++;
                    Post_StateMachine();
                }
            });
        }

        /// <summary>
        /// Advances in both cases; with an antenna connected it only logs first.
        /// </summary>
        private void DoFirmwareCheck()
        {
            if (CatalystDA1HardwareHelper.ConnectedAntenna() == null)
            {
                CurrentState++;
                return;
            }

            LOG.I("Firmware Check");
            CurrentState++;
        }

        /// <summary>
        /// Skipped unless the selected instrument is DA1, and also when installs are suppressed or
        /// the service is already okay. An unsupported device goes straight to return. Otherwise it
        /// waits on the helper while the install runs.
        /// </summary>
        private void DoCatalystServiceInstallCheck()
        {
            if (!DependencyService.Get<ApplicationModel>().GnssHelper.SelectedInstrumentIsDA1())
            {
                CurrentState++;
                return;
            }

            var installHelper = DependencyService.Get<InstallHelper>();

            if (instance.CallerNoInstall || installHelper.CatalystServiceIsOkay)
            {
                CurrentState++;
                return;
            }

            LOG.I("Install Check");
            if (CatalystDA1HardwareHelper.IsCatalystDA1Supported() ==
                CatalystSupportResult.NOT_SUPPORTED)
            {
                CurrentState = STATE_RETURN;
                return;
            }

            PropertyChangedEventHandler installChanged = null;
            // Runs on the helper's first PropertyChanged, whichever property changed, then
            // unsubscribes itself. If the service is still not okay, the result becomes Failed,
            // which sends a later pass to Return.
            installChanged = (sender, args) =>
            {
                if (!installHelper.CatalystServiceIsOkay)
                {
                    DialogResultCode = ActivityResultCode.Failed;
                }
                CurrentState++;
                WaitingForActivityResult = false;
                installHelper.PropertyChanged -= installChanged;
            };
            installHelper.PropertyChanged += installChanged;
            WaitingForActivityResult = true;
            installHelper.DoInstall(false);
        }

        /// <summary>
        /// Acts only when a logout was requested, has not completed, and the user is logged in.
        /// Cookies are cleared and GPS stopped first; then the server logout runs once in the
        /// background. Still being logged in afterwards counts as failure.
        /// </summary>
        private void MaybeLogout()
        {
            var currentAccount = AppModel.CurrentUserAccount;
            if (LogoutCompleted || !instance.CallerLogout || !currentAccount.IsLoggedIn())
            {
                CurrentState++;
                return;
            }

            if (LogoutStarted)
            {
                return;
            }
            LogoutStarted = true;

            LOG.I("Logout");
            DependencyService.Get<ICookieHandler>().ClearAllCookies();
            DependencyService.Get<AppController>().StopAllGPS();
            Task.Run(() =>
            {
                currentAccount.AttemptServerLogout();
                if (currentAccount.IsLoggedIn())
                {
                    DialogResultCode = ActivityResultCode.Failed;
                }
                else
                {
                    DependencyService.Get<IMessage>().UserLoggedOut();
                }
                // Clearing CallerLogout and setting LogoutCompleted make the next pass skip this
                // step and treat the rest of the flow as a login.
                instance.CallerLogout = false;
                LogoutCompleted = true;
                Account.UpdateLicensingSetup();
                Post_StateMachine();
            });
        }
    }
}
