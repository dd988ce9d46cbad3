/*
 * Describes a Bluetooth device whose equality and hash depend only on Address, so entries with
 * equal addresses but different names count as one device.
 */
namespace OBVIBEX
{
    public class BluetoothDeviceInfo
    {
        public string Address { get; set; }
        public string Name { get; set; }

        public override bool Equals(object obj)
        {
            var bdif = obj as BluetoothDeviceInfo;
            return bdif != null && this.Address == bdif.Address;
        }

        public override int GetHashCode()
        {
            return this.Address?.GetHashCode() ?? -1;
        }
    }
}
