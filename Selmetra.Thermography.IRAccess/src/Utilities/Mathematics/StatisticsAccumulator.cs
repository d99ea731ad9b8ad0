/*
 * Keeps a running count, sum and sum of squares of the appended samples, so the mean, sample
 * variance and standard deviation can be read at any time without storing the samples. Both
 * AppendValue overloads update the same three totals, and each property read works out its result
 * from them.
 */
using System;

namespace Selmetra.Thermography.IRAccess.Utilities.Mathematics
{
    public class StatisticsAccumulator
    {
        public static StatisticsAccumulator GetEmpty()
        {
            // Gives the same zero state that a new instance already has.
            return new StatisticsAccumulator()
            {
                numSamples = 0,
                sumOfSquares = 0,
                sumOfValues = 0
            };
        }

        private int numSamples;
        private double sumOfSquares;// variance
        private double sumOfValues;// average

        public void AppendValue(double value)
        {
            numSamples++;
            sumOfValues += value;
            sumOfSquares += value * value;
        }

        public void AppendValue(float value)
        {
            double val = value;

            numSamples++;
            sumOfValues += val;
            sumOfSquares += val * val;
        }

        public int SampleCount { get { return numSamples; } }

        public double Variance
        {
            get
            {
                if (numSamples < 2)
                {
                    return 0;
                }
                else
                {
                    // This is the one-pass sample variance with an n - 1 divisor; for the values
                    // 1, 2 and 3, sumOfSquares is 14 and sumOfValues is 6, giving (14 - 36/3) / 2
                    // = 1.
                    return (sumOfSquares - (sumOfValues * sumOfValues) / numSamples) / (numSamples - 1);
                }
            }
        }

        public double Average
        {
            get
            {
                if (numSamples > 1)
                {
                    return sumOfValues / numSamples;
                }

                // With zero or one sample the sum is returned as-is, which is 0 when empty or the
                // single value itself.
                return sumOfValues;
            }
        }

        public double StdDeviation
        {
            get
            {
                return Math.Sqrt(Variance);
            }
        }
    }
}
