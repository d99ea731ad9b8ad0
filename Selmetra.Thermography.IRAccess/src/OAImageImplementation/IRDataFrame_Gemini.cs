/*
 * Holds one decoded frame. GeminiSingleFrameData fills the public fields with the 16-bit pixel
 * array, its dimensions, the frame index, the calibration range, and the header's distance and
 * palette readings, and the IRDataFrame getters hand those back. The format, scale factor,
 * emissivity, background and transmission getters return constants instead of the matching fields.
 * PixelData converts the 16-bit array to ints on each read. The jagged array, marker statistics,
 * and per-pixel or region lookups throw.
 */
using System;
using System.Drawing;

using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Frame data for this format; the calibration-related values are fixed and several interface
    /// members are unsupported.
    /// </summary>
    public class IRDataFrame_Gemini : IRDataFrame
    {

        /// <summary>
        /// The provider copies the frameIndex argument of GetIRDataFrameForSingleFrame here
        /// unchanged.
        /// </summary>
        public int frameIndex;
        /// <summary>
        /// The provider takes the width from GetLength(0) of the enhanced pixel array, or the
        /// sensor width for a base frame, e.g. 640 for a doubled 320x240 sensor.
        /// </summary>
        public int irDataWidth;
        public int irDataHeight;
        public IR_DATA_FORMAT irDataFormat;

        public int irScaleFactor;
        public float capturedEmissivity;
        public float capturedBackgroundTempC;
        public float capturedTransmissionFactor;

        //getter in derived class - construct from _pixelData_UInt16
        public int[,] _pixelData_Int32;
        /// <summary>
        /// Dimension 0 is the width and dimension 1 the height, as the provider reads them when it
        /// sets irDataWidth and irDataHeight.
        /// </summary>
        public UInt16[,] _pixelData_UInt16;

        /// <summary>
        /// Set from the parsed header's calibration range, already cut to its low byte, or 0 when
        /// no parsed header is held.
        /// </summary>
        int _calRangeIndex;

        /// <summary>
        /// Both readings stay null when the provider holds no parsed header.
        /// </summary>
        public DISTANCE_READING _distanceReading;
        public FRAME_PALETTESCALE_RANGE _cameraPaletteScaling;

        #region IRDataFrame

        public int FrameIndex
        {
            get
            {
                return this.frameIndex;
            }
        }

        public int IRDataWidth
        {
            get
            {
                return this.irDataWidth;
            }
        }

        public int IRDataHeight
        {
            get
            {
                return this.irDataHeight;
            }
        }

        public IR_DATA_FORMAT IRDataFormat
        {
            get
            {
                // Returned whatever irDataFormat holds.
                return IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_PDATA_U16;
            }
        }

        public int IRScaleFactor
        {
            get
            {
                // Always 1, whatever irScaleFactor holds.
                return 1;
            }
        }

        /// <summary>
        /// Fixed values rather than the public fields: emissivity 1, background -274.15 C and
        /// transmission 1 are returned whatever those fields hold.
        /// </summary>
        public float CapturedEmissivity
        {
            get
            {
                return 1.0F;
            }
        }

        public float CapturedBackgroundTempC
        {
            get
            {
                return -274.15F;
            }
        }

        public float CapturedTransmissionFactor
        {
            get
            {
                return 1.0F;
            }
        }

        /// <summary>
        /// Converts on every access, so callers in a loop should keep the result.
        /// </summary>
        public int[,] PixelData
        {
            get
            {
                return PixelUtilities.ConvertToInt32Array(this._pixelData_UInt16);
            }

        }

        public int CalRangeIndex
        {
            get
            {
                return this._calRangeIndex;
            }
            set
            {
                this._calRangeIndex = value;
            }
        }

        public DISTANCE_READING DistanceReading
        {
            get
            {
                return this._distanceReading;
            }
        }

        public FRAME_PALETTESCALE_RANGE CameraPaletteScaling
        {
            get
            {
                return this._cameraPaletteScaling;
            }
        }

        /// <summary>
        /// These members throw NotSupportedException; callers must use PixelData instead.
        /// </summary>
        public int[][] PixelData_Jagged
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public MarkerStatistics MarkerStats
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public int GetPixelValue(Point index)
        {
            throw new NotSupportedException();
        }

        public MarkerStatistics ComputeStats(Rectangle region)
        {
            throw new NotSupportedException();
        }
        #endregion IRDataFrame

    }
}
