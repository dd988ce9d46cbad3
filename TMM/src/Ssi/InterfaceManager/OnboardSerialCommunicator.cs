using Brimeto.Ssi.Connection;

namespace TMM.Ssi.InterfaceManager
{
    /// <summary>
    /// The link to a receiver built into the device, over its onboard serial port.
    /// </summary>
    public class OnboardSerialCommunicator : ICommunicator
    {
        // The port is part of the device, so it is always there.
        public bool IsOpen => true;

        public void Open()
        {
        }

        public void Close()
        {
        }
    }
}
