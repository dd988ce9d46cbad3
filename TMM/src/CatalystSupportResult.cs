using TMM.Model.Data;

namespace TMM
{
	/// <summary>
	/// How well a DA1 antenna is supported on this device.
	/// </summary>
	enum CatalystSupportResult
	{
		GOOD,			// The DA1 works as expected
		MARGINAL, 		// The DA1 works; but one or more satellites dropped out for a short time and GPS+GLONASS is not enough for RTK in this environment. RTK almost always works in openair environments once GAlileo is enabled.
		NOT_SUPPORTED,	// The DA1 is not connected
		UNKNOWN,		// Detected a DA1 but unknown which one
	}
}
