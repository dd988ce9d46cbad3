/*
 * Provides the base for platform settings stores. App-wide and per-user preferences are held as
 * properties that raise PropertyChanged, and many setters also call the abstract SaveSettings, so
 * the change is persisted at once. Every setter returns early when the value is unchanged, so
 * assigning the same value neither saves nor notifies. Most logging switches and both logging
 * intervals, AntennaFirmwareUpdate and LicenseExpiryWarningLastDisplayed only notify. Static
 * helpers convert distance unit codes to and from meters.
 * ValidateCorrectionSourceTargetReferenceFrame moves an old stored target frame string into
 * CorrectionSettings, and Hardware exposes system uptime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TMM.Annotations;
using TMM.Model.Data;
using Xamarin.Forms;
using OBVIBEX;

namespace TMM
{
    public abstract class Settings : INotifyPropertyChanged
    {
       // load, save, shelve and unshelve settings .. methods re implemented in platform specific classes
        public abstract void LoadSettings();
        public abstract void SaveSettings();
        /// <summary>
        /// Shelve and unshelve are left entirely to the platform subclass; nothing in this base
        /// calls them.
        /// </summary>
        public abstract void ShelveSettings();
        public abstract void UnshelveSettings();

        // device related settings (not user specific)
        public readonly AvailableInstrumentTypesCache AvailableInstrumentTypesCache =
            new AvailableInstrumentTypesCache();

        // general settings - not specific to any account or device
        // Display first time user EULA
        private bool showFirstTimeEula = true;

        // user related settings (not device specific)
        // ========================
        public class DistanceUnitInfo
        {
            public string Code { get; set; }
            public string Name { get; set; }

            /// <summary>
            /// Only Code is compared, so two instances with differently translated names count as
            /// the same unit; this is what lets the DistanceUnit setter skip a save when a fresh
            /// instance with the same code is assigned.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is DistanceUnitInfo && Code == ((DistanceUnitInfo)obj).Code;
            }

            public override int GetHashCode()
            {
                return Code.GetHashCode();
            }
        }

        private DistanceUnitInfo distanceUnit;

        protected Settings()
        {
            // CorrectionSettings receives this instance; the intervals are assigned through their
            // fields, so construction neither saves nor raises PropertyChanged, and both start at
            // "1 Hz".
            CorrectionSettings = new CorrectionSettings(this);

            t04LoggingInterval = SupportedT04LoggingInterval.First();
            atlLoggingInterval = SupportedAtlLoggingInterval.First();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string currentUserTid;
        public string CurrentUserTID
        {
            get
            {
                return currentUserTid;
            }

            // SaveSettings runs before PropertyChanged is raised, so listeners are notified only
            // after the new TID has been handed to the store.
            set
            {
                if (value == currentUserTid)
                {
                    return;
                }

                currentUserTid = value;
                SaveSettings();
                OnPropertyChanged();
            }
        }
        
        public bool ImperialUnitsAllowed
        {
            get {
                // Matches on the culture name, so "ja-JP" disables imperial units while, for
                // example, "en-US" allows them.
                var langCode = DependencyService.Get<ILocalize>().GetCurrentCultureInfo().Name;
                return (!langCode.Contains("ja-JP"));
            }
        }

        public List<DistanceUnitInfo> AvailableDistanceUnits
        {
            get
            {
                // A new list with freshly translated names is built on every read, and meters is
                // always at index 0.
                var units = new List<DistanceUnitInfo>
                {
                    // docs/System Design/Units_for_distance.docx
                    new DistanceUnitInfo() { Code = "M", Name = "m".Translate() },
                };

                if (ImperialUnitsAllowed)    // Always hide imperial units from the Japanese language since they use metric units
                { 
                    units.Add(new DistanceUnitInfo() { Code = "DIF", Name = "ft".Translate() });
                    units.Add(new DistanceUnitInfo() { Code = "DUSF", Name = "usft".Translate() });
                }
                return units;
            }
        }

        public static double DistanceUnitToMeters(double input, string code)
        {
            // Example: 10 DIF is 10 × 0.3048 = 3.048 m, and 1000 DUSF is 304.8006096 m; any other
            // code throws NotImplementedException.
            switch (code)
            {
                case "M":
                    return input; // meters
                case "DIF":
                    return input * 0.3048; // Intl ft --> meters
                case "DUSF":
                    return input * 0.3048006096; // US ft --> meters
                default:
                    throw new NotImplementedException();
            }
        }

        public static double MetersToDistanceUnit(double input, string code)
        {
            // Inverse of DistanceUnitToMeters; for example, 3.048 m with "DIF" gives 3.048 /
            // 0.3048 = 10.
            switch (code)
            {
                case "M":
                    return input; // meters
                case "DIF":
                    return input / 0.3048; // meters --> Intl ft
                case "DUSF":
                    return input / 0.3048006096; // meters --> US ft
                default:
                    throw new NotImplementedException();
            }
        }

        public void SetDistanceUnit(string value)
        {
            var distanceUnitCode = value;
            // "FD" is accepted as the code for DIF.
            if (distanceUnitCode == "FD")
            {
                distanceUnitCode = "DIF";
            }

            // A code that is unknown or not currently available, such as "DUSF" under ja-JP, falls
            // back to meters at index 0.
            DistanceUnit = AvailableDistanceUnits.SingleOrDefault(x => x.Code == distanceUnitCode) ?? AvailableDistanceUnits[0];
        }

        public DistanceUnitInfo DistanceUnit
        {
            get => distanceUnit;
            set
            {
                // The static Equals handles null on either side before DistanceUnitInfo.Equals is
                // used.
                if (Equals(value, distanceUnit)) return;
                distanceUnit = value;
                SaveSettings();
                OnPropertyChanged();
            }
        }

        private int onDemandClaimDuration;
        public int OnDemandClaimDuration
        {
            get => onDemandClaimDuration;
            set
            {
                if (value == onDemandClaimDuration) return;
                onDemandClaimDuration = value;
                SaveSettings();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set by the subclass when a stored target frame string is found; it is consumed and
        /// cleared by ValidateCorrectionSourceTargetReferenceFrame.
        /// </summary>
        public string OldTargetReferenceFrameString { get; protected set; }

        protected void ValidateCorrectionSourceTargetReferenceFrame()
        {
            // Null, empty or whitespace means there is nothing to migrate.
            if (string.IsNullOrWhiteSpace(OldTargetReferenceFrameString))
            {
                return;
            }

            ReferenceFrameHelper.ReferenceFrameExt referenceFrame = ReferenceFrameHelper.JSONStringToReferenceFrame(OldTargetReferenceFrameString);
            switch (referenceFrame)
            {
                // AutoSelection and ordinary frames get a reference epoch, while Off gets the
                // current epoch.
                case ReferenceFrameHelper.ReferenceFrameExt.AutoSelection:
                    CorrectionSettings.GNSSTargetReferenceFrame = referenceFrame;
                    CorrectionSettings.GNSSTargetReferenceFrameEpoch = Epoch.BuildReference();
                    break;

                case ReferenceFrameHelper.ReferenceFrameExt.Off:
                    CorrectionSettings.GNSSTargetReferenceFrame = referenceFrame;
                    CorrectionSettings.GNSSTargetReferenceFrameEpoch = Epoch.BuildCurrent();
                    break;

                case ReferenceFrameHelper.ReferenceFrameExt.ITRF2014_current:
                    // ITRF2014_current is stored as ITRF2014 with the current epoch, the same
                    // encoding InternetCorrectionDefn uses when it saves.
                    CorrectionSettings.GNSSTargetReferenceFrame = ReferenceFrameHelper.ReferenceFrameExt.ITRF2014;
                    CorrectionSettings.GNSSTargetReferenceFrameEpoch = Epoch.BuildCurrent();
                    break;

                default:
                    CorrectionSettings.GNSSTargetReferenceFrame = referenceFrame;
                    CorrectionSettings.GNSSTargetReferenceFrameEpoch = Epoch.BuildReference();
                    break;
            }

            // Clearing the string makes the migration run once; a later call returns at the
            // whitespace check.
            OldTargetReferenceFrameString = string.Empty;
        }

        /// <summary>
        /// Assigned in the constructor, so it is non-null for the life of the object unless a
        /// subclass replaces it.
        /// </summary>
        public CorrectionSettings CorrectionSettings { get; protected set; }

        // used to determine weather to display the 1st time user EULA.
        public bool ShowFirstTimeEula
        {
            get { return showFirstTimeEula; }
            set
            {
                if (value == showFirstTimeEula)
                {
                    return;
                }

                showFirstTimeEula = value;
                SaveSettings();
                OnPropertyChanged();
            }
        }
        private bool isSharingLocation;
        public bool IsSharingLocation
        {
            get => isSharingLocation;
            set
            {
                if (value == isSharingLocation) return;
                isSharingLocation = value;
                SaveSettings();
                OnPropertyChanged();
            }
        }

        // true = ignores HW spec for ST800 demo, etc
        private bool ignoreHardwareSpec;
        public bool IgnoreHardwareSpec
        {
            get { return ignoreHardwareSpec; }
            set {
                if (value == ignoreHardwareSpec){
                    return;
                }

                ignoreHardwareSpec = value;
                SaveSettings();
                OnPropertyChanged();
            }
        }

        // DEV environment support
        // =========================
   
       public IEnumerable<string> AvailableServerTypes => new List<string> {
            "Production", // PROD
            "PreProduction", // STAGING
            "Staging", //develop
            "Development" //develop
        };

        private string usedServerType;

        public string UsedServerType
        {
            get => usedServerType;
            set
            {
                if (value == usedServerType) return;
                usedServerType = value;
                SaveSettings();
                OnPropertyChanged();
            }
        }
        
        private bool t04Logging;
        
        /// <summary>
        /// This switch and the ones that follow, except AtlLogging, only raise PropertyChanged, so
        /// they are not persisted by their setters.
        /// </summary>
        public bool T04Logging
        {
            get => t04Logging;
            set
            {
                if (value == t04Logging) return;
                t04Logging = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// The first entry, "1 Hz", is the default picked in the constructor.
        /// </summary>
        public IEnumerable<string> SupportedT04LoggingInterval =>  new List<string> { "1 Hz", "5 Hz", "10 Hz" };
        
        private string t04LoggingInterval;
        
        public string T04LoggingInterval
        {
            get => t04LoggingInterval;
            set
            {
                if (value == t04LoggingInterval) return;
                t04LoggingInterval = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same choices as the T04 list; the first entry is the default in the constructor.
        /// </summary>
        public IEnumerable<string> SupportedAtlLoggingInterval => new List<string> { "1 Hz", "5 Hz", "10 Hz" };

        private string atlLoggingInterval;
        
        public string AtlLoggingInterval
        {
            get => atlLoggingInterval;
            set
            {
                if (value == atlLoggingInterval) return;
                atlLoggingInterval = value;
                OnPropertyChanged();
            }
        }

        private bool p32Logging;
        
        public bool P32Logging
        {
            get => p32Logging;
            set
            {
                if (value == p32Logging) return;
                p32Logging = value;
                OnPropertyChanged();
            }
        }

        private bool rawLogging;


        /// <summary>
        /// Supposed to log the raw log from the OEM device, 
        /// for now, it is implemented as GRLogging in RS and legacy device.
        /// </summary>
        public bool RawLogging
        {
            get => rawLogging;
            set
            {
                if (value == rawLogging) return;
                rawLogging = value;
                OnPropertyChanged();
            }
        }

        private bool rtkrtxLogging;
       
        public bool RtkrtxLogging
        {
            get => rtkrtxLogging;
            set
            {
                if (value == rtkrtxLogging) return;
                rtkrtxLogging = value;
                OnPropertyChanged();
            }
        }

        private bool catalystLogging;
       
        public bool CatalystLogging
        {
            get => catalystLogging;
            set
            {
                if (value == catalystLogging) return;
                catalystLogging = value;
                OnPropertyChanged();
            }
        }

        private bool tpsdkLogging;
        
        public bool TpsdkLogging
        {
            get => tpsdkLogging;
            set
            {
                if (value == tpsdkLogging) return;
                tpsdkLogging = value;
                OnPropertyChanged();
            }
        }

        private bool antennaFirmwareUpdate;
        
        public bool AntennaFirmwareUpdate
        {
            get => antennaFirmwareUpdate;
            set
            {
                if (value == antennaFirmwareUpdate) return;
                antennaFirmwareUpdate = value;
                OnPropertyChanged();
            }
        }

        // Licensing settings
        // =========================
        private bool logLicenseInfo;
      
        public bool LogLicenseInfo
        {
            get => logLicenseInfo;
            set
            {
                if (value == logLicenseInfo) return;
                logLicenseInfo = value;
                SaveSettings();
                OnPropertyChanged();
            }
        }
        
        private bool resetReceiverAfterDisconnect;
        
        public bool ResetReceiverAfterDisconnect
        {
            get => resetReceiverAfterDisconnect;
            set
            {
                if (value == resetReceiverAfterDisconnect) return;
                resetReceiverAfterDisconnect = value;
                SaveSettings();
                OnPropertyChanged();
            }
        }

        private long licenseExpiryWarningLastDisplayed;

        /// <summary>
        /// Not saved by its setter, only notified.
        /// </summary>
        public long LicenseExpiryWarningLastDisplayed
        {
            get =>  licenseExpiryWarningLastDisplayed;
            set
            {
                if (value == licenseExpiryWarningLastDisplayed) return;
                licenseExpiryWarningLastDisplayed = value;
                OnPropertyChanged();
            }
        }

        private InstrumentType currentInstrumentType;

        public InstrumentType CurrentInstrumentType
        {
            get => currentInstrumentType;
            set
            {
                if (value == currentInstrumentType) return;
                currentInstrumentType = value;
                SaveSettings();
                OnPropertyChanged();
                // InstrumentUsesCatalystLicense depends on this value, so it gets its own
                // notification.
                OnPropertyChanged(nameof(InstrumentUsesCatalystLicense));
                // CorrectionSettings is updated last, after the save and both notifications.
                CorrectionSettings.UpdateCorrectionType(currentInstrumentType);
            }
        }

        // IO-5539: CatalystLicense only applies to C2/H-Android based RS Instrument products
        public bool InstrumentUsesCatalystLicense => CurrentInstrumentType == InstrumentType.CatalystDA1 ||
                                                   (CurrentInstrumentType == InstrumentType.RSeries &&
                                                    DependencyService.Get<ApplicationModel>().GnssHelper
                                                        .IsCatalystReceiver);

        // io2221 - bluetooth show working device only , instead of non working ones for stored instrument type

        private string knownBluetoothDeviceName;

        public string KnownBluetoothDeviceName
        {
            get => knownBluetoothDeviceName;
            set
            {
                if (value == knownBluetoothDeviceName)
                {
                    return;
                }

                knownBluetoothDeviceName = value;
                SaveSettings();
                OnPropertyChanged();
            }
        }

        private string bluetoothAddress;

        public string BluetoothAddress
        {
            get => bluetoothAddress;
            set
            {
                if (value == bluetoothAddress)
                {
                    return;
                }

                bluetoothAddress = value;
                SaveSettings();
                OnPropertyChanged();
            }
        }
        
        private string activePaygClaim;
        
        public string ActivePaygClaim
        {
            get => activePaygClaim;
            set
            {
                if (value == activePaygClaim)
                {
                    return;
                }

                activePaygClaim = value;
                SaveSettings();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds default(DateTime) until a check time is assigned.
        /// </summary>
        private DateTime lastDa2FirmwareCheckTime;

        /// <summary>
        /// Time of the last firmware version check
        /// </summary>
        public DateTime LastDA2FirmwareCheckTime
        {
            get => lastDa2FirmwareCheckTime;
            set
            {
                if (value == lastDa2FirmwareCheckTime) return;
                lastDa2FirmwareCheckTime = value;
                SaveSettings();
                OnPropertyChanged();
            }
        }

        private bool atlLogging;

        public bool AtlLogging
        {
            get => atlLogging;
            set
            {
                if (value == atlLogging) return;
                atlLogging = value;
                // Unlike the other logging switches, this one is persisted on change.
                SaveSettings();
                OnPropertyChanged();
            }
        }
    }

    internal static class Hardware
    {
        public static long uptimeMillis()
        {
            // Android's SystemClock.UptimeMillis: milliseconds since boot, not counting time in
            // deep sleep.
            return global::Android.OS.SystemClock.UptimeMillis();
        }
    }
}
