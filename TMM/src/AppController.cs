using System;
using Xamarin.Forms;

namespace TMM
{
    /// <summary>
    /// Starts and stops the GNSS session for the app's position consumers. The receiver runs while
    /// at least one consumer is registered; the session belongs to the consumer that started it.
    /// </summary>
    public class AppController
    {
        private static readonly TimeSpan BatteryCheckInterval = TimeSpan.FromMinutes(1);

        private DateTime lastBatteryCheck = DateTime.MinValue;

        private static TPSDKHelper GnssHelper => DependencyService.Get<ApplicationModel>().GnssHelper;

        public void StartGPS(IPositionProcessor processor, bool connectionShouldTimeout)
        {
            GnssHelper.AddPositionProcessor(processor);
            GnssHelper.StartStopGPS(processor.AppID(), true, connectionShouldTimeout);
        }

        public void StopGPS(IPositionProcessor processor)
        {
            var gnssHelper = GnssHelper;
            gnssHelper.RemovePositionProcessor(processor);
            processor?.Cleanup();
            if (gnssHelper.ProcessorCount() == 0)
            {
                gnssHelper.StartStopGPS(processor?.AppID(), false, false);
            }
        }

        public void StopAllGPS()
        {
            var gnssHelper = GnssHelper;
            gnssHelper.RemoveAllPositionProcessors();
            gnssHelper.StartStopGPS(null, false, false);
        }

        /// <summary>
        /// Called on every position; the battery is read at most once a minute.
        /// </summary>
        public void MaybeCheckBatteryLevel()
        {
            if (DateTime.UtcNow - lastBatteryCheck < BatteryCheckInterval)
            {
                return;
            }
            lastBatteryCheck = DateTime.UtcNow;
            DependencyService.Get<IOsSpecific>().CheckBatteryLevel();
        }

        /// <summary>
        /// This version keeps its settings, correction and licence files only in its own storage,
        /// where the app and the SDK read them, so there is no legacy copy to bring up to date.
        /// </summary>
        public void SyncLegacyFiles()
        {
            LOG.D("SyncLegacyFiles: no legacy storage to sync");
        }
    }
}
