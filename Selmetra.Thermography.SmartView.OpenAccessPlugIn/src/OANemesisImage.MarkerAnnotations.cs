using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.Interfaces.CameraTypes;
using LanguageLookup = Selmetra.Thermography.IRAccess.Language.LanguageLookup;
using System;
using System.Drawing;
using System.Xml.Serialization;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.OpenAccessPlugIn
{
    /// <summary>
    /// Class that defines an Open Access IR image.
    /// </summary>
    public partial class OANemesisImage : IsiImage, IIsiImageFile, IAnnotationsContainer, IEmissivity,
        IFusion2, IFusion, IHistogram, IImageInfo, IInfraredImage, IMarkers, IRadiometricPalette, ISimplePalette, IRadiometric, IReferenceImagesContainer,
        IAudioAnnotationContainer, ICapabilities, IRSensorBulkData, CameraType_Interface,
        CompassData, GPSData, AirTemperatureData, RelativeHumidityData,
        FusionImageDrawingAttributes
    {
        /// <summary>
        /// Create a marker annotation
        /// </summary>
        /// <param name="srcMarker">marker file extended with Point marker attributes</param>
        /// <param name="displayUnits">units used to display temperatures</param>
        /// <returns>new marker annotation property object</returns>
        MarkerPoint CreateMarkerCenterPoint(IRMarker2 srcMarker, TemperatureUnit displayUnits)
        {
            // Uses the smaller of the two rectangles a point marker can report; only its top-left
            // corner is used below.
            Rectangle r = srcMarker.GetPointRectEllipseCoordinates(0, true);
            PointF p = new PointF(r.Left, r.Top);
            // Position as a fraction of the IR frame. For a 320x240 frame and a corner at (161,
            // 121) this gives (0.503, 0.504).
            PointF relativeLocation = new PointF((float)r.Left / (float)IRFrameColumns, (float)r.Top / (float)IRFrameRows);

            // workaround for issue 10919 --start
            if ((Math.Abs(0.5 - relativeLocation.X) > 0.02) || (Math.Abs(0.5 - relativeLocation.Y) > 0.02))
            {
                relativeLocation = new PointF(0.5f, 0.5f);
            }
            // workaround for issue 10919 --end

            MarkerCenterPoint a = new MarkerCenterPoint(calibrationRange, displayRange, calibrationTableRange, displayUnits, p, relativeLocation);
            
            // If the configuration data is null then let the markers assume the default
            IConfigDataContainer markerConfigDataContainer = srcMarker.ConfigData;
            // Unlike the hot and cold creators, this passes ConfigData on without a null check, so
            // GetMarkerConfigBool decides what a missing container means. The default here is
            // true.
            a.DisplayTemperatureOnLabel = this.GetMarkerConfigBool(markerConfigDataContainer, displayTempOnLabelMarkerConfigKey, true);

            return a;
        }

        /// <summary>
        /// Create a "Hot spot" marker 
        /// </summary>
        /// <param name="srcMarker">marker file extended with HOT marker attributes</param>
        /// <param name="displayUnits">units used to display temperatures</param>
        /// <returns>new HOT marker annotation property object</returns>
        MarkerHot CreateMarkerHot(IRMarker2 srcMarker, TemperatureUnit displayUnits)
        {
            // The first location is absolute scaled-screen coordinates and the second is relative
            // (percent) coordinates. Both come from the top-left of the stored point rectangle.
            MarkerHot newMarker = new MarkerHot(calibrationRange, displayRange, calibrationTableRange, displayUnits, GetAnnotationLocation(true, srcMarker), GetAnnotationLocation(false, srcMarker));

            // If the configuration data is null then let the markers assume the default
            IConfigDataContainer markerConfigDataContainer = srcMarker.ConfigData;
            // When the file marker has no config data, the label flag keeps the marker class's own
            // default.
            if (null != markerConfigDataContainer)
            {
                newMarker.DisplayTemperatureOnLabel = this.GetMarkerConfigBool(markerConfigDataContainer, displayTempOnLabelMarkerConfigKey, true);
            }

            // The parent image and the localized name are set after construction. The visibility
            // comes from the file marker, so a hidden file marker stays hidden on screen.
            newMarker.ParentImage = this;
            newMarker.Name = LanguageLookup.GetString("HOT_POINT");
            newMarker.Visible = srcMarker.Visible;
            return newMarker;
        }

        /// <summary>
        /// Create a "Cold spot" marker 
        /// </summary>
        /// <param name="srcMarker">marker file extended with COLD marker attributes</param>
        /// <param name="displayUnits">units used to display temperatures</param>
        /// <returns>new COLD marker annotation property object</returns>
        MarkerCold CreateMarkerCold(IRMarker2 srcMarker, TemperatureUnit displayUnits)
        {
            // Same as the hot spot: the first location is absolute and the second is relative.
            MarkerCold newMarker = new MarkerCold(calibrationRange, displayRange, calibrationTableRange, displayUnits, GetAnnotationLocation(true, srcMarker), GetAnnotationLocation(false, srcMarker));

            // If the configuration data is null then let the markers assume the default
            IConfigDataContainer markerConfigDataContainer = srcMarker.ConfigData;
            // When the file marker has no config data, the label flag keeps the marker class's own
            // default.
            if (null != markerConfigDataContainer)
            {
                newMarker.DisplayTemperatureOnLabel = this.GetMarkerConfigBool(markerConfigDataContainer, displayTempOnLabelMarkerConfigKey, true);
            }
            
            newMarker.ParentImage = this;
            newMarker.Name = LanguageLookup.GetString("COLD_POINT");
            newMarker.Visible = srcMarker.Visible;
            return newMarker;
        }

        /// <summary>
        /// Create a marker annotation from an Nemesis polygon marker (no maximum on number of vertices assumed)
        /// </summary>
        /// <param name="srcMarker">marker file extended with Polygon marker attributes</param>
        /// <param name="displayUnits">units used to display temperatures</param>
        /// <returns>new polygon marker annotation property object</returns>
        MarkerPolygon CreateMarkerPolygon(IRMarker2 srcMarker, TemperatureUnit displayUnits)
        {
            MarkerPolygon a = new MarkerPolygon(calibrationRange, displayRange, calibrationTableRange, displayUnits);

            // Discards any vertices the constructor may have added, so the annotation holds
            // exactly the file's vertices and in the file's order.
            a.Points.Clear();
            Point[] points = srcMarker.GetPolygonCoordinates(true);
            // A null vertex array leaves an empty polygon that is still flagged complete below.
            if (null != points)
            {
                for (int i = 0; i < points.Length; i++)
                {
                    // Each vertex is stored in relative coordinates, not screen coordinates.
                    PointF polyPoint = GetPolygonAnnotationPoint(points[i], true);
                    a.Points.Add(polyPoint);
                }                
            }

            // The polygon is treated as closed, so the UI does not wait for further vertices.
            a.CompletePolygon = true;  // assume the file model has a complete polygon
            // If the configuration data is null then let the markers assume the default
            IConfigDataContainer markerConfigDataContainer = srcMarker.ConfigData;
            // All three label flags default to true when the config data lacks them.
            a.DisplayMinOnLabel = this.GetMarkerConfigBool(markerConfigDataContainer, displayMinOnLabelMarkerConfigKey, true);
            a.DisplayMaxOnLabel = this.GetMarkerConfigBool(markerConfigDataContainer, displayMaxOnLabelMarkerConfigKey, true);
            a.DisplayAverageOnLabel = this.GetMarkerConfigBool(markerConfigDataContainer, displayAvgOnLabelMarkerConfigKey, true);
                
            return a;
        }

        /// <summary>
        /// Return the position and size of an annotation in sub-pixel coordinates
        /// </summary>
        /// <param name="absoluteCoords">flag to select absolute (or percent) coordinates</param>
        /// <param name="srcMarker">annotation property that will receive position and size values</param>
        /// <returns></returns>
        protected RectangleF GetAnnotationArea(bool absoluteCoords, IRMarker2 srcMarker)
        {
            int x1 = 0;
            int y1 = 0;
            int x2 = 0;
            int y2 = 0;

            // Polygons and any other unlisted type fall through with all four coordinates at 0.
            // The result is then the converted origin with zero size.
            switch (srcMarker.Type)
            {
                case IR_MARKER_TYPE.POINT:
                case IR_MARKER_TYPE.ELLIPSE:
                case IR_MARKER_TYPE.RECTANGLE:
                case IR_MARKER_TYPE.STD_HOTTEST_POINT:
                case IR_MARKER_TYPE.STD_COLDEST_POINT:
                case IR_MARKER_TYPE.STD_CENTER_POINT:
                    // Only the corners are used, so for point, hot, cold and centre-point markers the
                    // area is the small point rectangle.
                    Rectangle r = srcMarker.GetPointRectEllipseCoordinates(0, true);   // will return smaller of the two possible point marker rectangles
                    x1 = r.Left;
                    y1 = r.Top;
                    x2 = r.Right;
                    y2 = r.Bottom;
                    break;
                case IR_MARKER_TYPE.LINE:
                    Point p1;
                    Point p2;
                    // For lines the "area" spans from the start point to the end point. The size
                    // can therefore be negative when the end lies above or left of the start.
                    srcMarker.GetLineCoordinates(true, out p1, out p2);
                    x1 = p1.X;
                    y1 = p1.Y;
                    x2 = p2.X;
                    y2 = p2.Y;
                    break;
            }

            PointF p1a;
            PointF p2a;
            if (absoluteCoords)
            {
                p1a = MarkerPointToScaledScreenPoint(new Point(x1, y1));
                p2a = MarkerPointToScaledScreenPoint(new Point(x2, y2));
            }
            else
            {
                // Here true is passed to the relative conversion, as in the point and polygon
                // helpers.
                p1a = MarkerPointToRelativePoint(new Point(x1, y1), true);
                p2a = MarkerPointToRelativePoint(new Point(x2, y2), true);
            }

            // Width and height are the difference of the two converted corners, so both corners
            // must use the same coordinate system.
            SizeF s = new SizeF(p2a.X - p1a.X, p2a.Y - p1a.Y);
            return new RectangleF(p1a, s);
        }

        /// <summary>
        /// Return the position of a point-based marker annotation in floating-point screen coordinates
        /// </summary>
        /// <param name="absolute"> predicate that selects absolute (or percentvalue) coordinates</param>
        /// <param name="srcMarker">interface to extended marker annotation object (not positioned for OA)</param>
        /// <returns></returns>
        protected PointF GetAnnotationLocation(bool absolute, IRMarker2 srcMarker)
        {
            // Only the top-left corner of the point rectangle is returned; its size is ignored.
            Rectangle r = srcMarker.GetPointRectEllipseCoordinates(0, true);   // will return smaller of the two possible point marker rectangles

            PointF p;
            if (absolute)
            {
                p = MarkerPointToScaledScreenPoint(new Point(r.Left, r.Top));
            }
            else
            {
                p = MarkerPointToRelativePoint(new Point(r.Left, r.Top),true);
            }
            return p;
        }

        /// <summary>
        /// Return the coordinate of a polygon annotation in floating-point RELATIVE coordinates
        /// </summary>
        /// <param name="p">point to be converted</param>
        /// <param name="alreadyScaled">marker point scaling flag</param>
        protected PointF GetPolygonAnnotationPoint(Point p, bool alreadyScaled)
        {
            // The alreadyScaled argument is not consulted; the conversion always passes true.
            return MarkerPointToRelativePoint(new Point(p.X, p.Y), true); ;
        }

        /// <summary>
        /// Runs marker statistics on the image for the requested marker and movie frame index.
        /// </summary>
        /// <param name="marker">The marker for which to gather the statistics.</param>
        public void GetMarkerStats(MarkerRadiometric marker, int movieFrameIndex)
        {
            Point p1 = new Point();
            Point p2 = new Point();

            if (null != marker)
            {
                // The statistics come from the file marker that matches this annotation. When
                // there is none, no stats are read and the marker's values end up cleared.
                IRMarker2 m = GetMatchingFileMarker(marker);

                // Suppresses change handling while this method writes emissivity, background,
                // location and stats back into the annotation. It is reset at the end of the
                // method.
                this.ignoreMarkerChanges = true;
                if (null != m)
                {
                    double oldE = m.GetEmissivity();
                    // Emissivity is copied from the file only when it differs by more than 0.001.
                    // This avoids rewriting the value, and the updates that follow, over rounding
                    // noise.
                    if (((decimal)0.001) < Math.Abs(((decimal)oldE) - marker.Emissivity.Value))
                    {
                        marker.Emissivity.Value = (decimal)oldE;
                    }

                    // Use double instead of Single here so that the slight differences in using a Single vs a double
                    // don't cause a painful screen update.
                    double oldBg = m.GetBackgroundTemp(TemperatureUnit.Celsius);
                    // The background temperature uses the same 0.001 tolerance, compared in
                    // Celsius.
                    if (0.001 < Math.Abs(oldBg - marker.BackgroundTemp.Celsius))
                    {
                        marker.BackgroundTemp.Celsius = m.GetBackgroundTemp(TemperatureUnit.Celsius);
                    }
                }

                // This flag either prevents reading a stale point / region marker or
                // prevents a wild location value for isotherm or hot / cold point markers
                bool sensorCoordOutOfRange = false;
                // Hot and cold markers derive from MarkerPoint but are excluded. Their location
                // comes from the image maximum or minimum, not from a stored coordinate.
                if (marker is MarkerPoint && !(marker is MarkerHot) && !(marker is MarkerCold) && null != m && IR_MARKER_TYPE.POINT == m.Type)
                {
                    Rectangle r = m.GetPointRectEllipseCoordinates(0, true);   // will return smaller of the two possible point marker rectangles
                    int x1 = r.Left;
                    int y1 = r.Top;
                    // A point counts as out of range when it is outside [0, columns) by [0, rows).
                    // Its stats are then skipped and, with no pixels, cleared.
                    if ((x1 < 0) || (x1 >= IRFrameColumns) || (y1 < 0) || (y1 >= IRFrameRows)) 
                    {
                        sensorCoordOutOfRange = true;
                    }
                }
                if (marker is MarkerRectangle && null != m && IR_MARKER_TYPE.RECTANGLE == m.Type)
                {
                    // Stale rectangles could also be outside of the range as well, but this rectangle check uses
                    // a different method of determining out-of-range situation. Rectangle stats are also more
                    // sensor coordinate driven and less location driven, so a flag may not be necessary. In fact,
                    // its not entirely clear what should occur in cases where a rectangle overlaps the edge of
                    // the image... Further review is necessary.
                    Rectangle markerRect = m.GetPointRectEllipseCoordinates(0, true);
                    Rectangle imageRect = new Rectangle(0, 0, (int)IRFrameColumns, (int)IRFrameRows);
                    // A rectangle is out of range only when it misses the image entirely. Partial
                    // overlap still reads stats.
                    if (!markerRect.IntersectsWith(imageRect))
                    {
                        sensorCoordOutOfRange = true;
                    }
                }
                if (marker is MarkerLine && null != m && IR_MARKER_TYPE.LINE == m.Type)
                {
                    m.GetLineCoordinates(true, out p1, out p2);
                    Rectangle imageRect = new Rectangle(0, 0, (int)IRFrameColumns, (int)IRFrameRows);

                    // cases to handle:
                    //    Marker overlaps edge of image - marker not visible
                    //    Marker interects with edge of image - some markers visible
                    //    Marker is inside of image - full marker visible
                    //    Marker is outside of image - marker not visible

                    if (!imageRect.Contains(p1) && !imageRect.Contains(p2))
                    {
                        if (this.linesIntersect(p1, p2, new Point(imageRect.Left, imageRect.Top), new Point(imageRect.Right, imageRect.Top)) ||
                            this.linesIntersect(p1, p2, new Point(imageRect.Right, imageRect.Top), new Point(imageRect.Right, imageRect.Bottom)) ||
                            this.linesIntersect(p1, p2, new Point(imageRect.Left, imageRect.Bottom), new Point(imageRect.Right, imageRect.Bottom)) ||
                            this.linesIntersect(p1, p2, new Point(imageRect.Left, imageRect.Top), new Point(imageRect.Left, imageRect.Bottom)))
                        {
                            sensorCoordOutOfRange = false;
                        }
                        else
                        {
                            sensorCoordOutOfRange = true;
                        }
                    }
                }

                double min = 0.0;
                double max = 0.0;
                double avg = 0.0;
                double sdv = 0.0;
                int numPixels = 0;
                // The defaults stay at zero with zero pixels, which clears the stats further down.
                if (!sensorCoordOutOfRange && null != m)
                {
                    if (marker is MarkerCold || marker is MarkerHot)
                    {
                        // This will make the displayed stats the "escape value" of MIN_TEMP. This value was chosen because it will
                        // show the stats as "blank". The value needs to be negative - thus an integer is not being used here. This
                        // should be changed to use an "exception" format when available. No stats are displayed as a value below the
                        // temperature range here:
                        min = (double)SmartCamImageStatistics.MIN_TEMP;
                        avg = min;
                        max = min;
                        sdv = 0.0;
                        numPixels = 1;
                    }
                    else
                    {
                        min = m.GetMinTemp(movieFrameIndex, TemperatureUnit.Celsius);
                        max = m.GetMaxTemp(movieFrameIndex, TemperatureUnit.Celsius);
                        avg = m.GetAvgTemp(movieFrameIndex, TemperatureUnit.Celsius);
                        sdv = m.GetStdDev(movieFrameIndex, TemperatureUnit.Celsius);
                        // The pixel count is read for the default single frame rather than for
                        // movieFrameIndex. It is only used to decide whether any stats exist.
                        numPixels = m.GetTemperaturePixelCount(RadiometricConstants.DEFAULT_SINGLE_FRAME_INDEX);
                    }

                    if(marker is MarkerHot)
                    {
                        // The hot spot moves to the hottest pixel of this frame. The file marker
                        // is rewritten as a 1x1 rectangle there before its temperatures are read,
                        // so min, max and avg all refer to that pixel.
                        Point ptSF = m.GetMaxTempLocation(movieFrameIndex);
                        // The rectangle must be stored before the temperature reads below, because
                        // those reads use the marker's current rectangle.
                        m.SetPointRectEllipseCoordinates(true, new Rectangle(ptSF, new Size(1, 1)));

                        (marker as IRadiometricPoint).UpdateLocationFromSensorCoordinate(MarkerPointToScaledScreenPoint(ptSF), MarkerPointToRelativePoint(ptSF, true));

                        min = m.GetMinTemp(movieFrameIndex, TemperatureUnit.Celsius);
                        max = m.GetMaxTemp(movieFrameIndex, TemperatureUnit.Celsius);
                        avg = m.GetAvgTemp(movieFrameIndex, TemperatureUnit.Celsius);
                        sdv = 0.0;
                        numPixels = 1;
                    }
                    if(marker is MarkerCold)
                    {
                        // This mirrors the hot spot, using the coldest pixel of the frame.
                        Point ptSF = m.GetMinTempLocation(movieFrameIndex);
                        m.SetPointRectEllipseCoordinates(true, new Rectangle(ptSF, new Size(1, 1)));
                        (marker as IRadiometricPoint).UpdateLocationFromSensorCoordinate(MarkerPointToScaledScreenPoint(ptSF), MarkerPointToRelativePoint(ptSF, true));
                        min = m.GetMinTemp(movieFrameIndex, TemperatureUnit.Celsius);
                        max = m.GetMaxTemp(movieFrameIndex, TemperatureUnit.Celsius);
                        avg = m.GetAvgTemp(movieFrameIndex, TemperatureUnit.Celsius);
                        sdv = 0.0;
                        numPixels = 1;
                    }
                }
                // A centre point shows only a single value, so min and max are forced to the
                // average. This runs even when nothing was read, in which case all three are zero.
                if (marker is MarkerCenterPoint)
                {
                    min = avg;
                    max = avg;
                }
                // In AnyDoor, hot and cold markers always have their stats cleared. Other markers
                // follow the same rules as the else branch.
                if (CameraType == CameraType_enum.AnyDoor)
                {
                    // In AnyDoor we must clear the temp range, avg temp and std dev for hot / cold point markers
                    if ((marker is MarkerCold) || (marker is MarkerHot)) 
                    {
                        marker.TempRange = null;
                        marker.AverageTemp = null;
                        marker.Stdev = 0.0;
                    }
                    else
                    {
                        // Stats are written only when the marker covered at least one pixel;
                        // otherwise the range and average become null and Stdev becomes 0.
                        if (0 < numPixels)
                        {
                            // The range and average objects are created lazily, because an earlier
                            // call may have set them to null.
                            if (null == marker.TempRange)
                            {
                                marker.TempRange = new TemperatureRange();
                            }
                            if (null == marker.AverageTemp)
                            {
                                marker.AverageTemp = new Temperature();
                            }

                            marker.TempRange.SetMinMaxValues(TemperatureUnit.Celsius, min, max);
                            marker.AverageTemp.Celsius = avg;
                            marker.Stdev = sdv;
                        }
                        else
                        {
                            marker.TempRange = null;
                            marker.AverageTemp = null;
                            marker.Stdev = 0.0;
                        }
                    }
                }
                else
                {
                    if (0 < numPixels)
                    {
                        if (null == marker.TempRange)
                        {
                            marker.TempRange = new TemperatureRange();
                        }
                        if (null == marker.AverageTemp)
                        {
                            marker.AverageTemp = new Temperature();
                        }

                        marker.TempRange.SetMinMaxValues(TemperatureUnit.Celsius, min, max);
                        marker.AverageTemp.Celsius = avg;
                        marker.Stdev = sdv;
                    }
                    else
                    {
                        marker.TempRange = null;
                        marker.AverageTemp = null;
                        marker.Stdev = 0.0;
                    }
                }

                this.ignoreMarkerChanges = false;
            }
        }

        private bool linesIntersect(Point line1Point1, Point line1Point2, Point line2Point1, Point line2Point2)
        {
            Point intersectionPoint = this.getLineIntersectionPoint(line1Point1, line1Point2, line2Point1, line2Point2);

            // The (int.MaxValue, int.MaxValue) sentinel from getLineIntersectionPoint means
            // parallel or collinear lines. These are reported as not intersecting.
            if ((int.MaxValue == intersectionPoint.X) && (int.MaxValue == intersectionPoint.Y))
            {
                return false;
            }
            else if (intersectionPoint.X < Math.Min(line1Point1.X, line1Point2.X))
            {
                return false;
            }
            else if (intersectionPoint.X > Math.Max(line1Point1.X, line1Point2.X))
            {
                return false;
            }
            else if (intersectionPoint.Y < Math.Min(line1Point1.Y, line1Point2.Y))
            {
                return false;
            }
            else if (intersectionPoint.Y > Math.Max(line1Point1.Y, line1Point2.Y))
            {
                return false;
            }
            else if (intersectionPoint.X < Math.Min(line2Point1.X, line2Point2.X))
            {
                return false;
            }
            else if (intersectionPoint.X > Math.Max(line2Point1.X, line2Point2.X))
            {
                return false;
            }
            else if (intersectionPoint.Y < Math.Min(line2Point1.Y, line2Point2.Y))
            {
                return false;
            }
            else if (intersectionPoint.Y > Math.Max(line2Point1.Y, line2Point2.Y))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private Point getLineIntersectionPoint(Point line1Point1, Point line1Point2, Point line2Point1, Point line2Point2)
        {
            // This is the standard two-line intersection determinant; zero means the lines are
            // parallel or coincide. Example: (0,0)-(4,4) and (0,4)-(4,0) give divisor -32.
            int divisor = ((line1Point1.X - line1Point2.X) * (line2Point1.Y - line2Point2.Y)) - ((line1Point1.Y - line1Point2.Y) * (line2Point1.X - line2Point2.X));
            if (0 == divisor)
            {
                return new Point(int.MaxValue, int.MaxValue);
            }
            // Integer division truncates toward zero. Continuing the example, x = -64 / -32 = 2
            // and y = 2, so the lines meet at (2, 2).
            int x = (((line2Point1.X - line2Point2.X) * ((line1Point1.X * line1Point2.Y) - (line1Point1.Y * line1Point2.X))) -
                ((line1Point1.X - line1Point2.X) * ((line2Point1.X * line2Point2.Y) - (line2Point1.Y * line2Point2.X)))) / divisor;
            int y = (((line2Point1.Y - line2Point2.Y) * ((line1Point1.X * line1Point2.Y) - (line1Point1.Y * line1Point2.X))) -
                ((line1Point1.Y - line1Point2.Y) * ((line2Point1.X * line2Point2.Y) - (line2Point1.Y * line2Point2.X)))) / divisor;
            return new Point(x, y);
        }



        /// <summary>
        /// Create a copy of an IsiImage NOMARKER marker
        /// </summary>
        /// <param name="marker">IsiImage marker model</param>
        /// <returns>new marker file annotation index</returns>
        private int CreateAnnotationFromMarker(Marker marker)
        {
            // When a matching file marker already exists, its current index is returned unchanged
            // and nothing is created.
            int index = marker.IndexInFile;
            IRMarker2 fileMarker = GetMatchingFileMarker(marker);
            if (null == fileMarker)
            {
                MarkerPoint pm = marker as MarkerPoint;
                MarkerLine lm = marker as MarkerLine;
                MarkerRectangle bm = marker as MarkerRectangle;
                MarkerEllipse em = marker as MarkerEllipse;
                MarkerPolygon poly = marker as MarkerPolygon;

                // create a new marker annotation
                PointF p = new PointF(marker.Location.LocationRel.X * MainImage.Size.Width, marker.Location.LocationRel.Y * MainImage.Size.Height);
                // The relative location is scaled by the main image size and truncated to whole
                // pixels.
                Point q = new Point((int)p.X, (int)p.Y);

                if (null != pm)
                {
                    Rectangle r = new Rectangle(q.X, q.Y, 1, 1);
                    // Each new marker is created with a small placeholder geometry. The matching
                    // Update call then replaces it with the annotation's real geometry.
                    fileMarker = Attributes.Markers.CreatePointRectEllipseMarker(IR_MARKER_TYPE.POINT, r, marker.Name, marker.Visible, false) as IRMarker2;
                    UpdateAnnotationPoint(fileMarker, pm);
                }
                else if (null != lm)
                {
                    fileMarker = Attributes.Markers.CreateLineMarker(q, new Point(q.X + 4, q.Y + 4), marker.Name, marker.Visible, false) as IRMarker2;
                    UpdateAnnotationLine(fileMarker, lm);
                }
                else if (null != bm)
                {
                    // A 4x4 placeholder is used; the real size is applied by UpdateAnnotationBox.
                    Size defaultRectSizeMarker = new Size(4, 4); // to avoid default thumbnail size
                    Rectangle r = new Rectangle(q.X, q.Y, defaultRectSizeMarker.Width, defaultRectSizeMarker.Height);
                    fileMarker = Attributes.Markers.CreatePointRectEllipseMarker(IR_MARKER_TYPE.RECTANGLE, r, marker.Name, marker.Visible, false) as IRMarker2;
                    UpdateAnnotationBox(fileMarker, bm);
                }
                else if (null != em)
                {
                    Size defaultEllipseSizeMarker = new Size(4, 4);
                    Rectangle r = new Rectangle(q.X, q.Y, defaultEllipseSizeMarker.Width, defaultEllipseSizeMarker.Height);
                    fileMarker = Attributes.Markers.CreatePointRectEllipseMarker(IR_MARKER_TYPE.ELLIPSE, r, marker.Name, marker.Visible, false) as IRMarker2;
                    UpdateAnnotationEllipse(fileMarker, em);
                }
                else if (null != poly)
                {
                    // Three collinear placeholder vertices around q; UpdateAnnotationPolygon
                    // supplies the real ones.
                    Point[] p0 = new Point[3];
                    p0[0] = new Point(q.X - 2, q.Y - 2);
                    p0[1] = new Point(q.X, q.Y); ;
                    p0[2] = new Point(q.X + 2, q.Y + 2);
                    fileMarker = Attributes.Markers.CreatePolygonMarker(p0, marker.Name, marker.Visible, false) as IRMarker2;
                    UpdateAnnotationPolygon(fileMarker, poly);
                }

                // A marker of any other type creates nothing, and the original IndexInFile is
                // returned.
                if (null != fileMarker)
                {
                    UpdateAnnotationBase(fileMarker, marker);
                    // The index is looked up after creation because the new marker's position in
                    // the file list is only known then.
                    index = GetMatchingFileMarkerIndex(fileMarker);
                }
            }
            return index;
        }

        /// <summary>
        /// Update "Point" annotation from a Nemesis "Point" marker
        /// </summary>
        /// <param name="fileMarker">interface to extended point marker object</param>
        /// <param name="marker">channel-independent point marker</param>
        private void UpdateAnnotationPoint(IRMarker2 fileMarker, MarkerPoint marker)
        {
            if (null == fileMarker)
            {
                return;
            }

            // Set the temperature at point position unless this is a standard marker
            if (!fileMarker.IsStandard)
            {
                // Workaround for 10747
                Point p = RelativePointToMarkerPoint(new PointF(marker.Location.LocationRel.Left, marker.Location.LocationRel.Top), true);
                // The point is stored as a 1x1 rectangle at the pixel converted from the
                // annotation's relative top-left.
                fileMarker.SetPointRectEllipseCoordinates(true, new Rectangle(p.X, p.Y, 1, 1));
            }

            // If the ConfigData is null then the marker UI code can assume the default
            IConfigDataContainer markerConfigData = fileMarker.ConfigData;
            if (null != markerConfigData)
            {
                SetMarkerConfigBool(markerConfigData, displayTempOnLabelMarkerConfigKey, marker.DisplayTemperatureOnLabel);
            }
        }

        /// <summary>
        /// Update annotation line from Nemesis line  marker
        /// </summary>
        /// <param name="fileMarker">interface to extended line marker object</param>
        /// <param name="marker">channel-independent line marker</param>
        private void UpdateAnnotationLine(IRMarker2 fileMarker, MarkerLine marker)
        {
            // Workaround for issue 10747
            Point p1a = RelativePointToMarkerPoint(new PointF(marker.Location.LocationRel.Left, marker.Location.LocationRel.Top), true);
            // The line runs from the relative top-left to the relative bottom-right of the
            // annotation's location rectangle, so its direction follows that rectangle.
            Point p2a = RelativePointToMarkerPoint(new PointF(marker.Location.LocationRel.Right, marker.Location.LocationRel.Bottom), true);

            fileMarker.SetLineCoordinates(true, p1a, p2a);

            // If the ConfigData is null then the marker UI code can assume defaults
            IConfigDataContainer markerConfigData = fileMarker.ConfigData;
            // When the file marker has no config container, the flags are not saved and readers
            // fall back to their defaults.
            if (null != markerConfigData)
            {
                SetMarkerConfigBool(markerConfigData, displayMinOnLabelMarkerConfigKey, marker.DisplayMinOnLabel);
                SetMarkerConfigBool(markerConfigData, displayMaxOnLabelMarkerConfigKey, marker.DisplayMaxOnLabel);
                SetMarkerConfigBool(markerConfigData, displayAvgOnLabelMarkerConfigKey, marker.DisplayAverageOnLabel);
            }
        }

    }
}
