/*
 * Turns a sensor's temperature map into an array of colors or color indexes, holding a
 * temperature-to-color mapper, a sensor and the sensor rectangle captured when Init is called.
 * GenerateIRColorArray asks the sensor for a float temperature grid of a region. It uses the
 * caller's emissivity, background and transmission values only when all three are valid. The
 * mapper then overwrites that same buffer in place, and ownership of the buffer passes to the
 * caller. A separate helper resamples a float grid to another size by nearest neighbour, writing
 * floats or doubles.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRImage;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IRAccess1
{
    internal partial struct IRBitmapGenerator
    {
        /// <summary>
        /// Needed for the color conversion step; GenerateIRColorArray fails with err 5023 when this
        /// or _irSensor is null.
        /// </summary>
        private TCMapper _tcMapper;

        private IRSensor _irSensor;

        /// <summary>
        /// Copied once in Init and never refreshed; it stays the default empty rectangle when Init
        /// received a null sensor.
        /// </summary>
        private Rectangle _sensorRect;

        /// <summary>
        /// Returns a value copy; a null mapper is stored as is and only detected later, in
        /// GenerateIRColorArray.
        /// </summary>
        public static IRBitmapGenerator Init(TCMapper tcMapper, IRSensor irSensor)
        {
            Rectangle rc;
            IRBitmapGenerator result = default;
            result._tcMapper = tcMapper;
            result._irSensor = irSensor;
            if (irSensor != null)
            {
                rc = irSensor.GetSensorRect();
                result._sensorRect = rc;
                return (result);
            }
            return (result);
        }

        public Rectangle GetIRSensorRect()
        {
            return (_sensorRect);
        }

        public unsafe MemoryBlock GenerateIRColorArray(
                      int frameIndex,
                      [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData,
                      ref Rectangle requiredSensorArea,
                      float emissivity,
                      float bgTempC,
                      float transmissionCorrectionCoeff,
                      int useUltraContrastMode,
                      int useIsotherms,
                      int useColorAlarms,
                      int alphaChannelValue,
                      int requiredBmpWidth,
                      int requiredBmpHeight,
                      ref int err)
        {
            err = 0;
            int dummyInt = 0;
            double dummyDouble = 0;
            if (null != _tcMapper && null != _irSensor)
            {
                Rectangle adjustedSensorArea;
                int sensorWidth, sensorHeight;
                TemperatureUnit dbgNativeTUnits;
                float dbgEmissivity, dbgBGTempC, dbgTransmissionCoeff;

                // roi is passed by ref to GetTempMap, which may adjust it; the adjusted area is
                // written back to requiredSensorArea only when a grid is returned.
                Rectangle roi = GeometryHelpers.MakeSureRectHasNonNullArea(requiredSensorArea);

                using (MemoryBlockHandle convertedGrid = new MemoryBlockHandle())
                {
                    // NaN tells the mapper no override was applied; these stay NaN unless all
                    // three radiometric parameters pass validation.
                    dbgBGTempC =
                    dbgTransmissionCoeff =
                        dbgEmissivity = float.NaN;

                    sensorWidth = roi.Width;
                    sensorHeight = roi.Height;
                    adjustedSensorArea = new Rectangle(0, 0, sensorWidth, sensorHeight);
                    dbgNativeTUnits = _irSensor.GetNativeTemperatureUnits();
                    // One invalid value, such as an out-of-range emissivity, is enough to drop all
                    // three overrides and use the sensor's own stored parameters.
                    if (TempHelpers.IsValidEmissivity(emissivity) &&
                        TempHelpers.IsValidTempC(bgTempC) &&
                        TempHelpers.IsValidTransmissionCorrectionCoefficient(transmissionCorrectionCoeff))
                    {
                        dbgBGTempC = bgTempC;
                        dbgTransmissionCoeff = transmissionCorrectionCoeff;
                        dbgEmissivity = emissivity;
                        convertedGrid.reset(_irSensor.GetTempMap(
                                            frameIndex,
                                            false,
                                            getPIPScaledData,
                                            emissivity,
                                            transmissionCorrectionCoeff,
                                            bgTempC,
                                            dbgNativeTUnits,
                                            ref roi,
                                            ref err, ref dummyDouble, ref dummyDouble, ref dummyInt, ref dummyInt
                                        ));
                    }
                    else
                    {
                        convertedGrid.reset(_irSensor.GetTempMap(
                                            frameIndex,
                                            false,
                                            getPIPScaledData,
                                            dbgNativeTUnits,
                                            ref roi,
                                            ref err,
                                            ref dummyDouble, ref dummyDouble, ref dummyInt, ref dummyInt));
                    }
                    // With no grid, the mapper is skipped and err keeps the value GetTempMap set.
                    if (null != convertedGrid.GetBlock())
                    {
                        requiredSensorArea = roi;
                        // The unsigned cast also catches negatives: -1 becomes 4294967295, which
                        // exceeds 255, so it clamps to 255; 300 also gives 255, while 128 stays
                        // 128.
                        byte alpha = ((uint)alphaChannelValue > 255u) ? (byte)255 : (byte)alphaChannelValue;

                        unsafe
                        {
                            // Each 4-byte float is overwritten in place by its color, so the
                            // element count is the byte count shifted right by 2 (4000 bytes give
                            // 1000 values); the mapper's return code replaces err.
                            err = _tcMapper.InplaceConvertTempsIntoARGBColorsOrColorIndexes(
                                            frameIndex,
                                            getPIPScaledData,
                                            false,
                                            true,
                                            true,
                                            (float*)convertedGrid.GetBlock().GetMemoryPtrDirect(),
                                            (int)(convertedGrid.GetBlock().GetNumAllocatedBytes() >> 2),
                                            dbgNativeTUnits,
                                            dbgEmissivity,
                                            dbgBGTempC,
                                            dbgTransmissionCoeff,
                                            useUltraContrastMode,
                                            useIsotherms,
                                            useColorAlarms,
                                            alpha);
                        }
                    }

                    // release() hands the block to the caller, so the using block does not free
                    // it.
                    return convertedGrid.release();

                }
            }

            // Reached only when the mapper or the sensor is missing.
            err = 5023;
            return null;
        }

        /// <summary>
        /// Nearest-neighbour resampling of a float grid to width_out by height_out, where an
        /// override of -1 keeps the input size; the caller owns the returned block.
        /// </summary>
        private static unsafe MemoryBlock GetDataMapScaled_NearestNeighbor(
                      MemoryBlock originalData,
                              [MarshalAs(UnmanagedType.U1)] bool tempInDoubles,
                      int width_in,
                      int height_in,
                      int width_out_override,
                      int height_out_override)
        {
            int row, col;

            // Size of each output element: 8 bytes when writing doubles, 4 for floats; the source
            // is read as floats in both cases.
            int zValueByteAlignment = tempInDoubles ? 8 : 4;

            int width_out = width_in;
            int height_out = height_in;

            if (-1 != width_out_override)
            {
                width_out = width_out_override;
            }
            if (-1 != height_out_override)
            {
                height_out = height_out_override;
            }

            using (MemoryBlockHandle convertedMemBlock = new MemoryBlockHandle())
            {
                convertedMemBlock.reset(MemoryBlock.New((uint)(zValueByteAlignment * width_out * height_out)));

                if (null == convertedMemBlock.GetBlock())
                {
                    return (null);
                }

                int i = 0;

                int xcount = 0;
                int ymul = width_in * 2;

                int xmul = (width_out * 2);

                int ycount = width_in;
                int ydiv = 0;


                int src_offset = 0;

                float* sd = (float*)originalData.GetMemoryPtrDirect();
                // With no source pointer, the allocated block is returned unfilled.
                if (null == sd)
                {
                    return convertedMemBlock.release();
                }

                double* doubleZOut = null;
                float* floatZOut = null;

                if (tempInDoubles)
                {
                    doubleZOut = (double*)convertedMemBlock.GetBlock().GetMemoryPtrDirect();
                }
                else
                {
                    floatZOut = (float*)convertedMemBlock.GetBlock().GetMemoryPtrDirect();
                }

                i = 0;

                for (row = 0; row < height_out; row++)
                {

                    xmul = width_out * 2;
                    // Picks the source row at the centre of the output row, floor((row + 0.5) *
                    // height_in / height_out); for height 240 scaled to 300, row 299 gives 143760
                    // / 600 = 239, the last row.
                    xcount = (row * height_in * 2 + height_in) / (height_out << 1);
                    ymul = width_in * 2;
                    ycount = width_in;

                    for (col = 0; col < width_out; col++)
                    {

                        // The column follows the same rule: ycount is (2*col + 1) * width_in, so
                        // with width 4 scaled to 8, columns 0..3 map to 4/16=0, 12/16=0, 20/16=1,
                        // 28/16=1.
                        ydiv = ycount / xmul;
                        src_offset = (width_in * xcount + ydiv);
                        // The source stride is width_in, so originalData must hold at least
                        // width_in * height_in floats.
                        float z = (float)(sd[src_offset]);
                        if (tempInDoubles)
                        {
                            doubleZOut[i] = (z);
                        }
                        else
                        {
                            floatZOut[i] = (z);
                        }

                        ycount += ymul;
                        i++;
                    }
                }

                return convertedMemBlock.release();
            }


        }
    }
}
