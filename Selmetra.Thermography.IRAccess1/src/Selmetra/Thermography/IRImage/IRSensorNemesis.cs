/*
 * Adapts one radiometric frame of unsigned 16-bit pixels, together with its calibration object and
 * image-info object, to the IRSensorUSPData sensor contract. New validates the inputs and the
 * calibration computation ID, fills the dimension and data fields, and scans frame 0 for its
 * extremes before handing the sensor out. Range, display and background limits come from the
 * calibration object, while the transmission coefficient is read from and written to the
 * image-info object. Temperature-to-sensor conversion goes through ComputeModifiedPValue. Pixel
 * maps are copied either as a direct region or as a nearest-neighbour resample. Dispose drops both
 * references before base cleanup.
 */
using System;
using System.Runtime.InteropServices;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;

using IRPIXEL = System.UInt16;
using IRSENSOR = System.Int16;
using System.Drawing;

namespace Selmetra.Thermography.IRImage
{
    internal partial class IRSensorNemesis : IRSensorUSPData
    {
        /// <summary>
        /// Supplies calibration ranges, energy conversion and span weights; New rejects any object
        /// whose computation ID differs from the single accepted constant.
        /// </summary>
        private INemesisCalData _calData;

        /// <summary>
        /// The same object as _radiometryInfo, cast to the V1 interface so the transmission
        /// coefficient can be read and written.
        /// </summary>
        private IIRImageInfoV1 _imageInfo;

        private void ReleaseReferences()
        {
            _calData = null;
            _imageInfo = null;
        }

        public override TemperatureUnit GetNativeTemperatureUnits()
        {
            return TemperatureUnit.Celsius;
        }

        public override float GetMinCalibratedTempC(int selectedRange)
        {
            return (_calData.GetCalRangeMinTempC(selectedRange));
        }

        public override float GetMaxCalibratedTempC(int selectedRange)
        {
            return (_calData.GetCalRangeMaxTempC(selectedRange));
        }

        // The type of calibration range that this sensor is using
        public override CAL_RANGE_CLASSIFIER GetCalRangeClassifier(int selectedRange)
        {
            return (CAL_RANGE_CLASSIFIER)_calData.GetCalRangeClassifier(selectedRange);
        }

        public override float GetCalRangeMinTempC(int selectedRange)
        {
            return (_calData.GetCalRangeMinTempC(selectedRange));
        }

        public override float GetCalRangeMaxTempC(int selectedRange)
        {
            return (_calData.GetCalRangeMaxTempC(selectedRange));
        }

        public override float GetMinDisplayTempC(int selectedRange)
        {
            return (_calData.GetMinDisplayableTempC(selectedRange));
        }

        public override float GetMaxDisplayTempC(int selectedRange)
        {
            return (_calData.GetMaxDisplayableTempC(selectedRange));
        }

        /// <summary>
        /// Background temperature limits reuse the display limits of the same range.
        /// </summary>
        public override float GetBackgroundTemp_MinTempC(int selectedRange)
        {
            return (this.GetMinDisplayTempC(selectedRange));
        }

        public override float GetBackgroundTemp_MaxTempC(int selectedRange)
        {
            return (this.GetMaxDisplayTempC(selectedRange));
        }

        // The absolute minimum value that the sensor can produce. 
        // This doesn't mean that the value would be produced by default in the current sensor calibration.
        // It just defines the floor that the sensor can get in some absolute sense.
        // This places bounds on what the user can change the min display temperature.
        public override int GetLowestPossibleSensorValue(int selectedRange)
        {
            return (_calData.GetLowestPossibleSensorValue(selectedRange));
        }
        // The absolute maximum value that the sensor can produce. 
        // This doesn't mean that the value would be produced by default in the current sensor calibration.
        // It just defines the ceiling the sensor can get in some absolute sense.
        // This places bounds on what the user can change the max display temperature.
        public override int GetHighestPossibleSensorValue(int selectedRange)
        {
            return (_calData.GetHighestPossibleSensorValue(selectedRange));
        }

        // NOTE: the transmission correction coefficient is assumed
        // not to vary across the image.
        public override float GetTransmissionCorrectionCoeff()
        {
            return (_imageInfo.GetTransmissionCorrectionCoefficient());
        }

        public override void SetTransmissionCorrectionCoeff(float transmissionCorrectionCoeff)
        {
            float tcc = transmissionCorrectionCoeff;
            // Normalization returns 0 when it accepts the value, and the normalized value is what
            // gets stored; on rejection the image info is left unchanged and ArgumentException is
            // thrown.
            if (TempHelpers.NormalizeTransmissionCorrectionCoefficient(ref tcc) == 0)
            {
                _imageInfo.SetTransmissionCorrectionCoefficient(tcc);
            }
            else
            {
                throw new ArgumentException("transmissionCorrectionCoeff");
            }
        }


        public override int GetMovieTimeOffsetInMilliseconds(int frameIndex)
        {
            // we don't support movies. no time offsets then...
            return (0);
        }

        public override int ConvertTempC2SensorValue(
            int frameIndex,
            float tempC,
            float em,
            float bgTempC,
            float transmissionCoeff,
            ref float sensorValue)
        {

            // Zeroed first, so sensorValue holds 0 after either 87 return.
            sensorValue = 0.0f;

            if (false == TempHelpers.IsValidTempC(tempC) || false == TempHelpers.IsValidTempC(bgTempC))
            {
                return 87;
            }

            if (false == TempHelpers.IsValidEmissivity(em))
            {
                return 87;
            }

            // emissivity holds the normalised value, which the call below passes.
            float emissivity = em;
            TempHelpers.NormalizeEmissivity(ref emissivity);

            // The energy is truncated to uint when passed on, dropping any fraction.
            float pValue = _calData.ComputeEnergyFromTemperature(tempC);
            _calData.ComputeEnergyFromTemperature(bgTempC);

            // ComputeModifiedPValue recomputes the background energy itself from bgTempC.
            sensorValue = (float)ComputeModifiedPValue((uint)pValue, emissivity, transmissionCoeff, bgTempC);

            // Clamps into the calibration's valid sensor range; if the maximum were 65535, a
            // computed 70000 would become 65535.
            float maxValue = _calData.GetMaxValidSensorValue();
            float minValue = _calData.GetMinValidSensorValue();
            if (sensorValue < minValue)
            {
                sensorValue = minValue;
            }
            if (sensorValue > maxValue)
            {
                sensorValue = maxValue;
            }

            return 0;
        }

        public override MemoryBlock GetPixelDataMap(
                  int frameIndex,
                  int valueByteAlignment,
                  [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData,
                  ref Rectangle areaOfInterest,
                  ref int err)
        {
            // Only an unscaled request that fits within the sensor dimensions gets a direct region
            // copy; the scaled path resamples the whole frame and does not read areaOfInterest.
            if (false == getPIPScaledData &&
                areaOfInterest.Width <= (int)_sensorWidth && areaOfInterest.Height <= (int)_sensorHeight)
            {
                return GetPixelDataMapUnscaled(
                            valueByteAlignment,
                            areaOfInterest,
                            ref err);
            }

            // -1 keeps the 400 by 300 default output size.
            return GetPixelDataMapScaled(
                            -1,
                            -1,
                            valueByteAlignment,
                            ref err);
        }

        public static IRSensorNemesis New(
            IIRImageInfoBase radiometryInfo,
            IIRSensorData irSensorData,
            INemesisCalData calData,
            ref int err)
        {
            // Missing inputs give 87, zero data dimensions give 13, a wrong computation ID gives
            // 13, and allocation failure gives 8; each returns null.
            if (null == radiometryInfo || null == irSensorData || null == calData)
            {
                err = 87;
                return null;
            }
            if (irSensorData.GetIRDataWidth() == 0 || irSensorData.GetIRDataHeight() == 0)
            {
                err = 13;
                return null;
            }
            // Any computation ID other than this one constant is rejected with 13.
            if (20090601 != calData.GetComputationID())
            {
                err = 13;
                return null;
            }

            IRSensorNemesis sensor = null;

            using (var sensorPtrHolder = new SensorNemesisHandle())
            {
                // An out-of-memory exception is turned into err 8 rather than propagated.
                try
                {
                    sensorPtrHolder.reset(new IRSensorNemesis());
                }
                catch (OutOfMemoryException)
                {
                    sensorPtrHolder.reset(null);
                }
                sensor = sensorPtrHolder.get();
                if (null == sensor)
                {
                    err = 8;
                    return null;
                }

                sensor._sensorWidth = irSensorData.GetIRDataWidth();
                sensor._sensorHeight = irSensorData.GetIRDataHeight();

                sensor._radiometryInfo = radiometryInfo;

                sensor._sensorData = irSensorData;

                sensor._calData = calData;
                // The cast is unchecked above, so a radiometryInfo that does not implement
                // IIRImageInfoV1 throws InvalidCastException here.
                sensor._imageInfo = (IIRImageInfoV1)radiometryInfo;

                // Scans frame 0 using the cold and hot point pixel indices from the radiometry
                // info; a nonzero result fails construction and is passed out in err.
                int e = sensor.IdentifyMinAndMaxOfTheSensor_UShort(0,
                                    radiometryInfo.GetColdpointPixelIndex(),
                                    radiometryInfo.GetHotpointPixelIndex());
                err = e;
                if (e != 0)
                {
                    return null;
                }

                // Only release() hands the sensor to the caller; every early return inside the
                // using block leaves it with the handle.
                return sensorPtrHolder.release();
            }
        }

        public virtual unsafe float ComputePSpanWeights_VAR3(
                          int minPValue,
                          int maxPValue,
                          uint* minTableIndex,
                          uint* maxTableIndex,
                          float* weightsTable,
                          uint weightsTableLength,
                          [MarshalAs(UnmanagedType.U1)] bool zeroWeightsTable)
        {
            return _calData.ComputePSpanWeights_VAR3(
                          minPValue,
                          maxPValue,
                          minTableIndex,
                          maxTableIndex,
                          weightsTable,
                          weightsTableLength,
                          zeroWeightsTable);
        }

        public override IR_SENSOR_DATA_TYPE GetIRSensorDataType()
        {
            return IR_SENSOR_DATA_TYPE.IR_SENSOR_DATA_TYPE_RADIOMETRIC;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool GetIRSensorDataRadiometric()
        {
            return true;
        }


        protected virtual unsafe int GetSensorValueInternal(IIRSensorData sensorData, int pixelIndex)
        {
            int dummy = 0;
            // Always reads frame 0 and widens the unsigned 16-bit pixel at pixelIndex to int;
            // pixelIndex is a row-major offset and must lie within the frame.
            return *((IRPIXEL*)sensorData.GetIRSensorDataPtrDirect(0, ref dummy) + pixelIndex);
        }

        protected override unsafe int DetermineMinMaxOfArea(
                  int frameIndex, Rectangle sensorArea,
                  ref int minValueIdx, ref int maxValueIdx)
        {
            // look up usp vals
            int err = 0;
            // This method reads the requested frame, while the pixel-map methods read frame 0; the
            // extrema search over sensorArea is done on unsigned 16-bit values.
            IRPIXEL* usp = (IRPIXEL*)_sensorData.GetIRSensorDataPtrDirect(frameIndex, ref err);

            return MapExtremaIndicesUShort(
                  usp,
                  sensorArea,
                  ref minValueIdx, ref maxValueIdx);

        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override bool IsTempConversionTableRecalcRequiredDueToEBTChange(
                  float em, float transmissionCoeff, float bgTempC)
        {
            // Besides the base checks, a change in transmission coefficient of 0.001 or more also
            // forces a rebuild: with a cached 0.95, 0.9505 does not trigger one, but 0.952 does.
            if (false == base.IsTempConversionTableRecalcRequiredDueToEBTChange(em, transmissionCoeff, bgTempC))
            {
                if (Math.Abs(transmissionCoeff - _tempConversionTableTransmissionCoefficient) >= 0.001f)
                {
                    return (true);
                }
                return (false);
            }
            return (true);
        }

        protected virtual uint ComputeModifiedPValue(uint powerValue, float em, float transmissionCoeff, float bgTempC)
        {
            float modifier;
            float result;
            float PowerValueF = (float)(powerValue);
            // Background energy truncated to int.
            int BP = (int)(_calData.ComputeEnergyFromTemperature(bgTempC));
            // With both factors exactly 1, the power value passes through untouched.
            if ((1.0 == em) && (1.0 == transmissionCoeff))
            {
                result = PowerValueF;
            }
            else
            {
                if ((1.0) == em)
                {
                    modifier = transmissionCoeff;
                }
                else
                {
                    if ((1.0) == transmissionCoeff)
                    {
                        modifier = em;
                    }
                    else
                    {
                        modifier = ((float)em) * (transmissionCoeff);
                    }
                }
                // Scales the energy above background by 1/modifier and then re-adds the
                // background, floored at 0: P=1000, BP=200, em=0.8, tcc=1 gives 800/0.8 + 200 =
                // 1200.
                result = (float)(Math.Max(((((float)PowerValueF) - (float)BP) / modifier) + ((float)BP), 0.0));
            }
            // The cast truncates any fraction, so 1199.9 becomes 1199.
            return ((uint)(result));
        }

        protected unsafe MemoryBlock GetPixelDataMapUnscaled(
                                            int valueByteAlignment,
                                            Rectangle areaOfInterest,
                                            ref int err)
        {
            int i,
                row,
                col,
                row_cnt,
                col_cnt,
                cols,
                rows,
                sensor_offset;

            IR_SENSOR_DATA_TYPE dataType = GetIRSensorDataType();

            IRSENSOR* irNonRadiometricSensorData = null;
            IRPIXEL* irRadiometricSensorData = null;

            i = 0;
            irNonRadiometricSensorData = null;
            irRadiometricSensorData = null;
            sensor_offset = 0;

            // The names are swapped: row_cnt holds the ROI width (columns per row) and col_cnt
            // holds its height (row count).
            cols = areaOfInterest.Left; // ROI left col offset
            rows = areaOfInterest.Top;  // ROI top row offset
            col_cnt = areaOfInterest.Height;  // ROI height
            row_cnt = areaOfInterest.Width;   // ROI width

            // The region must lie inside the sensor: on a 320-wide sensor, left 300 with width 30
            // fails because 30 > 320 - 300, giving err 87.
            if (cols < 0 || rows < 0 || row_cnt < 0 || col_cnt < 0 ||
                row_cnt > (int)_sensorWidth - cols ||
                col_cnt > (int)_sensorHeight - rows)
            {
                err = 87;
                return null;
            }

            using (MemoryBlockHandle srcPixelDataMap = new MemoryBlockHandle())
            {
                // One element of valueByteAlignment bytes per ROI pixel; sizes other than 2, 4 or
                // 8 get a block that none of the branches below fills.
                srcPixelDataMap.reset(MemoryBlock.New((uint)(areaOfInterest.Width * areaOfInterest.Height * valueByteAlignment)));
                if (srcPixelDataMap.GetBlock() == null)
                {
                    err = 8;
                }
                else
                {

                    if (IR_SENSOR_DATA_TYPE.IR_SENSOR_DATA_TYPE_NON_RADIOMETRIC == dataType)
                    {
                        irNonRadiometricSensorData = _sensorData.GetIRSensorDataPtrDirect(0, ref err);
                    }
                    else
                    {
                        irRadiometricSensorData = (IRPIXEL*)_sensorData.GetIRSensorDataPtrDirect(0, ref err);
                    }

                    // Both data types end up read through an unsigned 16-bit pointer; only the
                    // output element width differs between branches.
                    if (4 == valueByteAlignment)
                    {
                        int* lPDM = (int*)srcPixelDataMap.GetBlock().GetMemoryPtrDirect();
                        IRPIXEL* lIRSD = (dataType == IR_SENSOR_DATA_TYPE.IR_SENSOR_DATA_TYPE_NON_RADIOMETRIC) ? (IRPIXEL*)irNonRadiometricSensorData : irRadiometricSensorData;

                        for (row = 0; row < col_cnt; row++)
                        {
                            // Row-major offset into the full frame: for a 320-wide sensor and a
                            // ROI at left 10, top 5, row 0 starts at 320*5 + 10 = 1610.
                            sensor_offset = _sensorWidth * (row + rows) + cols;
                            for (col = 0; col < row_cnt; col++)
                            {
                                lPDM[i++] = lIRSD[sensor_offset + col];
                            }
                        }
                    }
                    else if (2 == valueByteAlignment)
                    {
                        short* lPDM = (short*)srcPixelDataMap.GetBlock().GetMemoryPtrDirect();
                        IRPIXEL* lIRSD = (dataType == IR_SENSOR_DATA_TYPE.IR_SENSOR_DATA_TYPE_NON_RADIOMETRIC) ? (IRPIXEL*)irNonRadiometricSensorData : irRadiometricSensorData;

                        for (row = 0; row < col_cnt; row++)
                        {
                            sensor_offset = _sensorWidth * (row + rows) + cols;
                            for (col = 0; col < row_cnt; col++)
                            {
                                // Narrowing to short makes pixel values above 32767 wrap to
                                // negatives.
                                lPDM[i++] = (short)(lIRSD[sensor_offset + col]);
                            }
                        }
                    }
                    else if (8 == valueByteAlignment)
                    {
                        long* lPDM = (long*)srcPixelDataMap.GetBlock().GetMemoryPtrDirect();
                        IRPIXEL* lIRSD = (dataType == IR_SENSOR_DATA_TYPE.IR_SENSOR_DATA_TYPE_NON_RADIOMETRIC) ? (IRPIXEL*)irNonRadiometricSensorData : irRadiometricSensorData;

                        for (row = 0; row < col_cnt; row++)
                        {
                            sensor_offset = _sensorWidth * (row + rows) + cols;
                            for (col = 0; col < row_cnt; col++)
                            {
                                lPDM[i++] = lIRSD[sensor_offset + col];
                            }
                        }
                    }
                }

                // Covers both allocation failure and an error from the pointer fetch; because err
                // is not cleared on entry, callers must pass 0 or they receive null.
                if (0 != err)
                {
                    if (null != srcPixelDataMap.GetBlock())
                    {
                        srcPixelDataMap.reset((MemoryBlock)null);
                    }
                    return null;
                }

                return srcPixelDataMap.release();
            }
        }

        protected unsafe MemoryBlock GetPixelDataMapScaled(
                            int width_out_override,
                            int height_out_override,
                            int valueByteAlignment,
                            ref int err)
        {
            int i,
                row,
                col;

            int width_in = _sensorWidth;
            int height_in = _sensorHeight;
            // Default output size, used unless an override other than -1 is given.
            int width_out = 400;
            int height_out = 300;

            int xmul,
                ymul,
                ydiv,
                xcount,
                ycount,
                sensorvalue;

            IR_SENSOR_DATA_TYPE dataType = GetIRSensorDataType();

            IRPIXEL* _irRadiometricSensorData = null;

            i = 0;
            if (-1 != width_out_override)
            {
                width_out = width_out_override;
            }
            if (-1 != height_out_override)
            {
                height_out = height_out_override;
            }

            using (MemoryBlockHandle srcPixelDataMap = new MemoryBlockHandle())
            {
                srcPixelDataMap.reset(MemoryBlock.New((uint)(height_out * width_out * valueByteAlignment)));
                if (srcPixelDataMap.GetBlock() == null)
                {
                    err = 8;
                }
                else
                {

                    // Both branches fetch frame 0 through the same unsigned 16-bit pointer.
                    if (IR_SENSOR_DATA_TYPE.IR_SENSOR_DATA_TYPE_NON_RADIOMETRIC == dataType)
                    {
                        _irRadiometricSensorData = (IRPIXEL*)_sensorData.GetIRSensorDataPtrDirect(0, ref err);
                    }
                    else
                    {
                        _irRadiometricSensorData = (IRPIXEL*)_sensorData.GetIRSensorDataPtrDirect(0, ref err);
                    }

                    short* irSensorDataInt16 = null;
                    int* irSensorDataInt32 = null;
                    long* irSensorDataInt64 = null;

                    if (2 == valueByteAlignment)
                    {
                        irSensorDataInt16 = (short*)srcPixelDataMap.GetBlock().GetMemoryPtrDirect();
                    }
                    else if (4 == valueByteAlignment)
                    {
                        irSensorDataInt32 = (int*)srcPixelDataMap.GetBlock().GetMemoryPtrDirect();
                    }
                    else if (8 == valueByteAlignment)
                    {
                        irSensorDataInt64 = (long*)srcPixelDataMap.GetBlock().GetMemoryPtrDirect();
                    }


                    i = 0;
                    for (row = 0; row < height_out; row++)
                    {
                        xmul = (width_out * 2);
                        // Same centre-sampling rule as the direct copy's nearest-neighbour
                        // counterpart: scaling 320x240 to 400x300, output row 1 reads source row
                        // (480+240)/600 = 1.
                        xcount = (row * height_in * 2 + height_in) / (height_out << 1);
                        ymul = width_in * 2;
                        ycount = width_in;
                        for (col = 0; col < width_out; col++)
                        {
                            // The column is (2*col + 1) * width_in / (2 * width_out): for 320 to
                            // 400, col 0 reads 320/800 = 0 and col 1 reads 960/800 = 1.
                            ydiv = ycount / xmul;
                            sensorvalue = (IRPIXEL)(_irRadiometricSensorData[(_sensorWidth * xcount + ydiv)]);
                            // Alignments other than 2, 4 or 8 match no case, so the block is left
                            // unfilled.
                            switch (valueByteAlignment)
                            {
                                case 2:
                                    irSensorDataInt16[i] = (short)(sensorvalue);
                                    break;
                                case 4:
                                    irSensorDataInt32[i] = (int)(sensorvalue);
                                    break;
                                case 8:
                                    irSensorDataInt64[i] = sensorvalue;
                                    break;
                            }
                            ycount += ymul;
                            i++;
                        }
                    }
                }
                // Any error discards the partly filled block and returns null.
                if (0 != err)
                {
                    if (srcPixelDataMap.GetBlock() != null)
                    {
                        srcPixelDataMap.reset((MemoryBlock)null);
                    }
                    return null;
                }

                return srcPixelDataMap.release();
            }
        }

        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // finally makes base cleanup run even if dropping the references throws.
                try
                {
                    ReleaseReferences();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
