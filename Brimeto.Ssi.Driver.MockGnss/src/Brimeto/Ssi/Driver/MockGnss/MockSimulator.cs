/*
 * Simulates a GNSS receiver. Each call of the overridden tick handler turns a set of flags into
 * events that carry random positions, reference-station records, tilt values and satellite lists.
 * The start, stop, enable and disable methods only set or clear these flags, most of them around a
 * WaitTimeOut call, so their effect shows up on later ticks. Positions scatter around a base
 * coordinate that the constructor picks at random or that an option code sets, and a completed
 * StartReferenceStation switches the output to RTK-fixed with tighter precision. Satellites start
 * as ten random entries. They are sent every fifth tick and changed every twentieth, counted by a
 * tick counter that all instances share, and filtered by the elevation mask and the per-system
 * track flags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Brimeto.Ssi.Driver.MockBase;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Satellites;
using Brimeto.Ssi.Interfaces.Gnss;
using Brimeto.Ssi.Interfaces.Gnss.Antenna;
using Brimeto.Ssi.Interfaces.Gnss.ElectronicBubble;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;
using Brimeto.Ssi.Interfaces.Gnss.Rtk;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;

namespace Brimeto.Ssi.Driver.MockGnss
{
    /// <summary>
    /// Rnd, WaitTimeOut and the tick hook overridden below come from MockSimulatorBase; every field
    /// here is plain state that the tick handler reads on each call.
    /// </summary>
    public class MockSimulator : MockSimulatorBase
    {
        /// <summary>
        /// The base position that GetRandomizedCoordinates scatters around; only the constructor
        /// and ApplyOptionCode replace it.
        /// </summary>
        private Coordinates _Coordinates;
        private bool _EnableTimer;
        private bool _SatelliteUpdatesEnabled;
        private bool _IsInstrumentConfigured;
        private bool _TiltCompensationIsEnabled;
        private bool _CalculateRtkSolution;
        /// <summary>
        /// Used as the minimum satellite elevation in degrees, with a default of 10; the tick
        /// handler converts it to radians before comparing.
        /// </summary>
        private double _MinSatAzimut;
        private bool _TrackQZSS;
        private bool _TrackBeidou;
        private bool _TrackGalileo;
        private bool _TrackGlonass;
        private bool _TrackGps;
        /// <summary>
        /// Live satellite list: OnSatellitesUpdateMockGnss replaces it whole, and
        /// CreateTestSatellites adds or removes single entries.
        /// </summary>
        private List<Satellite> _Satellites;
        /// <summary>
        /// Type and number of satellites switched off through SetSatelliteEnabled; it may hold the
        /// same satellite more than once.
        /// </summary>
        private readonly List<ISatellite> _DisabledSatellites;
        private const int SATELLITE_UPDATE_SKIP = 10;
        /// <summary>
        /// Static, so every simulator instance advances and reads the same tick count.
        /// </summary>
        private static int _Counter;
        /// <summary>
        /// Manual-reset and initially unsignaled; once ResumeReferenceStation sets it, it stays set
        /// until the next StartReferenceStation resets it.
        /// </summary>
        private readonly ManualResetEvent _QueryExitEvent = new ManualResetEvent(false);
        private int _AntennaTypeLastSet;
        private string _AntennaSnLastSet;
        private bool _CancelCurrrentElectronicCalibration;
        private int remainingHours;
        private string _CurrentRefName;
        private AntennaHeightConfiguration _InternalAntennaHeightConfiguration;
        private AntennaHeightConfiguration _AntennaHeightConfiguration;
        /// <summary>
        /// Sign of the previous position offset; starting at -1 makes the first offset positive.
        /// </summary>
        private int _Shift = -1;

        public event EventHandler<ReferenceStationUpdateEventArgs> NewReferenceStationUpdate;

        public MockSimulator()
        {
            // Latitude is drawn from [0, π) and longitude from [0, 2π), both in radians.
            var latitude = BoundedDouble(Rnd, 0, Math.PI);
            var longitude = BoundedDouble(Rnd, 0, 2 * Math.PI);
            // Values past half the range are folded to negatives: latitude 2.0 becomes π/2 - 2.0 ≈
            // -0.43 and longitude 4.0 becomes π - 4.0 ≈ -0.86. Latitude ends up in (-π/2, π/2] and
            // longitude in (-π, π]; height is fixed at 91.
            this._Coordinates = new Coordinates(latitude > Math.PI/2 ? Math.PI/2 - latitude : latitude, longitude > Math.PI? Math.PI - longitude : longitude, 91);

            //Create the mockSimulator satellite list
            this.OnSatellitesUpdateMockGnss();
            // The satellite list is built just above, before this list exists, which works because
            // OnSatellitesUpdateMockGnss never reads the disabled list.
            this._DisabledSatellites = new List<ISatellite>();

            this._MinSatAzimut = 10;
            this._TrackGps = true;
            this._TrackGlonass = true;
            this._TrackGalileo = true;
            this._TrackBeidou = true;
            this._TrackQZSS = true;
        }

        /// <summary>
        /// This function provide the repeating GNSS messages like GGA, RMC.
        /// </summary>
        protected override void OnInstrumentTimerTicks()
        {
            // The base handler runs first, before any of this simulator's events are raised.
            base.OnInstrumentTimerTicks();

            //write the GGA and RMC messages
            //GGA (and RMC)
            var container = new ObservationContainer();
            if (this._EnableTimer)
            {

                // With RTK on, the solution is reported as RTK-fixed with precision values of
                // 0.05–0.1; otherwise it is a code solution with values of 0.5–2.5.
                if (this._CalculateRtkSolution)
                {
                    var currDatetime = DateTime.Now;
                    container.Add(new SolutionTypeObservation(SolutionType.RTKFixed));
                    container.Add(GetRandomizedDilutionofPrecision());
                    container.Add(new PrecisionObservation(BoundedDouble(Rnd, 0.05, 0.1),
                        BoundedDouble(Rnd, 0.05, 0.1)));
                    container.Add(new CoordinateObservation(GetRandomizedCoordinates()));
                    // The count covers the whole satellite list, including satellites that the
                    // mask or the disabled list filter out.
                    container.Add(new SatellitesObservation(this._Satellites.Count));
                    // The time comes from the local clock, and the second argument is always 0.
                    container.Add(new GpsTimeObservation(currDatetime, 0));
                }
                else
                {
                    var currDatetime = DateTime.Now;
                    container.Add(new SolutionTypeObservation(SolutionType.Code));
                    container.Add(GetRandomizedDilutionofPrecision());
                    container.Add(new PrecisionObservation(BoundedDouble(Rnd, 0.5, 2.5),
                        BoundedDouble(Rnd, 0.5, 2.5)));
                    container.Add(new CoordinateObservation(GetRandomizedCoordinates()));
                    container.Add(new SatellitesObservation(this._Satellites.Count));
                    container.Add(new GpsTimeObservation(currDatetime, 0));
                }
                // A positioning event with a fresh container is raised on every tick while
                // positioning is on.
                this.NewPositioningObservations.Invoke(this, new PositioningObservationEventArgs(container));
            }

            //write the REF message
            if (this._IsInstrumentConfigured)
            {
                // The station gets random coordinates, each in [0, 1), and the name stored by
                // StartReferenceStation, and is re-sent on every tick while configured.
                this.NewReferenceStationUpdate.Invoke(this, new ReferenceStationUpdateEventArgs(
                       new ReferenceStation(new Coordinates(Rnd.NextDouble(), Rnd.NextDouble(), Rnd.NextDouble()),
                           this._CurrentRefName, 1508, Rnd.NextDouble(), null))); //0x5E4
            }

            //write the tilt message
            if (this._TiltCompensationIsEnabled)
            {
                this.NewTiltValues.Invoke(this, new TiltValuesChangedEventArgs(GenerateFakeTilt()));
            }

            if (this._SatelliteUpdatesEnabled)
            {
                //Make sat azimuth change
                if (_Counter % 5 == 0)
                {
                    //write the sat messages, it is important, not to send too many because the gui will then lag significantly
                    var satelliteContainer = new SatelliteContainer();

                    if (this._SatelliteUpdatesEnabled)
                    {
                        foreach (var sat in this._Satellites)
                        {
                            // The mask is in degrees: with the default 10, the limit is 10·π/180 ≈
                            // 0.1745 rad, so a satellite at elevation 0.10 is skipped.
                            if (sat.Elevation < this._MinSatAzimut * Math.PI / 180d)
                            {
                                continue;
                            }
                            // Galileo, Glonass, BeiDou and QZSS pass only when their track flag is
                            // set; GPS, OmniSTAR and SBAS pass whatever the flags say; any other
                            // type is dropped.
                            if (!(sat.SatelliteType == SatelliteType.Galileo && this._TrackGalileo ||
                                sat.SatelliteType == SatelliteType.Glonass && this._TrackGlonass ||
                                sat.SatelliteType == SatelliteType.GPS && this._TrackGps ||
                                sat.SatelliteType == SatelliteType.BeiDou && this._TrackBeidou ||
                                sat.SatelliteType == SatelliteType.QZSS && this._TrackQZSS ||
                                sat.SatelliteType == SatelliteType.GPS ||
                                sat.SatelliteType == SatelliteType.OmniSTAR ||
                                sat.SatelliteType == SatelliteType.SBAS))
                            {
                                continue;
                            }
                            satelliteContainer.Add(sat);
                        }
                        this.NewSatelliteValues.Invoke(this, new SatelliteUpdateEventArgs(satelliteContainer));
                    }
                }
                //change the satellite list, but not to often. else too slow
                if (_Counter % (SATELLITE_UPDATE_SKIP * 2) == 0)
                {
                    this.CreateTestSatellites();

                    //generate some random azimut diff
                    foreach (var s in this._Satellites)
                    {
                        // A satellite counts as disabled when any entry in the disabled list has
                        // the same number and type, so duplicate entries in that list have no
                        // extra effect.
                        if (this._DisabledSatellites.Count(sat => sat.Number == s.Number && sat.SatelliteType == s.SatelliteType) == 0)
                        {
                            s.Enabled = true;
                        }
                        else
                        {
                            s.Enabled = false;
                        }
                        // Each refresh rotates azimuth forward by less than 0.01 rad.
                        s.Azimuth += Rnd.NextDouble()/100;
                    }
                }
                // Azimuth wraps back to 0.0 once it exceeds 6.28 (close to 2π), on every tick
                // where satellite updates are on.
                foreach (Satellite s in _Satellites)
                    if (s.Azimuth > 6.28)
                        s.Azimuth = 0.0;
            }

            // The counter is incremented last, so the modulo checks above see 0 on the very first
            // tick.
            _Counter++;
        }

        public int GetAntennaTypeLastSet()
        {
            return this._AntennaTypeLastSet;
        }

        public int GetInternalAntennaType()
        {
            return 90;
        }

        public string GetAntennaSnLastSet()
        {
            return this._AntennaSnLastSet;
        }
        public string GetInternalAntennaSn()
        {
            return "12345678";
        }

        #region Antenna Settings
        public AntennaHeightConfiguration GetInternalAntennaHeight()
        {
            return _InternalAntennaHeightConfiguration;
        }

        internal void SetInternalAntennaHeight(AntennaHeightConfiguration antennaHeight)
        {
            _InternalAntennaHeightConfiguration = antennaHeight;
        }

        //Get the external antenna height set in the receiver.
        public AntennaHeightConfiguration GetAntennaHeight()
        {
            return _AntennaHeightConfiguration;
        }

        //Set the external antenna height in the receiver.
        internal void SetAntennaHeight(Brimeto.Ssi.Interfaces.Gnss.Antenna.AntennaHeightConfiguration antennaHeight)
        {
            _AntennaHeightConfiguration = antennaHeight;
        }

        //Set the antenna id and the antenna serial number.
        internal void SetAntennaIdentity(int newAntennaID, string newAntennaSn)
        {
            // The antenna type is always stored, even when the serial number is then ignored.
            this._AntennaTypeLastSet = newAntennaID;

            // A null or empty serial number leaves the previously stored one unchanged.
            if (string.IsNullOrEmpty(newAntennaSn))
                return;

            //Shorten serial number if too long
            if (newAntennaSn.Length > 8)
                this._AntennaSnLastSet = newAntennaSn.Substring(newAntennaSn.Length - 8, 8);
            else
                this._AntennaSnLastSet = newAntennaSn;
        }
        #endregion Antenna Settings

        #region Electronic Bubble

        public event EventHandler<TiltValuesChangedEventArgs> NewTiltValues;
        public event EventHandler<ElectronicBubbleStateChangedEventArgs> NewElectronicBubbleState;

        //Start sending the tilt values.
        internal void EnableTiltValues()
        {
            // The flag is set only after the wait, whereas DisableTiltValues clears it before
            // waiting, so tilt events stop at once.
            WaitTimeOut(200);
            _TiltCompensationIsEnabled = true;
        }

        //Complete the tilt calibration, unless it has been canceled.
        internal void CompleteTiltCalibration(int hoursLimit)
        {
            WaitTimeOut(200);
            // Once CancelTiltCalibration has set the cancel flag, this throws instead of reporting
            // the calibrated state, and clears the flag for the next calibration.
            if (_CancelCurrrentElectronicCalibration)
            {
                _CancelCurrrentElectronicCalibration = false;
                throw new OperationCanceledException("Tilt calibration has been canceled.");
            }
            this.NewElectronicBubbleState.Invoke(this,
                new ElectronicBubbleStateChangedEventArgs(MotionSensorState.Calibrated));
        }
        
        //Stop sending the tilt values.
        internal void DisableTiltValues()
        {
            _TiltCompensationIsEnabled = false;
            WaitTimeOut(200);
        }

        internal void CancelTiltCalibration()
        {
            // The cancel flag stays set until the next CompleteTiltCalibration reads it and
            // throws.
            ResetTilt();
        }
        #endregion Electronic Bubble

        internal void SetHoursLimit(int hours)
        {
            // The value is only stored for GetHoursLimit; nothing here counts it down.
            remainingHours = hours;
        }

        internal int GetHoursLimit()
        {
            return remainingHours;
        }
        internal DateTime GetCurrentTime()
        {
            return DateTime.Now;
        }

        private void ResetTilt()
        {
            _CancelCurrrentElectronicCalibration = true; 
        }

        private TiltValues GenerateFakeTilt()
        {
            return new TiltValues()
            {
                X = Rnd.NextDouble(),
                Y = Rnd.NextDouble()
            };
        }       

        internal TiltValues GetRandomTiltValues()
        {
            return new TiltValues()
            {
                X = Rnd.NextDouble(),
                Y = Rnd.NextDouble(),
            };
        }


        #region Configurations
        //Local use until configured again
        internal void ApplyOptionCode(string code)
        {
            if (code == null)
                throw new ArgumentNullException("code");

            // Matches "initpos:lat,lon,height;" anywhere in the string, for example
            // "initpos:46.5,-7.25,500;", and each number may be signed. Only the first match is
            // used.
            MatchCollection mc = Regex.Matches(code, @"initpos:([-+]?[0-9]*\.?[0-9]+),([-+]?[0-9]*\.?[0-9]+),([-+]?[0-9]*\.?[0-9]+);");
            if (mc.Count > 0)
            {
                // Parsing with the invariant culture means a dot is the decimal separator whatever
                // the machine's locale.
                double latitude = double.Parse(mc[0].Groups[1].Value, CultureInfo.InvariantCulture);
                double longitude = double.Parse(mc[0].Groups[2].Value, CultureInfo.InvariantCulture);
                double height = double.Parse(mc[0].Groups[3].Value, CultureInfo.InvariantCulture);
                this._Coordinates = new Coordinates(latitude, longitude, height);

            }
            else if ("{696C365F-3536-4538-A802-65AA0AF180CA}" != code)
            {
                throw new SsiException("Option code unknown.", 1508);
            }
        }

        #endregion

        #region Coordinates


        public event EventHandler<PositioningObservationEventArgs> NewPositioningObservations;

        //Start outputting the GPGGA and GPRMC sentences
        public void StartPositioning()
        {
            // Positions start only after the wait, whereas StopPositioning clears the flag first
            // so output stops at once.
            WaitTimeOut(500);
            this._EnableTimer = true;
        }

        //Stop outputting the GPGGA and GPRMC sentences
        public void StopPositioning()
        {
            this._EnableTimer = false;
            WaitTimeOut(500);
        }

        /// <summary>
        /// Generate a random coordinates, around _Coordinates.
        /// </summary>
        /// <returns>Randomized coordinates.</returns>
        protected Coordinates GetRandomizedCoordinates()
        {
            //the plus or minus, is to plot coordinates all around the last random coordinates.
            int PlusOrMinus = _Shift < 0 ? 1 : -1;
            // The sign alternates on every call (+, -, +, …), so successive fixes fall on opposite
            // sides of _Coordinates, never of the previous fix.
            _Shift = PlusOrMinus;

            //the below values random value of 0 to (about) 20 meters of distance from _Coordinates
            return new Coordinates(
                _Coordinates.Latitude + PlusOrMinus * BoundedDouble(Rnd, 0, 0.00034/*0.00034 deg = 20 m*/), //min and max latitude
                _Coordinates.Longitude + PlusOrMinus * BoundedDouble(Rnd, 0, 0.00034/*0.00034 deg = 20 m*/), //min and max longitude
                _Coordinates.Height + PlusOrMinus * BoundedDouble(Rnd, 0, 1.0)//meters
                );
        }

        private double BoundedDouble(Random random, double min, double max)
        {
            // Maps NextDouble's [0, 1) onto [min, max): with min 0.05, max 0.5 and a draw of 0.5,
            // the result is 0.05 + 0.5·0.45 = 0.275.
            return min + random.NextDouble()*(max - min);
        }

        protected DilutionOfPrecisionObservation GetRandomizedDilutionofPrecision()
        {
            // All three dilution values are drawn independently from [0.05, 0.5).
            return new DilutionOfPrecisionObservation(BoundedDouble(Rnd, 0.05, 0.5), BoundedDouble(Rnd, 0.05, 0.5),
                BoundedDouble(Rnd, 0.05, 0.5));
        }
        #endregion Coordinates

        #region Reference Station

        internal void StartReferenceStation(string refname)
        {
            // Ten waits of up to 100 ms each, so an uncancelled start takes about one second.
            int retries = 10;
            // Resetting clears a signal left over from an earlier ResumeReferenceStation; without
            // this, the first wait would return at once and cancel the start.
            _QueryExitEvent.Reset();

            while (retries != 0)
            {
                retries--;
                if (_QueryExitEvent.WaitOne(100, false))
                {
                    throw new OperationCanceledException("Cancelled by user.");
                }
            }

            // The name and both flags are set only after the full wait, so a cancelled start
            // leaves them untouched.
            this._CurrentRefName = refname;
            this._IsInstrumentConfigured = true;
            this._CalculateRtkSolution = true;
        }

        internal void StopReferenceStation()
        {
            // Both flags are cleared before the wait, so reference and RTK output stop on the next
            // tick.
            this._IsInstrumentConfigured = false;
            this._CalculateRtkSolution = false;
            WaitTimeOut(200);
        }

        internal void ResumeReferenceStation()
        {
            // Does nothing unless a reference station is running. When one is, it signals the exit
            // event and clears both flags.
            if (this._IsInstrumentConfigured)
            {
                _QueryExitEvent.Set(); //exit
                this._IsInstrumentConfigured = false;
                this._CalculateRtkSolution = false;
            }
        }

        #endregion Reference Station

        public event EventHandler<SatelliteUpdateEventArgs> SatellitesUpdate;

        internal void GetSatelliteMask(out double minElevation, out double maxPdop, out bool trackGPS, out bool trackGlonass, out bool trackGalileo, out bool trackBeiDou, out bool trackQZSS)
        {
            // maxPdop is always reported as 5; SetSatelliteMask has no parameter for it.
            minElevation = _MinSatAzimut;
            trackQZSS = this._TrackQZSS;
            trackBeiDou = this._TrackBeidou;
            trackGalileo = this._TrackGalileo;
            trackGlonass = this._TrackGlonass;
            trackGPS = this._TrackGps;
            maxPdop = 5;
        }

        internal void SetSatelliteMask(double minElevation, bool trackGPS, bool trackGlonass, bool trackGalileo, bool trackBeiDou, bool trackQZSS)
        {
            // The new mask applies from the next tick that sends satellites; elevation stays in
            // degrees.
            _MinSatAzimut = minElevation;
            this._TrackGps = trackGPS;
            this._TrackGlonass = trackGlonass;
            this._TrackGalileo = trackGalileo;
            this._TrackBeidou = trackBeiDou;
            this._TrackQZSS = trackQZSS;
        }

        /// <summary>
        /// Stop sending the satellite values.
        /// </summary>
        internal void DisableSatelliteUpdates()
        {
            WaitTimeOut(200);
            this._SatelliteUpdatesEnabled = false;
        }

        /// <summary>
        /// Start sending the satellite values.
        /// </summary>
        internal void EnableSatelliteUpdates()
        {
            this._SatelliteUpdatesEnabled = true;
            WaitTimeOut(200);
        }

        public event EventHandler<SatelliteUpdateEventArgs> NewSatelliteValues;


        protected void OnSatellitesUpdate(ISatelliteContainer container)
        {
            // Raised only when a handler is attached; the other events in this class are invoked
            // without that check.
            if (this.SatellitesUpdate != null)
            {
                this.SatellitesUpdate.Invoke(this, new SatelliteUpdateEventArgs(container));
            }
        }

        #region SatellitesContainer
        public class SatelliteContainer : ISatelliteContainer
        {
            /// <summary>
            /// Keeps satellites in insertion order, and duplicates are allowed.
            /// </summary>
            private List<ISatellite> _Satellites = new List<ISatellite>();
            public void Add(ISatellite satellite)
            {
                this._Satellites.Add(satellite);
            }

            public IEnumerable<ISatellite> Satellites
            {
                get { return this._Satellites; }
            }
        }
        #endregion SatellitesContainer

        internal void SetSatelliteEnabled(ISatellite satellite, bool enabled)
        {
            if (enabled)
                this._DisabledSatellites.RemoveAll(s => s.SatelliteType == satellite.SatelliteType && s.Number == satellite.Number);
            else
                this._DisabledSatellites.Add(satellite);
        }

        private void OnSatellitesUpdateMockGnss()
        {
            // Replaces any existing list, so earlier entries and their Enabled states are
            // discarded.
            this._Satellites = new List<Satellite>();

            for (int i = 0; i < 10; i++)
            {
                Brimeto.Ssi.Interfaces.Gnss.Satellites.SatelliteType gnssType =
                        (Brimeto.Ssi.Interfaces.Gnss.Satellites.SatelliteType)this.Rnd.Next(0, 4);
                char typeChar = 'u';

                switch (gnssType)
                {
                    case Brimeto.Ssi.Interfaces.Gnss.Satellites.SatelliteType.GPS:
                        typeChar = 'G';
                        break;
                    case Brimeto.Ssi.Interfaces.Gnss.Satellites.SatelliteType.SBAS:
                        typeChar = 'S';
                        break;
                    case Brimeto.Ssi.Interfaces.Gnss.Satellites.SatelliteType.Glonass:
                        typeChar = 'R';
                        break;
                    case Brimeto.Ssi.Interfaces.Gnss.Satellites.SatelliteType.OmniSTAR:
                        typeChar = 'O';
                        break;
                    case Brimeto.Ssi.Interfaces.Gnss.Satellites.SatelliteType.Galileo:
                        typeChar = 'E';
                        break;
                }

                this._Satellites.Add(new Satellite()
                {
                    Elevation = this.Rnd.Next(0, 314) / 100.0,
                    Azimuth = this.Rnd.Next(0, 618) / 100.0,
                    Number = this.Rnd.Next(1, 100),
                    Enabled = true,
                    SatelliteType = gnssType,
                    SatelliteTypeChar = typeChar
                });
            }
        }

        private void CreateTestSatellites()
        {
            // A single draw decides the action: below 0.2 one satellite is added, above 0.8 one is
            // removed, and otherwise the list stays as it is.
            var randomNbr = Rnd.NextDouble();
            if (randomNbr < 0.2)
            {
                Brimeto.Ssi.Interfaces.Gnss.Satellites.SatelliteType gnssType =
                    (Brimeto.Ssi.Interfaces.Gnss.Satellites.SatelliteType)this.Rnd.Next(0, 4);
                char typeChar = 'u';

                switch (gnssType)
                {
                    case Brimeto.Ssi.Interfaces.Gnss.Satellites.SatelliteType.GPS:
                        typeChar = 'G';
                        break;
                    case Brimeto.Ssi.Interfaces.Gnss.Satellites.SatelliteType.SBAS:
                        typeChar = 'S';
                        break;
                    case Brimeto.Ssi.Interfaces.Gnss.Satellites.SatelliteType.Glonass:
                        typeChar = 'R';
                        break;
                    case Brimeto.Ssi.Interfaces.Gnss.Satellites.SatelliteType.OmniSTAR:
                        typeChar = 'O';
                        break;
                    case Brimeto.Ssi.Interfaces.Gnss.Satellites.SatelliteType.Galileo:
                        typeChar = 'E';
                        break;
                }

                this._Satellites.Add(new Satellite()
                {
                    Elevation = this.Rnd.Next(0, 314) / 100.0,
                    Azimuth = this.Rnd.Next(0, 618) / 100.0,
                    Number = this.Rnd.Next(1, 100),
                    Enabled = true,
                    SatelliteType = gnssType,
                    SatelliteTypeChar = typeChar
                });

            }
            
            // Removal needs at least two satellites, so this path never empties the list.
            if (randomNbr > 0.8 && _Satellites.Count > 1)
            {
                // Always removes the second entry (index 1), so the first satellite is never
                // removed here; with 10 satellites and a draw of 0.9, 9 remain.
                _Satellites.RemoveRange(1,1);
            }
        }
    }
}
