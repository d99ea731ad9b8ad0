/*
 * Holds one visible-spectrum frame from a McLaren stream. The raw bytes and size are kept as
 * passed, and an int[,] copy is built from them only when PixelData is first read. Int buffers are
 * recycled through a static stack shared by every instance of this class: Dispose fills it and
 * allocation draws from it. FreeAllocatedMemory empties and drops the stack until the next
 * constructor recreates it. Width and height reported to callers come from the header, while
 * conversion uses the Size given at creation.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Drawing;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Streaming;
using static Selmetra.Thermography.IRAccess.Streaming.StreamingHeaderHandler;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.OAImageImplementation;

namespace Selmetra.Thermography.IRAccess.McLaren
{
    public class VisibleDataFrame_McLaren : VisibleDataFrame, IStreamFrame
    {
        #region Private Data
        private StreamingHeader_McLaren _vbHeader;

        private int[,] _pixelData = null;              // Vis-spectrum
        private byte[] _pixelDataInBytes = null;       // Vis-spectrum in byte format for quicker handling
        private Size? _dimensions;

        /// <summary>
        /// Pool of spare int[,] buffers shared across all instances and threads; it is null after
        /// FreeAllocatedMemory until a constructor runs AllocateFrameStacks.
        /// </summary>
        static ConcurrentStack<int[,]> _heap_pixelDataFrame = new ConcurrentStack<int[,]>();

        #endregion

        /// <summary>
        /// Factory entry point; it reorders the arguments because the private constructor takes the
        /// size before the bytes.
        /// </summary>
        static public VisibleDataFrame_McLaren New(int frameIndex, StreamingHeader_McLaren vbHeader, byte[] pixelDataInBytes, Size dimensions) {
            return new VisibleDataFrame_McLaren(frameIndex, vbHeader, dimensions, pixelDataInBytes);
        }

        #region Private Functions

        /// <summary>
        /// Upper bound on pooled buffers: Dispose only pushes while the stack holds fewer than ten.
        /// </summary>
        private int _MAXIMUM_HEAP_BLOCK_COUNT = 10;

        private VisibleDataFrame_McLaren(int frameIndex, StreamingHeader_McLaren vbHeader, Size dimensions, byte[] pixelData) : base() {
            FrameIndex = frameIndex;
            _vbHeader = vbHeader;
            _dimensions = dimensions;
            _pixelDataInBytes = pixelData;

            // Re-creates the shared pool if FreeAllocatedMemory dropped it, so frames made
            // afterwards can pool buffers again.
            AllocateFrameStacks();
        }

        private void AllocateFrameStacks() {
            if (_heap_pixelDataFrame == null)
                _heap_pixelDataFrame = new ConcurrentStack<int[,]>();
        }

        static public void FreeAllocatedMemory() {
            if (_heap_pixelDataFrame != null) {
                _heap_pixelDataFrame.Clear();
                _heap_pixelDataFrame = null;
            }
        }

        /// <summary>
        /// Readies _pixelData for width by height pixels. It first tries a buffer popped from the
        /// shared pool and otherwise allocates a new array. A popped buffer whose Length differs
        /// from dataSize is dropped rather than returned to the pool. The return value is always
        /// true.
        /// </summary>
        private bool AllocatePixelFrame(int width, int height) {
            bool result = false;
            int pixelCount = width * height;
            int dataSize = 3 * pixelCount;

            if ((_pixelData != null) && ((_pixelData.GetLength(0) * _pixelData.GetLength(1)) != pixelCount))
                _pixelData = null;

            // Copied to a local so that FreeAllocatedMemory nulling the field on another thread
            // cannot cause a null dereference between the check and TryPop.
            var heap = _heap_pixelDataFrame;
            result = (heap != null) && heap.TryPop(out _pixelData);

            if (result && (_pixelData != null) && (_pixelData.Length != dataSize)) {
                result = false; // bad data size track it and get out
                _pixelData = null;
            } 
            
            if (!result)     // we need memory so create something new
                _pixelData = new int[width, height];

            return true;
        }
        #endregion

        #region Public interface
        public int FrameIndex { get; set; }

        public int VisibleDataWidth
        {
            get { return _vbHeader.VisWidth; }
        }
        public int VisibleDataHeight
        {
            get { return _vbHeader.VisHeight; }
        }
        public IR_DATA_FORMAT VisibleDataFormat
        {
            get { return IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_PDATA_U16; }
        }

        #region Pixel Data In Different Forms
        public int[,] PixelData
        {
            get
            {
                // Conversion happens once per buffer, and later reads return the same array. After
                // Dispose clears it, the next read converts the kept bytes again. With no bytes or
                // no size, the getter returns null.
                if ((_pixelData == null) && (_pixelDataInBytes != null) && _dimensions.HasValue) {
                    // if first pass then allocate memory and convert from bytes to ints
                    AllocatePixelFrame(_dimensions.Value.Width, _dimensions.Value.Height);
                    PixelUtilities.ConvertToInt32Array(_pixelDataInBytes,_dimensions.Value, ref _pixelData);
                }
                return _pixelData;
            }
        }

        public byte[] PixelDataInBytes
        {
            get { return _pixelDataInBytes; }
        }

        /// <summary>
        /// retrieves a bitmap image from a visible frame.
        /// </summary>
        /// <returns>bitmap image</returns>
        public Bitmap GetBitmap()
        {
            Bitmap rgbbmp = null;

            try {
                // Builds a 32-bit ARGB bitmap sized from the header and copies the raw bytes
                // straight into its locked memory.
                rgbbmp = new Bitmap(VisibleDataWidth, VisibleDataHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                Rectangle rect = new Rectangle(0, 0, VisibleDataWidth, VisibleDataHeight);

                System.Drawing.Imaging.BitmapData bmData = rgbbmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.WriteOnly, rgbbmp.PixelFormat);
                IntPtr pNative = bmData.Scan0;
                // Copies no more than the smaller of the byte array and the locked area. For
                // example, a 640 by 480 bitmap has stride 2560, so at most 1,228,800 bytes are
                // copied. A shorter array leaves the rest of the bitmap untouched.
                int byteCount = Math.Min(PixelDataInBytes.Length, Math.Abs(bmData.Stride) * bmData.Height);
                Marshal.Copy(PixelDataInBytes, 0, pNative, byteCount);
                rgbbmp.UnlockBits(bmData);
            } catch {
            }
            // Any exception is swallowed; if the Bitmap constructor itself throws, the result is
            // null.
            return rgbbmp;
        }
        #endregion
        #endregion

        #region IRImage

        /// <summary>
        /// Returns the int buffer to the shared pool when the pool exists and holds fewer than ten,
        /// so a later frame's first PixelData read can reuse it. The raw bytes stay, so this frame
        /// can still rebuild PixelData. With no pool, nothing is pushed and _pixelData is kept.
        /// </summary>
        public void Dispose() {
            if (_heap_pixelDataFrame != null)
            {
                if (_heap_pixelDataFrame.Count < _MAXIMUM_HEAP_BLOCK_COUNT)
                    if (_pixelData != null)
                        _heap_pixelDataFrame.Push(_pixelData);
                _pixelData = null;
            }
        }

        public StreamingDevice SelfIdentify()
        {
            return StreamingDevice.McLaren;
        }
        #endregion
    }
}
