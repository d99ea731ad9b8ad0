/*
 * Converts per-pixel detector energy values into Celsius temperatures using a calibration curve
 * made of quadratic segments, each mapping temperature to energy. Frame, region and point requests
 * fetch energy values plus a calibration range index from the energy source. They then index an
 * energy-to-temperature lookup table, built once per key of range index and
 * emissivity/background/transmission settings and cached in a dictionary. The min/max path instead
 * corrects each energy for emissivity and transmission and solves the segment quadratic directly.
 * The static temperature-to-energy helper underlies the table builder, both corrections and the
 * inverse solve.
 */
using Selmetra.Thermography.IRAccess.LegacyIS2;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// This is the Nemesis specific temperature source implementation
    /// </summary>
    internal class ImageTemperatureSource_Nemesis : ImagePixelValue_Temperature_Helper, ImageTemperatureSource_GeminiSpecific
    {

        /// <summary>
        /// Factory: stores the energy source and calibration data, then builds the calibration info
        /// from that same calibration data. GetMinMax relies on that info for its display-range
        /// limits, so it must be set before the object is handed out.
        /// </summary>
        public static ImageTemperatureSource New(
            ImageEnergySource energyDataSource
            , NEMESIS_CALIBRATION_DATA_V1 calibrationData)
        {
            ImageTemperatureSource_Nemesis i = new ImageTemperatureSource_Nemesis()
            {
                _energyDataSource = energyDataSource,
                _calibrationData = calibrationData
            };
            i._cal = IRCalData_Factory.New(i._calibrationData);
             return i as ImageTemperatureSource;
        }

        /// <summary>
        /// Supplies raw energy matrices, single energies, frame min/max and the calibration range
        /// index; when null, every temperature method returns null, NaN or false.
        /// </summary>
        private ImageEnergySource _energyDataSource;
        private NEMESIS_CALIBRATION_DATA_V1 _calibrationData;
        /// <summary>
        /// Gives the display-range min and max temperatures that GetMinMax uses to replace NaN
        /// results and to clamp its output.
        /// </summary>
        private CalibrationInfo _cal;

        /// <summary>
        /// Cache of lookup tables keyed by GetKeyForData's string;
        /// GetEnergyToCelsiusTemperatureTable fills it, so a table is computed once per range and
        /// settings combination.
        /// </summary>
        Dictionary<string, EnergyToTempTableRecord> _energyToTempTables = new Dictionary<string, EnergyToTempTableRecord>();

        protected ImageTemperatureSource_Nemesis()
        {
            // Sets the inherited DataSource to this object itself.
            this.DataSource = this;
        }

        /// <summary>
        /// The ebtInfo is not passed to the energy source here; it only selects the cached lookup
        /// table by key. Returns null when there is no energy source.
        /// </summary>
        public float[,] GetTemperatureValuesCelsius(int frameIndex, bool scaledToPIPDimensions, EmissivityBGTempTransmission ebtInfo)
        {
            float[,] retval = null;

            if (this._energyDataSource != null)
            {
                int rowStride = 1;
                int calRangeIndex = 0;

                int[,] energyValues = _energyDataSource.GetEnergyValues(frameIndex, scaledToPIPDimensions, out rowStride, out calRangeIndex);

                retval = this.LookupTemperatureValues(calRangeIndex, energyValues, ebtInfo);
            }

            return retval;
        }

        public float[,] GetTemperatureValuesCelsius(int frameIndex, Rectangle region, EmissivityBGTempTransmission ebtInfo)
        {
            float[,] retval = null;

            if (this._energyDataSource != null)
            {
                int rowStride = 1;
                int calRangeIndex = 0;

                // Unlike the full-frame overload, this one hands ebtInfo to the energy source
                // along with the region.
                int[,] energyValues = _energyDataSource.GetEnergyValues(frameIndex, region, ebtInfo, out rowStride, out calRangeIndex);

                retval = this.LookupTemperatureValues(calRangeIndex, energyValues, ebtInfo);
            }

            return retval;
        }

        /// <summary>
        /// Returns NaN when there is no energy source; otherwise the energy at p goes through the
        /// same table lookup as the matrix paths.
        /// </summary>
        public float GetTemperatureValueCelsius(int frameIndex, Point p, EmissivityBGTempTransmission ebtInfo)
        {
            float retval = float.NaN;

            if (this._energyDataSource != null)
            {
                int rowStride = 1;
                int calRangeIndex = 0;

                int energyValue = this._energyDataSource.GetEnergyValue(frameIndex, p, ebtInfo, out rowStride, out calRangeIndex);

                retval = this.LookupTemperatureValue(calRangeIndex, energyValue, ebtInfo);
            }

            return retval;
        }


        /// <summary>
        /// Rewrites every element in place from apparent energy to object energy: Pm = orig/(E*T) -
        /// Pbg*(1-T)/(E*T) - Pbg*(1-E)/E, where Pbg is the energy of the background temperature.
        /// The result is rounded and clamped to [minEnergy, maxEnergy]. Returns false and leaves
        /// the matrix untouched when ebtInfo is null, otherwise true.
        /// </summary>
        public static bool AdjustForEBT(
            ref int[,] pmatrix
            , EmissivityBGTempTransmission ebtInfo
            , int minEnergy, int maxEnergy
            , NEMESIS_CALIBRATION_RANGE_DATA_V1 currentCalRange
        )
        {
            bool retval = true;

            // our 6 cases (pixel x, pixel y)


            if (null == ebtInfo)
            {
                return false;// nothing to handle - fall back to default behavior
            }

            float Eapp = (float)ebtInfo.GetEmissivity();
            float Tapp = (float)ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius);
            float Ttr = (float)ebtInfo.GetTransmissionCorrectionCoefficient();
            // Background temperature converted to energy with the current range's curve; it is the
            // reflected and transmitted term removed from each pixel.
            float PrefApp = ImageTemperatureSource_Nemesis.GraybodyEnergyForTemperature(Tapp, currentCalRange);

            float factor1 = 1.0f - Ttr;
            float factor2 = 1.0f - Eapp;
            float factor3 = (1f / Eapp);
            // With Eapp = 1 and Ttr = 1, factor1 and factor2 are zero and factor4 is one, so the
            // formula below returns orig unchanged; this is how case 1 falls through.
            float factor4 = (float)(1.0f / (Eapp * Ttr));

            int areaW = pmatrix.GetLength(0);
            int areaH = pmatrix.GetLength(1);
            for (int y = 0; y < areaH; y++)
            {
                for (int x = 0; x < areaW; x++)
                {
                    int orig = pmatrix[x, y];

                    // case 1: Eapp = 1 && Ttr = 1: no change, do nothing
                    // case 2: Eapp = 1 && Ttr < 1: Ttr != 1
                    // case 3: Eapp = 1 && Ttr > 1: Ttr != 1

                    // case 4: Eapp < 1 && Ttr = 1: Eapp != 1
                    // case 5: Eapp < 1 && Ttr < 1: Eapp != 1 && Ttr != 1
                    // case 6: Eapp < 1 && Ttr > 1: Eapp != 1 && Ttr != 1



                    // special case 1 falls through...

                    int Pm = (int)System.Math.Round(
                                                    orig * factor4 - (PrefApp * factor1 * factor4) - (PrefApp * factor2 * factor3)
                                                  );


                    // Clamping keeps the corrected energy inside the lookup table's span, so a
                    // later subscript stays valid.
                    if (Pm < minEnergy)
                    {
                        Pm = minEnergy;
                    }
                    else if (Pm > maxEnergy)
                    {
                        Pm = maxEnergy;
                    }

                    pmatrix[x, y] = Pm;
                }
            }

            return retval;
        }

        /// <summary>
        /// Subscript is the pixel energy minus the table's minEnergy; e.g. minEnergy 1000 and
        /// energy 1005 reads slot 5. Energies below the table give the first entry minus one degree
        /// and energies above give the last entry plus one, so out-of-range pixels read just beyond
        /// the calibrated limits.
        /// </summary>
        private float LookupTemperatureValue(int calRangeIndex, int pixelEnergyValue, EmissivityBGTempTransmission ebtInfo)
        {
            float retval = float.NaN;

            EnergyToTempTableRecord twb = this.EnergyToTempTable(calRangeIndex, ebtInfo);

            float[] lut = twb.energyToTempTable;
            int arraySubscript = pixelEnergyValue - twb.minEnergy;

            if (arraySubscript < 0)
            {
                retval = lut[0] - 1;
            }
            else if (arraySubscript < lut.Length)
            {
                retval = lut[arraySubscript];
            }
            else
            {
                retval = lut[lut.Length - 1] + 1;
            }

            return retval;
        }


        /// <summary>
        /// Same lookup rule as the single-value version, applied per element; the output has the
        /// input's [row, column] shape. Returns null when the energy matrix or table is null.
        /// </summary>
        private float[,] LookupTemperatureValues(int calRangeIndex, int[,] pixelEnergyValues, EmissivityBGTempTransmission ebtInfo)
        {
            float[,] retval = null;

            EnergyToTempTableRecord twb = this.EnergyToTempTable(calRangeIndex, ebtInfo);
            var lut = twb.energyToTempTable;
            int lutLength = lut.Length;


            if (null != pixelEnergyValues) // can't convert a null
            {
                if (null != lut) // need the conversion table, too
                {
                    int Width = pixelEnergyValues.GetLength(1);
                    int Height = pixelEnergyValues.GetLength(0);

                    retval = new float[Height, Width];

                    for (int x = 0; x < Width; ++x)
                    {
                        for (int y = 0; y < Height; ++y)
                        {
                            int arraySubscript = pixelEnergyValues[y, x] - twb.minEnergy;

                            if (arraySubscript >= 0 && arraySubscript < lutLength)
                            {
                                retval[y, x] = lut[arraySubscript];
                            }
                            else if (arraySubscript < 0)
                            {
                                retval[y, x] = lut[0] - 1;
                            }
                            else
                            {
                                retval[y, x] = lut[lutLength - 1] + 1;
                            }
                        }
                    }
                }
            }

            return retval;
        }



        /// <summary>
        /// Returns a record filled through GetEnergyToCelsiusTemperatureTable's out parameters.
        /// That method is the one that stores the record in the cache, so a second call with the
        /// same key is served from the dictionary.
        /// </summary>
        private EnergyToTempTableRecord EnergyToTempTable(int calRangeIndex, EmissivityBGTempTransmission ebtInfo)
        {
            if (null == this._energyToTempTables)
            {
                this._energyToTempTables = new Dictionary<string, EnergyToTempTableRecord>();
            }

            String key = this.GetKeyForData(calRangeIndex, ebtInfo);
            EnergyToTempTableRecord retval = null;


            if (!this._energyToTempTables.TryGetValue(key, out retval))
            {
                retval = new EnergyToTempTableRecord();
                retval.energyToTempTable = this.GetEnergyToCelsiusTemperatureTable(
                    calRangeIndex
                    , ebtInfo
                    , out retval.minEnergy
                    , out retval.maxEnergy
                );
            }

            return retval;
        }

        /// <summary>
        /// Makes the energy to temperature lookup table for the calibration range.
        /// Remember that the lut is in Celsius and you will need to convert the values to fahrenheit for displaying.  Also, to use this lut you have to
        /// subtract the minimum energy value from the pixel energy value to determine the subscript for the lut.
        /// </summary>
        /// <param name="calRangeIndex"></param>
        /// <param name="ebtInfo"></param>
        /// <param name="minEnergy"></param>
        /// <param name="maxEnergy"></param>
        /// <returns></returns>
        public float[] GetEnergyToCelsiusTemperatureTable(int calRangeIndex, EmissivityBGTempTransmission ebtInfo, out int minEnergy, out int maxEnergy)
        {
            float[] retval = null;

            String key = this.GetKeyForData(calRangeIndex, ebtInfo);
            EnergyToTempTableRecord twb = null;

            if (!this._energyToTempTables.TryGetValue(key, out twb) || (null == twb))
            {
                twb = new EnergyToTempTableRecord();
                float caltemp_min = _calibrationData.calRangeData.calRangeMinTempC;
                float caltemp_max = _calibrationData.calRangeData.calRangeMaxTempC;
                float caltemp_min_m1 = caltemp_min - 1;

                // A temperature below every segment is evaluated with segment 0's coefficients, so
                // the one-degree margin extrapolates the first segment.
                minEnergy = twb.minEnergy = ImageTemperatureSource_Nemesis.GraybodyEnergyForTemperature(caltemp_min_m1, _calibrationData.calRangeData);

                maxEnergy = twb.maxEnergy = ImageTemperatureSource_Nemesis.GraybodyEnergyForTemperature(caltemp_max, _calibrationData.calRangeData);
                twb.maxEnergy = ++maxEnergy;

                // add some space to this conversion table to allow for reversals in the temperature values
                retval = new float[maxEnergy - minEnergy + 1];

                // account for the fact that there are negative zero Kelvin energy values
                int zerokelvinenergy = minEnergy;

                // The walk starts at segment 0, whose energy span should cover minEnergy since the
                // table begins just below the range minimum.
                int curveSegmentMaxSub = _calibrationData.calRangeData.UInverseCurve.UInverseCurveSegments.Length;
                int currentSegment = 0;
                float fseg_mintempc = _calibrationData.calRangeData.UInverseCurve.UInverseCurveSegments[currentSegment].segmentMinTempC;
                float fseg_maxtempc = _calibrationData.calRangeData.UInverseCurve.UInverseCurveSegments[currentSegment].segmentMaxTempC;
                ImageTemperatureSource_Nemesis.GraybodyEnergyForTemperature(fseg_mintempc, _calibrationData.calRangeData);
                int fseg_maxenergy = ImageTemperatureSource_Nemesis.GraybodyEnergyForTemperature(fseg_maxtempc, _calibrationData.calRangeData);

                float coef0 = _calibrationData.calRangeData.UInverseCurve.UInverseCurveSegments[currentSegment].coefficient0;
                float coef1 = _calibrationData.calRangeData.UInverseCurve.UInverseCurveSegments[currentSegment].coefficient1;
                float coef2 = _calibrationData.calRangeData.UInverseCurve.UInverseCurveSegments[currentSegment].coefficient2;
                float coef1sq = coef1 * coef1;
                float n1 = -coef1;
                float coef2x2 = (float)(coef2 * 2);
                float coef2x4 = (float)(coef2 * 4);


                // Precomputed discriminant part c1^2 - 4*c2*c0; adding 4*c2*E and taking the root
                // gives T = (-c1 + sqrt(...)) / (2*c2), the inverse of E = c2*T^2 + c1*T + c0.
                float sixteenBitVals = (coef1sq - (coef2x4 * coef0));



                for (int i = minEnergy; i <= maxEnergy; i++)
                {
                    try
                    {
                        // adjust the segment if our energy value exits the current range
                        while (i > fseg_maxenergy)
                        {
                            // Once past the last segment the loop breaks and the last segment's
                            // coefficients stay in force for the remaining energies.
                            currentSegment++;
                            if (currentSegment >= curveSegmentMaxSub)
                            {
                                break;
                            }

                            fseg_mintempc = _calibrationData.calRangeData.UInverseCurve.UInverseCurveSegments[currentSegment].segmentMinTempC;
                            fseg_maxtempc = _calibrationData.calRangeData.UInverseCurve.UInverseCurveSegments[currentSegment].segmentMaxTempC;
                            ImageTemperatureSource_Nemesis.GraybodyEnergyForTemperature(fseg_mintempc, _calibrationData.calRangeData);
                            fseg_maxenergy = ImageTemperatureSource_Nemesis.GraybodyEnergyForTemperature(fseg_maxtempc, _calibrationData.calRangeData);

                            coef0 = _calibrationData.calRangeData.UInverseCurve.UInverseCurveSegments[currentSegment].coefficient0;
                            coef1 = _calibrationData.calRangeData.UInverseCurve.UInverseCurveSegments[currentSegment].coefficient1;
                            coef2 = _calibrationData.calRangeData.UInverseCurve.UInverseCurveSegments[currentSegment].coefficient2;
                            coef1sq = coef1 * coef1;
                            n1 = -coef1;
                            coef2x2 = (float)(coef2 * 2);
                            coef2x4 = (float)(coef2 * 4);


                            sixteenBitVals = (coef1sq - (coef2x4 * coef0));

                        }

                        // Worked example with c2 = 0.5, c1 = 10, c0 = 100 and energy 500: 100 -
                        // 200 + 1000 = 900, sqrt is 30, and (-10 + 30) / 1 gives 20 °C, matching
                        // (0.5*20 + 10)*20 + 100 = 500.
                        float localPmeasured = sixteenBitVals + (i * coef2x4);
                        float t = (n1 + (float)System.Math.Sqrt(localPmeasured)) / coef2x2;
                        // A negative radicand yields NaN; such energies are mapped to the current
                        // segment's minimum temperature.
                        if (Double.IsNaN(t))
                        {
                            t = fseg_mintempc;
                        }

                        // Slots are offset by minEnergy, matching the lookups, which subtract
                        // minEnergy from the pixel energy.
                        retval[i - zerokelvinenergy] = (float)t;

                    }
                    catch (Exception)
                    {
                    }
                }

                // The cache keeps its own copy, and the else branch also returns a copy, so
                // callers changing the returned array do not alter the cached table.
                twb.energyToTempTable = (float[])retval.Clone();
                this._energyToTempTables[key] = twb;
            }
            else
            {
                minEnergy = twb.minEnergy;
                maxEnergy = twb.maxEnergy;
                retval = (float[])twb.energyToTempTable.Clone();
            }

            return retval;
        }

        /// <summary>
        /// Inverse of GraybodyEnergyForTemperature for one energy: picks the first segment whose
        /// energy span (ends rounded to integers) contains the value and solves its quadratic.
        /// Returns 0 when no segment's span contains the energy.
        /// </summary>
        private float TemperatureForGraybodyEnergy(int energyValue, NEMESIS_CALIBRATION_RANGE_DATA_V1 calRange)
        {
            float retval = 0.0f;
            for (int c = 0; c < calRange.UInverseCurve.UInverseCurveSegments.Length; ++c)
            {
                UINVERSE_CURVE_SEGMENT_V1 s = calRange.UInverseCurve.UInverseCurveSegments[c];
                float mintemp = calRange.UInverseCurve.UInverseCurveSegments[c].segmentMinTempC;
                float maxtemp = calRange.UInverseCurve.UInverseCurveSegments[c].segmentMaxTempC;
                float minenergy = ImageTemperatureSource_Nemesis.GraybodyEnergyForTemperature(mintemp, calRange);
                float maxenergy = ImageTemperatureSource_Nemesis.GraybodyEnergyForTemperature(maxtemp, calRange);

                if (minenergy <= energyValue && maxenergy >= energyValue)
                {
                    float coef0 = s.coefficient0;
                    float coef1 = s.coefficient1;
                    float coef2 = s.coefficient2;
                    float coef1sq = coef1 * coef1;
                    float n1 = -coef1;
                    float coef2x2 = (float)(coef2 * 2);
                    float coef2x4 = (float)(coef2 * 4);


                    float t = coef1sq - (coef2x4 * coef0);
                    float n = coef2x4 * energyValue;

                    float tempC = (float)((n1 + (float)System.Math.Sqrt(t + n)) / coef2x2);

                    retval = tempC;
                    break;
                }
            }

            return retval;
        }

        /// <summary>
        /// Evaluates E = (c2*T + c1)*T + c0 with the first segment whose temperature span contains
        /// T, rounded to an integer. Above the range maximum the last segment is used; any other
        /// uncovered temperature uses segment 0. For example, c2 = 0.5, c1 = 10, c0 = 100 at 20 °C
        /// gives 500.
        /// </summary>
        public static int GraybodyEnergyForTemperature(double temperatureValueCelsius, NEMESIS_CALIBRATION_RANGE_DATA_V1 calRange)
        {
            int retval = -1;

            int s;
            UINVERSE_CURVE_SEGMENT_V1 segment;
            for (s = 0; s < calRange.UInverseCurve.UInverseCurveSegments.Length; ++s)
            {
                segment = calRange.UInverseCurve.UInverseCurveSegments[s];
                if (segment.segmentMinTempC <= temperatureValueCelsius && segment.segmentMaxTempC >= temperatureValueCelsius)
                {
                    retval = s;
                    break;
                }
            }

            // our calRange supplied temperature is off the charts in this calibration segment
            if (-1 == retval)
            {
                if (temperatureValueCelsius > calRange.calRangeMaxTempC)
                {
                    retval = calRange.UInverseCurve.UInverseCurveSegments.Length - 1;
                }
                else
                {
                    retval = 0;
                }
            }

            UINVERSE_CURVE_SEGMENT_V1 segxp = calRange.UInverseCurve.UInverseCurveSegments[retval];

            return (int)System.Math.Round((float)(((float)temperatureValueCelsius * (float)segxp.coefficient2 + (float)segxp.coefficient1) * (float)temperatureValueCelsius + (float)segxp.coefficient0));
        }



        /// <summary>
        /// Without settings the min/max is computed with emissivity 1, background 0 °C and
        /// transmission 1, which skips the correction in ComputeTempC.
        /// </summary>
        public bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue)
        {
            return this.GetMinMax(frameIndex, out minFrameValue, out maxFrameValue, null);
        }

        /// <summary>
        /// Frame min and max energies are converted with ComputeTempC, not through the lookup
        /// table. NaN results become the display-range limits, then both values are clamped into
        /// the display range. Returns the energy source's validity flag, or false with no source.
        /// </summary>
        public bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue, EmissivityBGTempTransmission ebtInfo)
        {
            bool retval = false;

            if (this._energyDataSource != null)
            {
                int minEnergyValue = 0;
                int maxEnergyValue = 0;
                int calRangeIndex = 0;
                bool isValid = this._energyDataSource.GetMinMax(frameIndex, out minEnergyValue, out maxEnergyValue, out calRangeIndex);

                double em = (null != ebtInfo) ? ebtInfo.GetEmissivity() : 1.0;
                double bgTempC = (null != ebtInfo) ? ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius) : 0.0;
                double tr = (null != ebtInfo) ? ebtInfo.GetTransmissionCorrectionCoefficient() : 1.0;

                minFrameValue = (float)this.ComputeTempC(calRangeIndex, minEnergyValue, em, bgTempC, tr);
                maxFrameValue = (float)this.ComputeTempC(calRangeIndex, maxEnergyValue, em, bgTempC, tr);

                retval = isValid;
            }
            else
            {
                // With no energy source both values start at -274.15 and then pass through the
                // same clamp as the computed values.
                minFrameValue = -274.150f; ;
                maxFrameValue = -274.150f;
            }

            if (float.IsNaN(minFrameValue))
            {
                minFrameValue = (float)this._cal.GetDisplayRangeMinTemp(TemperatureUnit.Celsius);
            }

            if (float.IsNaN(maxFrameValue))
            {
                maxFrameValue = (float)this._cal.GetDisplayRangeMaxTemp(TemperatureUnit.Celsius);
            }

            minFrameValue = (float)System.Math.Max(minFrameValue, this._cal.GetDisplayRangeMinTemp(TemperatureUnit.Celsius)); // clamp against Celsius abs zero
            maxFrameValue = (float)System.Math.Min(maxFrameValue, this._cal.GetDisplayRangeMaxTemp(TemperatureUnit.Celsius)); // clamp against Celsius max temp either calRng or current configured emissivity max

            return retval;
        }

        /// <summary>
        /// Forward model from object temperature to the energy the sensor would measure: tr*Pobj +
        /// (1-tr)*Pbg, em*Pobj + (1-em)*Pbg, or both combined, with Pbg the energy at bgTempC. For
        /// example, em = 0.9, tr = 1, Pobj = 1000, Pbg = 500 gives 900 + 50 = 950. The 0.5 added
        /// before rounding pushes non-negative values up, and the result is clamped to 0..65535.
        /// </summary>
        public int ComputePMeasured(int calRangeIndex, double tempC, double em, double bgTempC, double tr)
        {
            // Exact comparisons against 1.0 pick the shortcut branches; any other value, even one
            // very close to 1, takes the general formulas.
            bool implyEminusOne = (em == 1.0) ? true : false;
            bool implyTrMinusOne = (tr == 1.0) ? true : false;

            NEMESIS_CALIBRATION_RANGE_DATA_V1 calRange = _calibrationData.calRangeData;
            float PrefApp = ImageTemperatureSource_Nemesis.GraybodyEnergyForTemperature(tempC, calRange);

            if (implyEminusOne && implyTrMinusOne)
            {
                if (PrefApp >= 0)
                {
                    PrefApp += 0.5f;
                }
                return (int)System.Math.Round((float)System.Math.Max(0.0f, System.Math.Min(65535.0f, PrefApp)));
            }

            float product = ImageTemperatureSource_Nemesis.GraybodyEnergyForTemperature(bgTempC, calRange);

            float calcval;

            if (implyEminusOne)
            {
                float factorc = (1 / (float)tr);
                float factord = (float)(1 - (float)tr);
                calcval = (float)((PrefApp) + (factorc * factord * product)) * (float)tr;
            }
            else if (implyTrMinusOne)
            {
                float factora = (1 / (float)em);
                float factorb = (1 - (float)em);
                calcval = (float)((PrefApp) + (factora * factorb * product)) * (float)em;
            }
            else
            {
                float factorc = (1 / (float)tr);
                float factord = (float)(1 - (float)tr);
                float factora = (1 / (float)em);
                float factorb = (1 - (float)em);
                calcval = (float)((PrefApp) + (factora * factorc * factord * product) + (factora * factorb * product)) * (float)em * (float)tr;
            }

            if (calcval >= 0)
            {
                calcval += 0.5f;
            }

            return System.Math.Max(0, System.Math.Min(65535, (int)System.Math.Round(calcval)));
        }


        /// <summary>
        /// Inverse of ComputePMeasured: removes the background term and divides out emissivity and
        /// transmission to recover object energy, then solves the curve. For example, measured 950
        /// with em = 0.9, tr = 1 and background energy 500 gives 950/0.9 - 500*0.1/0.9 = 1000.
        /// </summary>
        public double ComputeTempC(int calRangeIndex, int Pmeasured, double em, double bgTempC, double tr)
        {
            NEMESIS_CALIBRATION_RANGE_DATA_V1 calRange = _calibrationData.calRangeData;
            bool implyEminusOne = (em == 1.0);
            bool implyTrMinusOne = (tr == 1.0);
            float Pm;

            if (implyEminusOne && implyTrMinusOne)
            {
                Pm = (float)Pmeasured;
            }
            else
            {
                float product = ImageTemperatureSource_Nemesis.GraybodyEnergyForTemperature(bgTempC, calRange);

                if (implyEminusOne)
                {
                    float factor1 = (1.0f / (float)tr);
                    float factor2 = 1.0f - (float)tr;
                    Pm = (float)((float)Pmeasured * factor1 - factor1 * factor2 * product);
                }
                else if (implyTrMinusOne)
                {
                    float factor3 = (1.0f / (float)em);
                    float factor4 = 1.0f - (float)em;
                    Pm = (float)((float)Pmeasured * factor3 - factor3 * factor4 * product);
                }
                else
                {
                    float factor1 = (1.0f / (float)tr);
                    float factor2 = 1.0f - (float)tr;
                    float factor3 = (1.0f / (float)em);
                    float factor4 = 1.0f - (float)em;
                    Pm = (float)((factor1 * factor3 * (float)Pmeasured) - (factor1 * factor3 * factor2 * product) - (factor3 * factor4 * product));
                }
            }

            // Non-negative energies get 0.5 added before rounding, the same convention
            // ComputePMeasured uses.
            int Pm_committed = (int)System.Math.Round(Pm >= 0 ? Pm + 0.5f : Pm);

            return TemperatureForGraybodyEnergy(Pm_committed, calRange);
        }

        /// <summary>
        /// Key is the range index and, when settings exist, emissivity, background °C and
        /// transmission, e.g. "0,0.95,0025.00,0.80"; with no settings it is just "0,". Settings
        /// that match after formatting to two decimals share one cached table.
        /// </summary>
        private String GetKeyForData(int calRangeIndex, EmissivityBGTempTransmission ebtInfo)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(calRangeIndex.ToString("0") + ",");

            if (null != ebtInfo)
            {
                sb.Append(ebtInfo.GetEmissivity().ToString("0.00") + ",");
                sb.Append(ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius).ToString("0000.00") + ",");
                sb.Append(ebtInfo.GetTransmissionCorrectionCoefficient().ToString("0.00"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// One cached lookup table plus the energy bounds it covers; slot i holds the temperature
        /// for energy minEnergy + i.
        /// </summary>
        public class EnergyToTempTableRecord
        {
            public int minEnergy;
            public float[] energyToTempTable;
            /// <summary>
            /// The 65535 default is replaced whenever a table is built.
            /// </summary>
            public int maxEnergy = 65535;

            public EnergyToTempTableRecord()
            {
            }
        }
    }
}
