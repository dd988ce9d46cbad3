// Stand-in for the vendor GNSS SDK: satellite mask and its parameters (Brimeto.Ssi.Interfaces.Gnss.Satellites).
using System;
using System.Collections.Generic;

namespace Brimeto.Ssi.Interfaces.Gnss.Satellites
{
	public enum SatelliteMaskParameterType
	{
		MinimumElevation,
		TrackGPS,
		TrackGlonass,
		TrackGalileo,
		TrackBeiDou,
		TrackQZSS
	}

	public interface ISatelliteMaskParameter
	{
		SatelliteMaskParameterType Type { get; }
	}

	public interface ISatelliteMaskParameterMinElevation : ISatelliteMaskParameter
	{
		double MinElevation { get; set; }
	}

	public interface ISatelliteMaskParameterTrackGPS : ISatelliteMaskParameter
	{
		bool TrackGPS { get; set; }
	}

	public interface ISatelliteMaskParameterTrackGlonass : ISatelliteMaskParameter
	{
		bool TrackGlonass { get; set; }
	}

	public interface ISatelliteMaskParameterTrackGalileo : ISatelliteMaskParameter
	{
		bool TrackGalileo { get; set; }
	}

	public interface ISatelliteMaskParameterTrackBeiDou : ISatelliteMaskParameter
	{
		bool TrackBeiDou { get; set; }
	}

	public interface ISatelliteMaskParameterTrackQZSS : ISatelliteMaskParameter
	{
		bool TrackQZSS { get; set; }
	}

	/// <summary>
	/// Minimum elevation in degrees, kept within the range given at construction.
	/// </summary>
	public class SatelliteMaskParameterMinElevation : ISatelliteMaskParameterMinElevation
	{
		readonly double minimum;
		readonly double maximum;
		double minElevation;

		public SatelliteMaskParameterMinElevation(double minimum, double maximum)
		{
			this.minimum = minimum;
			this.maximum = maximum;
			minElevation = minimum;
		}

		public SatelliteMaskParameterType Type => SatelliteMaskParameterType.MinimumElevation;

		public double MinElevation
		{
			get => minElevation;
			set
			{
				if (value < minimum || value > maximum)
				{
					throw new ArgumentOutOfRangeException(nameof(MinElevation));
				}
				minElevation = value;
			}
		}
	}

	public class SatelliteMaskParameterTrackGPS : ISatelliteMaskParameterTrackGPS
	{
		public SatelliteMaskParameterType Type => SatelliteMaskParameterType.TrackGPS;
		public bool TrackGPS { get; set; }
	}

	public class SatelliteMaskParameterTrackGlonass : ISatelliteMaskParameterTrackGlonass
	{
		public SatelliteMaskParameterType Type => SatelliteMaskParameterType.TrackGlonass;
		public bool TrackGlonass { get; set; }
	}

	public class SatelliteMaskParameterTrackGalileo : ISatelliteMaskParameterTrackGalileo
	{
		public SatelliteMaskParameterType Type => SatelliteMaskParameterType.TrackGalileo;
		public bool TrackGalileo { get; set; }
	}

	public class SatelliteMaskParameterTrackBeiDou : ISatelliteMaskParameterTrackBeiDou
	{
		public SatelliteMaskParameterType Type => SatelliteMaskParameterType.TrackBeiDou;
		public bool TrackBeiDou { get; set; }
	}

	public class SatelliteMaskParameterTrackQZSS : ISatelliteMaskParameterTrackQZSS
	{
		public SatelliteMaskParameterType Type => SatelliteMaskParameterType.TrackQZSS;
		public bool TrackQZSS { get; set; }
	}

	public class SatelliteMask
	{
		public SatelliteMask(IEnumerable<ISatelliteMaskParameter> parameters)
		{
			Parameters = new List<ISatelliteMaskParameter>(parameters);
		}

		public IList<ISatelliteMaskParameter> Parameters { get; }
	}
}
