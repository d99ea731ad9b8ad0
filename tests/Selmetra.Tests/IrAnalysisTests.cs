using System;
using Selmetra.Controls.IrAnalysis.Models;
using Xunit;

namespace Selmetra.Tests
{
    /// <summary>
    /// Rules of 020's recording and sequence settings (the values the analysis window's dialogs edit);
    /// they need no WPF.
    /// </summary>
    public class IrAnalysisTests
    {
        [Theory]
        [InlineData(2001, 2010)]   // a trailing 1 is rounded up to the next 10 ms
        [InlineData(1999, 1990)]   // a trailing 9 is rounded down
        [InlineData(5005, 5005)]
        [InlineData(70000, 60000)] // longer than the longest video
        [InlineData(500, 1000)]    // shorter than the shortest video
        public void RecordingTimeLimitIsSnappedAndClamped(int pickedMs, int storedMs)
        {
            var settings = new RecordingSettings("dir", "prefix", 30000, false);
            settings.AutoStopLengthDT = settings.DefaultDateTimeDT.AddMilliseconds(pickedMs);
            Assert.Equal(storedMs, settings.AutoStopLength);
        }

        [Fact]
        public void SavedRecordingSettingsTakeTheDefaultPrefixForAnEmptyOne()
        {
            var edited = new RecordingSettings("dir", "", 5000, true);
            var original = new RecordingSettings("old", "old", 1000, false);
            edited.Copy(original);
            Assert.Equal("SmartViewOnlineMovie", original.FilePrefix);
            Assert.Equal("dir", original.SaveLocation);
            Assert.Equal(5000, original.AutoStopLength);
            Assert.True(original.RecordContinuously);
        }

        [Fact]
        public void SequenceLengthAndIntervalKeepEachOtherInRange()
        {
            var settings = new SequenceSettings("dir", "p", 60000, 5000);
            settings.AutoStopLengthDT = settings.DefaultDateTimeDT.AddMilliseconds(3001);
            Assert.Equal(5000, settings.AutoStopLength);   // never shorter than the interval

            settings.IntervalDT = settings.DefaultDateTimeDT.AddMilliseconds(9000);
            Assert.Equal(5000, settings.Interval);         // never longer than the sequence
            settings.IntervalDT = settings.DefaultDateTimeDT.AddMilliseconds(200);
            Assert.Equal(1000, settings.Interval);         // at least one second

            settings.AutoStopLengthDT = settings.DefaultDateTimeDT.AddDays(2);
            Assert.Equal(settings.MaxLength, settings.AutoStopLength);
        }

        [Fact]
        public void AnUnsetSequenceLengthReadsAsTheOneMinuteDefault()
        {
            var settings = new SequenceSettings("dir", null, 0, 1000);
            Assert.Equal(60000, settings.AutoStopLength);
            settings.FilePrefix = null;
            Assert.Equal("Captured_Sequence", settings.FilePrefix);
        }
    }
}
