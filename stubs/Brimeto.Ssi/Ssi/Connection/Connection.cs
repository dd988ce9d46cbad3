// Stand-in for the vendor GNSS SDK: connection state and settings (Brimeto.Ssi.Connection).
using System;
using System.Collections.Generic;

namespace Brimeto.Ssi.Connection
{
	public enum ConnectionState
	{
		Disconnected,
		Connecting,
		Connected,
		Closed,
		Error
	}

	public class ConnectionStateChangedEventArgs : EventArgs
	{
		public ConnectionStateChangedEventArgs(ConnectionState connectionState)
		{
			ConnectionState = connectionState;
		}

		public ConnectionState ConnectionState { get; }
	}

	public enum ConnectionType
	{
		BrimetoR,
		OnboardSerial,
		TCP,
		Android
	}

	public enum DisconnectMode
	{
		Default,
		ResetReceiver
	}

	public class ConnectionSettings
	{
		public ConnectionSettings(ConnectionType connectionType, IEnumerable<IConnectionParameter> connectionParameters)
		{
			ConnectionParameters = connectionParameters;
		}

		public IEnumerable<IConnectionParameter> ConnectionParameters { get; }
	}
}
