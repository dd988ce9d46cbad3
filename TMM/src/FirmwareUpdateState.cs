/*
 * Holds the flags and timer behind a multi-step firmware update screen and raises a change
 * notification for each property that actually changes. The four in-progress flags cover antenna
 * detection, the bootloader switch, installer loading and the firmware upgrade, and each has a
 * matching done flag; there is also an installer progress value and success and failure visibility
 * flags. All in-progress setters share one start timestamp, and switching any of them on restarts
 * it. InProgress and ProgressElapsedTime read that shared state, so a caller can show how long the
 * current step has run.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TMM.Annotations;

namespace TMM
{
	public class FirmwareUpdateState : INotifyPropertyChanged
	{
        /// <summary>
        /// Starts at construction time and is reset only when an in-progress flag goes from false
        /// to true, never when a flag is cleared.
        /// </summary>
        private bool detectingAntennaInProgress;
		private bool detectingAntennaDone;
		private bool switchBootloaderInProgress;
		private bool switchBootloaderDone;
		private bool loadingInstallerInProgress;
		private double loadingInstallerProgress;
		private bool loadingInstallerDone;
		private bool upgradingFirmwareProgress;
		private bool upgradingFirmwareDone;
		private bool successVisible;
		private bool failedVisible;
		private DateTime stateStart = DateTime.Now;

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// A null propertyName comes through unchanged; it is filled in only by the compiler's
			// caller-name attribute when a property setter calls this.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public bool InProgress()
		{
			// True while at least one step flag is set; the done flags and visibility flags do not
			// count.
			return (DetectingAntennaInProgress || SwitchBootloaderInProgress || LoadingInstallerInProgress || UpgradingFirmwareProgress);
        }

		public int ProgressElapsedTime()
		{
			// When no step is running the elapsed time is 0 instead of the time since the last
			// start.
			if (!InProgress())
				return 0;
            TimeSpan span = DateTime.Now - stateStart;
			// The cast truncates toward zero, so 7.9 seconds since the step started reports 7.
			return (int)span.TotalSeconds;
        }

		public bool DetectingAntennaInProgress
		{
			get => detectingAntennaInProgress;
			set
			{
				// Assigning the current value returns early, so it neither restarts the timer nor
				// raises an event.
				if (Equals(value, detectingAntennaInProgress))
					return;
				// Only the false-to-true change restarts the shared timer; an already-running step
				// keeps its original start time.
				if (value)
					stateStart = DateTime.Now;
				detectingAntennaInProgress = value;
				OnPropertyChanged();
			}
		}

		public bool DetectingAntennaDone
		{
			get => detectingAntennaDone;
			set
			{
				if (Equals(value, detectingAntennaDone))
					return;
				detectingAntennaDone = value;
				OnPropertyChanged();
			}
		}

		public bool SwitchBootloaderInProgress
		{
			get => switchBootloaderInProgress;
			set
			{
				if (Equals(value, switchBootloaderInProgress))
					return;
				if (value)
					stateStart = DateTime.Now;
				switchBootloaderInProgress = value;
				OnPropertyChanged();
			}
		}

		public bool SwitchBootloaderDone
		{
			get => switchBootloaderDone;
			set
			{
				if (Equals(value, switchBootloaderDone))
					return;
				switchBootloaderDone = value;
				OnPropertyChanged();
			}
		}

		public bool LoadingInstallerInProgress
		{
			get => loadingInstallerInProgress;
			set
			{
				if (Equals(value, loadingInstallerInProgress))
					return;
				if (value)
					stateStart = DateTime.Now;
				loadingInstallerInProgress = value;
				OnPropertyChanged();
			}
		}
		public double LoadingInstallerProgress
		{
			get => loadingInstallerProgress;
			set
			{
				// This is an exact double comparison, so any tiny difference counts as a change
				// and raises an event.
				if (value == loadingInstallerProgress)
					return;
				loadingInstallerProgress = value;
				OnPropertyChanged();
			}
		}
		public bool LoadingInstallerDone
		{
			get => loadingInstallerDone;
			set
			{
				if (Equals(value, loadingInstallerDone))
					return;
				loadingInstallerDone = value;
				OnPropertyChanged();
			}
		}

		public bool UpgradingFirmwareProgress
		{
			get => upgradingFirmwareProgress;
			set
			{
				if (Equals(value, upgradingFirmwareProgress))
					return;
				if (value)
					stateStart = DateTime.Now;
				upgradingFirmwareProgress = value;
				OnPropertyChanged();
			}
		}

		public bool UpgradingFirmwareDone
		{
			get => upgradingFirmwareDone;
			set
			{
				if (Equals(value, upgradingFirmwareDone))
					return;
				upgradingFirmwareDone = value;
				OnPropertyChanged();
			}
		}
		public bool SuccessVisible
		{
			get => successVisible;
			set
			{
				if (Equals(value, successVisible))
					return;
				successVisible = value;
				OnPropertyChanged();
			}
		}
		public bool FailedVisible
		{
			get => failedVisible;
			set
			{
				if (Equals(value, failedVisible))
					return;
				failedVisible = value;
				OnPropertyChanged();
			}
		}
	}
}
