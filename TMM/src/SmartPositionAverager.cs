using System;
using System.Collections.Generic;

namespace TMM
{
    /// <summary>
    /// Class which computes an average of a sequence of positions. Precisions are used to weigh the individual positions.
    /// Solution position EPSG is set from the first (GNSS) position seen.
    /// </summary>
    class SmartPositionAverager
    {
        private const double DEG2RAD = 0.017453292519943295;
        /// <summary>
        /// Mean Earth radius in metres for the haversine distance below.
        /// </summary>
        private const double EARTH_RADIUS = 6371000.79;

        readonly ApplicationInstance instance;
        public SmartPositionAverager(ApplicationInstance instance)
        {
            this.instance = instance;
        }

        private String DistanceUnit { get => instance.DistanceUnit; }

        List<Position> data = new List<Position>();

        /// <summary>
        /// Reset the average to a clean state
        /// </summary>
        public void Reset()
        {
            weightedYSum = 0;
            weightedXSum = 0;
            weightedZSum = 0;
            weightedElevationSum= 0;

            hAccuracySum = 0;
            vAccuracySum = 0;
            hDenominator = 0;
            vDenominator = 0;

            data = new List<Position>();
        }

        /// <summary>
        /// Returns the number of positions in the current computation
        /// </summary>
        /// <returns>Positions added to this instance</returns>
        public int PositionCount()
        {
            return data.Count;
        }

        double weightedXSum, weightedYSum, weightedZSum, weightedElevationSum;
        double hAccuracySum, vAccuracySum;
        double vDenominator , hDenominator;

        /// <summary>
        /// Add a valid position to the data set of positions to be averaged. Positions without valid precisions cannot be used.
        /// </summary>
        /// <param name="pos">Position with valid precisions</param>
        public void AddPosition(Position pos)
        {
            double hAccuracy = pos.HPrecision;
            double vAccuracy = pos.VPrecision;
            // A zero precision would make the weight 1/p² infinite, so such positions are dropped
            // and not counted.
            if (hAccuracy == 0 || vAccuracy == 0)
                return; //ignore weight-less positions
            data.Add(pos);

            // Inverse variance weights; for example precisions of 1 cm and 2 cm weigh in the ratio
            // 4 to 1.
            var helpX = 1.0 / (hAccuracy * hAccuracy);
            var helpZ = 1.0 / (vAccuracy * vAccuracy);
            weightedXSum += helpX * pos.Longitude;
            weightedYSum += helpX * pos.Latitude;
            weightedZSum += helpZ * pos.Height;
            weightedElevationSum += helpZ * pos.Elevation;

            // Horizontal weights are shared by latitude and longitude, vertical ones by height and
            // elevation.
            hDenominator += helpX;
            hAccuracySum += hAccuracy;
            vDenominator += helpZ;
            vAccuracySum += vAccuracy;
        }

        /// <summary>
        /// Returns the average position composed of all valid positions added so far. Precisions are adapted according to deviations.
        /// </summary>
        /// <param name="log">Set to true if all input and result values should be logged</param>
        /// <returns>Average of input positions</returns>
        public Position GetAveragePosition(bool log)
        {
            Position result = new Position();

            // Checked before any division, since the denominators are zero while no position has
            // been added.
            if (PositionCount() == 0) return null; //don't fail, but return empty

            result.Longitude = weightedXSum / hDenominator;
            result.Latitude = weightedYSum / hDenominator;
            result.Height = weightedZSum / vDenominator;
            result.Elevation = weightedElevationSum / vDenominator;

            // Unweighted mean of input precisions, used as the lowest precision the result may
            // report.
            double hAccuracyStartvalue = hAccuracySum / PositionCount();
            double vAccuracyStartValue = vAccuracySum / PositionCount();

            // Log to make future debugging easy
            if (log)
            {
                LOG.I("Position averager solution");
                LOG.I("Position : " + Format.ToLatitude(result.Latitude, true) + ", " + Format.ToLongitude(result.Longitude, true) + ", " + Format.ToDistance(result.Height, true, true, DistanceUnit));
                LOG.I("Average Hz precision : " + Format.ToDistance(hAccuracyStartvalue, true, true, DistanceUnit));
                LOG.I("Average Vt precision : " + Format.ToDistance(vAccuracyStartValue, true, true, DistanceUnit));
            }

            // Work out the average separation from the surveyed position
            StatsCalculator hzStats = new StatsCalculator();
            StatsCalculator vtStats = new StatsCalculator();
            foreach (Position pos in data)
            {
                // Separations are measured from the weighted mean just computed, so they must
                // follow it.
                var hzSeparationToResult = HzSeparation(pos, result);
                var vtSeparationFromResult = VtSeparation(pos, result);
                hzStats.Add(hzSeparationToResult);
                vtStats.Add(vtSeparationFromResult);
                if (log)
                    LOG.I("Error offset sample : " + Format.ToDistance(hzSeparationToResult, true, true, DistanceUnit) + ", " + Format.ToDistance(vtSeparationFromResult, true, true, DistanceUnit));
            }

            // Update reported averaged error offsets
            result.HPrecision = Math.Max(hAccuracyStartvalue, (hzStats.StandardDeviation() + hzStats.Average()));
            result.VPrecision = Math.Max(vAccuracyStartValue, (vtStats.StandardDeviation() + vtStats.Average()));

            if (log)
            {
                LOG.I("Error offset Mean : " + Format.ToDistance(hzStats.Average(), true, true, DistanceUnit) + ", " + Format.ToDistance(vtStats.Average(), true, true, DistanceUnit));
                LOG.I("Error offset SD : " + Format.ToDistance(hzStats.StandardDeviation(), true, true, DistanceUnit) + ", " + Format.ToDistance(vtStats.StandardDeviation(), true, true, DistanceUnit));
                LOG.I("Final precisions : " + Format.ToDistance(result.HPrecision, true, true, DistanceUnit) + ", " + Format.ToDistance(result.VPrecision, true, true, DistanceUnit));
            }

            //store epsg from first position
            result.SourceReferenceFrame = data[0].SourceReferenceFrame;
            result.SourceReferenceFrameEpoch = data[0].SourceReferenceFrameEpoch;
            result.TargetReferenceFrame = data[0].TargetReferenceFrame;
            result.TargetReferenceFrameEpoch = data[0].TargetReferenceFrameEpoch;
            result.TargetEPSGCode = data[0].TargetEPSGCode;

            return result;
        }

        private double VtSeparation(Position a, Position b)
        {
            return Math.Abs(a.Height - b.Height);
        }
        private double HzSeparation(Position posA, Position posB)
        {
            // Create radians from the degrees.
            var latRadA = (posA.Latitude - posB.Latitude) * DEG2RAD;
            var lonRadA = (posA.Longitude - posB.Longitude) * DEG2RAD;
            var latRadB = (posB.Latitude) * DEG2RAD;
            var latRadC = (posA.Latitude) * DEG2RAD;

            // Now the calculation.
            var latAHsin = Math.Sin(latRadA / 2.0);
            var lonAHsin = Math.Sin(lonRadA / 2.0);
            // Haversine term on a sphere; atan2 of sqrt(h) and sqrt(1-h) keeps small distances
            // accurate.
            var hav = (latAHsin * latAHsin) + ((lonAHsin * lonAHsin) * Math.Cos(latRadB) * Math.Cos(latRadC));
            var ahav = 2.0 * Math.Atan2(Math.Sqrt(hav), Math.Sqrt(1 - hav));

            return EARTH_RADIUS * ahav;
        }
    }
}
