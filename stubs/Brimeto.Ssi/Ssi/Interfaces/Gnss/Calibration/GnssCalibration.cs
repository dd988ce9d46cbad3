// Stand-in for the vendor GNSS SDK: the GNSS receiver's calibration types (IMU bias, pole bias) and their quality error.
using Brimeto.Ssi.Interfaces.Calibration;

namespace Brimeto.Ssi.Interfaces.Gnss.Calibration
{
	public class CalibrationTypeGNSS : CalibrationType
	{
		public static readonly CalibrationType BiasCalibration = new CalibrationTypeGNSS();
		public static readonly CalibrationType MechanicalMisalignmentCalibration = new CalibrationTypeGNSS();
		public static readonly CalibrationType MechanicalMisalignmentCalibrationReset = new CalibrationTypeGNSS();
	}

	public abstract class BiasCalibration : CalibrationBase
	{
		public abstract ICalibrationStep Step1Init { get; }
		public abstract ICalibrationStep Step2GyroCalibration { get; }
		public abstract ICalibrationStep Step3FaceDown { get; }
		public abstract ICalibrationStep Step4FaceUp { get; }
		public abstract ICalibrationStep Step5OnRight { get; }
		public abstract ICalibrationStep Step6OnLeft { get; }
		public abstract ICalibrationStep Step7UpsideDown { get; }
		public abstract ICalibrationStep Step8Upright { get; }
		public abstract ICalibrationStep Step9Finish { get; }
	}

	public abstract class MechanicalMisalignmentCalibration : CalibrationBase
	{
		public abstract ICalibrationStep Step1Init { get; }
		public abstract ICalibrationStep Step2MeasurePosition1 { get; }
		public abstract ICalibrationStep Step3ChangePosition { get; }
		public abstract ICalibrationStep Step4MeasurePosition2 { get; }
		public abstract ICalibrationStep Step5Result { get; }
		public abstract ICalibrationStep Step6ApplyResults { get; }
	}

	public abstract class MechanicalMisalignmentCalibrationReset : CalibrationBase
	{
		public abstract ICalibrationStep Step1ResetCalibration { get; }
	}

	public class GnssQualityRequirementForCalibrationException : SsiException
	{
		public GnssQualityRequirementForCalibrationException(string message, int errorCode) : base(message, errorCode)
		{
		}

		public bool IsInertialNavigationSystemDisabled { get; set; }
		public bool IsAntennaHeightInvalid { get; set; }
		public bool IsNumberOfSatellitesTooLow { get; set; }
		public bool IsSatelliteGeometryPoor { get; set; }
		public bool IsRTKNotInitialized { get; set; }
		public bool IsImuNotAligned { get; set; }
		public bool IsPrecisionPoor { get; set; }
		public bool IsTiltOutOfRange { get; set; }
		public bool IsSensorRotationIncomplete { get; set; }
		public bool IsPositionInstable { get; set; }
	}
}
