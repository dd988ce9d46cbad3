using Android.App;
using Android.Hardware.Usb;
using Android.OS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TMM.FirmwareUpdate.activity
{
    /// <summary>
    /// Updates the Catalyst DA1 antenna over USB OTG on a worker thread: DFU detach of the antenna,
    /// the installer downloaded into the boot loader, then the image programmed through the
    /// installer. Each step and the outcome go to AppModel.FirmwareUpdate, which
    /// FirmwareUpgradeView shows.
    /// </summary>
    [Activity(Label = "FirmwareUpdateActivity", Theme = "@style/MainTheme")]
    public class FirmwareUpdateActivity : FormsAppCompatActivity
    {
        private static String LOG_TAG = typeof(FirmwareUpdateActivity).Name;

        /// <summary>
        /// The installer the boot loader runs; it answers the LPCScrypt commands of
        /// LpcScryptDownload.
        /// </summary>
        private static readonly string INSTALLER_ASSET_PREFIX = "LPCScrypt_";

        /// <summary>
        /// Flash offsets the image is programmed at: one copy at the start of the flash.
        /// </summary>
        private static readonly long[] IMAGE_ADDRESSES = { 0 };

        private static FirmwareUpdateActivity current;
        private ApplicationInstance instance;

        protected override void OnCreate(Bundle bundle)
        {
            ToolbarResource = Resource.Layout.toolbar;
            base.OnCreate(bundle);

            BaseTasks.SetupLaunchingActivity(this, bundle);

            instance = new ApplicationInstance(AppMode.FirmwareUpgrade);
            BaseTasks.SetupApplicationInstance(this, bundle, instance);

            LOG.I("FirmwareUpdateActivity : Intent");

            current = this;
            // The model made a fresh state for this run when its firmware update command ran.
            FirmwareUpdateState state = instance.AppModel.FirmwareUpdate;
            LoadApplication(new App(instance));

            string imageFilePath = Intent.GetStringExtra("ImageFilePath");
            Task.Run(() => RunUpdate(state, imageFilePath));
        }

        /// <summary>
        /// Ends the update screen once the person has seen the outcome.
        /// </summary>
        public static void UpdateEnded()
        {
            current?.Finish();
        }

        private void RunUpdate(FirmwareUpdateState state, string imageFilePath)
        {
            LpcScryptDownload download = null;
            try
            {
                byte[] installer = ReadAsset(DependencyService.Get<IOsSpecific>().FindAssetFile(INSTALLER_ASSET_PREFIX));
                byte[] image = ReadAsset(imageFilePath);
                UsbManager usbManager = (UsbManager)GetSystemService(UsbService);

                state.DetectingAntennaInProgress = true;
                // The antenna in device mode, as OSSpecific_Android.CheckAndConnectDA1 finds it.
                UsbDevice antenna = usbManager.DeviceList.Values.FirstOrDefault(d => d.VendorId == 0x99E && d.ProductId == 0x0602);
                if (antenna == null)
                {
                    throw new LpcScryptException(LOG_TAG + "No antenna found");
                }
                state.DetectingAntennaInProgress = false;
                state.DetectingAntennaDone = true;

                state.SwitchBootloaderInProgress = true;
                UsbDevice bootLoader = NextDevice(usbManager, antenna, () => new DfuDetach(this).Run(antenna));
                state.SwitchBootloaderInProgress = false;
                state.SwitchBootloaderDone = true;

                state.LoadingInstallerInProgress = true;
                LpcScryptBoot boot = new LpcScryptBoot(this);
                boot.Connect(bootLoader);
                UsbDevice installerDevice = NextDevice(usbManager, bootLoader, () => boot.DownloadFirmware(installer));
                state.LoadingInstallerInProgress = false;
                state.LoadingInstallerDone = true;

                state.UpgradingFirmwareProgress = true;
                download = new LpcScryptDownload(this);
                download.Connect(installerDevice);
                download.Program(image, IMAGE_ADDRESSES);
                download.VerifyImage(image, IMAGE_ADDRESSES);
                // Restarts the antenna into the new firmware.
                download.ExecuteResetCoreCommand();
                state.UpgradingFirmwareProgress = false;
                state.UpgradingFirmwareDone = true;

                Log.I(LOG_TAG, "Firmware update succeeded");
                state.SuccessVisible = true;
            }
            catch (Exception e)
            {
                LOG.E(LOG_TAG + ": Firmware update failed", e);
                state.DetectingAntennaInProgress = state.SwitchBootloaderInProgress = state.LoadingInstallerInProgress = state.UpgradingFirmwareProgress = false;
                state.FailedVisible = true;
                DependencyService.Get<IMessage>().LongAlert("firmwareUpdateFailed".Translate());
            }
            finally
            {
                download?.CloseSession();
            }
        }

        private byte[] ReadAsset(string fileName)
        {
            using (Stream input = Assets.Open(fileName))
            using (MemoryStream output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary>
        /// Runs a step that makes the device leave the bus, then waits up to 10 s for the device
        /// that comes up in its place: one that was not on the bus before the step, or the same
        /// name again.
        /// </summary>
        private static UsbDevice NextDevice(UsbManager usbManager, UsbDevice leaving, Action step)
        {
            HashSet<string> others = new HashSet<string>(usbManager.DeviceList.Keys);
            others.Remove(leaving.DeviceName);
            step();
            for (int i = 0; i < 100; i++)
            {
                UsbDevice device = usbManager.DeviceList.Values.FirstOrDefault(d => !others.Contains(d.DeviceName));
                if (device != null)
                {
                    Log.D(LOG_TAG, "Found " + device.DeviceName);
                    return device;
                }
                Thread.Sleep(100);
            }
            throw new LpcScryptException(LOG_TAG + "No device came up after " + leaving.DeviceName);
        }

        protected override void OnResume()
        {
            OSSpecific_Android.Activity = this;
            OSSpecific_Android.OnActvityResume();
            base.OnResume();
        }

        protected override void OnPause()
        {
            OSSpecific_Android.OnActvityPause();
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            OSSpecific_Android.OnActvityDestroy();
            if (current == this)
            {
                current = null;
            }
            instance.Dispose();
            base.OnDestroy();
        }
    }
}
