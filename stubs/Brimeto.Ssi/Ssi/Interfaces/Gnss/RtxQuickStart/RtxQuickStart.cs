// Stand-in for the vendor GNSS SDK: RTX quick start state (Brimeto.Ssi.Interfaces.Gnss.RtxQuickStart).
namespace Brimeto.Ssi.Interfaces.Gnss.RtxQuickStart
{
	public enum RtxInitializationState
	{
		NotInProgress,
		InProgress,
		Completed,
		Failed
	}
}
