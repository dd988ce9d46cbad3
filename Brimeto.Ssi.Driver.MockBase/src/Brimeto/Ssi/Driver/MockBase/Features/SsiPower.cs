/*
 * Simulates two internal batteries and an external charger, advanced one step per simulator
 * InstrumentTimerTicks event. Battery A is the first current source, and each tick lowers the
 * current battery's level by one. When A is empty, B takes over; when B is empty, external power
 * takes over and both batteries are marked Charging. On external power both levels rise by one per
 * tick until A reaches 100; then both stop charging and A is current again. Ticks raise
 * OnCurrentPowerSourceChanged with the sensor as sender, even when only a level changed.
 */
using System;
using System.Collections.Generic;
using Brimeto.Ssi.DriverCommon.Interfaces.Power;
using Brimeto.Ssi.Interfaces.Power;

namespace Brimeto.Ssi.Driver.MockBase.Features
{
    /// <summary>
    /// Mock base power state and battery related functionality.
    /// </summary>
    public class SsiPower : SsiPowerBase
    {
        #region Battery simulating

        private class SimulatedBattery : InternalBattery
        {
            public SimulatedBattery(string name)
                : base(name, 100, BatteryChargingState.Stopped, BatteryState.InUse)
            {
            }

            /// <summary>
            /// A level below 5 reports Discharged, 5 to 19 reports Low, and 20 and above reports
            /// InUse; for example, 4 is Discharged, 19 is Low and 20 is InUse.
            /// </summary>
            protected override BatteryState GetStateInternal()
            {
                if (Level < 5)
                {
                    return BatteryState.Discharged;
                }
                if (Level < 20)
                {
                    return BatteryState.Low;
                }
                return BatteryState.InUse;
            }
        }

        #endregion

        private readonly InternalBattery _internalBattery1;
        private readonly InternalBattery _internalBattery2;
        private readonly ExternalPower _externalPower;
        private readonly MockSensorBase _sensor;
        private bool _charging;

        /// <summary>
        /// SsiPower constructor
        /// </summary>
        /// <param name="sensor">Driver instance</param>
        public SsiPower(MockSensorBase sensor)
        {
            _internalBattery1 = new SimulatedBattery("Internal A");
            _internalBattery2 = new SimulatedBattery("Internal B");
            _externalPower = new ExternalPower("Charger", ExternalPowerState.Ok);

            _sensor = sensor;

            CurrentPowerSource = _internalBattery1;
            // After construction, only this tick handler changes battery levels or the current
            // source in the shown code.
            _sensor.Simulator.InstrumentTimerTicks += Simulate_UpdateBatteries;
        }

        /// <summary>
        /// Lists supported power sources.
        /// </summary>
        /// <typeparam name="TPowerSource">Power source type.</typeparam>
        /// <returns>List of sources.</returns>
        public override IEnumerable<TPowerSource> GetPowerSources<TPowerSource>()
        {
            // Matches the exact type argument, so asking for a base class or interface of these
            // sources yields an empty sequence.
            if (typeof(TPowerSource) == typeof(InternalBattery))
            {
                // Battery A is always listed before battery B.
                yield return _internalBattery1 as TPowerSource;
                yield return _internalBattery2 as TPowerSource;
            }
            else if (typeof(TPowerSource) == typeof(ExternalPower))
            {
                yield return _externalPower as TPowerSource;
            }
        }

        private void Simulate_UpdateBatteries(object sender, EventArgs e)
        {
            var externalPower = CurrentPowerSource as ExternalPower;
            if (externalPower != null)
            {
                // Both batteries had reached zero before the switch to external power, so in this
                // cycle they rise in step and only battery A's level is checked.
                _internalBattery1.Level++;
                _internalBattery2.Level++;

                // At 100 charging ends, but execution continues into the internal-battery branch
                // in the same tick. Battery A drops straight to 99 and the event is raised a
                // second time.
                if (_internalBattery1.Level == 100)
                {
                    _internalBattery1.ChargingState = BatteryChargingState.Stopped;
                    _internalBattery2.ChargingState = BatteryChargingState.Stopped;
                    CurrentPowerSource = _internalBattery1;
                    _charging = false;
                }

                OnCurrentPowerSourceChanged(
                    _sensor,
                    new PowerSourceEventArgs(CurrentPowerSource)
                    );
            }

            var internalBattery = CurrentPowerSource as InternalBattery;
            // When the current source is not an internal battery, nothing more happens this tick.
            if (internalBattery == null)
            {
                return;
            }

            // Switching source takes a tick of its own: the tick that finds level 0 changes the
            // source without draining the next battery.
            if (internalBattery.Level != 0)
            {
                internalBattery.Level--;
                OnCurrentPowerSourceChanged(
                    _sensor,
                    new PowerSourceEventArgs(CurrentPowerSource)
                    );
                return;
            }

            if (internalBattery == _internalBattery1)
            {
                CurrentPowerSource = _internalBattery2;
                OnCurrentPowerSourceChanged(
                    _sensor,
                    new PowerSourceEventArgs(CurrentPowerSource)
                    );
                return;
            }

            // Reached only when battery B is empty: the charger becomes the source and both
            // batteries are marked Charging.
            CurrentPowerSource = _externalPower;
            _internalBattery1.ChargingState = BatteryChargingState.Charging;
            _internalBattery2.ChargingState = BatteryChargingState.Charging;
            _charging = true;
            OnCurrentPowerSourceChanged(
                _sensor,
                new PowerSourceEventArgs(CurrentPowerSource)
                );
        }
    }
}
