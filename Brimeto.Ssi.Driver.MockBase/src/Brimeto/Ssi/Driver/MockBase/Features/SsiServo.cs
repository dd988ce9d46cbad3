using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.DriverCommon.Interfaces.Servo;
using Brimeto.Ssi.Interfaces.Servo;

namespace Brimeto.Ssi.Driver.MockBase.Features
{
	/// <summary>
	/// Mock for SsiServo feature implementation.
	/// </summary>
	public class SsiServo : SsiServoBase
	{
		private readonly MockSensorBase _sensor;
		private bool _isTurnToCanceled;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="sensor">Sensor object.</param>
		public SsiServo(MockSensorBase sensor)
		{
			this._sensor = sensor;
		}
		
		/// <summary>
		/// Create a turn to feature within the feature type.
		/// </summary>
		/// <param name="turnToFeatureType"></param>
		/// <returns></returns>
		public override ITurnToFeature CreateTurnToFeature(TurnToFeatureType turnToFeatureType)
		{
			throw new ArgumentException("Turn to feature type is not supported.", "Turn to feature type");
		}

		/// <summary>
		/// Send the servo to a direction or coordinate using a turn to parameter.
		/// </summary>
		/// <param name="parameter">The turn to parameter.</param>
		public override void TurnTo(ITurnToParameter parameter)
		{
			if (parameter == null)
			{
				throw new ArgumentNullException("Parameter");
			}

			TurnTo(new TurnToSettings(parameter));
		}

		/// <summary>
		/// Send the servo to a direction or coordinate using turn to settings. 
		/// </summary>
		/// <param name="turnToSettings">The turn to settings.</param>
		public override void TurnTo(TurnToSettings turnToSettings)
		{
			// Delay as long as BM35L-122 is missing.
			// BM35L-122: Drivers for 'mock' targets seem to be missing a delay in 'turnTo'.

			// Clears flag if operation is canceled
			_isTurnToCanceled = false;

			if (turnToSettings == null)
			{
				throw new ArgumentNullException("Turn to settings.");
			}

			this._sensor.ThrowSensorErrors();

			// The finally block always sets Idle, even after a cancel or an unsupported parameter,
			// so listeners always see Ongoing followed by Idle.
			try
			{
				// Sends set TurnToState to ongoing event for starting turn to process.
				this.TurnToState = TurnToState.Ongoing;

				// Select parameter type.
				var tpa = turnToSettings.Parameter as ITurnToParameterAngle;

				// Gets the busy time
				MockSimulatorBase.WaitTimeOut(500);

				// Only a cancel that arrives during the 500 ms wait stops the turn; a cancel after
				// this check doesn't, and one issued before TurnTo starts is lost when the flag is
				// reset.
				if (_isTurnToCanceled)
				{
					throw new OperationCanceledException("Operation has been canceled.");
				}

				// Only angle parameters are supported, so any other parameter type throws after
				// the busy wait, once the state has already gone to Ongoing.
				if (tpa != null)
				{
					this._sensor.Simulator.TurnTo(tpa.Angles);
				}
				else
				{
					throw new ArgumentException("Unsupported ITurnToParameter.", "Turn to settings");
				}
				// Stops before IDLE state.
				MockSimulatorBase.WaitTimeOut(200);
			}
			finally
			{
				// Sends IDLE state when operation is either successfully completed or canceled
				this.TurnToState = TurnToState.Idle;
			}
		}

		/// <summary>
		/// Cancel an ongoing turn to process. 
		/// </summary>
		public override void CancelTurnTo()
		{
			this._sensor.ThrowSensorErrors(true);
			_isTurnToCanceled = true;
		}

		/// <summary>
		/// List supported turn to parameter types.
		/// </summary>
		/// <returns></returns>
		public override IEnumerable<TurnToParameterType> ListSupportedTurnToParameterTypes()
		{
			// Yields the type's default value, not Angle explicitly; CreateTurnToParameter only
			// accepts Angle.
			yield return new TurnToParameterType();
		}
		
		/// <summary>
		/// List all supported turn to feature types based on a turn to parameter type.
		/// </summary>
		/// <param name="turnToParameterType"></param>
		/// <returns></returns>
		public override IEnumerable<TurnToFeatureType> ListSupportedTurnToFeatureTypes(TurnToParameterType turnToParameterType)
		{
			// No turn-to feature types are supported, matching CreateTurnToFeature, which always
			// throws.
			return Enumerable.Empty<TurnToFeatureType>();
		}

		/// <summary>
		/// Create a turn to parameter for the specified type.
		/// </summary>
		/// <param name="turnToParameterType">The type of parameter to create.</param>
		/// <returns></returns>
		public override ITurnToParameter CreateTurnToParameter(TurnToParameterType turnToParameterType)
		{
			if (turnToParameterType != TurnToParameterType.Angle)
			{
				throw new ArgumentException("Unsupported turn to parameter.", "turn to parameter type");
			}

			// Placeholder angles 0, π, π and 2π; callers are expected to overwrite them before
			// TurnTo.
			return new TurnToParameterAngle(0, Math.PI, Math.PI, 2 * Math.PI);
		}
	}
}
