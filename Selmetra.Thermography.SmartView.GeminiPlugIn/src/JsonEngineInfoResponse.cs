#if !AURORA_SUPPORT

using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    [DataContract]
    public sealed class JsonCameraInfoResponse_OUTDATED
    {
        public JsonCameraInfoResponse_OUTDATED() { }
        internal JsonCameraInfoResponse_OUTDATED(string cameraSerialNumber, string hardwareConfig, string geminiSerialNumber)
        {
            camera_serial_number = cameraSerialNumber;
            camera_hardware_config = hardwareConfig;
            gemini_serial_number = geminiSerialNumber;
        }

        [DataMember] internal string camera_serial_number { get; set; }
        [DataMember] internal string camera_hardware_config { get; set; }
        [DataMember] internal string gemini_serial_number { get; set; }
    }

    [DataContract]
    public sealed class JsonEngineInfoResponse
    {
        public JsonEngineInfoResponse() : this(0U, string.Empty, 0U, 0U, 0U) { }

        internal JsonEngineInfoResponse(uint model, string serialNumber, uint serialNumberNumber, uint hardwareConfig, uint frameRate)
        {
            engine_model_number = model;
            engine_serial_number_string = serialNumber;
            engine_serial_number_number = serialNumberNumber;
            engine_hardware_configuration_number = hardwareConfig;
            engine_frame_rate = frameRate;
        }

        [DataMember] internal uint engine_model_number { get; set; }
        [DataMember] internal string engine_serial_number_string { get; set; }
        [DataMember] internal uint engine_serial_number_number { get; set; }
        [DataMember] internal uint engine_hardware_configuration_number { get; set; }
        [DataMember] internal uint engine_frame_rate { get; set; }
    }
}
#endif
