// Stand-in for the vendor GNSS SDK: level tilt (Brimeto.Ssi.Interfaces.Tilt).
using System;

namespace Brimeto.Ssi.Interfaces.Tilt
{
	public enum TiltState
	{
		Invalid,
		Valid,
		WithinTiltSensorRange,
		BeyondTiltSensorRange
	}

	/// <summary>
	/// Tilt about the two axes, in radians.
	/// </summary>
	public class LevelTilt
	{
		public LevelTilt(TiltState state, double yAngle, double xAngle)
		{
			State = state;
		}

		public TiltState State { get; }
	}

	public class TiltChangedEventArgs : EventArgs
	{
		public TiltChangedEventArgs(LevelTilt tilt)
		{
			Tilt = tilt;
		}

		public LevelTilt Tilt { get; }
	}

	public class TiltStateChangedEventArgs : EventArgs
	{
		public TiltStateChangedEventArgs(TiltState state)
		{
		}
	}
}
