using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;

using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary>
    /// Audio Data Segment implementation for Romulus family of IR cameras
    /// </summary>
    public class AudioDataSegment_Romulus : DataSegment
    {
        /// <summary>
        /// Romulus keeps the version 2 header layout; unlike Nemesis it is never converted to
        /// version 1.
        /// </summary>
        private AUDIO_DATA_HEADER_V2 _audioDataHeader;
        private byte[] _audioPayload;

        /// <summary>
        /// Constructor
        /// </summary>
        public AudioDataSegment_Romulus()
            : base(SegmentTypes.ST_AUDIODATA)
		{
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~AudioDataSegment_Romulus()
		{
        }

        /// <summary>
        /// True if the data segment has been initialized; otherwise, false.
        /// </summary>
        public override bool Initialized
        {
            get { return (_cachedData != null); }
        }

        /// <summary>
        /// Deserializes raw data into an audio data segment object.  
        /// </summary>
        /// <param name="segmentData"></param>
        /// <param name="cameraFamily"></param>
        /// <param name="littleEndianOverride"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public override int Load(byte[] segmentData, TI_FAMILY cameraFamily, bool littleEndianOverride, ref ErrorCodes err)
        {
            // Cached before validation, so Initialized is true even when Load returns -1.
            _cachedData = segmentData;
			// get size of the audio header
			int size = 0;

			// deserialize the audio header
            Object objAudioHdr = RawDeserialize(segmentData, 0, typeof(AUDIO_DATA_HEADER_V2));
			if(objAudioHdr != null)
			{
                size = Marshal.SizeOf(typeof(AUDIO_DATA_HEADER_V2));
                _audioDataHeader = (AUDIO_DATA_HEADER_V2)objAudioHdr;
				// Only version 2 is accepted and no fields are rewritten, so Save writes the
				// header back as it was read.
				if (_audioDataHeader.version != 2)
				{
					// not a version we understand yet
					return -1;
				}
			}
			else
			{
				// _audioPayload keeps any earlier value when the header cannot be read.
				return -1;
			}

			// Audio segment payload part of the audioDataSegment is usually .wav extension formatted audio file. 
 			EndianBinaryReader reader = new EndianBinaryReader(segmentData);

			// because data is broken into different parts - seek to the spot in the memory array
			// to get to the data components
            reader.BaseStream.Seek(size, SeekOrigin.Begin);

			// now get the audio data raw byte-stream
			// setup the common memory for the raw audio data as bytes
			try
			{
				// A segment shorter than the header gives a negative array size; that exception is
				// swallowed and the old payload stays.
				Stream outStream = reader.BaseStream;
				// alloc for the sample size
				_audioPayload = new byte[segmentData.Length - size];
				// Read the samples array
				outStream.Read(_audioPayload, 0, _audioPayload.Length);
			}
            catch (System.Exception)
			{
			}

			// return the total size of the buffer
			// this should equal segmentData.Length
			return segmentData.Length;
        }

        /// <summary>
        /// serializes an audio data segment object to a byte array.
        /// </summary>
        /// <param name="writerParam"></param>
        /// <returns></returns>
        public override int Save(BinaryWriter writerParam, ref ErrorCodes err)
        {
            // With no payload the segment writes nothing and reports 0 bytes.
            if (_audioPayload != null)
            {
                (writerParam as EndianBinaryWriter).BigEndian = true;
                BinaryWriter writer = (BinaryWriter)writerParam;
                long start = writer.BaseStream.Position;

                byte[] headerBytes = RawSerialize(_audioDataHeader);
                writer.Write(headerBytes);
                writer.Write(_audioPayload);

                return (int)(writer.BaseStream.Position - start);
            }
            return 0;
        }

		/// <summary>
        ///  On subscription, get the equivalent nextgen representation of this data segment, based on legacy format.
        /// </summary>
        public virtual Object NextGenRepresentation {
            get {
                AUDIO_DATA _audioData = new AUDIO_DATA();
                AUDIO_CAPABILITY_DATA_VGPB _audioCapabilityData = new AUDIO_CAPABILITY_DATA_VGPB();
                // Direct cast; the legacy codes must match the AUDIO_DATA_FORMAT values.
                _audioCapabilityData.audioDataFormat = (ProtocolBuffers.AUDIO_DATA_FORMAT)_audioDataHeader.audioCapabilityData.audioDataFormat;
                _audioCapabilityData.maxInCameraAudioDurationSecs = (int)_audioDataHeader.audioCapabilityData.maxInCameraAudioDurationSecs;
                _audioData.audioDescriptor = _audioCapabilityData;
                return _audioData;
            }
        }

        /// <summary>
        /// Get method to return the audio package as wave file data.
        /// Set method to take the audio package from wave file data.
        /// </summary>
        public byte[] AudioWaveFileData
        {
            get
            {
                // Throws when no payload is set, because the null payload's length is read.
                return getWaveFileData(_audioDataHeader, _audioPayload);
            }
            set
            {
                setWaveFileData(value);
            }
        }

        /// <summary>
        /// To implement the audio raw data to wave file capability.
        /// Method to...
        /// 1. build the wav file header, then 
        /// 2. assemble it with the audio data segment to return a wav file data package.
        /// </summary>
        /// <param name="audioDataHeader">Audio data header describing the audio format.</param>
        /// <param name="audioPayload">Sound data acquired from Audio Data and collected into audio payload</param>
        /// <returns></returns>
        private byte[] getWaveFileData(AUDIO_DATA_HEADER_V2 audioDataHeader, byte[] audioPayload)
        {
            // The sample rate and bit depth come from the stored format code; codes outside 1 to 4
            // give a zero-rate header.
            byte[] fileHeaderBytes = RawSerialize(populateWaveFileHeader(audioDataHeader, (uint)audioPayload.Length));
            byte[] returnValue = new byte[fileHeaderBytes.Length + audioPayload.Length];
            Buffer.BlockCopy(fileHeaderBytes, 0, returnValue, 0, fileHeaderBytes.Length);
            Buffer.BlockCopy(audioPayload, 0, returnValue, fileHeaderBytes.Length, audioPayload.Length);
            return returnValue;
        }

        /// <summary>
        /// To implement the audio raw data from the wave file capability.
        /// Method to...
        /// 1. extract the wav file header, and then
        /// 2. assemble the audio data payload and assign to the audio data segment.
        /// </summary>
        /// <param name="waveFileData">Wav file read in byte-by-byte.</param>
        /// <returns></returns>
        private void setWaveFileData(byte[] waveFileData)
        {
            if (waveFileData == null)
            {
                _audioPayload = null;
                return;
            }

			int size = 0;
			// The 44-byte canonical layout is assumed; extra chunks before "data" are not handled.
			object objFileHdr = RawDeserialize(waveFileData, 0, typeof(WaveFileHeader));
			if (objFileHdr != null)
			{
                size = Marshal.SizeOf(typeof(WaveFileHeader));
				WaveFileHeader fileHdr = (WaveFileHeader)objFileHdr;

                _audioDataHeader.audioCapabilityData.audioDataFormat = getAudioDataFormat(fileHdr.AudioFormat, fileHdr.NumChannels, fileHdr.BitsPerSample, fileHdr.SampleRate);
                _audioDataHeader.audioCapabilityData.dataIsInBigEndianFormat = 0;
                _audioDataHeader.audioCapabilityData.inCameraAudioFrequencyHz = fileHdr.SampleRate;
                // Duration limit fixed at 60 seconds.
                _audioDataHeader.audioCapabilityData.maxInCameraAudioDurationSecs = 60;
                // Byte count of the data chunk, stored as the sample count.
                _audioDataHeader.numAudioSamples = fileHdr.Subchunk2Size;
                _audioDataHeader.structSize = fileHdr.Subchunk2Size + (uint)Marshal.SizeOf(typeof(AUDIO_DATA_HEADER_V2));
                _audioDataHeader.version = 2;
                // Version string value for version 2 headers written by this class.
                _audioDataHeader.versionStr = 842018934;
			}

            // When the header is not read, the whole input is kept as payload.
            _audioPayload = new byte[waveFileData.Length - size];
            Buffer.BlockCopy(waveFileData, size, _audioPayload, 0, waveFileData.Length - size);
        }

        /// <summary>
        /// Pack = 1 gives the 44-byte canonical header without padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
        public struct WaveFileHeader
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ChunkID;
            public uint Chunksize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Format;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] SubchunkID;
            public uint Subchunk1Size;
            public ushort AudioFormat;
            public ushort NumChannels;
            public uint SampleRate;
            public uint ByteRate;
            public ushort BlockAllign;
            public ushort BitsPerSample;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Subchunk2ID;
            public uint Subchunk2Size;
        }

        private WaveFileHeader populateWaveFileHeader(AUDIO_DATA_HEADER_V2 _audioDataHeader, uint audioPayloadSize)
        {
            WaveFileHeader returnData = new WaveFileHeader();
            returnData.ChunkID = Encoding.ASCII.GetBytes("RIFF");
            // 36 fixed header bytes after the RIFF lead plus the data length.
            returnData.Chunksize = 36 + audioPayloadSize;
            returnData.Format = Encoding.ASCII.GetBytes("WAVE");
            returnData.SubchunkID = Encoding.ASCII.GetBytes("fmt ");
            returnData.Subchunk1Size = 16;
            getAudioCapabilities(_audioDataHeader.audioCapabilityData.audioDataFormat, ref returnData.AudioFormat, ref returnData.NumChannels, ref returnData.BitsPerSample, ref returnData.SampleRate);
            // Format 3 gives 16000 * 1 * 16 / 8 = 32000 bytes per second.
            returnData.ByteRate = returnData.SampleRate * returnData.NumChannels * returnData.BitsPerSample / 8;
            returnData.BlockAllign = (ushort)((returnData.NumChannels * returnData.BitsPerSample) / 8);
            returnData.Subchunk2ID = Encoding.ASCII.GetBytes("data");
            returnData.Subchunk2Size = audioPayloadSize;
            return returnData;
        }

        /// <summary>
        /// Codes outside 0 to 4 leave the ref values unchanged.
        /// </summary>
        private void getAudioCapabilities(int audioDataFormat, ref ushort audioFormat, ref ushort numChannels, ref ushort bitsPerSample, ref uint sampleRate)
        {
            switch (audioDataFormat)
            {
                case 0:
                    audioFormat = 1;
                    numChannels = 1;
                    bitsPerSample = 0;
                    sampleRate = 0;
                    break;
                case 1:
                    audioFormat = 1;
                    numChannels = 1;
                    bitsPerSample = 16;
                    sampleRate = 8000;
                    break;
                case 2:
                    audioFormat = 1;
                    numChannels = 1;
                    bitsPerSample = 8;
                    sampleRate = 8000;
                    break;
                case 3:
                    audioFormat = 1;
                    numChannels = 1;
                    bitsPerSample = 16;
                    sampleRate = 16000;
                    break;
                case 4:
                    audioFormat = 1;
                    numChannels = 1;
                    bitsPerSample = 8;
                    sampleRate = 16000;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only mono PCM at 8 or 16 bits and 8000 or 16000 Hz maps to a non-zero code.
        /// </summary>
        private int getAudioDataFormat(ushort audioFormat, ushort numChannels, ushort bitsPerSample, uint sampleRate)
        {
            int returnValue = 0;
            if ((audioFormat == 1) && (numChannels == 1) && (bitsPerSample == 16) && (sampleRate == 8000))
                returnValue = 1;
            else if ((audioFormat == 1) && (numChannels == 1) && (bitsPerSample == 8) && (sampleRate == 8000))
                returnValue = 2;
            else if ((audioFormat == 1) && (numChannels == 1) && (bitsPerSample == 16) && (sampleRate == 16000))
                returnValue = 3;
            else if ((audioFormat == 1) && (numChannels == 1) && (bitsPerSample == 8) && (sampleRate == 16000))
                returnValue = 4;
            return returnValue;
        }
	}
}
