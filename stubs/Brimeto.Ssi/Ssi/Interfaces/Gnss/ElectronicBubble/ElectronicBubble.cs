// Stand-in for the vendor GNSS SDK: electronic bubble tilt values and interface (Brimeto.Ssi.Interfaces.Gnss.ElectronicBubble).
using System;

namespace Brimeto.Ssi.Interfaces.Gnss.ElectronicBubble
{
	public class TiltValues
	{
		public double X { get; set; }
		public double Y { get; set; }
	}

	public class TiltValuesChangedEventArgs : EventArgs
	{
		public TiltValuesChangedEventArgs(TiltValues tiltValues)
		{
			TiltValues = tiltValues;
		}

		public TiltValues TiltValues { get; }
	}

	public class ElectronicBubbleStateChangedEventArgs : EventArgs
	{
		public ElectronicBubbleStateChangedEventArgs(MotionSensorState state)
		{
			ElectronicBubbleState = state;
		}

		public MotionSensorState ElectronicBubbleState { get; }
	}

	/// <summary>
	/// When the bubble was last calibrated and after how many hours a calibration expires.
	/// </summary>
	public class CalibrationAgeInformation
	{
		public CalibrationAgeInformation(DateTime lastCalibration, int calibrationAgeLimit)
		{
		}
	}

	public interface ISsiElectronicBubble : ISsiInterface
	{
		event EventHandler<TiltValuesChangedEventArgs> TiltValuesChanged;
		IAsyncResult BeginStartStreamingTiltValues(PositionRate tiltRate, AsyncCallback callback);
		void EndStartStreamingTiltValues(IAsyncResult asyncResult);
		IAsyncResult BeginStopStreamingTiltValues(AsyncCallback callback);
		void EndStopStreamingTiltValues(IAsyncResult asyncResult);
	}
}
