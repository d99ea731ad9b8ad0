/*
 * Implements BufferedIO reads and writes over a growable block of memory instead of a file. Write
 * places bytes at any position and grows the block as needed. The highest end written becomes the
 * data size, which bounds Read. With nothing to flush, switching between reader and writer only
 * flips m_readerMode. There is no handle and no fixed buffer size, so GetHandle returns null and
 * GetBufferSizeBytes returns 0.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ClrMarshal;

namespace Selmetra.Thermography.LibSupport1
{
	internal class BufferedIO_RAM : BufferedIO, IDisposable
	{
		protected bool m_readerMode;

		/// <summary>
		/// Capacity of the block; it is 0 until the first write allocates it.
		/// </summary>
		protected int m_bufferAllocatedSize;

		/// <summary>
		/// Highest byte end written so far; a later write inside it does not shrink it.
		/// </summary>
		protected int m_bufferContentsSize;

		protected readonly MemoryBlockHandle m_buffer;

		protected unsafe byte* m_rawBuffer;

		protected int m_WritePos;

		protected int m_ReadPos;

		// A memory file that starts as a reader or as a writer.
		public BufferedIO_RAM(bool readerMode)
		{
			m_buffer = new MemoryBlockHandle();
			m_readerMode = readerMode;
		}

		public unsafe virtual void* GetHandle()
		{
			return null;
		}

		public virtual int GetBufferSizeBytes()
		{
			return 0;
		}

		public virtual int GetDataSizeBytes()
		{
			return m_bufferContentsSize;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsBufferReady()
		{
			return IsValid();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsReadyForIO()
		{
			return IsValid();
		}

		/// <summary>
		/// False until the first write allocates the block.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsValid()
		{
			int result;
			if (m_buffer.GetBlock() == null)
			{
				result = 0;
			}
			else
			{
				result = 1;
			}
			return (byte)result != 0;
		}

		private unsafe int InitBuffer()
		{
			if (m_rawBuffer != null)
			{
				return 0;
			}
			// The first allocation is 65536 bytes unless a size was set beforehand.
			if (0 == m_bufferAllocatedSize)
			{
				m_bufferAllocatedSize = 65536;
			}
			m_buffer.reset(MemoryBlock.New((uint)m_bufferAllocatedSize));
			if (m_buffer.GetBlock() == null)
			{
				return 8;
			}
			m_rawBuffer = (byte*)m_buffer.GetBlock().GetMemoryPtrDirect();
			m_ReadPos = 0;
			m_WritePos = 0;
			return 0;
		}

		private int BecomeWriter()
		{
			if (!m_readerMode)
			{
				return 0;
			}
			m_readerMode = false;
			return 0;
		}

		private int BecomeReader()
		{
			if (m_readerMode)
			{
				return 0;
			}
			m_readerMode = true;
			return 0;
		}

		private int InitWriteMode()
		{
			m_readerMode = false;
			return 0;
		}

		private int InitReaderMode()
		{
			m_readerMode = true;
			return 0;
		}

		// Writes bufferSize bytes at filePos, growing the memory as needed; 0 on success, else an
		// error code (8 out of memory, 87 bad arguments). No bytes (a flush) is a success.
		public unsafe virtual int Write(byte* buffer, int bufferSize, int filePos, [MarshalAs(UnmanagedType.U1)] bool allowCaching)
		{
			if (0 == bufferSize)
				return 0;
			if (null == buffer || bufferSize < 0 || filePos < 0)
				return 87;
			BecomeWriter();
			if (0 != InitBuffer())
				return 8;
			int end = filePos + bufferSize;
			// Growth at least doubles: with 65536 allocated, writing 100 bytes at 65500 ends at
			// 65600, so the new size is max(65600, 131072) = 131072. Only the m_bufferContentsSize
			// bytes in use are copied to the new block.
			if (end > m_bufferAllocatedSize)
			{
				int newSize = Math.Max(end, 2 * m_bufferAllocatedSize);
				MemoryBlock grown = MemoryBlock.New((uint)newSize);
				if (null == grown)
					return 8;
				byte* newRaw = (byte*)grown.GetMemoryPtrDirect();
				Buffer.MemoryCopy(m_rawBuffer, newRaw, newSize, m_bufferContentsSize);
				m_buffer.reset(grown);
				m_rawBuffer = newRaw;
				m_bufferAllocatedSize = newSize;
			}
			Buffer.MemoryCopy(buffer, m_rawBuffer + filePos, bufferSize, bufferSize);
			if (end > m_bufferContentsSize)
				m_bufferContentsSize = end;
			m_WritePos = end;
			return 0;
		}

		// Reads up to bufferSize bytes from filePos; returns the bytes read (fewer at the end of the
		// data), with err 38 (end of file) when filePos lies beyond it.
		public unsafe virtual int Read(byte* buffer, int bufferSize, int filePos, ref int err)
		{
			err = 0;
			if (null == buffer || bufferSize < 0 || filePos < 0)
			{
				err = 87;
				return -1;
			}
			BecomeReader();
			// Reading exactly at the end fails only when bytes are requested; a zero-byte read
			// there returns 0 with err 0.
			if (filePos > m_bufferContentsSize || (bufferSize > 0 && filePos == m_bufferContentsSize))
			{
				err = 38;
				return 0;
			}
			// With 100 bytes held, asking for 50 at position 80 copies 20.
			int count = Math.Min(bufferSize, m_bufferContentsSize - filePos);
			Buffer.MemoryCopy(m_rawBuffer + filePos, buffer, bufferSize, count);
			m_ReadPos = filePos + count;
			return count;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				((IDisposable)m_buffer).Dispose();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
