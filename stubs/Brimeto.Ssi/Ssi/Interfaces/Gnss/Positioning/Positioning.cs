// Stand-in for the vendor GNSS SDK: positioning interface, solution types and settings (Brimeto.Ssi.Interfaces.Gnss.Positioning).
using System;

namespace Brimeto.Ssi.Interfaces.Gnss.Positioning
{
	/// <summary>
	/// Solution types. The app and the simulated receiver spell them in several ways; aliases share
	/// one value so that every switch over them stays valid.
	/// </summary>
	public enum SolutionType
	{
		Unknown = 0,
		Invalid = 0,
		None = 1,
		Autonomous = 2,
		AUTONOMOUS = 2,
		Code = 2,
		Sbas = 3,
		SBAS = 3,
		SbasAidedPosition = 3,
		FloatSBAS = 3,
		DgpsAidedPosition = 4,
		DIFFERENTIAL = 4,
		BeaconDgps = 5,
		PredictedDgpsAidedPosition = 6,
		Omnistar = 7,
		Wadgps = 8,
		RtkFloat = 9,
		RTK = 9,
		FloatRtk = 9,
		FloatRTK = 9,
		FixedRtk = 10,
		RTK_FIXED = 10,
		RTKFixed = 10,
		Fixed = 10,
		OtfFixed = 11,
		RTK_HD = 12,
		RTX = 13,
		RTX_METROPOLIS = 13,
		RTX_CODE = 14,
		XFILL = 15,
		XFILL_RTX = 16,
		Itra = 17,
		FloatPP = 18
	}

	public enum RTXPositionType
	{
		NoPosition,
		Rtx,
		RtxFast,
		RtxTerrastar
	}

	public enum DiffMode
	{
		FixNotAvailable,
		AutonomousGps,
		DGpsFix,
		DiffCorrected
	}

	public enum PositioningParameterType
	{
		MotionState
	}

	public enum MotionState
	{
		Static,
		Kinematic
	}

	public interface IPositioningParameter
	{
	}

	public class PositioningSettings
	{
	}

	public interface ISsiPositioning : ISsiInterface
	{
		event EventHandler<PositioningObservationEventArgs> NewPositioningObservations;
		void StartPositioning(PositioningSettings settings);
		IAsyncResult BeginStopPositioning(AsyncCallback callback);
		void EndStopPositioning(IAsyncResult asyncResult);
	}
}
