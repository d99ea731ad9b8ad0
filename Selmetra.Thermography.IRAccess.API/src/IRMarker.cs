/*
 * Describes one marker on an IR image as a dual COM interface: its type, owning image, name and
 * visibility, emissivity and background values, placement on the sensor or bitmap, and statistics.
 * The statistics cover minimum, maximum, average, standard deviation, pixel count and the
 * locations of the extremes. Several readers come in pairs: a frame-less form and a frameIndex
 * overload. Geometry is set and read through shape-specific methods that take a bool choosing
 * sensor or bitmap coordinates. GetMarkerRaster walks the marker line by line through
 * IRasterizedIRMarkerIterator.
 */
namespace Selmetra.Thermography.IRAccess
{
    [System.Runtime.InteropServices.GuidAttribute("BFC9B524-49C7-4249-9603-75433856A696")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    public interface IRMarker
    {
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        IR_MARKER_TYPE Type { get; }
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        IRImg IRImage { get; }
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        bool IsStandard { get; }
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        bool IsOrphan { get; }
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        string Name { get; set; }
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        bool Visible { get; set; }
        /// <summary>
        /// SetEmissivity and SetBackgroundTemp return a double rather than void. The background
        /// setter takes its unit with the value and the getter takes the unit wanted for the
        /// result, so setting and reading need not use the same unit.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        double GetEmissivity();
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        double SetEmissivity(double newEmissivity);
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        double GetBackgroundTemp([System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        double SetBackgroundTemp([System.Runtime.InteropServices.InAttribute()] double newBgTemp, [System.Runtime.InteropServices.InAttribute()] TemperatureUnit newBgTempUnits);
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Obsolete("SensorLocation is deprecated because it doesn't account for IR data files with multiple frames. Use GetSensorLocation() instead.")]
        System.Drawing.Rectangle SensorLocation { get; set; }
        /// <summary>
        /// Frame-aware placement: both getter and setter take a frameIndex, so the marker's sensor
        /// rectangle can differ from frame to frame.
        /// </summary>
        System.Drawing.Rectangle GetSensorLocation(int frameIndex);
        void SetSensorLocation(int frameIndex, System.Drawing.Rectangle newSensorLocation);
        /// <summary>
        /// Bitmap placement has frame-less and frameIndex getters, but the setter takes no frame
        /// index and returns bool.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        System.Drawing.Rectangle GetLocationOnIRImageBitmap();
        System.Drawing.Rectangle GetLocationOnIRImageBitmap(int frameIndex);
        bool SetLocationOnIRImageBitmap([System.Runtime.InteropServices.InAttribute()] System.Drawing.Rectangle IRImgBitmapLocation);
        /// <summary>
        /// Each statistic reader takes the TemperatureUnit for its result; GetStdDev below has the
        /// same two forms but no dispatch ID.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        double GetMinTemp([System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        double GetMinTemp(int frameIndex, [System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        double GetMaxTemp([System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        double GetMaxTemp(int frameIndex, [System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        double GetAvgTemp([System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        double GetAvgTemp(int frameIndex, [System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        bool IsAnnotated { get; }
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        IRAnnotationsBlock Annotations { get; }
        [System.Runtime.InteropServices.DispIdAttribute(19)]
        IConfigDataContainer ConfigData { get; }
        /// <summary>
        /// Locations of the minimum and maximum come back as Points, each in a frame-less and a
        /// frameIndex form.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        System.Drawing.Point GetMinTempLocation();
        System.Drawing.Point GetMinTempLocation(int frameIndex);
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        System.Drawing.Point GetMaxTempLocation();
        System.Drawing.Point GetMaxTempLocation(int frameIndex);
        double GetStdDev(TemperatureUnit desiredTempUnits);
        double GetStdDev(int frameIndex, TemperatureUnit desiredTempUnits);
        /// <summary>
        /// Geometry setters return bool and take irSensorCoordinates to pick sensor or bitmap
        /// space. Among the readers, only the rectangle one takes a frameIndex; the line reader
        /// fills two out Points, and the polygon reader returns a Point array.
        /// </summary>
        bool SetPointRectEllipseCoordinates(bool irSensorCoordinates, System.Drawing.Rectangle markerBoundary);
        System.Drawing.Rectangle GetPointRectEllipseCoordinates(int frameIndex, bool irSensorCoordinates);
        bool SetLineCoordinates(bool irSensorCoordinates, System.Drawing.Point starPoint, System.Drawing.Point endPoint);
        void GetLineCoordinates(bool irSensorCoordinates, out System.Drawing.Point starPoint, out System.Drawing.Point endPoint);
        bool SetPolygonCoordinates(bool irSensorCoordinates, System.Drawing.Point[] polygonPoints);
        System.Drawing.Point[] GetPolygonCoordinates(bool irSensorCoordinates);
        /// <summary>
        /// Hands out an IRasterizedIRMarkerIterator for one frame; the second overload also reports
        /// the sensor size through an out Size.
        /// </summary>
        IRasterizedIRMarkerIterator GetMarkerRaster(int frameIndex);
        IRasterizedIRMarkerIterator GetMarkerRaster(int frameIndex, out System.Drawing.Size sensorSize);
        int GetTemperaturePixelCount(int frameIndex);
    }

}
