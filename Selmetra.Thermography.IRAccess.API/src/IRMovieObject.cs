/*
 * Contract for a loaded IR movie. Like IRImg, it inherits the loadable, rendering and
 * sensor-temperature interfaces, but every readout, bitmap and export method here takes a
 * frameIndex first. It adds a string form of the sensor reading, a transmissionCorrection value on
 * the Ex reading and an int Zoom. ExportIS2 takes a frame index, a caller-supplied visible Bitmap
 * and a file name.
 */
namespace Selmetra.Thermography.IRAccess
{
    [System.Runtime.InteropServices.GuidAttribute("C69437A4-1EDD-4BBD-9781-2A0078022695")]
    public interface IRMovieObject : IRLoadable, System.IDisposable, IRImageCommonAttributes, IRImageRenderingInfo, SensorTemperatureAccess
    {
        System.Drawing.Rectangle IRAreaLocationOnIRBitmap { get; }
        /// <summary>
        /// Dispatch IDs 27 and 28 are the same numbers IRImg gives its frame-less GetIRSensorTemp
        /// and GetIRSensorTempEx. Here the dispatched signatures include frameIndex, so late-bound
        /// callers must pass it.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        double GetIRSensorTemp([System.Runtime.InteropServices.InAttribute()] int frameIndex, [System.Runtime.InteropServices.InAttribute()] int sensorCol, [System.Runtime.InteropServices.InAttribute()] int sensorRow, [System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        string GetIRSensorTempString([System.Runtime.InteropServices.InAttribute()] int frameIndex, [System.Runtime.InteropServices.InAttribute()] int sensorCol, [System.Runtime.InteropServices.InAttribute()] int sensorRow, [System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        /// <summary>
        /// Unlike the IRImg Ex readers, this one also takes transmissionCorrection as a double
        /// between the background temperature and the unit.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(28)]
        double GetIRSensorTempEx([System.Runtime.InteropServices.InAttribute()] int frameIndex, [System.Runtime.InteropServices.InAttribute()] int sensorCol, [System.Runtime.InteropServices.InAttribute()] int sensorRow, [System.Runtime.InteropServices.InAttribute()] double emissivity, [System.Runtime.InteropServices.InAttribute()] double backgroundTempCelsius, [System.Runtime.InteropServices.InAttribute()] double transmissionCorrection, [System.Runtime.InteropServices.InAttribute()] TemperatureUnit desiredTempUnits);
        int Zoom { get; set; }
        System.Drawing.Bitmap GetIRBitmap([System.Runtime.InteropServices.InAttribute()] int frameIndex, [System.Runtime.InteropServices.InAttribute()] int requiredWidth, [System.Runtime.InteropServices.InAttribute()] int requiredHeight, [System.Runtime.InteropServices.InAttribute()] System.Drawing.Imaging.PixelFormat requiredPixelFormat, [System.Runtime.InteropServices.InAttribute()] System.Drawing.Drawing2D.InterpolationMode requiredInterpolation);
        /// <summary>
        /// In() and InAttribute() name the same System.Runtime.InteropServices attribute, since C#
        /// lets the Attribute suffix be dropped; the mixed spelling changes nothing.
        /// </summary>
        System.Drawing.Bitmap GetControlImageBitmap([System.Runtime.InteropServices.In()] int frameIndex, [System.Runtime.InteropServices.In()] int requiredWidth, [System.Runtime.InteropServices.In()] int requiredHeight, [System.Runtime.InteropServices.In()] System.Drawing.Imaging.PixelFormat requiredPixelFormat, [System.Runtime.InteropServices.In()] System.Drawing.Drawing2D.InterpolationMode requiredInterpolation);
        /// <summary>
        /// The two fused overloads differ only by the trailing rotationAngle; the blending level
        /// uses the IR_CONSTANT range of 0 for full VL to 255 for full IR.
        /// </summary>
        System.Drawing.Bitmap GetFusedBitmap([System.Runtime.InteropServices.In()] int frameIndex, [System.Runtime.InteropServices.In()] int requiredWidth, [System.Runtime.InteropServices.In()] int requiredHeight, [System.Runtime.InteropServices.In()] int requiredBlendingLevel, [System.Runtime.InteropServices.InAttribute()] bool requiredPIP, [System.Runtime.InteropServices.In()] System.Drawing.Imaging.PixelFormat requiredPixelFormat, [System.Runtime.InteropServices.In()] System.Drawing.Drawing2D.InterpolationMode requiredIRInterpolation, [System.Runtime.InteropServices.In()] System.Drawing.Drawing2D.InterpolationMode requiredVLInterpolation);
        System.Drawing.Bitmap GetFusedBitmap([System.Runtime.InteropServices.In()] int frameIndex, [System.Runtime.InteropServices.In()] int requiredWidth, [System.Runtime.InteropServices.In()] int requiredHeight, [System.Runtime.InteropServices.In()] int requiredBlendingLevel, [System.Runtime.InteropServices.InAttribute()] bool requiredPIP, [System.Runtime.InteropServices.In()] System.Drawing.Imaging.PixelFormat requiredPixelFormat, [System.Runtime.InteropServices.In()] System.Drawing.Drawing2D.InterpolationMode requiredIRInterpolation, [System.Runtime.InteropServices.In()] System.Drawing.Drawing2D.InterpolationMode requiredVLInterpolation, [System.Runtime.InteropServices.InAttribute()] float rotationAngle);
        bool ExportIS2([System.Runtime.InteropServices.InAttribute()] int frameIndex, [System.Runtime.InteropServices.InAttribute()] System.Drawing.Bitmap visibleFrame, [System.Runtime.InteropServices.InAttribute()] string filename, bool showProgressBar);
    }

}
