using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

//-----------------------------------------------------------------------------
namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Gemini-specific temperature data source.
    /// </summary>
    public class ImageTemperatureSource_Gemini : ImagePixelValue_Temperature_Helper,
                                                 ImageTemperatureSource,
                                                 ImagePixelValueSource,
                                                 ImageTemperatureSource_GeminiSpecific
    {
        private ImageEnergySource _energyDataSource = null;
        private CALIBRATION_DATA_VGPB _calibrationData = null;
        private CalibrationInfo _cal = null;

        /// <summary>
        /// Instantiate a Gemini temperature data source.
        /// </summary>
        /// <param name="energyDataSource">Required, to deliver the energy values, from which
        /// temperature values will be derived, for the image.</param>
        /// <param name="calibrationData">Required, to deliver necessary parameters
        /// for computing temperature values.</param>
        public static ImageTemperatureSource New(ImageEnergySource energyDataSource,
                                                 CALIBRATION_DATA_VGPB calibrationData)
        {
            ImageTemperatureSource_Gemini instance = new ImageTemperatureSource_Gemini();
            instance._energyDataSource = energyDataSource;
            instance._calibrationData = calibrationData;

            // Builds the calibration info used for the display-range limits in GetMinMax.
            instance._cal = IRCalData_Factory.New(instance._calibrationData);

            return instance;
        }

        /// <summary>
        /// Keyed by cal range index, emissivity, background temperature, and transmission correction.
        /// Contains light-weight tables, one table pointer per cal range.
        /// Useful for accelerating pixel derivation from energy to temperature.
        /// </summary>
        private Dictionary<string, EnergyToTempTableRecord> _energyToTempTables = new Dictionary<string, EnergyToTempTableRecord>();

        public class EnergyToTempTableRecord
        {
            public int minEnergy = 0;
            public float[] energyToTempTable = null;
            /// <summary>
            /// Holds the upper energy bound. It is replaced with the computed bound when a table is
            /// built.
            /// </summary>
            public int maxEnergy = 65535; // realistically, this never changes; useful for conceptual understanding
        }

        /// <summary>
        /// Non-public constructor to require use of New(..) method for instantiation.
        /// </summary>
        protected ImageTemperatureSource_Gemini()
        {
            // The instance serves as its own pixel-value source for the helper base class.
            this.DataSource = this;
        }

        /// <summary>
        /// Compute temperatures from energy data for a full image frame.
        /// ImageEnergySource is required to be present.
        /// </summary>
        public float[,] GetTemperatureValuesCelsius(int frameIndex, bool scaledToPIPDimensions, EmissivityBGTempTransmission ebtInfo)
        {
            float[,] temperatures = null;
            if (_energyDataSource != null)
            {
                // This value is replaced by the out argument of the energy source call.
                int fileCalRangeIndex = 1; // anything but zero since we don't know what it truly is yet
                int energyDataPixelSize = 0; // size in bytes per pixel
                // compute temperature for each pixel
                int[,] energyValues = _energyDataSource.GetEnergyValues(frameIndex, scaledToPIPDimensions, out fileCalRangeIndex, out energyDataPixelSize); // measured energy
                // The energy source's last out argument, named energyDataPixelSize here, is the
                // calibration range index; it is used for the table key and range lookup.
                temperatures = LookupTemperatureValues(energyDataPixelSize, energyValues, ebtInfo);
            }
            return temperatures;
        }

        /// <summary>
        /// Compute temperatures from energy data for the designated region of an image frame.
        /// ImageEnergySource is required to be present.
        /// </summary>
        public float[,] GetTemperatureValuesCelsius(int frameIndex, Rectangle region, EmissivityBGTempTransmission ebtInfo)
        {
            float[,] temperatures = null;
            if (_energyDataSource != null)
            {
                int fileCalRangeIndex = 1; // anything but zero since we don't know what it truly is yet
                int energyDataPixelSize = 0; // size in bytes per pixel
                                             // compute temperature for each pixel
                int[,] energyValues = _energyDataSource.GetEnergyValues(frameIndex, region, ebtInfo, out fileCalRangeIndex, out energyDataPixelSize); // measured energy
                // The energy source's last out argument, named energyDataPixelSize here, is the
                // calibration range index; it is used for the table key and range lookup.
                temperatures = LookupTemperatureValues(energyDataPixelSize, energyValues, ebtInfo);
            }
            return temperatures;
        }

        /// <summary>
        /// Compute temperature value at point selected from energy data.
        /// ImageEnergySource is required to be present.
        /// </summary>
        public float GetTemperatureValueCelsius(int frameIndex, Point p, EmissivityBGTempTransmission ebtInfo)
        {
            // NaN is returned when there is no energy source.
            float temperature = float.NaN;
            if (_energyDataSource != null)
            {
                int fileCalRangeIndex = 1; // anything but zero since we don't know what it truly is yet
                int energyDataPixelSize = 0; // size in bytes per pixel
                                             // compute temperature for each pixel
                int energyValue = _energyDataSource.GetEnergyValue(frameIndex, p, ebtInfo, out fileCalRangeIndex, out energyDataPixelSize); // measured energy
                // The energy source's last out argument, named energyDataPixelSize here, is the
                // calibration range index; it is used for the table key and range lookup.
                temperature = LookupTemperatureValue(energyDataPixelSize, energyValue, ebtInfo);
            }
            return temperature;
        }

        /// <summary>
        /// Adjust values derived from energy data if temperatures that will require
        /// subsequent computations are in order. If any computations are required, add
        /// the logic to this method.
        /// </summary>
        /// <returns>true if changes to the data were implemented, false otherwise.</returns>
        public static bool AdjustForEBT(ref int[,] pmatrix, EmissivityBGTempTransmission ebtInfo, int minEnergy, int maxEnergy,
                                        CALIBRATION_RANGE_INFO_VGPB currentCalRange)
        {
            bool result = true;

            // drop out if no ebt information or won't do anything
            if (ebtInfo == null)
            {
                // Null ebtInfo leaves the matrix untouched and returns false.
                result = false;
            }
            else
            {
                double em = (float)ebtInfo.GetEmissivity();
                double bt = (float)ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius);
                double tr = (float)ebtInfo.GetTransmissionCorrectionCoefficient();
                double trh = (float)ebtInfo.GetHumidityTransmission();

                // 1. Determine PBG
                double PBG = (float)GraybodyEnergyForTemperature(bt, currentCalRange);

                // 2. Calculate variables
                double humComp = 1.0 - trh;
                double otcComp = 1.0 - tr;
                double emComp = 1.0 - em;
                double oEm = 1.0 / em;
                // Scales only the background term of the atmosphere, while xOtOh also undoes the
                // humidity transmission.
                double xOt = (float)(1.0 / (em * tr));
                double xOtOh = (float)(1.0 / (em * tr * trh));

                // 3. Calculate term to make the required adjustment
                double adjustFactor = (PBG * humComp * xOtOh) +
                                      (PBG * otcComp * xOt) +
                                      (PBG * emComp * oEm);

                // 4. apply only to values that will require translation of energy to temperature value
                int rowCount = pmatrix.GetLength(0);
                int colCount = pmatrix.GetLength(1);
                for (int j = 0; j < colCount; j++)
                {
                    for (int i = 0; i < rowCount; i++)
                    {
                        // Removes the background, atmosphere and humidity contributions. The value
                        // is scaled by 1/(em*tr*trh) and adjustFactor is subtracted. With em, tr
                        // and trh all 1, adjustFactor is 0 and the value is unchanged.
                        int value = (int)Math.Round((pmatrix[i, j] * xOtOh) - adjustFactor);

                        //4a. Clamp the value to the allowed range
                        if (value < minEnergy)
                        {
                            // Results are clamped to [minEnergy, maxEnergy] so they stay within
                            // the table bounds.
                            value = minEnergy;
                        }
                        else if (value > maxEnergy)
                        {
                            value = maxEnergy;
                        }

                        // 4b. update the value
                        pmatrix[i, j] = value;

                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Compute the temperature value for the specified pixel energy value, within the cal.
        /// </summary>
        private float LookupTemperatureValue(int calRangeIndex, int pixelEnergyValue, EmissivityBGTempTransmission ebtInfo)
        {
            float result = float.NaN;
            EnergyToTempTableRecord record = EnergyToTempTable(calRangeIndex, ebtInfo);
            float[] table = record.energyToTempTable;
            int index = pixelEnergyValue - record.minEnergy;

            // An energy below the table start produces one degree under the coldest entry, which
            // marks the reading as under range.
            if (index < 0) // yes, possible...less than 0
            {
                // at bottom of range for the cal, clamp temperature down by 1
                result = table[0] - 1;
            }
            else if (index < table.Length)
            {
                // within the range of the temperature table, lookup the temperature
                result = table[index];
            }
            else
            {
                // beyond the top of the range, clamp temperature up by 1.
                result = table[table.Length - 1] + 1;
            }

            return result;
        }

        /// <summary>
        /// Compute the temperature values for the input 2D array of pixel energy values, within the cal.
        /// </summary>
        private float[,] LookupTemperatureValues(int calRangeIndex, int[,] pixelEnergyValues, EmissivityBGTempTransmission ebtInfo)
        {
            float[,] result = null;

            EnergyToTempTableRecord record = EnergyToTempTable(calRangeIndex, ebtInfo);
            float[] table = record.energyToTempTable;

            int entries = table.Length;

            // With null energies the result is null rather than an empty array.
            if (pixelEnergyValues != null && table != null)
            {
                int columns = pixelEnergyValues.GetLength(1);
                int rows = pixelEnergyValues.GetLength(0);
                result = new float[rows, columns];
                for (int column = 0; column < columns; column++)
                {
                    for (int row = 0; row < rows; row++)
                    {
                        int index = pixelEnergyValues[row, column] - record.minEnergy;
                        // Same clamping rule as the single-pixel lookup: below the table gives
                        // table[0] - 1, and above it gives the last entry + 1.
                        if (index >= 0 && index < entries)
                        {
                            // within the range of the temperature table, lookup the temperature
                            result[row, column] = table[index];
                        }
                        else if (index < 0)
                        {
                            // below the bottom of the range for the cal, clamp temperature down by 1
                            result[row, column] = table[0] - 1;
                        }
                        else // index is at or above index of number of entries
                        {
                            // beyond the top of the range, clamp temperature up by 1.
                            result[row, column] = table[entries - 1] + 1;
                        }
                    }
                }
            }

            return result;
        }

        private EnergyToTempTableRecord EnergyToTempTable(int calRangeIndex, EmissivityBGTempTransmission ebtInfo)
        {
            // If not already set, initialize the table of requested temp values
            if (_energyToTempTables == null)
            {
                _energyToTempTables = new Dictionary<string, EnergyToTempTableRecord>();
            }

            // identify key for requested energyToTempTable, to avoid recomputing
            // when is not necessary by keeping a table of tables.
            string key = GetKeyForData(calRangeIndex, ebtInfo);

            EnergyToTempTableRecord tableRec = null;
            // Looks up the table for these settings and builds it only when no cached record
            // exists.
            if (!_energyToTempTables.TryGetValue(key, out tableRec)) // allocates and computes and returns a temp table for a particular cal range and band energy
            {
                tableRec = new EnergyToTempTableRecord();
                tableRec.energyToTempTable = GetEnergyToCelsiusTemperatureTable(calRangeIndex, ebtInfo, out tableRec.minEnergy, out tableRec.maxEnergy);
            }

            return tableRec;
        }

        private CALIBRATION_RANGE_INFO_VGPB FindCalRange(int index)
        {
            CALIBRATION_RANGE_INFO_VGPB result = null;

            // Index 0 first selects the first listed range. A range whose calRangeIndex matches in
            // the loop below replaces it.
            if (index == 0)
            {
                result = _calibrationData.calRangesInfo[0];
            }

            foreach (CALIBRATION_RANGE_INFO_VGPB calRangeInfo in _calibrationData.calRangesInfo)
            {
                if (calRangeInfo.calRangeIndex == index)
                {
                    result = calRangeInfo;
                    break;
                }
            }

            // Returns null when the index is neither 0 nor present in the list.
            return result;

        }

        // based on DLL source VGPB source that creates energy to temp table based on cal range
        public float[] GetEnergyToCelsiusTemperatureTable(int calRangeIndex, EmissivityBGTempTransmission ebtInfo, out int minEnergy, out int maxEnergy)
        {
            float[] energyToTempTable = null;

            string key = GetKeyForData(calRangeIndex, ebtInfo);

            EnergyToTempTableRecord rec = null;
            if (!_energyToTempTables.TryGetValue(key, out rec) || rec == null)
            {

                EnergyToTempTableRecord tableRec = new EnergyToTempTableRecord();

                // Obtain the designated calibration range
                CALIBRATION_RANGE_INFO_VGPB CalCurrRange = FindCalRange(calRangeIndex);

                float MinDisplayableTempC = CalCurrRange.minDisplayableTempC;
                float MaxDisplayableTempC = CalCurrRange.maxDisplayableTempC;

                // Widen range for use when event data is present or when high/low/region alarming temp bounds are set
                MinDisplayableTempC -= 1;

                // The table spans the graybody energy of the widened minimum display temperature
                // up to one count above the maximum display temperature's energy.
                tableRec.minEnergy = minEnergy = GraybodyEnergyForTemperature(MinDisplayableTempC, CalCurrRange);
                tableRec.maxEnergy = maxEnergy = GraybodyEnergyForTemperature(MaxDisplayableTempC, CalCurrRange) + 1;

                // There is one entry per energy from minEnergy to maxEnergy inclusive. For
                // example, minEnergy 1000 and maxEnergy 1500 give 501 entries.
                energyToTempTable = new float[(maxEnergy - minEnergy) + 1];

                int GeminiUInverseCurveCount = CalCurrRange.geminiUInverseCurves.Count;
                int GeminiUInverseCurveIndex = 0;
                double CurrCurveStartTempC = CalCurrRange.geminiUInverseCurves[GeminiUInverseCurveIndex].startTempC;
                double CurrCurveEndTempC = CalCurrRange.geminiUInverseCurves[GeminiUInverseCurveIndex].endTempC;
                // The cast to short truncates the start energy to a 16-bit signed value before it
                // is stored as a double.
                double CurrCurveStartEnergy = (short)GraybodyEnergyForTemperature(CurrCurveStartTempC, CalCurrRange);
                double CurrCurveEndEnergy = GraybodyEnergyForTemperature(CurrCurveEndTempC, CalCurrRange);
                double U0 = CalCurrRange.geminiUInverseCurves[GeminiUInverseCurveIndex].U0;
                float U1 = CalCurrRange.geminiUInverseCurves[GeminiUInverseCurveIndex].U1;
                double U2 = CalCurrRange.geminiUInverseCurves[GeminiUInverseCurveIndex].U2;

                float U1_Squared = U1 * U1;
                float NegU1 = -U1;
                float TWO_U2 = (float)U2 * 2.0f;
                float FOUR_U2 = 4.0f * (float)U2;
                float U1Squared_Minus_TermB_DivU2 = U1_Squared - (FOUR_U2 * (float)U0);  //Term B


                for (int CurrEnergy = minEnergy; CurrEnergy <= maxEnergy; CurrEnergy++)
                {
                    // An exception for one energy is swallowed, and that table entry stays 0.
                    try
                    {

                        // Moves to the next curve segment while this energy lies past the current
                        // segment's end energy. When the segments run out, the loop breaks and the
                        // last segment's coefficients stay in use for the remaining energies.
                        while (CurrEnergy > CurrCurveEndEnergy)
                        {
                            GeminiUInverseCurveIndex++;
                            if (GeminiUInverseCurveIndex >= GeminiUInverseCurveCount)
                            {
                                break;
                            }
                            CurrCurveStartTempC = CalCurrRange.geminiUInverseCurves[GeminiUInverseCurveIndex].startTempC;
                            CurrCurveEndTempC = CalCurrRange.geminiUInverseCurves[GeminiUInverseCurveIndex].endTempC;
                            CurrCurveStartEnergy = (short)GraybodyEnergyForTemperature(CurrCurveStartTempC, CalCurrRange);
                            CurrCurveEndEnergy = GraybodyEnergyForTemperature(CurrCurveEndTempC, CalCurrRange);
                            U0 = CalCurrRange.geminiUInverseCurves[GeminiUInverseCurveIndex].U0;
                            U1 = CalCurrRange.geminiUInverseCurves[GeminiUInverseCurveIndex].U1;
                            U2 = CalCurrRange.geminiUInverseCurves[GeminiUInverseCurveIndex].U2;

                            U1_Squared = U1 * U1;
                            NegU1 = -U1;
                            TWO_U2 = (float)U2 * 2.0f;
                            FOUR_U2 = 4.0f * (float)U2;
                            U1Squared_Minus_TermB_DivU2 = U1_Squared - (FOUR_U2 * (float)U0);  //Term B

                        }

                        // Inverts the segment's quadratic E = U2*T^2 + U1*T + U0 for T with the
                        // positive root, T = (-U1 + sqrt(U1^2 - 4*U2*U0 + 4*U2*E)) / (2*U2). For
                        // example, U2=1, U1=0, U0=0 and E=100 gives T=10.
                        double TerrainSurfTempDegC = (float)((NegU1 + (float)Math.Sqrt(U1Squared_Minus_TermB_DivU2 + (FOUR_U2 * CurrEnergy))) / TWO_U2);

                        // A negative discriminant makes Math.Sqrt return NaN, so the entry takes
                        // the current segment's start temperature instead.
                        if (double.IsNaN(TerrainSurfTempDegC))
                        {
                            TerrainSurfTempDegC = (float)CurrCurveStartTempC;
                        }

                        // Entries are placed at offset CurrEnergy - minEnergy, the same base the
                        // lookups use.
                        energyToTempTable[CurrEnergy - minEnergy] = (float)TerrainSurfTempDegC;
                    }
                    catch (Exception)
                    {
                        /* Do nothing */
                    }
                }

                // The cache keeps its own copy, so a caller that changes the returned array cannot
                // alter the cached table.
                tableRec.energyToTempTable = (float[])energyToTempTable.Clone();

                // Stores the table under the settings key, so a later call with the same range and
                // EBT settings reuses it.
                _energyToTempTables[key] = tableRec;

            }
            else
            {
                minEnergy = rec.minEnergy;
                maxEnergy = rec.maxEnergy;
                // On a cache hit the caller gets a copy, and the cached array is left unchanged.
                energyToTempTable = (float[])rec.energyToTempTable.Clone();
            }

            return energyToTempTable;
        }

        private float TemperatureForGraybodyEnergy(int energyValue, CALIBRATION_RANGE_INFO_VGPB calRange)
        {
            float result = 0f;

            // Using full measurement range regardless of calibration range.
            // Using specified cal range's coefficients for U0, U1, U2 for pixel energy value -> temp.
            for (int i = 0; i < calRange.geminiUInverseCurves.Count; i++)
            {
                GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB curve = calRange.geminiUInverseCurves[i];
                double startT = calRange.geminiUInverseCurves[i].startTempC;
                double endT = calRange.geminiUInverseCurves[i].endTempC;
                float startE = GraybodyEnergyForTemperature(startT, calRange);
                float endE = GraybodyEnergyForTemperature(endT, calRange);
                // Picks the first segment whose energy span contains the value. Energies outside
                // every segment leave the result at 0.
                if (startE <= energyValue && endE >= energyValue)
                {
                    float U0 = curve.U0;
                    float U1 = curve.U1;
                    float U2 = curve.U2;

                    float U1_Squared = U1 * U1;
                    float NegU1 = -U1;
                    float TWO_U2 = (float)U2 * 2.0f;
                    float FOUR_U2 = 4.0f * (float)U2;
                    float U1Squared_Minus_TermB_DivU2 = U1_Squared - (FOUR_U2 * (float)U0);  //Term B

                    result = (float)((NegU1 + (float)Math.Sqrt(U1Squared_Minus_TermB_DivU2 + (FOUR_U2 * energyValue))) / TWO_U2);
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Converts the specified temperature (C) into the corresponding pixel energy value, logically the same
        /// as DLL method for "measured value" from "temp" (Celsius) using curve parameters.
        /// </summary>
        public static int GraybodyEnergyForTemperature(double temperatureValueCelsius, CALIBRATION_RANGE_INFO_VGPB calRange)
        {
            Int32 result = 0;

            // 1. Get the best curve
            // Using full measurement range regardless of calibration range.
            // Using specified calRange curve's U0, U1, U2
            // 
            int CurveCount = calRange.geminiUInverseCurves.Count;
            for (int i = 0; i < CurveCount; i++)
            {
                GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB curve = calRange.geminiUInverseCurves[i];

                if (curve.startTempC <= temperatureValueCelsius && curve.endTempC >= temperatureValueCelsius)
                {
                    // Evaluates U2*T^2 + U1*T + U0 in Horner form. For example, T=10, U2=1, U1=2,
                    // U0=3 gives 123. When no segment covers the temperature, the result stays 0.
                    result = (Int32)Math.Round((double)(((((float)temperatureValueCelsius) * curve.U2) + curve.U1) * (float)temperatureValueCelsius + curve.U0));
                    break;
                }
            }

            return result;
        }

        public bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue)
        {
            return GetMinMax(frameIndex, out minFrameValue, out maxFrameValue, (EmissivityBGTempTransmission)null);
        }
        public bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue, EmissivityBGTempTransmission ebtInfo)
        {
            bool result = false;
            if (_energyDataSource != null)
            {
                // 1. Get current min and max values from the energy source
                int minEnergyValue = 0;
                int maxEnergyValue = 0;
                int fileCalRangeIndex = 0;
                bool pass = _energyDataSource.GetMinMax(frameIndex, out minEnergyValue, out maxEnergyValue, out fileCalRangeIndex);

                // Without ebtInfo, em = 1 and tr = 1 select the no-correction path in
                // ComputeTempC.
                double em = ebtInfo != null ? ebtInfo.GetEmissivity() : 1d;
                double bgTempC = ebtInfo != null ? ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius) : 0d;
                double tr = ebtInfo != null ? ebtInfo.GetTransmissionCorrectionCoefficient() : 1d;

                minFrameValue = (float)ComputeTempC(fileCalRangeIndex, minEnergyValue, em, bgTempC, tr);
                maxFrameValue = (float)ComputeTempC(fileCalRangeIndex, maxEnergyValue, em, bgTempC, tr);

                // Reports the energy source's success flag, while the extents are filled in
                // regardless.
                result = pass;
            }
            else
            {
                // -274.15 lies below absolute zero and marks "no data". The display-range limit
                // below then raises it to the display minimum.
                minFrameValue = -274.15f;
                maxFrameValue = -274.15f;
            }

            // apply fallback value when temp extents are still not available
            if (float.IsNaN(minFrameValue))
            {
                // A NaN extent falls back to the calibration's display range.
                minFrameValue = (float)_cal.GetDisplayRangeMinTemp(TemperatureUnit.Celsius);
            }
            if (float.IsNaN(maxFrameValue))
            {
                maxFrameValue = (float)_cal.GetDisplayRangeMaxTemp(TemperatureUnit.Celsius);
            }

            // Limit range to current display range settings
            minFrameValue = (float)Math.Max(minFrameValue, _cal.GetDisplayRangeMinTemp(TemperatureUnit.Celsius));
            maxFrameValue = (float)Math.Min(maxFrameValue, _cal.GetDisplayRangeMaxTemp(TemperatureUnit.Celsius));

            return result;
        }

        /// <summary>
        /// Compute the pixel energy value for a specified temperature value.
        /// </summary>
        public int ComputePMeasured(int calRangeIndex, double tempC, double em, double bgTempC, double tr)
        {
            bool emEquals1 = false, trEquals1 = false;
            // Indexes the list by position, not by the calRangeIndex field that FindCalRange
            // matches on.
            CALIBRATION_RANGE_INFO_VGPB calRange = _calibrationData.calRangesInfo[calRangeIndex];

            // determine PW (raw target)
            float rawTarget = (float)GraybodyEnergyForTemperature(tempC, calRange);

            // terms for outcome when data unavailable
            if (emEquals1 = (em == 1d))
            {
                if (trEquals1 = (tr == 1d))
                {
                    // The 0.5 is added before Math.Round. For example, 10.2 becomes 10.7 and
                    // rounds to 11.
                    if (rawTarget >= 0f) rawTarget += 0.5f;
                    // Clamps the result to the 16-bit range 0..65535.
                    return (int)Math.Round((double)Math.Max(0f, Math.Min(65535f, rawTarget)));
                }
            }

            // determine PBG (raw bgTempC)
            float rawBGTempC = (float)GraybodyEnergyForTemperature(bgTempC, calRange);



            //1. Calculate Pmeasured = (PW/(em*tr)) +((1-tr)/tr)*(PBG) + ((1-em)/em)*PBG
            float result = 0f;

            if (emEquals1)
            {
                //1. Calculate Pmeasured = tr(PW + PB - PBG)
                float invTr = 1.0f / (float)tr;
                float oneMinusTr = (float)(1.0f - (float)tr);
                // Forward model with em = 1: Pmeasured = tr*PW + (1-tr)*PBG.
                result = (float)(rawTarget + ((invTr * oneMinusTr) * rawBGTempC)) * (float)tr;
            }
            else if (trEquals1)
            {
                //2. Calculate Pmeasured = em(PW-PBG)+PBG
                float invEm = 1.0f / (float)em;
                float oneMinusEm = (1.0f - (float)em);
                // Forward model with tr = 1: Pmeasured = em*PW + (1-em)*PBG.
                result = (rawTarget + (invEm * oneMinusEm * rawBGTempC)) * (float)em;
            }
            else
            {
                //The math is still okay, if em == 1, the term with (1-em) goes away, if tr == 1, the term with (1-tr) goes away. [Confirmed]
                float invTr = 1.0f / (float)tr; // 1/tr
                float oneMinusTr = (1.0f - (float)tr); // (1-tr)
                float invEm = 1.0f / (float)em;        // 1/em
                float oneMinusEm = (1.0f - (float)em);   // (1-em)
                // Multiplying through by em*tr gives em*tr*PW + em*(1-tr)*PBG + tr*(1-em)*PBG.
                result = (rawTarget + (invTr * invEm * oneMinusTr * rawBGTempC) + (invEm * oneMinusEm * rawBGTempC)) *
                         (float)em * (float)tr;
            }

            if (result >= 0f) result += 0.5f;
            // Clamps the result to the 16-bit range 0..65535 after the same +0.5 rounding step.
            return Math.Max(0, Math.Min(65535, (int)Math.Round(result)));
        }

        /// <summary>
        /// Compute the temperature value corresponding to the specfied pixel energy value.
        /// </summary>
        public double ComputeTempC(int calRangeIndex, int Pmeasured, double em, double bgTempC, double tr)
        {
            // Indexes the list by position, not by the calRangeIndex field that FindCalRange
            // matches on.
            CALIBRATION_RANGE_INFO_VGPB calRange = _calibrationData.calRangesInfo[calRangeIndex];
            bool emEquals1 = false, trEquals1 = false;
            float rawTarget;

            if (emEquals1 = (em == 1))
            {
                // trEquals1 is tested only when em is 1. Otherwise it stays false and the tr = 1
                // shortcut below can still apply through the else branches.
                trEquals1 = (tr == 1);
            }

            if (emEquals1 && trEquals1)
            {
                // no adjustments required
                rawTarget = (Pmeasured);
            }
            else
            {
                //1. Calculate PW
                //Detector-1: PW*tr = (Pmeasured - (1-tr)*PBG) 
                float rawBGTempC = (float)GraybodyEnergyForTemperature(bgTempC, calRange);
                if (emEquals1)
                {
                    // when em is 1, then the other emissivity term is not part of the calculation at all
                    float invTr = 1.0f / (float)tr;
                    float oneMinusTr = (1.0f - (float)tr);
                    // Inverse of the em = 1 model: PW = (Pmeasured - (1-tr)*PBG)/tr.
                    rawTarget = ((Pmeasured) * invTr) - (invTr * oneMinusTr * rawBGTempC); // tr * rawTarget = (Pmeasured - (1-tr)*PBG) // rawTarget = (Pmeasured - (1-tr)*PBG)/tr;
                }
                else if (trEquals1)
                {
                    // tr == 1, then omit other tr term
                    float invEm = 1.0f / (float)em;
                    float oneMinusEm = (1.0f - (float)em);
                    // Inverse of the tr = 1 model: PW = (Pmeasured - (1-em)*PBG)/em.
                    rawTarget = ((Pmeasured) * invEm) - (invEm * oneMinusEm * rawBGTempC);// PW = (Pmeasured - (1-em)*PBG)/em;
                }
                else
                {
                    // Detector-1: [PW = (Pmeasured - em*(1-tr)*PBG)]/tr*em
                    float invTr = 1.0f / (float)tr;
                    float oneMinusTr = (1.0f - (float)tr);
                    float invEm = 1.0f / (float)em;
                    float oneMinusEm = (1.0f - (float)em);
                    // Inverse of the combined model used in ComputePMeasured.
                    rawTarget = ((invTr * invEm * (Pmeasured)) - (invTr * invEm * oneMinusTr * rawBGTempC) - (invEm * oneMinusEm * rawBGTempC));
                }
            }

            // Round to integer
            int intVal = (int)Math.Round(rawTarget >= 0f ? rawTarget + 0.5f : rawTarget);

            //2. Interpolate PW -> Temp, based on cal range
            return (float)TemperatureForGraybodyEnergy(intVal, calRange);

        }


        private string GetKeyForData(int calRangeIndex, EmissivityBGTempTransmission ebtInfo)
        {
            StringBuilder sb = new StringBuilder();

            // identify key for requested energyToTempTable, to avoid recomputing
            sb.Append(calRangeIndex.ToString("0") + ",");
            // A null ebtInfo keys the table by the range index alone.
            if (ebtInfo != null)
            {
                // Values are rounded to two decimals, so settings that round alike share one
                // table. For example, emissivity 0.951 and 0.949 both key as "0.95". The
                // formatting follows the current culture's decimal separator.
                sb.Append(ebtInfo.GetEmissivity().ToString("0.00") + ",");
                sb.Append(ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius).ToString("0000.00") + ",");
                // The transmission and humidity values are appended with no separator between
                // them.
                sb.Append(ebtInfo.GetTransmissionCorrectionCoefficient().ToString("0.00"));
                sb.Append(ebtInfo.GetHumidityTransmission().ToString("0.00"));
            }

            return sb.ToString();
        }

    }

    }
