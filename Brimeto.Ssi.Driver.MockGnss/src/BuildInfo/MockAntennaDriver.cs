/*
 * Exposes the simulated GNSS antenna through the shared MockSensor's simulator. Reads build a new
 * antenna object from the simulator's getters, and writes push identity and height back into it.
 * Each public call first runs ThrowSensorErrors, so an error state set on the sensor surfaces here
 * before any simulator access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Antenna;
using Brimeto.Ssi.Interfaces.Gnss.Antenna;

namespace BuildInfo
{
    internal class MockAntennaDriver : SsiAntennaBase
    {
        private readonly MockSensor _sensor;

        public MockAntennaDriver(MockSensor sensor)
        {
            _sensor = sensor;
        }

        public override IAntenna GetAntenna(AntennaType type)
        {
            if (!IsSupported(type))
                throw new ArgumentException("Given antenna type is not supported", "type");

            _sensor.ThrowSensorErrors();
            if (!IsSupported(type))
                throw new ArgumentException("Given antenna type is not supported", "type");

            // The internal antenna takes type, serial and height from the simulator's internal
            // getters, and it offers every MeasurementMethod value.
            if (type == AntennaType.Internal)
                return new AntennaInternal(
                    _sensor.Simulator.GetInternalAntennaType(),
                    _sensor.Simulator.GetInternalAntennaSn(),
                    _sensor.Simulator.GetInternalAntennaHeight(),
                    Enum.GetValues(typeof(MeasurementMethod)).Cast<MeasurementMethod>());
            // The external antenna reads the simulator's last-set type and serial and its height,
            // which are the values SetAntenna writes for external antennas.
            if (type == AntennaType.External)
                return new AntennaExternal(
                    _sensor.Simulator.GetAntennaTypeLastSet(),
                    _sensor.Simulator.GetAntennaSnLastSet(),
                    _sensor.Simulator.GetAntennaHeight(),
                    Enum.GetValues(typeof(MeasurementMethod)).Cast<MeasurementMethod>());

            // Reached only if a type passes IsSupported but is neither Internal nor External.
            throw new ArgumentException("Unknown antenna type", "type");
        }

        public override IEnumerable<AntennaType> ListSupportedAntennaTypes()
        {
            // Because this is an iterator, the error check runs on first enumeration, not when the
            // method is called.
            _sensor.ThrowSensorErrors();
            yield return AntennaType.Internal;
            yield return AntennaType.External;
        }

        public override void SetAntenna(IAntenna antenna)
        {
            if (antenna == null)
                throw new ArgumentNullException("Antenna");

            _sensor.ThrowSensorErrors();
            // External antennas must be AntennaExternal instances, because ID and SerialNumber are
            // read through casts. Any other type updates only the internal height, and its
            // identity is ignored.
            if (antenna.Type == AntennaType.External)
            {
                _sensor.Simulator.SetAntennaIdentity(((AntennaExternal)antenna).ID, ((AntennaExternal)antenna).SerialNumber);
                _sensor.Simulator.SetAntennaHeight(antenna.HeightConfiguration);
            }
            else
                _sensor.Simulator.SetInternalAntennaHeight(antenna.HeightConfiguration);

            return;
        }
    }
}
