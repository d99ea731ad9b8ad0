using System;

namespace Selmetra.Thermography.AudioLib
{
    /// <summary>
    /// An audio data format, the managed side of the WAVEFORMATEX block that RIFF files persist
    /// and the wave-out and ACM functions take. Two formats are equal when all their fields are.
    /// </summary>
    public abstract class WaveFormatEx
    {
        public abstract AudioFormatTag FormatTag { get; }
        public abstract short NumChannels { get; }
        public abstract int NumSamplesPerSec { get; }
        public abstract int AvgBytesPerSec { get; }
        public abstract short BlockAlignment { get; }
        public abstract short BitsPerSample { get; }
        public abstract short ExtraDataSize { get; }
        public abstract int PersistSize { get; }
        public abstract byte[] PersistBytes { get; }
        public abstract bool CanEstimate { get; }
        public abstract int EstimatePlaybackTimeMs(int streamLen);
        public abstract long EstimateAudioLengthBytes(int durationMs);
        public abstract AudioAPI.WAVEFORMATEX op_Implicit();

        public virtual bool IsValid
        {
            get
            {
                return FormatTag != AudioFormatTag.INVALID && NumChannels > 0 && NumSamplesPerSec > 0
                    && BlockAlignment > 0 && AvgBytesPerSec > 0;
            }
        }

        /// <summary>
        /// Parses a persisted format block; returns null for a format tag no class here reads.
        /// </summary>
        public static WaveFormatEx CreateFrom(byte[] block, int offset, int len)
        {
            if (!CheckIfCanProceed(block, offset, len, 2))
                return null;

            switch ((AudioFormatTag)BitConverter.ToUInt16(block, Math.Max(offset, 0)))
            {
                case AudioFormatTag.PCM:
                    return WaveFormatPCM.CreateFrom(block, offset, len);
                default:
                    return null;
            }
        }

        protected static bool CheckIfCanProceed(byte[] block, int offset, int len, int minLen)
        {
            return block != null && len >= minLen && Math.Max(offset, 0) + minLen <= block.Length;
        }

        public static implicit operator AudioAPI.WAVEFORMATEX(WaveFormatEx fmt)
        {
            return fmt.op_Implicit();
        }

        public static bool operator ==(WaveFormatEx a, WaveFormatEx b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.FormatTag == b.FormatTag && a.NumChannels == b.NumChannels
                && a.NumSamplesPerSec == b.NumSamplesPerSec && a.AvgBytesPerSec == b.AvgBytesPerSec
                && a.BlockAlignment == b.BlockAlignment && a.BitsPerSample == b.BitsPerSample
                && a.ExtraDataSize == b.ExtraDataSize;
        }

        public static bool operator !=(WaveFormatEx a, WaveFormatEx b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as WaveFormatEx);
        }

        public override int GetHashCode()
        {
            return ((int)FormatTag << 24) ^ (NumChannels << 20) ^ (BitsPerSample << 12) ^ NumSamplesPerSec;
        }
    }
}
