/*
 * Holds a segment of raw IR sensor pixels, either 160x120 or 320x240 signed 16-bit values.
 * LoadFromTopLevelData checks the header and payload, trims any bytes beyond the trailer and keeps
 * the stored bytes in m_cachedData; SerializeToFile writes those stored bytes back unchanged.
 * Pixels are unpacked on demand: GetIRSensorDataPtrDirect and FeedIdentityData call
 * ChangeYDataFormat(false), which builds m_decompressedPixelData from the cached bytes and clears
 * m_dataIsInStorageFormat. Version 1 stores each pixel as two bytes in the loader's byte order.
 * Version 2 stores a high-byte plane and a low-byte plane after a 20-byte header, and only
 * full-size planes can be unpacked.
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

internal class YDataSegment : DataSegment, IIRSensorData
{
	public YDataSegment(DemandLoad_Interface loader) : base(loader)
	{
		// The handle is created once here and kept for the object's whole life; its block is
		// swapped with reset when pixels are unpacked or released.
		m_decompressedPixelData = new MemoryBlockHandle();
	}

	protected bool m_compressionAllowed;

	/// <summary>
	/// True while only the stored bytes are current, and false once m_decompressedPixelData holds
	/// the unpacked pixels.
	/// </summary>
	protected bool m_dataIsInStorageFormat;

	protected ushort m_irSensorWidth;

	protected ushort m_irSensorHeight;

	/// <summary>
	/// Used by version 2 only: the byte counts of the high and low planes, each set to the pixel
	/// count when the header stores 0.
	/// </summary>
	protected int m_highDataSize;

	protected int m_lowDataSize;

	protected float m_scale;

	protected readonly MemoryBlockHandle m_decompressedPixelData;

	private const short MIN_SENSOR_VALUE = -16384;

	private const short MAX_SENSOR_VALUE = 16383;

	/// <summary>
	/// Drops only the unpacked pixels; the cached stored bytes stay.
	/// </summary>
	private void ReleaseResources()
	{
		m_decompressedPixelData.reset((MemoryBlock)null);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public override bool IsInitialized()
	{
		bool result = false;
		// Only versions 1 and 2 at 160x120 or 320x240 count as initialized.
		if (GetSegmentVer() == 1 || GetSegmentVer() == 2)
		{
			bool supportedSize = m_irSensorHeight == 120 && m_irSensorWidth == 160;
			if (!supportedSize)
			{
				supportedSize = m_irSensorHeight == 240 && m_irSensorWidth == 320;
			}
			result = supportedSize;
		}
		GC.KeepAlive(this);
		return result;
	}

	public override IIRRelatedData? GetDataInterface()
	{
		return this;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public override bool SupportsDirectToFileSerialization()
	{
		return true;
	}

	public override SegmentType GetSegmentType()
	{
		return SegmentType.ST_Y_DATA;
	}

	public override ushort GetSegmentVer()
	{
		return (ushort)m_segmentVersion;
	}

	public override int GetIdentityPriority()
	{
		return 0;
	}

	public unsafe override int FeedIdentityData(UUIDGenerator uuidGenerator)
	{
		// Feeds the unpacked pixels, pixelCount*2 bytes, to the UUID generator, and only while the
		// data is still in storage format; otherwise it returns 5023. Unpacking here clears that
		// flag.
		if (IsInitialized() && m_dataIsInStorageFormat)
		{
			int errorCode = ChangeYDataFormat(false);
			if (errorCode != 0)
			{
				return errorCode;
			}
			byte* pixelData = (byte*)m_decompressedPixelData.op_MemberSelection().GetMemoryPtrDirect();
			uint numAllocatedBytes = m_decompressedPixelData.op_MemberSelection().GetNumAllocatedBytes();
			return uuidGenerator.StartContinueGeneration(pixelData, numAllocatedBytes);
		}
		return 5023;
	}

	public unsafe override int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
	{
		void* pointer = data.op_MemberSelection().GetMemoryPtrDirect();
		int dataSize = (int)data.op_MemberSelection().GetNumAllocatedBytes();
		// The 12-byte header holds a U16 version at offset 0, height at 2, width at 4 and sensor
		// format at 6, then a float scale at 8, all in the loader serializer's byte order.
		if ((byte)(dataSize > 0 ? 1 : 0) != 0 && dataSize >= 12)
		{
			bool compressionAllowed = false;
			int highDataSize = -1;
			int lowDataSize = -1;
			ushort segmentVer = m_loader.GetDataSerializer().U16FromBuffer((byte*)pointer, 0);
			ushort height = m_loader.GetDataSerializer().U16FromBuffer((byte*)pointer, 2);
			ushort width = m_loader.GetDataSerializer().U16FromBuffer((byte*)pointer, 4);
			ushort irSensorFormat = m_loader.GetDataSerializer().U16FromBuffer((byte*)pointer, 6);
			float scale = m_loader.GetDataSerializer().FloatFromBuffer((byte*)pointer, 8);
			int trailerOffset = 12;
			switch ((int)segmentVer)
			{
			case 1:
			case 2:
			{
				// Width and height must form one of the two supported sizes, and the sensor format
				// must be 16; anything else fails with err 13.
				if (!((width == 160 && height == 120) || (width == 320 && height == 240)))
				{
					err = 13;
					GC.KeepAlive(this);
					return -1;
				}
				if (irSensorFormat != 16)
				{
					err = 13;
					GC.KeepAlive(this);
					return -1;
				}
				int pixelCount = width * height;
				// Version 1 needs the whole two-byte-per-pixel payload after the header. For
				// example, 160x120 gives 19200 pixels, so 38412 bytes are needed here and 38416
				// once the 4-byte trailer is added.
				if (segmentVer == 1)
				{
					if (pixelCount * 2 + 12 > dataSize)
					{
						err = 13;
						GC.KeepAlive(this);
						return -1;
					}
				}
				else
				{
					if (20 > dataSize)
					{
						err = 13;
						GC.KeepAlive(this);
						return -1;
					}
					// Version 2 reads two U32 plane sizes at offsets 12 and 16. A stored size
					// equal to or above the pixel count is rejected, and 0 stands for a full
					// plane.
					int storedHighSize = (int)m_loader.GetDataSerializer().U32FromBuffer((byte*)pointer, 12);
					int storedLowSize = (int)m_loader.GetDataSerializer().U32FromBuffer((byte*)pointer, 16);
					if (storedHighSize >= pixelCount || storedLowSize >= pixelCount)
					{
						err = 13;
						GC.KeepAlive(this);
						return -1;
					}
					int highSize = ((storedHighSize != 0) ? storedHighSize : pixelCount);
					// A U32 above int.MaxValue turns negative and passes the pixel-count test; the
					// second condition rejects it. For example, 0xFFFFFFFF becomes -1, and -1 + 20
					// = 19. The lowEnd check below works the same way.
					if (highSize + 20 > dataSize || highSize + 20 <= 20)
					{
						err = 13;
						GC.KeepAlive(this);
						return -1;
					}
					highDataSize = highSize;
					int lowOffset = highSize + 20;
					// Example with both sizes 0 at 320x240: the high plane is 76800 bytes starting
					// at 20, the low plane runs from 76820 to 153620, and the trailer brings the
					// required total to 153624 bytes.
					int lowEnd = lowOffset + ((storedLowSize != 0) ? storedLowSize : pixelCount);
					if (lowEnd > dataSize || lowEnd <= lowOffset)
					{
						err = 13;
						GC.KeepAlive(this);
						return -1;
					}
					lowDataSize = storedLowSize;
					trailerOffset = lowEnd;
					compressionAllowed = true;
				}
				// A 4-byte trailer must follow the payload; its value is read but not stored, and
				// the second test guards the addition against wrapping.
				if (trailerOffset + 4 <= dataSize && trailerOffset + 4 > trailerOffset)
				{
					m_loader.GetDataSerializer().U32FromBuffer((byte*)pointer, trailerOffset);
					// Segment state changes only after every size check has passed, so a rejected
					// buffer leaves the earlier segment intact.
					m_segmentVersion = segmentVer;
					m_dataIsInStorageFormat = true;
					m_compressionAllowed = compressionAllowed;
					m_irSensorWidth = width;
					m_irSensorHeight = height;
					m_scale = scale;
					if (GetSegmentVer() == 2)
					{
						m_highDataSize = highDataSize;
						if (0 == lowDataSize)
						{
							m_lowDataSize = pixelCount;
						}
						else
						{
							m_lowDataSize = lowDataSize;
						}
					}
					// Buffers longer than pixelCount*2 + 16 are cut down to the header, the
					// payload and the 4-byte trailer by copying into a new block that replaces
					// data's. The full dataSize is still returned as consumed.
					if ((uint)(m_irSensorHeight * m_irSensorWidth * 2 + 16) < (uint)dataSize)
					{
						uint keptSize = 12u;
						if (GetSegmentVer() == 1)
						{
							keptSize = (uint)m_irSensorHeight * (uint)m_irSensorWidth * 2u + 12u;
						}
						else if (GetSegmentVer() == 2)
						{
							keptSize = (uint)(m_highDataSize + m_lowDataSize + 20);
						}
						keptSize += 4u;
						MemoryBlockHandle f2 = new MemoryBlockHandle(MemoryBlock.NewCopyOfMemory(data.op_MemberSelection().GetMemoryPtrDirect(), keptSize));
						try
						{
							data.reset(f2.release());
						}
						finally
						{
							((IDisposable)f2).Dispose();
						}
					}
					// m_cachedData takes the block released from data; 12 is the header length
					// shared by both versions.
					m_cachedData.reset(data.release());
					m_cachedDataOffset = 12;
					m_cachedDataCookie = 0L;
					err = 0;
					GC.KeepAlive(this);
					return dataSize;
				}
				err = 13;
				GC.KeepAlive(this);
				return -1;
			}
			default:
				err = 13;
				GC.KeepAlive(this);
				return -1;
			}
		}
		err = 13;
		GC.KeepAlive(this);
		return -1;
	}

	public unsafe override int SerializeToFile(BufferedIO outStream, int outStreamOffset, ref int err)
	{
		// A null stream or a negative offset gives err 87 and an uninitialized segment gives 5023.
		// A nonzero incoming err returns -1 without writing anything.
		if (outStream != null && outStreamOffset >= 0)
		{
			if (!IsInitialized())
			{
				err = 5023;
				return -1;
			}
			if (err != 0)
			{
				return -1;
			}
			// Writes the stored-format bytes kept at load, trailer included, as they are (never
			// the unpacked pixels), and returns their count on success.
			int numBytes = (int)m_cachedData.op_MemberSelection().GetNumAllocatedBytes();
			byte* buffer = (byte*)m_cachedData.op_MemberSelection().GetMemoryPtrDirect();
			int writeErr = (err = outStream.Write(buffer, numBytes, outStreamOffset, true));
			int result;
			if (writeErr == 0)
			{
				result = numBytes;
			}
			else
			{
				result = -1;
			}
			return result;
		}
		err = 87;
		return -1;
	}

	// Unpacks the stored pixels (after the 12-byte header; version 2 adds two sizes and keeps a
	// high byte plane and then a low byte plane) into m_decompressedPixelData, in platform byte
	// order; the stored data is kept, so going back to storage format only clears the flag.
	// Compressed byte planes (a size below the pixel count) give 50: the decompressor did not
	// come with the port.
	protected unsafe int ChangeYDataFormat(bool storageFormatRequired)
	{
		// A request for storage format only sets the flag, which becomes true when a cached block
		// exists. A request for unpacked data when the pixels are already unpacked returns 0
		// without rebuilding.
		if (storageFormatRequired || !m_dataIsInStorageFormat)
		{
			m_dataIsInStorageFormat = storageFormatRequired && null != m_cachedData.GetBlock();
			return 0;
		}
		byte* stored = (byte*)m_cachedData.op_MemberSelection().GetMemoryPtrDirect();
		int pixelCount = m_irSensorWidth * m_irSensorHeight;
		if (null == stored || 0 == pixelCount)
		{
			return 5023;
		}
		// A high plane size of 0 means the full pixel count.
		if (GetSegmentVer() == 2 && ((0 != m_highDataSize && m_highDataSize != pixelCount) || m_lowDataSize != pixelCount))
		{
			return 50;
		}
		// If allocation fails, 8 is returned and both the flag and any earlier unpacked block stay
		// as they were.
		MemoryBlock unpacked = MemoryBlock.New((uint)(pixelCount * 2));
		if (null == unpacked)
		{
			return 8;
		}
		short* pixels = (short*)unpacked.GetMemoryPtrDirect();
		DataSerializer serializer = m_loader.GetDataSerializer();
		// Version 2 joins the high byte and low byte found at the same index in the two planes;
		// for example, 0x12 and 0x34 give 0x1234. Version 1 reads two bytes per pixel at 12 + 2*i
		// through the loader's serializer.
		for (int i = 0; i < pixelCount; i++)
		{
			pixels[i] = GetSegmentVer() == 2
				? (short)((stored[20 + i] << 8) | stored[20 + pixelCount + i])
				: serializer.S16FromBuffer(stored, 12 + 2 * i);
		}
		m_decompressedPixelData.reset(unpacked);
		m_dataIsInStorageFormat = false;
		return 0;
	}

	public virtual ushort GetIRDataWidth()
	{
		return m_irSensorWidth;
	}

	public virtual ushort GetIRDataHeight()
	{
		return m_irSensorHeight;
	}

	/// <summary>
	/// frameIndex plays no part. The returned pointer covers width*height shorts inside
	/// m_decompressedPixelData and follows that block's lifetime, until the next reset or Dispose.
	/// </summary>
	public unsafe virtual short* GetIRSensorDataPtrDirect(int frameIndex, ref int err)
	{
		if (!IsInitialized())
		{
			err = 5023;
			return null;
		}
		int errorCode = ChangeYDataFormat(false);
		err = errorCode;
		if (errorCode != 0)
		{
			return null;
		}
		return (short*)m_decompressedPixelData.op_MemberSelection().GetMemoryPtrDirect();
	}

	public unsafe short* GetYDataPtrDirect(int frameIndex, ref int err)
	{
		return GetIRSensorDataPtrDirect(frameIndex, ref err);
	}

	public virtual void SetAreaSubsetDefinition(ICameraAvailableIRData? subsetSegment)
	{
	}

	/// <summary>
	/// The size of the cached stored block, which is the trimmed size when loading cut the buffer,
	/// never the unpacked size.
	/// </summary>
	protected int GetValidBlockSize()
	{
		return (int)m_cachedData.op_MemberSelection().GetNumAllocatedBytes();
	}

	/// <summary>
	/// The shared header length, the smallest buffer LoadFromTopLevelData will accept.
	/// </summary>
	protected static int GetMinSegmentSize()
	{
		return 12;
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		// The nested finally blocks make the base disposal and the handle's own disposal run even
		// if an earlier step throws.
		if (disposing)
		{
			try
			{
				m_decompressedPixelData.reset((MemoryBlock)null);
			}
			finally
			{
				try
				{
					base.Dispose(true);
				}
				finally
				{
					((IDisposable)m_decompressedPixelData).Dispose();
				}
			}
		}
		else
		{
			base.Dispose(false);
		}
	}
}
