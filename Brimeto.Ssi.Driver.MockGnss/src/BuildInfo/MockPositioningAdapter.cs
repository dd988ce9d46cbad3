/*
 * Connects the mock sensor's simulator to the positioning interface: the constructor subscribes to
 * simulator observations and to sensor connection changes, start and stop calls drive the
 * simulator while stepping the shared streaming state through transitional values, and that state
 * decides which observations reach subscribers of the base class.
 */
using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning;
using Interfaces = Brimeto.Ssi.Interfaces;
using Connection = Brimeto.Ssi.Connection;

namespace BuildInfo
{
    /// <summary>
    /// Allows to positioning observations on MockSensor.
    /// </summary>
    internal class MockPositioningAdapter : SsiPositioningBase
    {
        private readonly MockSensor _sensor;
        public MockPositioningAdapter(MockSensor sensor) : base(sensor)
        {
            _sensor = sensor;
            _sensor.Simulator.NewPositioningObservations += SimulatorOnNewPositioningObservations;
            _sensor.ConnectionStateChanged += OnConnectionStateChanged;
        }

        private void OnConnectionStateChanged(object sender, Connection.ConnectionStateChangedEventArgs e)
        {
            // Every transition to Connected resets the state to Stopped, so simulator observations
            // are dropped until StartPositioning is called again.
            if (e.ConnectionState == Connection.ConnectionState.Connected)
                CurrentStreamingState = Interfaces.StreamingState.Stopped;
        }

        private void SimulatorOnNewPositioningObservations(object sender, Interfaces.Gnss.Positioning.PositioningObservationEventArgs e)
        {
            // Only the Started state forwards observations; while Start, Stop or Stopped is set
            // they are discarded.
            if (CurrentStreamingState == Interfaces.StreamingState.Started)
                OnNewPositioningObservations(sender, e);
        }

        /// <inheritdoc />
        public override System.Collections.Generic.IEnumerable<Interfaces.Gnss.Positioning.PositioningParameterType> ListSupportedPositioningParameterTypes()
        {
            yield return Interfaces.Gnss.Positioning.PositioningParameterType.MotionState;
        }

        /// <inheritdoc />
        public override Interfaces.Gnss.Positioning.IPositioningParameter CreatePositioningParameter(Interfaces.Gnss.Positioning.PositioningParameterType positioningParameterType)
        {
            if (!IsSupported(positioningParameterType))
                throw new System.ArgumentException("Given positioning parameter type is not supported.", "positioning parameter type");
            // A MotionState request yields a parameter preset to Static; any other type that
            // passes IsSupported falls through to null.
            if (positioningParameterType == Interfaces.Gnss.Positioning.PositioningParameterType.MotionState)
                return new PositioningParameterMotionState(Interfaces.Gnss.Positioning.MotionState.Static);
            return null;
        }

        /// <inheritdoc />
        public override void StartPositioning(Interfaces.Gnss.Positioning.PositioningSettings settings)
        {
            if (settings is null)
                throw new System.ArgumentNullException("Settings");
            // Sensor errors are checked before any state change, so if this throws the streaming
            // state stays as it was.
            _sensor.ThrowSensorErrors();
            CurrentStreamingState = Interfaces.StreamingState.Start;
            // If the simulator call throws, the state remains at the transitional Start value
            // rather than reaching Started.
            _sensor.Simulator.StartPositioning();
            CurrentStreamingState = Interfaces.StreamingState.Started;
        }

        /// <inheritdoc />
        public override void StopPositioning()
        {
            _sensor.ThrowSensorErrors();
            CurrentStreamingState = Interfaces.StreamingState.Stop;
            // Same ordering as starting: a throw here leaves the state at Stop.
            _sensor.Simulator.StopPositioning();
            CurrentStreamingState = Interfaces.StreamingState.Stopped;
        }
    }
}
