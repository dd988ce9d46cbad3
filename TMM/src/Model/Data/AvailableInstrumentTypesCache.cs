using System;
using System.Collections.Generic;
using TMM.Model.Data;
using Xamarin.Forms;

namespace TMM.Model.Data
{
    /// <summary>
    /// Caches available instrument types.
    /// Available instrument types depend on
    /// which hardware supports and which instruments user can get from License Manager.
    /// License Manager needs Internet access so we cache that list and refresh it in separate thread.
    /// This class is thread-safe.
    /// </summary>
    public class AvailableInstrumentTypesCache
    {
        /// <summary>
        /// A single lock guards the swap of the list reference and all reads from it.
        /// </summary>
        private readonly object threadSafe = new object();
        private List<InstrumentType> availableInstrumentTypes = new List<InstrumentType>();

        /// <summary>
        /// Returns the live list reference, but Update replaces the list rather than changing it,
        /// so a caller's copy stays consistent.
        /// </summary>
        public IEnumerable<InstrumentType> AvailableInstrumentTypes
        {
            get
            {
                lock (threadSafe)
                {
                    return availableInstrumentTypes;
                }
            }
        }

        public bool HasMultipleInstrumentTypes
        {
            get
            {
                lock (threadSafe)
                {
                    return availableInstrumentTypes.Count > 1;
                }
            }
        }

        /// <summary>
        /// The filtered list is built outside the lock, because the licence check may be slow, and
        /// then published with one reference swap.
        /// </summary>
        public void Update()
        {
            var availableTypes = new List<InstrumentType>();
            var account = DependencyService.Get<ApplicationModel>().CurrentUserAccount;

            // A type is kept only if the hardware supports it and the account allows it for this
            // product type.
            foreach (var instrumentType in DependencyService.Get<IOsSpecific>().ListInstrumentsSupportedByHardware())
            {
                // Hard-coded device product type
                if (account.IsInstrumentSupported("6077c51d-23ad-40ec-9e8a-0fbca7e75bd7", instrumentType))
                {
                    availableTypes.Add(instrumentType);
                }
            }

            lock (threadSafe)
            {
                availableInstrumentTypes = availableTypes;
            }
        }

        public int IndexOfInstrument(InstrumentType currentInstrumentType)
        {
            lock (threadSafe)
            {
                // Returns -1 if the type is not available.
                return availableInstrumentTypes.IndexOf(currentInstrumentType);
            }
        }

        /// <summary>
        /// Returns null for an index that is out of range instead of throwing.
        /// </summary>
        public InstrumentType? InstrumentOfIndex(int value)
        {
            lock (threadSafe)
            {
                if (value < 0) return null;
                if (availableInstrumentTypes.Count <= value) return null;
                return availableInstrumentTypes[value];
            }
        }
    }
}
