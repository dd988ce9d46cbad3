using System;
using System.Collections.Generic;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Rtk;
using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.Interfaces.Gnss.Rtk;

namespace BuildInfo
{
  /// <summary>
  /// Implementation of the Rtk interface
  /// </summary>
  internal class RtkDriver : SsiRtkBase
  {
    #region Members

    private readonly MockSensor _mockSensor;
    private SurveySettings _surveySettings;
    private Brimeto.Ssi.Interfaces.Gnss.Coordinates _approximateCoordinates;

    #endregion

    #region Constructor

    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="sensor">Reference to the sensor</param>
    public RtkDriver(MockSensor sensor)
    {
      _mockSensor = sensor;
      // The handlers are attached once in the constructor, so positions are tracked from the
      // moment the driver is created, before any survey starts.
      _mockSensor.Simulator.NewPositioningObservations +=
        OnNewPositioningObservation;
      _mockSensor.Simulator.NewReferenceStationUpdate +=
        OnNewReferenceStationUpdate;
      // The position is zero in all three axes until the first observation that carries a
      // coordinate arrives. Sources created before then receive this zero position.
      _approximateCoordinates = new Brimeto.Ssi.Interfaces.Gnss.Coordinates(0d, 0d, 0d);
    }

    private void OnNewPositioningObservation(object sender, PositioningObservationEventArgs e)
    {
      // Observation sets without a coordinate leave the last known position unchanged.
      if (e.GetObservations().HasObservation<ICoordinateObservation>(ObservationType.Coordinate))
      {
        _approximateCoordinates =
          e.GetObservations().GetObservation<ICoordinateObservation>(ObservationType.Coordinate).Coordinates;
      }
    }

    private void OnNewReferenceStationUpdate(object sender, ReferenceStationUpdateEventArgs e)
    {
      // Simulator reference station updates are forwarded to the base class handler, so
      // subscribers of the driver receive them with the simulator as sender.
      OnReferenceStationUpdate(sender, e);
    }
    #endregion

    #region properties

    /// <summary>
    /// Gets the current survey settings of the sensor
    /// </summary>
    public override SurveySettings SurveySettings
    {
      // This holds null until the first StartSurvey call succeeds, and it keeps the last settings
      // after the survey ends.
      get { return _surveySettings; }
    }

    #endregion // properties
    #region Interface IRtk implementation

    /// <summary>
    /// Lists link parameter types that are supported
    /// </summary>
    /// <returns>List of supported link parameter types</returns>
    public override IEnumerable<LinkParameterType> ListSupportedLinkParameterTypes()
    {
      // Because this is an iterator, the sensor error check runs on the first MoveNext, not when
      // the method is called. A caller that never enumerates the result never triggers it.
      _mockSensor.ThrowSensorErrors();
      yield return LinkParameterType.BluetoothModemSettingsType;
      yield return LinkParameterType.ControllerInternetSettingsType;
      yield return LinkParameterType.ControllerModemSettingsType;
      yield return LinkParameterType.ExternalRadioSettingsType;
      yield return LinkParameterType.InternalInternetSettingsType;
      yield return LinkParameterType.InternalModemSettingsType;
      yield return LinkParameterType.InternalRadioSettingsType;
      yield return LinkParameterType.RTXSatelliteSettingsType;
    }

    /// <summary>
    /// Lists correction data source types that are supported
    /// </summary>
    /// <param name="linkParameterType">Link parameter type</param>
    /// <returns>List of supported correction data source types</returns>
    public override IEnumerable<CorrectionDataSourceType> ListSupportedCorrectionDataSourceTypes(LinkParameterType linkParameterType)
    {
      // This method is an iterator, so the ArgumentException for an unknown link type is raised
      // only when the caller starts enumerating, not at the call itself.
      switch (linkParameterType)
      {
        case LinkParameterType.InternalInternetSettingsType:
        case LinkParameterType.ControllerInternetSettingsType:
        case LinkParameterType.InternalModemSettingsType:
        case LinkParameterType.ControllerModemSettingsType:
        case LinkParameterType.BluetoothModemSettingsType:
          yield return CorrectionDataSourceType.NTRIPType;
          yield return CorrectionDataSourceType.NTRIPWithVRSPositionType;
          yield return CorrectionDataSourceType.GSMInternalType;
          yield return CorrectionDataSourceType.GSMExternalType;
          yield break;
        case LinkParameterType.InternalRadioSettingsType:
        case LinkParameterType.ExternalRadioSettingsType:
          yield return CorrectionDataSourceType.RadioRoverType;
          yield return CorrectionDataSourceType.RadioBaseType;
          yield break;
        case LinkParameterType.InternalBluetoothSettingsType:
          yield return CorrectionDataSourceType.RTXSatelliteType;
          yield break;
        case LinkParameterType.RTXSatelliteSettingsType:
          yield return CorrectionDataSourceType.RTXViaSatelliteType;
          yield return CorrectionDataSourceType.RTXViaIpType;
          yield return CorrectionDataSourceType.PPPServiceType;
          yield break;
        default:
          throw new ArgumentException("Link parameter type is not supported", 
            "link parameter type");
      }
    }

    /// <summary>
    /// Lists Rtk features that are supported
    /// </summary>
    /// <param name="correctionDataSourceType">Correction data source type</param>
    /// <returns>List of supported Rtk feature types</returns>
    public override IEnumerable<RtkFeatureType> ListSupportedRtkFeatureTypes(CorrectionDataSourceType correctionDataSourceType)
    {
      // Unlike the link type listing, an unknown correction source yields an empty sequence
      // instead of throwing. Callers must treat "no features" as a normal result.
      switch (correctionDataSourceType)
      {
        case CorrectionDataSourceType.NTRIPType:
        case CorrectionDataSourceType.GSMInternalType:
        case CorrectionDataSourceType.GSMExternalType:
        case CorrectionDataSourceType.RadioRoverType:
        case CorrectionDataSourceType.NTRIPWithVRSPositionType:
        case CorrectionDataSourceType.IPDirectType:
          yield return RtkFeatureType.RtkFeatureXFillType;
          yield return RtkFeatureType.RtkFeaturePPPType;
          yield return RtkFeatureType.RtkFeatureUserIdentificationType;
          yield break;
        default:
          yield break;
      }
    }

    /// <summary>
    /// Creates a link parameter
    /// </summary>
    /// <param name="linkParameterType">Link interface to create.</param>
    /// <returns>Created link parameter</returns>
    public override ILinkParameter CreateLinkParameter(LinkParameterType linkParameterType)
    {
      // The IsSupported check runs before the switch, so the default branch below is reached only
      // if IsSupported accepts a type this switch does not handle.
      if (!IsSupported(linkParameterType))
      {
        throw new ArgumentException("Given link parameter type is not supported.", "link parameter type");
      }
      // create the requested LinkParameter
      switch (linkParameterType)
      {
        case LinkParameterType.InternalInternetSettingsType:
          return new LinkParameterInternalInternetSettings();
        case LinkParameterType.ControllerInternetSettingsType:
          // The controller internet settings receive a callback that does nothing when invoked.
          return new LinkParameterControllerInternetSettings(() => { });
        case LinkParameterType.InternalModemSettingsType:
          return new LinkParameterInternalModemSettings();
        case LinkParameterType.BluetoothModemSettingsType:
          // The search method is passed as a callback and runs only when the settings object
          // invokes it.
          return new LinkParameterBluetoothModemSettings(SearchBluetoothModems);
        case LinkParameterType.ControllerModemSettingsType:
          return new LinkParameterControllerModemSettings();
        case LinkParameterType.InternalRadioSettingsType:
          return new LinkParameterInternalRadioSettings(SearchInternalRadio);
        case LinkParameterType.ExternalRadioSettingsType:
          return new LinkParameterExternalRadioSettings(SearchExternalRadio);
        case LinkParameterType.InternalBluetoothSettingsType:
          return new LinkParameterInternalBluetoothSettings();
        case LinkParameterType.RTXSatelliteSettingsType:
          return new LinkParameterRTXSatelliteSettings();
        default:
          throw new ArgumentException("Invalid link parameter type.", "link parameter type");
      }
    }

    /// <summary>
    /// A search method for bluetooth modems
    /// </summary>
    /// <returns>A list of found bluetooth modems</returns>
    private BluetoothDeviceListContainer SearchBluetoothModems()
    {
      // Every call builds a new list holding exactly one device.
      var devices = new List<IBluetoothDevice>();
      var address = "0815";
      var name = "BrimetoMockMobilePhone";
      devices.Add(new BluetoothDevice(address, name));
      return new BluetoothDeviceListContainer(devices);
    }

    /// <summary>
    /// A search method for internal radio channels
    /// </summary>
    /// <returns>A list of available radio channes</returns>
    private IEnumerable<IRadioChannel> SearchInternalRadio()
    {
      // Every call returns a single channel, numbered 2.
      var channels = new List<IRadioChannel>();
      var communicationProtocolAvailable = true;
      var channelNumber = 2;
      const double frequency = 99.99;
      channels.Add(new RadioChannel(channelNumber, frequency, communicationProtocolAvailable));
      return channels;
    }

    /// <summary>
    /// A search method for external radio channels
    /// </summary>
    /// <param name="port">The port of the radio.</param>
    /// <param name="baudRate">The baudrate of the radio comunication.</param>
    /// <param name="dataBits">Number of data bits.</param>
    /// <param name="stopBits">Number of stop bits.</param>
    /// <param name="parity">Parity control.</param>
    /// <returns>A list of available radio channels</returns>
    private IEnumerable<IRadioChannel> SearchExternalRadio(int port, int baudRate, int dataBits, int stopBits, Parity parity)
    {
      // The port and serial parameters are not read. Every call returns a single channel, numbered
      // 1.
      var channels = new List<IRadioChannel>();
      var communicationProtocolAvailable = true;
      var channelNumber = 1;
      const double frequency = 99.99;
      channels.Add(new RadioChannel(channelNumber, frequency, communicationProtocolAvailable));
      return channels;
    }

    /// <summary>
    /// Creates a rtk feature.
    /// </summary>
    /// <param name="rtkFeatureType">Rtk feature to create</param>
    /// <returns>Created rtk feature</returns>
    public override IRtkFeature CreateRtkFeature(RtkFeatureType rtkFeatureType)
    {
      // Only the three feature types listed for the supported sources can be created. Any other
      // type throws.
      switch (rtkFeatureType)
      {
        case RtkFeatureType.RtkFeatureXFillType:
          return new RtkFeatureXFill();
        case RtkFeatureType.RtkFeaturePPPType:
          return new RtkFeaturePPP();
        case RtkFeatureType.RtkFeatureUserIdentificationType:
          return new RtkFeatureUserIdentification();
        default:
          throw new ArgumentException("The given RTK feature type is not supported.",
            "Rtk feature type");
      }
    }

    /// <summary>
    /// Starts survey with the specified survey settings.
    /// </summary>
    /// <param name="settings">The survey settings.</param>
    public override void StartSurvey(SurveySettings settings)
    {
      if (settings == null)
      {
        throw new ArgumentNullException("Settings");
      }
      _mockSensor.ThrowSensorErrors();
      SurveyState = SurveyState.STARTING;
      // The "as" cast gives null for every other correction source, so a mount point is requested
      // only for NTRIP settings.
      var ntripSettings = settings.CorrectionDataSource as CorrectionDataSourceNTRIPSettings;
      if (ntripSettings != null)
      {
        // A mount point is requested only when none was set. A mount point the caller already
        // chose is left untouched.
        if (string.IsNullOrEmpty(ntripSettings.MountPoint))
        {
          // The callback returns one row of four strings: the station name, the connection status,
          // then the reference station latitude and longitude.
          ntripSettings.RequestMountPoint(() => new[] { new[] { "IGS", DataConnectionStatus.Authenticated.ToString(), RtkMockSettings.RefStationLatitudeValue.ToString(), RtkMockSettings.RefStationLongitudeValue.ToString() } });
        }
      }
      // CorrectionDataSource is dereferenced without a check. If it is null, the survey state is
      // left at STARTING and the stored settings are not replaced.
      _mockSensor.Simulator.StartReferenceStation(settings.CorrectionDataSource.Type.ToString());

      // The state becomes STARTED and the settings are stored only after the reference station has
      // started. If the simulator throws, SurveySettings still returns the previous survey's
      // settings.
      SurveyState = SurveyState.STARTED;
      _surveySettings = settings;
    }

    /// <summary>
    /// Cancels the current Start Survey method or EndSurvey method.
    /// </summary>
    public override void CancelStartSurvey()
    {
      _mockSensor.ThrowSensorErrors();
      SurveyState = SurveyState.ENDING;
      _mockSensor.Simulator.StopReferenceStation();
      SurveyState = SurveyState.ENDED;
      // This method always ends by throwing after the state is set to ENDED. Callers receive the
      // cancellation as an OperationCanceledException, never as a normal return.
      throw new Brimeto.Ssi.OperationCanceledException("Start survey was canceled.");
    }

    /// <summary>
    /// Ends the current survey.
    /// </summary>
    public override void EndSurvey()
    {
      _mockSensor.ThrowSensorErrors();
      // The state passes through ENDING before the simulator is stopped. If StopReferenceStation
      // throws, the state stays at ENDING.
      SurveyState = SurveyState.ENDING;
      _mockSensor.Simulator.StopReferenceStation();
      SurveyState = SurveyState.ENDED;
    }

    /// <summary>
    /// Disconnects from the correction source
    /// </summary>
    /// <param name="linkParameterType">Link parameter type</param>
    public override void DisconnectCorrectionSource(LinkParameterType linkParameterType)
    {
    }

    /// <summary>
    /// Creates a correction data source.
    /// </summary>
    /// <param name="correctionDataSourceType">Correction data source to create.</param>
    /// <returns>Created correction data source.</returns>
    public override ICorrectionDataSource CreateCorrectionDataSource(CorrectionDataSourceType correctionDataSourceType)
    {
      // Every type returned by ListSupportedCorrectionDataSourceTypes is handled here. Any other
      // type throws.
      switch (correctionDataSourceType)
      {
        case CorrectionDataSourceType.NTRIPType:
          {
            return new CorrectionDataSourceNTRIPSettings(GetCorrectionDataFormats());
          }
        case CorrectionDataSourceType.NTRIPWithVRSPositionType:
          {
            // The approximate position is taken when the source is created. A later position
            // update does not reach a source that was already built.
            return new CorrectionDataSourceNTRIPWithVRSPositionSettings(GetCorrectionDataFormats(), _approximateCoordinates);
          }
        case CorrectionDataSourceType.GSMInternalType:
          {
            return new CorrectionDataSourceGSMInternalSettings(GetCorrectionDataFormats());
          }
        case CorrectionDataSourceType.GSMExternalType:
          {
            return new CorrectionDataSourceGSMExternalSettings(GetCorrectionDataFormats());
          }
        case CorrectionDataSourceType.RadioRoverType:
          {
            // Radio sources get the formats from GetRtcm3CorrectionDataFormats, while the NTRIP
            // and GSM sources get the list from GetCorrectionDataFormats.
            return new CorrectionDataSourceRadioRoverSettings(GetRtcm3CorrectionDataFormats());
          }
        case CorrectionDataSourceType.RadioBaseType:
          {
            // The base station coordinates are likewise set from the last known position at
            // creation time.
            return new CorrectionDataSourceRadioBaseSettings(GetRtcm3CorrectionDataFormats())
            {
              Coordinates = _approximateCoordinates
            };
          }
        case CorrectionDataSourceType.RTXViaSatelliteType:
          {
            return new CorrectionDataSourceRtxViaSatelliteSettings();
          }
        case CorrectionDataSourceType.RTXViaIpType:
          {
            return new CorrectionDataSourceRtxViaIpSettings();
          }
        case CorrectionDataSourceType.PPPServiceType:
          {
            return new CorrectionDataSourcePPPServiceSettings();
          }
        default:
          throw new ArgumentException("Invalid correction data source type", "Correction data source type");
      }
    }

    /// <summary>
    /// Get a list of the available reference frame epochs
    /// </summary>
    /// <returns>IEnumerable of the type ReferenceFrameEpoch</returns>
    private IEnumerable<ReferenceFrameEpoch> GetReferenceFrameEpoches()
    {
      yield return ReferenceFrameEpoch.Epoch2004;
    }

    /// <summary>
    /// Gets a list of the supported correction data formats
    /// </summary>
    /// <returns>IEnumerable of the type CorrectionDataFormat</returns>
    private IEnumerable<CorrectionDataFormat> GetCorrectionDataFormats()
    {
      yield return CorrectionDataFormat.CMRxType;
      yield return CorrectionDataFormat.RTCM3_2Type;
      yield return CorrectionDataFormat.RtxViaIpType;
    }

    /// <summary>
    /// Get a list of TectonicPlateInfo objects from a coordinate
    /// </summary>
    /// <param name="coordinates">Represents a coordinate</param>
    /// <returns>IEnumerable of the type TectonicPlateInfo</returns>
    private IEnumerable<TectonicPlateInfo> GetTectonicPlateInfos(Brimeto.Ssi.Interfaces.Gnss.Coordinates coordinates)
    {
      // The same single plate entry is returned whatever coordinates are passed in.
      yield return new TectonicPlateInfo(){Distance = 0, Inside = true, TectonicPlate = TectonicPlate.PLATE_NORTH_AMERICAN};
    }

    /// <summary>
    /// Gets a list of the supported radio correction data formats
    /// </summary>
    /// <returns>IEnumerable of the type CorrectionDataFormat</returns>
    private IEnumerable<CorrectionDataFormat> GetRtcm3CorrectionDataFormats()
    {
      yield return CorrectionDataFormat.CMRType;
      yield return CorrectionDataFormat.CMRPlusType;
      yield return CorrectionDataFormat.RTCM2_3Type;
      yield return CorrectionDataFormat.RTCM3_0Type;
      yield return CorrectionDataFormat.RTCM2_1Type;
      yield return CorrectionDataFormat.RTCM3_1Type;
    }

    /// <summary>
    /// Gets a list of the available ReferenceFrames
    /// </summary>
    /// <returns>IEnumerable of the type ReferenceFrame</returns>
    private IEnumerable<ReferenceFrame> GetReferenceFrames()
    {
      yield return ReferenceFrame.ITRF2000;
    }

    /// <summary>
    /// Checks if a datum transformation is supported
    /// </summary>
    /// <returns>false</returns>
    public override bool IsDatumTransformationSupported()
    {
      // Callers should not offer a datum transformation, because this driver always reports that
      // it is unsupported.
      return false;
    }

    /// <summary>
    /// Checks if a vertical adjustment is supported
    /// </summary>
    /// <returns>false</returns>
    public override bool IsVerticalAdjustmentSupported()
    {
      // Vertical adjustment is likewise always reported as unsupported.
      return false;
    }
    #endregion
  }
}
