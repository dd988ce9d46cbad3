using Brimeto.Ssi.DriverCommon.Interfaces.Tilt;

namespace Brimeto.Ssi.Driver.MockBase.Features
{
    /// <summary>
    /// This class allows the tilt compensation functionality to be used in different ways for different instrument/sensor usages.
    /// </summary>
    /// <seealso cref="SsiTiltCompensatorBase" />
    public class SsiTiltCompensator : SsiTiltCompensatorBase
    {
        private readonly MockSensorBase _sensor;
        /// <summary>
        /// This in-memory flag is the only record of the state, and each new instance starts
        /// disabled.
        /// </summary>
        private bool _isCompensatorEnabled = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="SsiTiltCompensator" /> class.
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        public SsiTiltCompensator(MockSensorBase sensor)
        {
            _sensor = sensor;
            _isCompensatorEnabled = false;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is tilt compensator enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is tilt compensator enabled; otherwise, <c>false</c>.
        /// </value>
        public override bool IsCompensatorEnabled
        {
            get
            {
                // Faults are reported on reads too; if this throws, no state is returned.
                _sensor.ThrowSensorErrors();
                return _isCompensatorEnabled;
            }
        }
        /// <summary>
        /// Enables the tilt compensator subsystem.
        /// </summary>
        public override void EnableCompensator()
        {
            // Sensor faults are checked before the flag is set, so if this call throws, the
            // compensator state is left as it was.
            _sensor.ThrowSensorErrors();
            _isCompensatorEnabled = true;
        }
        /// <summary>
        /// Disables the tilt compensator subsystem.
        /// </summary>
        public override void DisableCompensator()
        {
            _sensor.ThrowSensorErrors();
            _isCompensatorEnabled = false;
        }
    }
}
