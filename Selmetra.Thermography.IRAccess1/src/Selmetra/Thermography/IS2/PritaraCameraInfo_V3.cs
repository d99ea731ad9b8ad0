/*
 * Handles version-3 camera info, a fixed 328-byte block. ChangeEndianess accepts only
 * little-endian serialized data of exactly that size and swaps its multi-byte fields in place when
 * the platform is big-endian. IsLoadedDataValid then checks the embedded header, the device family
 * and the sensor sizes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;

namespace Selmetra.Thermography.IS2;

internal class PritaraCameraInfo_V3 : PritaraCameraInfoRoot
{
	public PritaraCameraInfo_V3(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	protected override unsafe bool ChangeEndianess(IO_STAGE ioStage)
	{
		DataSerializer dataSerializer = ((DataSegment)(object)m_dataHost).GetLoader().GetDataSerializer();
		if (!dataSerializer.IsLittleEndianSerializer())
		{
			// Data from a big-endian serializer is rejected outright.
			return false;
		}
		if (GetIS2DataSizeBytes() != 328)
		{
			return false;
		}
		if (dataSerializer.IsLittleEndianSerializer() != DataSerializer.IsLittleEndianPlatform())
		{
			byte* is2DataPtr = GetIS2DataPtr();
			// Swaps fixed runs: eleven 4-byte words from the start, three 8-byte words at 44,
			// eight 4-byte words at 68, four 4-byte words at 100 and then 2-byte values from 116.
			DataSerializer.ChangeEndianess(is2DataPtr, 11u, 4u);
			DataSerializer.ChangeEndianess(is2DataPtr + 44, 3u, 8u);
			DataSerializer.ChangeEndianess(is2DataPtr + 68, 8u, 4u);
			byte* lensBlock = is2DataPtr + 100;
			DataSerializer.ChangeEndianess(lensBlock, 4u, 4u);
			DataSerializer.ChangeEndianess(lensBlock + 16, 128u, 2u);
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	protected override bool IsLoadedDataValid()
	{
		if (GetIS2DataSizeBytes() != 328)
		{
			return false;
		}
		ushort iRSensorWidth = GetIRSensorWidth();
		ushort iRSensorHeight = GetIRSensorHeight();
		ushort vLSensorWidth = GetVLSensorWidth();
		ushort vLSensorHeight = GetVLSensorHeight();
		bool vlSizeKnown = false;
		// Both images must be square with a listed side: 105, 120 or 240 for the visible image and
		// 15, 16, 30 or 60 for IR. Example: IR 60 by 60 passes, but 60 by 30 fails.
		if ((vLSensorWidth == 105 && vLSensorHeight == 105) || (vLSensorWidth == 120 && vLSensorHeight == 120) || (vLSensorWidth == 240 && vLSensorHeight == 240))
		{
			vlSizeKnown = true;
		}
		bool irSizeKnown = false;
		if ((iRSensorWidth == 15 && iRSensorHeight == 15) || (iRSensorWidth == 16 && iRSensorHeight == 16) || (iRSensorWidth == 30 && iRSensorHeight == 30) || (iRSensorWidth == 60 && iRSensorHeight == 60))
		{
			irSizeKnown = true;
		}
		bool versionKnown = false;
		if (3 == GetIS2DataEmbeddedVersion())
		{
			versionKnown = true;
		}
		bool sizeKnown = false;
		if (GetIS2DataEmbeddedSize() == 328)
		{
			sizeKnown = true;
		}
		// The embedded version 3 and size 328 are required together with the family and both
		// sensor sizes.
		if (versionKnown && sizeKnown && GetTIDeviceFamily() == TI_FAMILY.PRITARA_TI_FAMILY && irSizeKnown && vlSizeKnown)
		{
			return true;
		}
		return false;
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			base.Dispose(true);
		}
		else
		{
			base.Dispose(false);
		}
	}
}
