namespace TMM.Model.Data.MockLocation
{
    /// <summary>
    /// Correction state written as the number in the "diffStatus" field that other apps read.
    /// 0 to 2 follow the NMEA GGA fix quality (no fix, GPS fix, DGPS fix); 3 covers every other
    /// corrected solution (RTK float or fixed, DGPS-aided, RTX).
    /// </summary>
    public enum DiffMode
    {
        FixNotAvailable = 0,
        AutonomousGps = 1,
        DGpsFix = 2,
        DiffCorrected = 3,
    }
}
