/*
 * Gives read access to per-pixel temperatures that _sensorData already holds as 32-bit °C floats,
 * so no raw-to-temperature table is involved. Single reads go through GetTempC and
 * GetTempCByIndex, which check their inputs and return 87 when the inputs are out of range, or 0
 * on success. GetPixelDataMap copies a rectangle into a packed block of °C×100 integers.
 * GetTempMap checks the unit and the background temperature, then normalizes and clips the area.
 * It then finds the min and max pixels, builds the map through BuildTempMap, converts the map to K
 * or °F in place and computes the mean and spread. Energy and temperature conversions, emissivity
 * and the other settings all come from _sensorData, which has to be assigned before any pixel is
 * read.
 */
using mdr = global::System.Runtime.InteropServices;
using mds = global::System.Runtime.ExceptionServices;
using nfu = global::Selmetra.Thermography.IRData;
using nia = global::Selmetra.Thermography.IRAccess;
using nu = global::System.Drawing;
using sys1 = global::System;
using tl = global::Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IRImage
{
    /// <summary>
    /// Sensor data already holding temperatures in °C as 32-bit floats, one per pixel.
    /// </summary>
    internal abstract class IRSensorTData : IRSensor
    {
        /// <summary>
        /// The source of every pixel read, conversion and min/max search. It starts null and
        /// Dispose(true) clears it. Only GetMovieTimeOffsetInMilliseconds tests it for null before
        /// use.
        /// </summary>
        protected nfu.IIRTemperatureData _sensorData;

        /// <summary>
        /// Leaves _sensorData unset. The pixel, conversion and settings methods dereference it
        /// directly, so it has to be assigned before any of them is called.
        /// </summary>
        public IRSensorTData()
        {
            this._sensorData = null;
        }

        /// <summary>
        /// Asks the GetPixelDataMap overload that takes em, bgTempC and transmission for a map with
        /// 8-byte cells when tempInDoubles is set and 4-byte cells otherwise. areaOfInterest is
        /// passed by ref, so the caller sees any change that overload makes to it. GetTempMap reads
        /// the block as doubles or floats to match tempInDoubles.
        /// </summary>
        public virtual tl.MemoryBlock BuildTempMap(int frameIndex, [mdr.MarshalAs(mdr.UnmanagedType.U1)] bool getPIPScaledData, [mdr.MarshalAs(mdr.UnmanagedType.U1)] bool tempInDoubles, float em, float transmissionCoeff, float bgTempC, ref nu.Rectangle areaOfInterest, ref int err)
        {
            using (var tempMapTemp_ts0 = new ClrMarshal.MemoryBlockHandle())
            {
                tempMapTemp_ts0.reset(this.GetPixelDataMap(frameIndex, tempInDoubles ? 8 : 4, getPIPScaledData, ref areaOfInterest, em, bgTempC, transmissionCoeff, ref err));
                if (0 == err)
                {
                    // On success the block is taken out of the handle and returned, so the caller
                    // owns it from here on.
                    return tempMapTemp_ts0.release();
                }

                // On any error the handle's block is reset to null, so a failed call yields null
                // and never a partial map.
                if (null != tempMapTemp_ts0.GetBlock())
                {
                    tempMapTemp_ts0.reset(null);
                }

                return null;
            }
        }

        /// <summary>
        /// pixelIndex is not range-checked here; GetTempCByIndex keeps it within 0..width*height-1
        /// before calling.
        /// </summary>
        public virtual unsafe float GetSensorValue_Temperature(int frameIndex, int pixelIndex)
        {
            float* sensorData = default;
            int errRef = default;
            sensorData = this._sensorData.GetIRSensorDataPtrDirect(frameIndex, ref errRef);
            // A failed frame fetch or a null buffer gives NaN instead of reading memory.
            if (0 != errRef || null == sensorData)
            {
                return float.NaN;
            }

            float* pixelPtr = default;
            // Pixels are 4-byte floats, so pixel n starts at byte offset n*4.
            pixelPtr = (float*)((byte*)sensorData + pixelIndex * 4);
            float val = default;
            val = *pixelPtr;
            return val;
        }

        public override IR_SENSOR_DATA_TYPE GetIRSensorDataType()
        {
            return IR_SENSOR_DATA_TYPE.TEMPERATURE_DATA_TYPE;
        }

        /// <summary>
        /// The three settings are only checked here. The value returned is the stored temperature,
        /// unchanged by them, because this data type already holds °C.
        /// </summary>
        public override int GetTempC(int frameIndex, nu.Point pt, float em, float transmissionCoeff, float bgTempC, ref float tempC)
        {
            // Returns 87 when emissivity, background temperature or transmission is invalid, or
            // the point maps to no pixel.
            if (TempHelpers.IsValidEmissivity(em) && TempHelpers.IsValidTempC(bgTempC) && TempHelpers.IsValidTransmissionCorrectionCoefficient(transmissionCoeff))
            {
                int idx = this.TranslateSensorPoint2SensorPixelIndex(pt.X, pt.Y);
                if (idx < 0)
                {
                    return 87;
                }

                return this.GetTempCByIndex(frameIndex, idx, ref tempC);
            }

            return 87;
        }

        public override int GetTempCByIndex(int frameIndex, int idx, ref float tempC)
        {
            // Valid indices run from 0 to width*height-1; others return 87 and leave tempC
            // unchanged.
            var idxValidity_IsFailing = idx < 0 || idx >= this._sensorHeight * this._sensorWidth;
            if (idxValidity_IsFailing)
            {
                return 87;
            }

            // tempC can still come back as NaN with result 0 when the frame cannot be fetched, so
            // callers should test the value as well as the code.
            tempC = this.GetSensorValue_Temperature(frameIndex, idx);
            return 0;
        }

        /// <summary>
        /// Copies areaOfInterest out of the float sensor buffer row by row into a new block of 2-,
        /// 4- or 8-byte integers holding °C times 100.
        /// </summary>
        public override unsafe tl.MemoryBlock GetPixelDataMap(int frameIndex, int valueByteAlignment, [mdr.MarshalAs(mdr.UnmanagedType.U1)] bool getPIPScaledData, ref nu.Rectangle areaOfInterest, ref int err)
        {
            // The returned type is not used; every branch below reads the buffer as floats.
            this.GetIRSensorDataType();
            int idx = 0;
            // The area is taken as given, with no clipping to the sensor. Example: area (10,5) of
            // size 3x2 on a 160-wide sensor reads rows starting at 160*5+10=810 and 160*6+10=970
            // and writes output cells 0..5.
            int x = areaOfInterest.Left;
            int y = areaOfInterest.Top;
            int h = areaOfInterest.Height;
            int w = areaOfInterest.Width;
            using (var tempMapTemp_ts0 = new ClrMarshal.MemoryBlockHandle())
            {
                // The block is sized width*height*alignment; any other alignment allocates but
                // leaves the block unfilled.
                tempMapTemp_ts0.reset(tl.MemoryBlock.New((uint)(areaOfInterest.Width * areaOfInterest.Height * valueByteAlignment)));
                if (tempMapTemp_ts0.GetBlock() == null)
                {
                    // 8 is returned when allocation fails.
                    err = 8;
                }
                else
                {
                    float* src_Ptr_AsTempC = default;
                    // err doubles as the fetch result. A non-zero value skips every copy branch
                    // and makes the block be freed at the end.
                    src_Ptr_AsTempC = this._sensorData.GetIRSensorDataPtrDirect(frameIndex, ref err);
                    int upperI;
                    int upperK;
                    int i;
                    int k;
                    int l;
                    int m;
                    int n;
                    if (0 != err)
                    {
                        // Nothing is copied when the frame data cannot be fetched.
                    }
                    else if (4 == valueByteAlignment)
                    {
                        // 4-byte cells hold int values. The cast truncates toward zero, so 25.378
                        // °C becomes 2537.
                        var dst_Ptr_AsTempCx10_AsInt = (int*)tempMapTemp_ts0.op_MemberSelection().GetMemoryPtrDirect();
                        i = 0;
                        upperI = h;
                        while (i < upperI)
                        {
                            // Start of row i+y at column x in the full sensor image, which is
                            // sensorWidth values wide.
                            int y_Ix_ReferencePlusW_Val = this._sensorWidth * (i + y) + x;
                            float* tempC_Ref = (float*)((byte*)src_Ptr_AsTempC + y_Ix_ReferencePlusW_Val * 4);
                            l = 0;
                            upperK = w;
                            while (l < upperK)
                            {
                                *(int*)((byte*)dst_Ptr_AsTempCx10_AsInt + idx * 4) = (int)((*tempC_Ref) * 100d);
                                // The source steps one float within the row. idx keeps counting
                                // across rows, so output rows are packed back to back with no
                                // padding.
                                tempC_Ref = (float*)((byte*)tempC_Ref + 4);
                                idx = idx + 1;
                                l = l + 1;
                            }

                            i = i + 1;
                        }
                    }
                    else if (2 == valueByteAlignment)
                    {
                        // In the 2-byte branch idx indexes the short array directly, so no byte
                        // arithmetic is needed.
                        var dst_Ix_Ptr_AsTempCx10_AsShort = (short*)tempMapTemp_ts0.op_MemberSelection().GetMemoryPtrDirect();
                        k = 0;
                        upperI = h;
                        while (k < upperI)
                        {
                            int y_Ix_ReferencePlusW_Val = this._sensorWidth * (k + y) + x;
                            float* tempC_Ref = (float*)((byte*)src_Ptr_AsTempC + y_Ix_ReferencePlusW_Val * 4);
                            m = 0;
                            upperK = w;
                            while (m < upperK)
                            {
                                // Scaled by 100 then cut to short: values beyond ±327.67 °C wrap.
                                // Example: 25.37 °C is stored as 2537.
                                dst_Ix_Ptr_AsTempCx10_AsShort[idx] = (short)((int)((*tempC_Ref) * 100d));
                                tempC_Ref = (float*)((byte*)tempC_Ref + 4);
                                idx = idx + 1;
                                m = m + 1;
                            }

                            k = k + 1;
                        }
                    }
                    else if (8 == valueByteAlignment)
                    {
                        // 8-byte cells hold long values and truncate the same way. Example:
                        // -12.345 °C becomes -1234.
                        var dst_Ix_Ptr_AsTempCx10_AsInt64 = (long*)tempMapTemp_ts0.op_MemberSelection().GetMemoryPtrDirect();
                        n = 0;
                        upperI = h;
                        while (n < upperI)
                        {
                            int y_Ix_ReferencePlusW_Val = this._sensorWidth * (n + y) + x;
                            float* tempC_Ref = (float*)((byte*)src_Ptr_AsTempC + y_Ix_ReferencePlusW_Val * 4);
                            m = 0;
                            upperK = w;
                            while (m < upperK)
                            {
                                *(long*)((byte*)dst_Ix_Ptr_AsTempCx10_AsInt64 + idx * 8) = (long)((*tempC_Ref) * 100d);
                                tempC_Ref = (float*)((byte*)tempC_Ref + 4);
                                idx = idx + 1;
                                m = m + 1;
                            }

                            n = n + 1;
                        }
                    }
                }

                // Any non-zero err, either 8 from allocation or the code from the frame fetch,
                // frees the block and returns null.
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
        /// Returns 0 when no sensor data is attached.
        /// </summary>
        public override int GetMovieTimeOffsetInMilliseconds(int frameIndex)
        {
            int millisecondOffsetIntoMovieRef = 0;
            {
                var sensorDataReference = this._sensorData;
                if (null != sensorDataReference)
                {
                    millisecondOffsetIntoMovieRef = sensorDataReference.GetMovieTimeOffsetInMilliseconds(frameIndex);
                }
            }

            return millisecondOffsetIntoMovieRef;
        }

        /// <summary>
        /// Builds a temperature map for the area in °C, K or °F and reports its mean, spread and
        /// the min and max pixels; any other unit returns null with 87.
        /// </summary>
        public override unsafe tl.MemoryBlock GetTempMap(int frameIndex, [mdr.MarshalAs(mdr.UnmanagedType.U1)] bool tempInDoubles, [mdr.MarshalAs(mdr.UnmanagedType.U1)] bool getPIPScaledData, float em, float transmissionCoeff, float bgTempC, nia.TemperatureUnit desiredTempUnits, ref nu.Rectangle areaOfInterest, ref int err, ref double average, ref double stdDev, ref int minTempArrayIndex, ref int maxTempArrayIndex)
        {
            // Only Celsius, Kelvin and Fahrenheit reach the map-building code.
            switch (desiredTempUnits)
            {
                case nia.TemperatureUnit.Celsius:
                case nia.TemperatureUnit.Kelvin:
                case nia.TemperatureUnit.Fahrenheit:
                {
                    // Only the background temperature is validated here. Emissivity is normalized
                    // below instead of rejected, and transmission is passed on unchecked.
                    if (!TempHelpers.IsValidTempC(bgTempC))
                    {
                        err = 87;
                        sys1.GC.KeepAlive(this);
                        return null;
                    }

                    nu.Rectangle sensorRect;
                    nu.Rectangle minMaxArea;
                    nu.Rectangle originalAreaOfInterest;
                    nu.Rectangle areaOfInterestAsNormalized;
                    double avg_TempC;
                    double stdDev_TempC;
                    int maxTempArrayIndex_TempC;
                    int minTempArrayIndex_TempC;
                    double* src_Ptr_AsTempC_AsDouble;
                    float* tmp_5;
                    var emNormalized = em;
                    // The normalization works on a copy, so the caller's em keeps its value. Only
                    // emNormalized reaches BuildTempMap.
                    TempHelpers.NormalizeEmissivity(ref emNormalized);
                    sensorRect = this.GetSensorRect();
                    // The area is normalized and given a non-zero size first; an area not touching
                    // the sensor is rejected with 87.
                    originalAreaOfInterest = tl.GeometryHelpers.NormalizeRect(areaOfInterest);
                    areaOfInterestAsNormalized = tl.GeometryHelpers.MakeSureRectHasNonNullArea(originalAreaOfInterest);
                    if (!tl.GeometryHelpers.Rect1_IntersectsWith_Rect2(areaOfInterestAsNormalized, sensorRect))
                    {
                        err = 87;
                        sys1.GC.KeepAlive(this);
                        return null;
                    }

                    // Without PIP scaling the area is clipped to the sensor, so the map only
                    // covers real pixels.
                    if (!getPIPScaledData)
                    {
                        areaOfInterestAsNormalized = tl.GeometryHelpers.GetRectsIntersection(areaOfInterestAsNormalized, sensorRect);
                        areaOfInterestAsNormalized = tl.GeometryHelpers.MakeSureRectHasNonNullArea(areaOfInterestAsNormalized);
                    }

                    // Both indices start at -1. They reach the caller only through the copies made
                    // after every step succeeds.
                    minTempArrayIndex_TempC = maxTempArrayIndex_TempC = -1;
                    using (var tempMapTemp_ts0 = new ClrMarshal.MemoryBlockHandle())
                    {
                        // err is also an input: a non-zero value passed in by the caller skips all
                        // work, and null is returned.
                        if (err == 0)
                        {
                            float* tempC_Ptr = default;
                            tempC_Ptr = this._sensorData.GetIRSensorDataPtrDirect(frameIndex, ref err);
                            // Min and max are searched over the chosen area and indexed in its map;
                            // a PIP-scaled map keeps the whole sensor's indices.
                            int idx_NewMinAndMax = this.ConvertMinMaxIndicesToArea(tempC_Ptr, getPIPScaledData ? sensorRect : areaOfInterestAsNormalized, ref minTempArrayIndex_TempC, ref maxTempArrayIndex_TempC);
                            // The map is built only when the min/max search returns 0, and err
                            // takes that search's code.
                            err = idx_NewMinAndMax;
                            if (idx_NewMinAndMax == 0)
                            {
                                // areaOfInterestAsNormalized is passed by ref. Whatever
                                // BuildTempMap leaves in it sets the map width used for the
                                // statistics and the area handed back to the caller.
                                tempMapTemp_ts0.reset(this.BuildTempMap(frameIndex, getPIPScaledData, tempInDoubles, emNormalized, transmissionCoeff, bgTempC, ref areaOfInterestAsNormalized, ref err));
                                if (tempMapTemp_ts0.GetBlock() != null)
                                {
                                    // Maps are built in °C, so only K and F need the in-place
                                    // conversion; the count is bytes>>2 for floats and bytes>>3
                                    // for doubles.
                                    if (desiredTempUnits != nia.TemperatureUnit.Celsius)
                                    {
                                        if (!tempInDoubles)
                                        {
                                            tmp_5 = (float*)tempMapTemp_ts0.op_MemberSelection().GetMemoryPtrDirect();
                                            err = TempHelpers.ConvertTemperaturesFromCToSpecified(tmp_5, (int)(tempMapTemp_ts0.op_MemberSelection().GetNumAllocatedBytes() >> 2), desiredTempUnits, false);
                                        }
                                        else
                                        {
                                            src_Ptr_AsTempC_AsDouble = (double*)tempMapTemp_ts0.op_MemberSelection().GetMemoryPtrDirect();
                                            err = TempHelpers.ConvertTemperaturesFromCToSpecified(src_Ptr_AsTempC_AsDouble, (int)(tempMapTemp_ts0.op_MemberSelection().GetNumAllocatedBytes() >> 3), desiredTempUnits, false);
                                        }
                                    }

                                    if (err == 0)
                                    {
                                        avg_TempC = stdDev_TempC = 0d;
                                        // Example: a 320x240 sensor with a 100x300 area has a
                                        // narrower width, so the statistics area becomes 100x300
                                        // at the origin; a 400x300 area leaves it at 320x240.
                                        minMaxArea = new nu.Rectangle(0, 0, sensorRect.Width, sensorRect.Height);
                                        // Statistics cover the whole map, which is the smaller of
                                        // the sensor and area sizes.
                                        if (areaOfInterestAsNormalized.Width < minMaxArea.Width || areaOfInterestAsNormalized.Height < minMaxArea.Height)
                                        {
                                            minMaxArea = new nu.Rectangle(0, 0, areaOfInterestAsNormalized.Width, areaOfInterestAsNormalized.Height);
                                        }

                                        if (!tempInDoubles)
                                        {
                                            // The map's row width is the area width, matching the
                                            // packed layout built above, with the average and
                                            // spread taken over minMaxArea.
                                            err = Module1.GetAreaAverageAndStdDev((float*)tempMapTemp_ts0.op_MemberSelection().GetMemoryPtrDirect(), areaOfInterestAsNormalized.Width, areaOfInterestAsNormalized.Height, minMaxArea, ref avg_TempC, ref stdDev_TempC);
                                        }
                                        else
                                        {
                                            err = Module1.GetAreaAverageAndStdDev((double*)tempMapTemp_ts0.op_MemberSelection().GetMemoryPtrDirect(), areaOfInterestAsNormalized.Width, areaOfInterestAsNormalized.Height, minMaxArea, ref avg_TempC, ref stdDev_TempC);
                                        }

                                        // Out values are only written when every step succeeded;
                                        // on failure the caller's values stay as they were.
                                        if (err == 0)
                                        {
                                            minTempArrayIndex = minTempArrayIndex_TempC;
                                            maxTempArrayIndex = maxTempArrayIndex_TempC;
                                            average = avg_TempC;
                                            stdDev = stdDev_TempC;
                                        }
                                    }
                                }
                            }

                            if (err == 0)
                            {
                                // On success the caller gets the actual area used, which may be
                                // clipped.
                                areaOfInterest = areaOfInterestAsNormalized;
                                // Every return path calls GC.KeepAlive, so this object is not
                                // collected while raw pointers obtained through it are still in
                                // use.
                                sys1.GC.KeepAlive(this);
                                return tempMapTemp_ts0.release();
                            }
                        }

                        if (null != tempMapTemp_ts0.GetBlock())
                        {
                            tempMapTemp_ts0.reset(null);
                        }

                        sys1.GC.KeepAlive(this);
                        return null;
                    }
                }

                // Any other unit value is rejected with 87 before any allocation.
                default:
                {
                    err = 87;
                    sys1.GC.KeepAlive(this);
                    return null;
                }
            }
        }

        /// <summary>
        /// Re-evaluates a temperature under new emissivity, background and transmission by going
        /// back to energy with the old settings.
        /// </summary>
        protected virtual int ConvertSensorValue2TempC(int frameIndex, float sensorValue, float em_Orig, float bgTempC_Orig, float transmissionCoeff_Orig, float em_New, float bgTempC_New, float transmissionCoeff_New, ref float tempC)
        {
            // Goes back to energy with the original settings, then forward to a temperature with
            // the new ones. Equal old and new settings therefore give back the same temperature,
            // up to rounding in the two conversions.
            tempC = 0f;
            var energy = this.EnergyFromTempC(frameIndex, sensorValue, em_Orig, bgTempC_Orig, transmissionCoeff_Orig);
            tempC = this.TempCFromEnergy(frameIndex, energy, em_New, bgTempC_New, transmissionCoeff_New);
            return 0;
        }

        /// <summary>
        /// Unlike the protected overload, sensorValue is taken to be an energy and converted with a
        /// single TempCFromEnergy call; the result is always 0.
        /// </summary>
        public override int ConvertSensorValue2TempC(int frameIndex, float sensorValue, float em, float bgTempC, float transmissionCoeff, ref float tempC)
        {
            tempC = 0f;
            tempC = this.TempCFromEnergy(frameIndex, sensorValue, em, bgTempC, transmissionCoeff);
            return 0;
        }

        /// <summary>
        /// Both conversions are passed straight to _sensorData with the frame index, so per-frame
        /// calibration lives there.
        /// </summary>
        public virtual float EnergyFromTempC(int frameIndex, float tempC_Target, float em_Orig, float bgTempC_Orig, float transmissionCoeff_Orig)
        {
            var energy = this._sensorData.EnergyFromTempC(frameIndex, tempC_Target, em_Orig, bgTempC_Orig, transmissionCoeff_Orig);
            return energy;
        }

        public virtual float TempCFromEnergy(int frameIndex, float energy_Target, float em_Orig, float bgTempC_Orig, float transmissionCoeff_Orig)
        {
            var tempC = this._sensorData.TempCFromEnergy(frameIndex, energy_Target, em_Orig, bgTempC_Orig, transmissionCoeff_Orig);
            return tempC;
        }

        [return: mdr.MarshalAs(mdr.UnmanagedType.U1)]
        public virtual bool CopyToAndCalculate(int frameIndex, nfu.IIRTemperatureData destination, float emissivity, float bgTempC, float transmissionFactor)
        {
            // Always false; no copy is made.
            return false;
        }

        /// <summary>
        /// These settings are read live from _sensorData on each call, with no cached copy.
        /// </summary>
        public override float GetEmissivity()
        {
            return this._sensorData.GetEmissivity();
        }

        public override float GetBgTempC()
        {
            return this._sensorData.GetBgTempC();
        }

        public virtual float GetTransmissionCorrectionCoefficient()
        {
            return this._sensorData.GetTransmissionCorrectionCoefficient();
        }

        [return: mdr.MarshalAs(mdr.UnmanagedType.U1)]
        protected bool EBTMatches(float em, float transmissionCoeff, float bgTempC)
        {
            // Always reports a match regardless of the arguments.
            return true;
        }

        /// <summary>
        /// Runs the min/max search over the whole sensor rectangle and returns only its error code.
        /// The found indices are kept in locals and dropped.
        /// </summary>
        protected virtual unsafe int IdentifyMinAndMaxOfTheSensor_F32(int frameIndex, int coldPointPixelIndex, int hotPointPixelIndex)
        {
            int err = 0;
            var sensorRect = this.GetSensorRect();
            this.GetLowestPossibleSensorValue(-1);
            this.GetHighestPossibleSensorValue(-1);
            var ret = 0;
            float* singleIDProvider = default;
            int errRef = default;
            singleIDProvider = this._sensorData.GetIRSensorDataPtrDirect(frameIndex, ref errRef);
            int hotSpotIdx = default;
            int coldSpotIdx = default;
            err = this.ConvertMinMaxIndicesToArea(singleIDProvider, sensorRect, ref coldSpotIdx, ref hotSpotIdx);
            ret = err;
            return ret;
        }

        /// <summary>
        /// The indices come back relative to sensorArea's own row-major layout, not the whole
        /// sensor's.
        /// </summary>
        protected override unsafe int DetermineMinMaxOfArea(int frameIndex, nu.Rectangle sensorArea, ref int minValueIdx, ref int maxValueIdx)
        {
            float* sensorValues = default;
            int errRef = default;
            sensorValues = this._sensorData.GetIRSensorDataPtrDirect(frameIndex, ref errRef);
            return this.ConvertMinMaxIndicesToArea(sensorValues, sensorArea, ref minValueIdx, ref maxValueIdx);
        }

        /// <summary>
        /// The span -100..2000 is the value range this temperature type reports, against
        /// -32767..32767 and 0..65535 for the raw 16-bit types.
        /// </summary>
        protected override int MIN_SENSOR_VALUE()
        {
            return -100;
        }

        protected override int MAX_SENSOR_VALUE()
        {
            return 2000;
        }

        [mds.HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([mdr.MarshalAs(mdr.UnmanagedType.U1)] bool disposing)
        {
            // Only Dispose(true) drops the _sensorData reference; the finalizer path leaves it and
            // runs just the base cleanup.
            if (disposing)
            {
                try
                {
                    // The reference is dropped before the base cleanup runs in the finally block.
                    this._sensorData = null;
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
        /// Example: sensor width 320, a found index of 1285 is row 4, column 5. For an area at
        /// (2,3) with width 10 it becomes 5 + 10*(4-3) - 2 = 13.
        /// </summary>
        protected unsafe int ConvertMinMaxIndicesToArea(float* sensorValues, nu.Rectangle sensorArea, ref int minValueIdx, ref int maxValueIdx)
        {
            // Same index conversion as the 16-bit variant, but the native search runs over float
            // values.
            int swig_r = Module1.FindMinMaxIndicesByColumn(sensorValues, this._sensorWidth, this._sensorHeight, sensorArea, ref minValueIdx, ref maxValueIdx);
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

            // Keeps this object reachable until the native search and the reads of _sensorWidth
            // are done.
            sys1.GC.KeepAlive(this);
            return swig_r;
        }
    }
}
