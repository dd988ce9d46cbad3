/*
 * Collects one GNSS fix into public fields, filled from an observation container, plus receiver
 * and app details passed in by the caller. The constructor sets every measured value to NaN or
 * another sentinel. Parse then overwrites only the groups whose observation is present, so IsValid
 * can tell whether a coordinate was ever received. Satellite tracking data is supplied separately
 * through UpdateSatellites, and SatellitesTracked counts entries in that list. Because Parse
 * leaves missing groups alone, calling it again on the same instance keeps earlier values for any
 * observation absent from the new container.
 */
using System;
using Brimeto.Ssi.Interfaces.Gnss.Satellites;
using System.Collections.Generic;
using static TMM.ReferenceFrameHelper;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;
using static TMM.TPSDKHelper;

namespace TMM
{
	public class Position
	{
		/// <summary>
		/// Multiplying radians by this gives degrees, for example π/2 rad times 57.2958 is 90°.
		/// </summary>
		protected const double RadToDeg = (180 / Math.PI);
		public double Latitude;
		public double Longitude;
		public double Height;
		public double Elevation;
		public double Undulation;
		public double HPrecision;
		public double VPrecision;
		public double Speed;
		public double Heading;
		public DateTime GPSTime;
		public DateTime UTCTime;
		public int CorrectionAge;
		public int SatellitesUsed;
		public SolutionType SolutionType;
		public RTXPositionType RtxPositionType;
		public int ReferenceStationID;
		public string ReceiverModel = string.Empty;
		public CatalystStatusStates Status;
		public List<TrackingState> Tracking;
		public bool SatelliteListChanged;
		public ReferenceFrameExt SourceReferenceFrame;
		public double SourceReferenceFrameEpoch;
		public string SourceEPSGCode = "";
		public string GeoidModel = "";
		public ReferenceFrameExt TargetReferenceFrame;
		public double TargetReferenceFrameEpoch;
		public string TargetEPSGCode = "";
		public string AppVersion = string.Empty;
		public double HDOP;
		public double VDOP;
		public double PDOP;
		public int SubscriptionType;
		public int? BatteryLevel;

		/// <summary>
		/// Sentinels used for missing values: NaN for measurements, -1 for CorrectionAge and
		/// ReferenceStationID, Invalid or NoPosition for solution kinds, tick 0 for both times, and
		/// Off for both reference frames.
		/// </summary>
		public Position()
		{
			Latitude = Double.NaN;
			Longitude = Double.NaN;
			Height = Double.NaN;
			Elevation = Double.NaN;
			Undulation = Double.NaN;
			HPrecision = Double.NaN;
			VPrecision = Double.NaN;
			Speed = Double.NaN;
			Heading = Double.NaN;
			CorrectionAge = -1;
			Tracking = new List<TrackingState>();
			// Starts as true so the first satellite list counts as new.
			SatelliteListChanged = true;
			SatellitesUsed = 0;
			SolutionType = SolutionType.Invalid;
			RtxPositionType = RTXPositionType.NoPosition;
			ReferenceStationID = -1;
			GPSTime = new DateTime(0);
			UTCTime = GPSTime;
			Status = CatalystStatusStates.unknown;
			SourceReferenceFrame = ReferenceFrameExt.Off;
			SourceReferenceFrameEpoch = Double.NaN;
			SourceEPSGCode = "";
			TargetReferenceFrame = ReferenceFrameExt.Off;
			TargetReferenceFrameEpoch = Double.NaN;
			TargetEPSGCode = "";
			HDOP = Double.NaN;
			VDOP = Double.NaN;
			PDOP = Double.NaN;
            SubscriptionType = 100;
			BatteryLevel = null;
			AppVersion = "";
		}

		public void Parse(IObservationContainer observations, string receiverModel, int referenceStationID, int? batteryLevel, int subscriptionType, string appVersion)
		{
			// A ground coordinate takes priority; the plain coordinate is read only when there is
			// no ground coordinate.
			if (observations.HasObservation<IGroundCoordinateObservation>(ObservationType.GroundCoordinate))
			{
				IGroundCoordinateObservation obs = observations.GetObservation<IGroundCoordinateObservation>(ObservationType.GroundCoordinate);
				{
					// Latitude and longitude come in as radians and are stored as degrees, while
					// height is stored unchanged.
					Latitude = obs.Coordinates.Latitude * RadToDeg;
					Longitude = obs.Coordinates.Longitude * RadToDeg;
					Height = obs.Coordinates.Height;
				}
			}
			else if (observations.HasObservation<ICoordinateObservation>(ObservationType.Coordinate))
			{
				ICoordinateObservation obs = observations.GetObservation<ICoordinateObservation>(ObservationType.Coordinate);
				{
					Latitude = obs.Coordinates.Latitude * RadToDeg;
					Longitude = obs.Coordinates.Longitude * RadToDeg;
					Height = obs.Coordinates.Height;
				}
			}
			if (observations.HasObservation<IGeoidUndulationObservation>(ObservationType.GeoidUndulation))
			{
				Undulation = observations.GetObservation<IGeoidUndulationObservation>(ObservationType.GeoidUndulation).Deviation;
				// Elevation is height minus undulation, for example 30 m height with -28 m
				// undulation gives 58 m. If either value is NaN, elevation and the geoid model are
				// cleared together.
				if (!Double.IsNaN(Height) && !Double.IsNaN(Undulation))
				{
					Elevation = Height - Undulation;
					GeoidModel = observations.GetObservation<IGeoidUndulationObservation>(ObservationType.GeoidUndulation).GeoidModel;
				}
				else
				{
					Elevation = Double.NaN;
					GeoidModel = string.Empty;
				}
			}
			if (observations.HasObservation<IGpsTimeObservation>(ObservationType.GpsTime))
			{
				IGpsTimeObservation obs = observations.GetObservation<IGpsTimeObservation>(ObservationType.GpsTime);
				{
					GPSTime = obs.GpsTime;
					// UTC is GPS time minus the GPS-UTC offset in seconds, so an offset of 18
					// moves 12:00:18 GPS back to 12:00:00 UTC.
					UTCTime = GPSTime.AddSeconds(-obs.GpsUtcOffset);
				}
			}
			if (observations.HasObservation<ISolutionTypeObservation>(ObservationType.SolutionType))
			{
				ISolutionTypeObservation obs = observations.GetObservation<ISolutionTypeObservation>(ObservationType.SolutionType);
				{
					SolutionType = obs.SolutionType;
				}
			}
			if (observations.HasObservation<IRTXPositionTypeObservation>(ObservationType.RTXPositioningType))
			{
				IRTXPositionTypeObservation obs = observations.GetObservation<IRTXPositionTypeObservation>(ObservationType.RTXPositioningType);
				{
					RtxPositionType = obs.RtxPositionType;
				}
			}
			if (observations.HasObservation<ICorrectionAgeObservation>(ObservationType.CorrectionAge))
			{
				ICorrectionAgeObservation obs = observations.GetObservation<ICorrectionAgeObservation>(ObservationType.CorrectionAge);
				{
					// Truncated to whole seconds, so an age of 2.7 s is stored as 2.
					CorrectionAge = (int)obs.Age.TotalSeconds;
				}
			}
			if (observations.HasObservation<ISatellitesObservation>(ObservationType.Satellites))
			{
				ISatellitesObservation obs = observations.GetObservation<ISatellitesObservation>(ObservationType.Satellites);
				{
					SatellitesUsed = obs.NumberOfSatellites;
				}
			}
			if (observations.HasObservation<IPrecisionObservation>(ObservationType.Precision))
			{
				IPrecisionObservation obs = observations.GetObservation<IPrecisionObservation>(ObservationType.Precision);
				{
					HPrecision = obs.HorizontalPrecision;
					VPrecision = obs.VerticalPrecision;
				}
			}
			if (observations.HasObservation<IVelocityObservation>(ObservationType.Velocity))
			{
				IVelocityObservation obs = observations.GetObservation<IVelocityObservation>(ObservationType.Velocity);
				{
					// Speed is the magnitude of the horizontal and vertical components, so 3 and 4
					// give 5. The heading is converted from radians to degrees.
					Speed = Math.Sqrt(obs.Horizontal * obs.Horizontal + obs.Vertical * obs.Vertical);
					Heading = obs.Heading * RadToDeg;
				}
			}
			// Standard DOP values take priority; extended DOP is used only when the standard
			// observation is absent.
			if (observations.HasObservation<IDilutionOfPrecisionObservation>(ObservationType.DilutionOfPrecision))
			{
				IDilutionOfPrecisionObservation obs = observations.GetObservation<IDilutionOfPrecisionObservation>(ObservationType.DilutionOfPrecision);
				HDOP = obs.HDOP;
				VDOP = obs.VDOP;
				PDOP = obs.PDOP;
			}
			else if (observations.HasObservation<IExtendedDilutionOfPrecisionObservation>(ObservationType.ExtendedDilutionOfPrecision))
			{
				IExtendedDilutionOfPrecisionObservation obs = observations.GetObservation<IExtendedDilutionOfPrecisionObservation>(ObservationType.ExtendedDilutionOfPrecision);
				HDOP = obs.HDOP;
				VDOP = obs.VDOP;
				PDOP = obs.PDOP;
			}
			if (observations.HasObservation<IReferenceSourceObservation>(ObservationType.ReferenceSource))
			{
				IReferenceSourceObservation obs = observations.GetObservation<IReferenceSourceObservation>(ObservationType.ReferenceSource);
				SourceReferenceFrame = ReferenceFrameHelper.ConvertReferenceFrame(obs.ReferenceFrame);
				SourceReferenceFrameEpoch = obs.Epoch;
			}
			if (observations.HasObservation<IReferenceSystemObservation>(ObservationType.ReferenceSystem))
			{
				IReferenceSystemObservation obs = observations.GetObservation<IReferenceSystemObservation>(ObservationType.ReferenceSystem);
				TargetReferenceFrame = ReferenceFrameHelper.ConvertReferenceFrame(obs.ReferenceFrame);
				TargetReferenceFrameEpoch = obs.Epoch;
				TargetEPSGCode = obs.GlobalEpsgId;
			}
			// These caller-supplied values are assigned on every call, whatever observations the
			// container holds.
			ReceiverModel = receiverModel;
			ReferenceStationID = referenceStationID;
			SubscriptionType = subscriptionType;
			BatteryLevel = batteryLevel;
			AppVersion = appVersion;
		}

		public void UpdateSatellites(List<TrackingState> tracking, int age)
		{
			Tracking = tracking;
			// The new list is marked as changed only when age is 0; any other age marks it as
			// unchanged.
			SatelliteListChanged = (age == 0);
		}

		public bool IsValid()
		{
			// Undulation, precision and time are not checked, so a fix with a coordinate but no
			// other data still counts as valid.
			return !Double.IsNaN(Latitude) && !Double.IsNaN(Longitude) && !Double.IsNaN(Height);
		}

        public int SatellitesTracked()
		{
			int visible = 0;
			// A null list gives a count of 0.
			if (Tracking != null)
			{
				foreach (TrackingState t in Tracking)
				{
					if (t.IsTracked) visible++;
				}
			}
			return visible;
        }
	}
}
