/*
 * Maps each InstrumentType to the name used for licensing and the name shown in the UI; a value
 * not listed in a switch throws ArgumentOutOfRangeException.
 */
using System;
using TMM.Resx;
using Xamarin.Forms;

namespace TMM
    {
    public static class InstrumentTypeExtensions
        {
        /// <summary>
        /// The name used in licensing for this instrument
        /// </summary>
        public static string LicenseName(this InstrumentType value)
            {
            switch (value)
                {
                case InstrumentType.CatalystDA1:
                    return "BrimetoCatalyst";
                // RSeries and EM100 fall through to the same case, so both are checked against one
                // license name.
                case InstrumentType.RSeries:
                case InstrumentType.EM100:
                    return "BrimetoRSeries";
                case InstrumentType.SpSeriesSerial:
                    return "SpectraPrecisionGNSS";
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }

        /// <summary>
        /// The name that should appear in the Size 9 control
        /// </summary>
        public static string DisplayName(this InstrumentType value)
            {
            switch (value)
                {
                case InstrumentType.CatalystDA1:
                    return "Brimeto Catalyst DA1";
                case InstrumentType.RSeries:
                    return "Bluetooth Receiver";
                // SpSeriesSerial and EM100 both show the translation of the key
                // integratedReceiver, looked up on each call.
                case InstrumentType.SpSeriesSerial:
                    return $"{"integratedReceiver".Translate()}";
                case InstrumentType.EM100:
                    return $"{"integratedReceiver".Translate()}";
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }
    }
