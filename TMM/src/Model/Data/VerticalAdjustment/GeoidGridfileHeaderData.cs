/*
 * Plain field container for a geoid grid file header as GeoidGridfileParser fills it: grid bounds
 * and spacing, grid dimensions, special values, eight bit flags, the unit, interpolation and
 * data-type codes, and the axis-direction flags. It has no logic, and every field keeps its
 * default until the parser sets it.
 */
using System;

namespace TMM.Model.Data.VerticalAdjustment
{
	public class GeoidGridfileHeaderData
	{
		/// <summary>
		/// Members are powers of two, and the parser casts a single raw header byte into the enum,
		/// so a byte that matches no member still becomes an unnamed value of this enum.
		/// </summary>
		public enum GridDataTypes
		{
			Byte = 1,
			Short = 2,
			Long = 4,
			Float = 8,
			Double = 16,
			LongDouble = 32
		}

		public enum GridValueUnits
		{
			Millimeters = 1,
			Centimeters = 2,
			Meters = 4,
			SurveyInches = 8,
			SurveyFeet = 16,
			InternationalInches = 32,
			InternationalFeet = 64
		}

		public enum InterpolationStrategies
		{
			Linear = 1,
			Bilinear = 2,
			Spline = 4,
			Biquadratic = 8,
			Quadratic = 16,
			MSL = 32
		}

		public short Version;
		public string FileFullPath;
		public string ModelName;
		public double LatitudeMinimum;
		public double LatitudeMaximum;
		public double LongitudeMinimum;
		public double LongitudeMaximum;
		public double LatitudeSpacing;
		public double LongitudeSpacing;
		public int GridSizeLatitude;
		public int GridSizeLongitude;
		public double GridNorthPole;
		public double GridSouthPole;
		public double GridMissing;
		public double GridScalar;
		public short GridWindow;

		public bool GridWraps;
		public bool GridIsScaled;
		public bool GridHasMissingValues;
		public bool NorthPoleHasExplicitValue;
		public bool SouthPoleHasExplicitValue;
		public bool GridUsesXYInsteadOfLatitudeAndLongitude;
		public bool GridAxisReversed;
		public bool BasedOnWGS84;

		public GridValueUnits GridValuesUnit;
		public InterpolationStrategies DefaultInterpolationStrategy;
		public GridDataTypes GridDataType;

		/// <summary>
		/// Each of these comes from its own bit of header byte 142 or 143, so both flags of a pair,
		/// such as ascending and descending, can be true together or false together.
		/// </summary>
		public bool IsLatitudeAscending;
		public bool IsLatitudeDescending;
		public bool IsLatitudeNorthings;
		public bool IsLatitudeSouthings;
		public bool IsLongitudeAscending;
		public bool IsLongitudeDescending;
		public bool IsLongitudeEastings;
		public bool IsLongitudeWestings;
	}
}
