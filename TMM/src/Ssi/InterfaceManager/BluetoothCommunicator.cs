using Android.Bluetooth;
using Brimeto.Ssi.Connection;
using Java.Util;

namespace TMM.Ssi.InterfaceManager
{
    /// <summary>
    /// The Bluetooth link the driver talks to an external receiver through, by its device address.
    /// </summary>
    public class BluetoothCommunicator : ICommunicator
    {
        // The serial port profile of the receiver.
        static readonly UUID SerialPortProfile = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

        BluetoothSocket socket;

        public BluetoothCommunicator(string address)
        {
            Address = address;
        }

        public string Address { get; }

        public bool IsOpen => socket?.IsConnected == true;

        public void Open()
        {
            socket = BluetoothAdapter.DefaultAdapter.GetRemoteDevice(Address).CreateRfcommSocketToServiceRecord(SerialPortProfile);
            socket.Connect();
        }

        public void Close()
        {
            socket?.Close();
        }
    }
}
