/*
 * Converts streaming infrared energy values into temperatures in degrees Celsius, for whole
 * frames, rectangular regions, single pixels and a frame's minimum and maximum. Whole frames are
 * converted directly, treating each 16-bit value as hundredths of a kelvin, and the results are
 * cached by frame and by emissivity, background temperature and transmission. Single pixels and
 * min/max go through an energy-to-temperature table instead. That table is built from the
 * streaming header's Tmin and Tmax and cached per emissivity setting. Building a table also sets
 * the shared _minEnergy offset that every table lookup subtracts. Separate helpers convert between
 * temperature and graybody energy and apply the emissivity and transmission model in both
 * directions.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using static Selmetra.Thermography.IRAccess.Streaming.StreamingHeaderHandler;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation 
{

    public class ImageTemperatureSource_Streaming : ImagePixelValue_Temperature_Helper, ImageTemperatureSource
    {
        private ImageEnergySource _energyDataSource;
        /// <summary>
        /// The same source as _energyDataSource cast to the streaming type, or null if it is not
        /// that type; per-frame and default headers are read through it.
        /// </summary>
        private ImageEnergySource_Streaming _downcastEnergyDataSource;
        private CALIBRATION_DATA_VGPB _calibrationData;
        /// <summary>
        /// Calibration info built from _calibrationData in New; GetMinMax uses its display range to
        /// fill in and clamp the frame minimum and maximum.
        /// </summary>
        private CalibrationInfo _cal;
        /// <summary>
        /// Lower energy bound of the most recently built table; lookups subtract it from a pixel
        /// energy to get the table index. It is written only when a table is built on a cache miss,
        /// so it follows the last table built.
        /// </summary>
        private int _minEnergy;

        /// <summary>
        /// Objects are built only through this factory, so the downcast source and the calibration
        /// info are both set before any conversion runs.
        /// </summary>
        public static ImageTemperatureSource New(ImageEnergySource energyDataSource, CALIBRATION_DATA_VGPB calibrationData)
        {
            ImageTemperatureSource_Streaming res = new ImageTemperatureSource_Streaming() {
                _energyDataSource = energyDataSource,
                _calibrationData = calibrationData,
                _downcastEnergyDataSource = (energyDataSource as ImageEnergySource_Streaming),
            };
            res._cal = IRCalData_Factory.New(res._calibrationData);
            return res;
        }
        /// <summary>
        /// Starts at 2^16 - 1 = 65535 and is overwritten with the upper bound whenever a table is
        /// built.
        /// </summary>
        private int _maxEnergy = (int)Math.Pow(2, 16) - 1;

        /// <summary>
        /// Energy-to-temperature tables keyed by GetKeyForData, so frames with equal emissivity,
        /// background and transmission share one table.
        /// </summary>
        Dictionary<string, float[]> _energyToTempTables = new Dictionary<string, float[]>();
        /// <summary>
        /// Whole-frame Celsius matrices keyed by GetKeyFor; LimitCache trims this dictionary before
        /// each insertion.
        /// </summary>
        Dictionary<string, float[,]> _cachedFrameTemperatures = new Dictionary<string, float[,]>();

        protected ImageTemperatureSource_Streaming() 
        {
            // Points the base helper's DataSource at this instance.
            this.DataSource = this;
        }

        /// <summary>
        /// Clears both caches and drops their references.
        /// </summary>
        public void Dispose()
        {
            _energyToTempTables.Clear(); 
            _energyToTempTables = null;
            _cachedFrameTemperatures.Clear();
            _cachedFrameTemperatures = null;
        }

        /// <summary>
        /// Settings differing only beyond two decimals share a key. Example with a period decimal
        /// separator: frame 42, emissivity 0.95, background 20 °C, transmission 1 gives
        /// "0000042_0.95_20.00_1.00".
        /// </summary>
        private string GetKeyFor(int frameIndex, EmissivityBGTempTransmission ebtInfo)
        {
            var key = new System.Text.StringBuilder();
            key.Append(frameIndex.ToString("0000000") + "_");
            key.Append(ebtInfo.GetEmissivity().ToString("F2") + "_");
            key.Append(ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius).ToString("F2") + "_");
            key.Append(ebtInfo.GetTransmissionCorrectionCoefficient().ToString("F2"));
            return key.ToString();
        }

        private string[] GetSortedKeys()
        {
            if (_cachedFrameTemperatures.Count > 0)
            {
                // Keys are compared as strings. The seven-digit zero padding makes this order
                // follow the frame index for non-negative indices below ten million.
                return _cachedFrameTemperatures.Keys.OrderBy(x => x).ToArray();
            }
            return null;
        }

        private const int _MAXIMUM_CACHED_TEMPERATURE_FRAMES = 10;
        /// <summary>
        /// Trims only when there are more than ten entries, and it runs before the new entry is
        /// added, so the cache holds up to eleven frames. The lowest frame indices are evicted
        /// first, regardless of when they were last used.
        /// </summary>
        private void LimitCache()
        {
            if (_cachedFrameTemperatures.Count > _MAXIMUM_CACHED_TEMPERATURE_FRAMES)
            {
                lock (_cachedFrameTemperatures)
                {
                    var orderedKeys = this.GetSortedKeys();
                    // Example: with 11 keys, cutOff is 1 and only the first sorted key, the lowest
                    // frame index, is removed.
                    var cutOff = orderedKeys.Length - _MAXIMUM_CACHED_TEMPERATURE_FRAMES;
                    for (int i = 0; i < cutOff; i++)
                    {
                        _cachedFrameTemperatures.Remove(orderedKeys[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns NaN when no table is available. Energies below the table map to one degree under
        /// its first entry, and energies above it map to one degree over its last entry. Example:
        /// table starting at 25000, energy 30000 gives index 5000, and 30000/100 - 273.15 = 26.85
        /// °C.
        /// </summary>
        private float LookupTemperatureValue(int pixelEnergyValue, EmissivityBGTempTransmission ebtInfo)
        {
            var res = float.NaN;
            var energyToTemperatureTable = EnergyToTempTable(ebtInfo);
            if (energyToTemperatureTable != null)
            {
                var j = (pixelEnergyValue) - _minEnergy;
                if (j < 0)
                {
                    res = energyToTemperatureTable[0] - (float)1;
                }
                else if (j < energyToTemperatureTable.Length)
                {
                    res = energyToTemperatureTable[j];
                }
                else
                {
                    res = energyToTemperatureTable[energyToTemperatureTable.Length - 1] + 1;
                }
            }
            return res;
        }

        /// <summary>
        /// Applies the same clamped index mapping as LookupTemperatureValue to every element. The
        /// output keeps the input's row and column layout.
        /// </summary>
        private float[,] LookupTemperatureValues(int[,] pixelEnergyValues, EmissivityBGTempTransmission ebtInfo)
        {
            float[,] res = null;
            var energyToTemperatureTable = EnergyToTempTable(ebtInfo);
            var energytemperatureTableLength = energyToTemperatureTable.Length;
            if (pixelEnergyValues != null && energyToTemperatureTable != null)
            {
                var width = pixelEnergyValues.GetLength(1);
                var height = pixelEnergyValues.GetLength(0);
                res = new float[height, width];
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        var j = pixelEnergyValues[y, x] - _minEnergy;
                        if (j >= 0 && j < energytemperatureTableLength)
                        {
                            res[y, x] = energyToTemperatureTable[j];
                        }
                        else if (j < 0)
                        {
                            res[y, x] = energyToTemperatureTable[0] - (float)1;
                        }
                        else
                        {
                            res[y, x] = energyToTemperatureTable[energytemperatureTableLength - 1] + (float)1;
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Unlike GetKeyFor, there is no frame index and the background is padded to four integer
        /// digits. Example: 0.95, 20 °C, 1 gives "0.95,0020.00,1.00". A null ebtInfo shares the
        /// single "defaultKey" entry.
        /// </summary>
        private string GetKeyForData(EmissivityBGTempTransmission ebtInfo)
        {
            if (ebtInfo != null)
            {
                var key = new System.Text.StringBuilder();
                key.Append(ebtInfo.GetEmissivity().ToString("0.00") + ",");
                key.Append(ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius).ToString("0000.00") + ",");
                key.Append(ebtInfo.GetTransmissionCorrectionCoefficient().ToString("0.00"));   
                return key.ToString();
            }
            return "defaultKey";
        }

        /// <summary>
        /// Returns 1 on success. On any exception it returns 0 with an all-zero array of the input
        /// length.
        /// </summary>
        private int ConvertEnergyToTemp(ref ushort[] refPixels, out float[] fTemps, StreamingHeader header)
        {
            try
            {
                fTemps = new float[refPixels.Length];
                for (int i = 0; i < refPixels.Length; i++)
                {
                    // Streaming values are taken as hundredths of a kelvin, matching the
                    // energy-to-temperature table. Example: 30000 / 100 = 300 K. The header passed
                    // in is not read here.
                    fTemps[i] = refPixels[i] / 100.0f;
                }
                return 1;
            }
            catch
            {
                fTemps = new float[refPixels.Length];
                return 0;
            }
        }

        /// <summary>
        /// On a miss, a table is built for cal range 0, and _minEnergy and _maxEnergy are updated
        /// as a side effect. The table is cached only if it has more than one entry. Otherwise the
        /// second TryGetValue leaves res null.
        /// </summary>
        private float[] EnergyToTempTable(EmissivityBGTempTransmission ebtInfo)
        {
            float[] res = null;

            // see if we've got the table cached already
            var key = GetKeyForData(ebtInfo);
            if (_energyToTempTables.TryGetValue(key, out res) == false)
            {
                var calRangeIndex = 0;
                var table = GetEnergyToCelsiusTemperatureTable(calRangeIndex, ebtInfo, out _minEnergy, out _maxEnergy);
                if (table.Length > 1)
                {
                    _energyToTempTables[key] = table;
                }
                _energyToTempTables.TryGetValue(key, out res);
            }

            return res;
        }

        public float[,] GetTemperatureValuesCelsius(int frameIndex, bool scaledToPIPDimensions, EmissivityBGTempTransmission ebtInfo)
        {
            float[,] temperatures = null;
            if (_energyDataSource != null)
            {
                // see if we've got a cached result
                string key = GetKeyFor(frameIndex, ebtInfo);
                // A hit returns the cached matrix itself, so callers share the same array.
                if (_cachedFrameTemperatures.TryGetValue(key, out temperatures) == false)
                {
                    // NOTE: on streaming cal will always be calindex = 1
                    int calRangeIndex = 1;
                    int analysisLoc = 0;

                    var energyValues = _energyDataSource.GetEnergyValues(frameIndex, scaledToPIPDimensions, out calRangeIndex, out analysisLoc);
                    // The per-frame header is overwritten below with this call's dimensions and
                    // emissivity, background and transmission values.
                    var header = _downcastEnergyDataSource.GetIRHeader(frameIndex);
                    if (header == null)
                    {
                        // in this case, it's fine to use a generic legacy header because conversion will be the same
                        header = new StreamingHeader_NonPhantom_Rev1_LegacyData();
                    }

                    // values are all the same so align with incoming parameters whatever they are
                    // Note: we set Width and Height from the Energy Values we've just pulled so we have the right dimensions scaled or not
                    header.IrHeight = (ushort)energyValues.GetLength(1);
                    // Dimensions are copied from the energy matrix so scaled and unscaled requests
                    // produce matching output sizes.
                    header.IrWidth = (ushort)energyValues.GetLength(0);
                    header.Emissivity = (float)ebtInfo.GetEmissivity();
                    // The header takes the background in kelvin, while the cache key uses Celsius.
                    header.AmbTemp = (float)ebtInfo.GetBackgroundTemp(TemperatureUnit.Kelvin);
                    header.TauP = ebtInfo.GetTransmissionCorrectionCoefficient();
                    
                    // convert matrix to 1d array that streaming conversion requires
                    var oneDimPVal = PixelUtilities.Flatten(PixelUtilities.ConvertToUInt16(energyValues));
                    float[] fTemps = null;
                    this.ConvertEnergyToTemp(ref oneDimPVal, out fTemps, header);
                    // The values come out of ConvertEnergyToTemp in kelvin; example: 300 K becomes
                    // 26.85 °C.
                    fTemps = TemperatureMath.ConvertTemperatureUnits(fTemps, TemperatureUnit.Kelvin, TemperatureUnit.Celsius);
                    temperatures = PixelUtilities.Unflatten(fTemps, header.IrWidth, header.IrHeight);

                    // don't cache too much stuff
                    this.LimitCache();

                    // add this to the cache
                    _cachedFrameTemperatures[key] = temperatures;
                }
            }
            return temperatures;
        }

        public float[,] GetTemperatureValuesCelsius(int frameIndex, System.Drawing.Rectangle region, EmissivityBGTempTransmission ebtInfo)
        {
            float[,] temperatures = null;
            if (_energyDataSource != null)
            {
                // Always converts the unscaled frame, so region requests reuse that frame's cached
                // matrix before cutting out the rectangle.
                temperatures = PixelUtilities.SelectRegion(this.GetTemperatureValuesCelsius(frameIndex, false, ebtInfo), region);
            }
            return temperatures;
        }

        public float GetTemperatureValueCelsius(int frameIndex, System.Drawing.Point p, EmissivityBGTempTransmission ebtInfo)
        {
            var res = float.NaN;
            if (_energyDataSource != null)
            {
                var calRangeIndex = 1;
                var analysisLoc = 0;
                // Single points go through the energy table rather than the direct per-hundredth
                // conversion used for whole frames.
                var energyValue = _energyDataSource.GetEnergyValue(frameIndex, p, ebtInfo, out calRangeIndex, out analysisLoc);
                res = this.LookupTemperatureValue(energyValue, ebtInfo);
            }
            return res;
        }

        /// <summary>
        /// The cal range maximum picks the scale. Up to 121 °C, the energy is hundredths of a
        /// kelvin: 30000 gives 26.85 °C. Above 121 °C, it is hundredths of a degree Celsius: 15000
        /// gives 150 °C. Above 501 °C, it is tenths of a degree above minDisplayableTempC: 5000
        /// with a minimum of 100 gives 600 °C.
        /// </summary>
        private float TemperatureForGraybodyEnergy(int energyValue, CALIBRATION_RANGE_INFO_VGPB calRange)
        {
            var res = float.NaN;

            // per Thermal Sciences:
            //  1. In calRange[1] (which is the only one that matters for the yuma) when the range maximum is
            //     above 121 degC it is scaled by 1/10th deg C.
            //  2. If the range maximum is above 501 degC  then we limit the range and the temperature is 
            //     scaled by 1/10th deg C above that minimum.

            // NOTE: these constants were copied directly from our PhantomRev1ImageTemperatureSource
            var conversionType = 0;
            if (calRange.calRangeMaxTempC > (float)501)
            {
                conversionType = 2;
            }
            else if (calRange.calRangeMaxTempC > (float)121)
            {
                conversionType = 1;
            }
            switch (conversionType)
            {
                case 0:
                    res = (float)(energyValue / (float)100 - 273.15f);
                    break;
                case 1:
                    res = (float)(energyValue / (float)100);
                    break;
                case 2:
                    res = (float)(energyValue / (float)10 + calRange.minDisplayableTempC);
                    break;
            }

            return res;
        }

        /// <summary>
        /// Inverse of TemperatureForGraybodyEnergy with the same three scales. The int cast
        /// truncates toward zero, so 25 °C in the lowest scale gives 29814, because 273.15f is
        /// slightly below 273.15.
        /// </summary>
        public static int GraybodyEnergyForTemperature(double temperatureValueCelsius, CALIBRATION_RANGE_INFO_VGPB calRange)
        {
            var res = 0;

            // per Thermal Sciences:
            //  1. In calRange[1] (which is the only one that matters for the yuma) when the range maximum is
            //     above 121 degC it is scaled by 1/10th deg C.
            //  2. If the range maximum is above 501 degC  then we limit the range and the temperature is 
            //     scaled by 1/10th deg C above that minimum.

            // NOTE: these constants were copied directly from our PhantomRev1ImageTemperatureSource
            var conversionType = 0;
            if (calRange.calRangeMaxTempC > (float)501)
            {
                conversionType = 2;
            }
            else if (calRange.calRangeMaxTempC > (float)121)
            {
                conversionType = 1;
            }
            switch (conversionType)
            {
                case 0:
                    res = (int)((temperatureValueCelsius + 273.15f) * 100);
                    break;
                case 1:
                    res = (int)(temperatureValueCelsius * 100);
                    break;
                case 2:
                    res = (int)((temperatureValueCelsius - calRange.minDisplayableTempC) * 10);
                    break;
            }

            return res;
        }

        /// <summary>
        /// Computes em·tr·Eobj + tr·(1-em)·Ebg + (1-tr)·Ebg, using the object and background
        /// energies from cal range 0. The result is rounded and clamped to 0..65535. Example: em
        /// 0.9, tr 1, Eobj 30000, Ebg 29000 gives 27000 + 2900 = 29900.
        /// </summary>
        public int ComputePMeasured(double tempC, double em, double bgTempC, double tr)
        {
            var emEquals1 = false;
            var trEquals1 = false;

            // get cal data
            var cal1 = _calibrationData.calRangesInfo[0]; /* This is actually always assuming Cal1 */

            // get E for TC
            float EtempC = GraybodyEnergyForTemperature(tempC, cal1);

            // special case where EM = TR = 1
            if ((emEquals1 = (em == 1.0)))
            {
                // trEquals1 is only assigned when em is 1. With em below 1 and tr equal to 1, the
                // general branch runs, and because 1 - tr is 0 it gives the same sum as the tr
                // branch.
                if ((trEquals1 = (tr == 1.0)))
                {
                    if (EtempC >= 0) EtempC += 0.5f;
                    // The 0.5 shift is followed by Math.Round, which rounds halves to even: 29815
                    // becomes 29816, while 29814 stays 29814.
                    return (int)Math.Round((double)Math.Max(0, Math.Min(0xFFFF, EtempC)));
                }
            }

            // get E for TB
            var EbgTempC = (float)GraybodyEnergyForTemperature(bgTempC, cal1);

            // compute P measured
            float mtmp;
            if (emEquals1)
            {
                // special case -- EM == 1
                var c = (1.0f / (float)tr);
                var d = (1.0f - (float)tr);
                // Reduces to tr·Eobj + (1-tr)·Ebg.
                mtmp = (EtempC + ((c * d) * EbgTempC)) * (float)tr;
            }
            else if (trEquals1)
            {
                // special case -- TR == 1
                var c = (1.0f / (float)em);
                var d = (1.0f - (float)em);
                // Reduces to em·Eobj + (1-em)·Ebg.
                mtmp = (EtempC + (c * d) * EbgTempC) * (float)em;
            }
            else
            {
                var c = 1.0f / (float)tr;
                var d = 1.0f - (float)tr;
                var e = (1.0f / (float)em);
                var f = (1.0f - (float)em);
                // Multiplying out the reciprocals gives em·tr·Eobj + (1-tr)·Ebg + tr·(1-em)·Ebg,
                // so both background terms use the same background energy.
                mtmp = (EtempC + ((e * c) * d) * EbgTempC + (e * f) * EbgTempC) * (float)em * (float)tr;
            }

            if (mtmp >= 0) mtmp += 0.5f;
            return Math.Max(0, Math.Min(0xFFFF,(int)Math.Round((double)mtmp)));
        }

        // The algorithm for converting a P value to a temperature this is from the A655 file
        public double ComputeTempC(int Pmeasured, double em, double bgTempC, double tr)
        {

            // get cal data
            var cal1 = _calibrationData.calRangesInfo[0]; /* This is actually always assuming Cal1 */

            // special case where EM = TR = 1
            float TobjEnergy;
            bool  emEquals1 = false, trEquals1 = false;
            // The && short-circuit leaves trEquals1 false whenever em is not 1; the general branch
            // then covers tr equal to 1.
            if ((emEquals1 = (em == 1.0)) && (trEquals1 = (tr == 1.0)))
            {
                TobjEnergy = (float)Pmeasured;
            }
            else
            {
                // get E for TB
                var EbgTempC = (float)GraybodyEnergyForTemperature(bgTempC, cal1);

                if (emEquals1)
                {
                    // special case -- EM == 1
                    var c = 1.0f / (float)tr;
                    var d = 1.0f - (float)tr;
                    TobjEnergy = Pmeasured * c - c * d * EbgTempC;
                } else if (trEquals1)
                {
                    // special case -- TR == 1
                    var c = 1.0f / (float)em;
                    var d = 1.0f - (float)em;
                    TobjEnergy = Pmeasured * c - c * d * EbgTempC;
                } else
                {
                    var c = 1.0f / (float)tr;
                    var d = 1.0f - (float)tr;
                    var e = 1.0f / (float)em;
                    var f = 1.0f - (float)em;
                    // Inverts ComputePMeasured as (P - (1-tr)·Ebg - tr·(1-em)·Ebg)/(em·tr).
                    // Example: P 29900, em 0.9, tr 1, Ebg 29000 gives 33222.2 - 3222.2 = 30000.
                    TobjEnergy = e * c * Pmeasured - e * c * d * EbgTempC - e * f * EbgTempC;
                }
            }

            // Uses the same half-up shift before Math.Round as ComputePMeasured, then converts the
            // integer energy back with cal range 0's scale.
            var inew = (int)System.Math.Round((double)(TobjEnergy >= 0 ? TobjEnergy + (float)0.5f : TobjEnergy));
            return TemperatureForGraybodyEnergy(inew, cal1);
        }

        public bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue, EmissivityBGTempTransmission ebtInfo)
        {
            var res = false;

            if (_energyDataSource != null)
            {
                int minEnergyParam;
                int maxEnergyParam;
                int minEnergyValue=0;
                int maxEnergyValue=0;
                // Only the energy extremes are converted, through the table path, so the result
                // depends on the current table and _minEnergy.
                res = _energyDataSource.GetMinMax(frameIndex, out minEnergyValue, out maxEnergyValue, out minEnergyParam);
                minFrameValue = this.LookupTemperatureValue(minEnergyValue, ebtInfo);
                maxFrameValue = this.LookupTemperatureValue(maxEnergyValue, ebtInfo);
            }
            else
            {
                // With no source, both values start one degree below absolute zero, and the clamp
                // below lifts them to the display minimum.
                minFrameValue = -274.15f;
                maxFrameValue = -274.15f;
            }

            if (float.IsNaN(minFrameValue))
            {
                // A NaN means no table was available, so the display range edge is used instead.
                minFrameValue = (float)_cal.GetDisplayRangeMinTemp(TemperatureUnit.Celsius);
            }
            if (float.IsNaN(maxFrameValue))
            {
                maxFrameValue = (float)_cal.GetDisplayRangeMaxTemp(TemperatureUnit.Celsius);
            }

            // NOTE: this was added for a reported issue; but I'm not sure it's 
            // fixing the root problem shown in this Radiometric Explorer log:
            //
            // min:255.8461 max:2533.647 
            // oldMin:-16.756294 oldMax:2261.6846 
            // displayRangeMin:-20.3 displayRangeMax:-18.3 
            // centigrade
            //
            // The data given seems to indicate an ebt issue, but certainly not 
            // min/max values in Celsius five times larger than our valid range...
            //

            minFrameValue = (float)Math.Max((double)minFrameValue, _cal.GetDisplayRangeMinTemp(TemperatureUnit.Celsius));
            // Final clamp: example with display range -20..120 °C, a frame minimum of -30 becomes
            // -20.
            maxFrameValue = (float)Math.Min((double)maxFrameValue, _cal.GetDisplayRangeMaxTemp(TemperatureUnit.Celsius));

            return res;
        }
        public float[] GetEnergyToCelsiusTemperatureTable(int calRangeIndex, out int minEnergyParam, out int maxEnergyParam)
        {
            return this.GetEnergyToCelsiusTemperatureTable(calRangeIndex, null, out minEnergyParam, out maxEnergyParam);
        }
        public float[] GetEnergyToCelsiusTemperatureTable(int calRangeIndex, EmissivityBGTempTransmission ebtInfo, out int minEnergyParam, out int maxEnergyParam)
        {
            float[] res = null;
            minEnergyParam = maxEnergyParam = 0;
            if (_energyDataSource != null)
            {
                StreamingHeader streamingHeader;
                // Frame index -1 is passed to fetch the default header for table building.
                var header = _downcastEnergyDataSource.GetIRHeader(-1);
                if (header != null) 
                {
                    streamingHeader = _downcastEnergyDataSource.GetIRHeader(-1);
                }
                else 
                {
                    streamingHeader = new StreamingHeader_NonPhantom_Rev1_LegacyData();
                }
                var origEmissivity = streamingHeader.Emissivity;
                if (ebtInfo != null)
                {
                    streamingHeader.Emissivity = (float)ebtInfo.GetEmissivity();
                    streamingHeader.AmbTemp = (float)ebtInfo.GetBackgroundTemp(TemperatureUnit.Kelvin);
                    streamingHeader.TauP = ebtInfo.GetTransmissionCorrectionCoefficient();
                }
                double tmin = streamingHeader.Tmin;
                double tmax = streamingHeader.Tmax;
                // Math.Abs(-273.15) is 273.15, so any Tmin above 273.15 is lowered to 273.15.
                if (tmin > Math.Abs((float)-273.15f))
                {
                    tmin = Math.Abs((float)-273.15f);
                }
                int minTemp = 0;
                int maxTemp = 0;
                // The cast binds before the multiplication, so the fraction is dropped first: Tmin
                // 250.7 gives 25000, not 25070.
                minTemp = (int)tmin * 100;
                maxTemp = (int)tmax * 100;
                // Bounds outside 0..60000 fall back to the fixed range 500..5000.
                if ((maxTemp > 60000) || (minTemp < 0))
                {
                    minTemp = 500;
                    maxTemp = 5000;
                }
                // Each pass resets the range to 500..5000, which ends the loop. So at most one
                // 0.01 step is taken, and only when the requested emissivity exceeds the header's
                // original one.
                while ((minTemp > maxTemp) && (origEmissivity < streamingHeader.Emissivity))
                {
                    streamingHeader.Emissivity -= 0.01f;
                    minTemp = 500;
                    maxTemp = 5000;
                }
                if (ebtInfo != null)
                {
                    // Any emissivity change made above is written back into the caller's ebtInfo.
                    if (streamingHeader.Emissivity != ebtInfo.GetEmissivity())
                    {
                        ebtInfo.SetEmissivity((double)streamingHeader.Emissivity);
                    }
                }
                // Create a temperature vector to the corresponding energy vector
                var vectorTempLength = maxTemp - minTemp + 1;
                res = new float[vectorTempLength];
                var j = minTemp;
                var offsetTemp = 0.0;
                for (int i = 0; i < vectorTempLength; i++)
                {
                    // Entry i is (minTemp + i)/100 minus 273.15 as stored in a float. Example:
                    // minTemp 25000, i 5000 gives 300 - 273.15 = 26.85 °C.
                    res[i] = (float)(offsetTemp + (j / 100.0) + -273.1499938964844);
                    j += 1;
                }
                // These bounds become _minEnergy and _maxEnergy when the table is built through
                // EnergyToTempTable.
                minEnergyParam = minTemp;
                maxEnergyParam = maxTemp;
            }
            return res;
        }

        public static bool AdjustForEBT(ref int[,] pmatrix, EmissivityBGTempTransmission ebtInfo, int minEnergy, int maxEnergy, CALIBRATION_RANGE_INFO_VGPB firstCalRange)
        {
            return true;
        }
    }
}
