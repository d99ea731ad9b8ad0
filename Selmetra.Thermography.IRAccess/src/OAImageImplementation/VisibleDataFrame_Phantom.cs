/*
 * Holds one Phantom visible-light frame as a header plus pixels, in the same way as the IR frame
 * class. Raw bytes can be parsed into a 16-bit grid and widened to an int grid on demand, and
 * GetBitmap converts the raw bytes into a 32-bit ARGB bitmap. Byte buffers and int grids are
 * recycled through two static stacks of this class's own: Dispose pushes arrays back and
 * AllocatePixelData pops them. Width and height come from the visible header, and ToBytes puts
 * marshalled header bytes in front of the pixels.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Streaming;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class VisibleDataFrame_Phantom : VisibleDataFrame, IStreamFrame, IDisposable
    {
        public int _frameIndex;     // this is not contained in the header!
        public IR_DATA_FORMAT _irDataFormat;
        public int _irScaleFactor;        // this is not contained in the header!
        public float _capturedEmissivity;         // this is not contained in the header!
        public float _capturedBackgroundTempC;    // this is not contained in the header!
        public float _capturedTransmissionFactor;  // this is not contained in the header!
        public int[,] _pixelData = null;
        /// <summary>
        /// Source of VisibleDataWidth and VisibleDataHeight; ParseDataFrame and GetBitmap size
        /// their work from it.
        /// </summary>
        public PhantomWrapper.VC_IRB_VIS_HEADER _visibleHeader;
        /// <summary>
        /// Static pools shared by all visible frames and separate from the IR frame's pools, so
        /// buffers never move between the two classes.
        /// </summary>
        private static ConcurrentStack<byte[]> _heap_pixelDataBytes = new ConcurrentStack<byte[]>();
        private static ConcurrentStack<int[,]> _heap_pixelDataFrame = new ConcurrentStack<int[,]>();

        /// <summary>
        /// Raw image bytes; GetBitmap and ToBytes use them directly.
        /// </summary>
        byte[] _pixelDataInBytes = null;

        ushort[,] _pixelData16 = null;

        MarkerStatistics _markerStats = null;

        private DateTime _frameReceivedTime = DateTime.MinValue;
        /// <summary>
        /// Dispose pushes arrays only while a pool holds fewer than this many.
        /// </summary>
        int _MAXIMUM_HEAP_BLOCK_COUNT = 10;  // the exact size is set when allocating the memory blocks. This is just a max number of each size that should be stored in the heaps

        private VisibleDataFrame_Phantom()
            : base()
        {
            allocateFrameStacks();
        }

        private VisibleDataFrame_Phantom(int frameNumber, DateTime frameReceivedTime, PhantomWrapper.VC_IRB_VIS_HEADER headerData, byte[] pixelDataInBytes)
        {
            _frameIndex = frameNumber;
            _frameReceivedTime = frameReceivedTime;
            _visibleHeader = headerData;
            _pixelDataInBytes = pixelDataInBytes;
            allocateFrameStacks();
        }

        private VisibleDataFrame_Phantom(int frameNumber, DateTime frameReceivedTime, PhantomWrapper.VC_IRB_VIS_HEADER headerData, UInt16[,] pixelData16)
        {
            _frameIndex = frameNumber;
            _frameReceivedTime = frameReceivedTime;
            _visibleHeader = headerData;
            _pixelData16 = pixelData16;
            allocateFrameStacks();
        }
        /// <summary>
        /// Returns null when src is null. The clone gets its own copy of the source's byte buffer.
        /// </summary>
        public static VisibleDataFrame_Phantom Clone(VisibleDataFrame_Phantom src)
        {
            VisibleDataFrame_Phantom newFrame = null;
            if (src != null)
            {
                newFrame = New(src._frameIndex, src._frameReceivedTime, src._visibleHeader, src._pixelDataInBytes == null ? null : (byte[])src._pixelDataInBytes.Clone());
            }
            return newFrame;
        }
        /// <summary>
        /// Recreates a pool that FreeAllocatedMemory has nulled, before constructors or
        /// AllocatePixelData use it.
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
        /// Clears and drops both pools; the next constructor or allocation creates fresh, empty
        /// ones.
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
        /// Returns the int grid and byte buffer to the pools while there is room, then drops the
        /// pixel references and resets the receive time. A pool that has been freed leaves its
        /// array on the frame.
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
        /// Sizes the byte buffer at three bytes per pixel; for example, 640 x 480 gives 921600
        /// bytes. A pooled buffer is reused only on an exact length match and then still holds old
        /// bytes; otherwise a zeroed array is created. Always returns true.
        /// </summary>
        public bool AllocatePixelData(int width, int height)
        {
            bool hasPoppedOk = false;
            int pixelPlaneSize = width * height;
            int cb = 3 * pixelPlaneSize;   // assuming 24 bit values, 3 channels
            //assumes frame of same height, width will be available in heap
            if (_pixelDataInBytes!=null && _pixelDataInBytes.Length != cb)
            {
                _pixelDataInBytes = null; //set null to force allocation from memory stack or new memory 
            }
            allocateFrameStacks();
            hasPoppedOk = _heap_pixelDataBytes.TryPop(out _pixelDataInBytes);
            if (hasPoppedOk && (_pixelDataInBytes != null && _pixelDataInBytes.Length != cb) )
            {
                hasPoppedOk = false; //if different size, set it null and assign new below
                _pixelDataInBytes = null;
            }
            if (!hasPoppedOk) _pixelDataInBytes = new byte[cb];
            return true;
        }
        /// <summary>
        /// Tries the pool first, then falls back to a new int[width, height]; PixelData calls it
        /// just before filling the grid from the 16-bit values.
        /// </summary>
        bool AllocatePixelFrame(int width, int height)
        {
            bool hasPoppedOk = false;
            int pixelPlaneSize = width * height;
            int cb = 3 * pixelPlaneSize;   // assuming 24 bit values, 3 channels
            //assumes frame of same height, width will be available in heap
            if (_pixelData != null && _pixelData.GetLength(0)*_pixelData.GetLength(1) != pixelPlaneSize)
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

        public static VisibleDataFrame_Phantom New()
        {
            return new VisibleDataFrame_Phantom();
        }

        /// <summary>
        /// Keeps the caller's array itself, and Dispose may later push that same array into the
        /// shared pool.
        /// </summary>
        public static VisibleDataFrame_Phantom New(int frameNumber, DateTime frameReceivedTime, PhantomWrapper.VC_IRB_VIS_HEADER headerData, byte[] pixelDataInBytes)
        {
            VisibleDataFrame_Phantom frame = new VisibleDataFrame_Phantom(frameNumber, frameReceivedTime, headerData, pixelDataInBytes);
            return frame;
        }

        /// <summary>
        /// Starts from a ready 16-bit grid; PixelDataInBytes stays null, so GetBitmap has no bytes
        /// to convert.
        /// </summary>
        public static VisibleDataFrame_Phantom New(int frameNumber, DateTime frameReceivedTime, PhantomWrapper.VC_IRB_VIS_HEADER headerData, UInt16[,] pixelData16)
        {
            VisibleDataFrame_Phantom frame = new VisibleDataFrame_Phantom(frameNumber, frameReceivedTime, headerData, pixelData16);
            return frame;
        }

        public int FrameIndex
        {
            get { return _frameIndex; }
            set { _frameIndex = value; }
        }

        /// <summary>
        /// Read from the header every time, so changing VisibleHeader changes the sizes used by
        /// parsing and by GetBitmap.
        /// </summary>
        public int VisibleDataWidth
        {
            get
            {
                return (int)(_visibleHeader.visWidth);
            }
        }

        public int VisibleDataHeight
        {
            get
            {
                return (int)(_visibleHeader.visHeight);
            }
        }

        /// <summary>
        /// Constant: visible frames report the same top-down 16-bit layout as IR frames.
        /// </summary>
        public IR_DATA_FORMAT VisibleDataFormat
        {
            get { return IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_PDATA_U16; }
        }

        /// <summary>
        /// Conversion goes through a 16-bit grid parsed from the byte buffer. Null when the bytes
        /// could not be parsed.
        /// </summary>
        public int[,] PixelData
        {
            get
            {
                // The grid is cached, so a later change to PixelDataInBytes is not seen until
                // Dispose clears it.
                if (_pixelData == null) 
                {
                    if (_pixelData16 == null)
                    {
                        ParseDataFrame();
                    }
                    if (_pixelData16 != null)
                    {
                        AllocatePixelFrame(_pixelData16.GetLength(0), _pixelData16.GetLength(1));
                        PixelUtilities.ConvertToInt32Array(_pixelData16, ref _pixelData);
                    }
                }
                return _pixelData;
            }
        }

        /// <summary>
        /// Creates a new ARGB bitmap of the header's size and lets PixelUtilities.YUVY422_to_ARGB32
        /// fill it from the raw bytes; the caller owns the returned Bitmap and disposes it.
        /// </summary>
        public Bitmap GetBitmap()
        {
            // Phantom visible frames are packed YUV 4:2:2.
            Bitmap bmp = new Bitmap(VisibleDataWidth, VisibleDataHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            PixelUtilities.YUVY422_to_ARGB32(PixelDataInBytes, VisibleDataWidth, VisibleDataHeight, ref bmp);
            return bmp;
        }

        public PhantomWrapper.VC_IRB_VIS_HEADER VisibleHeader
        {

            get { return _visibleHeader; }
            set { _visibleHeader = value; }
        }

        public DateTime FrameReceivedTime
        {
            get { return _frameReceivedTime; }
            set { _frameReceivedTime = value; }
        }

        public ushort[] PixelData16
        {
            get
            {
                if (_pixelData16 == null)
                {
                    ParseDataFrame();
                }
                // Null when the bytes could not be parsed.
                return (_pixelData16 == null ? null : PixelUtilities.Flatten(_pixelData16));
            }
        }

        /// <summary>
        /// Setting this leaves any parsed grids in place, so earlier PixelData results are still
        /// returned.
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
        /// Treats the raw bytes as width * height little-endian 16-bit values, two bytes per pixel,
        /// which matches the size of packed 4:2:2 data; for example, 640 x 480 reads 614400 bytes.
        /// Any read exception is swallowed and leaves _pixelData16 unchanged.
        /// </summary>
        private void ParseDataFrame()
        {
            if (_pixelDataInBytes != null)
            {
                try
                {
                    EndianBinaryReader reader = new EndianBinaryReader(new MemoryStream(_pixelDataInBytes));
                    reader.LittleEndian = true; // For byte-order compatiblity with Bitmaps16BPP
                    _pixelData16 = PixelUtilities.Unflatten(reader.ReadUInt16Array(VisibleDataWidth * VisibleDataHeight), VisibleDataWidth, VisibleDataHeight);
                }
                catch { }
            }
        }

        /// <summary>
        /// Marshals the visible header to native bytes and appends either the raw bytes or, when
        /// there are none, the 16-bit grid in memory order; returns null when the frame has
        /// neither.
        /// </summary>
        public byte[] ToBytes()
        {
            byte[] retvalue = null;

            int size = Marshal.SizeOf(typeof(PhantomWrapper.VC_IRB_IRDATA_HEADER_v2));
            byte[] headerBytes = new byte[size];
            IntPtr headerPtr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(_visibleHeader, headerPtr, true);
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

        public bool WriteToFile(string filename)
        {
            return false;
        }

        public StreamingDevice SelfIdentify()
        {
            return StreamingDevice.Phantom;
        }
    }
}
