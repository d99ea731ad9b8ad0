/*
 * Describes a center box region by its size limits, flags and rectangle. The setters for the flags
 * and the rectangle return a one-byte boolean result.
 */
namespace Selmetra.Thermography.IRData
{
    using System.Runtime.InteropServices;

    internal interface IGladiatorCenterbox : IIRRelatedData
    {
        ushort GetSegmentVersion();
        ushort GetMinWidth();
        ushort GetMinHeight();
        ushort GetMaxWidth();
        ushort GetMaxHeight();
        ushort GetCenterboxFlags();
        [return: MarshalAs(UnmanagedType.U1)]
        bool SetCenterboxFlags(ushort value);
        System.Drawing.Rectangle GetRectangle();
        [return: MarshalAs(UnmanagedType.U1)]
        bool SetRectangle(System.Drawing.Rectangle newArea);
    }
}
