/*
 * Presents a compressed AudioDataStream as a read-only stream of PCM data. The constructor checks
 * the formats and builds an AudioConversionBuffer from the wrapped stream's format to the PCM
 * format; each Read hands the wrapped stream to that buffer, which reads, converts and repositions
 * it. Length, Position and Seek pass straight to the wrapped stream, so they count its source
 * bytes, not converted ones. Disposal releases the conversion buffer and drops the reference to
 * the wrapped stream.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.IO;

namespace Selmetra.Thermography.AudioLib
{
    public sealed class PCMAudioConverter : AudioDataStream
    {
        private AudioConversionBuffer _converter;

        #region class interface
        /// <summary>
        /// The only public way to build one; it always makes a source, so Read is the working
        /// direction.
        /// </summary>
        public static PCMAudioConverter CreateReadingConverter(AudioDataStream stream, WaveFormatEx pcmFormat, int preferedBufferSizeMs)
        {
            return new PCMAudioConverter(stream, pcmFormat, AudioStreamType.AudioDataSource, preferedBufferSizeMs);
        }

        public static bool CanConvertFromTo(WaveFormatEx srcFormat, WaveFormatEx dstFormat)
        {
            if (srcFormat == null || dstFormat == null)
            {
                throw new ArgumentNullException();
            }

            // A non-PCM target is rejected here without asking the ACM.
            if ((srcFormat.IsValid == false) || (dstFormat.IsValid == false) || (dstFormat.FormatTag != AudioFormatTag.PCM))
            {
                return false;
            }

            IntPtr hACMStream = IntPtr.Zero;
            int retVal;

            AudioAPI.WAVEFORMATEX srcWaveFormatEx = srcFormat.op_Implicit();
            AudioAPI.WAVEFORMATEX dstWaveFormatEx = dstFormat.op_Implicit();

            // The QUERY flag makes this a check of whether the ACM supports the conversion, and
            // only the result code is used.
            retVal = AudioAPI.acmStreamOpen(ref hACMStream, IntPtr.Zero, ref srcWaveFormatEx, ref dstWaveFormatEx,
                                            IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, (uint)AudioAPI.ACM_STREAMOPEN_FLAGS.ACM_STREAMOPENF_QUERY);
            return (retVal == AudioAPI.MMSYSERR_NOERROR);
        }
        #endregion

        #region Base class implementation
        /// <summary>
        /// Reported in the wrapped stream's bytes, which are in the source format.
        /// </summary>
        public override long Length
        {
            get
            {
                this.ThrowIfDisposedOrInvalid();
                return _stream.Length;
            }
        }

        public sealed override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Both accessors go through Seek, so even reading Position throws when the stream cannot
        /// seek.
        /// </summary>
        public override long Position
        {
            get
            {
                return this.Seek(0, SeekOrigin.Current);
            }
            set
            {
                this.Seek(value, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// The constructor admits only a PCM format, so seekability comes down to the wrapped
        /// stream; offsets are in its source bytes, not converted PCM bytes.
        /// </summary>
        public sealed override long Seek(long offset, SeekOrigin origin)
        {
            this.ThrowIfDisposedOrInvalid();

            if (!this.CanSeek)
            {
                throw new NotSupportedException();
            }

            return _stream.Seek(offset, origin);

        }

        public sealed override int Read([In, Out] byte[] buffer, int offset, int count)
        {
            this.ThrowIfDisposedOrInvalid();

            if (!this.CanRead)
            {
                throw new NotSupportedException();
            }

            // Argument checks happen inside the conversion buffer, which demands a non-zero count
            // that is a whole number of PCM blocks.
            return _converter.ReadSrcAudioAndConvert(_stream, buffer, offset, count);
        }

        public sealed override void Write(byte[] buffer, int offset, int count)
        {
            this.ThrowIfDisposedOrInvalid();

            if (!this.CanWrite)
            {
                throw new NotSupportedException();
            }

            if (buffer == null) throw new ArgumentNullException();
        }

        public sealed override void Flush()
        {
            //no buffering atm, do nothing
        }

        public override AudioStreamType StreamType
        {
            get { return _streamType; }
        }

        /// <summary>
        /// Fixed at false, so MakeEmpty always throws NotSupportedException for this type.
        /// </summary>
        public override bool CanChangeStreamType
        {
            get { return false; }
        }

        public sealed override void ChangeStreamType(AudioStreamType newStreamType)
        {
        }

        [HandleProcessCorruptedStateExceptions]
        protected sealed override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.dispose();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
        #endregion

        #region Unsupported and internal helper methods
        internal PCMAudioConverter(AudioDataStream stream, WaveFormatEx pcmFormat, AudioStreamType streamType, int preferedBufferSizeMs)
        {
            // Stays false unless every step succeeds, so the finally block disposes the partly
            // built object if any check or the conversion buffer throws; the exception still
            // reaches the caller.
            bool initialized = false;

            try
            {
                //normal checks
                if (stream == null)
                {
                    throw new ArgumentNullException();
                }

                if (pcmFormat == null)
                {
                    throw new ArgumentNullException();
                }

                if (pcmFormat.FormatTag != AudioFormatTag.PCM)
                {
                    throw new ArgumentException();
                }

                if (streamType == AudioStreamType.Unknown)
                {
                    throw new ArgumentException();
                }

                // Formats compare by value, so a conversion to the stream's own format is rejected.
                if (stream.AudioDataFormat == pcmFormat)
                {
                    throw new ArgumentException();
                }

                //create the converter
                if (streamType == AudioStreamType.AudioDataSource)
                {
                    // A source converts from the wrapped format to PCM; the other branch swaps the
                    // two formats, converting PCM into the wrapped format.
                    _converter = new AudioConversionBuffer(stream.AudioDataFormat, pcmFormat, preferedBufferSizeMs);
                }
                else
                {
                    _converter = new AudioConversionBuffer(pcmFormat, stream.AudioDataFormat, preferedBufferSizeMs);
                }

                // Fields are set only after the converter exists, so a failure leaves them at the
                // base defaults.
                _streamType = streamType;
                _audioFormat = pcmFormat;
                _stream = stream;

                initialized = true;
            }
            finally
            {
                if (initialized == false)
                {
                    base.Dispose(true);
                }
            }
        }

        #endregion

        #region Cleanup code
        private void dispose()
        {
            // Setting _disposed before the base Dispose runs makes the base dispose step skip
            // closing _stream, which is only set to null here.
            _disposed = true;

            if (_converter != null)
            {
                // Disposing the buffer unpins its arrays and closes its ACM stream.
                _converter.Dispose();
                _converter = null;
            }

            if (_stream != null)
            {
                _stream = null;
            }
        }
        #endregion
    }
} 
