// Stand-in for the vendor GNSS SDK: the observations a driver reports (Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Interfaces.Gnss;
using Brimeto.Ssi.Interfaces.Gnss.Positioning;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Positioning
{
	public class ObservationContainer : IObservationContainer
	{
		readonly List<IObservation> observations = new List<IObservation>();

		public void Add(IObservation observation)
		{
			observations.Add(observation);
		}

		public bool HasObservation<T>(ObservationType type) where T : class, IObservation
		{
			return GetObservation<T>(type) != null;
		}

		public T GetObservation<T>(ObservationType type) where T : class, IObservation
		{
			return observations.OfType<T>().FirstOrDefault(o => o.Type == type);
		}

		public IEnumerator<IObservation> GetEnumerator()
		{
			return observations.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class SolutionTypeObservation : ISolutionTypeObservation
	{
		public SolutionTypeObservation(SolutionType solutionType)
		{
			SolutionType = solutionType;
		}

		public ObservationType Type => ObservationType.SolutionType;
		public SolutionType SolutionType { get; }
	}

	public class DilutionOfPrecisionObservation : IDilutionOfPrecisionObservation
	{
		public DilutionOfPrecisionObservation(double pdop, double hdop, double vdop)
		{
			PDOP = pdop;
			HDOP = hdop;
			VDOP = vdop;
		}

		public ObservationType Type => ObservationType.DilutionOfPrecision;
		public double HDOP { get; }
		public double VDOP { get; }
		public double PDOP { get; }
	}

	/// <summary>
	/// Horizontal and vertical precision in metres.
	/// </summary>
	public class PrecisionObservation : IPrecisionObservation
	{
		public PrecisionObservation(double horizontalPrecision, double verticalPrecision)
		{
			HorizontalPrecision = horizontalPrecision;
			VerticalPrecision = verticalPrecision;
		}

		public ObservationType Type => ObservationType.Precision;
		public double HorizontalPrecision { get; }
		public double VerticalPrecision { get; }
	}

	public class CoordinateObservation : ICoordinateObservation
	{
		public CoordinateObservation(Coordinates coordinates)
		{
			Coordinates = coordinates;
		}

		public ObservationType Type => ObservationType.Coordinate;
		public Coordinates Coordinates { get; }
	}

	public class SatellitesObservation : ISatellitesObservation
	{
		public SatellitesObservation(int numberOfSatellites)
		{
			NumberOfSatellites = numberOfSatellites;
		}

		public ObservationType Type => ObservationType.Satellites;
		public int NumberOfSatellites { get; }
	}

	public class GpsTimeObservation : IGpsTimeObservation
	{
		public GpsTimeObservation(DateTime gpsTime, int gpsUtcOffset)
		{
			GpsTime = gpsTime;
			GpsUtcOffset = gpsUtcOffset;
		}

		public ObservationType Type => ObservationType.GpsTime;
		public DateTime GpsTime { get; }
		public int GpsUtcOffset { get; }
	}
}
