/*
 * Represents one IR marker, either user-defined (point, rectangle, ellipse, line, polygon) or one
 * of the standard kinds, attached to a single source: the constructor fills either the image field
 * or the movie field and sets the other to null. The marker's geometry and IR parameters live in a
 * setup object in IR-sensor coordinates; bitmap coordinates are produced on demand through the
 * source's mapping methods, with point lists batched by DoIterativeMappings. Emissivity and
 * background temperature are inherited from the source while the stored emissivity is zero, and
 * become the marker's own once a setter writes a non-zero value. Temperature statistics are cached
 * in Celsius and wiped by InvalidateTempStatistics after each change to geometry, visibility or IR
 * parameters. Annotations are loaded lazily from a keyed XML config item and written back or
 * removed in PrepareForSave, while MakeOrphan detaches the marker so that most members then throw.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRImage;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IRAccess1
{
    // We don't export this type
    internal partial class IRMarkerImpl : IRMarker2
    {
        /// <summary>
        /// Still-image source; null for movie-backed markers and after MakeOrphan. Where both
        /// sources are checked in turn, the movie object is checked last, so its values win.
        /// </summary>
        private IRImgISI _irImg;
        /// <summary>
        /// Movie source; null for image-backed markers. Unlike _irImg, MakeOrphan leaves it set.
        /// </summary>
        private IRMovieObjectISI _IRMovieObject;
        /// <summary>
        /// Fixed at construction; decides which setup interface _markerSetup is cast to and whether
        /// the marker counts as standard.
        /// </summary>
        private IR_MARKER_TYPE _markerType;
        /// <summary>
        /// Holds the persisted marker state: label, visibility, emissivity, background temperature
        /// in °C and the location in sensor coordinates. Null only after MakeOrphan, which together
        /// with a null _irImg marks the marker as orphan.
        /// </summary>
        private IIRMarkerSetup _markerSetup;
        /// <summary>
        /// -1 until the first statistics refresh; GetTemperaturePixelCount treats -1 as a reason to
        /// refresh.
        /// </summary>
        private int _temperaturePixelCount;
        /// <summary>
        /// Frame the cached statistics belong to; -1 means the cache is stale. Only movie-backed
        /// markers compare it with the requested frame.
        /// </summary>
        private int _cachedFrameIndex;
        /// <summary>
        /// The cached statistics below are kept in degrees Celsius; NaN marks a value not yet
        /// computed, and conversion to the caller's unit happens on every read.
        /// </summary>
        private double _cachedMinTempC;
        private double _cachedMaxTempC;
        private Point _cachedMinLoc;
        private Point _cachedMaxLoc;
        private double _cachedAvgTempC;
        /// <summary>
        /// Kept in Celsius and converted to Fahrenheit by scaling only, see GetStdDev.
        /// </summary>
        private double _cachedStdDevC;
        /// <summary>
        /// Position of this marker's annotations item in its config data, or -1 while none has been
        /// found or created.
        /// </summary>
        private int _userAnnotationsIndex;
        /// <summary>
        /// Created on first read of Annotations; PrepareForSave writes annotations back only once
        /// this exists.
        /// </summary>
        private IRAnnotationsBlockObject _annotationsBlock;
        /// <summary>
        /// Result of _markerSetup.GetConfigData(), fetched on first use of ConfigData.
        /// </summary>
        private IConfigDataContainerIRData _configDataBlock;

        private const string EMPTY_ANNOTATIONS_BLOCK_XML = "<annotations></annotations>";
        private const string LOOKUP_KEY = "UserAnnotations";

        /// <summary>
        /// Strips leading and trailing CR, LF, tab and space only; inner whitespace is kept, so a
        /// name with two leading spaces and a trailing line break becomes just the text between
        /// them. Null and empty strings come back unchanged.
        /// </summary>
        internal static string NormalizeMarkerName(string markerName)
        {
            if (String.IsNullOrEmpty(markerName)) { return markerName; }

            return markerName.Trim(new char[] { '\r', '\n', '\t', ' ' });
        }

        /// <summary>
        /// These five types are treated as standard: such markers can't be moved, can't get their
        /// own emissivity or background temperature, and carry no annotations.
        /// </summary>
        internal static bool IsStdMarkerType(IR_MARKER_TYPE markerType)
        {
            switch (markerType) {
                case IR_MARKER_TYPE.STD_HOTTEST_POINT:
                case IR_MARKER_TYPE.STD_COLDEST_POINT:
                case IR_MARKER_TYPE.STD_CENTER_POINT:
                case IR_MARKER_TYPE.STD_CENTER_BOX:
                case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Type, IRImage and IsStandard all start with the orphan check, so they throw
        /// InvalidOperationException after MakeOrphan.
        /// </summary>
        public virtual IR_MARKER_TYPE Type
        {
            get {
                ThrowIfOrphan();
                return _markerType;
            }
        }

        /// <summary>
        /// Returns the image source, which is null for a movie-backed marker.
        /// </summary>
        public virtual IRImg IRImage
        {
            get {
                ThrowIfOrphan();
                return _irImg;
            }
        }

        public virtual bool IsStandard
        {
            get {
                ThrowIfOrphan();
                return IsStdMarkerType(_markerType);
            }
        }

        /// <summary>
        /// Doesn't call ThrowIfOrphan itself, since ThrowIfOrphan relies on it. A movie-backed
        /// marker has a null _irImg from the start, so for it only the setup reference decides.
        /// </summary>
        public virtual bool IsOrphan
        {
            get {
                return (null == _irImg && null == _markerSetup);
            }
        }

        public virtual string Name
        {
            get {
                ThrowIfOrphan();
                return _markerSetup.GetLabel();
            }
            set {
                // The argument check runs before the orphan check, so a null name raises
                // ArgumentNullException even on an orphan marker.
                if (null == value) { throw new ArgumentNullException("newMarkerName"); }

                ThrowIfOrphan();

                // The trimmed name is what gets stored, so reading Name back may differ from the
                // assigned value.
                string normalizedName = NormalizeMarkerName(value);
                // SetLabel reports failure with a non-zero result, which is turned into
                // IRAccessLibException here.
                if (0 != _markerSetup.SetLabel(normalizedName)) { throw new IRAccessLibException(); }
            }
        }

        public virtual bool Visible
        {
            get {
                ThrowIfOrphan();
                return _markerSetup.GetVisible();
            }
            set {
                ThrowIfOrphan();
                // Statistics are invalidated only when the flag actually changes; assigning the
                // current value leaves the cache intact.
                if (Visible != value) {
                    _markerSetup.SetVisible(value);
                    InvalidateTempStatistics();
                }
            }
        }

        /// <summary>
        /// Returns the effective emissivity: the source's value while the marker inherits IR
        /// parameters, otherwise the value stored in the setup.
        /// </summary>
        public virtual double GetEmissivity()
        {
            ThrowIfOrphan();

            if (UsesImageIRParameters) {
                IRImgISI irImg = _irImg;
                if (null != irImg) { return irImg.GetEmissivity(); }

                IRMovieObjectISI irMovieObject = _IRMovieObject;
                if (null != irMovieObject) { return irMovieObject.GetEmissivity(); }
            }
            // Also reached when the marker inherits but has no source object, in which case the
            // setup's stored value is returned as is.
            return _markerSetup.GetEmissivity();
        }

        /// <summary>
        /// Returns the emissivity in effect after the call. Zero switches the marker to inheriting
        /// the source's emissivity; any other value is normalized and stored as the marker's own,
        /// which ends inheritance.
        /// </summary>
        public virtual double SetEmissivity(double newEmissivity)
        {
            ThrowIfOrphan();

            // Standard markers always inherit the source's parameters, see UsesImageIRParameters.
            if (IsStdMarkerType(_markerType)) { throw new NotSupportedException("Emissivity can't be adjusted for any standard IR marker."); }

            if (newEmissivity == 0.0) {
                // Zero means: use the emissivity of the source image object
                if (UsesImageIRParameters) {
                    IRImgISI irImg = _irImg;
                    if (null != irImg) { return irImg.GetEmissivity(); }

                    IRMovieObjectISI irMovieObject = _IRMovieObject;
                    if (null != irMovieObject) { return irMovieObject.GetEmissivity(); }
                }

                // Storing zero is what makes UsesImageIRParameters true from now on; statistics
                // depend on emissivity, so they're wiped.
                _markerSetup.SetEmissivity(0.0f);
                InvalidateTempStatistics();

                IRImgISI img = _irImg;
                if (null != img) { return img.GetEmissivity(); }

                IRMovieObjectISI movieObject = _IRMovieObject;
                if (null != movieObject) { return movieObject.GetEmissivity(); }
            }

            // The comparison uses the normalized value, and the value stored below is that
            // normalized value cast to float.
            double emissivity = Validators.GetNormalizedEmissivity(true, newEmissivity);
            // Compares against the effective value, so setting a marker that inherits 0.95 to 0.95
            // changes nothing and leaves it inheriting, as long as normalization keeps 0.95 as it
            // is.
            if (GetEmissivity() != emissivity) {
                if (UsesImageIRParameters) {
                    // Switching to own IR parameters; take over the background temperature of the source image object
                    IRImgISI irImg = _irImg;
                    // The copy gives the marker a background temperature matching what it used so
                    // far, because UsesImageIRParameters turns false as soon as the non-zero
                    // emissivity is stored below and the setup's own value is read from then on.
                    if (null != irImg) { _markerSetup.SetBgTempC((float) irImg.GetBackgroundTemp(TemperatureUnit.Celsius)); }

                    IRMovieObjectISI irMovieObject = _IRMovieObject;
                    if (null != irMovieObject) { _markerSetup.SetBgTempC((float) irMovieObject.GetBackgroundTemp(TemperatureUnit.Celsius)); }
                }

                _markerSetup.SetEmissivity((float) emissivity);
                // Reading back returns the float-rounded value actually stored, e.g. 0.95 comes
                // back as about 0.949999988.
                emissivity = _markerSetup.GetEmissivity();
                InvalidateTempStatistics();
                return emissivity;
            }
            // Unchanged: the normalized request is returned without touching the setup or the
            // cache.
            return emissivity;
        }

        /// <summary>
        /// Returns the effective background temperature in the requested unit; any unit other than
        /// Celsius, Fahrenheit or Kelvin means the source's own unit, taken from the movie object
        /// when set, else from the image.
        /// </summary>
        public virtual double GetBackgroundTemp(TemperatureUnit desiredTempUnits)
        {
            ThrowIfOrphan();

            TemperatureUnit units = desiredTempUnits;
            switch (desiredTempUnits) {
                case TemperatureUnit.Celsius:
                case TemperatureUnit.Fahrenheit:
                case TemperatureUnit.Kelvin:
                    break;

                default:  // 'Original-Unit' of the source image object
                    IRImgISI img = _irImg;
                    if (null != img) { units = img.TempUnits; }

                    IRMovieObjectISI movieObject = _IRMovieObject;
                    if (null != movieObject) { units = movieObject.TempUnits; }
                    break;
            }

            // Starts from the stored Celsius value and replaces it with the source's value while
            // the marker inherits parameters.
            double bgTempC = _markerSetup.GetBgTempC();
            if (UsesImageIRParameters) {
                IRImgISI irImg = _irImg;
                if (null != irImg) { bgTempC = irImg.GetBackgroundTemp(TemperatureUnit.Celsius); }

                IRMovieObjectISI irMovieObject = _IRMovieObject;
                if (null != irMovieObject) { bgTempC = irMovieObject.GetBackgroundTemp(TemperatureUnit.Celsius); }
            }
            // GC.KeepAlive keeps this marker reachable up to here, so it can't be collected while
            // the calls above still use its fields.
            GC.KeepAlive(this);

            double bgTemp = bgTempC;
            // ConvertTemp rewrites the local in place from Celsius to the resolved unit; the
            // Celsius value itself is never changed.
            TempHelpers.ConvertTemp(ref bgTemp, TemperatureUnit.Celsius, units);
            return bgTemp;
        }

        /// <summary>
        /// Stores a marker-owned background temperature clamped to the source's display range and
        /// returns the value in effect, in the caller's resolved unit. A temperature rejected by
        /// Validators.IsValidTempValue returns 0.0 without changing anything.
        /// </summary>
        public virtual double SetBackgroundTemp(double newBgTemp, TemperatureUnit newBgTempUnits)
        {
            // These stay 0.0 when neither source is set, in which case the clamp below pins every
            // request to 0 °C.
            double rangeMinC = 0.0;
            double rangeMaxC = 0.0;

            ThrowIfOrphan();

            if (IsStdMarkerType(_markerType)) { throw new NotSupportedException("Background temperature can't be adjusted for any standard IR marker."); }

            TemperatureUnit units = newBgTempUnits;
            switch (newBgTempUnits) {
                case TemperatureUnit.Celsius:
                case TemperatureUnit.Fahrenheit:
                case TemperatureUnit.Kelvin:
                    break;

                default:  // 'Original-Unit' of the source image object
                    IRImgISI img = _irImg;
                    if (null != img) { units = img.TempUnits; }

                    IRMovieObjectISI movieObject = _IRMovieObject;
                    if (null != movieObject) { units = movieObject.TempUnits; }
                    break;
            }

            // Validated in the resolved unit, before conversion to Celsius.
            if (!Validators.IsValidTempValue(true, newBgTemp, units)) {
                GC.KeepAlive(this);
                return 0.0;
            }

            double requestedBgTempC = newBgTemp;
            TempHelpers.ConvertTemp(ref requestedBgTempC, units, TemperatureUnit.Celsius);
            // bgTempC carries the clamped value from here on; requestedBgTempC keeps the original
            // request for the range comparison.
            double bgTempC = requestedBgTempC;

            IRImgISI irImg = _irImg;
            if (null != irImg) {
                rangeMinC = irImg.GetDisplayRangeMinTemp(TemperatureUnit.Celsius);
                rangeMaxC = _irImg.GetDisplayRangeMaxTemp(TemperatureUnit.Celsius);
            }

            IRMovieObjectISI irMovieObject = _IRMovieObject;
            if (null != irMovieObject) {
                rangeMinC = irMovieObject.GetDisplayRangeMinTemp(TemperatureUnit.Celsius);
                rangeMaxC = _IRMovieObject.GetDisplayRangeMaxTemp(TemperatureUnit.Celsius);
            }

            // Keep the background temperature within the display range
            if (requestedBgTempC < rangeMinC) {
                // Example: with a display range of 20..80 °C, a request of 95 °C becomes 80 °C and
                // one of 10 °C becomes 20 °C; values inside the range pass unchanged.
                bgTempC = rangeMinC;
            }
            else if (requestedBgTempC > rangeMaxC) {
                bgTempC = rangeMaxC;
            }

            // While the marker inherits the image's parameters, the source's background
            // temperature and emissivity are first copied into the marker setup, so the marker
            // switches to its own parameters and then stores the clamped request.
            if (UsesImageIRParameters) {
                irImg = _irImg;
                if (null != irImg) {
                    _markerSetup.SetBgTempC((float) irImg.GetBackgroundTemp(TemperatureUnit.Celsius));
                    _markerSetup.SetEmissivity((float) _irImg.GetEmissivity());
                }

                irMovieObject = _IRMovieObject;
                if (null != irMovieObject) {
                    _markerSetup.SetBgTempC((float) irMovieObject.GetBackgroundTemp(TemperatureUnit.Celsius));
                    _markerSetup.SetEmissivity((float) _IRMovieObject.GetEmissivity());
                }
            }

            // Compares against the effective value after the copy above; if it already matches,
            // nothing is written and the cache stays valid.
            if (GetBackgroundTemp(TemperatureUnit.Celsius) != bgTempC) {
                _markerSetup.SetBgTempC((float) bgTempC);
                // Reads back the float-rounded stored value so the returned number matches what's
                // persisted.
                bgTempC = _markerSetup.GetBgTempC();
                InvalidateTempStatistics();
                GC.KeepAlive(this);

                double bgTemp = bgTempC;
                TempHelpers.ConvertTemp(ref bgTemp, TemperatureUnit.Celsius, units);
                return bgTemp;
            }
            GC.KeepAlive(this);
            // Unchanged case: returns newBgTemp as passed in, in the caller's unit, rather than
            // the clamped Celsius value.
            return newBgTemp;
        }

        /// <summary>
        /// Location in IR-sensor coordinates for frame 0; the setter goes through SetSensorLocation
        /// and so throws instead of returning false.
        /// </summary>
        public virtual Rectangle SensorLocation
        {
            get {
                ThrowIfOrphan();
                return GetPointRectEllipseIRSensorLocation(0, true);
            }
            set {
                SetSensorLocation(0, value);
            }
        }

        public virtual Rectangle GetSensorLocation(int frameIndex)
        {
            ThrowIfOrphan();
            return GetPointRectEllipseIRSensorLocation(frameIndex, true);
        }

        /// <summary>
        /// The location is stored through SetPointRectEllipseCoordinates in sensor coordinates; a
        /// rejected location becomes an ArgumentException.
        /// </summary>
        public virtual void SetSensorLocation(int frameIndex, Rectangle newSensorLocation)
        {
            ThrowIfOrphan();

            if (IsStdMarkerType(_markerType)) { throw new NotSupportedException("Standard IR marker's location can't be adjusted."); }

            if (!SetPointRectEllipseCoordinates(true, newSensorLocation)) {
                throw new ArgumentException("New location for the IR marker doesn't fall within IR-sensor boundaries.", "newSensorLocation");
            }
        }

        /// <summary>
        /// Maps the sensor location to bitmap coordinates through GetPointRectEllipseCoordinates,
        /// which performs the orphan check.
        /// </summary>
        public virtual Rectangle GetLocationOnIRImageBitmap(int frameIndex)
        {
            return GetPointRectEllipseCoordinates(frameIndex, false);
        }

        public virtual Rectangle GetLocationOnIRImageBitmap()
        {
            return GetLocationOnIRImageBitmap(0);
        }

        /// <summary>
        /// Bitmap-coordinate counterpart of SetSensorLocation; returns false instead of throwing
        /// when the location is rejected.
        /// </summary>
        public virtual bool SetLocationOnIRImageBitmap(Rectangle IRImgBitmapLocation)
        {
            ThrowIfOrphan();

            if (IsStdMarkerType(_markerType)) { throw new NotSupportedException("Standard IR marker's location can't be adjusted."); }

            return SetPointRectEllipseCoordinates(false, IRImgBitmapLocation);
        }

        /// <summary>
        /// Min, max and average share GetMinMaxAvgTempHelper, which receives the matching cache
        /// field by reference so it can test that field for NaN after the shared staleness test.
        /// </summary>
        public virtual double GetMinTemp(int frameIndex, TemperatureUnit desiredTempUnits)
        {
            return GetMinMaxAvgTempHelper(frameIndex, ref _cachedMinTempC, desiredTempUnits);
        }

        public virtual double GetMinTemp(TemperatureUnit desiredTempUnits)
        {
            return GetMinTemp(0, desiredTempUnits);
        }

        public virtual double GetMaxTemp(int frameIndex, TemperatureUnit desiredTempUnits)
        {
            return GetMinMaxAvgTempHelper(frameIndex, ref _cachedMaxTempC, desiredTempUnits);
        }

        public virtual double GetMaxTemp(TemperatureUnit desiredTempUnits)
        {
            return GetMaxTemp(0, desiredTempUnits);
        }

        public virtual double GetAvgTemp(int frameIndex, TemperatureUnit desiredTempUnits)
        {
            return GetMinMaxAvgTempHelper(frameIndex, ref _cachedAvgTempC, desiredTempUnits);
        }

        public virtual double GetAvgTemp(TemperatureUnit desiredTempUnits)
        {
            return GetAvgTemp(0, desiredTempUnits);
        }

        public virtual int GetTemperaturePixelCount(int frameIndex)
        {
            ThrowIfOrphan();

            // Besides the usual staleness test, -1 forces a refresh, because a new marker starts
            // at -1 and InvalidateTempStatistics doesn't reset the pixel count.
            if (IsTempStatisticsInvalidated(frameIndex) || -1 == _temperaturePixelCount) {
                CacheMinMaxAvg(frameIndex);
            }
            return _temperaturePixelCount;
        }

        /// <summary>
        /// Reading this goes through the Annotations getter and so can add an empty annotations
        /// item to the config data; PrepareForSave deletes that item again if the block then
        /// reports no selected annotations.
        /// </summary>
        public virtual bool IsAnnotated
        {
            get {
                IRAnnotationsBlock annotations = Annotations;
                // The marker counts as annotated only when GetFirstSelectedAnnotation finds one;
                // standard markers get null here and so report false.
                if (null != annotations && null != annotations.GetFirstSelectedAnnotation()) { return true; }
                return false;
            }
        }

        /// <summary>
        /// Returns the annotations block, creating it on first access: it looks up the item keyed
        /// by IRAnnotationsBlockObject.LOOKUP_KEY, adds an empty one when none exists, and parses
        /// the item's XML into an IRAnnotationsBlockObject that is cached for later calls.
        /// </summary>
        public virtual IRAnnotationsBlock Annotations
        {
            get {
                ThrowIfOrphan();

                // We currently don't support annotations over standard markers
                if (IsStdMarkerType(_markerType)) { return null; }

                IRAnnotationsBlockObject annotationsBlock = _annotationsBlock;
                if (null != annotationsBlock) { return annotationsBlock; }

                // Fills _userAnnotationsIndex when an existing item is found; it stays -1
                // otherwise.
                DetermineUserAnnotationsIndex();

                int err = 0;
                bool isNewItem = (_userAnnotationsIndex < 0);
                IConfigDataContainer configData = ConfigData;

                if (isNewItem) {
                    // The new item's index is stored before the failure check, so a negative index
                    // leaves _userAnnotationsIndex negative.
                    int annotationsIndex = configData.AddConfigItem(IRAnnotationsBlockObject.LOOKUP_KEY, IRAnnotationsBlockObject.EMPTY_ANNOTATIONS_BLOCK_XML, ref err);
                    _userAnnotationsIndex = annotationsIndex;
                    if (annotationsIndex < 0) { throw new IRAccessLibException(); }
                }

                try {
                    string annotationsXml = configData.GetConfigItemData(_userAnnotationsIndex, ref err);
                    if (0 != err) { throw new IRAccessLibException(); }

                    _annotationsBlock = new IRAnnotationsBlockObject(this, IR_OBJECT_TYPE.IR_IMAGE_MARKER, annotationsXml);
                }
                catch (Exception) {
                    // Rollback: an item added by this call is removed again, so a failed read or
                    // parse leaves no empty annotations item behind; an item that already existed
                    // is kept.
                    if (isNewItem) {
                        configData.DeleteConfigItem(_userAnnotationsIndex);
                        _userAnnotationsIndex = -1;
                    }
                    throw;
                }
                return _annotationsBlock;
            }
        }

        public virtual IConfigDataContainer ConfigData
        {
            get {
                // Fetched from the setup on first use and kept for the marker's lifetime.
                if (null == _configDataBlock) { _configDataBlock = _markerSetup.GetConfigData(); }
                return _configDataBlock;
            }
        }

        public virtual Point GetMinTempLocation(int frameIndex)
        {
            ThrowIfOrphan();

            // Locations are cached together with the temperatures; InvalidateTempStatistics resets
            // both locations to (-1, -1).
            if (IsTempStatisticsInvalidated(frameIndex)) { CacheMinMaxAvg(frameIndex); }
            return _cachedMinLoc;
        }

        public virtual Point GetMinTempLocation()
        {
            return GetMinTempLocation(0);
        }

        public virtual Point GetMaxTempLocation(int frameIndex)
        {
            ThrowIfOrphan();

            if (IsTempStatisticsInvalidated(frameIndex)) { CacheMinMaxAvg(frameIndex); }
            return _cachedMaxLoc;
        }

        public virtual Point GetMaxTempLocation()
        {
            return GetMaxTempLocation(0);
        }

        /// <summary>
        /// Standard deviation is kept in Celsius; Kelvin shares the Celsius degree size, so only
        /// Fahrenheit needs scaling.
        /// </summary>
        public virtual double GetStdDev(int frameIndex, TemperatureUnit desiredTempUnits)
        {
            ThrowIfOrphan();

            TemperatureUnit units = desiredTempUnits;
            switch (desiredTempUnits) {
                case TemperatureUnit.Celsius:
                case TemperatureUnit.Fahrenheit:
                case TemperatureUnit.Kelvin:
                    break;

                default:  // 'Original-Unit' of the source image object
                    IRImgISI irImg = _irImg;
                    if (null != irImg) { units = irImg.TempUnits; }

                    IRMovieObjectISI irMovieObject = _IRMovieObject;
                    if (null != irMovieObject) { units = irMovieObject.TempUnits; }
                    break;
            }

            if (IsTempStatisticsInvalidated(frameIndex)) { CacheMinMaxAvg(frameIndex); }
            GC.KeepAlive(this);

            // A standard deviation only scales with the size of the degree
            if (TemperatureUnit.Fahrenheit == units) { return _cachedStdDevC * 1.8; }
            // Celsius and Kelvin both return the cached value as is; e.g. a 2.0 °C spread reads
            // 2.0 K, while the Fahrenheit branch above gives 3.6.
            return _cachedStdDevC;
        }

        public virtual double GetStdDev(TemperatureUnit desiredTempUnits)
        {
            return GetStdDev(0, desiredTempUnits);
        }

        /// <summary>
        /// Moves a point, rectangle or ellipse marker. Sensor-coordinate input is stored directly,
        /// bitmap input is first mapped into sensor space, and false is returned when the IR-area
        /// constraint rejects the location.
        /// </summary>
        public virtual bool SetPointRectEllipseCoordinates(bool irSensorCoordinates, Rectangle markerBoundary)
        {
            bool constrainToIRAreaOnly = false;
            ulong clippingMap = 0;

            ThrowIfOrphan();

            Rectangle irBitmapRect = new Rectangle();
            Rectangle irSensorRect = new Rectangle();
            Rectangle irAreaRect = new Rectangle();

            // The source supplies the candidate boundaries and whether marker coordinates are
            // constrained to the IR area only.
            IRImgISI irImg = _irImg;
            if (null != irImg) {
                irBitmapRect = irImg.GetImageObj().GetIRBitmapRect();
                irSensorRect = _irImg.GetImageObj().GetIRSensor().GetSensorRect();
                irAreaRect = _irImg.GetImageObj().GetIRAreaRect();
                constrainToIRAreaOnly = _irImg.IsMarkerCoordinatesConstrainedByIRAreaOnly();
            }

            IRMovieObjectISI irMovieObject = _IRMovieObject;
            if (null != irMovieObject) {
                irBitmapRect = irMovieObject.GetMovieObj().GetIRBitmapRect();
                irSensorRect = _IRMovieObject.GetMovieObj().GetIRSensor().GetSensorRect();
                irAreaRect = _IRMovieObject.GetMovieObj().GetIRAreaRect();
                constrainToIRAreaOnly = _IRMovieObject.IsMarkerCoordinatesConstrainedByIRAreaOnly();
            }

            Rectangle oldLocation = new Rectangle(-1, -1, 0, 0);
            // Only an image-backed marker reads its previous location; for a movie-backed one the
            // (-1, -1, 0, 0) value serves as the old location in the change test below.
            if (null != _irImg) { oldLocation = GetPointRectEllipseIRSensorLocation(0, true); }

            // MakeSureRectHasNonNullArea is applied before any check or mapping, and again to the
            // mapped result.
            Rectangle newLocation = GeometryHelpers.MakeSureRectHasNonNullArea(markerBoundary);

            Rectangle boundary;
            if (irSensorCoordinates) {
                boundary = irSensorRect;
            }
            else {
                boundary = constrainToIRAreaOnly ? irAreaRect : irBitmapRect;
            }

            if (irSensorCoordinates) {
                // In sensor coordinates the rectangle must lie wholly inside the sensor rect, but
                // only when the constraint is on; unconstrained locations are stored as given.
                if (constrainToIRAreaOnly && !boundary.Contains(newLocation)) { return false; }
            }
            else {
                // The mapping works on an array and rewrites it in place; bit 0 of the returned
                // clipping map belongs to this single rectangle.
                Rectangle[] rects = new Rectangle[] { newLocation };

                irImg = _irImg;
                // The mapping uses the source's current fractional zoom and PIP mode, so the same
                // bitmap rectangle can land on different sensor pixels under another display
                // state.
                if (null != irImg) { clippingMap = _irImg.MapIRBitmapRects2IRSensorRects(ref rects, _irImg.FractionalZoom, irImg.PIPMode); }

                if (null != _IRMovieObject) { clippingMap = _IRMovieObject.MapIRBitmapRects2IRSensorRects(ref rects, _IRMovieObject.FractionalZoom, _IRMovieObject.PIPMode); }

                // A clear bit 0 rejects the rectangle only under the IR-area constraint; otherwise
                // the mapped rectangle is used as it came back.
                if (0 == (clippingMap & 1) && constrainToIRAreaOnly) { return false; }

                rects[0] = GeometryHelpers.MakeSureRectHasNonNullArea(rects[0]);
                newLocation = rects[0];
            }

            UpdatePointRectEllipseIRSensorLocation(newLocation);

            // A point marker is stored from Left and Top only, so a change in size alone must not
            // invalidate its statistics.
            if (IR_MARKER_TYPE.POINT == _markerType) {
                // Only the position of a point marker matters
                if (oldLocation.Left != newLocation.Left || oldLocation.Top != newLocation.Top) { InvalidateTempStatistics(); }
            }
            else if (oldLocation != newLocation) {
                InvalidateTempStatistics();
            }
            return true;
        }

        /// <summary>
        /// Always reads the stored sensor location; for bitmap output it maps that rectangle
        /// through the source's sensor-to-bitmap mapping, whose clipping result isn't consulted.
        /// </summary>
        public virtual Rectangle GetPointRectEllipseCoordinates(int frameIndex, bool irSensorCoordinates)
        {
            ThrowIfOrphan();

            Rectangle sensorLocation = GetPointRectEllipseIRSensorLocation(frameIndex, true);
            if (irSensorCoordinates) { return sensorLocation; }

            Rectangle[] rects = new Rectangle[] { sensorLocation };

            IRImgISI irImg = _irImg;
            if (null != irImg) { _irImg.MapIRSensorRects2IRBitmapRects(ref rects, _irImg.FractionalZoom, irImg.PIPMode); }

            IRMovieObjectISI irMovieObject = _IRMovieObject;
            if (null != irMovieObject) { _IRMovieObject.MapIRSensorRects2IRBitmapRects(ref rects, _IRMovieObject.FractionalZoom, irMovieObject.PIPMode); }

            return rects[0];
        }

        /// <summary>
        /// Moves a line marker. The setup is written and statistics invalidated only when either
        /// endpoint, compared in sensor coordinates, actually changed.
        /// </summary>
        public virtual bool SetLineCoordinates(bool irSensorCoordinates, Point startPoint, Point endPoint)
        {
            bool constrainToIRAreaOnly = false;

            ThrowIfOrphan();

            Rectangle irBitmapRect = new Rectangle();
            Rectangle irSensorRect = new Rectangle();
            Rectangle irAreaRect = new Rectangle();

            IRImgISI irImg = _irImg;
            if (null != irImg) {
                irBitmapRect = irImg.GetImageObj().GetIRBitmapRect();
                irSensorRect = _irImg.GetImageObj().GetIRSensor().GetSensorRect();
                irAreaRect = _irImg.GetImageObj().GetIRAreaRect();
                constrainToIRAreaOnly = _irImg.IsMarkerCoordinatesConstrainedByIRAreaOnly();
            }

            IRMovieObjectISI irMovieObject = _IRMovieObject;
            if (null != irMovieObject) {
                irBitmapRect = irMovieObject.GetMovieObj().GetIRBitmapRect();
                irSensorRect = _IRMovieObject.GetMovieObj().GetIRSensor().GetSensorRect();
                irAreaRect = _IRMovieObject.GetMovieObj().GetIRAreaRect();
                constrainToIRAreaOnly = _IRMovieObject.IsMarkerCoordinatesConstrainedByIRAreaOnly();
            }

            Point oldStartPoint = Point.Empty;
            Point oldEndPoint = Point.Empty;
            // Old endpoints are read in sensor space so they can be compared with the new ones
            // after mapping.
            GetLineIRSensorLocation(ref oldStartPoint, ref oldEndPoint);

            Point[] points = new Point[] { startPoint, endPoint };

            Rectangle boundary;
            if (irSensorCoordinates) {
                boundary = irSensorRect;
            }
            else {
                boundary = constrainToIRAreaOnly ? irAreaRect : irBitmapRect;
            }

            Point[] sensorPoints;
            if (irSensorCoordinates) {
                if (constrainToIRAreaOnly) {
                    for (int i = 0; i < points.Length; i++) {
                        // Any endpoint outside the sensor rect rejects the whole line when
                        // constrained.
                        if (!boundary.Contains(points[i])) { return false; }
                    }
                }
                sensorPoints = points;
            }
            else {
                // Both endpoints go through DoIterativeMappings as one batch; null means an
                // endpoint failed the IR-area constraint.
                sensorPoints = DoIterativeMappings(points, true, constrainToIRAreaOnly);
                if (null == sensorPoints) { return false; }
            }

            if (sensorPoints[0] != oldStartPoint || sensorPoints[1] != oldEndPoint) {
                UpdateLineIRSensorLocation(sensorPoints[0], sensorPoints[1]);
                InvalidateTempStatistics();
            }
            return true;
        }

        /// <summary>
        /// Reads the stored sensor endpoints and, for bitmap output, maps them under the source's
        /// current constraint setting; a failed mapping throws instead of returning partial points.
        /// </summary>
        public virtual void GetLineCoordinates(bool irSensorCoordinates, out Point startPoint, out Point endPoint)
        {
            ThrowIfOrphan();

            startPoint = Point.Empty;
            endPoint = Point.Empty;
            GetLineIRSensorLocation(ref startPoint, ref endPoint);

            if (!irSensorCoordinates) {
                Point[] points = new Point[] { startPoint, endPoint };
                Point[] bitmapPoints = null;

                IRImgISI irImg = _irImg;
                if (null != irImg) { bitmapPoints = DoIterativeMappings(points, false, irImg.IsMarkerCoordinatesConstrainedByIRAreaOnly()); }

                IRMovieObjectISI irMovieObject = _IRMovieObject;
                if (null != irMovieObject) { bitmapPoints = DoIterativeMappings(points, false, irMovieObject.IsMarkerCoordinatesConstrainedByIRAreaOnly()); }

                // Also reached when neither source is set, since bitmapPoints then stays null.
                if (null == bitmapPoints) { throw new IRAccessLibException(); }

                startPoint = bitmapPoints[0];
                endPoint = bitmapPoints[1];
            }
        }

        /// <summary>
        /// Replaces a polygon's point list. Unlike the line setter, it writes and invalidates
        /// statistics every time it succeeds, even when the points are the same.
        /// </summary>
        public virtual bool SetPolygonCoordinates(bool irSensorCoordinates, Point[] polygonPoints)
        {
            bool constrainToIRAreaOnly = false;

            ThrowIfOrphan();

            if (null == polygonPoints) { throw new ArgumentNullException("polygonPoints"); }

            // The upper limit matches the ushort point count that UpdatePolygonIRSensorLocation
            // passes to SetPointList, so 65535 points is the most that fits.
            if (polygonPoints.Length < 3 || polygonPoints.Length > 65535) { throw new ArgumentException("Not a valid polygon", "polygonPoints"); }

            Rectangle irBitmapRect = new Rectangle();
            Rectangle irSensorRect = new Rectangle();
            Rectangle irAreaRect = new Rectangle();

            IRImgISI irImg = _irImg;
            if (null != irImg) {
                irBitmapRect = irImg.GetImageObj().GetIRBitmapRect();
                irSensorRect = _irImg.GetImageObj().GetIRSensor().GetSensorRect();
                irAreaRect = _irImg.GetImageObj().GetIRAreaRect();
                constrainToIRAreaOnly = _irImg.IsMarkerCoordinatesConstrainedByIRAreaOnly();
            }

            IRMovieObjectISI irMovieObject = _IRMovieObject;
            if (null != irMovieObject) {
                irBitmapRect = irMovieObject.GetMovieObj().GetIRBitmapRect();
                irSensorRect = _IRMovieObject.GetMovieObj().GetIRSensor().GetSensorRect();
                irAreaRect = _IRMovieObject.GetMovieObj().GetIRAreaRect();
                constrainToIRAreaOnly = _IRMovieObject.IsMarkerCoordinatesConstrainedByIRAreaOnly();
            }

            Rectangle boundary;
            if (irSensorCoordinates) {
                boundary = irSensorRect;
            }
            else {
                boundary = constrainToIRAreaOnly ? irAreaRect : irBitmapRect;
            }

            Point[] sensorPoints;
            if (irSensorCoordinates) {
                if (constrainToIRAreaOnly) {
                    for (int i = 0; i < polygonPoints.Length; i++) {
                        if (!boundary.Contains(polygonPoints[i])) {
                            GC.KeepAlive(this);
                            return false;
                        }
                    }
                }
                sensorPoints = polygonPoints;
            }
            else {
                // Bitmap points are converted in batches of 64; a null result means a point failed
                // the IR-area constraint, and nothing is stored.
                sensorPoints = DoIterativeMappings(polygonPoints, true, constrainToIRAreaOnly);
                if (null == sensorPoints) {
                    GC.KeepAlive(this);
                    return false;
                }
            }

            // A non-zero status from SetPointList becomes an exception, and statistics are then
            // left as they were.
            if (0 != UpdatePolygonIRSensorLocation(sensorPoints)) { throw new IRAccessLibException(); }

            InvalidateTempStatistics();
            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// Sensor output asks GetPointList for a clone, as that array goes to the caller; the
        /// bitmap path reads the list without cloning, because DoIterativeMappings only copies from
        /// its input into new arrays.
        /// </summary>
        public virtual Point[] GetPolygonCoordinates(bool irSensorCoordinates)
        {
            ThrowIfOrphan();

            Point[] result = null;
            if (irSensorCoordinates) {
                result = GetPolygonIRSensorLocation(true);
            }
            else {
                Point[] sensorPoints = GetPolygonIRSensorLocation(false);

                IRImgISI irImg = _irImg;
                if (null != irImg) { result = DoIterativeMappings(sensorPoints, false, irImg.IsMarkerCoordinatesConstrainedByIRAreaOnly()); }

                IRMovieObjectISI irMovieObject = _IRMovieObject;
                if (null != irMovieObject) { result = DoIterativeMappings(sensorPoints, false, irMovieObject.IsMarkerCoordinatesConstrainedByIRAreaOnly()); }

                if (null == result) { throw new IRAccessLibException(); }
            }
            return result;
        }

        /// <summary>
        /// Overload that discards the sensor size reported by the two-argument form.
        /// </summary>
        public virtual IRasterizedIRMarkerIterator GetMarkerRaster(int frameIndex)
        {
            Size sensorSize;
            return GetMarkerRaster(frameIndex, out sensorSize);
        }

        /// <summary>
        /// Builds a movie-backed marker: the image field stays null, the cached temperatures and
        /// standard deviation start as NaN and the pixel count as -1, and Initialize checks the
        /// loaded setup before first use.
        /// </summary>
        internal IRMarkerImpl(IRMovieObjectISI irImg, IR_MARKER_TYPE markerType, IIRMarkerSetup markerSetup)
        {
            _irImg = null;
            _IRMovieObject = irImg;
            _markerType = markerType;
            _markerSetup = markerSetup;
            _temperaturePixelCount = -1;
            _cachedMinTempC = Double.NaN;
            _cachedMaxTempC = Double.NaN;
            _cachedAvgTempC = Double.NaN;
            _cachedStdDevC = Double.NaN;

            _userAnnotationsIndex = -1;
            _annotationsBlock = null;
            _configDataBlock = null;

            Initialize();
        }

        internal IRMarkerImpl(IRImgISI irImg, IR_MARKER_TYPE markerType, IIRMarkerSetup markerSetup)
        {
            _irImg = irImg;
            _IRMovieObject = null;
            _markerType = markerType;
            _markerSetup = markerSetup;
            _temperaturePixelCount = -1;
            // The -1 frame index makes the cache of an image-backed marker start out stale.
            _cachedFrameIndex = -1;
            _cachedMinTempC = Double.NaN;
            _cachedMaxTempC = Double.NaN;
            _cachedAvgTempC = Double.NaN;
            _cachedStdDevC = Double.NaN;

            _userAnnotationsIndex = -1;
            _annotationsBlock = null;
            _configDataBlock = null;

            Initialize();
        }

        /// <summary>
        /// Replaces invalid values read from the file for user-defined markers: an invalid
        /// emissivity becomes zero, which makes the marker inherit the source's parameters, and an
        /// invalid background temperature is replaced by the source's. The location clamp then runs
        /// for every type and does nothing for standard ones.
        /// </summary>
        internal void Initialize()
        {
            switch (_markerType) {
                case IR_MARKER_TYPE.STD_HOTTEST_POINT:
                case IR_MARKER_TYPE.STD_COLDEST_POINT:
                case IR_MARKER_TYPE.STD_CENTER_POINT:
                case IR_MARKER_TYPE.STD_CENTER_BOX:
                case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
                    // Do NOT fix IR marker params, leave them exactly as they're in the .IS2/MOB
                    break;

                default:
                    // Fix up emissivity to a valid value if it comes bad from the file
                    if (!TempHelpers.IsValidEmissivity(_markerSetup.GetEmissivity())) { _markerSetup.SetEmissivity(0.0f); }

                    // Fix up background temperature to a valid value if it comes bad from the file
                    if (!TempHelpers.IsValidTempC(_markerSetup.GetBgTempC())) {
                        IRImgISI irImg = _irImg;
                        if (null != irImg) { _markerSetup.SetBgTempC((float) irImg.GetBackgroundTemp(TemperatureUnit.Celsius)); }

                        IRMovieObjectISI irMovieObject = _IRMovieObject;
                        if (null != irMovieObject) { _markerSetup.SetBgTempC((float) irMovieObject.GetBackgroundTemp(TemperatureUnit.Celsius)); }
                    }
                    break;
            }

            EnsureMarkerCoordinatesAreWithinIRSensorBoundary();
        }

        internal IIRMarkerSetup GetMarkerSetup()
        {
            return _markerSetup;
        }

        internal void MakeOrphan()
        {
            // Standard markers belong to their source and can't be detached.
            if (IsStandard) { throw new ApplicationException("Standard marker can't be set as orphan"); }

            // Nulling both references is what IsOrphan tests; _IRMovieObject, cached statistics
            // and the annotations block are left as they are.
            _irImg = null;
            _markerSetup = null;
        }

        /// <summary>
        /// Wipes min, max, average and their locations. The pixel count and standard deviation
        /// aren't reset, but the -1 frame index makes IsTempStatisticsInvalidated report stale, and
        /// each reader of cached values checks that first.
        /// </summary>
        internal void InvalidateTempStatistics()
        {
            _cachedFrameIndex = -1;

            _cachedAvgTempC = Double.NaN;
            _cachedMaxTempC = Double.NaN;
            _cachedMinTempC = Double.NaN;
            Point pt = new Point(-1, -1);
            _cachedMaxLoc = pt;
            _cachedMinLoc = _cachedMaxLoc;
        }

        /// <summary>
        /// Writes the annotations block back into the config data before the marker is saved;
        /// standard markers have nothing to write.
        /// </summary>
        internal void PrepareForSave(bool persistingToDisk)
        {
            ThrowIfOrphan();

            switch (_markerType) {
                case IR_MARKER_TYPE.STD_HOTTEST_POINT:
                case IR_MARKER_TYPE.STD_COLDEST_POINT:
                case IR_MARKER_TYPE.STD_CENTER_POINT:
                case IR_MARKER_TYPE.STD_CENTER_BOX:
                case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
                    // Nothing to do
                    break;

                default:  // The case of a user-defined marker
                    // Nothing happens unless Annotations was read earlier, so an untouched
                    // marker's stored annotations item is left as loaded.
                    if (null != _annotationsBlock) {
                        IConfigDataContainer configData = ConfigData;

                        // Looks the item index up if it isn't known yet, so an existing item is
                        // updated instead of a second one being added.
                        DetermineUserAnnotationsIndex();

                        // With no selected annotations the item is deleted rather than saved
                        // empty, which also removes the empty item the Annotations getter may have
                        // added.
                        if (!_annotationsBlock.HasSelectedAnnotations) {
                            int annotationsIndex = _userAnnotationsIndex;
                            if (annotationsIndex >= 0) {
                                configData.DeleteConfigItem(annotationsIndex);
                                _userAnnotationsIndex = -1;
                            }
                        }
                        else {
                            // The serialized block is either appended as a new keyed item or
                            // written over the existing one.
                            string annotationsXml = _annotationsBlock.ToXml(true);
                            int err = 0;

                            if (_userAnnotationsIndex < 0) {
                                int annotationsIndex = configData.AddConfigItem(IRAnnotationsBlockObject.LOOKUP_KEY, annotationsXml, ref err);

                                _userAnnotationsIndex = annotationsIndex;
                                if (annotationsIndex < 0) { throw new IRAccessLibException("Failed to append annotations to the user-defined IR marker '" + Name + "'"); }
                            }
                            else {
                                configData.ChangeConfigItem(_userAnnotationsIndex, IRAnnotationsBlockObject.LOOKUP_KEY, annotationsXml);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Clamps the stored location into the sensor rectangle for user-defined markers, but only
        /// when every attached source constrains marker coordinates to the IR area; a missing
        /// source doesn't block the clamp.
        /// </summary>
        private void EnsureMarkerCoordinatesAreWithinIRSensorBoundary()
        {
            switch (_markerType) {
                case IR_MARKER_TYPE.STD_HOTTEST_POINT:
                case IR_MARKER_TYPE.STD_COLDEST_POINT:
                case IR_MARKER_TYPE.STD_CENTER_POINT:
                case IR_MARKER_TYPE.STD_CENTER_BOX:
                case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
                    // Nothing to do
                    break;

                default:
                    IRImgISI irImg = _irImg;
                    IRMovieObjectISI irMovieObject = _IRMovieObject;
                    if ((null == irImg || irImg.IsMarkerCoordinatesConstrainedByIRAreaOnly()) &&
                        (null == irMovieObject || irMovieObject.IsMarkerCoordinatesConstrainedByIRAreaOnly())) {
                        int i;
                        Point[] newPoints;
                        Rectangle sensorBounds = new Rectangle();

                        // In some scenarios, the IRSensor's size can be different from that reported by the IR thermogram.
                        if (null != irImg) {
                            sensorBounds = irImg.GetImageObj().GetIRSensor().GetSensorRect();
                        }
                        if (null != irMovieObject) {
                            sensorBounds = irMovieObject.GetMovieObj().GetIRSensor().GetSensorRect();
                        }

                        // Each type is cast to its own setup interface, which relies on
                        // _markerType matching the setup object given to the constructor.
                        switch (_markerType) {
                            case IR_MARKER_TYPE.POINT: {
                                IIRPointMarkerSetup pointSetup = (IIRPointMarkerSetup) _markerSetup;
                                Point locationSensor;
                                locationSensor = GeometryHelpers.MakeSurePointIsWithinRect(pointSetup.GetPointLocation(), sensorBounds);
                                pointSetup.SetPointLocation(locationSensor);
                                break;
                            }

                            case IR_MARKER_TYPE.RECTANGLE: {
                                IIRRectMarkerSetup rectSetup = (IIRRectMarkerSetup) _markerSetup;
                                Rectangle locationSensor;
                                locationSensor = GeometryHelpers.MakeSureRectIsWithinRect(rectSetup.GetRectLocation(), sensorBounds);
                                rectSetup.SetRectLocation(locationSensor);
                                break;
                            }

                            case IR_MARKER_TYPE.LINE: {
                                IIRLineMarkerSetup lineSetup = (IIRLineMarkerSetup) _markerSetup;
                                Point ptNewStart, ptNewEnd;
                                ptNewStart = GeometryHelpers.MakeSurePointIsWithinRect(lineSetup.GetStartLocation(), sensorBounds);
                                ptNewEnd = GeometryHelpers.MakeSurePointIsWithinRect(lineSetup.GetEndLocation(), sensorBounds);
                                lineSetup.SetStartLocation(ptNewStart);
                                lineSetup.SetEndLocation(ptNewEnd);
                                break;
                            }

                            case IR_MARKER_TYPE.ELLIPSE: {
                                IIREllipseMarkerSetup ellipseSetup = (IIREllipseMarkerSetup) _markerSetup;
                                Rectangle locationSensor;
                                locationSensor = GeometryHelpers.MakeSureRectIsWithinRect(ellipseSetup.GetEllipseLocation(), sensorBounds);
                                ellipseSetup.SetEllipseLocation(locationSensor);
                                break;
                            }

                            case IR_MARKER_TYPE.POLYGON: {
                                // The point list is not cloned, so the points are adjusted in place
                                newPoints = ((IIRPolygonMarkerSetup) _markerSetup).GetPointList(false);

                                // The clamped points are written back into the array obtained
                                // above with no setter call, so this relies on the uncloned list
                                // being the setup's own storage.
                                for (i = 0; i < newPoints.Length; i++) {
                                    newPoints[i] = GeometryHelpers.MakeSurePointIsWithinRect(newPoints[i], sensorBounds);
                                }
                                break;
                            }

                            // Only the five user-defined types are expected here; any other type
                            // raises an unexpected-state exception.
                            default:
                                IRAccessLibException.ThrowUnexpected("C:\\Projects\\OpenAccess\\Gen5\\OpenAccess\\IRAccess1\\Marker.cpp", 170);
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Standard markers always inherit; a user-defined marker inherits exactly while its stored
        /// emissivity is 0.0f, the value SetEmissivity(0) and Initialize store to request
        /// inheritance.
        /// </summary>
        private bool UsesImageIRParameters
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get {
                switch (_markerType) {
                    case IR_MARKER_TYPE.STD_HOTTEST_POINT:
                    case IR_MARKER_TYPE.STD_COLDEST_POINT:
                    case IR_MARKER_TYPE.STD_CENTER_POINT:
                    case IR_MARKER_TYPE.STD_CENTER_BOX:
                    case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
                        // Intrinsic markers use the emissivity and background temp of their source image object.
                        return true;

                    default:
                        return (_markerSetup.GetEmissivity() == 0.0f);
                }
            }
        }

        /// <summary>
        /// Shared guard at the top of most public members; after MakeOrphan it turns their use into
        /// InvalidOperationException.
        /// </summary>
        private void ThrowIfOrphan()
        {
            if (IsOrphan) { throw new InvalidOperationException("Marker has been deleted"); }
        }

        /// <summary>
        /// A stale cache is reported when the frame index is -1, when a movie-backed marker asks
        /// for another frame than the cached one, or when min, max or average is NaN. An
        /// image-backed marker ignores frameIndex here, so any index reuses the cache.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        private bool IsTempStatisticsInvalidated(int frameIndex)
        {
            // Invalidation-tracking
            int cachedFrameIndex = _cachedFrameIndex;
            if (-1 == cachedFrameIndex) { return true; }

            // 'MovieObject'-special 
            if (null != _IRMovieObject) {
                if (cachedFrameIndex != frameIndex) { return true; }
            }

            if (Double.IsNaN(_cachedMinTempC) || Double.IsNaN(_cachedMaxTempC) || Double.IsNaN(_cachedAvgTempC)) { return true; }

            // Innocent until proven guilty
            return false;
        }

        /// <summary>
        /// Resolves the unit as GetBackgroundTemp does, refreshes the cache when it's stale or when
        /// the requested field itself is NaN, then converts that Celsius field. Passing the field
        /// by ref lets one helper serve min, max and average, and it's read only after the refresh.
        /// </summary>
        private double GetMinMaxAvgTempHelper(int frameIndex, ref double cachedTempValue, TemperatureUnit desiredTempUnits)
        {
            ThrowIfOrphan();

            switch (desiredTempUnits) {
                case TemperatureUnit.Celsius:
                case TemperatureUnit.Fahrenheit:
                case TemperatureUnit.Kelvin:
                    // All is well; we'll honor the given unit preference (prescribed by the caller)
                    break;

                default:  // The Users wants to get back an 'Original-Unit' value of the IR marker's temp
                    IRImgISI irImg = _irImg;
                    if (null != irImg) { desiredTempUnits = irImg.TempUnits; }

                    IRMovieObjectISI irMovieObject = _IRMovieObject;
                    if (null != irMovieObject) { desiredTempUnits = irMovieObject.TempUnits; }
                    break;
            }

            if (IsTempStatisticsInvalidated(frameIndex) || Double.IsNaN(cachedTempValue)) {
                CacheMinMaxAvg(frameIndex);
            }
            GC.KeepAlive(this);

            // Copied into a local so the in-place conversion leaves the cached Celsius value
            // untouched.
            double tempInC = cachedTempValue;
            TempHelpers.ConvertTemp(ref tempInC, TemperatureUnit.Celsius, desiredTempUnits);
            return tempInC;
        }

        /// <summary>
        /// Finds the config item keyed by IRAnnotationsBlockObject.LOOKUP_KEY and keeps its index,
        /// so later calls return it without scanning. Returns -1 for standard markers and when no
        /// item is found.
        /// </summary>
        private int DetermineUserAnnotationsIndex()
        {
            switch (_markerType) {
                case IR_MARKER_TYPE.STD_HOTTEST_POINT:
                case IR_MARKER_TYPE.STD_COLDEST_POINT:
                case IR_MARKER_TYPE.STD_CENTER_POINT:
                case IR_MARKER_TYPE.STD_CENTER_BOX:
                case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
                    // We currently don't support annotations over these markers
                    return -1;
            }

            int userAnnotationsIndex = _userAnnotationsIndex;
            if (userAnnotationsIndex >= 0) { return userAnnotationsIndex; }

            int err = 0;
            IConfigDataContainer configData = ConfigData;

            // We need to 'discover' the position of this marker's annotations block (if any)
            int count = configData.GetConfigItemsCount();
            int i;
            for (i = 0; i < count; i++) {
                // An error reading any key or its data aborts the scan with an exception, even if
                // a match would come later.
                string tempKey = configData.GetConfigItemKey(i, ref err);
                if (0 != err) { throw new IRAccessLibException(); }

                configData.GetConfigItemData(i, ref err);  // We're just doing range checking here
                if (0 != err) { throw new IRAccessLibException(); }

                // Items with a null key are skipped.
                if (null == tempKey) { continue; }
                // Matching ignores case under ordinal rules, and the first match wins if several
                // items share the key.
                if (String.Compare(tempKey, IRAnnotationsBlockObject.LOOKUP_KEY, StringComparison.OrdinalIgnoreCase) == 0) {
                    // We've found it
                    _userAnnotationsIndex = i;
                    break;
                }
            }

            // 'count == i' means that we didn't find an annotations block
            // If that's the case, we'll produce -1

            return _userAnnotationsIndex;
        }

        // Returns 'null' if the mapping was not successful.
        private Point[] DoIterativeMappings(Point[] points, [MarshalAs(UnmanagedType.I1)] bool intoIRSensor, [MarshalAs(UnmanagedType.I1)] bool constrainToIRAreaOnly)
        {
            // Points are mapped in batches of at most 64 because each batch's result is one 64-bit
            // clipping map in which bit i belongs to point i of the batch.
            ulong clippingMap = 0;
            int batchSize;

            IRImgISI irImg = _irImg;
            if (null != irImg) {
                Rectangle irSensorRect = irImg.GetImageObj().GetIRSensor().GetSensorRect();
                Rectangle irAreaRect = irImg.GetImageObj().GetIRAreaRect();
            }

            IRMovieObjectISI irMovieObject = _IRMovieObject;
            if (null != irMovieObject) {
                Rectangle irSensorRect = irMovieObject.GetMovieObj().GetIRSensor().GetSensorRect();
                Rectangle irAreaRect = irMovieObject.GetMovieObj().GetIRAreaRect();
            }

            int numberOfPoints = points.Length;
            Point[] outPoints = new Point[numberOfPoints];

            // Batch count is the point count divided by 64, rounded up: 150 points give 2 full
            // batches plus 1 for the remaining 22, so 3, while exactly 128 points give 2.
            int numIterations = ((numberOfPoints >> 6) + (((numberOfPoints & 0x3F) == 0) ? 0 : 1));
            bool returnNull = false;

            for (int j = 0; j < numIterations; j++) {
                // All batches but the last hold 64 points; the last holds the rest, e.g. 150 - 128
                // = 22.
                if (j < (numIterations - 1)) {
                    batchSize = 64;
                }
                else {
                    batchSize = points.Length - (j << 6);
                }

                Point[] ptsBatch = new Point[batchSize];
                // A batch starts at index j times 64 in both the input and the output array, so
                // outPoints keeps the input order.
                int idxSrcStart = j << 6;

                Array.Copy(points, idxSrcStart, ptsBatch, 0, batchSize);

                if (intoIRSensor) {
                    irImg = _irImg;
                    if (null != irImg) { clippingMap = irImg.MapIRBitmapPoints2IRSensorPoints(ref ptsBatch, irImg.FractionalZoom, irImg.PIPMode); }

                    irMovieObject = _IRMovieObject;
                    if (null != irMovieObject) { clippingMap = irMovieObject.MapIRBitmapPoints2IRSensorPoints(ref ptsBatch, irMovieObject.FractionalZoom, irMovieObject.PIPMode); }

                    if (constrainToIRAreaOnly) {
                        for (int i = 0; i < batchSize; i++) {
                            // Under the constraint, a clear bit for any point of the batch makes
                            // the whole call return null; without the constraint the clipping map
                            // is ignored.
                            if (0 == (((ulong) 1 << i) & clippingMap)) {
                                returnNull = true;
                                break;
                            }
                        }
                    }
                }
                else {
                    irImg = _irImg;
                    if (null != irImg) { clippingMap = irImg.MapIRSensorPoints2IRBitmapPoints(ref ptsBatch, irImg.FractionalZoom, irImg.PIPMode); }

                    irMovieObject = _IRMovieObject;
                    if (null != irMovieObject) { clippingMap = irMovieObject.MapIRSensorPoints2IRBitmapPoints(ref ptsBatch, irMovieObject.FractionalZoom, irMovieObject.PIPMode); }

                    if (constrainToIRAreaOnly) {
                        for (int i = 0; i < batchSize; i++) {
                            if (0 == (((ulong) 1 << i) & clippingMap)) {
                                returnNull = true;
                                break;
                            }
                        }
                    }
                }

                // The batch is copied out before the null check; the partly filled array is
                // dropped when null is returned.
                Array.Copy(ptsBatch, 0, outPoints, idxSrcStart, batchSize);

                if (returnNull) { return null; }
            }
            return outPoints;
        }




        // Update the location of _this_ point/rect/ellipse marker in the sensor's space.
        private void UpdatePointRectEllipseIRSensorLocation(Rectangle location)
        {
            switch (_markerType) {
                case IR_MARKER_TYPE.STD_HOTTEST_POINT:
                case IR_MARKER_TYPE.STD_COLDEST_POINT:
                // Standard hottest and coldest points are stored like point markers, keeping only
                // Left and Top of the rectangle.
                case IR_MARKER_TYPE.POINT: {
                    IIRPointMarkerSetup pointSetup = (IIRPointMarkerSetup) _markerSetup;
                    Point pt = new Point(location.Left, location.Top);
                    pointSetup.SetPointLocation(pt);
                    break;
                }

                case IR_MARKER_TYPE.RECTANGLE: {
                    IIRRectMarkerSetup rectSetup = (IIRRectMarkerSetup) _markerSetup;
                    rectSetup.SetRectLocation(location);
                    break;
                }

                case IR_MARKER_TYPE.ELLIPSE: {
                    IIREllipseMarkerSetup ellipseSetup = (IIREllipseMarkerSetup) _markerSetup;
                    ellipseSetup.SetEllipseLocation(location);
                    break;
                }

                // Lines, polygons and the other standard types have no rectangle location and are
                // rejected.
                default:
                    throw new InvalidOperationException();
            }
        }

        private void UpdateLineIRSensorLocation(Point startPoint, Point endPoint)
        {
            // Only line markers have start and end locations; any other type is rejected before
            // the setup is cast.
            if (_markerType != IR_MARKER_TYPE.LINE) { throw new InvalidOperationException(); }

            IIRLineMarkerSetup lineSetup = (IIRLineMarkerSetup) _markerSetup;
            lineSetup.SetStartLocation(startPoint);
            lineSetup.SetEndLocation(endPoint);
        }

        private Point[] GetPolygonIRSensorLocation([MarshalAs(UnmanagedType.I1)] bool clone)
        {
            // Only polygon markers have a point list; the clone flag is passed straight to the
            // setup.
            if (_markerType != IR_MARKER_TYPE.POLYGON) { throw new InvalidOperationException(); }

            return ((IIRPolygonMarkerSetup) _markerSetup).GetPointList(clone);
        }

        private int UpdatePolygonIRSensorLocation(Point[] polygonPoints)
        {
            if (_markerType != IR_MARKER_TYPE.POLYGON) { throw new InvalidOperationException(); }

            // The point count is narrowed to ushort; SetPolygonCoordinates keeps it within
            // 3..65535 beforehand.
            return ((IIRPolygonMarkerSetup) _markerSetup).SetPointList(polygonPoints, (ushort) polygonPoints.Length, true);
        }

        /// <summary>
        /// Builds a scan-line coordinate block for the part of a rectangle that overlaps the
        /// sensor, returns null when there is no overlap, and hands ownership of the block to the
        /// caller.
        /// </summary>
        private unsafe MemoryBlock BuildPointOrRectCoordinateRaster(Rectangle location, ref Rectangle irSensorOverlapArea, out Size sensorSize)
        {
            irSensorOverlapArea = Rectangle.Empty;

            Rectangle mkRect = GeometryHelpers.MakeSureRectHasNonNullArea(location);

            Rectangle r = new Rectangle();
            IRImgISI irImg = _irImg;
            if (null != irImg) { r = irImg.GetImageObj().GetIRSensor().GetSensorRect(); }

            IRMovieObjectISI irMovieObject = _IRMovieObject;
            if (null != irMovieObject) { r = irMovieObject.GetMovieObj().GetIRSensor().GetSensorRect(); }

            // The sensor size is reported even when null is returned for a marker outside the
            // sensor.
            sensorSize = r.Size;

            if (!r.IntersectsWith(mkRect)) { return null; }
            // Intersecting trims the marker to the sensor, so the raster never lists coordinates
            // outside it.
            mkRect.Intersect(r);

            // Each scan line takes its Y coordinate, all its X coordinates and a terminator (two bytes each).
            // One more terminator closes the whole raster.

            short mkRectWidth = (short) mkRect.Width;
            short mkRectHeight = (short) mkRect.Height;
            // Size in bytes for 16-bit entries: each row needs its Y, one X per column and a -1
            // terminator, plus one final -1. A 3-wide, 2-high rectangle needs (3 + 2) * 2 * 2 + 2
            // = 22 bytes, i.e. 11 shorts: two rows of Y, three Xs and -1, then the closing -1.
            int requiredMemorySize = ((mkRectWidth + 2) * mkRectHeight * 2) + 2;

            // Rows run from the rectangle's Top up to Top + Height exclusive, columns from Left to
            // Left + Width exclusive; all coordinates are narrowed to short.
            short mkRectBottom = (short) mkRect.Top;
            short mkRectTop = (short) (mkRectBottom + mkRectHeight);
            short mkRectLeft = (short) mkRect.Left;
            short mkRectRight = (short) (mkRectLeft + mkRectWidth);

            MemoryBlock memoryBlock = null;
            MemoryBlock result;
            try {
                memoryBlock = MemoryBlock.New((uint) requiredMemorySize);

                // A null block is reported as OutOfMemoryException.
                if (null == memoryBlock) { throw new OutOfMemoryException(); }

                short* outPtr = (short*) memoryBlock.GetMemoryPtrDirect();

                for (short mkY = mkRectBottom; mkY < mkRectTop; mkY++) {
                    // Y coordinate of the scan line
                    *outPtr = mkY;
                    outPtr++;

                    // All X coordinates along this scan line
                    for (short mkX = mkRectLeft; mkX < mkRectRight; mkX++) {
                        *outPtr = mkX;
                        outPtr++;
                    }

                    // Terminator marking the end of this scan line
                    *outPtr = -1;
                    outPtr++;
                }
                *outPtr = -1;

                // The overlap area is set only after the whole block has been filled.
                irSensorOverlapArea = mkRect;

                result = memoryBlock;
                // Clearing the local hands ownership to result, so the finally block disposes the
                // block only when filling it failed.
                memoryBlock = null;
            }
            finally {
                if (null != memoryBlock) { memoryBlock.Dispose(); }
            }
            return result;
        }

        /// <summary>
        /// Point, rectangle and all standard types are rasterized from their rectangle location for
        /// the requested frame; ellipses, lines and polygons have their own builders.
        /// </summary>
        private MemoryBlock GetRasterizedPointOrRectMarkerCoordinates(int frameIndex, ref Rectangle irSensorOverlapArea, out Size sensorSize)
        {
            irSensorOverlapArea = Rectangle.Empty;

            switch (_markerType) {
                case IR_MARKER_TYPE.STD_HOTTEST_POINT:
                case IR_MARKER_TYPE.STD_COLDEST_POINT:
                case IR_MARKER_TYPE.STD_CENTER_POINT:
                case IR_MARKER_TYPE.STD_CENTER_BOX:
                case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
                case IR_MARKER_TYPE.POINT:
                case IR_MARKER_TYPE.RECTANGLE:
                    Rectangle location = GetPointRectEllipseIRSensorLocation(frameIndex, true);
                    return BuildPointOrRectCoordinateRaster(location, ref irSensorOverlapArea, out sensorSize);
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Create a baseline rasterized coordinate set from a line marker in the sensor's space.
        /// </summary>
        private MemoryBlock GetRasterizedLineMarkerCoordinates(ref Rectangle irSensorOverlapArea, out Size sensorSize)
        {
            GraphicsPath graphicsPath = null;

            irSensorOverlapArea = Rectangle.Empty;

            // The clip rectangle here is built from IRSensorSize at origin (0, 0), rather than
            // from the sensor rect the rectangle builder uses.
            Rectangle sensorRect = new Rectangle();

            IRImgISI irImg = _irImg;
            Size irSensSize;
            if (null != irImg) {
                irSensSize = irImg.IRSensorSize;
                Rectangle r1 = new Rectangle(Point.Empty, irSensSize);
                sensorRect = r1;
            }

            IRMovieObjectISI irMovieObject = _IRMovieObject;
            if (null != irMovieObject) {
                irSensSize = irMovieObject.IRSensorSize;
                Rectangle r2 = new Rectangle(Point.Empty, irSensSize);
                sensorRect = r2;
            }

            sensorSize = sensorRect.Size;

            Point startPoint = Point.Empty;
            Point endPoint = Point.Empty;

            GetLineIRSensorLocation(ref startPoint, ref endPoint);
            // ClipLine trims both endpoints to the sensor; a line wholly outside it yields null.
            if (!GeometryHelpers.ClipLine(ref startPoint, ref endPoint, sensorRect)) { return null; }

            Rectangle location = GeometryHelpers.InitRectFromLTRB(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);

            // Diagonal lines are traced through a GraphicsPath and BuildCoordinateRaster;
            // horizontal or vertical ones go to the rectangle builder with the endpoint rectangle
            // built above.
            if (!GeometryHelpers.IsLineSegmentHorizontal(startPoint, endPoint) && !GeometryHelpers.IsLineSegmentVertical(startPoint, endPoint)) {
                // The using block disposes the path once BuildCoordinateRaster has returned.
                using (graphicsPath = new GraphicsPath()) {
                    graphicsPath.AddLine(startPoint, endPoint);
                    return BuildCoordinateRaster(graphicsPath, ref irSensorOverlapArea, out sensorSize);
                }
            }
            return BuildPointOrRectCoordinateRaster(location, ref irSensorOverlapArea, out sensorSize);
        }

        /// <summary>
        /// Create a baseline rasterized coordinate set from an ellipse marker in the IR sensor's space.
        /// </summary>
        private MemoryBlock GetRasterizedEllipseMarkerCoordinates(ref Rectangle irSensorOverlapArea, out Size sensorSize)
        {
            GraphicsPath graphicsPath = null;

            irSensorOverlapArea = Rectangle.Empty;

            Rectangle sensorRect = new Rectangle();

            IRImgISI irImg = _irImg;
            Size irSensSize;
            if (null != irImg) {
                irSensSize = irImg.IRSensorSize;
                Rectangle r1 = new Rectangle(Point.Empty, irSensSize);
                sensorRect = r1;
            }

            IRMovieObjectISI irMovieObject = _IRMovieObject;
            if (null != irMovieObject) {
                irSensSize = irMovieObject.IRSensorSize;
                Rectangle r2 = new Rectangle(Point.Empty, irSensSize);
                sensorRect = r2;
            }

            sensorSize = sensorRect.Size;

            // The ellipse's bounding rectangle in sensor space, given a non-null area before it's
            // added to the path.
            Rectangle ellipseBounding = GetPointRectEllipseIRSensorLocation(0, false);
            ellipseBounding = GeometryHelpers.MakeSureRectHasNonNullArea(ellipseBounding);

            using (graphicsPath = new GraphicsPath()) {
                graphicsPath.AddEllipse(ellipseBounding);
                return BuildCoordinateRaster(graphicsPath, ref irSensorOverlapArea, out sensorSize);
            }
        }

        /// <summary>
        /// Create a baseline rasterized coordinate set from a polygon marker in the IR sensor's space.
        /// </summary>
        private MemoryBlock GetRasterizedPolygonMarkerCoordinates(ref Rectangle irSensorOverlapArea, out Size sensorSize)
        {
            GraphicsPath graphicsPath = null;

            irSensorOverlapArea = Rectangle.Empty;

            Rectangle sensorRect = new Rectangle();

            IRImgISI irImg = _irImg;
            Size irSensSize;
            if (null != irImg) {
                irSensSize = irImg.IRSensorSize;
                Rectangle r1 = new Rectangle(Point.Empty, irSensSize);
                sensorRect = r1;
            }

            IRMovieObjectISI irMovieObject = _IRMovieObject;
            if (null != irMovieObject) {
                irSensSize = irMovieObject.IRSensorSize;
                Rectangle r2 = new Rectangle(Point.Empty, irSensSize);
                sensorRect = r2;
            }

            sensorSize = sensorRect.Size;

            // Read without cloning, since the points are only copied into the path.
            Point[] polyPts = GetPolygonIRSensorLocation(false);

            using (graphicsPath = new GraphicsPath()) {
                graphicsPath.AddPolygon(polyPts);
                return BuildCoordinateRaster(graphicsPath, ref irSensorOverlapArea, out sensorSize);
            }
        }

        /// <summary>
        /// Raises the same NotSupportedException message that the location setters throw for
        /// standard markers.
        /// </summary>
        private static void ThrowStdMarkerLocationAdjustment()
        {
            throw new NotSupportedException("Standard IR marker's location can't be adjusted.");
        }
    }
}
