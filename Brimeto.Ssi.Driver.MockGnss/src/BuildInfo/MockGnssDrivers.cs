/*
 * Two mock GNSS drivers share one MockSensor and are driven by events from its Simulator: an RTX
 * quick-start driver and a satellites driver. Each constructor subscribes to a simulator event.
 * From then on, positioning observations refresh a cached coordinate, and satellite updates are
 * forwarded only while streaming is on. Most operations call ThrowSensorErrors on the sensor
 * before doing anything else, so sensor faults surface first. The satellite mask is read from and
 * written to the simulator, and incoming mask parameters are merged over the simulator's current
 * values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Brimeto.Ssi;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.Driver.MockGnss;
using Brimeto.Ssi.DriverCommon;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Gnss;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.Interfaces.Gnss.RtxQuickStart;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;

namespace BuildInfo
{
    /// <summary>
    /// RTX initialization is a check only: each call raises sensor errors, then throws unless
    /// CurrentState is NotInProgress. The supplied coordinates are not kept.
    /// </summary>
    internal class RtxQuickStartDriver : SsiRtxQuickStartBetaBase
    {
        private readonly MockSensor _sensor;
        /// <summary>
        /// Holds the coordinates from the latest coordinate observation and starts at (0, 0, 0)
        /// until the first observation arrives.
        /// </summary>
        private Coordinates _lastCoordinates;

        public RtxQuickStartDriver(MockSensor sensor)
        {
            _sensor = sensor;
            _lastCoordinates = new Coordinates(0, 0, 0);
            // This subscription is what keeps _lastCoordinates current, so the simulator must
            // exist on the sensor before the driver is built.
            _sensor.Simulator.NewPositioningObservations += NewPositioningObservationsOnNewObservations;
        }

        private void NewPositioningObservationsOnNewObservations(object sender, PositioningObservationEventArgs e)
        {
            // Observation sets with no coordinate entry leave the previous value unchanged.
            if (e.GetObservations().HasObservation<ICoordinateObservation>(ObservationType.Coordinate))
            {
                _lastCoordinates = e.GetObservations().GetObservation<ICoordinateObservation>(ObservationType.Coordinate).Coordinates;
            }
        }

        public override void InitRtxReferencePosition(Coordinates coordinates)
        {
            // The null check runs before the sensor-error check, so a null argument throws
            // ArgumentNullException even when the sensor is faulted.
            if (coordinates == null)
            {
                throw new ArgumentNullException("Coordinates");
            }

            _sensor.ThrowSensorErrors();
            // When the state is NotInProgress, the method returns without doing anything more.
            if (CurrentState != RtxInitializationState.NotInProgress)
            {
                throw new NotSupportedModeException("RTX reference position is not initializable");
            }
        }

        public override void CompleteInitialization()
        {
            _sensor.ThrowSensorErrors();
            if (CurrentState != RtxInitializationState.NotInProgress)
            {
                throw new NotSupportedModeException("RTX reference position initialization is not completable.");
            }
        }

        /// <summary>
        /// Cancelling has no state check and only surfaces sensor errors.
        /// </summary>
        public override void CancelInitRtxReferencePosition()
        {
            _sensor.ThrowSensorErrors();
        }
    }

    /// <summary>
    /// Owns the satellite streaming state. Simulator updates reach OnSatellitesUpdate only while
    /// CurrentStreamingState is Streaming, and a closed connection resets it to Stopped.
    /// </summary>
    internal class SatellitesDriver : SsiSatellitesBase
    {
        private readonly MockSensor _sensor;

        public SatellitesDriver(MockSensor sensor)
        {
            _sensor = sensor;
            _sensor.ConnectionStateChanged += OnConnectionStateChanged;
            _sensor.Simulator.NewSatelliteValues += SimulatorOnSatelliteUpdates;
        }

        private void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            // After a close, later simulator updates are dropped until StartSatelliteStreaming
            // runs again.
            if (e.ConnectionState == ConnectionState.Closed)
            {
                CurrentStreamingState = StreamingState.Stopped;
            }
        }

        private void SimulatorOnSatelliteUpdates(object sender, SatelliteUpdateEventArgs e)
        {
            // Updates that arrive while Stopped or Starting are discarded, not queued.
            if (CurrentStreamingState == StreamingState.Streaming)
            {
                OnSatellitesUpdate(e.SatelliteContainer);
            }
        }

        /// <summary>
        /// These six types are the ones CreateSatelliteMaskParameter builds and the ones
        /// SetSatelliteMask reads.
        /// </summary>
        public override IEnumerable<SatelliteMaskParameterType> ListSupportedSatelliteMaskParameterTypes()
        {
            yield return SatelliteMaskParameterType.MinimumElevation;
            yield return SatelliteMaskParameterType.TrackGPS;
            yield return SatelliteMaskParameterType.TrackGlonass;
            yield return SatelliteMaskParameterType.TrackGalileo;
            yield return SatelliteMaskParameterType.TrackBeiDou;
            yield return SatelliteMaskParameterType.TrackQZSS;
        }

        public override ISatelliteMaskParameter CreateSatelliteMaskParameter(SatelliteMaskParameterType satelliteMaskParameterType)
        {
            // Types that IsSupported rejects throw ArgumentException before any branch is tried.
            if (IsSupported(satelliteMaskParameterType) == false)
            {
                throw new ArgumentException("Satellite mask parameter type not supported.", "satellite mask parameter type");
            }

            if (satelliteMaskParameterType == SatelliteMaskParameterType.MinimumElevation)
            {
                // The default mask parameter is constructed with -10 and 90 and has MinElevation
                // set to 10. Each tracking parameter below defaults to true.
                return new SatelliteMaskParameterMinElevation(-10, 90) { MinElevation = 10 };
            }

            if (satelliteMaskParameterType == SatelliteMaskParameterType.TrackGPS)
            {
                return new SatelliteMaskParameterTrackGPS { TrackGPS = true };
            }

            if (satelliteMaskParameterType == SatelliteMaskParameterType.TrackGlonass)
            {
                return new SatelliteMaskParameterTrackGlonass { TrackGlonass = true };
            }

            if (satelliteMaskParameterType == SatelliteMaskParameterType.TrackGalileo)
            {
                return new SatelliteMaskParameterTrackGalileo { TrackGalileo = true };
            }

            if (satelliteMaskParameterType == SatelliteMaskParameterType.TrackBeiDou)
            {
                return new SatelliteMaskParameterTrackBeiDou { TrackBeiDou = true };
            }

            if (satelliteMaskParameterType == SatelliteMaskParameterType.TrackQZSS)
            {
                return new SatelliteMaskParameterTrackQZSS { TrackQZSS = true };
            }
            // This is reached only for a type that passes IsSupported but has none of the six
            // branches above.
            return null;
        }

        public override SatelliteMask GetSatelliteMask()
        {
            double minElevation;
            double maxElevation;
            bool gps;
            bool glonass;
            bool galileo;
            bool beiDou;
            bool qzss;

            // Values come straight from the simulator, so the result reflects the last
            // SetSatelliteMask call.
            _sensor.Simulator.GetSatelliteMask(out minElevation, out maxElevation, out gps, out glonass, out galileo, out beiDou, out qzss);

            // The mask always holds exactly six parameters, one for each supported type, and the
            // elevation parameter uses the same -10 and 90 as the default.
            var list = new List<ISatelliteMaskParameter>
            {
                new SatelliteMaskParameterMinElevation(-10, 90){MinElevation = minElevation},
                new SatelliteMaskParameterTrackGPS{TrackGPS = gps},
                new SatelliteMaskParameterTrackGlonass{TrackGlonass = glonass},
                new SatelliteMaskParameterTrackGalileo{TrackGalileo = galileo},
                new SatelliteMaskParameterTrackBeiDou{TrackBeiDou = beiDou},
                new SatelliteMaskParameterTrackQZSS{TrackQZSS = qzss}
            };

            return new SatelliteMask(list);
        }

        public override void SetSatelliteMask(SatelliteMask satelliteMask)
        {
            if (satelliteMask == null)
            {
                throw new ArgumentNullException("Satellite Mask");
            }

            double minimumElevation;
            double maximumElevation;
            bool trackGPS;
            bool trackGlonass;
            bool trackGalileo;
            bool trackBeiDou;
            bool trackQZSS;

            // Locals start from the simulator's current values, so a partial mask changes only
            // what it lists. For example, a mask holding only TrackGPS = false turns GPS off and
            // keeps the elevation and other flags.
            _sensor.Simulator.GetSatelliteMask(out minimumElevation, out maximumElevation, out trackGPS, out trackGlonass, out trackGalileo, out trackBeiDou, out trackQZSS);

            // If a type appears twice, the later parameter wins, and types outside these six cases
            // are ignored. Each cast assumes the parameter object implements the interface
            // matching its Type; otherwise an InvalidCastException is thrown partway through,
            // before the simulator is updated.
            foreach (var parameter in satelliteMask.Parameters)
            {
                switch (parameter.Type)
                {
                    case SatelliteMaskParameterType.MinimumElevation:
                        minimumElevation = ((ISatelliteMaskParameterMinElevation)parameter).MinElevation;
                        break;
                    case SatelliteMaskParameterType.TrackGPS:
                        trackGPS = ((ISatelliteMaskParameterTrackGPS)parameter).TrackGPS;
                        break;
                    case SatelliteMaskParameterType.TrackGlonass:
                        trackGlonass = ((ISatelliteMaskParameterTrackGlonass)parameter).TrackGlonass;
                        break;
                    case SatelliteMaskParameterType.TrackGalileo:
                        trackGalileo = ((ISatelliteMaskParameterTrackGalileo)parameter).TrackGalileo;
                        break;
                    case SatelliteMaskParameterType.TrackBeiDou:
                        trackBeiDou = ((ISatelliteMaskParameterTrackBeiDou)parameter).TrackBeiDou;
                        break;
                    case SatelliteMaskParameterType.TrackQZSS:
                        trackQZSS = ((ISatelliteMaskParameterTrackQZSS)parameter).TrackQZSS;
                        break;
                }
            }
            // The simulator receives the minimum elevation and the five tracking flags in one
            // call.
            _sensor.Simulator.SetSatelliteMask(minimumElevation, trackGPS, trackGlonass, trackGalileo, trackBeiDou, trackQZSS);
        }

        public override void StartSatelliteStreaming()
        {
            _sensor.ThrowSensorErrors();
            // The state passes through Starting while the simulator starts, so a failure in
            // EnableSatelliteUpdates leaves it at Starting rather than Streaming.
            CurrentStreamingState = StreamingState.Starting;
            _sensor.Simulator.EnableSatelliteUpdates();
            CurrentStreamingState = StreamingState.Streaming;
        }

        public override void SetSatelliteEnabled(ISatellite satellite, bool enabled)
        {
            if (satellite == null)
            {
                throw new ArgumentNullException("Satellite");
            }

            // The satellite is passed straight to the simulator without the sensor-error check
            // used by start and reset.
            _sensor.Simulator.SetSatelliteEnabled(satellite, enabled);
        }

        public override void ResetSatelliteTracking()
        {
            // Resetting tracking only surfaces sensor errors.
            _sensor.ThrowSensorErrors();
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Cannot change method accessors.")]
        public override IEnumerable<SatelliteType> ListSupportedSatelliteTypes()
        {
            // Seven types are listed, including Unknown and Sbas, which is more than the five
            // tracking flags the mask can set.
            yield return SatelliteType.QZSS;
            yield return SatelliteType.BeiDou;
            yield return SatelliteType.Glonass;
            yield return SatelliteType.Gps;
            yield return SatelliteType.Galileo;
            yield return SatelliteType.Unknown;
            yield return SatelliteType.Sbas;
        }
    }
}
