namespace Selmetra.Thermography.GigE
{
    public partial class GigEVision_Utils
    {
        /// <summary>
        /// GVCP command codes.
        /// </summary>
        public enum Commands : ushort
        {
            QverisonRequest = 0x0002,   // DISCOVERY_CMD
        }

        public enum GigEVisionCommands : ushort
        {
            READREG_REQ = 0x0080,
            WRITEREG_REQ = 0x0082,
            READMEM_REQ = 0x0084,
            READMEM_ACK = 0x0085,
            WRITEMEM_REQ = 0x0086,
        }

        public enum GigEVisionErrorStatus : ushort
        {
            GEV_STATUS_SUCCESS = 0x0000,
            GEV_STATUS_UNKNOWN_MESSAGE_ID = 0x8FFF,
        }

        /// <summary>
        /// Bootstrap registers of the GigE Vision standard, then the camera's own registers in the
        /// manufacturer-specific space from 0xA000.
        /// </summary>
        public enum GigEVisionDeviceRegisters : uint
        {
            HeartbeatTimeout = 0x0938,
            CCP = 0x0A00,
            PrimaryApplicationSocket = 0x0A04,
            SCP = 0x0D00,
            StreamChannelPort = 0x0D00,
            GEV_StreamChannelPacketSize = 0x0D04,
            SCDA = 0x0D18,

            NewAcquistionStart = 0xA000,
            NewAcquistionStop = 0xA004,
            StreamMode = 0xA008,
            ControlCommand = 0xA00C,
            REDataRate = 0xA010,
            FFocus = 0xA014,
            HwUnlock1 = 0xA018,
            FCurFramerate = 0xA01C,
            CalDataStart = 0xB000,
        }

        /// <summary>
        /// Bits of the control channel privilege register (CCP).
        /// </summary>
        public enum GigEVisionDeviceRegisters_CCP : uint
        {
            Exclusive = 0x1,
            Control = 0x2,
        }
    }

    /// <summary>
    /// Defaults of the GigE Vision control channel: the GVCP port, the standard's default
    /// heartbeat timeout, and how many heartbeats are sent per timeout.
    /// </summary>
    public static class DefaultGigEVision
    {
        public const uint ControlChannelPort = GigEVision_Utils.GVCP_PORT;
        public const uint HeartbeatTimeoutMilliseconds = 3000;
        public const uint HeartbeatRatio = 3;
    }
}
