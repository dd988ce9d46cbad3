using System;

namespace TMM
{
    /// <summary>
    /// Running mean and sample variance kept as sums of deltas from the first sample, which lowers
    /// rounding loss when values are large and close together.
    /// </summary>
    class StatsCalculator
    {
        private double _Bias;
        private double _SumOfDeltas;
        private double _SumOfSquaredDeltas;
        private int _Count;

        /// <summary>
        /// Gets the number of samples stored.
        /// </summary>
        /// <returns>The number of samples.</returns>
        public int Count() { return this._Count; }
        /// <summary>
        /// Gets the sum of the samples.
        /// </summary>
        /// <returns>The sum of the samples.</returns>
        public double Sum() { return this._SumOfDeltas + (this._Bias * this._Count); }
        /// <summary>
        /// Gets the average of the samples.
        /// </summary>
        /// <returns>The average.</returns>
        public double Average() { return (this._Count <= 0) ? double.NaN : ((this._SumOfDeltas / this._Count) + this._Bias); }
        /// <summary>
        /// Calculates the variance of the samples.
        /// </summary>
        /// <returns>The current sample variance.</returns>
        public double Variance()
        {
            double num = double.NaN;
            if (this._Count > 1)
            {
                // Sample variance with divisor n-1; for samples 1, 2, 3 the deltas give (5 - 9/3)
                // / 2 = 1.
                num = (this._SumOfSquaredDeltas - ((this._SumOfDeltas * this._SumOfDeltas) / ((double)this._Count))) / ((double)(this._Count - 1));
                // Rounding can make the result slightly negative, and it is then reported as NaN
                // rather than zero.
                if (num < 0.0)
                {
                    num = double.NaN;
                }
            }
            return num;
        }
        /// <summary>
        /// Calculates the standard deviation of the samples.
        /// </summary>
        /// <returns>The current sample standard deviation.</returns>
        public double StandardDeviation()
        {
            double num = this.Variance();
            if (!double.IsNaN(num))
            {
                num = Math.Sqrt(Math.Abs(num));
            }
            return num;
        }

        /// <summary>
        /// Includes an additional sample.
        /// </summary>
        /// <param name="value">A sample value.</param>
        public void Add(double value)
        {
            if (this._Count == 0)
            {
                // The first sample becomes the bias, and it stays until Reset even if samples are
                // later deleted.
                this._Bias = value;
            }
            double num = value - this._Bias;
            this._SumOfDeltas += num;
            this._SumOfSquaredDeltas += num * num;
            this._Count++;
        }

        /// <summary>
        /// Excludes a sample.
        /// </summary>
        /// <param name="value">A sample value.</param>
        public void Delete(double value)
        {
            // Deleting a value that was never added still changes the sums; only the count is
            // guarded.
            if (this._Count > 0)
            {
                double num = value - this._Bias;
                this._SumOfDeltas -= num;
                this._SumOfSquaredDeltas -= num * num;
                this._Count--;
            }
        }

        /// <summary>
        /// Resets to the empty state.
        /// </summary>
        public void Reset()
        {
            this._Bias = 0.0;
            this._SumOfDeltas = 0.0;
            this._SumOfSquaredDeltas = 0.0;
            this._Count = 0;
        }
    }
}
