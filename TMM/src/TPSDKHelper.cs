/*
 * Drives one GNSS receiver through a sensor SDK and hands its positions to the rest of the app. It
 * is an abstract base: subclasses supply the driver, pass the current user to the driver manager
 * and apply log settings. A 500 ms timer compares the requested run state with the actual one and
 * moves a start chain (load driver, connect sensor, start positioning, start RTK corrections,
 * start the web socket service) or the reverse stop chain forward one stage at a time; each
 * asynchronous completion calls the next step on the main thread. Position and satellite events
 * become Position objects that are stamped with a status and passed to every registered position
 * processor. Calibration, electronic bubble, IMU streaming, antenna height and firmware update are
 * wrapped behind callback- or Task-based methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Brimeto.Ssi;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.DriverManagement;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Calibration;
using Brimeto.Ssi.Interfaces.Corrections;
using Brimeto.Ssi.Interfaces.FirmwareUpdate;
using Brimeto.Ssi.Interfaces.Gnss;
using Brimeto.Ssi.Interfaces.Gnss.Antenna;
using Brimeto.Ssi.Interfaces.Gnss.Calibration;
using Brimeto.Ssi.Interfaces.Gnss.DataLog;
using Brimeto.Ssi.Interfaces.Gnss.ElectronicBubble;
using Brimeto.Ssi.Interfaces.Gnss.InertialNavigation;
using Brimeto.Ssi.Interfaces.Gnss.NMEAOutput;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.Interfaces.Gnss.Rtk;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;
using Brimeto.Ssi.Interfaces.Gnss.SensorProperties;
using Brimeto.Ssi.Interfaces.Gnss.Subscriptions;
using Brimeto.Ssi.Interfaces.Power;
using Brimeto.Ssi.Interfaces.SensorProperties;
using Brimeto.Ssi.Interfaces.Subscriptions;
using Brimeto.Licensing.V2;
using TMM.Annotations;
using TMM.Ssi.InterfaceManager;
using Xamarin.Forms;
using OBVIBEX;

namespace TMM
{
  /// <summary>
  /// Status, battery and connection values are published through PropertyChanged, so UI bindings
  /// follow the session without polling. The chain methods share their state through the fields
  /// below; they expect to run on the main thread, while the SDK callbacks and the timer marshal
  /// their follow-up work there.
  /// </summary>
  public abstract class TPSDKHelper : INotifyPropertyChanged
  {
    protected readonly ApplicationModel appModel;

    /// <summary>
    /// Application id passed to the account's license-days and precision-threshold lookups.
    /// </summary>
    private const string LicenseApplicationId = "YOUR_APP_ID";

    /// <summary>
    /// Milliseconds without an antenna after which CheckCorrectionEngine stops all GPS, applied
    /// only when connectionShouldTimeout is set; 30000 ms is 30 seconds.
    /// </summary>
    private const long ANTENNA_DISCONNECTED_RESET_TIME = 30000;
    /// <summary>
    /// Stored by every StartStopGPS call, even one that does not change the run state.
    /// </summary>
    private bool connectionShouldTimeout;

    /// <summary>
    /// Smallest 'Accuracy' value seen across the licenses that carry the receiver feature;
    /// SsiRtkNeedsRestartAfterLicenseChanged compares new license data against it.
    /// </summary>
    private double? currentLicenseAccuracy;
    private bool isConnected;

    /// <summary>
    /// Static, so the requested run state is shared by every instance; it changes only through the
    /// WantRunning setter, which notifies only the instance held in Instance.
    /// </summary>
    private static bool wantRunning;

    /// <summary>
    /// True only after NextStep_Starting reaches the end of the start chain, and false once
    /// NextStep_Stopping finishes; CheckCorrectionEngine compares it with WantRunning to decide
    /// which chain to drive.
    /// </summary>
    private bool connected;
    /// <summary>
    /// Uptime in ms at which waiting for a fix began. MaybePushOldPositionData sets it while
    /// connected and zeroes it while disconnected, and OnPositionListener zeroes it once a position
    /// has a valid horizontal precision.
    /// </summary>
    public long WaitingStartTimeStamp;
    private IDriver loadedDriver;
    private ISensor sensor;
    private ISsiPositioning ssiPositioning;
    private ISsiSatellites ssiSatellites;
    /// <summary>
    /// Restart request that CheckRTKReconnect polls on every tick; license changes, a lost NTRIP
    /// link, RestartRtk and a StartRtk that cannot start yet all set it, and a completed start
    /// clears it.
    /// </summary>
    private bool ssiRtkNeedsRestart;
    /// <summary>
    /// True from the moment a BeginStartSurvey or BeginEndSurvey is issued until its callback or a
    /// cancel clears it; it keeps survey starts and stops from overlapping.
    /// </summary>
    private bool ssiRtkSurveyStartingOrStopping;
    /// <summary>
    /// Set by DisableRtkConnectUntilNextSensorConnect and cleared in ConnectToSensor; while it is
    /// true, StartRtk returns at once and CheckRTKReconnect drops restart requests.
    /// </summary>
    private bool ssiRtkDisabled;
    private ISsiRtkSurvey ssiRtkSurvey;
    /// <summary>
    /// NTRIP link created once and reused by later StartRtk calls; cleared at the end of
    /// NextStep_Stopping, so a new driver gets a new link.
    /// </summary>
    private ILinkParameterControllerInternetSettings linkParameter;
    private ISsiDataLogSurvey dataLogging;
    private IVerticalAdjustment verticalAdjustment;
    private ISsiCalibration calibration;
    private ISsiElectronicBubble electronicBubble;
    private ISsiInertialNavigation inertialNavigation;
    private CatalystDevice _catalystDevice;
    /// <summary>
    /// Backing field for Waiting: true while a start or stop chain is in progress, during which
    /// CheckCorrectionEngine makes no start or stop decision.
    /// </summary>
    private bool waiting;
    private bool wasWaiting;
    /// <summary>
    /// Holding the timer in a field keeps it referenced for the life of the object, so it keeps
    /// firing.
    /// </summary>
    private Timer ticker;
    private CatalystStatusStates gnssStatusInfo;
    private DateTime? lastReceiverBatteryCheck;
    private DateTime? lastReceiverBatteryWarning;
    /// <summary>
    /// Battery reads since the last reset; once it passes 40, UpdateExternalReceiverBatteryInfo
    /// reads once a minute instead of every 500 ms.
    /// </summary>
    private int countReceiverBatteryChecks;
    private IBrimetoUser currentUser;
    private long lastLoggedTime;
    private bool isCatalystReceiver;
    /// <summary>
    /// Minimum gap in ms between repeated status log blocks in UpdatePosition when nothing has
    /// changed: 300000 ms is five minutes.
    /// </summary>
    private const long StatusLogInterval = 300000;
    private BiasCalibration biasCalibration;
    private TiltSensorCalibration tiltCalibration;
    private MechanicalMisalignmentCalibration poleBiasCalibration;
    private MechanicalMisalignmentCalibrationReset resetPoleBiasCalibration;
    private Action<StepUpdateInfo> stepUpdateAction;
    private Action<bool> calibrationResultAction;
    /// <summary>
    /// Absolute IMU yaw in radians captured when pole-bias position 1 completes; referenceYawFace2
    /// holds the opposite heading, pi away, which the user must turn to. StopIMU clears both.
    /// </summary>
    private double? referenceYawFace1;
    private double? referenceYawFace2;
    private IImuCenteringAlignmentError poleBiasCalibrationCurrent;
    private IImuCenteringAlignmentError poleBiasCalibrationResult;
    private Action<double, double> tiltCallbackAction;
    private Action<ImuData, MotionSensorState> imuCallbackAction;

    private ConnectionState sensorConnectionState = ConnectionState.Disconnected;
    /// <summary>
    /// Counts correction bytes delivered by the survey's DataReceived event; ClearStateVariables
    /// resets it, and its rate and has-received flag are exposed publicly.
    /// </summary>
    private readonly BytesReceivedCounter bytesReceivedCounter = new BytesReceivedCounter();
    /// <summary>
    /// Every method here that touches the list first locks the list itself.
    /// </summary>
    protected List<IPositionProcessor> processors = new List<IPositionProcessor>();
    /// <summary>
    /// Both start empty, so UpdatePosition logs the first status block even when no satellites are
    /// tracked.
    /// </summary>
    private string lastAccuracyLogged = "";
    private string lastSolutionTypeLogged = "";

    /// <summary>
    /// Receives the WantRunning change notification; because the setter is protected, a subclass
    /// has to assign it.
    /// </summary>
    protected static TPSDKHelper Instance { get; set; }

    /// <summary>
    /// Set to -1 when StartRtk obtains a new survey interface, then to the ID from
    /// OnReferenceStationUpdated; passed into every parsed Position.
    /// </summary>
    private int referenceStationID { get; set; }

    public string Firmware { get; private set; }

    /// <summary>
    /// ResetReceiverModel runs first, so IsCatalystReceiver starts from the selected instrument.
    /// The timer is created on the main thread afterwards, so it may not exist yet when the
    /// constructor returns.
    /// </summary>
    protected TPSDKHelper(ApplicationModel appModel)
    {
      this.appModel = appModel;
      ResetReceiverModel();
      StartTicker();
    }

    public int ProcessorCount()
    {
      lock (processors)
      {
        return processors.Count;
      }
    }

    /// <summary>
    /// Null is ignored. List.Add keeps duplicates, so a processor added twice receives each
    /// position twice.
    /// </summary>
    public virtual void AddPositionProcessor(IPositionProcessor newProcessor)
    {
      if (newProcessor == null)
      {
        return;
      }

      lock (processors)
      {
        processors.Add(newProcessor);
      }
    }

    /// <summary>
    /// List.Remove drops only the first matching entry, so a processor that was added twice stays
    /// registered once.
    /// </summary>
    public virtual void RemovePositionProcessor(IPositionProcessor newProcessor)
    {
      if (newProcessor == null)
      {
        return;
      }

      lock (processors)
      {
        processors.Remove(newProcessor);
      }
    }

    /// <summary>
    /// Compares references; because Add rejects null, asking about null returns false.
    /// </summary>
    public virtual bool HasPositionProcessor(IPositionProcessor newProcessor)
    {
      lock (processors)
      {
        return processors.Any(pp => pp == newProcessor);
      }
    }

    public virtual void RemoveAllPositionProcessors()
    {
      lock (processors)
      {
        processors.Clear();
      }
    }

    /// <summary>
    /// The base answer is false; a platform subclass can override it to report its own
    /// mock-location state.
    /// </summary>
    public virtual bool IsMockLocationSetup()
    {
      return false;
    }

    /// <summary>
    /// Set true once EndConnect succeeds and false when a disconnect begins; Connected(), by
    /// contrast, reads the last connection state reported by the SDK.
    /// </summary>
    public bool IsConnected
    {
      get
      {
        return isConnected;
      }
      set
      {
        if (value == isConnected)
        {
          return;
        }

        isConnected = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Unchanged values are ignored, so the Started notification and the status refresh fire only
    /// on a real change.
    /// </summary>
    private static bool WantRunning
    {
      get
      {
        return wantRunning;
      }
      set
      {
        if (wantRunning == value)
        {
          return;
        }

        wantRunning = value;
        Instance?.OnWantRunningChanged();
      }
    }

    private void OnWantRunningChanged()
    {
      OnPropertyChanged(nameof(Started));
      UpdateGNSSStatusInfo();
    }

    /// <summary>
    /// Resets the position and antenna timers and the satellite list and clears the byte counter,
    /// then forces one empty Position through UpdatePosition so processors and status see the
    /// cleared state; the forced push also sets lastPositionTime back to now.
    /// </summary>
    private void ClearStateVariables()
    {
      lastPositionTime = 0;
      lastAntennaConnectedTime = 0;
      currentTracking = new List<TrackingState>();
      bytesReceivedCounter.Clear();
      MaybePushOldPositionData(true);
    }

    /// <summary>
    /// The timer starts after 0 ms and fires every 500 ms on a thread-pool thread. Each tick first
    /// handles a pending RTK restart and then drives the session and connection logic.
    /// </summary>
    private void StartTicker()
    {
      Device.BeginInvokeOnMainThread(() =>
      {
        ticker = new Timer(o =>
          {
            CheckRTKReconnect();
            StaticTickTock();
          }, null, 0,
          500);
      });
    }

    /// <summary>
    /// With no network while a survey exists, it waits. With RTK disabled or no sensor, it drops
    /// the restart request. Otherwise a pending restart that is not already in flight either starts
    /// RTK on the main thread or ends the running survey.
    /// </summary>
    private void CheckRTKReconnect()
    {
      if (!Xamarin.Forms.DependencyService.Get<IOsSpecific>().HasNetworkConnectivity && ssiRtkSurvey != null)
      {
        // No network, wait for one
        return;
      }

      if (ssiRtkDisabled ||
          sensor == null)
      {
        ssiRtkNeedsRestart = false;
        return;
      }

      if (ssiRtkNeedsRestart &&
          !ssiRtkSurveyStartingOrStopping)
      {
        // An incomplete custom NTRIP setup leaves the request pending without acting, so it is
        // checked again on each tick.
        if (NTRIPConfigurationError())
        {
          return;
        }

        if (ssiRtkSurvey == null ||
            ssiRtkSurvey.SurveyState != SurveyState.Started)
        {
          // RTK is not running, start it
          LOG.D("CheckRTKReconnect : (Re-)Starting RTK");
          // StartRtk shows alerts and changes state shared with the step chain, so it runs on the
          // main thread; a throw tears the session down through NextStep_Stopping.
          Device.BeginInvokeOnMainThread(() =>
          {
            try
            {
              StartRtk();
            }
            catch (Exception e)
            {
              LOG.E("(Re-)Starting RTK failed with " + e.Message);
              NextStep_Stopping();
            }
          });
        }
        else if (ssiRtkSurvey != null)
        {
          // RTK stop instead
          if (!ssiRtkSurvey.IsSupported(LinkParameterType.GPRSNtrip))
          {
            // Reached only for surveys without NTRIP support, and the restart flag stays set.
            // NTRIP surveys instead go to EndSurvey, which disposes the vertical adjustment and
            // nulls ssiRtkSurvey, so a later tick sees no survey and calls StartRtk.
            return;
          }

          // Stop and start automatically again
          EndSurvey(true, false, false);
        }
      }
    }

    /// <summary>
    /// Every position passes through here, whether real or one of the empty ones pushed by
    /// MaybePushOldPositionData. It refreshes battery data and status, stamps the status on the
    /// position, stores it as the latest, logs a status block when needed, and hands the position
    /// to each processor in turn.
    /// </summary>
    public void UpdatePosition(Position pos)
    {
      Xamarin.Forms.DependencyService.Get<AppController>().MaybeCheckBatteryLevel();
      UpdateExternalReceiverBatteryInfo();

      UpdateGNSSStatusInfo();
      pos.Status = GnssStatusInfo;
      appModel.LatestPosition = pos;

      // The precision is graded against the account thresholds. For example, with a good threshold
      // of 0.05 and a bad threshold of 0.5, 0.02 is Good, 0.2 is Poor, 0.8 is Bad, and NaN (no
      // fix) is N/A.
      string accuracy;
      double posAccuracy = pos.HPrecision;
      if (Double.IsNaN(posAccuracy))
      {
        accuracy = "N/A";
      }
      else if (posAccuracy <= appModel.CurrentUserAccount.GetGoodPrecisionThreshold(LicenseApplicationId))
      {
        accuracy = "Good";
      }
      else if (posAccuracy <= appModel.CurrentUserAccount.GetBadPrecisionThreshold(LicenseApplicationId))
      {
        accuracy = "Poor";
      }
      else
      {
        accuracy = "Bad";
      }

      string solutionType = Format.SolutionType(pos);
      // Uptime in ms, the same clock used for lastPositionTime and lastAntennaConnectedTime.
      long currentTime = Hardware.uptimeMillis();
      int sats = pos.SatellitesTracked();

      // Logs when the accuracy grade or the solution type changed, or when five minutes have
      // passed, but only while satellites are tracked, except before the first block. Example:
      // Good at t=0 and still Good at t=200000 ms logs nothing; at t=300001 ms it logs again.
      if ((!accuracy.Equals(lastAccuracyLogged) ||
           !solutionType.Equals(lastSolutionTypeLogged) ||
           currentTime - lastLoggedTime > StatusLogInterval) &&
          (sats > 0 || string.IsNullOrEmpty(lastAccuracyLogged)))
      {
        lastAccuracyLogged = accuracy;
        lastSolutionTypeLogged = solutionType;
        lastLoggedTime = currentTime;

        LOG.I("Accuracy: " + accuracy + " " +
              Format.ToAccuracy(posAccuracy, "M") + ", PDOP: " + string.Format("{0:f2}", pos.PDOP));
        LOG.I("Solution type: " + solutionType);
        LOG.I("SV tracked: " + pos.SatellitesTracked().ToString() + ", used: " +
              pos.SatellitesUsed.ToString());
        LOG.I("Correction age: " + pos.CorrectionAge.ToString() + ", bytes/sec: " +
              appModel.GnssHelper.BytesPerSecondReceived().ToString());
      }

      // The lock is held while every processor runs, so Add or Remove from another thread waits
      // for the loop to end. A processor must not change the list from inside ProcessPosition,
      // because the list is being enumerated.
      lock (processors)
      {
        foreach (IPositionProcessor processor in processors)
        {
          processor.ProcessPosition(pos);
        }
      }
    }

    /// <summary>
    /// A failing Cleanup is logged and the loop moves on to the rest; the processors stay
    /// registered.
    /// </summary>
    public void Cleanup()
    {
      lock (processors)
      {
        foreach (IPositionProcessor pp in processors)
        {
          try
          {
            pp.Cleanup();
          }
          catch (Exception e)
          {
            LOG.E("Cleaup position processor", e);
          }
        }
      }
    }

    /// <summary>
    /// Called with force from ClearStateVariables and without it from satellite updates and from
    /// each tick while started. It keeps WaitingStartTimeStamp in step with the connection, and
    /// when no position has arrived for more than 3000 ms it pushes a Position that holds only the
    /// current tracking list. Example: last position at 10000 ms and a tick at 13500 ms gives 3500
    /// &gt; 3000, so an empty position is pushed and the gap is measured again from 13500.
    /// </summary>
    private void MaybePushOldPositionData(bool force)
    {
      long currentTime = Hardware.uptimeMillis();

      if (!Connected())
      {
        // Not connected, cannot wait for fix
        WaitingStartTimeStamp = 0;
      }
      else if (WaitingStartTimeStamp == 0)
      {
        WaitingStartTimeStamp = currentTime;
      }

      // 3 seconds since last position?
      if (force ||
          currentTime - lastPositionTime > 3000)
      {
        Position pos = new Position {Tracking = currentTracking};

        lastPositionTime = currentTime;

        UpdatePosition(pos);
      }
    }

    /// <summary>
    /// Rebuilds the tracking list from enabled satellites only. Null arguments or an empty
    /// satellite set keep the previous list. It resets satelliteUpdateAge, which OnPositionListener
    /// raises once per position.
    /// </summary>
    private void OnSatelliteUpdateListener(object sender, SatelliteUpdateEventArgs args)
    {
      if (args == null)
      {
        return;
      }

      ISatelliteContainer satelliteContainer = args.SatelliteContainer;
      if (satelliteContainer == null)
      {
        return;
      }

      IEnumerable<ISatellite> satellites = satelliteContainer.Satellites;
      if (satellites == null ||
          !satellites.Any())
      {
        return;
      }

      List<TrackingState> newSatellites = new List<TrackingState>();

      foreach (ISatellite satellite in satellites)
      {
        if (satellite.Enabled)
        {
          newSatellites.Add(new TrackingState(satellite));
        }
      }

      currentTracking = newSatellites;
      satelliteUpdateAge = 0;

      MaybePushOldPositionData(false);
    }

    /// <summary>
    /// Parses the SDK observations into a Position with receiver model, reference station, battery
    /// level, subscription type and app version, then attaches the latest satellite list and the
    /// number of positions since that list was refreshed. Any exception is logged and the position
    /// is dropped.
    /// </summary>
    private void OnPositionListener(object sender, PositioningObservationEventArgs eventArgs)
    {
      try
      {
        Position pos = new Position();
        pos.Parse(eventArgs.GetObservations(), receiverModel, referenceStationID, ReceiverBatteryLevel,
          appModel.CurrentUserAccount.EvaluateSubscriptionType(), appModel.AppVersion);
        pos.UpdateSatellites(currentTracking, satelliteUpdateAge);
        satelliteUpdateAge++;
        lastPositionTime = Hardware.uptimeMillis();

        // Session records are written only for the DA1 instrument, using the connected device's
        // serial or an empty string, and for receivers flagged IsCatalystReceiver, using the
        // serial read from the sensor; other receivers are not recorded.
        if (SelectedInstrumentIsDA1())
        {
          sessionCounter.Record(pos, _catalystDevice?.SerialNumber ?? "");
        }
        else if (IsCatalystReceiver)
        {
          // DA2 - get serial number from sensor
          ISsiSensorProperties properties = sensor.GetInterface<ISsiSensorProperties>();
          string serialNumber = properties.HasProperty(SensorPropertyType.SerialNumber)
            ? properties.GetProperty<ISensorSerialNumberProperty>().Value
            : string.Empty;
          sessionCounter.Record(pos, serialNumber);
        }

        // A valid horizontal precision means a fix exists, so the waiting timer stops.
        if (!Double.IsNaN(pos.HPrecision))
        {
          WaitingStartTimeStamp = 0;
        }

        UpdatePosition(pos);
      }
      catch (Exception e)
      {
        LOG.E("OnPositionListener encountered a problem", e);
      }
    }

    public virtual void SetMockLocationShareState(bool isSharingLocation) { }

    /// <summary>
    /// Completion for BeginConnect. An occupied sensor alerts the user, drops the sensor and stops
    /// all GPS; any other connect error drops the sensor and resets. On success, the rest runs on
    /// the main thread: if the SDK reports Connected, the sensor properties are read, the antenna
    /// is set up and the start chain continues; otherwise, including a NotConnectedException while
    /// reading, the sensor is dropped and the chain resets.
    /// </summary>
    private void OnConnectionCompleted(IAsyncResult asyncResult)
    {
      // With no sensor there is nothing to end or clean up, so the callback returns.
      if (sensor == null)
      {
        return;
      }

      try
      {
        sensor.EndConnect(asyncResult);
        IsConnected = true;
      }
      catch (SensorOccupiedException)
      {
        LOG.E("Sensor : OnConnectionCompleted SensorOccupied");
        Xamarin.Forms.DependencyService.Get<IMessage>()
          .LongAlert(StringExtensions.Translate("sensorOccupied"));
        Device.BeginInvokeOnMainThread(() =>
        {
          loadedDriver.RemoveSensor(sensor);
          sensor = null;
          ResetReceiverModel();

          NextStep_Reset();
          Xamarin.Forms.DependencyService.Get<AppController>().StopAllGPS();
        });
        return;
      }
      catch (Exception e)
      {
        LOG.E("Sensor : OnConnectionCompleted ", e);
        Device.BeginInvokeOnMainThread(() =>
        {
          loadedDriver.RemoveSensor(sensor);
          sensor = null;
          ResetReceiverModel();

          NextStep_Reset();
        });
        return;
      }

      LOG.D("OnConnectionCompleted");
      Device.BeginInvokeOnMainThread(() =>
      {
        sensorConnectionState = sensor.ConnectionState;
        try
        {
          if (sensorConnectionState == ConnectionState.Connected)
          {
            GetSensorProperties();
            InitAntenna();
            NextStep_Starting();
            return;
          }
        }
        catch (NotConnectedException)
        {
        }

        sensor = null;
        ResetReceiverModel();
        NextStep_Reset();
      });
    }

    /// <summary>
    /// Null after ResetReceiverModel, then the sensor name, or the DA1 device serial and hardware
    /// version, set by GetSensorProperties; passed to Position.Parse.
    /// </summary>
    private string receiverModel { get; set; }

    public bool IsCatalystReceiver
    {
      get
      {
        return isCatalystReceiver;
      }
      set
      {
        if (value == isCatalystReceiver)
        {
          return;
        }

        isCatalystReceiver = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Needs a connected sensor. It builds receiverModel, updates IsCatalystReceiver when the
    /// sensor reports that property, stores Firmware and logs one connection line. Expiry and
    /// warranty dates are added only when present; for DA1 the expiry is logged on its own line
    /// instead.
    /// </summary>
    private void GetSensorProperties()
    {
      ISsiSensorProperties sensorProperties = sensor.GetInterface<ISsiSensorProperties>();

      if (SelectedInstrumentIsDA1())
      {
        receiverModel = "Catalyst " + CatalystDA1HardwareHelper.ConnectedAntenna().SerialNumber + " " +
                        CatalystDA1HardwareHelper.ConnectedAntenna().HardwareVersion;
      }
      else
      {
        receiverModel = "";
        if (sensorProperties.HasProperty(SensorPropertyType.Name))
        {
          receiverModel = sensorProperties.GetProperty<ISensorNameProperty>().Value;
        }
      }

      if (sensorProperties.HasProperty(SensorPropertyTypeGnss.IsCatalystReceiver))
      {
        IsCatalystReceiver = sensorProperties.GetProperty<IIsCatalystReceiverProperty>().Value;
      }

      string serialNumber = sensorProperties.HasProperty(SensorPropertyType.SerialNumber)
        ? sensorProperties.GetProperty<ISensorSerialNumberProperty>().Value
        : string.Empty;
      Firmware = sensorProperties.HasProperty(SensorPropertyType.Firmware)
        ? sensorProperties.GetProperty<ISensorFirmwareProperty>().Value
        : string.Empty;
      string fwe = sensorProperties.HasProperty(SensorPropertyType.FirmwareExpireDate)
        ? sensorProperties.GetProperty<ISensorFirmwareExpireDateProperty>().Value.ToLongDateString()
        : "";
      string fwwd = sensorProperties.HasProperty(SensorPropertyType.FirmwareWarrantyDate)
        ? sensorProperties.GetProperty<ISensorFirmwareWarrantyDateProperty>().Value.ToLongDateString()
        : "";

      string logmsg = "Connected to sensor name: " + receiverModel + ", serial: " + serialNumber + ", firmware: " +
                      Firmware;
      if (!string.IsNullOrWhiteSpace(fwe))
      {
        // If DA1: always expiry
        if (SelectedInstrumentIsDA1())
        {
          LOG.I("Catalyst Service expiry: " + fwe);
        }
        else
        {
          // If RTK
          logmsg = logmsg + ", firmware expiry: " + fwe;
        }
      }

      if (!string.IsNullOrWhiteSpace(fwwd))
      {
        logmsg = logmsg + ", firmware warranty date: " + fwwd;
      }

      LOG.I(logmsg);
    }

    /// <summary>
    /// Reading this has a side effect: it refreshes Firmware from the sensor, giving '---' when
    /// connected but the property is missing and '--' when not connected.
    /// </summary>
    public string BluetoothDeviceFirmware
    {
      get
      {
        if (Connected())
        {
          ISsiSensorProperties sensorProperties = sensor.GetInterface<ISsiSensorProperties>();
          Firmware = sensorProperties.HasProperty(SensorPropertyType.Firmware)
            ? sensorProperties.GetProperty<ISensorFirmwareProperty>().Value
            : "---";
        }
        else
        {
          Firmware = "--";
        }

        return Firmware;
      }
    }

    /// <summary>
    /// Forgets the model string and makes IsCatalystReceiver follow the instrument selection until
    /// GetSensorProperties reads the sensor again.
    /// </summary>
    internal void ResetReceiverModel()
    {
      receiverModel = null;
      IsCatalystReceiver = SelectedInstrumentIsDA1();
    }

    /// <summary>
    /// Sets the external antenna height to 0, measured vertically to the L1 phase centre. With no
    /// external antenna nothing changes, and a failed set is only logged.
    /// </summary>
    private void InitAntenna()
    {
      var antenna = sensor?.GetInterface<ISsiAntenna>()?.GetAntenna(AntennaType.External);
      if (antenna == null)
      {
        return;
      }

      // Select "Apply to L1 Phase Center"
      antenna.HeightConfiguration =
        new AntennaHeightConfiguration(0.0, MeasurementMethod.VerticalToAntennaPhaseCenterL1);
      try
      {
          sensor?.GetInterface<ISsiAntenna>().SetAntenna(antenna);
      }
      catch (Exception e)
      {
        LOG.E("InitAntenna", e);
      }
    }

    /// <summary>
    /// Completion for the BeginStopPositioning issued by NextStep_Stopping. A NotConnectedException
    /// counts as already stopped; other errors reset. Then, on the main thread, it ends any data
    /// logging, unhooks the position and satellite events, drops both interfaces and calls
    /// NextStep_Stopping again, which now passes the positioning stage.
    /// </summary>
    private void OnStopPositioningCompleted(IAsyncResult asyncResult)
    {
      try
      {
        ssiPositioning.EndStopPositioning(asyncResult);
      }
      catch (NotConnectedException)
      {
      }
      catch (Exception e)
      {
        LOG.E("OnStopPositioningCompleted ", e);
        Device.BeginInvokeOnMainThread(NextStep_Reset);
        return;
      }

      Device.BeginInvokeOnMainThread(() =>
      {
        if (dataLogging != null)
        {
          try
          {
            dataLogging?.EndSurvey();
          }
          catch
          {
          }

          dataLogging = null;
        }

        if (ssiPositioning != null)
        {
          ssiPositioning.NewPositioningObservations -= OnPositionListener;
        }

        if (ssiSatellites != null)
        {
          ssiSatellites.SatellitesUpdate -= OnSatelliteUpdateListener;
        }

        ssiPositioning = null;
        ssiSatellites = null;

        NextStep_Stopping();
      });
    }

    /// <summary>
    /// Ends the RTK survey asynchronously. disposeOldGridFile disposes the vertical adjustment,
    /// continueStopping resumes NextStep_Stopping, and disablePositionListening chains into
    /// DisablePositionListening. If a start or stop is already in flight, the survey is left alone
    /// but the requested follow-ups run at once.
    /// </summary>
    private void EndSurvey(bool disposeOldGridFile, bool continueStopping, bool disablePositionListening)
    {
      void DisposeOldGridFile()
      {
        if (disposeOldGridFile && verticalAdjustment != null)
        {
          verticalAdjustment.Dispose();
          verticalAdjustment = null;
        }
      }

      void ContinueAfterSurvey()
      {
        if (disablePositionListening)
        {
          DisablePositionListening();
        }

        if (continueStopping)
        {
          Device.BeginInvokeOnMainThread(NextStep_Stopping);
        }
      }

      if (ssiRtkSurveyStartingOrStopping)
      {
        DisposeOldGridFile();
        ContinueAfterSurvey();
        return;
      }

      ssiRtkSurveyStartingOrStopping = true;

      // The correction-byte and reference-station handlers are unhooked before ending, so events
      // raised after this point no longer reach the counter or the station ID.
      ssiRtkSurvey.DataReceived -= bytesReceivedCounter.OnCorrectionDataReceivedListener;
      ssiRtkSurvey.ReferenceStationUpdated -= OnReferenceStationUpdated;

      ssiRtkSurvey.BeginEndSurvey(asyncResult =>
      {
        try
        {
          // The in-flight flag is cleared first, so a throwing EndEndSurvey cannot leave it set.
          // The grid file is disposed only when ending succeeds, but the survey is dropped either
          // way.
          ssiRtkSurveyStartingOrStopping = false;
          ssiRtkSurvey.EndEndSurvey(asyncResult);
          DisposeOldGridFile();
        }
        catch
        {
        }

        ssiRtkSurvey = null;

        ContinueAfterSurvey();
      });
    }

    /// <summary>
    /// Completion for BeginDisconnect. An OperationNotSupportedException counts as a finished
    /// disconnect but skips the state and battery reset; other errors reset on the main thread.
    /// </summary>
    private void OnDisconnectCompleted(IAsyncResult asyncResult)
    {
      try
      {
        sensor.EndDisconnect(asyncResult);
        sensorConnectionState = ConnectionState.Disconnected;
        ResetExternalReceiverBatteryInfo();
      }
      catch (OperationNotSupportedException)
      {
      }
      catch (Exception e)
      {
        LOG.E("OnDisconnectCompleted ", e);
        Device.BeginInvokeOnMainThread(() =>
        {
          NextStep_Reset();
        });
        return;
      }

      LOG.I("OnDisconnectCompleted");
      Device.BeginInvokeOnMainThread(() =>
      {
        // Remove disconnected sensor...
        if (sensor != null)
        {
          // Removing and dropping the sensor lets the next pass of NextStep_Stopping go on to
          // dispose the driver.
          loadedDriver.RemoveSensor(sensor);
          sensor = null;
          ResetReceiverModel();
        }

        NextStep_Stopping();
      });
    }

    /// <summary>
    /// First stage of the start chain. It applies log settings, remembers the current user so
    /// NextStep_Starting can detect a user switch, loads the driver for the selected instrument,
    /// watches its license file, and continues. On a load failure it shows a message where one is
    /// known, stops all GPS for the recognised license cases, logs and resets.
    /// </summary>
    private void PrepareDriver()
    {
      try
      {
        UpdateLogSetting();

        // Keep track of BrimetoUser
        currentUser = appModel.CurrentUserAccount.BrimetoUser;
        SetBrimetoUserInDriverManager(currentUser);

        InstrumentType instrumentType =
          Xamarin.Forms.DependencyService.Get<Settings>().CurrentInstrumentType;
        loadedDriver = GetDriver(instrumentType);

        // Check license file changed
        var appLicense = loadedDriver.License as IApplicationLicenseV2;
        if (appLicense != null)
        {
          appLicense.LicenseFileChangedNotification += OnLicenseFileChangedNotification;
        }

        NextStep_Starting();
      }
      catch (Brimeto.Ssi.LicenseException exception)
      {
        Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert(exception.Message);
        Xamarin.Forms.DependencyService.Get<AppController>().StopAllGPS();
        NextStep_Reset();
      }
      catch (FileNotFoundException exception)
      {
        Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert(exception.Message);
        Xamarin.Forms.DependencyService.Get<AppController>().StopAllGPS();
        NextStep_Reset();
      }
      catch (Exception exception)
      {
        // Licensing errors arrive wrapped as the inner exception. Known message texts pick a
        // translated message; anything else asks the user to check the subscription.
        Brimeto.Licensing.V2.LicenseException licensingException = exception.InnerException as Brimeto.Licensing.V2.LicenseException;
        if (licensingException != null)
        {
          string message;
          if (licensingException.Message.Contains("License file not found"))
          {
            message = StringExtensions.Translate("noSubscriptionFound");
          }
          else if (licensingException.Message.Contains("Time limit of service reached"))
          {
            message = StringExtensions.Translate("catalystServiceTooOld");
          }
          else
          {
            message = StringExtensions.Translate("checkSubscription");
          }

          Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert(message);
          Xamarin.Forms.DependencyService.Get<AppController>().StopAllGPS();
        }
        else
        {
          SsiException ssiException = exception.InnerException as SsiException;
          // SDK errors that mention the V2 license carry a comma-separated message whose second
          // field names the cause. Example: 'V2 License, Invalid file' yields ' Invalid file',
          // shown as 'License file invalid/missing'; with no comma, the generic 'License
          // Exception' text is shown.
          if (ssiException != null && ssiException.Message.Contains("V2 License"))
          {
            string[] split = ssiException.Message.Split(",");
            string msg = "License Exception";
            if (split.Length > 1)
            {
              msg = split[1];
              if (msg.Contains("Invalid file"))
              {
                msg = "License file invalid/missing";
              }
              else if (msg.Contains("Unknown application"))
              {
                msg = "Application not registered";
              }
              else if (msg.Contains("Driver not allowed"))
              {
                msg = "No License for Driver";
              }
            }

            Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert(msg);
            Xamarin.Forms.DependencyService.Get<AppController>().StopAllGPS();
          }
        }

        LOG.E("Driver Manager Instance", exception);
        NextStep_Reset();
      }
    }

    /// <summary>
    /// Raised when the driver's license file changes. It only sets the restart flag, which
    /// CheckRTKReconnect acts on at a later tick.
    /// </summary>
    private void OnLicenseFileChangedNotification(object sender, EventArgs eventArgs)
    {
      if (SsiRtkNeedsRestartAfterLicenseChanged())
      {
        ssiRtkNeedsRestart = true;
      }
    }

    /// <summary>
    /// Returns true when there is no V2 license or no accuracy data. Otherwise it takes the
    /// smallest 'Accuracy' among licenses with the receiver feature and returns true only when it
    /// differs from the cached value by more than 0.01, caching the new minimum. Example: cached
    /// 0.02 and licenses 0.05 and 0.10 give a minimum of 0.05, which differs by 0.03, so the method
    /// returns true and caches 0.05; a later minimum of 0.055 differs by 0.005 and returns false.
    /// </summary>
    private bool SsiRtkNeedsRestartAfterLicenseChanged()
    {
      IApplicationLicenseV2 appLicense = loadedDriver.License as IApplicationLicenseV2;
      if (appLicense == null)
      {
        return true;
      }

      double[] accuracies = appLicense.GetLicenseGroup(appLicense.ApplicationId).Licenses
        .Select(x => x.GetLicenseFeature("Receiver.Catalyst"))
        .Where(x => x != null)
        .Select(x => double.Parse(x.GetDataField("Accuracy"), System.Globalization.CultureInfo.InvariantCulture))
        .ToArray();

      if (accuracies.Any())
      {
        if (!currentLicenseAccuracy.HasValue || Math.Abs(currentLicenseAccuracy.Value - accuracies.Min()) > 0.01)
        {
          currentLicenseAccuracy = accuracies.Min();
          return true;
        }

        return false;
      }

      return true;
    }

    /// <summary>
    /// Entry point for error paths. It clears the pending cancel action and runs the stop chain
    /// only when a chain is in progress or a session was running; otherwise there is nothing to
    /// undo.
    /// </summary>
    private void NextStep_Reset()
    {
      cancelRunnable = null;
      if (Waiting || connected)
      {
        LOG.I("NextStep_Reset : Stopping");
        NextStep_Stopping();
      }
      else
      {
        LOG.I("NextStep_Reset : Exit");
      }
    }

    /// <summary>
    /// Tears the session down one stage per call, in a fixed order: survey, data log, positioning,
    /// sensor, driver, then session and web socket service. Each asynchronous stage returns, and
    /// its completion calls this method again, so a pass goes further only once the earlier
    /// resource is null. Waiting stays true until the last stage clears it along with connected.
    /// </summary>
    private void NextStep_Stopping()
    {
      cancelRunnable = null;
      Waiting = true;

      if (ssiRtkSurvey != null)
      {
        LOG.I("NextStep_Stopping : BeginEndSurvey");
        EndSurvey(false, true, false);
        return;
      }

      // Data logging stops synchronously, before positioning, on every pass that gets past the
      // survey stage.
      StopT04Logging();

      if (ssiPositioning != null)
      {
        LOG.I("NextStep_Stopping : BeginStopPositioning");
        ssiPositioning.BeginStopPositioning(OnStopPositioningCompleted);
        return;
      }

      // Reached only once positioning is gone; the forced empty position lets listeners see the
      // cleared tracking.
      ClearStateVariables();

      if (sensor != null)
      {
        LOG.I("NextStep_Stopping : BeginDisconnect");
        IsConnected = false;
        sensor.ErrorOccurred -= OnErrorOccurred;
        sensor.ConnectionStateChanged -= OnConnectionStateChanged;
        CleanupEBubble();
        StopIMU();

        DisconnectMode disconnectMode = DisconnectMode.Default;
        // One-shot setting: the receiver reset mode is used for this disconnect and the setting is
        // switched off.
        if (Xamarin.Forms.DependencyService.Get<Settings>().ResetReceiverAfterDisconnect)
        {
          disconnectMode = DisconnectMode.ResetReceiver;
          Xamarin.Forms.DependencyService.Get<Settings>().ResetReceiverAfterDisconnect = false;
        }

        sensor.BeginDisconnect(disconnectMode, OnDisconnectCompleted);
        return;
      }

      if (loadedDriver != null)
      {
        LOG.I("NextStep_Stopping : remove drivers");

        var appLicense = loadedDriver.License as IApplicationLicenseV2;
        if (appLicense != null)
        {
          appLicense.LicenseFileChangedNotification -= OnLicenseFileChangedNotification;
        }

        try
        {
          // A dispose failure is logged and the driver is dropped anyway, so the stop chain can
          // finish.
          loadedDriver.Dispose();
        }
        catch (Exception e)
        {
          LOG.E("Dispose loaded driver failed", e);
        }

        // With no driver, the next start goes through PrepareDriver again.
        loadedDriver = null;
      }

      if (sessionCounter != null)
      {
        sessionCounter.CloseSession();
      }

      // The web socket service is stopped with the session; NextStep_Starting starts it only at
      // the end of a full start.
      WebSocketServer.WebSocketService.StopInstance();

      linkParameter = null;
      // Final stage: the chain is idle and the session is no longer connected.
      Waiting = false;
      connected = false;

      LOG.I("NextStep_Stopping : Exit");
    }

    /// <summary>
    /// Advances the start chain by its first missing stage: driver, license check, sensor,
    /// connection, data log and positioning, RTK survey, then the web socket service. Asynchronous
    /// stages return and re-enter this method from their completions. If the run request was
    /// withdrawn in the meantime, it runs the stop chain instead.
    /// </summary>
    private void NextStep_Starting()
    {
      if (!WantRunning)
      {
        Waiting = false;
        NextStep_Stopping();
        return;
      }

      cancelRunnable = null;
      Waiting = true;
      if (loadedDriver == null)
      {
        LOG.I("NextStep_Starting : LoadDriver");
        ClearStateVariables();
        PrepareDriver();
        return;
      }

      // Is license valid at all?
      if (appModel.CurrentUserAccount.GetLicenseDaysRemaining(LicenseApplicationId) <= 0)
      {
        // An expired license ends this pass with Waiting false and connected still false, so while
        // WantRunning is set and an antenna is present, the ticker calls this method again on
        // every tick.
        LOG.D("Connect with expired license aborted");
        Waiting = false;
        return;
      }

      if (sensor == null)
      {
        if (currentUser != appModel.CurrentUserAccount.BrimetoUser)
        {
          // The user changed since the driver was loaded: the driver is disposed and cleared, so
          // the next call to this method loads one for the new user.
          LOG.I("NextStep_Starting : User changed, reset driver");
          loadedDriver.Dispose();
          loadedDriver = null;
          return;
        }

        LOG.I("NextStep_Starting : ConnectToSensor");
        ConnectToSensor();
        return;
      }

      if (sensorConnectionState != ConnectionState.Connected)
      {
        // A connect was issued but the SDK has not yet reported Connected; OnConnectionCompleted
        // or OnConnectionStateChanged moves the chain on.
        LOG.I("NextStep_Starting : Not connected");
        return;
      }

      // Called on every pass from this point on; it returns at once when logging is already
      // running.
      StartT04Logging();

      if (ssiPositioning == null)
      {
        LOG.I("NextStep_Starting : StartPositioning");
        // A new session is opened for the application that requested the run before positioning
        // starts; StartPositioning re-enters this method.
        sessionCounter.CreateNewSession(_sessionOwnerAppId, appModel.CurrentUserAccount);
        StartPositioning();
        return;
      }

      if (ssiRtkSurvey == null)
      {
        LOG.I("NextStep_Starting : StartRtk");
        try
        {
          // StartRtk does not hold up the chain. Whether it begins a survey, defers through the
          // restart flag or is disabled, this pass carries on to the web socket service and marks
          // the session connected. When a survey start completes, OnStartRtkCompleted runs this
          // method again.
          StartRtk();
        }
        catch (Exception e)
        {
          LOG.E("ConnectToSensor failed with " + e.Message);
          Xamarin.Forms.DependencyService.Get<IMessage>()
            .LongAlert("Configuration error in correction source.");
          NextStep_Stopping();
          return;
        }
      }

      LOG.I("NextStep_Starting : StartWebSocketServer");
      WebSocketServer.WebSocketService.StartInstance();

      Waiting = false;
      connected = true;

      LOG.I("NextStep_Starting : Exit");
    }

    /// <summary>
    /// Clears the RTK disable flag, then refuses a DA1 with an outdated background service and an
    /// EM100 without an attached antenna. Otherwise it creates a sensor, hooks the error and state
    /// events and begins connecting; cancelRunnable lets StartStopGPS abort the pending connect.
    /// Any failure while building the settings or starting the connect removes the sensor, alerts,
    /// stops the chain and stops all GPS.
    /// </summary>
    private void ConnectToSensor()
    {
      ssiRtkDisabled = false;

      if (SelectedInstrumentIsDA1() && !appModel.InstallHelper.IsBBServiceRecent())
      {
        Xamarin.Forms.DependencyService.Get<IMessage>()
          .LongAlert(StringExtensions.Translate("catalystServiceTooOld"));
        NextStep_Stopping();
        Xamarin.Forms.DependencyService.Get<AppController>().StopAllGPS();
        return;
      }

      if (Xamarin.Forms.DependencyService.Get<Settings>().CurrentInstrumentType == InstrumentType.EM100)
      {
        if (!EMPowerTCPCommunicator.Instance.IsAntennaConnected)
        {
          Xamarin.Forms.DependencyService.Get<IMessage>()
            .LongAlert(StringExtensions.Translate("em100notAttached"));
          NextStep_Stopping();
          Xamarin.Forms.DependencyService.Get<AppController>().StopAllGPS();
          return;
        }
      }

      sensor = loadedDriver.CreateSensor();

      try
      {
        ConnectionSettings connectionSettings = CreateConnectionSettings(appModel);

        sensor.ErrorOccurred += OnErrorOccurred;
        sensor.ConnectionStateChanged += OnConnectionStateChanged;
        sensor.BeginConnect(connectionSettings, OnConnectionCompleted);

        cancelRunnable = () =>
        {
          LOG.I("ISensor cancelConnect()");
          sensor.CancelConnect();
        };
      }
      catch (Exception e)
      {
        LOG.E("ConnectToSensor failed with " + e.Message);
        loadedDriver.RemoveSensor(sensor);
        sensor = null;
        Xamarin.Forms.DependencyService.Get<IMessage>().LongAlert("Configuration error.");
        NextStep_Stopping();
        Xamarin.Forms.DependencyService.Get<AppController>().StopAllGPS();
      }
    }

    /// <summary>
    /// Instrument types not listed throw ArgumentOutOfRangeException, which ConnectToSensor catches
    /// and handles as a configuration error.
    /// </summary>
    private ConnectionSettings CreateConnectionSettings(ApplicationModel appModel)
    {
      switch (Xamarin.Forms.DependencyService.Get<Settings>().CurrentInstrumentType)
      {
        case InstrumentType.RSeries:
          return CreateBluetoothConnectionSettings(appModel);
        case InstrumentType.SpSeriesSerial:
          return CreateOnboardSerialConnectionSettings();
        case InstrumentType.EM100:
          return CreateEM100ConnectionSettings();
        case InstrumentType.CatalystDA1:
          return CreateCatalystConnectionSettings(appModel);
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private string GetBluetoothAddress()
    {
      // Upper-cased, or null when no address is stored.
      return Xamarin.Forms.DependencyService.Get<Settings>().BluetoothAddress?.ToUpper();
    }

    /// <summary>
    /// Always uses a Bluetooth parameter. With ATL logging on, it adds a diagnostic parameter with
    /// the interval text stripped of spaces and a new log file under an ATL folder in the storage
    /// location, named from local time as yyyyMMddHHmmss plus .atl.log.
    /// </summary>
    private ConnectionSettings CreateBluetoothConnectionSettings(ApplicationModel appModel)
    {
      var connectionParameterExternalSettings =
        (IConnectionParameterExternalSettings) sensor.CreateConnectionParameter(ConnectionParameterType.Bluetooth);
      connectionParameterExternalSettings.Communicator = new BluetoothCommunicator(GetBluetoothAddress());

      List<IConnectionParameter> connectionParameters = new List<IConnectionParameter>
      {
        connectionParameterExternalSettings
      };

      Settings settings = appModel.Settings;
      if (settings.AtlLogging)
      {
        var atlLoggingParameter =
          (IConnectionParameterDiagnosticSettings) sensor.CreateConnectionParameter(ConnectionParameterType.Diagnostic);
        atlLoggingParameter.Set("LOGATL", settings.AtlLoggingInterval.Replace(" ", ""));
        string storageLocation = Path.Combine(Xamarin.Forms.DependencyService.Get<IOsSpecific>().StorageLocation, "Brimeto/ATL");
        Directory.CreateDirectory(storageLocation);
        storageLocation = Path.Combine(storageLocation, $"{DateTime.Now:yyyyMMddHHmmss}.atl.log");
        atlLoggingParameter.Set("LOGATLFILE", storageLocation);
        connectionParameters.Add(atlLoggingParameter);
      }

      return new ConnectionSettings(ConnectionType.BrimetoR, connectionParameters);
    }

    private ConnectionSettings CreateOnboardSerialConnectionSettings()
    {
      var connectionParameterExternalSettings =
        (IConnectionParameterExternalSettings) sensor.CreateConnectionParameter(ConnectionParameterType.SerialPort);
      connectionParameterExternalSettings.Communicator = new OnboardSerialCommunicator();

      List<IConnectionParameter> connectionParameters = new List<IConnectionParameter>
      {
        connectionParameterExternalSettings
      };

      return new ConnectionSettings(ConnectionType.OnboardSerial, connectionParameters);
    }

    private ConnectionSettings CreateEM100ConnectionSettings()
    {
      var connectionParameterIpSettings =
        (IConnectionParameterIPSettings) sensor.CreateConnectionParameter(ConnectionParameterType.IP);
      connectionParameterIpSettings.Communicator = EMPowerTCPCommunicator.Instance;

      List<IConnectionParameter> connectionParameters = new List<IConnectionParameter>
      {
        connectionParameterIpSettings
      };

      return new ConnectionSettings(ConnectionType.TCP, connectionParameters);
    }

    /// <summary>
    /// Uses the OS service connection parameter and adds diagnostic logging flags from settings. If
    /// building the diagnostic parameter fails, the failure is logged and the connection goes ahead
    /// without it.
    /// </summary>
    private ConnectionSettings CreateCatalystConnectionSettings(ApplicationModel appModel)
    {
      IConnectionParameter connectionParameter =
        Xamarin.Forms.DependencyService.Get<IOsSpecific>().GetServiceConnectionParameter(sensor);
      List<IConnectionParameter> connectionParameters = new List<IConnectionParameter>
      {
        connectionParameter
      };

      try
      {
        Settings settings = appModel.Settings;
        var atlLoggingParameter =
          (IConnectionParameterDiagnosticSettings) sensor.CreateConnectionParameter(ConnectionParameterType.Diagnostic);
        atlLoggingParameter.Set("Catalyst.BasicConfigurationParameter.IsRtkRtxLoggingEnabled", settings.RtkrtxLogging);
        atlLoggingParameter.Set("Catalyst.BasicConfigurationParameter.IsRawLoggingEnabled", settings.RawLogging);
        atlLoggingParameter.Set("Catalyst.BasicConfigurationParameter.IsP32LoggingEnabled", settings.P32Logging);
        if (settings.CatalystLogging)
        {
            atlLoggingParameter.Set("Catalyst.AdvancedConfigurationParameter.LogcatOptions.WriteLogcatToFile", true);
            atlLoggingParameter.Set("Catalyst.AdvancedConfigurationParameter.LogcatOptions.LogcatLevelAscii", 'V');//V/D/I/W/E/A
        }

        connectionParameters.Add(atlLoggingParameter);
      }
      catch (Exception e)
      {
        LOG.E("ConnectToSensor", e);
      }

      return new ConnectionSettings(ConnectionType.Android, connectionParameters);
    }

    /// <summary>
    /// Only logs; recovery from a lost link happens in OnConnectionStateChanged.
    /// </summary>
    private void OnErrorOccurred(object sender, SensorErrorEventArgs sensorErrorEventArgs)
    {
      SsiException exception = sensorErrorEventArgs.Exception;

      if (exception is USBConnectionException)
      {
        LOG.I("TPSDK sensor error: USBConnectionException");
      }
      else if (exception is Brimeto.Ssi.LicenseException)
      {
        LOG.I("TPSDK sensor error: LicenseException");
      }
      else
      {
        LOG.I("TPSDK sensor error: " + sensorErrorEventArgs);
      }
    }

    /// <summary>
    /// Updates the state that Connected() reads; an Error state alerts the user and resets on the
    /// main thread.
    /// </summary>
    private void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs args)
    {
      sensorConnectionState = args.ConnectionState;
      LOG.I("ConnectionStateChanged: " + sensorConnectionState);

      if (args.ConnectionState == ConnectionState.Error)
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          Xamarin.Forms.DependencyService.Get<IMessage>()
            .ShortAlert(StringExtensions.Translate("connectionLinkDown"));
          NextStep_Reset();
        });
      }
    }

    /// <summary>
    /// Returns at once while a data log is active, and does nothing unless a sensor exists and T04
    /// logging is enabled. DA1 installs an option code first and logs with antenna height only.
    /// Other receivers also get a log folder, diagnostics with corrections, a position interval of
    /// 60 and a log interval from settings. Returns false when the data log interface is missing or
    /// any step throws.
    /// </summary>
    private bool StartT04Logging()
    {
      if (dataLogging != null)
      {
        return true;
      }

      try
      {
        if (sensor != null && Xamarin.Forms.DependencyService.Get<Settings>().T04Logging)
        {
          LOG.I("Start T04 logging");

          if (SelectedInstrumentIsDA1())
          {
            sensor.GetInterface<ISsiOptionCode>().InstallOptionCode("dl");
          }

          dataLogging = sensor.GetInterface<ISsiDataLogSurvey>();
          if (dataLogging == null)
          {
            LOG.I("Unable to get DataLog interface : Not started");
            return false;
          }

          LogSettings logSettings = new LogSettings(SurveyLogSessionType.Custom);

          ILogAntennaHeightParameter logAntennaHeightParameter =
            dataLogging.CreateLogParameter<ILogAntennaHeightParameter>(LogParameterType.LogAntennaHeight);
          // Height 0 measured to the L1 phase centre, the same setting InitAntenna applies to the
          // receiver.
          logAntennaHeightParameter.HeightConfiguration =
            new AntennaHeightConfiguration(0.0, MeasurementMethod.VerticalToAntennaPhaseCenterL1);
          logSettings.Add(logAntennaHeightParameter);

          if (!SelectedInstrumentIsDA1())
          {
            string prefsDir = Xamarin.Forms.DependencyService.Get<IOsSpecific>().StorageLocation;
            ILogFileParameter logFileParameter =
              dataLogging.CreateLogParameter<ILogFileParameter>(LogParameterType.LogFile);
            // The log folder is created if missing; the file name is left empty.
            logFileParameter.FilePath = Path.Combine(prefsDir, "Brimeto/T0");
            Directory.CreateDirectory(logFileParameter.FilePath);
            logFileParameter.FileName = "";
            logSettings.Add(logFileParameter);

            ILogDiagnosticParameter diagnosticParameter =
              dataLogging.CreateLogParameter<ILogDiagnosticParameter>(LogParameterType.LogDiagnostic);
            diagnosticParameter.Diagnostics = true;
            diagnosticParameter.Corrections = true;
            diagnosticParameter.PositionInterval = 60;
            logSettings.Add(diagnosticParameter);

            ILogIntervalParameter logIntervalParameter =
              dataLogging.CreateLogParameter<ILogIntervalParameter>(LogParameterType.LogInterval);
            // Interval in seconds: '5 Hz' gives 0.2, '10 Hz' gives 0.1, and '1 Hz' or any other
            // text gives 1; matching ignores case.
            logIntervalParameter.Interval = 1;
            switch (Xamarin.Forms.DependencyService.Get<Settings>().T04LoggingInterval.ToLower())
            {
              case "1 hz":
                logIntervalParameter.Interval = 1;
                break;
              case "5 hz":
                logIntervalParameter.Interval = 1 / 5d;
                break;
              case "10 hz":
                logIntervalParameter.Interval = 1 / 10d;
                break;
            }

            logSettings.Add(logIntervalParameter);
          }

          dataLogging.StartSurvey(logSettings);
        }

        return true;
      }
      catch (Exception e)
      {
        LOG.E("StartT04Logging", e);
        return false;
      }
    }

    /// <summary>
    /// An error while ending the log is logged and the reference is dropped anyway, so the stop
    /// chain always moves past this stage.
    /// </summary>
    private void StopT04Logging()
    {
      try
      {
        dataLogging?.EndSurvey();
      }
      catch (Exception e)
      {
        LOG.E("StopT04Logging", e);
      }

      dataLogging = null;
    }

    /// <summary>
    /// Starts positioning, begins satellite streaming asynchronously, hooks both events, then
    /// re-enters NextStep_Starting. On failure it clears both interfaces and resets.
    /// </summary>
    private void StartPositioning()
    {
      try
      {
        ssiPositioning = sensor.GetInterface<ISsiPositioning>();
        ssiSatellites = sensor.GetInterface<ISsiSatellites>();
        PositioningSettings positioningSettings = new PositioningSettings();
        ssiPositioning.StartPositioning(positioningSettings);
        ssiSatellites.BeginStartSatelliteStreaming(OnStartSatelliteStreamingCompleted);
        ssiPositioning.NewPositioningObservations += OnPositionListener;
        ssiSatellites.SatellitesUpdate += OnSatelliteUpdateListener;
        NextStep_Starting();
      }
      catch (Exception e)
      {
        LOG.E("StartPositioning", e);
        ssiPositioning = null;
        ssiSatellites = null;
        NextStep_Reset();
      }
    }

    /// <summary>
    /// True only for an enabled custom internet source that fails validation; with the custom
    /// source disabled or not loaded, it is false.
    /// </summary>
    private bool NTRIPConfigurationError()
    {
      // Is a Custom NTRIP source - is configuration complete?
      return internet != null && internet.Enabled && !internet.IsValid();
    }

    /// <summary>
    /// With an invalid definition, a valid mount point means some other field is wrong, so the
    /// message differs. Returns an empty string when the definition is valid or not loaded.
    /// </summary>
    private string NTRIPConfigurationErrorMsg()
    {
      // Is a Custom NTRIP source - is configuration complete?
      if (internet != null && !internet.IsValid())
      {
        return internet.MountPointIsValid() ? 
        StringExtensions.Translate("correctionSourceNotProperlyDefined") :
        StringExtensions.Translate("noNtripMountPointSelected");
      }

      return "";
    }

    /// <summary>
    /// Starts the RTK survey through the Brimeto Hub correction source, with the NTRIP link shared
    /// across sessions. Every early return must clear ssiRtkSurveyStartingOrStopping, or
    /// CheckRTKReconnect and EndSurvey would wait forever.
    /// </summary>
    private void StartRtk()
    {
      if (ssiRtkDisabled)
      {
        return;
      }

      // RTK waits until the status says connected, which requires a valid position. The restart
      // flag makes CheckRTKReconnect try again on later ticks.
      if (GnssStatusInfo != CatalystStatusStates.connected)
      {
        LOG.I("No position yet, RTK will start later");
        ssiRtkNeedsRestart = true;
        return;
      }

      ssiRtkSurveyStartingOrStopping = true;

      try
      {
        // The survey interface is obtained and hooked once per survey lifetime, and the reference
        // station ID is reset to -1.
        if (ssiRtkSurvey == null)
        {
          ssiRtkSurvey = sensor.GetInterface<ISsiRtkSurvey>();
          ssiRtkSurvey.DataReceived += bytesReceivedCounter.OnCorrectionDataReceivedListener;
          ssiRtkSurvey.ReferenceStationUpdated += OnReferenceStationUpdated;
          referenceStationID = -1;
        }

        // Network connectivity check
        if (!Xamarin.Forms.DependencyService.Get<IOsSpecific>().HasNetworkConnectivity)
        {
          // Without a network the restart flag is set. A custom NTRIP source stops here with an
          // alert; the hub source carries on.
          ssiRtkNeedsRestart = true;
          // Display info to user if Custom NTRIP is selecte
          if (internet.Enabled)//custom ntrip
          {
            Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert(StringExtensions.Translate("checkInternetOrRTK"));
            ssiRtkSurveyStartingOrStopping = false;
            return;
          }
        }

        // Only a stopped survey is started; in any other state nothing more is issued here.
        if (ssiRtkSurvey.SurveyState == SurveyState.Stopped)
        {
          if (internet.Enabled)//ntrip internet 
          {
            LOG.I("Local internet correction source chosen");
            LOG.I("Protocol: " + internet.Protocol);
            LOG.I("URL: " + internet.URL);
            LOG.I("Port: " + internet.Port.ToString());
            if (internet.MountPoint?.IsValid() ?? false)
            {
              LOG.I("MountPoint: " + internet.MountPoint.TableEntry);
            }

            LOG.I("Account: " + internet.Account);

            LOG.I("SourceReferenceFrame custom NTRIP: " + internet.SourceReferenceFrame.ToString());
          }
          else
          {
            LOG.I("Using Brimeto Corrections Hub");
          }

          if (Xamarin.Forms.DependencyService.Get<IOsSpecific>().ShouldShowBatteryOptimizationView())
          {
            // Display error message on Android if Battery optimization is active
            LOG.I("WARNING >>> ANDROID BATTERY OPTIMIZATION ACTIVE <<< WARNING");
          }

          // The NTRIP link is created once, and its ConnectionLost handler requests a restart that
          // the ticker carries out. Receivers without NTRIP support continue the start chain with
          // no survey running.
          if (linkParameter == null)
          {
            // only need to create one, even if repeat GPS session
            if (ssiRtkSurvey.IsSupported(LinkParameterType.GPRSNtrip))
            {
              linkParameter =
                (ILinkParameterControllerInternetSettings) ssiRtkSurvey.CreateLinkParameter(LinkParameterType
                  .GPRSNtrip);
              linkParameter.ConnectionLost += (object s, EventArgs e) =>
              {
                // Disconnect - force restart
                ssiRtkNeedsRestart = true;
              };
            }
            else
            {
              // ssiRTKSurvey not supported, stop everything
              NextStep_Starting();
              ssiRtkSurveyStartingOrStopping = false;
              return;
            }
          }

          // the second -ssiRTK- for BrimetoHub is always used - even when the
          //  internet correction source has been selected - in this case the
          // Internet details are specified by calling 'ICorrectionDataSourceBrimetoHubSettings.SetCustomInternetCorrectionCorrectionSettings'
          ICorrectionDataSourceBrimetoHubSettings correctionDataSource =
            (ICorrectionDataSourceBrimetoHubSettings) ssiRtkSurvey.CreateCorrectionDataSource(
              CorrectionDataSourceType.BrimetoHub);
          correctionDataSource.UseLocalSettings = true;
          correctionDataSource.UseRTXFallBack = true; // Retain RTX fallback if Hub is created
          correctionDataSource.UseSurveyMonitor = true; // Retain Survey monitor if Hub is created
          correctionDataSource.ConnectionStatusChanged +=
            (object sender, NtripConnectionStatusChangedEventArgs args) =>
            {
              LOG.I("Connection Status Update: " + MapRtkConnectionStatus(args.Status));
            };

          // The time-dependent datum transformation and a fresh vertical adjustment go into the
          // survey settings. If creating the vertical adjustment fails, all GPS is stopped and the
          // exception propagates to the caller of StartRtk.
          IDatumTransformationTimeDependent datumTransformation = ssiRtkSurvey.CreateDatumTransformation(true);

          try
          {
            verticalAdjustment = CreateVerticalAdjustment();
          }
          catch (Exception e)
          {
            Xamarin.Forms.DependencyService.Get<AppController>().StopAllGPS();
            throw e;
          }

          LOG.I(string.Format("SourceTargetFrameConfig: {0}, userEpoch: {1}", datumTransformation.SourceFrame.ReferenceFrame,
            datumTransformation.SourceFrame.UserEpoch));
          LOG.I(string.Format("TargetRefernceFrameConfig: {0}, referenceEpoch: {1}, userEpoch: {2}",
            datumTransformation.TargetFrame.ReferenceFrame,
            datumTransformation.TargetFrame.ReferenceFrameEpoch, datumTransformation.TargetFrame.UserEpoch));
          LOG.I(string.Format("Geoid used: {0}, configured file: {1}", internet.IsGeoidUsed,
            Path.GetFileName(verticalAdjustment.GeoidGridFileFullPath)));
          ssiRtkSurvey.BeginStartSurvey(
            new SurveySettings(linkParameter, correctionDataSource, new List<IRtkFeature>(),
              datumTransformation, verticalAdjustment), OnStartRtkCompleted);

          // Lets StartStopGPS cancel the pending start and clear the in-flight flag.
          cancelRunnable = () =>
          {
            ssiRtkSurvey?.CancelStartSurvey();
            ssiRtkSurveyStartingOrStopping = false;
          };
        }
      }
      catch (NotConnectedException)
      {
        // Losing the sensor clears both flags, so no restart is attempted against it.
        ssiRtkNeedsRestart = false;
        ssiRtkSurveyStartingOrStopping = false;
      }
    }

    private void OnReferenceStationUpdated(object sender, ReferenceStationUpdateEventArgs e)
    {
      referenceStationID = e.ReferenceStation.ID;
    }

    /// <summary>
    /// Disposes any previous adjustment before creating a new one from the current survey, so only
    /// one is alive at a time.
    /// </summary>
    private IVerticalAdjustment CreateVerticalAdjustment()
    {
      if (verticalAdjustment != null)
      {
        verticalAdjustment.Dispose();
        verticalAdjustment = null;
      }

      return ssiRtkSurvey.CreateVerticalAdjustment(true);
    }

    /// <summary>
    /// Folds the many start-up stages into one 'Starting NTRIP' label for the log; unmapped values
    /// read 'Unknown status'.
    /// </summary>
    private string MapRtkConnectionStatus(GPRSNtripStartStatus argsStatus)
    {
      switch (argsStatus)
      {
        case GPRSNtripStartStatus.StartingGPRS:
        case GPRSNtripStartStatus.StartingGSM:
        case GPRSNtripStartStatus.StartingWIFI:
        case GPRSNtripStartStatus.StartingIP:
        case GPRSNtripStartStatus.StartingIPGPRS:
        case GPRSNtripStartStatus.StartingIPGSM:
        case GPRSNtripStartStatus.StartingIPWIFI:
        case GPRSNtripStartStatus.OptionChosen:
        case GPRSNtripStartStatus.CalibrationLoaded:
        case GPRSNtripStartStatus.FallBackCalibrationLoaded:
          return "Starting NTRIP";
        case GPRSNtripStartStatus.UsingCalibration:
          return "Waiting for Correctiondata";
        case GPRSNtripStartStatus.GPRSNtripRunning:
          return "NTRIP Started";
        case GPRSNtripStartStatus.StartingRTXViaIP:
          return "Starting RTX Via IP";
        case GPRSNtripStartStatus.RTXViaIPRunning:
          return "RTX Via IP Started";
        case GPRSNtripStartStatus.StartingRTXViaSatellite:
          return "Starting RTX Via Satellite";
        case GPRSNtripStartStatus.RTXViaSatelliteRunning:
          return "RTX Via Satellite Started";
        default:
          return "Unknown status";
      }
    }
    /// <summary>
    /// A failure to start satellite streaming is only logged; positioning keeps running.
    /// </summary>
    private void OnStartSatelliteStreamingCompleted(IAsyncResult asyncResult)
    {
      try
      {
        ssiSatellites.EndStartSatelliteStreaming(asyncResult);
      }
      catch (Exception e)
      {
        LOG.E("StartSatelliteStreaming", e);
      }
    }

    public bool HasStartedReceivingCorrectionData()
    {
      return bytesReceivedCounter.HasReceivedData;
    }

    /// <summary>
    /// Clears both RTK flags before ending the start, so after any outcome a later restart request
    /// can act. A NullReferenceException from EndStartSurvey is ignored and the chain continues.
    /// No-internet and NTRIP setup errors alert and stop all GPS; NTRIP errors map authorization,
    /// setup and mount-point failures to translated messages and otherwise show the SDK text. Any
    /// other error drops the survey and resets.
    /// </summary>
    private void OnStartRtkCompleted(IAsyncResult asyncResult)
    {
      try
      {
        ssiRtkSurveyStartingOrStopping = false;
        ssiRtkNeedsRestart = false;
        try
        {
          ssiRtkSurvey.EndStartSurvey(asyncResult);
        }
        catch (NullReferenceException)
        {
        }

        LOG.I("OnStartRtkCompleted");
        Device.BeginInvokeOnMainThread(NextStep_Starting);
      }
      catch (InternetNotConnectedException e)
      {
        LOG.E("OnStartRtkCompleted " + e.Message);
        string message = StringExtensions.Translate("cannotConnectRTK");
        Xamarin.Forms.DependencyService.Get<IMessage>().LongAlert(message);
        Xamarin.Forms.DependencyService.Get<AppController>().StopAllGPS();
      }
      catch (NTRIPSetupException e)
      {
        LOG.E("OnStartRtkCompleted " + e.Message);

        string message = e.Message;
        if (e.IsAuthorizationFaulty)
        {
          message = StringExtensions.Translate("ntripAuthorizationFailed");
        }
        else if (e.HasSetupFailed || e.IsMountpointWrong)
        {
          message = StringExtensions.Translate("correctionSourceNotProperlyDefined");
        }

        Xamarin.Forms.DependencyService.Get<IMessage>().LongAlert(message);
        Xamarin.Forms.DependencyService.Get<AppController>().StopAllGPS();
      }
      catch (Exception e)
      {
        LOG.E("OnStartRtkCompleted", e);
        Device.BeginInvokeOnMainThread(() =>
        {
          ssiRtkSurvey = null;
          NextStep_Reset();
        });
      }
    }

    /// <summary>
    /// Runs on each tick. It works out whether an antenna is available for the selected instrument
    /// and then, unless a chain is in progress, starts or stops so that connected follows
    /// WantRunning; a start happens only with an antenna. It also tracks when an antenna was last
    /// seen, stops all GPS after 30 s without one when timeouts are requested, and stops everything
    /// when the session counter asks to abort.
    /// </summary>
    public void CheckCorrectionEngine()
    {
      bool hasAntenna;
      Settings settings = Xamarin.Forms.DependencyService.Get<Settings>();

      switch (settings.CurrentInstrumentType)
      {
        case InstrumentType.CatalystDA1:
        {
          // For DA1 this also refreshes _catalystDevice, which IsExternalReceiverConnected and the
          // session records use.
          _catalystDevice = CatalystDA1HardwareHelper.ConnectedAntenna();
          hasAntenna = _catalystDevice != null && !_catalystDevice.UnsupportedAntenna();
          break;
        }
        case InstrumentType.RSeries:
          hasAntenna = !string.IsNullOrEmpty(settings.BluetoothAddress);
          break;
        case InstrumentType.SpSeriesSerial:
          hasAntenna = true;
          break;
        case InstrumentType.EM100:
          hasAntenna = true;
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      if (Waiting)
      {
        if (!wasWaiting)
        {
          wasWaiting = true;
        }

        return;
      }

      if (WantRunning != connected)
      {
        if (!WantRunning)
        {
          NextStep_Stopping();
        }
        else if (hasAntenna)
        {
          NextStep_Starting();
        }
      }

      if (hasAntenna)
      {
        lastAntennaConnectedTime = Hardware.uptimeMillis();
      }

      // A run request with no antenna seen yet sets the time to now, so the 30 s timeout also
      // counts from the start request.
      if (lastAntennaConnectedTime == 0 &&
          WantRunning)
      {
        lastAntennaConnectedTime = Hardware.uptimeMillis();
      }

      // Example: antenna last seen at 100000 ms uptime; at 130001 ms, with timeouts on, 130001 >
      // 130000, so all GPS stops and the time is reset to 0.
      if (lastAntennaConnectedTime != 0 &&
          connectionShouldTimeout &&
          Hardware.uptimeMillis() > lastAntennaConnectedTime + ANTENNA_DISCONNECTED_RESET_TIME)
      {
        lastAntennaConnectedTime = 0;
        Xamarin.Forms.DependencyService.Get<AppController>().StopAllGPS();
      }

      if (sessionCounter._AbortSession)
      {
        LOG.I("GPS stopped because license was switched away");
        Xamarin.Forms.DependencyService.Get<AppController>().StopAllGPS();
      }
    }

    /// <summary>
    /// Second half of each tick. The session counter is created once a device ID is available;
    /// until then nothing else runs, so both chains wait for it. After that it runs
    /// CheckCorrectionEngine, pushes session data and keeps empty positions flowing while started.
    /// Exceptions are logged so none leaves the timer callback.
    /// </summary>
    private void StaticTickTock()
    {
      try
      {
        if (sessionCounter == null)
        {
          string deviceId = CatalystDA1HardwareHelper.DeviceID();
          if (!string.IsNullOrEmpty(deviceId))
          {
            sessionCounter = new ConnectionCounter(deviceId);
          }
        }

        if (sessionCounter != null)
        {
          CheckCorrectionEngine();
          sessionCounter.MaybePushToCloud();
          if (Started)
          {
            MaybePushOldPositionData(false);
          }
        }
      }
      catch (Exception e)
      {
        LOG.E("TickTock", e);
      }
    }

    /// <summary>
    /// Records the requested state; the ticker does the actual work. It acts only on a change: it
    /// reloads the custom internet correction definition, refuses to start with an incomplete NTRIP
    /// setup, aborts any pending connect or survey start, remembers the requesting application ID,
    /// and flips WantRunning.
    /// </summary>
    public void StartStopGPS(string sessionAppID, bool wantRunning, bool connectionShouldTimeout)
    {
      this.connectionShouldTimeout = connectionShouldTimeout;

      if (WantRunning != wantRunning)
      {
        internet = new InternetCorrectionDefn();
        internet.Load(Xamarin.Forms.DependencyService.Get<ApplicationModel>().CurrentUserAccount);

        if (wantRunning && NTRIPConfigurationError())
        {
          string message = NTRIPConfigurationErrorMsg();
          Xamarin.Forms.DependencyService.Get<IMessage>().LongAlert(message);
          return; // Error - do no start
        }

        if (cancelRunnable != null)
        {
          LOG.I("Call CancelRunnable");
          try
          {
            cancelRunnable();
          }
          catch (Exception e)
          {
            LOG.E("StartStopGPS - CancelRunnable", e);
          }

          cancelRunnable = null;
        }

        if (wantRunning)
        {
          _sessionOwnerAppId = sessionAppID;
        }

        WantRunning = wantRunning;
        LOG.I(WantRunning ? "User started GPS" : "User stopped GPS");
      }
    }

    public bool UsingLocalNTRIP()
    {
      // Reads the definition loaded by StartStopGPS, which is null before the first state change.
      return internet.Enabled;
    }

    public bool Started
    {
      get
      {
        return WantRunning;
      }
    }

    /// <summary>
    /// Every change notifies and refreshes the status; wasWaiting is set to the opposite of the new
    /// value.
    /// </summary>
    private bool Waiting
    {
      get
      {
        return waiting;
      }
      set
      {
        if (value == waiting)
        {
          return;
        }

        waiting = value;
        wasWaiting = !waiting;
        OnPropertyChanged();
        UpdateGNSSStatusInfo();
      }
    }

    /// <summary>
    /// Reflects the last state from the SDK, set by the connect, state-change and disconnect
    /// callbacks.
    /// </summary>
    public bool Connected()
    {
      return sensorConnectionState == ConnectionState.Connected;
    }

    public long BytesPerSecondReceived()
    {
      if (!Connected())
      {
        return 0;
      }

      return bytesReceivedCounter.BytesReceivedPerSecond();
    }

    public enum CatalystStatusStates
    {
      unknown,
      connected,
      not_connected,
      waiting_for_gps,
      connecting,
      no_antenna,
      waiting_for_service_to_exit,
      stopping_catalyst
    }

    public CatalystStatusStates GnssStatusInfo
    {
      get
      {
        return gnssStatusInfo;
      }
      set
      {
        if (value == gnssStatusInfo)
        {
          return;
        }

        gnssStatusInfo = value;
        OnPropertyChanged();
      }
    }

    public virtual IPositionProcessor TMMLocationProcessor { get; internal set; }

    /// <summary>
    /// While started: connected with a valid latest position is 'connected', connected without one
    /// is 'waiting_for_gps', and not connected is 'connecting' or 'no_antenna'. While stopped: a
    /// running chain shows 'stopping_catalyst', a DA1 background service still running shows
    /// 'waiting_for_service_to_exit' and is checked again after 500 ms, and anything else is
    /// 'not_connected'. StartRtk proceeds only in the 'connected' state.
    /// </summary>
    public void UpdateGNSSStatusInfo()
    {
      if (Started)
      {
        if (Connected())
        {
          if (Xamarin.Forms.DependencyService.Get<ApplicationModel>().LatestPosition?.IsValid() != true)
          {
            GnssStatusInfo = CatalystStatusStates.waiting_for_gps;
          }
          else
          {
            GnssStatusInfo = CatalystStatusStates.connected;
          }
        }
        else
        {
          GnssStatusInfo = HasAntenna() ? CatalystStatusStates.connecting : CatalystStatusStates.no_antenna;
        }

        return;
      }

      if (Waiting)
      {
        GnssStatusInfo = CatalystStatusStates.stopping_catalyst;
      }
      else if (CatalystDA1HardwareHelper.IsBBServiceRunning())
      {
        GnssStatusInfo = CatalystStatusStates.waiting_for_service_to_exit;
        // recheck connection
        Task.Delay(500).ContinueWith(t => UpdateGNSSStatusInfo());
      }
      else
      {
        GnssStatusInfo = CatalystStatusStates.not_connected;
      }
    }

    /// <summary>
    /// Static; set when a run is requested, and used as the owner of the session opened before
    /// positioning.
    /// </summary>
    private static string _sessionOwnerAppId = "";

    /// <summary>
    /// Unlike CheckCorrectionEngine, the DA1 check here accepts any connected device, including one
    /// flagged as an unsupported antenna.
    /// </summary>
    public bool HasAntenna()
    {
      Settings settings = Xamarin.Forms.DependencyService.Get<Settings>();

      switch (settings.CurrentInstrumentType)
      {
        case InstrumentType.CatalystDA1:
          return CatalystDA1HardwareHelper.ConnectedAntenna() != null;
        case InstrumentType.RSeries:
          return !string.IsNullOrEmpty(settings.BluetoothAddress);
        case InstrumentType.SpSeriesSerial:
        case InstrumentType.EM100:
          return true;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    public bool SelectedInstrumentIsDA1()
    {
      return Xamarin.Forms.DependencyService.Get<Settings>().CurrentInstrumentType == InstrumentType.CatalystDA1;
    }
    
    /// <summary>
    /// DA2 is the R-series selection combined with a receiver flagged IsCatalystReceiver.
    /// </summary>
    public bool SelectedInstrumentIsDA2()
    {
      if (Xamarin.Forms.DependencyService.Get<Settings>().CurrentInstrumentType == InstrumentType.RSeries)
      {
        return IsCatalystReceiver;
      }

      return false;
    }

    /// <summary>
    /// True when connected and either the DA1 device is in host mode or the instrument is an
    /// external type; instrument types not listed count as external.
    /// </summary>
    public bool IsExternalReceiverConnected()
    {
      if (!Connected())
      {
        return false;
      }

      if (_catalystDevice != null && _catalystDevice.HostMode)
      {
        return true;
      }

      switch (Xamarin.Forms.DependencyService.Get<Settings>().CurrentInstrumentType)
      {
        case InstrumentType.CatalystDA1:
        case InstrumentType.SpSeriesSerial:
        case InstrumentType.EM100:
          return false;
        default:
          return true;
      }
    }

    public bool IsExternalReceiverBatteryLow()
    {
      // A null level compares false, so an unknown battery never counts as low; the limit is 30.
      return IsExternalReceiverConnected() && ReceiverBatteryLevel < 30;
    }

    public bool ShouldDisplayExternalReceiverBattery
    {
      get
      {
        return ReceiverBatteryLevel != null;
      }
    }

    public bool ShouldDisplayExternalReceiverCharging
    {
      get
      {
        return ReceiverBatteryChargingLevel != null;
      }
    }

    /// <summary>
    /// Refused for receivers flagged IsCatalystReceiver and when disconnected; returns true once
    /// the option code call returns.
    /// </summary>
    public bool InstallSubscriptions(string optionCode)
    {
      if (IsCatalystReceiver)
      {
        return false;
      }

      if (!Connected())
      {
        return false;
      }

      sensor.GetInterface<ISsiOptionCode>().InstallOptionCode(optionCode);
      return true;
    }
    
    /// <summary>
    /// Empty for receivers flagged IsCatalystReceiver, when disconnected, or when subscriptions are
    /// unsupported. Otherwise it adds each of the five subscription kinds the sensor has, in a
    /// fixed order.
    /// </summary>
    public IEnumerable<ISubscription> GetRTXSubscriptions()
    {
      var subscriptionsList = new List<ISubscription>();
      if (IsCatalystReceiver)
      {
        return subscriptionsList;
      }

      if (!Connected())
      {
        return subscriptionsList;
      }
      
      if (!sensor.IsSupported<ISsiSubscriptions>())
      {
        return subscriptionsList;
      }

      var subscriptions = sensor.GetInterface<ISsiSubscriptions>();
      if (subscriptions.HasSubscription(SubscriptionTypeGnss.RTX))
      {
        subscriptionsList.Add(subscriptions.GetSubscription<ISubscription>(SubscriptionTypeGnss.RTX));
      }

      if (subscriptions.HasSubscription(SubscriptionTypeGnss.RTXFast))
      {
        subscriptionsList.Add(subscriptions.GetSubscription<ISubscription>(SubscriptionTypeGnss.RTXFast));
      }

      if (subscriptions.HasSubscription(SubscriptionTypeGnss.FieldPointRTX))
      {
        subscriptionsList.Add(subscriptions.GetSubscription<ISubscription>(SubscriptionTypeGnss.FieldPointRTX));
      }

      if (subscriptions.HasSubscription(SubscriptionTypeGnss.RangePointRTX))
      {
        subscriptionsList.Add(subscriptions.GetSubscription<ISubscription>(SubscriptionTypeGnss.RangePointRTX));
      }

      if (subscriptions.HasSubscription(SubscriptionTypeGnss.ViewPointRTX))
      {
        subscriptionsList.Add(subscriptions.GetSubscription<ISubscription>(SubscriptionTypeGnss.ViewPointRTX));
      }

      return subscriptionsList;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Called with each position. Clears battery data when no external receiver is connected.
    /// Otherwise it reads at most once per 500 ms for the first 41 reads and once a minute after
    /// that, updates the charging and battery levels, and raises a low-battery notification.
    /// Example: with positions at 1 Hz, every position reads the battery for the first 41, then
    /// once a minute.
    /// </summary>
    protected void UpdateExternalReceiverBatteryInfo()
    {
      if (!IsExternalReceiverConnected())
      {
        if (ReceiverBatteryLevel != null || ReceiverBatteryChargingLevel != null)
        {
          ResetExternalReceiverBatteryInfo();
        }

        return;
      }

      TimeSpan timeSpan = countReceiverBatteryChecks > 40 ? TimeSpan.FromMinutes(1) : TimeSpan.FromMilliseconds(500);
      if (lastReceiverBatteryCheck.HasValue && DateTime.Now - lastReceiverBatteryCheck.Value < timeSpan)
      {
        return;
      }

      lastReceiverBatteryCheck = DateTime.Now;
      countReceiverBatteryChecks++;

      ISsiPower power = null;
      try
      {
        power = sensor.GetInterface<ISsiPower>();
      }
      catch (NotConnectedException)
      {
        ResetExternalReceiverBatteryInfo();
      }

      if (power == null)
      {
        return;
      }

      UpdateExternalReceiverBatteryChargingInfo(power);

      var battery = power.CurrentPowerSource as IBattery;
      BatteryState batteryState = battery != null ? battery.State : BatteryState.Unknown;
      // An unknown battery state or a source that is not a battery gives a null level, which hides
      // the battery display.
      ReceiverBatteryLevel = (batteryState == BatteryState.Unknown) ? null : battery?.Level;
      OnPropertyChanged(nameof(ReceiverBatteryLevel));

      if (!ReceiverBatteryLevel.HasValue)
      {
        return;
      }

      // Low warns only if no warning has been given before; Critical repeats at most every three
      // minutes. With no earlier warning, the nullable difference is null, the comparison is
      // false, and the first Critical warning goes out.
      if ((batteryState == BatteryState.Low && lastReceiverBatteryWarning.HasValue) ||
          (batteryState == BatteryState.Critical &&
           DateTime.Now - lastReceiverBatteryWarning < TimeSpan.FromMinutes(3)))
      {
        return;
      }

      switch (batteryState)
      {
        case BatteryState.Low:
        case BatteryState.Critical:
          {
            string instrumentDisplayName =
              Xamarin.Forms.DependencyService.Get<Settings>().CurrentInstrumentType.DisplayName();
            lastReceiverBatteryWarning = DateTime.Now;
            Xamarin.Forms.DependencyService.Get<IMessage>().UpdateExternalReceiverBatteryLowNotification(instrumentDisplayName, ReceiverBatteryLevel.Value);
          }
          break;
      }
    }

    /// <summary>
    /// A charging level is reported only when the current source is not a battery and some battery
    /// in the source list is charging. Example: on external power with a battery charging at 70,
    /// the level is 70; running on battery gives null. Notifies only on a change.
    /// </summary>
    private void UpdateExternalReceiverBatteryChargingInfo(ISsiPower power)
    {
      int? value = null;
      IBattery battery = power.CurrentPowerSource as IBattery;

      if (battery == null)
      {
        battery = power.GetPowerSources<IPowerSource>().FirstOrDefault(item => item is IBattery) as IBattery;

        if ((battery != null) && (battery.ChargingState == BatteryChargingState.Charging))
        {
          value = battery.Level;
        }
      }

      if (value != ReceiverBatteryChargingLevel)
      {
        ReceiverBatteryChargingLevel = value;
        OnPropertyChanged(nameof(ReceiverBatteryChargingLevel));
      }
    }

    /// <summary>
    /// Also resets the read count, so reads go back to the 500 ms rate.
    /// </summary>
    private void ResetExternalReceiverBatteryInfo()
    {
      ReceiverBatteryLevel = null;
      ReceiverBatteryChargingLevel = null;
      OnPropertyChanged(nameof(ReceiverBatteryLevel));
      OnPropertyChanged(nameof(ReceiverBatteryChargingLevel));
      countReceiverBatteryChecks = 0;
    }

    protected abstract IDriver GetDriver(InstrumentType instrumentType);

    protected abstract void SetBrimetoUserInDriverManager(IBrimetoUser user);

    protected abstract void UpdateLogSetting();

    public int? ReceiverBatteryLevel { get; private set; }

    public int? ReceiverBatteryChargingLevel { get; private set; }

    /// <summary>
    /// Blocks the caller. It waits 500 ms, then registers the assembly and polls every 10 ms until
    /// the manager reports a driver whose type is defined in that assembly or raises a license
    /// exception, which is rethrown. Drivers reported before bWait is set are ignored, and both
    /// handlers are removed before returning.
    /// </summary>
    protected IDriver GetDriver(Assembly driverAssembly, DriverManager driverManager)
    {
      bool bWait = false;
      bool bNewDriverAdded = false;
      IDriver driver = null;
      bool error = false;

      // Since we're registering a single driver, only this driver should be added.
      // This means - no need to loop over Drivers or remove driver, which may cause
      // problems for features released after SSI 2.08, since they depend on the driver's connectivity
      // (e.g. license plugin, which waits for driver_updated event in app developer's code)
      //
      // Another benefit is that we can check errors thrown by 'RegisterDriverAssembly'
      EventHandler<NewDriverEventArgs> newDriverHandler = delegate (object sender, NewDriverEventArgs args)
      {
        string name = args.Driver.GetType().FullName;

        if (name == null)
        {
          return;
        }

        if (!bWait)
        {
          LOG.I("Ignore new driver " + name);
          return;
        }

        // Matching the full type name against the given assembly skips drivers that come from
        // other assemblies.
        if (driverAssembly.GetType(name) != null)
        {
          driver = args.Driver;
          bNewDriverAdded = true;
          LOG.I("Using new driver " + name);
        }
      };
      driverManager.NewDriver += newDriverHandler;

      // Give it a bit of time to do whatever it needs to do
      Thread.Sleep(500);

      Exception errorException = null;

      EventHandler<Exception> licenseExceptionHandler = (sender, exception) =>
      {
        errorException = exception;
        error = true;
      };
      driverManager.LicenseException += licenseExceptionHandler;

      bWait = true;
      driverManager.RegisterDriverAssembly(driverAssembly);

      while (!bNewDriverAdded && !error)
      {
        Thread.Sleep(10);
      }

      driverManager.NewDriver -= newDriverHandler;
      driverManager.LicenseException -= licenseExceptionHandler;

      if (bNewDriverAdded)
      {
        return driver;
      }

      if (error)
      {
        throw errorException;
      }

      return null;
    }

    /// <summary>
    /// Stop and restart the survey, keep the positioning going
    /// </summary>
    public void RestartRtk()
    {
      // Only sets the flag: CheckRTKReconnect ends the survey on one tick and starts a new one on
      // a later tick.
      ssiRtkNeedsRestart = true;
    }

    public void DisableRtkConnectUntilNextSensorConnect()
    {
      // Lasts until ConnectToSensor clears it on the next sensor connection.
      ssiRtkDisabled = true;
    }

    /// <summary>
    /// Unwinds one layer per call: it ends the survey, whose completion calls back here, then stops
    /// positioning and unhooks its events, which also calls back here, then clears the state
    /// variables. The sensor and driver stay connected.
    /// </summary>
    public void DisablePositionListening()
    {
      if (ssiRtkSurvey != null)
      {
        LOG.I("DisablePositionListening : BeginEndSurvey");
        EndSurvey(false, false, true);
        return;
      }
      else if (ssiPositioning != null)
      {
        LOG.I("DisablePositionListening : BeginStopPositioning");
        ssiPositioning.BeginStopPositioning(asyncResult =>
        {
          try
          {
            ssiPositioning.EndStopPositioning(asyncResult);
          }
          catch (Exception)
          {
          }

          ssiPositioning.NewPositioningObservations -= OnPositionListener;

          if (ssiSatellites != null)
          {
            ssiSatellites.SatellitesUpdate -= OnSatelliteUpdateListener;
          }

          ssiPositioning = null;
          ssiSatellites = null;

          DisablePositionListening();
        });
        return;
      }
      else
      {
        LOG.I("DisablePositionListening : ClearStateVariables");
        ClearStateVariables();
      }
    }

    public ISsiNmeaOutputBeta CreateNmeaOutputInterface()
    {
      // The interface can be created once and used multiple times
      return sensor.GetInterface<ISsiNmeaOutputBeta>();
    }

    /// <summary>
    /// False unless the instrument is DA2, the serial has exactly 10 characters and its first five
    /// characters sort ordinally at or after a fixed value; any exception also gives false.
    /// </summary>
    public bool DA2IsSecure()
    {
      try
      {
        if (SelectedInstrumentIsDA2())
        {
          var sensorProperties = sensor.GetInterface<ISsiSensorProperties>();
          string serialNumber = sensorProperties.HasProperty(SensorPropertyType.SerialNumber)
            ? sensorProperties.GetProperty<ISensorSerialNumberProperty>().Value
            : string.Empty;
          if (serialNumber.Length != 10)
          {
            return false;
          }

          return string.Compare(serialNumber.Substring(0, 5), "60421", StringComparison.Ordinal) >= 0;
        }
      }
      catch (Exception)
      {
      }

      return false;
    }

    /// <summary>
    /// Turns the begin/end firmware update into a Task that completes with true or faults with the
    /// SDK error. Progress events go to progressCallback, and the handler is removed when the
    /// update ends.
    /// </summary>
    public Task DoDA2FirmwareUpdate(string filename, Action<int> progressCallback)
    {
      var fwUpdate = sensor.GetInterface<ISsiFirmwareUpdateBeta>();

      var tcs = new TaskCompletionSource<bool>();
      void CompleteFirmwareUpdate(IAsyncResult ar)
      {
        try
        {
          fwUpdate.EndFirmwareUpdate(ar);
          tcs.SetResult(true);
        }
        catch (Exception e)
        {
          tcs.SetException(e);
        }
        finally
        {
          fwUpdate.Progress -= UpdateProgress;
        }
      }
      void UpdateProgress(object sender, ProgressEventArgs args)
      {
        progressCallback(args.Progress);
      }

      fwUpdate.Progress += UpdateProgress;
      fwUpdate.BeginFirmwareUpdate(filename, CompleteFirmwareUpdate);

      return tcs.Task;
    }

    public void CancelDA2FirmwareUpdate()
    {
      // The interface can be created once and used multiple times
      var fwUpdate = sensor.GetInterface<ISsiFirmwareUpdateBeta>();
      fwUpdate.CancelFirmwareUpdate();
    }

    /// <summary>
    /// Needs a sensor, IsConnected and SDK support for inertial navigation.
    /// </summary>
    public bool IsInertialNavigationSupported()
    {
      return sensor != null && IsConnected &&
             sensor.IsSupported(InterfaceTypeGnss.InertialNavigation);
    }

    /// <summary>
    /// Side effect: stores the calibration interface in calibration. StartTiltCalibration and
    /// ResetPoleBiasCalibration use that field without checking it, so one of these Is...Supported
    /// methods has to run first.
    /// </summary>
    public bool IsTiltCalibrationSupported()
    {
      if (sensor == null ||
          !IsConnected ||
          !sensor.IsSupported(Brimeto.Ssi.Interfaces.InterfaceType.Calibration))
      {
        return false;
      }

      calibration = sensor.GetInterface<ISsiCalibration>();
      return calibration.ListSupportedCalibrationsTypes().Contains(CalibrationType.TiltSensorCalibration);
    }

    public bool IsBiasCalibrationSupported()
    {
      if (sensor == null ||
          !IsConnected ||
          !sensor.IsSupported(Brimeto.Ssi.Interfaces.InterfaceType.Calibration))
      {
        return false;
      }

      calibration = sensor.GetInterface<ISsiCalibration>();
      return calibration.ListSupportedCalibrationsTypes().Contains(CalibrationTypeGNSS.BiasCalibration);
    }

    public bool IsPoleBiasCalibrationSupported()
    {
      if (sensor == null ||
          !IsConnected ||
          !sensor.IsSupported(Brimeto.Ssi.Interfaces.InterfaceType.Calibration))
      {
        return false;
      }

      calibration = sensor.GetInterface<ISsiCalibration>();
      return calibration.ListSupportedCalibrationsTypes().Contains(CalibrationTypeGNSS.MechanicalMisalignmentCalibration);
    }

    public bool IsInertialNavigationModeOff()
    {
      if (!IsInertialNavigationSupported())
      {
        return false;
      }

      return sensor.GetInterface<ISsiInertialNavigation>().GetInertialNavigationMode() ==
             InertialNavigationMode.Disabled;
    }

    /// <summary>
    /// Immutable snapshot passed to the calibration UI on each step change; it carries the step's
    /// own Confirm and Cancel delegates, so the UI drives the step directly.
    /// </summary>
    public class StepUpdateInfo
    {
      public StepUpdateInfo(string instruction, CalibrationType calibrationType, CalibrationState calibrationState,
        int progress, Action confirmAction, Action cancelAction, string imageFile, bool showEBubble,
        string confirmButtonText, double? expectedRasterAngle)
      {
        Instruction = instruction;
        CalibrationType = calibrationType;
        CalibrationState = calibrationState;
        Progress = progress;
        ConfirmAction = confirmAction;
        CancelAction = cancelAction;
        ImageFile = imageFile;
        ShowEBubble = showEBubble;
        ConfirmButtonText = confirmButtonText;
        ExpectedRasterAngle = expectedRasterAngle;
      }

      public string Instruction { get; private set; }

      public string ImageFile { get; private set; }

      public bool ShowEBubble { get; private set; }

      public CalibrationType CalibrationType { get; private set; }

      public CalibrationState CalibrationState { get; private set; }

      public int Progress { get; private set; }

      public double TiltXOffset { get; private set; }

      public double TiltYOffset { get; private set; }

      public Action ConfirmAction { get; private set; }

      public Action CancelAction { get; private set; }

      public String ConfirmButtonText { get; private set; }

      public double? ExpectedRasterAngle { get; private set; }
    }

    /// <summary>
    /// Returns quietly if unsupported. It stores the result callbacks shared by all calibrations,
    /// hooks a handler on each of the nine steps and starts the run;
    /// BeginRunBiasCalibrationCompleted unhooks the handlers and reports the result.
    /// </summary>
    public void StartBiasCalibration(Action<StepUpdateInfo> stepUpdateAction, Action<bool> calibrationResultAction)
    {
      if (!IsBiasCalibrationSupported())
      {
        LOG.D(nameof(StartBiasCalibration) + " called while calibration is not supported");
        return;
      }

      try
      {
        this.stepUpdateAction = stepUpdateAction;
        this.calibrationResultAction = calibrationResultAction;

        biasCalibration = calibration.GetCalibration<BiasCalibration>(CalibrationTypeGNSS.BiasCalibration);
        biasCalibration.Step1Init.StateChanged += BiasCalibrationStep1InitOnStateChanged;
        biasCalibration.Step2GyroCalibration.StateChanged += BiasCalibrationStep2GyroCalibrationOnStateChanged;
        biasCalibration.Step3FaceDown.StateChanged += BiasCalibrationStep3FaceDownOnStateChanged;
        biasCalibration.Step4FaceUp.StateChanged += BiasCalibrationStep4FaceUpOnStateChanged;
        biasCalibration.Step5OnRight.StateChanged += BiasCalibrationStep5OnRightOnStateChanged;
        biasCalibration.Step6OnLeft.StateChanged += BiasCalibrationStep6OnLeftOnStateChanged;
        biasCalibration.Step7UpsideDown.StateChanged += BiasCalibrationStep7UpsideDownOnStateChanged;
        biasCalibration.Step8Upright.StateChanged += BiasCalibrationStep8UprightOnStateChanged;
        biasCalibration.Step9Finish.StateChanged += BiasCalibrationStep9FinishOnStateChanged;
        biasCalibration.BeginRunCalibration(BeginRunBiasCalibrationCompleted);
      }
      catch (Exception ex)
      {
        Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert(ex.Message);
        LOG.E("StartBiasCalibration failed", ex);
      }
    }

    /// <summary>
    /// Does not check support itself; it relies on calibration having been set by
    /// IsTiltCalibrationSupported.
    /// </summary>
    public void StartTiltCalibration(Action<StepUpdateInfo> stepUpdateAction, Action<bool> calibrationResultAction)
    {
      try
      {
        this.stepUpdateAction = stepUpdateAction;
        this.calibrationResultAction = calibrationResultAction;

        tiltCalibration = calibration.GetCalibration<TiltSensorCalibration>(CalibrationType.TiltSensorCalibration);
        tiltCalibration.Step1Calibrate.StateChanged += TiltCalibrationStep1CalibrateOnStateChanged;
        tiltCalibration.BeginRunCalibration(BeginRunTiltCalibrationCompleted);
      }
      catch (Exception ex)
      {
        Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert(ex.Message);
        LOG.E("StartPoleBiasCalibration failed", ex);
      }
    }

    private void TiltCalibrationStep1CalibrateOnStateChanged(object sender, CalibrationStateChangedEventArgs e)
    {
      HandleCalibrationStepStateChanged("ReceiverTiltCalibrationHelpText", CalibrationType.TiltSensorCalibration,
        tiltCalibration.Step1Calibrate, e,
        String.Empty, true, "start");
    }

    public IImuCenteringAlignmentError GetPoleBiasCalibrationCurrent()
    {
      return poleBiasCalibrationCurrent;
    }

    public IImuCenteringAlignmentError GetPoleBiasCalibrationResult()
    {
      return poleBiasCalibrationResult;
    }

    /// <summary>
    /// Step updates go to an empty action. The single step is confirmed automatically when it
    /// raises a warning, and the result callback gets true or false.
    /// </summary>
    public void ResetPoleBiasCalibration(Action<bool> calibrationResultAction)
    {
      try
      {
        // Only one step, no need to propagate updates to callers
        stepUpdateAction = info => { };
        this.calibrationResultAction = calibrationResultAction;

        resetPoleBiasCalibration =
          calibration.GetCalibration<MechanicalMisalignmentCalibrationReset>(CalibrationTypeGNSS
            .MechanicalMisalignmentCalibrationReset);

        // Just ask the user to confirm
        resetPoleBiasCalibration.Step1ResetCalibration.StateChanged += Step1ResetCalibrationOnStateChanged;

        resetPoleBiasCalibration.BeginRunCalibration(BeginRunResetPoleBiasCalibrationCompleted);
      }
      catch (Exception ex)
      {
        Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert(ex.Message);
        LOG.E("ResetPoleBiasCalibration failed", ex);
      }
    }

    /// <summary>
    /// Success unhooks the step handler and reports true; any failure alerts and reports false
    /// through TryAction.
    /// </summary>
    private void BeginRunResetPoleBiasCalibrationCompleted(IAsyncResult ar)
    {
      try
      {
        resetPoleBiasCalibration.EndRunCalibration(ar);

        resetPoleBiasCalibration.Step1ResetCalibration.StateChanged -= Step1ResetCalibrationOnStateChanged;

        calibrationResultAction(true);
      }
      catch (Exception ex)
      {
        LOG.E("BeginRunResetPoleBiasCalibrationCompleted failed", ex);
        Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert(ex.Message);
        TryAction(() => calibrationResultAction(false));
      }
    }

    private void Step1ResetCalibrationOnStateChanged(object sender, CalibrationStateChangedEventArgs e)
    {
      if (e.State == CalibrationState.Warning)
      {
        resetPoleBiasCalibration.Step1ResetCalibration.Confirm();
      }
    }

    /// <summary>
    /// Reads the current alignment error first so the step texts can show it, sets face 1, hooks
    /// the six steps and runs.
    /// </summary>
    public void StartPoleBiasCalibration(Action<StepUpdateInfo> stepUpdateAction, Action<bool> calibrationResultAction)
    {
      if (!IsPoleBiasCalibrationSupported())
      {
        LOG.D(nameof(StartPoleBiasCalibration) + " called while calibration is not supported");
        return;
      }

      try
      {
        this.stepUpdateAction = stepUpdateAction;
        this.calibrationResultAction = calibrationResultAction;

        poleBiasCalibration =
          calibration.GetCalibration<MechanicalMisalignmentCalibration>(CalibrationTypeGNSS
            .MechanicalMisalignmentCalibration);

        RefreshCurrentCalibrationError();

        currentPoleBiasFace = 1;

        poleBiasCalibration.Step1Init.StateChanged += PoleBiasCalibrationStep1InitOnStateChanged;
        poleBiasCalibration.Step2MeasurePosition1.StateChanged += PoleBiasCalibrationStep2MeasurePosition1OnStateChanged;
        poleBiasCalibration.Step3ChangePosition.StateChanged += PoleBiasCalibrationStep3ChangePositionOnStateChanged;
        poleBiasCalibration.Step4MeasurePosition2.StateChanged += PoleBiasCalibrationStep4MeasurePosition2OnStateChanged;
        poleBiasCalibration.Step5Result.StateChanged += PoleBiasCalibrationStep5ResultOnStateChanged;
        poleBiasCalibration.Step6ApplyResults.StateChanged += PoleBiasCalibrationStep6ApplyResultsOnStateChanged;

        poleBiasCalibration.BeginRunCalibration(BeginRunPoleBiasCalibrationCompleted);
      }
      catch (Exception ex)
      {
        Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert(ex.Message);
        LOG.E("StartPoleBiasCalibration failed", ex);
      }
    }

    /// <summary>
    /// Needs a sensor; a failure alerts the user and keeps the previous value.
    /// </summary>
    public void RefreshCurrentCalibrationError()
    {
      try
      {
        var correctionValues = sensor.GetInterface<ISsiCorrectionValues>();
        poleBiasCalibrationCurrent = correctionValues.GetError<IImuCenteringAlignmentError>();
      }
      catch (Exception ex)
      {
        Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert(ex.Message);
        LOG.E("RefreshCurrentCalibrationError failed", ex);
      }
    }

    /// <summary>
    /// A warning at init is confirmed automatically, so the user sees only the help text.
    /// </summary>
    private void PoleBiasCalibrationStep1InitOnStateChanged(object sender, CalibrationStateChangedEventArgs e)
    {
      if (e.State == CalibrationState.Warning)
      {
        poleBiasCalibration.Step1Init.Confirm();
        return;
      }

      HandleCalibrationStepStateChanged("ReceiverMMCalibrationHelpText",
        CalibrationTypeGNSS.MechanicalMisalignmentCalibration,
        poleBiasCalibration.Step1Init, e,
        String.Empty, true, null);
    }

    /// <summary>
    /// When position 1 completes, the absolute yaw becomes the face 1 reference and the opposite
    /// heading becomes face 2. Example: |yaw| of 1.0 rad puts face 2 at 4.1416 rad. The angle
    /// passed on is face 1 in degrees, 57.3 for 1.0 rad, or null before capture. It reads
    /// inertialNavigation, so IMU streaming must already be running.
    /// </summary>
    private void PoleBiasCalibrationStep2MeasurePosition1OnStateChanged(Object sender,
      CalibrationStateChangedEventArgs e)
    {
      if ((e.State == CalibrationState.Completed) && !referenceYawFace1.HasValue)
      {
        referenceYawFace1 = Math.Abs(inertialNavigation.GetImuData().Yaw);
        referenceYawFace2 = referenceYawFace1 < Math.PI
          ? referenceYawFace1 + Math.PI
          : referenceYawFace1 - Math.PI;
      }

      double? referenceYawAngle = referenceYawFace1;
      if (referenceYawFace1.HasValue)
      {
        referenceYawAngle = referenceYawAngle * 180 / Math.PI;
      }

      string adjustmentText = AligmentErrorToDisplayInfo("CurrentAdjustment", poleBiasCalibrationCurrent);

      HandleCalibrationStepStateChangedNoTranslate(
        adjustmentText,
        CalibrationTypeGNSS.MechanicalMisalignmentCalibration,
        poleBiasCalibration.Step2MeasurePosition1, e,
        String.Empty, true, StringExtensions.Translate("start"), referenceYawAngle);
    }

    /// <summary>
    /// Pitch and roll in radians become degree-minute strings placed into the translated template
    /// at %1 and %2, under the translated caption.
    /// </summary>
    private static string AligmentErrorToDisplayInfo(string caption, IImuCenteringAlignmentError alignmentError)
    {
      string pitch = AngleToDMS(alignmentError.Pitch);
      string roll = AngleToDMS(alignmentError.Roll);

      string mmcText = StringExtensions.Translate("AINSMMResultsText")
        .Replace("%1", pitch)
        .Replace("%2", roll) + "\r\n";

      string adjustmentText = StringExtensions.Translate(caption) + "\r\n" + mmcText;
      return adjustmentText;
    }

    /// <summary>
    /// Truncates rather than rounds. Example: 0.01 rad is 0.573°, which gives 0 degrees and 34
    /// minutes, '0°34''.
    /// </summary>
    private static string AngleToDMS(double angle)
    {
      double decimalAngle = angle * 180 / Math.PI;
      var degrees = Math.Truncate(decimalAngle);
      var minutes = Math.Truncate((decimalAngle - degrees) * 60);
      if (angle >= 0)
      {
        return $"{Math.Sign(angle) * Math.Abs(degrees)}°{Math.Abs(minutes)}'";
      }

      return $"-{Math.Sign(angle) * Math.Abs(degrees)}°{Math.Abs(minutes)}'";
    }

    /// <summary>
    /// The last step 3 event arguments, reused by the IMU handler so its updates carry that step's
    /// state and progress.
    /// </summary>
    private CalibrationStateChangedEventArgs lastPoleBiasStep3StateChangedEventArgs;

    /// <summary>
    /// Any step 3 event switches to face 2. InProgress starts live heading guidance; Cancelled or
    /// Error stops it.
    /// </summary>
    private void PoleBiasCalibrationStep3ChangePositionOnStateChanged(object sender,
      CalibrationStateChangedEventArgs e)
    {
      lastPoleBiasStep3StateChangedEventArgs = e;
      currentPoleBiasFace = 2;
      if (e.State == CalibrationState.InProgress)
      {
        LOG.D(
          $"{nameof(PoleBiasCalibrationStep3ChangePositionOnStateChanged)} - Register IMU handler, " +
          $"{e.State}, {e.Progress}");
        inertialNavigation.ImuDataChanged += PoleBiasStep3InertialNavigationOnImuDataChanged;
      }
      else if ((e.State == CalibrationState.Cancelled) || (e.State == CalibrationState.Error))
      {
        LOG.D(
          $"{nameof(PoleBiasCalibrationStep3ChangePositionOnStateChanged)} - UnRegister IMU handler, " +
          $"{e.State}, {e.Progress}");
        inertialNavigation.ImuDataChanged -= PoleBiasStep3InertialNavigationOnImuDataChanged;
      }
    }

    /// <summary>
    /// Compares the live |yaw| with the face 2 target in degrees, folds the difference into 0 to
    /// 180, and picks a turn direction; within 2° the step is confirmed. Example: target 4.1416 rad
    /// and |yaw| 3.0 gives -65.4°, so the text says clockwise, 65°; |yaw| 0.5 gives -208.7°, so
    /// anticlockwise, folded to 151°.
    /// </summary>
    private void PoleBiasStep3InertialNavigationOnImuDataChanged(object sender, ImuDataChangedEventArgs e)
    {
      double angle = (Math.Abs(e.ImuData.Yaw) - referenceYawFace2.Value) * 180 / Math.PI;
      bool shouldRotateCW = angle > 0 ? angle > 180 : angle + 360 > 180;

      angle = Math.Abs(angle);

      if (angle > 180)
      {
        angle = Math.Abs(360 - angle);
      }

      if (angle < 2)
      {
        poleBiasCalibration.Step3ChangePosition.Confirm();
        return;
      }

      if (shouldRotateCW)
      {
        HandleCalibrationStepStateChangedNoTranslate(
          StringExtensions.Translate("RotateClockwise").Replace("%1", angle.ToString("###0°")),
          CalibrationTypeGNSS.MechanicalMisalignmentCalibration,
          poleBiasCalibration.Step3ChangePosition, lastPoleBiasStep3StateChangedEventArgs,
          String.Empty, true, StringExtensions.Translate("continue"), referenceYawFace2.Value * 180 / Math.PI);
      }
      else
      {
        HandleCalibrationStepStateChangedNoTranslate(
          StringExtensions.Translate("RotateAnticlockwise").Replace("%1", angle.ToString("###0°")),
          CalibrationTypeGNSS.MechanicalMisalignmentCalibration,
          poleBiasCalibration.Step3ChangePosition, lastPoleBiasStep3StateChangedEventArgs,
          String.Empty, true, StringExtensions.Translate("continue"), referenceYawFace2.Value * 180 / Math.PI);
      }
    }

    private void PoleBiasCalibrationStep4MeasurePosition2OnStateChanged(
      object sender, CalibrationStateChangedEventArgs e)
    {
      HandleCalibrationStepStateChanged(null,
        CalibrationTypeGNSS.MechanicalMisalignmentCalibration,
        poleBiasCalibration.Step4MeasurePosition2, e,
        String.Empty, true, "continue");
    }

    /// <summary>
    /// On a warning, the result is read before confirming so that step 6 can show it.
    /// </summary>
    private void PoleBiasCalibrationStep5ResultOnStateChanged(object sender,
      CalibrationStateChangedEventArgs e)
    {
      HandleCalibrationStepStateChanged("AdjustmentComplete",
        CalibrationTypeGNSS.MechanicalMisalignmentCalibration,
        poleBiasCalibration.Step5Result, e,
        String.Empty, true, "continue");

      if (e.State == CalibrationState.Warning)
      {
        poleBiasCalibrationResult =
          poleBiasCalibration.Step5Result.GetCalibrationResult<IImuCenteringAlignmentError>(
            CalibrationResultType.ImuCenteringAlignmentError);

        poleBiasCalibration.Step5Result.Confirm();
      }
    }

    /// <summary>
    /// Shows the new and current adjustments; it needs the result captured in step 5 and a face 2
    /// reference.
    /// </summary>
    private void PoleBiasCalibrationStep6ApplyResultsOnStateChanged(object sender,
      CalibrationStateChangedEventArgs e)
    {
      string newAdjustment = AligmentErrorToDisplayInfo("NewAdjustment", poleBiasCalibrationResult);
      string currentAdjustment = AligmentErrorToDisplayInfo("CurrentAdjustment", poleBiasCalibrationCurrent);
      string allAjdustmentsText = newAdjustment + "\r\n" + "\r\n" + currentAdjustment;

      HandleCalibrationStepStateChangedNoTranslate(
        allAjdustmentsText,
        CalibrationTypeGNSS.MechanicalMisalignmentCalibration,
        poleBiasCalibration.Step6ApplyResults, e,
        String.Empty, true, StringExtensions.Translate("store"), referenceYawFace2.Value * 180 / Math.PI);
    }

    /// <summary>
    /// A warning at init is confirmed automatically; other states are shown to the user.
    /// </summary>
    private void BiasCalibrationStep1InitOnStateChanged(object sender, CalibrationStateChangedEventArgs e)
    {
      if (e.State == CalibrationState.Warning)
      {
        biasCalibration.Step1Init.Confirm();
        return;
      }

      HandleCalibrationStepStateChanged("InitBiasCalibration", CalibrationTypeGNSS.BiasCalibration,
        biasCalibration.Step1Init, e,
        "BiasCalibrationStep1", false, null);
    }

    private void BiasCalibrationStep2GyroCalibrationOnStateChanged(object sender, CalibrationStateChangedEventArgs e)
    {
      HandleCalibrationStepStateChanged("PlaceReceiverUprightAndBrace", CalibrationTypeGNSS.BiasCalibration,
        biasCalibration.Step2GyroCalibration, e,
        "BiasCalibrationStep2", false, "start");
    }

    private void BiasCalibrationStep3FaceDownOnStateChanged(object sender, CalibrationStateChangedEventArgs e)
    {
      HandleCalibrationStepStateChanged("PlaceReceiverFaceDown", CalibrationTypeGNSS.BiasCalibration,
        biasCalibration.Step3FaceDown, e,
        "BiasCalibrationStep3", true, "continue");
    }

    private void BiasCalibrationStep4FaceUpOnStateChanged(object sender, CalibrationStateChangedEventArgs e)
    {
      HandleCalibrationStepStateChanged("PlaceReceiverFaceUp", CalibrationTypeGNSS.BiasCalibration,
        biasCalibration.Step4FaceUp, e,
        "BiasCalibrationStep4", true, "continue");
    }

    private void BiasCalibrationStep5OnRightOnStateChanged(object sender, CalibrationStateChangedEventArgs e)
    {
      HandleCalibrationStepStateChanged("PlaceReceiverOnRight", CalibrationTypeGNSS.BiasCalibration,
        biasCalibration.Step5OnRight, e,
        "BiasCalibrationStep5", true, "continue");
    }

    private void BiasCalibrationStep6OnLeftOnStateChanged(object sender, CalibrationStateChangedEventArgs e)
    {
      HandleCalibrationStepStateChanged("PlaceReceiverOnLeft", CalibrationTypeGNSS.BiasCalibration,
        biasCalibration.Step6OnLeft, e,
        "BiasCalibrationStep6", true, "continue");
    }

    private void BiasCalibrationStep7UpsideDownOnStateChanged(object sender, CalibrationStateChangedEventArgs e)
    {
      HandleCalibrationStepStateChanged("PlaceReceiverUpsideDown", CalibrationTypeGNSS.BiasCalibration,
        biasCalibration.Step7UpsideDown, e,
        "BiasCalibrationStep7", true, "continue");
    }

    private void BiasCalibrationStep8UprightOnStateChanged(object sender, CalibrationStateChangedEventArgs e)
    {
      HandleCalibrationStepStateChanged("PlaceReceiverUpright", CalibrationTypeGNSS.BiasCalibration,
        biasCalibration.Step8Upright, e,
        "BiasCalibrationStep8", true, "continue");
    }

    /// <summary>
    /// The final warning is confirmed automatically so the run can complete.
    /// </summary>
    private void BiasCalibrationStep9FinishOnStateChanged(object sender, CalibrationStateChangedEventArgs e)
    {
      if (e.State == CalibrationState.Warning)
      {
        biasCalibration.Step9Finish.Confirm();
        return;
      }

      HandleCalibrationStepStateChanged("FinishBiasCalibration", CalibrationTypeGNSS.BiasCalibration,
        biasCalibration.Step9Finish, e,
        string.Empty, true, null);
    }

    /// <summary>
    /// Translates the text and button IDs, then reports the reference heading for the current face
    /// in degrees, or 0 before any heading was captured. Example: face 1 at pi/2 rad gives 90.
    /// </summary>
    private void HandleCalibrationStepStateChanged(string stepTextID, CalibrationType calibrationType,
      ICalibrationStep step, CalibrationStateChangedEventArgs e, string imageFile, bool showEBubble,
      string confirmButtonText)
    {
      stepTextID = StringExtensions.Translate(stepTextID);
      confirmButtonText = StringExtensions.Translate(confirmButtonText);

      double? angle = 0.0;
      if (referenceYawFace1.HasValue)
      {
        angle = (currentPoleBiasFace == 1 ? referenceYawFace1.Value : referenceYawFace2.Value) * 180 / Math.PI;
      }

      HandleCalibrationStepStateChangedNoTranslate(stepTextID, calibrationType, step, e, imageFile, showEBubble,
        confirmButtonText, angle);
    }

    /// <summary>
    /// Disabled, Cancelled and Error states send nothing. Every other state sends a StepUpdateInfo
    /// built from the step's own State, not the event's, plus the event's progress.
    /// </summary>
    private void HandleCalibrationStepStateChangedNoTranslate(string stepTextID, CalibrationType calibrationType,
      ICalibrationStep step, CalibrationStateChangedEventArgs e, string imageFile, bool showEBubble,
      string confirmButtonText, double? expectedRasterAngle)
    {
      LOG.D($"{nameof(HandleCalibrationStepStateChangedNoTranslate)} - {stepTextID}, {e.State}, {e.Progress}");

      switch (e.State)
      {
        case CalibrationState.Disabled:
        case CalibrationState.Cancelled:
        case CalibrationState.Error:
          break;
        default:
          stepUpdateAction?.Invoke(new StepUpdateInfo(stepTextID, calibrationType, step.State, e.Progress,
            step.Confirm, step.Cancel, imageFile, showEBubble, confirmButtonText, expectedRasterAngle));
          break;
      }
    }

    /// <summary>
    /// Success unhooks all nine step handlers and reports true; an error shows a sticky alert and
    /// reports false.
    /// </summary>
    private void BeginRunBiasCalibrationCompleted(IAsyncResult ar)
    {
      try
      {
        biasCalibration.EndRunCalibration(ar);

        biasCalibration.Step1Init.StateChanged -= BiasCalibrationStep1InitOnStateChanged;
        biasCalibration.Step2GyroCalibration.StateChanged -= BiasCalibrationStep2GyroCalibrationOnStateChanged;
        biasCalibration.Step3FaceDown.StateChanged -= BiasCalibrationStep3FaceDownOnStateChanged;
        biasCalibration.Step4FaceUp.StateChanged -= BiasCalibrationStep4FaceUpOnStateChanged;
        biasCalibration.Step5OnRight.StateChanged -= BiasCalibrationStep5OnRightOnStateChanged;
        biasCalibration.Step6OnLeft.StateChanged -= BiasCalibrationStep6OnLeftOnStateChanged;
        biasCalibration.Step7UpsideDown.StateChanged -= BiasCalibrationStep7UpsideDownOnStateChanged;
        biasCalibration.Step8Upright.StateChanged -= BiasCalibrationStep8UprightOnStateChanged;
        biasCalibration.Step9Finish.StateChanged -= BiasCalibrationStep9FinishOnStateChanged;

        calibrationResultAction(true);
      }
      catch (Exception ex)
      {
        Xamarin.Forms.DependencyService.Get<IMessage>().StickyAlert("Error", ex.Message);
        LOG.E("BeginRunBiasCalibrationCompleted failed", ex);
        TryAction(() => calibrationResultAction(false));
      }
    }

    /// <summary>
    /// Success unhooks the single step handler and reports true; an error shows a sticky alert and
    /// reports false.
    /// </summary>
    private void BeginRunTiltCalibrationCompleted(IAsyncResult ar)
    {
      try
      {
        tiltCalibration.EndRunCalibration(ar);
        tiltCalibration.Step1Calibrate.StateChanged -= TiltCalibrationStep1CalibrateOnStateChanged;
        calibrationResultAction(true);
      }
      catch (Exception ex)
      {
        Xamarin.Forms.DependencyService.Get<IMessage>().StickyAlert("Error", ex.Message);
        LOG.E("BeginRunBiasCalibrationCompleted failed", ex);
        TryAction(() => calibrationResultAction(false));
      }
    }

    /// <summary>
    /// Success unhooks the six step handlers and reports true. A cancel alerts and reports false at
    /// once. Other errors show a translated quality reason or the raw message, and report false
    /// only after the alert's task finishes.
    /// </summary>
    private void BeginRunPoleBiasCalibrationCompleted(IAsyncResult ar)
    {
      try
      {
        poleBiasCalibration.EndRunCalibration(ar);

        poleBiasCalibration.Step1Init.StateChanged -= PoleBiasCalibrationStep1InitOnStateChanged;
        poleBiasCalibration.Step2MeasurePosition1.StateChanged -= PoleBiasCalibrationStep2MeasurePosition1OnStateChanged;
        poleBiasCalibration.Step3ChangePosition.StateChanged -= PoleBiasCalibrationStep3ChangePositionOnStateChanged;
        poleBiasCalibration.Step4MeasurePosition2.StateChanged -= PoleBiasCalibrationStep4MeasurePosition2OnStateChanged;
        poleBiasCalibration.Step5Result.StateChanged -= PoleBiasCalibrationStep5ResultOnStateChanged;
        poleBiasCalibration.Step6ApplyResults.StateChanged -= PoleBiasCalibrationStep6ApplyResultsOnStateChanged;

        calibrationResultAction(true);
      }
      catch (Exception ex)
      {
        LOG.E("BeginRunPoleBiasCalibrationCompleted failed", ex);
        if (ex is Brimeto.Ssi.OperationCanceledException)
        {
          Xamarin.Forms.DependencyService.Get<IMessage>().StickyAlert("Canceled", ex.Message);
          TryAction(() => calibrationResultAction(false));
        }
        else
        {
          string messageTranslated = ex is GnssQualityRequirementForCalibrationException
            ? StringExtensions.Translate(GetQualityRequirementExceptionTextId(ex))
            : ex.Message;
          Xamarin.Forms.DependencyService.Get<IMessage>()
            .StickyAlert(StringExtensions.Translate("calibrationResultTitle"), messageTranslated).ContinueWith(t =>
            {
              TryAction(() => calibrationResultAction(false));
            });
        }
      }
    }

    /// <summary>
    /// Keeps an exception from a caller's result callback from escaping the completion handler; the
    /// exception is logged.
    /// </summary>
    private void TryAction(Action action)
    {
      try
      {
        action();
      }
      catch (Exception ex)
      {
        LOG.E(ex.ToString());
      }
    }

    /// <summary>
    /// The first flag that is set, in this fixed order, wins; for example, too few satellites
    /// together with poor geometry gives IsNumberOfSatellitesTooLow. With no flag set, a lost
    /// connection gives connectionProblem and anything else UnspecifiedError; the ID is then
    /// translated by the caller.
    /// </summary>
    string GetQualityRequirementExceptionTextId(Exception ex)
    {
      var defaultExceptionId = "UnspecifiedError";
      if (ex is GnssQualityRequirementForCalibrationException et)
      {
        if (et.IsInertialNavigationSystemDisabled)
        {
          return "IsInertialNavigationSystemDisabled";
        }

        if (et.IsAntennaHeightInvalid)
        {
          return "IsAntennaHeightInvalid";
        }

        if (et.IsNumberOfSatellitesTooLow)
        {
          return "IsNumberOfSatellitesTooLow";
        }

        if (et.IsSatelliteGeometryPoor)
        {
          return "IsSatelliteGeometryPoor";
        }

        if (et.IsRTKNotInitialized)
        {
          return "IsRTKNotInitialized";
        }

        if (et.IsImuNotAligned)
        {
          return "IsImuNotAligned";
        }

        if (et.IsPrecisionPoor)
        {
          return "IsPrecisionPoor";
        }

        if (et.IsTiltOutOfRange)
        {
          return "IsTiltOutOfRange";
        }

        if (et.IsSensorRotationIncomplete)
        {
          return "IsSensorRotationIncomplete";
        }

        if (et.IsPositionInstable)
        {
          return "IsPositionInstable";
        }

        if (!Connected())
        {
          return "connectionProblem";
        }
      }
      return defaultExceptionId;
    }


    /// <summary>
    /// Needs a sensor that supports the bubble. A second call only swaps the callback. Streaming
    /// starts at 5 Hz, and the tilt handler is hooked only once the start completes.
    /// </summary>
    public void StartEBubble(Action<double, double> tiltCallback)
    {
      if (sensor == null)
      {
        LOG.D($"{nameof(StartEBubble)} called with {nameof(sensor)} = null");
        return;
      }

      if (!sensor.IsSupported(InterfaceTypeGnss.ElectronicBubble))
      {
        return;
      }

      if (electronicBubble != null)
      {
        tiltCallbackAction = tiltCallback;
        LOG.D($"{nameof(StartEBubble)} called on already initialized interface");
        return;
      }

      try
      {
        tiltCallbackAction = tiltCallback;
        electronicBubble = sensor.GetInterface<ISsiElectronicBubble>();
        electronicBubble.BeginStartStreamingTiltValues(PositionRate.Hz5, OnBeginStartStreamingTiltValuesComplete);
      }
      catch (Exception ex)
      {
        LOG.E("StartEBubble failed", ex);
      }
    }

    private void OnBeginStartStreamingTiltValuesComplete(IAsyncResult ar)
    {
      try
      {
        electronicBubble.EndStartStreamingTiltValues(ar);
        electronicBubble.TiltValuesChanged += HandleEBubbleTiltValuesChanged;
      }
      catch (Exception ex)
      {
        LOG.E("StopStreamingTiltValuesComplete failed", ex);
      }
    }

    /// <summary>
    /// Public stop: unhooks the handler and begins the stop. The interface is cleared only in the
    /// stop completion.
    /// </summary>
    public void StopEBubble()
    {
      if (electronicBubble == null)
      {
        LOG.D($"{nameof(StopEBubble)} called on already stopped interface");
        return;
      }

      try
      {
        electronicBubble.TiltValuesChanged -= HandleEBubbleTiltValuesChanged;
        electronicBubble.BeginStopStreamingTiltValues(OnBeginStopStreamingTiltValuesComplete);
      }
      catch (Exception ex)
      {
        LOG.E("StartEBubble failed", ex);
      }
    }

    private void OnBeginStopStreamingTiltValuesComplete(IAsyncResult ar)
    {
      try
      {
        electronicBubble.EndStopStreamingTiltValues(ar);
      }
      catch (Exception ex)
      {
        LOG.E("StopStreamingTiltValuesComplete failed", ex);
      }

      // Cleared even when ending fails, so StartEBubble can start again.
      electronicBubble = null;
    }

    private void HandleEBubbleTiltValuesChanged(object sender, TiltValuesChangedEventArgs e)
    {
      tiltCallbackAction?.Invoke(e.TiltValues.X, e.TiltValues.Y);
    }

    /// <summary>
    /// Runs from NextStep_Stopping; unlike StopEBubble, it also drops the interface at once when
    /// the stop call throws.
    /// </summary>
    private void CleanupEBubble()
    {
      if (electronicBubble == null)
      {
        LOG.D($"{nameof(CleanupEBubble)} called on already stopped interface");
        return;
      }

      try
      {
        electronicBubble.TiltValuesChanged -= HandleEBubbleTiltValuesChanged;
        electronicBubble?.BeginStopStreamingTiltValues(StopStreamingTiltValuesComplete);
      }
      catch (Exception ex)
      {
        LOG.E("CleanupEBubble failed", ex);
        electronicBubble = null;
      }
    }

    private void StopStreamingTiltValuesComplete(IAsyncResult ar)
    {
      try
      {
        electronicBubble.EndStopStreamingTiltValues(ar);
      }
      catch (Exception ex)
      {
        LOG.E("StopStreamingTiltValuesComplete failed", ex);
      }

      electronicBubble = null;
    }

    /// <summary>
    /// Needs a sensor with inertial navigation. A second call only swaps the callback, and sample
    /// delivery is hooked once the start completes.
    /// </summary>
    public void StartIMU(Action<ImuData, MotionSensorState> imuCallback)
    {
      if (sensor == null)
      {
        LOG.D($"{nameof(StartIMU)} called with {nameof(sensor)} = null");
        return;
      }

      if (!sensor.IsSupported(InterfaceTypeGnss.InertialNavigation))
      {
        return;
      }

      if (inertialNavigation != null)
      {
        imuCallbackAction = imuCallback;
        LOG.D($"{nameof(StartIMU)} called on already initialized interface");
        return;
      }

      try
      {
        imuCallbackAction = imuCallback;
        inertialNavigation = sensor.GetInterface<ISsiInertialNavigation>();
        inertialNavigation.BeginStartStreamingImuData(OnBeginStartStreamingImuDataComplete);
      }
      catch (Exception ex)
      {
        LOG.E("StartIMU failed", ex);
      }
    }

    /// <summary>
    /// Uptime in ms of the last real or pushed position; drives the 3000 ms gap check.
    /// </summary>
    private long lastPositionTime;
    /// <summary>
    /// Uptime in ms when an antenna was last seen; 0 means no timeout is being counted.
    /// </summary>
    private long lastAntennaConnectedTime;
    /// <summary>
    /// Enabled satellites from the last non-empty satellite update, attached to every position.
    /// </summary>
    private List<TrackingState> currentTracking;
    /// <summary>
    /// Positions parsed since the last satellite update.
    /// </summary>
    private int satelliteUpdateAge;
    /// <summary>
    /// Abort action for the pending asynchronous start, either a sensor connect or a survey start.
    /// StartStopGPS runs and clears it, and the step methods clear it.
    /// </summary>
    private Action cancelRunnable;
    /// <summary>
    /// Custom internet correction definition, reloaded by StartStopGPS on each state change.
    /// </summary>
    private InternetCorrectionDefn internet;
    /// <summary>
    /// Created by the ticker once a device ID exists; until then, the per-tick connection logic
    /// does not run.
    /// </summary>
    private ConnectionCounter sessionCounter;

    private void OnBeginStartStreamingImuDataComplete(IAsyncResult ar)
    {
      try
      {
        inertialNavigation.EndStartStreamingImuData(ar);
        inertialNavigation.ImuDataChanged += HandleImuDataChanged;
      }
      catch (Exception ex)
      {
        LOG.E("OnBeginStartStreamingImuDataComplete failed", ex);
      }
    }

    /// <summary>
    /// Also clears both reference headings, so the next pole-bias calibration captures fresh ones.
    /// </summary>
    public void StopIMU()
    {
      if (inertialNavigation == null)
      {
        LOG.D($"{nameof(StopIMU)} called on already stopped interface");
        return;
      }

      try
      {
        inertialNavigation.ImuDataChanged -= HandleImuDataChanged;
        referenceYawFace1 = null;
        referenceYawFace2 = null;
        inertialNavigation.BeginStopStreamingImuData(OnBeginStopStreamingImuDataComplete);
      }
      catch (Exception ex)
      {
        LOG.E("StopIMU failed", ex);
      }
    }

    private void OnBeginStopStreamingImuDataComplete(IAsyncResult ar)
    {
      try
      {
        inertialNavigation.EndStopStreamingImuData(ar);
      }
      catch (Exception ex)
      {
        LOG.E("OnBeginStopStreamingImuDataComplete failed", ex);
      }

      // Cleared even when ending fails, so StartIMU can start again.
      inertialNavigation = null;
    }

    /// <summary>
    /// Passes the current IMU state along with each sample.
    /// </summary>
    private void HandleImuDataChanged(object sender, ImuDataChangedEventArgs e)
    {
      imuCallbackAction?.Invoke(e.ImuData, inertialNavigation.ImuState);
    }

    /// <summary>
    /// The task never faults on SDK errors: it yields the external antenna height, or NaN when
    /// reading fails. The sensor is used before the try, so calling this without a sensor throws
    /// from the call itself.
    /// </summary>
    public Task<double> GetAntennaHeight()
    {
      ISsiAntenna antennaInterface = sensor.GetInterface<ISsiAntenna>();
      TaskCompletionSource<double> tcs = new TaskCompletionSource<double>();
      try
      {
        antennaInterface.BeginGetAntenna(AntennaType.External, ar =>
        {
          try
          {
            IAntenna antenna = antennaInterface.EndGetAntenna(ar);
            tcs.SetResult(antenna.HeightConfiguration.AntennaHeight);
          }
          catch (Exception e)
          {
            LOG.E("CompleteGetAntenna failed", e);
            tcs.SetResult(Double.NaN);
          }
        });
      }
      catch (Exception ex)
      {
        LOG.E("SetAntennaHeight failed", ex);
        tcs.SetResult(Double.NaN);
      }

      return tcs.Task;
    }

    /// <summary>
    /// Static record of the last height the receiver accepted; written only on success.
    /// </summary>
    private static double lastSetAntennaHeight = 0.0;

    /// <summary>
    /// Reads the external antenna, replaces its height configuration with the given height measured
    /// vertically to the L1 phase centre, writes it back, and yields true only when the write ends
    /// without error.
    /// </summary>
    public Task<bool> SetAntennaHeight(double antennaHeight)
    {
      ISsiAntenna antennaInterface = sensor.GetInterface<ISsiAntenna>();
      TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
      try
      {
        antennaInterface.BeginGetAntenna(AntennaType.External, ar =>
        {
          try
          {
            IAntenna antenna = antennaInterface.EndGetAntenna(ar);
            antenna.HeightConfiguration =
              new AntennaHeightConfiguration(antennaHeight, MeasurementMethod.VerticalToAntennaPhaseCenterL1);

            antennaInterface.BeginSetAntenna(antenna, asyncResult =>
            {
              try
              {
                antennaInterface.EndSetAntenna(asyncResult);
                lastSetAntennaHeight = antennaHeight;
                tcs.SetResult(true);
              }
              catch (Exception e)
              {
                LOG.E("CompleteSetAntenna failed", e);
                tcs.SetResult(false);
              }
            });
          }
          catch (Exception e)
          {
            LOG.E("CompleteGetAntenna failed", e);
            tcs.SetResult(false);
          }
        });
      }
      catch (Exception ex)
      {
        LOG.E("SetAntennaHeight failed", ex);
        tcs.SetResult(false);
      }

      return tcs.Task;
    }

    /// <summary>
    /// Set to 1 when pole-bias calibration starts and to 2 on any step 3 event; it selects which
    /// reference heading HandleCalibrationStepStateChanged reports.
    /// </summary>
    private int currentPoleBiasFace; //used to calculated correct offset in helpGraphicView
  }
}
