/*
 * Holds a wireless FWCS data segment as a private copy of its bytes and answers per-device and
 * per-reading queries by pointer arithmetic over that copy. The layout is a 36-byte header whose
 * first 32-bit word must be 1, then deviceCount device infos of 192 bytes each, then
 * dataRecordCount readings of 32 bytes each. LoadFromTopLevelData copies and validates the block
 * once. Every accessor goes through GetHeaderPtr_V1 and returns 0, null or an empty string when no
 * version-1 block is held or an index is out of range. SelectReadings rebuilds the block, keeping
 * only readings up to a frame index.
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

internal partial class RomulusFWCS : DataSegment, IFWCSData
{
	public RomulusFWCS(DemandLoad_Interface loader) : base(loader)
	{
		m_dataBlock = new MemoryBlockHandle();
		deviceNumberToDevInfoIndex = new MemoryBlockHandle();
	}

	protected readonly MemoryBlockHandle m_dataBlock;

	protected readonly MemoryBlockHandle deviceNumberToDevInfoIndex;

	/// <summary>
	/// Null unless a block is held and its first 32-bit word is 1, so any other version looks like
	/// an empty segment.
	/// </summary>
	protected unsafe WIRELESS_FWCS_HEADER_V1* GetHeaderPtr_V1()
	{
		MemoryBlock block = m_dataBlock.GetBlock();
		void* header = (null == block) ? null : block.GetMemoryPtrDirect();
		return (null != header && 1 == *(uint*)header) ? (WIRELESS_FWCS_HEADER_V1*)header : null;
	}

	protected internal override int GetSegmentSize(int fileOffset)
	{
		// Reports the byte count of the held copy.
		return (int)m_dataBlock.op_MemberSelection().GetNumAllocatedBytes();
	}

	public override SegmentType GetSegmentType()
	{
		return SegmentType.ST_FWCS;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public override bool IsInitialized()
	{
		return true;
	}

	public override unsafe int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
	{
		// Blocks shorter than the 36-byte header fail with error 13.
		err = 13;
		if (data.op_MemberSelection().GetNumAllocatedBytes() < 36)
		{
			return -1;
		}
		// Once a copy is held, later loads skip copying and only report its size.
		if (m_dataBlock.GetBlock() == null)
		{
			void* memoryPtrDirect = data.op_MemberSelection().GetMemoryPtrDirect();
			// The segment keeps its own copy of the bytes rather than the caller's block.
			m_dataBlock.reset(MemoryBlock.NewCopyOfMemory(data.op_MemberSelection().GetMemoryPtrDirect(), data.op_MemberSelection().GetNumAllocatedBytes()));
			if (!ChangeEndianess(IO_STAGE.IO_STAGE_INITIAL_LOAD))
			{
				return -1;
			}
			if (!IsLoadedDataValid())
			{
				// An invalid copy is dropped, so the segment holds nothing and a later load can
				// try again.
				m_dataBlock.reset(null);
				return -1;
			}
		}
		err = 0;
		// Success returns the number of bytes held.
		return (int)m_dataBlock.op_MemberSelection().GetNumAllocatedBytes();
	}

	public override unsafe MemoryBlock GetSerializedSegmentData(int fileOffset, ref int err)
	{
		MemoryBlockHandle copyHandle = null;
		MemoryBlock result;
		try
		{
			// The caller gets an independent copy of the held bytes, taken out of the handle with
			// release before the handle is disposed.
			copyHandle = new MemoryBlockHandle(MemoryBlock.NewCopyOfMemory(m_dataBlock.op_MemberSelection().GetMemoryPtrDirect(), m_dataBlock.op_MemberSelection().GetNumAllocatedBytes()));
			err = 0;
			result = copyHandle.release();
		}
		finally
		{
			if (copyHandle != null)
			{
				((IDisposable)copyHandle).Dispose();
			}
		}
		return result;
	}

	public virtual unsafe int GetDeviceCount()
	{
		WIRELESS_FWCS_HEADER_V1* headerPtr_V = GetHeaderPtr_V1();
		if (0 != (nint)headerPtr_V)
		{
			return headerPtr_V->deviceCount;
		}
		return 0;
	}

	public virtual unsafe int GetRecordCount()
	{
		WIRELESS_FWCS_HEADER_V1* headerPtr_V = GetHeaderPtr_V1();
		return 0 != (nint)headerPtr_V ? headerPtr_V->dataRecordCount : 0;
	}

	/// <summary>
	/// Keeps the devices and the readings of frames up to finalFrameIndex: in a new object when
	/// the selection is transient, else in this segment (which then returns itself).
	/// </summary>
	public virtual unsafe IFWCSData SelectReadings(int finalFrameIndex, [MarshalAs(UnmanagedType.U1)] bool transientStorage)
	{
		WIRELESS_FWCS_HEADER_V1* header = GetHeaderPtr_V1();
		// Without a version-1 block there is nothing to select, and null is returned.
		if (0 == (nint)header)
			return null;
		int kept = 0;
		// The first pass counts the readings at or before finalFrameIndex, which sets the size of
		// the new block.
		for (uint i = 0; i < (uint)header->dataRecordCount; i++)
			if (GetDataRecord(i)->frameIndex <= finalFrameIndex)
				kept++;
		// Example: 2 devices and 3 kept readings give 36 + 384 + 96 = 516 bytes.
		uint size = (uint)(36 + header->deviceCount * 192 + kept * 32);
		MemoryBlockHandle selection = new MemoryBlockHandle(MemoryBlock.New(size));
		if (selection.GetBlock() == null)
			return null;
		byte* dst = (byte*)selection.GetBlock().GetMemoryPtrDirect();
		// The header and device infos are copied unchanged, and only the record count is then
		// patched to the kept number.
		Buffer.MemoryCopy(header, dst, size, 36 + header->deviceCount * 192);
		((WIRELESS_FWCS_HEADER_V1*)dst)->dataRecordCount = kept;
		byte* record = dst + 36 + header->deviceCount * 192;
		// The second pass copies the kept 32-byte readings in their original order, still reading
		// from the old block.
		for (uint i = 0; i < (uint)header->dataRecordCount; i++)
		{
			WIRELESS_FWCS_DEVICE_DATA_RECORD* src = GetDataRecord(i);
			if (src->frameIndex <= finalFrameIndex)
			{
				Buffer.MemoryCopy(src, record, 32, 32);
				record += 32;
			}
		}
		// A non-transient selection replaces this segment's block with the new one and returns
		// this segment.
		if (!transientStorage)
		{
			m_dataBlock.reset(selection.release());
			return this;
		}
		// A transient selection is loaded into a fresh segment, which copies and validates it; a
		// failed load returns null.
		RomulusFWCS result = new RomulusFWCS(m_loader);
		int err = 0;
		return result.LoadFromTopLevelData(selection, false, ref err) < 0 ? null : result;
	}

	public virtual unsafe int GetDeviceNumber(int deviceID)
	{
		WIRELESS_FWCS_HEADER_V1* headerPtr_V = GetHeaderPtr_V1();
		if (0 != (nint)headerPtr_V && deviceID >= 0 && deviceID < headerPtr_V->deviceCount)
		{
			// Device info i starts at 36 + i * 192, so device 2 starts at byte 420.
			WIRELESS_FWCS_DEVICE_INFO* deviceInfo = (WIRELESS_FWCS_DEVICE_INFO*)((byte*)headerPtr_V + deviceID * 192 + 36);
			if (0 != (nint)deviceInfo)
			{
				return deviceInfo->deviceNumber;
			}
		}
		return 0;
	}

	public virtual unsafe string GetDeviceInfo(int deviceID)
	{
		StringHandle textHandle = null;
		WIRELESS_FWCS_HEADER_V1* headerPtr_V = GetHeaderPtr_V1();
		if (0 != (nint)headerPtr_V && deviceID >= 0 && deviceID < headerPtr_V->deviceCount)
		{
			WIRELESS_FWCS_DEVICE_INFO* deviceInfos = (WIRELESS_FWCS_DEVICE_INFO*)((byte*)headerPtr_V + 36);
			WIRELESS_FWCS_DEVICE_INFO* deviceInfo = (WIRELESS_FWCS_DEVICE_INFO*)((byte*)deviceInfos + deviceID * 192);
			if (0 != (nint)deviceInfo)
			{
				int errorCode = default(int);
				int strLength = default(int);
				// The device description is an ANSI string read from the 92 bytes at offset 4 of
				// the 192-byte device info.
				textHandle = new StringHandle(Module1.ReadAnsiString((void*)((byte*)deviceInfo + 4), 92, ref errorCode, ref strLength));
				string result;
				try
				{
					// Keeps this segment reachable until the string taken from its block has been
					// released.
					GC.KeepAlive(this);
					result = textHandle.release();
				}
				finally
				{
					if (textHandle != null)
					{
						((IDisposable)textHandle).Dispose();
					}
				}
				return result;
			}
		}
		GC.KeepAlive(this);
		return string.Empty;
	}

	public virtual unsafe string GetDeviceUserString(int deviceID)
	{
		StringHandle textHandle = null;
		WIRELESS_FWCS_HEADER_V1* headerPtr_V = GetHeaderPtr_V1();
		if (0 != (nint)headerPtr_V && deviceID >= 0 && deviceID < headerPtr_V->deviceCount)
		{
			WIRELESS_FWCS_DEVICE_INFO* deviceInfos = (WIRELESS_FWCS_DEVICE_INFO*)((byte*)headerPtr_V + 36);
			WIRELESS_FWCS_DEVICE_INFO* deviceInfo = (WIRELESS_FWCS_DEVICE_INFO*)((byte*)deviceInfos + deviceID * 192);
			if (0 != (nint)deviceInfo)
			{
				int errorCode = default(int);
				int strLength = default(int);
				// The user string is read from the 92 bytes at offset 96 of the device info.
				textHandle = new StringHandle(Module1.ReadAnsiString((void*)((byte*)deviceInfo + 96), 92, ref errorCode, ref strLength));
				string result;
				try
				{
					GC.KeepAlive(this);
					result = textHandle.release();
				}
				finally
				{
					if (textHandle != null)
					{
						((IDisposable)textHandle).Dispose();
					}
				}
				return result;
			}
		}
		GC.KeepAlive(this);
		return string.Empty;
	}

	public virtual unsafe int GetDeviceDisplaySaveMode(int deviceID)
	{
		WIRELESS_FWCS_HEADER_V1* headerPtr_V = GetHeaderPtr_V1();
		if (0 != (nint)headerPtr_V && deviceID >= 0 && deviceID < headerPtr_V->deviceCount)
		{
			WIRELESS_FWCS_DEVICE_INFO* deviceInfo = (WIRELESS_FWCS_DEVICE_INFO*)((byte*)headerPtr_V + deviceID * 192 + 36);
			if (0 != (nint)deviceInfo)
			{
				return deviceInfo->requestedDisplaySaveModeAtStartup;
			}
		}
		return 0;
	}

	public virtual unsafe int GetRecordDeviceNumber(int recordID)
	{
		// A negative recordID becomes a huge unsigned index, fails the range check in
		// GetDataRecord and yields 0.
		WIRELESS_FWCS_DEVICE_DATA_RECORD* dataRecord = GetDataRecord((uint)recordID);
		if (0 != (nint)dataRecord)
		{
			return dataRecord->deviceNumber;
		}
		return 0;
	}

	public virtual unsafe uint GetRecordOffset_ms(int recordID)
	{
		WIRELESS_FWCS_DEVICE_DATA_RECORD* dataRecord = GetDataRecord((uint)recordID);
		if (0 != (nint)dataRecord)
		{
			return (uint)dataRecord->offset_ms;
		}
		return 0u;
	}

	public virtual unsafe int GetRecordFrameIndex(int recordID)
	{
		WIRELESS_FWCS_DEVICE_DATA_RECORD* dataRecord = GetDataRecord((uint)recordID);
		if (0 != (nint)dataRecord)
		{
			return dataRecord->frameIndex;
		}
		return 0;
	}

	/// <summary>
	/// Measurement text is read from the 20 bytes starting 12 bytes into the 32-byte record.
	/// </summary>
	public virtual unsafe string GetRecordMeasurement(int recordID)
	{
		StringHandle textHandle = null;
		WIRELESS_FWCS_DEVICE_DATA_RECORD* dataRecord = GetDataRecord((uint)recordID);
		if (0 != (nint)dataRecord)
		{
			int strLength = default(int);
			int errorCode = default(int);
			textHandle = new StringHandle(Module1.ReadAnsiString((void*)((byte*)dataRecord + 12), 20, ref errorCode, ref strLength));
			string result;
			try
			{
				GC.KeepAlive(this);
				result = textHandle.release();
			}
			finally
			{
				if (textHandle != null)
				{
					((IDisposable)textHandle).Dispose();
				}
			}
			return result;
		}
		GC.KeepAlive(this);
		return string.Empty;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	protected override bool ChangeEndianess(IO_STAGE ioStage)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	protected override unsafe bool IsLoadedDataValid()
	{
		bool result = false;
		WIRELESS_FWCS_HEADER_V1* headerPtr_V = GetHeaderPtr_V1();
		if (headerPtr_V != null && 1 == *(int*)headerPtr_V)
		{
			// The counts are widened to long so that deviceCount * 192 cannot overflow, and both
			// tables must fit in the bytes held after the header.
			long numAllocatedBytes = (long)m_dataBlock.op_MemberSelection().GetNumAllocatedBytes();
			long deviceCount = headerPtr_V->deviceCount;
			long dataRecordCount = headerPtr_V->dataRecordCount;
			// Example: 292 bytes allow at most (292 - 36) / 192 = 1 device and then (292 - 36 -
			// 192) / 32 = 2 readings.
			if (numAllocatedBytes >= 36 && deviceCount >= 0 && dataRecordCount >= 0 && deviceCount <= (numAllocatedBytes - 36) / 192 && dataRecordCount <= (numAllocatedBytes - 36 - deviceCount * 192) / 32)
			{
				result = true;
			}
		}
		IS2Globals.TraceWrite("RomulusFWCS::IsLoadedDataValid() completed\r\n", new object[0]);
		GC.KeepAlive(this);
		return result;
	}

	protected unsafe WIRELESS_FWCS_DEVICE_INFO* GetDeviceRecord(uint i)
	{
		WIRELESS_FWCS_HEADER_V1* headerPtr_V = GetHeaderPtr_V1();
		if (0 != (nint)headerPtr_V && i < headerPtr_V->deviceCount)
		{
			return (WIRELESS_FWCS_DEVICE_INFO*)((byte*)headerPtr_V + (int)(i * 192u) + 36);
		}
		return null;
	}

	protected unsafe WIRELESS_FWCS_DEVICE_DATA_RECORD* GetDataRecord(uint i)
	{
		WIRELESS_FWCS_HEADER_V1* headerPtr_V = GetHeaderPtr_V1();
		if (0 != (nint)headerPtr_V && i < headerPtr_V->dataRecordCount)
		{
			// Readings begin right after the device infos, and reading i lies 32 * i bytes further
			// on.
			WIRELESS_FWCS_DEVICE_DATA_RECORD* dataRecords = (WIRELESS_FWCS_DEVICE_DATA_RECORD*)((byte*)headerPtr_V + headerPtr_V->deviceCount * 192 + 36);
			if (0 != (nint)dataRecords)
			{
				return (WIRELESS_FWCS_DEVICE_DATA_RECORD*)((int)(i * 32u) + (nint)dataRecords);
			}
		}
		return null;
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		// The base disposes first, and the nested finally blocks still dispose both handles if an
		// earlier step throws.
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
					((IDisposable)deviceNumberToDevInfoIndex).Dispose();
				}
				finally
				{
					((IDisposable)m_dataBlock).Dispose();
				}
			}
		}
		else
		{
			base.Dispose(false);
		}
	}
}
