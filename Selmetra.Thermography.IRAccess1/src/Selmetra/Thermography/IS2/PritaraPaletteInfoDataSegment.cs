/*
 * Carries the palette-info segment of an IS2 image. On first load it checks the raw block's header
 * and, if the header matches, builds a PritaraPaletteData_V4 over that block. The built object is
 * held in an AutoPtr, so it is released when this segment is disposed or when a load fails. After
 * a successful load, GetDataInterface and IsInitialized expose the built object.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using ClrMarshal;

namespace Selmetra.Thermography.IS2
{
	using System;
	using System.Runtime.InteropServices;
	
	using Selmetra.Thermography.IRAccess;
	using Selmetra.Thermography.IRData;
	
	internal class PritaraPaletteInfoDataSegment : DataSegment
	{
		public PritaraPaletteInfoDataSegment(DemandLoad_Interface loader) : base(loader)
		{
			// The holder starts empty, so IsInitialized is false and GetDataInterface returns null
			// until a load succeeds.
			m_paletteInfo = new AutoPtr(null);
		}

		private readonly AutoPtr m_paletteInfo;

		public override IIRRelatedData GetDataInterface()
		{
			return (null == this.m_paletteInfo.GetHandle() ? null : this.m_paletteInfo.GetHandle());
		}

		public override SegmentType GetSegmentType()
		{
			return SegmentType.ST_PALETTE_INFO;
		}

		[return: MarshalAs(UnmanagedType.U1)]
        public override bool IsInitialized()
		{
			return (null != this.m_paletteInfo.GetHandle());
		}

        public override int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
        {
            int nBytesConsumed = -1;

			unsafe
			{
                void* inDataPtr = data.op_MemberSelection().GetMemoryPtrDirect();
                Int32 inDataLen = (Int32)data.op_MemberSelection().GetNumAllocatedBytes();

                Selmetra.Thermography.LibSupport1.DataSerializer deser = this.m_loader.GetDataSerializer();
				TI_FAMILY tiDeviceFamily = this.m_loader.GetDetectedTIDeviceFamily();

				// Invalid-params is the default outcome, so any header or family check that fails
				// leaves a nonzero err and the method returns -1.
				err = (Int32)AccessError.IRA_ERR_INVALID_PARAMS;
				// Only a first, non-reload load is accepted. A reload, or a second load after
				// success, reports a parameter conflict.
				if (false == reload && null == this.m_paletteInfo.GetHandle())
                {
                    if ((tiDeviceFamily == TI_FAMILY.PRITARA_TI_FAMILY) &&
                            (false != (inDataLen > 0)) && 8 < inDataLen)
                    {
                        // The header is two 32-bit values: version at offset 0 and data size at
                        // offset 4. Only version 4 with size 96 is accepted, which matches the
                        // size GetDataPtr_V4 requires.
                        UInt32 versionId = deser.U32FromBuffer((byte*)inDataPtr, 0);
                        UInt32 dataSize = deser.U32FromBuffer((byte*)(inDataPtr), 4);
                        if (4 == versionId && 96 == dataSize)
                        {
                            // The new object receives this segment as its data host. Its own
                            // LoadFromTopLevelData then sets err and returns the byte count.
                            try { this.m_paletteInfo.reset(new PritaraPaletteData_V4(this, TI_FAMILY.PRITARA_TI_FAMILY,  data)); }
                            catch (System.OutOfMemoryException) { this.m_paletteInfo.reset(null); }
                            if (null == this.m_paletteInfo.GetHandle()) { err = (int)(AccessError.IRA_ERR_OUT_OF_MEMORY); }
                            else { nBytesConsumed = this.m_paletteInfo.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err); }
                        }
                    }
                }
				else {
					err = (Int32)(AccessError.IRA_ERR_PARAM_CONFLICT);
				}
			}

            // Any error discards the partly built palette object, so IsInitialized stays false.
            if (0 != err)
			{
				this.m_paletteInfo.reset(null);
				GC.KeepAlive(this);
				return -1;
			}

			GC.KeepAlive(this);
			return nBytesConsumed;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool SupportsDirectToFileSerialization()
		{
			return true;
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try { }
				finally
				{
					// The nested finally disposes the palette holder even if base disposal throws.
					try { base.Dispose(true); }
					finally { ((IDisposable)this.m_paletteInfo).Dispose(); }
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
