/*
 * Exposes a GigE Vision discovery acknowledgement as a generic discovered-device record, and
 * chooses which field serves as its serial.
 */
namespace Selmetra.Thermography.GigE
{
    using System;
    using Selmetra.Thermography.IRAccess.Streaming;
    
    public class StreamingCamera_DiscoveredDevice_GigE : StreamingCamera_DiscoveredDevice
    {
        public GigEVision_Utils.DISCOVERY_ACK DiscoveryInfo_private { get; set; }

        public override DISCOVERED_DEVICE_INTERFACE DiscoveryInfo
        {
            get { return DiscoveryInfo_private; }
        }
        
        public override string CameraSerial
        {
            get
            {
                // A model name with at least one hyphen is used as the serial. Otherwise the
                // reported serial number is used.
                if (DiscoveryInfo.ModelName.Split('-').Length >= 2)
                    return DiscoveryInfo.ModelName;
                return DiscoveryInfo.SerialNumber;
            }
        }
    }
}
