// Stand-in for the vendor GNSS SDK: RTK enumerations and reference frames (Brimeto.Ssi.Interfaces.Gnss.Rtk).
namespace Brimeto.Ssi.Interfaces.Gnss.Rtk
{
	public enum LinkParameterType
	{
		InternalInternetSettingsType,
		ControllerInternetSettingsType,
		InternalModemSettingsType,
		ControllerModemSettingsType,
		BluetoothModemSettingsType,
		InternalRadioSettingsType,
		ExternalRadioSettingsType,
		InternalBluetoothSettingsType,
		RTXSatelliteSettingsType,
		GPRSNtrip
	}

	public enum CorrectionDataSourceType
	{
		NTRIPType,
		NTRIPWithVRSPositionType,
		GSMInternalType,
		GSMExternalType,
		RadioRoverType,
		RadioBaseType,
		RTXSatelliteType,
		RTXViaSatelliteType,
		RTXViaIpType,
		PPPServiceType,
		IPDirectType,
		BrimetoHub
	}

	public enum RtkFeatureType
	{
		RtkFeatureXFillType,
		RtkFeaturePPPType,
		RtkFeatureUserIdentificationType
	}

	public enum CorrectionDataFormat
	{
		CMRType,
		CMRPlusType,
		CMRxType,
		RTCM2_1Type,
		RTCM2_3Type,
		RTCM3_0Type,
		RTCM3_1Type,
		RTCM3_2Type,
		RtxViaIpType
	}

	/// <summary>
	/// Survey state. The app reads Started/Stopped, the simulated receiver sets STARTING..ENDED;
	/// both spellings share one value.
	/// </summary>
	public enum SurveyState
	{
		Stopped = 0,
		Starting = 1,
		Started = 2,
		Stopping = 3,
		ENDED = Stopped,
		STARTING = Starting,
		STARTED = Started,
		ENDING = Stopping
	}

	public enum GPRSNtripStartStatus
	{
		StartingGPRS,
		StartingGSM,
		StartingWIFI,
		StartingIP,
		StartingIPGPRS,
		StartingIPGSM,
		StartingIPWIFI,
		OptionChosen,
		CalibrationLoaded,
		FallBackCalibrationLoaded,
		UsingCalibration,
		GPRSNtripRunning,
		StartingRTXViaIP,
		RTXViaIPRunning,
		StartingRTXViaSatellite,
		RTXViaSatelliteRunning
	}

	public enum DataConnectionStatus
	{
		Unknown,
		Connecting,
		Connected,
		Authenticated,
		Failed
	}

	public enum Parity
	{
		None,
		Odd,
		Even
	}

	public enum ReferenceFrameEpoch
	{
		Epoch2004
	}

	/// <summary>
	/// The app converts its own reference frame list to this one by name.
	/// </summary>
	public enum ReferenceFrame
	{
		Off,
		AutoSelection,
		CGCS2000,
		EST97,
		ETRF2000R05,
		GDA94,
		GDA2020,
		ITRF2000,
		ITRF2005,
		ITRF2008,
		ITRF2014,
		JGD2000,
		MAGNASIRGAS,
		NAD832011,
		NAD83CSRS,
		NAD83CSRS1997,
		NAD83CSRS2002,
		NAD83CSRS2010,
		NAD83MA11,
		NAD83PA11,
		NZGD2000,
		POSGAR07,
		RGAF09,
		RGF93v2,
		RGFG95,
		RGNC9193,
		RGR92,
		RGTAAF07,
		SIRGASCON
	}

	public enum TectonicPlate
	{
		PLATE_NORTH_AMERICAN
	}

	public class TectonicPlateInfo
	{
		public double Distance { get; set; }
		public bool Inside { get; set; }
		public TectonicPlate TectonicPlate { get; set; }
	}
}
