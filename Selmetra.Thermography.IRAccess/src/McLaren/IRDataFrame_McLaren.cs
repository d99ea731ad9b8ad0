using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Drawing;
using Selmetra.Thermography.IRAccess.Streaming;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using static Selmetra.Thermography.IRAccess.Streaming.StreamingHeaderHandler;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.OAImageImplementation;

namespace Selmetra.Thermography.IRAccess.McLaren
{
    /// <summary>
    /// Infrared frame from the McLaren stream; the raw 16-bit samples are widened to ints lazily on
    /// first pixel access, and the int buffers are recycled through a shared static pool.
    /// </summary>
    public class IRDataFrame_McLaren : IRDataFrame, IStreamFrame
    {
        #region Private Data
        public StreamingHeader_McLaren _irHeader;
        private MarkerStatistics _markerStats = null;

        private int[][] _pixelData;             // IR first-level pixel data
        private short[] _pixelDataRaw;          // temporary holder for unconverted IR image
        private Size? _dimensionsRaw = null;    // temporary holder for IR dimensions

        /// <summary>
        /// Pool shared by every instance; Dispose pushes buffers back and AllocatePixelFrame pops
        /// them, so a buffer is reused by a later frame once its owner is disposed.
        /// </summary>
        static ConcurrentStack<int[][]> _heap_pixelDataFrame = new ConcurrentStack<int[][]>();

        #endregion

        #region Public Properties

        public int CalRangeIndex
        {
            // The cast to int is not nullable, so a null header throws InvalidOperationException
            // here instead of returning a value.
            get { return (int)(_irHeader?.CurrentRange); }
            private set { _irHeader.CurrentRange = (ushort)value; }
        }

        static public IRDataFrame_McLaren New(int frameNumber, StreamingHeader_McLaren irHeader, short[] pixelData, Size dimensions) {
            return new IRDataFrame_McLaren(frameNumber, irHeader, pixelData, dimensions);
        }
        #endregion

        /// <summary>
        /// Caps the pool at ten buffers; any more returned on Dispose are left to the garbage
        /// collector.
        /// </summary>
        private int _MAXIMUM_HEAP_BLOCK_COUNT = 10;

        private IRDataFrame_McLaren(int frameIndex, StreamingHeader_McLaren irHeader, short[] pixelData, Size dimensions) : base() {
            FrameIndex = frameIndex;
            _irHeader = irHeader;
            _pixelDataRaw = pixelData;
            _dimensionsRaw = dimensions;
            AllocateFrameStacks();
        }

        /// <summary>
        /// Recreates the pool after FreeAllocatedMemory set it to null, so frames built later can
        /// still pool their buffers.
        /// </summary>
        private void AllocateFrameStacks() {
            if (_heap_pixelDataFrame == null)
                _heap_pixelDataFrame = new ConcurrentStack<int[][]>();
        }

        /// <summary>
        /// After this call, instances created before it stop returning buffers on Dispose, because
        /// the pool reference they check is null.
        /// </summary>
        static public void FreeAllocatedMemory() {
            if (_heap_pixelDataFrame != null) {
                _heap_pixelDataFrame.Clear();
                _heap_pixelDataFrame = null;
            }
        }

        /// <summary>
        /// Reuses a pooled buffer when one is available, otherwise builds a jagged array of height
        /// rows by width columns. Always returns true.
        /// </summary>
        private bool AllocatePixelFrame(int width, int height) {
            bool result = false;
            int pixelCount = width * height;
            // Two per pixel: a 4x3 frame expects 24, compared with the outer array length of a
            // popped buffer.
            int dataSize = 2 * pixelCount;

            if ((_pixelData != null) && ((_pixelData.GetLength(0) * _pixelData.GetLength(1)) != pixelCount)) {
                _pixelData = null;
            }

            // TryPop overwrites _pixelData whether or not the pop succeeds, so the size check
            // above affects nothing that follows.
            var heap = _heap_pixelDataFrame;
            result = (heap != null) && heap.TryPop(out _pixelData);
            if (result && (_pixelData != null) && (_pixelData.Length != dataSize)) {
                result = false; // bad data size track it and get out
                _pixelData = null;
            }

            if (!result)     // we need memory so create something new
            {
                _pixelData = new int[height][];
                for (int i = 0; i < height; i++)
                    _pixelData[i] = new int[width];
            }
            return true;
        }

        /// <summary>
        /// The finalizer passes false, which skips pooling; a buffer is returned to the pool only
        /// by an explicit Dispose.
        /// </summary>
        ~IRDataFrame_McLaren() {
            Dispose(false);
        }

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose() {
            Dispose(true);
        }

        private void Dispose(bool disposing) {
            if (disposing) {
                // Suppress finalization.
                GC.SuppressFinalize(this);

                // The buffer is detached even when the pool is full, so this frame must convert
                // the raw data again if its pixels are read after Dispose.
                if (_heap_pixelDataFrame != null) {
                    if (_heap_pixelDataFrame.Count < _MAXIMUM_HEAP_BLOCK_COUNT)
                        if (_pixelData != null)
                            _heap_pixelDataFrame.Push(_pixelData);
                    _pixelData = null;
                }
            }
        }

        public StreamingDevice SelfIdentify()
        {
            return StreamingDevice.McLaren;
        }

        public int[,] PixelData {
            get {
                // Converts only once; later reads reuse _pixelData until Dispose clears it.
                if ((_pixelData == null) && (_pixelDataRaw != null) && (_dimensionsRaw.HasValue)) {
                    // if first pass then allocate memory and convert from shorts to ints
                    AllocatePixelFrame(_dimensionsRaw.Value.Width, _dimensionsRaw.Value.Height);
                    PixelUtilities.ConvertToInt32Array(_pixelDataRaw, _dimensionsRaw.Value, ref _pixelData);
                }
                // Builds a new rectangular array on each read, so callers that read often should
                // use PixelData_Jagged.
                return PixelUtilities.ConvertToInt32Array(_pixelData);
            }
        }

        public int[][] PixelData_Jagged {
            get {
                if ((_pixelData == null) && (_pixelDataRaw != null) && (_dimensionsRaw.HasValue)) {
                    // if first pass then allocate memory and convert from shorts to ints
                    AllocatePixelFrame(_dimensionsRaw.Value.Width, _dimensionsRaw.Value.Height);
                    PixelUtilities.ConvertToInt32Array(_pixelDataRaw, _dimensionsRaw.Value, ref _pixelData);
                }
                return _pixelData;
            }
        }

        // This function is used by the playback mouseOver code.  it can get called a ton of times for each frame
        // therefore, I am optimizing for PixelData_Jagged.  GetPixelValue for PixelData two dimensional array isn't optimized as
        // the need for that getter comes up way less often and often it's just to save the frame off to a .x3d file or for other
        // tools run on the data.
        public int GetPixelValue(Point p) {
            int value = 0;

            // Bounds come from the header dimensions, not from the buffer; any failure while
            // indexing yields 0.
            if ((p.X >= 0) && (p.X < IRDataWidth) && (p.Y >= 0) && (p.Y < IRDataHeight)) {
                try {
                    // Indexes by row first, so the buffer is treated as [row][column].
                    if ((this.PixelData_Jagged != null) && (this.PixelData_Jagged[p.Y] != null)) {
                        value = this.PixelData_Jagged[p.Y][p.X];
                    }
                }
                catch {
                }
            }

            return value;
        }

        #region IRThermogram Interface

        #region IFrame Interface

        /// <summary>
        /// IFrame interface
        /// </summary>
        public int FrameIndex { get; set; }

        #endregion

        // dimensions
        public int IRDataWidth
        {
            get { return _irHeader.IrWidth; }
        }
        public int IRDataHeight
        {
            get { return _irHeader.IrHeight; }
        }

        public IR_DATA_FORMAT IRDataFormat
        {
            get { return IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_PDATA_U16; }
        }

        public int IRScaleFactor
        {
            get { return 1; }
        }

        /// <summary>
        /// CapturedEmissivity data
        /// </summary>
        public float CapturedEmissivity
        {
            get { return 1.0f; }
        }

        /// <summary>
        /// CapturedBackgroundTemp data
        /// </summary>
        public float CapturedBackgroundTempC
        {
            get { return 22.0f; }
        }

        /// <summary>
        /// Transmission Factor data
        /// </summary>
        public float CapturedTransmissionFactor
        {
            get { return 1.0f; }
        }

        /// <summary>
        /// Distance Measurement data
        /// </summary>
        public DISTANCE_READING DistanceReading
        {
            get { return null; }
        }

        /// <summary>
        /// Camera Palette data
        /// </summary>
        public FRAME_PALETTESCALE_RANGE CameraPaletteScaling
        {
            get { return null; }
        }

        /// <summary>
        /// Cold and Hot spots data
        /// </summary>
        public MarkerStatistics MarkerStats
        {
            get {
                // The lock makes concurrent readers compute the full-frame statistics only once.
                lock (this) {
                    // ensure that we have statistics available if there is any pixel data
                    if ((this.PixelData != null) && (_markerStats == null)) {
                        _markerStats = this.ComputeStats(new Rectangle(0, 0, this.IRDataWidth, this.IRDataHeight));
                    }
                }
                return _markerStats;
            }
        }
        #endregion

        #region Getters

        /// <summary>
        /// Returns null when no pixel data is available. Ties keep the first point found in
        /// row-major order.
        /// </summary>
        public MarkerStatistics ComputeStats(Rectangle statsRegion) {
            MarkerStatistics pixelStats = new MarkerStatistics();

            int[][] pData = SelectRegion(statsRegion);
            if (pData == null)
                return null;

            int coldVal, hotVal;

            // Read before the width and height check, so an empty region throws here.
            coldVal = hotVal = pData[0][0];
            Point coldPoint = new Point(0, 0);
            Point hotPoint = new Point(0, 0);

            //get the data attributes
            int width = pData[0].GetLength(0);
            int height = pData.GetLength(0);

            if ((width > 0) && (height > 0)) {
                //process each pixel value and compare to hotVal,coldVal
                for (int r = 0; r < height; r++) {
                    for (int c = 0; c < width; c++) {
                        int pixVal = pData[r][c];

                        if (coldVal > pixVal) {
                            coldVal = pixVal;
                            coldPoint.X = c;
                            coldPoint.Y = r;
                        }
                        if (hotVal < pixVal) {
                            hotVal = pixVal;
                            hotPoint.X = c;
                            hotPoint.Y = r;
                        }
                    }
                }

                pixelStats.ColdPoint_Energy = coldVal;
                pixelStats.Coldpoint_Index = coldPoint;
                pixelStats.Hotpoint_Energy = hotVal;

                pixelStats.Hotpoint_Index = hotPoint;
                // The centre uses the lower-left middle index: for a 4x4 region it reads [1][1], for a
                // 3x3 region [1][1]. A region one pixel wide or high uses index 0 in that direction.
                pixelStats.CenterpointValue_Energy = pData[(height - 1) / 2][(width - 1) / 2];
            }
            return pixelStats;
        }

        public int[][] SelectRegion(Rectangle r) {
            return PixelUtilities.SelectRegion(this.GetPixelValues(), r);
        }

        /// <summary>
        /// Deep copy, so callers can change the result without changing the frame. Returns null
        /// when no pixel data is available.
        /// </summary>
        public int[][] GetPixelValues() {
            int[][] j = null; // Get a copy of the jagged 2D pixelData.  Jagged arrays are more efficient when doing a deep clone; its where you get about 10X improvement in performance because Array.CopyTo is so highly optimized.
            if (PixelData_Jagged != null) {

                var data = PixelData_Jagged;
                if (data != null) {
                    // The row count comes from the header, so it must not be larger than the
                    // buffer's row count.
                    int h = IRDataHeight;
                    j = new int[h][];
                    for (int i = 0; i < h; i++) {
                        j[i] = (int[])data[i].Clone();
                    }
                }
            }
            return j;
        }
        #endregion
    }
}
