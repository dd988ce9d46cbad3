using Brimeto.Ssi.Connection;

namespace TMM.Ssi.InterfaceManager
{
    /// <summary>
    /// The TCP link to an EM100 measuring unit; there is one per device.
    /// </summary>
    public class EMPowerTCPCommunicator : ICommunicator
    {
        public static EMPowerTCPCommunicator Instance { get; } = new EMPowerTCPCommunicator();

        /// <summary>
        /// Set while an EM100 is attached to the device.
        /// </summary>
        public bool IsAntennaConnected { get; set; }

        public bool IsOpen => IsAntennaConnected;

        public void Open()
        {
        }

        public void Close()
        {
        }
    }
}
