// Stand-in for the vendor GNSS SDK: the receiver's inertial navigation interface and its IMU data stream.
using System;

namespace Brimeto.Ssi.Interfaces.Gnss.InertialNavigation
{
	public enum InertialNavigationMode
	{
		Disabled,
		Enabled
	}

	public class ImuData
	{
		public double Yaw { get; set; }
		public double TiltX { get; set; }
		public double TiltY { get; set; }
	}

	public class ImuDataChangedEventArgs : EventArgs
	{
		public ImuDataChangedEventArgs(ImuData imuData)
		{
			ImuData = imuData;
		}

		public ImuData ImuData { get; }
	}

	public interface ISsiInertialNavigation : ISsiInterface
	{
		InertialNavigationMode GetInertialNavigationMode();
		ImuData GetImuData();
		MotionSensorState ImuState { get; }
		event EventHandler<ImuDataChangedEventArgs> ImuDataChanged;
		IAsyncResult BeginStartStreamingImuData(AsyncCallback callback);
		void EndStartStreamingImuData(IAsyncResult asyncResult);
		IAsyncResult BeginStopStreamingImuData(AsyncCallback callback);
		void EndStopStreamingImuData(IAsyncResult asyncResult);
	}
}
