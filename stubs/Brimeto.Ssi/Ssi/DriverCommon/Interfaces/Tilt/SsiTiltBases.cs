// Stand-in for the vendor GNSS SDK: driver bases of the tilt and tilt compensator features (Brimeto.Ssi.DriverCommon.Interfaces.Tilt).
using System;
using System.Collections.Generic;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Tilt;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Tilt
{
	public abstract class SsiTiltBase : ISsiInterface
	{
		public StreamingState StreamingState { get; protected set; }

		public event EventHandler<TiltChangedEventArgs> TiltChanged;

		public event EventHandler<TiltStateChangedEventArgs> TiltStateChanged;

		public abstract IEnumerable<TiltState> ListSupportedTiltStates();
		public abstract LevelTilt GetTilt();
		public abstract void StartStreamingTiltValues();

		protected void OnTiltChanged(TiltChangedEventArgs e)
		{
			TiltChanged?.Invoke(this, e);
		}

		protected void OnTiltStateChanged(TiltStateChangedEventArgs e)
		{
			TiltStateChanged?.Invoke(this, e);
		}
	}

	public abstract class SsiTiltCompensatorBase : ISsiInterface
	{
		public abstract bool IsCompensatorEnabled { get; }
		public abstract void EnableCompensator();
		public abstract void DisableCompensator();
	}
}
