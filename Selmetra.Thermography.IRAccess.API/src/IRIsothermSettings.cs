/*
 * Exposes isotherm settings as a dual COM interface: read-only TempRange and Palette objects and a
 * settable IsothermColor, reachable early-bound or through IDispatch by dispatch IDs 0 to 2.
 */
namespace Selmetra.Thermography.IRAccess
{
    [System.Runtime.InteropServices.GuidAttribute("BB36BFA6-0DEC-45EE-BED8-0EE5BDE680DB")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    public interface IRIsothermSettings
    {
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        IRTempRange TempRange { get; }
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        IRPalette Palette { get; }
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        System.Drawing.Color IsothermColor { get; set; }

    }
}
