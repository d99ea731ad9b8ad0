using System;
using System.Diagnostics;

namespace Selmetra.Thermography.IRImage
{
    /// <summary>
    /// Used to create a histogram based on the data provided in Process.
    /// </summary>
    internal class UltraContrast_Histogram_Nemesis
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        public UltraContrast_Histogram_Nemesis()
        {
            bucketsLength = 0;
        }

        /// <summary>
        /// Creates a histogram with the specified number of buckets, using the
        /// data passed in.
        /// NOTE: caller is responsible for applying any offset to apply to
        /// the rawDataToProcess array before calling in here.
        /// </summary>
        unsafe public void Process(IRSensor sensorInterface,
            ushort* originalData,
            uint originalDataLength,
            Int32 bucketCount,
            Int32 minValue,
            Int32 maxValue)
        {
            Int32 i;

            // Clean up any buckets from a previous run.
            this.bucketsLength = (uint)bucketCount;
            try
            {
                // On OutOfMemoryException the buckets stay null, and the loops below then throw
                // NullReferenceException instead of producing an empty histogram.
                this.buckets = new UltraContrast_HistogramBucket_Nemesis[this.bucketsLength];
            }
            catch (System.OutOfMemoryException)
            {
                this.buckets = null;
            }

            // Create buckets.
            Int32 valueIndex = minValue;
            // Each bucket spans an equal share of the sensor range, rounded down by integer
            // division. With minValue 0, maxValue 65535 and 256 buckets the span is 65536 / 256 =
            // 256 values. A bucket count larger than the range gives a span of 0, and the bucket
            // index computed below then divides by zero.
            Int32 bucketSize = (Int32)((UInt32)(maxValue - minValue + 1) / this.bucketsLength);

            float em = sensorInterface.GetEmissivity();
            float bgTempC = sensorInterface.GetBgTempC();
            float transCoef = sensorInterface.GetTransmissionCorrectionCoeff();

            float doubleValue = 0.0f;

            {
                // The bin edges in sensor units are laid out first and then converted to Kelvin.
                // The lowest Kelvin edges are what FindBucketEntry and the span calculation below
                // compare against.
                for (i = 0; i < (Int32)this.bucketsLength; i++)
                {
                    this.buckets[i].Init();

                    this.buckets[i].lowestPowerValue_Bin = (UInt32)valueIndex;
                    this.buckets[i].highestPowerValue_Bin = (UInt32)(valueIndex + bucketSize - 1);


                    sensorInterface.ConvertSensorValue2TempC(0,
                        this.buckets[i].highestPowerValue_Bin,
                        em,
                        bgTempC,
                        transCoef,
                        ref doubleValue);
                    // ConvertSensorValue2TempC reports Celsius, so 273.15 is added to store every
                    // bucket temperature in Kelvin.
                    this.buckets[i].highestTemperatureValueKelvin_Bin = (float)doubleValue + 273.15f;

                    sensorInterface.ConvertSensorValue2TempC(0,
                        this.buckets[i].lowestPowerValue_Bin,
                        em,
                        bgTempC,
                        transCoef,
                        ref doubleValue);

                    this.buckets[i].lowestTemperatureValueKelvin_Bin = (float)doubleValue + 273.15f;

                    valueIndex += bucketSize;
                }

                UltraContrast_HistogramBucket_Nemesis[] bucketsInUnmanagedHeap = this.buckets;
                for (i = 0; i < originalDataLength; ++i)
                {
                    // Compute bucket index.
                    UInt16 val = originalData[i];
                    // The index is kept within the array. A sample below minValue goes to the
                    // first bucket, and one past the last full bucket goes to the last bucket.
                    // When the range does not divide evenly, the remainder values at the top of
                    // the range fall into the last bucket.
                    bucketsInUnmanagedHeap[Math.Min(Math.Max((val - minValue) / bucketSize, 0), (Int32)this.bucketsLength - 1)].Update(val);
                }
            }

            // Figure out the max bucket size for ultra contrast calculation purposes
            // AND, compute the actual low and high temp values (for information purposes during debug and analysis).
            UltraContrast_HistogramBucket_Nemesis[] bucketsInUnmanagedHeap2 = this.buckets;
            // The largest span is seeded from the first two buckets, so at least two buckets are
            // required here. Adding 0.5 before Math.Floor rounds the Kelvin difference to the
            // nearest whole degree; for example, 2.6 K becomes 3.
            this.maxBucketSpanScaledTempK = (UInt32)Math.Floor(
                (double)bucketsInUnmanagedHeap2[1].lowestTemperatureValueKelvin_Bin - (double)bucketsInUnmanagedHeap2[0].lowestTemperatureValueKelvin_Bin
                + 0.5);  
            for (i = 0; i < (Int32)this.bucketsLength; i++)
            {
                UltraContrast_HistogramBucket_Nemesis[] bucketsInUnmanagedHeap3 = this.buckets;
                // An empty bucket has no observed extremes, so its nominal bin edges stand in for
                // the actual temperatures.
                if (0 == bucketsInUnmanagedHeap3[i].count)
                {
                    sensorInterface.ConvertSensorValue2TempC(0,
                        bucketsInUnmanagedHeap3[i].highestPowerValue_Bin,
                        em,
                        bgTempC,
                        transCoef,
                        ref doubleValue);
                    this.buckets[i].highestTemperatureValueKelvin_Actual = (float)doubleValue + 273.15f;

                    sensorInterface.ConvertSensorValue2TempC(0,
                        this.buckets[i].lowestPowerValue_Bin,
                        em,
                        bgTempC,
                        transCoef,
                        ref doubleValue);
                    this.buckets[i].lowestTemperatureValueKelvin_Actual = (float)doubleValue + 273.15f;
                }
                else
                {
                    sensorInterface.ConvertSensorValue2TempC(0,
                        bucketsInUnmanagedHeap3[i].highestPowerValue_Actual,
                        em,
                        bgTempC,
                        transCoef,
                        ref doubleValue);
                    this.buckets[i].highestTemperatureValueKelvin_Actual = (float)doubleValue + 273.15f;

                    sensorInterface.ConvertSensorValue2TempC(0,
                        this.buckets[i].lowestPowerValue_Actual,
                        em,
                        bgTempC,
                        transCoef,
                        ref doubleValue);
                    this.buckets[i].lowestTemperatureValueKelvin_Actual = (float)doubleValue + 273.15f;
                }

                // Check to see if the span between the lowest temp of the current bucket and the lowest temp 
                // of the next bucket is larger than the size of the largest bucket found so far.
                if (i < (Int32)(this.bucketsLength - 1))
                {
                    UltraContrast_HistogramBucket_Nemesis[] bucketsInUnmanagedHeap4 = this.buckets;
                    // This span uses the nominal bin edges, not the observed ones, so the result
                    // depends only on the sensor-to-temperature conversion and not on the image
                    // content.
                    UInt32 curBucketSpan = (UInt32)Math.Floor((double)bucketsInUnmanagedHeap4[i + 1].lowestTemperatureValueKelvin_Bin -
                        (double)bucketsInUnmanagedHeap4[i].lowestTemperatureValueKelvin_Bin
                        + 0.5);
                    if (curBucketSpan > this.maxBucketSpanScaledTempK)
                    {
                        this.maxBucketSpanScaledTempK = curBucketSpan;
                    }
                }
            }
        }

        /// <summary>
        /// Gets maximum bucket size in units of scaled temp in Kelvin.
        /// </summary>
        public UInt32 GetMaxBucketSpanScaledTempK()
        {
            return this.maxBucketSpanScaledTempK;
        }

        /// <summary>
        /// Gets the first nonempty bucket index. Assumes that a histogram exists.
        /// </summary>
        /// <returns>index of first nonempty bucket</returns>
        public UInt32 GetFirstNonemptyBucket()
        {
            UltraContrast_HistogramBucket_Nemesis[] bucketsInUnmanagedHeap = this.buckets;
            if (bucketsInUnmanagedHeap != null)
            {
                for (UInt32 i = 0; i < this.bucketsLength; ++i)
                {
                    // A bucket counts as populated only when it holds more than one sample. A
                    // bucket with a single pixel is passed over, and the result is 0 if none
                    // qualifies.
                    if (bucketsInUnmanagedHeap[i].count > 1)
                    {
                        return i;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the last nonempty bucket. Assumes the caller ensures that one exists.
        /// </summary>
        /// <returns>index of the last nonempty bucket</returns>
        public UInt32 GetLastNonemptyBucket()
        {
            UltraContrast_HistogramBucket_Nemesis[] bucketsInUnmanagedHeap = this.buckets;
            if (bucketsInUnmanagedHeap != null)
            {
                UInt32 i = this.bucketsLength - 1;
                // This loop has no lower bound. If no bucket holds more than one sample, i wraps
                // past zero as an unsigned value and indexing fails.
                while (bucketsInUnmanagedHeap[i].count <= 1)
                {
                    --i;
                }

                return i;
            }

            return 0;
        }

        /// <summary>
        /// The result is the last bucket whose truncated lowest Kelvin edge does not exceed the
        /// value, or -1 if there are no buckets. Buckets whose edge is zero or below never stop the
        /// scan.
        /// </summary>
        public int FindBucketEntry(float temperatureValue)
        {
            UltraContrast_HistogramBucket_Nemesis[] bucketsInUnmanagedHeap = this.buckets;
            int result = -1;
            if (bucketsInUnmanagedHeap != null)
            {
                int tempSpan = (int)this.bucketsLength;

                for (int i = 0; i < tempSpan; ++i)
                {
                    float bucketFromTemperatureValue = bucketsInUnmanagedHeap[i].lowestTemperatureValueKelvin_Bin;
                    Int32 bucketFromTemperatureValueINT = (Int32)((Double)bucketFromTemperatureValue);
                    // The edge is truncated toward zero before the comparison, so a value such as
                    // 300.2 K falls into a bucket whose edge is 300.9.
                    if ((Double)bucketFromTemperatureValueINT > temperatureValue)
                    {
                        if (bucketFromTemperatureValue > 0.0f)
                        {
                            break;
                        }
                    }
                    result = i;
                }
            }

            return result;
        }


        /// <summary>
        /// This overload is the same lookup done on raw sensor values. It still skips buckets whose
        /// Kelvin edge is not positive.
        /// </summary>
        public int FindBucketEntry(Int32 pvalue)
        {
            UltraContrast_HistogramBucket_Nemesis[] bucketsInUnmanagedHeap = this.buckets;
            int result = -1;
            if (bucketsInUnmanagedHeap != null)
            {
                int tempSpan = (int)this.bucketsLength;

                for (int i = 0; i < tempSpan; ++i)
                {
                    if ((int)bucketsInUnmanagedHeap[i].lowestPowerValue_Bin > pvalue)
                    {
                        if (bucketsInUnmanagedHeap[i].lowestTemperatureValueKelvin_Bin > 0.0f)
                        {
                            break;
                        }
                    }
                    result = i;
                }
            }

            return result;
        }

        public UInt32 FindBucketEntry(double temperatureC)
        {
            // If no bucket edge reaches the requested temperature, the result defaults to the last
            // bucket. It would also wrap if bucketsLength were 0.
            UInt32 result = bucketsLength - 1;
            UltraContrast_HistogramBucket_Nemesis[] bucketsInUnmanagedHeap = this.buckets;
            if (bucketsInUnmanagedHeap != null)
            {
                // The input is in Celsius and the bucket edges are in Kelvin. An edge equal to the
                // temperature stops the scan, so the result is the bucket just below it.
                double tempValue = temperatureC + 273.15f;

                for (UInt32 i = 0; i < bucketsLength; ++i)
                {
                    float bucketFromTemperatureValue = bucketsInUnmanagedHeap[i].lowestTemperatureValueKelvin_Bin;
                    if (bucketFromTemperatureValue > 0.0f)
                    {
                        if (bucketFromTemperatureValue >= tempValue)
                        {
                            result = (i > 0) ? i - 1 : 0;
                            break;
                        }
                    }

                    result = i;
                }

            }

            // Ensure that result stays within range of table.
            UInt32 lastIndex = (result < bucketsLength) ? result : bucketsLength - 1;

            return lastIndex;
        }


        /// <summary>
        /// A collection of histogram buckets.
        /// </summary>
        public UltraContrast_HistogramBucket_Nemesis[] buckets;

        /// <summary>
        /// The number of elements in the histogram buckets array.
        /// </summary>
        public UInt32 bucketsLength;

        /// <summary>
        /// The largest span between neighbouring buckets, in scaled temp in Kelvin.
        /// </summary>
        public UInt32 maxBucketSpanScaledTempK;
    }
}
