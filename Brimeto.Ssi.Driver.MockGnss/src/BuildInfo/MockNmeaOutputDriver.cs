/*
 * Simulated NMEA output driver. It lists five fixed device ports and creates an OutputSettings
 * object for a requested port. Configuring output validates the argument, runs ThrowSensorErrors
 * and pauses. The settings are not passed to the simulator.
 */
using System.Collections.Generic;
using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.NMEA;
using Brimeto.Ssi.Interfaces.Gnss.NMEAOutput;
using System;

namespace BuildInfo
{
    internal class MockNmeaOutputDriver : SsiNmeaOutputBetaBase
    {
        private readonly MockSensor _sensor;

        public MockNmeaOutputDriver(MockSensor sensor)
        {
            _sensor = sensor;
        }

        public override IEnumerable<NmeaDevicePort> ListSupportedNmeaDevicePort()
        {
            // Deferred as an iterator, so sensor errors are raised when the caller starts
            // enumerating the ports.
            _sensor.ThrowSensorErrors();
            yield return NmeaDevicePort.BluetoothOne;
            yield return NmeaDevicePort.BluetoothTwo;
            yield return NmeaDevicePort.BluetoothThree;
            yield return NmeaDevicePort.SerialOne;
            yield return NmeaDevicePort.SerialTwo;
        }        

        public override void ConfigureNmeaOutput(INmeaOutputSettings outputSettings)
        {
            if (outputSettings == null)
                throw new ArgumentNullException("outputSettings");

            _sensor.ThrowSensorErrors();
            // Nothing is applied. The call only blocks through the mock base's WaitTimeOut with
            // 200.
            Brimeto.Ssi.Driver.MockBase.MockSimulatorBase.WaitTimeOut(200);
        }

        public override INmeaOutputSettings CreateNmeaOutputSettings(NmeaDevicePort nmeaDevicePort)
        {
            if (nmeaDevicePort == null)
                throw new ArgumentNullException("nmeaDevicePort");

            _sensor.ThrowSensorErrors();
            // Each call returns a fresh settings object bound to the given port.
            return new OutputSettings(nmeaDevicePort);
        }        
    }
}
