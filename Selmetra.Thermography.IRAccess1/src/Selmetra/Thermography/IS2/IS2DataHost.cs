/*
 * Holds a segment's IS2 data in m_cachedData and reports its size from that block.
 * AllocateIS2DataBlock always releases the old block before allocating a replacement, and
 * ReleaseIS2Data empties it. IS2DataProxy fills these fields from its constructor.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;

namespace Selmetra.Thermography.IS2
{
	internal partial class IS2DataHost : IS2DataRoot, IIRRelatedData
	{
		public TI_FAMILY m_tiDeviceFamily;

		public uint m_segmentVersion;

		/// <summary>
		/// This is -1 after a release and 0 when a proxy installs data; it is reset together with
		/// m_cachedDataCookie.
		/// </summary>
		public int m_cachedDataOffset;

		public long m_cachedDataCookie;

		public readonly MemoryBlockHandle m_cachedData;

		public readonly MemoryBlockHandle m_dataCopy;

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsInitialized()
		{
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool RequiresOnDemandLoad()
		{
			return false;
		}

		/// <summary>
		/// Allocated bytes of the cached block, or 0 when no block is held.
		/// </summary>
		public override uint GetIS2DataSizeBytes()
		{
			uint result;
			if (m_cachedData.GetBlock() != null)
			{
				result = m_cachedData.op_MemberSelection().GetNumAllocatedBytes();
			}
			else
			{
				result = 0u;
			}
			return result;
		}

		public override void ReleaseIS2Data()
		{
			m_cachedData.reset((MemoryBlock)null);
			m_cachedDataOffset = -1;
			m_cachedDataCookie = 0L;
		}

		public unsafe override void* AllocateIS2DataBlock(uint blockSizeBytes)
		{
			ReleaseIS2Data();
			m_cachedData.reset(MemoryBlock.New(blockSizeBytes));
			return m_cachedData.op_MemberSelection().GetMemoryPtrDirect();
		}

		/// <summary>
		/// Nested finally blocks free m_dataCopy and then m_cachedData even if the base disposal
		/// throws.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					base.Dispose(true);
				}
				finally
				{
					try
					{
						((IDisposable)m_dataCopy).Dispose();
					}
					finally
					{
						((IDisposable)m_cachedData).Dispose();
					}
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		public void ReservedHostSlot()
		{
		}
	}
}
