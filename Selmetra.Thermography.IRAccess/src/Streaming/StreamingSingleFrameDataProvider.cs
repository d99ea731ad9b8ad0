/*
 * Builds a single-frame provider from raw IR bytes and a frame header. New calls Load, which
 * decodes the header through StreamingHeaderHandler and turns the IR bytes into a width-by-height
 * 16-bit array. GetIRDataFrameForSingleFrame wraps that array in one IRDataFrame_Streaming,
 * created on the first call and returned after that. Dispose releases the frame and the held
 * arrays under a lock.
 */
using System;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using static Selmetra.Thermography.GigE.GigEVision_Utils;

namespace Selmetra.Thermography.IRAccess.Streaming
{
    // single IR data frame in a temporary file position
    internal class StreamingSingleFrameDataProvider : SingleFrameDataProvider, IDisposable
    {
        /// <summary>
        /// Load's result is not checked. When the header or pixels can't be decoded, the provider
        /// is still returned but has no pixels, and GetIRDataFrameForSingleFrame then returns null.
        /// </summary>
        public static StreamingSingleFrameDataProvider New(byte[] irData, byte[] frameHdr, byte[] vlData = null)
        {
            StreamingSingleFrameDataProvider result = new StreamingSingleFrameDataProvider();

            result.Load(irData, frameHdr, vlData);

            return result;
        }

        private StreamingSingleFrameDataProvider()
        {
        }

        public void Dispose()
        {
            lock (this)
            {
                if (_tempFile != null)
                {
                    _tempFile.ReleaseReference();
                    _tempFile = null;
                }
                if (_dataFrame != null)
                {
                    // Disposing the frame sends its pooled buffers back to the shared stacks in
                    // IRDataFrame_Streaming.
                    _dataFrame.Dispose();
                }
                _irDataArray = null;
                _pixels = null;
                _frameHeader = null;
            }

        }

        /// <summary>
        /// Returns false when there is no frame header, when the header can't be decoded, or when
        /// the pixel array can't be built. A decoded header is kept even if pixel conversion then
        /// fails.
        /// </summary>
        private bool Load(byte[] irData, byte[] frameHdr, byte[] vlData)
        {
            bool result = false;

            if (frameHdr != null)
            {
                CompleteFrame complete = new CompleteFrame();
                complete.Frame = frameHdr;

                StreamingHeaderHandler.StreamingHeader header;

                if (StreamingHeaderHandler.HeaderFromPersistentForm(irData, frameHdr, out header))
                {
                    _irHeader = header;
                }
                else
                {
                    return false;
                }

                _pixels = PixelUtilities.FromBuffer(irData, _irHeader.IrWidth, _irHeader.IrHeight, true);
                if (_pixels == null)
                {
                    return false;
                }

                result = true;
            }
            return result;
        }

        #region SingleFrameDataProvider Overrides
        public IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {
            // The frame is built once. Later calls return it unchanged even with a different
            // frameIndex, and its receive time comes from the header's Timestamp1.
            if ((_dataFrame == null) && (_pixels != null))
            {
                _dataFrame = IRDataFrame_Streaming.New(frameIndex, _irHeader.Timestamp1, _irHeader, _pixels);
            }

            return _dataFrame;
        }
        #endregion SingleFrameDataProvider Overrides

        #region Public Properties
        public StreamingHeaderHandler.StreamingHeader StreamingIRHeader
        {
            get
            {
                return _irHeader;
            }
        }
        #endregion Public Properties

        private TemporaryFileProxy _tempFile = null;
        private IRDataFrame_Streaming _dataFrame = null;
        private StreamingHeaderHandler.StreamingHeader _irHeader = null;
        private UInt16[] _irDataArray = null;
        private UInt16[,] _pixels = null;
        private Byte[] _frameHeader = null;
    }
}
