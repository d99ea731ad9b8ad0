/** 
@file	GladiatorAudioStream.cs
@brief	Gladiator audio (synchronization) stream class.
*/
using System;
using System.IO;
using HandleWrappers;

namespace Selmetra.Thermography.AudioLib
{
    /// <summary>
    /// Gladiator audio (synchronization) stream class. This class
    /// provides basic audio functionality.
    /// </summary>
    public sealed class GladiatorAudioStream : AudioDataStream
    {
        /// <summary>
        /// Lower bound of the max audio sample amplitude when zero is not allowed.
        /// </summary>
        public const int MIN_HARDWARE_AUDIO_SAMPLE_AMPLITUDE = 0x02;

        /// <summary>
        /// Upper bound of the max audio sample amplitude.
        /// </summary>
        public const int MAX_HARDWARE_AUDIO_SAMPLE_AMPLITUDE = 0x7F;

        #region Fields		
        // The maximum value of byte (actually signed) audio sample amplitude
        // 0 - indicates that audio shold be processed "as is", unsigned (i.e. without
        // processing with such unsigned value)
        private short _maxAmplitude;

        #region Constant fields

        // Audio format supported by Selmetra Camera device
        private static readonly WaveFormatEx _gladiatorAudioFormat;

        // Audio format supported by Selmetra Sound camera device
        private static readonly WaveFormatEx _romulusAudioFormat;

        #endregion // Constant fields

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Static constructor
        /// </summary>
        static GladiatorAudioStream()
        {
            // Both formats are built once and shared by every instance. The Gladiator format is 8
            // kHz mono 16-bit, so one sample takes 2 bytes and one second takes 16000 bytes.
            _gladiatorAudioFormat = WaveFormatPCM.CreateStdPCMFormat(AudioSamplingFrequency._8KHz, /*channels*/1, /*bit/sample*/16);
            // The Romulus format is 16 kHz mono 8-bit, so one sample takes 1 byte and one second
            // also takes 16000 bytes.
            _romulusAudioFormat = WaveFormatPCM.CreateStdPCMFormat(AudioSamplingFrequency._16KHz, /*channels*/1, /*bit/sample*/8);
        }
        /// <summary>
        /// Initializes a new instance of the GladiatorAudioStream class with the
        /// specified hardware-compatible audio data and max audio sample amplitude
        /// </summary>
        /// <param name="hardwareCompatibleAudioData">Hardware-compatible audio data;
        /// could be unsigned byte or signed short integer array</param>
        /// <param name="maxAudioSampleAmplitude">Maximim audio sample amplitude</param>
        /// <exception cref="ArgumentNullException"><paramref name="hardwareCompatibleAudioData"/>
        /// is null</exception>
        /// <exception cref="ArgumentException"><paramref name="maxAudioSampleAmplitude"/>
        /// is not in the valid range of values or <paramref name="hardwareCompatibleAudioData"/>
        /// is of incompatible type (e.g. something else, but byte or short)</exception>
        public GladiatorAudioStream(System.Array hardwareCompatibleAudioData, short maxAudioSampleAmplitude) 
            : base()
        {
            // Holds the 16-bit little-endian PCM that is written to the temporary wave file. It is
            // either a new buffer or the caller's own byte array.
            byte[] pcmAudioBufferBytes;
            // This is the number of bytes written. For byte input it is the input length rounded
            // down to even, so a trailing odd byte is dropped.
            int pcmBufferLength;

            // Any failure after the base constructor has run disposes the base part before
            // rethrowing. No half-built instance is left holding resources.
            try
            {
                // The null check comes before the amplitude check, so a null array always reports
                // ArgumentNullException.
                if (hardwareCompatibleAudioData == null)
                    throw new ArgumentNullException("hardwareCompatibleAudioData");

                // Zero is allowed here. A value below zero or above
                // MAX_HARDWARE_AUDIO_SAMPLE_AMPLITUDE throws ArgumentException.
                CheckMaxAudioSampleAmplitude(maxAudioSampleAmplitude, true);

                // If it is an attempt to initialize array of bytes
                if (typeof(byte[]).IsAssignableFrom(hardwareCompatibleAudioData.GetType()))
                {
                    // Get raw array
                    byte[] audioBytes = hardwareCompatibleAudioData as byte[];

                    // Get length of even-aligned PCM sound buffer
                    pcmBufferLength = (audioBytes.Length & ~0x01);

                    
                    // A nonzero amplitude means the input is unsigned, offset by that amplitude.
                    // Subtracting it centres the samples on zero. For example, with amplitude 100
                    // the raw value 150 becomes 50.
                    if (maxAudioSampleAmplitude != 0) // Just convert samples
                    {
                        // Allocate buffer of bytes and read it from incoming array
                        pcmAudioBufferBytes = new byte[pcmBufferLength];                        

                        // Process
                        int si;
                        // Each pair of bytes is one little-endian sample: bytes 0x34, 0x12 give
                        // 0x1234. The bound stops before a lone trailing byte.
                        for (si = 0; si < pcmAudioBufferBytes.Length - 1; si += 2)
                        {
                            // Get PCM sample
                            short pcmSample = (short)(audioBytes[si + 1] * 256 + audioBytes[si]);

                            // Debug!
                            System.Diagnostics.Debug.Assert((pcmSample >= 0) && (pcmSample < (maxAudioSampleAmplitude << 1)));

                            // Convert
                            pcmSample -= maxAudioSampleAmplitude;

                            // Put back to buffer
                            pcmAudioBufferBytes[si] = (byte)(pcmSample & 0xFF);
                            // Shifting the short right by 8 gives the high byte. Negative results
                            // keep their two's-complement bytes, so -1 is written as 0xFF, 0xFF.
                            pcmAudioBufferBytes[si + 1] = (byte)(pcmSample >> 8);
                        } // 
                    }
                    else
                        pcmAudioBufferBytes = audioBytes;

                }// byte[]
                else if (typeof(short[]).IsAssignableFrom(hardwareCompatibleAudioData.GetType()))
                {
                    // Get raw array
                    short[] audioSamples = hardwareCompatibleAudioData as short[];

                    // Get length of PCM sound buffer in bytes
                    pcmBufferLength = audioSamples.Length << 1;

                    // Allocate buffer of bytes and read it from incoming array
                    pcmAudioBufferBytes = new byte[pcmBufferLength];

                    // Process
                    int pcmAudioBufferIndex = 0;

                    // Just convert all samples
                    if (maxAudioSampleAmplitude != 0)
                    {
                        // Each short is one sample, offset by the amplitude in the same way as the
                        // byte path. The output buffer has exactly two bytes per input element.
                        for (int si = 0; si < audioSamples.Length; si++)
                        {
                            // Get PCM sample

                            // Debug!
                            System.Diagnostics.Debug.Assert((audioSamples[si] >= 0) && (audioSamples[si] < (maxAudioSampleAmplitude << 1)));

                            // Convert
                            short pcmSample = (short)(audioSamples[si] - maxAudioSampleAmplitude);

                            // Put back to buffer
                            pcmAudioBufferBytes[pcmAudioBufferIndex] = (byte)(pcmSample & 0xFF);
                            // Samples are written low byte first, which matches the little-endian
                            // PCM layout of the wave file.
                            pcmAudioBufferBytes[pcmAudioBufferIndex + 1] = (byte)(pcmSample >> 8);
                            // The output index advances by 2 per sample, while the input index
                            // advances by 1.
                            pcmAudioBufferIndex += 2;

                        } // For all values
                    } // maxAudioSampleAmplitude not 0
                    else
                    {
                        // With zero amplitude the shorts are taken as signed PCM and only split
                        // into little-endian byte pairs.
                        for (int si = 0; si < audioSamples.Length; si++)
                        {
                            // Get PCM sample
                            short pcmSample = audioSamples[si];

                            // Put to buffer
                            pcmAudioBufferBytes[pcmAudioBufferIndex] = (byte)(pcmSample & 0xFF);
                            // The high byte comes from an arithmetic shift, so the sign is kept in
                            // the stored bytes.
                            pcmAudioBufferBytes[pcmAudioBufferIndex + 1] = (byte)(pcmSample >> 8);
                            // After the loop the index equals pcmBufferLength, because every
                            // element produced exactly two bytes.
                            pcmAudioBufferIndex += 2;

                        } // For all values

                    } // maxAudioSampleAmplitude is 0

                } // short[]
                else
                    throw new ArgumentException("hardwareCompatibleAudioData");

                // Set audio sample amplitude
                _maxAmplitude = maxAudioSampleAmplitude;

                // Create the underlying temporary wave file
                {
                    // The temporary file gets a fresh GUID name under LocalApplicationData, so two
                    // instances never share a file. Autodelete is passed as true, and the file is
                    // always created in the Gladiator format.
                    using (WaveFileHandle genericStream = new WaveFileHandle(WaveFile.CreateNewWaveFileForOutput(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), Guid.NewGuid().ToString()), 
                        GladiatorAudioFormat, FileAccess.ReadWrite, /*autodelete*/true)))
                    {
						// An empty input skips the write but still produces a valid, empty wave
						// file.
						if ( pcmAudioBufferBytes.Length > 0 )
						{
							// The count is pcmBufferLength rather than the array length, so an odd
							// trailing byte from raw byte input is never written.
							genericStream.GetWaveFile().Write(pcmAudioBufferBytes, /*offset*/0, /*count*/pcmBufferLength);
						}

						// Change stream type
                        genericStream.GetWaveFile().ChangeStreamType(AudioStreamType.AudioDataSource);

                        // Assign to data members
                        _streamType = genericStream.GetWaveFile().StreamType;
                        // The format is read back from the file rather than assumed, so this field
                        // matches what was actually created.
                        _audioFormat = genericStream.GetWaveFile().AudioDataFormat;
                        // release() must come last. It takes the file out of the handle, so the
                        // using block's dispose no longer closes it, and ownership passes to
                        // _stream. If an earlier step throws, the handle still disposes the file.
                        _stream = genericStream.release();

                     } // Using

                }// Underlying wave file

            } // try
            catch
            {
                // The exception is rethrown unchanged after cleanup, so callers see the original
                // failure.
                base.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Initializes a new instance of the GladiatorAudioStream class with the
        /// specified audio file
        /// </summary>
        /// <param name="waveFileName">Wave file name</param>
        public GladiatorAudioStream(String waveFileName) : base()
        {
            // Set max amplitude
            _maxAmplitude = 0;

            // This has the same ownership rule as the array constructor: the temporary file is
            // disposed by the handle until release() succeeds.
            try
            {
                // The stream starts empty in the Gladiator format. The imported data is then
                // appended, and the format may be reassigned to the file's own format if it is one
                // of the two known formats.
                using (WaveFileHandle genericStream = new WaveFileHandle(WaveFile.CreateNewWaveFileForOutput(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), Guid.NewGuid().ToString()), GladiatorAudioFormat,
                    FileAccess.ReadWrite, /*autodelete*/true)))
                {
                    // Insert wave stream
                    GladiatorAudioStream.ExtendAudioStreamFromWaveFile(genericStream.GetWaveFile(), waveFileName, _maxAmplitude);

                    // Change wave stream type
                    genericStream.GetWaveFile().ChangeStreamType(AudioStreamType.AudioDataSource);

                    // Assign to data members
                    _streamType = genericStream.GetWaveFile().StreamType;
                    // This is read after the import, because the import may have assigned a new
                    // audio format.
                    _audioFormat = genericStream.GetWaveFile().AudioDataFormat;
                    // Ownership moves to this instance only after the import and the type change
                    // have both succeeded.
                    _stream = genericStream.release();

                } // Using

            } // try
            catch
            {
                // Base cleanup runs before the exception propagates, for example a
                // FileNotFoundException from the import.
                base.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Initializes a new instance of the GladiatorAudioStream class over the wave file
        /// behind the specified handle (an image's audio segment), which it then owns
        /// </summary>
        /// <param name="waveFileHandle">Handle of a wave file opened for reading and writing</param>
        /// <param name="streamType">Stream type to start in</param>
        public GladiatorAudioStream(Microsoft.Win32.SafeHandles.SafeFileHandle waveFileHandle, AudioStreamType streamType)
            : base()
        {
            _maxAmplitude = 0;
            try
            {
                using (WaveFileHandle genericStream = new WaveFileHandle(new WaveFile(waveFileHandle, streamType)))
                {
                    _streamType = genericStream.GetWaveFile().StreamType;
                    _audioFormat = genericStream.GetWaveFile().AudioDataFormat;
                    _stream = genericStream.release();
                }
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Initializes a new instance of the GladiatorAudioStream class with an
        /// empty audio stream in the Gladiator audio format
        /// </summary>
        public GladiatorAudioStream() 
        	: base()
        {
			// Set max amplitude
            _maxAmplitude = 0;
			
            // This creates an empty temporary wave file in the Gladiator format. The stream type
            // is kept as the file created it and is not switched.
            try
            {
                // The final true is the autodelete flag, as in the other constructors.
                using (WaveFileHandle genericStream = new WaveFileHandle(WaveFile.CreateNewWaveFileForOutput(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), Guid.NewGuid().ToString()), GladiatorAudioFormat,
                    FileAccess.ReadWrite, true)))
                {
                    // Assign to data members
                    _streamType = genericStream.GetWaveFile().StreamType;
                    // The format comes from the file, which here is always GladiatorAudioFormat.
                    _audioFormat = genericStream.GetWaveFile().AudioDataFormat;
                    // Ownership is handed over; from here on this instance must dispose _stream.
                    _stream = genericStream.release();

                } // Using

            } // try
            catch 
            {
                // On failure only the base part needs releasing, because the handle has already
                // disposed the file.
                base.Dispose(true);
                throw;
            }
        }
        #endregion // Constructors

        #region Overrides

        #region Destructor

        /// <summary>
        /// Destructor. Releases all resources used by an instance of the
        /// GladiatorAudioStream class
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // Both paths end in base.Dispose, which releases _stream. This class holds no other
            // disposable state; its own fields are a short and static formats.
            if (disposing)
                try
                {
                }
                finally
                {
                    // Being in finally, this runs even if the try block is later given cleanup
                    // code that throws.
                    base.Dispose(/*disposing*/true);
                }
            else
                base.Dispose(/*disposing*/false);
        }
        #endregion // Destructor

        #region Length
        /// <summary>
        /// Gets a long value representing the length of the stream in bytes.
        /// </summary>
        public override long Length
        {
            // This is the byte length of the audio data in the underlying file. One sample is
            // BlockAlignment bytes.
            get
            {
                // Every member checks state first, so use after disposal fails before _stream is
                // touched.
                ThrowIfDisposedOrInvalid();
                // The value comes straight from the underlying stream, so it reflects any writes
                // made through this object.
                return _stream.Length;
            }
        }
        #endregion // Length

        #region SetLength

        /// <summary>
        /// Sets the length of the current stream.
        /// </summary>
        /// <param name="value">The desired length of the current stream in bytes.</param>
        /// <exception cref="NotSupportedException">The current stream is not AudioDataSink stream,
        /// i.e. since that it is prohibited to write into stream of other type (regarding
        /// AudioStreamType). 
        /// - <b>-or-</b> stream does not support writing.</exception>
        public override void SetLength(long value)
        {
            // Whether resizing is allowed depends on the underlying file's current stream type.
            ThrowIfDisposedOrInvalid();
            // This is delegated unchanged; no alignment to the block size is applied.
            _stream.SetLength(value);
        }
        #endregion // SetLength

        #region Position

        /// <summary>
        /// Gets or sets a long value in bytes setting position within the current stream.
        /// </summary>
        /// <exception cref="NotSupportedException">The current stream is not AudioDataSink stream,
        /// i.e. since that it is prohibited to write into stream of other type (regarding
        /// AudioStreamType). 
        /// - <b>-or-</b> stream does not support seeking.</exception>
        public override long Position
        {
            // The position is in bytes, not samples.
            get
            {
                // This is checked for both get and set.
                ThrowIfDisposedOrInvalid();
                // The value is passed straight through from the wave file.
                return _stream.Position;
            }
            // The setter has the same delegation and the same stream-type restrictions as Seek.
            set
            {
                // The disposal check comes before any access to _stream.
                ThrowIfDisposedOrInvalid();
                // The value is not rounded to the block alignment; callers must keep it on a
                // sample boundary themselves.
                _stream.Position = value;
            }
        }

        #endregion // Position

        #region Seek
        /// <summary>
        /// Sets the current position within the current stream.
        /// </summary>
        /// <param name="offset">The offset in bytes from the given origin from which to seek</param>
        /// <param name="origin">The position within the stream from which to seek</param>
        /// <returns>The new position within the current stream</returns>
        /// <exception cref="NotSupportedException">The current stream is not AudioDataSource 
        /// stream, i.e. since that it is prohibited to read from the stream of other type
        /// (regarding AudioStreamType)</exception>
        public override long Seek(long offset, SeekOrigin origin)
        {
            // Seek is delegated unchanged. The stream type decides whether it is permitted.
            ThrowIfDisposedOrInvalid();
            // The return value is the new byte position reported by the wave file.
            return _stream.Seek(offset, origin);
        }
        #endregion // Seek

        #region Read
        /// <summary>
        /// Reads a number of bytes from the stream and writes those bytes into a byte array,
        /// </summary>
        /// This method copies a block of memory from the the current stream into buffer for the specified number of bytes.
        /// <param name="buffer">Byte array buffer</param>
        /// <param name="offset">Offset in current stream</param>
        /// <param name="count">Count of bytes to copy</param>
        /// <returns>A value specifying a bytes count actually read</returns>
        /// <exception cref="NotSupportedException">The current stream is not AudioDataSource 
        /// stream, i.e. since that it is prohibited to read from the stream of other type
        /// (regarding AudioStreamType)</exception>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Reads are only allowed while the stream is an AudioDataSource.
            ThrowIfDisposedOrInvalid();
            // This may return fewer bytes than requested; 0 means the end of the audio data.
            return _stream.Read(buffer, offset, count);
        }

        #endregion // Read

        #region Write

        /// <summary>
        /// Copies count bytes from (specified in the contract of the Stream class) buffer byte array to the current stream,
        /// advancing the current position within this stream by the number of bytes written.
        /// </summary>
        /// <param name="buffer">Byte array</param>
        /// <param name="offset">Offset in current stream</param>
        /// <param name="count">Count of bytes to write</param>
        /// <exception cref="NotSupportedException">The current stream is not AudioDataSink stream,
        /// i.e. since that it is prohibited to write into stream of other type (regarding
        /// AudioStreamType). 
        /// - <b>-or-</b> Current position already reached the end of stream.</exception>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Writes are only allowed while the stream is an AudioDataSink.
            ThrowIfDisposedOrInvalid();
			
            // Bytes are written as given. They must already be in the stream's current audio
            // format.
            _stream.Write(buffer, offset, count);
        }

        #endregion // Write

        #region Flush

        /// <summary>
        /// Flushes the buffer of the underlying stream.
        /// </summary>
        /// <exception cref="IOException">The wave file is closed.</exception>
        public sealed override void Flush()
        {
            // Fails once disposed, rather than flushing a released stream.
            ThrowIfDisposedOrInvalid();
            // Pushes buffered data to the temporary file.
            _stream.Flush();
        }

        #endregion // Flush
		
        #region StreamType

        /// <summary>
        /// Gets the current stream type of this audio stream.
        /// </summary>
        public override AudioStreamType StreamType
		{
            // The type is always read from the file, because other members change it directly on
            // the WaveFile.
            get
            {
                // Checked first, because the cast below needs a live _stream.
                ThrowIfDisposedOrInvalid();
				
				// Getting stream type is specific
				AudioStreamType retValue = 
					((WaveFile)_stream).StreamType;

                // Refreshes the cached _streamType as a side effect, keeping it equal to the
                // file's value.
                return (_streamType = retValue);
            }
        }

        #endregion // StreamType

        #region CanChangetStreamType

        /// <summary>
        /// Gets a value indicating whether this audio stream can be switched
		/// to an another type of storing audio data.
		/// In general, this property returns <see langword="true"/>.
        /// </summary>
        public override bool CanChangeStreamType
        {
            // The answer comes from the underlying file, not from this class.
            get
            {
                // Disposed instances throw rather than report a value.
                ThrowIfDisposedOrInvalid();

                // _stream is always a WaveFile, as every constructor stores one.
                return ((WaveFile)_stream).CanChangeStreamType;
            }
        }

        #endregion // CanChangeStreamType

        #region ChangeStreamType
        /// <summary>
        /// Changes end of data for the one. This method does not guarantee that
		/// audio data will be kept. This method just shrinks current window to
		/// accordingly new audio stream type. Nevertheless, all data converting
		/// will be done properly.
        /// </summary>
        /// <param name="newStreamType">An AudioStreamType representing desired audio 
		/// stream type that will be applied to this one.</param>
        /// <exception cref="InvalidOperationException">Audio stream does not support
		/// switching to another type? (see remarks)</exception>
        /// <exception cref="NotSupportedException">newStreamType is unsupported feature.
		/// Could not convert this stream type to an another type is this situation</exception>
        /// <exception cref="IOException">The audio stream is closed or in invalid state.
		/// Also, it is thrown in case when current stream type could</exception>
        /// be in invalid state or type can not be set. <exception cref="ArgumentException">
        /// <paramref name="newStreamType"/> is not in the valid range of values.</exception>
        /// <remarks>Usually, this value is <see langword="false"/>.</remarks>
        public sealed override void ChangeStreamType(AudioStreamType newStreamType)
        {
            // The change is made on the file first; the cached type is updated only if it
            // succeeds.
            ThrowIfDisposedOrInvalid();

            // The cast is valid because _stream is only ever set from WaveFileHandle.release().
            WaveFile waveFile = (WaveFile)_stream;

            // Call native method
            waveFile.ChangeStreamType(newStreamType);

            // Assign stream type from underlying instance
            _streamType = waveFile.StreamType;
        }

        #endregion // ChangeStreamType

        #region ExtendFromWaveFile
        /// <summary>
        /// Extends current audio stream from aother one, taken from
        /// a wave file specified
        /// </summary>
        /// <param name="waveFileName">The name of wave file which data
        /// will be extended from</param>
        /// <exception cref="ArgumentNullException">waveFileName is empty or null</exception>
        /// <exception cref="ArgumentException">waveFileName is of incorrect value for the type</exception>
        /// <exception cref="DirectoryNotFoundException">Wave file not found</exception>
        /// <exception cref="PathTooLongException">path, fileName, or both exceed the
        /// system-defined maximum length</exception>
        /// <exception cref="OutOfMemoryException">Out of memory</exception>
        /// <exception cref="FileNotFoundException">waveFileName is not exist</exception>
        /// <exception cref="IOException">During I/O operation, an error has occured</exception>
        /// <exception cref="NotSupportedException">Current audio stream type is prohibited to be modified /
        /// or wave file type not supported (thus it could not be converted)
        /// write into the file</exception>
        /// <exception cref="InvalidOperationException">Could not use other method while data is writing
        /// into the file</exception>
        /// <exception cref="UnauthorizedAccessException">Method failed because the user does not have
        /// the required permissions</exception>
        public sealed override void ExtendFromWaveFile(String waveFileName)
        {
            // Imported data is scaled or shifted with the amplitude this instance was built with.
            // That amplitude is zero for the file-name and empty constructors.
            ThrowIfDisposedOrInvalid();

            // Call procedure
            GladiatorAudioStream.ExtendAudioStreamFromWaveFile((WaveFile)_stream, 
                waveFileName, _maxAmplitude);
        }
        #endregion  // ExtendFromWaveFile

        #region ExportToWaveFile

        /// <summary>
        /// Exports current audio stream data to wave file.
        /// </summary>
        /// <param name="waveFileName">The name of wave file to save audio data to</param>
        /// <exception cref="ArgumentNullException">waveFileName is empty or null</exception>
        /// <exception cref="ArgumentException">waveFileName is of incorrect value of the type</exception>
        /// <exception cref="NotSupportedException">Current audio stream type is prohibited to be modified /
        /// or wave file type not supported (thus it could not be converted)
        /// write into the file</exception>
        /// <exception cref="InvalidOperationException">Could not use other method while data is writing
        /// into the file</exception>
        /// <exception cref="UnauthorizedAccessException">Method failed because the user does not have
        /// the required permissions</exception>
        public sealed override void ExportToWaveFile(String waveFileName)
        {
            // The disposal check comes before the file name is parsed.
            ThrowIfDisposedOrInvalid();

            // FileInfo resolves a relative name against the current directory when FullName is
            // used below.
            FileInfo wavFileInfo = new FileInfo(waveFileName);

            // The temporary file is switched to reading and rewound for the copy. Its type and
            // position are restored in finally, even when the export fails.
            WaveFile waveFile = (WaveFile)_stream;

            // Get originate type of stream
            AudioStreamType originateStreamType = waveFile.StreamType;

            // This variable will keep origin position of file pointer
            long originatePos = waveFile.Position;

            // Modify type of the stream
            if (originateStreamType != AudioStreamType.AudioDataSource)
                waveFile.ChangeStreamType(AudioStreamType.AudioDataSource);

            // Seek to beginning
            waveFile.Seek(0, SeekOrigin.Begin);

            // The finally block undoes the type change and seek, so the instance behaves the same
            // after the export whether or not it succeeded.
            try
            {
                // Define size of internal buffer on base of audio format
                int hwAlign = this.AudioDataFormat.BlockAlignment;
                // The buffer holds ten seconds of the current format. For the Gladiator format
                // that is 8000 × 2 × 10 = 160000 bytes.
                byte[] buf = new byte[this.AudioDataFormat.NumSamplesPerSec * hwAlign * 10];

                // The target file is created with the current format and autodelete false, so it
                // stays on disk after dispose.
                using (WaveFile newWaveFile = WaveFile.CreateNewWaveFileForOutput(wavFileInfo.FullName,
                    this.AudioDataFormat, FileAccess.ReadWrite, false))
                {
                    // Copy audio data
                    for (; ;)
                    {
                        // Read from the file
                        int bytesRead = waveFile.Read(buf, 0, buf.Length);

                        // Check for end of data
                        if (bytesRead <= 0)
                            break;

                        // Write to the new file
                        newWaveFile.Write(buf, 0, bytesRead);

                     } // for all data												  

                    // Disposing
                } // using

            } // try
            finally
            {
                // Restore originate type of stream
                if (waveFile.StreamType != originateStreamType)
                    waveFile.ChangeStreamType(originateStreamType);

                // Restore originate position of stream pointer
                waveFile.Seek(originatePos, SeekOrigin.Begin);

            } // finally

        }
        #endregion // ExportToWaveFile

        /// <summary>
        /// Gets hardware-compatible audio data from given array of given type
        /// and specified maximum amplitude
        /// </summary>
        /// <param name="maxAudioSampleAplitude">
        /// A short value representing maximum audio sample amplitude if
        /// <paramref name="sampleType"/> equals byte. If it is array of short
        /// type of sample, then audio data will be shrunk to specified maximum amplitude value</param>
        /// <param name="sampleType">
        /// A class which in specifies type of sample, which could be (in C# alias
        /// type specifier: typeof(byte) [unsigned 8-bit] and typeof(short) 
        /// [signed 16-bit]. If other value specified, null will be returned.
        /// </param>
        /// <returns>
        /// An array containing requested data of audio samples or null, if
        /// incompatible sample's type specified as parameter
        /// </returns>
        public Array GetHardwareCompatibleAudioData(short maxAudioSampleAplitude, Type sampleType)
        {
            // Any type other than byte or short, including null, returns null here rather than
            // throwing.
            if (sampleType == typeof(byte))
                return GetHardwareCompatibleAudioDataFromBytes(maxAudioSampleAplitude, sampleType);
            else if (sampleType == typeof(short))
                return GetHardwareCompatibleAudioDataFromShorts(maxAudioSampleAplitude, sampleType);
            else
                return null;
        }

        /// <summary>
        /// The byte branch copies stored bytes one per element. The short branch widens each byte
        /// into its own short.
        /// </summary>
        public Array GetHardwareCompatibleAudioDataFromBytes(short maxAudioSampleAmplitude, Type sampleType)
        {
            // Disposal is checked before the amplitude or type is validated.
            ThrowIfDisposedOrInvalid();
        
            // This throws for an amplitude outside 0 to MAX_HARDWARE_AUDIO_SAMPLE_AMPLITUDE.
            CheckMaxAudioSampleAmplitude(maxAudioSampleAmplitude, true);

            // Both accepted types use the same file; the branches only reject other types.
            WaveFile waveFile;

            // A null type throws ArgumentNullException; any other unsupported type throws
            // ArgumentException.
            if (sampleType == typeof(byte))
                waveFile = _stream as WaveFile;
            else if (sampleType == typeof(short))
                waveFile = _stream as WaveFile;
            else
            {
                // null never equals typeof(byte) or typeof(short), so it reaches this check.
                if (sampleType == null)
                    throw new ArgumentNullException();

                // Reached for any non-null type that is neither byte nor short.
                throw new ArgumentException();
            }

            // Get current audio stream type and do save it
            AudioStreamType os_type = waveFile.StreamType;

            // Save for future use the position of pointer in stream
            long last_pos = waveFile.Position;

            // Only one of the two result arrays is allocated, depending on sampleType.
            byte[] retBytes = null;
            // The array for short results stays null when bytes are requested.
            short[] retAmpli = null;
            // The read buffer is sized from the Gladiator format, ten seconds of 16-bit audio
            // (160000 bytes), whatever the current format is.
            byte[] tempBuffer = new byte[DefaultBufferSize];

            // The byte result is sized to whole blocks. With block alignment 2, a 7-byte stream
            // gives 3 blocks and a 6-byte array.
            if (sampleType == typeof(byte))
            {
                // Make converted array
                // Calculate length of required array
                int pcmAudioFormatBlockAlign = this.AudioDataFormat.BlockAlignment;
                // Integer division drops a partial trailing block. The cast to int limits this to
                // streams under 2 GB.
                int pcmAudioFormatSize = (int)waveFile.Length / pcmAudioFormatBlockAlign;

                // This holds one byte per byte of whole blocks.
                retBytes = new byte[AudioDataFormat.BlockAlignment * pcmAudioFormatSize];

            } // sampleType is byte
            else
            {
                // Make converted array
                // Calculate length of required array
                int gladiatorAudioFormatBlockAlign = this.AudioDataFormat.BlockAlignment;
                // This is the number of whole samples: 16000 bytes at alignment 2 gives 8000.
                int gladiatorAudioFormatSize = (int)waveFile.Length / gladiatorAudioFormatBlockAlign;

                // One short per sample.
                retAmpli = new short[gladiatorAudioFormatSize];

            } // sampleType is short

            // Make sure that current type is data source
            if (os_type != AudioStreamType.AudioDataSource)
                waveFile.ChangeStreamType(AudioStreamType.AudioDataSource);

            // Seek to beginning
            waveFile.Seek(0, SeekOrigin.Begin);

            // The stream type and position are restored in finally, even if reading throws.
            try
            {
                // Return at the end
                {
                    // This is rounded down to even before use, so a split sample at the end of a
                    // chunk is not counted.
                    int read_size;
                    // Keeps counting across chunks, so each chunk continues where the last left
                    // off in the result.
                    int pcm_sample_pos = 0;

                    // Loops until Read returns 0 or less.
                    for (; ; )
                    {
                        // Read
                        read_size = waveFile.Read(tempBuffer, 0, tempBuffer.Length);

                        // Check whether end
                        if (read_size <= 0)
                            break;

                        // Fix up
                        if ((read_size & 1) != 0)
                        {
                            // These two shifts clear the low bit: 7 becomes 6.
                            read_size >>= 1;
                            // The result is even, matching 2-byte samples.
                            read_size <<= 1;
                        }

                        // The type was fixed above, so the same branch is taken on every chunk.
                        if (sampleType == typeof(byte))
                        {
                            // Debug!
                            System.Diagnostics.Debug.Assert(retBytes != null);

                            // Copies indices 0 to read_size - 1, one byte per element.
                            for (int si = 0; si < read_size; si++)
                            {
                                // Each element gets one raw byte.
                                retBytes[pcm_sample_pos] = tempBuffer[si];
                                // Advances by one per byte copied.
                                pcm_sample_pos += 1;

                            } // For all bytes read

                        } // sampleType == byte
                        else
                        {
                            // Debug!
                            System.Diagnostics.Debug.Assert(retAmpli != null);

                            // Each read byte becomes one short element, holding that byte's value
                            // from 0 to 255.
                            for (int si = 0; si < read_size - 1; si++)
                            {
                                // Get PCM sample
                                short pcmSample = tempBuffer[si];

                                // Put to buffer
                                retAmpli[pcm_sample_pos++] = pcmSample;

                            } // For all bytes read

                        } // Results packing

                    } // For all data in stream

                } // Scoped

            } // try
            finally
            {
                // Restore OS type
                if (waveFile.StreamType != os_type)
                    waveFile.ChangeStreamType(os_type);

                // Restore saved position
                waveFile.Seek(last_pos, SeekOrigin.Begin);

            } // finally

            // Returns whichever array was allocated for the requested type.
            if (sampleType == typeof(byte))
                return retBytes;
            else
                return retAmpli;
        }

        /// <summary>
        /// When the amplitude matches the stored one, the offset removed on input is added back.
        /// Otherwise the samples are rescaled or shifted to fit the requested amplitude.
        /// </summary>
        public Array GetHardwareCompatibleAudioDataFromShorts(short maxAudioSampleAmplitude, Type sampleType)
        {
            // Fails on a disposed instance before any argument checks.
            ThrowIfDisposedOrInvalid();
        
            // Amplitudes from 0 to MAX_HARDWARE_AUDIO_SAMPLE_AMPLITUDE pass this check.
            CheckMaxAudioSampleAmplitude(maxAudioSampleAmplitude, true);

            // The type validation matches GetHardwareCompatibleAudioDataFromBytes.
            WaveFile waveFile;
            // Byte and short both use the same underlying file.
            if (sampleType == typeof(byte))
                waveFile = _stream as WaveFile;
            else if (sampleType == typeof(short))
                waveFile = _stream as WaveFile;
            else
            {
                // null ends up here and throws ArgumentNullException.
                if (sampleType == null)
                    throw new ArgumentNullException();

                // Other types throw ArgumentException.
                throw new ArgumentException();
            }

            // Get current audio stream type and do save it
            AudioStreamType os_stream_type = waveFile.StreamType;

            // Save for future use the position of pointer in stream
            long last_pos = waveFile.Position;

            // This starts as the requested amplitude and becomes the peak plus one if rescaling is
            // needed.
            double sample_divisor = maxAudioSampleAmplitude;
            // The peak absolute sample value seen. It starts at 0, so silence leaves it at 0.
            int max_amplitude = 0;
            // The byte result: two bytes per sample.
            byte[] retBytes = null;
            // The short result: one element per sample.
            short[] retAmpli = null;
            // 160000 bytes per read, from the Gladiator format.
            byte[] tempBuffer = new byte[DefaultBufferSize];

            // The sizing is the same as in GetHardwareCompatibleAudioDataFromBytes.
            if (sampleType == typeof(byte))
            {
                // Make converted array
                // Calculate length of required array
                int pcmAudioFormatBlockAlign = this.AudioDataFormat.BlockAlignment;
                // Whole blocks only; a trailing partial block is not counted.
                int pcmAudioFormatSize = (int)waveFile.Length / pcmAudioFormatBlockAlign;

                // The size in bytes of the whole blocks.
                retBytes = new byte[AudioDataFormat.BlockAlignment * pcmAudioFormatSize];

            } // sampleType is byte
            else
            {
                // Make converted array
                // Calculate length of required array
                int gladiatorAudioFormatBlockAlign = this.AudioDataFormat.BlockAlignment;
                // The number of whole samples.
                int gladiatorAudioFormatSize = (int)waveFile.Length / gladiatorAudioFormatBlockAlign;

                // One short per sample.
                retAmpli = new short[gladiatorAudioFormatSize];

            } // sampleType is short

            // Make sure that current type is data source
            if (os_stream_type != AudioStreamType.AudioDataSource)
                waveFile.ChangeStreamType(AudioStreamType.AudioDataSource);

            // Seek to beginning
            waveFile.Seek(0, SeekOrigin.Begin);

            // The finally block puts the stream type and position back however the method exits.
            try
            {
                // This is rounded down to even before samples are decoded.
                int read_size;
                // Equal amplitudes mean the stored signed samples only need the offset added back.
                // For example, with amplitude 100 a stored 50 returns as 150.
                if (maxAudioSampleAmplitude == _maxAmplitude)
                {
                    // The output index runs across all chunks.
                    int pcm_sample_pos = 0;

                    // Reads until the end of the data.
                    for (; ; )
                    {
                        // Read
                        read_size = waveFile.Read(tempBuffer, 0, tempBuffer.Length);

                        // Check whether end
                        if (read_size <= 0)
                            break;

                        // Fix up
                        if ((read_size & 1) != 0)
                        {
                            // Drops an odd trailing byte from the count.
                            read_size >>= 1;
                            // read_size is now a multiple of 2.
                            read_size <<= 1;
                        }

                        // Bytes come back as little-endian pairs.
                        if (sampleType == typeof(byte))
                        {
                            // Debug!
                            System.Diagnostics.Debug.Assert(retBytes != null);

                            // Decodes one sample per two bytes.
                            for (int si = 0; si < read_size - 1; si += 2)
                            {
                                // Get PCM sample
                                short pcmSample = (short)(tempBuffer[si + 1] * 256 + tempBuffer[si] + _maxAmplitude);

                                // Put to buffer
                                retBytes[pcm_sample_pos] = (byte)(pcmSample & 0xFF);
                                // The sample is stored again as a little-endian pair.
                                retBytes[pcm_sample_pos + 1] = (byte)(pcmSample >> 8);

                                // Two output bytes per sample.
                                pcm_sample_pos += 2;

                            } // For all PCM samples read

                        } // sampleType == byte
                        else
                        {
                            // Debug!
                            System.Diagnostics.Debug.Assert(retAmpli != null);

                            // One short per sample.
                            for (int si = 0; si < read_size - 1; si += 2)
                            {
                                // Get PCM sample
                                short pcmSample = (short)(tempBuffer[si + 1] * 256 + tempBuffer[si] + _maxAmplitude);

                                // Put to buffer
                                retAmpli[pcm_sample_pos++] = pcmSample;

                            } // For all PCM samples read

                        } // Results packing

                    } // For all data in stream

                } // if (maxAudioSampleAmplitude == _maxAmplitude)

                else
                {
                    // Each path counts its output from 0.
                    int pcm_sample_pos = 0;

                    // Reads the data once to find the peak and to copy the samples out.
                    for (; ; )
                    {
                        // Read
                        read_size = waveFile.Read(tempBuffer, 0, tempBuffer.Length);

                        // Check whether end
                        if (read_size <= 0)
                            break;

                        // Fix up
                        if ((read_size & 1) != 0)
                        {
                            // Clears the low bit.
                            read_size >>= 1;
                            // The count is even.
                            read_size <<= 1;
                        }

                        // The peak is found in the same pass that copies the samples.
                        if (sampleType == typeof(short))
                        {
                            // Debug!
                            System.Diagnostics.Debug.Assert(retAmpli != null);

                            // Decodes signed little-endian samples.
                            for (int si = 0; si < read_size - 1; si += 2)
                            {
                                // Get PCM sample
                                short pcmSample = (short)(tempBuffer[si + 1] * 256 + tempBuffer[si]);

                                // Calculate max amplitude value
                                max_amplitude = Math.Max(max_amplitude, Math.Abs((int)pcmSample));

                                // Put to buffer
                                retAmpli[pcm_sample_pos] = pcmSample;

                                // One short per sample.
                                pcm_sample_pos += 1;

                            } // For all PCM samples read

                        } // sampleType == short
                        else
                        {
                            // Debug!
                            System.Diagnostics.Debug.Assert(retBytes != null);

                            // The bytes are copied unchanged here; scaling or shifting happens
                            // after the loop, once the peak is known.
                            for (int si = 0; si < read_size - 1; si += 2)
                            {
                                // Get PCM sample
                                short pcmSample = (short)(tempBuffer[si + 1] * 256 + tempBuffer[si]);

                                // Calculate max amplitude value
                                max_amplitude = Math.Max(max_amplitude, Math.Abs((int)pcmSample));

                                // Put to buffer as is
                                retBytes[pcm_sample_pos] = tempBuffer[si];
                                // The high byte is copied as is.
                                retBytes[pcm_sample_pos + 1] = tempBuffer[si + 1];

                                // Two bytes per sample.
                                pcm_sample_pos += 2;

                            } // For all PCM samples read

                        } // Results packing

                    } // For all data in stream

                    // If audio must be shrinked
                    if (Math.Abs(max_amplitude) >= maxAudioSampleAmplitude)
                    {
                        // Adding 1 keeps every scaled magnitude below the target. With a peak of
                        // 999 and amplitude 100, the divisor is 1000, and a sample of 500 becomes
                        // 500 / 1000 × 100 + 100 = 150.
                        max_amplitude += 1;
                        // The divisor is a double, so the division does not truncate before the
                        // multiplication.
                        sample_divisor = max_amplitude;

                        // The byte result is rescaled in place, pair by pair.
                        if (sampleType == typeof(byte))
                        {
                            // Normalize
                            for (int si = 0; si < retBytes.Length - 1; si += 2)
                            {
                                // Get PCM sample
                                short pcmSample = (short)(retBytes[si + 1] * 256 + retBytes[si]);

                                // Convert it
                                pcmSample = (short)(pcmSample / sample_divisor * maxAudioSampleAmplitude + maxAudioSampleAmplitude);

                                // Put to buffer
                                retBytes[si] = (byte)(pcmSample & 0xFF);
                                // The high byte of the rescaled sample is written back.
                                retBytes[si + 1] = (byte)(pcmSample >> 8);

                            } // For all PCM samples read

                        } // sampleType is byte
                        else
                        {
                            // Normalize
                            for (int si = 0; si < retAmpli.Length; si++)
                            {
                                // Get PCM sample
                                short pcmSample = retAmpli[si];

                                // Convert it
                                retAmpli[si] = (short)(pcmSample / sample_divisor * maxAudioSampleAmplitude + maxAudioSampleAmplitude);

                            } // For all PCM samples read

                        } // Results packing

                    } // max_amplitude >= maxAudioSampleAmplitude
                    else
                    {
                        // When the peak is already below the amplitude, the short samples only get
                        // the offset added.
                        if (sampleType != typeof(byte))
                        {
                            // Make sure it is short values
                            for (int si = 0; si < retAmpli.Length; si++)
                            {
                                // Shifts signed samples into the unsigned range around the
                                // amplitude.
                                retAmpli[si] += (short)maxAudioSampleAmplitude;

                            } // For all normalized values

                        } // sampleType is short
                        else
                        {
                            // Just call swap algorithm
                            for (int si = 0; si < retBytes.Length - 1; si += 2)
                            {
                                // For bytes, decoding and re-encoding the same sample writes back
                                // the same two bytes.
                                short pcmSample = (short)(retBytes[si + 1] * 256 + retBytes[si]);
                                // The low byte of the same value.
                                retBytes[si] = (byte)(pcmSample & 0xFF);
                                // The high byte of the same value.
                                retBytes[si + 1] = (byte)(pcmSample >> 8);

                            } // For all PCM samples read

                        } // Results packing

                    } // max_amplitude < maxAudioSampleAmplitude

                } // maxAudioSampleAmplitude != _maxAmplitude

            } // try
            finally
            {
                // Restore OS type
                if (waveFile.StreamType != os_stream_type)
                    waveFile.ChangeStreamType(os_stream_type);

                // Restore saved position
                waveFile.Seek(last_pos, SeekOrigin.Begin);

            } // finally

            // Exactly one of the two arrays is non-null for an accepted type.
            if (sampleType == typeof(byte))
                return retBytes;
            else
                return retAmpli;
        } // Method

        #endregion // Overrides

        #region Properties
        /// <summary>
        /// Gets audio format supported by Selmetra Camera device
        /// </summary>
        public static WaveFormatEx GladiatorAudioFormat
        {
            // This is the format every temporary file is created in.
            get
            {
                // A shared static instance is returned, not a new object.
                return _gladiatorAudioFormat;
            }
        }

        /// <summary>
        /// Gets audio format supported by Selmetra Sound Camera device
        /// </summary>
        public static WaveFormatEx RomulusAudioFormat
        {
            // The second format accepted without conversion on import.
            get
            {
                // A shared static instance is returned, as for the Gladiator format.
                return _romulusAudioFormat;
            }
        }

        /// <summary>
        /// This is ten seconds of Gladiator audio: 8000 × 2 × 10 = 160000 bytes.
        /// </summary>
        private static int DefaultBufferSize
        {
            // Computed on each access from the static format.
            get
            {
                // This is 2 for 16-bit mono.
                int defBufferLength = GladiatorAudioFormat.BlockAlignment;

                // 8000 samples per second × 2 bytes × 10 seconds.
                return GladiatorAudioFormat.NumSamplesPerSec * defBufferLength * 10;
            }
        }
        #endregion // Properties

        #region Methods

        /// <summary>
        /// Throws ArgumentException unless minAmpli &lt;= amplitude &lt;= maxAmpli. With the
        /// constants as given, allowZero true accepts 0 to 0x7F, and allowZero false 2 to 0x7F.
        /// </summary>
        private static void CheckMaxAudioSampleAmplitude(short amplitude, bool allowZero)
        {
            // The lower bound is 0 or MIN_HARDWARE_AUDIO_SAMPLE_AMPLITUDE; the upper bound is
            // always MAX_HARDWARE_AUDIO_SAMPLE_AMPLITUDE.
            short minAmpli = (short)(allowZero ? 0 : MIN_HARDWARE_AUDIO_SAMPLE_AMPLITUDE),
                maxAmpli = (short)MAX_HARDWARE_AUDIO_SAMPLE_AMPLITUDE;

            // Both bounds are inclusive.
            if ((amplitude < minAmpli) || (amplitude > maxAmpli))
                throw new ArgumentException("Invalid maximum audio sample amplitude value");

        }

        /// <summary>
        /// Extends the specified wave stream from another wave file.
        /// </summary>
        /// <param name="stream">The wave stream</param>
        /// <param name="waveFileName">The wave file name</param>
        /// <param name="maxSampleAmplitude">The maximum possible amplitude of audio samples</param>
        private static void ExtendAudioStreamFromWaveFile(AudioDataStream stream, String waveFileName, short maxSampleAmplitude)
        {
            // Bad arguments only trigger a debug assertion here; release builds carry on.
            if ((stream == null) || !stream.CanChangeStreamType || (maxSampleAmplitude < 0))
                System.Diagnostics.Debug.Assert(false);

            // Relative names are resolved against the current directory.
            FileInfo wavFileInfo = new FileInfo(waveFileName);

            // A missing file throws before the stream type is changed, so no restore is needed on
            // this path.
            if (!wavFileInfo.Exists)
                throw new FileNotFoundException();

            // Now, make sure that stream is data sink
            if (stream.StreamType != AudioStreamType.AudioDataSink)
                stream.ChangeStreamType(AudioStreamType.AudioDataSink);

            // Seek to end
            stream.Seek(0, SeekOrigin.End);

            // From here on, finally always leaves the stream as an AudioDataSource, whatever type
            // it had on entry.
            try
            {
                // Define size of internal buffer on base of audio format
                int hwAlign = GladiatorAudioFormat.BlockAlignment;
                // Ten seconds of Gladiator audio, 160000 bytes, used as the copy buffer for every
                // path.
                byte[] buf = new byte[GladiatorAudioFormat.NumSamplesPerSec * hwAlign * 10];

                // The source file is opened and closed within this call.
                using (WaveFile newWaveFile = new WaveFile(wavFileInfo.FullName))
                {
                    // The memory stream is created only for a nonzero amplitude, where all data
                    // must be held so the peak is known before anything is written.
                    using (MemoryStreamHandle convertedHWAudioData = new MemoryStreamHandle())
                    {
                        // With amplitude 0, data goes straight to the target stream and the memory
                        // handle stays empty.
                        if (maxSampleAmplitude != 0)
                        {
                            // Initialize 64K-size buffer
                            convertedHWAudioData.reset(new MemoryStream(65536));
                        }

                        // The formats are compared with != on WaveFormatEx. Files in either known
                        // format skip conversion.
                        if ((newWaveFile.AudioDataFormat != GladiatorAudioFormat) &&
                            (newWaveFile.AudioDataFormat != RomulusAudioFormat))
                        {
                            // Check that reading converter could be constructed
                            bool canConvFromHW = PCMAudioConverter.CanConvertFromTo(newWaveFile.AudioDataFormat, GladiatorAudioFormat);
                            // The Gladiator format is preferred; the Romulus format is used only
                            // when the Gladiator conversion is not possible.
                            bool canConvFromDefHW = PCMAudioConverter.CanConvertFromTo(newWaveFile.AudioDataFormat, RomulusAudioFormat);
                            // Neither target is reachable, so the file cannot be imported.
                            if (!canConvFromHW && !canConvFromDefHW)
                                throw new InvalidDataException();

                            // Audio format must be converted manually
                            WaveFormatEx correspondingAudioFormat = GladiatorAudioFormat;

                            // Selects the conversion target, preferring the Gladiator format.
                            if (canConvFromHW)
                                correspondingAudioFormat = GladiatorAudioFormat;
                            else if (canConvFromDefHW)
                                correspondingAudioFormat = RomulusAudioFormat;

							// Wrap into guarded wrapper
							using (PCMConverterHandle converter = new PCMConverterHandle(PCMAudioConverter.CreateReadingConverter(newWaveFile,
                                correspondingAudioFormat, 10000)))
                            {
                                // Copy audio data
                                if (maxSampleAmplitude == 0)
                                {
                                    // Copy audio data
                                    for (; ; )
                                    {
                                        // Read from the file
                                        int bytesRead = converter.GetConverter().Read(buf, 0, buf.Length);

                                        // Check for emd of data
                                        if (bytesRead <= 0)
                                            break;

                                        // Write to the new file
                                        stream.Write(buf, 0, bytesRead);

                                    } // for all data

                                } // maxSampleAmplitude is 0
                                else
                                {
                                    // Copy audio data
                                    for (; ; )
                                    {
                                        // Read from the file
                                        int bytesRead = converter.GetConverter().Read(buf, 0, buf.Length);

                                        // Check for emd of data
                                        if (bytesRead <= 0)
                                            break;

                                        // Write to the new file
                                        convertedHWAudioData.op_MemberSelection().Write(buf, 0, bytesRead);

                                    } // for all data

                                } // maxSampleAmplitude is 0

                                // Cleaning
                            } // using

                        } // Audio format must be converted manually
                        else
                        {
                            // Set audio format
                            stream.AssignNewAudioFormat(newWaveFile.AudioDataFormat);

                            // Copy audio data
                            if (maxSampleAmplitude == 0)
                            {
                                // Copy audio data
                                for (; ; )
                                {
                                    // Read from the file
                                    int bytesRead = newWaveFile.Read(buf, 0, buf.Length);

                                    // Check for emd of data
                                    if (bytesRead <= 0)
                                        break;

                                    // Write to the new file
                                    stream.Write(buf, 0, bytesRead);

                                } // for all data

                            } // maxSampleAmplitude is 0
                            else
                            {
                                // Copy audio data
                                for (; ; )
                                {
                                    // Read from the file
                                    int bytesRead = newWaveFile.Read(buf, 0, buf.Length);

                                    // Check for emd of data
                                    if (bytesRead <= 0)
                                        break;

                                    // Write to the new file
                                    convertedHWAudioData.op_MemberSelection().Write(buf, 0, bytesRead);

                                } // for all data

                            } // maxSampleAmplitude is 0

                        } // Audio encoding does not require additional conversion steps

                        // Only the amplitude path stages data in memory; it is scaled here if
                        // needed and then appended.
                        if (maxSampleAmplitude != 0)
                        {
                            // Make sure that available amount of PCM samples is not odd
                            int pcmSamplesCount = (int)convertedHWAudioData.op_MemberSelection().Length >> 1;

                            // Do nothing if there are no samples
                            if (pcmSamplesCount > 0)
                            {
                                // Normalize
                                int pcmDataLen = pcmSamplesCount << 1;

                                // The peak absolute value across all staged samples.
                                int maxSampleVal = 0;

                                // Retrieve maximum
                                byte[] voutBuffer = convertedHWAudioData.op_MemberSelection().GetBuffer();
                                // GetBuffer gives the backing array, which can be longer than the
                                // data, so the loop stops at pcmDataLen.
                                for (int s = 0; s < pcmDataLen - 1; s += 2)
                                {
                                    // Decodes a signed little-endian sample.
                                    short pcmSample = (short)(voutBuffer[s + 1] * 256 + voutBuffer[s]);
                                    // Tracks the largest absolute sample value.
                                    maxSampleVal = Math.Max(maxSampleVal, Math.Abs((int)pcmSample));

                                } // For all data

                                // Normalize if necessary
                                if (Math.Abs(maxSampleVal) >= maxSampleAmplitude)
                                {
                                    // Recalculate actual max amplitude
                                    maxSampleVal += 1;

                                    // Normalize
                                    double sampleDivisor = maxSampleVal;
                                    // Scaling keeps the sign and maps the peak just under the
                                    // amplitude. A peak of 999 gives divisor 1000, so with
                                    // amplitude 100 a sample of 999 becomes 99.
                                    double sampleMulttiplier = maxSampleAmplitude;
                                    // Rescales in place in the backing array.
                                    for (int s = 0; s < pcmDataLen - 1; s += 2)
                                    {
                                        // Decodes the sample again before scaling it.
                                        short pcmSample = (short)(voutBuffer[s + 1] * 256 + voutBuffer[s]);

                                        // Normalize
                                        pcmSample = (short)(pcmSample / sampleDivisor * sampleMulttiplier);

                                        // Debug!
                                        System.Diagnostics.Debug.Assert(Math.Abs((int)pcmSample) < maxSampleAmplitude);

                                        // Put back
                                        voutBuffer[s] = (byte)(pcmSample & 0xFF);
                                        // Writes the high byte back into the buffer.
                                        voutBuffer[s + 1] = (byte)(pcmSample >> 8);

                                    } // For all PCM samples

                                } // if (Math.Abs(maxSampleVal) >= maxSampleAmplitude) 

                                // Write
                                convertedHWAudioData.op_MemberSelection().Seek(0, SeekOrigin.Begin);
                                // Rewinds first, since writing left the position at the end. The
                                // staged data is appended in 160000-byte chunks.
                                for (; ; )
                                {
                                    // Read from the memory
                                    int bytesRead = convertedHWAudioData.op_MemberSelection().Read(buf, 0, buf.Length);

                                    // Check for emd of data
                                    if (bytesRead <= 0)
                                        break;

                                    // Write to the new file
                                    stream.Write(buf, 0, bytesRead);

                                } // for all data

                            } // pcmSamplesCount > 0

                        } // maxSampleAmplitude is not 0

                    } // using (MemoryStreamHandle convertedHWAudioData = new MemoryStreamHandle())

                    // Cleaning
                } // using (WaveFile newWaveFile = new WaveFile(wavFileInfo.FullName))

            } // try
            finally
            {
                // Restore stream type
                stream.ChangeStreamType(AudioStreamType.AudioDataSource);
            }
        }

        #endregion // Methods

    } // class
} // namespace
