using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMM.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(SettingsAndroid))]

namespace TMM.Droid
{
    /// <summary>
    /// Android implementation of Settings: the values whose setters save are kept in one JSON file
    /// in the app's storage. While shelved nothing is written, and Unshelve puts back the values
    /// held at Shelve.
    /// </summary>
    public class SettingsAndroid : Settings
    {
        /// <summary>
        /// The saved properties, by name; DistanceUnit is stored by its code.
        /// </summary>
        private static readonly string[] SavedProperties =
        {
            nameof(CurrentUserTID), nameof(OnDemandClaimDuration), nameof(ShowFirstTimeEula), nameof(IsSharingLocation),
            nameof(IgnoreHardwareSpec), nameof(UsedServerType), nameof(LogLicenseInfo), nameof(ResetReceiverAfterDisconnect),
            nameof(CurrentInstrumentType), nameof(KnownBluetoothDeviceName), nameof(BluetoothAddress), nameof(ActivePaygClaim),
            nameof(LastDA2FirmwareCheckTime), nameof(AtlLogging),
        };

        private readonly object fileLock = new object();
        private bool loading;
        private JObject shelved;

        private static string FileName => Path.Combine(DependencyService.Get<IOsSpecific>().StorageLocation, "settings.json");

        public override void LoadSettings()
        {
            // The first start takes the device's own instrument and the production servers.
            Apply(File.Exists(FileName) ? JObject.Parse(File.ReadAllText(FileName)) : new JObject
            {
                [nameof(CurrentInstrumentType)] = (int)DependencyService.Get<IOsSpecific>().DefaultInstrumentType,
                [nameof(UsedServerType)] = "Production",
            });
        }

        public override void SaveSettings()
        {
            if (loading || shelved != null)
            {
                return;
            }

            lock (fileLock)
            {
                File.WriteAllText(FileName, ToJson().ToString());
            }
        }

        public override void ShelveSettings()
        {
            shelved = ToJson();
        }

        public override void UnshelveSettings()
        {
            if (shelved == null)
            {
                return;
            }

            Apply(shelved);
            shelved = null;
        }

        private JObject ToJson()
        {
            var json = JObject.FromObject(SavedProperties.ToDictionary(name => name, name => GetType().GetProperty(name).GetValue(this)));
            json[nameof(DistanceUnit)] = DistanceUnit?.Code;
            return json;
        }

        /// <summary>
        /// Goes through the setters, so listeners hear of each change; the setters' saves are
        /// skipped. A missing distance unit becomes metres.
        /// </summary>
        private void Apply(JObject json)
        {
            loading = true;
            try
            {
                foreach (var property in SavedProperties.Select(name => GetType().GetProperty(name)).Where(p => json[p.Name] != null))
                {
                    property.SetValue(this, json[property.Name].ToObject(property.PropertyType));
                }

                SetDistanceUnit((string)json[nameof(DistanceUnit)]);
            }
            finally
            {
                loading = false;
            }
        }
    }
}
