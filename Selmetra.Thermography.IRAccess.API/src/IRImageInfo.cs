using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess
{
    [Guid("1340FEA1-93CC-48C0-8990-8CE07C652C22")]
    public interface IRImageInfo
    {
        // IRAnnotationsBlock API
        //
        [DispId(43)]
        Boolean IsAnnotated
        {
            get;
        }

        [DispId(44)]
        IRAnnotationsBlock Annotations
        {
            get;
        }

        // Comments API
        //
        [DispId(45)]
        string Comments
        {
            get;
            set;
        }

        /// <summary>
        /// Reports the camera family for this image.
        /// </summary>
        IR_CAMERA_FAMILY IRCameraFamily
        {
            get;
        }
        Boolean IsSupportedIRCameraBehaviorMode
        {
            get;
        }

        // ImageGuid (IRIDInfo in .NET OpenAccess) API
        //
        Guid ImageDataGuid
        {
            get;
        }

        // Title API
        //
        string Title
        {
            get;
            set;
        }

        // Compass API
        //
        CompassData CompassInfo
        {
            get;
        }

        // GPS API
        //
        GPSData GPSInfo
        {
            get;
        }

        // Ambient Air Temperature API
        //
        AirTemperatureData AirTemperatureInfo
        {
            get;
        }

        // Relative Humidity API
        //
        RelativeHumidityData RelativeHumidityInfo
        {
            get;
        }

        // Dew Point API
        //
        Double GetDewpointValue();

        // Distance API
        //
        DistanceMeasurementData GetDistanceMeasurement(int frameIndex);

        // Auto-scale temperature range API
        //
        void GetAutoscaleTemperatureRange(TemperatureUnit desiredTempUnits, ref float rangeMin, ref float rangeMax);
        /// <summary>
        /// This overload reads the autoscale range for one frame; results come back through the ref
        /// arguments.
        /// </summary>
        void GetAutoscaleTemperatureRange(int frameIndex, TemperatureUnit desiredTempUnits, ref float rangeMin, ref float rangeMax);


        // Image rotation API
        //
        float RotationAngle
        {
            get;
            set;

        }

        // Model sensor size API
        //
        System.Drawing.Size ModelIRSensorSize
        {
            get;
        }

        // Meter severity API
        //
        string Severity
        {
            get;
            set;
        }

        // need this to scale the VL alpha value ONLY for ThermaCAM models
        // this value is set if the ThermaCAM model name contains 'R45' or 'PM5X' -- config value vl_alpha_x_multiplier
        double VLAlphaMultiplier { get; }

        // Asset information API
        //
        string AssetInformation { get; set; }
    };
}
