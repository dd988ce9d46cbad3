namespace TMM
{
	// Instrument types used in point measurement form
	public enum InstrumentType
	{
		/// <summary>
		/// Order matters: stored values are the positions, and 0 must stay CatalystDA1.
		/// </summary>
		CatalystDA1,			// Catalyst antenna (iOS and Android). Must be first because flutter expects 0 for default value
		RSeries,				// Brimeto R-series via bluetooth (Android only)
		SpSeriesSerial,			// Brimeto SP-series via serial bluetooth (Android only)
		EM100,					// Measuring unit via bluetooth (Android and iOS)
		NONE,
		External
	}
}
