/*
 * Buffers reads and writes to a file handle through one memory block, switching between reader and
 * writer mode as calls demand. Becoming a reader flushes pending writes first, and becoming a
 * writer empties the read cache. Both modes then learn the file position through ObtainFilePos.
 * The buffer is allocated lazily by InitBuffer and released on Dispose.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ClrMarshal;

namespace Selmetra.Thermography.LibSupport1
{
	internal partial class BufferedIO_File : BufferedIO, IDisposable
	{
		protected bool m_readerMode;

		protected unsafe void* m_fileHandle;

		protected int m_bufferSize;

		protected readonly MemoryBlockHandle m_buffer;

		protected unsafe byte* m_rawBuffer;

		/// <summary>
		/// File position after the last flushed write; it stays negative until ObtainFilePos sets
		/// it.
		/// </summary>
		protected long m_realFilePos;

		/// <summary>
		/// Bytes loaded into the read cache; m_readBufferPos of them are already consumed.
		/// </summary>
		protected int m_readCacheByteCount;

		protected int m_readBufferPos;

		protected int m_WritePos;

		public unsafe virtual void* GetHandle()
		{
			return m_fileHandle;
		}

		public virtual int GetBufferSizeBytes()
		{
			return m_bufferSize;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe virtual bool IsBufferReady()
		{
			int result;
			if (m_rawBuffer == null)
			{
				result = 0;
			}
			else
			{
				result = 1;
			}
			return (byte)result != 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe virtual bool IsReadyForIO()
		{
			bool result = false;
			if (IsBufferReady())
			{
				void* handle = m_fileHandle;
				// Both null and -1 count as no handle, -1 being the usual invalid handle value.
				if (handle != null && handle != (void*)(-1))
				{
					result = true;
				}
			}
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe virtual bool IsValid()
		{
			bool result;
			void* handle = GetHandle();
			if (handle != null && handle != (void*)(-1))
			{
				result = true;
			}
			else
			{
				result = false;
			}
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Allocates only once. It returns 8 when the block cannot be allocated, leaving
		/// m_rawBuffer null.
		/// </summary>
		private unsafe int InitBuffer()
		{
			if (m_rawBuffer != null)
			{
				return 0;
			}
			m_buffer.reset(MemoryBlock.New((uint)m_bufferSize));
			if (m_buffer.GetBlock() == null)
			{
				return 8;
			}
			m_rawBuffer = (byte*)m_buffer.GetBlock().GetMemoryPtrDirect();
			return 0;
		}

		private int BecomeWriter()
		{
			if (!m_readerMode)
			{
				if (m_realFilePos < 0)
				{
					return ObtainFilePos(true);
				}
				return 0;
			}
			// The read cache is emptied when switching to writing.
			m_readBufferPos = 0;
			m_readCacheByteCount = 0;
			return InitWriteMode();
		}

		private int BecomeReader()
		{
			if (m_readerMode)
			{
				if (m_realFilePos < 0)
				{
					return ObtainFilePos(true);
				}
				return 0;
			}
			// Pending writes must reach the file before reading switches on.
			int flushResult = FlushWriteCache();
			if (flushResult != 0)
			{
				return flushResult;
			}
			return InitReaderMode();
		}

		private int GetReadCacheSize()
		{
			return m_readCacheByteCount - m_readBufferPos;
		}

		private int GetAvailableWriteSpace()
		{
			return m_bufferSize - m_WritePos;
		}

		/// <summary>
		/// Writes the m_WritePos pending bytes. m_realFilePos grows by the bytes actually written
		/// even on failure. On failure m_WritePos stays set and the write error is returned.
		/// </summary>
		private unsafe int FlushWriteCache()
		{
			int result;
			int writePos = m_WritePos;
			if (writePos == 0)
			{
				return 0;
			}
			int lengthWritten = 0;
			result = InternalWrite(m_fileHandle, m_rawBuffer, writePos, ref lengthWritten);
			m_realFilePos += lengthWritten;
			if (result != 0)
			{
				return result;
			}
			m_WritePos = 0;
			return 0;
		}

		private int InitWriteMode()
		{
			m_WritePos = 0;
			m_readerMode = false;
			return ObtainFilePos(true);
		}

		private int InitReaderMode()
		{
			m_readBufferPos = 0;
			m_readCacheByteCount = 0;
			m_readerMode = true;
			return ObtainFilePos(true);
		}

		private void ClearReaderCache()
		{
			m_readBufferPos = 0;
			m_readCacheByteCount = 0;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				// Pending writes reach the file before the stream closes.
				if (null != m_stream)
				{
					FlushWriteCache();
					m_stream.Dispose();
				}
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
