/*
 * Drives the Bluetooth device picker popup. Initialize stores the position source view model and
 * starts a scan; results land in a private list, and a filtered copy is published through
 * BluetoothDevices. Toggling IsShowingAllEntries refilters that list without rescanning. Choosing
 * a device passes its name and address to the position source view model, then swaps this popup
 * for the connect popup; cancelling only closes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;
using Xamarin.Forms;
using TMM.Infrastructure;
using TMM.Model.BusinessLogic;
using TMM.Pages.Views;
using OBVIBEX;

namespace TMM.Pages.ViewModels
{
    public class BluetoothScanPopupViewModel : BaseViewModel
    {
        /// <summary>
        /// Full unfiltered scan results, kept apart from BluetoothDevices so the filter can be
        /// reapplied at any time.
        /// </summary>
        private readonly List<BluetoothDeviceInfo> bluetoothDeviceInfos = new List<BluetoothDeviceInfo>();

        private PositionSourceViewModel positionSourceViewModel;

        private bool isScanningBT;
        private bool isShowingAllEntries;
        private bool hasBTEntries = false;

        public ObservableCollection<BluetoothDeviceInfo> BluetoothDevices { get; private set; } = new ObservableCollection<BluetoothDeviceInfo>();

        /// <summary>
        /// Must run before any selection, since the SelectedBluetoothDevice setter calls into the
        /// stored view model.
        /// </summary>
        public void Initialize(PositionSourceViewModel positionSourceViewModel)
        {
            this.positionSourceViewModel = positionSourceViewModel;
            ExecuteScanBluetoothCommand();
        }

        public bool IsScanningBT
        {
            get
            {
                return isScanningBT;
            }
            set
            {
                if (value == isScanningBT)
                {
                    return;
                }

                isScanningBT = value;
                OnPropertyChanged(nameof(IsScanningBT));
            }
        }

        public bool IsShowingAllEntries
        {
            get
            {
                return this.isShowingAllEntries;
            }

            set
            {
                if (value == this.isShowingAllEntries)
                {
                    return;
                }

                this.isShowingAllEntries = value;
                // The visible list is rebuilt before the flag change is announced.
                UpdateVisibleBluetoothDevices();
                OnPropertyChanged(nameof(IsShowingAllEntries));
            }
        }

        public bool HasBTEntries
        {
            get
            {
                return this.hasBTEntries;
            }

            set
            {
                if (this.hasBTEntries == value)
                {
                    return;
                }

                this.hasBTEntries = value;
                OnPropertyChanged(nameof(HasBTEntries));
            }
        }

        private BluetoothDeviceInfo selectedBluetoothDevice;

        public BluetoothDeviceInfo SelectedBluetoothDevice
        {
            get
            {
                return selectedBluetoothDevice;
            }
            set
            {
                // Setting the same value again, such as null when nothing is selected, clears
                // HasBTEntries and returns without raising a notification.
                if (object.Equals(selectedBluetoothDevice, value))
                {
                    HasBTEntries = false;
                    return;
                }
                selectedBluetoothDevice = value;
                if (selectedBluetoothDevice != null)
                {
                    positionSourceViewModel.UserSelectedBluetoothDevice(selectedBluetoothDevice.Name, selectedBluetoothDevice.Address);
                    HasBTEntries = false;
                    // Close(false) pops this popup and then pushes a new ConnectPopupView.
                    Close(false);
                }
                OnPropertyChanged(nameof(SelectedBluetoothDevice));
            }
        }

        private void ExecuteScanBluetoothCommand(object obj = null)
        {
            // IsScanningBT goes back to false only inside the callback, after all results are
            // copied.
            IsScanningBT = true;
            // Clearing here drops the previous scan, so results never accumulate across scans.
            this.bluetoothDeviceInfos.Clear();
            HasBTEntries = false;
            DependencyService.Get<IOsSpecific>().CheckBluetoothIsEnabledAndRun(async () =>
            {
                var results = await BluetoothScanner.Scan();

                foreach (var btDevice in results)
                {
                    this.bluetoothDeviceInfos.Add(btDevice);
                }
                this.IsScanningBT = false;
                UpdateVisibleBluetoothDevices();
            });
        }

        private void UpdateVisibleBluetoothDevices()
        {
            this.BluetoothDevices.Clear();
            foreach (var bluetoothDeviceInfo in this.bluetoothDeviceInfos)
            {
                // Regex.IsMatch is not anchored, so a pattern can match anywhere in the name:
                // "SP_12", "SP7x" and "MySP1" all pass the first pattern. Devices with a null or
                // empty name appear only when all entries are shown.
                if (IsShowingAllEntries ||
                    (!string.IsNullOrEmpty(bluetoothDeviceInfo.Name) &&
                     (Regex.IsMatch(bluetoothDeviceInfo.Name, "SP_?[0-9]{1,3}.*") ||
                      Regex.IsMatch(bluetoothDeviceInfo.Name, ".*R45.*") ||
                      Regex.IsMatch(bluetoothDeviceInfo.Name, ".*Brimeto.*") ||
                      Regex.IsMatch(bluetoothDeviceInfo.Name, ".*GNSS.*"))))
                {
                    this.BluetoothDevices.Add(bluetoothDeviceInfo);
                }
            }

            // Recomputed from the filtered list, so it is false whenever the filter hides every
            // device.
            this.HasBTEntries = this.BluetoothDevices.Count > 0;
            OnPropertyChanged(nameof(BluetoothDevices));
        }

        public RelayCommand CancelSelection
        {
            get
            {
                return new RelayCommand((x) =>
                {
                    Close(true);
                });
            }
        }


        /// <summary>
        /// The argument is unboxed to bool, so anything other than a boxed bool throws
        /// InvalidCastException.
        /// </summary>
        private void Close(Object cancelled)
        {
            RgPluginsPopupManager.PopAsync(true);
            if (!(bool)cancelled)
            {
                RgPluginsPopupManager.PushAsync(new ConnectPopupView(), true);
            }
        }
    }
}
