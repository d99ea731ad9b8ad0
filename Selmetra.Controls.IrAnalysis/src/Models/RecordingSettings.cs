/*
 * Holds the options for recording a stream: target folder, file name prefix, whether to record
 * without end, and an auto-stop length in milliseconds. The length is also exposed as a DateTime
 * offset from a fixed base so a time picker can edit it. That path snaps and clamps the value to
 * 1000..60000 ms, while the constructor and the AutoStopLength setter store what they are given.
 */
using Selmetra.Controls.IrAnalysis.Mvvm;
using System;

namespace Selmetra.Controls.IrAnalysis.Models
{
    public class RecordingSettings : PropertyChangedBase
    {
        private const string DEFAULT_FILE_PREFIX = "SmartViewOnlineMovie";
        /// <summary>
        /// Only the offset from this base matters; the DT properties are durations carried as
        /// DateTime values.
        /// </summary>
        private static readonly DateTime DEFAULT_DATE_TIME = new DateTime(2000, 1, 1, 1, 0, 0, 000);

        /// <summary>
        /// Limits in milliseconds: 60 seconds and 1 second.
        /// </summary>
        private const int MAX_VIDEO_LENGTH = 60000;
        private const int MIN_VIDEO_LENGTH = 1000;

        private string _saveLocation;
        private string _filePrefix;
        private int _autoStopLength;
        public bool RecordContinuously { get; set; }


        public int MaxVideoLength
        {
            get { return MAX_VIDEO_LENGTH; }
        }

        /// <summary>
        /// 60000 ms formats as "01:00.00".
        /// </summary>
        public string MaxVideoLengthString
        {
            get
            {
                var timeSpan = TimeSpan.FromMilliseconds(MAX_VIDEO_LENGTH);
                return timeSpan.ToString(@"mm\:ss\.ff");
            }
        }

        public DateTime MaxVideoLengthDT
        {
            get { return DEFAULT_DATE_TIME.AddMilliseconds(MAX_VIDEO_LENGTH); }
        }

        public DateTime MinVideoLengthDT
        {
            get { return DEFAULT_DATE_TIME.AddMilliseconds(MIN_VIDEO_LENGTH); }
        }

        public DateTime DefaultDateTimeDT
        {
            get { return DEFAULT_DATE_TIME; }
        }

        /// <summary>
        /// No snapping or clamping here, and only "AutoStopLength" is raised, not
        /// "AutoStopLengthDT".
        /// </summary>
        public int AutoStopLength
        {
            get { return _autoStopLength; }
            set
            {
                _autoStopLength = value;
                RaisePropertyChanged("AutoStopLength");
            }
        }

        public DateTime AutoStopLengthDT
        {
            get { return DEFAULT_DATE_TIME.AddMilliseconds(_autoStopLength); }
            set
            {
                // Snaps picker values ending in 1 or 9 back to a multiple of ten, e.g. 1999
                // becomes 1990 and 2001 becomes 2010; other values pass through unchanged.
                var milisecondsTotal = (int) (value - DEFAULT_DATE_TIME).TotalMilliseconds;
                var mod10 = (milisecondsTotal)%10;

                if (mod10 == 1)
                    _autoStopLength = milisecondsTotal + 9;
                else if (mod10 == 9)
                    _autoStopLength = milisecondsTotal - 9;
                else
                    _autoStopLength = milisecondsTotal;

                // Clamping runs after snapping, e.g. 999 snaps to 990 and is then raised to 1000,
                // and 70000 becomes 60000.
                if (_autoStopLength > MAX_VIDEO_LENGTH)
                {
                    _autoStopLength = MAX_VIDEO_LENGTH;
                }
                if (_autoStopLength < MIN_VIDEO_LENGTH)
                {
                    _autoStopLength = MIN_VIDEO_LENGTH;
                }
                // Only this name is raised, so listeners bound to AutoStopLength are not told of
                // the change.
                RaisePropertyChanged("AutoStopLengthDT");
            }
        }

        public string SaveLocation
        {
            get { return _saveLocation; }
            set
            {
                _saveLocation = value;
                RaisePropertyChanged("SaveLocation");
            }
        }

        public string FilePrefix
        {
            get { return _filePrefix; }
            set
            {
                // Null or empty falls back to the default prefix; the constructor writes the field
                // directly, so a null passed there is kept.
                if (string.IsNullOrEmpty(value))
                {
                    value = DEFAULT_FILE_PREFIX;
                }

                if (_filePrefix != value)
                {
                    _filePrefix = value;
                    RaisePropertyChanged("FilePrefix");
                }
            }
        }

        public RecordingSettings(string saveLocation, string filePrefix, int autoStopLength, bool recordContinuously)
        {
            _saveLocation = saveLocation;
            _filePrefix = filePrefix;
            _autoStopLength = autoStopLength;
            RecordContinuously = recordContinuously;
        }

        /// <summary>
        /// Writes go through the target's setters, so the target raises change events and
        /// FilePrefix substitutes the default if empty.
        /// </summary>
        public void Copy(RecordingSettings copyTo)
        {
            var source = this;
            copyTo.AutoStopLength = source.AutoStopLength;
            copyTo.RecordContinuously = source.RecordContinuously;
            copyTo.SaveLocation = source.SaveLocation;
            copyTo.FilePrefix = source.FilePrefix;
        }

        /// <summary>
        /// Member-wise copy of the fields; unlike Copy, it raises no change events.
        /// </summary>
        public RecordingSettings ShallowCopy()
        {
            return (RecordingSettings)MemberwiseClone();
        }
    }
}
