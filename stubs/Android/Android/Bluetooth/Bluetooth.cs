// Stand-in for Mono.Android: Android.Bluetooth - the device's adapter, the devices in reach found by discovery, and their serial links.
using System.Collections.Generic;
using System.Linq;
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

		public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);
	}

	// A serial link to a device: it connects while the adapter is on and the device in reach, and drops when either goes.
	public sealed class BluetoothSocket : Java.Lang.Object
	{
		bool connected;

		internal BluetoothSocket(BluetoothDevice device)
		{
			RemoteDevice = device;
		}

		public BluetoothDevice RemoteDevice { get; }

		public bool IsConnected => connected && InReach;

		bool InReach => BluetoothAdapter.DefaultAdapter.IsEnabled && Phone.Snapshot(BluetoothAdapter.DefaultAdapter.Devices).Any(d => d.Address == RemoteDevice.Address);

		public void Connect()
		{
			if (!InReach)
				throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
			connected = true;
		}

		public void Close() => connected = false;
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

		public BluetoothDevice GetRemoteDevice(string address) => Phone.Snapshot(Devices).FirstOrDefault(d => d.Address == address) ?? new BluetoothDevice(null, address);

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
