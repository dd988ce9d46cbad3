// Stand-in for the vendor GNSS SDK: RTK link parameters, radios and Bluetooth devices (Brimeto.Ssi.Interfaces.Gnss.Rtk).
using System;
using System.Collections.Generic;

namespace Brimeto.Ssi.Interfaces.Gnss.Rtk
{
	public interface ILinkParameter
	{
	}

	public interface ILinkParameterControllerInternetSettings : ILinkParameter
	{
		event EventHandler ConnectionLost;
	}

	public interface IRadioChannel
	{
	}

	public class RadioChannel : IRadioChannel
	{
		public RadioChannel(int channelNumber, double frequency, bool communicationProtocolAvailable)
		{
		}
	}

	public interface IBluetoothDevice
	{
	}

	public class BluetoothDevice : IBluetoothDevice
	{
		public BluetoothDevice(string address, string name)
		{
		}
	}

	public class BluetoothDeviceListContainer
	{
		public BluetoothDeviceListContainer(IEnumerable<IBluetoothDevice> devices)
		{
		}
	}

	public delegate IEnumerable<IRadioChannel> SearchExternalRadioDelegate(int port, int baudRate, int dataBits, int stopBits, Parity parity);

	public abstract class LinkParameterBase : ILinkParameter
	{
	}

	public class LinkParameterInternalInternetSettings : LinkParameterBase
	{
	}

	public class LinkParameterControllerInternetSettings : LinkParameterBase, ILinkParameterControllerInternetSettings
	{
		public LinkParameterControllerInternetSettings(Action connect)
		{
		}

		public event EventHandler ConnectionLost;
	}

	public class LinkParameterInternalModemSettings : LinkParameterBase
	{
	}

	public class LinkParameterBluetoothModemSettings : LinkParameterBase
	{
		public LinkParameterBluetoothModemSettings(Func<BluetoothDeviceListContainer> search)
		{
		}
	}

	public class LinkParameterControllerModemSettings : LinkParameterBase
	{
	}

	public class LinkParameterInternalRadioSettings : LinkParameterBase
	{
		public LinkParameterInternalRadioSettings(Func<IEnumerable<IRadioChannel>> search)
		{
		}
	}

	public class LinkParameterExternalRadioSettings : LinkParameterBase
	{
		public LinkParameterExternalRadioSettings(SearchExternalRadioDelegate search)
		{
		}
	}

	public class LinkParameterInternalBluetoothSettings : LinkParameterBase
	{
	}

	public class LinkParameterRTXSatelliteSettings : LinkParameterBase
	{
	}
}
