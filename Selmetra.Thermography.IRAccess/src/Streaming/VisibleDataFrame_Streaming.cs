/*
 * Wraps one visible-light frame received from a stream: a header, the raw pixel bytes, and pixel
 * arrays decoded from those bytes on first read. Every constructor is private, so instances come
 * from the static New factories. On the raw-bytes path, the bytes are parsed as little-endian
 * 16-bit values into a 2-D array, which PixelData then widens to int and caches. Two static
 * stacks, shared by all instances, pool byte and int arrays: AllocatePixelData and
 * AllocatePixelFrame pop from them, and Dispose pushes arrays back while a stack holds fewer than
 * ten. Arrays read from a frame before Dispose may later be handed to another frame, so they
 * should not be kept past Dispose.
 */
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using OpenCvSharp;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Timers;
using static Selmetra.Thermography.IRAccess.Streaming.StreamingHeaderHandler;

namespace Selmetra.Thermography.IRAccess.Streaming
{
    public class VisibleDataFrame_Streaming : VisibleDataFrame, IStreamFrame, IDisposable
    {
        public int _frameIndex;
        DateTime _frameReceivedTime = DateTime.MinValue;
        public IR_DATA_FORMAT _irDataFormat;

        public int _irScaleFactor;

        public float _capturedEmissivity;
        public float _capturedBackgroundTempC;
        public float _capturedTransmissionFactor;

        /// <summary>
        /// Int copy of the 16-bit pixels, built and cached by the PixelData getter; once set it is
        /// returned as is, even if the raw bytes are replaced later.
        /// </summary>
        public int[,] _pixelData;
        public StreamingHeader _visibleHeader;

        /// <summary>
        /// Raw pixel bytes as received; they are the source for parsing, bitmaps and ToBytes, and
        /// this is one of the two array kinds returned to a pool on Dispose.
        /// </summary>
        byte[] _pixelDataInBytes;

        /// <summary>
        /// 16-bit pixels, either given to a factory directly or parsed from the raw bytes on first
        /// read; they are never pooled, only cleared on Dispose.
        /// </summary>
        ushort[,] _pixelData16;
        MarkerStatistics _markerStats;
        /// <summary>
        /// Upper bound on arrays kept in each pool; Dispose lets arrays go once a pool already
        /// holds this many.
        /// </summary>
        int _MAXIMUM_HEAP_BLOCK_COUNT = 10;

        /// <summary>
        /// Leaves the header and pixel data null, so the size properties and ToBytes throw until
        /// _visibleHeader is assigned.
        /// </summary>
        VisibleDataFrame_Streaming()
        {
            allocateFrameStacks();
        }

        VisibleDataFrame_Streaming(int frameNumber, DateTime frameReceivedTime, StreamingHeader headerData, byte[] pixelDataInBytes)
        {
            _frameIndex = frameNumber;
            _frameReceivedTime = frameReceivedTime;
            _visibleHeader = headerData;
            _pixelDataInBytes = pixelDataInBytes;
            allocateFrameStacks();
        }

        VisibleDataFrame_Streaming(int frameNumber, DateTime frameReceivedTime, StreamingHeader headerData, ushort[,] pixelData16)
        {
            _frameIndex = frameNumber;
            _frameReceivedTime = frameReceivedTime;
            _visibleHeader = headerData;
            _pixelData16 = pixelData16;
            allocateFrameStacks();
        }

        public static VisibleDataFrame_Streaming Clone(VisibleDataFrame_Streaming src)
        {
            // The clone shares the header with the source but copies the raw byte array, and
            // drops any 16-bit pixels held without raw bytes.
            byte[] bytesCopy = src._pixelDataInBytes == null ? null : (byte[])src._pixelDataInBytes.Clone();
            return New(src._frameIndex, src._frameReceivedTime, src._visibleHeader, bytesCopy);
        }

        /// <summary>
        /// Static, so arrays pooled by one frame's Dispose can be popped by any other frame, from
        /// any thread, since the stacks are concurrent.
        /// </summary>
        static ConcurrentStack<byte[]> _heap_pixelDataBytes = new ConcurrentStack<byte[]>();
        static ConcurrentStack<int[,]> _heap_pixelDataFrame = new ConcurrentStack<int[,]>();

        /// <summary>
        /// Recreates either pool if it is null, so later TryPop and Push calls always find a stack.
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
        /// Empties both shared pools for every instance; later allocations through
        /// AllocatePixelData then start from empty pools.
        /// </summary>
        public static void FreeAllocatedMemory()
        {
            if (_heap_pixelDataBytes != null)
            {
                _heap_pixelDataBytes.Clear();
                _heap_pixelDataBytes = new ConcurrentStack<byte[]>();
            }
            if (_heap_pixelDataFrame != null)
            {
                _heap_pixelDataFrame.Clear();
                _heap_pixelDataFrame = new ConcurrentStack<int[,]>();
            }
        }

        public void Dispose()
        {
            // If the pools are null, disposing only clears the fields without pooling.
            if (_heap_pixelDataFrame != null)
            {
                // The count check keeps each pool at about ten arrays; surplus arrays are left to
                // the garbage collector.
                if (_heap_pixelDataFrame.Count < _MAXIMUM_HEAP_BLOCK_COUNT && _pixelData != null)
                {
                    _heap_pixelDataFrame.Push(_pixelData);
                }
                _pixelData = null;
            }
            if (_heap_pixelDataBytes != null)
            {
                if (_heap_pixelDataBytes.Count < _MAXIMUM_HEAP_BLOCK_COUNT && _pixelDataInBytes != null)
                {
                    _heap_pixelDataBytes.Push(_pixelDataInBytes);
                }
                _pixelDataInBytes = null;
            }
            _pixelData16 = null;
            _frameReceivedTime = DateTime.MinValue;
        }

        /// <summary>
        /// Gives this frame a raw byte buffer of 3 bytes per pixel, for example 640 x 480 gives
        /// 921600 bytes, reusing a pooled array of exactly that length when the top of the pool
        /// matches. It always returns true.
        /// </summary>
        public bool AllocatePixelData(int width, int height)
        {
            bool _isUsableBlockPopped = false;

            int length = width * height;
            int bytesPerFrame = 3 * (length);

            if(_pixelDataInBytes != null && _pixelDataInBytes.Length != bytesPerFrame)
            {
                _pixelDataInBytes = null;
            }

            // TryPop writes null into the field when the pool is empty, so whatever array was held
            // before is replaced either way and is not returned to the pool.
            _isUsableBlockPopped = _heap_pixelDataBytes.TryPop(out _pixelDataInBytes);
            // A popped array of another size is discarded, not pushed back, and a fresh one is
            // allocated below.
            if (_isUsableBlockPopped && _pixelDataInBytes != null && _pixelDataInBytes.Length != bytesPerFrame)
            {
                _isUsableBlockPopped = false;
                _pixelDataInBytes = null;
            }

            if (!_isUsableBlockPopped)
            {
                _pixelDataInBytes = new byte[bytesPerFrame];
            }

            return (true);
        }

        /// <summary>
        /// Same pattern as AllocatePixelData for the int pixel array behind PixelData; when nothing
        /// usable is popped, the new array is shaped [width, height].
        /// </summary>
        bool AllocatePixelFrame(int width, int height)
        {
            bool _isUsableBlockPopped = false;

            int length = width * height;
            int bytesPerFrame = 3 * (length);

            if (_pixelData != null && (_pixelData.GetLength(0) * _pixelData.GetLength(1)) != length)
            {
                _pixelData = null;
            }

            _isUsableBlockPopped = _heap_pixelDataFrame.TryPop(out _pixelData);
            if (_isUsableBlockPopped && _pixelData != null && _pixelData.Length != bytesPerFrame)
            {
                _isUsableBlockPopped = false;
                _pixelData = null;
            }

            if (!_isUsableBlockPopped)
            {
                _pixelData = new int[width, height];
            }

            return (true);
        }

        public static VisibleDataFrame_Streaming New()
        {
            return (new VisibleDataFrame_Streaming());
        }

        /// <summary>
        /// Any exception from construction is caught and null is returned, so callers must check
        /// the result; the ushort overload below has no such guard.
        /// </summary>
        public static VisibleDataFrame_Streaming New(int frameNumber, DateTime frameReceivedTime, StreamingHeader headerData, byte[] pixelDataInBytes)
        {
            try
            {
                return (new VisibleDataFrame_Streaming(frameNumber, frameReceivedTime, headerData, pixelDataInBytes));
            }
            catch (Exception)
            {
                return (null);
            }
        }

        public static VisibleDataFrame_Streaming New(int frameNumber, DateTime frameReceivedTime, StreamingHeader headerData, ushort[,] pixelData16)
        {
            return (new VisibleDataFrame_Streaming(frameNumber, frameReceivedTime, headerData, pixelData16));
        }

        public Int32 FrameIndex { get { return (_frameIndex); } set { _frameIndex = value; } }

        /// <summary>
        /// Read straight from the header, so it throws while no header is set.
        /// </summary>
        public Int32 VisibleDataWidth { get { return (_visibleHeader.VisWidth); } }

        public Int32 VisibleDataHeight { get { return (_visibleHeader.VisHeight); } }

        public System.Drawing.Rectangle FusionRectangle
        {
            get
            {
                try
                {
                    // Width and height are stop minus start; for example, x running from 80 to 560
                    // gives a width of 480.
                    return (new System.Drawing.Rectangle((Int32)_visibleHeader.Fusion_x_Start, (Int32)_visibleHeader.Fusion_y_Start, _visibleHeader.Fusion_x_Stop - _visibleHeader.Fusion_x_Start, _visibleHeader.Fusion_y_Stop - _visibleHeader.Fusion_y_Start));
                }
                catch (Exception)
                {
                    return (new System.Drawing.Rectangle(0, 0, VisibleDataWidth, VisibleDataHeight)); // default to full frame
                }
            }
        }

        /// <summary>
        /// Reports the top-down U16 format whatever the _irDataFormat field holds.
        /// </summary>
        public ProtocolBuffers.IR_DATA_FORMAT VisibleDataFormat { get { return IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_PDATA_U16; } }

        public int[,] PixelData
        {
            get
            {
                if (_pixelData == null)
                {
                    if (_pixelData16 == null)
                    {
                        ParseDataFrame();
                    }

                    // Reached only after ParseDataFrame has run or the 16-bit pixels were given
                    // directly; if parsing failed the 16-bit array is still null and null is
                    // returned.
                    if (_pixelData16 != null)
                    {
                        // Takes an int array sized to the 16-bit array's two dimensions before the
                        // values are widened into it.
                        AllocatePixelFrame(_pixelData16.GetLength(0), _pixelData16.GetLength(1));

                        PixelUtilities.ConvertToInt32Array(_pixelData16, ref _pixelData);
                    }
                }

                return (_pixelData);
            }
        }

        public DateTime FrameReceivedTime { get { return (_frameReceivedTime); } set { _frameReceivedTime = value; } }

        public ushort[] PixelData16
        {
            get
            {
                if (_pixelData16 == null)
                {
                    ParseDataFrame();
                }

                // A new flattened array is built on every read, so callers should hold the result
                // rather than read it in a loop. Null when the bytes could not be parsed.
                return (_pixelData16 == null ? null : PixelUtilities.Flatten(_pixelData16));
            }
        }

        public byte[] PixelDataInBytes { get { return _pixelDataInBytes; } set { _pixelDataInBytes = value; } }

        /// <summary>
        /// Uses the YVUY 4:2:2 decoding path.
        /// </summary>
        public System.Drawing.Bitmap GetBitmap()
        {
            return GetBitmapWithDecodingParam(false, true);
        }
        /// <summary>
        /// isProvCreed is checked first, so when both flags are true the YVUY converter is used;
        /// with both false, or if decoding throws, null is returned.
        /// </summary>
        public System.Drawing.Bitmap GetBitmapWithDecodingParam(bool isGeminiOrion, bool isProvCreed)
        {
            System.Drawing.Bitmap bmp = null;

            try
            {
                if (isProvCreed)
                {
                    Mat cvBitmap = PixelUtilities.CreateOpenCVBitmap_From_YVUY422(PixelDataInBytes, VisibleDataWidth, VisibleDataHeight);
                    // The Mat is encoded to BMP bytes and reloaded through a memory stream that is
                    // left open, which a GDI+ bitmap built from a stream relies on for its
                    // lifetime.
                    bmp = new System.Drawing.Bitmap(new System.IO.MemoryStream(cvBitmap.ToBytes(".bmp")));
                }
                else if (isGeminiOrion)
                {
                    Mat cvBitmap = PixelUtilities.CreateOpenCVBitmap_From_YUVY422(PixelDataInBytes, VisibleDataWidth, VisibleDataHeight);
                    bmp = new System.Drawing.Bitmap(new System.IO.MemoryStream(cvBitmap.ToBytes(".bmp")));
                }
            }
            catch
            {
            }

            return bmp;
        }

        /// <summary>
        /// Reads width x height little-endian 16-bit values from the raw bytes and reshapes them to
        /// 2-D; for example, 640 x 480 reads 307200 values, or 614400 bytes. Any exception is
        /// swallowed, leaving the 16-bit array null, which both pixel getters then return as null.
        /// </summary>
        void ParseDataFrame()
        {
            if (_pixelDataInBytes != null)
            {
                try
                {
                    EndianBinaryReader edr = new EndianBinaryReader(new MemoryStream(_pixelDataInBytes));
                    edr.LittleEndian = true;
                    _pixelData16 = PixelUtilities.Unflatten(edr.ReadUInt16Array(VisibleDataWidth * VisibleDataHeight), VisibleDataWidth, VisibleDataHeight);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Writes the header followed by the pixels, preferring the raw bytes over the 16-bit
        /// array; it returns null when neither is held and throws when the header is null.
        /// </summary>
        public byte[] ToBytes()
        {
            byte[] bytes = null;
            byte[] headerBytes = _visibleHeader.ToBytes();
            if (_pixelDataInBytes != null)
            {
                bytes = new byte[headerBytes.Length + _pixelDataInBytes.Length];
                Buffer.BlockCopy(headerBytes, 0, bytes, 0, headerBytes.Length);
                Buffer.BlockCopy(_pixelDataInBytes, 0, bytes, headerBytes.Length, _pixelDataInBytes.Length);
            }
            else if (_pixelData16 != null)
            {
                bytes = new byte[headerBytes.Length + (2 * _pixelData16.Length)];
                Buffer.BlockCopy(headerBytes, 0, bytes, 0, headerBytes.Length);
                // BlockCopy copies the ushort[,] as raw memory, two bytes per value in row order,
                // so the values land in the machine's byte order.
                Buffer.BlockCopy(_pixelData16, 0, bytes, headerBytes.Length, 2 * _pixelData16.Length);
            }

            return (bytes);
        }

        public StreamingDevice SelfIdentify()
        {
            // Always reports GigE, whatever the header says.
            return StreamingDevice.GigE;
        }
    }
}
