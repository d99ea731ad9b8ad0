using System;
using System.IO;
using System.Runtime.InteropServices;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2
{
    // The file half of IS2FileDescriptor, whose native code did not come with the port: files are
    // FileStreams read and written through a BufferedIO_File of ioBufferSize bytes. Error codes
    // are Win32's: 2 file not found, 3 path not found, 5 access denied, 32 sharing violation,
    // 80 file exists, 29 write fault, 13 the file changed on disk.
    internal partial class IS2FileDescriptor
    {
        // A private descriptor of no file and no reader (Reset's state).
        private IS2FileDescriptor()
        {
            m_fileFullPath = new ClrMarshal.StringHandle();
            m_fileHandle = new ClrMarshal.AudioFileHandle();
            m_ioObject = new ClrMarshal.BufferedIOHandle();
            Reset();
        }

        private static int ErrorCodeOf(Exception e)
        {
            if (e is FileNotFoundException) return 2;
            if (e is DirectoryNotFoundException) return 3;
            if (e is UnauthorizedAccessException) return 5;
            // Other I/O errors carry their Win32 code in a 0x8007xxxx HRESULT; else a sharing
            // violation is assumed.
            if (e is IOException) return (e.HResult & 0xFFFF0000) == 0x80070000 && (e.HResult & 0xFFFF) != 0 ? e.HResult & 0xFFFF : 32;
            return 87;
        }

        // Opens read/write when allowed, else read only; others may open the file too (the host's
        // plug-ins each load a file they are asked about and keep it open).
        private static FileStream OpenStream(string fileName, FileMode mode, bool allowReadOnly)
        {
            try
            {
                return new FileStream(fileName, mode, FileAccess.ReadWrite, FileShare.ReadWrite);
            }
            catch (UnauthorizedAccessException)
            {
                if (!allowReadOnly)
                    throw;
                return new FileStream(fileName, mode, FileAccess.Read, FileShare.ReadWrite);
            }
        }

        // A descriptor of the open stream, with its attributes read; null with err on failure.
        // The stream owns the file; the descriptor's handle only names it (under Mono, closing
        // the stream's own handle before the stream keeps the file locked).
        private static IS2FileDescriptor FromStream(FileStream stream, int ioBufferSize, bool isPrivate, ref int err)
        {
            IS2FileDescriptor descriptor = OpenExistingIS2File_Internal(new BufferedIO_File(stream, ioBufferSize), ref err);
            if (descriptor == null)
                return null;
            descriptor.m_private = isPrivate;
            descriptor.m_fileDriveType = 3; // fixed drive
            descriptor.m_fileFullPath.reset(Path.GetFullPath(stream.Name));
            descriptor.m_fileHandle.reset(new Microsoft.Win32.SafeHandles.SafeFileHandle(stream.SafeFileHandle.DangerousGetHandle(), false));
            descriptor.RefreshFileAttributes();
            err = 0;
            return descriptor;
        }

        public static IS2Descriptor OpenExistingIS2File(string fileName, int ioBufferSize, ref int err)
        {
            try
            {
                return FromStream(OpenStream(fileName, FileMode.Open, true), ioBufferSize, false, ref err);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                err = ErrorCodeOf(e);
                return null;
            }
        }

        // A new file in the temp folder, marked private.
        public static IS2Descriptor CreateTempIS2File(int ioBufferSize, ref int err)
        {
            try
            {
                return FromStream(OpenStream(Path.GetTempFileName(), FileMode.Create, false), ioBufferSize, true, ref err);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                err = ErrorCodeOf(e);
                return null;
            }
        }

        public static IS2Descriptor CreateOrOverwriteIS2File(string fileName, int ioBufferSize, [MarshalAs(UnmanagedType.U1)] bool overwrite, ref int err)
        {
            try
            {
                return FromStream(OpenStream(fileName, overwrite ? FileMode.Create : FileMode.CreateNew, false), ioBufferSize, false, ref err);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                err = ErrorCodeOf(e);
                return null;
            }
        }

        // Size, modification and creation times (Windows file times, UTC) and FileAttributes of
        // the file; a descriptor without a file reports its reader's size and nothing else.
        public virtual int ReadFileAttributes(ref int fileSize, ref long fileMTime, ref long fileCTime, ref uint fileAttribs)
        {
            if (!IsValid())
            {
                BufferedIO io = GetIO();
                if (io == null)
                    return 5023;
                fileSize = io.GetDataSizeBytes();
                fileMTime = 0;
                fileCTime = 0;
                fileAttribs = 0;
                return 0;
            }
            try
            {
                FileInfo info = new FileInfo(m_fileFullPath.@get());
                if (!info.Exists)
                    return 2;
                // Buffered bytes not yet written count towards the size.
                BufferedIO io = GetIO();
                fileSize = io != null ? Math.Max(io.GetDataSizeBytes(), (int)info.Length) : (int)info.Length;
                fileMTime = info.LastWriteTimeUtc.ToFileTimeUtc();
                fileCTime = info.CreationTimeUtc.ToFileTimeUtc();
                fileAttribs = (uint)info.Attributes;
                return 0;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return ErrorCodeOf(e);
            }
        }

        // Reopens a closed file; externallyModified reports a changed size or modification time,
        // and such a file is reopened only when asked (13 otherwise).
        public virtual int ReOpenIS2File([MarshalAs(UnmanagedType.U1)] bool openIfExternallyModified, int ioBufferSize, ref bool externallyModified)
        {
            externallyModified = false;
            if (IsOpened())
                return 0;
            if (!IsValid())
                return 5023;
            int size = 0;
            long mTime = 0, cTime = 0;
            uint attributes = 0;
            int result = ReadFileAttributes(ref size, ref mTime, ref cTime, ref attributes);
            if (result != 0)
                return result;
            externallyModified = size != m_fileSize || mTime != m_fileModificationTime;
            if (externallyModified && !openIfExternallyModified)
                return 13;
            try
            {
                FileStream stream = OpenStream(m_fileFullPath.@get(), FileMode.Open, true);
                m_ioObject.reset(new BufferedIO_File(stream, ioBufferSize));
                m_fileHandle.reset(new Microsoft.Win32.SafeHandles.SafeFileHandle(stream.SafeFileHandle.DangerousGetHandle(), false));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return ErrorCodeOf(e);
            }
            return RefreshFileAttributes();
        }

        // Copies the contents into newFilename; a failed copy removes the partial file, and the
        // source is never touched, so nothing is lost.
        public virtual unsafe int WriteContentsToFile(string newFilename, ref bool lossOfFile)
        {
            lossOfFile = false;
            BufferedIO io = GetIO();
            if (io == null || string.IsNullOrEmpty(newFilename))
                return 87;
            int size = io.GetDataSizeBytes();
            try
            {
                using (FileStream target = new FileStream(newFilename, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    byte[] chunk = new byte[Math.Max(1, Math.Min(size, 1 << 20))];
                    fixed (byte* chunkPtr = chunk)
                    {
                        for (int pos = 0; pos < size; )
                        {
                            int err = 0;
                            int count = io.Read(chunkPtr, Math.Min(chunk.Length, size - pos), pos, ref err);
                            if (err != 0 || count <= 0)
                                throw new IOException("read fault");
                            target.Write(chunk, 0, count);
                            pos += count;
                        }
                    }
                }
                return 0;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                try { File.Delete(newFilename); } catch (Exception) { }
                return e is UnauthorizedAccessException ? 5 : 29;
            }
        }
    }
}

namespace Selmetra.Thermography.IS2
{
    internal partial class IS2SegmentDescriptor
    {
        // A segment of type t at fileOffset, fileSize bytes long, with no object yet.
        private IS2SegmentDescriptor(SegmentType t, int fileOffset, int fileSize)
        {
            m_type = t;
            m_fileOffset = fileOffset;
            m_fileSize = fileSize;
            m_saveFileOffset = -1;
            m_saveFileSize = -1;
            m_segmentObj = new ClrMarshal.DataSegmentHandle();
        }
    }
}
