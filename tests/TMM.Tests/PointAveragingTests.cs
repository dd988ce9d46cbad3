using System;
using Xunit;

namespace TMM.Tests
{
	public class PointAveragingTests
	{
		// A (precision 0.01 m, weight 10000) at 0/0, height 100; B (0.02 m, weight 2500) at 0/longitudeB, height heightB.
		// The weighted mean lies a fifth of the way to B; the precisions are mean + SD of the separations from it,
		// but never below the mean input precision 0.015 m.
		[Theory]
		[InlineData(1e-6, 100.5, 2e-7, 100.1)]
		[InlineData(0, 100, 0, 100)]
		public void AverageIsWeightedByInversePrecisionSquared(double longitudeB, double heightB, double longitude, double height)
		{
			var averager = new SmartPositionAverager(null);
			averager.AddPosition(new Position { Latitude = 0, Longitude = 0, Height = 100, Elevation = 60, HPrecision = 0.01, VPrecision = 0.01, TargetEPSGCode = "6318" });
			averager.AddPosition(new Position { Latitude = 0, Longitude = longitudeB, Height = heightB, Elevation = heightB - 40, HPrecision = 0.02, VPrecision = 0.02, TargetEPSGCode = "4326" });

			var result = averager.GetAveragePosition(false);

			// Separations 0.2 and 0.8 of the A-B distance d: mean 0.5 d, sample SD 0.3 d * sqrt(2).
			var spread = 0.5 + 0.3 * Math.Sqrt(2);
			var metresBetweenAandB = longitudeB * Math.PI / 180 * 6371000.79;
			Assert.Equal(0, result.Latitude, 1e-12);
			Assert.Equal(longitude, result.Longitude, 1e-12);
			Assert.Equal(height, result.Height, 1e-9);
			Assert.Equal(height - 40, result.Elevation, 1e-9);
			Assert.Equal(Math.Max(0.015, spread * metresBetweenAandB), result.HPrecision, 1e-9);
			Assert.Equal(Math.Max(0.015, spread * (heightB - 100)), result.VPrecision, 1e-9);
			Assert.Equal("6318", result.TargetEPSGCode);
		}

		[Fact]
		public void PositionsWithoutPrecisionAreNotAveraged()
		{
			var averager = new SmartPositionAverager(null);
			averager.AddPosition(new Position { Latitude = 1, Longitude = 1, Height = 1, HPrecision = 0, VPrecision = 0.02 });
			averager.AddPosition(new Position { Latitude = 1, Longitude = 1, Height = 1, HPrecision = 0.02, VPrecision = 0 });

			Assert.Equal(0, averager.PositionCount());
			Assert.Null(averager.GetAveragePosition(false));
		}

		// Sums are kept relative to the first sample, so values near 1e9 keep their unit spread.
		[Theory]
		[InlineData(new[] { 1.0, 2, 3 }, 2, 1)]
		[InlineData(new[] { 1e9 + 1, 1e9 + 2, 1e9 + 3 }, 1e9 + 2, 1)]
		[InlineData(new[] { 5.0 }, 5, double.NaN)]
		public void StatsGiveTheMeanAndSampleStandardDeviation(double[] samples, double mean, double standardDeviation)
		{
			var stats = new StatsCalculator();
			foreach (var sample in samples)
				stats.Add(sample);

			Assert.Equal(mean, stats.Average(), 1e-9);
			Assert.Equal(standardDeviation, stats.StandardDeviation(), 1e-9);
		}
	}
}
