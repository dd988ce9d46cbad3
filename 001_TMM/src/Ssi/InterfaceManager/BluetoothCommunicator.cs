using Brimeto.Ssi.Connection;

namespace TMM.Ssi.InterfaceManager
{
    /// <summary>
    /// The Bluetooth link the driver talks to an external receiver through, by its device address.
    /// </summary>
    public class BluetoothCommunicator : ICommunicator
    {
        public BluetoothCommunicator(string address)
        {
            Address = address;
        }

        public string Address { get; }
    }
}
