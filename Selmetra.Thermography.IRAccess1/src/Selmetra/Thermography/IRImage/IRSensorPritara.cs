/*
 * Adapts an IR data source with 16-bit samples to the sensor interface of the IRImage layer, with
 * fixed calibration and display limits in degrees Celsius; its temperature-conversion hooks return
 * zero or only record their inputs. New checks its inputs and builds the instance inside a
 * SensorPritaraHandle. It fills in the dimensions and data references and keeps the instance only
 * when the min/max search succeeds. GetPixelDataMap then reads frames through _sensorData2 and
 * copies them into a new MemoryBlock, either cropped at native size or resampled to a requested
 * size. Each sample is widened to 4 or 8 bytes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Drawing;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Security;

using ClrMarshal;
using Selmetra.Thermography.LibSupport1;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IRImage
{
    internal class IRSensorPritara : IRSensorSPyroData
    {
        /// <summary>
        /// This is radiometryInfo cast to IIRImageInfoV1 in New. SetTransmissionCorrectionCoeff
        /// writes through it, and disposing sets it to null.
        /// </summary>
        private IIRImageInfoV1 _imageInfo;
        /// <summary>
        /// These are the values GetFilteredMinMaxValues hands out. It reloads them first when the
        /// minimum sits at either sensor-value limit.
        /// </summary>
        private int _scene_max;
        private int _scene_min;

        void DisposeUnmanagedResources()
        {
            // Drops the image-info reference without disposing it, since that object came from the
            // caller of New.
            _imageInfo = null;
        }

        public override int GetMovieTimeOffsetInMilliseconds(int frameIndex)
        {
            // Any frame index gives an offset of 0.
            return 0;
        }

        public override TemperatureUnit GetNativeTemperatureUnits()
        {
            return TemperatureUnit.Celsius;
        }

        public override float GetMinCalibratedTempC(int selectedRange)
        {
            // Every range getter in this class ignores selectedRange. Every range therefore
            // reports -10 to 250 °C calibrated and -50 to 500 °C for display.
            return ((float)(-10.0f));
        }

        public override float GetMaxCalibratedTempC(int selectedRange)
        {
            return ((float)250.0f);
        }

        public override CAL_RANGE_CLASSIFIER GetCalRangeClassifier(int selectedRange)
        {
            return CAL_RANGE_CLASSIFIER.CAL_RANGE_CLASS_0;
        }

        public override float GetCalRangeMinTempC(int selectedRange)
        {
            // The calibration-range and background limits reuse the calibrated limits, so changing
            // those two constants moves all six values.
            return GetMinCalibratedTempC(selectedRange);
        }

        public override float GetCalRangeMaxTempC(int selectedRange)
        {
            return GetMaxCalibratedTempC(selectedRange);
        }

        public override float GetMinDisplayTempC(int selectedRange)
        {
            return ((float)(-50.0f));
        }

        public override float GetMaxDisplayTempC(int selectedRange)
        {
            return ((float)500.0f);
        }

        public override float GetBackgroundTemp_MinTempC(int selectedRange)
        {
            return GetMinCalibratedTempC(selectedRange);
        }

        public override float GetBackgroundTemp_MaxTempC(int selectedRange)
        {
            return GetMaxCalibratedTempC(selectedRange);
        }

        public override int GetLowestPossibleSensorValue(int selectedRange)
        {
            // 1 << 15 is 32768, so the sensor range is -32766 to 32767.
            return -((int)((1 << 15) - 2));
        }

        public override int GetHighestPossibleSensorValue(int selectedRange)
        {
            return ((int)((1 << 15) - 1));
        }

        public override float GetTransmissionCorrectionCoeff()
        {
            // Reads the coefficient from the sensor data, not from _imageInfo, although the setter
            // writes to both.
            return _sensorData2.GetTransmissionCorrectionCoefficient();
        }

        public override void SetTransmissionCorrectionCoeff(
                                    float transmissionCorrectionCoeff)
        {
            float transmissionCorrectionCoefficient = transmissionCorrectionCoeff;
            // The helper takes the value by ref, so the normalized value, not the raw argument, is
            // what gets stored. A nonzero return leaves both stores unchanged and throws.
            if (TempHelpers.NormalizeTransmissionCorrectionCoefficient(
                            ref transmissionCorrectionCoefficient) == 0)
            {
                _imageInfo.SetTransmissionCorrectionCoefficient(transmissionCorrectionCoefficient);
                _sensorData2.SetTransmissionCorrectionCoefficient(transmissionCorrectionCoefficient);
            }
            else throw new ArgumentException("transmissionCorrectionCoeff");
        }

        public override int ConvertTempC2SensorValue(
		int frameIndex, float tempC,
                float em, float transmissionCoeff,
                float bgTempC, ref float sensorValue)
        {
            // No conversion is done: sensorValue is set to 0 and 0 is returned for any input.
            sensorValue = 0;
            return 0;
        }

        public override MemoryBlock GetPixelDataMap(
		int frameIndex, int valueByteAlignment, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData,
                ref Rectangle areaOfInterest, float em, float bgTempC,
                float transmissionCoeff, ref int err)
        {
            // If anything throws before release, the finally disposes the handle and with it any
            // block already built. Once released, the block belongs to the caller.
            using (MemoryBlockHandle pixelDataMapPtr = new MemoryBlockHandle())
            {
                bool released = false;

                try
                {
                    float emissivity = _sensorData2.GetEmissivity();
                    float bgTemp = _sensorData2.GetBgTempC();
                    float tc = _sensorData2.GetTransmissionCorrectionCoefficient();
                    // Data is produced only when em, bgTempC and transmissionCoeff exactly equal
                    // the values stored in the sensor data. On any mismatch no block is built, err
                    // is left untouched, and the still-empty handle is released.
                    if (emissivity == em && bgTemp == bgTempC && tc == transmissionCoeff)
                    {
                        // Unscaled cropping is chosen when PIP data is not requested and the area
                        // is no wider and no taller than the sensor, e.g. a 100x80 area on a
                        // 320x240 sensor. Anything else, such as a 640x480 area, is resampled to
                        // the area's width and height.
                        if (getPIPScaledData == false &&
                            areaOfInterest.Width <= _sensorWidth &&
                            areaOfInterest.Height <= _sensorHeight)
                        {
                            //getUnscaled
                            Rectangle r = areaOfInterest;
                            pixelDataMapPtr.reset(GetPixelDataMapUnscaled(_sensorData2,
                                                          frameIndex, valueByteAlignment,
                                                          r, ref err));
                        }
                        else
                        {
                            //getScaled
                            int areaHeight = areaOfInterest.Height;
                            int areaWidth = areaOfInterest.Width;
                            pixelDataMapPtr.reset(
                                GetPixelDataMapScaled(_sensorData2,
                                    frameIndex, areaWidth /* W_out */,
                                    areaHeight /* H_out */, valueByteAlignment,
                                    ref err));
                        }
                    }

                    // Setting the flag right after release stops the finally from disposing a
                    // block the caller now owns.
                    MemoryBlock mb = pixelDataMapPtr.release();
                    released = true;
                    return mb;
                }
                finally
                {
                    if (!released)
                    {
                        pixelDataMapPtr.Dispose();
                    }
                }
            }
        }

        public override MemoryBlock GetPixelDataMap(
		int frameIndex, int valueByteAlignment, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData,
                ref Rectangle areaOfInterest,
                ref int err)
        {
            // Supplies the sensor data's own emissivity, background temperature and transmission
            // coefficient. The full overload then compares the stored values with themselves,
            // which matches for ordinary values.
            return
                GetPixelDataMap(frameIndex, valueByteAlignment, getPIPScaledData,
                    ref areaOfInterest, _sensorData2.GetEmissivity(),
                    _sensorData2.GetBgTempC(),
                    _sensorData2.GetTransmissionCorrectionCoefficient(),
                    ref err);
        }

        /// <summary>
        /// Returns a ready sensor, or null with err set: 87 for a null argument, 13 when the data
        /// reports a zero width or height, 8 when construction runs out of memory, or any nonzero
        /// code the min/max search returns.
        /// </summary>
        public static IRSensorPritara New(
                                        IIRImageInfoBase radiometryInfo,
                                        IIRSensorData2 irSensorData,
                                        ref int err)
        {
            if (radiometryInfo != null)
            {
                if (irSensorData != null)
                {
                    if (irSensorData.GetIRDataWidth() != 0
                        && irSensorData.GetIRDataHeight() != 0)
                    {
                        // The handle owns the new sensor until release. Any exit without release,
                        // including an exception such as a failed cast below, disposes the sensor
                        // when the using block ends.
                        using (SensorPritaraHandle pSensor = new SensorPritaraHandle())
                        {
                            try
                            {
                                pSensor.reset(new IRSensorPritara());
                            }
                            catch (OutOfMemoryException)
                            {
                                // After a failed constructor nothing is held yet, so this is a
                                // no-op; get below then returns null and err becomes 8.
                                pSensor.reset(null);
                            }
                            if (pSensor.get() != null)
                            {
                                pSensor.get()._sensorWidth = irSensorData.GetIRDataWidth();
                                pSensor.get()._sensorHeight = irSensorData.GetIRDataHeight();
                                pSensor.get()._radiometryInfo = radiometryInfo;
                                pSensor.get()._sensorData2 = irSensorData;
                                // _sensorData and _sensorData2 receive the same object, so both
                                // fields refer to one data source.
                                pSensor.get()._sensorData = irSensorData;
                                // This is an explicit cast: a radiometryInfo that does not
                                // implement IIRImageInfoV1 throws InvalidCastException here, and
                                // the handle then disposes the half-built sensor.
                                pSensor.get()._imageInfo = (IIRImageInfoV1)radiometryInfo;
                                // Both calls run only after every field above is set. The search
                                // is passed 0 and the cold- and hot-point pixel indices from
                                // radiometryInfo, and its result becomes err.
                                pSensor.get().LoadFilteredMinMaxValues();
                                err = pSensor.get().IdentifyMinAndMaxOfTheSensor_Short(
                                       0, radiometryInfo.GetColdpointPixelIndex(),
                                       radiometryInfo.GetHotpointPixelIndex());
                            }
                            else
                            {
                                err = 8;
                            }
                            // A nonzero err from the search falls through, so the using block
                            // disposes the sensor and null is returned.
                            if (err == 0)
                            {
                                return pSensor.release();
                            }
                        }
                    }
                    else
                    {
                        err = 13;
                    }
                }
                else
                {
                    err = 87;
                }
            }
            else
            {
                err = 87;
            }
            return null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override bool IsTempConversionTableRecalcRequiredDueToEBTChange(
                            float em, float transmissionCoeff, float bgTempC)
        {
            // All three values are compared with exact float equality, so a change in any one of
            // them, e.g. emissivity from 0.95 to 0.96, asks for a recalculation.
            return !(_tempConversionTableEmissivity == em &&
                   _tempConversionTableBgTempC == bgTempC &&
                   _tempConversionTableTransmissionCoefficient == transmissionCoeff);
        }

        protected unsafe override int ComputeTempConversionTableForSensorDataRange(
                                    int lowSensorValue, int highSensorValue,
                                    void* conversionTable, float em, float transmissionCoeff,
                                    float bgTempC)
        {
            // Only caches the three inputs and returns 0; conversionTable is not written. A repeat
            // call with the same values makes the check above return false.
            _tempConversionTableEmissivity = em;
            _tempConversionTableBgTempC = bgTempC;
            _tempConversionTableTransmissionCoefficient = transmissionCoeff;
            return 0;
        }

        public override IR_SENSOR_DATA_TYPE GetIRSensorDataType()
        {
            return IR_SENSOR_DATA_TYPE.IR_SENSOR_VALUE_UINT16;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool GetIRSensorDataRadiometric()
        {
            return false;
        }

        /// <summary>
        /// Reads from frame 0 whatever frame is being shown and reinterprets the 16-bit sample as
        /// unsigned, so bits that read -1 as a short return 65535.
        /// </summary>
        protected unsafe virtual int GetSensorValueInternal(IIRSensorData sensorData, int pixelIndex)
        {
            int err = 0;
            short* ptrToIRData = sensorData.GetIRSensorDataPtrDirect(0, ref err);
            return *((UInt16*)ptrToIRData + pixelIndex);
        }

        /// <summary>
        /// Returns 0 for any input, so no power-value correction is applied.
        /// </summary>
        protected virtual float ComputeModifiedPValue(
                                 float powerValue,
                                 float em, float transmissionCoeff,
                                 float bgTempC)
        {
            return 0;
        }

        protected unsafe MemoryBlock GetPixelDataMapUnscaled(
                                         IIRSensorData2 dataFrame,
                                         int frameIndex,
                                         int valueByteAlignment,
                                         Rectangle areaOfInterest,
                                         ref int err)
        {
            using (MemoryBlockHandle pixelDataMapPtr = new MemoryBlockHandle())
            {

                // The size is width x height x bytes per value, e.g. a 100x80 area at 4 bytes
                // needs 32000 bytes. A failed allocation leaves the handle empty and sets err to
                // 8.
                pixelDataMapPtr.reset(MemoryBlock.New(
                                    (UInt32)(areaOfInterest.Width * areaOfInterest.Height * valueByteAlignment)));
                if (pixelDataMapPtr.GetBlock() != null)
                {
                    IR_SENSOR_DATA_TYPE sensorDataType = GetIRSensorDataType();
                    short* ptrToSensorData = (short*)0;
                    {
                        // The frame pointer is fetched only for 16-bit data. Otherwise it stays
                        // null and the copy loops below are skipped.
                        if (sensorDataType == IR_SENSOR_DATA_TYPE.IR_SENSOR_VALUE_UINT16)
                        {
                            ptrToSensorData = dataFrame.GetIRSensorDataPtrDirect(frameIndex, ref err);
                        }
                        int destinationIndex = 0;
                        int areaOfInterestLeft = areaOfInterest.Left;
                        int areaOfInterestTop = areaOfInterest.Top;
                        int sourceIndex;
                        short* sourceIndexPtr;
                        int heightCounter;
                        int widthCounter;
                        // Only alignments 4 and 8 are written; for any other value the block is
                        // left unwritten.
                        if (valueByteAlignment == 4)
                        {
                            int* destinationInt32Ptr = (int*)pixelDataMapPtr.op_MemberSelection().GetMemoryPtrDirect();
                            // With the constant 8 the conditional reduces to a null test, so
                            // copying runs only when the frame pointer is non-null.
                            if (!(((8) != 0) ?
                                ((IntPtr)ptrToSensorData == (IntPtr)0) :
                                false))
                            {
                                for (heightCounter = 0; heightCounter < areaOfInterest.Height; ++heightCounter)
                                {
                                    // This is the row start in sensor samples. With a 320-wide
                                    // sensor, top 5 and left 10, row 0 starts at 320 * 5 + 10 =
                                    // 1610, which is byte offset 3220 because each sample is 2
                                    // bytes.
                                    sourceIndex = (_sensorWidth * (heightCounter + areaOfInterestTop) +
                                                   areaOfInterestLeft);
                                    if (areaOfInterest.Width > 0)
                                    {
                                        sourceIndexPtr = (short*)((sourceIndex * 2L) +
                                            (long)(ptrToSensorData));
                                        // Each short is sign-extended into the wider slot, so a
                                        // sample whose bits read 65535 unsigned is stored as -1.
                                        // destinationIndex runs on across rows, which gives a
                                        // packed row-major block.
                                        for (widthCounter = areaOfInterest.Width; widthCounter > 0; --widthCounter)
                                        {
                                            *(destinationInt32Ptr + destinationIndex) = *(sourceIndexPtr);
                                            ++destinationIndex;
                                            ++sourceIndexPtr;
                                        }
                                    }
                                }
                            }
                        }
                        else if (valueByteAlignment == 8)
                        {
                            Int64* destinationInt64Ptr = (Int64*)pixelDataMapPtr.op_MemberSelection().GetMemoryPtrDirect();
                            if (!(((8) != 0) ?
                                ((IntPtr)ptrToSensorData == (IntPtr)0) :
                                false))
                            {
                                for (heightCounter = 0; heightCounter < areaOfInterest.Height; ++heightCounter)
                                {
                                    sourceIndex = (_sensorWidth * (heightCounter + areaOfInterestTop) +
                                                   areaOfInterestLeft);
                                    if (areaOfInterest.Width > 0)
                                    {
                                        sourceIndexPtr = (short*)((sourceIndex * 2L) +
                                            (long)(ptrToSensorData));
                                        for (widthCounter = areaOfInterest.Width; widthCounter > 0; --widthCounter)
                                        {
                                            *(destinationInt64Ptr + destinationIndex) = *(sourceIndexPtr);
                                            ++destinationIndex;
                                            ++sourceIndexPtr;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // err is whatever the frame fetch left, or the caller's incoming value when no
                    // fetch happened. A nonzero code frees the block and returns null.
                    if (0 == err)
                    {
                        return pixelDataMapPtr.release();
                    }
                    else
                    {
                        if (null != pixelDataMapPtr.GetBlock())
                        {
                            pixelDataMapPtr.reset(null);
                        }
                    }
                }
                else
                {
                    err = 8;
                }
                return null;
            }
        }

        protected MemoryBlock GetPixelDataMapUnscaled(int frameIndex,
                                 int valueByteAlignment,
                                 Rectangle areaOfInterest,
                                 ref int err)
        {
            // This overload reads from _sensorData2.
            return GetPixelDataMapUnscaled(_sensorData2, frameIndex, valueByteAlignment, areaOfInterest, ref err);
        }

        /// <summary>
        /// Nearest-neighbour resize to W_out x H_out; -1 picks a default of 172 wide and 228 high.
        /// The 16-bit samples are widened to 4 or 8 bytes, as in the unscaled map.
        /// </summary>
        protected unsafe MemoryBlock GetPixelDataMapScaled(
                                          IIRSensorData2 dataFrame, int frameIndex, int width_out_override,
                                          int height_out_override, int valueByteAlignment,
                                          ref int err)
        {
            IR_SENSOR_DATA_TYPE sensorDataType = GetIRSensorDataType();
            int W_in = _sensorWidth;
            int H_in = _sensorHeight;
            int W_out = (-1 == width_out_override) ? 172 : width_out_override;
            int H_out = (-1 == height_out_override) ? 228 : height_out_override;

            using (MemoryBlockHandle pixelDataMapPtr = new MemoryBlockHandle())
            {

                // The allocation uses the output dimensions, e.g. the default 172 x 228 at 8 bytes
                // is 313728 bytes.
                pixelDataMapPtr.reset(MemoryBlock.New((uint)(H_out * W_out * valueByteAlignment)));
                if (pixelDataMapPtr.GetBlock() != null)
                {
                    if (sensorDataType == IR_SENSOR_DATA_TYPE.IR_SENSOR_VALUE_UINT16)
                    {
                        short* ptrToSensorData2 = dataFrame.GetIRSensorDataPtrDirect(frameIndex, ref err);
                        if (!(((8) != 0) ?
                                ((IntPtr)ptrToSensorData2 == (IntPtr)0) :
                                false))
                        {
                            int* destinationInt32Ptr = (int*)null;
                            Int64* destinationInt64Ptr = (Int64*)null;
                            if (4 == valueByteAlignment)
                            {
                                destinationInt32Ptr = (int*)pixelDataMapPtr.op_MemberSelection().GetMemoryPtrDirect();
                            }
                            else if (8 == valueByteAlignment)
                            {
                                destinationInt64Ptr = (Int64*)pixelDataMapPtr.op_MemberSelection().GetMemoryPtrDirect();
                            }
                            int destinationIndex = 0;
                            for (int destY = 0; destY < H_out; destY++)
                            {
                                // The source row is floor((destY + 0.5) * H_in / H_out), kept in
                                // integers by doubling. With H_in 240 and H_out 120, destY 0 gives
                                // 240 / 240 = 1 and destY 1 gives 720 / 240 = 3, sampling the
                                // centre of each output cell.
                                int doubleSrcY = 2 * destY * H_in + H_in;
                                int intOverlapY = doubleSrcY / (H_out * 2);
                                int incrementYUnits = (this._sensorWidth * intOverlapY);
                                // srcX holds the doubled source position of the current column. It
                                // starts at W_in and grows by 2 * W_in per column, so with W_in
                                // 320 and W_out 160 the columns read 320 / 320 = 1, then 960 / 320
                                // = 3, and so on.
                                int srcX = W_in;
                                int incrementX = (2 * W_in);
                                for (int destX = W_out; destX > 0; --destX)
                                {
                                    int intOverlapX = srcX / (W_out * 2);
                                    short newTemp = *(ptrToSensorData2 + (incrementYUnits + intOverlapX));
                                    // When the alignment is neither 4 nor 8, both destination
                                    // pointers are null and no case matches, so nothing is
                                    // written.
                                    switch (valueByteAlignment)
                                    {
                                        case 4:
                                            {
                                                *(destinationInt32Ptr + destinationIndex) = newTemp;
                                                break;
                                            }
                                        case 8:
                                            {
                                                *(destinationInt64Ptr + destinationIndex) = newTemp;
                                                break;
                                            }
                                    }
                                    srcX += incrementX;
                                    ++destinationIndex;
                                }
                            }
                        }
                    }
                }
                else
                {
                    err = 8;
                }
               
                // A failed allocation (err 8) or a nonzero code from the frame fetch returns null,
                // with any block freed first.
                if (0 == err)
                {
                    return pixelDataMapPtr.release();
                }
                else
                {
                    if (null != pixelDataMapPtr.GetBlock())
                    {
                        pixelDataMapPtr.reset(null);
                    }
                }
                return null;
            }
        }

        protected MemoryBlock GetPixelDataMapScaled(
                                  int frameIndex, int width_out_override,
                                  int height_out_override, int valueByteAlignment,
                                  ref int err)
        {
            // This overload reads from _sensorData2.
            return GetPixelDataMapScaled(_sensorData2, frameIndex, width_out_override, height_out_override, valueByteAlignment, ref err);
        }

        public override int GetFilteredMinMaxValues(ref int minValue, ref int maxValue)
        {
            // Reloads when _scene_min equals either the lowest or the highest sensor-value limit,
            // then returns 1 whether or not a reload happened.
            if (_scene_min == MIN_SENSOR_VALUE() || _scene_min == MAX_SENSOR_VALUE())
                LoadFilteredMinMaxValues();

            minValue = _scene_min;
            maxValue = _scene_max;
            return 1;
        }


        public virtual double GetCompassBearing()
        {
            // Returns -1.0 because no compass reading comes from this sensor; GetCompassPitch does
            // the same.
            return -1.0;
        }

        public virtual double GetCompassPitch()
        {
            return -1.0;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]  bool disposing)
        {
            // The local reference is cleared first, and base.Dispose(true) runs in finally so base
            // cleanup happens even if the local step throws. The false path skips the local step.
            if (disposing)
            {
                try
                {
                    DisposeUnmanagedResources();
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
