/*
 * Asks the platform service for nearby Bluetooth devices when Bluetooth is enabled. It returns
 * them in first-seen order, with duplicates by address collapsed into one entry. When Bluetooth is
 * off it only logs and returns an empty list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using TMM;
using TMM.Model.Data;
using Xamarin.Forms;
using OBVIBEX;

namespace TMM.Model.BusinessLogic
{
    public class BluetoothScanner
    {
        public static async Task<List<BluetoothDeviceInfo>> Scan()
        {
            List<BluetoothDeviceInfo> devices = new List<BluetoothDeviceInfo> ();
            if (DependencyService.Get<IOsSpecific> ().IsBluetoothIsEnabled ())
            {
                Dictionary<string, BluetoothDeviceInfo> discoveredDevices = new Dictionary<string, BluetoothDeviceInfo> ();
                LOG.I ($"Scan Bluetooth devices");
                var discoved = await DependencyService.Get<IOsSpecific> ().ScanBluetoothDevices ();
                foreach (var device in discoved)
                {
                    // The same object goes into both the map and the result list, so a name filled
                    // in later through the map also shows in the returned entry.
                    if (discoveredDevices.ContainsKey (device.Address) == false)
                    {
                        discoveredDevices.Add (device.Address, device);
                        devices.Add (device);
                    }
                    else if (device.Name != null)
                    {
                        // A later sighting of a known address only supplies a name when the first
                        // one had none; it never replaces an existing name.
                        if (discoveredDevices[device.Address].Name == null)
                        {
                            discoveredDevices[device.Address].Name = device.Name;
                        }
                    }
                }
            }
            else
            {
                LOG.I ($"Request to switch Bluetooth on");
            }

            return devices;
        }
    }
}
