// Stand-in for the vendor GNSS SDK: drivers, sensors and their licence (Brimeto.Ssi).
using System;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.Interfaces;

namespace Brimeto.Ssi
{
	public enum LicensingMode
	{
		Automatic,
		AutomaticWithFallback,
		Manual
	}

	/// <summary>
	/// The licence a driver was opened with.
	/// </summary>
	public interface IApplicationLicense
	{
	}

	public interface IDriverInformation
	{
		Guid UniqueId { get; }
		string DisplayName { get; }
		string Version { get; }
		string Copyright { get; }
		string LicenseName { get; }
	}

	/// <summary>
	/// Marks the driver class of a driver assembly; the DriverManager creates it through its
	/// constructor taking an <see cref="IApplicationLicense"/>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SensorDriverAttribute : Attribute
	{
		public SensorDriverAttribute(Type driverInformationType)
		{
			DriverInformationType = driverInformationType;
		}

		public Type DriverInformationType { get; }
	}

	public interface IDriver : IDisposable
	{
		IApplicationLicense License { get; }
		IDriverInformation Information { get; }
		ISensor CreateSensor();
		void RemoveSensor(ISensor sensor);
	}

	/// <summary>
	/// Marker of every feature interface a sensor offers.
	/// </summary>
	public interface ISsiInterface
	{
	}

	public interface ISensor
	{
		ConnectionState ConnectionState { get; }
		event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
		event EventHandler<SensorErrorEventArgs> ErrorOccurred;
		IConnectionParameter CreateConnectionParameter(ConnectionParameterType connectionParameterType);
		IAsyncResult BeginConnect(ConnectionSettings connectionSettings, AsyncCallback callback);
		void EndConnect(IAsyncResult asyncResult);
		void CancelConnect();
		IAsyncResult BeginDisconnect(DisconnectMode disconnectMode, AsyncCallback callback);
		void EndDisconnect(IAsyncResult asyncResult);
		T GetInterface<T>() where T : class, ISsiInterface;
		bool IsSupported<T>() where T : class, ISsiInterface;
		bool IsSupported(InterfaceType interfaceType);
	}

	public class SensorErrorEventArgs : EventArgs
	{
		public SensorErrorEventArgs(SsiException exception)
		{
			Exception = exception;
		}

		public SsiException Exception { get; }
	}

	/// <summary>
	/// Horizontal and vertical angle in radians.
	/// </summary>
	public class SphericalAngles
	{
		public SphericalAngles(double horizontalAngle, double verticalAngle)
		{
			HorizontalAngle = horizontalAngle;
			VerticalAngle = verticalAngle;
		}

		public double HorizontalAngle { get; }
		public double VerticalAngle { get; }

		public static SphericalAngles Add(SphericalAngles angles, double horizontalDelta, double verticalDelta)
		{
			return new SphericalAngles(angles.HorizontalAngle + horizontalDelta, angles.VerticalAngle + verticalDelta);
		}
	}
}
