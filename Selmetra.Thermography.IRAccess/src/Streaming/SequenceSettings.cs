/*
 * Holds settings for capturing a sequence: save location, file prefix, and an auto-stop length and
 * interval in milliseconds, with change notification. Both durations are also exposed as
 * `DateTime` offsets from a fixed base date. The `DT` setters round, clamp against each other and
 * against the limits; the int setters store values as given.
 */
using System;

namespace Selmetra.Thermography.IRAccess.Streaming
{
  public class SequenceSettings : PropertyChangedBase
  {
    private string _saveLocation;
    private string _filePrefix;
    private const string DEFAULT_FILE_PREFIX = "Captured_Sequence";
    /// <summary>
    /// 86,399,999 ms is one millisecond short of a day, so `MaxLengthString` shows 23:59:59.99.
    /// </summary>
    private const int MAX_LENGTH = 86399999;
    /// <summary>
    /// The base date against which both durations are expressed as `DateTime` values.
    /// </summary>
    private static readonly DateTime DEFAULT_DATE_TIME = new DateTime( 2000, 1, 1, 0, 0, 0, 0 );
    private const int MIN_INTERVAL = 1000;

    private int _autoStopLength = 60000;
    private int _interval = MIN_INTERVAL;
    private const int DEFAULT_STOP = 60000;

    public int MaxLength => MAX_LENGTH;

    public string MaxLengthString => TimeSpan.FromMilliseconds( MAX_LENGTH ).ToString( @"hh\:mm\:ss\.ff" );

    public DateTime MaxLengthDT => DEFAULT_DATE_TIME.AddMilliseconds( MAX_LENGTH );

    public DateTime MinLengthDT => DEFAULT_DATE_TIME.AddMilliseconds( MIN_INTERVAL );

    public DateTime DefaultDateTimeDT => DEFAULT_DATE_TIME;

    public DateTime DefaultStopTimeDT => DEFAULT_DATE_TIME.AddMilliseconds( DEFAULT_STOP );

    /// <summary>
    /// A stored 0 reads back as the 60,000 ms default. The setter does no clamping and does not
    /// check against the interval.
    /// </summary>
    public int AutoStopLength
    {
      get
      {
        if ( _autoStopLength == 0 )
          return DEFAULT_STOP;
        return _autoStopLength;
      }
      set
      {
        _autoStopLength = value;
        RaisePropertyChanged( nameof(AutoStopLength) );
      }
    }

    /// <summary>
    /// Stored as given, without the clamping `IntervalDT` applies.
    /// </summary>
    public int Interval
    {
      get => _interval;
      set
      {
        _interval = value;
        RaisePropertyChanged( nameof(Interval) );
      }
    }

    public DateTime AutoStopLengthDT
    {
      // Uses the raw field, so a stored 0 shows as the base date rather than the default.
      get => DEFAULT_DATE_TIME.AddMilliseconds( _autoStopLength );
      set
      {
        // The millisecond offset is truncated to int. A last digit of 1 rounds up by 9 and a 9
        // rounds down by 9, e.g. 59,991 becomes 60,000. The result is capped at `MAX_LENGTH` and
        // raised to at least the interval. Only the `AutoStopLengthDT` notification is raised.
        int raw = ( int ) ( value - (DateTime) DEFAULT_DATE_TIME ).TotalMilliseconds;
        var round = raw % 10;
        switch (round)
        {
          case 1:
            _autoStopLength = raw + 9;
            break;
          case 9:
            _autoStopLength = raw - 9;
            break;
          default:
            _autoStopLength = raw;
            break;
        }

        if ( _autoStopLength > MAX_LENGTH )
          _autoStopLength = MAX_LENGTH;
        if ( _autoStopLength < _interval )
          _autoStopLength = _interval;
        RaisePropertyChanged( nameof(AutoStopLengthDT) );
      }
    }

    public DateTime IntervalDT
    {
      get => DEFAULT_DATE_TIME.AddMilliseconds( _interval );
      set
      {
        // Same rounding as `AutoStopLengthDT`, e.g. 999 becomes 990 and is then raised to 1,000.
        // The cap at the auto-stop length is applied before the 1,000 ms floor, so the floor wins
        // when auto-stop is shorter.
        int raw = ( int ) ( value - (DateTime) DEFAULT_DATE_TIME ).TotalMilliseconds;
        var round = raw % 10;
        switch (round)
        {
          case 1:
            _interval = raw + 9;
            break;
          case 9:
            _interval = raw - 9;
            break;
          default:
            _interval = raw;
            break;
        }

        if ( _interval > _autoStopLength )
          _interval = _autoStopLength;
        if ( _interval < MIN_INTERVAL )
          _interval = MIN_INTERVAL;
        RaisePropertyChanged( nameof(IntervalDT) );
      }
    }

    public string SaveLocation
    {
      get => _saveLocation;
      set
      {
        _saveLocation = value;
        RaisePropertyChanged( nameof(SaveLocation) );
      }
    }

    public string FilePrefix
    {
      get => _filePrefix;
      set
      {
        // Null or empty becomes the default prefix, and an unchanged value raises no notification.
        if ( string.IsNullOrEmpty( value ) )
          value = DEFAULT_FILE_PREFIX;

        if ( _filePrefix == value )
          return;
        _filePrefix = value;
        RaisePropertyChanged( nameof(FilePrefix) );
      }
    }

    public SequenceSettings( string saveLocation, string filePrefix, int autoStopLength, int interval )
    {
      // Fields are set directly, so no defaulting, clamping or notification happens; a null prefix
      // stays null until set through `FilePrefix`.
      _saveLocation = saveLocation;
      _filePrefix = filePrefix;
      _autoStopLength = autoStopLength;
      _interval = interval;
    }

    public void Copy( SequenceSettings copyTo )
    {
      SequenceSettings source = this;
      // Writes through the target's property setters, so its notifications fire. A stored 0
      // auto-stop arrives as 60,000, and a null prefix becomes the default.
      copyTo.AutoStopLength = source.AutoStopLength;
      copyTo.SaveLocation = source.SaveLocation;
      copyTo.FilePrefix = source.FilePrefix;
      copyTo.Interval = source.Interval;
    }

    public SequenceSettings ShallowCopy()
    {
      // Copies every field as stored, bypassing the property getters and setters and raising no
      // notifications.
      return (SequenceSettings) MemberwiseClone();
    }
  }
}
