/*
 * Adapts the mock sensor's simulator to the joystick feature: it offers two turn types, builds
 * default turn objects for them, and forwards start and stop requests to the simulator while
 * keeping TurningState in step. StartJoystick validates the turn, checks for sensor errors, then
 * dispatches on the turn's Type to the matching simulator overload. Both start and stop check
 * sensor errors before touching TurningState, so such an error leaves the state unchanged.
 */
using System;
using System.Collections.Generic;
using Brimeto.Ssi.DriverCommon.Interfaces.Joystick;
using Brimeto.Ssi.Interfaces.Joystick;

namespace Brimeto.Ssi.Driver.MockBase.Features
{
    /// <summary>
    /// Joystick for mock base driver
    /// </summary>
    public class SsiJoystick : SsiJoystickBase
    {
        private readonly MockSensorBase _sensor;

        /// <summary>
        /// SsiJoystick constructor
        /// </summary>
        /// <param name="sensor">Driver instance</param>
        public SsiJoystick(MockSensorBase sensor)
        {
            _sensor = sensor;
        }

        /// <summary>
        /// Lists supported turn types.
        /// </summary>
        /// <returns>List of supported turn types.</returns>
        public override IEnumerable<JoystickTurnType> ListSupportedTurnTypes()
        {
            // Preset is yielded before Open, so callers enumerating the list see that order.
            yield return JoystickTurnType.Preset;
            yield return JoystickTurnType.Open;
        }

        /// <summary>
        /// Create supported turn type.
        /// </summary>
        /// <param name="turnType">Turn type.</param>
        /// <returns>Turn object.</returns>
        public override IJoystickTurn CreateTurn(JoystickTurnType turnType)
        {
            if (!IsSupported(turnType))
            {
                throw new ArgumentException(
                    "Unsupported turn type. Use ListSupportedTurnTypes() to get supported types.",
                    "Turn type");
            }

            switch (turnType)
            {
                case JoystickTurnType.Open:
                    return new JoystickTurnVariableDirection(1.0);
                case JoystickTurnType.Preset:
                    return new JoystickTurnPresetDirection(1.0);
                default:
                    // Validation runs before this switch, so this branch is reached only if
                    // IsSupported accepts a type other than Open or Preset.
                    throw new ArgumentOutOfRangeException(turnType.ToString());
            }
        }

        /// <summary>
        /// Starts rotating.
        /// </summary>
        /// <param name="turn">Rotation instruction.</param>
        public override void StartJoystick(IJoystickTurn turn)
        {
            if (turn == null)
            {
                throw new ArgumentNullException("turn");
            }
            // A turn built elsewhere is checked again here, because its Type decides which cast
            // StartJoystickInternal performs.
            if (!IsSupported(turn.Type))
            {
                throw new ArgumentException("Given joystick turn is not supported.", "turn");
            }

            _sensor.ThrowSensorErrors();
            try
            {
                // Starting is set inside the try, so any failure during dispatch, including a bad
                // cast, leaves the state at Error. The exception is then rethrown with its stack
                // intact.
                TurningState = TurningState.Starting;
                StartJoystickInternal(turn);
            }
            catch
            {
                TurningState = TurningState.Error;
                throw;
            }
            // Started is reached only when dispatch returns normally.
            TurningState = TurningState.Started;
        }

        /// <summary>
        /// Stops rotating.
        /// </summary>
        public override void StopJoystick()
        {
            _sensor.ThrowSensorErrors();
            try
            {
                TurningState = TurningState.Stopping;
                _sensor.Simulator.StopJoystick();
                TurningState = TurningState.Stopped;
            }
            catch
            {
                // A failed stop puts the state back to Started rather than Error, so the joystick
                // is treated as still turning.
                TurningState = TurningState.Started;
                throw;
            }
        }

        private void StartJoystickInternal(IJoystickTurn turn)
        {
            // Types other than Open and Preset fall through without calling the simulator.
            switch (turn.Type)
            {
                case JoystickTurnType.Open:
                    // The cast relies on turn.Type. An object that reports Open but does not
                    // implement the variable-direction interface throws InvalidCastException,
                    // which StartJoystick turns into the Error state.
                    var openTurn = (IJoystickTurnVariableDirection) turn;
                    _sensor.Simulator.StartJoystick(openTurn.HorizontalSpeed, openTurn.VerticalSpeed);
                    break;
                case JoystickTurnType.Preset:
                    var presetTurn = (IJoystickTurnPresetDirection) turn;
                    // Speed is scaled to a whole-number percentage, and the int cast truncates
                    // toward zero: 1.0 gives 100 and 0.456 gives 45.
                    _sensor.Simulator.StartJoystick(presetTurn.Preset, (int) (presetTurn.Speed*100));
                    break;
            }
        }
    }
}
