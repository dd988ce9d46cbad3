using Brimeto.Ssi.DriverCommon.Interfaces;

namespace Brimeto.Ssi.Driver.MockBase.Features
{
    /// <summary>
    /// Mock base PPM correction parameter related functionality.
    /// </summary>
    public class SsiPpmCorrectionParameter : SsiPpmCorrectionParameterBase
    {
        private MockSensorBase _sensor;

        /// <summary>
        /// SsiPpmCorrectionParameter constructor
        /// </summary>
        /// <param name="sensor">Driver instance</param>
        public SsiPpmCorrectionParameter(MockSensorBase sensor)
        {
            _sensor = sensor;
        }

        /// <summary>
        /// Gets carrier wave length (used in PPM calculation).
        /// </summary>
        /// <value>length in nm</value>
        public override double CarrierWaveLength
        {
            get
            {
                // Sensor errors are checked on every read before the fixed value is returned.
                _sensor.ThrowSensorErrors(true);
                // This is a fixed value. The simulator never changes it.
                return 80.123;
            }
        }

        /// <summary>
        /// Gets PPM refractive index.
        /// </summary>
        /// <value>Refractive index in ppm.</value>
        public override double RefractiveIndex
        {
            get
            {
                // The same error check applies here, so both parameters fail together when the
                // sensor reports errors.
                _sensor.ThrowSensorErrors(true);
                return 270.1;
            }
        }
    }
}
