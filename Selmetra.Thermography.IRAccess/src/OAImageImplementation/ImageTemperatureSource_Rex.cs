/*
 * Supplies Celsius temperatures for frames of this imager type by taking integer energy values
 * from an ImageEnergySource and dividing them by the divisor that source returns. The energy
 * values therefore act as temperatures scaled by that divisor. New stores the energy source,
 * calibration data and imager info, then derives a CalibrationInfo whose display range GetMinMax
 * uses for fallback and clamping. A dictionary keyed by range index and emissivity settings caches
 * lookup tables that map tenths of a degree to degrees over a calibration range. The
 * tenths-to-degrees conversions in ComputeTempC and ComputePMeasured depend only on the value
 * passed, not on emissivity, background or transmission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class ImageTemperatureSource_Rex : ImagePixelValue_Temperature_Helper, ImageTemperatureSource, ImagePixelValueSource
    {
        /// <summary>
        /// When this is null, the fetch methods skip the source and return null, NaN or the
        /// fallback min/max.
        /// </summary>
        private ImageEnergySource _energyDataSource;
        /// <summary>
        /// Provides the per-range displayable limits that GetEnergyToCelsiusTemperatureTable reads
        /// by calibration range index.
        /// </summary>
        private Selmetra.Thermography.IRAccess.ProtocolBuffers.CALIBRATION_DATA_VGPB _calibrationData;
        /// <summary>
        /// Created in New from the calibration data; GetMinMax relies on its display range.
        /// </summary>
        private CalibrationInfo _cal;
        private Selmetra.Thermography.IRAccess.ProtocolBuffers.THERMAL_IMAGER_INFO_DATA_GPB _imagerInfo;

        #region Factory Method
        public static ImageTemperatureSource New(ImageEnergySource energyDataSource, 
                                                  Selmetra.Thermography.IRAccess.ProtocolBuffers.CALIBRATION_DATA_VGPB calibrationData,
                                                  Selmetra.Thermography.IRAccess.ProtocolBuffers.THERMAL_IMAGER_INFO_DATA_GPB imagerInfo)
        {
            // The fields have to be assigned before the factory runs, since IRCalData_Factory.New
            // reads _calibrationData from this object.
            ImageTemperatureSource_Rex newObj = new ImageTemperatureSource_Rex()
            {
                _energyDataSource = energyDataSource,
                _calibrationData = calibrationData,
                _imagerInfo = imagerInfo
            };
            newObj._cal = IRCalData_Factory.New(newObj._calibrationData);

            return newObj;
        }
        #endregion

        /// <summary>
        /// Tables cached under the key from GetKeyForData; GetEnergyToCelsiusTemperatureTable adds
        /// entries here.
        /// </summary>
        private Dictionary<string, EnergyToTempTableRecord> _energyToTempTables = new Dictionary<string, EnergyToTempTableRecord>();

        protected ImageTemperatureSource_Rex()
            : base()
        {
            // Makes this instance the data source of its own ImagePixelValue_Temperature_Helper
            // base.
            this.DataSource = this;
        }

        #region methods from interface ImageTemperatureSource
        /// <summary>
        /// Fetches an array of temperature values for a given frame index.  
        /// </summary>
        /// <param name="frameIndex"></param>
        /// <param name="scaledToPIPDimensions"></param>
        /// <param name="ebtInfo"></param>
        /// <returns></returns>
        public float[,] GetTemperatureValuesCelsius(int frameIndex, bool scaledToPIPDimensions, 
                                                   EmissivityBGTempTransmission ebtInfo)
        {
            float[,] tempArray = null;
            if (this._energyDataSource != null)
            {
                int divisorFactor = 1;
                int minOffsetEnergy = 0;
                // ebtInfo is not forwarded in this overload, and the reported minOffsetEnergy is
                // not used.
                int[,] augmentedEnergyArray = this._energyDataSource.GetEnergyValues(frameIndex, scaledToPIPDimensions, out divisorFactor, out minOffsetEnergy);

                // Dividing in float converts the scaled integers to degrees: 412 with a divisor of
                // 10 becomes 41.2. A zero divisor produces infinity or NaN, not an exception.
                float cfloatDivisor1 = (float)divisorFactor;
                // The output keeps the energy array's shape, filled with dimension 1 in the outer
                // loop and dimension 0 in the inner loop.
                tempArray = new float[augmentedEnergyArray.GetLength(0), augmentedEnergyArray.GetLength(1)];
                for (int ctr2 = 0; ctr2 < augmentedEnergyArray.GetLength(1); ctr2++)
                {
                    for (int ctr1 = 0; ctr1 < augmentedEnergyArray.GetLength(0); ctr1++)
                    {
                        tempArray[ctr1, ctr2] = (augmentedEnergyArray[ctr1, ctr2] / cfloatDivisor1);
                    }
                }
            }
            return tempArray;
        }

        /// <summary>
        /// Fetch an array of temperature values for a given frame index (from source) and a region.
        /// Then, adjust (augment) the values according to the given emissity, and transmission correction
        /// </summary>
        /// <param name="frameIndex"></param>
        /// <param name="region"></param>
        /// <param name="ebtInfo"></param>
        /// <returns></returns>
        public float[,] GetTemperatureValuesCelsius(int frameIndex, Rectangle region, 
                                                    EmissivityBGTempTransmission ebtInfo)
        {
            float[,] tempArray = null;
            if (this._energyDataSource != null)
            {
                int divisorFactor = 1;
                int minOffsetEnergy = 0;
                // Region and ebtInfo go to the energy source, which applies any correction; this
                // method only divides by the returned factor.
                int[,] augmentedEnergyArray = this._energyDataSource.GetEnergyValues(frameIndex, region, ebtInfo, out divisorFactor, out minOffsetEnergy);

                float cfloatDivisor1 = (float)divisorFactor;
                tempArray = new float[augmentedEnergyArray.GetLength(0),augmentedEnergyArray.GetLength(1)];
                for (int ctr2 = 0; ctr2 < augmentedEnergyArray.GetLength(1); ctr2++)
                {
                    for (int ctr1 = 0; ctr1 < augmentedEnergyArray.GetLength(0); ctr1++)
                    {
                        tempArray[ctr1, ctr2] = (augmentedEnergyArray[ctr1, ctr2] / cfloatDivisor1);
                    }
                }
            }

            return tempArray;
        }

        /// <summary>
        /// Fetch a temp value (from source) for a given frame index (from source) and a point.
        /// Then, adjust (augment) the values according to the given emissity, and transmission correction
        /// </summary>
        /// <param name="frameIndex"></param>
        /// <param name="p"></param>
        /// <param name="ebtInfo"></param>
        /// <returns></returns>
        public float GetTemperatureValueCelsius(int frameIndex, Point p,
                                                EmissivityBGTempTransmission ebtInfo)
        {
            // Stays NaN when there is no energy source.
            float pTemp = float.NaN;
            if (this._energyDataSource != null)
            {
                int divisorFactor = 1;
                int minOffsetEnergy = 0;
                int tempVal = this._energyDataSource.GetEnergyValue(frameIndex, p, ebtInfo, out divisorFactor, out minOffsetEnergy);
                float cfloatDivisor1 = (float)divisorFactor;
                // The same divisor scaling as the array overloads, applied to one value.
                pTemp = tempVal / cfloatDivisor1;
            }

            return pTemp;
        }

        /// <summary>
        /// Perform adjustment to emissivity and transmissivity
        /// </summary>
        /// <param name="pmatrix"></param>
        /// <param name="ebtInfo"></param>
        /// <param name="minEnergy"></param>
        /// <param name="maxEnergy"></param>
        /// <param name="currentCalRange"></param>
        /// <returns></returns>
        public static bool AdjustForEBT(ref int[,] pmatrix, EmissivityBGTempTransmission ebtInfo, int minEnergy, int maxEnergy, CALIBRATION_RANGE_INFO_VGPB currentCalRange)
        {
            // Does not modify pmatrix. It returns true for a non-null ebtInfo and false for a null
            // one.
            bool retVal = true;
            if (ebtInfo == null)
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Temp value (offset energy).  Retrieves and calculates (if necessary) an energy to temp table (dictionary) record.
        /// This record consists of the energy min, max and the actual energy to temp table row.
        /// </summary>
        /// <param name="calRangeIndex"></param>
        /// <param name="ebtInfo"></param>
        /// <returns></returns>
        private EnergyToTempTableRecord EnergyToTempTable(int calRangeIndex, EmissivityBGTempTransmission ebtInfo)
        {
            // Restores an empty cache if the field has been set to null.
            if (this._energyToTempTables == null)
            {
                this._energyToTempTables = new Dictionary<string, EnergyToTempTableRecord>();
            }
            string keyStr = GetKeyForData(calRangeIndex, ebtInfo);
            EnergyToTempTableRecord tableData = null;
            bool tableExist = this._energyToTempTables.TryGetValue(keyStr, out tableData);
            // On a miss, GetEnergyToCelsiusTemperatureTable builds and caches its own record, and
            // this method wraps the returned clone in a new record. On a hit, the cached record is
            // returned and shared with the cache.
            if (!tableExist)
            {
                tableData = new EnergyToTempTableRecord();
                tableData.energyToTempTable = GetEnergyToCelsiusTemperatureTable(calRangeIndex, ebtInfo, out tableData.minEnergy, out tableData.maxEnergy);
            }
            return tableData;
        }
        /// <summary>
        /// Returns an EnergyToTempTable record for Celsius.
        /// </summary>
        /// <param name="calRangeIndex"></param>
        /// <param name="ebtInfo"></param>
        /// <param name="minEnergy"></param>
        /// <param name="maxEnergy"></param>
        /// <returns></returns>
        public float[] GetEnergyToCelsiusTemperatureTable(int calRangeIndex, EmissivityBGTempTransmission ebtInfo, out int minEnergy, out int maxEnergy)
        {
            float[] tempTable = null;
            string keyStr = GetKeyForData(calRangeIndex, ebtInfo);
            EnergyToTempTableRecord cachedTableData = null;
            // A null record stored under the key is treated the same as a missing key and triggers
            // a rebuild.
            bool cachedEnergyToTempTable = this._energyToTempTables.TryGetValue(keyStr, out cachedTableData);

            //recalculate the calibration table, energy to temp.
            if (!cachedEnergyToTempTable || 
                cachedTableData == null)
            {
                EnergyToTempTableRecord para_EItempTableData = new EnergyToTempTableRecord();

                double minOffsetCALUnit_temp = this._cal.GetDisplayRangeMinTemp(
                                     TemperatureUnit.Celsius
                                     );
                double maxOffsetCALUnit_temp = this._cal.GetDisplayRangeMaxTemp(
                                    TemperatureUnit.Celsius
                                    );

                //minCel=cal range.minDisplayableTempC
                //maxCel=cal range.maxDisplayableTempC
                CALIBRATION_RANGE_INFO_VGPB currentCalRange = this._calibrationData.calRangesInfo[calRangeIndex];
                float minOffsetCEL_temp = -20.0f;
                float maxOffsetCEL_temp = 150.0f;
                if (currentCalRange != null)
                {
                    minOffsetCEL_temp = currentCalRange.minDisplayableTempC;
                    maxOffsetCEL_temp = currentCalRange.maxDisplayableTempC;
                }
                // The table reaches one degree below the displayable minimum and one tenth above
                // the maximum. Example: limits of 0 and 100 give minEnergy -10 and maxEnergy 1001,
                // so the table has 1012 entries from -1.0 to 100.1.
                minOffsetCEL_temp -= 1.0f;
                para_EItempTableData.minEnergy = minEnergy = (int)Math.Round(minOffsetCEL_temp * 10d);
                para_EItempTableData.maxEnergy = maxEnergy = (int)Math.Round(maxOffsetCEL_temp * 10d) + 1;

                tempTable = new float[(maxEnergy - minEnergy) + 1];
                int ctrOffset = 0;
                // Both branches set ctrOffset to minEnergy, and it stays 0 when minEnergy is 0, so
                // table position i corresponds to energy minEnergy + i.
                if (minEnergy > 0)
                {
                    ctrOffset = minEnergy;
                }
                else
                {
                    if (minEnergy < 0)
                    {
                        ctrOffset = minEnergy;
                    }
                }

                for (int index = minEnergy; index <= maxEnergy; index++)
                {
                    try
                    {
                        // Dividing by 10.0f maps energy 375 to 37.5.
                        double floatTemp = (int)index / 10.0f;
                        tempTable[index-ctrOffset] = (float)floatTemp;
                    }
                    catch (Exception)
                    {
                    }
                }
                // Stores a copy in the cache so callers cannot change the cached table; cache hits
                // also return a new copy.
                para_EItempTableData.energyToTempTable = (float[])tempTable.Clone();
                this._energyToTempTables[keyStr] = para_EItempTableData;
            }
            else
            {
                minEnergy = cachedTableData.minEnergy;
                maxEnergy = cachedTableData.maxEnergy;
                tempTable = (float[])cachedTableData.energyToTempTable.Clone();
            }
            return tempTable;
        }
        /// <summary>
        /// Obtains min and max temp values in Celsius for a given frame index and emissivity, background temp and transmission info.
        /// This implementation delegates execution to the Image Energy Source object and then
        /// produces temp values using cal ranges in Celsius.
        /// </summary>
        /// <param name="frameIndex"></param>
        /// <param name="minFrameValue"></param>
        /// <param name="maxFrameValue"></param>
        /// <returns></returns>
        public bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue)
        {
            return GetMinMax(frameIndex, out minFrameValue, out maxFrameValue, null);
        }
        public bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue, EmissivityBGTempTransmission ebtInfo )
        {
            bool retVal = false;
            if (this._energyDataSource != null)
            {
                int minValue = 0;
                int maxValue = 0;
                int calRangeIndex = 0;
                // The source returns raw extremes in tenths of a degree and the calibration range
                // they come from; its boolean result is what this method returns.
                retVal = this._energyDataSource.GetMinMax(frameIndex, out minValue, out maxValue, out calRangeIndex);
                // These values apply when ebtInfo is null, and ComputeTempC disregards them
                // anyway.
                double emissivity = 1.0d;
                double backgroundTempC = 0.0d;
                double transmission = 1.0d;
                if (ebtInfo != null)
                {
                    emissivity = ebtInfo.GetEmissivity();
                    backgroundTempC = ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius);
                    transmission = ebtInfo.GetTransmissionCorrectionCoefficient();
                }
                // Example: a raw maximum of 1234 becomes 123.4.
                minFrameValue = (float)ComputeTempC(calRangeIndex, minValue, emissivity,
                                            backgroundTempC,
                                            transmission);
                maxFrameValue = (float)ComputeTempC(calRangeIndex, maxValue, emissivity,
                                            backgroundTempC,
                                            transmission);
            }
            else
            {
                // With no energy source both values begin at -274.15. If _cal is set, the clamp
                // below lifts the minimum to the display minimum, and the maximum remains -274.15
                // unless the display maximum is below it.
                minFrameValue = -274.15f;
                maxFrameValue = -274.15f;
            }
            // A NaN result falls back to the corresponding display range limit.
            if (float.IsNaN(minFrameValue))
            {
                minFrameValue = (float)this._cal.GetDisplayRangeMinTemp(TemperatureUnit.Celsius);
            }
            if (float.IsNaN(maxFrameValue))
            {
                maxFrameValue = (float)this._cal.GetDisplayRangeMaxTemp(TemperatureUnit.Celsius);
            }

            // Restricts both values to the display range. Example: with a display range of -20 to
            // 150, a max of 180.0 becomes 150.0 and a min of 10.0 is unchanged.
            if (this._cal != null)
            {
                minFrameValue = (float) Math.Max(minFrameValue, this._cal.GetDisplayRangeMinTemp(TemperatureUnit.Celsius));
                maxFrameValue = (float) Math.Min(maxFrameValue, this._cal.GetDisplayRangeMaxTemp(TemperatureUnit.Celsius));
            }
            return retVal;
        }
        #endregion methods from interface ImageTemperatureSource

        #region methods from class ImagePixelValue_Temperature_Helper
        /// <summary>
        /// Converts a Celsius temperature to the measured value in tenths of a degree.
        /// </summary>
        /// <param name="calRangeIndex"></param>
        /// <param name="tempC"></param>
        /// <param name="em"></param>
        /// <param name="bgTempC"></param>
        /// <param name="tr"></param>
        /// <returns></returns>
        public int ComputePMeasured(int calRangeIndex, double tempC, double em, double bgTempC, double tr)
        {
            // The result depends only on tempC. Midpoints round to even, so 10.05 is not a safe
            // example, but 12.25 gives 122 and 12.75 gives 128.
            int pMeasured = (int)Math.Round(tempC * 10.0d, 0);
            return pMeasured;
        }
        /// <summary>
        /// Converts a measured value in tenths of a degree to a Celsius temperature.
        /// </summary>
        /// <param name="calRangeIndex"></param>
        /// <param name="Pmeasured"></param>
        /// <param name="em"></param>
        /// <param name="bgTempC"></param>
        /// <param name="tr"></param>
        /// <returns></returns>
        public double ComputeTempC(int calRangeIndex, int Pmeasured, double em, double bgTempC, double tr)
        {
            // Converts tenths back to degrees: 1234 gives 123.4.
            return Pmeasured / 10.0d;
        }
        #endregion methods from class ImagePixelValue_Temperature_Helper

        #region private helpers

        private string GetKeyForData(int calRangeIndex, EmissivityBGTempTransmission ebtInfo)
        {
            StringBuilder key = new StringBuilder();
            // Begins with the range index and a comma; a null ebtInfo leaves just that, e.g. "0,".
            key.Append((calRangeIndex).ToString("0") + ",");
            if (ebtInfo != null)
            {
                // The two-decimal formatting means settings that differ only in later digits map
                // to the same key. Example, with a dot decimal separator: index 1, emissivity
                // 0.90, background 25, transmission 1 and humidity transmission 1 give
                // "1,0.90,0025.00,1.001.00".
                key.Append((ebtInfo.GetEmissivity()).ToString("0.00") + ",");
                key.Append((ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius)).ToString("0000.00") + ",");
                key.Append((ebtInfo.GetTransmissionCorrectionCoefficient()).ToString("0.00"));
                key.Append((ebtInfo.GetHumidityTransmission()).ToString("0.00"));
            }
            return key.ToString();
        }
        #endregion private helpers

        /// <summary>
        /// Pairs a cached table with its energy bounds; the default bounds are replaced whenever a
        /// table is built.
        /// </summary>
        public class EnergyToTempTableRecord
        {
            public int minEnergy = 0;
            public float[] energyToTempTable = null;
            public int maxEnergy = 0xFFFF; //regular image energies are max of 16 bits for video
        }
    }
}
