/*
 * Wraps one legacy frame header and turns its flat array of signed 16-bit samples into a
 * two-dimensional frame the first time a frame is requested. The factory only stores the header.
 * GetIRDataFrameForSingleFrame then checks the dimensions, copies pixels in an order set by the
 * header's orientation, copies the capture parameters, and caches the resulting
 * IRDataFrame_Romulus so later calls return the same object. The frame class holds those values
 * for the IRDataFrame interface, returns fixed values for calibration range, distance and palette
 * scaling, and throws NotSupportedException for statistics and per-pixel lookups.
 */
using System;
using System.Drawing;
using Selmetra.Thermography.IRAccess.LegacyIS2;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class RomulusSingleFrameData : SingleFrameDataProvider
    {
        private T_DATA_HEADER_V2 _srcData;
        /// <summary>
        /// This is the only way to create an instance, because the constructor is private; nothing
        /// is decoded here, and the header is only kept until a frame is requested.
        /// </summary>
        public static RomulusSingleFrameData New(T_DATA_HEADER_V2 rawData)
        {
            RomulusSingleFrameData ret = new RomulusSingleFrameData();
            ret.Load(rawData);
            return ret;
        }

        private RomulusSingleFrameData()
        {
        }

        /// <summary>
        /// Always reports success, and New discards the result.
        /// </summary>
        private bool Load(T_DATA_HEADER_V2 rawData)
        {
            bool ret = true;
            _srcData = rawData;

            return ret;
        }
        /// <summary>
        /// Cache for the decoded frame; it stays null while the header fails validation, so every
        /// later call tries again.
        /// </summary>
        private IRDataFrame_Romulus _dataFrame = null;
        private ushort[,] _pixels = null;
        private byte[] _frameFooter = null;
        /// <summary>
        /// frameIndex is not read: any index gives the same cached frame, or null when the pixel
        /// array or dimensions are invalid.
        /// </summary>
        public IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {
            if (_dataFrame == null)
            {
                short[] data = _srcData.pixels;
                long headerWidth = (long)_srcData.irDataWidth;
                long headerHeight = (long)_srcData.irDataHeight;
                // Multiplying as long keeps large dimensions from overflowing int before the
                // comparison, and the check keeps every source index used below (at most
                // width*height-1) inside the array.
                if ((data != null) && (headerWidth > 0) && (headerHeight > 0) && (headerWidth * headerHeight <= data.Length))
                {
                    _dataFrame = new IRDataFrame_Romulus();
                    // Indexed [column, row]: the first dimension spans irDataWidth and the second
                    // irDataHeight, which is why the write cursor wraps at imageHeight (equal to
                    // irDataWidth).
                    _dataFrame._pixelData = new int[(int)_srcData.irDataWidth, (int)_srcData.irDataHeight];
                    int imageWidth = (int)_srcData.irDataHeight;  //camera width
                    int imageHeight = (int)_srcData.irDataWidth;  //camera height

                    int destDataWidth = (int)_srcData.irDataHeight;
                    int destDataHeight = (int)_srcData.irDataWidth;

                    // Write cursor shared by every case: ix advances once per pixel and moves to
                    // the next row iy after irDataWidth pixels, so each case fills the array in
                    // the same linear order whatever order it reads the source in.
                    int ix = 0;
                    int iy = 0;
                    DATA_ORIENT orientation= _srcData.IROrientation;

                    switch (orientation)
                    {
                        case DATA_ORIENT.DATA_ORIENT_NO_CHANGE:
                            {
                                // With destDataWidth equal to irDataHeight and imageHeight equal
                                // to irDataWidth, srcIndex runs 0,1,2,... and ix ends up equal to
                                // y, so this is a straight copy of rows of irDataWidth samples:
                                // _pixelData[y, x] = data[x * irDataWidth + y].
                                for (int x = 0; x < destDataWidth; x++)
                                {
                                    for (int y = 0; y < destDataHeight; y++)
                                    {
                                        int srcIndex = x * imageHeight + y;   //note X and Y are swapped on SvA
                                        // The signed sample is widened to int, so negative values
                                        // stay negative.
                                        short pix = data[srcIndex];
                                        _dataFrame._pixelData[ix, iy] = pix;
                                        ix++;
                                        if (ix >= imageHeight)
                                        {
                                            ix = 0;
                                            iy++;
                                        }
                                    }
                                }
                            }
                            break;
                        case DATA_ORIENT.DATA_ORIENT_ROTATE_90CW:
                            {
                                for (int x = 0; x < destDataWidth; x++)
                                {
                                    // Reads the source as rows of irDataHeight samples, with y
                                    // walking downward so that ix = irDataWidth-1-y; for width 3
                                    // and height 2, x=0 reads indices 4, 2, 0 into [0,0], [1,0],
                                    // [2,0].
                                    for (int y = destDataHeight - 1; y >= 0; y--)
                                    {
                                        int srcIndex = y * imageWidth + x;  //note X and Y are swapped on SvA
                                        short pix = data[srcIndex];
                                        _dataFrame._pixelData[ix, iy] = pix;
                                        ix++;
                                        if (ix >= imageHeight)
                                        {
                                            ix = 0;
                                            iy++;
                                        }
                                    }
                                }
                            }
                            break;
                        default:  //assume no transfrom decode, most cameras
                            {
                                // The outer loop runs over irDataWidth and the inner one over
                                // irDataHeight, reading down source columns with stride
                                // irDataWidth while ix wraps on its own; for width 3 and height 2,
                                // source indices 0,3,1,4,2,5 land at
                                // [0,0],[1,0],[2,0],[0,1],[1,1],[2,1].
                                for (int y = 0; y < destDataHeight; y++)
                                {
                                    for (int x = 0; x < destDataWidth; x++)
                                    {
                                        int srcIndex = x * imageHeight + y;
                                        short pix = data[srcIndex];
                                        _dataFrame._pixelData[ix, iy] = pix;
                                        ix++;
                                        if (ix >= imageHeight)
                                        {
                                            ix = 0;
                                            iy++;
                                        }
                                    }
                                }
                            }
                            break;
                    }



                    _dataFrame.frameIndex = 0; //single frame
                    _dataFrame.irDataWidth = (int)_srcData.irDataWidth;
                    _dataFrame.irDataHeight = (int)_srcData.irDataHeight;
                    _dataFrame.capturedEmissivity = _srcData.capturedEmissivity;
                    _dataFrame.capturedBackgroundTempC = _srcData.capturedBackgroundTempC;
                    _dataFrame.capturedTransmissionFactor = _srcData.capturedTransmissionFactor;
                    // Converts between the two enum types by numeric value; the frame's
                    // IRDataFormat property does not return this field.
                    _dataFrame.irDataFormat = (ProtocolBuffers.IR_DATA_FORMAT)_srcData.irDataFormat;
                    _dataFrame.irScaleFactor = (int)_srcData.irScaleFactor;
                }
            }
            return _dataFrame;
        }
    }

    
    /// <summary>
    /// Holds one decoded frame; its fields are public so that the provider can fill them directly
    /// after construction.
    /// </summary>
    public class IRDataFrame_Romulus : IRDataFrame
    {
        public int frameIndex;
        public int irDataWidth;
        public int irDataHeight;
        public ProtocolBuffers.IR_DATA_FORMAT irDataFormat;
        public int irScaleFactor;
        public float capturedEmissivity;
        public float capturedBackgroundTempC;
        public float capturedTransmissionFactor;
        /// <summary>
        /// Null until the provider allocates it, after which its shape is [irDataWidth,
        /// irDataHeight].
        /// </summary>
        public int[,] _pixelData = null;

        public int FrameIndex
        {
            get { return frameIndex; }
        }

        public int IRDataWidth
        {
            get { return irDataWidth; }
        }

        public int IRDataHeight
        {
            get { return irDataHeight; }
        }
        public ProtocolBuffers.IR_DATA_FORMAT IRDataFormat
        {
            // Returns a fixed format whatever the irDataFormat field holds.
            get { return ProtocolBuffers.IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_PDATA_U16; }
        }

        public int IRScaleFactor
        {
            get { return irScaleFactor; }
        }
        public float CapturedEmissivity
        {
            get { return capturedEmissivity; }
        }
        public float CapturedBackgroundTempC
        {
            get { return capturedBackgroundTempC; }
        }
        public float CapturedTransmissionFactor
        {
            get { return capturedTransmissionFactor; }
        }
        public int[,] PixelData
        {
            get
            {
                return _pixelData;
            }
        }

        /// <summary>
        /// Always reads 0, and any assigned value is discarded.
        /// </summary>
        public int CalRangeIndex
        {
            get
            {
                return 0;
            }
            set
            {

            }
        }
        /// <summary>
        /// This frame type carries no distance reading or palette scaling, so both getters return
        /// null.
        /// </summary>
        public ProtocolBuffers.DISTANCE_READING DistanceReading
        {
            get
            {
                return null;
            }
        }

        public ProtocolBuffers.FRAME_PALETTESCALE_RANGE CameraPaletteScaling
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Jagged pixel access, marker statistics and single-pixel lookup all throw, which leaves
        /// the two-dimensional PixelData as the only pixel access here.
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

        public MarkerStatistics ComputeStats(System.Drawing.Rectangle region)
        {
            throw new NotSupportedException();
        }

        public int GetPixelValue(System.Drawing.Point index)
        {
            throw new NotSupportedException();
        }
    }

}
