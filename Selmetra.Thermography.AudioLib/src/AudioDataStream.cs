/*
 * Serves as the base for audio streams that wrap another Stream together with a wave format and a
 * direction. _streamType decides whether the object is a source that can read or a sink that can
 * write. Most members go through ThrowIfDisposedOrInvalid, which throws unless the object is
 * undisposed and has a wrapped stream, a format and one of those two directions. Derived classes
 * fill the protected fields, supply the abstract type members, and rely on Dispose to close the
 * wrapped stream once.
 */
using System;
using System.Runtime.ExceptionServices;
using System.IO;

namespace Selmetra.Thermography.AudioLib
{
    public abstract class AudioDataStream : Stream
    {
        /// <summary>
        /// Guards against closing _stream twice and makes later member calls throw
        /// ObjectDisposedException.
        /// </summary>
        protected bool _disposed;
        protected AudioStreamType _streamType;
        protected WaveFormatEx _audioFormat;
        protected Stream _stream;

        #region Abstract interface
        public abstract AudioStreamType StreamType { get; }
        public abstract bool CanChangeStreamType { get; }
        public abstract void ChangeStreamType(AudioStreamType newStreamType);
        #endregion

        #region Stream interface
        /// <summary>
        /// Closes and drops the wrapped stream on the first call only; a derived class that sets
        /// _disposed itself beforehand skips this close.
        /// </summary>
        private void dispose()
        {
            if (_disposed == false)
            {
                _disposed = true;

                if (_stream != null)
                {
                    _stream.Close();
                    _stream = null;
                }
            }
        }
        
        public override bool CanRead
        {
            get { this.ThrowIfDisposedOrInvalid(); return (_streamType == AudioStreamType.AudioDataSource) && _stream.CanRead; }
        }

        public override bool CanSeek
        {
            // Only PCM data counts as seekable, whatever the wrapped stream supports.
            get { this.ThrowIfDisposedOrInvalid(); return _stream.CanSeek && (_audioFormat.FormatTag == AudioFormatTag.PCM); }
        }

        public override bool CanWrite
        {
            get { this.ThrowIfDisposedOrInvalid(); return (_streamType == AudioStreamType.AudioDataSink) && _stream.CanWrite; }
        }
        #endregion

        #region Base class interface
        public virtual bool IsDisposed
        {
            get { return _disposed; }
        }

        /// <summary>
        /// Throws only when disposed; otherwise it returns false, which ThrowIfDisposedOrInvalid
        /// turns into NotSupportedException.
        /// </summary>
        public virtual bool IsValid
        {
            get 
            {
                this.ThrowIfDisposed();
                return ((_stream != null) && (_audioFormat != null) && 
                       ((_streamType == AudioStreamType.AudioDataSource) || 
                        (_streamType == AudioStreamType.AudioDataSink)));
            }
        }

        public virtual WaveFormatEx AudioDataFormat
        {
            get
            {
                this.ThrowIfDisposedOrInvalid();
                return _audioFormat;
            }
        }

        public virtual int DurationMs
        {
            get
            {
                this.ThrowIfDisposedOrInvalid();

                if (_audioFormat.CanEstimate == false)
                {
                    throw new NotSupportedException();
                }

                // The wrapped stream's length is cast to int and taken as a byte count in this
                // object's format.
                return _audioFormat.EstimatePlaybackTimeMs((int)_stream.Length);
            }
        }

        public virtual void ExtendFromWaveFile(string waveFileName)
        {
            throw new NotImplementedException("ExtendFromWaveFile");
        }

        public virtual void ExportToWaveFile(string waveFileName)
        {
            throw new NotImplementedException("ExportToWaveFile");
        }

        /// <summary>
        /// Turns a source into an empty sink: a sink returns at once, otherwise the type must be
        /// changeable, is switched, and the data is truncated with SetLength(0); types that cannot
        /// change throw NotSupportedException.
        /// </summary>
        public virtual void MakeEmpty()
        {
            this.ThrowIfDisposedOrInvalid();

            if (this.StreamType == AudioStreamType.AudioDataSink)
            {
                //it is already an data sink
                return;
            }


            if (this.CanChangeStreamType == false)
            {
                throw new NotSupportedException();
            }

            this.ChangeStreamType(AudioStreamType.AudioDataSink);

            if (!this.CanWrite)
            {
                throw new NotSupportedException();
            }

            //truncate
            this.SetLength(0);
        }
        #endregion

        protected AudioDataStream()
        {
            _disposed = false;
            _streamType = AudioStreamType.Unknown;
            _audioFormat = null;
            _stream = null;
        }

        protected void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("AudioDataStream");
            }
        }

        protected void ThrowIfDisposedOrInvalid()
        {
            this.ThrowIfDisposed();

            if (!this.IsValid)
            {
                throw new NotSupportedException();
            }
        }

        protected virtual void CheckReadWriteArgs(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException();
            }

            // A zero count passes; any other count must be at least one block and a multiple of
            // BlockAlignment, so with 4-byte blocks 8 is accepted and 6 rejected.
            if (    (buffer.Length == 0) 
                ||  (offset < 0) 
                //Introduce the limit of the minimum count "_audioFormat.BlockAlignment" here, 
                //because all supported audio formats are complient to this constraint: n * m <= k.
                //Where n(m) is the number of bits(channels) in one audio sample for all channels
                //and k is the maximum number of bits used by a particular audio data format(WMA, WAV)
                ||  (count != 0 && ((count < _audioFormat.BlockAlignment) || ((count % _audioFormat.BlockAlignment) != 0))) 
                ||  (offset + count > buffer.Length))
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Replaces the format without any check, so IsValid, CanSeek and the argument checks
        /// follow the new value from then on.
        /// </summary>
        public void AssignNewAudioFormat(WaveFormatEx value)
        {
            _audioFormat = value;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The finally runs the Stream cleanup even if closing the wrapped stream throws.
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
    }
}
