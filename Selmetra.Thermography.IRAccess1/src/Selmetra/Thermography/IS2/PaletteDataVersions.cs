using ClrMarshal;
using Selmetra.Thermography.IRAccess;

// The stored versions of the palette records that the palette-info segments create; their
// roots read the fields through the version views (GetDataPtr_V1/V2/V3/V4).
namespace Selmetra.Thermography.IS2
{
    internal class NemesisPaletteData_V1 : NemesisPaletteDataRoot
    {
        public NemesisPaletteData_V1(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
        {
        }
    }

    internal class RomulusPaletteData_V1 : RomulusPaletteDataRoot
    {
        public RomulusPaletteData_V1(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
        {
        }
    }

    internal class PritaraPaletteData_V4 : PritaraPaletteDataRoot
    {
        public PritaraPaletteData_V4(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
        {
        }
    }
}
