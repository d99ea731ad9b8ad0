/*
 * Converts between the image's marker data and its display and sensor coordinates, and reads
 * temperatures from the underlying infrared image or movie. The save helpers copy each on-screen
 * marker's shape, label flags, colour and annotation text into its file marker. Those settings
 * live as string key/value items in the marker's config container, found by key through one shared
 * lookup. Marker rasters from the file are expanded into point lists or boolean masks and then
 * into per-pixel temperature grids. The radiometric area is computed lazily from the display mode
 * and cached, and the area-based queries rely on it.
 */
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.Interfaces.CameraTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace Selmetra.Thermography.SmartView.OpenAccessPlugIn
{
	public partial class OANemesisImage :
                IsiImage,
				IIsiImageFile,
				IAnnotationsContainer,
				IEmissivity,
				IFusion2,
                IFusion,
                IHistogram,
                IImageInfo,
				IInfraredImage,
                IMarkers,
				IRadiometricPalette,
                ISimplePalette,
                IRadiometric,
                IReferenceImagesContainer,
                IAudioAnnotationContainer,
                ICapabilities,
                IRSensorBulkData,
                CameraType_Interface,
                CompassData,
                GPSData,
                AirTemperatureData,
                RelativeHumidityData,
                FusionImageDrawingAttributes
    {
        #region Save Methods
        /// <summary>
        /// Writes a rectangle marker's geometry and min/max/average label flags into its file
        /// marker. Both corners are converted from relative to sensor coordinates and treated as
        /// inclusive, hence the +1: corners (10,20) and (29,39) give a 20x20 rectangle.
        /// </summary>
        private void UpdateAnnotationBox(IRMarker2 fileMarker, MarkerRectangle marker)
        {
            // Standard file markers keep their geometry; only their label settings below are
            // updated.
            if (!fileMarker.IsStandard)
            {
                var point0 = RelativePointToMarkerPoint(new PointF(marker.Location.LocationRel.Left, marker.Location.LocationRel.Top), true);
                var point1 = RelativePointToMarkerPoint(new PointF(marker.Location.LocationRel.Right, marker.Location.LocationRel.Bottom), true);
                var markerSize = new Size(point1.X - point0.X + 1, point1.Y - point0.Y + 1);
                var fileRectangle = new Rectangle(point0, markerSize);

                fileMarker.SetPointRectEllipseCoordinates(true, fileRectangle);
            }
            
            IConfigDataContainer config = fileMarker.ConfigData;
            if (config != null)
            {
                SetMarkerConfigBool(config, displayMinOnLabelMarkerConfigKey, marker.DisplayMinOnLabel);
                SetMarkerConfigBool(config, displayMaxOnLabelMarkerConfigKey, marker.DisplayMaxOnLabel);
                SetMarkerConfigBool(config, displayAvgOnLabelMarkerConfigKey, marker.DisplayAverageOnLabel);
            }
        }

        /// <summary>
        /// Same as the box case but without the standard-marker check, so the ellipse's bounding
        /// rectangle is always written. Corners are inclusive, so (5,5) to (14,9) gives a 10x5
        /// rectangle.
        /// </summary>
        private void UpdateAnnotationEllipse(IRMarker2 fileMarker, MarkerEllipse marker)
        {
            var point0 = RelativePointToMarkerPoint(new PointF(marker.Location.LocationRel.Left, marker.Location.LocationRel.Top), true);
            var point1 = RelativePointToMarkerPoint(new PointF(marker.Location.LocationRel.Right, marker.Location.LocationRel.Bottom), true);
            var markerSize = new Size(point1.X - point0.X + 1, point1.Y - point0.Y + 1);
            var fileRectangle = new Rectangle(point0, markerSize);

            fileMarker.SetPointRectEllipseCoordinates(true, fileRectangle);

            var config = fileMarker.ConfigData;
            if (config != null)
            {
                SetMarkerConfigBool(config, displayMinOnLabelMarkerConfigKey, marker.DisplayMinOnLabel);
                SetMarkerConfigBool(config, displayMaxOnLabelMarkerConfigKey, marker.DisplayMaxOnLabel);
                SetMarkerConfigBool(config, displayAvgOnLabelMarkerConfigKey, marker.DisplayAverageOnLabel);
            }
        }

        /// <summary>
        /// Converts each relative polygon vertex to a sensor point and stores the list. Fewer than
        /// three vertices are padded with copies of the first vertex, so [A, B] is stored as [A, B,
        /// A].
        /// </summary>
        private void UpdateAnnotationPolygon(IRMarker2 fileMarker, MarkerPolygon marker)
        {
            int pointCount = marker.Points.Count;
            bool fewPoints = false;

            if (pointCount < 3)
            {
                // F9-7437: polygons with 2 points duplicate the points to make 3 points
                fewPoints = true;
            }

            var fileCoordinates = new Point[pointCount];
            for (int i = 0; i < pointCount; i++)
            {
                fileCoordinates[i] = RelativePointToMarkerPoint(new PointF(marker.Points[i].X, marker.Points[i].Y), true);
            }

            if (fewPoints)
            {
                // F9-7437: polygons with 2 points duplicate the points to make 3 points
                var newCoordinates = new Point[Math.Max(3, pointCount)];
                for (int i = 0; i < pointCount; i++)
                {
                    newCoordinates[i] = fileCoordinates[i];
                }
                // pointCount is advanced in this loop and no longer holds the marker's vertex
                // count afterwards.
                while (pointCount < 3)
                {
                    newCoordinates[pointCount++] = fileCoordinates[0];
                }
                fileCoordinates = newCoordinates;
            }
            fileMarker.SetPolygonCoordinates(true, fileCoordinates);

            var config = fileMarker.ConfigData;
            if (config != null)
            {
                SetMarkerConfigBool(config, displayMinOnLabelMarkerConfigKey, marker.DisplayMinOnLabel);
                SetMarkerConfigBool(config, displayMaxOnLabelMarkerConfigKey, marker.DisplayMaxOnLabel);
                SetMarkerConfigBool(config, displayAvgOnLabelMarkerConfigKey, marker.DisplayAverageOnLabel);
            }
        }

        /// <summary>
        /// Copies settings shared by all marker kinds: name, visibility, emissivity and background
        /// temperature, plus the name-on-label flag, label alignment, colour and annotation text as
        /// config strings.
        /// </summary>
        private static void UpdateAnnotationBase(IRMarker2 fileMarker, Marker marker)
        {
            fileMarker.Name = marker.Name;
            fileMarker.Visible = marker.Visible;

            MarkerRadiometric markerRad = marker as MarkerRadiometric;
            // Only non-standard markers receive emissivity and background temperature. The
            // background temperature is always passed in Celsius.
            if (!fileMarker.IsStandard)
            {
                fileMarker.SetEmissivity((float)markerRad.Emissivity.Value);
                fileMarker.SetBackgroundTemp((float)markerRad.BackgroundTemp.Celsius, TemperatureUnit.Celsius);
            }

            var config = fileMarker.ConfigData;
            if (config != null)
            {
                SetMarkerConfigBool(config, displayNameOnLabelMarkerConfigKey, marker.DisplayNameOnLabel);
                // Stored as the enum member name so GetMarkerConfigEnum can turn it back with
                // Enum.Parse.
                SetMarkerConfigData(config, labelAlignmentMarkerConfigKey, marker.LabelAlignment.ToString());
                // The colour is formatted with the invariant culture so the saved string does not
                // depend on the user's locale.
                SetMarkerConfigData(config, markerColorMakerConfigKey, new ColorConverter().ConvertToString(null, CultureInfo.InvariantCulture, marker.Color));
                SetMarkerConfigData(config, userAnnotationsMarkerConfigKey, marker.AnnotationText);
            }
        }
        #endregion

        #region IO Helpers
        /// <summary>
        /// Maps a sensor point to IR bitmap coordinates through Attributes and returns it as a
        /// PointF.
        /// </summary>
        protected PointF MarkerPointToScaledScreenPoint(Point point)
        {
            float screenX = point.X;
            float screenY = point.Y;

            Point resultPoint = new Point();
            Attributes.MapIRSensorPoint2IRBitmapPoint( ref point, out resultPoint);

            screenX = resultPoint.X;
            screenY = resultPoint.Y;

            return new PointF(screenX, screenY);
        }

        /// <summary>
        /// Turns a sensor point into a 0..1 fraction of the IR bitmap: a point mapped to (160,120)
        /// on a 320x240 bitmap gives (0.5,0.5).
        /// </summary>
        protected PointF MarkerPointToRelativePoint(Point point, bool alreadyScaled)
        {
            PointF p = MarkerPointToScaledScreenPoint(point);
            Size size = Attributes.IRBitmapSize;

            return new PointF(p.X / size.Width, p.Y / size.Height);
        }

        // Convert from relative 0..1 fraction to a point relative to the currently-selected display size in pixels
        protected Point RelativePointToMarkerPoint(PointF relativePoint, bool alreadyScaled)
        {
            // Filled by the bitmap-to-sensor mapping at the end of the method.
            Point point = new Point();

            // The scale depends on the display mode: the main image size in Visual mode, otherwise
            // the radiometric area's width and height. The area's offset is not added in either
            // branch.
            if (DisplayMode == FusionDisplayMode.Visual)
            {
                // Since we are drawing over the visual image portion, we need to
                // calculate the scaled point relative to the visual image dimension

                // convert to stream coordinates
                relativePoint.X = Math.Min(relativePoint.X, 0.999f);
                // The fraction is clamped to 0..0.999 so truncation stays inside the image: 0.999
                // x 320 = 319.68, which becomes column 319, the last valid index.
                relativePoint.X = Math.Max(relativePoint.X, 0.0f);
                relativePoint.Y = Math.Min(relativePoint.Y, 0.999f);
                relativePoint.Y = Math.Max(relativePoint.Y, 0.0f);

                relativePoint.X *= MainImage.Size.Width;
                relativePoint.Y *= MainImage.Size.Height;
            }
            else
            {
                // Since we are drwaing over the radiometric image portion, we need to
                // first calculate the scaled point relative to the radiometric area
                
                // convert to stream coordinates
                relativePoint.X = Math.Min(relativePoint.X, 0.999f);
                relativePoint.X = Math.Max(relativePoint.X, 0.0f);
                relativePoint.Y = Math.Min(relativePoint.Y, 0.999f);
                relativePoint.Y = Math.Max(relativePoint.Y, 0.0f);

                relativePoint.X *= RadiometricArea.Width;
                relativePoint.Y *= RadiometricArea.Height;
            }

            // Truncation to int rounds toward zero, so 12.9 becomes pixel 12.
            Point p = new Point((int)relativePoint.X, (int)relativePoint.Y);
            Attributes.MapIRBitmapPoint2IRSensorPoint(ref p, out point);

            return point;
        }

        #endregion

        #region Manage Markers

        /// <summary>
        /// Rebuilds every marker that has a matching file marker from the stored file coordinates,
        /// so its on-screen shape matches the current display mode. Markers without a file marker
        /// are left unchanged.
        /// </summary>
        private void ConvertMarkers(FusionDisplayMode oldDisplayMode, FusionDisplayMode newDisplayMode)
        {
            foreach (Marker marker in Markers)
            {
                var fileMarker = GetMatchingFileMarker(marker);
                if (fileMarker != null)
                {
                    MarkerPolygon markerPolygon = marker as MarkerPolygon;
                    // Moveable is set to true for the rewrite and then restored, so markers locked
                    // against moving can still have their position replaced.
                    bool originalMoveable = marker.Moveable;
                    marker.Moveable = true;
                    if (markerPolygon != null)
                    {
                        // convert Points information
                        markerPolygon.Points.Clear();
                        var points = fileMarker.GetPolygonCoordinates(true);
                        for (int i = 0; i < points.Length; i++)
                        {
                            // Each stored sensor coordinate is converted back to an annotation
                            // point. The polygon is then marked complete, because the stored
                            // vertex list is already whole.
                            var p = GetPolygonAnnotationPoint(points[i], true);
                            markerPolygon.Points.Add(p);
                        }

                        markerPolygon.CompletePolygon = true;
                    }
                    else
                    {
                        // convert Location information
                        // NOTE: we set the ignoreMarkerChanges flag here to prevent firing
                        // a ModifiedChanged event. We only are making the changes this way
                        // to ensure that the marker data is properly updated across the
                        // two modes. (NDIG-155)
                        bool ignoreChanges = ignoreMarkerChanges;
                        ignoreMarkerChanges = true;
                        // The location carries two areas from the file marker, built with the flag
                        // false and true.
                        marker.Location = new IsiImageLocation(GetAnnotationArea(false, fileMarker), GetAnnotationArea(true, fileMarker));
                        ignoreMarkerChanges = ignoreChanges;
                    }
                    marker.Moveable = originalMoveable;
                }
            }
        }

        /// <summary>
        /// Linear search of the config items by key. Returns the index of the first matching key,
        /// or -1 when config is null or no key matches, so with duplicate keys the earliest wins.
        /// </summary>
        private static int GetMarkerConfigIndex(IConfigDataContainer config, string key)
        {
            int hResult = -1;
            if (config != null)
            {
                var count = config.GetConfigItemsCount();
                int size;
                for (int i = 0; i < count; i++)
                {
                    // size is reset before each call because it is passed by ref to the key
                    // getter.
                    size = 0;
                    string currentKey = string.Empty;
                    currentKey = config.GetConfigItemKey(i, ref size);
                    if (currentKey.CompareTo(key) == 0) //comparisons are case sensitive
                    {
                        hResult = i;
                        break;
                    }
                }
            }
                
            return hResult;
        }

        /// <summary>
        /// Adds the item when the key is missing and otherwise replaces it at its index. Repeated
        /// saves therefore overwrite one item instead of adding more. A null config does nothing.
        /// </summary>
        private static void SetMarkerConfigData(IConfigDataContainer config, string key, string data)
        {
            if (config != null)
            {
                int index = GetMarkerConfigIndex(config, key);
                if (index == -1)
                {
                    int moniker = 0;
                    config.AddConfigItem(key, data, ref moniker);
                }
                else
                {
                    config.ChangeConfigItem(index, key, data);
                }
            }
        }

        /// <summary>
        /// Booleans are stored as "True" or "False" using the invariant culture, the format
        /// bool.TryParse reads back.
        /// </summary>
        private static void SetMarkerConfigBool(IConfigDataContainer config, string key, bool data)
        {
            SetMarkerConfigData(config, key, data.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns an empty string when config is null or the key is absent, so callers cannot tell
        /// a missing key from an empty value.
        /// </summary>
        private string GetMarkerConfigData(IConfigDataContainer config, string key)
        {
            string data = string.Empty;
            if (config != null)
            {
                var index = GetMarkerConfigIndex(config, key);
                if (index >= 0)
                {
                    int size = 0;
                    data = config.GetConfigItemData(index, ref size);
                }
            }

            return data;
        }

        /// <summary>
        /// Returns defaultValue only when the key is absent. When the key exists but its text is
        /// not a boolean, bool.TryParse sets the result to false, so false is returned instead of
        /// the default.
        /// </summary>
        private bool GetMarkerConfigBool(IConfigDataContainer config, string key, bool defaultValue)
        {
            var boolValue = defaultValue;
            if (config != null)
            {
                var index = GetMarkerConfigIndex(config, key);
                if (index >= 0)
                {
                    bool.TryParse(GetMarkerConfigData(config, key), out boolValue);
                }
            }

            return boolValue;
        }

        /// <summary>
        /// Returns defaultValue when the key is absent. A stored string that is not a member name
        /// or value of enumType, including an empty one, makes Enum.Parse throw ArgumentException.
        /// </summary>
        private object GetMarkerConfigEnum(IConfigDataContainer config, string key, Type enumType, object defaultValue)
        {
            var enumValue = defaultValue;
            if (config != null)
            {
                var index = GetMarkerConfigIndex(config, key);
                if (index >= 0)
                {
                    string data = GetMarkerConfigData(config, key);

                    enumValue = Enum.Parse(enumType, data);
                }
            }

            return enumValue;
        }
        #endregion

        #region IRadiometric methods

        /// <summary>
        /// Reads one temperature per raster point of the marker using the marker's own emissivity
        /// and background temperature. Points whose read throws are dropped silently, so the list
        /// can be shorter than the point set. A null marker gives an empty list and the radiometric
        /// area size.
        /// </summary>
        public virtual IEnumerable<SensorTemperaturePoint> GetAllSensorTemperatures(int frameIndex, MarkerRadiometric marker, out Size sensorSize)
        {
            List<SensorTemperaturePoint> temperatures = new List<SensorTemperaturePoint>();
            if(marker != null)
            {
                sensorSize = new Size(0, 0);
                IEnumerable<Point> sensorPoints = GetAllSensorPoints(marker, out sensorSize);

                Size modelSize = this.Attributes.ImageInfo.ModelIRSensorSize;
                GC.GetTotalMemory(true);
                // A forced generation-0 collection runs whenever the count of stored temperatures
                // reaches a multiple of one twentieth of the model sensor's pixel count: 320x240 =
                // 76800 gives an interval of 3840.
                int interval = (modelSize.Width * modelSize.Height) / 20;
                foreach (Point pt in sensorPoints)
                {
                    SensorTemperaturePoint t = new SensorTemperaturePoint(pt.X, pt.Y);
                    try
                    {
                        t.TemperatureValue = GetSensorTemperature(frameIndex, pt.X, pt.Y, (double)marker.Emissivity.Value, (double)marker.BackgroundTemp.Celsius);
                        temperatures.Add(t);
                    }
                    catch
                    {
                    }
                    if(temperatures.Count%interval == 0)
                    {
                        GC.Collect(0, GCCollectionMode.Forced);
                        GC.GetTotalMemory(true);
                    }
                }
            }
            else
            {
                sensorSize = RadiometricArea.Size;
            }
            return temperatures;
        }

        /// <summary>
        /// Builds a row-major grid the size of the marker raster, [row][column]. Pixels inside the
        /// marker hold temperatures in the requested unit and the rest hold NaN. The grid is then
        /// cropped to the outline FindOutline reports. Returns null when marker is null.
        /// </summary>
        public float[][] GetAllSensorTemperatureValues(
                int                  frameIndex,
                MarkerRadiometric    marker,
                TemperatureUnit      units,
            out Size                 sensorSize)
        {
            float[][] retvals = null;
            if (marker != null)
            {
                bool[][] sensorPointsMap = GetAllSensorPointsMap(marker, out sensorSize);
                            
                retvals = new float[sensorSize.Height][];
                for (int j = 0; j < sensorSize.Height; j++)
                {
                    retvals[j] = new float[sensorSize.Width];
                    for (int i = 0; i < sensorSize.Width; i++)
                    {
                        // When no file marker matches, the map is null and every cell becomes NaN
                        // across the full radiometric area size.
                        if (sensorPointsMap != null && sensorPointsMap[j][i] == true)
                        {
                            Temperature t = GetSensorTemperature(frameIndex, i, j, (double)marker.Emissivity.Value, (double)marker.BackgroundTemp.Celsius);
                            retvals[j][i] = (float)t.GetAs(units);
                        }
                        else
                        {
                            retvals[j][i] = float.NaN;
                        }
                    }
                }
                
                int left;
                int top;
                int bottom;
                int right;
                bool found = MarkerRadiometric.FindOutline(retvals, out left, out top, out bottom, out right);
                if (found)
                {
                    // Outline bounds are inclusive: left 5, right 9, top 2, bottom 4 gives a 5x3
                    // region starting at (5,2).
                    Rectangle newRect = new Rectangle(left, top, right - left + 1, bottom - top + 1);
                    retvals = Selmetra.Thermography.IRAccess.Utilities.PixelUtilities.SelectRegion(retvals, newRect);
                }
            }
            else
            {
                sensorSize = RadiometricArea.Size;
            }
            GC.Collect(0);
            GC.GetTotalMemory(true);
            
            return retvals;
        }

        /// <summary>
        /// Clamps value into [minValue, maxValue]: -3 with 0..10 gives 0, and 14 gives 10.
        /// </summary>
        private int ForceToWithinRange(int value, int minValue, int maxValue)
        {

            if (value < minValue) value = minValue;
            if (value > maxValue) value = maxValue;
            return value;
        }


        /// <summary>
        /// Expands the marker's raster for frame 0 into sensor points, one per column index on each
        /// raster row. sensorSize is overwritten with the raster's size when a file marker is
        /// found, otherwise it keeps the radiometric area size.
        /// </summary>
        public virtual IEnumerable<Point> GetAllSensorPoints(MarkerRadiometric marker, out Size sensorSize)
        {
            List<Point> points = new List<Point>();
            sensorSize = RadiometricArea.Size;

            if (marker != null)
            {
                IRMarker2 fileMarker = GetMatchingFileMarker(marker);
                if (fileMarker != null)
                {
                    var raster = fileMarker.GetMarkerRaster(0, out sensorSize);
                    if (raster != null)
                    {
                        bool EOF = false;
                        int sensorRowIndex = 0;
                        // The first line is read before the loop so the do-while body always has a
                        // row. The loop stops when MoveNext reports no more rows or the next line
                        // comes back null.
                        int[] sensorColumnIndices = raster.GetFirstRasterLine(out sensorRowIndex);

                        do
                        {
                            for (int i = 0; i < sensorColumnIndices.Length; i++)
                            {
                                points.Add(new Point(sensorColumnIndices[i], sensorRowIndex));
                            }

                            EOF = !raster.MoveNext();
                            sensorColumnIndices = raster.GetNextRasterLine(out sensorRowIndex);
                            if (sensorColumnIndices == null)
                            {
                                EOF = true;
                            }
                        }
                        while (!EOF);
                    }
                }
            }

            return points;
        }

        /// <summary>
        /// Same raster walk as GetAllSensorPoints, but it marks a [row][column] boolean mask
        /// instead of listing points. A null marker or unmatched file marker returns null. A
        /// matched marker with a null raster returns an all-false mask.
        /// </summary>
        public virtual bool[][] GetAllSensorPointsMap(MarkerRadiometric marker, out Size sensorSize)
        {
            bool[][] retvals = null;
            sensorSize = RadiometricArea.Size;

            if (marker != null)
            {
                IRMarker2 fileMarker = GetMatchingFileMarker(marker);
                if (fileMarker != null)
                {
                    var raster = fileMarker.GetMarkerRaster(0, out sensorSize);
                    retvals = new bool[sensorSize.Height][];
                    for (int j = 0; j < sensorSize.Height; j++)
                    {
                        retvals[j] = new bool[sensorSize.Width];
                    }
                    if (raster != null)
                    {
                        bool EOF = false;
                        int sensorRowIndex = 0;
                        int[] sensorColumnIndices = raster.GetFirstRasterLine(out sensorRowIndex);

                        do
                        {
                            for (int i = 0; i < sensorColumnIndices.Length; i++)
                            {
                                retvals[sensorRowIndex][sensorColumnIndices[i]] = true;
                            }

                            EOF = !raster.MoveNext();
                            sensorColumnIndices = raster.GetNextRasterLine(out sensorRowIndex);
                            if (sensorColumnIndices == null)
                            {
                                EOF = true;
                            }
                        }
                        while (!EOF);
                    }
                }
            }

            return retvals;
        }

        #endregion

        #region ISaveXmlInternal Members

        private void SaveMarkerData()
        {
        }

        #endregion

        #region IRadiometricSupport Members
        public event EventHandler RadiometryChanged;

        /// <summary>
        /// Retrieve radiometric information from the file associated with the specified frame.
        /// </summary>
        /// <param name="frameIndex">Index of the frame to get the radiometry data for.</param>
        protected virtual void GetRadiometryData(int frameIndex)
        {
            // Get the Radiometric Data
            GetRadiometricArea();
            GetImageStatistics(frameIndex);

            // GetRadiometricArea sets its own valid flag, so after this both the area and the
            // statistics count as current.
            radiometryIsValid = true;
        }

        /// <summary>
        /// These sizes are cast to short, so dimensions above 32767 would not fit.
        /// </summary>
        private short ModelRows => (short)Attributes.ImageInfo.ModelIRSensorSize.Height;

        private short ModelColumns => (short)Attributes.CameraInfo.IRSensorSize.Width;

        private short IRFrameRows => (short)Attributes.CameraInfo.IRSensorSize.Height;

        private short IRFrameColumns => (short)Attributes.CameraInfo.IRSensorSize.Width;

        /// <summary>
        /// Fills the average, minimum, maximum, cold and hot point locations and standard deviation
        /// from the standard full-sensor marker, all in Celsius. Nothing changes when the sensor
        /// reports zero rows or columns, or when that marker is not an IRMarker2.
        /// </summary>
        private void GetImageStatistics(int frameIndex)
        {
            var rowCnt = IRFrameRows;
            var colCnt = IRFrameColumns;

            if (rowCnt * colCnt > 0)
            {
                var min = 0.0f;
                var max = 0.0f;

                var markerBg = Attributes.Markers.GetStdMarker(IR_MARKER_TYPE.STD_FULL_IR_SENSOR);
                
                if (markerBg is IRMarker2 largeMarker)
                {
                    averageTemp.Celsius = largeMarker.GetAvgTemp(frameIndex, TemperatureUnit.Celsius);

                    min = (float)largeMarker.GetMinTemp(frameIndex, TemperatureUnit.Celsius);
                    coldPoint = largeMarker.GetMinTempLocation(frameIndex);

                    max = (float)markerBg.GetMaxTemp(frameIndex, TemperatureUnit.Celsius);
                    hotPoint = largeMarker.GetMaxTempLocation(frameIndex);

                    stdev = largeMarker.GetStdDev(frameIndex, TemperatureUnit.Celsius);

                    // The image temperature range is updated only when both extremes are real
                    // numbers, so a NaN reading keeps the previous range.
                    if (!(float.IsNaN(min) || float.IsNaN(max)))
                    {
                        imageTempRange.SetMinMaxValues(TemperatureUnit.Celsius, min, max);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieve the radiometric area.
        /// </summary>
        protected virtual void GetRadiometricArea()
        {
            // In Visual mode the radiometric area is the picture-in-picture size centred in the
            // main image: a 640x480 image with a 320x240 PIP area gives (160,120,320,240). In any
            // other mode it is the whole main image.
            if (DisplayMode == FusionDisplayMode.Visual)
            {
                Size mainImageSize = MainImage.Size;
                
                Size pipAreaSize = Attributes.GetPIPAreaSize();
                int w = pipAreaSize.Width;
                int h = pipAreaSize.Height;

                radiometricArea = new Rectangle(new Point(mainImageSize.Width / 2 - w / 2, mainImageSize.Height / 2 - h / 2), new Size(w, h));
            }
            else
            {
                radiometricArea = new Rectangle(new Point(0, 0), MainImage.Size);
            }
            radiometricAreaIsValid = true;
        }

        /// <summary>
        /// Get the area of the image radiometry is associated with.
        /// </summary>
        public System.Drawing.Rectangle RadiometricArea
        {
            // Computed lazily: the cached rectangle is returned as is until radiometricAreaIsValid
            // is false, and then recomputed.
            get
            {
                if (radiometricAreaIsValid == false)
                {
                    GetRadiometricArea();
                }
                return radiometricArea;
            }
        }


        /// <summary>
        /// Retrieve the specified backgroubd and measurement parameters for the radiometric reading of the current frame.
        /// </summary>
        /// <param name="frameIndex">The index of the frame to get the reading for.</param>
        /// <param name="x">The x coordinate of the sensor point to radiometrically evaluate.</param>
        /// <param name="y">The y coordinate of the sensor point to radiometrically evaluate.</param>
        public Temperature GetTemperature(int frameIndex, int x, int y)
        {
            Temperature t = null;

            // Returns null for points outside the radiometric area.
            if(RadiometricArea.Contains(new Point(x, y)))
            {
                Point losPoint = new Point(x, y);
                Point imagePoint = new Point(0, 0);
                try
                {
                    if(this.Attributes != null)
                    {
                        // The point is mapped from bitmap to sensor coordinates. Without
                        // Attributes, imagePoint stays at (0,0).
                        Attributes.MapIRBitmapPoint2IRSensorPoint(ref losPoint, out imagePoint);
                    }

                    t = new Temperature();
                    if(this.IrImage != null)
                    {
                        t.Celsius = this.IrImage.GetIRSensorTemp(frameIndex, imagePoint.X, imagePoint.Y, TemperatureUnit.Celsius);
                    }
                    else if(this.Attributes != null)
                    {
                        // The movie path reads MovieFrameIndex instead of the frameIndex argument.
                        IRMovieObject movieObj = this.Attributes as IRMovieObject;
                        t.Celsius = movieObj.GetIRSensorTemp(this.MovieFrameIndex, imagePoint.X, imagePoint.Y, TemperatureUnit.Celsius);

                    }
                }
                catch
                {
                }
            }

            return t;
        }

        /// <summary>
        /// Retrieve the specified backgroubd and measurement parameters for the radiometric reading of the current frame.
        /// </summary>
        /// <param name="frameIndex">The index of the frame to get the reading for.</param>
        /// <param name="x">The x coordinate of the sensor point to radiometrically evaluate.</param>
        /// <param name="y">The y coordinate of the sensor point to radiometrically evaluate.</param>
        /// <param name="emiss">The emissivity value to use for the measurement.</param>
        /// <param name="bgTemp">The background temperature (in celsius) to use for the measurement.</param>
        public Temperature GetTemperature(int frameIndex, int x, int y, double emiss, double bgTemp)
        {
            Temperature t = null;
            // Unlike the three-argument overload, this one converts to sensor coordinates by
            // subtracting the area's origin instead of calling the bitmap mapping: with the area
            // at (160,120), point (200,150) becomes (40,30).
            if(RadiometricArea.Contains(new Point(x, y)))
            {
                x -= radiometricArea.X;
                y -= radiometricArea.Y;
                t = new Temperature();
                if(this.IrImage != null)
                {
                    t.Celsius = IrImage.GetIRSensorTempEx(frameIndex, x, y, emiss, bgTemp, TemperatureUnit.Celsius);
                }
                else //movie
                {
                    IRMovieObject movieObj = this.Attributes as IRMovieObject;
                    if(movieObj != null)
                    {
                        // Movie readings need a relative humidity, and a fixed value of 1.00 is
                        // passed.
                        double relHumidity = 1.00;
                        t.Celsius = movieObj.GetIRSensorTempEx(frameIndex, x, y, emiss, bgTemp, relHumidity, TemperatureUnit.Celsius);
                    }
                }
            }

            return t;
        }

        /// <summary>
        /// Takes coordinates already in sensor space with no area check. It always returns a
        /// Temperature object, left unset when there is neither an image nor a movie.
        /// </summary>
        public Temperature GetSensorTemperature(int frameIndex, int x, int y)
        {
            Temperature t = null;
            t = new Temperature();
            if(this.IrImage != null)
            {
                t.Celsius = IrImage.GetIRSensorTemp(frameIndex, x, y, TemperatureUnit.Celsius);
            }
            else //movie
            {
                IRMovieObject movieObj = this.Attributes as IRMovieObject;
                if(movieObj != null)
                {
                    t.Celsius = movieObj.GetIRSensorTemp(frameIndex, x, y, TemperatureUnit.Celsius);
                }
            }

            return t;
        }

        /// <summary>
        /// Same as the overload above, but uses the given emissivity and background temperature in
        /// Celsius, and relative humidity 1.00 for movies.
        /// </summary>
        public Temperature GetSensorTemperature(int frameIndex, int x, int y, double emiss, double bgTemp)
        {
            Temperature t = null;
            t = new Temperature();
            if(IrImage != null)
            {
                t.Celsius = this.IrImage.GetIRSensorTempEx(frameIndex, x, y, emiss, bgTemp, TemperatureUnit.Celsius);
            }
            else //movie
            {
                IRMovieObject movieObj = this.Attributes as IRMovieObject;
                if(movieObj != null)
                {
                    double relHumidity = 1.00;
                    t.Celsius = movieObj.GetIRSensorTempEx(frameIndex, x, y, emiss, bgTemp, relHumidity, TemperatureUnit.Celsius);
                }
            }

            return t;
        }

        /// <summary>
        /// Returns Red for points inside the radiometric area and Black outside it. The shifted x
        /// and y do not change the result.
        /// </summary>
        public System.Drawing.Color GetColor(int frameIndex, int x, int y)
        {
            System.Drawing.Color result = System.Drawing.Color.Black;

            
            if(RadiometricArea.Contains(new Point(x, y)))
            {
                x -= radiometricArea.X;
                y -= radiometricArea.Y;
                result = System.Drawing.Color.Red;
            }

            return result;
        }

        /// <summary>
        /// Sets sensorSize from the radiometric area and returns an empty list.
        /// </summary>
        public virtual IEnumerable<Temperature> GetAllTemperatures(int frameIndex, out Size sensorSize) 
        {
            sensorSize = RadiometricArea.Size;

            return new List<Temperature>();
        }

        /// <summary>
        /// Lists every point of the radiometric area row by row. Right and Bottom are exclusive, so
        /// a 4x3 area gives 12 points.
        /// </summary>
        public virtual IEnumerable<Point> GetAllSensorPoints(out Size sensorSize)
    	{
			List<Point> points = new List<Point>();
            // Reading the property first makes sure the cached radiometricArea field, used below,
            // has been computed.
            sensorSize = RadiometricArea.Size;
            
            int left = radiometricArea.Left;
            int right = radiometricArea.Right;
            int top = radiometricArea.Top;
            int bottom = radiometricArea.Bottom;

            for(int y = top; y < bottom; y++)
			{
				for(int x = left; x < right; x++)
				{
					points.Add(new Point(x, y));
				}
			}

			return points;
		}

		/// <summary>
		/// Pairs each point of the cached radiometric area with its temperature and colour, both
		/// read through the IRadiometric interface.
		/// </summary>
		public IEnumerable<SensorTemperaturePoint> GetAllSensorTemperaturesSingletons(int frameIndex)
		{
			List<SensorTemperaturePoint> points = new List<SensorTemperaturePoint>();

            IRadiometric iRadiometric = this;
            int left = radiometricArea.Left;
            int right = radiometricArea.Right;
            int top = radiometricArea.Top;
            int bottom = radiometricArea.Bottom;

            for(int y = top; y < bottom; y++)
            {
                for(int x = left; x < right; x++)
                {
                    Color c = iRadiometric.GetColor(frameIndex, x, y);
                    // The colour's red and blue channels are swapped, so Red from GetColor is
                    // stored as blue.
                    points.Add(new SensorTemperaturePoint(x, y, iRadiometric.GetTemperature(frameIndex, x, y), Color.FromArgb(255, c.B, c.G, c.R)));
                }
            }

			return points;
		}
		#endregion
    }
}
