/*
 * Owns the version-1 Nemesis calibration object for one data segment and builds it on first load.
 * LoadFromTopLevelData checks the device family and the block header, creates NemesisCalData_V1
 * inside the handle if none exists, and lets that object do the real load and set err. On any
 * failure it clears cached data and drops an object it created in this call. Dispose releases the
 * handle after the base segment.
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
	internal class NemesisCalDataSegment : DataSegment
	{
		public NemesisCalDataSegment(DemandLoad_Interface loader) : base(loader)
		{
			m_calData = new NemesisCalDataHandle(null);
		}

		private readonly NemesisCalDataHandle m_calData;

		public override IIRRelatedData GetDataInterface()
		{
			NemesisCalDataRoot nemesisCalDataRoot;
			if (m_calData.GetHandle() == null)
			{
				nemesisCalDataRoot = null;
			}
			else
			{
				nemesisCalDataRoot = m_calData.GetHandle();
			}
			return nemesisCalDataRoot;
		}

		public override SegmentType GetSegmentType()
		{
			return SegmentType.ST_CAL_DATA;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsInitialized()
		{
			return m_calData.GetHandle() != null;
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
			// The block needs at least 9 bytes, enough for the two header words read next. err
			// stays 13 for a wrong family, a short block, or an unknown version or size.
			if (detectedTIDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY && numBytes > 0 && numBytes > 8)
			{
				uint embeddedVersion = dataSerializer.U32FromBuffer((byte*)memoryPtrDirect, 0);
				uint embeddedSize = dataSerializer.U32FromBuffer((byte*)memoryPtrDirect, 4);
				// Header words are read through the loader's serializer, so they are decoded in
				// the data's byte order rather than the platform's.
				if (embeddedVersion == 1u && embeddedSize == 5364u)
				{
					if (m_calData.GetHandle() == null)
					{
						// This flag is set before construction, so it stays true even if
						// construction fails; reset(null) on an empty handle then does nothing.
						createdHere = true;
						try
						{
							m_calData.reset(new NemesisCalData_V1(this, TI_FAMILY.NEMESIS_TI_FAMILY, data));
						}
						catch (OutOfMemoryException)
						{
							m_calData.reset(null);
						}
						if (m_calData.GetHandle() == null)
						{
							err = 8;
						}
					}
					if (m_calData.GetHandle() != null)
					{
						result = m_calData.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
					}
				}
				if (err == 0)
				{
					return result;
				}
			}
			// After a failed reload a pre-existing object is kept. Only an object created in this
			// call is released, so the next load starts from an empty handle.
			ClearCachedData();
			if (createdHere)
			{
				m_calData.reset(null);
			}
			return -1;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool SupportsDirectToFileSerialization()
		{
			return true;
		}

		public override int GetIdentityPriority()
		{
			return 3;
		}

		/// <summary>
		/// Hashes the cached block from the cached offset to its end; returns 5023 when nothing is
		/// loaded.
		/// </summary>
		public override unsafe int FeedIdentityData(UUIDGenerator uuidGenerator)
		{
			if (!IsInitialized())
			{
				return 5023;
			}
			byte* segmentData = (byte*)m_cachedData.op_MemberSelection().GetMemoryPtrDirect() + m_cachedDataOffset;
			uint numAllocatedBytes = m_cachedData.op_MemberSelection().GetNumAllocatedBytes() - (uint)m_cachedDataOffset;
			return uuidGenerator.StartContinueGeneration(segmentData, numAllocatedBytes);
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
					// throws; the finalizer path leaves it alone.
					m_calData.Dispose();
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
