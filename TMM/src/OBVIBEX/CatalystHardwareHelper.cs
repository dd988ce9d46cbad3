/*
 * Holds what is known about a connected antenna, plus static helpers that pass hardware questions
 * to the platform's IOsSpecific service. CheckCatalystAntenna lets the platform code fill in or
 * replace the shared antenna through a ref argument. It then raises ConnectedAntennaChanged so
 * that listeners can read the result back through ConnectedAntenna().
 */
using System;
using Xamarin.Forms;
using TMM;

namespace OBVIBEX
{
    class CatalystDevice
    {
        public bool HostMode = false;
        string _SerialNumber = "";
        public string SerialNumber { get { return _SerialNumber; } set { _SerialNumber = value??""; } }
        public char HardwareVersion = ' ';
        public double VersionNumber = double.NaN;

        /// <summary>
        /// An antenna is unsupported when its serial number is not exactly 10 characters or no
        /// version has been parsed yet. The default empty serial and the NaN version both count as
        /// unsupported.
        /// </summary>
        public bool UnsupportedAntenna()
        {
            if (SerialNumber.Length != 10)
                return true;
            if (double.IsNaN(VersionNumber))
                return true;

            return false;
        }

        /// <summary>
        /// For example, "A1.2.3" gives HardwareVersion 'A' and the parts 1, 2 and 3, so
        /// VersionNumber = 1 + 0.002 + 0.000003 = 1.002003. Any part count other than three leaves
        /// VersionNumber at NaN. The string must be non-empty, and each of the three parts must
        /// parse as an integer.
        /// </summary>
        public void ParseVersionString(string version)
        {
            VersionNumber = double.NaN;
            HardwareVersion = version[0];
            String[] vn = version.Substring(1).Split('\\', '.');
            if (vn.Length == 3 )
            {
                VersionNumber = int.Parse(vn[0]) + int.Parse(vn[1]) * 0.001 + int.Parse(vn[2]) * 0.000001;
            }
        }

        public void LOG()
        {
           TMM.LOG.I("Antenna serial# : " + SerialNumber);
           TMM.LOG.I("Antenna hardware: " + HardwareVersion);
           TMM.LOG.I("Antenna software: " + VersionNumber);
           TMM.LOG.I("Antenna usb mode: " + (HostMode ? "Host" : "peripheral"));
            if (UnsupportedAntenna())
               TMM.LOG.I("UNSUPPORTED ANTENNA!!");
        }
    }

    class CatalystDA1HardwareHelper
    {
        /// <summary>
        /// Shared by all callers. It stays null until the platform sets it during
        /// CheckCatalystAntenna.
        /// </summary>
        static CatalystDevice connectedAntenna = null;

        public  static CatalystSupportResult IsCatalystDA1Supported()
        {
             return DependencyService.Get<IOsSpecific>().IsCatalystDA1Supported();
        }

        public static CatalystDevice ConnectedAntenna()
        {
            return connectedAntenna;
        }

        public static event EventHandler ConnectedAntennaChanged;

        public static bool IsBBServiceRunning()
        {
            return DependencyService.Get<IOsSpecific>().IsBBServiceRunning();
        }

        /// <summary>
        /// The platform call may replace the shared static antenna through the ref argument. The
        /// event fires after every check, with a null sender, whether or not the antenna changed.
        /// </summary>
        public void CheckCatalystAntenna()
        {
            DependencyService.Get<IOsSpecific>().CheckAndConnectDA1(ref connectedAntenna);
            ConnectedAntennaChanged?.Invoke(null, EventArgs.Empty);
        }

        public static bool HasOTGSupport()
        {
            return DependencyService.Get<IOsSpecific>().HasOTGSupport();
        }

        public static String DeviceID()
        {
            return DependencyService.Get<ApplicationModel>().DeviceID;
        }

        public static String GetPhoneName()
        {
            return DependencyService.Get<IOsSpecific>().DeviceName;
        }
    }
}
