// Stand-in for Mono.Android: Android.Hardware - the USB host, the devices and accessories attached to it, and their permissions.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Host;

namespace Android.Hardware
{
	public enum SensorStatus
	{
		AccuracyMedium = 2,
	}
}

namespace Android.Hardware.Usb
{
	[Flags]
	public enum UsbAddressing
	{
		DirOut = 0,
		RecipientInterface = 1,
		TypeClass = 32,
		DirIn = 128,
	}

	public class UsbEndpoint : Java.Lang.Object
	{
		public UsbEndpoint(int endpointNumber, UsbAddressing direction, int maxPacketSize)
		{
			EndpointNumber = endpointNumber;
			Direction = direction;
			MaxPacketSize = maxPacketSize;
		}

		public int EndpointNumber { get; }
		public UsbAddressing Direction { get; }
		public int MaxPacketSize { get; }
	}

	public class UsbInterface : Java.Lang.Object
	{
		readonly UsbEndpoint[] endpoints;

		public UsbInterface(params UsbEndpoint[] endpoints)
		{
			this.endpoints = endpoints;
		}

		public int EndpointCount => endpoints.Length;

		public UsbEndpoint GetEndpoint(int index) => endpoints[index];
	}

	// What a device's own firmware answers on an open connection (a stand-in's hook, not Android API).
	public interface IUsbFirmware
	{
		int ControlTransfer(UsbAddressing requestType, int request, int value, int index, byte[] buffer, int offset, int length, int timeout);

		int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int offset, int length, int timeout);
	}

	public class UsbDevice : Java.Lang.Object
	{
		readonly UsbInterface[] interfaces;

		public UsbDevice(string deviceName, int vendorId, int productId, string productName, string serialNumber, params UsbInterface[] interfaces)
		{
			DeviceName = deviceName;
			VendorId = vendorId;
			ProductId = productId;
			ProductName = productName;
			SerialNumber = serialNumber;
			this.interfaces = interfaces;
		}

		public string DeviceName { get; }
		public int VendorId { get; }
		public int ProductId { get; }
		public string ProductName { get; }
		public string SerialNumber { get; }
		public int InterfaceCount => interfaces.Length;
		public IUsbFirmware Firmware { get; set; }

		public UsbInterface GetInterface(int index) => interfaces[index];

		public override string ToString() => "UsbDevice[" + DeviceName + "]";
	}

	public class UsbAccessory : Java.Lang.Object
	{
		public UsbAccessory(string manufacturer, string model, string version, string serial)
		{
			Manufacturer = manufacturer;
			Model = model;
			Version = version;
			Serial = serial;
		}

		public string Manufacturer { get; }
		public string Model { get; }
		public string Version { get; }
		public string Serial { get; }
	}

	// An open connection: the device's firmware answers the transfers; without firmware, or once the device is pulled out
	// or the connection closed, they fail (-1) as with a device that does not respond.
	public class UsbDeviceConnection : Java.Lang.Object
	{
		static int nextDescriptor = 100;
		readonly HashSet<UsbInterface> claimed = new HashSet<UsbInterface>();
		readonly UsbDevice device;

		internal UsbDeviceConnection(UsbDevice device)
		{
			this.device = device;
		}

		IUsbFirmware Firmware => IsOpen && UsbManager.Instance.DeviceList.ContainsKey(device.DeviceName) ? device.Firmware : null;

		/// <summary>
		/// A counter starting at 100 here, not a file descriptor of the system as on Android.
		/// </summary>
		public int FileDescriptor { get; } = nextDescriptor++;

		public bool IsOpen { get; private set; } = true;

		/// <summary>
		/// force is ignored here; on Android it makes the kernel driver let go of the interface.
		/// </summary>
		public bool ClaimInterface(UsbInterface intf, bool force) => IsOpen && claimed.Add(intf);

		public bool ReleaseInterface(UsbInterface intf) => claimed.Remove(intf);

		public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int length, int timeout) => BulkTransfer(endpoint, buffer, 0, length, timeout);

		public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int offset, int length, int timeout) =>
			Firmware?.BulkTransfer(endpoint, buffer, offset, length, timeout) ?? -1;

		public int ControlTransfer(UsbAddressing requestType, int request, int value, int index, byte[] buffer, int offset, int length, int timeout) =>
			Firmware?.ControlTransfer(requestType, request, value, index, buffer, offset, length, timeout) ?? -1;

		public void Close() => IsOpen = false;
	}

	public class UsbManager : Java.Lang.Object
	{
		public const string ActionUsbDeviceAttached = "android.hardware.usb.action.USB_DEVICE_ATTACHED";
		public const string ActionUsbDeviceDetached = "android.hardware.usb.action.USB_DEVICE_DETACHED";
		public const string ExtraAccessory = "accessory";
		public const string ExtraDevice = "device";
		public const string ExtraPermissionGranted = "permission";
		internal static readonly UsbManager Instance = new UsbManager();
		readonly Dictionary<string, UsbDevice> devices = new Dictionary<string, UsbDevice>();
		readonly List<UsbAccessory> accessories = new List<UsbAccessory>();
		readonly HashSet<Java.Lang.Object> permitted = new HashSet<Java.Lang.Object>();
		// The open permission prompt of a device or accessory, and the requests waiting for its answer.
		readonly Dictionary<Java.Lang.Object, (Prompt Prompt, List<Action<bool>> Waiting)> asked = new Dictionary<Java.Lang.Object, (Prompt, List<Action<bool>>)>();

		public IDictionary<string, UsbDevice> DeviceList
		{
			get { lock (Phone.Sync) return new Dictionary<string, UsbDevice>(devices); }
		}

		public UsbAccessory[] GetAccessoryList()
		{
			lock (Phone.Sync) return accessories.Count == 0 ? null : accessories.ToArray();
		}

		// The person plugs a device or an accessory in, or pulls it out.
		public void Attach(UsbDevice device)
		{
			lock (Phone.Sync) devices[device.DeviceName] = device;
			Phone.SendBroadcast(new Intent(ActionUsbDeviceAttached).PutExtra(ExtraDevice, device));
		}

		// A prompt still open for a device that is pulled out goes away, answered no.
		public void Detach(UsbDevice device)
		{
			(Prompt Prompt, List<Action<bool>> Waiting) open;
			lock (Phone.Sync)
			{
				devices.Remove(device.DeviceName);
				permitted.Remove(device);
				asked.TryGetValue(device, out open);
			}
			open.Prompt?.Answer(false);
			Phone.SendBroadcast(new Intent(ActionUsbDeviceDetached).PutExtra(ExtraDevice, device));
		}

		public void Attach(UsbAccessory accessory)
		{
			lock (Phone.Sync) accessories.Add(accessory);
		}

		/// <summary>
		/// No detach broadcast is sent and an open prompt for the accessory stays open, unlike
		/// Android, which broadcasts UsbManager.ActionUsbAccessoryDetached.
		/// </summary>
		public void Detach(UsbAccessory accessory)
		{
			lock (Phone.Sync)
			{
				accessories.Remove(accessory);
				permitted.Remove(accessory);
			}
		}

		public bool HasPermission(UsbDevice device) => Permitted(device);

		public bool HasPermission(UsbAccessory accessory) => Permitted(accessory);

		bool Permitted(Java.Lang.Object item)
		{
			lock (Phone.Sync) return permitted.Contains(item);
		}

		public void RequestPermission(UsbDevice device, PendingIntent pi) => Request(device, ExtraDevice, "Allow the app to access " + device.ProductName + "?", pi);

		public void RequestPermission(UsbAccessory accessory, PendingIntent pi) => Request(accessory, ExtraAccessory, "Allow the app to access " + accessory.Model + "?", pi);

		// The person is asked unless already allowed, once while the question is open; the answer comes back through the pending intents.
		void Request(Java.Lang.Object item, string extra, string question, PendingIntent pi)
		{
			void Reply(bool allow) => pi.Send(new Intent().PutExtra(extra, item).PutExtra(ExtraPermissionGranted, allow));
			bool allowed = false;
			lock (Phone.Sync)
			{
				if (asked.TryGetValue(item, out var open))
					open.Waiting.Add(Reply);
				else if (!permitted.Contains(item))
					asked[item] = (Phone.AddPrompt(question, allow =>
					{
						List<Action<bool>> waiting;
						lock (Phone.Sync)
						{
							if (allow)
								permitted.Add(item);
							waiting = asked[item].Waiting;
							asked.Remove(item);
						}
						waiting.ForEach(reply => reply(allow));
					}), new List<Action<bool>> { Reply });
				else
					allowed = true;
			}
			if (allowed)
				Reply(true);
		}

		public UsbDeviceConnection OpenDevice(UsbDevice device)
		{
			if (!Permitted(device))
				throw new Java.Lang.SecurityException("User has not given permission to device " + device);
			lock (Phone.Sync) return devices.ContainsKey(device.DeviceName) ? new UsbDeviceConnection(device) : null;
		}
	}
}
