/*
 * Carries one converted frame as public fields that the frame providers set directly, and exposes
 * them through the IRDataFrame properties. Pixel lookups read the stored array, while jagged
 * access and marker statistics throw NotSupportedException.
 */
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Data holder for converted frames.
    /// </summary>
    public class IRDataFrame_Rex : IRDataFrame
    {
        public int frameIndex;
        public int irDataWidth;
        public int irDataHeight;
        public IR_DATA_FORMAT irDataFormat;
        public int irScaleFactor;
        public float capturedEmissivity;
        public float capturedBackgroundTempC;
        public float capturedTransmissionFactor;

        /// <summary>
        /// Indexed [column, row], so GetLength(0) is the width. It holds raw readings for
        /// buffer-backed frames, or tenths of a degree after conversion.
        /// </summary>
        public int[,] _pixelData;

        /// <summary>
        /// Changed only through CalRangeIndex; FrameData_Rex always sets it to 0.
        /// </summary>
        private int _calRangeIndex;
        /// <summary>
        /// Null for buffer-backed frames; file-backed frames store the distance here in
        /// millimetres.
        /// </summary>
        public DISTANCE_READING _distanceReading;
        public FRAME_PALETTESCALE_RANGE _cameraPaletteScaling;
        
        public int FrameIndex { get { return frameIndex; } }

        public int IRDataWidth { get { return irDataWidth; } }
        public int IRDataHeight { get { return irDataHeight; } }

        /// <summary>
        /// Pixel values are fixed-point temperatures: divide by IRScaleFactor, e.g. 234 -&gt; 23.4.
        /// </summary>
        public IR_DATA_FORMAT IRDataFormat { get { return IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_FIXEDPOINTTEMPERATURE; } }
        /// <summary>
        /// These properties return constants and do not read the matching public fields.
        /// </summary>
        public int IRScaleFactor { get { return 10; } }
        public float CapturedEmissivity { get { return .95f; } }

        public float CapturedBackgroundTempC { get { return 20f; } }
        public float CapturedTransmissionFactor { get { return 1f; } }

        public int[,] PixelData { get { return _pixelData; } }

        public int CalRangeIndex { get { return _calRangeIndex; } set { _calRangeIndex = value; } }
        public DISTANCE_READING DistanceReading { get { return _distanceReading; } }

        /// <summary>
        /// Only the rectangular PixelData form is available; this getter always throws.
        /// </summary>
        public int[][] PixelData_Jagged {
            get {
                throw new System.NotSupportedException();
            }
        }

        public MarkerStatistics MarkerStats {
            get {
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// X selects the column and Y the row. A point outside the frame makes the array access
        /// throw IndexOutOfRangeException.
        /// </summary>
        public int GetPixelValue(System.Drawing.Point index) {
            return PixelData[index.X, index.Y];
        }

        public MarkerStatistics ComputeStats(System.Drawing.Rectangle region) {
            throw new System.NotSupportedException();
        }

        public FRAME_PALETTESCALE_RANGE CameraPaletteScaling { get { return _cameraPaletteScaling; } }
    }
}
