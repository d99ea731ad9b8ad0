/*
 * Records a discovered streaming camera: the constructor copies name, serial and DeviceIP from the
 * device, starts disconnected with a zero handle on the ETHERNET channel, and stamps local time.
 * IsValid is true only while under five seconds have passed since TimeStamp.
 */
using System;

namespace Selmetra.Thermography.IRAccess.Streaming
{
	public class GEVCamera
	{
		public GEVCamera(StreamingCamera_DiscoveredDevice device)
		{
			Device = device;
			// Needs a device whose DiscoveryInfo is not null; the base
			// StreamingCamera_DiscoveredDevice returns null there, so this line throws
			// NullReferenceException.
			UserDefinedName = device.DiscoveryInfo.UserDefinedName;
			IsConnected = false;
			CameraSerial = device.CameraSerial;
			TimeStamp = DateTime.Now;
			CommChannel = CameraCommChannel.ETHERNET;
			Location = Device.DiscoveryInfo.DeviceIP;
			CameraHandle = IntPtr.Zero;
		}

		public string Location { get; set; }
		public string CameraSerial { get; set; }
		public CameraCommChannel CommChannel { get; set; }
		public DateTime TimeStamp { get; set; }
		public IntPtr CameraHandle { get; set; }
		public bool IsConnected { get; set; }

		public string UserDefinedName { get; set; }

		public StreamingCamera_DiscoveredDevice Device { get; set; }
                public bool IsValid()
                {
                    DateTime now = DateTime.Now;
                    TimeSpan timeSinceLastUpdate = now.Subtract(TimeStamp);
                    TimeSpan maxValidTimeSpan = TimeSpan.FromSeconds(5);
                    return timeSinceLastUpdate < maxValidTimeSpan;
                }

            }
}
