/*
 * Backs the popup that downloads one geoid model and reports the outcome to whoever requested it.
 * The constructor picks the title, message and button texts from the request's UpToDate flag and
 * starts the download at once, so there is no separate start step. GeoData reports bytes through
 * UpdateDownloadProgress, which fills the progress and size properties. When the result string is
 * "success", the download counts as finished, RTK is restarted and the popup is popped. Close
 * hands the result back through the request's FinishAction: the selected model if the download
 * finished and was not cancelled, otherwise the old model with the cancelled flag set.
 */
using System;
using TMM.Model;
using TMM.Model.Data.VerticalAdjustment;
using TMM.Model.BusinessLogic;
using TMM.Infrastructure;
using Xamarin.Forms;

namespace TMM.Pages.ViewModels
{
    public class DownloadGeoidViewModel : BaseViewModel
    {
        private readonly ApplicationModel appModel;
        private readonly DownloadGeoidRequest downloadGeoidRequest;
        private readonly GeoData geoData;

        private bool downloadFinished ;
        private bool isCancelled ;
        private bool isDownloaded ;
        private bool isDownloading ;
        private string downloadInfo ;
        private string downloadTarget ;
        private string downloadSizeInfo ;
        private double downloadProgress ;

        private GeoidModel SelectedGeoidModel => downloadGeoidRequest.SelectedModel;

        public DownloadGeoidViewModel(DownloadGeoidRequest downloadGeoidRequest)
        {
            this.downloadGeoidRequest = downloadGeoidRequest;
            this.appModel = DependencyService.Get<ApplicationModel>();
            geoData = new GeoData();

            // UpToDate true shows the download texts and false shows the update texts. These
            // properties are get-only, so each is set once here and then announced.
            DownloadButtonLabel = downloadGeoidRequest.UpToDate ? "download".Translate() : "update".Translate();
            OnPropertyChanged(nameof(DownloadButtonLabel));
            DownloadTitle = downloadGeoidRequest.UpToDate ? "ConfigureGeoidAskDownloadTitle".Translate() : "ConfigureGeoidAskUpdateTitle".Translate();
            OnPropertyChanged(nameof(DownloadTitle));
            DownloadMessage = downloadGeoidRequest.UpToDate ? "ConfigureGeoidAskDownloadMessage".Translate() : "ConfigureGeoidAskUpdateMessage".Translate();
            OnPropertyChanged(nameof(DownloadMessage));

            DownloadGeoidFile();
        }
        public void Close()
        {
            // An unfinished download counts as cancelled too, so closing early also restores the
            // old model and sets DownloadCancelled on GeoData.
            if (isCancelled || !downloadFinished)
            {
                geoData.DownloadCancelled = true;
                downloadGeoidRequest.FinishAction.Invoke(downloadGeoidRequest.OldModel, true);
            }
            else
            {
                downloadGeoidRequest.FinishAction.Invoke(SelectedGeoidModel, false);
            }
        }

        public string DownloadButtonLabel { get; }
        public string DownloadMessage { get; }
        public string DownloadTitle { get; }

        public bool IsDownloaded
        {
            get => isDownloaded;
            set
            {
                if (value == isDownloaded) return;
                isDownloaded = value;
                OnPropertyChanged();
            }
        }

        public bool IsDownloading
        {
            get => isDownloading;
            set
            {
                if (isDownloading == value) return;
                isDownloading = value;
                OnPropertyChanged();
            }
        }

        public string DownloadInfo
        {
            get => downloadInfo;
            set
            {
                if (downloadInfo == value) return;
                downloadInfo = value;
                OnPropertyChanged();
            }
        }

        public string DownloadTarget
        {
            get => downloadTarget;
            set
            {
                // The value goes through Format.EnsureStringHasMinLength with 25 before the
                // comparison, so both the equality check and the stored text use the formatted
                // string.
                var text = Format.EnsureStringHasMinLength(value, 25);
                if (downloadTarget == text) return;
                downloadTarget = text;
                OnPropertyChanged();
            }
        }

        public string DownloadSizeInfo
        {
            get => downloadSizeInfo;
            set
            {
                if (downloadSizeInfo == value) return;
                downloadSizeInfo = value;
                OnPropertyChanged();
            }
        }

        public double DownloadProgress 
        {
            get => downloadProgress;
            set
            {
                if (downloadProgress == value) return;
                downloadProgress = value;
                OnPropertyChanged();
            }
        }

        private async void DownloadGeoidFile()
        {
            downloadFinished = false;
            IsDownloading = true;
            DownloadInfo = "Downloading";
            DownloadTarget = SelectedGeoidModel.Name;
            DownloadProgress = 0;
            // The download's result string replaces the "Downloading" text and decides the
            // outcome; only the exact string "success" counts as completion.
            DownloadInfo = await geoData.DownloadGeoidModel(SelectedGeoidModel, UpdateDownloadProgress);
            IsDownloading = false;
            OnPropertyChanged(nameof(IsDownloaded));
            if (DownloadInfo == "success")
            {
                downloadFinished = true;
                appModel.GnssHelper.RestartRtk();
                try
                {
                    // Popping can throw if the popup is already gone; the exception is ignored.
                    await RgPluginsPopupManager.PopAsync();
                }
                catch
                {
                    // This might be only a timing problem, therefore we don't escalate it to user level
                }
            }
        }

        private void UpdateDownloadProgress(long bytesReceived, long totalBytes)
        {
            // Integer division truncates at each step: 1536 shows as 1kB, and 5,000,000 shows as
            // 4MB (5,000,000 / 1024 = 4882, then / 1024 = 4).
            string ToDisplayBytes(long num)
            {
                if (num < 1024)
                {
                    return $"{num}Bytes";
                }
                num /= 1024;
                if (num < 1024)
                {
                    return $"{num}kB";
                }
                num /= 1024;
                return $"{num}MB";
            }
            // The cast to double makes the progress a fraction; for example, 1536 of 5,000,000
            // gives about 0.0003.
            DownloadProgress = (double) bytesReceived / totalBytes;
            DownloadSizeInfo = ToDisplayBytes(bytesReceived) + " / " + ToDisplayBytes(totalBytes);
        }

        public RelayCommand CancelDownload => new RelayCommand(StartCancelDownload);

        private void StartCancelDownload(object notUsed)
        {
            // The flag is set before popping so that Close, when it runs, reports a cancellation
            // with the old model even if the download had already finished.
            isCancelled = true;
            RgPluginsPopupManager.PopAsync();
        }
    }
}
