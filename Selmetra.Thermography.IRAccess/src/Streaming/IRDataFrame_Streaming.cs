/*
 * Wraps one streamed IR frame and converts lazily between three pixel forms: raw little-endian
 * bytes, jagged 16-bit rows and a jagged int buffer. A frame starts from whichever form a New
 * overload supplies. ParseDataFrame turns the bytes into 16-bit rows, the PixelData getters widen
 * those rows into the int buffer, and PixelDataInBytes packs the rows back into bytes. Dispose
 * pushes the int and byte buffers onto static stacks shared by every instance, and
 * AllocatePixelFrame pops from the int stack before allocating. Statistics come either from a
 * chosen rectangle of the int data or, for MarkerStats, from the whole 16-bit frame, cached under
 * a lock.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Collections.Concurrent;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.OAImageImplementation;

namespace Selmetra.Thermography.IRAccess.Streaming
{
    /// <summary>
    /// Single IR data frame received from a streaming device.
    /// </summary>
    public class IRDataFrame_Streaming : IRDataFrame, IStreamFrame, IDisposable
    {
        /// <summary>
        /// Pool of byte buffers shared by all frames. Dispose pushes onto it, and
        /// FreeAllocatedMemory clears it and sets it to null. ConcurrentStack lets frames on
        /// different threads push without extra locking.
        /// </summary>
        static private ConcurrentStack<byte[]> _heap_pixelDataBytes = new ConcurrentStack<byte[]>();
        /// <summary>
        /// Pool of jagged int buffers. Dispose pushes onto it and AllocatePixelFrame pops from it,
        /// so a buffer can pass from a disposed frame to a new one.
        /// </summary>
        static private ConcurrentStack<int[][]> _heap_pixelDataFrame = new ConcurrentStack<int[][]>();

        /// <summary>
        /// MinValue stays when the frame comes from the parameterless New and no receive time is
        /// set later.
        /// </summary>
        private DateTime _frameReceivedTime = DateTime.MinValue;

        public int _frameIndex;
        /// <summary>
        /// The getters below return fixed values and do not read these public fields.
        /// </summary>
        public IR_DATA_FORMAT _irDataFormat;
        public int _irScaleFactor;
        public float _capturedEmissivity;
        public float _capturedBackgroundTempC;
        public float _capturedTransmissionFactor;
        /// <summary>
        /// Int copy of the 16-bit pixels, built on the first read of PixelData or PixelData_Jagged.
        /// It may come from the shared pool and goes back to it on Dispose.
        /// </summary>
        public int[][] _pixelData;
        public StreamingHeaderHandler.StreamingHeader _irHeader;
        /// <summary>
        /// Raw pixel bytes, two per pixel with the low byte first. They are either supplied at
        /// construction or built on demand by PixelDataInBytes.
        /// </summary>
        private byte[] _pixelDataInBytes;
        /// <summary>
        /// 16-bit pixel rows indexed [row][col]. They feed the int buffer, the byte packing and
        /// MarkerStats.
        /// </summary>
        private UInt16[][] _pixelData16;
        /// <summary>
        /// Full-frame statistics, null until MarkerStats first finds pixel data.
        /// </summary>
        private MarkerStatistics _markerStats;
        /// <summary>
        /// Cap on how many buffers each pool may hold. Once a pool has 10 entries, Dispose leaves
        /// further buffers to the garbage collector.
        /// </summary>
        private int _MAXIMUM_HEAP_BLOCK_COUNT = 10;

        #region Construction
        private IRDataFrame_Streaming()
        {
            // Every constructor calls this, so pools nulled by FreeAllocatedMemory come back empty
            // for frames built afterwards.
            allocateFrameStacks();
        }
        private IRDataFrame_Streaming(int frameNumber, DateTime frameReceivedTime, StreamingHeaderHandler.StreamingHeader headerData, UInt16[,] pixelData16)
        {
            _frameIndex = frameNumber;
            _frameReceivedTime = frameReceivedTime;
            _irHeader = headerData;
            // The rectangular array becomes jagged rows, so all later code can index [row][col]
            // the same way.
            _pixelData16 = PixelUtilities.ConvertToUInt16_Jagged(pixelData16);
            allocateFrameStacks();
        }
        private IRDataFrame_Streaming(int frameNumber, DateTime frameReceivedTime, StreamingHeaderHandler.StreamingHeader headerData, UInt16[][] pixelData16)
        {
            _frameIndex = frameNumber;
            _frameReceivedTime = frameReceivedTime;
            _irHeader = headerData;
            // The caller's array reference is stored as is, so changes the caller makes to it
            // later show in this frame.
            _pixelData16 = pixelData16;
            allocateFrameStacks();
        }
        private IRDataFrame_Streaming(int frameNumber, DateTime frameReceivedTime, StreamingHeaderHandler.StreamingHeader headerData, byte[] pixelDataInBytes)
        {
            _frameIndex = frameNumber;
            _frameReceivedTime = frameReceivedTime;
            _irHeader = headerData;
            // Only bytes are held here; the pixels are parsed from them on first demand.
            _pixelDataInBytes = pixelDataInBytes;
            allocateFrameStacks();
        }
        /// <summary>
        /// After this call the int buffer may be handed to another frame, so arrays read through
        /// PixelData_Jagged must not be used past Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Only the explicit Dispose path touches the pools. The finalizer passes false, so a
            // frame that is never disposed leaves its buffers to the garbage collector.
            if (disposing)
            {
                // tell the garbage collector not to call the dtor now that we've loaned out the buffer
                GC.SuppressFinalize(this);

                // A pool nulled by FreeAllocatedMemory fails this check. The buffer is then not
                // pooled, but the field is still cleared.
                if (_heap_pixelDataFrame != null)
                {
                    if (_heap_pixelDataFrame.Count < _MAXIMUM_HEAP_BLOCK_COUNT)
                    {
                        if (_pixelData != null)
                        {
                            _heap_pixelDataFrame.Push(_pixelData);
                        }
                    }
                    _pixelData = null;
                }
                if (_heap_pixelDataBytes != null)
                {
                    if (_heap_pixelDataBytes.Count < _MAXIMUM_HEAP_BLOCK_COUNT)
                    {
                        if (_pixelDataInBytes != null)
                        {
                            _heap_pixelDataBytes.Push(_pixelDataInBytes);
                        }
                    }
                    _pixelDataInBytes = null;
                }
                // The 16-bit rows are never pooled, so clearing the reference is enough.
                _pixelData16 = null;
            }
        }
        ~IRDataFrame_Streaming()
        {
            Dispose(false);
        }
        /// <summary>
        /// These factories stand in for the private constructors, one for each input pixel form.
        /// </summary>
        public static IRDataFrame_Streaming New()
        {
            return new IRDataFrame_Streaming();
        }
        public static IRDataFrame_Streaming New(int frameNumber, DateTime frameReceivedTime, StreamingHeaderHandler.StreamingHeader headerData, UInt16[][] pixelData16)
        {
            return new IRDataFrame_Streaming(frameNumber, frameReceivedTime, headerData, pixelData16);
        }
        public static IRDataFrame_Streaming New(int frameNumber, DateTime frameReceivedTime, StreamingHeaderHandler.StreamingHeader headerData, UInt16[,] pixelData16)
        {
            return new IRDataFrame_Streaming(frameNumber, frameReceivedTime, headerData, pixelData16);
        }
        public static IRDataFrame_Streaming New(int frameNumber, DateTime frameReceivedTime, StreamingHeaderHandler.StreamingHeader headerData, byte[] pixelDataInBytes)
        {
            return new IRDataFrame_Streaming(frameNumber, frameReceivedTime, headerData, pixelDataInBytes);
        }
        /// <summary>
        /// Only a pool that FreeAllocatedMemory has set to null is replaced; an existing shared
        /// instance is left in place.
        /// </summary>
        private void allocateFrameStacks()
        {
            if (_heap_pixelDataBytes == null)
            {
                _heap_pixelDataBytes = new ConcurrentStack<byte[]>();
            }
            if (_heap_pixelDataFrame == null)
            {
                _heap_pixelDataFrame = new ConcurrentStack<int[][]>();
            }
        }
        /// <summary>
        /// Drops every pooled buffer and nulls both pools. Frames disposed before the next
        /// constructor runs discard their buffers, and that constructor brings back fresh empty
        /// pools.
        /// </summary>
        public static void FreeAllocatedMemory()
        {
            if (_heap_pixelDataBytes != null)
            {
                _heap_pixelDataBytes.Clear();
                _heap_pixelDataBytes = null;
            }
            if (_heap_pixelDataFrame != null)
            {
                _heap_pixelDataFrame.Clear();
                _heap_pixelDataFrame = null;
            }
        }
        #endregion Construction

        #region Properties
        public int FrameIndex
        {
            get
            {
                return _frameIndex;
            }
            set
            {
                _frameIndex = value;
            }
        }
        /// <summary>
        /// Width and height come from the header, not from the pixel arrays. ParseDataFrame uses
        /// them to size its read.
        /// </summary>
        public Int32 IRDataWidth
        {
            get
            {
                return _irHeader.IrWidth;
            }
        }
        public Int32 IRDataHeight
        {
            get
            {
                return _irHeader.IrHeight;
            }
        }
        /// <summary>
        /// This and the next four getters return constants: 16-bit top-down format, scale 1,
        /// emissivity 1, background 22 °C and transmission 1. None of them reads the header.
        /// </summary>
        public IR_DATA_FORMAT IRDataFormat
        {
            get
            {
                return IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_PDATA_U16;
            }
        }
        public int IRScaleFactor
        {
            get
            {
                return 1;
            }
        }
        public float CapturedEmissivity
        {
            get
            {
                return 1.0f;
            }
        }
        public float CapturedBackgroundTempC
        {
            get
            {
                return (float)22.0;
            }
        }
        public float CapturedTransmissionFactor
        {
            get
            {
                return 1.0f;
            }
        }
        /// <summary>
        /// This is a rectangular 2d array of int
        /// </summary>
        public int[,] PixelData
        {
            get
            {
                // Lazy chain: bytes are parsed into 16-bit rows if needed, then the rows are
                // widened into the int buffer. Width is the length of row 0 and height is the
                // number of rows.
                if (_pixelData == null)
                {
                    if (_pixelData16 == null)
                    {
                        ParseDataFrame();
                    }
                    if (_pixelData16 != null)
                    {
                        AllocatePixelFrame(_pixelData16[0].GetLength(0), _pixelData16.GetLength(0));
                        PixelUtilities.ConvertToInt32Array(_pixelData16, ref _pixelData);
                    }
                }
                // Builds a new rectangular array from the int buffer on every call, so repeated
                // reads in a loop cost a full copy each time. Null when the bytes could not be parsed.
                return _pixelData == null ? null : PixelUtilities.ConvertToInt32Array(_pixelData);
            }
        }
        /// <summary>
        /// This is a non-rectangular 2d array of int
        /// [[500, 600, 300], [800, 400]]
        /// </summary>
        public int[][] PixelData_Jagged
        {
            get
            {
                if (_pixelData == null)
                {
                    if (_pixelData16 == null)
                    {
                        ParseDataFrame();
                    }
                    if (_pixelData16 != null)
                    {
                        // Same lazy chain as PixelData. Here the frame's own int buffer is
                        // returned, not a copy, so writes by the caller change the frame.
                        AllocatePixelFrame(_pixelData16[0].GetLength(0), _pixelData16.GetLength(0));
                        PixelUtilities.ConvertToInt32Array(_pixelData16, ref _pixelData);
                    }
                }
                return _pixelData;
            }
        }
        public int GetPixelValue(Point p)
        {
            // Returns 0 when the point is outside the header's width or height, when no pixels can
            // be produced, or when any exception occurs, so a failure looks like a real reading of
            // 0. For example, on a 320x240 frame the point (320, 10) gives 0 without touching the
            // pixel data.
            int value = 0;

            if (p.X >= 0 && p.X < IRDataWidth)
            {
                if (p.Y >= 0 && p.Y < IRDataHeight)
                {
                    try
                    {
                        // Only the first getter call does any work; later calls return the cached
                        // _pixelData.
                        if (PixelData_Jagged != null)
                        {
                            if (PixelData_Jagged[p.Y] != null)
                            {
                                value = PixelData_Jagged[p.Y][p.X];
                            }
                        }
                    }
                    catch
                    {
                        // intentionally left blank
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Returns null when SelectRegion gives null. Hot and cold indexes are relative to the
        /// region's top-left corner, not the frame. Strict comparisons keep the first position met
        /// in row-major order when values tie.
        /// </summary>
        public MarkerStatistics ComputeStats(Rectangle statsRegion)
        {
            var stats = new MarkerStatistics();

            var pdata = SelectRegion(statsRegion);
            if (pdata == null) return null;

            int min, max;
            // Seeding from pdata[0][0] means that when the region's top-left pixel is the extreme,
            // the index stays (0,0).
            min = max = pdata[0][0];

            Point imin = new Point(0, 0);
            Point imax = new Point(0, 0);

            int rectWidth = pdata[0].GetLength(0);
            int rectHeight = pdata.GetLength(0);

            if (rectWidth > 0 && rectHeight > 0)
            {
                for (int row = 0; row < rectHeight; row++)
                {
                    for (int col = 0; col < rectWidth; col++)
                    {
                        int v = pdata[row][col];

                        if (min > v)
                        {
                            min = v;
                            imin.X = col;
                            imin.Y = row;
                        }
                        if (max < v)
                        {
                            max = v;
                            imax.X = col;
                            imax.Y = row;
                        }
                    }
                }

                stats.ColdPoint_Energy = min;
                stats.Coldpoint_Index = imin;

                stats.Hotpoint_Energy = max;
                stats.Hotpoint_Index = imax;

                // The centre uses integer halves rounded down. For a region 4 wide and 5 high, the
                // row is (5-1)/2 = 2 and the column is (4-1)/2 = 1.
                stats.CenterpointValue_Energy = pdata[(rectHeight - 1) / 2][(rectWidth - 1) / 2];
            }

            return stats;
        }
        /// <summary>
        /// r is in frame pixel coordinates; PixelUtilities.SelectRegion decides how the region is
        /// clipped and shaped.
        /// </summary>
        public int[][] SelectRegion(Rectangle r)
        {
            return PixelUtilities.SelectRegion(PixelData_Jagged, r);
        }
        /// <summary>
        /// Sets _pixelData to a buffer of height rows and width columns before ConvertToInt32Array
        /// fills it. A pooled buffer is reused when it passes the check below; otherwise fresh rows
        /// are allocated. The method always returns true.
        /// </summary>
        private bool AllocatePixelFrame(int width, int height)
        {
            bool shouldAlloc = false;

            int newFrameLength = width * height;
            int newFrameSizeInBytes = 2 * newFrameLength;

            // If an existing Frame with different geometry then clear it.
            // The frame is on the heap and other instances do not need
            // to respond.
            if (_pixelData != null)
            {
                if ((_pixelData.GetLength(0) * _pixelData.GetLength(1)) != newFrameLength)
                {
                    _pixelData = null;
                }
            }

            // Try to get one from the heap
            var heap = _heap_pixelDataFrame;
            // TryPop replaces whatever _pixelData held. On an empty pool it yields false and null,
            // so the allocation below runs.
            shouldAlloc = heap != null && heap.TryPop(out _pixelData);

            // Check for an allocated Frame with the wrong size parameters
            if (shouldAlloc)
            {
                if (_pixelData != null)
                {
                    if (_pixelData.Length != newFrameSizeInBytes)
                    {
                        shouldAlloc = false;
                        _pixelData = null;
                    }
                }
            }

            // If the heap is empty, or it had a buffer of the wrong size,
            // let's allocate.
            if (shouldAlloc == false)
            {
                // Each row is a separate int[width]. For example, 320x240 gives 240 arrays of 320
                // ints.
                _pixelData = new Int32[height][];
                for (var i = 0; i < height; i++)
                {
                    _pixelData[i] = new Int32[width];
                }
            }

            return true;
        }
        public int CalRangeIndex
        {
            get
            {
                // The index comes from CalibrationRangeInfo when the header has one, else from
                // CurrentRange if it is non-negative, else 0. The result is also 0 when there is
                // no header.
                if (_irHeader != null)
                {
                    if (_irHeader.CalibrationRangeInfo != null)
                    {
                        return _irHeader.CalibrationRangeInfo.calRangeIndex;
                    }
                    else
                    {
                        int tempInt = _irHeader.CurrentRange;
                        if (tempInt >= 0)
                        {
                            return tempInt;
                        }
                    }
                }
                // Go for the lowest
                return 0;
            }
            // The value is written only when the header carries CalibrationRangeInfo; otherwise it
            // is discarded.
            private set
            {
                if (_irHeader != null)
                {
                    if (_irHeader.CalibrationRangeInfo != null)
                    {
                        _irHeader.CalibrationRangeInfo.calRangeIndex = value;
                    }
                }
            }
        }
        // Distance Reading
        public DISTANCE_READING DistanceReading
        {
            // This getter and CameraPaletteScaling always return null for this frame type.
            get
            {
                return null;
            }
        }
        public FRAME_PALETTESCALE_RANGE CameraPaletteScaling
        {
            get
            {
                return null;
            }
        }
        public MarkerStatistics MarkerStats
        {
            get
            {
                // Locking on the instance makes concurrent readers compute the statistics once. If
                // parsing fails nothing is cached, so the read returns null and the next read
                // tries again.
                lock (this)
                {
                    if (_markerStats == null)
                    {
                        ComputeStats();
                    }
                }
                return _markerStats;
            }
        }
        /// <summary>
        /// Does nothing when no bytes are held. Otherwise it reads IRDataWidth*IRDataHeight
        /// little-endian UInt16 values and reshapes them into rows; a 320x240 header needs 153600
        /// bytes. Any exception is swallowed and leaves _pixelData16 null, which callers treat as
        /// no pixels.
        /// </summary>
        private void ParseDataFrame()
        {
            if (_pixelDataInBytes != null)
            {
                try
                {
                    EndianBinaryReader reader = new EndianBinaryReader(new System.IO.MemoryStream(_pixelDataInBytes));
                    reader.LittleEndian = true;
                    _pixelData16 = PixelUtilities.Unflatten_Jagged(reader.ReadUInt16Array(IRDataWidth * IRDataHeight), IRDataWidth, IRDataHeight);
                }
                catch
                {
                    //Exception intentionally left blank
                }
            }
        }
        /// <summary>
        /// Full-frame counterpart of ComputeStats(Rectangle), scanning the 16-bit rows directly so
        /// no int buffer is needed. It reuses an existing stats object and stores it in
        /// _markerStats only once 16-bit rows are available.
        /// </summary>
        private void ComputeStats()
        {
            var stats = _markerStats;

            if (stats == null)
            {
                stats = new MarkerStatistics();
            }

            // If we have the jagged array allocated, and no scalar array, then
            // convert the jagged array to scalar array
            if (_pixelData16 == null)
            {
                ParseDataFrame();
                if (_pixelData16 == null)
                {
                    return;
                }
            }

            // The seeding and tie rules match the rectangle version, but indexes here are frame
            // coordinates.
            ushort first = _pixelData16[0][0];
            int min, max;
            min = max = first;

            Point imin = new Point(0, 0);
            Point imax = new Point(0, 0);


            int rectWidth = _pixelData16[0].GetLength(0);
            int rectHeight = _pixelData16.GetLength(0);

            if (rectWidth > 0 && rectHeight > 0)
            {
                for (int row = 0; row < rectHeight; row++)
                {
                    for (int col = 0; col < rectWidth; col++)
                    {
                        int v = _pixelData16[row][col];

                        if (min > v)
                        {
                            min = v;
                            imin.X = col;
                            imin.Y = row;
                        }
                        if (max < v)
                        {
                            max = v;
                            imax.X = col;
                            imax.Y = row;
                        }
                    }
                }

                stats.ColdPoint_Energy = min;
                stats.Coldpoint_Index = imin;

                stats.Hotpoint_Energy = max;
                stats.Hotpoint_Index = imax;

                // For a 320x240 frame the centre pixel is row 119, column 159.
                stats.CenterpointValue_Energy = _pixelData16[(rectHeight - 1) / 2][(rectWidth - 1) / 2];
            }
            _markerStats = stats;
        }

        public StreamingHeaderHandler.StreamingHeader IrHeader
        {
            get { return _irHeader; }
        }

        public byte[] PixelDataInBytes
        {
            get
            {
                // Packs the 16-bit rows into bytes row by row, low byte first, which is the order
                // ParseDataFrame reads. For example, 0x1234 becomes 0x34, 0x12. The result is
                // cached, so later changes to _pixelData16 do not reach it.
                if (_pixelDataInBytes == null)
                {
                    int numRows = _pixelData16.GetLength(0);
                    int numCols = _pixelData16[0].GetLength(0);
                    _pixelDataInBytes = new byte[numCols * numRows * 2];
                    uint count = 0;
                    for (int i = 0; i < numRows; i++)
                    {
                        for (int j = 0; j < numCols; j++)
                        {
                            _pixelDataInBytes[count++] = (Byte)(_pixelData16[i][j]);      // LSB
                            _pixelDataInBytes[count++] = (Byte)(_pixelData16[i][j] >> 8); // MSB
                        }
                    }
                }
                return _pixelDataInBytes;
            }
        }

        public UInt16[] Pixel16
        {
            get
            {
                UInt16[] result = null;

                // Returns null when the frame holds neither pixels nor bytes, or its bytes could
                // not be parsed.
                if (_pixelData16 != null)
                {
                    result = PixelUtilities.Flatten(_pixelData16);
                }
                else if (_pixelDataInBytes != null)
                {
                    // Parsing here also fills _pixelData16, so later reads take the first branch.
                    ParseDataFrame();
                    if (_pixelData16 != null)
                    {
                        result = PixelUtilities.Flatten(_pixelData16);
                    }
                }
                return result;
            }
        }
        public DateTime FrameReceivedTime
        {
            get { return _frameReceivedTime; }
            // Lets the receive time be set after construction, for example on frames from the
            // parameterless New.
            set { _frameReceivedTime = value; }
        }
        #endregion Properties


        // Factory
        public static IRDataFrame_Streaming Clone(IRDataFrame_Streaming src)
        {
            // The source's header and 16-bit row array are passed by reference, so both frames
            // share them. The int and byte buffers are not carried over; the clone rebuilds them
            // from the shared rows.
            return IRDataFrame_Streaming.New(src._frameIndex, src._frameReceivedTime, src._irHeader, src._pixelData16);
        }
        #region IStreamFrame Implementation
        public StreamingDevice SelfIdentify()
        {
            // Reports GigE for every instance of this class.
            return StreamingDevice.GigE;
        }
        #endregion
    }
}
