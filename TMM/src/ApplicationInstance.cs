/*
 * Runs one launch of the app in a given mode, from the first checks through to the result handed
 * back to the host. The constructor attaches handlers to the shared ApplicationModel, so
 * GnssStatus and AccuracyStatus stay current as positions and accuracy change. Start walks a chain
 * of guards (permissions, network, legal document), then starts a LoginManager whose callback
 * reaches AfterLoginGate. AfterLoginGate either shows the page for the mode or ends the activity
 * through the finish action the host supplied. Measurement and calibration modes start GPS on a
 * processor and stop it when they finish or in Dispose, and the host must assign SetVisiblePage
 * and the finish action before Start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TMM.Pages.Views;
using Xamarin.Forms;
using TMM.Pages;
using NavigationPage = TMM.Pages.NavigationPage;
using OBVIBEX;

namespace TMM
{
    /// <summary>
    /// Disposal matters because the constructor attaches handlers to a globally shared model, which
    /// keeps referencing this instance and updating it until Dispose detaches them.
    /// </summary>
    public class ApplicationInstance : IDisposable
    {
        /// <summary>
        /// Per-instance unit code written by the DistanceUnit setter for every caller except the
        /// one fixed identifier; while it is null or empty, the unit from global settings is
        /// reported.
        /// </summary>
        string overrideDistanceUnit;

        /// <summary>
        /// Bound display object whose string properties UpdateGnssStatus rewrites on each
        /// LatestPosition change.
        /// </summary>
        public GnssStatus GnssStatus { get; set; } = new GnssStatus();
        /// <summary>
        /// Refreshed from the model's accuracy event and disposed in Dispose.
        /// </summary>
        public AccuracyStatus AccuracyStatus { get; set; } = new AccuracyStatus();
        public MainPage MainPage => mainPage;
        private MainPage mainPage;
        /// <summary>
        /// Detail page saved by SwitchMainPageContentTo for SwitchBackMainPageContent; null means
        /// the main page was created for a popup, so going back shows the summary page instead.
        /// </summary>
        private Page _previousDetailsPage;

        // Handle caller parameters 
        public ApplicationModel AppModel { get; }
        /// <summary>
        /// Passed to the account for precision limits and refresh decisions, and decides whether
        /// the DistanceUnit setter writes global settings or the local override.
        /// </summary>
        public string CallingApplicationId { get; set; }
        public bool CallerNoInstall { get; set; }
        public bool CallerLogout { get; set; }
        public string CallingPackage { get; set; }
        /// <summary>
        /// An override wins over settings even when settings hold a different code; an empty
        /// override counts as none and falls through to the settings code.
        /// </summary>
        public string DistanceUnit
        {
			get
            {
				if (!string.IsNullOrEmpty(overrideDistanceUnit))
				{
					return overrideDistanceUnit;
                }
				return AppModel.Settings.DistanceUnit.Code;
            }
		    set
		    {
				// Only the caller with this one fixed identifier changes the persisted global
				// setting; any other caller's choice stays in this instance and does not reach the
				// shared settings.
				if (CallingApplicationId == "6077c51d-23ad-40ec-9e8a-0fbca7e75bd7")
					AppModel.Settings.SetDistanceUnit(value);
				else
				{
					overrideDistanceUnit = value;
                }
			}
        }

		public bool AllowBackButton { get; set; }

        /// <summary>
        /// These command properties are expression-bodied, so each read builds a new RelayCommand
        /// around the private handler.
        /// </summary>
        public RelayCommand GNSSAccuracyTappedCommand => new RelayCommand(OnGNSSAccuracyTappedCommand);
        public RelayCommand SubscriptionTappedCommand => new RelayCommand(OnSubscriptionTappedCommandTappedCommand);
        public RelayCommand CatalystDemandTappedCommand => new RelayCommand(OnSubscriptionTappedCommandTappedCommand);
        /// <summary>
        /// Without a main page, as in modes that show a page directly, the status page replaces the
        /// whole visible page instead of opening inside the main page.
        /// </summary>
        private void OnGNSSAccuracyTappedCommand(object obj)
        {
            if (mainPage != null)
                mainPage.ShowGNSSDetailsPage();
            else
                OverlayGNSSStatus();
        }

        private void OnSubscriptionTappedCommandTappedCommand(object obj)
        {
            mainPage.ShowAccountsPage();
        }

		/// <summary>
		/// Looks up the display name for the current unit code and falls back to the raw code when
		/// none matches. SingleOrDefault throws if two available units share the code.
		/// </summary>
		public string AntennaHeightWithUnit => StringExtensions.Translate("antennaHeight") + " (" +
			(AppModel.Settings.AvailableDistanceUnits.Where(x => x.Code == DistanceUnit).Select(x => x.Name).SingleOrDefault()
			?? DistanceUnit) + ")";

        /// <summary>
        /// Converts between the stored antenna height and text in the active unit.
        /// PointAveragerData must already exist, via EnsurePointAveragerExists, before either
        /// accessor is used.
        /// </summary>
        public string AntennaHeightInConfiguredDistanceUnit
        {
            get => Format.ToDistance(PointAveragerData.AntennaHeight, false, false, DistanceUnit);
            set => PointAveragerData.AntennaHeight = Format.FromDistance(value, DistanceUnit);
        }

        public PointAveragerData PointAveragerData { get; private set; }

        public IntentCalibrationHelper IntentCalibrationHelper { get; private set; }

        /// <summary>
        /// Host callback that closes the activity with a result code and key/value pairs. Every
        /// exit path calls it with ?., so if no action was set the ending does nothing.
        /// </summary>
        private Action<ActivityResultCode, IEnumerable<Tuple<string, object>>> FinishCurrentInstance { get; set; }

        public void SetFinishInstanceAction(Action<ActivityResultCode, IEnumerable<Tuple<string, object>>> action)
        {
            FinishCurrentInstance = action;
        }

        public AppMode AppMode { get;  }

        /// <summary>
        /// Host hook that puts a page on screen; Start and the guards call it without a null check.
        /// </summary>
        public Action<Page> SetVisiblePage { get; set; }

        public ApplicationInstance(AppMode appMode)
        {
            AppMode = appMode;
            // Fetched as the global instance, so every ApplicationInstance shares one model and
            // its settings.
            AppModel = DependencyService.Get<ApplicationModel>(DependencyFetchTarget.GlobalInstance);

            AppModel.PropertyChanged += AppModel_PropertyChanged;
            AppModel.UpdateAccuracyEvent += AppModelOnUpdateAccuracyEvent;
            // Refreshing the model and then this status right away fills the bound GnssStatus
            // values before the first LatestPosition change arrives.
            AppModel.UpdateGnssStatusInfo();
            UpdateGnssStatus();
        }

        private void AppModelOnUpdateAccuracyEvent(object sender, EventArgs eventArgs)
        {
            // Passes this instance so the accuracy status can read its state, such as the distance
            // unit.
            AccuracyStatus.UpdateAccuracy(this);
        }

        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops GPS only for modes that start it in AfterLoginGate. Point measurement stops only
        /// when connecting to the instrument is allowed, the same condition used to start it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                AccuracyStatus.Dispose();

                switch (AppMode)
                {
                    case AppMode.PointMessurementOnly:
                        if (AppModel.AllowConnectToInstrument)
                            DependencyService.Get<AppController>(DependencyFetchTarget.GlobalInstance).StopGPS(PointAveragerData.PositionProcessor);
                        break;
                    case AppMode.IMUCalibration:
                    case AppMode.EbubbleCalibration:
                    case AppMode.PoleBiasAdjustment:
                        // Requires IntentCalibrationHelper, created by
                        // EnsureCalibrationHelperExists, for the three calibration modes.
                        DependencyService.Get<AppController>(DependencyFetchTarget.GlobalInstance).StopGPS(IntentCalibrationHelper.PositionProcessor);
                        break;
                }
                // Detaching here releases the shared model's references to this instance.
                AppModel.PropertyChanged -= AppModel_PropertyChanged;
                AppModel.UpdateAccuracyEvent -= AppModelOnUpdateAccuracyEvent;
            }
        }

        private void AppModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only LatestPosition changes trigger a refresh; changes to other properties are
            // ignored.
            if (e.PropertyName == "LatestPosition")
                UpdateGnssStatus();
        }

        public void Start()
        {
            // skip certain checks when certain subsystems needed
            if (AppMode == AppMode.FirmwareUpgrade)
            {
                // Firmware upgrade shows its view at once and skips permissions, network, legal
                // document and login.
                SetVisiblePage(new BasePage { Content = new FirmwareUpgradeView() });
                return;
            }

            // Every other mode enters the guard chain: permissions, then network, then legal
            // document, then login.
            ShowPermissionGuard();
        }

        /// <summary>
        /// Each guard page gets the guard method itself as its callback, so when the page finishes
        /// the same check runs again and the chain moves on only once the condition holds.
        /// </summary>
        private void ShowPermissionGuard()
        {
            if (MissingPermissionPage.HasCriticalPermissions)
                ShowNetworkGuard();
            else
            {
                if (LegalDocumentPage.ShowFirstTimeEula())
                {
                    // Load async so we will not have to wait
                    System.Threading.Tasks.Task.Run(() =>
                    {
                         // Runs in the background while the permission page is shown, so the
                         // document can be ready when the EULA guard runs. The task is not
                         // awaited.
                         LegalDocumentPage.GetLegalDocument();
                    });
                }
                SetVisiblePage(new MissingPermissionPage(ShowPermissionGuard));
            } 
        }

        /// <summary>
        /// Kept so ShowNetworkGuard can avoid covering a web login this manager is showing.
        /// </summary>
        private LoginManager loginManager;
        /// <summary>
        /// With network, continues to the EULA check. Without network, it may skip straight to
        /// login or show the missing-network page.
        /// </summary>
        private void ShowNetworkGuard()
        {
            // Bypass network prompt
            if (MissingNetworkConnectivityPage.HasNetworkConnectivity)
                ShowEulaGuard();
            else
            {
                // Do not show "missing network" screen for authenticated users
                // and do not show the "missing network" screen if Eula was not confirmed.
                if (LegalDocumentPage.ShowFirstTimeEula() 
                    || AppModel.CurrentUserAccount.IsLoggedIn() == false
                       && AppModel.CurrentUserAccount.RefreshRecommended(CallingApplicationId))
                {
                    // Do nothing
                    // (Leaving code block so it is clear why we end here if conditions are met.)
                }
                else
                {
                    // Reached offline when the EULA is accepted and the user is either logged in
                    // or no refresh is recommended for the caller. Because && binds tighter than
                    // ||, a logged-in user with an accepted EULA lands here with no network. The
                    // EULA guard can be skipped because the EULA is already accepted.
                    AfterEulaGuard();
                    return;
                }

                // The missing-network page is not pushed over an open web login. With no login
                // manager yet, the page is shown.
                if (loginManager == null || false == loginManager.WebLoginDisplayed())
                {
                    SetVisiblePage(new MissingNetworkConnectivityPage(ShowNetworkGuard));
                }
            }
        }

        /// <summary>
        /// Raised by the login manager's completion callback before AfterLoginGate runs.
        /// </summary>
        public event EventHandler AppLoginCallback;
        /// <summary>
        /// Shows the legal document page until it is accepted; the page calls back here to check
        /// again.
        /// </summary>
        private void ShowEulaGuard()
        {
            if (LegalDocumentPage.ShowFirstTimeEula())
            {
                // Display Privacy policy
                SetVisiblePage(new LegalDocumentPage(ShowEulaGuard));
                return;
            }

            AfterEulaGuard();

        }

        /// <summary>
        /// Account-based modes start a LoginManager that later calls AfterLoginGate. GnssStatus
        /// mode shows its status page directly with no login. An unlisted mode, such as
        /// FirmwareUpgrade, throws.
        /// </summary>
        private void AfterEulaGuard()
        {
            switch (AppMode)
            {
                case AppMode.MainScreen:
                case AppMode.LoginOnly:
                case AppMode.PointMessurementOnly:
                case AppMode.ShowOnDemand:
                case AppMode.CorrectionSourceSettings:
                case AppMode.IMUCalibration:
                case AppMode.EbubbleCalibration:
                case AppMode.PoleBiasAdjustment:

                    // Check account & services used
                    loginManager = StartLoginManager();

                    break;

                case AppMode.GnssStatus:
                    SetVisiblePage(new GnssStatusPage(this));
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        internal LoginManager StartLoginManager()
        {
            // This lambda is the login completion callback. It raises AppLoginCallback for any
            // subscribers, then always continues with AfterLoginGate using the same three
            // arguments.
            return new LoginManager(this, (activityResultCode, resultData, returnToCaller) =>
            {
                if (AppLoginCallback != null && AppLoginCallback.GetInvocationList().Length > 0)
                {
                    Console.WriteLine("AppLoginCallback?.Invoke");
                    AppLoginCallback?.Invoke(this, new EventArgs());
                }
                else
                {
                    Console.WriteLine("No  App login Call backs registered");
                }


                AfterLoginGate(activityResultCode, resultData, returnToCaller);
            });
        }

	    /// <summary>
	    /// A logged-out user who is not returning to the caller goes back to the network guard.
	    /// With network, that repeats the EULA check and creates a fresh LoginManager, so login is
	    /// retried until it succeeds.
	    /// </summary>
	    private void AfterLoginGate(ActivityResultCode activityResultCode, IEnumerable<Tuple<string, object>> resultData, bool returnToCaller)
        {

            // Block access to certain applications until user is logged in
            if (AppModel.CurrentUserAccount.IsLoggedIn() == false 
                && false == returnToCaller)
            {
				ShowNetworkGuard();
                return;
            }

            // A caller that failed validation gets its "Unauthorized App" result, not the page.
            if (activityResultCode == ActivityResultCode.Cancelled)
            {
                // The login result code and data are passed to the host unchanged.
                EndActivity(activityResultCode, resultData);
                return;
            }

            switch (AppMode)
            {
                case AppMode.MainScreen:
                    // Instrument info is refreshed before the main page is built for the default
                    // screen.
                    AppModel.UpdateInstrumentInfo();
                    mainPage = new MainPage(this, null);
                    SetVisiblePage(mainPage);
                    break;

                case AppMode.LoginOnly:
                    // Close Activity for login only mode.  No need to show summary page.
                    EndActivity(activityResultCode, resultData);
                    break;

                // Requires PointAveragerData, from EnsurePointAveragerExists. GPS starts on its
                // processor before the page is shown and is stopped by Dispose or by the finish
                // command. If connecting is not allowed, the activity ends as cancelled with no
                // page.
                case AppMode.PointMessurementOnly:
                    if (AppModel.AllowConnectToInstrument)
                    {
                        DependencyService.Get<AppController>(DependencyFetchTarget.GlobalInstance).StartGPS(PointAveragerData.PositionProcessor, false);
                        SetVisiblePage(new PointMessurementPage(this, CancelActivity));
                    }
                    else
                        CancelActivity();

                    break;

                // The three calibration modes share IntentCalibrationHelper's processor and need
                // EnsureCalibrationHelperExists first. Each starts GPS, then shows its page, or
                // cancels when connecting is not allowed.
                case AppMode.IMUCalibration:
                    if (AppModel.AllowConnectToInstrument)
                    {
                        DependencyService.Get<AppController>(DependencyFetchTarget.GlobalInstance).StartGPS(IntentCalibrationHelper.PositionProcessor, false);
                        SetVisiblePage(new IMUCalibrationPage(this, CancelActivity));
                    }
                    else
                        CancelActivity();
                    break;

                case AppMode.EbubbleCalibration:
                    if (AppModel.AllowConnectToInstrument)
                    {
                        DependencyService.Get<AppController>(DependencyFetchTarget.GlobalInstance).StartGPS(IntentCalibrationHelper.PositionProcessor, false);
                        SetVisiblePage(new EBubbleCalibrationPage(this, CancelActivity));
                    }
                    else
                        CancelActivity();
                    break;

                case AppMode.PoleBiasAdjustment:
                    if (AppModel.AllowConnectToInstrument)
                    {
                        DependencyService.Get<AppController>(DependencyFetchTarget.GlobalInstance).StartGPS(IntentCalibrationHelper.PositionProcessor, false);
                        SetVisiblePage(new PoleBiasCalibrationPage(this, CancelActivity));
                    }
                    else
                        CancelActivity();
                    break;

                case AppMode.GnssStatus:
                    // Unlike the bare page AfterEulaGuard shows for this mode, here the status
                    // page sits inside the main page's navigation.
                    mainPage = new MainPage(this, new NavigationPage(new GnssStatusPage(this)));
                    SetVisiblePage(mainPage);
                    break;

                case AppMode.ShowOnDemand:
                    mainPage = new MainPage(this, new NavigationPage(new OnDemandPage(this)));
                    SetVisiblePage(mainPage);
                    break;

                case AppMode.CorrectionSourceSettings:
                    mainPage = new MainPage(this, new NavigationPage(new GnssSettingsPage(this)));
                    SetVisiblePage(mainPage);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OverlayGNSSStatus()
        {
            // Replaces the whole visible page rather than the main page's detail.
            SetVisiblePage(new GnssStatusPage(this));
        }

        /// <summary>
        /// Each call overwrites the saved page, so only one level of back is kept. From the
        /// summary, switching to A and then B and going back shows A, and going back again shows A
        /// again.
        /// </summary>
        public void SwitchMainPageContentTo(Page page)
        {
            if (mainPage != null)
            {
				_previousDetailsPage = mainPage.Detail;
                mainPage.Detail = new NavigationPage(page);
            }
			else // a popup page not launched in the main page.
			{
				_previousDetailsPage = null;
                mainPage = new MainPage(this, new NavigationPage(page));
			}
		}

		/// <summary>
		/// Requires a main page. With no saved detail, as in the popup case, it shows the summary
		/// page instead.
		/// </summary>
		public void SwitchBackMainPageContent()
		{
			if (_previousDetailsPage != null)
				mainPage.Detail = _previousDetailsPage;
		    else
                mainPage.ShowSummaryPage();
        }

        /// <summary>
        /// Runs after an intent page finishes. Measurement and calibration modes show their page
        /// again; status, correction-source and on-demand modes end the activity with OK. Other
        /// modes throw.
        /// </summary>
        public void AfterIntentPage()
        {
            switch (AppMode)
            {
                case AppMode.PointMessurementOnly:
                    SetVisiblePage(new PointMessurementPage(this, CancelActivity));
                    break;

                case AppMode.GnssStatus:
                    // Close Activity
                    EndActivity(ActivityResultCode.OK, new List<Tuple<string, object>>());
                    break;

                case AppMode.CorrectionSourceSettings:
                    // Close Activity
                    EndActivity(ActivityResultCode.OK, new List<Tuple<string, object>>());
                    break;

                case AppMode.ShowOnDemand:
                    // Close Activity
                    EndActivity(ActivityResultCode.OK, new List<Tuple<string, object>>{
                            new Tuple<string, object>("currentClaim", AppModel.PaygVM.PaygClaim?.ToString() ?? StringExtensions.Translate("noOnDemandClaimSelected")),
                            new Tuple<string, object>("claimCountdown", AppModel.PaygVM.PaygClaim != null ? AppModel.PaygVM.PaygCountdown : null) });
                    break;

                case AppMode.IMUCalibration:
                    SetVisiblePage(new IMUCalibrationPage(this, CancelActivity));
                    break;

                case AppMode.EbubbleCalibration:
                    SetVisiblePage(new EBubbleCalibrationPage(this, CancelActivity));
                    break;

                case AppMode.PoleBiasAdjustment:
                    SetVisiblePage(new PoleBiasCalibrationPage(this, CancelActivity));
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void EndActivity(ActivityResultCode resultCode, IEnumerable<Tuple<string, object>> resultData)
        {
            FinishCurrentInstance?.Invoke(resultCode, resultData);
        }

        /// <summary>
        /// Given as the cancel callback to measurement and calibration pages; it returns Cancelled
        /// with an empty list.
        /// </summary>
        internal void CancelActivity()
        {
            FinishCurrentInstance?.Invoke(ActivityResultCode.Cancelled, new List<Tuple<string, object>>());
        }

        /// <summary>
        /// Rebuilds every GnssStatus string from the latest position in the active unit. A null or
        /// invalid position resets them to placeholders, and the correction status line is computed
        /// in both cases.
        /// </summary>
        public void UpdateGnssStatus()
        {
            var position = AppModel.LatestPosition;
			var distanceUnit = DistanceUnit;

			var account = AppModel.CurrentUserAccount;
            var gnssHelper = AppModel.GnssHelper;

            // Comparing ?. with != true treats both a null position and IsValid() returning false
            // as invalid.
            if (position?.IsValid() != true)
            {
                GnssStatus.HorizontalPrecision = Format.ToAccuracy(double.NaN, distanceUnit);
                GnssStatus.VerticalPrecision = Format.ToAccuracy(double.NaN, distanceUnit);

                GnssStatus.SetLatitude(null, false);
                GnssStatus.SetLongitude(null, false);

                GnssStatus.Height = "--";
                GnssStatus.Elevation = "--";
                GnssStatus.Location = "" + StringExtensions.Translate("latitude") + ": --" + "\n" +
                                       StringExtensions.Translate("longitude") + ": --" + "\n" +
                                       StringExtensions.Translate("height") + ": --";

                GnssStatus.SourceReferenceFrame = "";
                GnssStatus.TargeteReferenceFrame = "";
                GnssStatus.GeoidModel = string.Empty;
			}
            else
            {
                // Precision is floored at 0.01 before formatting, so a reported 0 or 0.004 is
                // shown as 0.01.
                GnssStatus.HorizontalPrecision = Format.ToAccuracy(Math.Max(0.01, position.HPrecision), distanceUnit);
                GnssStatus.VerticalPrecision = Format.ToAccuracy(Math.Max(0.01, position.VPrecision), distanceUnit);

                // True when the account's limit for this caller is below 0.05; for example, 0.01
                // gives true and 0.1 gives false. The flag is passed to each coordinate, height
                // and elevation formatter below.
                bool precisionIsBad = account.GetPrecisionLimit(CallingApplicationId) < .05;
                GnssStatus.SetLatitude(position.Latitude, precisionIsBad);
                GnssStatus.SetLongitude(position.Longitude, precisionIsBad);

                // The ?? "" keeps the property non-null if the formatter returns null.
                GnssStatus.Height = Format.ToDistance(position.Height, precisionIsBad,true, distanceUnit) ?? "";
                GnssStatus.Elevation = Format.ToDistance(position.Elevation, precisionIsBad, true, distanceUnit) ?? "";


                //Update position
                GnssStatus.Location = "" + StringExtensions.Translate("latitude") + ": " + Format.ToLatitude(position.Latitude, precisionIsBad) + "\n" +
                                          StringExtensions.Translate("longitude") + ": " + Format.ToLongitude(position.Longitude, precisionIsBad) + "\n" +

                                          StringExtensions.Translate("height") + ": " + Format.ToDistance(position.Height, precisionIsBad, true, distanceUnit);

                GnssStatus.GeoidModel = position.GeoidModel;

                // Shown as display name and epoch with two decimals, so an epoch of 2010 appears
                // as 2010.00. A frame of Off leaves the text empty.
                if (position.SourceReferenceFrame != ReferenceFrameHelper.ReferenceFrameExt.Off)
                    GnssStatus.SourceReferenceFrame = string.Format("{0}; {1:F2}", ReferenceFrameHelper.ReferenceFrameToDisplayString(position.SourceReferenceFrame), position.SourceReferenceFrameEpoch);
                else
                    GnssStatus.SourceReferenceFrame = "";

                if (position.TargetReferenceFrame != ReferenceFrameHelper.ReferenceFrameExt.Off)
                {
                    var targetRefFrame = string.Format("{0}; {1:F2}", ReferenceFrameHelper.ReferenceFrameToDisplayString(position.TargetReferenceFrame), position.TargetReferenceFrameEpoch);
                    // The EPSG code is appended only when present; code 4326 adds "; EPSG4326".
                    if (!string.IsNullOrEmpty(position.TargetEPSGCode))
                        targetRefFrame += "; EPSG" + position.TargetEPSGCode;
                    GnssStatus.TargeteReferenceFrame = targetRefFrame;

                }
                else
                    GnssStatus.TargeteReferenceFrame = "";
            }

			// The order of checks matters. No bytes and no correction started gives the no-data
			// text even when a position exists. Otherwise, a null position gives an empty text. A
			// CorrectionAge of -1 shows only the rate; for example, age 2 with 512 bytes gives "2
			// sec; 512 bytes/second".
			var bytesReceivedPerSecond = gnssHelper.BytesPerSecondReceived();
			var startedReceivingCorrectionData = gnssHelper.HasStartedReceivingCorrectionData();
			if (bytesReceivedPerSecond == 0 && !startedReceivingCorrectionData)
			{
				GnssStatus.GNSSCorrectionStatus = StringExtensions.Translate("noDataReceived");
			}
			else if (position == null)
			{
				GnssStatus.GNSSCorrectionStatus = "";
			}
			else if (position.CorrectionAge == -1)
			{
				GnssStatus.GNSSCorrectionStatus = $"{bytesReceivedPerSecond} bytes/second";
			}
			else
			{
				GnssStatus.GNSSCorrectionStatus = $"{position.CorrectionAge} sec; {bytesReceivedPerSecond} bytes/second";
			}

			// The local NTRIP suffix is appended to whichever text was chosen above.
			if (startedReceivingCorrectionData && gnssHelper.UsingLocalNTRIP())
			{
				GnssStatus.GNSSCorrectionStatus += $"; {StringExtensions.Translate("localNtrip")}";
			}
        }

        /// <summary>
        /// This is a lazy iterator: the account, network and hardware queries run as the caller
        /// enumerates, not when the method is called. Logged-in users get identity, token and
        /// precision entries, and logged-out users get only the refresh flag.
        /// </summary>
        public IEnumerable<Tuple<string, object>> GetStatusBundle()
        {
            var account = AppModel.CurrentUserAccount;

            if (account.IsLoggedIn())
            {
                yield return new Tuple<string, object>("accountName", account.AccountName);
                yield return new Tuple<string, object>("accountTID", account.AccountTID);
                yield return new Tuple<string, object>("accountJWT", account.IDToken);
                yield return new Tuple<string, object>("accountAT", account.AccessToken);
                // When logged in, the flag is true only when offline and a refresh is recommended;
                // when logged out, it is true whenever the device is offline.
                yield return new Tuple<string, object>("accountRefreshRecommended", DependencyService.Get<IOsSpecific>(DependencyFetchTarget.GlobalInstance).HasNetworkConnectivity == false && account.RefreshRecommended(CallingApplicationId));
                yield return new Tuple<string, object>("subscriptionPrecision", account.GetPrecisionLimit(CallingApplicationId));
                yield return new Tuple<string, object>("badPrecisionThreshold", account.GetBadPrecisionThreshold(CallingApplicationId));
                yield return new Tuple<string, object>("goodPrecisionThreshold", account.GetGoodPrecisionThreshold(CallingApplicationId));
            }
            else
            {
                yield return new Tuple<string, object>("accountRefreshRecommended", DependencyService.Get<IOsSpecific>(DependencyFetchTarget.GlobalInstance).HasNetworkConnectivity == false);
            }

            yield return new Tuple<string, object>("distanceUnit", DistanceUnit);
            // Sent as the inverse of the service's okay flag.
            yield return new Tuple<string, object>("componentInstallationNeeded", !AppModel.InstallHelper.CatalystServiceIsOkay);
            var supportResult = CatalystDA1HardwareHelper.IsCatalystDA1Supported();
            int deviceHardwareSupport = 0;
            // Maps the hardware support result to 0 through 3. A result not listed keeps 0, the
            // same as GOOD.
            switch (supportResult)
            {
                case CatalystSupportResult.GOOD:
                    deviceHardwareSupport = 0;
                    break;

                case CatalystSupportResult.MARGINAL:
                    deviceHardwareSupport = 1;
                    break;

                case CatalystSupportResult.NOT_SUPPORTED:
                    deviceHardwareSupport = 2;
                    break;

                case CatalystSupportResult.UNKNOWN:
                    deviceHardwareSupport = 3;
                    break;
            }
            yield return new Tuple<string, object>("deviceHardwareSupport", deviceHardwareSupport);
        }

        /// <summary>
        /// Created once; later calls keep the existing object, so its antenna height and processor
        /// persist for the launch.
        /// </summary>
        public void EnsurePointAveragerExists()
        {
            if (PointAveragerData == null)
                PointAveragerData = new PointAveragerData(this);
        }

        /// <summary>
        /// Created once; the calibration modes in AfterLoginGate, AfterIntentPage and Dispose all
        /// use this helper's processor.
        /// </summary>
        public void EnsureCalibrationHelperExists()
        {
            if (IntentCalibrationHelper == null)
                IntentCalibrationHelper = new IntentCalibrationHelper(this);
        }

        public void FinishIntentCalibration(bool result, Dictionary<string, object> data)
        {
            LOG.I("FinishIntentCalibration");
            // The flag is cleared before StopGPS, so any cleanup that StopGPS triggers sees it
            // false.
            IntentCalibrationHelper.PositionProcessor.CancelActivityOnCleanup = false;
            DependencyService.Get<AppController>(DependencyFetchTarget.GlobalInstance).StopGPS(IntentCalibrationHelper.PositionProcessor);
            // A result of true maps to OK and false to Cancelled; the dictionary entries are
            // passed as tuples.
            FinishCurrentInstance?.Invoke(result ? ActivityResultCode.OK : ActivityResultCode.Cancelled, 
                data.Select(x => new Tuple<string, object>(x.Key, x.Value)));
        }

        public RelayCommand ResetPointAveragerCommand => new RelayCommand(ExecuteResetPointAveragerCommand);
        private void ExecuteResetPointAveragerCommand(object obj)
        {
            // Requires PointAveragerData; it delegates to the processor's Reset.
            PointAveragerData.PositionProcessor.Reset();
        }

        public RelayCommand FinishPointAveragerCommand => new RelayCommand(ExecuteFinishPointAveragerCommand);
        private void ExecuteFinishPointAveragerCommand(object obj)
        {
            LOG.I("HereActivity : Return()");
            // The best position and averager are read before StopGPS, while the processor is still
            // running.
            var bestPosition = PointAveragerData.PositionProcessor.BestSoFar(true);
            var averager = PointAveragerData.PositionProcessor.averager;
            // Cleared before stopping GPS, as in FinishIntentCalibration, so cleanup during
            // StopGPS sees it false.
            PointAveragerData.PositionProcessor.CancelActivityOnCleanup = false;
            DependencyService.Get<AppController>(DependencyFetchTarget.GlobalInstance).StopGPS(PointAveragerData.PositionProcessor);

            var result = new Dictionary<string, object>();

            // Send back account information
            if (AppModel.CurrentUserAccount.IsLoggedIn())
            {
                LOG.I("HereActivity : returning account details");
                result.Add("accountName", AppModel.CurrentUserAccount.AccountName);
                result.Add("accountTID", AppModel.CurrentUserAccount.AccountTID);
            }

            // Without a best position, the host receives only account entries, or nothing at all.
            if (bestPosition != null)
            {
                result.Add("name", PointAveragerData.PointName);
                result.Add("comment", PointAveragerData.Comments);

                result.Add("latitude", bestPosition.Latitude);
                result.Add("longitude", bestPosition.Longitude);
                result.Add("height", bestPosition.Height);
                result.Add("elevation", bestPosition.Elevation);
                result.Add("heightAtGround", PointAveragerData.PositionProcessor.HeightAtGround(bestPosition));
                result.Add("antennaHeight", PointAveragerData.AntennaHeight);

                result.Add("horizontalPrecision", bestPosition.HPrecision);
                result.Add("verticalPrecision", bestPosition.VPrecision);

                result.Add("sampleCount", averager.PositionCount());
                // Added only when the code parses as an integer, so "4326" becomes 4326 and an
                // empty or null code leaves the key out.
                if (int.TryParse(bestPosition.TargetEPSGCode, out int epsgCode))
                    result.Add("EPSGCode", epsgCode);
            }

            FinishCurrentInstance?.Invoke(ActivityResultCode.OK, result.Select(x => new Tuple<string, object>(x.Key, x.Value)));
        }

        public RelayCommand ShowGNSSStatusCommand => new RelayCommand(ExecuteShowGNSSStatusCommand);
        private void ExecuteShowGNSSStatusCommand(object obj)
        {
            OverlayGNSSStatus();
        }

        public RelayCommand SetupMockLocationSharingCommand => new RelayCommand(ExecuteSetupMockLocationSharingCommand);
        private void ExecuteSetupMockLocationSharingCommand(object obj)
        {
            // The setup page gets AfterSetupMockLocationPage as its completion callback.
            SetVisiblePage(new SetupMockLocationPage(AfterSetupMockLocationPage));
        }

        private void AfterSetupMockLocationPage()
        {
            // Returns to the main page, then reads the mock location state again, so the model
            // flag reflects what the user just configured.
            SetVisiblePage(mainPage);
            AppModel.IsMockLocationSharingSetup = AppModel.GnssHelper.IsMockLocationSetup();
        }

        public RelayCommand OpenMockSystemSettingsCommand => new RelayCommand(ExecuteOpenMockSystemSettingsCommand);
        private void ExecuteOpenMockSystemSettingsCommand(object obj)
        {
            // Opens the operating system's mock location settings through the platform service.
            DependencyService.Get<IOsSpecific>(DependencyFetchTarget.GlobalInstance).OpenMockSystemSettings();
        }
    }
}
