using System;
using System.IO;
using System.Runtime.InteropServices;
using ClrMarshal;

namespace Selmetra.Thermography.LibSupport1
{
	// The file I/O half of BufferedIO_File over a FileStream, which the object owns; m_fileHandle
	// is the stream's OS handle, for the validity checks. Writes gather in the buffer (when
	// caching is allowed) and reach the file at m_realFilePos; reads go straight to the file.
	// Error codes are Win32's: 29 write fault, 30 read fault, 38 end of file, 87 bad arguments.
	internal partial class BufferedIO_File
	{
		protected FileStream m_stream;

		public unsafe BufferedIO_File(FileStream stream, int bufferSize)
		{
			m_stream = stream;
			m_fileHandle = (void*)stream.SafeFileHandle.DangerousGetHandle();
			m_bufferSize = bufferSize > 0 ? bufferSize : 65536;
			m_buffer = new MemoryBlockHandle();
			m_realFilePos = -1;
			m_readerMode = true;
			InitBuffer();
		}

		private int ObtainFilePos(bool unused)
		{
			m_realFilePos = m_stream.Position;
			return 0;
		}

		private unsafe int InternalWrite(void* handle, byte* source, int length, ref int lengthWritten)
		{
			lengthWritten = 0;
			try
			{
				m_stream.Position = m_realFilePos;
				using (UnmanagedMemoryStream src = new UnmanagedMemoryStream(source, length))
					src.CopyTo(m_stream);
				lengthWritten = length;
				return 0;
			}
			catch (IOException)
			{
				return 29;
			}
		}

		public virtual int GetDataSizeBytes()
		{
			if (0 != FlushWriteCache())
				return -1;
			return (int)m_stream.Length;
		}

		public unsafe virtual int Write(byte* buffer, int bufferSize, int filePos, [MarshalAs(UnmanagedType.U1)] bool allowCaching)
		{
			if (0 == bufferSize)
				return 0;
			if (null == buffer || bufferSize < 0 || filePos < 0)
				return 87;
			int result = BecomeWriter();
			if (0 != result)
				return result;
			// A write that does not continue the buffered bytes flushes them first.
			if (filePos != m_realFilePos + m_WritePos)
			{
				result = FlushWriteCache();
				if (0 != result)
					return result;
				m_realFilePos = filePos;
			}
			if (allowCaching && bufferSize <= GetAvailableWriteSpace())
			{
				Buffer.MemoryCopy(buffer, m_rawBuffer + m_WritePos, GetAvailableWriteSpace(), bufferSize);
				m_WritePos += bufferSize;
				return 0;
			}
			result = FlushWriteCache();
			if (0 != result)
				return result;
			int written = 0;
			result = InternalWrite(m_fileHandle, buffer, bufferSize, ref written);
			m_realFilePos += written;
			return result;
		}

		public unsafe virtual int Read(byte* buffer, int bufferSize, int filePos, ref int err)
		{
			err = 0;
			if (null == buffer || bufferSize < 0 || filePos < 0)
			{
				err = 87;
				return -1;
			}
			err = BecomeReader();
			if (0 != err)
				return -1;
			ClearReaderCache();
			try
			{
				if (bufferSize > 0 && filePos >= m_stream.Length)
				{
					err = 38;
					return 0;
				}
				m_stream.Position = filePos;
				byte[] chunk = new byte[Math.Min(bufferSize, 1 << 20)];
				int total = 0;
				while (total < bufferSize)
				{
					int count = m_stream.Read(chunk, 0, Math.Min(chunk.Length, bufferSize - total));
					if (count <= 0)
						break;
					Marshal.Copy(chunk, 0, (IntPtr)(buffer + total), count);
					total += count;
				}
				m_realFilePos = m_stream.Position;
				return total;
			}
			catch (IOException)
			{
				err = 30;
				return -1;
			}
		}
	}
}
