/*
 * Lets the user pick the geoid model used for vertical adjustment, keeping it downloaded, up to
 * date and stored in the user's InternetCorrectionDefn. Load selects the stored model while
 * initialized is false, so that assignment only sets and announces the value. After construction,
 * picking a model that is not on disk opens the download popup. Picking one that is on disk saves
 * it at once, then checks on a background task whether it is up to date and starts an update
 * download if not. FinishGeoidDownload takes the popup's outcome: on cancel it puts back the old
 * model, and only when the download was not cancelled does it save and restart RTK.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TMM.Infrastructure;
using TMM.Model;
using TMM.Model.BusinessLogic;
using TMM.Model.Data.VerticalAdjustment;
using TMM.Pages.Views;
using Xamarin.Forms;

namespace TMM.Pages.ViewModels
{
    public class VerticalAdjustmentSettingsViewModel : BaseViewModel
    {
        private readonly ApplicationModel appModel;
        private GeoidModel selectedGeoidModel;
        private readonly GeoData geoData;
        private bool initialized;
        
        public VerticalAdjustmentSettingsViewModel()
        {
            appModel = DependencyService.Get<ApplicationModel>();

            geoData = new GeoData();

            Load();
            initialized = true;
        }
        
        public System.Collections.Generic.IEnumerable<GeoidModel> AvailableGeoids { get; private set; }
        
        public GeoidModel SelectedGeoidModel
        {
            get => selectedGeoidModel;
            set
            {
                if (selectedGeoidModel == value) return;
                var oldValue = selectedGeoidModel;

                selectedGeoidModel = value;
                OnPropertyChanged(nameof(SelectedGeoidModel));
                if (!initialized) return;
                if (selectedGeoidModel != null && ! geoData.IsGeoidModelDownloaded(selectedGeoidModel))
                {
                    // UpToDate true here marks a first download, which makes the popup show its
                    // download texts rather than its update texts.
                    StartGeoidDownload(oldValue, value, true);
                }
                else
                {
                    Save();
                    // The check runs off the calling thread behind a check popup, which is popped
                    // before either outcome continues.
                    Task.Run(async () =>
                    {
                        if (selectedGeoidModel != null)
                        {
                            await RgPluginsPopupManager.PushAsync(new CheckGeoidUpdatePopupView(selectedGeoidModel.Name));

                            if (!await geoData.IsGeoidModelUpToDate(selectedGeoidModel))
                            {
                                await RgPluginsPopupManager.PopAsync(false);
                                StartGeoidDownload(oldValue, selectedGeoidModel, false);
                            }
                            else
                            {
                                await RgPluginsPopupManager.PopAsync(false);
                            }
                        }
                        // Runs in every branch, including after an update download was started and
                        // when the selection is null.
                        RestartRtk();
                    });
                }
            }
        }

        private void StartGeoidDownload(GeoidModel oldValue, GeoidModel geoidModel, bool isUpToDate)
        {
            var downloadGeoidPopupView = new DownloadGeoidPopupView();
            var downloadGeoidRequest = new DownloadGeoidRequest
            {
                OldModel = oldValue,
                SelectedModel = geoidModel,
                UpToDate = isUpToDate,
                FinishAction = FinishGeoidDownload
            };
            downloadGeoidPopupView.SetRequest(downloadGeoidRequest);
            RgPluginsPopupManager.PushAsync(downloadGeoidPopupView);
        }

        private void FinishGeoidDownload(GeoidModel geoidModel, bool cancelled)
        {
            // Writes the field directly, so restoring the old model does not re-enter the setter
            // and start another download or save.
            selectedGeoidModel = geoidModel;
            OnPropertyChanged(nameof(SelectedGeoidModel));
            if (!cancelled)
            {
                Save();
                RestartRtk();
            }
        }

        private void Load()
        {
            var settings = new InternetCorrectionDefn();
            settings.Load(appModel.CurrentUserAccount);
            AvailableGeoids = geoData.AvailableGeoidModels;
            // Models are matched by file path against the stored grid file path; with no match,
            // including when nothing is stored, the default model is selected.
            SelectedGeoidModel = AvailableGeoids.FirstOrDefault(x => x.FilePath.Equals(settings.GeoidGridfilePath)) ?? geoData.DefaultGeoidModel;
        }

        private void Save()
        {
            if (!initialized) return;
            var settings = new InternetCorrectionDefn();
            // The full stored settings are loaded first so only the geoid fields change.
            // IsGeoidUsed is set to true even when no model is selected and the path is null.
            settings.Load(appModel.CurrentUserAccount);
            settings.GeoidGridfilePath = SelectedGeoidModel?.FilePath;
            settings.IsGeoidUsed = true;
            settings.Save(appModel.CurrentUserAccount);
            LOG.I("Geoid configured to: " + SelectedGeoidModel?.FilePath);
        }

        private void RestartRtk()
        {
            if (!initialized) return;
            appModel.GnssHelper.RestartRtk();
        }
    }
}
