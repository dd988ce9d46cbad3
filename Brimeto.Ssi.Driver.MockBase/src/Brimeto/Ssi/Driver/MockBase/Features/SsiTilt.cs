using System.Collections.Generic;
using Brimeto.Ssi.DriverCommon.Interfaces.Tilt;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Tilt;

namespace Brimeto.Ssi.Driver.MockBase.Features
{
	/// <summary>
	/// Mock for SsiTilt feature implementation.
	/// </summary>
	public class SsiTilt : SsiTiltBase
	{
		private readonly MockSensorBase _sensor;
		private bool _isStreaming;
		private TiltState _lastTiltState;

		/// <summary>
		/// Constructor.
		/// </summary>
		public SsiTilt(MockSensorBase sensor)
		{
			this._sensor = sensor;
			// Subscribed once for the object's lifetime, so tilt-state changes are tracked even
			// before streaming starts.
			this._sensor.Simulator.TiltChanged += SimulatorTiltChanged;
			this._isStreaming = false;
		}

		/// <summary>
		/// List supported tilt states.
		/// </summary>
		/// <returns></returns>
		public override IEnumerable<TiltState> ListSupportedTiltStates()
		{
			yield return TiltState.Invalid;
			yield return TiltState.Valid;
		}

		/// <summary>
		/// Get the leveling needed to compensate the tilt.
		/// </summary>
		/// <returns></returns>
		public override LevelTilt GetTilt()
		{
			_sensor.ThrowSensorErrors();
			return this._sensor.Simulator.GetTilt();
		}

		/// <summary>
		/// Start streaming of tilt values.
		/// </summary>
		public override void StartStreamingTiltValues()
		{
			this._sensor.ThrowSensorErrors();
			// Streaming starts immediately, so the state goes straight from Started to Finished
			// while the flag stays set.
			this.StreamingState = StreamingState.Started;
			_isStreaming = true;
			this.StreamingState = StreamingState.Finished;
		}

		private void SimulatorTiltChanged(object sender, TiltChangedEventArgs e)
		{
			// Value events are forwarded only once streaming has begun; nothing here clears the
			// flag.
			if (this._isStreaming)
			{
				this.OnTiltChanged(e);
			}

			// _lastTiltState starts at TiltState's default, so the first event raises a state
			// change only if its state differs from that default.
			if (_lastTiltState != e.Tilt.State)
			{
				this.OnTiltStateChanged(new TiltStateChangedEventArgs(e.Tilt.State));
				_lastTiltState = e.Tilt.State;
			}
		}
	}
}
