/*
 * Dual COM base for file objects: name, extension-free name, full path, read-only state, open
 * flags, and Save or SaveAs with logging and a progress bar.
 */
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("4D127A1A-0433-4370-8A14-C966AC67D356")]
    public interface IRFile_Base : IDisposable
    {
        [DispId(1)]
        String Name { get; }

        [DispId(2)]
        String NameWithoutExtension { get; }

        [DispId(3)]
        String FullPath { get; }

        /// <summary>
        /// These three properties have no DispId, so late-bound callers get ids chosen by the
        /// interop layer.
        /// </summary>
        Boolean IsReadOnly { get; }

        Boolean IsOnReadOnlyMedia { get; }

        int OpenFlags { get; }

        [DispId(7)]
        void Save(IDebuggingLogger log, bool showProgressBar);

        [DispId(8)]
        void SaveAs([In] string fileName, IDebuggingLogger log, bool showProgressBar);
    }
}
