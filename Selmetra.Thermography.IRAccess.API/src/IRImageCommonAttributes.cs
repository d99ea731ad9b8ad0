/*
 * Extends the rendering information with per-image attributes: movie, sensor fields of view,
 * bitmap sizes and generation settings, audio, reference images, annotations, comments, wireless
 * meter data, and point mapping between bitmap and sensor coordinates. The annotation and comment
 * members reuse DispIds 43 to 45, the same numbers IRImageInfo gives to members with the same
 * names.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

using Selmetra.Thermography.AudioLib;

namespace Selmetra.Thermography.IRAccess
{
    [Guid("0493C672-4222-4F61-A83C-A77CA587D122")]
    public interface IRImageCommonAttributes : IRImageRenderingInfo
    {
        IRMovie Movie { get; }

        /// <summary>
        /// Obsolete makes each use of TempUnits raise a compiler warning, and its message advises
        /// passing Celsius to all APIs.
        /// </summary>
        [Obsolete("Recommend that all applications manage temperature units separately from OpenAccess and use Celsius units with all OA APIs.")]
        [DispId(8)]
        TemperatureUnit TempUnits { get; set; }

        [DispId(46)]
        ISensorFOV IRSensorFOV { get; }

        [DispId(47)]
        ISensorFOV VLSensorFOV { get; }

        Size IRBitmapSize { get; }

        Size FSModeFOVWindowSize { get; }

        IIRBitmapGenerationSettings BitmapGenerationSettings { get; set; }

        AudioDataStream AudioAnnotation { get; set; }

        ReferenceImages ReferenceImagesList { get; }

        // IRAnnotationsBlock API
        //
        [DispId(43)]
        Boolean IsAnnotated { get; }

        [DispId(44)]
        IRAnnotationsBlock Annotations { get; }

        // Comments API
        //
        [DispId(45)]
        String Comments { get; set; }

        // Point Transformation API (for use in PIP mode)
        //
        Boolean MapIRBitmapPoint2IRSensorPoint(ref Point ptOnIRBitmap, out Point ptOnIRSensor);

        Boolean MapIRSensorPoint2IRBitmapPoint(ref Point ptOnIRSensor, out Point ptOnIRBitmap);

        ISelmetraWirelessMeterData MeterData { get; }
    }
}
