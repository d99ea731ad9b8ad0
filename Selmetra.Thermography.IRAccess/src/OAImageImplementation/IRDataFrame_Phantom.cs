/*
 * Holds one Phantom infrared frame as a header plus pixels, kept either as a raw little-endian
 * byte buffer or as a 16-bit grid indexed [x, y], and derives the other forms on demand. The first
 * read of PixelData, PixelData16 or MarkerStats that finds no 16-bit grid parses the bytes into
 * one. PixelData then widens that grid to an int grid, and MarkerStats scans it for the hottest,
 * coldest and centre values; both results are cached on the instance. Byte buffers and int grids
 * are recycled through two static stacks shared by every instance: Dispose pushes them back, and
 * AllocatePixelData and PixelData pop them. ToBytes and WriteToFile turn the frame back into a
 * header-prefixed byte block or a file written by the native wrapper.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Streaming;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Result of a full-frame scan: the energies are raw 16-bit pixel values stored as doubles, and
    /// the indices are (x, y) positions in the grid.
    /// </summary>
    public class MarkerStatistics
    {
        /// <summary>
        /// Value at [width / 2 - 1, height / 2 - 1]; for a 640 x 480 frame that is pixel (319,
        /// 239).
        /// </summary>
        public double CenterpointValue_Energy;
        public double Hotpoint_Energy;
        public Point Hotpoint_Index;
        public double ColdPoint_Energy;
        public Point Coldpoint_Index;
        public MarkerStatistics()
        {
        }
    }

    /// <summary>
    /// Instances come only from the New and Clone factories, because every constructor is private.
    /// </summary>
    public class IRDataFrame_Phantom : IRDataFrame, IStreamFrame, IDisposable
    {
        // IR DataFrame Specific information
        public int _frameIndex;     // this is not contained in the header!
        public IR_DATA_FORMAT _irDataFormat;
        public int _irScaleFactor;        // this is not contained in the header!
        public float _capturedEmissivity;         // this is not contained in the header!
        public float _capturedBackgroundTempC;    // this is not contained in the header!
        public float _capturedTransmissionFactor;  // this is not contained in the header!
        /// <summary>
        /// Int grid widened from _pixelData16 on the first PixelData read, then cached; Dispose
        /// hands it to the shared pool.
        /// </summary>
        public int[,] _pixelData = null;
        public PhantomWrapper.VC_IRB_IRDATA_HEADER _irbIRHeader;
        /// <summary>
        /// Raw frame bytes, two per pixel in little-endian order; ParseDataFrame reads from here.
        /// </summary>
        byte[] _pixelDataInBytes = null;

        /// <summary>
        /// Grid indexed [width, height], either handed in by a factory or parsed from the bytes.
        /// </summary>
        ushort[,] _pixelData16 = null;

        /// <summary>
        /// Filled by ComputeStats and stays null until a scan finds pixels.
        /// </summary>
        MarkerStatistics _markerStats = null;

        /// <summary>
        /// Static, so one pool serves every IR frame; FreeAllocatedMemory nulls it and
        /// allocateFrameStacks creates it again.
        /// </summary>
        private static ConcurrentStack<byte[]> _heap_pixelDataBytes = new ConcurrentStack<byte[]>();
        private static ConcurrentStack<int[,]> _heap_pixelDataFrame = new ConcurrentStack<int[,]>();
        private DateTime _frameReceivedTime = DateTime.MinValue;
        /// <summary>
        /// Dispose stops pushing once a pool holds this many arrays; any further array is left for
        /// the garbage collector.
        /// </summary>
        int _MAXIMUM_HEAP_BLOCK_COUNT = 10;  // the exact size is set when allocating the memory blocks. This is just a max number of each size that should be stored in the heaps

        private IRDataFrame_Phantom()
            : base()
        {
            allocateFrameStacks();
        }

        private IRDataFrame_Phantom(int frameNumber, DateTime frameReceivedTime, PhantomWrapper.VC_IRB_IRDATA_HEADER headerData, byte[] pixelDataInBytes)
        {
            _frameIndex = frameNumber;
            _frameReceivedTime = frameReceivedTime;
            _irbIRHeader = headerData;
            _pixelDataInBytes = pixelDataInBytes;
            allocateFrameStacks();
        }

        private IRDataFrame_Phantom(int frameNumber, DateTime frameReceivedTime, PhantomWrapper.VC_IRB_IRDATA_HEADER headerData, UInt16[,] pixelData16)
        {
            _frameIndex = frameNumber;
            _frameReceivedTime = frameReceivedTime;
            _irbIRHeader = headerData;
            _pixelData16 = pixelData16;
            allocateFrameStacks();
        }
        /// <summary>
        /// The clone gets its own copy of the source's byte buffer. A source that holds only the
        /// 16-bit grid gives a clone with no pixels.
        /// </summary>
        public static IRDataFrame_Phantom Clone(IRDataFrame_Phantom src)
        {
            return New(src._frameIndex, src._frameReceivedTime, src._irbIRHeader, src._pixelDataInBytes == null ? null : (byte[])src._pixelDataInBytes.Clone());
        }

        /// <summary>
        /// Recreates a shared pool that FreeAllocatedMemory has nulled, so constructors and
        /// allocation can keep using the pools afterwards.
        /// </summary>
        void allocateFrameStacks()
        {
            if (_heap_pixelDataBytes == null)
            {
                _heap_pixelDataBytes = new ConcurrentStack<byte[]>();
            }
            if (_heap_pixelDataFrame == null)
            {
                _heap_pixelDataFrame = new ConcurrentStack<int[,]>();
            }
        }

        /// <summary>
        /// Empties and drops both shared pools. Arrays still referenced by live frames stay with
        /// those frames, and the next constructor or allocation starts new, empty pools.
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

        /// <summary>
        /// Hands the frame's int grid and byte buffer back to the shared pools while each pool
        /// holds fewer than ten arrays, then drops the pixel references and resets the receive
        /// time. If FreeAllocatedMemory has nulled a pool, the matching array stays on the frame
        /// instead. The cached marker statistics are not cleared.
        /// </summary>
        public void Dispose()
        {
            //use memory heaps
            if (_heap_pixelDataFrame != null)
            {
                if (_heap_pixelDataFrame.Count < _MAXIMUM_HEAP_BLOCK_COUNT)
                {
                    if (_pixelData != null)
                        _heap_pixelDataFrame.Push(_pixelData); //maintain _pixelData to push into heap stack
                }
                _pixelData = null;
            }
            if (_heap_pixelDataBytes != null)
            {
                if (_heap_pixelDataBytes.Count < _MAXIMUM_HEAP_BLOCK_COUNT)
                {
                    if (_pixelDataInBytes != null)
                        _heap_pixelDataBytes.Push(_pixelDataInBytes); //maintain _pixelDataInBytes to push into heap stack
                }
                _pixelDataInBytes = null;
            }

            _pixelData16 = null;
            _frameReceivedTime = DateTime.MinValue;
        }
        /// <summary>
        /// Gives the frame a byte buffer of 2 * width * height bytes, two per 16-bit pixel; for
        /// example, 320 x 240 needs 153600 bytes. A buffer popped from the shared pool is kept only
        /// if its length matches; otherwise it is discarded and a new, zeroed array is made. A
        /// reused buffer still holds the previous frame's bytes until the caller overwrites them.
        /// Whatever the frame held before is replaced, and the method always returns true.
        /// </summary>
        public bool AllocatePixelData(int width, int height)
        {
            bool hasPoppedOk = false;
            int pixelPlaneSize = width * height;
            int cb = 2 * pixelPlaneSize;   // assuming 16 bit values
            //assumes frame of same height, width will be available in heap
            if (_pixelDataInBytes != null && _pixelDataInBytes.Length != cb)
            {
                _pixelDataInBytes = null; //set null to force allocation from memory stack or new memory 
            }
            allocateFrameStacks();
            hasPoppedOk = _heap_pixelDataBytes.TryPop(out _pixelDataInBytes);
            if (hasPoppedOk && (_pixelDataInBytes != null && _pixelDataInBytes.Length != cb))
            {
                hasPoppedOk = false; //if different size, set it null and assign new below
                _pixelDataInBytes = null;
            }
            if (!hasPoppedOk) _pixelDataInBytes = new byte[cb];
            return true;
        }
        /// <summary>
        /// Sets _pixelData for the PixelData getter, trying the shared pool first and falling back
        /// to a new int[width, height]; PixelData then passes the grid by ref to
        /// ConvertToInt32Array.
        /// </summary>
        bool AllocatePixelFrame(int width, int height)
        {
            bool hasPoppedOk = false;
            int pixelPlaneSize = width * height;
            int cb = 2 * pixelPlaneSize;   // assuming 16 bit values
            //assumes frame of same height, width will be available in heap
            if (_pixelData != null && _pixelData.GetLength(0) * _pixelData.GetLength(1) != pixelPlaneSize)
            {
                _pixelData = null; //set null to force allocation from memory stack or new memory 
            }
            allocateFrameStacks();
            hasPoppedOk = _heap_pixelDataFrame.TryPop(out _pixelData);
            if (hasPoppedOk && (_pixelData != null && _pixelData.Length != cb))
            {
                hasPoppedOk = false; //if different size, set it null and assign new below
                _pixelData = null;
            }
            if (!hasPoppedOk) _pixelData = new int[width, height];
            return true;
        }
        // New frame support

        public static IRDataFrame_Phantom New()
        {
            return new IRDataFrame_Phantom();
        }

        /// <summary>
        /// The frame holds the caller's array itself, and Dispose may push that same array into the
        /// shared pool for other frames to reuse.
        /// </summary>
        public static IRDataFrame_Phantom New(int frameNumber, DateTime frameReceivedTime, PhantomWrapper.VC_IRB_IRDATA_HEADER headerData, byte[] pixelDataInBytes)
        {
            IRDataFrame_Phantom frame = new IRDataFrame_Phantom(frameNumber, frameReceivedTime, headerData, pixelDataInBytes);
            return frame;
        }

        /// <summary>
        /// Frame built from a ready 16-bit grid. No byte buffer is created, so PixelDataInBytes
        /// stays null and ToBytes serialises the grid instead.
        /// </summary>
        public static IRDataFrame_Phantom New(int frameNumber, DateTime frameReceivedTime, PhantomWrapper.VC_IRB_IRDATA_HEADER headerData, UInt16[,] pixelData16)
        {
            IRDataFrame_Phantom frame = new IRDataFrame_Phantom(frameNumber, frameReceivedTime, headerData, pixelData16);
            return frame;
        }

        public int FrameIndex
        {
            get { return _frameIndex; }
            set { _frameIndex = value; }
        }


        /// <summary>
        /// Width and height come from the header, not from the pixel arrays, and ParseDataFrame
        /// uses them to size the grid.
        /// </summary>
        public int IRDataWidth
        {
            get
            {
                return (int)(_irbIRHeader.ImgWidth);
            }
        }

        public int IRDataHeight
        {
            get
            {
                return (int)(_irbIRHeader.ImgHeight);
            }
        }

        /// <summary>
        /// Fixed value: every Phantom frame reports the top-down unsigned 16-bit layout.
        /// </summary>
        public IR_DATA_FORMAT IRDataFormat
        {
            get { return IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_PDATA_U16; }
        }

        public int IRScaleFactor
        {
            get { return 1; }
        }

        /// <summary>
        /// The capture settings are constants, not values taken from the header: emissivity and
        /// transmission are 1.0 and the background is -274.15 °C.
        /// </summary>
        public float CapturedEmissivity
        {
            get { return 1.0f; }
        }

        public float CapturedBackgroundTempC
        {
            get { return -274.15f; }
        }

        public float CapturedTransmissionFactor
        {
            get { return 1.0f; }
        }

        /// <summary>
        /// Lazily builds the int grid. If needed it parses the bytes into the 16-bit grid, takes a
        /// grid from the pool and widens each value into it. Returns null when there are no bytes
        /// or they cannot be parsed. The result is cached, so a later change to PixelDataInBytes is
        /// not seen until Dispose clears it.
        /// </summary>
        public int[,] PixelData
        {
            get
            {
                if (_pixelData == null)
                {
                    if (_pixelData16 == null)
                    {
                        ParseDataFrame();
                        if (_pixelData16 == null)
                            return null;
                    }
                    AllocatePixelFrame(_pixelData16.GetLength(0), _pixelData16.GetLength(1));
                    PixelUtilities.ConvertToInt32Array(_pixelData16, ref _pixelData);
                }
                return _pixelData;
            }
        }

        public int CalRangeIndex
        {
            get { return 0; }
            // The assigned value is ignored; the index always reads 0.
            set { }
        }

        /// <summary>
        /// No distance reading or palette range exists for these frames, so both getters return
        /// null.
        /// </summary>
        public DISTANCE_READING DistanceReading
        {
            get { return null; }
        }

        public FRAME_PALETTESCALE_RANGE CameraPaletteScaling
        {
            get { return null; }
        }

        public PhantomWrapper.VC_IRB_IRDATA_HEADER IrbIRHeader
        {

            get { return _irbIRHeader; }
            set { _irbIRHeader = value; }
        }

        public DateTime FrameReceivedTime
        {
            get { return _frameReceivedTime; }
            set { _frameReceivedTime = value; }
        }

        /// <summary>
        /// Parses the bytes on first use, then returns the grid flattened by
        /// PixelUtilities.Flatten.
        /// </summary>
        public ushort[] PixelData16
        {
            get
            {
                if (_pixelData16 == null)
                {
                    ParseDataFrame();
                }
                return PixelUtilities.Flatten(_pixelData16);
            }
        }

        /// <summary>
        /// Setting this leaves any parsed grids in place, so PixelData and PixelData16 keep
        /// returning the earlier pixels once they have been read.
        /// </summary>
        public byte[] PixelDataInBytes
        {
            get
            {
                return _pixelDataInBytes;
            }
            set
            {
                _pixelDataInBytes = value;
            }
        }

        /// <summary>
        /// Scans the frame once under a lock on the instance and caches the result. When there are
        /// no pixels, the scan sets nothing, null is returned and the next read tries again.
        /// </summary>
        public MarkerStatistics MarkerStats
        {
            get
            {
                lock (this)
                {
                    if (_markerStats == null)
                    {
                        ComputeStats();
                    }
                    return _markerStats;
                }
            }
        }

        public int[][] PixelData_Jagged
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// X selects the column and Y the row, matching the [width, height] grid; a point outside
        /// the grid throws from the array access.
        /// </summary>
        public int GetPixelValue(Point index)
        {
            return PixelData[index.X, index.Y];
        }

        public MarkerStatistics ComputeStats(Rectangle region)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads IRDataWidth * IRDataHeight little-endian UInt16 values from the start of the byte
        /// buffer and reshapes them into a [width, height] grid. Any exception from reading is
        /// swallowed and leaves _pixelData16 as it was.
        /// </summary>
        private void ParseDataFrame()
        {
            if (_pixelDataInBytes != null)
            {
                try
                {
                    EndianBinaryReader reader = new EndianBinaryReader(new MemoryStream(_pixelDataInBytes));
                    reader.LittleEndian = true; // For byte-order compatiblity with Bitmaps16BPP
                    _pixelData16 = PixelUtilities.Unflatten(reader.ReadUInt16Array(IRDataWidth * IRDataHeight), IRDataWidth, IRDataHeight);
                }
                catch { }
            }
        }

        /// <summary>
        /// Makes one pass over every pixel, row by row, tracking the lowest and highest value
        /// starting from pixel (0, 0). The comparisons are strict, so on a tie the first pixel met
        /// wins. For example, if (5, 2) and (1, 7) both hold the maximum, (5, 2) is kept because
        /// row 2 is scanned before row 7.
        /// </summary>
        private void ComputeStats()
        {
            MarkerStatistics statsData = _markerStats;
            if (_markerStats == null)
            {
                statsData = new MarkerStatistics();
            }

            if (_pixelData16 == null)
            {
                this.ParseDataFrame();
                if (_pixelData16 == null)
                    return;
            }

            ushort temp = _pixelData16[0, 0];
            int hotTemp = (int)temp;
            int coldTemp = (int)temp;

            Point hotPoint = new Point(0, 0);
            Point coldPoint = new Point(0, 0);

            int width = _pixelData16.GetLength(0);
            int height = _pixelData16.GetLength(1);

            if (width > 0 && height > 0)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int energy = (int)_pixelData16[x, y];
                        if (coldTemp > energy)
                        {
                            coldTemp = energy;
                            coldPoint.X = x;
                            coldPoint.Y = y;
                        }
                        if (hotTemp < energy)
                        {
                            hotTemp = energy;
                            hotPoint.X = x;
                            hotPoint.Y = y;
                        }
                    }
                }
                statsData.ColdPoint_Energy = coldTemp;
                statsData.Coldpoint_Index = coldPoint;
                statsData.Hotpoint_Energy = hotTemp;
                statsData.Hotpoint_Index = hotPoint;
                statsData.CenterpointValue_Energy = _pixelData16[width / 2 - 1, height / 2 - 1];
            }

            _markerStats = statsData;
        }

        /// <summary>
        /// Marshals the header's internal structure into its native layout and appends the pixels.
        /// It uses the raw bytes if the frame has them, otherwise the 16-bit grid copied two bytes
        /// per value in the array's memory order. For example, an H-byte header with a 640 x 480
        /// frame gives H + 614400 bytes. Returns null when the frame has neither.
        /// </summary>
        public byte[] ToBytes()
        {
            byte[] retvalue = null;

            int size = Marshal.SizeOf(_irbIRHeader.InternalStructure.GetType());
            byte[] headerBytes = new byte[size];
            // StructureToPtr writes only through a pointer, so the header goes through unmanaged
            // scratch memory, which is freed right after the copy.
            IntPtr headerPtr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(_irbIRHeader.InternalStructure, headerPtr, true);
            Marshal.Copy(headerPtr, headerBytes, 0, size);
            Marshal.FreeHGlobal(headerPtr);

            if (_pixelDataInBytes != null)
            {
                retvalue = new byte[headerBytes.Length + _pixelDataInBytes.Length];
                Buffer.BlockCopy(headerBytes, 0, retvalue, 0, headerBytes.Length);
                Buffer.BlockCopy(_pixelDataInBytes, 0, retvalue, headerBytes.Length, _pixelDataInBytes.Length);
            }
            else if (_pixelData16 != null)
            {
                retvalue = new byte[headerBytes.Length + (2 * _pixelData16.Length)];
                Buffer.BlockCopy(headerBytes, 0, retvalue, 0, headerBytes.Length);
                Buffer.BlockCopy(_pixelData16, 0, retvalue, headerBytes.Length, 2 * _pixelData16.Length);
            }
            return retvalue;
        }

        // Saving the frame to a file
        public bool WriteToFile(string filename, VisibleDataFrame_Phantom vl = null)
        {
            bool ret = false;

            // Collect the data that we need to save
            UInt16[] pixels = null;
            if (_pixelData16 != null)
            {
                pixels = PixelUtilities.Flatten(_pixelData16);
            }
            else if (_pixelDataInBytes != null)
            {
                ParseDataFrame();
                pixels = PixelUtilities.Flatten(_pixelData16);
            }
            uint cbIrData = (uint)(IRDataWidth * IRDataHeight);

            // Create a visible frame with the data we've collected from the source file.
            PhantomWrapper.VC_IRB_VIS_HEADER vih = new PhantomWrapper.VC_IRB_VIS_HEADER();
            // The visible header is always 640 x 480 with format 0, even when vl supplies its own
            // bytes.
            vih.visHeight = 480;
            vih.visWidth = 640;
            vih.pixelFmt = 0;
            vih.length = (uint)Marshal.SizeOf(typeof(PhantomWrapper.VC_IRB_VIS_HEADER));

            byte[] whiteVisibleFrameData;
            if (vl != null && vl.PixelDataInBytes.Length > 1)
            {
                whiteVisibleFrameData = vl.PixelDataInBytes;
            }
            else
            {
                whiteVisibleFrameData = new byte[3 * (int)vih.visWidth * (int)vih.visHeight];
            }
            uint cbVisData = (uint)whiteVisibleFrameData.Length;
            try
            {
                // Any exception from the delete is swallowed, so the write is still attempted.
                File.Delete(filename);      // though unlikely, if the file already exists and is open the Save function will not work
            }
            catch
            {
            }

            int vcReturnResolt;
            vcReturnResolt = PhantomWrapper.vc_irbonline_write_irb_file(filename, _irbIRHeader.InternalStructure, pixels, cbIrData, vih, whiteVisibleFrameData, cbVisData);
            if (vcReturnResolt < 0)
            {
                ret = false;
            }
            else
            {
                ret = true;
            }

            return ret;
        }

        public StreamingDevice SelfIdentify()
        {
            return StreamingDevice.Phantom;
        }
    }
}
