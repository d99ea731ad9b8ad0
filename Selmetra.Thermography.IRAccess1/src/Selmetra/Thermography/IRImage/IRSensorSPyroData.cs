/*
 * Reads IR sensor frames whose 16-bit pixels are signed, and turns a frame into a map of numbers
 * without using the temperature conversion table. BuildTempMap fetches a pixel map from
 * GetPixelDataMap and rewrites each integer slot in place as a float or double. Each value is
 * offset by firstSensorValueInConversionTable, and values outside the lowest and highest possible
 * sensor values are folded back in steps of 32767. The conversion-table hooks only record
 * parameters or return the raw sensor value, and per-index temperature is NaN. Min and max indices
 * found over the full frame are rebased to the requested area by ConvertMinMaxIndicesToArea.
 */
using mdr = global::System.Runtime.InteropServices;
using mds = global::System.Runtime.ExceptionServices;
using nfu = global::Selmetra.Thermography.IRData;
using nu = global::System.Drawing;
using sys1 = global::System;
using tl = global::Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IRImage
{
    internal abstract class IRSensorSPyroData : IRSensorPData
    {
        public override IR_SENSOR_DATA_TYPE GetIRSensorDataType()
        {
            return IR_SENSOR_DATA_TYPE.SPYRO_DATA_TYPE;
        }

        /// <summary>
        /// Reads the pixel as a signed 16-bit value at byte offset pixelIndex * 2 from the frame
        /// pointer; pixelIndex 5 reads bytes 10 and 11, and a stored 0xFFFF yields -1. The lookup's
        /// error code is not used here.
        /// </summary>
        public override unsafe int GetSensorValue_Energy(int frameIndex, int pixelIndex)
        {
            short* sensorData = default;
            int errRef = default;
            sensorData = this._sensorData.GetIRSensorDataPtrDirect(frameIndex, ref errRef);
            short* pixelPtr = default;
            pixelPtr = (short*)((byte*)sensorData + pixelIndex * 2);
            short val = default;
            val = *pixelPtr;
            return (int)val;
        }

        public override float GetEmissivity()
        {
            return this._sensorData2.GetEmissivity();
        }

        public override float GetBgTempC()
        {
            return this._sensorData2.GetBgTempC();
        }

        public virtual float GetTransmissionCorrectionCoefficient()
        {
            return this._sensorData2.GetTransmissionCorrectionCoefficient();
        }

        public override nfu.InterpolationScheme GetInterpolationScheme()
        {
            // Only image infos know the scheme.
            var radiometryInfo = this._radiometryInfo as Selmetra.Thermography.IRData.IIRImageInfoBase;
            if (null != radiometryInfo)
            {
                return radiometryInfo.GetInterpolationScheme();
            }

            // Reached when _radiometryInfo is null or not an IIRImageInfoBase.
            return nfu.InterpolationScheme.INTERP_LINEAR;
        }

        /// <summary>
        /// The conversionTable argument is not read here, so every output is the offset and folded
        /// sensor value, not a looked-up temperature.
        /// </summary>
        protected override unsafe tl.MemoryBlock BuildTempMap(int frameIndex, [mdr.MarshalAs(mdr.UnmanagedType.U1)] bool getPIPScaledData, [mdr.MarshalAs(mdr.UnmanagedType.U1)] bool tempInDoubles, ref nu.Rectangle areaOfInterest, float* conversionTable, int firstSensorValueInConversionTable, ref int err)
        {
            int delta = default;
            int* src_Ptr_AsInt32;
            long* dst_Ptr_AsInt64;
            long upperN;
            int n;
            int index;
            float* src_Ptr_AsTempC_AsFloat;
            double* dst_Ptr_AsTempC_AsDouble;
            int diff;
            ushort sensorValue;
            IR_SENSOR_DATA_TYPE sensorDataType = this.GetIRSensorDataType();
            // Each slot is 4 bytes for floats or 8 for doubles; this alignment goes to
            // GetPixelDataMap so each slot holds one integer sensor value that can be overwritten
            // in place.
            int valueByteAlignment = tempInDoubles ? 8 : 4;
            using (var tempMapTemp_ts0 = new ClrMarshal.MemoryBlockHandle())
            {
                tempMapTemp_ts0.reset(this.GetPixelDataMap(frameIndex, valueByteAlignment, getPIPScaledData, ref areaOfInterest, ref err));
                this.LoadFilteredMinMaxValues();
                // Both bounds come from the virtual sensor value getters called with -1, and the
                // loops below fold any value outside them back in.
                int lowestPossibleTempInC = this.GetLowestPossibleSensorValue(-1);
                int highestPossibleTempInC = this.GetHighestPossibleSensorValue(-1);
                // The pixel count comes from the block size: 800 allocated bytes with doubles
                // gives 100 slots, and an empty block skips the conversion.
                int numPixels = (int)(tempMapTemp_ts0.op_MemberSelection().GetNumAllocatedBytes() / (uint)valueByteAlignment);
                if (tempInDoubles)
                {
                    dst_Ptr_AsInt64 = (long*)tempMapTemp_ts0.op_MemberSelection().GetMemoryPtrDirect();
                    dst_Ptr_AsTempC_AsDouble = (double*)tempMapTemp_ts0.op_MemberSelection().GetMemoryPtrDirect();
                    if (0 < numPixels)
                    {
                        // delta is the byte distance between the integer and double views of the
                        // same block, so each result lands at the slot just read while the 8-byte
                        // stride stays in step.
                        delta = (int)((byte*)dst_Ptr_AsTempC_AsDouble - (byte*)dst_Ptr_AsInt64);
                        n = 0;
                        upperN = numPixels;
                        while (n < upperN)
                        {
                            // Only the low 16 bits of the 64-bit slot are kept; for SPYRO data
                            // they are reread as signed, so 0xFFFF becomes -1, while other types
                            // stay in 0 to 65535.
                            sensorValue = (ushort)(int)(*dst_Ptr_AsInt64);
                            diff = (sensorDataType == IR_SENSOR_DATA_TYPE.SPYRO_DATA_TYPE ? (int)(short)sensorValue : (int)sensorValue) - firstSensorValueInConversionTable;
                            // Negative offsets are kept and folded directly, as in the float path.
                            if (diff < 0)
                            {
                                index = diff;
                            }
                            else
                            {
                                index = diff;
                            }

                            // Folds a too-low index up by k * 32767 + 32767, where k = (lowest -
                            // index - 1) / 32767; with lowest -32767 and index -32768, k is 0 and
                            // the index becomes -1.
                            if (lowestPossibleTempInC > index)
                            {
                                index = (int)((uint)(lowestPossibleTempInC - index - 1) / 32767u) * 32767 + index + 32767;
                            }

                            // Folds a too-high index down by 32767 + k * 32767; with highest 32767
                            // and index 32768, k is 0 and the index becomes 1.
                            if (highestPossibleTempInC < index)
                            {
                                index = -32767 - (int)((uint)(index - highestPossibleTempInC - 1) / 32767u) * 32767 + index;
                            }

                            *(double*)((byte*)dst_Ptr_AsInt64 + delta) = index;
                            // Moves to the next 8-byte slot after the int index has been written
                            // back as a double.
                            dst_Ptr_AsInt64 = (long*)((byte*)dst_Ptr_AsInt64 + 8);
                            n = n + 1;
                        }
                    }
                }
                else
                {
                    src_Ptr_AsInt32 = (int*)tempMapTemp_ts0.op_MemberSelection().GetMemoryPtrDirect();
                    src_Ptr_AsTempC_AsFloat = (float*)tempMapTemp_ts0.op_MemberSelection().GetMemoryPtrDirect();
                    if (0 < numPixels)
                    {
                        delta = (int)((byte*)src_Ptr_AsTempC_AsFloat - (byte*)src_Ptr_AsInt32);
                        n = 0;
                        upperN = numPixels;
                        while (n < upperN)
                        {
                            // The float path takes the low 16 bits of each 32-bit slot, applies
                            // the same signed reading and folding as the double path, and writes a
                            // float into the same slot.
                            sensorValue = (ushort)(*src_Ptr_AsInt32);
                            diff = (sensorDataType == IR_SENSOR_DATA_TYPE.SPYRO_DATA_TYPE ? (int)(short)sensorValue : (int)sensorValue) - firstSensorValueInConversionTable;
                            if (lowestPossibleTempInC > diff)
                            {
                                diff = (int)((uint)(lowestPossibleTempInC - diff - 1) / 32767u) * 32767 + diff + 32767;
                            }

                            if (highestPossibleTempInC < diff)
                            {
                                diff = -32767 - (int)((uint)(diff - highestPossibleTempInC - 1) / 32767u) * 32767 + diff;
                            }

                            *(float*)((byte*)src_Ptr_AsInt32 + delta) = diff;
                            src_Ptr_AsInt32 = (int*)((byte*)src_Ptr_AsInt32 + 4);
                            n = n + 1;
                        }
                    }
                }

                // The conversion runs whatever err the map fetch set. Only a zero err hands the
                // block to the caller through release; otherwise the handle drops the block and
                // null is returned.
                if (0 == err)
                {
                    return tempMapTemp_ts0.release();
                }

                if (null != tempMapTemp_ts0.GetBlock())
                {
                    tempMapTemp_ts0.reset(null);
                }

                return null;
            }
        }

        /// <summary>
        /// Ignores the table and returns the raw signed value of the pixel, converted to float.
        /// </summary>
        protected override float GetTempCUsingTempConversionTable(int frameIndex, tl.CachedBuffer tempConversionTable, int pixelIndex)
        {
            return this.GetSensorValue_Energy(frameIndex, pixelIndex);
        }

        /// <summary>
        /// Only stores emissivity, transmission coefficient and background temperature in fields;
        /// the table buffer is left unchanged and 0 is returned.
        /// </summary>
        protected override int RecalcTempConversionTable(float em, float transmissionCoeff, float bgTempC, [mdr.MarshalAs(mdr.UnmanagedType.U1)] bool forceRecalc, tl.CachedBuffer tempConversionTable)
        {
            this._tempConversionTableEmissivity = em;
            this._tempConversionTableTransmissionCoefficient = transmissionCoeff;
            this._tempConversionTableBgTempC = bgTempC;
            return 0;
        }

        protected override unsafe int DetermineMinMaxOfArea(int frameIndex, nu.Rectangle sensorArea, ref int minValueIdx, ref int maxValueIdx)
        {
            short* sensorValues = default;
            int errRef = default;
            // Passes the whole frame's raw pointer on, and returns ConvertMinMaxIndicesToArea's
            // status unchanged.
            sensorValues = this._sensorData.GetIRSensorDataPtrDirect(frameIndex, ref errRef);
            return this.ConvertMinMaxIndicesToArea(sensorValues, sensorArea, ref minValueIdx, ref maxValueIdx);
        }

        public virtual int GetFilteredMinMaxValues(ref int minValue, ref int maxValue)
        {
            // Returns an inverted range, with min at the largest and max at the smallest allowed
            // sensor value (32767 and -32767 unless overridden), and status 0.
            minValue = this.MAX_SENSOR_VALUE();
            maxValue = this.MIN_SENSOR_VALUE();
            return 0;
        }

        public virtual int LoadFilteredMinMaxValues()
        {
            return 0;
        }

        public override int GetTempCByIndex(int frameIndex, int idx, ref float tempC)
        {
            // No per-index temperature is produced: tempC is NaN while the status is still 0.
            tempC = sys1.Single.NaN;
            return 0;
        }

        /// <summary>
        /// The signed range is symmetric, -32767 to 32767, so -32768 lies outside it.
        /// </summary>
        protected override int MIN_SENSOR_VALUE()
        {
            return -32767;
        }

        protected override int MAX_SENSOR_VALUE()
        {
            return 32767;
        }

        [mds.HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([mdr.MarshalAs(mdr.UnmanagedType.U1)] bool disposing)
        {
            // Both branches forward the flag to the base; the finally block still runs
            // base.Dispose(true) after the immediate return.
            if (disposing)
            {
                try
                {
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }

            base.Dispose(false);
            return;
        }

        /// <summary>
        /// FindMinMaxIndices gets the full sensor width and height, and its indices are treated as
        /// positions in the whole frame. Each is split into row = idx / _sensorWidth and column =
        /// idx - row * _sensorWidth, then rebased as column + Width * (row - Top) - Left. Sensor
        /// width 320 and idx 650 give row 2 and column 10; with Top 1, Left 5 and Width 100 the
        /// result is 10 + 100 - 5 = 105.
        /// </summary>
        public unsafe int ConvertMinMaxIndicesToArea(short* sensorValues, nu.Rectangle sensorArea, ref int minValueIdx, ref int maxValueIdx)
        {
            int swig_r = Module1.FindMinMaxIndices(sensorValues, this._sensorWidth, this._sensorHeight, sensorArea, ref minValueIdx, ref maxValueIdx);
            {
                int tmp_SWIG_0 = default, tmp_SWIG_1 = default, tmp_SWIG_2 = default, tmp_SWIG_3 = default, tmp_SWIG_4 = default;
                tmp_SWIG_0 = minValueIdx;
                tmp_SWIG_4 = this._sensorWidth;
                tmp_SWIG_3 = tmp_SWIG_0 / tmp_SWIG_4;
                tmp_SWIG_2 = tmp_SWIG_0 - tmp_SWIG_4 * tmp_SWIG_3;
                tmp_SWIG_1 = tmp_SWIG_3 - sensorArea.Top;
                minValueIdx = tmp_SWIG_2 + sensorArea.Width * tmp_SWIG_1 - sensorArea.Left;
                tmp_SWIG_2 = maxValueIdx;
                tmp_SWIG_3 = this._sensorWidth;
                tmp_SWIG_1 = tmp_SWIG_2 / tmp_SWIG_3;
                tmp_SWIG_4 = tmp_SWIG_2 - tmp_SWIG_3 * tmp_SWIG_1;
                tmp_SWIG_0 = tmp_SWIG_1 - sensorArea.Top;
                maxValueIdx = tmp_SWIG_4 + sensorArea.Width * tmp_SWIG_0 - sensorArea.Left;
            }

            // Keeps this object reachable until the native call and the index arithmetic that read
            // its sensor fields have finished.
            sys1.GC.KeepAlive(this);
            return swig_r;
        }
    }
}
