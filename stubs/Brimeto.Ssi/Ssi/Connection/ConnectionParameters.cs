// Stand-in for the vendor GNSS SDK: connection parameters (Brimeto.Ssi.Connection).
using System.Collections.Generic;

namespace Brimeto.Ssi.Connection
{
	public enum ConnectionParameterType
	{
		Bluetooth,
		SerialPort,
		IP,
		Diagnostic,
		Service
	}

	/// <summary>
	/// The link a driver talks to its receiver through (Bluetooth, serial port, TCP): opened to connect, closed to
	/// disconnect; the connection is lost when it is no longer open.
	/// </summary>
	public interface ICommunicator
	{
		void Open();
		bool IsOpen { get; }
		void Close();
	}

	public interface IConnectionParameter
	{
	}

	public interface IConnectionParameterExternalSettings : IConnectionParameter
	{
		ICommunicator Communicator { get; set; }
	}

	public interface IConnectionParameterIPSettings : IConnectionParameter
	{
		ICommunicator Communicator { get; set; }
	}

	public interface IConnectionParameterDiagnosticSettings : IConnectionParameter
	{
		void Set(string key, object value);
	}

	public interface IConnectionParameterAndroidServiceSettings : IConnectionParameter
	{
		Android.Content.Context Context { get; set; }
		string PackageName { get; set; }
	}

	public class ConnectionParameterExternalSettings : IConnectionParameterExternalSettings
	{
		public ICommunicator Communicator { get; set; }
	}

	public class ConnectionParameterIPSettings : IConnectionParameterIPSettings
	{
		public ICommunicator Communicator { get; set; }
	}

	public class ConnectionParameterDiagnosticSettings : IConnectionParameterDiagnosticSettings
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public void Set(string key, object value)
		{
			values[key] = value;
		}
	}

	public class ConnectionParameterAndroidServiceSettings : IConnectionParameterAndroidServiceSettings
	{
		public Android.Content.Context Context { get; set; }
		public string PackageName { get; set; }
	}
}
