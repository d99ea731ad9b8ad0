/*
 * Declares the contract for a loaded still IR image. IRImg merges the loadable, rendering,
 * emissivity, marker, calibration and sensor-temperature interfaces it inherits. To these it adds
 * members that render bitmaps, read temperatures at a point or over a rectangle, and convert
 * coordinates between the rendered bitmap and the IR sensor grid. Point readings address either
 * sensor columns and rows or bitmap columns and rows. The Ex variants also take an emissivity and
 * a background temperature in Celsius, and each temperature-returning method takes the
 * TemperatureUnit for its result.
 */
namespace Selmetra.Thermography.IRAccess
{
    /// <summary>
    /// Because IDisposable reaches IRImg both directly and through IRLoadable, an implementer
    /// supplies a single Dispose that serves both paths.
    /// </summary>
    public interface IRImg : IRLoadable, System.IDisposable, IRImageCommonAttributes, IRImageRenderingInfo, EmissivityBGTempTransmission, MarkersCollection, ISimpleMarkerCollection, CalibrationInfo, IRImageInfo, SensorTemperatureAccess
    {
        /// <summary>
        /// For IDispatch callers, dispatch ID 0 is the default-value slot, so reading the object's
        /// default value late-bound yields IRBitmap; the result is typed object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        object IRBitmap { get; }
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        bool IRCameraBehaviorMode { get; set; }
        /// <summary>
        /// These two read-only ints are named as the bounds of the settable int ZoomFactor;
        /// FractionalZoom further down is a separate float zoom property.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        int MinSupportedZoomFactor { get; }
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        int MaxSupportedZoomFactor { get; }
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        int ZoomFactor { get; set; }
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        System.Drawing.Rectangle IRAreaLocationOnIRBitmap { get; }
        /// <summary>
        /// Untyped getters: BITMAP_OBJECT_TYPE chooses what kind of object comes back, so the
        /// caller must cast the object result to the type it asked for. The System.Drawing.Bitmap
        /// overloads further down need no cast.
        /// </summary>
        object GetIRBitmap([System.Runtime.InteropServices.InAttribute()] BITMAP_OBJECT_TYPE bmpType, [System.Runtime.InteropServices.InAttribute()] int requiredWidth, [System.Runtime.InteropServices.InAttribute()] int requiredHeight);
        object GetControlImageBitmap([System.Runtime.InteropServices.InAttribute()] BITMAP_OBJECT_TYPE bmpType, [System.Runtime.InteropServices.InAttribute()] int requiredWidth, [System.Runtime.InteropServices.InAttribute()] int requiredHeight);
        /// <summary>
        /// requiredBlendingLevel follows IR_CONSTANT: 0 is BLENDING_LEVEL_FULL_VL and 255 is
        /// BLENDING_LEVEL_FULL_IR, with 31 as the legacy-camera maximum, so 128 sits roughly midway
        /// across the full range.
        /// </summary>
        object GetFusedBitmap([System.Runtime.InteropServices.InAttribute()] BITMAP_OBJECT_TYPE bmpType, [System.Runtime.InteropServices.InAttribute()] int requiredWidth, [System.Runtime.InteropServices.InAttribute()] int requiredHeight, [System.Runtime.InteropServices.InAttribute()] int requiredBlendingLevel);
        /// <summary>
        /// Single-cell sensor readout with dispatch ID 27; the frameIndex overload after it carries
        /// no explicit DispId.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        double GetIRSensorTemp([System.Runtime.InteropServices.InAttribute()] int sensorCol, [System.Runtime.InteropServices.InAttribute()] int sensorRow, [System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        double GetIRSensorTemp([System.Runtime.InteropServices.InAttribute()] int frameIndex, [System.Runtime.InteropServices.InAttribute()] int sensorCol, [System.Runtime.InteropServices.InAttribute()] int sensorRow, [System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        /// <summary>
        /// The background is always passed in Celsius, whatever desiredTempUnits selects for the
        /// result, so a 68 °F background is given as (68 − 32) × 5 / 9 = 20.0.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(28)]
        double GetIRSensorTempEx([System.Runtime.InteropServices.InAttribute()] int sensorCol, [System.Runtime.InteropServices.InAttribute()] int sensorRow, [System.Runtime.InteropServices.InAttribute()] double emissivity, [System.Runtime.InteropServices.InAttribute()] double backgroundTempCelsius, [System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        double GetIRSensorTempEx([System.Runtime.InteropServices.InAttribute()] int frameIndex, [System.Runtime.InteropServices.InAttribute()] int sensorCol, [System.Runtime.InteropServices.InAttribute()] int sensorRow, [System.Runtime.InteropServices.InAttribute()] double emissivity, [System.Runtime.InteropServices.InAttribute()] double backgroundTempCelsius, [System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        /// <summary>
        /// Bitmap-coordinate readouts take a column and row on the rendered image; unlike the
        /// sensor readouts, neither has a frameIndex overload.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(29)]
        double GetIRImageBitmapTemp([System.Runtime.InteropServices.InAttribute()] int bitmapCol, [System.Runtime.InteropServices.InAttribute()] int bitmapRow, [System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        [System.Runtime.InteropServices.DispIdAttribute(30)]
        double GetIRImageBitmapTempEx([System.Runtime.InteropServices.InAttribute()] int bitmapCol, [System.Runtime.InteropServices.InAttribute()] int bitmapRow, [System.Runtime.InteropServices.InAttribute()] double emissivity, [System.Runtime.InteropServices.InAttribute()] double backgroundTempCelsius, [System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        /// <summary>
        /// Area readout over a sensor rectangle: it returns a double array and reports the average
        /// through an out double, plus two out ints named as array indices of the minimum and
        /// maximum.
        /// </summary>
        double[] GetTempMapOfIRSensor([System.Runtime.InteropServices.InAttribute()] System.Drawing.Rectangle rectOnSensor, out double average, out int minTempArrayIndex, out int maxTempArrayIndex, [System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        double[] GetTempMapOfIRSensorEx([System.Runtime.InteropServices.InAttribute()] System.Drawing.Rectangle rectOnSensor, [System.Runtime.InteropServices.InAttribute()] double emissivity, [System.Runtime.InteropServices.InAttribute()] double backgroundTempCelsius, out double average, out int minTempArrayIndex, out int maxTempArrayIndex, [System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        float FractionalZoom { get; set; }
        /// <summary>
        /// The array is passed by ref with both In and Out marshalling, so the converted points
        /// come back through the caller's own array variable. floatZoom and pipMode describe the
        /// rendering the points belong to. The ulong result is the reason for CLSCompliant(false),
        /// since ulong is not a CLS type.
        /// </summary>
        [System.CLSCompliantAttribute(false)]
        ulong MapIRBitmapPoints2IRSensorPoints([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref System.Drawing.Point[] pointsOnIRBitmap, [System.Runtime.InteropServices.InAttribute()] float floatZoom, [System.Runtime.InteropServices.InAttribute()] bool pipMode);
        [System.CLSCompliantAttribute(false)]
        ulong MapIRSensorPoints2IRBitmapPoints([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref System.Drawing.Point[] pointsOnIRSensor, [System.Runtime.InteropServices.InAttribute()] float floatZoom, [System.Runtime.InteropServices.InAttribute()] bool pipMode);
        /// <summary>
        /// Rectangle counterparts of the two point mappings, with the same ref array and ulong
        /// result.
        /// </summary>
        [System.CLSCompliantAttribute(false)]
        ulong MapIRBitmapRects2IRSensorRects([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref System.Drawing.Rectangle[] rectsOnIRBitmap, [System.Runtime.InteropServices.InAttribute()] float floatZoom, [System.Runtime.InteropServices.InAttribute()] bool pipMode);
        [System.CLSCompliantAttribute(false)]
        ulong MapIRSensorRects2IRBitmapRects([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref System.Drawing.Rectangle[] rectsOnIRSensor, [System.Runtime.InteropServices.InAttribute()] float floatZoom, [System.Runtime.InteropServices.InAttribute()] bool pipMode);
        /// <summary>
        /// Typed overloads take a GDI+ PixelFormat and InterpolationMode in place of a
        /// BITMAP_OBJECT_TYPE selector and return System.Drawing.Bitmap, which is IDisposable.
        /// </summary>
        System.Drawing.Bitmap GetIRBitmap([System.Runtime.InteropServices.InAttribute()] int requiredWidth, [System.Runtime.InteropServices.InAttribute()] int requiredHeight, [System.Runtime.InteropServices.InAttribute()] System.Drawing.Imaging.PixelFormat requiredPixelFormat, [System.Runtime.InteropServices.InAttribute()] System.Drawing.Drawing2D.InterpolationMode requiredInterpolation);
        System.Drawing.Bitmap GetControlImageBitmap([System.Runtime.InteropServices.InAttribute()] int requiredWidth, [System.Runtime.InteropServices.InAttribute()] int requiredHeight, [System.Runtime.InteropServices.InAttribute()] System.Drawing.Imaging.PixelFormat requiredPixelFormat, [System.Runtime.InteropServices.InAttribute()] System.Drawing.Drawing2D.InterpolationMode requiredInterpolation);
        /// <summary>
        /// Fusion with separate interpolation modes for the IR and VL sources and a requiredPIP
        /// flag; dispatch ID 57 is attached only to this overload.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(57)]
        System.Drawing.Bitmap GetFusedBitmap([System.Runtime.InteropServices.InAttribute()] int requiredWidth, [System.Runtime.InteropServices.InAttribute()] int requiredHeight, [System.Runtime.InteropServices.InAttribute()] int requiredBlendingLevel, [System.Runtime.InteropServices.InAttribute()] bool requiredPIP, [System.Runtime.InteropServices.InAttribute()] System.Drawing.Imaging.PixelFormat requiredPixelFormat, [System.Runtime.InteropServices.InAttribute()] System.Drawing.Drawing2D.InterpolationMode requiredIRInterpolation, [System.Runtime.InteropServices.InAttribute()] System.Drawing.Drawing2D.InterpolationMode requiredVLInterpolation);
        /// <summary>
        /// This fusion overload adds an int useImageSharpening, a string of sharpening mode
        /// settings and a float rotationAngle.
        /// </summary>
        System.Drawing.Bitmap GetFusedBitmap([System.Runtime.InteropServices.InAttribute()] int requiredWidth, [System.Runtime.InteropServices.InAttribute()] int requiredHeight, [System.Runtime.InteropServices.InAttribute()] int requiredBlendingLevel, [System.Runtime.InteropServices.InAttribute()] bool requiredPIP, [System.Runtime.InteropServices.InAttribute()] int useImageSharpening, [System.Runtime.InteropServices.InAttribute()] string imageSharpeningModeSettings, [System.Runtime.InteropServices.InAttribute()] System.Drawing.Imaging.PixelFormat requiredPixelFormat, [System.Runtime.InteropServices.InAttribute()] System.Drawing.Drawing2D.InterpolationMode requiredIRInterpolation, [System.Runtime.InteropServices.InAttribute()] System.Drawing.Drawing2D.InterpolationMode requiredVLInterpolation, [System.Runtime.InteropServices.InAttribute()] float rotationAngle);
        Selmetra.Thermography.LibSupport.IDisposableDataBlock GetColorMapOfIRSensor3Ex([System.Runtime.InteropServices.InAttribute()] bool getPIPScaledData, [System.Runtime.InteropServices.InAttribute()] System.Drawing.Rectangle rectOnSensor, [System.Runtime.InteropServices.InAttribute()] double emissivity, [System.Runtime.InteropServices.InAttribute()] double backgroundTempCelsius);
        object GetOriginalControlImageBitmap([System.Runtime.InteropServices.InAttribute()] BITMAP_OBJECT_TYPE bmpType, [System.Runtime.InteropServices.InAttribute()] int requiredWidth, [System.Runtime.InteropServices.InAttribute()] int requiredHeight);
    }
}
