/*
 * Gathers settings, account licence state, receiver status and satellite tracking into bindable
 * properties and commands for the pages. The constructor loads settings and builds the GNSS
 * helper, then posts event wiring, the first UI refresh and a repeating timer to the main thread.
 * After that, settings changes, GNSS helper property changes, antenna events, USB changes and
 * timer ticks drive the state. Assigning a new LatestPosition runs UpdateUI, which refreshes the
 * instrument and subscription texts, rebuilds the satellite list and per-constellation counts, and
 * raises the satellite and accuracy events. Starting and stopping positioning goes through the
 * IsGnssRunning setter, and token refresh, developer codes and firmware-update prompts are handled
 * in the same model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TMM.Annotations;
using TMM.Model.BusinessLogic;
using TMM.Model.Data;
using TMM.Pages.ViewModels;
using TMM.Resx;
using Brimeto.Ssi.DriverManagement;
using Brimeto.Ssi.Interfaces.Gnss;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using OBVIBEX;


namespace TMM
{
  public class ApplicationModel : BaseViewModel
  {
    /// <summary>
    /// Every licence query on the current account (days remaining, precision limit, expiry, SKU,
    /// short name, notes) is keyed by this id.
    /// </summary>
    private const string AppId = "APP_ID_PLACEHOLDER";

    private readonly DateTime appModelCreationTime = DateTime.Now;
    /// <summary>
    /// Counts unknown developer codes. HandleApplyDeveloperOptionCommand refuses all codes once
    /// this exceeds 3, and nothing shown here resets it.
    /// </summary>
    private int wrongDeveloperCodeEnteredCounter;
    private string connectStatusTitle;
    private string connectStatusMessage;
    private string connectWithTitle;
    private Position latestPosition;
    private bool isMockLocationSharingSetup;
    private string gnssStatusSummary;
    private string subscriptionSummary;
    private Timer ticker;
    /// <summary>
    /// NaN means the available firmware version has not been fetched yet. EvaluateFirmwareUpdate
    /// fills it on first need and reuses it after that.
    /// </summary>
    private double firmwareVersion = double.NaN;
    private DateTime lastUserTokenRefresh = DateTime.Now;
    private bool isDA1FirmwareUpdateNotificationVisible = false;
    private bool isDA2FirmwareUpdateNotificationVisible = false;
    /// <summary>
    /// Non-null once a firmware update has been started from this model. TickTock advances its
    /// elapsed time while it reports InProgress.
    /// </summary>
    private FirmwareUpdateState firmwareUpdate;
    internal readonly TPSDKHelper GnssHelper;
    private bool _anotherLoginRunning = false;
    private string _signinState = StringExtensions.Translate("signingIn");
    /// <summary>
    /// Starts signalled. The AnotherLoginRunning setter resets it while a login runs, so readers of
    /// that property block until the flag is cleared.
    /// </summary>
    private readonly ManualResetEvent _forLogin = new ManualResetEvent(true);
    private string subscription;
    private string correctionStatus;
    private string licExpiry;
    /// <summary>
    /// Starts true, so the accuracy display stays blocked until UpdateGnssStatusInfo sees the
    /// connected state.
    /// </summary>
    private bool accuracyDisplayBlocked = true;
    private bool showGpsWaitCountDown;
    /// <summary>
    /// Guards RefreshUserToken(string, out string) against overlapping runs. SetAccount also clears
    /// it.
    /// </summary>
    private bool userTokenRefreshRunning;

    public string AppVersion { get; set; }

    public string BBServiceVersion
    {
      get
      {
        return InstallHelper.BBServiceVersion();
      }
    }

    public string DeviceName { get; set; }

    public string DeviceSerial
    {
      get
      {
        return DependencyService.Get<IOsSpecific>().HardwareInfo.Serial;
      }
    }

    public string DeviceID { get; set; }

    public SubscriptionManager SubscriptionManager { get; set; } = new SubscriptionManager();

    public Status Status { get; set; } = new Status();

    public SupportManager Support { get; } = new SupportManager();

    public string SigninState
    {
      get
      {
        return _signinState;
      }
      set
      {
        if (value != _signinState)
        {
          _signinState = value;
          OnPropertyChanged("SigninState");
        }
      }
    }

    public bool AnotherLoginRunning
    {
      get
      {
        // The getter waits on the reset event, so a read blocks the calling thread until the
        // setter is given false and signals it again.
        _forLogin.WaitOne();
        return _anotherLoginRunning;
      }
      set
      {
        _anotherLoginRunning = value;

        if (_anotherLoginRunning) // true if a login is already running
        {
          _forLogin.Reset();
          // The setter writes the backing field directly, so the new sign-in text does not pass
          // through the SigninState setter and raises no change event.
          _signinState = StringExtensions.Translate("anotherSignin");
        }
        else
        {
          _forLogin.Set();
          _signinState = StringExtensions.Translate("signingIn");
        }
      }
    }

    public string EndpointMode
    {
      get
      {
        // The "Production" server type is shown as an empty string. Any other type name is
        // returned unchanged, so only non-production endpoints are displayed.
        string it = DependencyService.Get<Settings>().UsedServerType;
        return it == "Production" ? "" : it;
      }
    }

    public bool AllowConnectToInstrument
    {
      get
      {
        return InstrumentIsSelected && InstrumentSupported;
      }
    }

    public bool InstrumentSupported
    {
      get
      {
        // Only InstrumentType.CatalystDA1 needs a hardware check. Every other instrument type
        // counts as supported, and DA1 counts unless the check reports NOT_SUPPORTED.
        return DependencyService.Get<Settings>().CurrentInstrumentType != InstrumentType.CatalystDA1 ||
               CatalystDA1HardwareHelper.IsCatalystDA1Supported() != CatalystSupportResult.NOT_SUPPORTED;
      }
    }

    public Settings Settings
    {
      get
      {
        return DependencyService.Get<Settings>();
      }
    }

    public bool HasSatellites
    {
      get
      {
        return Satellites.Count > 0;
      }
    }

    public string SatelliteCountTrackedText
    {
      get
      {
        // A satellite counts as tracked when its Flags string has no '-' character. UpdateUI
        // copies the flags from TrackingState.Attribute.
        int inView = Satellites.Count(x => !x.Flags.Contains('-'));
        return inView.ToString();
      }
    }

    public string SatelliteCountUsedText
    {
      get
      {
        // A satellite counts as used when its Flags string contains 'U'.
        int used = Satellites.Count(x => x.Flags.Contains('U'));
        return used.ToString();
      }
    }

    public ObservableCollection<SatelliteStatus> Satellites { get; set; }


    public Account CurrentUserAccount { get; private set; }

    public InstallHelper InstallHelper { get; }

    /// <summary>
    /// Fires on every add, remove or clear of Satellites, so the tracked count and HasSatellites
    /// refresh even when UpdateUI only shrinks the list. The used count is raised separately from
    /// UpdateUI.
    /// </summary>
    private void SatellitesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
    {
      OnPropertyChanged("SatelliteCountTrackedText");
      OnPropertyChanged("HasSatellites");
    }

    public void StartLogging()
    {
      // Reads the app version and device name into this model's properties before logging them, so
      // bindings can also use these values.
      var os = DependencyService.Get<IOsSpecific>();
      AppVersion = os.AppVersion;
      DeviceName = os.DeviceName;
      LOG.I("---- ---- ---- ---- ----");
      LOG.I("TMM Version: " + AppVersion);
      DateTime time = DateTime.Now;
      LOG.I(string.Format("Local time:  {0:yyyyMMdd HH:mm:ss}", time));
      IHardwareInfo info = DependencyService.Get<IOsSpecific>().HardwareInfo;
      LOG.I("Device: " + info.Manufacturer + " " + info.Model);
      LOG.I("Serial No: " + DeviceSerial);
      LOG.I("System version: " + info.Platform + " " + info.OsVersion);
      LOG.I("Device name: " + DeviceName);
      LOG.StartMemoryLogger(300000);
    }

    public ApplicationModel()
    {
      // Keeps date-looking JSON strings as plain strings instead of converting them to DateTime,
      // for every JsonConvert call that relies on the default settings.
      JsonConvert.DefaultSettings = () =>
      {
        return new JsonSerializerSettings
        {
          DateParseHandling = DateParseHandling.None
        };
      };
      // Legacy files are synced before settings are loaded, and settings are loaded before logging
      // starts and the GNSS helper is created, because the later steps read Settings.
      DependencyService.Get<AppController>().SyncLegacyFiles();
      Settings.LoadSettings();
      StartLogging();
      // GnssHelper must exist before IsMockLocationSharingSetup is assigned and before
      // EvaluateFirmwareUpdate runs, because both call into it.
      GnssHelper = new AndroidTPSDKHelper(this);
      IsMockLocationSharingSetup = GnssHelper.IsMockLocationSetup();
      SetupLocalization();
      CurrentUserAccount = new Account();
      Satellites = new ObservableCollection<SatelliteStatus>();
      Satellites.CollectionChanged += SatellitesOnCollectionChanged;
      InstallHelper = DependencyService.Get<InstallHelper>();
      // Clears the stored last-displayed value of the licence expiry warning on every construction
      // of this model.
      Settings.LicenseExpiryWarningLastDisplayed = 0;
      EvaluateFirmwareUpdate();
      PaygVM = new PaygVM();

      // Event subscriptions, the first UI refresh, Payg initialisation, the device id fetch, the
      // timer and the USB listener are all posted to the main thread as one action.
      Device.BeginInvokeOnMainThread(() =>
      {
        CatalystDA1HardwareHelper.ConnectedAntennaChanged += CatalystHardwareHelperOnConnectedAntennaChanged;
        UpdateUI();
        PaygVM.Init();
        SubscriptionManager.LinkEvents(PaygVM);
        GnssHelper.PropertyChanged += GnssHelperOnPropertyChanged;
        Settings.PropertyChanged += SettingsOnPropertyChanged;
        AsyncFetchDeviceID();
        // The first tick comes after 500 ms. After that it repeats every 500 ms for
        // InstrumentType.CatalystDA1 and every 30000 ms (30 s) for other instruments.
        // SettingsOnPropertyChanged applies the same rule when the instrument type changes.
        ticker = new Timer((o) => TickTock(), null, 500, DependencyService.Get<Settings>().CurrentInstrumentType == InstrumentType.CatalystDA1 ? 500 : 30000);
        // USB attach and detach also run CheckAntenna, so antenna changes are noticed between
        // timer ticks.
        DependencyService.Get<IOsSpecific>().RegisterUSBChangeListener(CheckAntenna);
      });
      // UpdateUI indexes this list by the numeric value of SatelliteType, so the entries must stay
      // in enum order. A type whose value is at or past the list count is listed as a satellite
      // but left out of the totals.
      ConstellationTable = new List<ConstellationSummary>
      {
        new ConstellationSummary { Type = SatelliteType.GPS, Used = 0, Tracked = 0 },
        new ConstellationSummary { Type = SatelliteType.GLONASS, Used = 0, Tracked = 0 },
        new ConstellationSummary { Type = SatelliteType.Galileo, Used = 0, Tracked = 0 },
        new ConstellationSummary { Type = SatelliteType.BeiDou, Used = 0, Tracked = 0 },
        new ConstellationSummary { Type = SatelliteType.QZSS, Used = 0, Tracked = 0 },
        new ConstellationSummary { Type = SatelliteType.IRNSS, Used = 0, Tracked = 0 },
        new ConstellationSummary { Type = SatelliteType.NAVIC, Used = 0, Tracked = 0 },
        new ConstellationSummary { Type = SatelliteType.SBAS, Used = 0, Tracked = 0 }
      };
    }

    private static void SetupLocalization()
    {
      // Writes every embedded resource name in the resources assembly to the debug output.
      foreach (var res in typeof(TMM.Resx.AppResources).GetTypeInfo().Assembly.GetManifestResourceNames())
      {
        Debug.WriteLine(res);
      }

      // The culture is taken from the platform only on iOS and Android. On other platforms
      // AppResources keeps its default culture.
      if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
      {
        var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
        TMM.Resx.AppResources.Culture = ci;
        DependencyService.Get<ILocalize>().SetLocale(ci);
      }
    }

    internal void Cleanup()
    {
      // Any exception from the GNSS helper shutdown is logged and swallowed, so Cleanup does not
      // throw to its caller.
      try
      {
        GnssHelper.Cleanup();
      }
      catch (Exception e)
      {
        LOG.E("Cleanup", e);
      }
    }

    /// <summary>
    /// Runs on the timer's thread, not the main thread. Each call re-checks the antenna, retries
    /// the device id fetch while it is still empty, advances a running firmware update and
    /// initialises the geoid cache when needed.
    /// </summary>
    public void TickTock()
    {
      CheckAntenna();
      AsyncFetchDeviceID();
      if (FirmwareUpdate != null && FirmwareUpdate.InProgress())
      {
        FirmwareUpdate.ProgressElapsedTime();
      }

      RefreshUserToken();
      GeoData.InitializeGeoidModelCacheIfNecessary();
    }

    /// <summary>
    /// Detects connect and disconnect by comparing whether ConnectedAntenna() returned a device
    /// before and after CheckCatalystAntenna. The alert and the service version log happen only on
    /// the not-connected to connected transition.
    /// </summary>
    private void CheckAntenna()
    {
      var before = CatalystDA1HardwareHelper.ConnectedAntenna() != null;
      var helper = new CatalystDA1HardwareHelper();
      helper.CheckCatalystAntenna();
      var after = CatalystDA1HardwareHelper.ConnectedAntenna() != null;
      if (after && !before)
      {
        CatalystDA1HardwareHelper.ConnectedAntenna().LOG();
        DependencyService.Get<IMessage>().ShortAlert(StringExtensions.Translate("catalystAntennaConnected"));

        var version = this.BBServiceVersion;
        if (!string.IsNullOrEmpty(version))
        {
          LOG.I("Catalyst Service: " + version);
        }
      }
      else if (!after & before)
      {
        LOG.I("Antenna disconnected");
      }
    }

    private void RefreshUserToken()
    {
    }

    private void AsyncFetchDeviceID()
    {
      // Returns at once when DeviceID is already set. Otherwise the lookup runs on a worker task,
      // and a null id or an exception stores an empty string, so the next timer tick tries again.
      if (!string.IsNullOrEmpty(DeviceID))
      {
        return;
      }
      Task.Run(() =>
      {
        string deviceId = "";
        try
        {
          var advertisingId = DependencyService.Get<IOsSpecific>().GetAdvertisingDeviceId();
          if (advertisingId != null)
            deviceId = advertisingId;
        }
        catch (Exception e)
        {
          LOG.E("Failed to get unique device ID", e);
        }
        DeviceID = deviceId;
      });
    }

    private void CatalystHardwareHelperOnConnectedAntennaChanged(object o, EventArgs eventArgs)
    {
      // Antenna changes re-run the firmware check, because whether an update is required depends
      // on the connected device's version.
      EvaluateFirmwareUpdate();
    }

    private void GnssHelperOnPropertyChanged(object o, PropertyChangedEventArgs args)
    {
      // Only GnssStatusInfo changes are acted on here. Other helper property changes are ignored.
      if (args.PropertyName == "GnssStatusInfo")
      {
        UpdateGnssStatusInfo();
      }
    }

    private void SettingsOnPropertyChanged(object o, PropertyChangedEventArgs args)
    {
      // Dispatches by property name. Sharing changes re-apply the mock location state and status
      // text, and instrument or Bluetooth address changes reset the receiver. A firmware flag
      // change re-runs the update check, and Payg claim and duration changes are forwarded to
      // PaygVM.
      if (args.PropertyName == "IsSharingLocation")
      {
        CheckAndSetMockSharingState();
        UpdateGnssStatusInfo();
      }
      else if (args.PropertyName == "CurrentInstrumentType" || args.PropertyName == "BluetoothAddress")
      {
        // The receiver model is reset on the calling thread. Stopping GPS, the install status
        // update and the timer change run on a worker task.
        GnssHelper.ResetReceiverModel();
        Task.Run(() =>
        {
          DependencyService.Get<AppController>().StopAllGPS();
          if (args.PropertyName == "CurrentInstrumentType")
          {
            InstallHelper.UpdateInstallStatus();
            // Re-times the ticker with the same 500 ms / 30000 ms rule as the constructor, with
            // the next tick 500 ms away.
            ticker.Change(500, DependencyService.Get<Settings>().CurrentInstrumentType == InstrumentType.CatalystDA1 ? 500 : 30000);
          }
        });
      }
      else if (args.PropertyName == "AntennaFirmwareUpdate")
      {
        EvaluateFirmwareUpdate();
      }
      else if (args.PropertyName == "ActivePaygClaim")
      {
        PaygVM.UpdatePaygClaim(Settings.ActivePaygClaim);
      }
      else if (args.PropertyName == "OnDemandClaimDuration")
      {
        int PaygDuration = Settings.OnDemandClaimDuration;
        PaygVM.UpdateExtendDuration(PaygDuration);
      }
    }

    private void CheckAndSetMockSharingState()
    {
      // The sharing flag is pushed to the helper only when mock location is set up. Otherwise the
      // setting has no effect here.
      if (GnssHelper.IsMockLocationSetup())
      {
        GnssHelper.SetMockLocationShareState(Settings.IsSharingLocation);
      }
    }

    public List<ConstellationSummary> ConstellationTable { get; set; }

    public void UpdateUI()
    {
      // Snapshot of the position that the posted rebuild reads its tracking list from.
      Position last = LatestPosition;
      UpdateInstrumentInfo();
      UpdateSubscriptionUI();
      // Raised so bound toggles re-read whether the TMM location processor is attached.
      OnPropertyChanged("IsGnssRunning");

      Device.BeginInvokeOnMainThread(() =>
      {

        // Set when any reused row gets a different flags string, or when a non-empty list is
        // cleared. It decides whether both count texts are raised.
        bool constellationChanged = false;
        if (last != null && last.Tracking != null)
        {
          // The solution summary is updated only for a valid position. An invalid one keeps the
          // previous summary text.
          if (last.IsValid())
          {
            GNSSStatusSummary = Format.SolutionType(LatestPosition);
          }

          // When the satellite list is unchanged, this returns before the counts are rebuilt and
          // before the satellite update event fires; the summary above and the accuracy are refreshed.
          if (!last.SatelliteListChanged)
          {
            OnUpdateAccuracyEvent();
            return;
          }

          foreach (ConstellationSummary cs in ConstellationTable)
          {
            cs.Used = 0;
            cs.Tracked = 0;
          }
          // Sort order is used satellites first, then tracked, then numeric type, then PRN. For
          // example, a used GPS PRN 5 comes before a tracked-only GPS PRN 2, which comes before an
          // untracked one.
          TrackingState[] trackingStates = last.Tracking.OrderByDescending(x => x.IsUsed).ThenByDescending(x => x.IsTracked).ThenBy(x => (int)x.Type).ThenBy(x => x.PRN).ToArray();

          int index = 0;
          foreach (TrackingState s in trackingStates)
          {
            if ((int)s.Type < ConstellationTable.Count())
            {
              ConstellationTable[(int)s.Type].Used += (s.IsUsed ? 1 : 0);
              ConstellationTable[(int)s.Type].Tracked += (s.IsTracked ? 1 : 0);
            }

            // Rows are reused by position and appended only when the new list is longer. Existing
            // SatelliteStatus objects are therefore updated in place rather than replaced.
            if (index >= Satellites.Count)
            {
              Satellites.Add(new SatelliteStatus() { Flags = "" });
            }
            SatelliteStatus status = Satellites[index];
            string flags = s.Attribute;
            constellationChanged |= status.Flags != flags;

            status.Type = s.Type;
            status.IsUsed = s.IsUsed;
            status.PRN = s.Name;
            status.SNR1 = s.GetL1Snr();
            status.SNR2 = s.GetL2Snr();
            status.SNR5 = s.GetL5Snr();
            status.SNR = s.GetSnrList();
            // Azimuth and elevation arrive in radians and are shown as whole degrees, so π/4
            // becomes "45". Without a valid position, or with a negative elevation, "--" is shown
            // instead.
            status.Azimuth = s.ValidPosition ? (s.Azimuth * 180d / Math.PI).ToString("0") : "--";
            status.Elevation = s.ValidPosition && s.Elevation >= 0 ? (s.Elevation * 180d / Math.PI).ToString("0") : "--";
            status.Flags = flags;
            // CalculateXY receives the raw radian values, not the formatted degree strings.
            status.CalculateXY(s.Azimuth, s.Elevation);
            index++;
          }

          // Drops surplus rows from the end, so the list length equals the number of tracking
          // states. Each removal fires CollectionChanged.
          while (Satellites.Count > index)
          {
            Satellites.RemoveAt(Satellites.Count - 1);
          }
        }
        else
        {
          // With no position or no tracking data, the list is emptied. The count texts are raised
          // only if it had items.
          constellationChanged = Satellites.Any();
          Satellites.Clear();
        }
        if (constellationChanged)
        {
          OnPropertyChanged("SatelliteCountUsedText");
          OnPropertyChanged("SatelliteCountTrackedText");
        }

        // Both events fire after every full rebuild, including the empty case.
        OnUpdateSatellitesUIEvent();
        OnUpdateAccuracyEvent();
      });
    }

    public string LicenseNotes
    {
      get
      {
        return CurrentUserAccount.GetLicenseNotes(AppId);
      }
    }

    public bool ShowLicenseNotes
    {
      get
      {
        return !string.IsNullOrWhiteSpace(LicenseNotes);
      }
    }

    internal void UpdateSubscriptionUI()
    {
      // Licence text is chosen in priority order: zero days remaining shows expired, then a NaN
      // precision limit shows not licensed, otherwise the expiry and plan are shown.
      if (CurrentUserAccount.GetLicenseDaysRemaining(AppId) == 0)
      {
        SubscriptionSummary = StringExtensions.Translate("expired");
        Subscription = SubscriptionSummary;
        CorrectionStatus = "";
        LicExpiry = "";
      }
      else if (double.IsNaN(CurrentUserAccount.GetPrecisionLimit(AppId)))
      {
        SubscriptionSummary = StringExtensions.Translate("notLicensed");
        Subscription = SubscriptionSummary;
        CorrectionStatus = "";
        LicExpiry = "";
      }
      else
      {
        IOsSpecific os = DependencyService.Get<IOsSpecific>();
        // While PaygVM reports IsPaygRunning, the expiry is shown with time of day. Otherwise only
        // the date is shown. Both use local time.
        if(PaygVM?.IsPaygRunning ?? false) {
          LicExpiry = StringExtensions.Translate("expiry") + ": " + os.FormatAsDateTimeString(CurrentUserAccount.GetLicenseExpiry(AppId).ToLocalTime());
          } else {
          LicExpiry = StringExtensions.Translate("expiry") + ": " + os.FormatAsDateString(CurrentUserAccount.GetLicenseExpiry(AppId).ToLocalTime());
        }
        
        // The "CAT-AUTO-FREE" SKU gets one fixed translated text for both fields.
        if (CurrentUserAccount.GetCatalystLicenseSKU(AppId) == "CAT-AUTO-FREE")
        {
          SubscriptionSummary = StringExtensions.Translate("freeLicenseNoCorrectionsCatalyst");
          Subscription = StringExtensions.Translate("freeLicenseNoCorrectionsCatalyst");
          CorrectionStatus = string.Empty;
        }
        else
        {
          string shortName = CurrentUserAccount.GetCatalystLicenseShortName(AppId);
          // The summary is "shortName (SKU)", so a short name "Pro" with SKU "X" gives "Pro (X)".
          // Subscription gets the short name, with the translated payg suffix while Payg runs.
          SubscriptionSummary = shortName + " (" + CurrentUserAccount.GetCatalystLicenseSKU(AppId) + ")";
          if (PaygVM?.IsPaygRunning ?? false)
          {
            Subscription = shortName + " " + StringExtensions.Translate("payg");
          } else {
            Subscription = shortName;
          }
          CorrectionStatus = "";
        }
      }

      // LicenseNotes and ShowLicenseNotes are computed properties, so their change is raised
      // explicitly after each update.
      OnPropertyChanged("LicenseNotes");
      OnPropertyChanged("ShowLicenseNotes");
    }

    /// <summary>
    /// Returns every developer option to its default: the production server, all logging off, the
    /// first supported logging intervals, and the hardware, firmware, licence-info and reset flags
    /// cleared. SupportedT04LoggingInterval and SupportedAtlLoggingInterval must not be empty,
    /// because First() throws on an empty sequence.
    /// </summary>
    public void HandleRestoreDefaultDeveloperSettingsCommand()
    {
      var f = DependencyService.Get<Settings>();
      f.UsedServerType = "Production";
      f.T04Logging = false;
      f.T04LoggingInterval = f.SupportedT04LoggingInterval.First();
      f.AtlLoggingInterval = f.SupportedAtlLoggingInterval.First();
      f.P32Logging = false;
      f.RawLogging = false;
      f.RtkrtxLogging = false;
      f.IgnoreHardwareSpec = false; 
      f.CatalystLogging = false;
      f.AtlLogging = false;
      f.TpsdkLogging = false;
      f.AntennaFirmwareUpdate = false;
      f.LogLicenseInfo = false;
      f.ResetReceiverAfterDisconnect = false;
    }

    public string HandleApplyDeveloperOptionCommand(string command)
    {
      // The counter is checked before matching, so after four invalid codes (counter 4) even a
      // valid code is refused.
      if (wrongDeveloperCodeEnteredCounter > 3)
      {
        return StringExtensions.Translate("wrongDevCodeDisabled");
      }

      Settings s = DependencyService.Get<Settings>();
      // Codes match case-sensitively. "t04"/"to4" and "rtkrtx"/"rtxrtk" are aliases, "log" turns
      // on two options, and a matched code only turns options on without touching the counter.
      switch (command)
      {
        case "log":
          s.CatalystLogging = true;
          s.TpsdkLogging = true;
          return StringExtensions.Translate("generalProblemLoggingEnabled");
        case "t04": case "to4":
          s.T04Logging = true;
          return StringExtensions.Translate("t04LoggingActivated");
        case "p32":
          s.P32Logging = true;
          return StringExtensions.Translate("p32LoggingActivated");
        case "raw":
          s.RawLogging = true;
          return StringExtensions.Translate("rawLoggingActivated");
        case "rtkrtx": case "rtxrtk":
          s.RtkrtxLogging = true;
          return StringExtensions.Translate("rtkRtxLoggingActivated");
        case "cat":
          s.CatalystLogging = true;
          return StringExtensions.Translate("catalystLoggingActivated");
        case "tpsdk":
          s.TpsdkLogging = true;
          return StringExtensions.Translate("tpsdkLoggingActivated");
        case "hw":
          s.IgnoreHardwareSpec = true;
          return StringExtensions.Translate("ignoreHWActivated");
        case "fw":
          s.AntennaFirmwareUpdate = true;
          return StringExtensions.Translate("allowFwUpdate");
        case "linfo":
          s.LogLicenseInfo = true;
          return StringExtensions.Translate("logLicenseInfo");
        case "reset":
          s.ResetReceiverAfterDisconnect = true;
          return StringExtensions.Translate("resetReceiverAfterDisconnect");
      }

      // Only codes that match no case reach this point.
      wrongDeveloperCodeEnteredCounter++;
      return StringExtensions.Translate("invalidDevActionCode");
    }

    public long BatteryLastChecked { get; set; }

    public long TimeNowInSeconds()
    {
      // Seconds since 1970-01-01 UTC, truncated toward zero, so 100.9 seconds past the epoch gives
      // 100.
      return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
    }

    public Position LatestPosition
    {
      get
      {
        return latestPosition;
      }
      set
      {
        // Assigning a position that Equals the current one does nothing. Any other value raises
        // the change and runs UpdateUI, which rebuilds the satellite list.
        if (Equals(value, latestPosition))
        {
          return;
        }
        latestPosition = value;
        OnPropertyChanged("LatestPosition");
        UpdateUI();
      }
    }


    public string ConnectStatusTitle
    {
      get
      {
        return connectStatusTitle;
      }
      set
      {
        if (value == connectStatusTitle) return;
        connectStatusTitle = value;
        OnPropertyChanged("ConnectStatusTitle");
      }
    }

    public string ConnectStatusMessage
    {
      get
      {
        return connectStatusMessage;
      }
      set
      {
        if (value == connectStatusMessage)
        {
          return;
        }
        connectStatusMessage = value;
        OnPropertyChanged("ConnectStatusMessage");
      }
    }



    public void SetAccount(Account newAccount)
    {
      // A null account becomes an empty Account with blank fields and clears the available Payg
      // claims. A real account loads its claims. Either way the current user is saved, the refresh
      // guard is cleared and the UI is refreshed.
      if (newAccount == null)
      {
        CurrentUserAccount = new Account("", "", "");
      }
      else
      {
        CurrentUserAccount = newAccount;
      }
      Account.SaveCurrentUser();
      userTokenRefreshRunning = false;
      if (newAccount == null)
      {
        SubscriptionManager.ResetAvailablePaygClaims();
      }
      else
      {
        SubscriptionManager.LoadPaygClaims();
      }
      UpdateUI();
    }

    public bool ReadyForPositioning(string appID)
    {
      // Positioning is ready only when the account needs no token refresh for appID and
      // InstallHelper reports the service as okay.
      if (CurrentUserAccount.RefreshRecommended(appID))
      {
        return false;
      }

      if (!DependencyService.Get<InstallHelper>().CatalystServiceIsOkay)
      {
        return false;
      }

      return true;
    }

    public bool GPSRunning
    {
      get { return GnssHelper != null && GnssHelper.Started; }
    }

    public string GNSSStatusSummary
    {
      get
      {
        return gnssStatusSummary;
      }
      set
      {
        if (value == gnssStatusSummary)
        {
          return;
        }
        gnssStatusSummary = value;
        OnPropertyChanged("GNSSStatusSummary");
      }
    }


    public string SubscriptionSummary
    {
      get
      {
        return subscriptionSummary;
      }
      set
      {
        if (value == subscriptionSummary)
        {
          return;
        }
        subscriptionSummary = value;
        OnPropertyChanged("SubscriptionSummary");
      }
    }

    public string Subscription
    {
      get { return subscription; }

      private set
      {
        if (value == subscription) return;
        // The stored value goes through Format.EnsureStringHasMinLength with 60, so it may differ
        // from the assigned string. The setter is private, so only this class sets it.
        subscription = Format.EnsureStringHasMinLength(value, 60);
        OnPropertyChanged("Subscription");
      }
    }

    public string CorrectionStatus
    {
      get
      {
        return correctionStatus;
      }
      set
      {
        if (value == correctionStatus)
        {
          return;
        }

        correctionStatus = value;
        OnPropertyChanged("CorrectionStatus");
        // ShowCorrectionStatus is derived from this value, so its change is raised as well.
        OnPropertyChanged("ShowCorrectionStatus");


      }
    }

    public bool ShowCorrectionStatus
    {
      get
      {
        return !string.IsNullOrEmpty(CorrectionStatus);
      }
    }

    public string LicExpiry
    {
      get { return licExpiry; }

      set
      {
        if (value == licExpiry) return;
        // Like Subscription, the stored value goes through Format.EnsureStringHasMinLength with
        // 60.
        licExpiry = Format.EnsureStringHasMinLength(value, 60);
        OnPropertyChanged("LicExpiry");
      }

    }

    public FirmwareUpdateState FirmwareUpdate
    {
      get
      {
        return firmwareUpdate;
      }
      set
      {
        if (Equals(value, firmwareUpdate))
        {
          return;
        }
        firmwareUpdate = value;
        OnPropertyChanged("FirmwareUpdate");
      }
    }

    public bool IsDA1FirmwareUpdateNotificationVisible
    {
      get
      {
        return isDA1FirmwareUpdateNotificationVisible;
      }
      set
      {
        if (value == isDA1FirmwareUpdateNotificationVisible) return;
        isDA1FirmwareUpdateNotificationVisible = value;
        OnPropertyChanged("IsDA1FirmwareUpdateNotificationVisible");
      }
    }

    public bool IsDA2FirmwareUpdateNotificationVisible
    {
      get
      {
        return isDA2FirmwareUpdateNotificationVisible;
      }
      set
      {
        if (value == isDA2FirmwareUpdateNotificationVisible) return;
        isDA2FirmwareUpdateNotificationVisible = value;
        // The long alert is shown only on a change to true. Repeated true assignments return early
        // above.
        if (isDA2FirmwareUpdateNotificationVisible)
        {
          LOG.I("Displaying DA2 Firmware Update UI");
          DependencyService.Get<IMessage>().LongAlert(StringExtensions.Translate("firmwareUpdateMessage"));
        }
        OnPropertyChanged("IsDA2FirmwareUpdateNotificationVisible");
      }
    }

    public RelayCommand FirmwareUpdateCommand
    {
      get
      {
        // A new command object is created on each read of this property.
        return new RelayCommand(ExecuteFirmwareUpdateCommand);
      }
    }
    private void ExecuteFirmwareUpdateCommand(object obj)
    {
      // Does nothing for a DA2 instrument. Otherwise it creates fresh update state, which TickTock
      // advances while in progress, before starting the platform update.
      if (this.GnssHelper.SelectedInstrumentIsDA2())
        return;
      FirmwareUpdate = new FirmwareUpdateState();
      DependencyService.Get<IOsSpecific>().DoFirmwareUpdate();
    }

    private void EvaluateFirmwareUpdate()
    {
      // For DA2 the check is delegated to DA2FirmwareHelper and the DA1 notice is hidden.
      // Otherwise the DA2 notice is hidden and the DA1 notice follows the connected antenna.
      if (this.GnssHelper.SelectedInstrumentIsDA2())
      {
        DA2FirmwareHelper.EvaluateFirmwareUpdate(this);
        IsDA1FirmwareUpdateNotificationVisible = false;
      }
      else
      {
        IsDA2FirmwareUpdateNotificationVisible = false;
        // Kept so the log line is written only when the notice turns on, not on every evaluation.
        bool before = IsDA1FirmwareUpdateNotificationVisible;
        bool required = false;
        CatalystDevice itDevice = CatalystDA1HardwareHelper.ConnectedAntenna();
        if (AntennaIsUpdateable(itDevice))
        {
          if (double.IsNaN(firmwareVersion))
          {
            firmwareVersion = DependencyService.Get<IOsSpecific>().GetAvailableFirmwareVersion();
          }
          // Required when the device is older than the available version: a device at 1.2 with 1.3
          // available shows the notice, and 1.3 with 1.3 does not.
          required = itDevice.VersionNumber < firmwareVersion;
        }
        // The developer AntennaFirmwareUpdate option forces the notice on whatever the versions
        // are, even with no antenna connected.
        if (Settings.AntennaFirmwareUpdate) // developeroption always update
        {
          required = true;
        }
        IsDA1FirmwareUpdateNotificationVisible = required;

        if (IsDA1FirmwareUpdateNotificationVisible && !before)
        {
          LOG.I("Displaying Antenna Software Update UI");
        }
      }
    }


    private bool AntennaIsUpdateable(CatalystDevice device)
    {
      // An antenna is updateable only when it is present, supported, reports a numeric version, is
      // not in host mode and GPS is not running.
      if (device == null || device.UnsupportedAntenna())
      {
        return false;
      }

      if (double.IsNaN(device.VersionNumber))
      {
        return false;
      }

      return !GPSRunning && !device.HostMode;
    }

    public bool IsGnssRunning
    {
      get
      {
        // Running means the TMM location processor is attached to the GNSS helper.
        return GnssHelper.HasPositionProcessor(GnssHelper.TMMLocationProcessor);
      }
      set
      {
        // Turning on checks the preconditions and may refuse, and turning off stops GPS only if it
        // is running. Every path raises IsGnssRunning, so a bound switch returns to the real state
        // after a refusal.
        if (value)
        {
          if (!IsGnssRunning)
          {
            InstrumentType t = DependencyService.Get<Settings>().CurrentInstrumentType;
            // InstrumentType.RSeries needs Bluetooth enabled. Otherwise an alert is shown and the
            // start is refused.
            if (t == InstrumentType.RSeries && !DependencyService.Get<IOsSpecific>().CheckBluetoothIsEnabled())
            {
              DependencyService.Get<IMessage>().ShortAlert(StringExtensions.Translate("bluetoothDisabled"));
              OnPropertyChanged("IsGnssRunning");
              return;
            }
            if (t == InstrumentType.CatalystDA1)
            {
              var helper = DependencyService.Get<InstallHelper>();
              // When the service is not okay, unsupported hardware gets an alert and supported
              // hardware starts an install. Either way this start is refused.
              if (!helper.CatalystServiceIsOkay)
              {
                if (CatalystDA1HardwareHelper.IsCatalystDA1Supported() == CatalystSupportResult.NOT_SUPPORTED)
                {
                  DependencyService.Get<IMessage>().ShortAlert(StringExtensions.Translate("unsupportedAntenna"));
                }
                else
                {
                  helper.DoInstall(false);
                }
                OnPropertyChanged("IsGnssRunning");
                return;
              }
            }
            // An expired licence while offline only shows a warning; GPS is still started.
            if (CurrentUserAccount.GetLicenseDaysRemaining(AppId) <= 0 &&
                 !MissingNetworkConnectivityPage.HasNetworkConnectivity)
            {
              DependencyService.Get<IMessage>().LongAlert(StringExtensions.Translate("needToRefreshButIsOffline"));
            }
            DependencyService.Get<AppController>().StartGPS(GnssHelper.TMMLocationProcessor, true);
          }
        }
        else
        {
          if (IsGnssRunning)
          {
            DependencyService.Get<AppController>().StopGPS(GnssHelper.TMMLocationProcessor);
          }
        }
        OnPropertyChanged("IsGnssRunning");
      }
    }


    public bool AccuracyDisplayBlocked
    {
      get
      {
        return accuracyDisplayBlocked;
      }
      set
      {
        if (value != accuracyDisplayBlocked)
        {
          accuracyDisplayBlocked = value;
          OnPropertyChanged("AccuracyDisplayBlocked");
        }
      }
    }

    public bool ShowGpsWaitCountDown
    {
      get
      {
        return showGpsWaitCountDown;
      }
      set
      {
        if (value != showGpsWaitCountDown)
        {
          showGpsWaitCountDown = value;
          OnPropertyChanged("ShowGpsWaitCountDown");
        }
      }
    }

    public event EventHandler UpdateSatellitesUIEvent;
    protected virtual void OnUpdateSatellitesUIEvent()
    {
      // UpdateUI raises this after each satellite rebuild.
      UpdateSatellitesUIEvent?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler UpdateAccuracyEvent;
    internal virtual void OnUpdateAccuracyEvent()
    {
      // Raised by UpdateUI and UpdateGnssStatusInfo, including when UpdateUI returns early because
      // the satellite list is unchanged.
      UpdateAccuracyEvent?.Invoke(this, EventArgs.Empty);
    }

    public void UpdateGnssStatusInfo()
    {
      // The sharing text appears only when mock location is set up, sharing is on and the TMM
      // processor is attached.
      string sharing = IsMockLocationSharingSetup && Settings.IsSharingLocation && GnssHelper.HasPositionProcessor(GnssHelper.TMMLocationProcessor) ? StringExtensions.Translate("sharingPositions") : "";

      // All outputs are built in locals and assigned at the end, so a state that leaves a field
      // empty clears its previous text. Accuracy is unblocked only in the connected state.
      string titleText = string.Empty;
      string msgText = string.Empty;
      string gnssStatusSummaryText = string.Empty;
      bool accuracyBlocked = true;
      bool displayGpsCountdown = false;
      switch (GnssHelper.GnssStatusInfo)
      {
        case TPSDKHelper.CatalystStatusStates.stopping_catalyst:
          if (Settings.CurrentInstrumentType == InstrumentType.CatalystDA1)
          {
            titleText = StringExtensions.Translate("waitingForCatalystToStop");
            gnssStatusSummaryText = StringExtensions.Translate("waitingForCatalystToStop");
          }
          else
          {
            titleText = StringExtensions.Translate("disconnectingFromReceiver");
            gnssStatusSummaryText = StringExtensions.Translate("disconnectingFromReceiver");
          }
          break;

        case TPSDKHelper.CatalystStatusStates.waiting_for_service_to_exit:
          titleText = StringExtensions.Translate("waitingForCatalystToStop");
          msgText = StringExtensions.Translate("ensureAnotherApplicationIsNotStillUsingCatalyst");
          gnssStatusSummaryText = StringExtensions.Translate("waitingForCatalystToStop");
          break;

        case TPSDKHelper.CatalystStatusStates.not_connected:
          titleText = StringExtensions.Translate("notConnected");
          gnssStatusSummaryText = StringExtensions.Translate("notConnected");
          break;

        case TPSDKHelper.CatalystStatusStates.no_antenna:
          if (Settings.CurrentInstrumentType == InstrumentType.CatalystDA1)
          {
            titleText = StringExtensions.Translate("connectionProblem");
            msgText = StringExtensions.Translate("pleaseCheckUsb");
            gnssStatusSummaryText = StringExtensions.Translate("connectionProblem");
          }
          else if (Settings.CurrentInstrumentType != InstrumentType.EM100)
          {
            titleText = StringExtensions.Translate("noBTDeviceConfigured");
            msgText = StringExtensions.Translate("pleaseCheckBTSettings");
            gnssStatusSummaryText = StringExtensions.Translate("noBTDeviceConfigured");
          }
          break;

        case TPSDKHelper.CatalystStatusStates.connecting:
          titleText = StringExtensions.Translate("connectingToAntenna");
          msgText = StringExtensions.Translate("connecting");
          gnssStatusSummaryText = StringExtensions.Translate("connectingToAntenna");
          break;

        case TPSDKHelper.CatalystStatusStates.waiting_for_gps:
          displayGpsCountdown = true;
          titleText = StringExtensions.Translate("waitingForGpsTitle");
          msgText = StringExtensions.Translate("waitingForGpsBody");
          gnssStatusSummaryText = StringExtensions.Translate("waitingForGpsTitle");
          break;

        case TPSDKHelper.CatalystStatusStates.connected:
          accuracyBlocked = false;
          titleText = sharing;
          // A null or invalid position leaves the summary empty.
          if (LatestPosition?.IsValid() ?? false)
          {
            gnssStatusSummaryText = Format.SolutionType(LatestPosition);
          }
          break;

        case TPSDKHelper.CatalystStatusStates.unknown:
          msgText = StringExtensions.Translate("notConnected");
          gnssStatusSummaryText = StringExtensions.Translate("notConnected");
          break;
      }

      ConnectStatusTitle = titleText;
      ConnectStatusMessage = msgText;
      GNSSStatusSummary = gnssStatusSummaryText;
      ShowGpsWaitCountDown = displayGpsCountdown;
      AccuracyDisplayBlocked = accuracyBlocked;
      // Raised even when no property changed, so listeners always get the current accuracy block
      // state.
      OnUpdateAccuracyEvent();
    }

    public void UpdateInstrumentInfo()
    {
      ConnectWithTitle = CurrentInstrumentDisplayName;
    }

    public bool InstrumentIsSelected
    {
      get
      {
        return !String.IsNullOrEmpty(CurrentInstrumentDisplayName);
      }
    }

    public string CurrentInstrumentDisplayName
    {
      get
      {
        // For InstrumentType.RSeries the known Bluetooth name is preferred, falling back to the
        // stored address. Other types use their display name, and an empty result means no
        // instrument is selected.
        string name = Settings.CurrentInstrumentType.DisplayName();
        if (Settings.CurrentInstrumentType == InstrumentType.RSeries)
        {
          if (!string.IsNullOrEmpty(Settings.KnownBluetoothDeviceName))
          {
            name = Settings.KnownBluetoothDeviceName;
          }
          else
          {
            name = Settings.BluetoothAddress;
          }
        }
        return name;
      }
    }

    public string BluetoothDeviceFirmware
    {
      get
      {
        string firmware = "--";
        // Shows "--" unless InstrumentType.RSeries is selected and the helper reports an antenna.
        if (DependencyService.Get<Settings>().CurrentInstrumentType == InstrumentType.RSeries && GnssHelper.HasAntenna())
        {
          firmware = GnssHelper.BluetoothDeviceFirmware;
        }
        return firmware;
      }
    }

    public bool HardwareSupportsCatalystDA1
    {
      get
      {
        List<InstrumentType> types = DependencyService.Get<IOsSpecific>().ListInstrumentsSupportedByHardware();
        return types.Contains(InstrumentType.CatalystDA1);
      }
    }

    public RelayCommand DeleteTpsdkLogFiles
    {
      get
      {
        return new RelayCommand(ExecuteDeleteTpsdkLogFiles);
      }
    }

    private void ExecuteDeleteTpsdkLogFiles(object obj)
    {
      string[] logFiles = Directory.GetFiles(AndroidTPSDKHelper.GetTpsdkLogFilePath());
      foreach(string logFile in logFiles)
      {
        // A failure on one file is ignored, so deletion of the remaining files is still attempted.
        try
        {
          File.Delete(logFile);
        }
        catch
        { }
      }
    }

    public bool IsMockLocationSharingSetup
    {
      get
      {
        return isMockLocationSharingSetup;
      }
      set
      {
        // Re-applies the mock sharing state on a change. The constructor's assignment therefore
        // also pushes the current sharing setting when mock location is set up.
        if (value == isMockLocationSharingSetup) return;
        isMockLocationSharingSetup = value;
        CheckAndSetMockSharingState();
        OnPropertyChanged("IsMockLocationSharingSetup");
      }
    }

    public PaygVM PaygVM { get; set; }
    /// <summary>
    /// Holds the used and tracked counts for one constellation. The properties raise a change only
    /// when the value differs. UpdateUI zeroes and recounts them on each list change, so a nonzero
    /// total raises twice per rebuild.
    /// </summary>
    public class ConstellationSummary : INotifyPropertyChanged
    {
      /// <summary>
      /// Set once when the table is built and matches the entry's index. It is a plain field with
      /// no change notification.
      /// </summary>
      public SatelliteType Type;
      private int used;
      private int tracked;

      public int Used
      {
        get
        {
          return used;
        }
        set
        {
          if (value == used) return;
          used = value;
          OnPropertyChanged("Used");
        }
      }

      public int Tracked
      {
        get
        {
          return tracked;
        }
        set
        {
          if (value == tracked) return;
          tracked = value;
          OnPropertyChanged("Tracked");
        }
      }

      public event PropertyChangedEventHandler PropertyChanged;

      [NotifyPropertyChangedInvocator]
      protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    public string ConnectWithTitle
    {
      get
      {
        return connectWithTitle;
      }
      set
      {
        if (value == connectWithTitle)
        {
          return;
        }
        connectWithTitle = value;
        OnPropertyChanged("ConnectWithTitle");
      }
    }



    /// <summary>
    /// Returns true when a refresh is already running, the device is offline, no refresh is
    /// recommended, or the refresh succeeded. Returns false when there is no refresh token or the
    /// refresh failed. The message says which case applied.
    /// </summary>
    public bool RefreshUserToken(string callingApplicationId, out string message)
    {
      if (userTokenRefreshRunning)
      {
        message = "Already refreshing.";
        LOG.E("RefreshUserToken - " + message);
        return true;
      }
      // The guard is cleared in the finally block, so every return path, including the early ones,
      // releases it.
      userTokenRefreshRunning = true;
      try
      {
        if (!MissingNetworkConnectivityPage.HasNetworkConnectivity)
        {
          message = "Offline. Can't refresh tokens.";
          LOG.E("RefreshUserToken - " + message);
          return true;
        }
        if (!CurrentUserAccount.RefreshRecommended(callingApplicationId))
        {
          message = "Refresh not needed now.";
          LOG.I("RefreshUserToken - " + message);
          return true;
        }
        if (string.IsNullOrEmpty(CurrentUserAccount.RefreshToken))
        {
          message = "No RefreshToken.";
          LOG.E("RefreshUserToken - " + message);
          return false;
        }

        int tries = 0;
        bool ok = false;
        // Makes up to three attempts, with a 10 s sleep after each failure, the third included.
        // Three failures therefore block the caller for about 30 s. An exception from the refresh
        // stops retrying at once.
        do
        {
          try
          {
            ok = CurrentUserAccount.DoRefreshAccessToken();
          }
          catch (Exception e)
          {
            LOG.E("RefreshUserToken rejected", e);
            break;
          }
          if (ok)
          {
            break;
          }
          LOG.E("RefreshUserToken - Refresh failed. Retrying...");
          tries++;
          Thread.Sleep(10 * 1000);
        }
        while (tries < 3);

        if (!ok)
        {
          message = "Refresh failed.";
          // Sets the error flag on the ApplicationModel registered with DependencyService, not
          // necessarily on this instance.
          DependencyService.Get<ApplicationModel>().Status.HadRecentServerError = true;
          return false;
        }
        message = "Refresh succeeded.";
        LOG.I("RefreshUserToken - " + message);
        return true;
      }
      finally
      {
        userTokenRefreshRunning = false;
      }
    }
  }
}
