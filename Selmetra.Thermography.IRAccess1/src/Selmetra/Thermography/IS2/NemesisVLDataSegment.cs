/*
 * Owns the NemesisVLData_V1 object for one data segment, following the same load flow as the
 * calibration segment. It checks the device family and a header of version 1 and size 56, creates
 * the object on first load, and delegates the load to it. On failure it clears cached data and
 * drops an object newly created in this call.
 */
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IS2
{
	internal class NemesisVLDataSegment : DataSegment
	{
		public NemesisVLDataSegment(DemandLoad_Interface loader) : base(loader)
		{
			m_vlData = new NemesisVLDataHandle(null);
		}

		private readonly NemesisVLDataHandle m_vlData;

		public override IIRRelatedData GetDataInterface()
		{
			NemesisVLDataRoot nemesisVLDataRoot;
			if (m_vlData.GetHandle() == null)
			{
				nemesisVLDataRoot = null;
			}
			else
			{
				nemesisVLDataRoot = m_vlData.GetHandle();
			}
			return nemesisVLDataRoot;
		}

		public override SegmentType GetSegmentType()
		{
			return SegmentType.ST_VL_DATA;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsInitialized()
		{
			// Unlike the calibration segment, this also asks the wrapped object whether its own
			// data is loaded, so an object that exists but holds no data reads as not initialized.
			bool result;
			if (m_vlData.GetHandle() == null)
			{
				result = false;
			}
			else
			{
				result = m_vlData.op_MemberSelection().IsInitialized();
			}
			return result;
		}

		public override unsafe int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
		{
			bool createdHere = false;
			int result = -1;
			void* memoryPtrDirect = data.op_MemberSelection().GetMemoryPtrDirect();
			int numBytes = (int)data.op_MemberSelection().GetNumAllocatedBytes();
			TI_FAMILY detectedTIDeviceFamily = m_loader.GetDetectedTIDeviceFamily();
			DataSerializer dataSerializer = m_loader.GetDataSerializer();
			err = 13;
			// The block needs at least 9 bytes for the two header words. err keeps 13 when the
			// family, block size, version or embedded size does not match.
			if (detectedTIDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY && numBytes > 0 && numBytes > 8)
			{
				uint embeddedVersion = dataSerializer.U32FromBuffer((byte*)memoryPtrDirect, 0);
				uint embeddedSize = dataSerializer.U32FromBuffer((byte*)memoryPtrDirect, 4);
				if (embeddedVersion == 1u && embeddedSize == 56u)
				{
					if (m_vlData.GetHandle() == null)
					{
						try
						{
							m_vlData.reset(new NemesisVLData_V1(this, TI_FAMILY.NEMESIS_TI_FAMILY, data));
						}
						catch (OutOfMemoryException)
						{
							m_vlData.reset(null);
						}
						if (m_vlData.GetHandle() == null)
						{
							err = 8;
						}
						else
						{
							// This flag is set only once construction succeeds. An object kept
							// from an earlier load is never released by a failed reload.
							createdHere = true;
						}
					}
					if (m_vlData.GetHandle() != null)
					{
						result = m_vlData.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
					}
				}
				if (err == 0)
				{
					return result;
				}
			}
			ClearCachedData();
			if (createdHere)
			{
				m_vlData.reset(null);
			}
			return -1;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool SupportsDirectToFileSerialization()
		{
			return true;
		}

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
					// This sits in finally so the wrapped object is disposed even if base disposal
					// throws; the finalizer path does not touch it.
					m_vlData.Dispose();
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
