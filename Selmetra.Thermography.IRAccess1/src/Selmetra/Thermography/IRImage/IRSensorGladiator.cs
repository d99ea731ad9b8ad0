/*
 * Adapts a sensor whose raw values are read as unsigned 16-bit words to the IRSensorPData base.
 * Range queries, sensor bounds and conversion-table work are forwarded to the UInverse table
 * behind _uinverseTable. New validates its inputs, copies the sensor size and data sources into
 * the base fields, builds the table and scans frame 0 for its extrema before releasing the
 * instance. GetPixelDataMap hands out frame 0 as a packed map of 2, 4 or 8 bytes per value, either
 * cut directly from the sensor rows or resampled by nearest neighbour. Dispose frees the base
 * before the table.
 */
using System;
using System.Linq;
using System.Drawing;
using Selmetra.Thermography.IRData;
using System.Runtime.InteropServices;
using ClrMarshal;


#pragma warning disable 1591

namespace Selmetra.Thermography.IRImage
{
    using System.Runtime.ExceptionServices;
    using LibSupport1;

    internal class IRSensorGladiator : IRSensorPData
    {        
        /// <summary>
        /// Holds the last coefficient that SetTransmissionCorrectionCoeff accepted after
        /// normalization.
        /// </summary>
        private float _transmissionCorrectionCoeff;
        /// <summary>
        /// Handle owning the conversion table that New builds from the Gladiator coefficients. Each
        /// temperature-range and conversion query goes through it, and Dispose frees it.
        /// </summary>
        private readonly UInverseTableHandle _uinverseTable;

        public override float GetMinCalibratedTempC(int selectedRange)
        {
            return _uinverseTable.op_MemberSelection().GetMinCalibratedTempC(selectedRange);
        }

        public override float GetMaxCalibratedTempC(int selectedRange)
        {
            return _uinverseTable.op_MemberSelection().GetMaxCalibratedTempC(selectedRange);
        }

        public override float GetMinDisplayTempC(int selectedRange)
        {
            return _uinverseTable.op_MemberSelection().GetMinDisplayTempC(selectedRange);
        }

        public override float GetMaxDisplayTempC(int selectedRange)
        {
            return _uinverseTable.op_MemberSelection().GetMaxDisplayTempC(selectedRange);
        }

        /// <summary>
        /// Background temperatures are bounded by the display range of the selected range.
        /// </summary>
        public override float GetBackgroundTemp_MinTempC(int selectedRange)
        {
            return GetMinDisplayTempC(selectedRange);
        }

        public override float GetBackgroundTemp_MaxTempC(int selectedRange)
        {
            return GetMaxDisplayTempC(selectedRange);
        }

        /// <summary>
        /// The table's sensor bounds take no range argument, so selectedRange has no effect here.
        /// </summary>
        public override int GetLowestPossibleSensorValue(int selectedRange)
        {
            return _uinverseTable.op_MemberSelection().GetLowestPossibleSensorValue();
        }

        public override int GetHighestPossibleSensorValue(int selectedRange)
        {
            return _uinverseTable.op_MemberSelection().GetHighestPossibleSensorValue();
        }

        public override Rectangle GetSensorRect()
        {
            // Covers the full sensor from the origin, sized by the width and height that New
            // copied from the sensor data.
            Rectangle sensorRect = new Rectangle(0, 0, _sensorWidth, _sensorHeight);
            return sensorRect;
        }

        public override void SetTransmissionCorrectionCoeff(float transmissionCorrectionCoeff)
        {
            float correction = transmissionCorrectionCoeff;
            int ret = TempHelpers.NormalizeTransmissionCorrectionCoefficient(ref correction);
            // A nonzero result means the normalizer rejected the value. The method then throws
            // ArgumentException and keeps the stored coefficient.
            if (ret == 0)
                _transmissionCorrectionCoeff = correction;
            else throw new ArgumentException(
                                             "transmissionCorrectionCoeff");
        }
        
        public override float GetTransmissionCorrectionCoeff()
        {
            return _transmissionCorrectionCoeff;
        }

        public override int GetMovieTimeOffsetInMilliseconds(int frameIndex)
        {
            return 0;
        }

        public override MemoryBlock GetPixelDataMap(int frameIndex, int valueByteAlignment, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, ref Rectangle areaOfInterest, ref int err)
        {
            // Resamples when a PIP-scaled map is requested or the area is wider or taller than the
            // sensor, for example a 640x480 request on a 320x240 sensor. Otherwise it copies the
            // area one to one. The scaled path may rewrite areaOfInterest.
            if (getPIPScaledData || areaOfInterest.Width > _sensorWidth || areaOfInterest.Height > _sensorHeight)
            {
                return GetPixelDataMapScaled(-1, -1, valueByteAlignment, ref areaOfInterest, ref err);
            }
            else
            {
                return GetPixelDataMapUnscaled(valueByteAlignment, ref areaOfInterest, ref err);
            }
        }

        public override int ConvertTempC2SensorValue(int frameIndex, float tempC, float em, float bgTempC, float transmissionCoeff, ref float sensorValue)
        {
            // Each invalid temperature or emissivity returns ERR_INVALID_PARAMETER with
            // sensorValue left at 0. transmissionCoeff goes to the table unchanged.
            sensorValue = 0;
            if (!TempHelpers.IsValidTempC(tempC))
            {
                return (int)ErrorCode.ERR_INVALID_PARAMETER;
            }

            if (!TempHelpers.IsValidTempC(bgTempC))
            {
                return (int)ErrorCode.ERR_INVALID_PARAMETER;
            }

            if (!TempHelpers.IsValidEmissivity(em))
            {
                return (int)ErrorCode.ERR_INVALID_PARAMETER;
            }


            // Only a local copy of em is normalized before the table converts temperature to a
            // sensor value.
            float emCtrl = em;
            TempHelpers.NormalizeEmissivity(ref emCtrl);

            sensorValue = _uinverseTable.op_MemberSelection().ConvertTempC2SensorValue(tempC, emCtrl, transmissionCoeff, bgTempC);

            // Clamped between the sensor values at the frame's minimum and maximum temperature
            // pixels, so a temperature hotter than anything in the frame yields the hottest
            // pixel's value.
            if (sensorValue < GetSensorValue_Energy(frameIndex, GetMinTempIndex(frameIndex)))
                sensorValue = GetSensorValue_Energy(frameIndex, GetMinTempIndex(frameIndex));

            if (sensorValue > GetSensorValue_Energy(frameIndex, GetMaxTempIndex(frameIndex)))
                sensorValue = GetSensorValue_Energy(frameIndex, GetMaxTempIndex(frameIndex));

            return (int)ErrorCode.NO_ERROR;
        }

        /// <summary>
        /// Returns null with err set to ERR_INVALID_PARAMETER for a null argument,
        /// ERR_INVALID_DIMENSIONS for zero width or height, or ERR_ALLOC_FAILED when the instance
        /// cannot be allocated.
        /// </summary>
        public static IRSensorGladiator New(IRadiometryInfo radiometryInfo, IIRSensorData irSensorData, IIRImageCoefficientsGladiator coeffs, ref int err)
        {
            IRSensorGladiator result = null;
            if ((radiometryInfo != null) && (irSensorData != null) &&
                (coeffs != null))
            {
                if ((irSensorData.GetIRDataWidth() != 0) && (irSensorData.GetIRDataHeight() != 0))
                {
                    // Until release is called the handle owns the instance, so each failure path
                    // below disposes it when the using block ends.
                    using (SensorGladiatorHandle gcRoot_Result = new SensorGladiatorHandle())
                    {
                        try
                        {
                            gcRoot_Result.reset(new IRSensorGladiator());
                        }
                        catch (OutOfMemoryException)
                        {
                            gcRoot_Result.reset(null);
                        }

                        if (gcRoot_Result.get() != null)
                        {
                            gcRoot_Result.get()._sensorWidth = irSensorData.GetIRDataWidth();
                            gcRoot_Result.get()._sensorHeight = irSensorData.GetIRDataHeight();
                            gcRoot_Result.get()._radiometryInfo = radiometryInfo;
                            gcRoot_Result.get()._sensorData = irSensorData;
                            // err holds the table factory's code. When a table exists, err is
                            // overwritten by the unsigned extrema scan of frame 0, whose result
                            // decides whether the sensor is returned.
                            gcRoot_Result.get()._uinverseTable.reset(UInverseTableGladiator.New(coeffs, ref err));
                            if (gcRoot_Result.get()._uinverseTable.GetTable() != null)
                            {                                
                                err = gcRoot_Result.get().IdentifyMinAndMaxOfTheSensor_UShort(0, -1, -1);
                            }

                            if (err == (int)ErrorCode.NO_ERROR)
                            {
                                result = gcRoot_Result.release();
                            }
                        }
                        else
                        {
                            err = (int)ErrorCode.ERR_ALLOC_FAILED;
                        }
                    }
                }
                else
                {
                    err = (int)ErrorCode.ERR_INVALID_DIMENSIONS;
                }
            }
            else
            {
                err = (int)ErrorCode.ERR_INVALID_PARAMETER;
            }

            return result;
        }

        protected virtual unsafe int GetSensorValueInternal(IIRSensorData sensorData, int pixelIndex)
        {
            int numBytes = 0;
            // Always reads frame 0. The pointer is reinterpreted as unsigned, so values above
            // 32767 come back positive, and pixelIndex is a flat row-major index.
            short* sensorPtr = sensorData.GetIRSensorDataPtrDirect(0, ref numBytes);
            return ((ushort*)sensorPtr)[pixelIndex];
        }

        protected override unsafe int ComputeTempConversionTableForSensorDataRange(
            int lowSensorValue,
            int highSensorValue, 
            void * conversionTable,
            float em,
            float transmissionCoeff,
            float bgTempC)
        {
            // The range is widened to include 0 and MAX_SENSOR_VALUE(): a low of 100 becomes 0, a
            // low of -20 stays -20, and a high below MAX_SENSOR_VALUE() is raised to it. Both
            // bounds are then cast to short, so values above 32767 wrap negative.
            int lowSensorValueEx = Math.Min(0, lowSensorValue);
            int highSensorValueEx = Math.Max(MAX_SENSOR_VALUE(), highSensorValue);

            return _uinverseTable.op_MemberSelection().ComputeTempConversionTableForSensorDataRange(
                                                                                     (short)lowSensorValueEx,
                                                                                     (short)highSensorValueEx,
                                                                                     conversionTable, 
                                                                                     em,
                                                                                     transmissionCoeff,
                                                                                     bgTempC);
        }

        protected override unsafe int DetermineMinMaxOfArea(int frameIndex, Rectangle sensorArea, ref int minValueIdx, ref int maxValueIdx)
        {
            int numBytes = 0;
            // Finds extrema indices within sensorArea of the given frame, discarding the byte
            // count returned by the pointer getter.
            return MapExtremaIndicesShort(_sensorData.GetIRSensorDataPtrDirect(frameIndex, ref numBytes), sensorArea, ref minValueIdx, ref maxValueIdx);
        }

        /// <summary>
        /// Copies the area of frame 0 row by row into a new block packed without padding. Each
        /// unsigned value is widened to the requested element size, and source rows are stepped at
        /// the full sensor width.
        /// </summary>
        protected unsafe MemoryBlock GetPixelDataMapUnscaled(int valueByteAlignment, ref Rectangle areaOfInterest, ref int err)
        {
            MemoryBlock ret = null;

            // Both data-type branches below read the same pointer as unsigned 16-bit values; the
            // type only picks which local receives it.
            IR_SENSOR_DATA_TYPE sensorDataType = GetIRSensorDataType();

            short* sensorPtr = null;
            ushort* sensorPtrEscorted = null;

            int idxData = 0;

            int left = areaOfInterest.Left;
            int top = areaOfInterest.Top;
            int height = areaOfInterest.Height;
            int width = areaOfInterest.Width;

            using (MemoryBlockHandle block = new MemoryBlockHandle())
            {
                // Sized as width * height * valueByteAlignment bytes, so a 320x240 area at 4 bytes
                // needs 307200. Any alignment other than 2, 4 or 8 leaves the block unwritten.
                block.reset(MemoryBlock.New((uint) (areaOfInterest.Width * areaOfInterest.Height * valueByteAlignment)));
                if (block.GetBlock() == null)
                {
                    err = (int)ErrorCode.ERR_ALLOC_FAILED;
                }
                else
                {
                    if (sensorDataType == IR_SENSOR_DATA_TYPE.IR_SENSOR_DATA_TYPE_SERIAL)
                    {
                        sensorPtr = _sensorData.GetIRSensorDataPtrDirect(0, ref err);
                    }
                    else
                    {
                        sensorPtrEscorted = (ushort*)_sensorData.GetIRSensorDataPtrDirect(0, ref err);
                    }

                    if (4 == valueByteAlignment)
                    {
                        int* map = (int*)block.op_MemberSelection().GetMemoryPtrDirect();

                        ushort* srcPtr = (sensorDataType != IR_SENSOR_DATA_TYPE.IR_SENSOR_DATA_TYPE_SERIAL) ? sensorPtrEscorted : (ushort*)sensorPtr;

                        for (int y = 0; y < height; y++)
                        {
                            // Offset of the area's first pixel in row y. A sensor width of 320,
                            // top 10, left 5 and y 2 give 320 * 12 + 5 = 3845. idxData keeps
                            // counting across rows, so output rows sit back to back.
                            int pos = ((_sensorWidth * (y + top)) + left);
                            if (width > 0)
                            {
                                ushort* sensorValPtr = srcPtr + pos;

                                int i = width;
                                do
                                {
                                    // Zero-extends each 16-bit value, so a raw 40000 stays 40000
                                    // in the 32-bit map.
                                    map[idxData] = (int)*sensorValPtr;
                                    sensorValPtr++;
                                    ++idxData;
                                    i--;
                                } while (i != 0);
                            }
                        }
                    }
                    else if (2 == valueByteAlignment)
                    {
                        short* dstPtr = (short*)block.op_MemberSelection().GetMemoryPtrDirect();

                        ushort* srcPtr = (sensorDataType != IR_SENSOR_DATA_TYPE.IR_SENSOR_DATA_TYPE_SERIAL) ? sensorPtrEscorted : (ushort*)sensorPtr;

                        for (int y = 0; y < height; y++)
                        {
                            int pos = ((_sensorWidth * (y + top)) + left);
                            //
                            // processing the rows
                            //
                            if (width > 0)
                            {
                                ushort* sensorValPtr = srcPtr + pos;

                                int i = width;
                                do
                                {
                                    // The same bits are stored as short, so raw values above 32767
                                    // read back negative from a 2-byte map; for example, 40000
                                    // becomes -25536.
                                    dstPtr[idxData] = (short)(*sensorValPtr);
                                    sensorValPtr++;
                                    ++idxData;
                                    i--;
                                } while (i != 0);
                            }
                        }
                    }
                    else if (8 == valueByteAlignment)
                    {
                        long* map = (long*) block.op_MemberSelection().GetMemoryPtrDirect();

                        ushort* srcPtr = (sensorDataType != IR_SENSOR_DATA_TYPE.IR_SENSOR_DATA_TYPE_SERIAL) ? sensorPtrEscorted : (ushort*)sensorPtr;

                        for (int y = 0; y < height; y++)
                        {
                            int pos = ((_sensorWidth * (y + top)) + left);

                            if (width > 0)
                            {
                                ushort* sensorValPtr = srcPtr + pos;

                                int i = width;
                                do
                                {
                                    // Zero-extended into 64 bits, as in the 4-byte case.
                                    map[idxData] = (long)*sensorValPtr;
                                    sensorValPtr++;
                                    ++idxData;
                                    i--;
                                } while (i != 0);
                            }
                        }
                    }
                }

                // The block is returned only when err is 0. Otherwise it is dropped before the
                // handle is disposed, and null is returned.
                if (0 == err)
                {
                    ret = block.release();
                }
                else
                {
                    if (null != block.GetBlock())
                    {
                        block.reset((MemoryBlock) null);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds a nearest-neighbour resample of the whole of frame 0. Only the size of
        /// areaOfInterest is used, never its Left or Top.
        /// </summary>
        protected unsafe MemoryBlock GetPixelDataMapScaled(int width_out_override, int height_out_override, int valueByteAlignment, ref Rectangle areaOfInterest, ref int err)
        {
            MemoryBlock ret = null;

            IR_SENSOR_DATA_TYPE sensorDataType = GetIRSensorDataType();

            int outputwidth = 0, outputheight = 0, dataByteLength = 0;
            int* outMapPtr32 = null;
            long* outMapPtr64 = null;
            short* outMapPtrEscorted = null;

            //
            // get source resolution from actual image size, perhaps there is some scaling necessary
            //
            int w = _sensorWidth;
            int h = _sensorHeight;

            int aoiwidth = areaOfInterest.Width;

            // Widths 160 and 120 double both output dimensions and write the doubled size back
            // into areaOfInterest, so 160x120 becomes 320x240. Widths 320 and 400 keep their size,
            // and any other width returns null without touching err.
            if ((aoiwidth == 160 || aoiwidth == 120))
            {
                outputwidth = areaOfInterest.Width << 1;
                outputheight = areaOfInterest.Height << 1;
                areaOfInterest.Width = outputwidth;
                areaOfInterest.Height = outputheight;
            }
            else if (aoiwidth == 320 || aoiwidth == 400)
            {
                outputwidth = areaOfInterest.Width;
                outputheight = areaOfInterest.Height;
            }
            else
            {
                return null;
            }
            //
            // check for overrides - currently not in use!
            //
            if (-1 != width_out_override)
            {
                // -1 means no override. GetPixelDataMap passes -1 for both, so the size chosen
                // above stands.
                outputwidth = width_out_override;
            }
            if (-1 != height_out_override)
            {
                outputheight = height_out_override;
            }
            //
            // allocate memory for the output map
            //
            using (MemoryBlockHandle block = new MemoryBlockHandle())
            {
                // Byte size is the output element count times valueByteAlignment; only 2, 4 and 8
                // get an output pointer below.
                block.reset(MemoryBlock.New((uint) (outputheight * outputwidth * valueByteAlignment)));
                if (block.GetBlock() == null)
                {
                    err = (int)ErrorCode.ERR_ALLOC_FAILED;
                }
                else
                {
                    ushort* sensorPtr = (ushort*)_sensorData.GetIRSensorDataPtrDirect(0, ref err);
                    outMapPtrEscorted = null;
                    outMapPtr32 = null;
                    outMapPtr64 = null;

                    //
                    // more abstract - get a pointer to the beginning of the image in memory
                    //
                    if (2 == valueByteAlignment)
                    {
                        outMapPtrEscorted = (short*)block.op_MemberSelection().GetMemoryPtrDirect();
                    }
                    else if (4 == valueByteAlignment)
                    {
                        outMapPtr32 = (int*)block.op_MemberSelection().GetMemoryPtrDirect();
                    }
                    else if (8 == valueByteAlignment)
                    {
                        outMapPtr64 = (long*)block.op_MemberSelection().GetMemoryPtrDirect();
                    }
                    //
                    // a nearest neighbor algorithm is used to pick the source pixels,
                    // sampling the center of each output pixel
                    //
                    int sourceYSum = h;
                    // Output row y samples source row ((2y + 1) * h) / (2 * outputheight), the
                    // output row's centre mapped back. With h 240 and outputheight 480 this gives
                    // rows 0, 0, 1, 1, 2, repeating each source row twice. Adding 2h to sourceYSum
                    // per row replaces the multiply.
                    for (int y = 0; y < outputheight; y++)
                    {
                        int sourceYIdx = sourceYSum / (outputheight << 1);
                        int sourceXSum = w;

                        for (int i = 0; i < outputwidth; i++)
                        {                        
                            // Columns use the same centre mapping with w and outputwidth. The
                            // index into frame 0 uses _sensorWidth as the row stride.
                            int sourceXIdx = sourceXSum / (outputwidth << 1);
                            ushort sensorVal = sensorPtr[_sensorWidth * sourceYIdx + sourceXIdx];
                            switch (valueByteAlignment)
                            {
                                case 2:
                                    outMapPtrEscorted[dataByteLength] = (short)sensorVal;
                                    break;
                                case 4:
                                    outMapPtr32[dataByteLength] = (int)sensorVal;
                                    break;
                                case 8:
                                    outMapPtr64[dataByteLength] = (long)sensorVal;
                                    break;
                                default:
                                    break;
                            }

                            sourceXSum += w << 1;
                            // dataByteLength counts output elements, not bytes, and indexes
                            // whichever typed pointer is active.
                            dataByteLength += 1;
                        }

                        sourceYSum += h << 1;
                    }
                }

                // The block is returned only when err is 0; otherwise it is discarded and null is
                // returned.
                if (0 == err)
                {
                    ret = block.release();
                }
                else
                {
                    if (null != block.GetBlock())
                    {
                        block.reset((MemoryBlock) null);
                    }
                }
            }
            return ret;
        }


        public void ReservedGladiator()
        {

        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    try
                    {
                        // base.Dispose runs first. The table is freed in a finally, so it is
                        // released even if the base throws.
                        base.Dispose(true);
                    }
                    finally
                    {
                        _uinverseTable.Dispose();
                    }
                }
            }
            else
            {
                // The finalizer path disposes only the base and leaves _uinverseTable alone.
                base.Dispose(false);
            }
        }        
    }
}
#pragma warning restore 1591
