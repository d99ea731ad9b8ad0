/*
 * Loads and holds the calibration segment of a Romulus-family file. LoadFromTopLevelData reads the
 * version and size words at the start of the buffer, creates a RomulusCalData_V2 or
 * RomulusCalData_V3 object in m_calData when none is held, and passes the buffer to that object's
 * own load. IsInitialized, GetDataInterface and FeedIdentityData report on whatever m_calData
 * holds, so they depend on a load having succeeded first.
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
	internal partial class RomulusCalDataSegment : DataSegment
	{
		public RomulusCalDataSegment(DemandLoad_Interface loader) : base(loader)
		{
			m_calData = new ScopedHandle(null);
		}

		public override IIRRelatedData GetDataInterface()
		{
			return (IIRRelatedData)((this.m_calData.@get() == null) ? null : this.m_calData.@get());
		}

		public override SegmentType GetSegmentType()
		{
			return SegmentType.ST_CAL_DATA;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool IsInitialized()
		{
			return null != this.m_calData.@get();
		}

		/// <summary>
		/// Unlike the visible-light segment, this checks both the version and the size word.
		/// Version 2 needs 544 bytes and version 3 needs 568; any other pair is rejected with err
		/// 13.
		/// </summary>
		public unsafe override int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
		{
			bool createdHere = false;
			int result = -1;
			void* memoryPtrDirect = data.op_MemberSelection().GetMemoryPtrDirect();
			int numBytes = (int)data.op_MemberSelection().GetNumAllocatedBytes();
			TI_FAMILY detectedTIDeviceFamily = this.m_loader.GetDetectedTIDeviceFamily();
			DataSerializer dataSerializer = this.m_loader.GetDataSerializer();
			// err starts at 13 and only the inner load can clear it, so a wrong family, a short
			// buffer or a rejected version pair all reach the failure path with 13.
			err = 13;
			// More than 8 bytes are needed for the two leading 32-bit words read below.
			if (detectedTIDeviceFamily == TI_FAMILY.ROMULUS_TI_FAMILY && 0 < numBytes && numBytes > 8)
			{
				uint version = dataSerializer.U32FromBuffer((byte*)memoryPtrDirect, 0);
				uint dataSize = dataSerializer.U32FromBuffer((byte*)memoryPtrDirect, 4);
				bool isVersion2 = version == 2U && dataSize == 544U;
				bool isVersion3 = version == 3U && dataSize == 568U;
				if (isVersion2 || isVersion3)
				{
					// An object already held from an earlier load is reused as is, whatever
					// version the new buffer carries.
					if (null == this.m_calData.@get())
					{
						// Marked before construction so that a failed allocation or failed load
						// still clears the slot below.
						createdHere = true;
						try
						{
							if (isVersion2)
							{
								this.m_calData.reset(new RomulusCalData_V2(this, TI_FAMILY.ROMULUS_TI_FAMILY, data));
							}
							else
							{
								this.m_calData.reset(new RomulusCalData_V3(this, TI_FAMILY.ROMULUS_TI_FAMILY, data));
							}
						}
						catch (OutOfMemoryException)
						{
							this.m_calData.reset(null);
						}
						// If the handle is still empty here, err 8 reports that no calibration
						// object could be made, and no load is attempted.
						if (null == this.m_calData.@get())
						{
							err = 8;
						}
					}
					if (null != this.m_calData.@get())
					{
						result = this.m_calData.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
					}
				}
				// Success is read from err rather than result, so a load that returns a count but
				// sets err still takes the cleanup path.
				if (err == 0)
				{
					GC.KeepAlive(this);
					return result;
				}
			}
			// On failure the cached segment bytes are cleared, and the object is dropped only if
			// this call created it.
			this.ClearCachedData();
			if (createdHere)
			{
				this.m_calData.reset(null);
			}
			GC.KeepAlive(this);
			return -1;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool SupportsDirectToFileSerialization()
		{
			return true;
		}

		/// <summary>
		/// Calibration data takes part in file identity with priority 3.
		/// </summary>
		public override int GetIdentityPriority()
		{
			return 3;
		}

		/// <summary>
		/// Hashes the cached segment bytes starting at the cached offset. Returns 5023 when no
		/// calibration data is loaded.
		/// </summary>
		public unsafe override int FeedIdentityData(UUIDGenerator uuidGenerator)
		{
			if (!this.IsInitialized())
			{
				return 5023;
			}
			uint numAllocatedBytes;
			byte* memoryPtrDirect = (byte*)((long)this.m_cachedData.op_MemberSelection().GetMemoryPtrDirect() + (long)((ulong)this.m_cachedDataOffset));
			// The hashed length excludes the bytes before the cached offset; for example, 600
			// allocated bytes with offset 32 give 568.
			numAllocatedBytes = (uint)(this.m_cachedData.op_MemberSelection().GetNumAllocatedBytes() - this.m_cachedDataOffset);
			return uuidGenerator.StartContinueGeneration(memoryPtrDirect, numAllocatedBytes);
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					// The base segment is disposed first; the finally still releases the
					// calibration object if that throws.
					base.Dispose(true);
				}
				finally
				{
					this.m_calData.Dispose();
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		private readonly ScopedHandle m_calData;
	}
}
