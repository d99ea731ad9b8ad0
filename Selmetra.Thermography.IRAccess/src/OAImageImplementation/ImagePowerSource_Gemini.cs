/*
 * Turns energy values from an ImageEnergySource into temperature-like normalized power values,
 * using Gemini calibration data. Each calibration range holds a list of curves, and each curve
 * gives energy as Z = U0 + U1·T + U2·T² over a temperature span. GetEnergyToNormalizedPowerTable
 * inverts these curves into a lookup table indexed by energy minus minEnergy and caches it per
 * range index. The lookup methods map whole matrices, single pixels or frame minima and maxima
 * through that table. ComputePMeasured and ComputeTempC convert between object temperature and
 * measured energy with emissivity, background temperature and transmission applied.
 */
using System.Collections.Generic;
using System.Drawing;

using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;

using System;
using Selmetra.Thermography.IRAccess.OAImageImplementation;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{

    public class ImagePowerSource_Gemini : ImagePixelValue_NormalizedPower_Helper
    {
        /// <summary>
        /// Supplies every energy value; when null, the Get methods return null, NaN or the display
        /// limits.
        /// </summary>
        ImageEnergySource _energyDataSource = null;

        /// <summary>
        /// Range list indexed by calRangeIndex in every table and conversion method.
        /// </summary>
        private Selmetra.Thermography.IRAccess.ProtocolBuffers.CALIBRATION_DATA_VGPB _calibrationData = null;
        /// <summary>
        /// Built from _calibrationData in New; GetMinMax takes the display range limits from it.
        /// </summary>
        CalibrationInfo _cal = null;

        /// <summary>
        /// The constructor is protected, so instances come from here, and the calibration wrapper
        /// is built once at creation.
        /// </summary>
        public static ImageNormalizedPowerSource New(ImageEnergySource energyDataSource, CALIBRATION_DATA_VGPB calibrationData)
        {

            ImagePowerSource_Gemini result = new ImagePowerSource_Gemini();
            result._energyDataSource = energyDataSource;
            result._calibrationData = calibrationData;
            result._cal = IRCalData_Factory.New(result._calibrationData);
            return result as ImageNormalizedPowerSource;
        }

        /// <summary>
        /// Tables keyed by GetKeyForData; entries are added only by
        /// GetEnergyToNormalizedPowerTable.
        /// </summary>
        Dictionary<String, EnergyToTempTableRecord> _energyToTempTables = new Dictionary<string, EnergyToTempTableRecord>();


        /// <summary>
        /// Points the base helper's DataSource at this instance.
        /// </summary>
        protected ImagePowerSource_Gemini()
            : base()
        {
            this.DataSource = this;
        }

        /// <summary>
        /// Reads the energy matrix together with its calibration range index, then maps each pixel
        /// through that range's table.
        /// </summary>
        public float[,] GetNormalizedPowerValues(int frameIndex, bool scaledToPIPDimensions)
        {
            float[,] result = null;

            if (_energyDataSource != null)
            {
                int irScaleFactor = 1;
                int calRangeIndex = 0;
                int[,] data = this._energyDataSource.GetEnergyValues(frameIndex, scaledToPIPDimensions, out irScaleFactor, out calRangeIndex);
                result = LookupNormalizedPowerValues(calRangeIndex, data);
            }

            return result;
        }

        /// <summary>
        /// Passes null as the EBT settings to the energy source.
        /// </summary>
        public float[,] GetNormalizedPowerValues(int frameIndex, System.Drawing.Rectangle region)
        {
            float[,] result = null;

            if (_energyDataSource != null)
            {
                int irScaleFactor = 1;
                int calRangeIndex = 0;
                int[,] data = _energyDataSource.GetEnergyValues(frameIndex, region, null, out irScaleFactor, out calRangeIndex);
                result = LookupNormalizedPowerValues(calRangeIndex, data);
            }
            return result;
        }

        /// <summary>
        /// Single-pixel form; NaN when there is no energy source.
        /// </summary>
        public float GetNormalizedPowerValue(int frameIndex, System.Drawing.Point p)
        {
            float result = float.NaN;

            if (_energyDataSource != null)
            {
                int irScaleFactor = 1;
                int calRangeIndex = 0;
                int data = this._energyDataSource.GetEnergyValue(frameIndex, p, null, out irScaleFactor, out calRangeIndex);
                result = LookupNormalizedPowerValue(calRangeIndex, data);
            }
            return result;
        }

        public static bool AdjustForEBT(ref int[,] pmatrix, EmissivityBGTempTransmission ebtInfo, int minEnergy, int maxEnergy, CALIBRATION_RANGE_INFO_VGPB currentCalRange)
        {
            return false;
        }


        /// <summary>
        /// The table index is energy minus minEnergy. Values below the table give the first entry
        /// minus 1, and values past the end give the last entry plus 1. Example: with minEnergy
        /// 1000 and 501 entries, 998 gives table[0] - 1, 1200 gives table[200], and 1600 gives
        /// table[500] + 1.
        /// </summary>
        private float LookupNormalizedPowerValue(int calRangeIndex, int pixelEnergyValue)
        {
            float result = float.NaN;

            EnergyToTempTableRecord cachedTableData = this.EnergyToNormalizedPowerTable(calRangeIndex);
            float[] energyToTempTable = cachedTableData.energyToTempTable;
            int energyTableDimension = energyToTempTable.Length;

            int index = pixelEnergyValue - cachedTableData.minEnergy;
            if (index < 0)
            {
                result = energyToTempTable[0] - 1;
            }
            else if (index < (energyToTempTable.Length))
            {
                result = energyToTempTable[index];
            }
            else
            {
                result = energyToTempTable[energyToTempTable.Length-1] + 1;
            }

            return result;
        }


        /// <summary>
        /// Applies the single-value rule to each element. The result keeps the input's [row, col]
        /// shape, with rows from dimension 0 and columns from dimension 1; null input gives null.
        /// </summary>
        private float[,] LookupNormalizedPowerValues(int calRangeIndex, int[,] pixelEnergyValues)
        {
            float[,] result = null;

            EnergyToTempTableRecord cachedTableData = this.EnergyToNormalizedPowerTable(calRangeIndex);

            float[] energyToTempTable = cachedTableData.energyToTempTable;
            int energyTableDimension = energyToTempTable.Length;

            if ((pixelEnergyValues != null) && (energyToTempTable != null))
            {
                int width = pixelEnergyValues.GetLength(1);
                int height = pixelEnergyValues.GetLength(0);

                result = new float[height, width];

                for (int col = 0; col < width; col++)
                {
                    for (int row = 0; row < height; row++)
                    {
                        int index = pixelEnergyValues[row, col] - cachedTableData.minEnergy;
                        if ((index >= 0) && (index < energyTableDimension))
                        {
                            result[row, col] = energyToTempTable[index];
                        }
                        else if (index < 0)
                        {
                            result[row, col] = energyToTempTable[0] - 1;
                        }
                        else // index >= energyTableDimension
                        {
                            result[row, col] = energyToTempTable[energyTableDimension - 1] + 1;
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Returns the cached record for the range, or builds one through
        /// GetEnergyToNormalizedPowerTable. That method also stores the record, so a second call
        /// for the same range hits the cache.
        /// </summary>
        private EnergyToTempTableRecord EnergyToNormalizedPowerTable(int calRangeIndex)
        {
            if (this._energyToTempTables == null)
            {
                _energyToTempTables = new Dictionary<string, EnergyToTempTableRecord>();
            }

            String key = this.GetKeyForData(calRangeIndex);
            EnergyToTempTableRecord cachedTemperatureTable = null;
            if (!_energyToTempTables.TryGetValue(key, out cachedTemperatureTable))
            {
                cachedTemperatureTable = new EnergyToTempTableRecord();
                cachedTemperatureTable.energyToTempTable = GetEnergyToNormalizedPowerTable(calRangeIndex, out cachedTemperatureTable.minEnergy, out cachedTemperatureTable.maxEnergy);
            }

            return cachedTemperatureTable;
        }
        /// <summary>
        /// Energies span from the energy of minDisplayableTempC minus 1°C up to the energy of
        /// maxDisplayableTempC plus 1, giving max - min + 1 entries. GraybodyEnergyForTemperature
        /// returns 0 for a temperature no curve covers, so such an end yields energy 0. Both
        /// branches return a clone, and the cached record holds its own clone, so callers cannot
        /// change the cache.
        /// </summary>
        public float[] GetEnergyToNormalizedPowerTable(int calRangeIndex, out int minEnergy, out int maxEnergy)
        {
            float[] result = null;

            String key = this.GetKeyForData(calRangeIndex);
            EnergyToTempTableRecord cachedTemperatureTable = null;

            if (!_energyToTempTables.TryGetValue(key, out cachedTemperatureTable) || (cachedTemperatureTable == null))
            {
                EnergyToTempTableRecord rec = new EnergyToTempTableRecord();
                CALIBRATION_RANGE_INFO_VGPB range = this._calibrationData.calRangesInfo[calRangeIndex];

                float minT = range.minDisplayableTempC;
                float maxT = range.maxDisplayableTempC;
                minT = minT - 1.0f;


                rec.minEnergy = (int)GraybodyEnergyForTemperature(minT, range);
                rec.maxEnergy = (int)GraybodyEnergyForTemperature(maxT, range);
                rec.maxEnergy = rec.maxEnergy + 1;

                minEnergy = (int)rec.minEnergy;
                maxEnergy = (int)rec.maxEnergy;


                result = new float[(int)(maxEnergy - minEnergy + 1)];

                // Z = U0 + U1 * T + U2 * T^2
                // T = {(-U1 +sqrt (U1^2 - 4 * U2 * (U0 - Z)))} / (2 * U2)

                int firstEnergy = (int)minEnergy;
                // Entries are offset from minEnergy, the same offset the lookups use, including
                // when minEnergy is negative.

                int curves = range.geminiUInverseCurves.Count;
                // Energies are walked upward from minEnergy, starting on curve 0 and moving to the
                // next curve whenever Z passes the energy at the current curve's end temperature.
                int whichCurve = 0;

                float startTempC = range.geminiUInverseCurves[whichCurve].startTempC;
                float endTempC = range.geminiUInverseCurves[whichCurve].endTempC;
                GraybodyEnergyForTemperature(startTempC, range);
                float endTempI = GraybodyEnergyForTemperature(endTempC, range);

                float U0 = range.geminiUInverseCurves[whichCurve].U0;
                float U1 = range.geminiUInverseCurves[whichCurve].U1;
                float U2 = range.geminiUInverseCurves[whichCurve].U2;


                float tInit = U1 * U1;
                float t1 = -U1;
                float U2x2 = U2 * 2;
                float U2x4 = 4 * U2;
                // additionalSqrt is U1² − 4·U2·U0, so the discriminant for energy Z is
                // additionalSqrt + 4·U2·Z. Example: U0 = 100, U1 = 10, U2 = 1 gives Z = 700 at
                // 20°C, and (−10 + √(100 − 400 + 2800)) / 2 = (−10 + 50) / 2 = 20.
                float additionalSqrt = tInit - (U2x4 * U0);

                for (int Z = (int)minEnergy; Z <= (int)maxEnergy; Z++)
                {
                    // An exception for one energy leaves its entry at 0, and the loop continues
                    // with the next energy.
                    try
                    {
                        // Once the curves run out, the break leaves the last curve's coefficients
                        // in place, so higher energies still use its formula.
                        while (Z > endTempI)
                        {
                            whichCurve++;
                            if (whichCurve >= curves)
                            {
                                break;
                            }
                            startTempC = range.geminiUInverseCurves[whichCurve].startTempC;
                            endTempC = range.geminiUInverseCurves[whichCurve].endTempC;
                            GraybodyEnergyForTemperature(startTempC, range);
                            endTempI = GraybodyEnergyForTemperature(endTempC, range);

                            U0 = range.geminiUInverseCurves[whichCurve].U0;
                            U1 = range.geminiUInverseCurves[whichCurve].U1;
                            U2 = range.geminiUInverseCurves[whichCurve].U2;


                            tInit = U1 * U1;
                            t1 = -U1;
                            U2x2 = U2 * 2;
                            U2x4 = 4 * U2;
                            additionalSqrt = tInit - (U2x4 * U0);
                        }

                        float tempC = (t1 + (float)Math.Sqrt(additionalSqrt + (U2x4 * Z))) / U2x2;
                        // A negative discriminant gives NaN, which is replaced by the start
                        // temperature of the current curve.
                        if (float.IsNaN(tempC))
                        {
                            tempC = startTempC;
                        }
                        result[Z - firstEnergy] = tempC;
                    }
                    catch (Exception)
                    {

                    }
                }

                // Stored under the range key so that later calls and EnergyToNormalizedPowerTable
                // reuse it.
                rec.energyToTempTable = (float[])result.Clone();
                _energyToTempTables[key] = rec;
            }
            else
            {
                minEnergy = cachedTemperatureTable.minEnergy;
                maxEnergy = cachedTemperatureTable.maxEnergy;
                result = (float[])(cachedTemperatureTable.energyToTempTable.Clone());
            }

            return result;
        }

        /// <summary>
        /// Uses the first curve whose energy span contains energyValue, where the span runs from
        /// the energy at the curve's start temperature to the energy at its end temperature. It
        /// solves that curve's quadratic for temperature, and returns 0 when no curve matches.
        /// </summary>
        private float TemperatureForGraybodyEnergy(int energyValue, CALIBRATION_RANGE_INFO_VGPB calRange)
        {
            float result = 0;

            for (int curveIndex = 0; curveIndex < calRange.geminiUInverseCurves.Count; curveIndex++)
            {
                Selmetra.Thermography.IRAccess.ProtocolBuffers.GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB curveDesc = calRange.geminiUInverseCurves[curveIndex];

                float startTempC = calRange.geminiUInverseCurves[curveIndex].startTempC;
                float endTempC = calRange.geminiUInverseCurves[curveIndex].endTempC;

                float startTempI = GraybodyEnergyForTemperature(startTempC, calRange);
                float endTempI = GraybodyEnergyForTemperature(endTempC, calRange);
                if ((startTempI <= energyValue) && (endTempI >= energyValue))
                {

                    float U0 = curveDesc.U0;
                    float U1 = curveDesc.U1;
                    float U2 = curveDesc.U2;


                    float tInit = U1 * U1;
                    float t1 = -U1;
                    float U2x2 = U2 * 2;
                    float U2x4 = 4 * U2;
                    float additionalSqrt = tInit - (U2x4 * U0);

                    result = (t1 + (float)Math.Sqrt(additionalSqrt + (U2x4 * energyValue))) / (U2x2);
                    break;
                }
            }

            return result;
        }


        /// <summary>
        /// Evaluates U0 + U1·T + U2·T² in nested form on the first curve whose temperature span
        /// includes the input, rounded to the nearest integer; 0 when none does. With U0 = 100, U1
        /// = 10, U2 = 1, 20°C gives 700.
        /// </summary>
        public static int GraybodyEnergyForTemperature(double temperatureValueCelsius, CALIBRATION_RANGE_INFO_VGPB calRange)
        {
            int result = 0;

            for (int curveIndex = 0; curveIndex < calRange.geminiUInverseCurves.Count; curveIndex++)
            {
                Selmetra.Thermography.IRAccess.ProtocolBuffers.GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB curveDesc = calRange.geminiUInverseCurves[curveIndex];

                if ((curveDesc.startTempC <= (temperatureValueCelsius)) && (curveDesc.endTempC >= (temperatureValueCelsius)))
                {
                    float tempC = (float)temperatureValueCelsius;
                    float energyVal = (tempC * curveDesc.U2 + curveDesc.U1) * tempC + curveDesc.U0;
                    int roundedEnergyVal = (int)Math.Round((double)energyVal);

                    result = roundedEnergyVal;
                    break;
                }
            }

            return result;
        }


        /// <summary>
        /// Maps the energy source's minimum and maximum through the table, replaces NaN with the
        /// calibration display limits, then clamps both into that display range. Without an energy
        /// source both values start at −274.15, and the clamp lifts the minimum to the display
        /// minimum. The return value is the source's own success flag, or false when there is no
        /// source.
        /// </summary>
        public bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue)
        {
            bool result = false;

            if (_energyDataSource != null)
            {
                int minEnergy = 0;
                int maxEnergy = 0;
                int calRangeIndex = 0;
                bool gotMinMax = _energyDataSource.GetMinMax(frameIndex, out minEnergy, out maxEnergy, out calRangeIndex);

                minFrameValue = this.LookupNormalizedPowerValue(calRangeIndex, minEnergy);
                maxFrameValue = this.LookupNormalizedPowerValue(calRangeIndex, maxEnergy);

                result = gotMinMax;
            }
            else
            {
                minFrameValue = -274.15F;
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

            minFrameValue = Math.Max(minFrameValue, (float)_cal.GetDisplayRangeMinTemp(TemperatureUnit.Celsius));
            maxFrameValue = Math.Min(maxFrameValue, (float)_cal.GetDisplayRangeMaxTemp(TemperatureUnit.Celsius));

            return result;
        }

        /// <summary>
        /// E is the curve energy of tempC and Ebg that of bgTempC. With em = tr = 1 the result is
        /// E, and em = 1 gives tr·E + (1 − tr)·Ebg. tr = 1 gives em·E + (1 − em)·Ebg, and otherwise
        /// the result is em·tr·E + (1 − tr)·Ebg + tr·(1 − em)·Ebg. Non-negative values get 0.5
        /// added before rounding, and the result is clamped to 0..65535. Example: E = 1000, Ebg =
        /// 500, em = 0.9, tr = 1 gives 950 before that step.
        /// </summary>
        public int ComputePMeasured(int calRangeIndex, double tempC, double em, double bgTempC, double tr)
        {
            bool emIsOne = false;
            bool trIsOne = false;

            CALIBRATION_RANGE_INFO_VGPB range = this._calibrationData.calRangesInfo[calRangeIndex];
            float result = (float)GraybodyEnergyForTemperature((double)tempC, range);

            if ((emIsOne = ((em == 1.0))) == true)
            {
                if ((trIsOne = ((tr == 1.0))) == true)
                {

                    if (result >= 0.0F)
                    {
                        result = result + 0.5F;
                    }

                    return (int)Math.Round(Math.Max(0.0F, Math.Min(65535.0F, result)));
                }
            }

            float eBg = (float)GraybodyEnergyForTemperature((double)bgTempC, range);
            float newEnergy;

            if (emIsOne)
            {
                float firstPart = 1.0f / (float)tr;
                float secondPart = ((float)(1.0f - (float)tr));
                newEnergy = ((float)(result + (firstPart * secondPart * (float)(eBg))) * (float)tr);
            }
            else if (trIsOne)
            {
                float firstPart = 1.0f / (float)em;
                float secondPart = (1.0f - (float)em);
                newEnergy = (float)(result + (firstPart * secondPart * eBg)) * ((float)em);
            }
            else
            {
                float firstPart = 1.0f / (float)tr;
                float secondPart = ((float)(1.0f - (float)tr));
                float thirdPart = 1.0f / (float)em;
                float fourthPart = (1.0f - (float)em);
                newEnergy = (float)((float)result + (float)(thirdPart * firstPart * secondPart * (float)(eBg)) + (thirdPart * fourthPart * eBg)) * (float)em * (float)tr;
            }

            if (newEnergy >= 0)
            {
                newEnergy += 0.5f;
            }

            return Math.Max(0, Math.Min(65535, (int)Math.Round(newEnergy)));
        }


        /// <summary>
        /// Removes the background share and divides by em and tr to recover the object energy,
        /// rounds it, and solves the curve for temperature. Example: Pmeasured = 950, Ebg = 500, em
        /// = 0.9, tr = 1 gives 950/0.9 − (0.1/0.9)·500 = 1000. When em and tr both equal 1, the
        /// background lookup is skipped.
        /// </summary>
        public double ComputeTempC(int calRangeIndex, int Pmeasured, double em, double bgTempC, double tr)
        {
            CALIBRATION_RANGE_INFO_VGPB range = this._calibrationData.calRangesInfo[calRangeIndex];

            bool emIsOne = false;
            bool trIsOne = false;
            float eBg;
            float newEnergy;
            if ((emIsOne = (em == 1.0)) && (trIsOne = (tr == 1.0)))
            {
                newEnergy = (int)(Pmeasured);
            }
            else
            {
                eBg = (float)GraybodyEnergyForTemperature((double)bgTempC, range);

                if (emIsOne)
                {
                    float firstPart = 1.0f / (float)tr;
                    float secondPart = (1.0f - (float)tr);
                    newEnergy = (Pmeasured * firstPart - (firstPart * secondPart * eBg));
                }
                else if (trIsOne)
                {
                    float firstPart = 1.0f / (float)em;
                    float secondPart = (1.0f - (float)em);
                    newEnergy = (Pmeasured * firstPart - (firstPart * secondPart * eBg));
                }
                else
                {
                    float firstPart = 1.0f / (float)tr;
                    float secondPart = (1.0f - (float)tr);
                    float thirdPart = 1.0f / (float)em;
                    float fourthPart = (1.0f - (float)em);
                    newEnergy = firstPart * thirdPart * Pmeasured - (firstPart * thirdPart * secondPart * eBg) - (thirdPart * fourthPart * eBg);
                }
            }

            int result = (int)Math.Round(newEnergy >= 0 ? newEnergy + 0.5f : newEnergy);

            return TemperatureForGraybodyEnergy(result, range);
        }


        /// <summary>
        /// The key is the index as an integer followed by a comma; range 2 gives "2,".
        /// </summary>
        private String GetKeyForData(int calRangeIndex)
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();

            s.Append(calRangeIndex.ToString("0") + ",");
            return s.ToString();
        }

        /// <summary>
        /// Cached table for one range, where entry i holds the value for energy minEnergy + i.
        /// </summary>
        public class EnergyToTempTableRecord
        {
            public int minEnergy = 0;
            public int maxEnergy = 65535;
            public float[] energyToTempTable = null;
        }
    }
}
