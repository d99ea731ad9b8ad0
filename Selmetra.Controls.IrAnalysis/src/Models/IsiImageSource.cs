/*
 * Wraps a loaded radiometric movie image as an IR image source for the analysis view.
 * InitializeSource reads the size, allowed palettes, saturation, alarm and temperature limits from
 * the image and turns its standard and user-defined markers into entries of the observable Markers
 * collection. Playback goes through GetFrameBitmap: it maps a millisecond position to a frame-map
 * index, writes the current palette, saturation, isotherm and range settings into the image
 * attributes, and records per-marker temperature samples on a running clock. It then renders the
 * overlay bitmap with the blending level applied as opacity. Edits to Markers flow the other way
 * into the image's marker collection and set MarkersChanged, while LoadVideo swaps in a
 * neighbouring file of a numbered sequence.
 */
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.OpenAccessPlugIn;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Selmetra.Controls.IrAnalysis.Models
{
    /// <summary>
    /// Holds one IsiImage as the current source at a time; InitializeSource can be re-run to switch
    /// files, while InitialImage and InitialTitle remember the file the source was built with so
    /// LoadVideo can reuse or reload it.
    /// </summary>
    public class IsiImageSource : IrImageSource
    {
        /// <summary>
        /// The image's loadable object viewed as common attributes; palette, saturation, isotherm
        /// and range settings are written here before each frame is rendered.
        /// </summary>
        private IRImageCommonAttributes _attributes;
        /// <summary>
        /// The Image itself cast to OANemesisImage, used for the color scheme, palette limits,
        /// saturation type and alarm mode.
        /// </summary>
        private OANemesisImage _radiometricPalette;
        /// <summary>
        /// Running clock used as the x value of every temperature sample; ClearMarkersGraphData
        /// resets it to the file timestamp and GetMarkersFromIsi advances it by each call's
        /// milliseconds when calculateMarkers is true.
        /// </summary>
        private DateTime _startVideoTime = DateTime.Now;
        /// <summary>
        /// The four standard markers of the current image, filled by FillStandardMarkers;
        /// GetMarkersFromIsi indexes it without checks, so it must be filled first.
        /// </summary>
        private Dictionary<IR_MARKER_TYPE, IRMarker> _standardMarkersMap;
        /// <summary>
        /// Last position requested for a frame past the first, kept by GetFrameBitmap.
        /// </summary>
        private int _lastMilliseconds;
        /// <summary>
        /// Palette schemes the image allows, keyed by scheme; GetFrameBitmap looks up the current
        /// Palette here, so Palette must be one of the filtered Palettes.
        /// </summary>
        private IDictionary<Thermography.IRAccess.ProtocolBuffers.PaletteSchemes, PaletteColorScheme> _allowedColorSchemes;
        /// <summary>
        /// Frame map of the current movie; the binary search expects the entries' millisecond
        /// readings in ascending order.
        /// </summary>
        private FrameMapEntry[] _frameMap;
        /// <summary>
        /// Index of the frame last chosen by GetFrameBitmap, kept within 0 and the last frame-map
        /// index.
        /// </summary>
        private int _currentFrameIndex;
        /// <summary>
        /// Overlay buffers: allocated by the first GetOverlays call and refilled by reference on
        /// later calls.
        /// </summary>
        private IImageFrame[] frameArray;

        /// <summary>
        /// Markers and CurrentIndexList must exist before InitializeSource, which clears the list
        /// and adds markers. Both handlers are attached only afterwards, so the markers read from
        /// the file are not written back into the image and no change is flagged.
        /// </summary>
        public IsiImageSource(IsiImage image)
        {
            this.Markers = new System.Collections.ObjectModel.ObservableCollection<Models.Markers.Marker>();
            this.CurrentIndexList = new List<int>();
            InitializeSource(image);
            InitialImage = image;
            InitialTitle = Title;
            this.PropertyChanged += IsiImageSource_PropertyChanged;
            this.Markers.CollectionChanged += Markers_CollectionChanged;
        }

        private void InitializeSource(IsiImage image)
        {
            // Visited frame indices are tracked per file, so the list restarts with each load.
            this.CurrentIndexList.Clear();

            this.Image = image;
            this.Movie = image.LoadableObject as IRMovie;
            // Movie is the same loadable object seen as a movie; if it is not one, Movie is null
            // and GetFrameMap throws.
            _frameMap = Movie.GetFrameMap();
            _currentFrameIndex = 0;

            // Title is the bare file name; IsContinuous and DetermineVideoName parse it to find
            // neighbouring files.
            this.Title = Path.GetFileName(((IIsiImageFile)Image).FileName);
            RaisePropertyChanged(nameof(Title));
            _attributes = (IRImageCommonAttributes)Image.LoadableObject;
            _radiometricPalette = (OANemesisImage)Image;
            this.StartVideoTime = _attributes.Timestamp;
            this.Width = _attributes.IRSensorFOV.SensorLocation.Width;
            this.Height = _attributes.IRSensorFOV.SensorLocation.Height;

            // ToDictionary throws if two allowed schemes share a key.
            _allowedColorSchemes = _radiometricPalette.AllowedColorSchemes.Values
                .ToDictionary(x => (Thermography.IRAccess.ProtocolBuffers.PaletteSchemes)x.key, x => x);
            // Only palettes the image allows are offered; First below throws if the image's
            // current scheme is not among them.
            this.Palettes = IrImageSource.AllPalettes.Where(x => _allowedColorSchemes.ContainsKey(x.PaletteScheme));
            var currentPaletteChoice = (Thermography.IRAccess.ProtocolBuffers.PaletteSchemes)_radiometricPalette.ColorScheme.key;
            this.Palette = Palettes.First(x => x.PaletteScheme == currentPaletteChoice);

            // Order matters: the standard-marker map is needed by GetMarkersFromIsi, and
            // ClearMarkersGraphData resets the clock to the file timestamp before the 1 ms advance
            // (timestamp 10:00:00.000 becomes 10:00:00.001). At frame 0 this call only creates
            // marker objects and records no samples.
            FillStandardMarkers(Image);
            ClearMarkersGraphData();
            GetMarkersFromIsi(_currentFrameIndex, Image, milliseconds:1, calculateMarkers: true);

            // First throws InvalidOperationException if the image's saturation type or alarm mode
            // has no matching entry.
            this.Saturation = Saturations.First(x => x.Type == _radiometricPalette.Palette.SaturationColorType);
            this.TemperatureAlarm = TemperatureAlarms.First(x => x.Mode == _radiometricPalette.Palette.ColorAlarm.AlarmMode);
            var alarmColor = _attributes.Palette.IsothermSettings.IsothermColor;
            this.AlarmColor = System.Windows.Media.Color.FromArgb(alarmColor.A, alarmColor.R, alarmColor.G, alarmColor.B);
            // Limits are kept in the current TempUnit; the PropertyChanged handler recomputes them
            // when the unit changes.
            this.MinRange = _radiometricPalette.PaletteLimits.Min.GetAs(TempUnit);
            this.MaxRange = _radiometricPalette.PaletteLimits.Max.GetAs(TempUnit);
            this.MinCalibrationRange = _radiometricPalette.PaletteLimits.Min.GetAs(TempUnit);
            this.MaxCalibrationRange = _radiometricPalette.PaletteLimits.Max.GetAs(TempUnit);
            // Either the movie's own file name or a temporary AVI written from the embedded blob.
            this.AviFilePath = TryConvertToAvi(Movie);
            // Cleared last so a freshly loaded file counts as unmodified; LoadVideo reads this
            // flag to decide whether the initial image must be unloaded.
            this.MarkersChanged = false;
        }

        public event EventHandler SourceSeek;
        /// <summary>
        /// Raises SourceSeek with empty arguments; no code in this class calls it.
        /// </summary>
        public virtual void OnSourceSeek()
        {
            SourceSeek?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler SourceFinished;
        /// <summary>
        /// Raises SourceFinished with empty arguments; no code in this class calls it.
        /// </summary>
        public virtual void OnSourceFinished()
        {
            SourceFinished?.Invoke(this, EventArgs.Empty);
        }


        public IsiImage Image { get; private set; }
        public IRMovie Movie { get; private set; }
        /// <summary>
        /// Set once in the constructor and compared with Title by LoadVideo to tell whether the
        /// source shows the file it was built with.
        /// </summary>
        public string InitialTitle { get; private set; }
        /// <summary>
        /// Cached copy of the first file; LoadVideo may replace it with a reloaded copy or set it
        /// to null so the next return reloads from disk.
        /// </summary>
        public IsiImage InitialImage { get; private set; }
        public string Title { get; private set; }
        public string AviFilePath { get; private set; }

        /// <summary>
        /// Set from outside; BinarySearchOnFrameMap accepts positions after the last frame's
        /// reading only up to this value.
        /// </summary>
        public int MediaTotalDuration { get; set; }
        public int CurrentFrameIndex
        {
            get { return _currentFrameIndex; }
        }
        /// <summary>
        /// Distinct frame indices rendered since the last InitializeSource, in the order first
        /// visited.
        /// </summary>
        public IList<int> CurrentIndexList { get; private set; }
        public bool IsLastVideoFrame
        {
            // Compares against the last frame-map index, so it depends on _currentFrameIndex being
            // clamped by GetFrameBitmap.
            get { return _currentFrameIndex == _frameMap.Length - 1; }
        }

        public bool IsFirstVideoFrame
        {
            get { return _currentFrameIndex == 0; }
        }

        #region IrImageSource overrides
        public override string Subwindow
        {
            // Text shows size, frame rate and the palette range rounded to whole numbers, e.g.
            // MinRange -20.4 and MaxRange 119.6 give "(-20..120)". The setter ignores values.
            get { return $"{this.Width}x{this.Height} @ {Movie.GetFramesPerSecond()}, ({MinRange:F0}..{MaxRange:F0})"; }
            set { }
        }

        public override string CalibrationRange
        {
            // Same text as Subwindow; the setter ignores values.
            get { return $"{this.Width}x{this.Height} @ {Movie.GetFramesPerSecond()}, ({MinRange:F0}..{MaxRange:F0})"; }
            set { }
        }

        /// <summary>
        /// Each list has exactly one entry, so the selectors offer only the current movie's range.
        /// </summary>
        public override IEnumerable<string> Subwindows => new[] { CalibrationRange };
        public override IEnumerable<string> CalibrationRanges => new[] { CalibrationRange };
        /// <summary>
        /// Emissivity, background temperature and transmission come from the image info; setters
        /// ignore input, so these follow the file, with BackgroundTemp converted to TempUnit.
        /// </summary>
        public override double Emissivity { get { return (double)((IImageInfo)Image).Emissivity.Value; } set { } }
        public override double BackgroundTemp { get { return ((IImageInfo)Image).BackgroundTemp.GetAs(TempUnit); } set { } }
        public override double Transmission { get { return (double)((IImageInfo)Image).Transmission.Value; } set { } }
        public override int AutoFocus { set { } }

        #endregion

        /// <summary>
        /// Matches titles ending in an underscore, four digits, an underscore, three digits and
        /// is3, e.g. "run_0001_002.is3".
        /// </summary>
        public bool IsContinuous
        {
            get { return Regex.IsMatch(Title, @"_\d\d\d\d_\d\d\d.is3$"); }
        }

        public bool HasNextVideo
        {
            // False for non-continuous titles, since DetermineVideoName returns null for them.
            get
            {
                var nextName = DetermineVideoName(1);
                return !string.IsNullOrEmpty(nextName) && File.Exists(nextName);
            }
        }

        public bool HasPreviousVideo
        {
            // A file numbered _001 has no previous file, because DetermineVideoName returns null
            // for index 0.
            get
            {
                var previousName = DetermineVideoName(-1);
                return !string.IsNullOrEmpty(previousName) && File.Exists(previousName);
            }
        }

        /// <summary>
        /// True only while LoadVideo's continuation re-runs InitializeSource.
        /// </summary>
        public bool IsLoadingVideo { get; private set; }

        public DateTime StartVideoTime
        {
            get { return _startVideoTime; }
            set { _startVideoTime = value; }
        }

        public override bool IsFusion { get { return true; } }
        public override bool ShowStreamSelect { get { return false; } }
        public override bool SupportsMultiSharpCapture { get { return true; } }
        public override bool SupportsAutocapture { get { return true; } }
        public override bool SupportsIRFusionBlending
        {
            // Defers to the base class value.
            get { return SupportsIRFusionBlending_internal; }
        }

        #region Private Methods
        /// <summary>
        /// When TempUnit changes, the stored palette limits are re-read and converted, and
        /// CalibrationRange and BackgroundTemp are re-announced because their text and values
        /// depend on the unit.
        /// </summary>
        private void IsiImageSource_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TempUnit))
            {
                this.MinRange = _radiometricPalette.PaletteLimits.Min.GetAs(TempUnit);
                this.MaxRange = _radiometricPalette.PaletteLimits.Max.GetAs(TempUnit);
                this.MinCalibrationRange = _radiometricPalette.PaletteLimits.Min.GetAs(TempUnit);
                this.MaxCalibrationRange = _radiometricPalette.PaletteLimits.Max.GetAs(TempUnit);
                RaisePropertyChanged(nameof(CalibrationRange));
                RaisePropertyChanged(nameof(BackgroundTemp));
            }
        }

        /// <summary>
        /// Mirrors edits of Markers into the image's marker collection: removed items delete their
        /// IrMarker, added items create a new image marker of the same shape and name. Pixel
        /// coordinates are truncated to int. Any change sets MarkersChanged.
        /// </summary>
        private void Markers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var markersCollection = (Image as OANemesisImage).GetMarkersCollection();

            if (e.OldItems != null)
            {
                // Cast throws if an item is not a Marker.
                foreach (var m in e.OldItems.Cast<Markers.Marker>())
                {
                    markersCollection.DeleteMarker((Thermography.IRAccess.IRMarker)m.IrMarker);
                }
            }

            if (e.NewItems != null)
            {
                foreach (var m in e.NewItems.Cast<Markers.Marker>())
                {
                    if (m is Markers.PointMarker)
                    {
                        var mk = m as Markers.PointMarker;
                        // A point is passed as a 1x1 rectangle at its center pixel.
                        var rec = new System.Drawing.Rectangle((int)mk.CenterPixel.X, (int)mk.CenterPixel.Y, 1, 1);
                        markersCollection.CreatePointRectEllipseMarker(IR_MARKER_TYPE.POINT, rec, m.Name, true, false);
                    }
                    else if (m is Markers.LineMarker)
                    {
                        var mk = m as Markers.LineMarker;
                        var start = new System.Drawing.Point((int)mk.UpperLeftPixel.X, (int)mk.UpperLeftPixel.Y);
                        var finish = new System.Drawing.Point((int)mk.LowerRightPixel.X, (int)mk.LowerRightPixel.Y);
                        markersCollection.CreateLineMarker(start, finish, m.Name, true, false);
                    }
                    else if (m is Markers.RectangleMarker)
                    {
                        var mk = m as Markers.RectangleMarker;
                        // Width and height are corner differences, e.g. corners (10,20) and
                        // (50,60) give a 40x40 rectangle at (10,20).
                        var rec = new System.Drawing.Rectangle(
                            (int)mk.UpperLeftPixel.X,
                            (int)mk.UpperLeftPixel.Y,
                            (int)mk.LowerRightPixel.X - (int)mk.UpperLeftPixel.X,
                            (int)mk.LowerRightPixel.Y - (int)mk.UpperLeftPixel.Y);
                        markersCollection.CreatePointRectEllipseMarker(IR_MARKER_TYPE.RECTANGLE, rec, m.Name, true, false);

                    }
                    else if (m is Markers.EllipseMarker)
                    {
                        var mk = m as Markers.EllipseMarker;
                        var rec = new System.Drawing.Rectangle(
                            (int)mk.UpperLeftPixel.X,
                            (int)mk.UpperLeftPixel.Y,
                            (int)mk.LowerRightPixel.X - (int)mk.UpperLeftPixel.X,
                            (int)mk.LowerRightPixel.Y - (int)mk.UpperLeftPixel.Y);
                        markersCollection.CreatePointRectEllipseMarker(IR_MARKER_TYPE.ELLIPSE, rec, m.Name, true, false);

                    }
                    else if (m is Markers.PolygonMarker)
                    {
                        var mk = m as Markers.PolygonMarker;
                        // Each polygon vertex is copied into a drawing point.
                        var pts = new List<System.Drawing.Point>();
                        foreach (var pt in mk.Pixels)
                        {
                            pts.Add(new System.Drawing.Point(pt.X, pt.Y));
                        }
                        markersCollection.CreatePolygonMarker(pts.ToArray(), m.Name, true, false);
                    }
                }
            }

            // Set even when the change held no items of a known shape.
            this.MarkersChanged = true;
        }

        /// <summary>
        /// Attached to ColorChanged and ShapeChanged of markers created from the file, so edits
        /// made on a marker also count as changes.
        /// </summary>
        private void Marker_Changed(object sender, EventArgs e)
        {
            this.MarkersChanged = true;
        }

        /// <summary>
        /// Renders the frame at a millisecond position: picks and clamps the frame index, writes
        /// all display settings into the image attributes, updates marker samples and positions,
        /// then draws the overlays and applies BlendingLevel as opacity. The settings are written
        /// on every call, so property changes take effect on the next render.
        /// </summary>
        public Bitmap GetFrameBitmap(int milliseconds, bool calculateMarkers)
        {
            // Only the upper bound is clamped here; a position past the last entry stays on the
            // last frame.
            _currentFrameIndex = Math.Min(GetFrameMapIndexFromMilliseconds(milliseconds), _frameMap.Length - 1);
            if (!CurrentIndexList.Contains(_currentFrameIndex)) CurrentIndexList.Add(_currentFrameIndex);
            Image.MovieFrameIndex = _currentFrameIndex;
            // For frames past the first, the requested position is remembered in
            // _lastMilliseconds.
            if (_currentFrameIndex > 0)
            {
                if (milliseconds == 0 && _lastMilliseconds > 0)
                {
                    milliseconds = _lastMilliseconds;
                }
                else
                {
                    _lastMilliseconds = milliseconds;
                }
            }

            // Indexer throws KeyNotFoundException if Palette is not an allowed scheme.
            _radiometricPalette.ColorScheme = _allowedColorSchemes[this.Palette.PaletteScheme];

            _attributes.Palette.Settings.AutoscaleMode = this.IsAutoScale;
            _attributes.Palette.Settings.EnableSaturationColors(this.Saturation.Type != PaletteSaturationType.None);

            // With saturation type None the colors are left as they were, only disabled.
            switch (this.Saturation.Type)
            {
                case PaletteSaturationType.Standard:
                    _attributes.Palette.Settings.SelectStdSaturationColors();
                    break;
                case PaletteSaturationType.BlueRed:
                    _attributes.Palette.Settings.SetSaturationColors(System.Drawing.Color.Blue, System.Drawing.Color.Red);
                    break;
                case PaletteSaturationType.BlackWhite:
                    _attributes.Palette.Settings.SetSaturationColors(System.Drawing.Color.Black, System.Drawing.Color.White);
                    break;
            }

            // Isotherms are enabled only in Isotherm mode, but the alarm boundaries and color are
            // written every time.
            _attributes.Palette.EnableIsotherms(TemperatureAlarm.Mode == ColorAlarmMode.Isotherm);
            _attributes.Palette.IsothermSettings.TempRange.SetLowBoundaryTemp(AlarmLowRange);
            _attributes.Palette.IsothermSettings.TempRange.SetHighBoundaryTemp(AlarmHighRange);
            _attributes.Palette.IsothermSettings.IsothermColor = System.Drawing.Color.FromArgb(AlarmColor.A, AlarmColor.R, AlarmColor.G, AlarmColor.B);

            // In manual scale LowRange and HighRange are in TempUnit and converted to Celsius for
            // the palette, e.g. Fahrenheit 32 and 212 become 0 and 100 °C. In autoscale
            // GetMarkersFromIsi sets the range from the hottest and coldest points instead.
            if (!IsAutoScale)
            {
                var metricCelsius = TemperatureUnit.Celsius;
                switch (TempUnit)
                {
                    case TemperatureUnit.Fahrenheit:
                        metricCelsius = TemperatureUnit.Fahrenheit;
                        break;
                    case TemperatureUnit.Kelvin:
                        metricCelsius = TemperatureUnit.Kelvin;
                        break;
                }

                _attributes.Palette.Settings.TempRange.SetLowBoundaryTemp(
                    new Temperature(metricCelsius, LowRange).GetAs(TemperatureUnit.Celsius));
                _attributes.Palette.Settings.TempRange.SetHighBoundaryTemp(
                    new Temperature(metricCelsius, HighRange).GetAs(TemperatureUnit.Celsius));
            }

            // calculates markers data; since I could not find an API for immediately getting this data
            // I just read markers as if I am reading regular video frames.
            GetMarkersFromIsi(_currentFrameIndex, Image, milliseconds: milliseconds, calculateMarkers: calculateMarkers);

            // The first call takes the returned array; later calls refill the same array by
            // reference.
            if (frameArray == null)
            {
                frameArray = Movie.GetOverlays(_currentFrameIndex, OverlayFrameChoice.ALL,
                    new System.Drawing.Rectangle(), TempUnit);
            }
            else
            {
                Movie.GetOverlays(_currentFrameIndex, OverlayFrameChoice.ALL,
                    new System.Drawing.Rectangle(), ref frameArray, TempUnit);
            }

            // Only the first overlay frame is used; if it is not a Bitmap, SetImageOpacity gets
            // null and returns null.
            var bitmapImage = frameArray[0].OverlayImage as Bitmap;
            // BlendingLevel runs 0 to 255 and is scaled to 0 to 1, e.g. 128 gives about 0.502.
            return SetImageOpacity(bitmapImage, (float)(this.BlendingLevel / 255.0)) as Bitmap;
        }

        /// <summary>
        /// Draws the image onto a new bitmap of the same size through a color matrix whose alpha
        /// scale (Matrix33) is the opacity, leaving the input untouched. Any exception, including a
        /// null image, returns null.
        /// </summary>
        public Image SetImageOpacity(Image image, float opacity)
        {
            try
            {
                //create a Bitmap the size of the image provided  
                Bitmap bmp = new Bitmap(image.Width, image.Height);

                //create a graphics object from the image  
                using (Graphics gfx = Graphics.FromImage(bmp))
                {
                    //create a color matrix object  
                    ColorMatrix matrix = new ColorMatrix();

                    //set the opacity  
                    matrix.Matrix33 = opacity;

                    //create image attributes  
                    ImageAttributes attributes = new ImageAttributes();

                    //set the color(opacity) of the image  
                    attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                    //now draw the image  
                    gfx.DrawImage(image, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                }
                // The caller owns the new bitmap.
                return bmp;
            }
            catch (Exception)
            {
                return null;

            }
        }


        public int GetFrameMapIndexFromMilliseconds(int milliseconds)
        {
            // Position 0 maps to frame 0 without searching.
            if (milliseconds == 0) return 0;
            return BinarySearchOnFrameMap(milliseconds);
        }

        public int GetFrameMilliseconds(int frameIndex)
        {
            // Clamps to the frame-map range, e.g. -3 becomes 0; frame 0 reports 0 ms whatever its
            // reading, matching the 0 to 0 mapping above.
            frameIndex = Math.Max(0, frameIndex);
            frameIndex = Math.Min(frameIndex, _frameMap.Length - 1);
            return frameIndex == 0 ? 0 : _frameMap[frameIndex].GetMSReading();
        }

        public void SaveFrameIS2(int milliseconds, bool calculateMarkers, string filename, bool showProgressBar)
        {
            // The loadable object seen as a movie object, which offers the export.
            var iso = Image.LoadableObject as IRMovieObject;

            // Renders first, which also moves _currentFrameIndex and pushes current settings, so
            // the export uses the rendered frame's index and its blended bitmap.
            var bitmap = GetFrameBitmap(milliseconds, calculateMarkers);
            iso.ExportIS2(this._currentFrameIndex, bitmap, filename, showProgressBar);
        }

        /// <summary>
        /// Writes each control marker's color text into the config of its image marker: the four
        /// standard markers are matched by marker class, user-defined ones by name.
        /// GetMarkersFromIsi reads this text back with the WPF color converter.
        /// </summary>
        public void SaveMarkersColors()
        {
            var markersCollection = (Image as OANemesisImage).GetMarkersCollection();
            var marker = markersCollection.GetStdMarker(IR_MARKER_TYPE.STD_HOTTEST_POINT);
            var mm = Markers.FirstOrDefault(m => m is Markers.HotPointMarker);
            if (mm != null) SaveMarkerColor(marker, mm.Color.ToString());

            marker = markersCollection.GetStdMarker(IR_MARKER_TYPE.STD_COLDEST_POINT);
            mm = Markers.FirstOrDefault(m => m is Markers.ColdPointMarker);
            if (mm != null) SaveMarkerColor(marker, mm.Color.ToString());

            marker = markersCollection.GetStdMarker(IR_MARKER_TYPE.STD_CENTER_POINT);
            mm = Markers.FirstOrDefault(m => m is Markers.CenterPointMarker);
            if (mm != null) SaveMarkerColor(marker, mm.Color.ToString());

            marker = markersCollection.GetStdMarker(IR_MARKER_TYPE.STD_CENTER_BOX);
            mm = Markers.FirstOrDefault(m => m is Markers.CenterBoxMarker);
            if (mm != null) SaveMarkerColor(marker, mm.Color.ToString());

            // User-defined markers are matched by Name, taking the first control marker with that
            // name.
            var userDefinedCount = markersCollection.GetUserDefinedMarkerCount();
            for (int i = 0; i < userDefinedCount; i++)
            {
                var marker2 = markersCollection.GetUserDefinedMarkerByIndex(i);

                var mm2 = Markers.FirstOrDefault(m => m.Name == marker2.Name);
                if (mm2 != null) SaveMarkerColor(marker2, mm2.Color.ToString());
            }
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Resets the clock to the file timestamp before the base clears the series, so sample
        /// times restart from the file's start.
        /// </summary>
        public override void ClearMarkersGraphData()
        {
            StartVideoTime = _attributes.Timestamp;
            base.ClearMarkersGraphData();
        }

        /// <summary>
        /// Loads the neighbouring file (indexIncrement +1 or -1) on a background task, then swaps
        /// it in on the caller's synchronization context. FromCurrentSynchronizationContext throws
        /// InvalidOperationException when the calling thread has no context, so call it from the UI
        /// thread.
        /// </summary>
        public void LoadVideo(int indexIncrement, Action onLoadSuccess, Action onLoadFailure, bool showProgressBar)
        {
            Task.Factory.StartNew(() =>
                {
                    var nextName = DetermineVideoName(indexIncrement);
                    // When the target is the file this source was built with, the cached
                    // InitialImage is returned instead of loading again.
                    var isCurrentSet = Path.GetFileName(nextName) == InitialTitle;
                    if (!isCurrentSet || InitialImage == null)
                    {
                        var isource = ImageLoader.LoadImage(nextName, showProgressBarSpecific:showProgressBar);
                        // Reloading the initial file after its cache was cleared makes the result
                        // the new cache.
                        if (isCurrentSet)
                        {
                            InitialImage = isource;
                        }
                        return isource;
                    }
                    return InitialImage;
                })
                .ContinueWith(t =>
                 {
                     // A null result calls the failure callback and leaves the current image and
                     // markers unchanged.
                     if (t.Result == null)
                     {
                         onLoadFailure();
                         return;
                     }

                     ClearMarkersGraphData();
                     var oldImage = Image;
                     var unloadImage = false;
                     // The old image is unloaded if it is not the initial file; the initial file
                     // is unloaded and its cache dropped only when it is dirty or its markers were
                     // edited.
                     if (this.Title != InitialTitle)
                     {
                         unloadImage = true;
                     }
                     else if (InitialImage.Dirty || MarkersChanged)
                     {
                         unloadImage = true;
                         InitialImage = null;
                     }
                     // Detached so that clearing the list does not delete markers from the old
                     // image and the new file's markers are not created again in the new image.
                     this.Markers.CollectionChanged -= Markers_CollectionChanged;
                     this.Markers.Clear();
                     IsLoadingVideo = true;
                     InitializeSource(t.Result);
                     IsLoadingVideo = false;
                     RaisePropertyChanged(nameof(Image));
                     this.Markers.CollectionChanged += Markers_CollectionChanged;

                     // The old file's IS3 reader is closed whether or not the image is unloaded.
                     var isFileEx = oldImage.LoadableObject.File as IRFileExObject;
                     if (isFileEx != null)
                     {
                         isFileEx.CloseIS3Reader();
                     }

                     if (unloadImage)
                     {
                         ImageLoader.UnloadImage(oldImage);
                     }

                     onLoadSuccess();
                 }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Caches the image's four standard markers by type; Dictionary.Add throws on a repeated
        /// call without a new dictionary, which is why one is created here each time.
        /// </summary>
        private void FillStandardMarkers(IsiImage image)
        {
            var markersCollection = (image as OANemesisImage).GetMarkersCollection();

            var hotPoint = markersCollection.GetStdMarker(IR_MARKER_TYPE.STD_HOTTEST_POINT);
            var coldPoint = markersCollection.GetStdMarker(IR_MARKER_TYPE.STD_COLDEST_POINT);
            var centerPoint = markersCollection.GetStdMarker(IR_MARKER_TYPE.STD_CENTER_POINT);
            var centerBox = markersCollection.GetStdMarker(IR_MARKER_TYPE.STD_CENTER_BOX);

            _standardMarkersMap = new Dictionary<IR_MARKER_TYPE, IRMarker>();
            _standardMarkersMap.Add(IR_MARKER_TYPE.STD_HOTTEST_POINT, hotPoint);
            _standardMarkersMap.Add(IR_MARKER_TYPE.STD_COLDEST_POINT, coldPoint);
            _standardMarkersMap.Add(IR_MARKER_TYPE.STD_CENTER_POINT, centerPoint);
            _standardMarkersMap.Add(IR_MARKER_TYPE.STD_CENTER_BOX, centerBox);

        }

        /// <summary>
        /// Finds the frame-map index whose reading is at most key and below the next entry's
        /// reading. Readings [0,33,66,100] and key 50: index 1 gives 33 ≤ 50 &lt; 66, so 1. Key 120
        /// with MediaTotalDuration 130 narrows to index 3, where begin equals end and 100 ≤ 120 ≤
        /// 130, so 3. If no test succeeds, the last probed index is returned, and an empty map
        /// gives 0.
        /// </summary>
        private int BinarySearchOnFrameMap(int key)
        {
            int begin;
            int end;
            int index = 0;
            int prevIndex = 0;
            int nextMS = 0;
            int frameMapCount = _frameMap.Length;
            bool found = false;

            begin = 0;
            end = frameMapCount - 1;
            while (!found && begin <= end)
            {
                index = begin + ((end - begin) / 2);
                // Holds the following index, pulled back to the last index at the end of the map,
                // where the next reading then equals the current one.
                prevIndex = (index + 1);
                nextMS = _frameMap[index].GetMSReading();
                if (prevIndex >= frameMapCount) prevIndex = index;
                int nextIndex = _frameMap[prevIndex].GetMSReading();
                if (nextMS == key)
                {
                    found = true;
                }
                else if (nextMS <= key && key < nextIndex)
                {
                    found = true;
                }
                else if (begin == end && nextMS <= key && key <= MediaTotalDuration)
                {
                    found = true;
                }
                else
                {
                    if (key < nextMS)
                    {
                        end = index - 1;
                    }
                    else if (key > nextMS)
                    {
                        begin = index + 1;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Returns the movie's file name if it has one; otherwise writes the embedded blob to a
        /// temp path with an .avi extension and returns that path, or null if writing fails.
        /// Without a name or a blob it returns the empty or null name.
        /// </summary>
        private string TryConvertToAvi(IRMovie movie)
        {
            if (movie == null) return null;
            var filename = movie.GetMovieFileName();
            if (string.IsNullOrEmpty(filename))
            {
                Size size = new Size();
                var blob = movie.GetMovieBlob(ref size);
                if (blob != null)
                {
                    // GetTempFileName creates an empty .tmp file; the AVI is written to a separate
                    // path derived from it.
                    var tempFile = Path.GetTempFileName();
                    var oldExtension = Path.GetExtension(tempFile);
                    var newFileName = tempFile.Replace(oldExtension, ".avi");
                    try
                    {
                        File.WriteAllBytes(newFileName, blob);
                        return newFileName;
                    }
                    catch { return null; }
                }
            }

            return filename;
        }

        /// <summary>
        /// Builds or updates control markers from the image markers at a frame: hottest and coldest
        /// points always, centre point, centre box and user-defined markers only when
        /// calculateMarkers is true. Absent markers are created with their saved color and added;
        /// existing ones get a sample at the clock time and a new position, but only past frame 0.
        /// </summary>
        private void GetMarkersFromIsi(int frameIndex, IsiImage image, int milliseconds, bool calculateMarkers = true)
        {
           
            // The clock accumulates rather than being set: starting at 10:00:00.000, calls with 1,
            // 500 and 1000 give 10:00:00.001, 10:00:00.501 and 10:00:01.501.
            if (calculateMarkers)
                StartVideoTime = StartVideoTime.AddMilliseconds(milliseconds);
            var frameTime = StartVideoTime;
            var markersCollection = (image as OANemesisImage).GetMarkersCollection();

            string color = string.Empty;
            int colorLength = 0;

            var marker = _standardMarkersMap[IR_MARKER_TYPE.STD_HOTTEST_POINT];
            double avgTemp = marker.GetAvgTemp(frameIndex, TempUnit);
            USER_DEFINED_MARKER_POINT markerPoint = ((IRMarker_Implementation)marker).State as USER_DEFINED_MARKER_POINT;
            var hotPointMarker = new Markers.HotPointMarker(marker.Name);
            hotPointMarker.CenterPixel = new System.Windows.Point((double)markerPoint.markerPixelIndex.X, (double)markerPoint.markerPixelIndex.Y);
            if (!Markers.Any(m => m.Name == hotPointMarker.Name))
            {
                // Saved "MarkerColor" text is parsed by the WPF color converter; without it the
                // defaults are red for hottest, blue for coldest, silver for centre point and box,
                // and the marker manager's next color for user-defined markers.
                color = ((IRMarker_Implementation)marker).ConfigData.GetConfigItemData("MarkerColor", ref colorLength);
                hotPointMarker.Color = !string.IsNullOrEmpty(color) ? (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color) : System.Windows.Media.Colors.Red;
                this.Markers.Add(hotPointMarker);
                hotPointMarker.ColorChanged += Marker_Changed;
            }
            else if (frameIndex > 0)
            {
                if (calculateMarkers)
                    AddToCollection(Markers.Single(m => m.Name == hotPointMarker.Name).AvgTemperaturesData, frameTime, avgTemp);
                ((Markers.HotPointMarker)Markers.Single(m => m.Name == hotPointMarker.Name)).OnCenterPixelChanged(markerPoint.markerPixelIndex.X, markerPoint.markerPixelIndex.Y);
            }


            marker = _standardMarkersMap[IR_MARKER_TYPE.STD_COLDEST_POINT];
            var coldTemp = marker.GetAvgTemp(frameIndex, TempUnit);
            markerPoint = ((IRMarker_Implementation)marker).State as USER_DEFINED_MARKER_POINT;
            var coldPointMarker = new Markers.ColdPointMarker(marker.Name);
            coldPointMarker.CenterPixel = new System.Windows.Point((double)markerPoint.markerPixelIndex.X, (double)markerPoint.markerPixelIndex.Y);
            if (!Markers.Any(m => m.Name == coldPointMarker.Name))
            {
                color = ((IRMarker_Implementation)marker).ConfigData.GetConfigItemData("MarkerColor", ref colorLength);
                coldPointMarker.Color = !string.IsNullOrEmpty(color) ? (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color) : System.Windows.Media.Colors.Blue;
                this.Markers.Add(coldPointMarker);
                coldPointMarker.ColorChanged += Marker_Changed;
            }
            else if (frameIndex > 0)
            {
                if (calculateMarkers)
                    AddToCollection(Markers.Single(m => m.Name == coldPointMarker.Name).AvgTemperaturesData, frameTime, coldTemp);
                ((Markers.ColdPointMarker)Markers.Single(m => m.Name == coldPointMarker.Name)).OnCenterPixelChanged(markerPoint.markerPixelIndex.X, markerPoint.markerPixelIndex.Y);
            }

            // update high/low range
            if (IsAutoScale)
            {
                _attributes.Palette.Settings.TempRange.SetLowBoundaryTemp(
                    new Temperature(TempUnit, coldTemp).GetAs(TemperatureUnit.Celsius));
                _attributes.Palette.Settings.TempRange.SetHighBoundaryTemp(
                    new Temperature(TempUnit, avgTemp).GetAs(TemperatureUnit.Celsius));
                this.LowRange = coldTemp;
                this.HighRange = avgTemp;
            }

            // Without calculateMarkers the centre, box and user-defined markers are neither
            // sampled nor created.
            if (!calculateMarkers) return;

            marker = _standardMarkersMap[IR_MARKER_TYPE.STD_CENTER_POINT];
            var centerTemp = marker.GetAvgTemp(frameIndex, TempUnit); ;
            markerPoint = ((IRMarker_Implementation)marker).State as USER_DEFINED_MARKER_POINT;
            var centerPointMarker = new Markers.CenterPointMarker(marker.Name);
            centerPointMarker.CenterPixel = new System.Windows.Point((double)markerPoint.markerPixelIndex.X, (double)markerPoint.markerPixelIndex.Y);
            if (!Markers.Any(m => m.Name == centerPointMarker.Name))
            {
                color = ((IRMarker_Implementation)marker).ConfigData.GetConfigItemData("MarkerColor", ref colorLength);
                centerPointMarker.Color = !string.IsNullOrEmpty(color) ? (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color) : System.Windows.Media.Colors.Silver;
                this.Markers.Add(centerPointMarker);
                centerPointMarker.ColorChanged += Marker_Changed;
            }
            else if (frameIndex > 0)
            {
                AddToCollection(Markers.Single(m => m.Name == centerPointMarker.Name).AvgTemperaturesData, frameTime, centerTemp);
                ((Markers.CenterPointMarker)Markers.Single(m => m.Name == centerPointMarker.Name)).OnCenterPixelChanged(markerPoint.markerPixelIndex.X, markerPoint.markerPixelIndex.Y);
            }

            marker = _standardMarkersMap[IR_MARKER_TYPE.STD_CENTER_BOX];
            var boxTemp = marker.GetAvgTemp(frameIndex, TempUnit);
            var minBoxTemp = marker.GetMinTemp(frameIndex, TempUnit);
            var maxBoxTemp = marker.GetMaxTemp(frameIndex, TempUnit);
            var boxTempStdDeviation = marker.GetStdDev(frameIndex, TempUnit);
            USER_DEFINED_MARKER_RECTANGLE markerPoints = ((IRMarker_Implementation)marker).State as USER_DEFINED_MARKER_RECTANGLE;
            var centerBoxMarker = new Markers.CenterBoxMarker(marker.Name);
            centerBoxMarker.UpperLeftPixel = new System.Windows.Point((double)markerPoints.markerPixelIndexUL.X, (double)markerPoints.markerPixelIndexUL.Y);
            centerBoxMarker.LowerRightPixel = new System.Windows.Point((double)markerPoints.markerPixelIndexLR.X, (double)markerPoints.markerPixelIndexLR.Y);
            if (!Markers.Any(m => m.Name == centerBoxMarker.Name))
            {
                color = ((IRMarker_Implementation)marker).ConfigData.GetConfigItemData("MarkerColor", ref colorLength);
                centerBoxMarker.Color = !string.IsNullOrEmpty(color) ? (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color) : System.Windows.Media.Colors.Silver;
                this.Markers.Add(centerBoxMarker);
                centerBoxMarker.ColorChanged += Marker_Changed;
            }
            else if (frameIndex > 0)
            {
                // The box's five series are added only if the average series lacks this time,
                // keeping them aligned; AddToCollection also skips repeated times.
                if (!Markers.Single(m => m.Name == centerBoxMarker.Name).AvgTemperaturesData.XValues.Contains(frameTime))
                {
                    AddToCollection(Markers.Single(m => m.Name == centerBoxMarker.Name).AvgTemperaturesData, frameTime, boxTemp);
                    AddToCollection(((Markers.CenterBoxMarker)Markers.Single(m => m.Name == centerBoxMarker.Name)).MinTemperaturesData, frameTime, minBoxTemp);
                    AddToCollection(((Markers.CenterBoxMarker)Markers.Single(m => m.Name == centerBoxMarker.Name)).MaxTemperaturesData, frameTime, maxBoxTemp);
                    AddToCollection(((Markers.CenterBoxMarker)Markers.Single(m => m.Name == centerBoxMarker.Name)).MinMaxTemperaturesData, frameTime, minBoxTemp, maxBoxTemp);
                    AddToCollection(((Markers.CenterBoxMarker)Markers.Single(m => m.Name == centerBoxMarker.Name)).StandardDeviationsData, frameTime, boxTempStdDeviation);
                }
                ((Markers.CenterBoxMarker)Markers.Single(m => m.Name == centerBoxMarker.Name)).OnBoundsChanged(
                    (int)centerBoxMarker.UpperLeftPixel.X, (int)centerBoxMarker.UpperLeftPixel.Y, 
                    (int)centerBoxMarker.LowerRightPixel.X, (int)centerBoxMarker.LowerRightPixel.Y);
            }

            // User-defined markers are matched by name: existing ones get a fresh IrMarker
            // reference and, past frame 0 and at a new time, samples appended at the end; new ones
            // are created by shape type.
            var userDefinedCount = markersCollection.GetUserDefinedMarkerCount();
            for (int i = 0; i < userDefinedCount; i++)
            {
                Markers.Marker markerForControl = null;
                marker = markersCollection.GetUserDefinedMarkerByIndex(i);
                var userDefinedMarker = marker as IRMarker2;
                var markerPointWrapper = ((IRMarker_Implementation)marker).State as USER_DEFINED_MARKER_WRAPPER;
                var correspondingMarkerOnGraph = Markers.FirstOrDefault(m => m.Name == marker.Name);
                if (correspondingMarkerOnGraph != null)
                {
                    correspondingMarkerOnGraph.IrMarker = userDefinedMarker;
                    if (frameIndex > 0 && !correspondingMarkerOnGraph.AvgTemperaturesData.XValues.Contains(frameTime))
                    {
                        double avgTempUserDefined = marker.GetAvgTemp(frameIndex, TempUnit);
                        correspondingMarkerOnGraph.AvgTemperaturesData.Append(frameTime, avgTempUserDefined);

                        // Point markers record only the average; other shapes also record minimum,
                        // maximum, min-max band and standard deviation.
                        if (!(correspondingMarkerOnGraph is Markers.PointMarker))
                        {
                            var minTempUserDefined = marker.GetMinTemp(frameIndex, TempUnit);
                            var maxTempUserDefined = marker.GetMaxTemp(frameIndex, TempUnit);
                            var boxTempStdDeviationUserDefined = marker.GetStdDev(frameIndex, TempUnit);
                            correspondingMarkerOnGraph.MaxTemperaturesData.Append(frameTime, maxTempUserDefined);
                            correspondingMarkerOnGraph.MinTemperaturesData.Append(frameTime, minTempUserDefined);
                            correspondingMarkerOnGraph.MinMaxTemperaturesData.Append(frameTime, minTempUserDefined, maxTempUserDefined);
                            correspondingMarkerOnGraph.StandardDeviationsData.Append(frameTime, boxTempStdDeviationUserDefined);
                        }
                    }
                }
                else
                {
                    if (marker.Type == IR_MARKER_TYPE.POINT)
                    {
                        markerForControl = new Markers.PointMarker(marker.Name);
                        ((Markers.PointMarker)markerForControl).CenterPixel = new System.Windows.Point((double)markerPointWrapper.markerPoint.markerPixelIndex.X, (double)markerPointWrapper.markerPoint.markerPixelIndex.Y);
                    }
                    else if (marker.Type == IR_MARKER_TYPE.LINE)
                    {
                        markerForControl = new Markers.LineMarker(marker.Name);
                        ((Markers.LineMarker)markerForControl).UpperLeftPixel = new System.Windows.Point((double)markerPointWrapper.markerLine.markerPixelIndexStart.X, (double)markerPointWrapper.markerLine.markerPixelIndexStart.Y);
                        ((Markers.LineMarker)markerForControl).LowerRightPixel = new System.Windows.Point((double)markerPointWrapper.markerLine.markerPixelIndexFinish.X, (double)markerPointWrapper.markerLine.markerPixelIndexFinish.Y);
                    }
                    else if (marker.Type == IR_MARKER_TYPE.ELLIPSE)
                    {
                        markerForControl = new Markers.EllipseMarker(marker.Name);
                        ((Markers.EllipseMarker)markerForControl).LowerRightPixel = new System.Windows.Point((double)markerPointWrapper.markerEllipse.markerPixelIndexLR.X, (double)markerPointWrapper.markerEllipse.markerPixelIndexLR.Y);
                        ((Markers.EllipseMarker)markerForControl).UpperLeftPixel = new System.Windows.Point((double)markerPointWrapper.markerEllipse.markerPixelIndexUL.X, (double)markerPointWrapper.markerEllipse.markerPixelIndexUL.Y);
                    }
                    else if (marker.Type == IR_MARKER_TYPE.RECTANGLE)
                    {
                        markerForControl = new Markers.RectangleMarker(marker.Name);
                        ((Markers.RectangleMarker)markerForControl).LowerRightPixel = new System.Windows.Point((double)markerPointWrapper.markerRectangle.markerPixelIndexLR.X, (double)markerPointWrapper.markerRectangle.markerPixelIndexLR.Y);
                        ((Markers.RectangleMarker)markerForControl).UpperLeftPixel = new System.Windows.Point((double)markerPointWrapper.markerRectangle.markerPixelIndexUL.X, (double)markerPointWrapper.markerRectangle.markerPixelIndexUL.Y);
                    }
                    else if (marker.Type == IR_MARKER_TYPE.POLYGON)
                    {
                        markerForControl = new Markers.PolygonMarker(marker.Name);
                        ((Markers.PolygonMarker)markerForControl).Pixels = markerPointWrapper.markerPolygon.markerPixelXIndices;
                    }

                    // The length is reset before each read of the color config.
                    colorLength = 0;
                    color = ((IRMarker_Implementation)marker).ConfigData.GetConfigItemData("MarkerColor", ref colorLength);
                    markerForControl.Color = !string.IsNullOrEmpty(color) ? (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color) : MarkerManager.UseNextColor();
                    markerForControl.IrMarker = userDefinedMarker;
                    this.Markers.Add(markerForControl);
                    // Shape and color edits both mark the markers as changed.
                    markerForControl.ShapeChanged += Marker_Changed;
                    markerForControl.ColorChanged += Marker_Changed;
                }
            }
        }

        /// <summary>
        /// Keeps a series sorted by time with no repeated times: empty gets an append, a repeated
        /// time is skipped, an earlier time goes to the front, a later one to the end, otherwise it
        /// goes before the first larger time. E.g. [1s, 3s] plus 2s inserts at position 1. Only the
        /// first three cases return true; a middle insertion leaves the result false.
        /// </summary>
        private bool AddToCollection(XyDataSeries<DateTime, double> collection, DateTime frameTime, double value)
        {
            bool valueAdded = false;
            if (collection.Count == 0)
            {
                collection.Append(frameTime, value);
                valueAdded = true;
            }

            if (!valueAdded && !collection.XValues.Contains(frameTime))
            {
                if (collection.XMin.CompareTo(frameTime) > 0)
                {
                    collection.Insert(0, frameTime, value);
                    valueAdded = true;
                }

                if (!valueAdded && collection.XMax.CompareTo(frameTime) < 0)
                {
                    collection.Append(frameTime, value);
                    valueAdded = true;
                }

                if (!valueAdded)
                {
                    for (int x = 1; x < collection.XValues.Count; x++)
                    {
                        var c = collection.XValues[x];
                        if (frameTime < c)
                        {
                            collection.Insert(x, frameTime, value);
                            break;
                        }
                    }

                }
            }

            return valueAdded;
        }

        /// <summary>
        /// Same ordering rules as the one-value overload, for series holding two values per time
        /// such as the min-max band.
        /// </summary>
        private bool AddToCollection(XyyDataSeries<DateTime, double> collection, DateTime frameTime, double value1, double value2)
        {
            bool valueAdded = false;
            if (collection.Count == 0)
            {
                collection.Append(frameTime, value1, value2);
                valueAdded = true;
            }

            if (!valueAdded && !collection.XValues.Contains(frameTime))
            {
                if (collection.XMin.CompareTo(frameTime) > 0)
                {
                    collection.Insert(0, frameTime, value1, value2);
                    valueAdded = true;
                }

                if (!valueAdded && collection.XMax.CompareTo(frameTime) < 0)
                {
                    collection.Append(frameTime, value1, value2);
                    valueAdded = true;
                }

                if (!valueAdded)
                {
                    for (int x = 1; x < collection.XValues.Count; x++)
                    {
                        var c = collection.XValues[x];
                        if (frameTime < c)
                        {
                            collection.Insert(x, frameTime, value1, value2);
                            break;
                        }
                    }

                }
            }
            return valueAdded;
        }

        private void SaveMarkerColor(IRMarker marker, string colorName)
        {
            int colorLength = 0;
            // Clearing drops every config item of the marker before the color is stored under
            // "MarkerColor", the key GetMarkersFromIsi reads.
            marker.ConfigData.ClearConfig();
            marker.ConfigData.AddConfigItem("MarkerColor", colorName, ref colorLength);
        }

        /// <summary>
        /// Builds the path of a neighbouring file in a continuous sequence: "run_0001_002.is3" with
        /// +1 gives "run_0001_003.is3" in the current file's directory. Index 0 and non-continuous
        /// titles return null.
        /// </summary>
        private string DetermineVideoName(int indexIncrement)
        {
            if (IsContinuous)
            {
                var match = Regex.Match(Title, @"_(?<index>\d\d\d).is3$");
                // The base is everything before the matched "_002.is3" part.
                var titleBase = Title.Substring(0, match.Index);
                var index = int.Parse(match.Groups["index"].Value) + indexIncrement;
                if (index == 0) return null;
                var fileName = titleBase + "_" + index.ToString("000") + ".is3";
                return Path.Combine(Path.GetDirectoryName(((IIsiImageFile)Image).FileName), fileName);
            }
            else
                return null;
        }

        #endregion
    }
}
