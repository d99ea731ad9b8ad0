/*
 * Turns the raw 16-bit per-pixel values of a frame into temperatures and value maps. A float
 * conversion table indexed by sensor value lives in a shared cache under
 * _tempConversionTableCookie. It is tagged with the emissivity, transmission coefficient and
 * background temperature it was computed for; a zero emissivity tag marks it stale, and each table
 * writer clears the tag on failure. GetTempC and GetTempCByIndex read through the full table,
 * which GetTempConversionTableAndRecalcIfRequired and RecalcTempConversionTable rebuild when
 * needed, while ConvertSensorValue2TempC has the subclass compute a single entry. GetPixelDataMap
 * crops or resamples raw values into 2-, 4- or 8-byte integers, GetTempMap and BuildTempMap turn
 * those into temperature maps, and the extrema helpers locate min and max pixels over a sensor
 * rectangle.
 */
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using ClrMarshal;

using Selmetra.Thermography.LibSupport1;

using Selmetra.Thermography.IRData;

namespace Selmetra.Thermography.IRImage
{
	/// <summary>
	/// Derived classes supply ComputeTempConversionTableForSensorDataRange and may override
	/// GetIRSensorDataType for unsigned data. The members here keep the table's recorded parameters
	/// (_tempConversionTableEmissivity, _tempConversionTableTransmissionCoefficient,
	/// _tempConversionTableBgTempC) in step with its contents: a failed or mismatched write clears
	/// them, and each table user checks them before trusting the cached buffer.
	/// </summary>
	abstract class IRSensorPData : IRSensor
	{
		/// <summary>
		/// Source of each frame's raw value buffer. GetPixelDataMap, GetSensorValue_Energy and the
		/// extrema methods dereference it, so it must be set before those run; Dispose clears it.
		/// </summary>
		protected IIRSensorData _sensorData;

		protected IIRSensorData2 _sensorData2;

		/// <summary>
		/// Fills conversionTable with temperatures for sensor values
		/// lowSensorValue..highSensorValue under the given parameters and returns 0 on success.
		/// Callers pass the start of the full-size table and later read value v at element v plus
		/// the magnitude of a negative lowest possible value, so entries must sit at those
		/// positions. ConvertSensorValue2TempC asks for one value and RecalcTempConversionTable for
		/// the whole range; a nonzero result makes either caller mark the table dirty.
		/// </summary>
		protected abstract unsafe int ComputeTempConversionTableForSensorDataRange(int lowSensorValue, int highSensorValue, void* conversionTable, float em, float transmissionCoeff, float bgTempC);

		/// <summary>
		/// Starts with no sensor data attached; _sensorData must be assigned before any method that
		/// reads frame values.
		/// </summary>
		public IRSensorPData()
		{
            _sensorData = null;
		}

        /// <summary>
        /// Signed 16-bit is the default here; a subclass returning another type sends
        /// GetPixelDataMap and DetermineMinMaxOfArea down their unsigned 16-bit paths and changes
        /// the type given to MakeS32 in BuildTempMap.
        /// </summary>
        public override IR_SENSOR_DATA_TYPE GetIRSensorDataType()
        {
            return IR_SENSOR_DATA_TYPE.SENSOR_DATA_VALUE_SHORT;
        }
        /// <summary>
        /// Returns 87 when a parameter check fails or the point lies off the sensor, otherwise the
        /// status of the path taken. The cached table is used only when it is valid and within
        /// 0.001 of the given emissivity, transmission coefficient and background temperature;
        /// GetTempCByIndex then looks up a table built from the sensor's own stored parameters. Any
        /// other combination converts the single value through ConvertSensorValue2TempC.
        /// </summary>
        public override int GetTempC(int frameIndex, Point pt, float em, float transmissionCoeff, float bgTempC, ref float tempC)
        {
            int rc;
            int idx;

            if(!TempHelpers.IsValidEmissivity(em) ||
                !TempHelpers.IsValidTempC(tempC) ||
                !TempHelpers.IsValidTransmissionCorrectionCoefficient(transmissionCoeff))
                return 87;

            //
            // CONVERT A SENSOR POINT INTO A SENSOR AREA PIXEL INDEX
            //
            idx = this.TranslateSensorPoint2SensorPixelIndex(pt.X, pt.Y);
            // A negative index from TranslateSensorPoint2SensorPixelIndex is treated as a point
            // off the sensor.
            if(idx<0)
                return 87;

            //
            // USE THE TEMP CONVERSION TABLE IF THE GIVEN PARAMETERS DON'T CHANGE IT
            //
            if(_tempConversionTableEmissivity!=0.0f && (false==IsTempConversionTableRecalcRequiredDueToEBTChange(em, transmissionCoeff, bgTempC)))
            {
                return GetTempCByIndex(frameIndex, idx, ref tempC);
            }

            int sensorValue = GetSensorValue_Energy(frameIndex, idx);

            rc = ConvertSensorValue2TempC(frameIndex, sensorValue, em, bgTempC, transmissionCoeff, ref tempC);
            return rc;
         }
        /// ///////////////////////////////////////////////////////////////////////
        /// <summary>
        ///   Gets the temperature by indexing to the temperature conversion
        /// data structure using the given pixel index and computes the temperature.
        /// This method is the simplest when dealing with individual temperatures.
        /// </summary>
        /// <param name="frameIndex">0-based index of the frame</param>
        /// <param name="idx">0-based index of the temperature entry</param>
        /// <param name="tempC">temperature output</param>
        /// ///////////////////////////////////////////////////////////////////////
        public override int GetTempCByIndex(int frameIndex, int idx, ref float tempC)
        {
            int rc;
            CachedBuffer tempConversionTable = null;
            int err = 0;

            // Valid indices run from 0 to width*height-1; a 320x240 sensor accepts 0..76799.
            if(false == (idx >= 0 && idx < (_sensorHeight * _sensorWidth) ) )
                return 87;

            // Yields a caller-owned CachedBuffer whose table matches the sensor's stored
            // emissivity, transmission coefficient and background temperature. The table is
            // recomputed first when the recorded parameters differ or the buffer is new.
            GetTempConversionTableAndRecalcIfRequired(ref tempConversionTable, ref err);
            // there is the unlikely event that a table is not present: alloc failed
            if(err != 0)
            {
                // On failure the returned buffer is an empty CachedBuffer; it is still disposed so
                // every path releases what GetTempConversionTableAndRecalcIfRequired handed over.
                tempConversionTable.Dispose();
                return err;
			}

			try
			{
                tempC = GetTempCUsingTempConversionTable(frameIndex, tempConversionTable, idx);
                rc = err;
			}
            finally
			{
				// The finally releases the buffer even if the table lookup throws.
				tempConversionTable.Dispose();
			}

        	return rc;
		}

        /// <summary>
        /// Builds the temperature map of the area from the sensor values (as GetPixelDataMap
        /// gives them, cropped or PIP-scaled) in °C, K or °F, with its mean and spread; the min
        /// and max pixels are those of the whole sensor, as for temperature-data sensors. Any
        /// other unit or an invalid background temperature returns null with 87.
        /// </summary>
        public override unsafe MemoryBlock GetTempMap(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool tempInDoubles, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, float em, float transmissionCoeff, float bgTempC, Selmetra.Thermography.IRAccess.TemperatureUnit desiredTempUnits, ref Rectangle areaOfInterest, ref int err, ref double average, ref double stdDev, ref int minTempArrayIndex, ref int maxTempArrayIndex)
        {
            // err starts at 0 so callers see 0 on success; each failure below sets it before
            // returning null.
            err = 0;
            if ((desiredTempUnits != IRAccess.TemperatureUnit.Celsius && desiredTempUnits != IRAccess.TemperatureUnit.Kelvin && desiredTempUnits != IRAccess.TemperatureUnit.Fahrenheit) || !TempHelpers.IsValidTempC(bgTempC))
            {
                err = 87;
                return null;
            }
            // Works on a copy so areaOfInterest is written back only after the whole map has
            // succeeded.
            Rectangle area = areaOfInterest;
            int minIdx = -1, maxIdx = -1;
            // Extrema are searched over the whole sensor rectangle rather than the area. When that
            // rectangle starts at 0,0 the area-relative conversion in MapExtremaIndicesShort
            // leaves the indices unchanged, so minTempArrayIndex and maxTempArrayIndex refer to
            // sensor pixels, not to entries of the returned map.
            err = DetermineMinMaxOfArea(frameIndex, GetSensorRect(), ref minIdx, ref maxIdx);
            if (err != 0)
                return null;
            // Sensor values come back as 4-byte ints, one per output pixel, cropped from or scaled
            // to the area; the handle owns the block, so every return path releases it.
            using (MemoryBlockHandle values = new MemoryBlockHandle(GetPixelDataMap(frameIndex, 4, getPIPScaledData, ref area, ref err)))
            {
                if (err != 0 || values.GetBlock() == null)
                    return null;
                // For a 160x120 area count is 19200, giving a 76800-byte float map or a
                // 153600-byte double map.
                int count = area.Width * area.Height;
                int* sensorValues = (int*)values.GetBlock().GetMemoryPtrDirect();
                using (MemoryBlockHandle map = new MemoryBlockHandle(MemoryBlock.New((uint)(count * (tempInDoubles ? 8 : 4)))))
                {
                    if (map.GetBlock() == null)
                    {
                        // 8 is the same code GetPixelDataMap sets when its own allocation fails.
                        err = 8;
                        return null;
                    }
                    void* temps = map.GetBlock().GetMemoryPtrDirect();
                    for (int i = 0; i < count; i++)
                    {
                        float tempC = 0f;
                        // Each value goes through ConvertSensorValue2TempC separately, which
                        // validates it, fetches the table buffer and computes just that entry; the
                        // first value it rejects aborts the whole map.
                        err = ConvertSensorValue2TempC(frameIndex, sensorValues[i], em, bgTempC, transmissionCoeff, ref tempC);
                        if (err != 0)
                            return null;
                        if (tempInDoubles)
                            ((double*)temps)[i] = tempC;
                        else
                            ((float*)temps)[i] = tempC;
                    }
                    // Temperatures are produced in °C and converted in place afterwards, so the
                    // loop above never branches on the unit.
                    if (desiredTempUnits != IRAccess.TemperatureUnit.Celsius)
                        err = tempInDoubles ? TempHelpers.ConvertTemperaturesFromCToSpecified((double*)temps, count, desiredTempUnits, false)
                                            : TempHelpers.ConvertTemperaturesFromCToSpecified((float*)temps, count, desiredTempUnits, false);
                    if (err != 0)
                        return null;
                    double avg = 0d, dev = 0d;
                    // Statistics cover the whole compact map: a rectangle at 0,0 with the map's
                    // own width and height, indexing the count-element array rather than the
                    // sensor.
                    Rectangle whole = new Rectangle(0, 0, area.Width, area.Height);
                    err = tempInDoubles ? Module1.GetAreaAverageAndStdDev((double*)temps, area.Width, area.Height, whole, ref avg, ref dev)
                                        : Module1.GetAreaAverageAndStdDev((float*)temps, area.Width, area.Height, whole, ref avg, ref dev);
                    if (err != 0)
                        return null;
                    average = avg;
                    stdDev = dev;
                    minTempArrayIndex = minIdx;
                    maxTempArrayIndex = maxIdx;
                    areaOfInterest = area;
                    // release hands the block to the caller instead of letting the using statement
                    // dispose it. The ref outputs are assigned just before, so a failure never
                    // leaves partial results in them.
                    return map.release();
                }
            }
        }

        public override MemoryBlock GetPixelDataMap(int frameIndex, int valueByteAlignment, bool getPIPScaledData, ref Rectangle areaOfInterest, float em, float bgTempC, float transmissionCoeff, ref int err)
        {
            // The emissivity, background temperature and transmission arguments play no part in a
            // raw value map; this forwards to the overload that only copies values.
            return GetPixelDataMap(frameIndex, valueByteAlignment, getPIPScaledData, ref areaOfInterest, ref err);
        }

        /// <summary>
        /// Copies the raw values of one frame into a new block of areaOfInterest.Width*Height
        /// entries, each valueByteAlignment bytes wide (2, 4 or 8). An area that fits the sensor is
        /// cropped at its Left/Top offset; a wider or taller area instead samples the whole sensor
        /// nearest-neighbour and ignores the offset. Returns null with err set when allocation
        /// fails (8) or the frame pointer is missing.
        /// </summary>
        unsafe public override MemoryBlock GetPixelDataMap(int frameIndex, int valueByteAlignment, bool getPIPScaledData, ref Rectangle areaOfInterest, ref int err)
        {
            Int16* pSensorDataValues;
            UInt16* pSensorDataValuesU16;

            int num_pixels;
            int sensorPixIdx;
            int y_, x_, y, x, capacity;
            int floor__y_, floor__x_;
            int buff_idx;
            bool scaleInsteadOfCrop;
            IR_SENSOR_DATA_TYPE sensorDataType;

            scaleInsteadOfCrop = false;
            // Scaling is chosen when either dimension exceeds the sensor, and then both axes are
            // resampled: a 640x100 area on a 320x240 sensor stretches the width and squeezes the
            // height.
            if(areaOfInterest.Width>_sensorWidth || areaOfInterest.Height>_sensorHeight)
                scaleInsteadOfCrop = true;

            sensorDataType = GetIRSensorDataType();
            pSensorDataValuesU16 = null;
            pSensorDataValues = null;

            buff_idx = 0;
            sensorPixIdx = 0;
            x = areaOfInterest.Left;
            y = areaOfInterest.Top;
            // capacity is the output row count and num_pixels the output row length.
            capacity = areaOfInterest.Height;
            num_pixels = areaOfInterest.Width;

            using(MemoryBlockHandle buff = new MemoryBlockHandle())
            {
                // Byte size of the output: for example, 100 rows of 200 pixels at 4 bytes is
                // 80000.
                buff.reset(MemoryBlock.New((uint)(capacity * num_pixels * valueByteAlignment)));

                if(buff.GetBlock()==null)
                {
                    err = 8;
                }
                else
                {
                    // Only one of the two pointers is set, chosen by the data type, and the copy
                    // loops below read through that one.
                    if(IR_SENSOR_DATA_TYPE.SENSOR_DATA_VALUE_SHORT == sensorDataType)
                    {
                        pSensorDataValues = (Int16*)_sensorData.GetIRSensorDataPtrDirect(frameIndex, ref err);
                    }
                    else
                    {
                        pSensorDataValuesU16 = (UInt16*)_sensorData.GetIRSensorDataPtrDirect(frameIndex, ref err);
                    }

                    // A null pointer with no reported error still counts as a failure, reported as
                    // 13.
                    if(0 == err && null == pSensorDataValues && null == pSensorDataValuesU16)
                        err = 13;

                    if(0 != err)
                    {
                        // Nothing is copied when the frame data is unavailable.
                    }
                    else if(valueByteAlignment == 4)
                    {
                        int* int_buff = (Int32*)buff.GetBlock().GetMemoryPtrDirect();

                        if(IR_SENSOR_DATA_TYPE.SENSOR_DATA_VALUE_SHORT == sensorDataType)
                        {
                            // floor__y_ holds 2*y_+1, the centre of the output row in half-pixel
                            // units, stepping by 2 per row; floor__x_ does the same for columns.
                            for(y_ = 0, floor__y_ = 1; y_ < capacity; ++y_, floor__y_ += 2)
                            {
                                if(false == scaleInsteadOfCrop)
                                    sensorPixIdx = (_sensorWidth * (y_ + y)) + x;

                                for(x_ = 0, floor__x_ = 1; x_ < num_pixels; ++x_, floor__x_ += 2, ++sensorPixIdx, ++buff_idx)
                                {
                                    if(scaleInsteadOfCrop)
                                        sensorPixIdx = (floor__y_ * _sensorHeight / (capacity << 1)) * _sensorWidth + floor__x_ * _sensorWidth / (num_pixels << 1);

                                    // Signed values widen to Int32 with their sign kept.
                                    int_buff[buff_idx] = (Int32)(pSensorDataValues[sensorPixIdx]);
                                }
                            }
                        }
                        else
                        {
                            for(y_ = 0, floor__y_ = 1; y_ < capacity; ++y_, floor__y_ += 2)
                            {
                                if(false == scaleInsteadOfCrop)
                                    sensorPixIdx = (_sensorWidth * (y_ + y)) + x;

                                for(x_ = 0, floor__x_ = 1; x_ < num_pixels; ++x_, floor__x_ += 2, ++sensorPixIdx, ++buff_idx)
                                {
                                    if(scaleInsteadOfCrop)
                                        sensorPixIdx = (floor__y_ * _sensorHeight / (capacity << 1)) * _sensorWidth + floor__x_ * _sensorWidth / (num_pixels << 1);

                                    // Unsigned values widen to Int32 without sign, so 0..65535
                                    // stay positive.
                                    int_buff[buff_idx] = (Int32)(pSensorDataValuesU16[sensorPixIdx]);
                                }
                            }
                        }
                    }
                    else if(valueByteAlignment == 2)
                    {
                        Int16* int_buff = (Int16*)buff.GetBlock().GetMemoryPtrDirect();

                        if(IR_SENSOR_DATA_TYPE.SENSOR_DATA_VALUE_SHORT == sensorDataType)
                        {
                            for(y_ = 0, floor__y_ = 1; y_ < capacity; ++y_, floor__y_ += 2)
                            {
                                if(false == scaleInsteadOfCrop)
                                    sensorPixIdx = (_sensorWidth * (y_ + y)) + x;

                                for(x_ = 0, floor__x_ = 1; x_ < num_pixels; ++x_, floor__x_ += 2, ++sensorPixIdx, ++buff_idx)
                                {
                                    if(scaleInsteadOfCrop)
                                        sensorPixIdx = (floor__y_ * _sensorHeight / (capacity << 1)) * _sensorWidth + floor__x_ * _sensorWidth / (num_pixels << 1);

                                    int_buff[buff_idx] = pSensorDataValues[sensorPixIdx];
                                }
                            }
                        }
                        else
                        {
                            for(y_ = 0, floor__y_ = 1; y_ < capacity; ++y_, floor__y_ += 2)
                            {
                                if(false == scaleInsteadOfCrop)
                                    sensorPixIdx = (_sensorWidth * (y_ + y)) + x;

                                for(x_ = 0, floor__x_ = 1; x_ < num_pixels; ++x_, floor__x_ += 2, ++sensorPixIdx, ++buff_idx)
                                {
                                    if(scaleInsteadOfCrop)
                                        sensorPixIdx = (floor__y_ * _sensorHeight / (capacity << 1)) * _sensorWidth + floor__x_ * _sensorWidth / (num_pixels << 1);

                                    // Unsigned values are narrowed to Int16, keeping the low 16
                                    // bits, so anything above 32767 is stored as negative (40000
                                    // becomes -25536).
                                    int_buff[buff_idx] = (Int16)(pSensorDataValuesU16[sensorPixIdx]);
                                }
                            }
                        }
                    }
                    else if(valueByteAlignment == 8)
                    {
                        // 8-byte slots let BuildTempMap later overwrite each entry in place with a
                        // double.
                        Int64* int_buff = (Int64*)buff.GetBlock().GetMemoryPtrDirect();

                        if(IR_SENSOR_DATA_TYPE.SENSOR_DATA_VALUE_SHORT == sensorDataType)
                        {
                            for(y_ = 0, floor__y_ = 1; y_ < capacity; ++y_, floor__y_ += 2)
                            {
                                if(false == scaleInsteadOfCrop)
                                    sensorPixIdx = (_sensorWidth * (y_ + y)) + x;

                                for(x_ = 0, floor__x_ = 1; x_ < num_pixels; ++x_, floor__x_ += 2, ++sensorPixIdx, ++buff_idx)
                                {
                                    if(scaleInsteadOfCrop)
                                        sensorPixIdx = (floor__y_ * _sensorHeight / (capacity << 1)) * _sensorWidth + floor__x_ * _sensorWidth / (num_pixels << 1);

                                    int_buff[buff_idx] = (Int64)(pSensorDataValues[sensorPixIdx]);
                                }
                            }
                        }
                        else
                        {
                            for(y_ = 0, floor__y_ = 1; y_ < capacity; ++y_, floor__y_ += 2)
                            {
                                if(false == scaleInsteadOfCrop)
                                    sensorPixIdx = (_sensorWidth * (y_ + y)) + x;

                                for(x_ = 0, floor__x_ = 1; x_ < num_pixels; ++x_, floor__x_ += 2, ++sensorPixIdx, ++buff_idx)
                                {
                                    if(scaleInsteadOfCrop)
                                        sensorPixIdx = (floor__y_ * _sensorHeight / (capacity << 1)) * _sensorWidth + floor__x_ * _sensorWidth / (num_pixels << 1);

                                    int_buff[buff_idx] = (Int64)(pSensorDataValuesU16[sensorPixIdx]);
                                }
                            }
                        }
                    }
                }

                if(0==err)
                {
                    // GC.KeepAlive keeps this object reachable until the raw pointers taken from
                    // _sensorData are no longer in use.
                    GC.KeepAlive(this);
                    return buff.release();
                }

                // On failure the partly filled block is freed through the handle before null is
                // returned.
                if(null!=buff.GetBlock())
                    buff.reset(null);
                GC.KeepAlive(this);
                return null;
            }
        }
        /// <summary>
        /// Converts one raw value by having the subclass compute just that value's entry in the
        /// shared table buffer and then reading it back. tempC is zeroed first, so every error
        /// return leaves 0. Returns 87 for an invalid value or parameter, 8 when no table buffer is
        /// available, or the subclass status.
        /// </summary>
        unsafe public override int ConvertSensorValue2TempC(int frameIndex, float sensorValue, float em, float bgTempC, float transmissionCoeff, ref float tempC)
        {
            tempC = 0;

            float* pTable;
            // The float is truncated toward zero through double, so 1234.9 becomes 1234 and -3.7
            // becomes -3.
            int senserValueS32 = (Int32)(double)(sensorValue);

            //
            // SANITY CHECKS
            //
            if(false==this.IsValidSensorValue(senserValueS32))
                return 87;
            if(!TempHelpers.IsValidEmissivity(em))
                return 87;
            if(!TempHelpers.IsValidTempC(bgTempC))
                return 87;
            if(!TempHelpers.IsValidTransmissionCorrectionCoefficient(transmissionCoeff))
                return 87;

            int rc;
            float tEM=em;
            // Emissivity is normalized on a copy, and that normalized value drives both the
            // computation and the staleness test below.
            TempHelpers.NormalizeEmissivity(ref tEM);

            int tSize;
            tSize = GetTempConversionTableSizeElements();

            // The buffer is sized for the full value range, at four bytes per element, and
            // requested with the same cache and cookie as the full table, so the single entry
            // lands at its full-table position.
            using(CachedBuffer tempConversionTable = new CachedBuffer(LargeBuffersCache.GetTempConversionTablesCache(), tSize << 2, _tempConversionTableCookie))
            {
                if(null==tempConversionTable.GetMemoryPtrDirect())
                    return 8;

                rc = ComputeTempConversionTableForSensorDataRange(senserValueS32, senserValueS32, tempConversionTable.GetMemoryPtrDirect(), tEM, transmissionCoeff, bgTempC);
                if(0 != rc)
                {
                    // After a failed computation the recorded parameters are cleared, so the next
                    // table user recomputes everything.
                    MarkTempConversionTableAsDirty();
                    return rc;
                }

                // The table is marked dirty when the record is empty, the buffer is new, or the
                // record differs from the parameters just used, because the table as a whole then
                // no longer matches its record. When they match, the rewritten entry agrees with
                // the rest and the record stays.
                if(0.0f==_tempConversionTableEmissivity || tempConversionTable.IsNewlyAllocated() || IsTempConversionTableRecalcRequiredDueToEBTChange(tEM, transmissionCoeff, bgTempC))
                {
                    MarkTempConversionTableAsDirty();
                }

                pTable = (float*)tempConversionTable.GetMemoryPtrDirect();

                int idx;
                // idx holds the lowest possible sensor value, used as an offset, not a pixel
                // index.
                idx = GetLowestPossibleSensorValue(-1);

                if(idx<0)
                {
                    // Shifting by the magnitude of a negative lowest value makes pTable[v] address
                    // element v minus lowest; with lowest -100, value -100 reads element 0.
                    pTable = pTable + Math.Abs(idx);
                }

                tempC = pTable[senserValueS32];
            }

            return 0;
        }

        ////////////////////////////////////////////////////////////////////
        ////////////////////////////////////////////////////////////////////
        // conversion table converts from a sensor pixel value index to a temperature index
        //
        //
        unsafe protected virtual MemoryBlock BuildTempMap(int frameIndex, bool getPIPScaledData, bool tempInDoubles, ref Rectangle areaOfInterest, float* conversionTable, int firstSensorValueInConversionTable, ref int err)
        {
            // Builds a temperature map by fetching raw values as 4- or 8-byte integers through
            // GetPixelDataMap and overwriting each slot in place. A value v reads convTblPtr[v -
            // firstSensorValueInConversionTable], after the negative-minimum shift below. Returns
            // the block to the caller, or null with err as GetPixelDataMap left it.
            IR_SENSOR_DATA_TYPE sensorDataType;
            int x_, capacity, conversionTblIdx, globalMin, globalMax;

            sensorDataType = GetIRSensorDataType();

            float* convTblPtr = conversionTable;

            using(MemoryBlockHandle tempMap = new MemoryBlockHandle())
            {
                int pixelByteSize;
                // 4-byte slots become floats and 8-byte slots become doubles, so each temperature
                // exactly fills the integer it replaces.
                if(false == tempInDoubles)
                    pixelByteSize = 4;
                else
                    pixelByteSize = 8;

                tempMap.reset(GetPixelDataMap(frameIndex, pixelByteSize, getPIPScaledData, ref areaOfInterest, ref err));

                globalMin = GetLowestPossibleSensorValue(-1);
                globalMax = GetHighestPossibleSensorValue(-1);

                if(globalMin < 0)
                {
                    // As in ConvertSensorValue2TempC, a negative lowest value shifts the base so
                    // that negative indices land inside the table.
                    convTblPtr = conversionTable + Math.Abs(globalMin);
                }

                if(null == tempMap.GetBlock())
                    return null;

                // capacity counts slots from the block's allocated byte size.
                capacity = (int)(tempMap.GetBlock().GetNumAllocatedBytes() / ((uint)pixelByteSize));

                if(true == tempInDoubles)
                {
                    Int64* pixVals64;
                    pixVals64 = (Int64*)tempMap.GetBlock().GetMemoryPtrDirect();

                    for(x_ = 0; x_ < capacity; ++x_)
                    {
                        // MakeS32 receives the low 32 bits of the stored value and the data type;
                        // subtracting firstSensorValueInConversionTable gives the table index.
                        conversionTblIdx = MakeS32((UInt32)pixVals64[x_], sensorDataType) - firstSensorValueInConversionTable;

                        if(globalMin > conversionTblIdx)
                            conversionTblIdx = (int)((uint)(globalMin - conversionTblIdx - 1) / 32767u) * 32767 + conversionTblIdx + 32767;
                        if(globalMax < conversionTblIdx)
                            conversionTblIdx = -32767 - (int)((uint)(conversionTblIdx - globalMax - 1) / 32767u) * 32767 + conversionTblIdx;

                        ((double*)pixVals64)[x_] = convTblPtr[conversionTblIdx];
                    }
                }
                else
                {
                    // The float path repeats the index handling of the double path and writes a
                    // float over each Int32.
                    Int32* pixVals32;
                    pixVals32 = (Int32*)tempMap.GetBlock().GetMemoryPtrDirect();

                    GetMinCalibratedTempC(-1);
                    GetMaxCalibratedTempC(-1);

                    for(x_ = 0; x_ < capacity; ++x_)
                    {
                        conversionTblIdx = MakeS32((UInt32)pixVals32[x_], sensorDataType) - firstSensorValueInConversionTable;

                        if(globalMin > conversionTblIdx)
                            conversionTblIdx = (int)((uint)(globalMin - conversionTblIdx - 1) / 32767u) * 32767 + conversionTblIdx + 32767;
                        if(globalMax < conversionTblIdx)
                            conversionTblIdx = -32767 - (int)((uint)(conversionTblIdx - globalMax - 1) / 32767u) * 32767 + conversionTblIdx;

                        ((float*)pixVals32)[x_] = convTblPtr[conversionTblIdx];
                    }
                }

                // err is still the GetPixelDataMap status here, and a nonzero value discards the
                // converted block.
                if(0==err)
                {
                    return tempMap.release();
                }
                if(null!=tempMap.GetBlock())
                    tempMap.reset(null);
                return null;
            }
        }
        ////////////////////////////////////////////////////////////////////
        ////////////////////////////////////////////////////////////////////
        unsafe protected virtual float GetTempCUsingTempConversionTable(int frameIndex, CachedBuffer tempConversionTable, int pixelIndex)
        {
            // Indexes the table at the magnitude of the lowest possible value plus the raw value;
            // with lowest -50 and value 10 it reads element 60. No bounds check is made, so the
            // value must lie within the table's range.
            var sensorValue = GetSensorValue_Energy(frameIndex, pixelIndex);
            float* tablePtr;
            tablePtr = (float*)tempConversionTable.GetMemoryPtrDirect();
            return tablePtr[Math.Abs(GetLowestPossibleSensorValue(-1)) + sensorValue];
        }
        ////////////////////////////////////////////////////////////////////
        ////////////////////////////////////////////////////////////////////
        unsafe virtual public int GetSensorValue_Energy(int frameIndex, int pixelIndex)
        {
            // Reads one raw value straight from the frame buffer as Int16, whatever
            // GetIRSensorDataType reports; pixelIndex must lie within width*height.
            Int16* sensorDataValues;
            int err = 0;

            sensorDataValues = (Int16*)_sensorData.GetIRSensorDataPtrDirect(frameIndex, ref err);
            return sensorDataValues[pixelIndex];
        }
		////////////////////////////////////////////////////////////////////
        ////////////////////////////////////////////////////////////////////
        protected virtual int IdentifyMinAndMaxOfTheSensor_Short(int frameIndex, int coldPointPixelIndex, int hotPointPixelIndex)
        {
            // Forwards to FindSensorExtremaShort, which returns only a status code.
            return FindSensorExtremaShort(frameIndex, coldPointPixelIndex, hotPointPixelIndex);
        }
		////////////////////////////////////////////////////////////////////
        ////////////////////////////////////////////////////////////////////
        protected virtual int IdentifyMinAndMaxOfTheSensor_UShort(int frameIndex, int coldPointPixelIndex, int hotPointPixelIndex)
        {
            // Unsigned counterpart of the method above, forwarding to FindSensorExtremaUShort.
            return FindSensorExtremaUShort(frameIndex, coldPointPixelIndex, hotPointPixelIndex);
        }
        ////////////////////////////////////////////////////////////////////
        ////////////////////////////////////////////////////////////////////
        
        protected int GetTempConversionTableSizeElements()
        {
            // The size covers every possible value inclusively: lowest 0 and highest 32767 give
            // 32768 floats, which is 131072 bytes once shifted left by 2.
            var minPossibleSensorValue = GetLowestPossibleSensorValue(-1);
            var maxPossibleSensorValue = GetHighestPossibleSensorValue(-1);
            return maxPossibleSensorValue + 1/*zero*/ - minPossibleSensorValue;
        }
        protected int GetTempConversionTableSizeBytes()
        {
            // Four bytes per float entry.
            return GetTempConversionTableSizeElements() << 2;
        }
        ////////////////////////////////////////////////////////////////////
		////////////////////////////////////////////////////////////////////
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool IsTempConversionTableRequiresRecalc()
        {
            // Zero emissivity is the marker for a table that has to be rebuilt.
            if(0.0f == _tempConversionTableEmissivity)
                return true;
            return false;
        }
        
        protected void MarkTempConversionTableAsDirty()
        {
            // Clearing all three makes every staleness test in this class report a rebuild, since
            // each checks for emissivity 0 first.
            _tempConversionTableBgTempC = 0;
            _tempConversionTableTransmissionCoefficient = 0;
            _tempConversionTableEmissivity = 0;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        protected virtual bool IsTempConversionTableRecalcRequiredDueToEBTChange(float em, float transmissionCoeff, float bgTempC)
        {
            // Each parameter is compared with the recorded one at an absolute tolerance of 0.001:
            // emissivity 0.950 against a recorded 0.9505 keeps the table, and against 0.952 it
            // forces a rebuild.
            float oldEm;

            oldEm = _tempConversionTableEmissivity;

            if(oldEm == 0.0f)
                return true;

            if(Math.Abs(em - oldEm) >= 0.001f)
                return true;
                
            if(Math.Abs(bgTempC - _tempConversionTableBgTempC) >= 0.001f)
                return true;

            if(Math.Abs(transmissionCoeff - _tempConversionTableTransmissionCoefficient) >= 0.001f)
                return true;
                
            return false;
        }
        unsafe protected virtual int RecalcTempConversionTable(float em, float transmissionCoeff, float bgTempC, [MarshalAs(UnmanagedType.U1)] bool forceRecalc, CachedBuffer tempConversionTable)
        {
            int rc;

            rc = 0;

            // Without forceRecalc, a reused buffer whose record matches is left untouched and 0 is
            // returned.
            if(!forceRecalc)
            {
                if(false==tempConversionTable.IsNewlyAllocated() && false==IsTempConversionTableRecalcRequiredDueToEBTChange(em, transmissionCoeff, bgTempC))
                    return rc;
            }

            // Parameters are recorded before the computation so that a failure can clear them
            // below, leaving the table marked dirty rather than tagged with values it does not
            // hold.
            _tempConversionTableEmissivity = em;
            _tempConversionTableTransmissionCoefficient = transmissionCoeff;
            _tempConversionTableBgTempC = bgTempC;

            // The computed range covers the full possible range of sensor values.
            rc = ComputeTempConversionTableForSensorDataRange(GetLowestPossibleSensorValue(-1), GetHighestPossibleSensorValue(-1), 
                tempConversionTable.GetMemoryPtrDirect(),
                em, transmissionCoeff, bgTempC);
            if(0 != rc)
            {
                MarkTempConversionTableAsDirty();
            }

            return rc;
        }
        unsafe protected virtual void GetTempConversionTableAndRecalcIfRequired(ref CachedBuffer b, ref int err)
        {
            float em;
            float transmissionCoeff;
            float bgTempC;
            int tSize;

            // Uses the sensor's stored emissivity, background temperature and transmission
            // coefficient, not values from a caller. It hands back through b a new CachedBuffer
            // that the caller must dispose: empty on failure with err set, otherwise built from
            // the table buffer, which is first recomputed in full when needed.
            err = 0;

            em = this.GetEmissivity();
            bgTempC = this.GetBgTempC();
            transmissionCoeff = this.GetTransmissionCorrectionCoeff();

            tSize = this.GetTempConversionTableSizeElements() << 2;

            // The local buffer is disposed when this block ends; b receives its own CachedBuffer
            // made from it.
            using (CachedBuffer tempConversionTable = new CachedBuffer(LargeBuffersCache.GetTempConversionTablesCache(), tSize, _tempConversionTableCookie))
            {
                // 1))
                // NO MEMORY FOR THE TABLE
                if(null==tempConversionTable.GetMemoryPtrDirect())
                {
                    this.MarkTempConversionTableAsDirty();
                    err = 8;
                    // err 8 and an empty buffer tell the caller that no table exists, and the
                    // cleared record makes the next call start from scratch.
                    b = new CachedBuffer();
                    return;
                }

                // 2))
                // RECALC THE TABLE IF REQUIRED
                if(0.0f == _tempConversionTableEmissivity || tempConversionTable.IsNewlyAllocated() || this.IsTempConversionTableRecalcRequiredDueToEBTChange(em, transmissionCoeff, bgTempC))
                {
                    // forceRecalc skips repeating the staleness test already made in this
                    // condition.
                    err = this.RecalcTempConversionTable(em, transmissionCoeff, bgTempC, true, tempConversionTable);
                }

                if(0 != err)
                {
                    this.MarkTempConversionTableAsDirty();

                    using (CachedBuffer local_tempConversionTable = new CachedBuffer())
                    {
                        // The empty local buffer is copied into b so the caller still holds
                        // something to dispose.
                        b = new CachedBuffer(local_tempConversionTable);
                    }
                }
                else
                {
                    b = new CachedBuffer(tempConversionTable);
                }
            }
        }

        /// <summary>
        /// Finds the min and max over sensorArea with Module1.FindMinMaxIndices, then turns each
        /// full-sensor index into an index within the area's row-major layout. The conversion runs
        /// whatever rc is.
        /// </summary>
        unsafe protected int MapExtremaIndicesShort(Int16* sensorValues, Rectangle sensorArea, ref int minValueIdx, ref int maxValueIdx)
        {
            int rc;
            int x;
            int y;
            int val;

            rc = Module1.FindMinMaxIndices(sensorValues, _sensorWidth, _sensorHeight, sensorArea, ref minValueIdx, ref maxValueIdx);

            // CONVERSION FROM SENSOR A RECTANGLE AREA INDEX TO THE WORKING RECTANGLE AREA INDEX 
            val = minValueIdx;
            // With sensor width 320 and an area at Left 10, Top 20 with Width 100, sensor index
            // 8040 is row 25, column 40, giving (25-20)*100 + (40-10) = 530.
            y = val / _sensorWidth;
            x = val - (_sensorWidth * y);
            val = y - sensorArea.Top;
            minValueIdx = x + (sensorArea.Width * (val)) - sensorArea.Left;
            val = maxValueIdx;
            y = val / _sensorWidth;
            x = val - (_sensorWidth * y);
            val = y - sensorArea.Top;
            maxValueIdx = x + (sensorArea.Width * (val)) - sensorArea.Left;

            // Keeps this object reachable until the search over the raw buffer has finished.
            GC.KeepAlive(this);
            return rc;
        }
        /// <summary>
        /// Same search and index conversion as MapExtremaIndicesShort, for unsigned 16-bit values.
        /// </summary>
        unsafe protected int MapExtremaIndicesUShort(UInt16* sensorValues, Rectangle sensorArea, ref int minValueIdx, ref int maxValueIdx)
        {
            int rc;
            int x;
            int y;
            int val;

            rc = Module1.FindMinMaxIndices(sensorValues, _sensorWidth, _sensorHeight, sensorArea, ref minValueIdx, ref maxValueIdx);

            // CONVERSION FROM SENSOR A RECTANGLE AREA INDEX TO THE WORKING RECTANGLE AREA INDEX 
            val = minValueIdx;
            y = val / _sensorWidth;
            x = val - (_sensorWidth * y);
            val = y - sensorArea.Top;
            minValueIdx = x + (sensorArea.Width * (val)) - sensorArea.Left;
            val = maxValueIdx;
            y = val / _sensorWidth;
            x = val - (_sensorWidth * y);
            val = y - sensorArea.Top;
            maxValueIdx = x + (sensorArea.Width * (val)) - sensorArea.Left;

            GC.KeepAlive(this);
            return rc;
        }
        /// <summary>
        /// Same search and index conversion as MapExtremaIndicesShort, for 32-bit values.
        /// </summary>
        unsafe protected int MapExtremaIndicesInt(Int32* sensorValues, Rectangle sensorArea, ref int minValueIdx, ref int maxValueIdx)
        {
            int rc;
            int x;
            int y;
            int val;

            rc = Module1.FindMinMaxIndices(sensorValues, _sensorWidth, _sensorHeight, sensorArea, ref minValueIdx, ref maxValueIdx);

            // CONVERSION FROM SENSOR A RECTANGLE AREA INDEX TO THE WORKING RECTANGLE AREA INDEX 
            val = minValueIdx;
            y = val / _sensorWidth;
            x = val - (_sensorWidth * y);
            val = y - sensorArea.Top;
            minValueIdx = x + (sensorArea.Width * (val)) - sensorArea.Left;
            val = maxValueIdx;
            y = val / _sensorWidth;
            x = val - (_sensorWidth * y);
            val = y - sensorArea.Top;
            maxValueIdx = x + (sensorArea.Width * (val)) - sensorArea.Left;

            GC.KeepAlive(this);
            return rc;
        }
        ////////////////////////////////////////////////////////////////////
        ////////////////////////////////////////////////////////////////////
        unsafe protected int FindSensorExtremaShort(int frameIndex, int coldPointPixelIndex, int hotPointPixelIndex)
        {
            int rc;
            int err = 0;
            int minIdx = 0;
            int maxIdx = 0;

            // Searches the whole sensor rectangle and reports the search's own nonzero status, or
            // 0 when both indices fall in 0..width*height-1 and 13 otherwise; the indices
            // themselves are not passed out.
            Rectangle sensorRect;
            sensorRect = this.GetSensorRect();

            GetLowestPossibleSensorValue(-1);
            GetHighestPossibleSensorValue(-1);
            rc = MapExtremaIndicesShort((Int16*)_sensorData.GetIRSensorDataPtrDirect(frameIndex, ref err), 
                sensorRect, 
                ref minIdx, ref maxIdx);
            if(0 != rc)
                return rc;

            if((0 <= minIdx && minIdx < (_sensorWidth * _sensorHeight)) &&
               (0 <= maxIdx && maxIdx < (_sensorWidth * _sensorHeight)))
            {
                return 0;
            }

            return 13;
        }
        unsafe protected int FindSensorExtremaUShort(int frameIndex, int coldPointPixelIndex, int hotPointPixelIndex)
        {
            int rc;
            int err = 0;
            int minIdx = 0;
            int maxIdx = 0;

            Rectangle sensorRect;
            // Same whole-sensor check as FindSensorExtremaShort, over unsigned 16-bit values.
            sensorRect = this.GetSensorRect();

            GetLowestPossibleSensorValue(-1);
            GetHighestPossibleSensorValue(-1);
            rc = MapExtremaIndicesUShort((UInt16*)_sensorData.GetIRSensorDataPtrDirect(frameIndex, ref err), 
                sensorRect, 
                ref minIdx, ref maxIdx);
            if(0 != rc)
                return rc;

            if((0 <= minIdx && minIdx < (_sensorWidth * _sensorHeight)) &&
               (0 <= maxIdx && maxIdx < (_sensorWidth * _sensorHeight)))
            {
                return 0;
            }

            return 13;
        }
        ////////////////////////////////////////////////////////////////////
        ////////////////////////////////////////////////////////////////////
        unsafe protected override int DetermineMinMaxOfArea(int frameIndex, Rectangle sensorArea, ref int minValueIdx, ref int maxValueIdx)
        {
            int err = 0;
            int* pixelValues;

            // The pointer is read as Int32* only to test for null; below it is reinterpreted as
            // signed or unsigned 16-bit according to the data type.
            pixelValues = (Int32*)_sensorData.GetIRSensorDataPtrDirect(frameIndex, ref err);
            if(null == pixelValues)
            {
                // On a missing frame both outputs are zeroed so callers never read stale indices,
                // and 13 is returned.
                maxValueIdx = 0;
                minValueIdx = 0;
                return 13;
            }

            if(IR_SENSOR_DATA_TYPE.SENSOR_DATA_VALUE_SHORT == GetIRSensorDataType())
                return MapExtremaIndicesShort((Int16*)pixelValues, sensorArea, ref minValueIdx, ref maxValueIdx);
            return MapExtremaIndicesUShort((UInt16*)pixelValues, sensorArea, ref minValueIdx, ref maxValueIdx);
        }

		/// <summary>
		/// Together with MAX_SENSOR_VALUE this bounds raw values to 0..32767, the non-negative
		/// Int16 range.
		/// </summary>
		protected override int MIN_SENSOR_VALUE()
		{
			return 0;
		}

		protected override int MAX_SENSOR_VALUE()
		{
			return 32767; // 0x7FFF
		}
		/// <summary>
		/// Releases the unmanaged resources used
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged
		/// resources; false to release only unmanaged resources.</param>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Only the disposing path drops the _sensorData reference. Both paths end in
			// base.Dispose with the matching flag, and the finally makes sure the base runs even
			// if the clearing throws.
			if(disposing)
			{
				try
				{
                    _sensorData = null;
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
				base.Dispose(false);
		}
    }
}
