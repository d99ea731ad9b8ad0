namespace Selmetra.Thermography.AudioLib
{
    /// <summary>
    /// Control handed out by AudioPlayer.PlayAsync for the playback it started.
    /// </summary>
    public abstract class AudioPlaybackControl
    {
        public abstract bool IsFunctional { get; }
        public abstract int EstimatedAudioLengthMs { get; }
        public abstract int ApproximateAudioPositionMs { get; }
        public abstract int ApproximateAudioPositionBytes { get; }
        public abstract bool Pause();
        public abstract bool Resume();
        public abstract bool Stop();
        public abstract int AdjustAudioPositionMs(int numMs, bool positionIsAbsolute);
        public abstract int AdjustAudioPositionBytes(int numBytes, bool positionIsAbsolute);
    }
}
