/*
 * Turns per-pixel energy values from an ImageEnergySource into Celsius temperatures along two
 * paths. Whole frames go through the native PhantomWrapper temperature algorithm. It is fed a
 * header from the Phantom energy source, overwritten with the frame size and with the emissivity,
 * background and transmission in ebtInfo, and the results are cached per frame and settings.
 * Single pixels, pixel arrays and frame min/max go through energy-to-Celsius lookup tables, which
 * GetEnergyToCelsiusTemperatureTable builds with the same native calls and which are cached per
 * settings key. Those lookups share _minEnergy, the energy at index 0 of the table
 * EnergyToTempTable last returned, so each lookup fetches its table before indexing it.
 * ComputePMeasured and ComputeTempC convert between a temperature and an energy value with an
 * emissivity and transmission correction, using the first calibration range.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.LegacyIS2;
using Selmetra.Thermography.IRAccess.Utilities;
using System.Runtime.InteropServices;

using Selmetra.Thermography.IRAccess.Phantom;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Instances come from New, since the constructor is protected and only New fills the source
    /// and calibration fields.
    /// </summary>
    public class ImageTemperatureSource_Phantom :
        ImagePixelValue_Temperature_Helper, ImageTemperatureSource, ImagePixelValueSource
    {
        #region static
        private ImageEnergySource _energyDataSource;
        /// <summary>
        /// Holds the same object as _energyDataSource when that is an ImageEnergySource_Phantom,
        /// and null otherwise. The frame path returns null when it is null, because only this type
        /// supplies GetIrbIRHeader.
        /// </summary>
        private ImageEnergySource_Phantom _downcastEnergyDataSource;
        private CALIBRATION_DATA_VGPB _calibrationData;
        private CalibrationInfo _cal;

        public static ImageTemperatureSource New(
            ImageEnergySource energyDataSource,
            CALIBRATION_DATA_VGPB calibrationData)
        {
            ImageTemperatureSource_Phantom r = new ImageTemperatureSource_Phantom();
            r._energyDataSource = energyDataSource;
            r._calibrationData = calibrationData;
            r._downcastEnergyDataSource = energyDataSource as ImageEnergySource_Phantom;
            // _cal supplies the display range limits that GetMinMax falls back to and clamps
            // against.
            r._cal = IRCalData_Factory.New(r._calibrationData);
            return r;
        }
        #endregion static

        #region lifecycle
        protected ImageTemperatureSource_Phantom()
        {
            // Registers this instance as the inherited helper's DataSource.
            DataSource = this;
        }

        /// <summary>
        /// Clears and drops both caches. Afterwards the frame overload of
        /// GetTemperatureValuesCelsius sees a null frame cache and returns null without calling the
        /// native code.
        /// </summary>
        public void Dispose()
        {
            _energyToTempTables.Clear();
            _energyToTempTables = null;

            _cachedFrameTemperatures.Clear();
            _cachedFrameTemperatures = null;
        }
        #endregion lifecycle

        #region GetTemperatureValue
        /// <summary>
        /// These are the energy at index 0 and at the last index of the table EnergyToTempTable
        /// last returned; both are overwritten each time a table is built.
        /// </summary>
        private int _minEnergy;
        private int _maxEnergy = 65535;

        /// <summary>
        /// Tables and their starting energies share GetKeyForData keys, so a cache hit can restore
        /// the matching _minEnergy. Frame results use GetKeyFor keys instead.
        /// </summary>
        private Dictionary<string, float[]> _energyToTempTables = new Dictionary<string, float[]>();
        private Dictionary<string, int> _minEnergyOfTables = new Dictionary<string, int>();
        private Dictionary<string, float[,]> _cachedFrameTemperatures = new Dictionary<string, float[,]>();
        /// <summary>
        /// Eviction starts once the frame cache holds more than this many entries.
        /// </summary>
        const int _MAXIMUM_CACHED_TEMPERATURE_FRAMES = 10;

        /// <summary>
        /// Builds the frame-cache key from the frame index padded to seven digits and the three
        /// settings at two decimals. For example, frame 12 with emissivity 0.95, a 293.15 K
        /// background and transmission 1 gives "0000012_0.95_293.15_1.00" with a period decimal
        /// separator. Settings that differ only past the second decimal share an entry, and the
        /// padding makes ordinal key order follow frame order for indices below ten million.
        /// </summary>
        private string GetKeyFor(int frameIndex, EmissivityBGTempTransmission ebtInfo)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(frameIndex.ToString("0000000") + "_");
            sb.Append(ebtInfo.GetEmissivity().ToString("F2") + "_");
            sb.Append(ebtInfo.GetBackgroundTemp(TemperatureUnit.Kelvin).ToString("F2") + "_");
            sb.Append(ebtInfo.GetTransmissionCorrectionCoefficient().ToString("F2"));
            return sb.ToString();
        }

        /// <summary>
        /// Called just before each insert, it trims the cache back to the limit by removing the
        /// lowest keys in string order. With the padded prefix these are the lowest frame indices,
        /// not the oldest entries. With a limit of 10, the cache holds up to 11 entries after an
        /// insert.
        /// </summary>
        private void LimitCache()
        {
            if (_cachedFrameTemperatures.Count > _MAXIMUM_CACHED_TEMPERATURE_FRAMES)
            {
                lock (_cachedFrameTemperatures)
                {
                    string[] keys = GetSortedKeys();
                    int itemsRemoved = keys.Length - _MAXIMUM_CACHED_TEMPERATURE_FRAMES;
                    for (int i = 0; i < itemsRemoved; ++i)
                    {
                        _cachedFrameTemperatures.Remove(keys[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null on an empty cache. LimitCache only calls it when the count exceeds the
        /// limit, so it always gets an array there.
        /// </summary>
        private string[] GetSortedKeys()
        {
            if (_cachedFrameTemperatures.Count > 0)
            {
                return _cachedFrameTemperatures.Keys.OrderBy(x => x).ToArray();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// On a cache miss it fetches the frame's energies, sets up the native algorithm with the
        /// adjusted header and converts the flattened pixels in one call. It then converts Kelvin
        /// to Celsius, reshapes the result and caches it. Any exception, including the one a null
        /// ebtInfo raises inside GetKeyFor, ends in a null return. A hit returns the cached array
        /// itself, so a caller that changes it changes the cache.
        /// </summary>
        public float[,] GetTemperatureValuesCelsius(
            int frameIndex, bool scaledToPIPDimensions, EmissivityBGTempTransmission ebtInfo)
        {
            float[,] r = null;
            try
            {
                if (_energyDataSource != null && _cachedFrameTemperatures != null)
                {
                    string key = GetKeyFor(frameIndex, ebtInfo);
                    if (!_cachedFrameTemperatures.TryGetValue(key, out r))
                    {
                        if (_energyDataSource == null || _downcastEnergyDataSource == null)
                        {
                            return null;
                        }

                        int calRangeIndex = 1;
                        int irScaleFactor = 0;
                        // The calibration range and scale outputs are not used on this path.
                        int[,] energyValues = _energyDataSource.GetEnergyValues(frameIndex, scaledToPIPDimensions,
                            out calRangeIndex, out irScaleFactor);
                        // The header comes per frame from the Phantom source, and a new v2 header
                        // is used when it returns null. Either way, the fields set below override
                        // its size and settings.
                        PhantomWrapper.VC_IRB_IRDATA_HEADER irbin = _downcastEnergyDataSource.GetIrbIRHeader(frameIndex);
                        if (irbin == null)
                        {
                            irbin = new PhantomWrapper.VC_IRB_IRDATA_HEADER_v2();
                        }

                        if (energyValues == null || ebtInfo == null)
                        {
                            return null;
                        }
                        // Dimension 0 of the energy array is taken as width and dimension 1 as
                        // height, and Unflatten below gets the same pair. The casts wrap sizes
                        // above 65535.
                        irbin.ImgHeight = (UInt16)energyValues.GetLength(1);
                        irbin.ImgWidth = (UInt16)energyValues.GetLength(0);
                        irbin.Emissivity = (float)ebtInfo.GetEmissivity();
                        irbin.AmbTemp = (float)ebtInfo.GetBackgroundTemp(TemperatureUnit.Kelvin);
                        irbin.TauP = ebtInfo.GetTransmissionCorrectionCoefficient();

                        IntPtr irb = PhantomWrapper.IRBW_vc_tempalg_init(ref irbin);
                        UInt16[] flattened = PixelUtilities.Flatten(PixelUtilities.ConvertToUInt16(energyValues));
                        float[] temps = null;
                        PhantomWrapper.IRBW_vc_tempalg_gettemps_fromimage(irb, ref flattened, out temps);
                        // The SDK works in Kelvin (header temperatures and results alike, as
                        // ImageTemperatureSource_Streaming and the IRB importer use it); callers
                        // receive Celsius.
                        temps = TemperatureMath.ConvertTemperatureUnits(temps, TemperatureUnit.Kelvin, TemperatureUnit.Celsius);
                        r = PixelUtilities.Unflatten(temps, irbin.ImgWidth, irbin.ImgHeight);
                        PhantomWrapper.IRBW_vc_tempalg_close_handle(irb);

                        // Trimming runs before the insert, so the new entry cannot be the one
                        // evicted.
                        LimitCache();
                        _cachedFrameTemperatures[key] = r; // optimistically assume all is well
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return r;
        }

        /// <summary>
        /// Always takes the unscaled frame, through the cache, and then cuts out the region. A null
        /// frame result is passed to SelectRegion as is.
        /// </summary>
        public float[,] GetTemperatureValuesCelsius(
            int frameIndex, Rectangle region, EmissivityBGTempTransmission ebtInfo)
        {
            float[,] r = null;
            if (_energyDataSource != null)
            {
                r = PixelUtilities.SelectRegion(
                    GetTemperatureValuesCelsius(frameIndex, false, ebtInfo), region);
            }
            return r;
        }

        /// <summary>
        /// Uses the lookup-table path rather than the native frame path; the calibration range and
        /// scale outputs are unused.
        /// </summary>
        public float GetTemperatureValueCelsius(int frameIndex, Point p,
            EmissivityBGTempTransmission ebtInfo)
        {
            float r = float.NaN;
            if (_energyDataSource != null)
            {
                int calRangeIndex = 1;
                int irScaleFactor = 0;
                int pixelEnergyValue =
                    _energyDataSource.GetEnergyValue(frameIndex, p, ebtInfo, out calRangeIndex, out irScaleFactor);
                r = LookupTemperatureValue(pixelEnergyValue, ebtInfo);
            }
            return r;
        }

        public static Boolean AdjustForEBT(ref int[,] pmatrix, EmissivityBGTempTransmission ebtInfo,
            int minEnergy, int maxEnergy,
            CALIBRATION_RANGE_INFO_VGPB firstCalRange)
        {
            return true;
        }

        /// <summary>
        /// The table starts at _minEnergy, which EnergyToTempTable sets to the start of the table
        /// it returns. Values below the table give the first entry minus 1 and values above give
        /// the last entry plus 1, so out-of-range pixels show just outside the table's range.
        /// </summary>
        private float LookupTemperatureValue(int pixelEnergyValue, EmissivityBGTempTransmission ebtInfo)
        {
            float r = float.NaN;
            // This call comes first because it sets _minEnergy to the start of the returned table,
            // and the subtraction below depends on that value.
            float[] energyToTempTable = EnergyToTempTable(ebtInfo);
            if (energyToTempTable != null)
            {
                // Example: with _minEnergy 1000 and a 500-entry table, energy 1200 reads index
                // 200, 900 gives entry 0 minus 1, and 1600 gives entry 499 plus 1. A null table
                // leaves NaN.
                int normalizedPixelEnergy = pixelEnergyValue - _minEnergy;
                if (normalizedPixelEnergy < 0)
                {
                    r = energyToTempTable[0] - 1.0F;
                }
                else if (normalizedPixelEnergy < energyToTempTable.Length)
                {
                    r = energyToTempTable[normalizedPixelEnergy];
                }
                else
                {
                    r = energyToTempTable[energyToTempTable.Length - 1] + 1.0F;
                }
            }
            return r;
        }


        /// <summary>
        /// Keeps a reference to the table the last array lookup used.
        /// </summary>
        private float[] singleCachedTable = null;
        /// <summary>
        /// The table comes from the per-settings cache, so each call converts with the ebtInfo it
        /// passes.
        /// </summary>
        public float[,] LookupTemperatureValues(int[,] pixelEnergyValues, EmissivityBGTempTransmission ebtInfo)
        {
            float[,] r = null;

            // per emissivity, bgt, transmission
            // roll into temperature + hash table...
            // aand we can save a lot of look up!
            singleCachedTable = EnergyToTempTable(ebtInfo);
            float[] energyToTempTable = singleCachedTable;

            // Applies the same mapping as LookupTemperatureValue, cell by cell: a table of length
            // n covers energies _minEnergy to _minEnergy+n-1. A null table or null input gives a
            // null result.
            int energyToTempTableLength = (energyToTempTable != null) ? energyToTempTable.Length : 0;

            if (pixelEnergyValues != null && energyToTempTable != null)
            {
                // Dimension 0 is rows (y) and dimension 1 is columns (x), and the result has the
                // input's shape.
                int width = pixelEnergyValues.GetLength(1);
                int height = pixelEnergyValues.GetLength(0);

                r = new float[height, width];
                for (int x = 0; x < width; ++x)
                {
                    for (int y = 0; y < height; ++y)
                    {
                        int normalizedPixelEnergy = pixelEnergyValues[y, x] - _minEnergy;
                        if ((normalizedPixelEnergy >= 0) && (normalizedPixelEnergy < energyToTempTableLength))
                        {
                            r[y, x] = energyToTempTable[normalizedPixelEnergy];
                        }
                        else if (normalizedPixelEnergy < 0)
                        {
                            r[y, x] = energyToTempTable[0] - 1.0F;
                        }
                        else
                        {
                            r[y, x] = energyToTempTable[energyToTempTableLength - 1] + 1.0F;
                        }
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Builds the key for the lookup-table caches, for example "0.95,0293.15,1.00" with a
        /// period decimal separator. Null settings map to "defaultKey", the table built from the
        /// header's own values.
        /// </summary>
        private string GetKeyForData(EmissivityBGTempTransmission ebtInfo)
        {
            if (ebtInfo != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(ebtInfo.GetEmissivity().ToString("0.00") + ",");
                sb.Append(ebtInfo.GetBackgroundTemp(TemperatureUnit.Kelvin).ToString("0000.00") + ",");
                sb.Append(ebtInfo.GetTransmissionCorrectionCoefficient().ToString("0.00"));
                return sb.ToString();
            }
            return "defaultKey";
        }


        /// <summary>
        /// Returns the cached table for the settings key, or builds one. A built table is kept only
        /// if it has more than one entry, and because of the re-read after storing, a null or
        /// one-entry table comes back as null. Building can lower the emissivity inside ebtInfo,
        /// but the key was taken before that, so the table is stored under the requested settings.
        /// </summary>
        private float[] EnergyToTempTable(EmissivityBGTempTransmission ebtInfo)
        {
            float[] height = null;

            // per emissivity, bgt, transmission
            // roll into temperature + hash table...
            // aand we can save a lot of look up!
            string keyForData = GetKeyForData(ebtInfo);
            if (!_energyToTempTables.TryGetValue(keyForData, out height))
            {
                int calRangeIndex = 0;
                // This overwrites _minEnergy and _maxEnergy even when the table is not cached.
                height = GetEnergyToCelsiusTemperatureTable(calRangeIndex, ebtInfo, out _minEnergy, out _maxEnergy);

                if (height != null && height.Length > 1)
                {
                    _energyToTempTables[keyForData] = height;
                    _minEnergyOfTables[keyForData] = _minEnergy;
                }
                _energyToTempTables.TryGetValue(keyForData, out height);
            }
            else
            {
                // A cached table starts at the minimum energy it was built with.
                _minEnergy = _minEnergyOfTables[keyForData];
            }
            return height;
        }

        #endregion

        #region GetTemperatureGradient (min-max values)
        // in celsius
        private float TemperatureForGraybodyEnergy(int energyValue, CALIBRATION_RANGE_INFO_VGPB calRange)
        {
            float r = float.NaN;
            int irScaleFactor = 0;
            if (calRange.calRangeMaxTempC > 501F)
            {
                irScaleFactor = 2;

            }
            else if (calRange.calRangeMaxTempC > 121F)
            {
                irScaleFactor = 1;
            }
            switch (irScaleFactor)
            {
                case 0:
                    r = (float)(energyValue / 100F - 273.15F);
                    break;
                case 1:
                    r = (float)(energyValue / 100F);
                    break;
                case 2:
                    r = (float)(energyValue / 10F + calRange.minDisplayableTempC);
                    break;
            }
            return r;
        }

        // in centigrade
        public static int GraybodyEnergyForTemperature(double temperatureValueCelsius, CALIBRATION_RANGE_INFO_VGPB calRange)
        {
            int energyValue = 0;
            int irScaleFactor = 0;
            if (calRange.calRangeMaxTempC > 501F)
            {
                irScaleFactor = 2;
            }
            else if (calRange.calRangeMaxTempC > 121F)
            {
                irScaleFactor = 1;
            }
            switch (irScaleFactor)
            {
                case 0:
                    energyValue = (Int32)((temperatureValueCelsius + 273.1499938964844) * 100.0);
                    break;
                case 1:
                    energyValue = (Int32)(temperatureValueCelsius * 100.0);
                    break;
                case 2:
                    energyValue = (Int32)((temperatureValueCelsius - calRange.minDisplayableTempC) * 10.0);
                    break;
            }
            return energyValue;
        }

        /// <summary>
        /// With null ebtInfo the values come from the header's own emissivity, background and
        /// transmission (the "defaultKey" table).
        /// </summary>
        public bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue)
        {
            return GetMinMax(frameIndex, out minFrameValue, out maxFrameValue, null);
        }

        /// <summary>
        /// Converts the source's frame energy extremes through the lookup table for ebtInfo and
        /// replaces a NaN with the matching display limit. It then clamps both into the display
        /// range. The return value is the source's own range flag, or false without a source.
        /// </summary>
        public bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue,
            EmissivityBGTempTransmission ebtInfo)
        {
            // we will regestablish this range when values are selected for display
            bool r = false;
            if (_energyDataSource != null)
            {
                int minEnergyValue, maxEnergyValue, calRangeIndex;
                bool hasRange = _energyDataSource.GetMinMax(frameIndex, out minEnergyValue, out maxEnergyValue,
                    out calRangeIndex);

                minFrameValue = LookupTemperatureValue(minEnergyValue, ebtInfo);
                maxFrameValue = LookupTemperatureValue(maxEnergyValue, ebtInfo);

                // convert measured power to temperature value
                r = hasRange;
            }
            else
            {
                minFrameValue = -274.15F; // min temp of rendering scale
                maxFrameValue = -274.15F;
            }
            if (float.IsNaN(minFrameValue))
            {
                minFrameValue = (float)_cal.GetDisplayRangeMinTemp(TemperatureUnit.Celsius);
            }
            if (float.IsNaN(maxFrameValue))
            {
                maxFrameValue = (float)_cal.GetDisplayRangeMaxTemp(TemperatureUnit.Celsius);
            }
            // Display limits are requested in Celsius, the unit of the lookup table.
            minFrameValue = (float)Math.Max(minFrameValue, _cal.GetDisplayRangeMinTemp(TemperatureUnit.Celsius));
            maxFrameValue = (float)Math.Min(maxFrameValue, _cal.GetDisplayRangeMaxTemp(TemperatureUnit.Celsius));

            return r;
        }
        #endregion GetTemperatureGradient (min-max values)

        #region ComputeTemp

        // adjust from 16 bit storage to 23 bit processing
        // and add to measured value to cancel out transmission and emissivity values
        public int ComputePMeasured(double tempC, double em, double bgTempC, double tr)
        {
            bool r1 = false;
            bool r2 = false;
            float r;
            CALIBRATION_RANGE_INFO_VGPB calRange = _calibrationData.calRangesInfo[0];
            float graybodyTempEnergyValue = GraybodyEnergyForTemperature(tempC, calRange);
            if (r1 = (em == 1.0))
            {
                if (r2 = (tr == 1.0))
                {
                    // Non-negative values get 0.5 added before Math.Round, so 100.2 becomes 100.7
                    // and then 101. The result is clamped to the 16-bit range 0 to 65535.
                    if (graybodyTempEnergyValue >= 0F)
                    {
                        graybodyTempEnergyValue += 0.5F;
                    }
                    return (int)Math.Round(Math.Max(0.0, Math.Min(65535.0, graybodyTempEnergyValue)));
                }
            }

            float graybodyBgTempEnergyValue = GraybodyEnergyForTemperature(bgTempC, calRange);
            if (r1)
            {
                float term1 = 1.0F / (float)tr;
                float term2 = (1 - (float)tr);
                r = (graybodyTempEnergyValue + term1 * term2 * graybodyBgTempEnergyValue) * (float)tr;
            }
            else if (r2)
            {
                float term1 = 1.0F / (float)em;
                float term2 = (1.0F - (float)em);
                r = (graybodyTempEnergyValue + term1 * term2 * graybodyBgTempEnergyValue) * (float)em;
            }
            else
            {
                float term1 = 1.0F / (float)tr;
                float term2 = 1.0F - (float)tr;
                float term3 = 1.0F / (float)em;
                float term4 = 1.0F - (float)em;
                r = (graybodyTempEnergyValue + term3 * term1 * term2 * graybodyBgTempEnergyValue +
                    term3 * term4 * graybodyBgTempEnergyValue) * (float)em * (float)tr;
            }
            if (r >= 0F)
            {
                r += 0.5F;
            }
            return Math.Max(0, Math.Min(65535, (int)Math.Round((double)r)));
        }

        // adjust from 23 bit storage to 16 bit processing to celcius temperature
        // and subtract measured value to cancel out transmission and emissivity values
        public double ComputeTempC(int Pmeasured, double em, double bgTempC, double tr)
        {
            CALIBRATION_RANGE_INFO_VGPB calRange = _calibrationData.calRangesInfo[0];
            bool r1 = false;
            bool r2 = false;

            float corePMeasuredInKelvin;
            if ((r1 = (em == 1.0)) && (r2 = (tr == 1.0)))
            {
                corePMeasuredInKelvin = (float)Pmeasured;
            }
            else
            {
                float graybodyBgTempEnergyValue = GraybodyEnergyForTemperature(bgTempC, calRange);
                if (r1)
                {
                    float term1 = 1F / (float)tr;
                    float term2 = 1 - (float)tr;
                    corePMeasuredInKelvin = ((float)Pmeasured) * term1 - term1 * term2 * graybodyBgTempEnergyValue;
                }
                else if (r2)
                {
                    float term1 = 1F / (float)em;
                    float term2 = 1 - (float)em;
                    corePMeasuredInKelvin = ((float)Pmeasured) * term1 - term1 * term2 * graybodyBgTempEnergyValue;
                }
                else
                {
                    float term1 = 1F / (float)tr;
                    float term2 = 1 - (float)tr;
                    float term3 = 1F / (float)em;
                    float term4 = 1 - (float)em;
                    corePMeasuredInKelvin = term1 * term3 * ((float)Pmeasured) - term1 * term3 * term2 * graybodyBgTempEnergyValue - term3 * term4 * graybodyBgTempEnergyValue;
                }
            }

            int adjustedPMeasured = (int)Math.Round((double)((corePMeasuredInKelvin >= 0F) ?
                (corePMeasuredInKelvin + 0.5F) : (corePMeasuredInKelvin)));
            return TemperatureForGraybodyEnergy(adjustedPMeasured, calRange);
        }
        #endregion ComputeTemp

        #region EnergyToDegreesTable
        // used to create a lookup table to avoid expense of individual conversions
        // min-max for used sensor
        // table index 0 -- minimum observable for current sensor...
        public float[] GetEnergyToCelsiusTemperatureTable(
            int calRangeIndex, out int minEnergyParam, out int maxEnergyParam)
        {
            return GetEnergyToCelsiusTemperatureTable(calRangeIndex, null, out minEnergyParam, out maxEnergyParam);
        }

        /// <summary>
        /// Builds a table with one Celsius temperature per energy step between the energies the
        /// native algorithm gives for the header's Tmin and Tmax, with ebtInfo's settings applied
        /// when given. Index 0 is the lower energy, returned in minEnergyParam. The header is
        /// requested for frame -1 from the Phantom source. Without an energy source it returns
        /// null, with both outputs 0.
        /// </summary>
        public float[] GetEnergyToCelsiusTemperatureTable(
            int calRangeIndex, EmissivityBGTempTransmission ebtInfo, out int minEnergyParam, out int maxEnergyParam)
        {
            float[] r = null;
            minEnergyParam = maxEnergyParam = 0;

            if (_energyDataSource != null)
            {
                PhantomWrapper.VC_IRB_IRDATA_HEADER irbin = _downcastEnergyDataSource.GetIrbIRHeader(-1);
                if (irbin == null)
                {
                    irbin = new PhantomWrapper.VC_IRB_IRDATA_HEADER_v2();
                }
                float startEm = irbin.Emissivity;
                if (ebtInfo != null)
                {
                    irbin.Emissivity = (float)ebtInfo.GetEmissivity();
                    irbin.AmbTemp = (float)ebtInfo.GetBackgroundTemp(TemperatureUnit.Kelvin);
                    irbin.TauP = ebtInfo.GetTransmissionCorrectionCoefficient();
                }

                IntPtr irb = PhantomWrapper.IRBW_vc_tempalg_init(ref irbin);
                double minValueInC = irbin.Tmin;
                double maxValueInC = irbin.Tmax;
                // Math.Abs(-273.15F) is 273.15 in float, so the lower limit passed to the native
                // call is capped there.
                if (minValueInC > Math.Abs(-273.15F))
                {
                    minValueInC = Math.Abs(-273.15F);
                }

                int minEnergyIRB = 0, maxEnergyIRB = 0;

                PhantomWrapper.IRBW_vc_tempalg_getpixel_fromtemp(irb, minValueInC, ref minEnergyIRB);
                PhantomWrapper.IRBW_vc_tempalg_getpixel_fromtemp(irb, maxValueInC, ref maxEnergyIRB);

                // Runs only when the energies come out reversed and the emissivity is above the
                // header's starting value, which happens only when ebtInfo raised it. Each pass
                // lowers emissivity by 0.01, reopens the handle and queries 0.01 inside both
                // limits. It stops once the order is right or the starting emissivity is reached.
                while ((minEnergyIRB > maxEnergyIRB) && (startEm < irbin.Emissivity))
                {
                    irbin.Emissivity -= 0.01f;
                    PhantomWrapper.IRBW_vc_tempalg_close_handle(irb);
                    irb = PhantomWrapper.IRBW_vc_tempalg_init(ref irbin);
                    PhantomWrapper.IRBW_vc_tempalg_getpixel_fromtemp(irb, minValueInC + 0.01, ref minEnergyIRB);
                    PhantomWrapper.IRBW_vc_tempalg_getpixel_fromtemp(irb, maxValueInC - 0.01, ref maxEnergyIRB);
                }

                // The lowered emissivity is written back into the caller's ebtInfo, so the
                // caller's settings change as a side effect.
                if ((ebtInfo != null) && irbin.Emissivity != ebtInfo.GetEmissivity())
                {
                    ebtInfo.SetEmissivity(irbin.Emissivity);
                }

                // Example: energies 1000 to 1003 give four entries, for 1000, 1001, 1002 and 1003
                // in that order.
                int tableLen = maxEnergyIRB - minEnergyIRB + 1;
                r = new float[tableLen];
                int index = minEnergyIRB;
                double temperature = 0.0;
                bool mode = false; // celsius
                for (int i = 0; i < tableLen; ++i)
                {
                    PhantomWrapper.IRBW_vc_tempalg_gettemp_frompixel(irb, index, ref mode, ref temperature);

                    // The native temperature is treated as Kelvin and moved to Celsius with the
                    // float value of 273.15.
                    r[i] = (float)(temperature - 273.1499938964844);

                    ++index;
                }
                minEnergyParam = minEnergyIRB;
                maxEnergyParam = maxEnergyIRB;
                PhantomWrapper.IRBW_vc_tempalg_close_handle(irb);
            }
            return r;
        }

        #endregion EnergyToDegreesTable
    }
}
