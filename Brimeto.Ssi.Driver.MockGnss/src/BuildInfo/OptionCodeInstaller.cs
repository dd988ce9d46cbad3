/*
 * Validates an option code and hands it to the mock sensor's simulator to apply.
 */
using System;
using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss;

namespace BuildInfo
{
    /// <summary>
    /// Allows to install option codes on the MockSensor.
    /// </summary>
    internal class OptionCodeInstaller : SsiOptionCodeBase
    {
        private readonly MockSensor _sensor;

        public OptionCodeInstaller(MockSensor sensor)
        {
            _sensor = sensor;
        }


        /// <inheritdoc />
        public override void InstallOptionCode(string code)
        {
            if (code is null)
                throw new ArgumentNullException("Code");
            if (code == string.Empty)
                throw new ArgumentException("Parameter must not be an empty string.", "Code");
            // Null and empty codes are rejected before sensor errors are checked, so argument
            // exceptions take precedence; the simulator is reached only if this check returns
            // normally.
            _sensor.ThrowSensorErrors();
            _sensor.Simulator.ApplyOptionCode(code);
        }
    }
}
