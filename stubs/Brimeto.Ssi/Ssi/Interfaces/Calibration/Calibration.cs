// Stand-in for the vendor GNSS SDK: the sensor calibration interface, its calibration types, steps and states.
using System;
using System.Collections.Generic;

namespace Brimeto.Ssi.Interfaces.Calibration
{
	public class CalibrationType
	{
		public static readonly CalibrationType TiltSensorCalibration = new CalibrationType();

		protected CalibrationType()
		{
		}
	}

	public enum CalibrationState
	{
		Disabled,
		InProgress,
		RECORDING,
		Warning,
		Completed,
		CalibrationsFinished,
		Cancelled,
		Error
	}

	public class CalibrationStateChangedEventArgs : EventArgs
	{
		public CalibrationStateChangedEventArgs(CalibrationState state, int progress)
		{
			State = state;
			Progress = progress;
		}

		public CalibrationState State { get; }
		public int Progress { get; }
	}

	public enum CalibrationResultType
	{
		ImuCenteringAlignmentError
	}

	public interface ICalibrationStep
	{
		CalibrationState State { get; }
		event EventHandler<CalibrationStateChangedEventArgs> StateChanged;
		void Confirm();
		void Cancel();
		T GetCalibrationResult<T>(CalibrationResultType resultType) where T : class;
	}

	public abstract class CalibrationBase
	{
		public abstract IAsyncResult BeginRunCalibration(AsyncCallback callback);
		public abstract void EndRunCalibration(IAsyncResult asyncResult);
	}

	public abstract class TiltSensorCalibration : CalibrationBase
	{
		public abstract ICalibrationStep Step1Calibrate { get; }
	}

	public interface ISsiCalibration : ISsiInterface
	{
		IEnumerable<CalibrationType> ListSupportedCalibrationsTypes();
		T GetCalibration<T>(CalibrationType calibrationType) where T : CalibrationBase;
	}
}
