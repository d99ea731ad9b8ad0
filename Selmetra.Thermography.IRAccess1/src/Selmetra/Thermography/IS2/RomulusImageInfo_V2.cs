/*
 * Adds the load-time check for version-2 info blocks. The data is accepted only when its total
 * size, embedded size and version match, the lens types have their base values, and the capture
 * timestamp passes ClassicWallClock.IsTimestampValid.
 */
using System;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using System.Runtime.CompilerServices;

namespace Selmetra.Thermography.IS2
{
    internal partial class RomulusImageInfo_V2 : RomulusImageInfoRoot
    {
        public RomulusImageInfo_V2(Selmetra.Thermography.IS2.IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, ClrMarshal.MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
        {
        }

        private const int CaptureTimestampEndOffset = 24;

        protected override Boolean ChangeEndianess(IO_STAGE ioStage)
        {
            return true;
        }

        protected override unsafe Boolean IsLoadedDataValid()
        {
            Boolean dataValid = false;
            // The total data size must be exactly 332 bytes before any field is read.
            if (GetIS2DataSizeBytes() != InfoSize)
            {
                return false;
            }
            GetFirstCenterPointPixelIndex();
            // The base GetIRLensType and GetAddOnIRLensType return undefined and none, so this
            // condition fails only when they are overridden.
            if ((GetIS2DataEmbeddedVersion() != InfoVersion || GetIS2DataEmbeddedSize() != InfoSize) || (GetIRLensType() != IRLENS_TYPE.IRLENS_TYPE_UNDEFINED || GetAddOnIRLensType() != ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_NONE))
            {
                return dataValid;
            }
            // The timestamp is read only if offset 24 lies inside the data; otherwise -1 is handed
            // to the validity check.
            long timestampInStructureFormat = IsValidIS2DataOffset(CaptureTimestampEndOffset) ?
                ((THERMAL_IMAGE_INFO_DATA_V2*)GetIS2DataPtr())->captureWindowsTimestamp : -1L;
            if (!ClassicWallClock.IsTimestampValid(timestampInStructureFormat))
            {
                return dataValid;
            }
            // An out-of-range temperature unit does not reject the data. It is overwritten with
            // Celsius in the block, so loading can change the flags word.
            TemperatureUnit displayTempUnit = GetDisplayTemperatureUnits();
            switch (displayTempUnit)
            {
            case TemperatureUnit.Celsius:
            case TemperatureUnit.Fahrenheit:
            case TemperatureUnit.Kelvin:
                break;
            default:
                SetDisplayTemperatureUnits( TemperatureUnit.Celsius );
                break;
            }
            dataValid = true;
            GC.KeepAlive( this );
            return dataValid;
        }
    }
}
