/*
 * Builds a list of receiver ports at construction, from an NmeaManager that wraps the
 * application's GNSS helper, and sets a support flag and, when unsupported, an explanatory
 * message. The port index and ten message toggles are plain notifying properties over private
 * fields that start at zero and false. Only the apply command acts on them: it turns the fields
 * into an NmeaSettings object and passes it, with the port picked from DevicePorts, to
 * NmeaManager.Apply. DevicePorts is assigned only in the constructor, so the port list stays fixed
 * for the life of the view model.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TMM.Model;
using TMM.Model.Data;
using Xamarin.Forms;

namespace TMM.Pages.ViewModels
{
    /// <summary>
    /// View model for choosing which position messages go out on which receiver port; toggles are
    /// held locally and sent only when the apply command runs.
    /// </summary>
    public class NmeaSettingsViewModel : BaseViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// The picker text comes from the enum's ToString, so it shows the enum member name rather
        /// than a translated label.
        /// </summary>
        public class DevicePort
        {
            /// <summary>
            /// Wraps the port enum so the picker can show its name.
            /// </summary>
            public Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.NmeaDevicePort NmeaDevicePort;
            /// <summary>
            /// The value is stored as given; it is read back at apply time through DevicePorts.
            /// </summary>
            public DevicePort(Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.NmeaDevicePort nmeaDevicePort)
            {
                NmeaDevicePort = nmeaDevicePort;
            }

            public string Name => NmeaDevicePort.ToString();
        }

        /// <summary>
        /// Created once here from the GnssHelper read at construction; both the port list and the
        /// apply call go through this same instance.
        /// </summary>
        private NmeaManager nmeaManager;
        private bool deviceSupportsNmeaOutput;
        private string deviceNotSupportedMessage;
        /// <summary>
        /// Starts at 0, so applying without touching the picker uses the first entry of
        /// DevicePorts.
        /// </summary>
        private int selectedNmeaDevicePortIndex;
        /// <summary>
        /// All ten toggles start false and are never loaded from the receiver, so applying straight
        /// away turns every message off on the chosen port.
        /// </summary>
        private bool useGGA;
        private bool useGGK;
        private bool useGLL;
        private bool useGNS;
        private bool useGSA;
        private bool useGST;
        private bool useGSV;
        private bool useRMC;
        private bool useVTG;
        private bool useZDA;

        public NmeaSettingsViewModel()
        {
            nmeaManager = new NmeaManager(DependencyService.Get<ApplicationModel>().GnssHelper);

            // An empty port list means no position message output, either because nothing is
            // connected or the instrument lacks it.
            DevicePorts = nmeaManager.SupportedNmeaDevicePorts().Select(Item => new DevicePort(Item)).ToList();
            // The DevicePorts setter raises no change notification of its own, so it is raised by
            // hand here.
            OnPropertyChanged("DevicePorts");

            // When the list is empty, the field already holds its default false, so the setter
            // returns early and raises nothing; the check just below reads that field.
            DeviceSupportsNmeaOutput = DevicePorts.Any();
            // Which message is shown depends on whether a receiver is connected at all.
            if(!deviceSupportsNmeaOutput)
            {
                // Only reached when no port is offered; Connected then separates an absent
                // receiver from a connected instrument without this output.
                if(!nmeaManager.Connected())
                {
                    DeviceNotSupportedMessage = StringExtensions.Translate("ConfigureNMEAOutputConnectFirstMessage");
                }
                else
                {
                    // The instrument type is inserted with ToString, so the message shows the enum
                    // member name of the current instrument.
                    DeviceNotSupportedMessage = string.Format(StringExtensions.Translate("DeviceDoesNotSupportNMEAOutputMessage"), DependencyService.Get<Settings>().CurrentInstrumentType.ToString());
                }
            }
        }
           
        public bool DeviceSupportsNmeaOutput
        {
            get => deviceSupportsNmeaOutput;
            set
            {
                // Same-value writes return early, so re-entrant binding updates raise no extra
                // notifications.
                if (value == deviceSupportsNmeaOutput)
                    return;
                deviceSupportsNmeaOutput = value;
                OnPropertyChanged("DeviceSupportsNmeaOutput");
            }
        }
        
        // Get the message to display if the connected instrument doesn't support NMEA messages
        public string DeviceNotSupportedMessage
        {
            get => deviceNotSupportedMessage;
            set
            {
                if (value == deviceNotSupportedMessage)
                    return;
                deviceNotSupportedMessage = value;
                OnPropertyChanged("DeviceNotSupportedMessage");
            }
        }

        // Populate the Ports dropdown menu with the supported ports
        public List<DevicePort> DevicePorts { get; private set; }

        // Handle selection of port from the dropdown menu
        public int SelectedNmeaDevicePortIndex
        {
            get => selectedNmeaDevicePortIndex;
            set
            {
                // Changing the selection sends nothing to the receiver; the index is read only
                // when the apply command runs.
                if (selectedNmeaDevicePortIndex == value)
                    return;
                selectedNmeaDevicePortIndex = value;
                OnPropertyChanged(nameof(SelectedNmeaDevicePortIndex));
            }
        }

        // Bind model to the toggle switches.
        public bool UseGGA
        {
            get => useGGA;
            set
            {
                // Each toggle setter only updates its field and notifies; the receiver is
                // untouched until the apply command.
                if (value == useGGA)
                    return;
                useGGA = value;
                OnPropertyChanged(nameof(UseGGA));
            }
        }

        public bool UseGGK
        {
            get => useGGK;
            set
            {
                if (value == useGGK)
                    return;
                useGGK = value;
                OnPropertyChanged(nameof(UseGGK));
            }
        }

        public bool UseGLL
        {
            get => useGLL;
            set
            {
                if (value == useGLL)
                    return;
                useGLL = value;
                OnPropertyChanged(nameof(UseGLL));
            }            
        }

        public bool UseGNS
        {
            get => useGNS;
            set
            {
                if (value == useGNS)
                    return;
                useGNS = value;
                OnPropertyChanged(nameof(UseGNS));
            }
        }

        public bool UseGSA
        {
            get => useGSA;
            set
            {
                if (value == useGSA)
                    return;
                useGSA = value;
                OnPropertyChanged(nameof(UseGSA));
            }
        }

        public bool UseGST
        {
            get => useGST;
            set
            {
                if (value == useGST)
                    return;
                useGST = value;
                OnPropertyChanged(nameof(UseGST));
            }
        }

        public bool UseGSV
        {
            get => useGSV;
            set
            {
                if (value == useGSV)
                    return;
                useGSV = value;
                OnPropertyChanged(nameof(UseGSV));
            }
        }

        public bool UseRMC
        {
            get => useRMC;
            set
            {
                if (value == useRMC)
                    return;
                useRMC = value;
                OnPropertyChanged(nameof(UseRMC));
            }
        }

        public bool UseVTG
        {
            get => useVTG;
            set
            {
                if (value == useVTG)
                    return;
                useVTG = value;
                OnPropertyChanged(nameof(UseVTG));
            }
        }

        public bool UseZDA
        {
            get => useZDA;
            set
            {
                if (value == useZDA)
                    return;
                useZDA = value;
                OnPropertyChanged(nameof(UseZDA));
            }
        }

        /// <summary>
        /// A new RelayCommand is built on every read, but each one wraps the same method, so
        /// repeated reads behave the same.
        /// </summary>
        public RelayCommand NmeaSettingsCommand => new RelayCommand(ApplyNmeaSettings);

        /// <summary>
        /// Each enabled message is sent at one per second and each disabled one is turned off, so
        /// applying always sets all ten messages on the chosen port.
        /// </summary>
        private void ApplyNmeaSettings(object obj)
        {
            // The method reads the backing fields rather than the properties; these always match
            // because each getter returns its field. For example, with only GGA and RMC switched
            // on, GGAOutputRate and RMCOutputRate become OneHz and the other eight become Off.
            var nmeaSettings = new TMM.Model.Data.NmeaSettings
            {
                GGAOutputRate = useGGA ? Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.OneHz : Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.Off,
                GGKOutputRate = useGGK ? Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.OneHz : Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.Off,
                GLLOutputRate = useGLL ? Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.OneHz : Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.Off,
                GNSOutputRate = useGNS ? Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.OneHz : Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.Off,
                GSAOutputRate = useGSA ? Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.OneHz : Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.Off,
                GSTOutputRate = useGST ? Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.OneHz : Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.Off,
                GSVOutputRate = useGSV ? Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.OneHz : Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.Off,
                RMCOutputRate = useRMC ? Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.OneHz : Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.Off,
                VTGOutputRate = useVTG ? Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.OneHz : Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.Off,
                ZDAOutputRate = useZDA ? Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.OneHz : Brimeto.Ssi.Interfaces.Gnss.NMEAOutput.OutputRate.Off
            };

            // The index is used directly; it must point into DevicePorts, so this needs at least
            // one supported port.
            nmeaManager.Apply(DevicePorts[selectedNmeaDevicePortIndex].NmeaDevicePort, nmeaSettings);
        }
    }
}
