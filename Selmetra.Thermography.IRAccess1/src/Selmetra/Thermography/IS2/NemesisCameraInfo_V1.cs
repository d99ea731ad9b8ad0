using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IS2
{
    /// <summary>
    /// Camera info for the TI 320 family, 372- or 380-byte blocks with embedded version 1.
    /// </summary>
    internal class NemesisCameraInfo_V1 : NemesisCameraInfoRoot
    {
        public NemesisCameraInfo_V1(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, ClrMarshal.MemoryBlockHandle cameraInfoData)
            : base(dataHost, tiDeviceFamily, cameraInfoData)
        {
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool ChangeEndianess(IO_STAGE ioStage)
        // should be called after loaded from file or before writing to the file
        {
            // The serializer comes from the host's loader, so the host must be a DataSegment or
            // the cast throws.
            Selmetra.Thermography.LibSupport1.DataSerializer ds = ((DataSegment)m_dataHost).GetLoader().GetDataSerializer();
            // Only a little-endian serializer is handled; any other reports failure without
            // touching the data.
            if (!ds.IsLittleEndianSerializer()) // before loaded or to be written, camera info data are always in little endian
                return false;

            switch (GetIS2DataSizeBytes())
            {
                case 372: // CUST_SDK_SIZE_BACK_COMPATIBLE
                case 380: // CUST_SDK_SIZE
                    if (ds.IsLittleEndianSerializer() != Selmetra.Thermography.LibSupport1.DataSerializer.IsLittleEndianPlatform())
                    {
                        byte* dataPtr = (byte*)GetIS2DataPtr();
                        // The field groups are 11×4 bytes at 0, 3×8 at 44, 8×4 at 68, 4×4 at 100,
                        // and 128 UTF-16 units at 116.
                        Selmetra.Thermography.LibSupport1.DataSerializer.ChangeEndianess(dataPtr, 11, 4);
                        Selmetra.Thermography.LibSupport1.DataSerializer.ChangeEndianess(dataPtr + 44, 3, 8);
                        Selmetra.Thermography.LibSupport1.DataSerializer.ChangeEndianess(dataPtr + 68, 8, 4);
                        Selmetra.Thermography.LibSupport1.DataSerializer.ChangeEndianess(dataPtr + 100, 4, 4);
                        byte* dptrAfterSensorSettings = dataPtr + 116;//we start at byte 116

                        Selmetra.Thermography.LibSupport1.DataSerializer.ChangeEndianess(dptrAfterSensorSettings
                                                    , 128, 2);/*CompanyName, ModelName, SerialNumber, ControllerBuildVersion */
                        // 116 + 128×2 = 372, so the two extra 4-byte fields exist only in the
                        // 380-byte block.
                        if (GetIS2DataSizeBytes() == 380) // CUST_SDK_SIZE
                            Selmetra.Thermography.LibSupport1.DataSerializer.ChangeEndianess
                                (dptrAfterSensorSettings + 128 * 2 /*CompanyName, ModelName, SerialNumber, ControllerBuildVersion */,
                                2,
                                4);
                    }
                    // Also returns true when the byte orders match and nothing needed swapping.
                    return true;

                // should add a case if data serializer changes with version changes
                default:
                    return false;
            }

        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override bool IsLoadedDataValid()
        {
            switch (GetIS2DataSizeBytes())
            {
                case 372: // CUST_SDK_SIZE_BACK_COMPATIBLE
                case 380: // CUST_SDK_SIZE
                    ushort irWidth, irHeight, vlWidth, vlHeight;

                    irWidth = GetIRSensorWidth();
                    irHeight = GetIRSensorHeight();

                    vlWidth = GetVLSensorWidth();
                    vlHeight = GetVLSensorHeight();

                    // All conditions must hold: version 1, TI 320 family, a 320×240 IR sensor, one
                    // centre pixel, OCA top bit clear and calibration date top bit clear.
                    return
                        GetIS2DataEmbeddedVersion() == 1 && // could scan serializer for earlier/later version numbers in case someone were to use an IS-II tool to write camera info from a camera file to a file
                        GetTIDeviceFamily() == TI_FAMILY.NEMESIS_TI_FAMILY &&
                        irWidth == 320 && irHeight == 240 && GetCenterPointPixelsCount() == 1 && (GetOCAVersion() & 0x80000000) == 0 && // negative OCA versions are invalid
                        (GetEncodedCalibrationDate64() & (1ul << 63)) == 0;

                // should add a case if data serializer changes with version changes
                default:
                    return false;
            }
        }


        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
