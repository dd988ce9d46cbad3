// Stand-in for the vendor GNSS SDK: positioning observations (Brimeto.Ssi.Interfaces.Gnss.Positioning).
using System;
using System.Collections.Generic;
using Brimeto.Ssi.Interfaces.Gnss.Rtk;

namespace Brimeto.Ssi.Interfaces.Gnss.Positioning
{
	public enum ObservationType
	{
		Coordinate,
		GroundCoordinate,
		GeoidUndulation,
		GpsTime,
		SolutionType,
		RTXPositioningType,
		CorrectionAge,
		Satellites,
		Precision,
		Velocity,
		DilutionOfPrecision,
		ExtendedDilutionOfPrecision,
		ReferenceSource,
		ReferenceSystem
	}

	public interface IObservation
	{
		ObservationType Type { get; }
	}

	public interface IObservationContainer : IEnumerable<IObservation>
	{
		bool HasObservation<T>(ObservationType type) where T : class, IObservation;
		T GetObservation<T>(ObservationType type) where T : class, IObservation;
	}

	public interface ICoordinateObservation : IObservation
	{
		Coordinates Coordinates { get; }
	}

	public interface IGroundCoordinateObservation : IObservation
	{
		Coordinates Coordinates { get; }
	}

	public interface IGeoidUndulationObservation : IObservation
	{
		double Deviation { get; }
		string GeoidModel { get; }
	}

	public interface IGpsTimeObservation : IObservation
	{
		DateTime GpsTime { get; }
		int GpsUtcOffset { get; }
	}

	public interface ISolutionTypeObservation : IObservation
	{
		SolutionType SolutionType { get; }
	}

	public interface IRTXPositionTypeObservation : IObservation
	{
		RTXPositionType RtxPositionType { get; }
	}

	public interface ICorrectionAgeObservation : IObservation
	{
		TimeSpan Age { get; }
	}

	public interface ISatellitesObservation : IObservation
	{
		int NumberOfSatellites { get; }
	}

	public interface IPrecisionObservation : IObservation
	{
		double HorizontalPrecision { get; }
		double VerticalPrecision { get; }
	}

	public interface IVelocityObservation : IObservation
	{
		double Horizontal { get; }
		double Vertical { get; }
		double Heading { get; }
	}

	public interface IDilutionOfPrecisionObservation : IObservation
	{
		double HDOP { get; }
		double VDOP { get; }
		double PDOP { get; }
	}

	public interface IExtendedDilutionOfPrecisionObservation : IObservation
	{
		double HDOP { get; }
		double VDOP { get; }
		double PDOP { get; }
	}

	public interface IReferenceSourceObservation : IObservation
	{
		ReferenceFrame ReferenceFrame { get; }
		double Epoch { get; }
	}

	public interface IReferenceSystemObservation : IObservation
	{
		ReferenceFrame ReferenceFrame { get; }
		double Epoch { get; }
		string GlobalEpsgId { get; }
	}

	public class PositioningObservationEventArgs : EventArgs
	{
		readonly IObservationContainer observations;

		public PositioningObservationEventArgs(IObservationContainer observations)
		{
			this.observations = observations;
		}

		public IObservationContainer GetObservations()
		{
			return observations;
		}
	}
}
