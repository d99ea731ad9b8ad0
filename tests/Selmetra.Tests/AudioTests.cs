using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Selmetra.Thermography.AudioLib;
using Xunit;

namespace Selmetra.Tests
{
    public class AudioTests
    {
        public AudioTests()
        {
            // The camera streams keep their data in temporary files there; on Windows it always exists.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
        }

        static string TempWave()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
        }

        static string WriteWave(WaveFormatEx fmt, byte[] data)
        {
            string path = TempWave();
            using (WaveFile w = WaveFile.CreateNewWaveFileForOutput(path, fmt, FileAccess.ReadWrite, false))
                w.Write(data, 0, data.Length);
            return path;
        }

        [Fact]
        public void WaveFileWrittenIsReadBack()
        {
            WaveFormatEx fmt = WaveFormatPCM.CreateStdPCMFormat(AudioSamplingFrequency._22_05KHz, 2, 16);
            byte[] data = Enumerable.Range(0, 400).Select(i => (byte)i).ToArray();
            string path = WriteWave(fmt, data);
            try
            {
                Assert.Equal(44 + 400, new FileInfo(path).Length);
                using (WaveFile r = new WaveFile(path))
                {
                    Assert.True(r.AudioDataFormat == fmt);
                    Assert.Equal(400, r.Length);
                    byte[] back = new byte[400];
                    Assert.Equal(400, r.Read(back, 0, back.Length));
                    Assert.Equal(data, back);
                }
            }
            finally { File.Delete(path); }
        }

        [Theory]
        [InlineData(401)] // runs past the end of the file
        [InlineData(398)] // not a whole number of 4-byte frames
        public void WaveWithBadDataSizeIsRefused(int dataSize)
        {
            string path = WriteWave(WaveFormatPCM.CreateStdPCMFormat(AudioSamplingFrequency._22_05KHz, 2, 16), new byte[400]);
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open))
                {
                    fs.Seek(40, SeekOrigin.Begin);
                    fs.Write(BitConverter.GetBytes(dataSize), 0, 4);
                }
                Assert.Throws<InvalidDataException>(() => new WaveFile(path));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void WaveCutShorterKeepsItsPosition()
        {
            string path = TempWave();
            try
            {
                using (WaveFile w = WaveFile.CreateNewWaveFileForOutput(path, WaveFormatPCM.CreateStdPCMFormat(AudioSamplingFrequency._22_05KHz, 2, 16), FileAccess.ReadWrite, false))
                {
                    w.Write(new byte[400], 0, 400);
                    w.Seek(100, SeekOrigin.Begin);
                    w.SetLength(200);
                    Assert.Equal(100, w.Position);
                    w.Write(new byte[4], 0, 4);
                    Assert.Equal(104, w.Length);
                }
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void CameraSamplesBecomePcm()
        {
            short[] samples = { 0, 1000, -1000, short.MaxValue, short.MinValue, 5 };
            using (GladiatorAudioStream gas = new GladiatorAudioStream(samples, 0))
            {
                Assert.True(gas.AudioDataFormat == GladiatorAudioStream.GladiatorAudioFormat);
                byte[] pcm = new byte[gas.Length];
                Assert.Equal(12, gas.Read(pcm, 0, pcm.Length));
                Assert.Equal(samples.SelectMany(s => BitConverter.GetBytes(s)).ToArray(), pcm);
                Assert.Equal(samples, (short[])gas.GetHardwareCompatibleAudioData(0, typeof(short)));
            }
        }

        [Fact]
        public void CameraSamplesAroundAnAmplitudeBecomeSignedPcm()
        {
            short[] samples = { 50, 100, 150 };
            using (GladiatorAudioStream gas = new GladiatorAudioStream(samples, 100))
            {
                byte[] pcm = new byte[gas.Length];
                Assert.Equal(6, gas.Read(pcm, 0, pcm.Length));
                Assert.Equal(new short[] { -50, 0, 50 }.SelectMany(s => BitConverter.GetBytes(s)).ToArray(), pcm);
                Assert.Equal(samples, (short[])gas.GetHardwareCompatibleAudioData(100, typeof(short)));
            }
        }

        [Fact]
        public void WaveOfOtherFormatIsConvertedToCameraFormat()
        {
            // 4 s of 16 kHz 8-bit stereo (more than one conversion buffer) become 8 kHz 16-bit mono.
            const int frames = 64000;
            byte[] data = new byte[frames * 2];
            for (int i = 0; i < frames; i++)
                data[2 * i] = data[2 * i + 1] = (byte)(i * 7);
            string path = WriteWave(WaveFormatPCM.CreateStdPCMFormat(AudioSamplingFrequency._16KHz, 2, 8), data);
            try
            {
                using (GladiatorAudioStream gas = new GladiatorAudioStream(path))
                {
                    Assert.True(gas.AudioDataFormat == GladiatorAudioStream.GladiatorAudioFormat);
                    short[] samples = (short[])gas.GetHardwareCompatibleAudioData(0, typeof(short));
                    Assert.Equal(frames / 2, samples.Length);
                    for (int k = 0; k < samples.Length; k++)
                        Assert.Equal((short)(((byte)(2 * k * 7) - 128) * 256), samples[k]);
                }
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void WaveInSoundCameraFormatIsTakenAsItIs()
        {
            byte[] data = Enumerable.Range(1, 1600).Select(i => (byte)i).ToArray();
            string path = WriteWave(GladiatorAudioStream.RomulusAudioFormat, data);
            try
            {
                using (GladiatorAudioStream gas = new GladiatorAudioStream(path))
                {
                    Assert.True(gas.AudioDataFormat == GladiatorAudioStream.RomulusAudioFormat);
                    Assert.Equal(data, (byte[])gas.GetHardwareCompatibleAudioData(0, typeof(byte)));
                }
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void DeviceOffersEveryPcmFormatItAccepts()
        {
            using (PCMAudioPlayer player = new PCMAudioPlayer(0))
                Assert.All(WaveFormatPCM.GeneratePossibleFormats(), f => Assert.True(AudioPlayer.SupportsAudioFormat(player, f)));
        }

        [Fact]
        public void PlaybackReportsCompletion()
        {
            using (PCMAudioPlayer player = new PCMAudioPlayer(0))
            using (GladiatorAudioStream gas = new GladiatorAudioStream(new short[2400], 0)) // 300 ms
            {
                AsyncCompletedEventArgs done = null;
                int progress = -1;
                player.AudioPlaybackCompleted += (s, e) => done = e;
                player.ProgressChanged += (s, e) => progress = e.ProgressPercentage;
                Stopwatch sw = Stopwatch.StartNew();
                player.Play(gas, 1);
                Assert.InRange(sw.ElapsedMilliseconds, 280, 5000);
                Assert.NotNull(done);
                Assert.False(done.Cancelled);
                Assert.Null(done.Error);
                Assert.Equal(100, progress);
                Assert.False(player.IsPlaying);
            }
        }

        [Fact]
        public void PlaybackPausedResumedAndStoppedEarly()
        {
            using (PCMAudioPlayer player = new PCMAudioPlayer(0))
            using (GladiatorAudioStream gas = new GladiatorAudioStream(new short[24000], 0)) // 3 s
            {
                AsyncCompletedEventArgs done = null;
                player.AudioPlaybackCompleted += (s, e) => done = e;
                Stopwatch sw = Stopwatch.StartNew();
                AudioPlaybackControl control = player.PlayAsync(gas, 2);
                Assert.True(control.IsFunctional);
                Assert.True(control.Pause());
                Assert.True(player.IsPaused);
                Assert.True(control.Resume());
                Assert.False(player.IsPaused);
                Assert.True(control.Stop());
                Assert.InRange(sw.ElapsedMilliseconds, 0, 2000);
                Assert.NotNull(done);
                Assert.True(done.Cancelled);
                Assert.Null(done.Error);
                Assert.False(player.IsPlaying);
            }
        }

        [Fact]
        public void PlaybackHandlerMayAskThePlayerWhilePlayWaits()
        {
            PCMAudioPlayer player = new PCMAudioPlayer(0);
            GladiatorAudioStream gas = new GladiatorAudioStream(new short[2400], 0); // 300 ms
            bool asked = false;
            player.AudioPlaybackCompleted += (s, e) => asked = !player.IsPaused;
            Thread play = new Thread(() => player.Play(gas, 1)) { IsBackground = true };
            play.Start();
            Assert.True(play.Join(5000)); // left undisposed if it hangs
            Assert.True(asked);
            player.Dispose();
            gas.Dispose();
        }
    }
}
