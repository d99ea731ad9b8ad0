/*
 * Exposes the audio samples of a RIFF WAVE file as a stream whose positions and length count only
 * audio data bytes, with the header hidden. An instance either parses an existing header through
 * RIFFUtils.ParseAudioWaveRIFF, or creates an empty file with room reserved for a header of the
 * size RIFFUtils.CalcDataOffsetForStdAudioWaveFile gives. Reads, writes, seeks and length changes
 * translate between the audio position and the FileStream position by adding _realStreamStart, and
 * keep the two in step. Changes mark the file dirty, and Flush, a switch to source mode, or
 * Dispose (unless the file deletes itself on close) rewrite the header with the current data size.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace  Selmetra.Thermography.AudioLib
{
	/// <summary>
	/// WaveFile supports construction from a complete audio.wav file on disk. 
	/// Opened in read-only mode, the entire content of the audio.wav file can
	/// be read as a block of audio data.
	/// </summary>
	public sealed class WaveFile : 
		AudioDataStream 
	{
		// prefer to use synchronous file I/O
		internal const int		IO_BUFFER_SIZE				= 128 * 1024;

		/// <summary>
		/// _realStreamStart is the file offset of the first audio byte; _audioStreamPos and
		/// _audioDataSizeBytes are measured from it, so the FileStream should sit at
		/// _realStreamStart + _audioStreamPos. _dirty means the header on disk may no longer match
		/// the data size.
		/// </summary>
		private int				_realStreamStart;
		private int				_audioDataSizeBytes;
		private int				_audioStreamPos;
		private bool			_dirty;
		private FileAccess		_fileAccess;
		/// <summary>
		/// _fileAccess gates CanChangeStreamType; _fileOpts is checked on dispose to skip the
		/// header write for files deleted on close.
		/// </summary>
		private FileOptions		_fileOpts;

		public WaveFile(SafeFileHandle waveFileHandle, AudioStreamType mode)
		{
			try
			{
				if (waveFileHandle == null)
					throw new ArgumentNullException("waveFileHandle");
				if (waveFileHandle.IsInvalid)
					throw new ArgumentException("waveFileHandle");

				// Read-write access is what lets CanChangeStreamType return true for this
				// instance.
				_fileAccess = FileAccess.ReadWrite;
				FileStream fs = new FileStream(waveFileHandle, FileAccess.ReadWrite, IO_BUFFER_SIZE);
				try
				{
					InitAsAudioDataSource(fs);
					ChangeStreamType(mode);

					// all is well, release the original reference
					fs = null;
				}
				finally
				{
					// fs is still non-null only if setup threw, so the file is closed here before
					// the outer catch disposes the base.
					if (fs != null)
						fs.Close();
				}
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}

		public WaveFile(String waveFileName)
		{
			try
			{
				if (waveFileName == null)
					throw new ArgumentNullException("waveFileName");
				if (waveFileName.Length == 0)
					throw new ArgumentException("waveFileName");

				// Read-only access keeps CanChangeStreamType false, so this instance stays a data
				// source.
				_fileAccess = FileAccess.Read;
				FileStream fs = new FileStream(waveFileName, FileMode.Open, FileAccess.Read, FileShare.Read, IO_BUFFER_SIZE);
				try
				{
					InitAsAudioDataSource(fs);

					// all is well, release the original reference
					fs = null;
				}
				finally
				{
					if (fs != null)
						fs.Close();
				}
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}

        internal WaveFile(String waveFileName, WaveFormatEx waveFormat, System.IO.FileAccess desiredAccess, [MarshalAs(UnmanagedType.U1)] bool deleteOnClose)
		{
			try
			{
				if (waveFileName == null)
					throw new ArgumentNullException("waveFileName");
				if (waveFileName.Length == 0)
					throw new ArgumentException("waveFileName");
				if (desiredAccess == FileAccess.Read)
					throw new ArgumentException("New wave file must be opened with FileAccess::Write or FileAccess::ReadWrite permission");

				FileOptions fileOpts = FileOptions.RandomAccess;
				// With DeleteOnClose added, SaveInternal writes no header on dispose.
				if (deleteOnClose)
					fileOpts |= FileOptions.DeleteOnClose;
				FileStream fs = new FileStream(waveFileName, FileMode.Create, desiredAccess, FileShare.Read, IO_BUFFER_SIZE, fileOpts);
				_audioFormat = waveFormat;
				_streamType = AudioStreamType.AudioDataSink;
				_stream = fs;

				//all of this stuff must be in syc now
				int realStreamStart = RIFFUtils.CalcDataOffsetForStdAudioWaveFile(waveFormat);
				_realStreamStart = realStreamStart;
				_audioDataSizeBytes = 0;
				_audioStreamPos = 0;
				_fileAccess = desiredAccess;
				_fileOpts = fileOpts;
				// No header exists yet: the stream is placed just past the space reserved for it,
				// and _dirty makes the next Flush or Dispose write it with the real data size.
				_dirty = true;
				fs.Seek(realStreamStart, SeekOrigin.Begin);
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}

		#region destructor / close / dispose...
		private void SaveOnDispose()
		{
			// Skips the save once the base reports the instance disposed, so a second Dispose
			// writes nothing.
			if (!_disposed)
				SaveInternal(true);
		}

		[HandleProcessCorruptedStateExceptions]
		protected sealed override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Saving happens only when disposing, since a finalizer must not touch the managed
			// FileStream; the finally still lets the base release the stream when writing the
			// header throws.
			if (disposing)
			{
				try
				{
					SaveOnDispose();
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

		#region Length & SetLength
		public override long Length
		{
			get
			{
				ThrowIfDisposedOrInvalid();
				// Reports the audio data size, not the file size, so header bytes never count.
				return _audioDataSizeBytes;
			}
		}

		public sealed override void SetLength(long value)
		{
			ThrowIfDisposedOrInvalid();
			if (!CanWrite || !CanSeek)
			{
				throw new NotSupportedException();
			}
			// Only 0 or a whole number of blocks up to int.MaxValue is accepted; with
			// BlockAlignment 4, 12 passes and 10 throws ArgumentException.
			if (value >= 0 && value <= int.MaxValue && (0 == value || value >= _audioFormat.BlockAlignment && 0 == value % _audioFormat.BlockAlignment))
			{
				if (value != _audioDataSizeBytes)
				{
					// The file holds header plus data, so the underlying length is
					// _realStreamStart + value.
					long newTotalRealStreamSize = _realStreamStart + value;
					_stream.SetLength(newTotalRealStreamSize);
					_dirty = true;
					long realStreamPos = _stream.Position;
					long realStreamStart = _realStreamStart;
					// Pulls _audioStreamPos back if the underlying position now lies before it.
					if (_audioStreamPos > (realStreamPos - realStreamStart))
						_audioStreamPos = (int)(realStreamPos - realStreamStart);
					if (value < _audioDataSizeBytes)
					{
						// then the file got shorter and might need resetting
						long streamOfs = realStreamStart + value;
						// When shrinking past the current spot, e.g. header 44 and length 400 cut
						// to 200 with the stream at 344, the stream moves to 244 and the audio
						// position to 200.
						if (realStreamPos > streamOfs)
						{
							realStreamPos = streamOfs;
							_stream.Seek(realStreamPos, SeekOrigin.Begin);
							_audioStreamPos = (int)value;
						}
					}
					_audioDataSizeBytes = (int)value;
					// sync the two up
					if (realStreamPos - _realStreamStart != _audioStreamPos)
					{
						// Realigns the file position with _audioStreamPos if the steps above left
						// them apart.
						_stream.Seek(_audioStreamPos + _realStreamStart, SeekOrigin.Begin);
					}
				}
			}
			else 
			{
				throw new ArgumentException();
			}
		}
		#endregion

		#region Position & Seek
		public override long Position
		{
			get
			{
				// Seek returns _audioStreamPos, so this is the audio-relative position.
				return Seek(0, SeekOrigin.Current);
			}
			set
			{
				Seek(value, SeekOrigin.Begin);
			}
		}

        public sealed override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            ThrowIfDisposedOrInvalid();
            if (!CanSeek)
            {
                throw new NotSupportedException();
            }
            // Offsets must be 0 or a whole number of blocks in either direction; with
            // BlockAlignment 4, -8 passes and 6 throws.
            if (0 != offset && (Math.Abs(offset) % _audioFormat.BlockAlignment != 0  || Math.Abs(offset) < _audioFormat.BlockAlignment))
                throw new ArgumentException();

            long resultOffset;
            int realStreamStart = _realStreamStart;
            // SeekOrigin.Begin falls to default and counts from the first audio byte.
            resultOffset = realStreamStart;

            switch (origin)
            {
                case System.IO.SeekOrigin.Current:
                    resultOffset = realStreamStart + _audioStreamPos;
                    break;
                case System.IO.SeekOrigin.End:
                    resultOffset = _audioDataSizeBytes + realStreamStart;
                    break;
                default:
                    break;
            }
            resultOffset += offset;
            // A position before the first audio byte would land inside the header.
            if (resultOffset < realStreamStart)
                throw new ArgumentException();
            // Going past the end is allowed only on a writable stream.
            if (resultOffset > (_audioDataSizeBytes + realStreamStart) && !CanWrite)
            {
                throw new NotSupportedException();
            }
            int iResultOffset = (int)resultOffset;
            // An unchanged position skips the underlying seek.
            if ((_audioStreamPos + _realStreamStart) != iResultOffset)
            {
                _stream.Seek(resultOffset, System.IO.SeekOrigin.Begin);

                realStreamStart = _realStreamStart;
                if (resultOffset > (_audioDataSizeBytes + realStreamStart))
                {
                    // Seeking past the end makes that position the new data size: with size 100,
                    // Seek(20, End) sets size and position to 120.
                    int newAudioSize = iResultOffset - realStreamStart;
                    _audioDataSizeBytes = newAudioSize;
                    _audioStreamPos = newAudioSize;
                }
                else
                {
                    _audioStreamPos = iResultOffset - realStreamStart;
                }
            }
            return _audioStreamPos;
        }
        #endregion

		#region Read & Write
		public sealed override int Read(byte[] buffer, int offset, int count)
		{
			ThrowIfDisposedOrInvalid();
			if (!CanRead)
			{
				throw new NotSupportedException();
			}
			CheckReadWriteArgs(buffer, offset, count);
			if (count != 0)
			{
				// Nothing is read at or past the end of the audio data, so any chunk after it
				// stays hidden.
				int remainingBytes = _audioDataSizeBytes - _audioStreamPos;
				if (remainingBytes > 0)
				{
					int bytesToRead = Math.Min(count, remainingBytes);
					// keep reads aligned on the block frame
					if (bytesToRead > _audioFormat.BlockAlignment && bytesToRead % _audioFormat.BlockAlignment != 0)
					{
						// Requests longer than one block are rounded down to whole blocks: with
						// BlockAlignment 4, count 10 reads 8; a request of one block or less
						// passes through.
						bytesToRead = _audioFormat.BlockAlignment * (bytesToRead / _audioFormat.BlockAlignment);
					}
					int bytesRead = _stream.Read(buffer, offset, bytesToRead);
					_audioStreamPos += bytesRead;
					return bytesRead;
				}
			}
			return 0;
		}

		public sealed override void Write(byte[] buffer, int offset, int count)
		{
			ThrowIfDisposedOrInvalid();
			if (!CanWrite)
			{
				throw new NotSupportedException();
			}
			CheckReadWriteArgs(buffer, offset, count);
			if (count != 0)
			{
				int audioStreamPos = _audioStreamPos;
				// writing truncates anything after the current position
				if (audioStreamPos < _audioDataSizeBytes)
				{
					// Cutting the data at the current position means that position must meet
					// SetLength's block rule, or ArgumentException is thrown.
					SetLength(audioStreamPos);
				}
				_stream.Write(buffer, offset, count);
				_dirty = true;
				// Both counters grow by count, keeping the position at the end of the data.
				_audioStreamPos += count;
				_audioDataSizeBytes += count;
			}
		}

		public sealed override void Flush()
		{
			ThrowIfDisposedOrInvalid();
			// Rewrites the header only if something changed, and restores the position afterwards.
			SaveInternal(false);
		}
		#endregion

		#region StreamType & ChangeStreamType
		public override AudioStreamType StreamType 
		{ 
			get 
			{
				return _streamType; 
			}
		}

		public override bool CanChangeStreamType
		{
			get
			{
				ThrowIfDisposedOrInvalid();
				// FileAccess.ReadWrite combines both flags, so only instances opened for reading
				// and writing may switch mode.
				if (CanSeek && (CanWrite || CanRead) && (_fileAccess & FileAccess.ReadWrite) == FileAccess.ReadWrite)
				{
					return true;
				}
				return false;
			}
		}

        public sealed override void ChangeStreamType(AudioStreamType newStreamType)
        {
            ThrowIfDisposedOrInvalid();
            if (!CanChangeStreamType)
            {
                throw new NotSupportedException();
            }
            switch (newStreamType)
            {
                case AudioStreamType.AudioDataSink:
                case AudioStreamType.AudioDataSource:
                    if (newStreamType != _streamType)
                    {
                        if (newStreamType == AudioStreamType.AudioDataSink)
                        {
                            // A sink seeks to the end so later writes append rather than truncate
                            // existing data.
                            _streamType = AudioStreamType.AudioDataSink;
                            Seek(0, SeekOrigin.End);
                        }
                        else
                        {
                            // A source first rewrites the header so the size on disk is current,
                            // then rewinds to the first audio byte.
                            SaveInternal(false);
                            Seek(0, SeekOrigin.Begin);
                            _streamType = newStreamType;
                        }
                    }
                    return;
            }
            // Any value other than the two handled types is rejected.
            throw new ArgumentException("newStreamType");
        }
        #endregion

        #region CreateNewWaveFileForOutput
        public static WaveFile CreateNewWaveFileForOutput(String waveFileName, WaveFormatEx waveFormat, System.IO.FileAccess desiredAccess, [MarshalAs(UnmanagedType.U1)] bool deleteOnClose)
		{
			return new WaveFile(waveFileName, waveFormat, desiredAccess, deleteOnClose);
		}
		#endregion

		#region Private methods / vars
		void InitAsAudioDataSource(FileStream fs)
		{
			// ParseAudioWaveRIFF leaves the stream on the first audio byte, which matches
			// _audioStreamPos of 0.
			fs.Seek(0, SeekOrigin.Begin);

			int dataSizeBytes;
			int realStreamStart;
			WaveFormatEx waveFormat = RIFFUtils.ParseAudioWaveRIFF(
				fs, 
				out realStreamStart, 
				out dataSizeBytes);
			_audioFormat = waveFormat;
			_streamType = AudioStreamType.AudioDataSource;
			_stream = fs;
			_realStreamStart = realStreamStart;
			_audioDataSizeBytes = dataSizeBytes;
			_audioStreamPos = 0;
			// The header was just read, so it already matches and nothing needs saving.
			_dirty = false;
		}

		void SaveInternal([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// if stream is read only, we don't need to do anything
			if(!CanWrite || !CanSeek)
				return;

			if(!disposing)
			{
				if(_dirty)
				{
					_dirty = false;
					// Buffered audio is flushed before the header goes in at offset 0, then again
					// so the header reaches the file.
					_stream.Flush();
					RIFFUtils.WriteAudioWaveRIFFHeader(this, _stream);
					_stream.Flush();
					// WriteAudioWaveRIFFHeader leaves the stream at the start, so it is put back
					// at the current audio position.
					_stream.Seek(_audioStreamPos + _realStreamStart, SeekOrigin.Begin);
				}
			}
			else if((_fileOpts & FileOptions.DeleteOnClose) == 0)
			{
				if(_dirty)
				{
					// On dispose no repositioning is needed, since the stream is about to be
					// released.
					RIFFUtils.WriteAudioWaveRIFFHeader(this, _stream);
					_stream.Flush();
				}
			}
		}
		#endregion
	}
}
