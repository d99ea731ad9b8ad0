/*
 * Base for IS2 segments that a DemandLoad_Interface loader supplies and that are written to a
 * BufferedIO stream. Many hooks here are defaults that report code 50, false, zero or null. A
 * subclass overrides IsInitialized, GetSegmentSize and GetSerializedSegmentData to make a segment
 * writable. SerializeToFile picks one of two paths: an in-memory block from
 * GetSerializedSegmentData, or, for direct-to-file segments acting as data host, the linked
 * proxy's own SerializeToFile. The cached data and version fields come from the IS2DataHost base.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;

namespace Selmetra.Thermography.IS2
{
	internal abstract class DataSegment : IS2DataHost
	{
		protected internal DemandLoad_Interface m_loader;

		protected DataSegment(DemandLoad_Interface loader)
		{
			m_loader = loader;
		}

		private DataSegment()
		{
		}

		protected virtual DataSerializer GetImageTypeSpecificSerializer()
		{
			return m_loader.GetDataSerializer();
		}

		protected virtual int DoOnDemandLoading()
		{
			return 50;
		}

		protected internal virtual int GetSegmentSize(int fileOffset)
		{
			return 0;
		}

		/// <summary>
		/// Offset -1 and cookie 0, with a null block, are the same empty-cache values that
		/// ReleaseIS2Data sets.
		/// </summary>
		protected void ClearCachedData()
		{
			m_cachedData.reset((MemoryBlock)null);
			m_cachedDataOffset = -1;
			m_cachedDataCookie = 0L;
		}

		public DemandLoad_Interface GetLoader()
		{
			return m_loader;
		}

		public unsafe virtual int LoadFromNestedData(void* dataBuffer, int bufferSizeBytes, ref int err)
		{
			err = 50;
			return -1;
		}

		public virtual MemoryBlock GetSerializedSegmentData(int fileOffset, ref int err)
		{
			err = 50;
			return null;
		}

		/// <summary>
		/// Returns the bytes written, or -1 with err set: 87 for a null stream or a negative
		/// offset, 5023 when uninitialized, otherwise the Write code or the subclass's error.
		/// </summary>
		public unsafe override int SerializeToFile(BufferedIO outStream, int outStreamOffset, ref int err)
		{
			if (outStream != null && outStreamOffset >= 0)
			{
				if (!IsInitialized())
				{
					err = 5023;
					return -1;
				}
				if (!SupportsDirectToFileSerialization())
				{
					using (MemoryBlockHandle segmentData = new MemoryBlockHandle(GetSerializedSegmentData(outStreamOffset, ref err)))
					{
						if (segmentData.GetBlock() == null)
						{
							return -1;
						}
						// Write returns 0 on success, so the byte count returned below is the
						// block's allocated size.
						int result = outStream.Write((byte*)segmentData.op_MemberSelection().GetMemoryPtrDirect(), (int)segmentData.op_MemberSelection().GetNumAllocatedBytes(), outStreamOffset, true);
						err = result;
						if (result != 0)
						{
							return -1;
						}
						return (int)segmentData.op_MemberSelection().GetNumAllocatedBytes();
					}
				}
				if (OperatesAsDataHost())
				{
					IS2DataRoot proxy = m_dataProxy;
					if (proxy != null)
					{
						return proxy.SerializeToFile(outStream, outStreamOffset, ref err);
					}
					err = 5023;
					return -1;
				}
				err = 50;
				return -1;
			}
			err = 87;
			return -1;
		}

		public virtual IIRRelatedData GetDataInterface()
		{
			return this;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsInitialized()
		{
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool SupportsDirectToFileSerialization()
		{
			return false;
		}

		public virtual SegmentType GetSegmentType()
		{
			return SegmentType.ST_NONE;
		}

		public virtual ushort GetSegmentVer()
		{
			return (ushort)m_segmentVersion;
		}

		public virtual uint GetSegmentVer32()
		{
			return m_segmentVersion;
		}

		public virtual int GetIdentityPriority()
		{
			return -1;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsIdentity()
		{
			int result;
			if (GetIdentityPriority() < 0)
			{
				result = 0;
			}
			else
			{
				result = 1;
			}
			return (byte)result != 0;
		}

		public virtual int FeedIdentityData(UUIDGenerator uuidGenerator)
		{
			int result;
			if (IsIdentity())
			{
				result = 50;
			}
			else
			{
				result = 5023;
			}
			return result;
		}

		/// <summary>
		/// The low 16 bits are the major version and the high 16 bits the minor: 0x00030002 gives
		/// major 2 and minor 3.
		/// </summary>
		public static ushort ExtractMajorSegmentVersion(uint segmentVersion32)
		{
			return (ushort)segmentVersion32;
		}

		public static ushort ExtractMinorSegmentVersion(uint segmentVersion32)
		{
			return (ushort)(segmentVersion32 >> 16);
		}

		/// <summary>
		/// Gives a block of GetSegmentSize(fileOffset) bytes with err 0. It gives null with err
		/// -2000 when the segment is uninitialized or the size is not positive, and null with err 8
		/// when allocation fails.
		/// </summary>
		protected virtual MemoryBlock AllocateMemForSerialization(int fileOffset, ref int err)
		{
			err = 0;
			if (!IsInitialized())
			{
				err = -2000;
				return null;
			}
			MemoryBlock memoryBlock;
			int segmentSize = GetSegmentSize(fileOffset);
			if (segmentSize <= 0)
			{
				err = -2000;
				return null;
			}
			memoryBlock = MemoryBlock.New((uint)segmentSize);
			if (memoryBlock == null)
			{
				err = 8;
				return null;
			}
			err = 0;
			return memoryBlock;
		}

		/// <summary>
		/// The loader reference is dropped before the base frees the cached and copied blocks.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					m_loader = null;
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
