using System;
using Brimeto.Ssi.DriverCommon.Interfaces;

namespace Brimeto.Ssi.Driver.MockBase.Features
{
    /// <summary>
    /// Mock base pressure functionality.
    /// </summary>
    public class SsiPressure : SsiPressureBase
    {
        private readonly MockSensorBase _sensor;

        /// <summary>
        /// SsiPressure constructor
        /// </summary>
        /// <param name="sensor">Driver instance</param>
        public SsiPressure(MockSensorBase sensor)
        {
            _sensor = sensor;
        }

        /// <summary>
        /// Gets pressure in mbar.
        /// </summary>
        /// <returns>Mbar.</returns>
        public override double GetPressure()
        {
            _sensor.ThrowSensorErrors(true);
            var randomForTest = new Random();
            // NextDouble lies in [0, 1), so the result lies in [950, 1050) mbar. A new
            // clock-seeded Random on each call can return identical values when calls come close
            // together.
            return ((randomForTest.NextDouble() - 0.5)*100.0) + 1000.0;
        }
    }
}
