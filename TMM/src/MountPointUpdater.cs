/*
 * Refreshes the NTRIP mount point list offered by a correction source view model, with a five
 * second wait after each change request. A one-shot timer drives every attempt: the view model's
 * update event restarts the countdown, and each tick either shows the seconds left and re-arms
 * itself or fetches the table synchronously on the timer thread. All view model changes from a
 * fetch are marshalled to the main thread. OnAppearing and OnDisappearing must be paired so the
 * handler is attached once.
 */
using System;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using TMM.Model.BusinessLogic;
using TMM.Pages.ViewModels;


namespace TMM
{
    public class MountPointUpdater
    {
        private readonly CorrectionSourceSettingsViewModel viewModel;

        private bool fetchingMountPointTable;
        private bool anotherUpdateNecessary;
        private System.DateTime fetchingStartTimer;
        private const int SecondsUntilFetchingMountPointTable = 5;
        private const int SecondsUntilSave = 5;
        /// <summary>
        /// Due time 0 with an infinite period: the constructor triggers one immediate attempt, and
        /// later ticks happen only through Change, one at a time.
        /// </summary>
        private readonly System.Threading.Timer fetchingTask;

        public MountPointUpdater(CorrectionSourceSettingsViewModel viewModel)
        {
            this.viewModel = viewModel;
            fetchingTask = new System.Threading.Timer(_ => FetchMountPointTable(), null, 0, System.Threading.Timeout.Infinite);
        }

        public void OnAppearing()
        {
            viewModel.AvailableMountPointListRequiresUpdate += AvailableMountPointListRequiresUpdate;
        }

        public void OnDisappearing()
        {
            viewModel.AvailableMountPointListRequiresUpdate -= AvailableMountPointListRequiresUpdate;
        }

        private void AvailableMountPointListRequiresUpdate(object sender, System.EventArgs e)
        {
            if (!viewModel.MountPointConfigurable)
                return;

            viewModel.AvailableMountPoints.Clear();
            // Restarting the clock makes the fetch wait until five seconds after the latest
            // request, however many arrive.
            fetchingStartTimer = System.DateTime.Now;
            fetchingTask.Change(1000, System.Threading.Timeout.Infinite);
        }

        private void FetchMountPointTable()
        { 
            if (!viewModel.MountPointConfigurable)
                return;

            // A call arriving mid-fetch only sets a flag, so several such calls collapse into one
            // more run after the current one.
            if (fetchingMountPointTable)
            {
                anotherUpdateNecessary = true;
                return;
            }

            // Without connectivity only the status text changes; the method does not return here.
            if (!DependencyService.Get<IOsSpecific>().HasNetworkConnectivity)
            {
                Device.BeginInvokeOnMainThread(() => viewModel.MountPointStatusText = StringExtensions.Translate("missingNetworkConnectivity"));
            }

            if (!string.IsNullOrEmpty(viewModel.ServerURL) && viewModel.ServerPort != 0 && viewModel.Protocol.Equals(InternetCorrectionDefn.PROTOCOL_NTRIP))
            {
                // Example: a request at t=0 ticks at t=1 showing 4 seconds left, re-arms each
                // second, and fetches at the tick where 5 seconds have elapsed.
                var secondsSinceFetchingStared = (int)(System.DateTime.Now - fetchingStartTimer).TotalSeconds;
                if (secondsSinceFetchingStared < SecondsUntilFetchingMountPointTable)
                {
                    Device.BeginInvokeOnMainThread(() => viewModel.MountPointStatusText = $"{SecondsUntilFetchingMountPointTable - secondsSinceFetchingStared} seconds to update mountpoint list");
                    fetchingTask.Change(1000, System.Threading.Timeout.Infinite);
                    return;
                }
                else
                {
                    fetchingMountPointTable = true;
                    try
                    {
                        Device.BeginInvokeOnMainThread(() => viewModel.MountPointStatusText = "Fetching mountpoint list");
                        var tableEntries = MountPointTable.RetrieveMountPointList(viewModel.ServerURL, viewModel.ServerPort, viewModel.ServerAccountName, viewModel.ServerAccountPassword);
                        // Materialised here so enumeration stays off the main thread and the UI
                        // lambda gets a fixed array.
                        var mountPointRecords = tableEntries.ToArray();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // With no records, the status shows MountPointTable.accountError when
                            // set, else a generic failure message.
                            if (mountPointRecords.Any())
                            {
                                // LockMountPoint is held while the list is refilled; afterwards
                                // the previous selection is looked up by name and becomes null if
                                // that name is gone.
                                viewModel.LockMountPoint = true;
                                viewModel.AvailableMountPoints.Clear();
                                foreach (var record in mountPointRecords)
                                {
                                    viewModel.AvailableMountPoints.Add(record);
                                }
                                viewModel.LockMountPoint = false;

                                viewModel.MountPointStatusText = "";
                                viewModel.MountPoint = viewModel.AvailableMountPoints?.FirstOrDefault(x => x.MountPointName == viewModel?.MountPoint?.MountPointName);
                            }
                            else if (string.IsNullOrEmpty(MountPointTable.accountError))
                            {
                                viewModel.MountPointStatusText = "Failed to retrieve mountpoint list";
                            }
                            else
                            {
                                viewModel.MountPointStatusText = MountPointTable.accountError;
                            }
                        });
                    }
                    finally
                    {
                        // Cleared even if retrieval throws, so a failed fetch does not block later
                        // ones.
                        fetchingMountPointTable = false;
                    }
                }
            }

            if (anotherUpdateNecessary)
            {
                anotherUpdateNecessary = false;
                // The rerun keeps the earlier start time, so once five seconds have passed since
                // the last request it fetches without a countdown.
                FetchMountPointTable();
            }
        }
    }
}
