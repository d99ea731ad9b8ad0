/*
 * Keeps the raw audio samples of an IS2 segment and turns them into a playable wave file.
 * LoadFromTopLevelData copies the bytes it is given into the segment's own IS2 data block, and
 * IsInitialized reports whether that block holds any bytes. On its first call, GetAudioFile builds
 * a 32-byte audio header chosen by the detected camera family and keeps it for later calls. It
 * reads the format code and sample rate from that header and maps the format through the five
 * GetAudioFormat lookups. It then writes a 44-byte RIFF header and the samples to a temporary file
 * and hands out that file's handle. SerializeToFile writes the cached block straight to an output
 * stream, and Dispose releases the base segment before the wave handle and the header.
 */
using System;
using System.Runtime.CompilerServices;
using Selmetra.Thermography;
using Selmetra.Thermography.LibSupport1;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using ClrMarshal;

namespace Selmetra.Thermography.IS2 {
    // TMSC1 segment 0x53:
    partial class AudioDataSegment : DataSegment {
        /// <summary>
        /// Both handles start empty; the header block is filled only by the first GetAudioFile
        /// call.
        /// </summary>
        public AudioDataSegment(DemandLoad_Interface loader) : base(loader)
        {
            m_audioDataHeader = new MemoryBlockHandle();
            m_waveFile = new AudioFileHandle();
        }

        #region Constants
        /// <summary>
        /// "RIFF", little endian
        /// </summary>
        protected const uint RIFF_SIGNATURE = 0x46464952;
        /// <summary>
        /// "WAVE", little endian
        /// </summary>
        protected const uint WAVE_SIGNATURE = 0x45564157;
        /// <summary>
        /// "fmt ", little endian
        /// </summary>
        protected const uint FMT_SIGNATURE = 0x20746D66;
        /// <summary>
        /// "data", little endian
        /// </summary>
        protected const uint DATA_SIGNATURE = 0x61746164;
        /// <summary>
        /// Used as the bits-per-sample value for the formats that report 16 bits; the fmt chunk
        /// body length 16 is written as a literal in GetAudioFile.
        /// </summary>
        protected const int WAVE_FORMAT_PCM_SIZE = 16;
        #endregion Constants
        #region Members
        /// <summary>
        /// Set by LoadFromTopLevelData: true when the samples came from a load with reload false,
        /// false when they were supplied through LoadAudioStream.
        /// </summary>
        protected bool m_initializedFromPersistedData;
        protected uint loadedHeaderVersion;
        /// <summary>
        /// Holds eight 32-bit fields built by one of the Init...AudioDataHeader methods;
        /// GetAudioFile reads field 5 as the sample rate and field 6 as the format code.
        /// </summary>
        protected readonly MemoryBlockHandle m_audioDataHeader;
        /// <summary>
        /// Disposed with the segment; SerializeToFile accepts a segment without samples as long as
        /// this handle is set.
        /// </summary>
        protected readonly AudioFileHandle m_waveFile;
        #endregion Members
        protected static int GetMinSegmentSize() {
            int minSegmentSize = 0;
                minSegmentSize = 4; // segment data size
            return minSegmentSize;
        }
        /// <summary>
        /// Made of 12 bytes of RIFF/WAVE chunk header, 24 bytes of fmt chunk (an 8-byte chunk
        /// header plus a 16-byte body) and 8 bytes of data chunk header.
        /// </summary>
        protected static int GetRIFFHeaderSize() {
            return 44;
        }
        /// <summary>
        /// Returns the number of bytes written, or -1 with err set: 87 for a null stream or a
        /// negative offset, 5023 when there are neither samples nor a wave handle, otherwise the
        /// non-zero status returned by BufferedIO.Write.
        /// </summary>
        public override unsafe int SerializeToFile(BufferedIO outStream, int outStreamOffset, ref int err) {
            #region Validate params
            if (outStream != null && outStreamOffset >= 0)
            {
                if (!IsInitialized()
                    && m_waveFile.GetHandle() == null)
                {
                    err = 5023;
                    return -1;
                }
            }
            else
            {
                // invalid parameters
                err = 87; // ERROR_INVALID_PARAMETER
                return -1;
            }
            #endregion

            var tiDevFamily = m_loader.GetDetectedTIDeviceFamily();
            // The bytes written come from the cached block, whole, as allocated; no RIFF header is
            // added on this path.
            var p_serialData = (byte*)m_cachedData.op_MemberSelection().GetMemoryPtrDirect();
            int numSerialDatabytes = (int)m_cachedData.op_MemberSelection().GetNumAllocatedBytes();

            // Write's status doubles as err, so a successful write leaves err at 0.
            int tmp = outStream.Write(p_serialData, numSerialDatabytes, outStreamOffset, true);
            err = tmp;
            if (tmp == 0) {
                return numSerialDatabytes;
            }
            else {
                return -1;
            }
        }

        public override bool SupportsDirectToFileSerialization() {
            return true;
        }

        public override SegmentType GetSegmentType() {
            return SegmentType.ST_AUDIO_DATA;
        }

        public override IIRRelatedData GetDataInterface() {
            return this;
        }

        // The segment holds the samples, in the camera family's audio format (its audio header,
        // Init...AudioDataHeader): from the file as read, from the program (reload) as given.
        public override unsafe int LoadFromTopLevelData(MemoryBlockHandle data, bool reload, ref int err) {
            // A data handle without a block is rejected with 87 before anything is allocated.
            if (data.GetBlock() == null) {
                err = 87;
                return -1;
            }
            int size = (int)data.op_MemberSelection().GetNumAllocatedBytes();
            // If allocation fails, err becomes 8 and the segment's state is left as it was.
            void* samples = AllocateIS2DataBlock((uint)size);
            if (samples == null) {
                err = 8;
                return -1;
            }
            // The bytes are copied rather than taken over, so the caller keeps ownership of the
            // data block.
            Buffer.MemoryCopy(data.op_MemberSelection().GetMemoryPtrDirect(), samples, size, size);
            // A file load passes reload false and sets the flag; LoadAudioStream passes true and
            // clears it.
            m_initializedFromPersistedData = !reload;
            err = 0;
            return size;
        }

        /// <summary>
        /// True once the IS2 data block reports a positive size, which a successful
        /// LoadFromTopLevelData provides.
        /// </summary>
        public override bool IsInitialized() {
            return GetIS2DataSizeBytes() > 0;
        }

        // The wave file of the samples: the RIFF header of the family's audio format, then the
        // samples, in a temporary file that goes when the handle handed out is closed. err 13 for
        // a format with no wave description, else the I/O error and an empty handle.
        public unsafe void GetAudioFile(ref AudioFileHandle audioFile, ref int err) {
            // A null argument is replaced by a fresh handle, so the caller always gets an object
            // back, even on error.
            if (audioFile == null)
                audioFile = new AudioFileHandle();
            // The header is built once; later calls reuse it even if the detected family has
            // changed since.
            if (m_audioDataHeader.GetBlock() == null) {
                m_audioDataHeader.reset(MemoryBlock.New(32));
                void* header = m_audioDataHeader.op_MemberSelection().GetMemoryPtrDirect();
                // Romulus and Nemesis get their own headers; every other family, including an
                // unrecognised one, gets the Gladiator header.
                switch (m_loader.GetDetectedTIDeviceFamily()) {
                    case TI_FAMILY.ROMULUS_TI_FAMILY: InitRomulusAudioDataHeader(header); break;
                    case TI_FAMILY.NEMESIS_TI_FAMILY: InitNemesisAudioDataHeader(header); break;
                    default: InitGladiatorAudioDataHeader(header); break;
                }
            }
            int* fields = (int*)m_audioDataHeader.op_MemberSelection().GetMemoryPtrDirect();
            // Field 6 is the format code written by the header initializer: 1 for Gladiator and
            // Nemesis, 4 for Romulus.
            AUDIO_DATA_FORMAT format = (AUDIO_DATA_FORMAT)fields[6];
            short tag = 0, channels = 0, blockAlignment = 0, bitsPerSample = 0;
            int avgBytesPerSec = 0;
            // A lookup that does not know the format leaves its output at -1 and returns false;
            // the short-circuit stops at the first failure, and err becomes 13 with no file
            // created.
            if (!GetAudioFormatTag(format, ref tag) || !GetAudioFormatChannelCount(format, ref channels) || !GetAudioFormatAvgBytesPerSeconds(format, ref avgBytesPerSec)
                || !GetAudioFormatBlockAlignment(format, ref blockAlignment) || !GetAudioFormatBitsPerSample(format, ref bitsPerSample)) {
                err = 13;
                return;
            }
            // The samples are copied into a managed array so BinaryWriter can write them in one
            // call; with zero bytes, an empty data chunk is still written.
            int size = (int)GetIS2DataSizeBytes();
            byte[] samples = new byte[size];
            if (size > 0)
                System.Runtime.InteropServices.Marshal.Copy((IntPtr)GetIS2DataPtr(), samples, 0, size);
            try {
                string path = System.IO.Path.GetTempFileName();
                // FileShare.Delete is what lets File.Delete below remove the path while this
                // stream is still open.
                var file = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite | System.IO.FileShare.Delete);
                var writer = new System.IO.BinaryWriter(file);
                // The RIFF chunk size counts everything after its own 8 bytes: with 1000 sample
                // bytes it is 44 - 8 + 1000 = 1036. BinaryWriter writes little-endian, which
                // matches the byte order of the signature constants.
                writer.Write(RIFF_SIGNATURE); writer.Write(GetRIFFHeaderSize() - 8 + size); writer.Write(WAVE_SIGNATURE);
                // The fmt chunk starts with its body length 16, then the format tag and channel
                // count as 16-bit values.
                writer.Write(FMT_SIGNATURE); writer.Write(16); writer.Write(tag); writer.Write(channels);
                // The sample rate is taken as stored in header field 5: 8000 for Gladiator and
                // Nemesis, 16000 for Romulus.
                writer.Write(fields[5]); writer.Write(avgBytesPerSec); writer.Write(blockAlignment); writer.Write(bitsPerSample);
                writer.Write(DATA_SIGNATURE); writer.Write(size); writer.Write(samples);
                writer.Flush();
                // Rewinds the stream to the start of the RIFF header before its handle is handed
                // over.
                file.Position = 0;
                // The handle outlives the stream: whoever takes it closes it.
                GC.SuppressFinalize(file);
                audioFile.reset(file.SafeFileHandle);
                System.IO.File.Delete(path);
                err = 0;
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException) {
                // An I/O or access failure while creating or writing the file gives err 29 and
                // leaves audioFile unchanged; other exception types propagate to the caller.
                err = 29;
            }
        }

        public bool LoadAudioStream(MemoryBlockHandle data, ref int err) {
            // This is the reload path: the samples are copied in and the persisted-data flag is
            // cleared. It returns true unless LoadFromTopLevelData returned -1.
            bool retCode = (-1 != LoadFromTopLevelData(data, true, ref err)) ? true : false;
            return retCode;
        }

        /// <summary>
        /// Each lookup presets its output to -1, so an unlisted format yields -1 and false; all
        /// four listed formats map to tag 1.
        /// </summary>
        protected static bool GetAudioFormatTag(AUDIO_DATA_FORMAT audioFormat, ref short tag) {
            tag = -1;
            switch (audioFormat) {
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_ADPCM:
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_U_ALAW:
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_LINEAR_8:
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_LINEAR_16:
                    tag = 1; // PCM, see Microsoft multimedia registration WAVE format tag
                    return true;
                default:
                    return false;
            }
        }
        protected static bool GetAudioFormatChannelCount(AUDIO_DATA_FORMAT audioFormat, ref short channelCount) {
            channelCount = -1;
            switch (audioFormat) {
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_ADPCM:
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_U_ALAW:
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_LINEAR_8:
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_LINEAR_16:
                    channelCount = 1;
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// U_ALAW gives 8000, ADPCM and LINEAR_16 give 16000, and LINEAR_8 gives 32000.
        /// </summary>
        protected static bool GetAudioFormatAvgBytesPerSeconds(AUDIO_DATA_FORMAT audioFormat, ref int avgBytesPerSec) {
            avgBytesPerSec = -1;
            switch (audioFormat) {
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_ADPCM:
                    avgBytesPerSec = 16000;
                    return true;
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_U_ALAW:
                    avgBytesPerSec = 8000;
                    return true;
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_LINEAR_8:
                    avgBytesPerSec = 32000;
                    return true;
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_LINEAR_16:
                    avgBytesPerSec = 16000;
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Traced for LINEAR_16, the lookups yield tag 1, one channel, 16000 bytes per second,
        /// alignment 1 and 8 bits per sample.
        /// </summary>
        protected static bool GetAudioFormatBlockAlignment(AUDIO_DATA_FORMAT audioFormat, ref short blockAlignment) {
            blockAlignment = -1;
            switch (audioFormat) {
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_ADPCM:
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_LINEAR_8:
                    blockAlignment = 2;
                    return true;
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_U_ALAW:
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_LINEAR_16:
                    blockAlignment = 1;
                    return true;
                default:
                    return false;
            }
        }
        protected static bool GetAudioFormatBitsPerSample(AUDIO_DATA_FORMAT audioFormat, ref short bitsPerSample) {
            bitsPerSample = -1;
            switch (audioFormat) {
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_ADPCM:
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_LINEAR_8:
                    bitsPerSample = WAVE_FORMAT_PCM_SIZE;
                    return true;
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_U_ALAW:
                case AUDIO_DATA_FORMAT.AUDIO_FORMAT_LINEAR_16:
                    bitsPerSample = 8;
                    return true;
                default:
                    return false;
            }
        }

        protected bool IsInitializedFromPersistedData() {
            return m_initializedFromPersistedData;
        }

        /// <summary>
        /// All three initializers share one field layout: field 3 is 0 for a little-endian
        /// serializer and 1 otherwise, field 5 is the sample rate, field 6 is the format code, and
        /// field 7 is 0. Gladiator leaves fields 0 to 2 and field 4 at zero, with no version tag.
        /// </summary>
        protected unsafe void InitGladiatorAudioDataHeader(void* audioHeaderGeneric) {
            var littleEndianSer = m_loader.GetDataSerializer();
            var p_audioContent = (int*)audioHeaderGeneric;
            p_audioContent[0] = 0;
            p_audioContent[1] = 0;
            p_audioContent[2] = 0;
            p_audioContent[7] = 0;
            p_audioContent[6] = 1; // see AUDIO_DATA_FORMAT
            p_audioContent[5] = 8000; // sample rate
            p_audioContent[3] = littleEndianSer.IsLittleEndianSerializer() ? 0 : 1;
            p_audioContent[4] = 0;
        }
        /// <summary>
        /// Writes the four ASCII version bytes into field 0 through a byte view, then fills the
        /// remaining fields through an int view: version 1, header size 32 and 60 in field 4.
        /// </summary>
        protected unsafe void InitNemesisAudioDataHeader(void* audioHeaderGeneric) {
            var littleEndianSer = m_loader.GetDataSerializer();
            var p_magic = (byte*)audioHeaderGeneric;
            p_magic[0] = (byte)'v';
            p_magic[1] = (byte)'0';
            p_magic[2] = (byte)'0';
            p_magic[3] = (byte)'1'; // is 'v001'
            var p_audioContent = (int*)audioHeaderGeneric;
            p_audioContent[1] = 1;
            p_audioContent[2] = 32; // header size
            p_audioContent[7] = 0;
            p_audioContent[6] = 1; // see AUDIO_DATA_FORMAT
            p_audioContent[5] = 8000; // sample rate
            p_audioContent[3] = littleEndianSer.IsLittleEndianSerializer() ? 0 : 1;
            p_audioContent[4] = 60;
        }
        /// <summary>
        /// Uses the same layout as Nemesis, but with version 2, format code 4 and a 16000 Hz sample
        /// rate.
        /// </summary>
        protected unsafe void InitRomulusAudioDataHeader(void* audioHeaderGeneric) {
            var littleEndianSer = m_loader.GetDataSerializer();
            var p_magic = (byte*)audioHeaderGeneric;
            p_magic[0] = (byte)'v';
            p_magic[1] = (byte)'0';
            p_magic[2] = (byte)'0';
            p_magic[3] = (byte)'2'; // is 'v002'
            var p_audioContent = (int*)audioHeaderGeneric;
            p_audioContent[1] = 2;
            p_audioContent[2] = 32; // header size
            p_audioContent[7] = 0;
            p_audioContent[6] = 4; // see AUDIO_DATA_FORMAT
            p_audioContent[5] = 16000; // sample rate
            p_audioContent[3] = littleEndianSer.IsLittleEndianSerializer() ? 0 : 1;
            p_audioContent[4] = 60;
        }
        #region Destroy
        /// <summary>
        /// The nested finally blocks make sure the wave handle and then the header are disposed
        /// even if an earlier step throws; the non-disposing path only runs the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                // dispose of the managed and unmanaged resources
                try {
                    base.Dispose(true);
                }
                finally {
                    try {
                        ((IDisposable)m_waveFile).Dispose();
                    }
                    finally {
                        ((IDisposable)m_audioDataHeader).Dispose();
                    }
                }
            }
            else {
                base.Dispose(false);
            }
        }
        #endregion Destroy
    }
}
