/*
 * Converts a seekable stream of audio in one format into a destination format through an ACM
 * conversion stream, one buffer per call. The constructor opens the ACM stream, sizes a
 * destination buffer from a requested duration and a source buffer from the ACM's recommendation,
 * and pins both so their addresses can go into each ACMStreamHeader. ReadSrcAudioAndConvert reads
 * a block-aligned chunk of source bytes, converts it, seeks the source back over bytes the ACM did
 * not consume, and copies the output to the caller. _numRuns carries the conversion state across
 * calls, and Dispose must be called to unpin the buffers and close the ACM stream.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;

namespace Selmetra.Thermography.AudioLib
{
    // Description:
    //  Aggregating the wrapper of ACM stream handle and providing a safe interface 
    //  to the conversion routines of the ACM.
    //  This class takes an one way direction conversion from the source format to 
    //  a destination format, where the destination format must be PCM based.
    //  It is designed to deal with continuous sequence of audio data conversion.
    //
    // Main Class interface:
    //  The caller should pass the source(compresed) audio data to the class and 
    //  call ReadSrcAudioAndConvert() to convert the audio data into the destinated format, 
    //  so that the converted audio data can be retrieved. This method will be repeated 
    //  until the source data has been consumed.
    //
    internal class AudioConversionBuffer : IDisposable
    {
        /// <summary>
        /// ACM stream handle, assigned only once construction has fully succeeded; dispose checks
        /// it before releasing anything.
        /// </summary>
        private IntPtr _conversionStream;

        private WaveFormatEx _srcFmt;
        private WaveFormatEx _dstFmt;

        /// <summary>
        /// Conversion state across calls: 0 before the first conversion, 1 while converting, and -1
        /// once the source is exhausted or a call produced no output, after which every read
        /// returns 0.
        /// </summary>
        private int _numRuns;
        private int _maxSrcBufferSize;
        private int _maxDstBufferSize;

        private byte[] _srcBuffer;
        private byte[] _dstBuffer;

        /// <summary>
        /// Keep _srcBuffer and _dstBuffer at fixed addresses for the raw pointers placed in each
        /// stream header; they are freed only in dispose.
        /// </summary>
        private GCHandle _srcBufferHandle;
        private GCHandle _dstBufferHandle;

        #region Interface
        internal AudioConversionBuffer(WaveFormatEx src, WaveFormatEx dst, int preferedBufferSizeMs)
        {
            Debug.Assert(src != null && dst != null);

            // A zero destination block size would make the destination buffer size zero and break
            // the block checks in ReadSrcAudioAndConvert.
            if (dst.BlockAlignment == 0)
            {
                throw new ArgumentException();
            }


            //1.Open the ACM for the coversion operation
            IntPtr hACMStream = IntPtr.Zero;
            AudioAPI.WAVEFORMATEX srcWaveFormatEx = src.op_Implicit();
            AudioAPI.WAVEFORMATEX dstWaveFormatEx = dst.op_Implicit();
            int retVal = AudioAPI.acmStreamOpen(ref hACMStream, IntPtr.Zero, ref srcWaveFormatEx, ref dstWaveFormatEx,
                                            IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 0);
            if (retVal != AudioAPI.MMSYSERR_NOERROR)
            {
                AudioAPI.ThrowMMException(retVal);
            }


            try
            {
                
                //2.Calculate the appropriate buffer size and allocate the buffers
                const int MIN_BUFFER_SIZE_MS = 500;
                const int MAX_BUFFER_SIZE_MS = 3000;

                // Requests under 10 ms fall back to 500 ms; others are rounded down to a multiple
                // of 10 ms and capped at 3000 ms, so 1234 becomes 1230 and 5000 becomes 3000.
                int uiSizeInMs = (preferedBufferSizeMs < 10) ? 
                            MIN_BUFFER_SIZE_MS : Math.Min(MAX_BUFFER_SIZE_MS, 
                            10 * (preferedBufferSizeMs / 10));


                int ui_DstSamplesPerSec = dst.NumSamplesPerSec;
                int ui_DstBytesPerBlock = dst.BlockAlignment;

                // Integer division drops the fractional kHz of the rate: 44100 Hz with 4-byte
                // blocks and 1230 ms gives 44 * 4 * 1230 = 216480 bytes.
                int nDstBufferSizebytes = ui_DstSamplesPerSec / 1000 * 
                                                 ui_DstBytesPerBlock * uiSizeInMs;

                // The source buffer takes the size AudioAPI recommends for this stream given the
                // destination size.
                int nSrcBufferSizeBytes =
                    AudioAPI.GetRecommendedConversionBufferSize(hACMStream, 
                                                    nDstBufferSizebytes, false);

                if (nSrcBufferSizeBytes <= 0)
                {
                    throw new ArgumentException();
                }

                if (nDstBufferSizebytes <= 0)
                {
                    throw new ArgumentException();
                }


                _numRuns = 0;
                _maxSrcBufferSize = nSrcBufferSizeBytes;
                _maxDstBufferSize = nDstBufferSizebytes;

                _srcBuffer = new byte[nSrcBufferSizeBytes];
                _dstBuffer = new byte[nDstBufferSizebytes];

                // Pinned so the GC cannot move the arrays while the ACM reads and writes through
                // their addresses.
                _srcBufferHandle = GCHandle.Alloc(_srcBuffer, GCHandleType.Pinned);
                _dstBufferHandle = GCHandle.Alloc(_dstBuffer, GCHandleType.Pinned);

                //3.Store all info
                _conversionStream = hACMStream;

                _srcFmt = src;
                _dstFmt = dst;
            }
            catch (Exception e)
            {
                //clean up
                if (hACMStream != IntPtr.Zero)
                {
                    // dispose would not see this handle, because _conversionStream is set only at
                    // the end of the try block, so it is closed here before the exception is
                    // passed on.
                    AudioAPI.acmStreamClose(hACMStream, 0);
                }

                throw e;
            } 
        }

        
        
        internal int ReadSrcAudioAndConvert(Stream srcStream, [In, Out] byte[] buffer, 
                                                int offset, int count)
        {
            Debug.Assert(srcStream != null && srcStream.CanRead && srcStream.CanSeek);

            if (buffer == null)
            {
                throw new ArgumentNullException();
            }

            // count must be a positive whole number of destination blocks that fits in buffer
            // after offset; with 4-byte blocks, 6 is rejected and 8 accepted.
            if ((buffer.Length == 0) 
                || (offset < 0) 
                || (count < _dstFmt.BlockAlignment) || (count % _dstFmt.BlockAlignment != 0) 
                || (offset + count > buffer.Length))
            {
                throw new ArgumentException();
            }


            //
            // Read, convert until the output buffer is filled.
            //
            if (count == 0)
            {
                return 0;
            }

            int iSrcBytesToRead;
            // Asks for no more output than the destination buffer holds, then cuts the recommended
            // source size down to whole source blocks: 1000 bytes with 36-byte blocks gives 27
            // blocks, 972 bytes, and never less than one block.
            int iDstBytesReq = Math.Min(count, _maxDstBufferSize);
            int iReqSrcBufferSize = AudioAPI.GetRecommendedConversionBufferSize(
                                            _conversionStream, iDstBytesReq, false) / 
                                            _srcFmt.BlockAlignment;
            iSrcBytesToRead = _srcFmt.BlockAlignment * iReqSrcBufferSize;
            iSrcBytesToRead = Math.Max(_srcFmt.BlockAlignment, iSrcBytesToRead);

            //2. Read from stream
            int iSrcBytesRead = 0;
            uint flags = 0;

            int iActualSrcBufferSize = iSrcBytesToRead;
            int iActualDstBufferSize = iDstBytesReq;

            // Reads only while not finished; once _numRuns is -1 nothing more is taken from the
            // stream.
            if (_numRuns >= 0)
            {
                iSrcBytesRead = srcStream.Read(_srcBuffer, 0, iSrcBytesToRead);
                Debug.Assert(iSrcBytesRead >= 0);
            }


            if (iSrcBytesRead > 0)
            {
                //generate the stream control flags
                if (iSrcBytesRead < iSrcBytesToRead)
                {
                    // A short read shrinks the source length to the bytes actually read and asks
                    // AudioAPI for a matching destination size; END is set only when the stream
                    // sits at its end, so a short read mid-stream carries no end flag.
                    iActualSrcBufferSize = iSrcBytesRead;
                    iActualDstBufferSize = AudioAPI.GetRecommendedConversionBufferSize(
                                                _conversionStream, iSrcBytesRead, true);
                    if (srcStream.Position == srcStream.Length)
                    {
                        flags = (uint)AudioAPI.ACM_STREAMCONVERT_FLAGS.ACM_STREAMCONVERTF_END;
                    }
                }
                else
                {
                    // A full read is converted with BLOCKALIGN; source bytes the ACM leaves unused
                    // are handed back by the seek further down.
                    flags = (uint)AudioAPI.ACM_STREAMCONVERT_FLAGS.ACM_STREAMCONVERTF_BLOCKALIGN; // Convert
                }
            }
            else if (_numRuns >= 0)
            {
                // An empty read ends the conversion, so no header is prepared for zero bytes.
                _numRuns = -1;
            }

            if (_numRuns == 0)
            {
                // Only the first call that has data carries START.
                _numRuns = 1;
                flags |= (uint)AudioAPI.ACM_STREAMCONVERT_FLAGS.ACM_STREAMCONVERTF_START;
            }

            //3. Do the conversion
            int iConvertedDstDataSize = 0;
            int iSrcDataUsed = 0;

            // Nothing is converted once finished, leaving both used sizes at 0.
            if (_numRuns > 0)
            {
                // The header is prepared in its constructor and unprepared when the using block
                // disposes it, so each call works on a fresh header over the same pinned buffers.
                try
                {
                    //convert the audio data
                    using (ACMStreamHeader aSh = new ACMStreamHeader(_conversionStream, 
                            iActualSrcBufferSize, iActualDstBufferSize, _srcBufferHandle, _dstBufferHandle))
                    {
                        // A ref to the header field, so the status and used lengths the ACM writes
                        // land where the header's properties read them.
                        ref AudioAPI.ACMSTREAMHEADER h = ref aSh.op_Explicit();
                        int mmr = AudioAPI.acmStreamConvert(_conversionStream, ref h, flags);
                        if (mmr != AudioAPI.MMSYSERR_NOERROR)
                        {
                            AudioAPI.ThrowMMException(mmr);
                        }

                        //store the control info
                        iSrcDataUsed = aSh.SrcLengthUsed;
                        // If the driver reported 0 bytes used, these properties fall back to the
                        // full buffer lengths.
                        iConvertedDstDataSize = aSh.DstLengthUsed;
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            //4. adjust the pointer of the source stream
            if ((iSrcDataUsed < iSrcBytesRead) && 
                (iSrcDataUsed > 0) && (iConvertedDstDataSize > 0))
            {
                // Rewinds the source over unconsumed bytes so the next call reads them again; 972
                // read and 936 used seeks back 36 bytes.
                srcStream.Seek(
                        (long)iSrcDataUsed - (long)iSrcBytesRead, SeekOrigin.Current);
            }

            //5. adjust the control state of this run
            if ((flags & (uint)AudioAPI.ACM_STREAMCONVERT_FLAGS.ACM_STREAMCONVERTF_END) != 0)
            {
                // After an END conversion the state is finished, so the next call returns 0
                // without reading.
                _numRuns = -1;
            }

            //6. return converted data
            if (iConvertedDstDataSize > 0)
            {
                Debug.Assert(iConvertedDstDataSize <= count);
                // Output always starts at index 0 of _dstBuffer and goes to the caller's buffer at
                // offset.
                Array.Copy(_dstBuffer, 0, buffer, offset, iConvertedDstDataSize);
                return iConvertedDstDataSize;
            }
            else
            {
                // A call that produced no output is treated as finished, so later calls return 0
                // without reading.
                if (_numRuns > 0)
                    _numRuns = -1;

                return 0;
            }
        }

        // Writing through a conversion is not supported
        internal int WriteSrcAudioAndConvert()
        {
            return -1; //fail
        }

        #endregion
        
        #region Unsupported and internal helper methods
        private AudioConversionBuffer()
        {
        }
        #endregion

        #region Cleanup code
        private void dispose()
        {
            // The zero check makes a second Dispose do nothing and covers an object whose handle
            // was never stored.
            if (_conversionStream != IntPtr.Zero)
            {
                _dstBufferHandle.Free();
                _srcBufferHandle.Free();

                AudioAPI.acmStreamClose(_conversionStream, 0);
                _conversionStream = IntPtr.Zero;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
} 
