/*
 * Drives the position source settings screen, which covers choosing the instrument type and
 * Bluetooth device and showing hardware, service and firmware status. The constructor reconciles
 * the stored instrument type with the cache and loads the Bluetooth name and address. It
 * subscribes to the static antenna event, the app model and the install helper, and fills the
 * summaries before setting initialized. Each user edit on the selection tab goes through
 * SavePositionSourceSettings, which writes the type, address and name back to Settings, asks the
 * app model to update the instrument info and re-announces the dependent flags. The hardware tab
 * rebuilds its summary texts from CatalystDA1HardwareHelper and InstallHelper whenever their
 * events fire, and forwards several values straight from the app model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Auth;
using Xamarin.Forms;
using TMM.Infrastructure;
using TMM.Model;
using TMM.Model.Data;
using TMM.Model.BusinessLogic;
using Settings = TMM.Settings;
using TMM.Pages.Views;
using OBVIBEX;

namespace TMM.Pages.ViewModels
{
    public class PositionSourceViewModel : BaseViewModel
    {
        private readonly AvailableInstrumentTypesCache availableInstrumentTypesCache;
        private InstrumentType currentInstrumentType ;
        private readonly InstallHelper installHelper;
        private bool initialized;
        private ApplicationModel appModel;

        private string knownBluetoothDeviceName ;
        private string bluetoothAddress ;
        private string bluetoothDeviceFirmware ;
        private string deviceSummary ;
        private string deviceCompatibilityCaveat ;
        private string softwareStatusSummary ;

        public PositionSourceViewModel()
        {
            var settings = DependencyService.Get<Settings>();
            availableInstrumentTypesCache = settings.AvailableInstrumentTypesCache;
            // The type is corrected only when the cache has entries; with an empty cache the
            // stored type is kept, even though it has no index in the list.
            if (availableInstrumentTypesCache.AvailableInstrumentTypes.Any() && !availableInstrumentTypesCache.AvailableInstrumentTypes.Contains(settings.CurrentInstrumentType))
            {
                // Settings contain a current instrument type that is not in the cache
                // This might happen if the cache was deleted or when the app is installed the first time
                // We set the current instrument to the first device of the cache
                settings.CurrentInstrumentType = availableInstrumentTypesCache.AvailableInstrumentTypes.First();
            }
            currentInstrumentType = settings.CurrentInstrumentType;

            KnownBluetoothDeviceName = settings.KnownBluetoothDeviceName;
            BluetoothAddress = settings.BluetoothAddress;

            // The handler rebuilds the device summary and battery caveat whenever the connected
            // antenna changes; the direct call fills them right away.
            CatalystDA1HardwareHelper.ConnectedAntennaChanged += CatalystHardwareHelperOnConnectedAntennaChanged;
            UpdateCatalystInformation();

            appModel = DependencyService.Get<ApplicationModel>();
            appModel.PropertyChanged += AppModelOnPropertyChanged;
            installHelper = appModel.InstallHelper;
            installHelper.PropertyChanged += InstallHelperOnPropertyChanged;
            UpdateCatalystServiceStatusSummary();

            // initialized is set before CurrentInstrumentIndex is announced, so the picker reads
            // the index only after construction, and its setter ignores any write made before this
            // point.
            initialized = true;
            OnPropertyChanged(nameof(CurrentInstrumentIndex));
            // Assigned to the field directly, so no change notification is raised here.
            bluetoothDeviceFirmware = appModel.BluetoothDeviceFirmware;
        }

        private void AppModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof of this class's forwarding property gives the same text as the app model's
            // property name, so this matches the app model's own event. A change of connection
            // title also refreshes the R-series flag, the firmware version and the available
            // firmware.
            if (e.PropertyName.Equals(nameof(ApplicationModel.ConnectWithTitle)) || e.PropertyName.Equals(nameof(IsDA2FirmwareUpdateNotificationVisible)))
            {
                OnPropertyChanged(nameof(InstrumentIsRSeries));
                BluetoothDeviceFirmware = appModel.BluetoothDeviceFirmware;
                OnPropertyChanged(nameof(IsDA2FirmwareUpdateNotificationVisible));
                OnPropertyChanged(nameof(AvailableFirmware));
            }

            if (e.PropertyName.Equals(nameof(IsDA1FirmwareUpdateNotificationVisible)))
            {
                OnPropertyChanged(nameof(IsDA1FirmwareUpdateNotificationVisible));
            }

        }
        #region InstrumentSelectionTab

        public bool HasMultipleInstrumentTypes => availableInstrumentTypesCache.HasMultipleInstrumentTypes;
        public IEnumerable<InstrumentType> AvailableInstrumentTypes => availableInstrumentTypesCache.AvailableInstrumentTypes;

        public int CurrentInstrumentIndex
        {
            // The index is looked up in the cache for the type held in this view model, not
            // re-read from Settings.
            get => availableInstrumentTypesCache.IndexOfInstrument(currentInstrumentType);
            set
            {
                if (!initialized) return;
                // An index the cache cannot map returns null and is ignored, so nothing is saved.
                var instrumentMaybe = availableInstrumentTypesCache.InstrumentOfIndex(value);
                if (instrumentMaybe != null)
                {
                    currentInstrumentType = instrumentMaybe.Value;
                    SavePositionSourceSettings();
                }
            }
        }

        /// <summary>
        /// Bluetooth fields depend only on the R-series type; unlike InstrumentIsRSeries, this does
        /// not require a connection.
        /// </summary>
        public bool ShowBluetoothConnectionParameters => currentInstrumentType == InstrumentType.RSeries;

        public string KnownBluetoothDeviceName
        {
            get => knownBluetoothDeviceName;
            set
            {
                if (value == knownBluetoothDeviceName) return;
                knownBluetoothDeviceName = value;
                OnPropertyChanged();
            }
        }

        public string BluetoothAddress
        {
            get => bluetoothAddress;
            set
            {
                if (value == bluetoothAddress) return;
                bluetoothAddress = value;
                OnPropertyChanged();
            }
        }

        public void BluetoothAddress_OnUnfocused()
        {
            // A blank address also clears the device name so the saved pair stays consistent. The
            // save runs on every unfocus, even when nothing changed.
            if (string.IsNullOrWhiteSpace(BluetoothAddress))
                KnownBluetoothDeviceName = string.Empty;
            SavePositionSourceSettings();
        }

        /// <summary>
        /// A new command object is created on each read.
        /// </summary>
        public RelayCommand ScanBluetoothCommand => new RelayCommand(OpenBluetoothPopup);

        private void OpenBluetoothPopup(object obj)
        {
            RgPluginsPopupManager.PushAsync(new BluetoothScanPopupView(this));
        }

        public void UserSelectedBluetoothDevice(string name, string address)
        {
            BluetoothAddress = address;
            KnownBluetoothDeviceName = name;
            SavePositionSourceSettings();
        }

        public string BluetoothDeviceFirmware
        {
            get => bluetoothDeviceFirmware;
            set
            {
                if (value == bluetoothDeviceFirmware) return;
                bluetoothDeviceFirmware = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Read from the firmware file on every get, so each announcement returns the file's
        /// current version.
        /// </summary>
        public string AvailableFirmware => DA2FirmwareHelper.ReadFileFWVersion();

        private void SavePositionSourceSettings()
        {
            var settings = DependencyService.Get<Settings>();
            settings.CurrentInstrumentType = currentInstrumentType;
            settings.BluetoothAddress = BluetoothAddress;
            settings.KnownBluetoothDeviceName = KnownBluetoothDeviceName;
            // Settings are written before UpdateInstrumentInfo so the app model sees the new
            // instrument type and device.
            appModel.UpdateInstrumentInfo();
            OnPropertyChanged(nameof(ShowBluetoothConnectionParameters));
            OnPropertyChanged(nameof(InstrumentIsRSeries));
            OnPropertyChanged(nameof(InstrumentIsDA1));
        }
        #endregion

        #region HardwareTab

        public bool InstrumentIsDA1 => currentInstrumentType == InstrumentType.CatalystDA1;
        /// <summary>
        /// True only for the R-series type while the GNSS helper reports a connection;
        /// AppModelOnPropertyChanged re-announces it when the connection title changes.
        /// </summary>
        public bool InstrumentIsRSeries => (currentInstrumentType == InstrumentType.RSeries) && appModel.GnssHelper.Connected();

        public string DeviceSummary
        {
            get => deviceSummary;
            set
            {
                if (value == deviceSummary)
                {
                    return;
                }

                deviceSummary = value;
                // A second notification follows under the lowercase field name, for bindings that
                // use that name.
                OnPropertyChanged(nameof(DeviceSummary));
                //Case DE1217 needs that we need to access binding elements from within C#
                OnPropertyChanged("deviceSummary");
            }
        }

        public string DeviceCompatibilityCaveat
        {
            get => deviceCompatibilityCaveat;
            set
            {
                if (value == deviceCompatibilityCaveat) return;
                deviceCompatibilityCaveat = value;
                OnPropertyChanged(nameof(DeviceCompatibilityCaveat));
                // Visibility is derived from the caveat text, so it is announced together with it.
                OnPropertyChanged(nameof(DeviceCompatibilityCaveatVisible));
            }
        }

        public bool DeviceCompatibilityCaveatVisible => !string.IsNullOrEmpty(DeviceCompatibilityCaveat);

        private void CatalystHardwareHelperOnConnectedAntennaChanged(object sender, EventArgs e)
        {
            UpdateCatalystInformation();
        }
        
        private void UpdateCatalystInformation()
        {
            var connectedDevice = CatalystDA1HardwareHelper.ConnectedAntenna();
            string supportLevel;
            // The initial empty string is always replaced by one of the three branches below.
            var connection = string.Empty;
            if (connectedDevice == null)
                connection = "notConnected".Translate();
            else if (connectedDevice.UnsupportedAntenna())
                connection = "unsupportedAntenna".Translate();
            else
                connection = "connected".Translate();
            var supportResult = CatalystDA1HardwareHelper.IsCatalystDA1Supported();
            // An unexpected result gives an empty support level, so the summary then starts with
            // ", " followed by the connection text.
            switch (supportResult)
            {
                case CatalystSupportResult.GOOD:
                    supportLevel = "hardware_good".Translate();
                    break;
                case CatalystSupportResult.MARGINAL:
                    supportLevel = "hardware_marginal".Translate();
                    break;
                case CatalystSupportResult.NOT_SUPPORTED:
                    supportLevel = "hardware_poor".Translate();
                    break;
                default:
                    supportLevel = string.Empty;
                    break;
            }
            // For example, GOOD with a supported antenna connected gives the translated
            // "hardware_good" text, a comma, and the translated "connected" text.
            DeviceSummary = supportLevel + ", " + connection;

            // For non supported devices we don't show this info 
            // This is a temporary solution, because with this caveat info the notifications in the bottom bar are not shown properly
            if (supportResult != CatalystSupportResult.NOT_SUPPORTED && !CatalystDA1HardwareHelper.HasOTGSupport())
                DeviceCompatibilityCaveat = "batteryNeeded".Translate();
            else
                DeviceCompatibilityCaveat = string.Empty;
        }

        public string CatalystServiceVersion => appModel.BBServiceVersion;

        public string SoftwareStatusSummary
        {
            get => softwareStatusSummary;
            set
            {
                if (softwareStatusSummary == value) return;
                softwareStatusSummary = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shown while the service is not okay or has updates available.
        /// </summary>
        public bool IsInstallCatalystServiceNotificationVisible => !installHelper.CatalystServiceIsOkay || installHelper.CatalystServiceUpdatesAvailable;

        public RelayCommand InstallSoftwareCommand => new RelayCommand(ExecuteInstallSoftwareCommand);

        private void ExecuteInstallSoftwareCommand(object obj)
        {
            installHelper.DoInstall(true);
        }

        private void InstallHelperOnPropertyChanged(object o, PropertyChangedEventArgs args)
        {
            // nameof yields only the member name, so both forms compare against the bare property
            // names that InstallHelper raises.
            if (args.PropertyName.Equals(nameof(installHelper.CatalystServiceIsOkay)) || args.PropertyName.Equals(nameof(InstallHelper.CatalystServiceUpdatesAvailable)))
            {
                OnPropertyChanged(nameof(CatalystServiceVersion));
                OnPropertyChanged(nameof(IsInstallCatalystServiceNotificationVisible));
                UpdateCatalystServiceStatusSummary();
            }
        }

        private void UpdateCatalystServiceStatusSummary()
        {
            // A service that is not okay takes precedence over available updates.
            if (!installHelper.CatalystServiceIsOkay)
                SoftwareStatusSummary = "serviceNeedsInstall".Translate();
            else if (installHelper.CatalystServiceUpdatesAvailable)
                SoftwareStatusSummary = "updatesAvailable".Translate();
            else
                SoftwareStatusSummary = "serviceUpToDate".Translate();
            // Announced here as well because the constructor calls this method directly, not only
            // through the install helper event.
            OnPropertyChanged(nameof(IsInstallCatalystServiceNotificationVisible));
        }

        public bool IsDA1FirmwareUpdateNotificationVisible => appModel.IsDA1FirmwareUpdateNotificationVisible;

        public bool IsDA2FirmwareUpdateNotificationVisible => appModel.IsDA2FirmwareUpdateNotificationVisible;

        public RelayCommand FirmwareUpdateCommand { get => new RelayCommand(ExecuteFirmwareUpdateCommand); }

        private DA2FirmwareUpdatePopupViewModel da2FirmwareUpdatePopupViewModel;

        private void ExecuteFirmwareUpdateCommand(object obj)
        {
            if (appModel.GnssHelper.SelectedInstrumentIsDA2())
            {
                // only open new popup on User demand. If it was already running, just display it again
                // without re-initialising it with firmware bin file from rgsw asset storage
                // => This ensures we update R1/R2 depending on connection properties at time user pressed upgrade button
                if (da2FirmwareUpdatePopupViewModel == null || !da2FirmwareUpdatePopupViewModel.IsTaskRunning)
                {
                    da2FirmwareUpdatePopupViewModel = new DA2FirmwareUpdatePopupViewModel();
                    da2FirmwareUpdatePopupViewModel.Initialize(appModel);
                }
                // The same view model instance is bound to each newly pushed popup view.
                RgPluginsPopupManager.PushAsync(new DA2FirmwareUpdatePopupView { BindingContext = da2FirmwareUpdatePopupViewModel });
            }
            else
                // This is the CatalystDA1 case
                // We cannot compile it here as CatalystDA1 depends on droid
                appModel.FirmwareUpdateCommand.Execute(null);
        }

        public RelayCommand ShowReleaseInfoCommand { get => new RelayCommand(ExecuteShowReleaseInfoCommand); }

        private async void ExecuteShowReleaseInfoCommand(object obj)
        {
            // The progress callback always returns true. The release info is read from the file
            // only after the download task has completed.
            await DA2FirmwareHelper.DownloadReleaseInfoFile(progress => {  return true; });
            var releaseInfoString = DA2FirmwareHelper.GetReleaseInfoFile();
            await RgPluginsPopupManager.PushAsync(new DisplayFirmwareReleaseInfoPopupView() { ContentSource = releaseInfoString });
        }

        #endregion
    }
}
