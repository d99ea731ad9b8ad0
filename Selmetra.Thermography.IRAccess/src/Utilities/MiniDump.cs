using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    /// <summary>
    /// Writes a dump of the current process through dbghelp. The options are passed straight
    /// through as the native dump-type flags.
    /// </summary>
    public static class MiniDump
    {
        // Taken from original code sample here:
        // http://stackoverflow.com/questions/252066/miinidumpwritedump-not-work-in-c-sharp-on-64-bit-environment
        //
        // Additional reference material found here:
        // 1. http://msdn.microsoft.com/en-us/library/windows/desktop/ms680360(v=vs.85).aspx
        // 2. http://msdn.microsoft.com/en-us/library/windows/desktop/ms680519(v=vs.85).aspx

        /// <summary>
        /// MiniDumpWriteDump API. This is not all that important, but necessary for own generation of DUMP files.
        /// </summary>
        /// <param name="hProcess">Process
        /// This is process is the one where the dump should be taken. It must be valid and active.
        /// </param>
        /// <param name="processId">Process ID</param>
        /// <param name="hFile">
        /// File handle
        /// This is a handle to a file in which the memory dump should be written to.
        /// </param>
        /// <param name="dumpType">DumpType</param>
        /// <param name="expParam">ExceptionParam</param>
        /// <param name="userStreamParam">UserStreamParam</param>
        /// <param name="callbackParam">CallbackParam</param>
        /// <returns>
        /// True: method successful, otherwise false.
        /// Currently not handled, the method may throw exceptions at will.
        /// </returns>
        [DllImport("dbghelp.dll", EntryPoint = "MiniDumpWriteDump", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        private static extern Boolean MiniDumpWriteDump(IntPtr hProcess, uint processId, SafeHandle hFile, uint dumpType, ref MiniDumpExceptionInformation expParam, IntPtr userStreamParam, IntPtr callbackParam);

        /// <summary>
        /// MiniDumpWriteDump API. This is not all that important, but necessary for own generation of DUMP files.
        /// </summary>
        /// <param name="hProcess">Process
        /// This is process is the one where the dump should be taken. It must be valid and active.
        /// </param>
        /// <param name="processId">Process ID</param>
        /// <param name="hFile">
        /// File handle
        /// This is a handle to a file in which the memory dump should be written to.
        /// </param>
        /// <param name="dumpType">DumpType</param>
        /// <param name="expParam">ExceptionParam</param>
        /// <param name="userStreamParam">UserStreamParam</param>
        /// <param name="callbackParam">CallbackParam</param>
        /// <returns>
        /// True: method successful, otherwise false.
        /// Currently not handled, the method may throw exceptions at will.
        /// </returns>
        [DllImport("dbghelp.dll", EntryPoint = "MiniDumpWriteDump", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        private static extern Boolean MiniDumpWriteDump(IntPtr hProcess, uint processId, SafeHandle hFile, uint dumpType, IntPtr expParam, IntPtr userStreamParam, IntPtr callbackParam);


        /// <summary>
        /// GetCurrentThreadId API. This is not all that important, but necessary for own generation of DUMP files.
        /// </summary>
        /// <returns>Current Thread ID</returns>
        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId", ExactSpelling = true)]
        private static extern UInt32 GetCurrentThreadId();

        /// <summary>
        /// DumpType enum.
        /// This is not important.
        /// </summary>
        [Flags]
        public enum Option : uint
        {
            /// <summary>
            /// The dump will contain the stacktrace of the current thread at time of dump.
            /// The stack trace may, or may not contain all variables and fields.
            /// </summary>
            Normal = 0x00000000,

            /// <summary>
            /// The dump will include all data section of all image modules that are loaded in the debuggee.
            /// Data sections may contain some call stack variables, and many fields.
            /// This option will NOT include section data for Selmetra.Thermography.IRAccess modules.
            /// </summary>
            WithDataSegs = 0x00000001,

            /// <summary>
            /// The dump will add one specific memory segment; the size of data that a debugger will need to load mscorlib.dll's 
            /// data section. Without this flag the above flag will not work. This must be because the dump is written to a 
            /// file and file writing causes more memory allocation.  
            /// This is a not a required flag.
            /// </summary>
            WithFullMemory = 0x00000002,

            /// <summary>
            /// HWND dumping. Not used by Selmetra.Thermography.IRAccess.
            /// </summary>
            WithHandleData = 0x00000004,

            /// <summary>
            /// ??? This is not needed in out Dump files.
            /// </summary>
            FilterMemory = 0x00000008,

            /// <summary>
            /// Not used by Selmetra.Thermography.IRAccess.
            /// </summary>
            ScanMemory = 0x00000010,

            /// <summary>
            /// This will be needed to dump data that is NOT included due to the below ModuleListStream limitations.
            /// </summary>
            WithUnloadedModules = 0x00000020,

            /// <summary>
            /// ??? This is not needed in out Dump files.
            /// </summary>
            WithIndirectlyReferencedMemory = 0x00000040,

            /// <summary>
            /// Required to include module file paths, otherwise not needed.
            /// </summary>
            FilterModulePaths = 0x00000080,

            /// <summary>
            /// If this is specified you’ll get the full thread context for each thread (together with the environment and stacks). 
            /// This is important for debugging & analysing info.
            /// </summary>
            WithProcessThreadData = 0x00000100,

            /// <summary>
            /// ??? This is not needed in out Dump files.
            /// </summary>
            WithPrivateReadWriteMemory = 0x00000200,

            /// <summary>
            /// ??? This is not needed in out Dump files.
            /// </summary>
            WithoutOptionalData = 0x00000400,

            /// <summary>
            /// ??? This is not needed in out Dump files.
            /// </summary>
            WithFullMemoryInfo = 0x0000800,

            /// <summary>
            /// Windows shutdown, Event count etc. Rarely used by developers.
            /// </summary>
            WithThreadInfo = 0x00001000,

            /// <summary>
            /// ??? This is not needed in out Dump files.
            /// </summary>
            WithCodeSegs = 0x00002000,

            /// <summary>
            /// ??? This is not needed in out Dump files.
            /// </summary>
            WithoutAuxiliaryState = 0x00004000,

            /// <summary>
            /// ??? This is not needed in out Dump files.
            /// </summary>
            WithFullAuxiliaryState = 0x00008000,

            /// <summary>
            /// ??? This is not needed in out Dump files.
            /// </summary>
            WithPrivateWriteCopyMemory = 0x00010000,

            /// <summary>
            /// ??? This is not needed in out Dump files.
            /// </summary>
            IgnoreInaccessibleMemory = 0x00020000,

            /// <summary>
            /// Not used by Selmetra.Thermography.IRAccess.
            /// </summary>
            ValidTypeFlags = 0x0003ffff,
        };

        /// <summary>
        /// The structure MINIDUMP_EXCEPTION_INFORMATION is an optional parameter of MiniDump::Write.
        /// If it is not given, no exception information is written.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)] //Pack=4 is important! So it works also for x64! 
        public struct MiniDumpExceptionInformation
        {
            /// <summary>
            /// Should use results from GetCurrentThreadId
            /// </summary>
            public uint ThreadId;

            /// <summary>
            /// Use Marshal.GetExceptionPointers to get
            /// </summary>
            public IntPtr ExceptionPointers;

            /// <summary>
            /// ??? This is not needed in out Dump files.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool ClientPointers;
        }

        /// <summary>
        /// Returns the native success flag. The last Win32 error is kept for
        /// Marshal.GetLastWin32Error because SetLastError is true. Present captures the pointers
        /// only while an exception is being handled, and outside a handler it gives null.
        /// </summary>
        public static bool Write(SafeHandle fileHandle, Option options, ExceptionInfo exceptionInfo)
        {
            Process currentProcess = Process.GetCurrentProcess();
            IntPtr currentProcessHandle = currentProcess.Handle;
            uint currentProcessId = (uint)currentProcess.Id;

            MiniDumpExceptionInformation exp;
            exp.ThreadId = GetCurrentThreadId();
            exp.ClientPointers = false;
            exp.ExceptionPointers = IntPtr.Zero;

            if (exceptionInfo == ExceptionInfo.Present)
            {
                // ClientPointers false means the pointers refer to this process's own memory.
                exp.ExceptionPointers = Marshal.GetExceptionPointers();
            }

            var bRet = false;
            // If no exception pointers were obtained, the null overload is used, so the dump is
            // still written but without exception information.
            if (exp.ExceptionPointers == IntPtr.Zero)
            {
                bRet = MiniDumpWriteDump(currentProcessHandle, currentProcessId, fileHandle, (uint)options, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
            else
            {
                bRet = MiniDumpWriteDump(currentProcessHandle, currentProcessId, fileHandle, (uint)options, ref exp, IntPtr.Zero, IntPtr.Zero);
            }

            return bRet;
        }

        public static bool Write(SafeHandle fileHandle, Option dumpType)
        {
            return Write(fileHandle, dumpType, ExceptionInfo.None);
        }

        /// <summary>
        /// This method writes a minidump file in the specified file. It must be opened for writing.
        /// </summary>
        /// <param name="filename">Full path and file name</param>
        /// <param name="dumpType">
        /// 3 exist. They contain some basic info, such as mscorlib.dll. The rest are used.
        /// </param>
        public static bool Write(String filename, Option dumpType)
        {
            // FileMode.Create truncates an existing file. The stream is not closed if Write
            // throws.
            var fs = System.IO.File.Open(filename, System.IO.FileMode.Create);
            var ret = Write(fs.SafeFileHandle, dumpType, ExceptionInfo.None);
            fs.Flush();
            fs.Close();
            return ret;
        }

        /// <summary>
        /// Should GetExceptionPointers from the exception event be included.
        /// </summary>
        public enum ExceptionInfo
        {
            None,
            Present
        }
    }
}
