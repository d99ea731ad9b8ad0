/*
 * Describes uncompressed PCM audio by sampling frequency, channel count and sample width, and
 * derives block size and byte rate from them. The same values feed a 16-byte serialized form and
 * the WAVEFORMATEX struct handed to the ACM. CreateFrom parses that 16-byte form back, returning
 * null rather than throwing for anything outside 8 or 16 bits, one or two channels and the listed
 * rates. The factory methods check channels and bits, and GeneratePossibleFormats lists every
 * combination for each frequency.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Selmetra.Thermography.AudioLib
{
    public sealed partial class WaveFormatPCM : WaveFormatEx
    {
        private AudioSamplingFrequency _samplingFreq;
        private short _numChannels;
        private short _bitsPerSample;

        #region WaveFormatEx interface
        public override AudioFormatTag FormatTag
        {
            get { return AudioFormatTag.PCM; }
        }

        public override short NumChannels
        {
            get { return _numChannels; }
        }

        public override int NumSamplesPerSec
        {
            // The enum's numeric value serves as the rate in hertz.
            get { return (int)_samplingFreq; }
        }

        public override int AvgBytesPerSec
        {
            // 44100 Hz with 4-byte blocks gives 176400 bytes per second.
            get { return NumSamplesPerSec * BlockAlignment; }
        }

        public override short BlockAlignment
        {
            // Bytes per sample frame across all channels: 16-bit stereo gives 2 * 2 = 4, and 8-bit
            // mono gives 1.
            get { return (short)(_bitsPerSample / 8 * _numChannels); }
        }

        public override short BitsPerSample
        {
            get { return _bitsPerSample; }
        }

        public override short ExtraDataSize
        {
            get { return 0; }
        }

        public override int PersistSize
        {
            // Matches the fields PersistBytes writes: four 16-bit and two 32-bit values, 4 * 2 + 2
            // * 4 = 16.
            get { return 16; }
        }
        
        public override byte[] PersistBytes
        {
            get
            {
                // Fields are laid out back to back in WAVEFORMATEX order without cbSize, each in
                // the machine's byte order as BitConverter produces it.
                byte[] retVal = new byte[this.PersistSize];
                int u16Size = Marshal.SizeOf(typeof(UInt16));
                int u32Size = Marshal.SizeOf(typeof(UInt32));
                int offset = 0;

                // wFormatTag
                Array.Copy(BitConverter.GetBytes((UInt16)this.FormatTag), 0, retVal, offset, u16Size);
                offset += u16Size;

                // nChannels
                Array.Copy(BitConverter.GetBytes((UInt16)this.NumChannels), 0, retVal, offset, u16Size);
                offset += u16Size;

                // nSamplesPerSec
                Array.Copy(BitConverter.GetBytes((UInt32)this.NumSamplesPerSec), 0, retVal, offset, u32Size);
                offset += u32Size;

                // nAvgBytesPerSec
                Array.Copy(BitConverter.GetBytes((UInt32)this.AvgBytesPerSec), 0, retVal, offset, u32Size);
                offset += u32Size;

                // nBlockAlign
                Array.Copy(BitConverter.GetBytes((UInt16)this.BlockAlignment), 0, retVal, offset, u16Size);
                offset += u16Size;

                // wBitsPerSample
                Array.Copy(BitConverter.GetBytes((UInt16)this.BitsPerSample), 0, retVal, offset, u16Size);
                offset += u16Size;

                Debug.Assert(retVal.Length == this.PersistSize);

                return retVal;
            }
        }

        public override bool CanEstimate
        {
            get { return true; }
        }
        #endregion

        #region Interface
        public sealed override int EstimatePlaybackTimeMs(int streamLen)
        {
            if (streamLen < 0) throw new ArgumentException();

            // Bytes become frames, then milliseconds at the rate truncated to whole kHz: 176400
            // bytes at 44100 Hz with 4-byte blocks gives 44100 / 44 = 1002 ms.
            return (int)(streamLen / this.BlockAlignment / (this.NumSamplesPerSec / 1000));
        }

        public sealed override long EstimateAudioLengthBytes(int durationMs)
        {
            AudioAPI.CheckAudioDuration(durationMs, true);

            if (durationMs == 0) return 0;

            // Frames per millisecond use the truncated kHz rate, so 1000 ms at 44100 Hz with
            // 4-byte blocks gives 44 * 1000 * 4 = 176000 bytes, not 176400.
            int nSamples = this.NumSamplesPerSec / 1000 * durationMs;

            return this.BlockAlignment * nSamples;
        }

        public sealed override AudioAPI.WAVEFORMATEX op_Implicit()
        {
            AudioAPI.WAVEFORMATEX retVal = new AudioAPI.WAVEFORMATEX();

            retVal.wFormatTag = (short)this.FormatTag;
            retVal.nChannels = _numChannels;
            retVal.nSamplesPerSec = this.NumSamplesPerSec;
            retVal.nAvgBytesPerSec = this.AvgBytesPerSec;
            retVal.nBlockAlign = this.BlockAlignment;
            retVal.wBitsPerSample = _bitsPerSample;
            // No extra format bytes follow, in line with ExtraDataSize of 0.
            retVal.cbSize = 0;
            
            return retVal;
        }

        public static bool IsValidBitsPerSample(int numBits)
        {
            switch (numBits)
            {
                case 8:
                case 16:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsValidChannelCount(int chCount)
        {
            switch (chCount)
            {
                case 1:
                case 2:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only the channel count and sample width are checked; the frequency is taken as given.
        /// </summary>
        public static WaveFormatPCM CreateStdPCMFormat(AudioSamplingFrequency samplingFreq, short numChannels, short bitsPerSample)
        {
            if ((numChannels != 1) && (numChannels != 2)) throw new ArgumentException("numChannels");
            if ((bitsPerSample != 16) && (bitsPerSample != 8)) throw new ArgumentException("bitsPerSample");

            return new WaveFormatPCM(samplingFreq, numChannels, bitsPerSample);
        }

        public static WaveFormatPCM CreateFrom(byte[] block, int offset, int len)
        {
            if (!CheckIfCanProceed(block, offset, len, 16))
            {
                return null;
            }

            byte[] pData = block;
            // A negative offset is read as 0.
            int i = (offset > 0) ? offset : 0;

            UInt16 wFormatTag = BitConverter.ToUInt16(pData, i); // must be WAVE_FORMAT_PCM (1)
            if (wFormatTag != 1)
            {
                return null;
            }

            int BITS_IN_BYTES = 8;
            int sizeOfUInt16 = Marshal.SizeOf(typeof(UInt16));
            int sizeOfUInt32 = Marshal.SizeOf(typeof(UInt32));
            // Each step advances past the field just read, following the layout PersistBytes
            // writes.
            i += sizeOfUInt16;
                
            UInt16 nChannels = BitConverter.ToUInt16(pData, i);
            if ((nChannels != 1) && (nChannels != 2))
            {
                return null;
            }

            i += sizeOfUInt16;
            UInt32 nSamplesPerSec = BitConverter.ToUInt32(pData, i);
            AudioSamplingFrequency samplingFreq;

            // Only these rates map to an AudioSamplingFrequency value; any other rate yields null.
            switch (nSamplesPerSec)
            {
                case 8000:
                    samplingFreq = AudioSamplingFrequency._8KHz;
                    break;
                case 11025:
                    samplingFreq = AudioSamplingFrequency._11_025KHz;
                    break;
                case 16000:
                    samplingFreq = AudioSamplingFrequency._16KHz;
                    break;
                case 22050:
                    samplingFreq = AudioSamplingFrequency._22_05KHz;
                    break;
                case 44100:
                    samplingFreq = AudioSamplingFrequency._44_1KHz;
                    break;
                case 48000:
                    samplingFreq = AudioSamplingFrequency._48KHz;
                    break;
                case 96000:
                    samplingFreq = AudioSamplingFrequency._96KHz;
                    break;
                default:
                    return null;
            }

            i += sizeOfUInt32;
            UInt32 nAvgBytesPerSec = BitConverter.ToUInt32(pData, i);

            i += sizeOfUInt32;
            UInt16 nBlockAlign = BitConverter.ToUInt16(pData, i);

            // Read two bytes past nBlockAlign without moving i, since it is the last field.
            UInt16 wBitsPerSample = BitConverter.ToUInt16(pData, i + sizeOfUInt16);
            if ((wBitsPerSample != 16) && (wBitsPerSample != 8))
            {
                return null;
            }

            // A zero nBlockAlign or nAvgBytesPerSec is accepted as unspecified; otherwise each
            // must match the value derived from the others, so stereo 16-bit needs a block of 4
            // and, at 44100 Hz, a byte rate of 176400.
            if ((nBlockAlign != 0) && ((wBitsPerSample / BITS_IN_BYTES) * nChannels != nBlockAlign))
            {
                return null;
            }

            if (nAvgBytesPerSec != 0 && nBlockAlign != 0 && (nBlockAlign * nSamplesPerSec != nAvgBytesPerSec))
            {
                return null;
            }

            // nBlockAlign and nAvgBytesPerSec are not stored; the new object recomputes them from
            // rate, channels and bits.
            return new WaveFormatPCM(samplingFreq, (short)nChannels, (short)wBitsPerSample);
        }

        public static WaveFormatPCM[] GeneratePossibleFormats()
        {
            Array samplingFreqs = Enum.GetValues(typeof(AudioSamplingFrequency));
            // Four formats per enum value, less the four slots of the _Invalid value skipped in
            // the loop.
            WaveFormatPCM[] retVal = new WaveFormatPCM[samplingFreqs.Length * 4 - 4];
            int ix = 0;

            for (int i = 0; i < samplingFreqs.Length; ++i)
            {
                AudioSamplingFrequency freq = (AudioSamplingFrequency)Enum.ToObject(typeof(AudioSamplingFrequency), samplingFreqs.GetValue(i));

                if (freq == AudioSamplingFrequency._Invalid) continue;

                retVal[ix++] = WaveFormatPCM.CreateStdPCMFormat(freq, 1, 8);
                retVal[ix++] = WaveFormatPCM.CreateStdPCMFormat(freq, 2, 8);
                retVal[ix++] = WaveFormatPCM.CreateStdPCMFormat(freq, 1, 16);
                retVal[ix++] = WaveFormatPCM.CreateStdPCMFormat(freq, 2, 16);
            }

            return retVal;
        }
        #endregion
    }
}
