/*
 * Checks the Format helpers that turn degrees and metres into display text in a chosen unit and
 * read typed distances back to metres. Each case traces one input through to its expected text.
 */
using Xunit;

namespace TMM.Tests
{
	public class FormatTests
	{
		/// <summary>
		/// Worked example: -33.8568 gives 33°, then 0.8568 × 60 = 51.408 gives 51', then 0.408 × 60
		/// = 24.48". The sign becomes S for latitude or W for longitude. Seconds take three
		/// decimals, or four with precision, and degrees take at least two digits.
		/// </summary>
		[Theory]
		[InlineData(true, 12.5, false, "12°30'0.000\" N")]
		[InlineData(true, -33.8568, true, "33°51'24.4800\" S")]
		[InlineData(false, -0.75, false, "00°45'0.000\" W")]
		[InlineData(false, 151.2093, true, "151°12'33.4800\" E")]
		public void CoordinatesPrintAsDegreesMinutesSecondsWithHemisphere(bool latitude, double degrees, bool precision, string expected)
		{
			Assert.Equal(expected, latitude ? Format.ToLatitude(degrees, precision) : Format.ToLongitude(degrees, precision));
		}

		/// <summary>
		/// DIF and DUSF differ in the foot used: 10000 m is 32808.4 international feet against
		/// 32808.3 survey feet. FDI splits 1 m (39.37 in) into 3' 3.4". NaN gives a placeholder
		/// that depends on the unit.
		/// </summary>
		[Theory]
		[InlineData(1.234, true, true, "M", "1.23 m")]
		[InlineData(2.34, false, false, "M", "2.3")]
		[InlineData(1.0, true, true, "DIF", "3.28 ft")]
		[InlineData(10000, false, true, "DIF", "32808.4 ft")]
		[InlineData(10000, false, true, "DUSF", "32808.3 ft")]
		[InlineData(1.0, false, true, "FDI", "3' 3\"")]
		[InlineData(1.0, true, true, "FDI", "3' 3.4\"")]
		[InlineData(0.9398, true, true, "FDI", "3' 1\"")]
		[InlineData(-1.0, false, true, "FDI", "-3' 3\"")]
		[InlineData(0.001, false, true, "FDI", "0 ft")]
		[InlineData(1.0, true, true, "FFI", "3' 3\u00bc\"")]
		[InlineData(1.0, true, true, "Y", "1.09 yrds")]
		[InlineData(double.NaN, true, true, "M", "-.--")]
		[InlineData(double.NaN, true, true, "FFI", "- -")]
		public void DistancePrintsInTheUsersUnit(double metres, bool precision, bool showUnits, string unit, string expected)
		{
			Assert.Equal(expected, Format.ToDistance(metres, precision, showUnits, unit));
		}

		/// <summary>
		/// Above 2.9 the value is rounded up to a whole unit, so 3.2 m gives 4m and, as 10.5 ft,
		/// 11ft. Below 1 it keeps two decimals.
		/// </summary>
		[Theory]
		[InlineData(3.2, "M", "4m")]
		[InlineData(3.2, "DIF", "11ft")]
		[InlineData(2.9, "M", "2.9 m")]
		[InlineData(0.5, "M", "0.50 m")]
		[InlineData(double.NaN, "M", "_.__")]
		public void AccuracyIsRoundedUpAboveTwoPointNineAndFinerBelowOne(double metres, string unit, string expected)
		{
			Assert.Equal(expected, Format.ToAccuracy(metres, unit));
		}

		/// <summary>
		/// Text that cannot be parsed comes back as 0 metres.
		/// </summary>
		[Theory]
		[InlineData("1000", "DIF", 304.8)]
		[InlineData("1000", "DUSF", 304.8006096)]
		[InlineData("1", "Y", 0.9144)]
		[InlineData("abc", "M", 0)]
		public void TypedDistanceIsConvertedToMetres(string text, string unit, double metres)
		{
			Assert.Equal(metres, Format.FromDistance(text, unit), 1e-6);
		}

		// The antenna height field shows ToDistance(h, false, false, unit) and stores FromDistance(text, unit).
		[Theory]
		[InlineData("M")]
		[InlineData("DIF")]
		[InlineData("DUSF")]
		[InlineData("Y")]
		public void DistanceShownAndReadBackStaysWithinTheDisplayStep(string unit)
		{
			// 1.5 m shown without precision and parsed back must land within 0.05 m in every unit.
			Assert.Equal(1.5, Format.FromDistance(Format.ToDistance(1.5, false, false, unit), unit), 0.05);
		}
	}
}
