/*
 * Loads the camera-info packet of Pritara-family devices and exposes it as IIRRelatedData. On the
 * first non-reload load it reads an 8-byte header holding a version and a declared size. Only for
 * version 3 with size 328 does it create a PritaraCameraInfo_V3 in the held handle and let that
 * object parse the same block. GetDataInterface and IsInitialized go through the handle, so they
 * report null or false until a load has succeeded.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;

namespace Selmetra.Thermography.IS2;

internal class PritaraCameraInfoDataSegment : DataSegment
{
	public PritaraCameraInfoDataSegment(DemandLoad_Interface loader) : base(loader)
	{
		m_cameraInfo = new CameraInfoHandle3(null);
	}

	private readonly CameraInfoHandle3 m_cameraInfo;

	public override IIRRelatedData GetDataInterface()
	{
		PritaraCameraInfoRoot result;
		if (m_cameraInfo.Get() != null)
		{
			PritaraCameraInfoRoot pritaraCameraInfoRoot = m_cameraInfo.Get();
			result = pritaraCameraInfoRoot;
		}
		else
		{
			result = null;
		}
		return result;
	}

	public override SegmentType GetSegmentType()
	{
		return SegmentType.ST_GLADIATOR_CAMERA_INFO_PACKET;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public override bool IsInitialized()
	{
		if (m_cameraInfo.Get() != null)
		{
			return m_cameraInfo.op_MemberSelection().IsInitialized();
		}
		return false;
	}

	public override unsafe int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
	{
		int result = -1;
		void* memoryPtrDirect = data.op_MemberSelection().GetMemoryPtrDirect();
		int numAllocatedBytes = (int)data.op_MemberSelection().GetNumAllocatedBytes();
		TI_FAMILY tIDeviceFamily = m_loader.GetDetectedTIDeviceFamily();
		DataSerializer dataSerializer = m_loader.GetDataSerializer();
		// Error 13 stays set when the family, length or header does not match, which sends the
		// load to the failure path below.
		err = 13;
		if (!reload && m_cameraInfo.Get() == null)
		{
			if (tIDeviceFamily == TI_FAMILY.PRITARA_TI_FAMILY && numAllocatedBytes > 0 && numAllocatedBytes > 8)
			{
				// The first two 32-bit words are the version and the declared size, read through
				// the loader's serializer.
				uint embeddedVersion = dataSerializer.U32FromBuffer((byte*)memoryPtrDirect, 0);
				uint embeddedSize = dataSerializer.U32FromBuffer((byte*)memoryPtrDirect, 4);
				if (embeddedVersion == 3 && embeddedSize == 328)
				{
					try
					{
						m_cameraInfo.reset(new PritaraCameraInfo_V3(this, TI_FAMILY.PRITARA_TI_FAMILY, data));
					}
					catch (OutOfMemoryException)
					{
						// An allocation failure leaves the handle empty, which is reported as
						// error 8.
						m_cameraInfo.reset(null);
					}
					if (m_cameraInfo.Get() == null)
					{
						err = 8;
					}
					else
					{
						result = m_cameraInfo.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
					}
				}
			}
		}
		else
		{
			// A reload, or a load while info is already held, is refused with error 50.
			err = 50;
		}
		// Any nonzero error drops the held info, so the segment is left empty and reports -1.
		if (err != 0)
		{
			m_cameraInfo.reset(null);
			GC.KeepAlive(this);
			return -1;
		}
		GC.KeepAlive(this);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public override bool SupportsDirectToFileSerialization()
	{
		return true;
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		// The base disposes first, and the camera info handle is disposed in finally even if the
		// base throws.
		if (disposing)
		{
			try
			{
				base.Dispose(true);
			}
			finally
			{
				((IDisposable)m_cameraInfo).Dispose();
			}
		}
		else
		{
			base.Dispose(false);
		}
	}
}
