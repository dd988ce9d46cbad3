// Stand-in for Mono.Android: Android.Bluetooth - the device's adapter and the devices in reach, found by discovery.
using System.Collections.Generic;
using Android.Content;
using Android.Host;

namespace Android.Bluetooth
{
	public sealed class BluetoothDevice : Java.Lang.Object
	{
		public const string ActionFound = "android.bluetooth.device.action.FOUND";
		public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

		public BluetoothDevice(string name, string address)
		{
			Name = name;
			Address = address;
		}

		public string Name { get; }
		public string Address { get; }
	}

	public sealed class BluetoothAdapter : Java.Lang.Object
	{
		public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";
		public const string ActionDiscoveryStarted = "android.bluetooth.adapter.action.DISCOVERY_STARTED";
		public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";

		public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

		public bool IsEnabled { get; set; } = true;

		public string Name { get; set; } = "Android Device";

		// The paired devices that are switched on and in reach.
		public List<BluetoothDevice> Devices { get; } = new List<BluetoothDevice>();

		public bool StartDiscovery()
		{
			if (!IsEnabled)
				return false;
			Phone.SendBroadcast(new Intent(ActionDiscoveryStarted));
			foreach (var device in Phone.Snapshot(Devices))
				Phone.SendBroadcast(new Intent(BluetoothDevice.ActionFound).PutExtra(BluetoothDevice.ExtraDevice, device));
			Phone.SendBroadcast(new Intent(ActionDiscoveryFinished));
			return true;
		}
	}
}
