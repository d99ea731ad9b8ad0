using System;

namespace Selmetra.Thermography.LibSupport1
{
    /// <summary>
    ///  Structure StdDev is meant for continuous estimation of values standard deviation.
    ///  Example:
    ///     StdDev stdDev = new StdDev();
    ///     stdDev.AppendValue(1.0);  // push 1 into the samples buffer
    ///     stdDev.AppendValue(-1.0); // push -1 into the samples buffer
    ///     double stdDevValue = stdDev.GetStdDeviation(); // stdDevValue = sqrt(2.0)
    /// </summary>
    internal struct StdDev
    {
        private UInt32 numSamples;
        private Double sumOfSquares;
        private Double sumOfValues;

        /// <summary>
        /// Same as default(StdDev); all sums start at zero.
        /// </summary>
        public static StdDev GetEmpty()
        {
            StdDev stdDev = new StdDev();

            stdDev.numSamples = 0;
            stdDev.sumOfSquares = 0;
            stdDev.sumOfValues = 0;

            return stdDev;
        }
        /// <summary>
        /// Widens to double before squaring, so the float and double overloads accumulate
        /// identically.
        /// </summary>
        public void AppendValue(float value)
        {
            double valueDouble = (double)value;

            numSamples++;
            sumOfValues += valueDouble;
            sumOfSquares += valueDouble * valueDouble;
        }

        public void AppendValue(double value)
        {
            numSamples++;
            sumOfValues += value;
            sumOfSquares += value * value;
        }

        public UInt32 GetSamplesCount()
        {
            return numSamples;
        }

        /// <summary>
        /// Sample variance with n-1 divisor: for 1 and -1, sum 0 and squares 2 give (2-0/2)/1 = 2.
        /// </summary>
        public double GetVariance()
        {
            UInt32 n = numSamples;

            // Variance can't be calculated with less than 2 elements in the samples
            if (n < 2)
            {
                return 0.0;
            }

            double sVal = sumOfValues;

            // Sum-of-squares form can lose precision when the mean is large relative to the
            // spread.
            return ((sumOfSquares - sVal * sVal / n) / (n - 1));
        }

        /// <summary>
        /// With 0 samples returns 0 and with 1 returns that value, avoiding division by zero.
        /// </summary>
        public double GetAvg()
        {
            UInt32 n = numSamples;

            // In case when there are less than 2 elements
            if (n <= 1)
            {
                return sumOfValues; // #sumOfValues /1  = sumOfValues, if numSamples = 1. If numSamples=0 not /0 will be performed.
            }

            return ((double)sumOfValues / (double)n);
        }

        /// <summary>
        /// For 1 and -1 this is sqrt(2); fewer than 2 samples give 0.
        /// </summary>
        public double GetStdDeviation()
        {
            return Math.Sqrt(GetVariance());
        }
    };
}
