/*
 * Converts energy values to Celsius through one linear lookup table, where energy k maps to k
 * divided by a scale factor. The table is built from the overall calibration data's displayable
 * range, widened by one degree on each side. It is built on the first request and kept for the
 * instance's lifetime, so the scale that reaches that first build fixes it. ebtInfo is never used
 * to build it, only passed on to the energy source. Single-pixel lookups clamp to the table ends,
 * while array lookups give the calibration's lowest or highest temperature moved one degree
 * outside the range.
 */
using System;
using System.Drawing;

using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.LegacyIS2;
using Selmetra.Thermography.IRAccess.Utilities;


using Selmetra.Thermography.IRAccess.Phantom;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Constructed through New so that the source and calibration data are set; the public
    /// constructor alone leaves them unset.
    /// </summary>
    class ImageTemperatureSource_Romulus :
        ImagePixelValue_Temperature_Helper, ImageTemperatureSource, ImagePixelValueSource
    {
        #region static
        private ImageEnergySource _energyDataSource;
        private ROMULUS_CALIBRATION_DATA_V3 _calibrationData;

        public static ImageTemperatureSource New(
            ImageEnergySource energyDataSource,
            ROMULUS_CALIBRATION_DATA_V3 calibrationData)
        {
            ImageTemperatureSource_Romulus r = new ImageTemperatureSource_Romulus();
            r._energyDataSource = energyDataSource;
            r._calibrationData = calibrationData;
            return r;
        }
        #endregion static

        #region lifecycle
        public ImageTemperatureSource_Romulus()
        {
            DataSource = this;
        }
        #endregion

        public float[,] GetTemperatureValuesCelsius(int frameIndex, bool scaledToPIPDimensions,
            EmissivityBGTempTransmission ebtInfo)
        {
            float[,] r = null;
            if (_energyDataSource != null)
            {
                int calRangeIndex = 1;
                int irScaleFactor = 0;
                int[,] energyValues = _energyDataSource.GetEnergyValues(frameIndex, scaledToPIPDimensions,
                    out calRangeIndex, out irScaleFactor);
                // The calibration range and scale read with the energies go to the shared lookup,
                // which uses them only if the table is not built yet.
                r = LookupTemperatureValues(irScaleFactor, energyValues, calRangeIndex, ebtInfo);
            }
            return r;
        }

        // requested size of data to be returned...
        public float[,] GetTemperatureValuesCelsius(int frameIndex, Rectangle region,
            EmissivityBGTempTransmission ebtInfo)
        {
            float[,] r = null;
            if (_energyDataSource != null)
            {
                int calRangeIndex = 1;
                int irScaleFactor = 0;
                int[,] energyValues = _energyDataSource.GetEnergyValues(
                    frameIndex, region, ebtInfo, out calRangeIndex, out irScaleFactor);
                r = LookupTemperatureValues(irScaleFactor, energyValues, calRangeIndex, ebtInfo);
            }
            return r;
        }

        #region GetTemperatureValue

        public float GetTemperatureValueCelsius(int frameIndex, Point p,
            EmissivityBGTempTransmission ebtInfo)
        {
            float r = float.NaN;
            if (_energyDataSource != null)
            {
                int calRangeIndex = 1;
                int irScaleFactor = 0;
                int pixelEnergyValue = _energyDataSource.GetEnergyValue(frameIndex, p, ebtInfo,
                    out calRangeIndex, out irScaleFactor);
                r = LookupTemperatureValue(irScaleFactor, pixelEnergyValue, calRangeIndex, ebtInfo);
            }
            return r;
        }

        /// <summary>
        /// Energies are shifted by |_minEnergy| when it is negative, so energy _minEnergy lands at
        /// index 0. Example: minimum and maximum displayable temperatures of -20 and 120 with scale
        /// 10 give energies -210 to 1210 and a 1421-entry table. Energy 0 reads index 210, which
        /// holds 0.0, and energy -215 gives index -5 and so the first entry, -21.0.
        /// </summary>
        private float LookupTemperatureValue(
            int calRangeIndex, int pixelEnergyValue, int irScaleFactor, EmissivityBGTempTransmission ebtInfo)
        {
            float r = float.NaN;
            // Called first so that _minEnergy is set by the first build before the shift below
            // reads it.
            float[] energyToTempTable = EnergyToTempTable(irScaleFactor, ebtInfo);
            Int32 transformValue = 0;
            if (_minEnergy < 0)
            {
                transformValue = Math.Abs(_minEnergy);
            }

            int normalizedPixelEnergy = pixelEnergyValue + transformValue;
            if (normalizedPixelEnergy <= 0)
            {
                r = energyToTempTable[0];
            }
            else if (normalizedPixelEnergy >= energyToTempTable.Length)
            {
                r = energyToTempTable[energyToTempTable.Length - 1];
            }
            else
            {
                r = energyToTempTable[normalizedPixelEnergy];
            }
            return r;
        }

        /// <summary>
        /// Applies the same shift as LookupTemperatureValue; a null energy array gives a null
        /// result.
        /// </summary>
        private float[,] LookupTemperatureValues(
            int calRangeIndex, int[,] pixelEnergyValues, int irScaleFactor, EmissivityBGTempTransmission ebtInfo)
        {
            float[,] r = null;
            float[] energyToTempTable = EnergyToTempTable(irScaleFactor, ebtInfo);
            Int32 transformValue = 0;
            if (_minEnergy < 0)
            {
                transformValue = Math.Abs(_minEnergy);
            }
            int energyToTempTableLength = energyToTempTable.Length;
            if (pixelEnergyValues != null && energyToTempTable != null)
            {
                int width = pixelEnergyValues.GetLength(1);
                int height = pixelEnergyValues.GetLength(0);

                r = new float[height, width];
                for (int x = 0; x < width; ++x)
                {
                    for (int y = 0; y < height; ++y)
                    {
                        int normalizedPixelEnergy = pixelEnergyValues[y, x] + transformValue;
                        if ((normalizedPixelEnergy >= 0) && (normalizedPixelEnergy < energyToTempTableLength))
                        {
                            r[y, x] = energyToTempTable[normalizedPixelEnergy];
                        }
                        else if (normalizedPixelEnergy < 0)
                        {
                            // Out-of-range cells take the calibration's lowest or highest
                            // calibrated temperature moved one degree outward, not the table's end
                            // values.
                            r[y, x] = _calibrationData.overallCalData.lowestCalTempC;
                            --r[y, x]; // out of cal range
                        }
                        else
                        {
                            r[y, x] = _calibrationData.overallCalData.highestCalTempC;
                            ++r[y, x]; // out of cal range
                        }
                    }
                }
            }
            return r;
        }
        #endregion

        #region EnergyToDegreesTable
        /// <summary>
        /// These are the energies at table index 0 and at its last index. The first build sets
        /// them, and later callers get them echoed back.
        /// </summary>
        int _minEnergy;
        int _maxEnergy = 65535;
        /// <summary>
        /// Built once and never rebuilt. The public builders hand out clones of it, while the
        /// private lookups read it directly.
        /// </summary>
        private float[] _energyToTempTable;
        /// <summary>
        /// On the first call, the build fills _energyToTempTable as a side effect and this method
        /// returns that field; the build's own returned copy is discarded.
        /// </summary>
        private float[] EnergyToTempTable(int irScaleFactor, EmissivityBGTempTransmission ebtInfo)
        {
            if (_energyToTempTable == null)
            {
                GetEnergyToCelsiusTemperatureTable(0, irScaleFactor, ebtInfo,
                    out _minEnergy, out _maxEnergy);

            }
            return _energyToTempTable;
        }
        // used to create a lookup table to avoid expense of individual conversions
        public float[] GetEnergyToCelsiusTemperatureTable(out int minEnergy, out int maxEnergy)
        {
            int irScaleFactor = 1;
            int calRangeIndex = 0;
            _energyDataSource.GetEnergyValue(0, new Point(0, 0), null, out irScaleFactor, out calRangeIndex);
            return GetEnergyToCelsiusTemperatureTable(0, irScaleFactor, null, out minEnergy, out maxEnergy);
        }

        /// <summary>
        /// Passes a fixed scale of 64, which matters only if no table has been built yet.
        /// </summary>
        public float[] GetEnergyToCelsiusTemperatureTable(
            int calRangeIndex, EmissivityBGTempTransmission ebtInfo, out int minEnergy, out int maxEnergy)
        {
            return GetEnergyToCelsiusTemperatureTable(calRangeIndex, 64, ebtInfo, out minEnergy, out maxEnergy);
        }

        /// <summary>
        /// On the first call it makes the table from the displayable range, as in the example at
        /// LookupTemperatureValue, and stores a copy. Later calls return a copy of the stored table
        /// with the stored limits and ignore the scale and ebtInfo arguments.
        /// </summary>
        private float[] GetEnergyToCelsiusTemperatureTable(
            int calRangeIndex, int irScaleFactor, EmissivityBGTempTransmission ebtInfo, out int minEnergy, out int maxEnergy)
        {
            float[] energyToTempTable = null;
            if (_energyToTempTable == null)
            {
                float resetTemp = _calibrationData.overallCalData.minDisplayableTempC;
                float maximumTemp = _calibrationData.overallCalData.maxDisplayableTempC;

                float multiplier = irScaleFactor;
                resetTemp--;
                maximumTemp++; // extends a little outside the cal range to show min max range values

                _minEnergy = minEnergy = (int)(resetTemp * multiplier);
                _maxEnergy = maxEnergy = (int)(maximumTemp * multiplier);

                energyToTempTable = new float[maxEnergy - minEnergy + 1];

                Int32 transformValue = 0;
                if (_minEnergy < 0)
                {
                    transformValue = Math.Abs(_minEnergy);
                }
                // Index k + transformValue places energy minEnergy at index 0 when minEnergy is
                // zero or negative.
                for (int k = minEnergy; k <= maxEnergy; k++)
                {
                    energyToTempTable[k + transformValue] = (float)((float)k / (float)multiplier);
                }
                _energyToTempTable = (float[])energyToTempTable.Clone();
            }
            else
            {
                minEnergy = _minEnergy;
                maxEnergy = _maxEnergy;
                energyToTempTable = (float[])_energyToTempTable.Clone();
            }
            return energyToTempTable;
        }
        #endregion EnergyToDegreesTable


        // in celsius
        public bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue)
        {
            return GetMinMax(frameIndex, out minFrameValue, out maxFrameValue, null);
        }

        /// <summary>
        /// Reads pixel (0,0) of the frame for its calibration range and scale values, then converts
        /// the source's energy extremes through the shared table, clamped to the table ends.
        /// Without a source both values come back as -274.15 and the result is false.
        /// </summary>
        public bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue, EmissivityBGTempTransmission ebtInfo)
        {
            // we will regestablish this range when values are selected for display
            bool r = false;
            if (_energyDataSource != null)
            {
                int minEnergyValue, maxEnergyValue, calRangeIndex;
                bool hasRange = _energyDataSource.GetMinMax(frameIndex, out minEnergyValue, out maxEnergyValue,
                    out calRangeIndex);

                // convert measured power to temperature value
                int irScaleFactor = 1;
                _energyDataSource.GetEnergyValue(frameIndex, new Point(0, 0), ebtInfo, out irScaleFactor, out calRangeIndex);
                minFrameValue = LookupTemperatureValue(calRangeIndex, minEnergyValue, irScaleFactor, ebtInfo);
                maxFrameValue = LookupTemperatureValue(calRangeIndex, maxEnergyValue, irScaleFactor, ebtInfo);
                r = hasRange;
            }
            else
            {
                minFrameValue = -274.15F;
                maxFrameValue = -274.15F;
            }
            return r;
        }
    }
}
