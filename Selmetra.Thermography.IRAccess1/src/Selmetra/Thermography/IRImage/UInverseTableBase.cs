using System;
using System.Runtime.InteropServices;
using ClrMarshal;

namespace Selmetra.Thermography.IRImage
{
    /// <summary>
    /// UInverseTableBase:
    /// Temporary class which allows us to delete the old UInverseTable class. This class provides not only the
    /// methods previously present, but also alternate retrieval methods for the scaled temperatures and UBB values.
    /// </summary>
    internal abstract class UInverseTableBase : IDisposable
    {
        /// <summary>
        /// Computes a new set of temperatures, in degrees C, for a specified range of sensor values.
        /// </summary>
        /// <param name="lowSensorValue">Lowest sensor value to compute.</param>
        /// <param name="highSensorValue">Highest sensor value to compute.</param>
        /// <param name="conversionTable">Table to store results.</param>
        /// <param name="em">Emissivity to use.</param>
        /// <param name="transmissionCoeff">Transmission coefficient to use.</param>
        /// <param name="bgTempC">Background temperature, in degrees C.</param>
        /// <returns>Number of entries created.</returns>
        unsafe abstract public int ComputeTempConversionTableForSensorDataRange(Int16 lowSensorValue, Int16 highSensorValue, void* conversionTable,
            float em, float transmissionCoeff, float bgTempC);

        /// <summary>
        /// Convert temperature data to sensor values.
        /// </summary>
        /// <param name="tempC">Temperature, in degrees C data to convert to a raw sensor value.</param>
        /// <param name="em">Emissivity setting to use when converting.</param>
        /// <param name="transmissionFactor">Transmission coefficient to use when converting.</param>
        /// <param name="bgTempC">Background temperature to use when converting.</param>
        /// <returns>Raw sensor value corresponding to the temperature parameter.</returns>
        abstract public int ConvertTempC2SensorValue(float tempC, float em, float transmissionFactor, float bgTempC);

        /// <summary>
        /// Returns the size, in UInt16, of the table.
        /// NOTE: This used to return the number of floats in the table, hence, the method name.
        /// </summary>
        virtual public int GetConversionTableSizeInFloats()
        {
            // The count includes both ends. With the FlexCam limits of -16384 and 16383 this gives
            // 32768 entries.
            return this.GetHighestPossibleSensorValue() - this.GetLowestPossibleSensorValue() + 1;
        }

        /// <summary>
        /// Returns the lowest sensor value that can occur in the table.
        /// </summary>
        virtual public Int16 GetLowestPossibleSensorValue()
        {
            return _minPossibleSensorValue;
        }

        /// <summary>
        /// Returns the highest sensor value that can occur in the table.
        /// </summary>
        virtual public Int16 GetHighestPossibleSensorValue()
        {
            return _maxPossibleSensorValue;
        }

        /// <summary>
        /// The number of entries in the Uinverse table.
        /// </summary>
        virtual public Int32 GetNumEntries()
        {
            return _numEntries;
        }

        /// <summary>
        /// Retrieves this table's scaled temperatures.
        /// </summary>
        virtual public Int16[] GetScaledTemperatures()
        {
            return (_ubbTemps.GetArray());
        }

        /// <summary>
        /// Retrieves the table's UBB values.
        /// </summary>
        virtual public Int16[] GetUbbValues()
        {
            return (_ubbValues.GetArray());
        }

        /// <summary>
        /// Retrieves the minimum calibrated temperature, in degrees C, for the given range.
        /// </summary>
        /// <param name="selectedRange">The range of interest.</param>
        virtual public float GetMinCalibratedTempC(Int32 selectedRange)
        {
            return _minCalibratedTempC;
        }

        /// <summary>
        /// Retrieves the maximum calibrated temperature, in degrees C, for the given range.
        /// </summary>
        /// <param name="selectedRange">The range of interest.</param>
        virtual public float GetMaxCalibratedTempC(Int32 selectedRange)
        {
            return _maxCalibratedTempC;
        }

        /// <summary>
        /// Retrieves the minimum display temperature, in degrees C, for the given range.
        /// </summary>
        /// <param name="selectedRange">The range of interest.</param>
        virtual public float GetMinDisplayTempC(Int32 selectedRange)
        {
            return _minDisplayTempC;
        }

        /// <summary>
        /// Retrieves the maximum display temperature, in degrees C, for the given range.
        /// </summary>
        /// <param name="selectedRange">The range of interest.</param>
        virtual public float GetMaxDisplayTempC(Int32 selectedRange)
        {
            return _maxDisplayTempC;
        }

        /// <summary>
        /// Checks a sensor vlaue and makes sure it is within the boundaries
        /// of the UInverse table.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        virtual public bool IsValidSensorValue(Int16 sensorValue)
        {
            return (sensorValue >= _minPossibleSensorValue && sensorValue <= _maxPossibleSensorValue);
        }


        /// <summary>
        /// Temp1024 unscaling.
        /// </summary>
        public static float UnscaleTemp1024(Int16 scaledTemp)
        {
            // Scaled values use a full scale of 32768 mapped to 1024 degrees. For example, 3200
            // unscales to 100.0.
            return (float)(scaledTemp * 1024.0 / 32768.0);
        }

        /// <summary>
        /// Temp2048 unscaling.
        /// </summary>
        public static float UnscaleTemp2048(Int16 scaledTemp)
        {
            return (float)(scaledTemp * 2048.0 / 32768.0);
        }

        /// <summary>
        /// Scales an emissivity value to work with C-core's math handling.
        /// </summary>
        public static Int16 ScaleEm2(float em)
        {
            // The emissivity is halved before scaling so that 1.0 fits in a signed 16-bit value.
            // For example, 1.0 becomes 16384.
            return (Int16)(Int32)(em * 0.5 * 32768.0);
        }

        /// <summary>
        /// Temp1024 scaling.
        /// </summary>
        public static Int16 ScaleTemp1024(float temp)
        {
            // This is the inverse of UnscaleTemp1024; for example, 100.0 becomes 3200. The result
            // is truncated, and any temperature of 1024 or more overflows Int16.
            return (Int16)(Int32)(temp / 1024.0 * 32768.0);
        }

        /// <summary>
        /// Temp2048 scaling.
        /// </summary>
        public static Int16 ScaleTemp2048(float temp)
        {
            return (Int16)(Int32)(temp / 2048.0 * 32768.0);
        }

        /// <summary>
        /// Linear interpolation in 1.15 fixed point.
        /// </summary>
        public static Int16 LinearInterpolate(Int16 val,
            Int16 floor_val,
            Int16 ceiling_val,
            Int16 floor_out,
            Int16 ceiling_out)
        {
            // The fraction is taken in 1.15 form, multiplied by the output span and shifted right
            // by 15. For example, val 5 between 0 and 10 mapped onto 0..100 gives 16384 * 100 >>
            // 15 = 50. Equal floor and ceiling values divide by zero.
            return (Int16)((((val - floor_val) * 32768 / (ceiling_val - floor_val)) * (ceiling_out - floor_out) >> 15) + floor_out);
        }

        /// <summary>
        /// Dispose this object.
        /// Extra care must be taken because of the potential for unmanaged code.
        /// </summary>
        /// <param name="disposing"></param>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        virtual protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    // The nested finally releases the temperatures array even if releasing the
                    // values array throws.
                    try
                    {
                        ((IDisposable)this._ubbValues).Dispose();
                    }
                    finally
                    {
                        ((IDisposable)this._ubbTemps).Dispose();
                    }
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected data members
        protected readonly ShortArrayHandle _ubbTemps;
        protected readonly ShortArrayHandle _ubbValues;
        protected Int16 _minPossibleSensorValue;
        protected Int16 _maxPossibleSensorValue;
        protected Int32 _numEntries;
        protected float _minCalibratedTempC;
        protected float _maxCalibratedTempC;
        protected float _minDisplayTempC;
        protected float _maxDisplayTempC;

    } // class UInverseTableBase
}
