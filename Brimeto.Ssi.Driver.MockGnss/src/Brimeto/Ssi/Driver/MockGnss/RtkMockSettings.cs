namespace Brimeto.Ssi.Driver.MockGnss
{
    /// <summary>
    /// Settings of the simulated RTK reference station, reported in the mount point row of the
    /// NTRIP source table (degrees).
    /// </summary>
    public static class RtkMockSettings
    {
        public static double RefStationLatitudeValue { get; set; }

        public static double RefStationLongitudeValue { get; set; }
    }
}
