/*
 * Acts as the data segment for Visible Light data and owns at most one PritaraVLDataRoot through
 * an OwnedPointer. LoadFromTopLevelData creates that object when a version 4 chunk arrives and
 * none exists yet; GetDataInterface and IsInitialized then expose it. Disposal resets the pointer,
 * which disposes the held object, before the base segment is disposed.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

using Selmetra.Thermography.LibSupport1;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRAccess;
using ClrMarshal;

namespace Selmetra.Thermography.IS2
{
	//
	// VL Layer root Object
	//
	unsafe internal class PritaraVLDataSegment : DataSegment
	{
		public PritaraVLDataSegment(DemandLoad_Interface loader) : base(loader)
		{
		}

		private readonly OwnedPointer m_vlData = new OwnedPointer(null);

		//
		// Destructor/Dispose
		//

		private void ReleaseVLData()
		{
			m_vlData.reset(null);
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if(disposing)
			{
				try
				{
					ReleaseVLData();
				}
				finally
				{
					try
					{
						// DataSegment
						base.Dispose(true);
					}
					finally
					{
						((IDisposable)m_vlData).Dispose();
					}
				}
			}
			else
				base.Dispose(false);
		}

		//
		// core functions
		//

		public override IIRRelatedData GetDataInterface()
		{
			return m_vlData.GetTarget();
		}

		public override SegmentType GetSegmentType()
		{
			return SegmentType.ST_VL_DATA;
		}

		[return:MarshalAs(UnmanagedType.U1)]
		public override bool IsInitialized()
		{
			if(m_vlData.GetTarget() == null)
				return false;

			return m_vlData.op_MemberSelection().IsInitialized();
		}

		/// <summary>
		/// Accepts only chunks from the Pritara device family that are larger than 8 bytes and
		/// whose first 32-bit value, read with the loader's serializer, is 4. Anything else leaves
		/// err at 13 and returns -1. An object created by an earlier call is reused, so a reload
		/// goes to the same instance.
		/// </summary>
		public override int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
		{
			bool calledCreate = false;
			int result = -1;

			// identify the chunk and its format version
			void *srcPtr = data.op_MemberSelection().GetMemoryPtrDirect();
			int dataSizeBytes = (int)data.op_MemberSelection().GetNumAllocatedBytes();

			TI_FAMILY deviceFamily;
			deviceFamily = this.m_loader.GetDetectedTIDeviceFamily();

			DataSerializer pLocalDataSerializer = m_loader.GetDataSerializer();
			err = 13;
			if(deviceFamily == TI_FAMILY.PRITARA_TI_FAMILY && true == (dataSizeBytes > 0) && dataSizeBytes > 8)
			{
				uint versionNumber = pLocalDataSerializer.U32FromBuffer((byte *)srcPtr, 0);
				pLocalDataSerializer.U32FromBuffer((byte *)srcPtr, 4);
				switch(versionNumber)
				{
				case 4:
					{
						if(m_vlData.GetTarget() == null)
						{
							try
							{
								m_vlData.reset( new PritaraVLData_V4(this, TI_FAMILY.PRITARA_TI_FAMILY, data) );
							}
							catch(OutOfMemoryException)
							{
								m_vlData.reset();
							}

							// A null target here means construction failed, so err becomes 8 and
							// the switch is left without loading.
							if(m_vlData.GetTarget() == null)
							{
								err = 8;
								break;
							}
							calledCreate = true;
						}

						result = m_vlData.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
					}
					break;
				}

				if( err == 0 )
				{
					GC.KeepAlive(this);
					return result;
				}
			}

			// On any failure the cached data is cleared and an object created by this call is
			// dropped, while one from an earlier call is kept.
			ClearCachedData();

			if(calledCreate == true)
				m_vlData.reset();

			GC.KeepAlive(this);
			return -1;
		}

		[return:MarshalAs(UnmanagedType.U1)]
		public override bool SupportsDirectToFileSerialization()
		{
			return true;
		}
	}
}
