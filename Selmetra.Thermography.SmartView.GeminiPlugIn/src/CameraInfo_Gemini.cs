/*
 * Holds the engine serial, camera serial and hardware configuration strings of a camera. It can be
 * filled directly, left empty, or copied from a JSON camera-info record, and it formats all three
 * as labelled lines for display.
 */
using System;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
	public class CameraInfo_Gemini
	{
		private String engineSerialNumber;
		private String cameraSerialNumber;
		private String hardwareConfig;

		/// <summary>
		/// Starting every field as String.Empty lets ToString run on a new instance without any
		/// setter call.
		/// </summary>
		public CameraInfo_Gemini()
		{
			this.engineSerialNumber = String.Empty;
			this.cameraSerialNumber = String.Empty;
			this.hardwareConfig = String.Empty;
		}
		public CameraInfo_Gemini(String engineSerialNumber, String cameraSerialNumber, String hardwareConfig)
		{
			this.engineSerialNumber = engineSerialNumber;
			this.cameraSerialNumber = cameraSerialNumber;
			this.hardwareConfig = hardwareConfig;


		}
		/// <summary>
		/// The hardware configuration is stored as the text form of the JSON value.
		/// </summary>
		public CameraInfo_Gemini(JsonCameraInfo_Rev3 camInfo)
		{
			this.cameraSerialNumber = camInfo.camera_serial_number;
			this.engineSerialNumber = camInfo.engine_serial_number;
			this.hardwareConfig = camInfo.camera_hardware_config.ToString();
		}

		public String EngineSerialNumber
		{
			get { return engineSerialNumber; }
			set { this.engineSerialNumber = value; }
		}
		public String CameraSerialNumber
		{
			get { return this.cameraSerialNumber; }
			set { this.cameraSerialNumber = value; }
		}
		public String HardwareConfig
		{
			get { return hardwareConfig; }
			set { this.hardwareConfig = value; }
		}
		/// <summary>
		/// Each value is followed by Environment.NewLine except the last; ToString is called on
		/// each property, so a null passed to a constructor or setter throws here.
		/// </summary>
		public override String ToString()
		{
			return "Engine SN: " + this.EngineSerialNumber.ToString() + Environment.NewLine +
					"Camera SN: " + this.CameraSerialNumber.ToString() + Environment.NewLine +
					"Hardware Config: " + this.HardwareConfig.ToString();
		}

	}

}
