/*
 * Defines a thermal color palette descriptor and an abstract base for infrared image sources whose
 * display, range and alarm settings are bound to a UI through change notifications. Each Palette
 * renders its scheme into a small bitmap once, turns it into a WPF icon and reads its hot, cold
 * and saturation colors. IrImageSource keeps static catalogs of palettes and saturation choices,
 * leaves camera parameters abstract for derived sources, and raises frame events through protected
 * helpers. Its range setters are linked: moving the display range clamps the alarm band into it,
 * and moving the alarm band widens the display range. Equality checks in the setters end this
 * chain of mutual updates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using System.IO;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.IRAccess.Streaming
{
    /// <summary>
    /// Every property has a private setter and is filled in by the constructor, so an instance does
    /// not change after it is built.
    /// </summary>
    public class Palette
    {
        public Palette(string name, PaletteSchemes paletteScheme)
        {
            this.Name = name;
            this.PaletteScheme = paletteScheme;
            IRPaletteDef irPaletteDef = IRPaletteDef.GetIRPaletteDefinition(paletteScheme, 255);

            Bitmap paletteImage =  irPaletteDef.GetPaletteImage(false, 16, -1);
            using (MemoryStream memory = new MemoryStream())
            {
                // BitmapImage loads from a stream, so the GDI+ bitmap goes through an in-memory
                // PNG. Position is reset next because Save leaves the stream at its end, and
                // reading from there would yield no image data.
                paletteImage.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                memory.Position = 0;
                this.PaletteIcon = new System.Windows.Media.Imaging.BitmapImage();
                this.PaletteIcon.BeginInit();
                this.PaletteIcon.StreamSource = memory;
                // OnLoad makes EndInit decode the whole image at once, which is required because
                // the stream is disposed when the using block ends. With lazy caching the icon
                // would later read from a closed stream.
                this.PaletteIcon.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                this.PaletteIcon.EndInit();
            }

            // The top-left pixel is taken as the hot end and the bottom-left pixel as the cold
            // end, so this relies on the preview image having hot colors at the top.
            System.Drawing.Color hotColor = paletteImage.GetPixel(0, 0),
                  coldColor = paletteImage.GetPixel(0, paletteImage.Height - 1);

            // System.Drawing and WPF use different Color types; each channel, alpha included, is
            // copied over unchanged.
            this.HotColor = System.Windows.Media.Color.FromArgb(hotColor.A, hotColor.R, hotColor.G, hotColor.B);
            this.ColdColor = System.Windows.Media.Color.FromArgb(coldColor.A, coldColor.R, coldColor.G, coldColor.B);

            System.Drawing.Color c = irPaletteDef.StandardSaturationHighColor;
            this.StandardSaturationHighColor = System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
            c = irPaletteDef.StandardSaturationLowColor;
            this.StandardSaturationLowColor = System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        public string Name { get; private set; }
        public PaletteSchemes PaletteScheme { get; private set; }
        public BitmapImage PaletteIcon { get; private set; }
        public System.Windows.Media.Color ColdColor { get; private set; }
        public System.Windows.Media.Color HotColor { get; private set; }
        public System.Windows.Media.Color StandardSaturationLowColor { get; private set; }
        public System.Windows.Media.Color StandardSaturationHighColor { get; private set; }
    }

    public abstract class IrImageSource : PropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Built once when the class is statically initialized, so every Palette constructor here
        /// runs then, each rendering its own preview bitmap. The names are looked up in whatever
        /// language is active at that moment, and several entries get " X" appended to the
        /// looked-up name.
        /// </summary>
        protected static IEnumerable<Palette> AllPalettes =
            new Palette[]{  new Palette(LanguageLookup.GetString("GRAYSCALE"), PaletteSchemes.PALSCHEME_GRAYSCALE),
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
        /// The constructor assigns this to Saturations, so every source starts with these four
        /// choices unless a derived class replaces them through the protected setter.
        /// </summary>
        protected static IEnumerable<Saturation> AllSaturations =
           new Saturation[] {   new Saturation(LanguageLookup.GetString("NONE"), PaletteSaturationType.None),
                                new Saturation(LanguageLookup.GetString("STANDARD"), PaletteSaturationType.Standard),
                                new Saturation(LanguageLookup.GetString("REDBLUE"), PaletteSaturationType.RedBlue),
                                new Saturation(LanguageLookup.GetString("WHITEBLACK"), PaletteSaturationType.WhiteBlack)
           };

        protected static IList<StreamingMode> AllStreamingModes =
           new StreamingMode[]  {   new StreamingMode(LanguageLookup.GetString("STREAMING_IR_ONLY"), StreamMode.IrOnly),
                                    new StreamingMode(LanguageLookup.GetString("FUSION"), StreamMode.Fusion),
           };

        public delegate void RenderFrameReceivedHandler(object sender, FrameEventArgs args);
        public event RenderFrameReceivedHandler RenderFrameReceived;
        /// <summary>
        /// Raises the event only when a handler is attached. Handlers run synchronously on the
        /// calling thread, so a slow handler delays whoever delivers the frame.
        /// </summary>
        protected void OnRenderFrameReceived(FrameEventArgs args)
        {
            if (RenderFrameReceived != null)
            {
                RenderFrameReceived(this, args);
            }
        }

        public event EventHandler FirstFrameLoaded;
        /// <summary>
        /// Virtual so derived sources can add work around the notification; an override that skips
        /// the base call suppresses the event.
        /// </summary>
        protected virtual void OnFirstFrameLoaded()
        {
            if (FirstFrameLoaded != null)
            {
                FirstFrameLoaded(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each concrete source must implement these camera parameters; AutoFocus is write-only.
        /// </summary>
        public abstract double Emissivity { get; set; }

        public abstract double BackgroundTemp { get; set; }

        public abstract double Transmission { get; set; }

        public abstract int AutoFocus { set; }

        public abstract string Subwindow { get; set; }

        public abstract string CalibrationRange { get; set; }
        public abstract IEnumerable<string> Subwindows { get; }
        public abstract IEnumerable<string> CalibrationRanges { get; }

        public abstract bool SupportsSubwindowing { get; }
        public abstract bool SupportsMultipleCalRanges { get; }
        
        public abstract void Dispose();

        /// <summary>
        /// The field starts false, so setting IsAutoScale to true already raises a PropertyChanged
        /// notification during construction. Palettes is not assigned here and stays null until a
        /// derived class sets it.
        /// </summary>
        public IrImageSource()
        {
            IsAutoScale = true;
            Saturations = AllSaturations;
        }

        public FrameEventController FrameEventController { get; set; }

        private int _width;
        private int _height;
        private bool _isAutoScale;
        private bool _isMultiSharpCapture;
        private double
                    _minRange,
                    _maxRange,
                    _minCalibrationRange,
                    _maxCalibrationRange,
                    _lowRange,
                    _highRange,
                    _alarmHighRange,
                    _alarmLowRange;
        private System.Windows.Media.Color _alarmColor;
        private int _blendingLevel;
        private TemperatureUnit _tempUnit;
        private Palette _palette;
        private Saturation _saturation;
        private StreamingMode _currentStreamingMode;
        private string _calibrationRange;
        private bool _isCalibrated;

        /// <summary>
        /// Maps an opacity in 0..1 onto BlendingLevel in 0..255 by truncation. For example 0.5
        /// becomes 127 and reads back as 127/255, about 0.498, so a value does not survive a round
        /// trip exactly. Values outside 0..1 are not clamped.
        /// </summary>
        public float IRLayerOpacity
        {
            get
            {
                float irOpacity = ((float)BlendingLevel) / 255f; // 255 = IR image is full opacity and visible light is invisible
                return irOpacity;
            }
            set
            {
                int blendingLevel = (int)(value * 255.0f);
                BlendingLevel = blendingLevel;
            }
        }
        #region Properties

        public IEnumerable<Palette> Palettes { get; protected set; }
        public IEnumerable<Saturation> Saturations { get; protected set; }
        private IEnumerable<StreamingMode> _streamingModes;
        /// <summary>
        /// Built lazily on first read: IR-only is always offered, and fusion only when
        /// SupportsIRFusionBlending is true at that moment. The list is cached, so a later change
        /// in fusion support has no effect unless a derived class assigns a new sequence through
        /// the protected setter.
        /// </summary>
        public IEnumerable<StreamingMode> StreamingModes
        {
            get
            {
                if (_streamingModes == null)
                {

                    List<StreamingMode> streamModes = new List<StreamingMode>();
                    streamModes.Add(new StreamingMode(LanguageLookup.GetString("STREAMING_IR_ONLY"), StreamMode.IrOnly));
                    if (SupportsIRFusionBlending == true)
                    {
                        streamModes.Add(new StreamingMode(LanguageLookup.GetString("FUSION"), StreamMode.Fusion));
                    }
                    _streamingModes = streamModes;
                }
                return _streamingModes;
            }

            protected set
            {
                _streamingModes = value;
            }
        }
        public virtual bool ShowStreamSelect { get { return true; } }
        /// <summary>
        /// Get-only auto-properties with no initializer, so they read false unless a derived class
        /// overrides them.
        /// </summary>
        public virtual bool SupportsMultiSharpCapture { get; }
        public virtual bool SupportsAutocapture { get; }
        /// <summary>
        /// The base reports no fusion support and ignores writes; this value decides whether
        /// StreamingModes offers the fusion entry.
        /// </summary>
        public virtual bool SupportsIRFusionBlending { get { return false; } set { } }
        public virtual bool SupportsIRFusionBlending_internal { get { return true; } }
        public bool MarkersChanged { get; set; }
        public TemperatureUnit TempUnit
        {
            get { return _tempUnit; }
            set
            {
                _tempUnit = value;
                RaisePropertyChanged("TempUnit");
            }
        }

        public virtual IRDataFrame SavedIRDataFrame
        {
            get
            {
                return null;
            }
        }

        public virtual VisibleDataFrame SavedVisibleDataFrame
        {
            get
            {
                return null;
            }
        }

        public int Width
        {
            get { return _width; }
            // Width and Height notify only on an actual change, so repeated frames of the same
            // size do not re-trigger bindings.
            protected set { if (_width != value) { _width = value; RaisePropertyChanged("Width"); } }
        }
        public int Height
        {
            get { return _height; }
            protected set
            {
                if (_height != value) { _height = value; RaisePropertyChanged("Height"); }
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
                    RaisePropertyChanged("IsMultiSharpCapture");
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
                    RaisePropertyChanged("IsAutoScale");
                }
            }
        }

        public double MinRange10PercentLess
        {
            get
            {
                // Moves the minimum 10 percent further down, whatever its sign: 20 gives 18 and
                // -20 gives -22. A minimum of exactly zero stays zero, so no margin is added
                // there.
                return ((MinRange >= 0.0)? 0.9 : 1.1)*MinRange;
            }
        }

        public double MaxRange10PercentMore
        {
            get
            {
                // Mirror of the minimum case: 100 gives 110, -10 gives -9, and zero stays zero.
                return ((MaxRange >= 0.0)? 1.1 : 0.9)*MaxRange;
            }
        }

        public double MinRange
        {
            get { return _minRange; }
            set
            {
                // The check compares the unrounded input with the stored rounded value. So 20.004
                // over a stored 20.0 still passes, stores 20.0, and raises the notifications and
                // alarm clipping again.
                if (_minRange != value)
                {
                    //Round the value to two decimal places
                    _minRange = Math.Round(value, 2);
                    RaisePropertyChanged("MinRange");
                    // The derived property is announced too, because bindings to it have no other
                    // way to learn that it changed.
                    RaisePropertyChanged("MinRange10PercentLess");
                    // Clips the alarm band against LowRange and HighRange, not against MinRange
                    // itself; those two display bounds are left as they are.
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
                    //Round the value to two decimal places
                    _maxRange = Math.Round(value, 2);
                    RaisePropertyChanged("MaxRange");
                    RaisePropertyChanged("MaxRange10PercentMore");
                    ClipTemperatureAlarm();
                }
            }
        }

        public double MinCalibrationRange
        {
            get { return _minCalibrationRange; }
            set
            {
                if (_minCalibrationRange != value)
                {
                    //Round the value to two decimal places
                    _minCalibrationRange = Math.Round(value, 2);
                    RaisePropertyChanged("MinCalibrationRange");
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
                    //Round the value to two decimal places
                    _maxCalibrationRange = Math.Round(value, 2);
                    RaisePropertyChanged("MaxCalibrationRange");
                }
            }
        }

        public double LowRange
        {
            get { return _lowRange; }
            set
            {
                // Writes that do not keep LowRange below HighRange and at or above MinRange are
                // dropped silently. Both fields start at zero, so HighRange, and before it
                // MaxRange, must be raised before any positive LowRange is accepted. With Low 0
                // and High 0, setting Low to 10 is ignored; once High is 50, it succeeds.
                if ((_lowRange != value) && (value < _highRange) && (value >= MinRange))
                {
                    _lowRange = value;
                    RaisePropertyChanged("LowRange");
                    ClipTemperatureAlarm("low");
                }
            }
        }

        public double HighRange
        {
            get { return _highRange; }
            set
            {
                // Same rule from the other side: the value must stay above LowRange and not exceed
                // MaxRange, otherwise nothing changes and no event fires.
                if ((_highRange != value) && (value > _lowRange) && (value <= MaxRange))
                {
                    _highRange = value;
                    RaisePropertyChanged("HighRange");
                    ClipTemperatureAlarm("high");
                }
            }
        }

        public double AlarmLowRange
        {
            get { return _alarmLowRange; }
            set
            {
                if (_alarmLowRange != value)
                {
                    _alarmLowRange = value;
                    RaisePropertyChanged("AlarmLowRange");
                    // Widens the display range to include the alarm band. The chain that follows
                    // ends because each setter acts only when its value really changes: ClipRange,
                    // then LowRange or HighRange, then ClipTemperatureAlarm back into these
                    // setters. If the LowRange or HighRange setter rejects the widened value, the
                    // alarm bound still keeps what was written.
                    ClipRange();
                }
            }
        }

        public double AlarmHighRange
        {
            get { return _alarmHighRange; }
            set
            {
                if (_alarmHighRange != value)
                {
                    _alarmHighRange = value;
                    RaisePropertyChanged("AlarmHighRange");
                    ClipRange();
                }
            }
        }

        public System.Windows.Media.Color AlarmColor
        {
            get { return _alarmColor; }
            set
            {
                if (_alarmColor != value)
                {
                    _alarmColor = value;
                    RaisePropertyChanged("AlarmColor");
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
        public Saturation Saturation
        {
            get
            {
                return _saturation;
            }
            set
            {
                // Unlike the other settings, this raises PropertyChanged on every write, even when
                // the same Saturation is assigned again.
                _saturation = value;
                RaisePropertyChanged("Saturation");
            }
        }

        public StreamingMode CurrentStreamingMode
        {
            get { return _currentStreamingMode; }
            set
            {
                if (_currentStreamingMode != value)
                {
                    _currentStreamingMode = value;
                    // "StreamingMode" is what StreamingImageSource listens for to pass the mode to
                    // the engine; the property name CurrentStreamingMode refreshes bound views.
                    // IsFusion is raised too because it is derived from this field.
                    RaisePropertyChanged("StreamingMode");
                    RaisePropertyChanged("CurrentStreamingMode");
                    RaisePropertyChanged("IsFusion");
                }
            }
        }

        public bool IsFusion
        {
            get
            {
                // False while no mode has been chosen, so a source reads as IR-only until
                // CurrentStreamingMode is set.
                return (_currentStreamingMode != null &&
                        _currentStreamingMode.Mode == StreamMode.Fusion);
            }
        }
        
        public int BlendingLevel
        {
            get { return _blendingLevel; }
            set
            {
                if (_blendingLevel != value)
                {
                    _blendingLevel = value;
                    RaisePropertyChanged("BlendingLevel");
                }
            }
        }

        public virtual bool IsCalibrated
        {
            get { return _isCalibrated; }
            // Set without a change notification, so bound views see a new value only when
            // something else makes them read it again.
            set {
                _isCalibrated = value;
            }
        }

        #endregion

        #region Methods

        public virtual void ClearMarkersGraphData()
        {
        }

        /// <summary>
        /// These base frame accessors return null or zero, so callers must handle a source that
        /// does not provide them.
        /// </summary>
        public virtual Bitmap GetBitmap(IRDataFrame df)
        {
            return null;
        }

        public virtual int GetFrameCount()
        {
            return 0;
        }

        public virtual IRDataFrame[] GetMultiSharpIRDataFrames()
        {
            return null;
        }

        public virtual float[,] GetTempArray(IRDataFrame frame)
        {
            return null;
        }

        public void ClearTemperatureAlarm()
        {
        }

        /// <summary>
        /// Clamps the alarm band into LowRange..HighRange, then keeps its bounds in order depending
        /// on which display bound moved. With Low 0, High 100 and alarm 20..30, raising Low to 40
        /// lifts AlarmLow to 40, and the "low" branch lifts AlarmHigh to 40, giving a zero-width
        /// band rather than an inverted one. Lowering High to 10 instead gives AlarmHigh 10, and
        /// the "high" branch drops AlarmLow to 10. Called with no argument, as from MinRange or
        /// MaxRange, it does no ordering step.
        /// </summary>
        void ClipTemperatureAlarm(string updatedRange = null)
        {
            AlarmLowRange = Math.Max(AlarmLowRange, LowRange);
            AlarmHighRange = Math.Min(AlarmHighRange, HighRange);
            if (updatedRange == "low")
            {
                AlarmHighRange = Math.Max(AlarmLowRange, AlarmHighRange);
            }
            else if (updatedRange == "high")
            {
                AlarmLowRange = Math.Min(AlarmLowRange, AlarmHighRange);
            }
         }

        /// <summary>
        /// Widens the display range to contain the alarm band. Both writes go through the guarded
        /// setters, so they take effect only when the new bound stays within MinRange..MaxRange and
        /// keeps Low below High.
        /// </summary>
        void ClipRange()
        {
            LowRange = Math.Min(AlarmLowRange, LowRange);
            HighRange = Math.Max(AlarmHighRange, HighRange);
        }
        #endregion
    }
}
