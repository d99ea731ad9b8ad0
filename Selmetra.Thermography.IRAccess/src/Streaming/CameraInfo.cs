/*
 * Holds a camera's serial number and connection flag. CameraInfo declares its own
 * CameraSerialNumber and IsConnected, which hide rather than override the base auto-properties, so
 * code holding a CameraInfo_Interface reference reads and writes separate storage.
 */
using System;

namespace Selmetra.Thermography.IRAccess.Streaming
{
	public class CameraInfo_Interface
	{
		public string CameraSerialNumber { get; set; }
		public bool IsConnected { get; set; }
		public CameraInfo_Interface()
		{
		}
	}
	public class CameraInfo : CameraInfo_Interface
	{
		private string cameraSerialNumber;
		public CameraInfo()
		{
			cameraSerialNumber = string.Empty;
		}

		public CameraInfo(string cameraSerialNumber)
		{
			this.cameraSerialNumber = cameraSerialNumber;
		}

		public string CameraSerialNumber
		{
			get { return cameraSerialNumber; }
			set { cameraSerialNumber = value; }
		}

		private bool _isConnected = false;
		public bool IsConnected
		{
			get { return _isConnected; }
			set { _isConnected = value; }
		}
		public override string ToString()
		{
			// Throws NullReferenceException when the serial is null, because ToString is called on
			// it.
			return "Camera SN: " + CameraSerialNumber.ToString() + Environment.NewLine
				;
		}
	}
}
