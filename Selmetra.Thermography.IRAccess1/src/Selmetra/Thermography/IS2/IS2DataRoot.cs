/*
 * Abstract base for objects that expose a raw IS2 byte block, with bounds-checked field readers
 * and writers over it. Each object holds a host link and a proxy link, and which of them points to
 * itself decides whether it acts as host or proxy. The simple load and serialize paths bracket the
 * raw bytes with ChangeEndianess calls for each IO_STAGE. Host objects defer validity checks to
 * their proxy.
 */
using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;

namespace Selmetra.Thermography.IS2
{
	internal abstract partial class IS2DataRoot : IDisposable
	{
		public IS2DataRoot m_dataHost;

		public IS2DataRoot m_dataProxy;

		public abstract unsafe byte* GetIS2DataPtr();

		public abstract uint GetIS2DataSizeBytes();

		[return: MarshalAs(UnmanagedType.U1)]
		public abstract bool CreateIS2DataCopy();

		[return: MarshalAs(UnmanagedType.U1)]
		public abstract bool RestoreIS2DataFromItsCopy([MarshalAs(UnmanagedType.U1)] bool freeDataCopy);

		public abstract void ReleaseIS2Data();

		public abstract unsafe void* AllocateIS2DataBlock(uint blockSizeBytes);

		protected IS2DataRoot()
		{
			m_dataHost = null;
			m_dataProxy = null;
		}

		/// <summary>
		/// True only when this object is its own host and the proxy link is null or points
		/// elsewhere.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool OperatesAsDataHost()
		{
			int result;
			if (m_dataHost == this && m_dataProxy != this)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return (byte)result != 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool OperatesAsDataProxy()
		{
			int result;
			if (m_dataHost != this && m_dataProxy == this)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return (byte)result != 0;
		}

		public virtual int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
		{
			return LoadFromTopLevelSimpleIS2Data(data, reload, ref err);
		}

		public virtual int SerializeToFile(BufferedIO outStream, int outStreamOffset, ref int err)
		{
			return SerializeSimpleIS2Data(outStream, outStreamOffset, ref err);
		}

		/// <summary>
		/// An offset equal to the size passes, so the test works as an end bound: with 8 bytes
		/// held, offsets 0 to 8 pass and 9 fails.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected unsafe bool IsValidIS2DataOffset(int byteOffset)
		{
			int result;
			if (byteOffset >= 0 && GetIS2DataPtr() != null && (uint)byteOffset <= GetIS2DataSizeBytes())
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return (byte)result != 0;
		}

		/// <summary>
		/// Checks the field's end, fieldOffset + 4, against the size. With 8 bytes held, offset 4
		/// reads bytes 4 to 7, while offset 5 returns defaultValue.
		/// </summary>
		protected unsafe uint ReadUInt32Field(int fieldOffset, uint defaultValue)
		{
			if (fieldOffset >= 0 && IsValidIS2DataOffset(fieldOffset + 4))
			{
				return (uint)(*(int*)(GetIS2DataPtr() + fieldOffset));
			}
			return defaultValue;
		}

		// A UTF-16 string of at most strLength units at offset, ending at the first NUL; null when
		// there is no data.
		protected internal static unsafe string ExtractFixedLengthUnicodeString(byte* data, int offset, int strLength)
		{
			if (data == null || offset < 0 || strLength <= 0)
				return null;
			char* chars = (char*)(data + offset);
			int len = 0;
			while (len < strLength && chars[len] != '\0')
				len++;
			return new string(chars, 0, len);
		}

		protected internal unsafe string ExtractFixedLengthUnicodeString(int offset, int strLength)
		{
			return ExtractFixedLengthUnicodeString(GetIS2DataPtr(), offset, strLength);
		}

		/// <summary>
		/// Returns the held size on success. A failed byte-order change or validation returns -1
		/// with err 13, and no data returns -1 with err 5023. The base ChangeEndianess returns
		/// false, so success needs a subclass override.
		/// </summary>
		protected unsafe int LoadFromTopLevelSimpleIS2Data(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
		{
			int result = (int)GetIS2DataSizeBytes();
			if (GetIS2DataPtr() != null && result > 0)
			{
				err = 13;
				if (ChangeEndianess(IO_STAGE.IO_STAGE_INITIAL_LOAD) && IsLoadedDataValid())
				{
					err = 0;
				}
				else if (err != 0)
				{
					return -1;
				}
				return result;
			}
			err = 5023;
			return -1;
		}

		/// <summary>
		/// A failed first byte-order change returns -1 with err 5023. The after-write stage then
		/// runs whatever Write returned.
		/// </summary>
		protected unsafe int SerializeSimpleIS2Data(BufferedIO outStream, int outStreamOffset, ref int err)
		{
			int dataSize = (int)GetIS2DataSizeBytes();
			err = 5023;
			if (GetIS2DataPtr() != null && dataSize > 0)
			{
				if (!ChangeEndianess(IO_STAGE.IO_STAGE_BEFORE_SERIALIZE_OUT))
				{
					return -1;
				}
				err = outStream.Write(GetIS2DataPtr(), dataSize, outStreamOffset, true);
				ChangeEndianess(IO_STAGE.IO_STAGE_AFTER_SERIALIZE_OUT);
				int result;
				if (err == 0)
				{
					result = dataSize;
				}
				else
				{
					result = -1;
				}
				return result;
			}
			return -1;
		}

		/// <summary>
		/// The first 4 bytes hold the embedded version; the result is 0 when fewer than 4 bytes are
		/// held.
		/// </summary>
		protected internal virtual unsafe uint GetIS2DataEmbeddedVersion()
		{
			int result;
			if (!IsValidIS2DataOffset(4))
			{
				result = 0;
			}
			else
			{
				result = *(int*)GetIS2DataPtr();
			}
			return (uint)result;
		}

		/// <summary>
		/// Bytes 4 to 7 hold the embedded size; the result is 0 when fewer than 8 bytes are held.
		/// </summary>
		protected internal virtual unsafe uint GetIS2DataEmbeddedSize()
		{
			int result;
			if (!IsValidIS2DataOffset(8))
			{
				result = 0;
			}
			else
			{
				result = *(int*)(GetIS2DataPtr() + 4);
			}
			return (uint)result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected virtual bool ChangeEndianess(IO_STAGE ioStage)
		{
			return false;
		}

		/// <summary>
		/// A host asks its linked proxy. Any other object, or a host without a proxy, reports
		/// false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected virtual bool IsLoadedDataValid()
		{
			if (OperatesAsDataHost())
			{
				IS2DataRoot proxy = m_dataProxy;
				if (proxy != null)
				{
					return proxy.IsLoadedDataValid();
				}
			}
			return false;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				m_dataProxy = null;
				m_dataHost = null;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected unsafe long ReadInt64Field(int fieldOffset, long defaultValue)
		{
			if (fieldOffset >= 0 && IsValidIS2DataOffset(fieldOffset + 8))
			{
				return *(long*)(GetIS2DataPtr() + fieldOffset);
			}
			return defaultValue;
		}

		/// <summary>
		/// An out-of-range offset writes nothing and reports no error.
		/// </summary>
		protected unsafe void WriteUInt32Field(int fieldOffset, uint fieldValue)
		{
			if (fieldOffset >= 0 && IsValidIS2DataOffset(fieldOffset + 4))
			{
				*(int*)(GetIS2DataPtr() + fieldOffset) = (int)fieldValue;
			}
		}
	}
}
