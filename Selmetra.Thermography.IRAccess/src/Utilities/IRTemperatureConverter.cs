using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Streaming;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    /// <summary>
    /// Converts raw sensor energy counts to Celsius using per-calibration-range inverse curves.
    /// Tables are cached per range and emissivity/background/transmission settings.
    /// </summary>
    public class IRTemperatureConverter : IDisposable
    {
        /// <summary>
        /// Keyed by calRangeIndex. Only the first definition added for an index is kept.
        /// </summary>
        private ConcurrentDictionary<int, CALIBRATION_RANGE_INFO_VGPB> _calibrationData = new ConcurrentDictionary<int, CALIBRATION_RANGE_INFO_VGPB>();
        /// <summary>
        /// Keyed by the string from GetKeyForData. It is not thread-safe, and Dispose does not
        /// clear it.
        /// </summary>
        private Dictionary<string, EnergyToTempTableRecord> _energyToTempTables = new Dictionary<string, EnergyToTempTableRecord>();

        /// <summary>
        /// Constructor
        /// </summary>
        public IRTemperatureConverter()
        {

        }

        /// <summary>
        /// Clean up any memory used.
        /// </summary>
        public void Dispose()
        {
            if (_calibrationData != null)
            {
                _calibrationData.Clear();
            }

            // A generation-0 collection only; the cached tables stay in memory.
            System.GC.Collect(0);
        }

        /// <summary>
        /// Adds a calibration range info definition for later usage.
        /// </summary>
        /// <param name="rangeInfo">The definition data</param>
        /// <returns></returns>
        public bool AddRange(CALIBRATION_RANGE_INFO_VGPB rangeInfo)
        {
            // The lock makes the contains-check and the add one step, so a second definition for
            // the same index is ignored rather than raced in.
            lock (_calibrationData)
            {

                if (_calibrationData.ContainsKey(rangeInfo.calRangeIndex) == false)
                {
                    _calibrationData.TryAdd(rangeInfo.calRangeIndex, rangeInfo);
                }
            }

            // Always returns true, even when the range already existed and nothing was added.
            return true;
        }

        /// <summary>
        /// Checks for a calibration range info.
        /// </summary>
        /// <param name="calRangeIndex">Range to check</param>
        /// <returns>true if it has it, false otherwise</returns>
        public bool ContainsCalRangeInfo(int calRangeIndex)
        {
            if (_calibrationData.ContainsKey(calRangeIndex))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Return the equivalent temperature values from the incoming raw IR data frame
        /// </summary>
        /// <param name="frame">The raw data from the frame.</param>
        /// <param name="ebtInfo">The emissivity, background temperature, transmission info. Pass as null for defaults (1,20C,1)</param>
        /// <returns></returns>
        public float[][] GetTemperatureValuesCelsius(IRDataFrame_Streaming frame, EmissivityBGTempTransmission ebtInfo)
        {
            float[][] results = null;

            // Rows are indexed [y][x]. A null here gives a null result.
            int[][] pixelData = frame.PixelData_Jagged;

            if (pixelData != null)
            {
                // The range must already have been added with AddRange; otherwise the table build
                // throws KeyNotFoundException.
                results = LookupTemperatureValues(frame.CalRangeIndex, pixelData, ebtInfo);
            }

            return results;
        }

        /// <summary>
        /// Return the equivalent temperature values from the incoming raw IR data frame
        /// </summary>
        /// <param name="calRangeIndex"></param>
        /// <param name="ebtInfo"></param>
        /// <returns></returns>
        public double[][] GetTemperatureValuesCelsius(int calRangeIndex, int[][] pixelData, EmissivityBGTempTransmission ebtInfo)
        {
            double[][] results = null;

            if (pixelData != null)
            {
                float[][] values = LookupTemperatureValues(calRangeIndex, pixelData, ebtInfo);

                // Dimensions come from the first row, so all rows are assumed to have the same
                // width and at least one row is required.
                int widthIR = values[0].GetLength(0);
                int heightIR = values.GetLength(0);

                // Converting float[][] to double[][] because Tempfix requires it.
                results = new double[heightIR][];

                for (int y = 0; y < heightIR; ++y)
                {
                    results[y] = new double[widthIR];

                    for (int x = 0; x < widthIR; ++x)
                    {
                        results[y][x] = values[y][x];
                    }
                }
            }

            return results;
        }
        /// <summary>
        /// Converts a single pixel value with the same out-of-range rule as
        /// LookupTemperatureValues.
        /// </summary>
        private float LookupTemperatureValue(int calRangeIndex, int pixelEnergyValue, EmissivityBGTempTransmission ebtInfo)
        {
            float result = float.NaN;

            EnergyToTempTableRecord etttr = EnergyToTempTable(calRangeIndex, ebtInfo);
            float[] energyToTempTable = etttr.energyToTempTable;

            // Table element 0 corresponds to minEnergy, so the index is the offset from it.
            int index = pixelEnergyValue - etttr.minEnergy;
            if (index < 0)
            {
                // Values below or above the table are marked 1°C past its end temperatures, not
                // clamped to them, so callers can tell them apart from in-range pixels.
                result = energyToTempTable[0] - 1.0f;
            }
            else if (index < energyToTempTable.Length)
            {
                result = energyToTempTable[index];
            }
            else
            {
                result = energyToTempTable[energyToTempTable.Length - 1] + 1.0f;
            }

            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="calRangeIndex"></param>
        /// <param name="pixelEnergyValues"></param>
        /// <param name="ebtInfo"></param>
        /// <returns></returns>
        private float[][] LookupTemperatureValues(int calRangeIndex, int[][] pixelEnergyValues, EmissivityBGTempTransmission ebtInfo)
        {
            float[][] results = null;

            EnergyToTempTableRecord etttr = EnergyToTempTable(calRangeIndex, ebtInfo);
            float[] energyToTempTable = etttr.energyToTempTable;

            // Read before the null check below, so a null table throws here rather than returning
            // null.
            int energyToTempTableCount = energyToTempTable.Length;

            if ((pixelEnergyValues != null) && (energyToTempTable != null))
            {
                int heightIR = pixelEnergyValues.GetLength(0);
                // The width is taken from row 0, so jagged rows of other lengths throw or are
                // partly skipped.
                int widthIR = pixelEnergyValues[0].GetLength(0);

                results = new float[heightIR][];

                Int32 pixelDataMin = etttr.minEnergy;

                for (int y = 0; y < heightIR; ++y)
                {
                    int[] rowPixelEnergyValues = pixelEnergyValues[y];
                    float[] rowIRTemperatureValues = new float[widthIR];

                    for (int x = 0; x < widthIR; ++x)
                    {
                        int index = rowPixelEnergyValues[x] - pixelDataMin;

                        // Stay within the bounds of the transfer function
                        if ((index >= 0) && (index < energyToTempTableCount))
                        {
                            rowIRTemperatureValues[x] = energyToTempTable[index];
                        }
                        else if (index < 0)
                        {
                            rowIRTemperatureValues[x] = energyToTempTable[0] - 1.0f;
                        }
                        else
                        {
                            rowIRTemperatureValues[x] = energyToTempTable[energyToTempTableCount - 1] + 1.0f;
                        }
                    }

                    results[y] = rowIRTemperatureValues;
                }
            }

            return results;
        }

        /// <summary>
        /// Return the constructed data for energy to temperature (Celcius) from min range edge to max.
        /// The values are indexes with minEnergy being element[0]
        /// </summary>
        /// <param name="int calRangeIndex"></param>
        /// <param name="ebtInfo"></param>
        /// <returns></returns>
        private EnergyToTempTableRecord EnergyToTempTable(int calRangeIndex, EmissivityBGTempTransmission ebtInfo)
        {
            // Lazily recreated when the cache field is null.
            if (_energyToTempTables == null)
            {
                _energyToTempTables = new Dictionary<string, EnergyToTempTableRecord>();
            }

            // Create key
            string key = GetKeyForData(calRangeIndex, ebtInfo);

            // Check table for result of previous computation
            EnergyToTempTableRecord results = null;

            // On a miss the table is built, and GetEnergyToCelsiusTemperatureTable also stores it
            // in the cache under the same key.
            if (_energyToTempTables.TryGetValue(key, out results) == false)
            {
                results = new EnergyToTempTableRecord();
                // The array returned is a clone, so this record does not share its buffer with the
                // cached one.
                results.energyToTempTable = GetEnergyToCelsiusTemperatureTable(calRangeIndex, ebtInfo, out results.minEnergy, out results.maxEnergy);
            }

            return results;
        }

        /// <summary>
        /// Return the constructed data for energy to temperature (Celcius) from min range edge to max.
        /// The values are indexes with minEnergy being element[0]
        /// </summary>
        /// <param name="int calRangeIndex"></param>
        /// <param name="ebtInfo"></param>
        /// <returns></returns>
        public float[] GetEnergyToCelsiusTemperatureTable(int calRangeIndex, EmissivityBGTempTransmission ebtInfo, out int minEnergy, out int maxEnergy)
        {
            // Builds or reuses the energy-to-temperature table for one range and EBT setting.
            // Result[k] is the temperature for energy minEnergy + k. The returned array is always
            // a copy, so callers may change it without affecting the cache.
            float[] results = null;

            // Create key
            string key = GetKeyForData(calRangeIndex, ebtInfo);

            // Check table for result of previous computation

            EnergyToTempTableRecord result = null;
            if ((_energyToTempTables.TryGetValue(key, out result) == false) || (result == null))
            {
                EnergyToTempTableRecord r = new EnergyToTempTableRecord();

                // Throws KeyNotFoundException if the range was never added.
                CALIBRATION_RANGE_INFO_VGPB info = _calibrationData[calRangeIndex];
                float displayableMinTempC = info.minDisplayableTempC;
                float displayableMaxTempC = info.maxDisplayableTempC;

                // These defaults are emissivity 1 and no background term, so a null ebtInfo gives
                // the uncorrected curve. Transmission is not applied in this table.
                float em = 1.0f;
                float bgTemp = 0.0f;
                float bgCorrection = 0.0f;

                if (ebtInfo != null)
                {
                    em = (float)ebtInfo.GetEmissivity();
                    // The background is turned into energy through the same calibration curve, so
                    // the correction is in energy counts.
                    bgTemp = GraybodyEnergyForTemperature(ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius), info);
                    // Reflected background energy, for example em 0.9 with background energy 1000
                    // gives 0.1*1000 = 100 counts.
                    bgCorrection = ((1 - em) * bgTemp);
                }

                // The table is widened by 1°C at the low end so that pixels at the displayable
                // minimum still land inside it.
                displayableMinTempC -= 1.0f;

                // The energy-to-temperature table usually has one entry per temp.Celcius.
                // Yet the instrument's gain also comes into play, so there are usually more
                // energy values than temperature values.
                //
                // Why are there two DDE inverse curves?  Because it was noticed that the
                // instrument internally has a polynomial curve that's temperature-to-energy.
                // In DDE that curve has to invert its output - it takes an energy value,
                // and gives a temperature.  Since the curve is non-linear, it actually
                // requires two.  The first (and use the old baseline code) gives a more-accurate
                // answer for things that are relatively colder than the average for the range,
                // and the second better represents things that are hotter.
                r.minEnergy = GraybodyEnergyForTemperature(displayableMinTempC, info);
                // The out parameters are set only on a cache miss in this branch; the cache-hit
                // branch below sets them too.
                minEnergy = r.minEnergy;
                r.maxEnergy = GraybodyEnergyForTemperature(displayableMaxTempC, info);
                // One extra count at the top so the displayable maximum itself is covered.
                r.maxEnergy += 1;
                maxEnergy = r.maxEnergy;

                // One slot per energy count, inclusive at both ends. Example: minEnergy 1000 and
                // maxEnergy 5000 give 4001 entries.
                results = new float[(maxEnergy - minEnergy) + 1];

                // The write offset is minEnergy, so slot 0 lines up with minEnergy even when it is 0
                // or less.
                int i = minEnergy;

                // Needs at least one curve; curve 0 is read without a check.
                int cCurves = info.geminiUInverseCurves.Count();

                int curveIndex = 0;
                float startTemp = info.geminiUInverseCurves[curveIndex].startTempC;
                float endTemp = info.geminiUInverseCurves[curveIndex].endTempC;
                float endEnergy = GraybodyEnergyForTemperature(endTemp, info);

                float u0 = info.geminiUInverseCurves[curveIndex].U0;
                float u1 = info.geminiUInverseCurves[curveIndex].U1;
                float u2 = info.geminiUInverseCurves[curveIndex].U2;
                float u1Squared = u1 * u1;
                float negU1 = -u1;
                float TwoU2 = (u2 * 2.0f);
                float FourU2 = (4.0f * u2);
                // u2*T^2 + u1*T + u0 = E is solved for T by the positive root, T = (-u1 +
                // sqrt(u1^2 - 4*u2*(u0 - E))) / (2*u2). This part does not depend on E.
                float uUnderRadical = (u1Squared - (FourU2 * u0));

                for (int energyValue = minEnergy; energyValue <= maxEnergy; energyValue++)
                {
                    try
                    {
                        // Find the range of inverse curves that includes this energy value.
                        while (energyValue > endEnergy)
                        {
                            // Curves are walked forward only, so the curve list must be in
                            // increasing temperature order for each energy to find its own curve.
                            curveIndex++;
                            if (curveIndex >= cCurves)
                            {
                                // Past the last curve, the last curve's coefficients keep being
                                // used for the remaining energies.
                                break;
                            }

                            // Get the next set of parameters to run the computation.
                            startTemp = info.geminiUInverseCurves[curveIndex].startTempC;
                            endTemp = info.geminiUInverseCurves[curveIndex].endTempC;
                            endEnergy = GraybodyEnergyForTemperature(endTemp, info);


                            u0 = info.geminiUInverseCurves[curveIndex].U0;
                            u1 = info.geminiUInverseCurves[curveIndex].U1;
                            u2 = info.geminiUInverseCurves[curveIndex].U2;
                            u1Squared = u1 * u1;
                            negU1 = -u1;
                            TwoU2 = (u2 * 2.0f);
                            FourU2 = (4.0f * u2);
                            uUnderRadical = (u1Squared - (FourU2 * u0));
                        }

                        //adjust pixelData for emissivity and background and transmission correction
                        float pixelData = (float)(((energyValue - bgCorrection) / em));
                        float TemperatureC = (float)((negU1 + (float)Math.Sqrt(uUnderRadical + (FourU2 * pixelData))) / TwoU2);

                        // A negative radicand gives NaN; such entries take the curve's start
                        // temperature.
                        if (double.IsNaN(TemperatureC))
                        {
                            TemperatureC = startTemp;
                        }

                        // A failure here is swallowed and leaves that entry at 0.
                        results[energyValue - i] = (float)TemperatureC;
                    }
                    catch (Exception exc)
                    {
                    }
                }

                // The cache keeps its own copy so that callers changing the returned array cannot
                // corrupt it.
                r.energyToTempTable = (float[])results.Clone();
                _energyToTempTables[key] = r;
            }
            else
            {
                minEnergy = result.minEnergy;
                maxEnergy = result.maxEnergy;
                results = (float[])result.energyToTempTable.Clone();
            }

            return results;
        }

        /// <summary>
        /// Given a raw data temperature, return the temperature value
        /// using the provided data.
        /// </summary>
        /// <param name="energyValue"></param>
        /// <param name="calRange"></param>
        /// <returns></returns>
        private float TemperatureForGraybodyEnergy(int energyValue, CALIBRATION_RANGE_INFO_VGPB calRange)
        {
            // Searches the curves in order, and the first curve whose energy span contains the
            // value wins. An energy outside every curve returns 0°C.
            float temperature = 0.0f;
            for (int i = 0; i < calRange.geminiUInverseCurves.Count; i++)
            {
                GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB curve = calRange.geminiUInverseCurves[i];
                float startTemp = calRange.geminiUInverseCurves[i].startTempC;
                float endTemp = calRange.geminiUInverseCurves[i].endTempC;
                float startEnergy = GraybodyEnergyForTemperature(startTemp, calRange);
                float endEnergy = GraybodyEnergyForTemperature(endTemp, calRange);

                if (startEnergy <= energyValue && endEnergy >= energyValue)
                {
                    float u0 = curve.U0;
                    float u1 = curve.U1;
                    float u2 = curve.U2;
                    float u1Squared = u1 * u1;
                    float negU1 = -u1;
                    float TwoU2 = (u2 * 2.0f);
                    float FourU2 = (4.0f * u2);
                    float uUnderRadical = (u1Squared - (FourU2 * u0));

                    // The same positive-root inverse as the table builder. No emissivity or
                    // background is applied here.
                    temperature = (float)((negU1 + (float)Math.Sqrt(uUnderRadical + (FourU2 * energyValue))) / TwoU2);

                    break;
                }
            }

            return temperature;
        }

        /// <summary>
        /// Given the temperature value, return a graybody energy number
        /// useful for indexing the wavelength curves.
        /// </summary>
        /// <param name="temperatureValueCelsius"></param>
        /// <param name="calRange"></param>
        /// <returns></returns>
        public static int GraybodyEnergyForTemperature(double temperatureValueCelsius, CALIBRATION_RANGE_INFO_VGPB calRange)
        {
            // A temperature outside every curve's range returns energy 0.
            int energyValue = 0;

            int temperatureCurveCount = calRange.geminiUInverseCurves.Count;

            // find the pair of Inverse Curve data where the temp falls in the set range (startTempC and endTempC)
            for (int i = 0; i < temperatureCurveCount; i++)
            {
                GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB c = calRange.geminiUInverseCurves[i];
                if ((c.startTempC <= temperatureValueCelsius) && (c.endTempC >= temperatureValueCelsius))
                {
                    // regardless of software using per-file-range values as in IRSource, or per fixed range as in IRAccess, do not use u3 
                    // here because IRAccess does not provide it, and the equation works because it has no S-Bar term and only the first u3 
                    // value will do PROVIDED it is used for all temps in the range.

                    energyValue = (int)Math.Round((double)((c.U2 * (float)temperatureValueCelsius + c.U1) * (float)temperatureValueCelsius + c.U0));
                    break;
                }
            }

            return energyValue;
        }

        /// <summary>
        /// Returns minimum and maximum IR data frame values.
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="minFrameValue"></param>
        /// <param name="maxFrameValue"></param>
        /// <returns></returns>
        /// <remarks>Always returns specified min/max pixel value.</remarks>
        public bool GetMinMax(Selmetra.Thermography.IRAccess.Streaming.IRDataFrame_Streaming frame, out float minFrameValue, out float maxFrameValue)
        {
            // With null ebtInfo the defaults below apply: em 1, background 20°C, tr 1.
            return GetMinMax(frame, out minFrameValue, out maxFrameValue, null);
        }

        public bool GetMinMax(Selmetra.Thermography.IRAccess.Streaming.IRDataFrame_Streaming frame, out float minFrameValue, out float maxFrameValue, EmissivityBGTempTransmission ebtInfo)
        {
            bool bResults = false;

            // find min/max raw data values
            if (frame != null)
            {
                int minFrameEnergy = 0;
                int maxFrameEnergy = 0;

                // Always false, so both overloads return false whenever a frame is given.
                bResults = this.GetMinMax_Internal(frame, out minFrameEnergy, out maxFrameEnergy);

                // defaults when no emissivity/background/transmission info is given
                double em = 1.0;
                double bgTempC = 20.0;
                double tr = 1.0;
                if (ebtInfo != null)
                {
                    em = ebtInfo.GetEmissivity();
                    bgTempC = ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius);
                    tr = ebtInfo.GetTransmissionCorrectionCoefficient();
                }

                //calculate converted temperatures
                minFrameValue = (float)ComputeTempC(frame.CalRangeIndex, minFrameEnergy, em, bgTempC, tr);
                maxFrameValue = (float)ComputeTempC(frame.CalRangeIndex, maxFrameEnergy, em, bgTempC, tr);
            }
            else
            {
                // An agreed "no data" value just below absolute zero, returned when there is no
                // frame.
                minFrameValue = -274.15f;
                maxFrameValue = -274.15f;
                return bResults;
            }

            // clip results to range limits

            CALIBRATION_RANGE_INFO_VGPB info = _calibrationData[frame.CalRangeIndex];

            if (float.IsNaN(minFrameValue))
            {
                // A NaN result is replaced by the range limit on that side before clipping.
                minFrameValue = (float)(info.minDisplayableTempC);
            }

            if (float.IsNaN(maxFrameValue))
            {
                maxFrameValue = (float)(info.maxDisplayableTempC);
            }

            // Clips to the displayable range, so out-of-range or 0°C fallbacks are pulled to the
            // nearest limit.
            minFrameValue = (float)Math.Max(minFrameValue, info.minDisplayableTempC);
            maxFrameValue = (float)Math.Min(maxFrameValue, info.maxDisplayableTempC);

            return bResults;
        }

        /// <summary>
        /// Returns the current frame data min/max pixel values, no adjustment
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="minFrameEnergy"></param>
        /// <param name="maxFrameEnergy"></param>
        /// <returns></returns>
        private bool GetMinMax_Internal(Selmetra.Thermography.IRAccess.Streaming.IRDataFrame_Streaming frame, out int minFrameEnergy, out int maxFrameEnergy)
        {
            bool bResults = false;

            // An empty frame leaves these as int.MaxValue and int.MinValue.
            minFrameEnergy = int.MaxValue;
            maxFrameEnergy = int.MinValue;

            // The 2-D array is indexed [col, row], unlike the jagged [y][x] arrays used elsewhere.
            int[,] frameData = frame.PixelData;
            int irWidthInPixels = frame.IRDataWidth;
            int irHeightInPixels = frame.IRDataHeight;

            for (int row = 0; row < irHeightInPixels; ++row)
            {
                for (int col = 0; col < irWidthInPixels; ++col)
                {
                    int pixelValue = frameData[col, row];

                    if (pixelValue > maxFrameEnergy)
                    {
                        maxFrameEnergy = pixelValue;
                    }

                    if (pixelValue < minFrameEnergy)
                    {
                        minFrameEnergy = pixelValue;
                    }
                }
            }

            // Always false; callers cannot use it to tell success.
            return bResults;
        }

        /// <summary>
        /// Given the pre-adjusted photon count on the camera's sensor, calculate what the desired recorded
        /// counts would be.  This is a reverse of what needs to happen to load a BMD.
        /// </summary>
        /// <param name="Pmeasured"></param>
        /// <param name="em"></param>
        /// <param name="bgTempC"></param>
        /// <param name="tr"></param>
        /// <returns></returns>
        public int ComputePMeasured(int calRangeIndex, double tempC, double em, double bgTempC, double tr)
        {
            // Forward model: turns a true temperature into the raw count the sensor would record
            // with the given em, tr and background. The result is clamped to 0..65535.
            bool bEmIsOne = false;
            bool bTrIsOne = false;

            CALIBRATION_RANGE_INFO_VGPB range = _calibrationData[calRangeIndex];

            float PBaselineTemperature = GraybodyEnergyForTemperature(tempC, range);

            #region Attempt to deal with special cases in order to speed up calculation.
            // The below section handles the section of formula that deals with "U" and determining whether it's equal to one.
            if (bEmIsOne = em == 1d)
            {
                // With em and tr both 1 the baseline energy is the answer. The assignment inside
                // the condition also sets the flag used below.
                if (bTrIsOne = tr == 1d)
                {
                    if (PBaselineTemperature >= 0)
                    {
                        // Adds 0.5 before Math.Round, which rounds banker's style on top, so
                        // positive values are biased upward. Example: 2040.4 becomes 2040.9 and
                        // rounds to 2041. ComputeTempC applies the same bias, and the two must
                        // match.
                        PBaselineTemperature += 0.5f;
                    }
                    return (int)(Math.Round(Math.Max(0f,
                                   Math.Min(65535f,
                                       PBaselineTemperature
                                   )
                               )
                           )
                    );
                }
            }
            #endregion

            // tr is not tested when em is not 1, so bTrIsOne stays false and the general formula
            // handles that case even when tr is 1.
            float PBackgroundTemperature = GraybodyEnergyForTemperature(bgTempC, range); 

            float pMeasured;

            if (bEmIsOne)                                                           // U = tr => PMeasured = tr * (P(baseline) + (1/tr)(1-tr)*PBackgroundTemp)
            {
                float u = 1f / (float)tr;
                float oneMinusTr = 1f - (float)tr;
                pMeasured = ((PBaselineTemperature + (u * oneMinusTr * PBackgroundTemperature)) * (float)tr);
            } else if (bTrIsOne)                                                    // U = em => PMeasured = em * (P(baseline) + (1/em)(1-em)*PBackgroundTemp)
            {
                float u = 1f / (float)em;
                float oneMinusEm = 1f - (float)em;
                pMeasured = ((PBaselineTemperature + (u * oneMinusEm * PBackgroundTemperature)) * (float)em);
            }
            else                                                                    // Standard formula
            {
                float temp_1 = 1f / (float)tr;
                float temp_1_oneMinusTr = 1f - (float)tr;
                float temp_2 = 1f / (float)em;
                float temp_2_oneMinusEm = 1f - (float)em;
                // PMeasured = em * tr * P(baseline) + (1/tr)(1-tr)*PBackgroundTemp + (1/em*PBackgroundTemp) - em * (1/em)(1-em)*PBackgroundTemp
                pMeasured = ((PBaselineTemperature + (temp_2 * temp_1 * temp_1_oneMinusTr * PBackgroundTemperature)
                                                   + (temp_2 * temp_2_oneMinusEm * PBackgroundTemperature)) * (float)em * (float)tr);
            }

            if (pMeasured >= 0)
            {
                pMeasured += 0.5f;
            }

            // The int cast comes before the clamp, so very large values can overflow before
            // clamping.
            return Math.Max(0, Math.Min(65535, (int)(Math.Round(pMeasured))));
        }

        /// <summary>
        /// Given the camera recorded data and optional bgTemp, tr, and/or em, calculate the temperature the 
        /// data represents.
        /// </summary>
        /// <param name="Pmeasured"></param>
        /// <param name="em"></param>
        /// <param name="bgTempC"></param>
        /// <param name="tr"></param>
        /// <returns></returns>
        public double ComputeTempC(int calRangeIndex, int Pmeasured, double em, double bgTempC, double tr)
        {
            // Inverse of ComputePMeasured: removes the em/tr/background terms from a raw count,
            // then looks up the curve temperature. An unknown range throws.
            CALIBRATION_RANGE_INFO_VGPB range = _calibrationData[calRangeIndex];

            bool bEmIsOne = false;
            bool bTrIsOne = false;

            float PBackgroundTemperature;

            float PBaselineTemperature;

            // The && short-circuits, so bTrIsOne is set only when em is 1; when em is not 1, the
            // general branch runs even if tr is 1.
            if ((bEmIsOne = em == 1d) && (bTrIsOne = tr == 1d))                     // U = 1 => PBaselineTemperature = PMeasured
            {
                PBaselineTemperature = (float)Pmeasured;
            }
            else
            {
                PBackgroundTemperature = GraybodyEnergyForTemperature(bgTempC, range);     // Use this twice below, so do set once.

                // The sensor's raw readings are: PMeasured = em * tr * P(baseline) + (1/tr)(1-tr)*PBackgroundTemp + (1/em*PBackgroundTemp) - em * (1/em)(1-em)*PBackgroundTemp
                // We need to solve for P(baseline) and apply tr=1, em=1, PBackgroundTemp=0
                if (bEmIsOne)                                                       // Only tr != 1
                {
                    float temp_tr = 1f / (float)tr;
                    float temp_1_minus_tr = 1f - (float)tr;
                    PBaselineTemperature = (float)Pmeasured * temp_tr - (temp_tr * temp_1_minus_tr * PBackgroundTemperature);
                }
                else if (bTrIsOne)                                                  // Only em != 1
                {
                    float temp_em = 1f / (float)em;
                    float temp_1_minus_em = 1f - (float)em;
                    PBaselineTemperature = (float)Pmeasured * temp_em - (temp_em * temp_1_minus_em * PBackgroundTemperature);
                }
                else                                                               // both e != 1 and tr != 1.
                {
                    float temp_tr = 1f / (float)tr;
                    float temp_1_minus_tr = 1f - (float)tr;
                    float temp_em = 1f / (float)em;
                    float temp_1_minus_em = 1f - (float)em;

                    PBaselineTemperature = (temp_tr * temp_em * (float)Pmeasured - temp_tr * temp_em * temp_1_minus_tr * PBackgroundTemperature - temp_em * temp_1_minus_em * PBackgroundTemperature);
                }
            }

            // The same +0.5-then-round bias as ComputePMeasured, so a round trip maps back to the
            // same count.
            int PWithAdjustments = (int)(Math.Round(PBaselineTemperature >= 0f ? PBaselineTemperature + 0.5f : PBaselineTemperature));
            // A count outside every curve gives 0°C, which GetMinMax then clips to the displayable
            // range.
            float temperatureForGraybodyEnergyValue = TemperatureForGraybodyEnergy(PWithAdjustments, range);

            return temperatureForGraybodyEnergyValue;
        }

        /// <summary>
        /// Cache key built from the range and the EBT values at two decimals (background at
        /// 0000.00). Nearer values share a table, for example em 0.951 and 0.949 both give "0.95".
        /// Transmission and humidity transmission are run together with no separator between them.
        /// </summary>
        private string GetKeyForData(int calRangeIndex, EmissivityBGTempTransmission ebtInfo)
        {
            StringBuilder results = new StringBuilder();

            results.Append(calRangeIndex.ToString("0") + ",");

            if (ebtInfo != null)
            {
                results.Append(ebtInfo.GetEmissivity().ToString("0.00") + ",");
                results.Append(ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius).ToString("0000.00") + ",");
                results.Append(ebtInfo.GetTransmissionCorrectionCoefficient().ToString("0.00"));
                results.Append(ebtInfo.GetHumidityTransmission().ToString("0.00"));
            }
            return results.ToString();
        }

        public class EnergyToTempTableRecord
        {
            /// <summary>
            /// Energy at table index 0.
            /// </summary>
            public Int32 minEnergy;
            public float[] energyToTempTable;
            /// <summary>
            /// Inclusive upper energy; the 65535 default is replaced whenever a table is built.
            /// </summary>
            public Int32 maxEnergy = 65535;

            public EnergyToTempTableRecord()
            {
            }
        }

    }
}
