/*
 * Holds visible-light data behind a RootDataHandle. LoadFromTopLevelData checks the device family,
 * block size and leading version word, creates a RomulusVLData_V2 when the handle is empty and
 * hands the block to it; GetDataInterface and IsInitialized read through the same handle.
 * CreateVLDataHeaderPtr_V3 replaces any held data with a fresh object built on an empty block.
 * Dispose empties the handle, disposes the base, then the handle itself.
 */
using Selmetra.Thermography.AudioLib;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Selmetra.Thermography.IS2
{
	internal partial class RomulusVLDataSegment : DataSegment
	{
		public RomulusVLDataSegment(DemandLoad_Interface loader) : base(loader)
		{
			m_vlData = new RootDataHandle(null);
		}

		private void ReleaseVLData()
		{
			this.m_vlData.reset((RomulusVLDataRoot)null);
		}

		public override IIRRelatedData GetDataInterface()
		{
			return (IIRRelatedData)((this.m_vlData.PeekRoot() == null) ? null : this.m_vlData.PeekRoot());
		}

		public override SegmentType GetSegmentType()
		{
			return SegmentType.ST_VL_DATA;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsInitialized()
		{
			// The null check comes first so an empty handle reports false instead of being
			// dereferenced.
			return null != this.m_vlData.PeekRoot() && this.m_vlData.op_MemberSelection().IsInitialized();
		}

		public unsafe override int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
		{
			bool createdHere = false;
			int result = -1;
			void* memoryPtrDirect = data.op_MemberSelection().GetMemoryPtrDirect();
			int numBytes = (int)data.op_MemberSelection().GetNumAllocatedBytes();
			TI_FAMILY detectedTIDeviceFamily = this.m_loader.GetDetectedTIDeviceFamily();
			DataSerializer dataSerializer = this.m_loader.GetDataSerializer();
			// err stays 13 when the family, size or version is not accepted.
			err = 13;
			// Blocks of 8 bytes or fewer are rejected before the two 32-bit words at offsets 0 and
			// 4 are read.
			if (detectedTIDeviceFamily == TI_FAMILY.ROMULUS_TI_FAMILY && 0 < numBytes && numBytes > 8)
			{
				uint version = dataSerializer.U32FromBuffer((byte*)memoryPtrDirect, 0);
				dataSerializer.U32FromBuffer((byte*)memoryPtrDirect, 4);
				// Versions 2, 3 and 5 all use the RomulusVLData_V2 layout.
				if (version == 2U || version == 3U || version == 5U)
				{
					// An existing object is reused for a reload, so createdHere stays false and a
					// failed reload does not discard it.
					if (null == this.m_vlData.PeekRoot())
					{
						try
						{
							this.m_vlData.reset(new RomulusVLData_V2(this, TI_FAMILY.ROMULUS_TI_FAMILY, data));
						}
						catch (OutOfMemoryException)
						{
							// An allocation failure leaves the handle empty, which is then
							// reported as err 8.
							this.m_vlData.reset((RomulusVLDataRoot)null);
						}
						if (null == this.m_vlData.PeekRoot())
						{
							err = 8;
						}
						else
						{
							createdHere = true;
						}
					}
					if (null != this.m_vlData.PeekRoot())
					{
						result = this.m_vlData.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
					}
				}
				if (err == 0)
				{
					GC.KeepAlive(this);
					return result;
				}
			}
			// On any failure cached data is cleared and an object created by this call is dropped
			// again.
			this.ClearCachedData();
			if (createdHere)
			{
				this.m_vlData.reset((RomulusVLDataRoot)null);
			}
			GC.KeepAlive(this);
			return -1;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool SupportsDirectToFileSerialization()
		{
			return true;
		}

		public unsafe virtual VL_DATA_HEADER_V3* CreateVLDataHeaderPtr_V3(uint bytesInVLFrame)
		{
			MemoryBlockHandle emptyBlock = null;
			VL_DATA_HEADER_V3* result;
			try
			{
				emptyBlock = new MemoryBlockHandle();
				// The block handle holds no memory, and it is disposed in finally once the header
				// pointer is obtained.
				emptyBlock.reset((MemoryBlock)null);
				try
				{
					this.m_vlData.reset(new RomulusVLData_V2(this, TI_FAMILY.ROMULUS_TI_FAMILY, emptyBlock));
				}
				catch (OutOfMemoryException)
				{
					this.m_vlData.reset((RomulusVLDataRoot)null);
				}
				result = this.m_vlData.op_MemberSelection().CreateVLDataHeaderPtr_V3(bytesInVLFrame);
			}
			finally
			{
				if (emptyBlock != null)
				{
					((IDisposable)emptyBlock).Dispose();
				}
			}
			return result;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Release order is data object, base segment, then the handle; the nested finally
			// blocks run the later steps even if an earlier one throws.
			if (disposing)
			{
				try
				{
					this.ReleaseVLData();
				}
				finally
				{
					try
					{
						base.Dispose(true);
					}
					finally
					{
						this.m_vlData.Dispose();
					}
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		private readonly RootDataHandle m_vlData;
	}
}
