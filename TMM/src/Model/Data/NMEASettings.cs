/*
 * Holds one output rate for each NMEA sentence type as independent get/set properties, marked
 * [Serializable] for .NET serialization; nothing here validates or defaults a rate, so each starts
 * at OutputRate's default value.
 */
using System;
using Brimeto.Ssi.Interfaces.Gnss.NMEAOutput;

namespace TMM.Model.Data
{
    [Serializable]
    public class NmeaSettings
    {
        public OutputRate GGAOutputRate { get; set; }
        public OutputRate GGKOutputRate { get; set; }
        public OutputRate GLLOutputRate { get; set; }
        public OutputRate GNSOutputRate { get; set; }
        public OutputRate GSAOutputRate { get; set; }
        public OutputRate GSTOutputRate { get; set; }
        public OutputRate GSVOutputRate { get; set; }
        public OutputRate RMCOutputRate { get; set; }
        public OutputRate VTGOutputRate { get; set; }
        public OutputRate ZDAOutputRate { get; set; }
    }
}
