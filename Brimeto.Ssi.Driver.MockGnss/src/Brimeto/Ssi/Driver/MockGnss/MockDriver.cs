using BuildInfo;
using Brimeto.Ssi.Driver.MockBase;

namespace Brimeto.Ssi.Driver.MockGnss
{
    /// <summary>
    /// mock driver implementation class
    /// </summary>
    [SensorDriverAttribute(typeof(DriverInformation))]
    public class MockDriver : MockDriverBase
    {
        /// <summary>
        /// Constructor for the Driver.
        /// </summary>
        /// <param name="license">The license used to open this driver.</param>
        private MockDriver(IApplicationLicense license)
            : base(license)
        {
        }

        /// <inheritdoc />
        protected override IDriverInformation CreateDriverInformation()
        {
            // A new DriverInformation is returned on each call; every instance reports the same
            // constant values.
            return new DriverInformation();
        }

        /// <inheritdoc />
        protected override ISensor CreateSensorInternal()
        {
            // Each sensor gets its own new MockSimulator, so sensors created from this driver do
            // not share simulator state.
            return new MockSensor(this, new MockSimulator());
        }
    }
}
