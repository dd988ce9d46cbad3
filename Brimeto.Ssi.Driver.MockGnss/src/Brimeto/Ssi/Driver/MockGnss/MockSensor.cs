/*
 * Defines a mock GNSS sensor that passes its MockSimulator to the base class and also keeps it for
 * its own use. On each connection the base handling runs first and then the simulator is reset.
 * Its feature interfaces are listed lazily in a fixed order.
 */
using System.Collections.Generic;
using BuildInfo;
using Brimeto.Ssi.Driver.MockBase;
using Brimeto.Ssi.Driver.MockBase.Features;
using Brimeto.Ssi.Driver.MockGnss.Features;

namespace Brimeto.Ssi.Driver.MockGnss
{
    /// <summary>
    /// Mock sensor class
    /// </summary>
    public class MockSensor : MockSensorBase
    {
        MockSimulator gnssSimulator;

        /// <summary>
        /// Constructor for a sensor
        /// </summary>
        internal MockSensor(MockDriverBase driver, MockSimulator gnsssimulator) : base(driver, gnsssimulator)
        {
            Simulator = gnsssimulator;
        }

        /// <inheritdoc />
        protected override void OnConnected()
        {
            base.OnConnected();
            // Reset runs only after the base connection handling has finished.
            Simulator.Reset();
        }

        public MockSimulator Simulator
        {
            get
            {
                return gnssSimulator;
            }
            // Only the constructor assigns this, so it stays the same instance that was passed to
            // the base class.
            private set
            {
                gnssSimulator = value;
            }
        }

        /// <inheritdoc />
        protected override IEnumerable<ISsiInterface> CreateInterfaces()
        {
            // Because of yield return, each enumeration creates new interface objects, in this
            // order.
            yield return new SsiSensorProperties(this);
            yield return new SsiPower(this);
            yield return new OptionCodeInstaller(this);
            yield return new MockAntennaDriver(this);
            yield return new RtxQuickStartDriver(this);
            yield return new MockPositioningAdapter(this);
            yield return new MockElectronicBubbleDriver(this);
            yield return new RtkDriver(this);
            yield return new SatellitesDriver(this);
            yield return new MockNmeaOutputDriver(this);
            // Unlike the others, this one gets no reference to the sensor.
            yield return new SsiSubscriptions();
        }
    }
}
