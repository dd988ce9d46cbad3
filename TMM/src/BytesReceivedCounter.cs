/*
 * Keeps a timestamped record of correction-data byte counts reported by an event and turns it into
 * a rolling rate. OnCorrectionDataReceivedListener is attached to the correction-data event,
 * BytesReceivedPerSecond prunes and averages the entries, and Clear resets both the entries and
 * HasReceivedData. A concurrent dictionary lets the listener and the rate query run on different
 * threads.
 */
using System;
using System.Collections.Concurrent;
using Brimeto.Ssi.Interfaces.Gnss.Rtk;

namespace TMM
{
    public class BytesReceivedCounter
    {
        public bool HasReceivedData { get; private set; }

        private readonly TimeSpan countDuration = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Keyed by arrival time, valued by the byte count of that event.
        /// </summary>
        private readonly ConcurrentDictionary<DateTime, long> bytesReceivedAtTime = new ConcurrentDictionary<DateTime, long>();

        public BytesReceivedCounter()
        {
        }

        public void Clear()
        {
            bytesReceivedAtTime.Clear();
            HasReceivedData = false;
        }

        public void OnCorrectionDataReceivedListener(object sender, CorrectionDataReceivedEventArgs correctionDataReceivedEvent)
        {
            try
            {
                // TryAdd leaves an existing key alone, so a second event with the identical
                // DateTime.Now value is not counted.
                bytesReceivedAtTime.TryAdd(DateTime.Now, Convert.ToInt64(correctionDataReceivedEvent.ReceivedBytes));
                // Not reached when the conversion overflows, so such an event neither counts nor
                // sets the flag.
                HasReceivedData = true;
            }
            catch (OverflowException) { }
        }

        /// <summary>
        /// Average rate over the last countDuration; older entries are dropped.
        /// </summary>
        public long BytesReceivedPerSecond()
        {
            DateTime oldest = DateTime.Now - countDuration;
            foreach (DateTime time in bytesReceivedAtTime.Keys)
            {
                if (time < oldest)
                {
                    bytesReceivedAtTime.TryRemove(time, out _);
                }
            }
            long sum = 0;
            foreach (long bytes in bytesReceivedAtTime.Values)
            {
                sum += bytes;
            }
            // Divides by the full 10 s window rather than the span actually covered, with integer
            // truncation: 5,005 bytes kept gives 500.
            return sum / (long)countDuration.TotalSeconds;
        }
    }

}
