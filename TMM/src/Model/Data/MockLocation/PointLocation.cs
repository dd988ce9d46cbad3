/*
 * Defines the JSON data-contract shape of a location fix and its satellites, and builds one from a
 * receiver Position. BuildFromPositionUpdate copies and converts fields, maps the solution type to
 * a differential status and station ID through MapPosState and MapRtxState, and turns each tracked
 * satellite into a SatelliteSource. SerializationHelper uses reflection to map each public field
 * name to its contract name. Both classes cache that map in a static constructor so
 * GetSerializationName can look up names by field.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;


namespace TMM.Model.Data.MockLocation
{
    /// <summary>
    /// Only fields marked DataMember are serialized, and they are written under the given Name
    /// rather than the field name.
    /// </summary>
    [DataContract]
    public class PointLocation
    {
        [DataMember(Name = "latitude")]
        public double Latitude;

        [DataMember(Name = "longitude")]
        public double Longitude;

        [DataMember(Name = "altitude")]
        public double Altitude;

        [DataMember(Name = "speed")]
        public float Speed;

        [DataMember(Name = "bearing")]
        public float Bearing;

        [DataMember(Name = "accuracy")]
        public float Accuracy;

        [DataMember(Name = "verticalAccuracyMeters")]
        public float VerticalAccuracyMeters;

        [DataMember(Name = "satellites")]
        public int Satellites;

        [DataMember(Name = "totalSatInView")]
        public int TotalSatellitesInView;

        [DataMember(Name = "pdop")]
        public float Pdop;

        [DataMember(Name = "hdop")]
        public float Hdop;

        [DataMember(Name = "vdop")]
        public float Vdop;

        [DataMember(Name = "diffAge")]
        public float DiffAge;

        [DataMember(Name = "diffStatus")]
        public int DiffStatus;

        [DataMember(Name = "diffID")]
        public string DiffId;

        [DataMember(Name = "vrms")]
        public float Vrms;

        [DataMember(Name = "hrms")]
        public float Hrms;

        [DataMember(Name = "receiverModel")]
        public string ReceiverModel;

        [DataMember(Name = "mockProvider")]
        public string MockProvider;

        [DataMember(Name = "appVersion")]
        public string AppVersion;

        /// <summary>
        /// Nullable with EmitDefaultValue false, so a null value is left out of the output rather
        /// than written as null.
        /// </summary>
        [DataMember(Name = "battery", EmitDefaultValue = false)]
        public int? Battery;

        [DataMember(Name = "geoidModel")]
        public string GeoidModel;

        /// <summary>
        /// Null when the source value is NaN, and then omitted from the output.
        /// </summary>
        [DataMember(Name = "mslHeight", EmitDefaultValue = false)]
        public float? MslHeight;

        [DataMember(Name = "undulation", EmitDefaultValue = false)]
        public float? Undulation;

        /// <summary>
        /// Time of day as an hhmmss number; for example, 13:05:09 becomes 130509.
        /// </summary>
        [DataMember(Name = "utcTime")]
        public float UtcTime;

        [DataMember(Name = "gpsTimeStamp")]
        public string GpsTimeStamp;

        [DataMember(Name = "utcTimeStamp")]
        public string UtcTimeStamp;

        [DataMember(Name = "satelliteView")]
        public List<SatelliteSource> SatellitesView;

        [DataMember(Name = "subscriptionType")]
        public int SubscriptionType;
        
        /// <summary>
        /// Maps field names to contract names; filled once per type and read only by
        /// GetSerializationName.
        /// </summary>
        private static Dictionary<string, string> _dataMemberNameDict;

        static PointLocation()
        {
            PointLocation._dataMemberNameDict = new Dictionary<string, string>();
            PointLocation._dataMemberNameDict = SerializationHelper.GetDataMemberNames(typeof(PointLocation));
        }
        public static PointLocation BuildFromPositionUpdate(Position data)
        {
            PointLocation pointLocation = new PointLocation();
            pointLocation.Latitude = data.Latitude;
            pointLocation.Longitude = data.Longitude;
            pointLocation.Altitude = data.Height;
            // A NaN speed or heading is written as 0 rather than NaN.
            pointLocation.Speed = double.IsNaN(data.Speed) ? 0 : (float)data.Speed;
            pointLocation.Bearing = double.IsNaN(data.Heading) ? 0 : (float)data.Heading;
            // The same horizontal and vertical precision values also fill Hrms and Vrms below.
            pointLocation.Accuracy = (float)data.HPrecision;
            pointLocation.VerticalAccuracyMeters = (float)data.VPrecision;
            pointLocation.Satellites = data.SatellitesUsed;
            pointLocation.TotalSatellitesInView = data.SatellitesTracked();
            pointLocation.Pdop = (float)data.PDOP;
            pointLocation.Hdop = (float)data.HDOP;
            pointLocation.Vdop = (float)data.VDOP;
            pointLocation.DiffAge = data.CorrectionAge;

            // stationID starts as the receiver's reference station, and MapPosState may overwrite
            // it for RTX solutions.
            int stationID = data.ReferenceStationID;
            var diffState = MapPosState(data, ref stationID);
            pointLocation.DiffStatus = (int)diffState;
            // Positive IDs are padded to four digits, so 5 becomes "0005"; zero or a negative
            // value gives "-1".
            pointLocation.DiffId = stationID > 0 ? stationID.ToString("0000") : "-1";

            pointLocation.Vrms = (float)data.VPrecision;
            pointLocation.Hrms = (float)data.HPrecision;
            pointLocation.ReceiverModel = data.ReceiverModel;
            pointLocation.MockProvider = "Contoso Mobile Manager";
            pointLocation.AppVersion = data.AppVersion;
            pointLocation.GeoidModel = data.GeoidModel;
            pointLocation.MslHeight = double.IsNaN(data.Elevation) ? (float?)null : (float)data.Elevation;
            pointLocation.Undulation = double.IsNaN(data.Undulation) ? (float?)null : (float)data.Undulation;
            pointLocation.Battery = data.BatteryLevel;
            var time = data.UTCTime;
            pointLocation.UtcTime =  time.Hour * 10000 + time.Minute * 100 + time.Second;
            // The round-trip "O" format keeps the full date, time and offset information.
            pointLocation.GpsTimeStamp = data.GPSTime.ToString("O");
            pointLocation.UtcTimeStamp = data.UTCTime.ToString("O");
            pointLocation.SatellitesView = new List<SatelliteSource>();
            // One SatelliteSource per tracked satellite. Elevation and azimuth are converted from
            // radians to whole degrees, so 0.5 rad is 28.65° and rounds to 29. Snr takes the first
            // non-NaN value of SNR1, SNR2, SNR2C and SNR5, or -1 when all are NaN.
            foreach (var state in data.Tracking)
            {
                pointLocation.SatellitesView.Add(new SatelliteSource()
                {
                    Id = state.PRN,
                    Elv = Convert.ToInt32((state.Elevation * 180 / Math.PI)),
                    Azm = Convert.ToInt32(state.Azimuth * 180 / Math.PI),
                    Snr = (!double.IsNaN(state.SNR1) ? Convert.ToInt32(state.SNR1) : (!double.IsNaN(state.SNR2) ? Convert.ToInt32(state.SNR2) : (!double.IsNaN(state.SNR2C) ? Convert.ToInt32(state.SNR2C) : (!double.IsNaN(state.SNR5) ? Convert.ToInt32(state.SNR5) : -1)))),
                    Use = state.IsUsed,
                    Type = (int)state.Type
                });
            }
            pointLocation.SubscriptionType = data.SubscriptionType;
            return pointLocation;
        }
        /// <summary>
        /// Maps the solution type to a DiffMode value. Float and fixed RTK and the DGPS-aided types
        /// count as corrected, SBAS-aided counts as autonomous, and unlisted types count as no fix.
        /// Only the RTX case changes stationID.
        /// </summary>
        private static int MapPosState(Position position, ref int stationID)
        {
            switch (position.SolutionType)
            {
                case SolutionType.FloatRtk:
                    return (int)DiffMode.DiffCorrected;
                case SolutionType.SbasAidedPosition:
                case SolutionType.Autonomous:
                    return (int)DiffMode.AutonomousGps;
                case SolutionType.BeaconDgps:
                    return (int)DiffMode.DGpsFix;
                case SolutionType.RTX:
                    return MapRtxState(position.RtxPositionType, ref stationID);
                case SolutionType.FixedRtk:
                case SolutionType.DgpsAidedPosition:
                case SolutionType.PredictedDgpsAidedPosition:
                    return (int)DiffMode.DiffCorrected;
                default:
                    return (int)DiffMode.FixNotAvailable;
            }
        }
        /// <summary>
        /// Replaces stationID with a fixed ID for each RTX variant, overriding the receiver's
        /// value. Unlisted variants get ID 2 and report DGpsFix instead of DiffCorrected.
        /// </summary>
        private static int MapRtxState(RTXPositionType type, ref int stationID)
        {
            switch (type)
            {
                case RTXPositionType.Rtx:
                    stationID = 5;
                    return (int)DiffMode.DiffCorrected;
                case RTXPositionType.RtxFast:
                    stationID = 6;
                    return (int)DiffMode.DiffCorrected;
                case RTXPositionType.RtxTerrastar:
                    stationID = 7;
                    return (int)DiffMode.DiffCorrected;
                default:
                    stationID = 2;
                    return (int)DiffMode.DGpsFix;
            }
        }
        /// <summary>
        /// Throws KeyNotFoundException for a name that is not a public field of PointLocation.
        /// </summary>
        public static string GetSerializationName(string fieldName)
        {
            return PointLocation._dataMemberNameDict[fieldName];
        }
    }
    /// <summary>
    /// Entry in the satellite list; each contract name equals its field name.
    /// </summary>
    [DataContract]
    public class SatelliteSource
    {
        [DataMember(Name = "Id")]
        public int Id;

        [DataMember(Name = "Elv")]
        public int Elv;

        [DataMember(Name = "Azm")]
        public int Azm;

        [DataMember(Name = "Snr")]
        public int Snr;

        [DataMember(Name = "Use")]
        public bool Use;

        [DataMember(Name = "Type")]
        public int Type;

        private static Dictionary<string, string> _dataMemberNameDict;

        static SatelliteSource()
        {
            SatelliteSource._dataMemberNameDict = new Dictionary<string, string>();
            SatelliteSource._dataMemberNameDict = SerializationHelper.GetDataMemberNames(typeof(SatelliteSource));
        }
        /// <summary>
        /// Throws KeyNotFoundException for a name that is not a public field of SatelliteSource.
        /// </summary>
        public static string GetSerializationName(string fieldName)
        {
            return SatelliteSource._dataMemberNameDict[fieldName];
        }

    }

    public static class SerializationHelper
    {
        /// <summary>
        /// GetFields() with no flags returns only public fields, static ones included, so the
        /// private cached dictionaries are skipped. Fields with no DataMember name map to
        /// themselves, which gives one entry per public field.
        /// </summary>
        public static Dictionary<string, string> GetDataMemberNames(Type type)
        {
            var result = new Dictionary<string, string>();
            foreach (FieldInfo fieldInfo in type.GetFields())
            {
                var fieldName = fieldInfo.Name;
                if (fieldInfo.GetCustomAttributes(typeof(DataMemberAttribute), true).FirstOrDefault() is DataMemberAttribute dataMemberAttribute && dataMemberAttribute.Name != null)
                {
                    result.Add(fieldName, dataMemberAttribute.Name);
                }
                else
                {
                    result.Add(fieldName, fieldName);
                }
            }
            return result;
        }
    }
}
