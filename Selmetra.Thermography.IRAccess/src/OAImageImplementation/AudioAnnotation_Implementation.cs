/*
 * Wraps a whole in-memory wave file as an AudioDataStream. New reads the sample rate, channel
 * count and bit depth through the parent image and maps the rate onto the audio library's
 * enumeration. It then writes the samples after the header into a new temporary wave file, which
 * becomes the stream that every read, write, seek and length call is passed to. ExportToWaveFile
 * instead writes the original bytes, header included, unchanged.
 */
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Selmetra.Thermography.AudioLib;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class AudioAnnotation_Implementation : AudioDataStream
    {
        private IRImage_Implementation _parent;
        private byte[] _waveFileData;

        private AudioAnnotation_Implementation()
            : base() {
        }

        /// <summary>
        /// Returns null when no wave bytes are given; otherwise the object is loaded before it is
        /// returned, so a returned object already has its stream set.
        /// </summary>
        public static AudioAnnotation_Implementation New(IRImage_Implementation parent, byte[] waveFileData) {
            AudioAnnotation_Implementation newObject = null;

            // Verify that there is wave data
            if (waveFileData != null)
            {
                newObject = new AudioAnnotation_Implementation();
                newObject.LoadFrom(parent, waveFileData);
            }
            return newObject;
        }

        private bool LoadFrom(IRImage_Implementation parent, byte[] waveFileData) {
            _parent = parent;
            _waveFileData = waveFileData;

            
            // Starting values before the parent fills them in by reference; a rate still at 0
            // matches none of the cases below.
            uint sampleFreq = 0;
            uint numChannels = 1;
            uint bitSamples = 8;
            _parent.getWaveFileProperties(_waveFileData, ref sampleFreq, ref numChannels, ref bitSamples);
            
            // Any rate not listed stays _Invalid and is still passed on to the PCM format
            // below.
            AudioSamplingFrequency audLibAudioSampleFreq = AudioSamplingFrequency._Invalid;
            if (sampleFreq == 11025)
            {
                audLibAudioSampleFreq = AudioSamplingFrequency._11_025KHz;
            }
            else if (sampleFreq == 16000)
            {
                audLibAudioSampleFreq = AudioSamplingFrequency._16KHz;
            }
            else if (sampleFreq == 22050)
            {
                audLibAudioSampleFreq = AudioSamplingFrequency._22_05KHz;
            }
            else if (sampleFreq == 44100)
            {
                audLibAudioSampleFreq = AudioSamplingFrequency._44_1KHz;
            }
            else if (sampleFreq == 48000)
            {
                audLibAudioSampleFreq = AudioSamplingFrequency._48KHz;
            }
            else if (sampleFreq == 8000)
            {
                audLibAudioSampleFreq = AudioSamplingFrequency._8KHz;
            }
            else if (sampleFreq == 96000)
            {
                audLibAudioSampleFreq = AudioSamplingFrequency._96KHz;
            }

            // The temporary file is placed in the local application data folder under a fresh GUID
            // name with no extension, so separate annotations get separate files.
            string tempWaveFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Guid.NewGuid().ToString());
            WaveFormatEx outputFormat = WaveFormatPCM.CreateStdPCMFormat(audLibAudioSampleFreq, (short)numChannels, (short)bitSamples);
            WaveFile tempWaveFile = WaveFile.CreateNewWaveFileForOutput(tempWaveFileName, outputFormat, System.IO.FileAccess.ReadWrite, true);

            // write into the temp file the wavedata (the samples after the wave file header).
            int headerSize = Marshal.SizeOf(typeof(IRImage_Implementation.WaveFileHeader));
            // Skips the size of the header struct, so the samples start at headerSize. For
            // example, were headerSize 44, a 1,044-byte array would give 1,000 bytes written from
            // offset 44.
            tempWaveFile.Write(_waveFileData, headerSize, _waveFileData.Length - headerSize);

            // go back to the beginning of the wave file data
            tempWaveFile.ChangeStreamType(AudioStreamType.AudioDataSource);

            // From here on, every stream member below delegates to this temporary file; the
            // original bytes are kept only for export.
            this._streamType = tempWaveFile.StreamType;
            this._audioFormat = tempWaveFile.AudioDataFormat;
            this._stream = tempWaveFile;

            return true;
        }

        #region public interface
        /// <summary>
        /// Always reports AudioDataSource, even after ChangeStreamType has switched the underlying
        /// file to another type.
        /// </summary>
        public override AudioStreamType StreamType
        {
            get { return AudioStreamType.AudioDataSource; }
        }

        /// <summary>
        /// Relies on _stream being the WaveFile set in LoadFrom. The new type is copied into
        /// _streamType, though the StreamType property still reports AudioDataSource.
        /// </summary>
        public override void ChangeStreamType(AudioStreamType newStreamType) {
            WaveFile waveFile   = _stream as WaveFile;
            waveFile.ChangeStreamType(newStreamType);
            this._streamType    = waveFile.StreamType;
        }

        /// <summary>
        /// Answered by the underlying temporary wave file.
        /// </summary>
        public override bool CanChangeStreamType {
            get {
                WaveFile waveFile = _stream as WaveFile;
                return waveFile.CanChangeStreamType;
            }
        }

        /// <summary>
        /// Position, Length, Write, SetLength, Seek, Read and Flush all act on the temporary file,
        /// not on the original byte array.
        /// </summary>
        public override long Position {
            get { return _stream.Position; }
            set { _stream.Position = value; }
        }
        public override long Length {
            get { return _stream.Length; }
        }
        public override void Write(byte[] buffer, int offset, int count) {
            _stream.Write(buffer, offset, count);
        }
        public override void SetLength(long value) {
            _stream.SetLength(value);
        }
        public override long Seek(long offset, System.IO.SeekOrigin origin) {
            return _stream.Seek(offset, origin);
        }
        public override int Read(byte[] buffer, int offset, int count) {
            return _stream.Read(buffer, offset, count);
        }

        public override void Flush() {
            _stream.Flush();
        }

        /// <summary>
        /// Writes the original bytes, header included, to the named file, replacing any existing
        /// file of that name. Any exception while opening or writing is swallowed without a report.
        /// </summary>
        public override void ExportToWaveFile(string waveFileName) {
            if (_waveFileData != null)
            {
                try
                {
                    FileStream destinationFile = new FileStream(waveFileName, FileMode.Create, FileAccess.Write);
                    destinationFile.Write(_waveFileData, 0, (int)_waveFileData.Length);
                    destinationFile.Flush();
                    destinationFile.Dispose();
                }
                catch (Exception)
                { } // unable to open the file
            }
        }

        public void deleteWaveFile() {
        }
        #endregion
    }
}
