using System;
using System.Linq;
using System.Text;
using System.IO;

using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary>
    /// Audio Data Segment implementation for Nemesis family of IR cameras
    /// </summary>
    public class AudioDataSegment_Nemesis : DataSegment
    {
        /// <summary>
        /// Value written into versionStr whenever the header is brought to the version 1 layout,
        /// both in Load and when taking a wave file.
        /// </summary>
        private const uint V001 = 0x31303076;

        private AUDIO_DATA_HEADER_V1 _audioDataHeader;
        private byte[] _audioPayload;

        /// <summary>
        /// Constructor
        /// </summary>
        public AudioDataSegment_Nemesis()
            : base(SegmentTypes.ST_AUDIODATA)
		{
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~AudioDataSegment_Nemesis()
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
            // Cached before the header is checked, so Initialized reports true even when this
            // method goes on to return -1.
            _cachedData = segmentData;
			// get size of the audio header
			int size = 0;

			// deserialize the audio header
            Object objAudioHdr = RawDeserialize(segmentData, 0, typeof(AUDIO_DATA_HEADER_V1));
			// A null header leaves nothing to read, so the segment is rejected.
			if(objAudioHdr != null)
			{
                size = Marshal.SizeOf(typeof(AUDIO_DATA_HEADER_V1));
                _audioDataHeader = (AUDIO_DATA_HEADER_V1)objAudioHdr;
				// Only versions 1 and 2 are accepted; anything else returns -1 with the raw bytes
				// still cached.
				if (_audioDataHeader.version < 1 || _audioDataHeader.version > 2)
				{
					// not a version we understand yet
					return -1;
				}

				// bring the header to the version 1 layout
				if (_audioDataHeader.version != 1 || _audioDataHeader.versionStr != V001)
				{
					// A version 2 header, or a version 1 header with an unexpected versionStr, is
					// overwritten with fixed version 1 values, so Save writes a version 1 header.
					_audioDataHeader.version = 1;
					_audioDataHeader.versionStr = V001;
					// Fixed at 32 whatever the real header size is.
					_audioDataHeader.structSize = (uint)16 * 2;
					// Counts the whole segment, header bytes included, as 16-bit samples: a
					// 1000-byte segment gives 500.
					_audioDataHeader.numAudioSamples = (uint)segmentData.Length/2;
					_audioDataHeader.audioCapabilityData.dataIsInBigEndianFormat = 0;
					_audioDataHeader.audioCapabilityData.maxInCameraAudioDurationSecs = 0;
					_audioDataHeader.audioCapabilityData.inCameraAudioFrequencyHz = 8000;
					// Format 1 maps to 16-bit mono PCM at 8000 Hz in getAudioCapabilities,
					// matching the 8000 Hz set above.
					_audioDataHeader.audioCapabilityData.audioDataFormat = 1;
				}
			}
			else
			{
				// Nothing is cached beyond _cachedData; _audioPayload keeps whatever it held
				// before.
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
				// Everything after the header is taken as payload, so a segment shorter than the
				// header makes the array size negative; that exception is swallowed and
				// _audioPayload is left unchanged.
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
            // With no payload nothing is written, not even the header, and 0 bytes are reported.
            if (_audioPayload != null)
            {
                (writerParam as EndianBinaryWriter).BigEndian = true;
                BinaryWriter writer = (BinaryWriter)writerParam;
                long start = writer.BaseStream.Position;

                // The header is written from the held struct, so any normalisation done in Load or
                // from a wave file is what lands in the output.
                byte[] headerBytes = RawSerialize(_audioDataHeader);
                writer.Write(headerBytes);
                writer.Write(_audioPayload);

                // Bytes written by this call alone: header size plus payload length.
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
                // The legacy integer format code is cast directly, so the legacy codes and the
                // AUDIO_DATA_FORMAT values have to line up.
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
                // Throws when no payload has been loaded or set, since the length of a null array
                // is read.
                return getWaveFileData(_audioDataHeader, _audioPayload);
            }
            set
            {
                // Null clears the payload, which makes Save write nothing.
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
        private byte[] getWaveFileData(AUDIO_DATA_HEADER_V1 audioDataHeader, byte[] audioPayload)
        {
            // The wave header is rebuilt from the stored format code, not from any header that
            // came in, so only formats 1 to 4 give a playable sample rate.
            byte[] fileHeaderBytes = RawSerialize(populateWaveFileHeader(audioDataHeader, (uint)audioPayload.Length));
            byte[] returnValue = new byte[fileHeaderBytes.Length + audioPayload.Length];
            Buffer.BlockCopy(fileHeaderBytes, 0, returnValue, 0, fileHeaderBytes.Length);
            // The payload follows the 44-byte wave header directly.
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
                // Only the payload is cleared; the header keeps its last values.
                _audioPayload = null;
                return;
            }

			int size = 0;
			// The fixed 44-byte canonical layout is assumed, so files with extra chunks before
			// "data" are not parsed correctly.
			object objFileHdr = RawDeserialize(waveFileData, 0, typeof(WaveFileHeader));
			if (objFileHdr != null)
			{
                size = Marshal.SizeOf(typeof(WaveFileHeader));
				WaveFileHeader fileHdr = (WaveFileHeader)objFileHdr;

                // Any combination other than the four mono PCM ones gives format 0.
                _audioDataHeader.audioCapabilityData.audioDataFormat = getAudioDataFormat(fileHdr.AudioFormat, fileHdr.NumChannels, fileHdr.BitsPerSample, fileHdr.SampleRate);
                _audioDataHeader.audioCapabilityData.dataIsInBigEndianFormat = 0;
                _audioDataHeader.audioCapabilityData.inCameraAudioFrequencyHz = fileHdr.SampleRate;
                // Fixed at 60 seconds whatever the file's length.
                _audioDataHeader.audioCapabilityData.maxInCameraAudioDurationSecs = 60;
                // Stores the data byte count, not a sample count: 16000 bytes of 16-bit audio is
                // stored as 16000.
                _audioDataHeader.numAudioSamples = fileHdr.Subchunk2Size;
                _audioDataHeader.structSize = fileHdr.Subchunk2Size + (uint)Marshal.SizeOf(typeof(AUDIO_DATA_HEADER_V1));
                _audioDataHeader.version = 1;
                _audioDataHeader.versionStr = V001;
			}

            // If the header could not be read, size stays 0 and the whole input, header included,
            // becomes the payload. Input shorter than 44 bytes gives a negative length here.
            _audioPayload = new byte[waveFileData.Length - size];
            Buffer.BlockCopy(waveFileData, size, _audioPayload, 0, waveFileData.Length - size);
        }

        /// <summary>
        /// Canonical 44-byte RIFF/WAVE header; Pack = 1 keeps it free of padding, so Marshal.SizeOf
        /// is 44.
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

        private WaveFileHeader populateWaveFileHeader(AUDIO_DATA_HEADER_V1 _audioDataHeader, uint audioPayloadSize)
        {
            WaveFileHeader returnData = new WaveFileHeader();
            returnData.ChunkID = Encoding.ASCII.GetBytes("RIFF");
            // Bytes in the RIFF chunk after its 8-byte lead: 36 header bytes plus the data, so
            // 16000 bytes of audio give 16036.
            returnData.Chunksize = 36 + audioPayloadSize;
            returnData.Format = Encoding.ASCII.GetBytes("WAVE");
            returnData.SubchunkID = Encoding.ASCII.GetBytes("fmt ");
            returnData.Subchunk1Size = 16;
            getAudioCapabilities(_audioDataHeader.audioCapabilityData.audioDataFormat, ref returnData.AudioFormat, ref returnData.NumChannels, ref returnData.BitsPerSample, ref returnData.SampleRate);
            // Format 1 gives 8000 * 1 * 16 / 8 = 16000 bytes per second.
            returnData.ByteRate = returnData.SampleRate * returnData.NumChannels * returnData.BitsPerSample / 8;
            returnData.BlockAllign = (ushort)((returnData.NumChannels * returnData.BitsPerSample) / 8);
            returnData.Subchunk2ID = Encoding.ASCII.GetBytes("data");
            returnData.Subchunk2Size = audioPayloadSize;
            return returnData;
        }

        /// <summary>
        /// Any code outside 0 to 4 leaves the ref values as they came in; from
        /// populateWaveFileHeader those are zeros.
        /// </summary>
        private void getAudioCapabilities(int audioDataFormat, ref ushort audioFormat, ref ushort numChannels, ref ushort bitsPerSample, ref uint sampleRate)
        {
            switch (audioDataFormat)
            {
                case 0:
                    audioFormat = 1;
                    numChannels = 1;
                    // Format 0 has no rate or depth, so ByteRate and BlockAllign both come out as
                    // 0.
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
        /// Inverse of getAudioCapabilities for codes 1 to 4; anything else, stereo included, gives
        /// 0.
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
