// Stand-in for the vendor GNSS SDK: NMEA output ports, rates and settings (Brimeto.Ssi.Interfaces.Gnss.NMEAOutput).
using System;
using System.Collections.Generic;

namespace Brimeto.Ssi.Interfaces.Gnss.NMEAOutput
{
	public enum NmeaDevicePort
	{
		BluetoothOne,
		BluetoothTwo,
		BluetoothThree,
		SerialOne,
		SerialTwo
	}

	public enum OutputRate
	{
		Off,
		OneHz,
		TwoHz,
		FiveHz,
		TenHz
	}

	public interface INmeaOutputSettings
	{
		NmeaDevicePort DevicePort { get; set; }
		OutputRate GGAOutputRate { get; set; }
		OutputRate GGKOutputRate { get; set; }
		OutputRate GLLOutputRate { get; set; }
		OutputRate GNSOutputRate { get; set; }
		OutputRate GSAOutputRate { get; set; }
		OutputRate GSTOutputRate { get; set; }
		OutputRate GSVOutputRate { get; set; }
		OutputRate RMCOutputRate { get; set; }
		OutputRate VTGOutputRate { get; set; }
		OutputRate ZDAOutputRate { get; set; }
	}

	/// <summary>
	/// NMEA sentence rates of one output port; every sentence starts off.
	/// </summary>
	public class OutputSettings : INmeaOutputSettings
	{
		public OutputSettings(NmeaDevicePort port)
		{
			DevicePort = port;
		}

		public NmeaDevicePort DevicePort { get; set; }
		public OutputRate GGAOutputRate { get; set; }
		public OutputRate GGKOutputRate { get; set; }
		public OutputRate GLLOutputRate { get; set; }
		public OutputRate GNSOutputRate { get; set; }
		public OutputRate GSAOutputRate { get; set; }
		public OutputRate GSTOutputRate { get; set; }
		public OutputRate GSVOutputRate { get; set; }
		public OutputRate RMCOutputRate { get; set; }
		public OutputRate VTGOutputRate { get; set; }
		public OutputRate ZDAOutputRate { get; set; }
	}

	public interface ISsiNmeaOutputBeta : ISsiInterface
	{
		IEnumerable<NmeaDevicePort> ListSupportedNmeaDevicePort();
		INmeaOutputSettings CreateNmeaOutputSettings(NmeaDevicePort nmeaDevicePort);
		IAsyncResult BeginConfigureNmeaOutput(INmeaOutputSettings outputSettings, AsyncCallback callback);
		void EndConfigureNmeaOutput(IAsyncResult asyncResult);
	}
}
