/*
 * Holds a temperature color alarm as one fixed 25-byte segment. LoadFromTopLevelData parses the
 * bytes into the protected fields, the ITempAlarmData read and write methods let callers change
 * those fields, and GetSerializedSegmentData writes them back in the same layout. Byte 0 must be
 * 1, bytes 1 to 8 are one-byte flags, and four floats follow at offsets 9, 13, 17 and 21, read and
 * written through the loader's data serializer. Loading and saving are not exact inverses: some
 * flags are forced on load, the stored enable flag is derived on save, and the two absolute limits
 * are written in ascending order. The isotherm mode and color live only in memory and are not part
 * of the byte layout.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ClrMarshal;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2;

internal class ImageColorAlarm : DataSegment, ITempAlarmData
{
	public ImageColorAlarm(DemandLoad_Interface loader) : base(loader)
	{
	}

	protected bool m_enabled;

	protected bool m_insideRange;

	/// <summary>
	/// Set to true by every successful load rather than taken from the byte, and written as byte 3
	/// on save.
	/// </summary>
	protected bool m_absoluteLimit;

	protected bool m_flashAlarm;

	protected bool m_enableHotLimitAbsolute;

	protected bool m_enableColdLimitAbsolute;

	protected float m_hotLimitAbsolute;

	protected float m_coldLimitAbsolute;

	protected bool m_enableHotLimitRelative;

	protected bool m_enableColdLimitRelative;

	protected float m_hotLimitRelative;

	protected float m_coldLimitRelative;

	/// <summary>
	/// The isotherm fields are reached only through their accessors; loading and saving leave them
	/// untouched.
	/// </summary>
	protected bool m_isothermMode;

	protected uint m_isothermModeColor;

	/// <summary>
	/// The size is fixed, fileOffset plays no part, and it matches GetMinSegmentSize.
	/// </summary>
	protected internal override int GetSegmentSize(int fileOffset)
	{
		return 25;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public override bool IsInitialized()
	{
		return true;
	}

	public override SegmentType GetSegmentType()
	{
		return SegmentType.ST_IMAGE_COLOR_ALARM;
	}

	/// <summary>
	/// Returns null, so a caller asking this segment for its data interface gets none, even though
	/// the segment implements ITempAlarmData.
	/// </summary>
	public override IIRRelatedData? GetDataInterface()
	{
		return null;
	}

	public unsafe override int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
	{
		void* pointer = data.op_MemberSelection().GetMemoryPtrDirect();
		int dataSize = (int)data.op_MemberSelection().GetNumAllocatedBytes();
		// Input shorter than 25 bytes fails with err 13 and -1. Longer input is accepted but only
		// its first 25 bytes are read, which is why 25 is returned rather than dataSize.
		if ((byte)(dataSize > 0 ? 1 : 0) != 0 && dataSize >= 25)
		{
			// Byte 0 must be 1; any other value fails before a field is touched.
			if (*(byte*)pointer != 1)
			{
				err = 13;
				GC.KeepAlive(this);
				return -1;
			}
			byte enabledByte = *((byte*)pointer + 1);
			bool enabled = enabledByte == 1;
			byte insideRangeByte = *((byte*)pointer + 2);
			bool insideRange = insideRangeByte == 1;
			byte absoluteLimitByte = *((byte*)pointer + 3);
			// Byte 3 must be 1 as well, so only buffers with that flag set load.
			if (absoluteLimitByte != 1)
			{
				err = 13;
				GC.KeepAlive(this);
				return -1;
			}
			byte flashAlarmByte = *((byte*)pointer + 4);
			bool flashAlarm = flashAlarmByte == 1;
			// Bytes 6 and 8, which the save path fills from the relative-limit enables, are
			// skipped here; both relative enables are forced to true below.
			byte coldLimitAbsoluteByte = *((byte*)pointer + 5);
			bool enableColdLimitAbsolute = coldLimitAbsoluteByte == 1;
			byte hotLimitAbsoluteByte = *((byte*)pointer + 7);
			bool enableHotLimitAbsolute = hotLimitAbsoluteByte == 1;
			// Offset 9 holds the cold absolute limit, 13 the cold relative limit, 17 the hot
			// absolute limit and 21 the hot relative limit, each four bytes in the loader
			// serializer's byte order.
			float coldLimitAbsolute = m_loader.GetDataSerializer().FloatFromBuffer((byte*)pointer, 9);
			float coldLimitRelative = m_loader.GetDataSerializer().FloatFromBuffer((byte*)pointer, 13);
			float hotLimitAbsolute = m_loader.GetDataSerializer().FloatFromBuffer((byte*)pointer, 17);
			float hotLimitRelative = m_loader.GetDataSerializer().FloatFromBuffer((byte*)pointer, 21);
			// Fields are assigned only after every check has passed, so a rejected buffer leaves
			// the previous alarm state in place.
			m_segmentVersion = 1u;
			m_enabled = enabled;
			m_insideRange = insideRange;
			m_absoluteLimit = true;
			m_flashAlarm = flashAlarm;
			m_enableHotLimitAbsolute = enableHotLimitAbsolute;
			m_enableColdLimitAbsolute = enableColdLimitAbsolute;
			m_hotLimitAbsolute = hotLimitAbsolute;
			m_coldLimitAbsolute = coldLimitAbsolute;
			m_enableHotLimitRelative = true;
			m_enableColdLimitRelative = true;
			m_hotLimitRelative = hotLimitRelative;
			m_coldLimitRelative = coldLimitRelative;
			err = 0;
			GC.KeepAlive(this);
			return 25;
		}
		err = 13;
		GC.KeepAlive(this);
		return -1;
	}

	public unsafe override MemoryBlock? GetSerializedSegmentData(int fileOffset, ref int err)
	{
		MemoryBlockHandle allocatedMemory = new MemoryBlockHandle(AllocateMemForSerialization(fileOffset, ref err));
		try
		{
			// err comes from AllocateMemForSerialization; when it is nonzero, null is returned and
			// nothing is written.
			if (err == 0)
			{
				// The stored enable flag is on only when the alarm is enabled and at least one
				// absolute limit is enabled.
				bool storedEnabled = m_enabled && (m_enableColdLimitAbsolute || m_enableHotLimitAbsolute);
				byte* segmentData = (byte*)allocatedMemory.op_MemberSelection().GetMemoryPtrDirect();
				*segmentData = 1;
				segmentData[1] = (byte)(storedEnabled ? 1 : 0);
				segmentData[2] = (byte)(m_insideRange ? 1 : 0);
				segmentData[3] = (byte)(m_absoluteLimit ? 1 : 0);
				segmentData[4] = (byte)(m_flashAlarm ? 1 : 0);
				// When the alarm is enabled but neither absolute limit is, byte 1 is written as 0
				// while bytes 5 and 7 are both written as 1. In every other case bytes 5 and 7
				// mirror the two absolute enable fields.
				if (!(m_enabled && !storedEnabled))
				{
					segmentData[5] = (byte)(m_enableColdLimitAbsolute ? 1 : 0);
				}
				else
				{
					segmentData[5] = 1;
				}
				segmentData[6] = (byte)(m_enableColdLimitRelative ? 1 : 0);
				if (!(m_enabled && !storedEnabled))
				{
					segmentData[7] = (byte)(m_enableHotLimitAbsolute ? 1 : 0);
				}
				else
				{
					segmentData[7] = 1;
				}
				segmentData[8] = (byte)(m_enableHotLimitRelative ? 1 : 0);
				// The lower absolute limit goes to offset 9 and the higher to offset 17. For
				// example, cold 40 and hot 20 are saved as 20 and 40, and they reload as cold 20
				// and hot 40.
				m_loader.GetDataSerializer().FloatToBuffer(segmentData, 9, Math.Min(m_coldLimitAbsolute, m_hotLimitAbsolute));
				m_loader.GetDataSerializer().FloatToBuffer(segmentData, 13, m_coldLimitRelative);
				m_loader.GetDataSerializer().FloatToBuffer(segmentData, 17, Math.Max(m_coldLimitAbsolute, m_hotLimitAbsolute));
				m_loader.GetDataSerializer().FloatToBuffer(segmentData, 21, m_hotLimitRelative);
				// release() hands the block to the caller; the handle itself is disposed in the
				// finally on every path.
				MemoryBlock result = allocatedMemory.release();
				return result;
			}
			return null;
		}
		finally
		{
			((IDisposable)allocatedMemory).Dispose();
		}
	}

	private void ReleaseResources()
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool ReadTempAlarmEnabledField()
	{
		return m_enabled;
	}

	public virtual void WriteTempAlarmEnabledField([MarshalAs(UnmanagedType.U1)] bool enabled)
	{
		m_enabled = enabled;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool ReadTempAlarmRangeInvertedField()
	{
		// Inverted is kept as the negation of m_insideRange: inverted true means m_insideRange is
		// false, and the writer below does the reverse.
		return (byte)((!m_insideRange) ? 1 : 0) != 0;
	}

	public virtual void WriteTempAlarmRangeInvertedField([MarshalAs(UnmanagedType.U1)] bool invertedRange)
	{
		int insideRange = ((!invertedRange) ? 1 : 0);
		m_insideRange = insideRange != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool ReadTempAlarmRangeMinEnabledField()
	{
		return m_enableColdLimitAbsolute;
	}

	public virtual void WriteTempAlarmRangeMinEnabledField([MarshalAs(UnmanagedType.U1)] bool minRangeEnabled)
	{
		m_enableColdLimitAbsolute = minRangeEnabled;
	}

	public virtual float ReadTempAlarmRangeMinTempCField()
	{
		return m_coldLimitAbsolute;
	}

	public virtual void WriteTempAlarmRangeMinTempCField(float rangeMinTempC)
	{
		m_coldLimitAbsolute = rangeMinTempC;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool ReadTempAlarmRangeMaxEnabledField()
	{
		return m_enableHotLimitAbsolute;
	}

	public virtual void WriteTempAlarmRangeMaxEnabledField([MarshalAs(UnmanagedType.U1)] bool maxRangeEnabled)
	{
		m_enableHotLimitAbsolute = maxRangeEnabled;
	}

	public virtual float ReadTempAlarmRangeMaxTempCField()
	{
		return m_hotLimitAbsolute;
	}

	public virtual void WriteTempAlarmRangeMaxTempCField(float rangeMaxTempC)
	{
		m_hotLimitAbsolute = rangeMaxTempC;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool ReadIsothermModeField()
	{
		return m_isothermMode;
	}

	public virtual void WriteIsothermModeField([MarshalAs(UnmanagedType.U1)] bool isothermModeFlag)
	{
		m_isothermMode = isothermModeFlag;
	}

	public virtual uint ReadIsothermModeColorRGB32()
	{
		// Only the low 24 bits are kept, both on write and on read. For example, writing
		// 0xFF102030 stores and returns 0x102030.
		return m_isothermModeColor & 0xFFFFFFu;
	}

	public virtual void WriteIsothermModeColorRGB32(uint isothermModeColorRGB32)
	{
		m_isothermModeColor = isothermModeColorRGB32 & 0xFFFFFFu;
	}

	/// <summary>
	/// Matches the fixed 25-byte size used for loading and saving.
	/// </summary>
	protected static int GetMinSegmentSize()
	{
		return 25;
	}

	/// <summary>
	/// Forwards the same flag to the base class; the fields here are plain values with nothing of
	/// their own to free.
	/// </summary>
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
