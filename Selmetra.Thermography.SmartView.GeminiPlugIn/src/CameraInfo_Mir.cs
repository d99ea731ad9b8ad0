/*
 * Holds engine identity data: a serial string, an encoded serial number, the model, the hardware
 * configuration, the frame rate, and a flash-memory statement. It is filled either from separate
 * values or from a JSON engine-info response plus a statement string, and its ToString gives a
 * three-line summary.
 */
using System;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
	public class CameraInfo_Mir
	{
		private string engine_serial_number_string = string.Empty;
		/// <summary>
		/// Stays null after the parameterless constructor; only the two other constructors or the
		/// setter assign it.
		/// </summary>
		private EncodedSerialNumber_MIR engine_serial_number_number;
		private uint engine_model_number = 0;
		private uint engine_hardware_configuration_number = 0;
		private uint engine_frame_rate = 0;
		
		/// <summary>
		/// Only the JSON-based constructor sets this, and no property or ToString reads it.
		/// </summary>
		private string flashMemoryStatement = String.Empty;
	

		public CameraInfo_Mir()
		{
		}
		/// <summary>
		/// Frame rate keeps its default of 0 and the flash statement stays empty on this path.
		/// </summary>
		public CameraInfo_Mir(String engineNumber, uint engineSerialNumberNumber, uint modelNumber, uint hardwareConfig)
		{
			this.engine_serial_number_string = engineNumber;
			// The raw number is wrapped in EncodedSerialNumber_MIR rather than stored as a uint.
			this.engine_serial_number_number = new EncodedSerialNumber_MIR(engineSerialNumberNumber);
			this.engine_model_number = modelNumber;
			this.engine_hardware_configuration_number = hardwareConfig;
		}
		public CameraInfo_Mir(JsonEngineInfoResponse engineInfo, string flashMemoryStatement)
		{
			this.engine_serial_number_string = engineInfo.engine_serial_number_string;
			this.engine_serial_number_number = new EncodedSerialNumber_MIR(engineInfo.engine_serial_number_number);
			this.engine_model_number = engineInfo.engine_model_number;
			this.engine_hardware_configuration_number = engineInfo.engine_hardware_configuration_number;
			this.engine_frame_rate = engineInfo.engine_frame_rate;
			this.flashMemoryStatement = flashMemoryStatement;
		}

		public String EngineSerialNumberString
		{
			get { return engine_serial_number_string; }
			set { this.engine_serial_number_string = value; }
		}
		public EncodedSerialNumber_MIR EngineSerialNumberNumber
		{
			get { return this.engine_serial_number_number; }
			set { this.engine_serial_number_number = value; }
		}
		public uint EngineModelNumber
		{
			get { return engine_model_number; }
			set { this.engine_model_number = value; }
		}
		public uint EngineHardwareConfigurationNumber
		{
			get { return engine_hardware_configuration_number; }
			set { this.engine_hardware_configuration_number = value; }
		}
		public uint EngineFrameRate
		{
			get { return engine_frame_rate; }
			set { this.engine_frame_rate = value; }
		}
		/// <summary>
		/// Leaves out the model number, the encoded serial and the flash statement; a null serial
		/// string throws when its ToString is called.
		/// </summary>
		public override String ToString()
		{
			return "Engine SN: " + this.EngineSerialNumberString.ToString() + Environment.NewLine +
					"Frame rate: " + this.EngineFrameRate.ToString() + Environment.NewLine +
					"Hardware Config: " + this.EngineHardwareConfigurationNumber.ToString();
		}
	}
}
