using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRData
{
    // The frame index of a movie (the T_VIDEO index segment).
    internal interface IVideoIRFrameData : IIRRelatedData
    {
        Selmetra.Thermography.IRAccess.FrameMapEntry[] GetFrameMap([MarshalAs(UnmanagedType.U1)] bool overrideRecordedFramemap);
    }
}
