/*
 * Abstract base for an IR image source that views bind to. It holds display settings (palette,
 * saturation, temperature scale, alarm band, blending, focus, streaming mode) as change-notifying
 * properties. It also holds the localized option lists the views pick from and the markers drawn
 * on the image. Subclasses supply the camera-specific parts through the abstract and virtual
 * members, and push frames out through OnRenderFrameReceived, OnRenderVisibleFrameReceived and
 * OnFirstFrameLoaded. The displayed span LowRange..HighRange and the alarm band
 * AlarmLowRange..AlarmHighRange keep each other in line: changing one side calls
 * ClipTemperatureAlarm or ClipRange, which can set properties on the other side and raise further
 * change events.
 */
using Selmetra.Controls.IrAnalysis.Models.Markers;
using Selmetra.Controls.IrAnalysis.Mvvm;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Streaming;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Selmetra.Controls.IrAnalysis.Models
{
    public abstract class IrImageSource : PropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Built once, when the type is first initialized, so every name comes from LanguageLookup
        /// at that moment; later language changes do not rename these entries. The base constructor
        /// does not hand this list to Palettes.
        /// </summary>
        protected static IEnumerable<Palette> AllPalettes = new[]
        {
            new Palette(LanguageLookup.GetString("GRAYSCALE"), PaletteSchemes.PALSCHEME_GRAYSCALE),
            new Palette(LanguageLookup.GetString("PALSCHEME_GRAYSCALE_INVERTED"), PaletteSchemes.PALSCHEME_GRAYSCALE_INVERTED),
            new Palette(LanguageLookup.GetString("BLUE_RED"), PaletteSchemes.PALSCHEME_BLUERED),
            new Palette(LanguageLookup.GetString("HIGH_CONTRAST"), PaletteSchemes.PALSCHEME_HIGHCONTRAST),
            new Palette(LanguageLookup.GetString("HOT_METAL"), PaletteSchemes.PALSCHEME_HOTMETAL),
            new Palette(LanguageLookup.GetString("PALSCHEME_PHANTOM_VIRON"), PaletteSchemes.PALSCHEME_IRONBOW),
            new Palette(LanguageLookup.GetString("AMBER"), PaletteSchemes.PALSCHEME_AMBER),
            new Palette(LanguageLookup.GetString("AMBER_INVERTED"), PaletteSchemes.PALSCHEME_AMBER_INVERTED),
            new Palette(LanguageLookup.GetString("PALSCHEME_PHANTOM_BLRED") + " X", PaletteSchemes.PALSCHEME_PHANTOM_BLRED),
            new Palette(LanguageLookup.GetString("PALSCHEME_PHANTOM_VBW") + " X", PaletteSchemes.PALSCHEME_PHANTOM_VBW),
            new Palette(LanguageLookup.GetString("PALSCHEME_PHANTOM_VIRON") + " X", PaletteSchemes.PALSCHEME_PHANTOM_VIRON),
            new Palette(LanguageLookup.GetString("PALSCHEME_PHANTOM_RAINBOW") + " X", PaletteSchemes.PALSCHEME_PHANTOM_RAINBOW),
            new Palette(LanguageLookup.GetString("PALSCHEME_PHANTOM_VVARIO") + " X", PaletteSchemes.PALSCHEME_PHANTOM_VVARIO),
            new Palette(LanguageLookup.GetString("PALSCHEME_PHANTOM_STUF10") + " X", PaletteSchemes.PALSCHEME_PHANTOM_STUF10),
            new Palette(LanguageLookup.GetString("PALSCHEME_PHANTOM_BKRED") + " X", PaletteSchemes.PALSCHEME_PHANTOM_BKRED),
            new Palette(LanguageLookup.GetString("PALSCHEME_PHANTOM_FIRE") + " X", PaletteSchemes.PALSCHEME_PHANTOM_FIRE),
            new Palette(LanguageLookup.GetString("PALSCHEME_PHANTOM_MENTHOL") + " X", PaletteSchemes.PALSCHEME_PHANTOM_MENTHOL),
            new Palette(LanguageLookup.GetString("PALSCHEME_PHANTOM_SEPIA") + " X", PaletteSchemes.PALSCHEME_PHANTOM_SEPIA),
            new Palette(LanguageLookup.GetString("PALSCHEME_PHANTOM_SWVARIO") + " X", PaletteSchemes.PALSCHEME_PHANTOM_SWVARIO)
        };

        /// <summary>
        /// Handed to Saturations by the constructor, so all instances share this one array.
        /// </summary>
        protected static IEnumerable<Saturation> AllSaturations = new[]
        {
            new Saturation(LanguageLookup.GetString("NONE"),
                Thermography.SmartView.Components.PaletteSaturationType.None),
            new Saturation(LanguageLookup.GetString("STANDARD"),
                Thermography.SmartView.Components.PaletteSaturationType.Standard),
            new Saturation(LanguageLookup.GetString("REDBLUE"),
                Thermography.SmartView.Components.PaletteSaturationType.BlueRed),
            new Saturation(LanguageLookup.GetString("WHITEBLACK"),
                Thermography.SmartView.Components.PaletteSaturationType.BlackWhite)
        };

        /// <summary>
        /// Declared as IList so ClearTemperatureAlarm can index it; entry 0 is the Disabled mode.
        /// </summary>
        protected static IList<TemperatureAlarm> AllTemperatureAlarms = new[]
        {
            new TemperatureAlarm(LanguageLookup.GetString("NONE"), ColorAlarmMode.Disabled),
            new TemperatureAlarm(LanguageLookup.GetString("ISOTHERM"), ColorAlarmMode.Isotherm)
        };

        protected static IList<StreamingMode> AllStreamingModes = new[]
        {
            new StreamingMode(LanguageLookup.GetString("FUSION"), StreamMode.Fusion),
            new StreamingMode(LanguageLookup.GetString("STREAMING_IR_ONLY"), StreamMode.IrOnly)
        };

        /// <summary>
        /// Shared by all instances through MarkerDataIntervals, which the constructor sets.
        /// </summary>
        protected static IEnumerable<MarkerDataInterval> AllMarkerDataIntervals = new[]
        {
            new MarkerDataInterval(LanguageLookup.GetString("ALL_FRAMES"), MarkerDataIntervalType.AllFrames),
            new MarkerDataInterval(LanguageLookup.GetString("HALF_SECOND"), MarkerDataIntervalType.HalfSecond),
            new MarkerDataInterval(LanguageLookup.GetString("SECOND"), MarkerDataIntervalType.OneSecond),
            new MarkerDataInterval(LanguageLookup.GetString("THIRTY_SECONDS"), MarkerDataIntervalType.ThirtySeconds),
        };

        private int _width;
        private int _height;
        private bool _isMultiSharpCapture;
        private bool _isAutoScale;
        /// <summary>
        /// _minRange.._maxRange bounds the scale, _lowRange.._highRange is the displayed span that
        /// LowRange and HighRange keep inside it, and the alarm band is pulled inside that span by
        /// ClipTemperatureAlarm.
        /// </summary>
        private double _minRange;
        private double _maxRange;
        private double _minCalibrationRange;
        private double _maxCalibrationRange;
        private double _lowRange;
        private double _highRange;
        private double _alarmHighRange;
        private double _alarmLowRange;
        private Color _alarmColor;
        private int _blendingLevel;
        private int _focusValue;
        private int _fps;
        private ObservableCollection<Marker> _markers;
        private TemperatureUnit _tempUnit;
        private Palette _palette;
        private Saturation _saturation;
        private TemperatureAlarm _temperatureAlarm;
        private StreamingMode _currentStreamingMode;
        private string _calibrationRange;
        private bool _isCalibrated = false;

        /// <summary>
        /// All range fields start at 0, so LowRange and HighRange refuse every value until MaxRange
        /// (or MinRange) opens room for them.
        /// </summary>
        public IrImageSource()
        {
            _markers = new ObservableCollection<Marker>();
            // Set through the property rather than the field, so a change event is raised.
            IsAutoScale = true;
            Saturations = AllSaturations;
            TemperatureAlarms = AllTemperatureAlarms;
            MarkerDataIntervals = AllMarkerDataIntervals;

            // 255 is full strength: IRLayerOpacity then reads 1.0.
            _blendingLevel = 255;
            _focusValue = 150;
        }

        public abstract bool SupportsIRFusionBlending { get; }
        public abstract double Emissivity { get; set; }
        public abstract double BackgroundTemp { get; set; }
        public abstract double Transmission { get; set; }
        public abstract int AutoFocus { set; }
        public abstract string Subwindow { get; set; }
        public abstract string CalibrationRange { get; set; }
        public abstract IEnumerable<string> Subwindows { get; }
        public abstract IEnumerable<string> CalibrationRanges { get; }

        /// <summary>
        /// Maps BlendingLevel 0..255 to 0..1, truncating on the way in; e.g. 0.5 gives (int)127.5 =
        /// 127, which reads back as 127 / 255 ≈ 0.498. No clamping is done, so 1.2 stores 306.
        /// </summary>
        public float IRLayerOpacity
        {
            get { return BlendingLevel / 255.0f; }
            set { BlendingLevel = (int) (value * 255.0f); }
        }

        /// <summary>
        /// Both default to false; subclasses override to enable subwindow or multiple calibration
        /// range selection.
        /// </summary>
        public virtual bool SupportsSubwindowing => false;

        public virtual bool SupportsMultipleCalRanges => false;

        public virtual int Fps
        {
            get { return _fps; }
            set
            {
                if (value != _fps)
                {
                    _fps = value;
                    RaisePropertyChanged($"Fps");
                }
            }
        }

        public virtual bool FpsEnabled => true;

        public virtual bool FocusEnabled => false;

        public virtual int FocusValue
        {
            get { return _focusValue; }
            set
            {
                if (_focusValue != value)
                {
                    _focusValue = value;
                    RaisePropertyChanged($"FocusValue");
                }
            }
        }

        /// <summary>
        /// The base reports an empty distance and discards writes.
        /// </summary>
        public virtual string FocusDistance { get { return ""; } set { } }

        /// <summary>
        /// Only subclasses can set the size. Negative values are stored as 0; because the guard
        /// compares the raw value, setting -5 when the width is already 0 still raises a change
        /// event.
        /// </summary>
        public int Width
        {
            get { return _width; }
            protected set
            {
                if (_width != value)
                {
                    if (value < 0)
                    {
                        _width = 0;
                        RaisePropertyChanged($"Width");
                        return;
                    }

                    _width = value;
                    RaisePropertyChanged($"Width");

                    
                }
            }
        }

        public int Height
        {
            get { return _height; }
            protected set
            {
                if (_height != value)
                {
                    if (value < 0)
                    {
                        _height = 0;
                        RaisePropertyChanged($"Height");
                        return;
                    }

                    _height = value;
                    RaisePropertyChanged($"Height");

                }
            }
        }

        public bool IsMultiSharpCapture
        {
            get { return _isMultiSharpCapture; }
            set
            {
                if (_isMultiSharpCapture != value)
                {
                    _isMultiSharpCapture = value;
                    RaisePropertyChanged($"IsMultiSharpCapture");
                }
            }
        }

        public bool IsAutoScale
        {
            get { return _isAutoScale; }
            set
            {
                if (_isAutoScale != value)
                {
                    _isAutoScale = value;
                    RaisePropertyChanged($"IsAutoScale");
                }
            }
        }

        /// <summary>
        /// Moves the bound 10% away from zero whatever its sign: 20 gives 18 and -20 gives -22.
        /// </summary>
        public double MinRange10PercentLess
        {
            get { return (MinRange >= 0 ? 0.9d : 1.1d) * MinRange; }
        }

        /// <summary>
        /// Same rule at the top: 100 gives 110 and -10 gives -9.
        /// </summary>
        public double MaxRange10PercentMore
        {
            get { return (MaxRange >= 0 ? 1.1d : 0.9d) * MaxRange; }
        }

        /// <summary>
        /// The guard compares the unrounded value, so writing 20.001 over a stored 20 raises events
        /// even though 20 is stored again. LowRange is not moved when this bound changes.
        /// </summary>
        public double MinRange
        {
            get { return _minRange; }
            set
            {
                if (_minRange != value)
                {
                    _minRange = Math.Round(value, 2);
                    RaisePropertyChanged($"MinRange");
                    RaisePropertyChanged($"MinRange10PercentLess");

                    // No range name is passed, so only the plain clamp of the alarm band into
                    // LowRange..HighRange runs.
                    ClipTemperatureAlarm();
                }
            }
        }

        public double MaxRange
        {
            get { return _maxRange; }
            set
            {
                if (_maxRange != value)
                {
                    _maxRange = Math.Round(value, 2);
                    RaisePropertyChanged($"MaxRange");
                    RaisePropertyChanged($"MaxRange10PercentMore");

                    ClipTemperatureAlarm();
                }
            }
        }

        /// <summary>
        /// Rounded to two decimals like MinRange, but with no clipping side effects.
        /// </summary>
        public double MinCalibrationRange
        {
            get { return _minCalibrationRange; }
            set
            {
                if (_minCalibrationRange != value)
                {
                    _minCalibrationRange = Math.Round(value, 2);
                    RaisePropertyChanged($"MinCalibrationRange");
                }
            }
        }

        public double MaxCalibrationRange
        {
            get { return _maxCalibrationRange; }
            set
            {
                if (_maxCalibrationRange != value)
                {
                    _maxCalibrationRange = Math.Round(value, 2);
                    RaisePropertyChanged($"MaxCalibrationRange");
                }
            }
        }

        /// <summary>
        /// Values not strictly below HighRange, or below MinRange, are dropped silently and raise
        /// nothing. Example: with MinRange 0 and HighRange 100, both 120 and -5 are ignored. No
        /// rounding is applied here.
        /// </summary>
        public double LowRange
        {
            get { return _lowRange; }
            set
            {
                if (_lowRange != value && value < _highRange && value >= MinRange)
                {
                    _lowRange = value;
                    RaisePropertyChanged($"LowRange");

                    // The "low" tag makes ClipTemperatureAlarm also lift AlarmHighRange to at
                    // least AlarmLowRange after the clamp.
                    ClipTemperatureAlarm(updatedRange: "low");
                }
            }
        }

        /// <summary>
        /// Mirror of LowRange: must stay strictly above LowRange and not exceed MaxRange, otherwise
        /// the write is ignored.
        /// </summary>
        public double HighRange
        {
            get { return _highRange; }
            set
            {
                if (_highRange != value && value > _lowRange && value <= MaxRange)
                {
                    _highRange = value;
                    RaisePropertyChanged($"HighRange");

                    ClipTemperatureAlarm(updatedRange: "high");
                }
            }
        }

        /// <summary>
        /// Unbounded itself; ClipRange then widens the span to contain the band. The calls recurse
        /// through LowRange and ClipTemperatureAlarm, but stop because the inner writes leave
        /// values equal and the equality guards end the chain. If LowRange refuses the new value
        /// (it is below MinRange), the span stays put and the alarm value is kept as written.
        /// </summary>
        public double AlarmLowRange
        {
            get { return _alarmLowRange; }
            set
            {
                if (_alarmLowRange != value)
                {
                    _alarmLowRange = value;
                    RaisePropertyChanged($"AlarmLowRange");

                    ClipRange();
                }
            }
        }

        /// <summary>
        /// Same as AlarmLowRange, widening HighRange through ClipRange when the band grows past it.
        /// </summary>
        public double AlarmHighRange
        {
            get { return _alarmHighRange; }
            set
            {
                if (_alarmHighRange != value)
                {
                    _alarmHighRange = value;
                    RaisePropertyChanged($"AlarmHighRange");

                    ClipRange();
                }
            }
        }

        public Color AlarmColor
        {
            get { return _alarmColor; }
            set
            {
                if (_alarmColor != value)
                {
                    _alarmColor = value;
                    RaisePropertyChanged($"AlarmColor");
                }
            }
        }

        public Palette Palette
        {
            get { return _palette; }
            set
            {
                if (_palette != value)
                {
                    _palette = value;
                    RaisePropertyChanged("Palette");
                }
            }
        }

        /// <summary>
        /// Raises a change event on every write, even when the same saturation is set again.
        /// </summary>
        public Saturation Saturation
        {
            get { return _saturation; }
            set
            {
                _saturation = value;
                RaisePropertyChanged($"Saturation");
            }
        }

        /// <summary>
        /// Each of the assignments below goes through the alarm setters and ClipRange; the band
        /// lands 10% inside the span, so ClipRange leaves the span as it is.
        /// </summary>
        public TemperatureAlarm TemperatureAlarm
        {
            get { return _temperatureAlarm; }
            set
            {
                if (_temperatureAlarm != value)
                {
                    _temperatureAlarm = value;
                    RaisePropertyChanged($"TemperatureAlarm");

                    // The first nudge makes sure a change event fires; the alarm band is then
                    // reset to 10% inside the low/high span, e.g. 20..100 gives 28..92.
                    AlarmHighRange = AlarmHighRange + 0.01;
                    // When HighRange equals LowRange (both are 0 before any range is set), the
                    // span is 0 and both alarm bounds collapse onto that value.
                    var span = HighRange - LowRange;
                    AlarmLowRange = LowRange + span * 0.1;
                    AlarmHighRange = HighRange - span * 0.1;
                }
            }
        }

        /// <summary>
        /// Uses StreamingModes, so this can build that list on first call. The first entry whose
        /// Mode matches is chosen. On false the current mode stays; e.g. Fusion is not found when
        /// SupportsIRFusionBlending_internal was false at build time.
        /// </summary>
        public bool SelectCurrentStreamingMode(StreamMode mode)
        {
            foreach (var sm in StreamingModes)
            {
                if (sm.Mode == mode)
                {
                    CurrentStreamingMode = sm;
                    return true;
                }
            }
            return false;
        }

        public StreamingMode CurrentStreamingMode
        {
            get
            {
                return _currentStreamingMode;
            }
            set
            {
                if (_currentStreamingMode != value)
                {
                    _currentStreamingMode = value;
                    // "StreamingMode" is what StreamingImageSource listens for to pass the mode to
                    // the engine; the property's own name refreshes bound views.
                    RaisePropertyChanged($"StreamingMode");
                    RaisePropertyChanged($"CurrentStreamingMode");
                    RaisePropertyChanged($"IsFusion");
                }
            }
        }

        /// <summary>
        /// False while no mode has been selected.
        /// </summary>
        public virtual bool IsFusion =>
            _currentStreamingMode != null && _currentStreamingMode.Mode == StreamMode.Fusion;

        public int BlendingLevel
        {
            get { return _blendingLevel; }
            set
            {
                if (_blendingLevel != value)
                {
                    _blendingLevel = value;
                    RaisePropertyChanged($"BlendingLevel");
                }
            }
        }

        /// <summary>
        /// The base constructor leaves this null; only subclasses can assign it.
        /// </summary>
        public IEnumerable<Palette> Palettes { get; protected set; }

        public IEnumerable<Saturation> Saturations { get; protected set; }

        public IEnumerable<TemperatureAlarm> TemperatureAlarms { get; protected set; }

        public IEnumerable<MarkerDataInterval> MarkerDataIntervals { get; protected set; }

        /// <summary>
        /// Plain flag with no change event; whoever reads it is also responsible for resetting it.
        /// </summary>
        public bool MarkersChanged { get; set; }

        /// <summary>
        /// Only replacing the whole collection raises "Markers"; adds and removes inside it are
        /// reported by ObservableCollection's own events.
        /// </summary>
        public ObservableCollection<Marker> Markers
        {
            get { return _markers; }
            set
            {
                if (_markers != value)
                {
                    _markers = value;
                    RaisePropertyChanged($"Markers");
                }
            }
        }

        /// <summary>
        /// The base has no MultiSharp or saved frames and returns null, so callers must handle
        /// null.
        /// </summary>
        public virtual IRDataFrame[] GetMultiSharpIRDataFrames()
        {
            return null;
        }

        public virtual IRDataFrame SavedIRDataFrame { get { return null; } }
        public virtual VisibleDataFrame SavedVisibleDataFrame { get { return null; } }

        /// <summary>
        /// Raises an event on every write, even when the unit is unchanged.
        /// </summary>
        public TemperatureUnit TempUnit
        {
            get { return _tempUnit; }
            set
            {
                _tempUnit = value;
                RaisePropertyChanged($"TempUnit");
            }
        }

        /// <summary>
        /// Writes raise no change event, so bound views do not refresh from this setter.
        /// </summary>
        public virtual bool IsCalibrated
        {
            get { return _isCalibrated; }
            set
            {
                _isCalibrated = value;
            }
        }

        public virtual bool SupportsLaserSharp => false;

        /// <summary>
        /// Getter-only auto-properties with no initializer: false in the base unless a subclass
        /// overrides them.
        /// </summary>
        public virtual bool SupportsIRFusionBlending_internal { get; }

        public virtual bool ShowStreamSelect => true;

        public virtual bool SupportsMultiSharpCapture { get; }

        public virtual bool SupportsAutocapture { get; }

        protected IEnumerable<StreamingMode> _streamingModes;
        /// <summary>
        /// Built on first read and cached: IrOnly comes first, and Fusion is added only if
        /// SupportsIRFusionBlending_internal is true at that moment. A subclass can store null
        /// through the protected setter to force a rebuild on the next read.
        /// </summary>
        public IEnumerable<StreamingMode> StreamingModes {
            get
            {
                if (_streamingModes == null)
                {
                    var temp = new List<StreamingMode>();
                    temp.Add(new StreamingMode(LanguageLookup.GetString("STREAMING_IR_ONLY"), StreamMode.IrOnly));
                    if (SupportsIRFusionBlending_internal)
                    {
                        temp.Add(new StreamingMode(LanguageLookup.GetString("FUSION"), StreamMode.Fusion));
                    }
                    _streamingModes = temp;
                }
                return _streamingModes;
            }
            protected set {_streamingModes = value;}
        }
        
        /// <summary>
        /// Goes through the virtual single-marker method, so an override of ClearMarkerGraphData
        /// applies to every marker.
        /// </summary>
        public virtual void ClearMarkersGraphData()
        {
            foreach (var marker in Markers)
            {
                ClearMarkerGraphData(marker);
            }
        }

        /// <summary>
        /// Empties the five series of one marker; the marker itself stays in Markers.
        /// </summary>
        public virtual void ClearMarkerGraphData(Marker markerToClear)
        {
            markerToClear.AvgTemperaturesData.Clear();
            markerToClear.MaxTemperaturesData.Clear();
            markerToClear.MinTemperaturesData.Clear();
            markerToClear.MinMaxTemperaturesData.Clear();
            markerToClear.StandardDeviationsData.Clear();
        }

        /// <summary>
        /// Entry 0 is the Disabled alarm; going through the setter also resets the alarm band when
        /// the alarm actually changes.
        /// </summary>
        public void ClearTemperatureAlarm()
        {
            TemperatureAlarm = AllTemperatureAlarms[0];
        }

        public delegate void RenderFrameReceivedHandler(object sender, FrameEventArgs args);

        public delegate void RenderVisibleFrameReceivedHandler(object sender, VisibleFrameEventArgs args);

        public event RenderFrameReceivedHandler RenderFrameReceived;
        public event RenderVisibleFrameReceivedHandler RenderVisibleFrameReceived;
        /// <summary>
        /// Raised on the caller's thread; with no subscribers nothing happens.
        /// </summary>
        protected void OnRenderFrameReceived(FrameEventArgs args)
        {
            if (RenderFrameReceived != null)
            {
                RenderFrameReceived(this, args);
            }
        }
        protected void OnRenderVisibleFrameReceived(VisibleFrameEventArgs args)
        {
            if (RenderVisibleFrameReceived != null)
            {
                RenderVisibleFrameReceived(this, args);
            }
        }

        public event EventHandler FirstFrameLoaded;
        /// <summary>
        /// Virtual so subclasses can add work around the notification.
        /// </summary>
        protected virtual void OnFirstFrameLoaded()
        {
            if (FirstFrameLoaded != null)
            {
                FirstFrameLoaded(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Clamps the band into LowRange..HighRange, then fixes an inverted band toward the side
        /// that moved. Example: span 20..100 and band 30..90, then LowRange becomes 95. AlarmLow =
        /// max(30, 95) = 95, AlarmHigh = min(90, 100) = 90, and the "low" case sets AlarmHigh =
        /// max(95, 90) = 95, giving 95..95.
        /// </summary>
        private void ClipTemperatureAlarm(string updatedRange = null)
        {
            AlarmLowRange = Math.Max(AlarmLowRange, LowRange);
            AlarmHighRange = Math.Min(AlarmHighRange, HighRange);

            switch (updatedRange)
            {
                case "low":
                    AlarmHighRange = Math.Max(AlarmLowRange, AlarmHighRange);
                    break;
                case "high":
                    AlarmLowRange = Math.Min(AlarmLowRange, AlarmHighRange);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only ever widens the span to hold the alarm band, never narrows it; each write still
        /// passes the LowRange/HighRange guards.
        /// </summary>
        private void ClipRange()
        {
            LowRange = Math.Min(AlarmLowRange, LowRange);
            HighRange = Math.Max(AlarmHighRange, HighRange);
        }

        /// <summary>
        /// Subclasses decide what to release.
        /// </summary>
        public abstract void Dispose();
    }
}
