/*
 * Bindable settings for a timed capture sequence: an auto-stop length and a capture interval in
 * milliseconds, a save location and a file prefix, each raising PropertyChanged through the base
 * class. The *DT properties show each duration as a DateTime offset from a fixed base date, so
 * time-of-day controls can edit them. The DT setters snap the value and clamp it against the other
 * duration and the fixed limits. The plain int setters and the constructor store values unchecked.
 * Copy pushes values into another instance through its setters, while ShallowCopy clones the
 * fields directly.
 */
using Selmetra.Controls.IrAnalysis.Mvvm;
using System;

namespace Selmetra.Controls.IrAnalysis.Models
{
    public class SequenceSettings : PropertyChangedBase
    {
        private const int MAX_LENGTH = 86399999;//24hours - 1ms
        private const int MIN_INTERVAL = 1000;
        private const int DEFAULT_STOP = 60000;

        public int MaxLength => MAX_LENGTH;


        public string MaxLengthString
        {
            get
            {
                TimeSpan ts = TimeSpan.FromMilliseconds(MAX_LENGTH);
                // With MAX_LENGTH this yields 23:59:59.99, since ff shows only the hundredths of
                // the final 999 ms.
                return ts.ToString(@"hh\:mm\:ss\.ff");
            }
        }

        public DateTime MaxLengthDT => DEFAULT_DATE_TIME.AddMilliseconds(MAX_LENGTH);
        public DateTime MinLengthDT => DEFAULT_DATE_TIME.AddMilliseconds(MIN_INTERVAL);
        public DateTime DefaultDateTimeDT => DEFAULT_DATE_TIME;
        public DateTime DefaultStopTimeDT => DEFAULT_DATE_TIME.AddMilliseconds(DEFAULT_STOP);
        /// <summary>
        /// Every *DT property offsets from this date, so a duration under a day appears as a time
        /// between 00:00:00 and 23:59:59.999 on it.
        /// </summary>
        private readonly static DateTime DEFAULT_DATE_TIME = new DateTime(2000, 1, 1, 0, 0, 0, 0);

        private int _autoStopLength = DEFAULT_STOP;
        public int AutoStopLength
        {
            // A stored 0 reads back as DEFAULT_STOP (60000 ms, one minute), while AutoStopLengthDT
            // reads the raw field instead.
            get { return _autoStopLength == 0 ? DEFAULT_STOP : _autoStopLength; }
            set
            {
                // No range checks happen here, unlike in AutoStopLengthDT; the value goes straight
                // into the field.
                _autoStopLength = value;
                RaisePropertyChanged(nameof(AutoStopLength));
            }
        }
        private int _interval = MIN_INTERVAL;
        public int Interval
        {
            get { return _interval; }
            set
            {
                _interval = value;
                RaisePropertyChanged(nameof(Interval));
            }
        }

        public DateTime AutoStopLengthDT
        {
            get { return DEFAULT_DATE_TIME.AddMilliseconds(_autoStopLength); }
            set
            {
                // Milliseconds since the base date; the cast drops any fractional millisecond.
                int allMilis = (int)(value - DEFAULT_DATE_TIME).TotalMilliseconds;
                // Only a last digit of 1 or 9 is adjusted: 12341 ms becomes 12350, 12349 becomes
                // 12340, and 12345 stays as it is.
                int lastDigit = allMilis % 10;

                //because of time control - roundup to 10ms
                if (lastDigit == 1)
                {
                    _autoStopLength = allMilis + 9;
                }
                else if (lastDigit == 9)
                {
                    _autoStopLength = allMilis - 9;
                }
                else
                {
                    _autoStopLength = allMilis;
                }


                // Clamped into the range from _interval to MAX_LENGTH; the lower bound is checked
                // last, so it wins if the two conflict.
                if (_autoStopLength > MAX_LENGTH)
                {
                    _autoStopLength = MAX_LENGTH;
                }

                if (_autoStopLength < _interval)
                {
                    _autoStopLength = _interval;
                }

                // Only the DT name is raised here, so bindings to AutoStopLength get no notice
                // from this setter.
                RaisePropertyChanged(nameof(AutoStopLengthDT));
            }
        }
        public DateTime IntervalDT
        {
            get { return DEFAULT_DATE_TIME.AddMilliseconds(_interval); }
            set
            {
                int allMilis = (int)(value - DEFAULT_DATE_TIME).TotalMilliseconds;
                int lastDigit = allMilis % 10;

                //because of time control - roundup to 10ms
                if (lastDigit == 1)
                {
                    _interval = allMilis + 9;
                }
                else if (lastDigit == 9)
                {
                    _interval = allMilis - 9;
                }
                else
                {
                    _interval = allMilis;
                }

                // Kept at or below the auto-stop length, then raised to at least MIN_INTERVAL; the
                // minimum is checked last and wins, e.g. a 500 ms stop length still gives a 1000
                // ms interval.
                if (_interval > _autoStopLength)
                {
                    _interval = _autoStopLength;
                }

                if (_interval < MIN_INTERVAL)
                {
                    _interval = MIN_INTERVAL;
                }

                RaisePropertyChanged(nameof(IntervalDT));
            }
        }
        private string _saveLocation;

        /// <summary>
        /// Gets or sets the location of the save.
        /// </summary>
        /// <value>The location of the save.</value>
        public string SaveLocation
        {
            get { return _saveLocation; }
            set
            {
                _saveLocation = value;
                RaisePropertyChanged(nameof(SaveLocation));
            }
        }

        private const string DEFAULT_FILE_PREFIX = "Captured_Sequence";
        private string _filePrefix;

        /// <summary>
        /// Gets or sets the file prefix.
        /// </summary>
        /// <value>The file prefix.</value>
        public string FilePrefix
        {
            get { return _filePrefix; }
            set
            {
                // A null or empty prefix falls back to "Captured_Sequence", and a notification is
                // raised only when the stored value actually changes.
                if (string.IsNullOrEmpty(value))
                {
                    value = DEFAULT_FILE_PREFIX;
                }

                if (_filePrefix != value)
                {

                    _filePrefix = value;
                    RaisePropertyChanged(nameof(FilePrefix));
                }
            }
        }

        /// <summary>
        /// Writes the fields directly, skipping the prefix default, the DT clamping and change
        /// notifications, so a null prefix or out-of-range lengths are kept as given.
        /// </summary>
        public SequenceSettings(string saveLocation, string filePrefix, int autoStopLength, int interval)
        {
            _saveLocation = saveLocation;
            _filePrefix = filePrefix;
            _autoStopLength = autoStopLength;
            _interval = interval;
        }

        /// <summary>
        /// Goes through the target's public setters, so the target raises its own change events, an
        /// empty prefix becomes the default, and a stored 0 stop length arrives as 60000.
        /// </summary>
        public void Copy(SequenceSettings copyTo)
        {
            SequenceSettings copyFrom = this;
            copyTo.AutoStopLength = copyFrom.AutoStopLength;
            copyTo.SaveLocation = copyFrom.SaveLocation;
            copyTo.FilePrefix = copyFrom.FilePrefix;
            copyTo.Interval = copyFrom.Interval;
        }

        /// <summary>
        /// Copies the fields as they are, without the setter logic that Copy runs.
        /// </summary>
        public SequenceSettings ShallowCopy()
        {
            return (SequenceSettings)MemberwiseClone();
        }
    }
}
