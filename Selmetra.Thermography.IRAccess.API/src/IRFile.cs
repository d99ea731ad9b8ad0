/*
 * Dual COM interface that adds image loading to the IRFile_Base name, save and read-only members.
 * Each Load variant takes a logger and a progress-bar switch.
 */
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("465A3C27-79FA-4041-A1EA-2BB6BC08B64E")]
    public interface IRFile : IRFile_Base, IDisposable
    {
        /// <summary>
        /// DispIds 4 to 6 continue the numbering of IRFile_Base, which uses 1 to 3, 7 and 8.
        /// </summary>
        [DispId(4)]
        IRImg LoadedIRImage { get; }

        [DispId(5)]
        IRImg Load([In] String fileName, IDebuggingLogger log, bool showProgressBar);

        [DispId(6)]
        IRImg LoadEx([In]String fileName, bool irCameraBehaviorMode, IDebuggingLogger log, bool showProgressBar);

        /// <summary>
        /// CLSCompliant(false) is needed because the uint openFlags parameter is not a CLS type.
        /// </summary>
        [CLSCompliant(false)]
        IRImg Load(String fileName, uint openFlags, IIRBitmapGenerationSettings bmpGenerationSettings, IDebuggingLogger log, bool showProgressBar);
    }
}
