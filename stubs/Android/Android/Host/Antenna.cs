// Stand-in for the Catalyst DA1 antenna on the device's USB port: its application (DFU detach), its boot loader (DFU download of the installer) and the installer's text commands that program and verify its flash.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Hardware.Usb;

namespace Android.Host
{
	public class Antenna : IUsbFirmware
	{
		public const long FlashBase = 0x14000000;
		const int PageSize = 0x100, BufferSize = 0x400;
		const UsbAddressing ClassOut = UsbAddressing.TypeClass | UsbAddressing.RecipientInterface, ClassIn = ClassOut | UsbAddressing.DirIn;
		const byte DfuIdle = 2, DfuDownloadIdle = 5, DfuError = 10;
		static int nextAddress = 1;

		enum Stage { Application, BootLoader, Installer }

		readonly string productName, serialNumber;
		readonly List<byte> download = new List<byte>();
		readonly byte[] buffer = new byte[BufferSize];
		readonly StringBuilder line = new StringBuilder();
		readonly Queue<byte> output = new Queue<byte>();
		Stage stage;
		byte dfuState;
		int block, burstOffset, burstLength, burstReceived;
		long burstChecksum;
		bool starting, resetting;

		public Antenna(string productName = "Catalyst DA1 Receiver - 2.08.003", string serialNumber = "5432100001")
		{
			this.productName = productName;
			this.serialNumber = serialNumber;
			Array.Fill(Flash, (byte)0xFF);
		}

		// What the antenna shows on the bus now (null while pulled out), what its boot loader was given,
		// its flash from FlashBase on (erased: 0xFF), and the installer's commands in the order they came.
		public UsbDevice Device { get; private set; }
		public byte[] Installer { get; private set; }
		public byte[] Flash { get; } = new byte[0x10000];
		public List<string> Commands { get; } = new List<string>();

		// The person plugs the antenna in: it starts its application.
		public void PlugIn()
		{
			lock (this)
				if (Device == null)
					Start(Stage.Application);
		}

		public void PullOut()
		{
			UsbDevice device;
			lock (this)
			{
				device = Device;
				Device = null;
			}
			if (device != null)
				Phone.Usb.Detach(device);
		}

		// The antenna leaves the bus and comes back as the next stage, under a new device name.
		void Start(Stage next)
		{
			var old = Device;
			stage = next;
			dfuState = DfuIdle;
			block = 0;
			starting = resetting = false;
			output.Clear();
			var (vendor, product, name) = next == Stage.Application ? (0x99E, 0x0602, productName)
				: next == Stage.BootLoader ? (0x1FC9, 0x000C, "DFU boot loader") : (0x1FC9, 0x0083, "Installer");
			var usbInterface = next == Stage.Installer
				? new UsbInterface(new UsbEndpoint(1, UsbAddressing.DirIn, 64), new UsbEndpoint(2, UsbAddressing.DirOut, 64)) : new UsbInterface();
			Device = new UsbDevice($"/dev/bus/usb/001/{nextAddress++:D3}", vendor, product, name, serialNumber, usbInterface) { Firmware = this };
			if (old != null)
				Phone.Usb.Detach(old);
			Phone.Usb.Attach(Device);
		}

		public int ControlTransfer(UsbAddressing requestType, int request, int value, int index, byte[] data, int offset, int length, int timeout)
		{
			lock (this)
			{
				switch (stage)
				{
					// DFU_DETACH
					case Stage.Application when requestType == ClassOut && request == 0 && length == 0:
						Start(Stage.BootLoader);
						return 0;
					// DFU_DNLOAD: numbered blocks, then an empty one at the end
					case Stage.BootLoader when requestType == ClassOut && request == 1:
						dfuState = value != block++ ? DfuError : length == 0 ? DfuIdle : DfuDownloadIdle;
						download.AddRange(data?.Skip(offset).Take(length) ?? new byte[0]);
						starting = length == 0 && dfuState == DfuIdle;
						return length;
					// DFU_GETSTATUS: status 0, the state at byte 4; once the download is whole, the boot loader runs it
					case Stage.BootLoader when requestType == ClassIn && request == 3 && length >= 6:
						Array.Clear(data, offset, 6);
						data[offset + 4] = dfuState;
						if (starting)
						{
							Installer = download.ToArray();
							download.Clear();
							Start(Stage.Installer);
						}
						return 6;
					// SET_CONTROL_LINE_STATE and SET_LINE_CODING of the installer's serial line
					case Stage.Installer when requestType == ClassOut && (request == 0x22 && length == 0 || request == 0x20 && length == 7):
						return length;
				}
				return -1;
			}
		}

		public int BulkTransfer(UsbEndpoint endpoint, byte[] data, int offset, int length, int timeout)
		{
			lock (this)
			{
				if (stage != Stage.Installer)
					return -1;
				if (endpoint.Direction == UsbAddressing.DirOut)
				{
					for (int i = offset; i < offset + length; i++)
						Take(data[i]);
					return length;
				}
				if (output.Count > 0)
				{
					int n = Math.Min(length, output.Count);
					for (int i = 0; i < n; i++)
						data[offset + i] = output.Dequeue();
					if (output.Count == 0 && resetting)
						Start(Stage.Application);
					return n;
				}
			}
			// Nothing to read: the read times out.
			Thread.Sleep(timeout);
			return -1;
		}

		// A byte from the host: raw data announced by databurst, else a command "=TEXT\r".
		void Take(byte b)
		{
			if (burstReceived < burstLength)
			{
				buffer[burstOffset + burstReceived++] = b;
				if (burstReceived == burstLength)
					Reply("", Checksum(buffer, burstOffset, burstLength) == burstChecksum);
			}
			else if (b != '\r')
				line.Append((char)b);
			else
			{
				Execute(line.ToString().TrimStart('='));
				line.Clear();
			}
		}

		void Execute(string command)
		{
			Commands.Add(command);
			var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			int Hex(int i) => int.Parse(words[i], NumberStyles.HexNumber);
			try
			{
				switch (words[0])
				{
					case "batchmode":
						Reply("", true);
						break;
					case "print":
						Reply(string.Join(" ", words.Skip(1)) + "\r\n", true);
						break;
					case "queryFlash":
						Reply($"queryFlash\r\nDevices=1\r\nName=SPIFI\r\nBase=0x{FlashBase:X}\r\nSize=0x{Flash.Length:X}\r\nPage=0x{PageSize:X}\r\nBlank=0xFF\r\nBuffer=0x{BufferSize:X}\r\n", true);
						break;
					case "dataSet":
						Array.Fill(buffer, (byte)Hex(2), 0, Hex(1));
						Reply("", true);
						break;
					case "databurst":
						(burstLength, burstOffset, burstChecksum, burstReceived) = (Hex(1), Hex(2), uint.Parse(words[3], NumberStyles.HexNumber), 0);
						Reply("", burstOffset + burstLength <= BufferSize);
						if (burstOffset + burstLength > BufferSize)
							burstLength = 0;
						break;
					case "programPage":
						Array.Copy(buffer, 0, Flash, Hex(1) - FlashBase, Hex(2) * PageSize);
						Reply("", true);
						break;
					case "verifyPage":
						Reply("", Flash.Skip((int)(Hex(1) - FlashBase)).Take(Hex(2) * PageSize).SequenceEqual(buffer.Take(Hex(2) * PageSize)));
						break;
					case "resetCore":
						Reply("", true);
						resetting = true;
						break;
					default:
						Reply("", false);
						break;
				}
			}
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
			{
				Reply("", false);
			}
		}

		void Reply(string text, bool ok)
		{
			foreach (var b in Encoding.ASCII.GetBytes(text + (ok ? "LPC_OK\r\n" : "LPC_ERR\r\n")))
				output.Enqueue(b);
		}

		// The sum of the data's little-endian 32-bit words, the last one filled up with zeros.
		static long Checksum(byte[] data, int offset, int length)
		{
			uint sum = 0;
			for (int i = 0; i < length; i++)
				sum += (uint)data[offset + i] << (8 * (i % 4));
			return sum;
		}
	}
}
