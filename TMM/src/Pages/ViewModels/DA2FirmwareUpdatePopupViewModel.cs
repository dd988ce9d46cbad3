/*
 * Drives a popup that updates the DA2 GNSS receiver firmware. It downloads the release info and
 * the firmware, sends the firmware to the receiver and follows its install, showing each phase
 * through bindable flags and percent strings. Initialize stores the ApplicationModel, pauses RTK
 * connects and position listening, and starts ExecuteFirmwareUpdate on a worker thread;
 * IsTaskRunning stays true until that method's finally block runs. The update method and the
 * cancel command share state: cancelDownload and uploadingFirmware tell the cancel command whether
 * to stop the download through the progress callback or to ask GnssHelper to abort the transfer.
 */
using System;
using System.Threading.Tasks;
using TMM.Infrastructure;
using TMM.Model.BusinessLogic;
using Xamarin.Forms;

namespace TMM.Pages.ViewModels
{
    class DA2FirmwareUpdatePopupViewModel : BaseViewModel
    {
        private ApplicationModel applicationModel;
        private double downloadProgress;
        private bool isDownloading = false;
        private bool showUpdatingIndicator;
        private string upgradeProgressPercent;
        private bool uploadingFirmware;
        private bool uploadDone;
        private bool upgradingFirmwareDone;
        private bool installingFirmware;
        private string installProgressPercent;
        private bool installDone;
        private bool successVisible;
        private bool failedVisible;
        /// <summary>
        /// Stores only the requested cancel state. The CancelVisible getter also returns false once
        /// FailedVisible or SuccessVisible is set.
        /// </summary>
        private bool cancelVisible;
        private bool showReleaseInfoButton;
        /// <summary>
        /// Set by the cancel command while downloading. The firmware download callback returns its
        /// negation, so true asks DA2FirmwareHelper to stop.
        /// </summary>
        private bool cancelDownload;


        public void Initialize(ApplicationModel applicationModel)
        {
            this.applicationModel = applicationModel;

            // Receiver connections and position updates are paused before the update starts, and
            // RTK stays off until the next sensor connect.
            applicationModel.GnssHelper.DisableRtkConnectUntilNextSensorConnect();
            applicationModel.GnssHelper.DisablePositionListening();
            
            IsTaskRunning = true;
            // ExecuteFirmwareUpdate is async void, so the task from Task.Run ends at its first
            // await. The real end is marked by IsTaskRunning, which is cleared in that method's
            // finally block.
            Task.Run(ExecuteFirmwareUpdate);

        }


        public bool IsTaskRunning { get; set; }

        public bool IsDownloading
        {
            get
            {
                return isDownloading;
            }
            set
            {
                isDownloading = value;
                OnPropertyChanged("IsDownloading");
            }
        }
        
        public double DownloadProgress
        {
            get
            {
                return downloadProgress;
            }
            set
            {
                // Truncates toward zero to three decimals, so 0.12345 becomes 0.123. Repeated
                // values after truncation raise no change.
                double d = (int)(value * 1000) / 1000.0;
                if (d == downloadProgress) return;
                downloadProgress = d;
                OnPropertyChanged("DownloadProgress");
            }
        }

        public bool ShowUpdatingIndicator
        {
            get
            {
                return showUpdatingIndicator;
            }
            set
            {
                if (value == showUpdatingIndicator) return;
                showUpdatingIndicator = value;
                OnPropertyChanged("ShowUpdatingIndicator");
            }
        }
        public bool UploadingFirmware
        {
            get
            {
                return uploadingFirmware;
            }
            set
            {
                if (value == uploadingFirmware) return;
                uploadingFirmware = value;
                OnPropertyChanged("UploadingFirmware");
            }
        }

        public string UpgradeProgressPercent
        {
            get
            {
                return upgradeProgressPercent;
            }
            set
            {
                if (value == upgradeProgressPercent) return;
                upgradeProgressPercent = value;
                OnPropertyChanged("UpgradeProgressPercent");
            }
        }


        public bool UploadDone
        {
            get
            {
                return uploadDone;
            }
            set
            {
                if (value == uploadDone) return;
                uploadDone = value;
                OnPropertyChanged("UploadDone");
            }
        }

        public bool UpgradingFirmwareDone
        {
            get
            {
                return upgradingFirmwareDone;
            }
            set
            {
                if (value == upgradingFirmwareDone) return;
                upgradingFirmwareDone = value;
                OnPropertyChanged("UpgradingFirmwareDone");
            }
        }

        public bool InstallingFirmware
        {
            get
            {
                return installingFirmware;
            }
            set
            {
                if (value == installingFirmware) return;
                installingFirmware = value;
                OnPropertyChanged("InstallingFirmware");
            }
        }

        public string InstallProgressPercent
        {
            get
            {
                return installProgressPercent;
            }
            set
            {
                if (value == installProgressPercent) return;
                installProgressPercent = value;
                OnPropertyChanged("InstallProgressPercent");
            }
        }

        public bool InstallDone
        {
            get
            {
                return installDone;
            }
            set
            {
                if (value == installDone) return;
                installDone = value;
                OnPropertyChanged("InstallDone");
            }
        }

        public bool SuccessVisible
        {
            get
            {
                return successVisible;
            }
            set
            {
                if (value == successVisible) return;
                successVisible = value;
                OnPropertyChanged("SuccessVisible");
            }
        }


        public bool FailedVisible
        {
            get
            {
                return failedVisible;
            }
            set
            {
                if (value == failedVisible) return;
                failedVisible = value;
                OnPropertyChanged("FailedVisible");
            }
        }

        public bool CancelVisible
        {
            get
            {
                // Failed or success states always hide cancel. The setter still compares against
                // the stored flag, not this result.
                return ! failedVisible && !successVisible && cancelVisible;
            }
            set
            {
                if (value == cancelVisible) return;
                cancelVisible = value;
                OnPropertyChanged("CancelVisible");
            }
        }
        

        public bool ShowReleaseInfoButton
        {
            get
            {
                return showReleaseInfoButton;
            }
            set
            {
                if (value == showReleaseInfoButton) return;
                showReleaseInfoButton = value;
                OnPropertyChanged("ShowReleaseInfoButton");
            }
        }
        

        private async void ExecuteFirmwareUpdate()
        {

            LOG.I("Begin DA2 Firmware update");

            DoBatteryOptimizationCheck();

            try
            {

                //
                // STEP 1 - Get firmware from internet
                //

                IsDownloading = true;
                // Reset the phase flags before the download. uploadingFirmware is written to the
                // field, so no change is raised for it.
                FailedVisible = false;
                SuccessVisible = false;
                CancelVisible = true;
                ShowUpdatingIndicator = false;
                uploadingFirmware = false;
                UploadDone = false;
                InstallDone = false;
                cancelDownload = false;

                // This callback pins progress to 0 and always continues. A false result ends in
                // the failed state before any firmware download.
                bool licenceOk = await DA2FirmwareHelper.DownloadReleaseInfoFile(progress =>
                {
                    DownloadProgress = 0;
                    return true;
                });
                if (!licenceOk)
                {
                    
                    IsDownloading = false;
                    FailedVisible = true;
                    CancelVisible = false;
                    return;
                }

                // Release notes can be opened only after their file has downloaded.
                ShowReleaseInfoButton = true;


                // Progress is mirrored to the bar, and the callback returns false once cancel is
                // confirmed. A cancel during the release-info download therefore takes effect only
                // here.
                bool success = await DA2FirmwareHelper.DownloadFirmware(progress =>
                {
                    DownloadProgress = progress;
                    return !cancelDownload;

                });

                IsDownloading = false;

                if (!success)
                {
                    FailedVisible = true;
                    CancelVisible = false;
                    return;
                }

                //
                // STEP 2 - SEND FIRMWARE TO GNSS RECEIVER
                //
                ShowUpdatingIndicator = true;


                
                UploadingFirmware = true;
                string firmwareFile = DA2FirmwareHelper.GetFirmwareFile();
                // Sentinel that differs from a first report such as 0, so the first value passes
                // the change check.
                int previousProgress = -13;

                // start location services
                if (!applicationModel.IsGnssRunning)
                    DependencyService.Get<IStayAliveHandle>().Start();

                LOG.D("DA2 Firmware transfer starting");
                // Progress scale used below: -1 is ignored, values under 100 mean upload, 100
                // means upload done, and values above 100 mean install.
                await applicationModel.GnssHelper.DoDA2FirmwareUpdate(firmwareFile, (progress) =>
                {
                    // During install, previousProgress holds the last mapped percentage, so raw
                    // values are compared against that.
                    if (progress != -1 && progress != previousProgress)
                    {
                        

                        if (!installingFirmware)
                        {
                            previousProgress = progress;

                            UpgradeProgressPercent = progress + "%";
                            LOG.D("DA2 fw transfer progress: " + progress);


                            // At 100, cancel and uploading turn off and UploadDone turns on.
                            CancelVisible = progress < 100;

                            UploadingFirmware = progress < 100;

                            // Reads UploadDone before it is updated, so this log appears on the
                            // first callback after 100 was reported.
                            if (UploadDone)
                                LOG.D("DA2 Firmware transfer Done");

                            UploadDone = !UploadingFirmware;

                            // The callback for 100 leaves this false. Only a later value above 100
                            // switches to the install branch.
                            InstallingFirmware = (UploadDone && progress > 100);

                            if (installingFirmware)
                                LOG.D("DA2 Firmware install starting");
                        }
                        else
                        {

                            // Maps raw 300 to 570 onto 0 to 100. For example, 435 gives
                            // 100*135/270 = 50.
                            int newPercentage = 100 * (progress - 300) / 270;
                            // Raw 570 and above map to 100 or more and are skipped, so the install
                            // text stops at 99% until the code after the await runs.
                            if (newPercentage != previousProgress && newPercentage < 100)
                            {
                                InstallProgressPercent = "" + newPercentage + "%";
                                LOG.D("DA2 fw install progress: " + newPercentage);
                                previousProgress = newPercentage;
                            }
                        }
                    }

                });

                // Runs once DoDA2FirmwareUpdate returns, forcing the final state whatever the last
                // callback reported.
                UpgradeProgressPercent = "100%";
                UploadingFirmware = false;
                CancelVisible = false;

                UpgradingFirmwareDone = true;
                LOG.D("DA2 Firmware install Done");



                //stop location services
                DependencyService.Get<AppController>().StopAllGPS();

                // Install is shown as done only if some callback reported upload completion at
                // 100.
                InstallDone = UploadDone;
                SuccessVisible = true;
                applicationModel.IsDA2FirmwareUpdateNotificationVisible = false;
                InstallingFirmware = false;


            }
            catch (Exception e)
            {
                // Any exception from download, transfer or install ends here, shows its message
                // and stops GPS.
                UploadingFirmware = false;
                InstallingFirmware = false;
                    


              
                LOG.E("DA2 Firmware install failure: " + e.Message);
                DependencyService.Get<IMessage>().LongAlert(e.Message);
              
                // stop location services
               DependencyService.Get<AppController>().StopAllGPS();


                FailedVisible = true;
                CancelVisible = false;

                DoBatteryOptimizationCheck();

            }
            finally
            {
                // Also runs after the early returns for failed downloads.
                IsTaskRunning = false;

            }
        }


        private static void DoBatteryOptimizationCheck()
        {

            // Only logs a warning and does not change the update flow.
            bool boActive = DependencyService.Get<IOsSpecific>().ShouldShowBatteryOptimizationView();
            if (boActive)
            {
                LOG.E("WARNING >>> ANDROID BATTERY OPTIMIZATION ACTIVE <<< WARNING");
            }

        }

        /// <summary>
        /// A new RelayCommand is built on every property read.
        /// </summary>
        public RelayCommand OnUpdateEndedTappedCommand => new RelayCommand(ExecuteOnUpdateEndedTappedCommand);

        private void ExecuteOnUpdateEndedTappedCommand(Object obj)
        {
            RgPluginsPopupManager.PopAsync(true);

        }

        public RelayCommand CancelCommand => new RelayCommand(ExecuteCancelCommand);

        private async void ExecuteCancelCommand(Object obj)
        {
            // With cancel hidden, the button closes the popup if the update has finished, and does
            // nothing otherwise.
            if (!CancelVisible)
            {
                if (FailedVisible || SuccessVisible)
                    ExecuteOnUpdateEndedTappedCommand(null);

                return;

            }

            bool result = await  DependencyService.Get<IMessage>().Confirm(StringExtensions.Translate("cancelDAFirmwareTitle"), StringExtensions.Translate("cancelDAFirmwareMessage"));
            if (result)
            {
                // During transfer, the abort goes to GnssHelper, and the awaited
                // DoDA2FirmwareUpdate in ExecuteFirmwareUpdate reports the outcome.
                if (uploadingFirmware)
                {
                    applicationModel.GnssHelper.CancelDA2FirmwareUpdate();
                    CancelVisible = false;
                }
                else if (IsDownloading)
                {
                    // The flag is read by the firmware download callback on its next progress
                    // report.
                    cancelDownload = true;
                    CancelVisible = false;
                    
                }

            }

        }


        public RelayCommand ShowReleaseInfoCommand => new RelayCommand(ExecuteShowReleaseInfoCommand);

        private void ExecuteShowReleaseInfoCommand(Object obj)
        {
            // The file is fetched from DA2FirmwareHelper and opened in the platform's external
            // viewer.
            string filePath =  DA2FirmwareHelper.GetReleaseInfoFile();
            DependencyService.Get<IOsSpecific>().ShowExternalFile(filePath);

        }

    }


}
