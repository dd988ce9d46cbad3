/*
 * Bridges the simulator's electronic bubble to the driver base class. Simulator events for bubble
 * state and tilt values are relayed as base change notifications. Polled reads, streaming start
 * and calibration-age queries go to the simulator, and all of them except SetCalibrationAgeLimit
 * first run ThrowSensorErrors.
 */
using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Gnss;
using Brimeto.Ssi.Interfaces.Gnss.ElectronicBubble;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss;

namespace BuildInfo
{
    internal class MockElectronicBubbleDriver : SsiElectronicBubbleBase
    {
        private readonly MockSensor _sensor;

        public MockElectronicBubbleDriver(MockSensor sensor)
            : base(MotionSensorState.NotAvailable)
        {
            _sensor = sensor;
            // Subscribed once per driver instance, so each simulator event reaches this driver's
            // listeners through the base On… methods.
            _sensor.Simulator.NewElectronicBubbleState += HandleNewElectronicBubbleState;
            _sensor.Simulator.NewTiltValues += HandleNewTiltValues;
        }

        private void HandleNewTiltValues(object sender, TiltValuesChangedEventArgs e)
        {
            OnTiltValuesChanged(e.TiltValues);
        }

        private void HandleNewElectronicBubbleState(object sender, ElectronicBubbleStateChangedEventArgs e)
        {
            OnElectronicBubbleStateChanged(e.ElectronicBubbleState);
        }

        public override TiltValues GetTiltValues()
        {
            _sensor.ThrowSensorErrors();
            // Polled values come from the simulator's random generator, separately from the
            // streamed event values.
            return _sensor.Simulator.GetRandomTiltValues();
        }

        public override void StartStreamingTiltValues()
        {
            _sensor.ThrowSensorErrors();
            // State goes to Stopped before enabling. If EnableTiltValues throws, the driver
            // reports Stopped rather than Streaming.
            StreamingState = StreamingState.Stopped;
            _sensor.Simulator.EnableTiltValues();
            StreamingState = StreamingState.Streaming;
        }

        public override void StartStreamingTiltValues(PositionRate tiltRate)
        {
            _sensor.ThrowSensorErrors();
            StreamingState = StreamingState.Stopped;
            _sensor.Simulator.EnableTiltValues();
            StreamingState = StreamingState.Streaming;
        }

        public override void SetCalibrationAgeLimit(int calibrationAgeLimit)
        {
            _sensor.Simulator.SetHoursLimit(calibrationAgeLimit);
        }

        public override CalibrationAgeInformation GetCalibrationAgeInformation()
        {
            _sensor.ThrowSensorErrors();
            // Pairs the simulator's current time with the limit stored by SetCalibrationAgeLimit.
            return new CalibrationAgeInformation(
                _sensor.Simulator.GetCurrentTime(),
                _sensor.Simulator.GetHoursLimit());
        }
    }
}
