// Stand-in for the vendor GNSS SDK: driver bases of option codes, electronic bubble and RTX quick start (Brimeto.Ssi.DriverCommon.Interfaces.Gnss).
using System;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Gnss;
using Brimeto.Ssi.Interfaces.Gnss.ElectronicBubble;
using Brimeto.Ssi.Interfaces.Gnss.RtxQuickStart;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Gnss
{
	public abstract class SsiOptionCodeBase : ISsiOptionCode
	{
		public abstract void InstallOptionCode(string code);
	}

	/// <summary>
	/// Tilt values reach TiltValuesChanged only while streaming.
	/// </summary>
	public abstract class SsiElectronicBubbleBase : ISsiElectronicBubble
	{
		protected SsiElectronicBubbleBase(MotionSensorState state)
		{
			State = state;
		}

		public MotionSensorState State { get; private set; }

		public StreamingState StreamingState { get; protected set; }

		public event EventHandler<TiltValuesChangedEventArgs> TiltValuesChanged;

		public abstract TiltValues GetTiltValues();
		public abstract void StartStreamingTiltValues();
		public abstract void StartStreamingTiltValues(PositionRate tiltRate);
		public abstract void SetCalibrationAgeLimit(int calibrationAgeLimit);
		public abstract CalibrationAgeInformation GetCalibrationAgeInformation();

		public IAsyncResult BeginStartStreamingTiltValues(PositionRate tiltRate, AsyncCallback callback)
		{
			return AsyncOperation.Begin(() => StartStreamingTiltValues(tiltRate), callback);
		}

		public void EndStartStreamingTiltValues(IAsyncResult asyncResult)
		{
			AsyncOperation.End(asyncResult);
		}

		public IAsyncResult BeginStopStreamingTiltValues(AsyncCallback callback)
		{
			return AsyncOperation.Begin(() => StreamingState = StreamingState.Stopped, callback);
		}

		public void EndStopStreamingTiltValues(IAsyncResult asyncResult)
		{
			AsyncOperation.End(asyncResult);
		}

		protected void OnTiltValuesChanged(TiltValues values)
		{
			if (StreamingState == StreamingState.Streaming)
			{
				TiltValuesChanged?.Invoke(this, new TiltValuesChangedEventArgs(values));
			}
		}

		protected void OnElectronicBubbleStateChanged(MotionSensorState state)
		{
			State = state;
		}
	}

	public abstract class SsiRtxQuickStartBetaBase : ISsiInterface
	{
		public RtxInitializationState CurrentState { get; protected set; }

		public abstract void InitRtxReferencePosition(Coordinates coordinates);
		public abstract void CompleteInitialization();
		public abstract void CancelInitRtxReferencePosition();
	}
}
