/*
 * Turns the latest GNSS position and the account's precision thresholds into bindable indicator
 * values: which accuracy or connection indicator is shown, a status string, the accuracy or
 * waiting-seconds text, the solution type and a satellite count. UpdateAccuracy is the only method
 * that computes them, and it is meant to be called repeatedly; the setters notify bindings only on
 * change. While a fix is awaited, a background task rewrites the indicator text every half second.
 * The nullable start time is the only thing that stops that task, so UpdateAccuracy and Dispose
 * both end it by clearing that field.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TMM.Annotations;
using Xamarin.Forms;

namespace TMM
{
    /// <summary>
    /// View model for the accuracy indicator; each setter raises PropertyChanged only when the
    /// value actually changes, so repeated updates do not churn the UI.
    /// </summary>
    public class AccuracyStatus : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Raised through OnPropertyChanged, which receives the calling property's name from
        /// CallerMemberName.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private string accuracyIndicatorText;
        private string accuracyIndicatorStatus;
        /// <summary>
        /// Starts true so the bad indicator is visible before the first UpdateAccuracy call.
        /// </summary>
        private bool badAccuracyVisible = true;
        private bool poorAccuracyVisible;
        private bool goodAccuracyVisible;
        private bool connectedVisible;
        private bool lowBatteryIndicatorVisible;
        /// <summary>
        /// Serves as both the counter's start instant and its loop condition; the counter runs only
        /// while this holds a value.
        /// </summary>
        private DateTime? waitingAccuracyStartTime;
        /// <summary>
        /// Kept as text so the no-receiver branch can blank it with an empty string rather than
        /// show zero.
        /// </summary>
        private string numberOfSatellites;

        public string AccuracyIndicatorStatus
        {
            get { return accuracyIndicatorStatus; }
            set
            {
                if (value == accuracyIndicatorStatus) return;
                accuracyIndicatorStatus = value;
                OnPropertyChanged();
            }
        }

        public string AccuracyIndicatorText
        {
            get { return accuracyIndicatorText; }
            set
            {
                if (value == accuracyIndicatorText) return;
                accuracyIndicatorText = value;
                OnPropertyChanged();
            }
        }

        public string SolutionType
        {
            get { return solutionType; }
            set
            {
                if (value == solutionType) return;
                solutionType = value;
                OnPropertyChanged();
            }
        }

        public bool BadAccuracyVisible
        {
            get { return badAccuracyVisible; }
            set
            {
                if (value == badAccuracyVisible) return;
                badAccuracyVisible = value;
                OnPropertyChanged();
            }
        }

        public bool PoorAccuracyVisible
        {
            get { return poorAccuracyVisible; }
            set
            {
                if (value == poorAccuracyVisible) return;
                poorAccuracyVisible = value;
                OnPropertyChanged();
            }
        }

        public bool GoodAccuracyVisible
        {
            get { return goodAccuracyVisible; }
            set
            {
                if (value == goodAccuracyVisible) return;
                goodAccuracyVisible = value;
                OnPropertyChanged();
            }
        }

        public bool ConnectedVisible
        {
            get { return connectedVisible; }
            set
            {
                if (value == connectedVisible) return;
                connectedVisible = value;
                OnPropertyChanged();
            }
        }

        public bool LowBatteryIndicatorVisible
        {
            get { return lowBatteryIndicatorVisible; }
            set
            {
                if (value == lowBatteryIndicatorVisible) return;
                lowBatteryIndicatorVisible = value;
                OnPropertyChanged();
            }
        }

        private string solutionType;

        public string NumberOfSatellites
        {
            get { return numberOfSatellites; }
            set
            {
                if (value == numberOfSatellites) return;
                numberOfSatellites = value;
                OnPropertyChanged();

            }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call makes raising with no subscribers a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Picks exactly one of bad, poor, good or connected indicators per call, and starts or
        /// stops the waiting counter.
        /// </summary>
        public void UpdateAccuracy(ApplicationInstance instance)
        {
            // Read from the application model registered with DependencyService, not from
            // instance.AppModel; blocked forces the bad indicator, and waiting selects the
            // countdown text further down.
            var blocked = DependencyService.Get<ApplicationModel>().AccuracyDisplayBlocked;
            var weStillAreWaiting = DependencyService.Get<ApplicationModel>().ShowGpsWaitCountDown;

            // Thresholds depend on the calling application; a NaN in either one sends the update
            // to the bad branch below.
            var good = instance.AppModel.CurrentUserAccount.GetGoodPrecisionThreshold(instance.CallingApplicationId);
            var bad = instance.AppModel.CurrentUserAccount.GetBadPrecisionThreshold(instance.CallingApplicationId);
            // When satellites are tracked but none are reported used, the tracked count is shown
            // instead; with no position the text is "0".
            NumberOfSatellites = (instance.AppModel.LatestPosition?.Tracking?.Count > 0
                    ? (instance.AppModel.LatestPosition?.SatellitesUsed == 0
                        ? instance.AppModel.LatestPosition?.SatellitesTracked()
                        : instance.AppModel.LatestPosition?.SatellitesUsed) ?? 0
                    : instance.AppModel.LatestPosition?.SatellitesUsed ?? 0).ToString();
            // Captured once for the fix check; the satellite expression above reads LatestPosition
            // afresh at each access.
            var pos = instance.AppModel.LatestPosition;
            double accuracy;
            var solutiontype = "";
            // A zero or NaN precision, or any NaN coordinate, means no usable fix; accuracy
            // becomes NaN and solution type stays empty.
            if (pos == null || double.IsNaN(pos.HPrecision) || pos.HPrecision == 0 ||
                double.IsNaN(pos.Latitude) || double.IsNaN(pos.Longitude) || double.IsNaN(pos.Height))
            {
                accuracy = Double.NaN;
            }
            else
            {
                accuracy = pos.HPrecision;
                solutiontype = Format.SolutionType(pos.SolutionType);
            }

            // Local with the class's name; it stays empty except in the good branch and the
            // waiting case, and is only published at the end.
            string AccuracyStatus;
            // No processors and not connecting means no receiver at all, so every indicator is
            // hidden.
            if (instance.AppModel.GnssHelper.ProcessorCount() == 0 && instance.AppModel.GnssHelper.GnssStatusInfo != TPSDKHelper.CatalystStatusStates.connecting)
            {
   
                BadAccuracyVisible = false;
                PoorAccuracyVisible = false;
                GoodAccuracyVisible = false;
                ConnectedVisible = false;
                AccuracyStatus = "";
                // Overrides the satellite count computed above, so nothing is shown without a
                // receiver.
                NumberOfSatellites = "";
            }
            else if (!instance.AppModel.GnssHelper.IsCatalystReceiver)
            {
                // A non-Catalyst receiver gets no accuracy colours, only the connected flag.
                BadAccuracyVisible = false;
                PoorAccuracyVisible = false;
                GoodAccuracyVisible = false;
                if (instance.AppModel.GnssHelper.Connected())
                {
                    ConnectedVisible = true;
                }
                else
                {
                    ConnectedVisible = false;
                }
                AccuracyStatus = "";
            }
            else if ((Double.IsNaN(accuracy) || Double.IsNaN(good) || Double.IsNaN(bad) ||
                      accuracy > bad) || blocked)
            {
                BadAccuracyVisible = true;
                PoorAccuracyVisible = false;
                GoodAccuracyVisible = false;
                ConnectedVisible = false;
                AccuracyStatus = "";
            } 
            else if (accuracy > good)
            {
                BadAccuracyVisible = false;
                PoorAccuracyVisible = true;
                GoodAccuracyVisible = false;
                ConnectedVisible = false;
                AccuracyStatus = "";
            } 
            else 
            {
                BadAccuracyVisible = false;
                PoorAccuracyVisible = false;
                GoodAccuracyVisible = true;
                ConnectedVisible = false;
                AccuracyStatus = "good".Translate();
            }
            // The bad indicator is already shown for blocked; here the text becomes "!" and any
            // running counter stops.
            if (blocked && !weStillAreWaiting)
            {
                AccuracyIndicatorText = "!";
                waitingAccuracyStartTime = null;
            }
            else if (double.IsNaN(accuracy) && weStillAreWaiting)
            {
                // Replaces the status chosen above, so a NaN fix shows the waiting text instead of
                // an empty bad status.
                AccuracyStatus = "waiting".Translate();
                // Only one counter task is started; it stops once waitingAccuracyStartTime is set
                // to null by a later update or by Dispose.
                if (!waitingAccuracyStartTime.HasValue)
                {
                    waitingAccuracyStartTime = DateTime.UtcNow;
                    // The loop sets AccuracyIndicatorText from a thread-pool thread, so
                    // PropertyChanged for it is raised on that thread.
                    Task.Run(() =>
                   {
                       while (waitingAccuracyStartTime.HasValue)
                       {
                           var diff = DateTime.UtcNow - waitingAccuracyStartTime.Value;
                           // Refreshes every half second; the "#" format shows whole seconds, e.g.
                           // 12.6 s shows "13".
                           AccuracyIndicatorText = $"{diff.TotalSeconds:#}";
                           System.Threading.Thread.Sleep(500);
                       }
                   });
                }
            }
            else
            {
                // Clamped to 0.01 so a very small precision is never displayed as zero.
                AccuracyIndicatorText = Format.ToAccuracy(Math.Max(0.01, accuracy), instance.DistanceUnit);
                // Solution type changes only in this branch, so in the blocked and waiting cases
                // it keeps its previous value.
                SolutionType = solutiontype;
                // Clearing the start time makes the counter loop exit at its next check.
                waitingAccuracyStartTime = null;
            }

            // Published last, so the waiting override above takes precedence over the branch's
            // value.
            AccuracyIndicatorStatus = AccuracyStatus;
        }

        public void Dispose()
        {
            // Only stops the counter task at its next loop check; this method releases nothing
            // else.
            waitingAccuracyStartTime = null;
        }
    }
}
