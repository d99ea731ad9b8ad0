namespace Selmetra.Thermography.AudioLib
{
    public sealed partial class WaveFormatPCM
    {
        private WaveFormatPCM(AudioSamplingFrequency samplingFreq, short numChannels, short bitsPerSample)
        {
            _samplingFreq = samplingFreq;
            _numChannels = numChannels;
            _bitsPerSample = bitsPerSample;
        }
    }
}
