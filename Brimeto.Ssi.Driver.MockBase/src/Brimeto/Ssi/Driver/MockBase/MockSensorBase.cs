using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.DriverCommon;
using Brimeto.Ssi.Interfaces;

namespace Brimeto.Ssi.Driver.MockBase
{
	/// <summary>
	/// Base class of a simulated sensor: it connects to its simulator and offers the feature
	/// interfaces of <see cref="CreateInterfaces"/>.
	/// </summary>
	public abstract class MockSensorBase : ISensor
	{
		readonly Lazy<List<ISsiInterface>> interfaces;
		volatile bool isConnectCanceled;
		List<ICommunicator> links = new List<ICommunicator>();

		/// <summary>
		/// Initializes a new instance of the <see cref="MockSensorBase"/> class.
		/// </summary>
		/// <param name="driver">The driver that created the sensor.</param>
		/// <param name="simulator">The simulator behind the sensor.</param>
		protected MockSensorBase(MockDriverBase driver, MockSimulatorBase simulator)
		{
			Simulator = simulator;
			// The features are created once, on first use, after the derived constructor has run;
			// each of them subscribes to the simulator when it is created.
			interfaces = new Lazy<List<ISsiInterface>>(() => CreateInterfaces().ToList());
			// A link that closes while connected loses the connection.
			simulator.InstrumentTimerTicks += (sender, e) =>
			{
				if (ConnectionState == ConnectionState.Connected && links.Any(l => !l.IsOpen))
				{
					SetConnectionState(ConnectionState.Error);
				}
			};
		}

		/// <summary>
		/// Gets the simulator behind the sensor.
		/// </summary>
		public MockSimulatorBase Simulator { get; }

		/// <summary>
		/// Gets the connection state.
		/// </summary>
		public ConnectionState ConnectionState { get; private set; } = ConnectionState.Disconnected;

		/// <summary>
		/// Occurs when the connection state changes.
		/// </summary>
		public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

		/// <summary>
		/// Occurs when the sensor reports an error.
		/// </summary>
		public event EventHandler<SensorErrorEventArgs> ErrorOccurred;

		/// <summary>
		/// Creates a connection parameter; the simulator is reached through the links the parameters name.
		/// </summary>
		public IConnectionParameter CreateConnectionParameter(ConnectionParameterType connectionParameterType)
		{
			switch (connectionParameterType)
			{
				case ConnectionParameterType.Bluetooth:
				case ConnectionParameterType.SerialPort:
					return new ConnectionParameterExternalSettings();
				case ConnectionParameterType.IP:
					return new ConnectionParameterIPSettings();
				case ConnectionParameterType.Diagnostic:
					return new ConnectionParameterDiagnosticSettings();
				case ConnectionParameterType.Service:
					return new ConnectionParameterAndroidServiceSettings();
				default:
					throw new ArgumentOutOfRangeException(nameof(connectionParameterType));
			}
		}

		/// <summary>
		/// Starts connecting to the simulator.
		/// </summary>
		public IAsyncResult BeginConnect(ConnectionSettings connectionSettings, AsyncCallback callback)
		{
			isConnectCanceled = false;
			return AsyncOperation.Begin(() => Connect(connectionSettings), callback);
		}

		/// <summary>
		/// Ends the connect; throws what it failed with.
		/// </summary>
		public void EndConnect(IAsyncResult asyncResult)
		{
			AsyncOperation.End(asyncResult);
		}

		/// <summary>
		/// Cancels a connect still under way.
		/// </summary>
		public void CancelConnect()
		{
			isConnectCanceled = true;
		}

		/// <summary>
		/// Starts disconnecting; <see cref="DisconnectMode.ResetReceiver"/> also resets the simulator.
		/// </summary>
		public IAsyncResult BeginDisconnect(DisconnectMode disconnectMode, AsyncCallback callback)
		{
			return AsyncOperation.Begin(() => Disconnect(disconnectMode), callback);
		}

		/// <summary>
		/// Ends the disconnect; throws what it failed with.
		/// </summary>
		public void EndDisconnect(IAsyncResult asyncResult)
		{
			AsyncOperation.End(asyncResult);
		}

		/// <summary>
		/// Gets the feature interface of the given type, or null when the sensor has none.
		/// </summary>
		public T GetInterface<T>() where T : class, ISsiInterface
		{
			return interfaces.Value.OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// Determines whether the sensor offers the given feature interface.
		/// </summary>
		public bool IsSupported<T>() where T : class, ISsiInterface
		{
			return GetInterface<T>() != null;
		}

		/// <summary>
		/// Determines whether the sensor offers the given feature interface.
		/// </summary>
		public bool IsSupported(InterfaceType interfaceType)
		{
			return interfaces.Value.Any(i => interfaceType.Interface.IsInstanceOfType(i));
		}

		/// <summary>
		/// Throws when the sensor cannot take a command: it is not connected, or the simulator is
		/// busy unless <paramref name="ignoreBusy"/> is set.
		/// </summary>
		public void ThrowSensorErrors(bool ignoreBusy)
		{
			if (ConnectionState != ConnectionState.Connected)
			{
				throw new NotConnectedException("Sensor is not connected.");
			}
			if (!ignoreBusy && Simulator.IsBusy)
			{
				throw new SsiException("Sensor is busy.");
			}
		}

		/// <summary>
		/// Throws when the sensor is not connected or the simulator is busy.
		/// </summary>
		public void ThrowSensorErrors()
		{
			ThrowSensorErrors(false);
		}

		/// <summary>
		/// Marks the sensor connected and tells the features.
		/// </summary>
		protected virtual void OnConnected()
		{
			SetConnectionState(ConnectionState.Connected);
		}

		/// <summary>
		/// Creates the feature interfaces of the sensor.
		/// </summary>
		protected abstract IEnumerable<ISsiInterface> CreateInterfaces();

		void Connect(ConnectionSettings connectionSettings)
		{
			if (ConnectionState == ConnectionState.Connected)
			{
				throw new SensorOccupiedException("Sensor is already connected.");
			}

			SetConnectionState(ConnectionState.Connecting);
			// Simulate the time needed to connect; a cancel during it ends the connect.
			MockSimulatorBase.WaitTimeOut(200);
			if (isConnectCanceled)
			{
				SetConnectionState(ConnectionState.Disconnected);
				throw new OperationCanceledException("Connect has been canceled.");
			}

			// The links the parameters name (Bluetooth, serial port, TCP) are opened to reach the receiver.
			links = connectionSettings.ConnectionParameters.Select(p => (p as IConnectionParameterExternalSettings)?.Communicator ?? (p as IConnectionParameterIPSettings)?.Communicator)
				.Where(l => l != null).ToList();
			try
			{
				links.ForEach(l => l.Open());
			}
			catch
			{
				SetConnectionState(ConnectionState.Disconnected);
				throw;
			}

			// The features exist before the Connected event, so they see it.
			_ = interfaces.Value;
			OnConnected();
		}

		void Disconnect(DisconnectMode disconnectMode)
		{
			if (ConnectionState != ConnectionState.Connected && ConnectionState != ConnectionState.Error)
			{
				throw new NotConnectedException("Sensor is not connected.");
			}
			links.ForEach(l => l.Close());
			if (disconnectMode == DisconnectMode.ResetReceiver)
			{
				Simulator.Reset();
			}
			SetConnectionState(ConnectionState.Closed);
		}

		void SetConnectionState(ConnectionState state)
		{
			ConnectionState = state;
			ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(state));
		}
	}
}
