namespace TMM
{
	// This defines what activity should be started depending on the app mode
	public enum AppMode
	{
		/// <summary>
		/// Each mode chooses which screen opens at launch.
		/// </summary>
		MainScreen,
		LoginOnly,
		PointMessurementOnly,
		GnssStatus,
		StatusOnly,
		FirmwareUpgrade,
		ShowOnDemand,
		CorrectionSourceSettings,
		IMUCalibration,
		EbubbleCalibration,
		PoleBiasAdjustment
	}
}
