/*
 * Base record for a found camera; DiscoveryInfo and CameraSerial return null unless a subclass
 * overrides them.
 */
using System;

namespace Selmetra.Thermography.IRAccess.Streaming
{
	public class StreamingCamera_DiscoveredDevice
	{
		public string HostAddress { get; set; }
		public virtual DISCOVERED_DEVICE_INTERFACE DiscoveryInfo { get { return null; } }
		public virtual string CameraSerial { get { return null; } }
		public DateTime TimeStamp { get; set; }
	}
}
