/*
 * Wraps one IS2 temperature-data segment: a 60-byte header followed by width*height signed 16-bit
 * pixels. The bytes live in the data host's cached block and are read through GetIS2DataPtr at
 * fixed byte offsets. Loading, validation and file writing treat the block as a whole.
 * GetIRSensorDataPtrDirect lazily unpacks the pixels into a cached float image, dividing each by
 * the header's scale factor. EnergyFromTempC and TempCFromEnergy convert through lazily built
 * tables, and Recalculate chains them per pixel to rewrite another segment's pixels under new
 * emissivity, background temperature and transmission. Header getters return fixed fallbacks when
 * no data is loaded, while setters write directly and need data present.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2;

internal partial class TDataSegment : DataSegment, CompassData, IIRTemperatureData
{
	/// <summary>
	/// The three holders start empty; the segment's bytes are kept in the data host's cached block,
	/// not in this object.
	/// </summary>
	public TDataSegment(DemandLoad_Interface loader) : base(loader)
	{
		m_unpackedData = new MemoryBlockHandle();
		m_TemperatureTable = new OwnedArray();
		m_EnergyTable = new OwnedArray();
	}

	/// <summary>
	/// Byte offsets of header fields from the start of the data block. Offset 0 holds the embedded
	/// version, which InitHeaderDataPtr_V2 sets to 2, and pixels begin at byte 60, right after the
	/// header.
	/// </summary>
	private const int StructSizeOffset = 4;

	private const int IrDataWidthOffset = 12;

	private const int IrDataHeightOffset = 16;

	private const int IrDataFormatOffset = 20;

	private const int PixelLayoutOffset = 24;

	private const int TempScaleFactorOffset = 28;

	private const int TemperatureRangeOffset = 32;

	private const int EmissivityOffset = 36;

	private const int TransmissionOffset = 40;

	private const int BgTempCOffset = 44;

	private const int CompassReadingOffset = 48;

	private const int CompassBearingOffset = 52;

	private const int CompassPitchOffset = 56;

	protected float inMemory_capturedBackgroundTempC;

	protected float inMemory_capturedTransmissionFactor;

	protected float inMemory_capturedEmissivity;

	/// <summary>
	/// The float image is built on the first GetIRSensorDataPtrDirect call and kept until reset.
	/// Recalculate clears the destination's copy so that it is rebuilt from the new pixels.
	/// </summary>
	protected readonly MemoryBlockHandle m_unpackedData;

	/// <summary>
	/// Stays zero until GetSizeOfTDataInMemory caches a positive size.
	/// </summary>
	protected int m_sizeOfTDataInMemory;

	/// <summary>
	/// Both tables stay empty until InitTempTable fills them on the first conversion.
	/// </summary>
	protected readonly OwnedArray m_TemperatureTable;

	protected readonly OwnedArray m_EnergyTable;

	// The conversion tables between temperature and band radiance (Module1.TemperatureToRadiance,
	// in millikelvin), one entry per whole degree from -70 to 1500 C, where the radiance rises
	// monotonically.
	protected void InitTempTable()
	{
		const int firstTempC = -70, count = 1571;
		double[] temps = new double[count];
		double[] energies = new double[count];
		for (int i = 0; i < count; i++)
		{
			temps[i] = firstTempC + i;
			energies[i] = global::Module1.TemperatureToRadiance((long)((temps[i] + 273.15) * 1000.0));
		}
		m_TemperatureTable.reset(temps);
		m_EnergyTable.reset(energies);
	}

	// Linear interpolation of ys at x in the ascending table xs, clamped to its ends.
	protected static float Interpolate(double[] xs, double[] ys, float x)
	{
		// Example: for x = 20.5 the search misses and returns the complement of index 91 (21 C).
		// lo becomes 90 (20 C), and the result lies halfway between their ys.
		int hi = Array.BinarySearch(xs, (double)x);
		if (hi >= 0)
			return (float)ys[hi];
		hi = ~hi;
		if (hi == 0)
			return (float)ys[0];
		if (hi == xs.Length)
			return (float)ys[xs.Length - 1];
		int lo = hi - 1;
		return (float)(ys[lo] + (ys[hi] - ys[lo]) * ((x - xs[lo]) / (xs[hi] - xs[lo])));
	}

	protected internal override int GetSegmentSize(int fileOffset)
	{
		// Returns 0 for an uninitialized segment, otherwise header plus pixels. For example,
		// 320x240 gives 320*240*2 + 60 = 153660 bytes.
		if (!IsInitialized())
		{
			return 0;
		}
		return (int)GetWholeTDataSegmentSerializationSize();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public override bool IsInitialized()
	{
		uint irDataHeight = GetIRDataHeight();
		uint irDataWidth = GetIRDataWidth();
		bool initialized = false;
		if (irDataWidth != 0 && irDataHeight != 0)
		{
			// ORing the two dimensions lets one mask test both at once. Clear low two bits mean
			// both are multiples of 4, and clear upper 16 bits mean both fit in 16 bits. Example:
			// 320|240 passes, while a width of 322 sets bit 1 and fails.
			uint dims = irDataWidth | irDataHeight;
			if ((dims & 3) == 0 && (dims & 0xFFFF0000u) == 0)
			{
				initialized = true;
			}
		}
		return initialized;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public override bool SupportsDirectToFileSerialization()
	{
		return true;
	}

	public override SegmentType GetSegmentType()
	{
		return SegmentType.ST_T_DATA;
	}

	public override IIRRelatedData GetDataInterface()
	{
		return this;
	}

	public override int GetIdentityPriority()
	{
		return 2;
	}

	public unsafe override int FeedIdentityData(UUIDGenerator uuidGenerator)
	{
		if (!IsInitialized())
		{
			return 5023;
		}
		byte* iS2DataPtr = (byte*)((IS2DataHost)this).GetIS2DataPtr();
		TI_FAMILY detectedTIDeviceFamily = m_loader.GetDetectedTIDeviceFamily();
		uint irDataHeight = GetIRDataHeight();
		uint irDataWidth = GetIRDataWidth();
		T_DATA_FORMAT irDataFormat = GetIRDataFormat();
		uint segmentVer = GetSegmentVer32();
		// Only the pixel bytes after the 60-byte header are fed. Header edits such as
		// SetEmissivity therefore leave the identity unchanged, while pixel changes alter it.
		return uuidGenerator.StartContinueGeneration(iS2DataPtr + 60, irDataWidth * irDataHeight * 2);
	}

	public unsafe override int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
	{
		DataSegment dataSegment = (DataSegment)(object)m_dataHost;
		// When the host has no data yet, the block is taken from data through release() and
		// installed at offset 0 with cookie 0. If data is already present, the existing block is
		// validated instead.
		if (((IS2DataHost)this).GetIS2DataPtr() == null)
		{
			dataSegment.m_cachedData.reset(data.release());
			dataSegment.m_cachedDataOffset = 0;
			dataSegment.m_cachedDataCookie = 0L;
		}
		// On success err becomes 0 and the full block size is returned; on failure the result is
		// -1 and err is left as it was.
		if (IsLoadedDataValid())
		{
			err = 0;
			return (int)((IS2DataHost)this).GetIS2DataSizeBytes();
		}
		return -1;
	}

	public unsafe override int SerializeToFile(BufferedIO outStream, int outStreamOffset, ref int err)
	{
		// A null stream or a negative offset fails before anything else, with err set to 87.
		if (outStream != null && outStreamOffset >= 0)
		{
			if (!IsInitialized())
			{
				err = 5023;
				return -1;
			}
			((DataSegment)(object)m_dataHost).m_loader.GetDataSerializer();
			int sizeBytes = (int)((IS2DataHost)this).GetIS2DataSizeBytes();
			// The whole block, header included, is written at outStreamOffset. Write's result is
			// stored in err, and only 0 counts as success.
			int writeResult = (err = outStream.Write(((IS2DataHost)this).GetIS2DataPtr(), sizeBytes, outStreamOffset, true));
			int result;
			if (writeResult == 0)
			{
				result = sizeBytes;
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

	public virtual unsafe ushort GetIRDataWidth()
	{
		T_DATA_HEADER_V2* iS2DataPtr = (T_DATA_HEADER_V2*)((IS2DataHost)this).GetIS2DataPtr();
		if (IntPtr.Zero != (IntPtr)iS2DataPtr)
		{
			// Width is stored as a 32-bit int but truncated here to 16 bits; IsLoadedDataValid
			// rejects stored values above 0xFFFF.
			return (ushort)(*(int*)((byte*)iS2DataPtr + IrDataWidthOffset));
		}
		return 0;
	}

	public virtual unsafe ushort GetIRDataHeight()
	{
		T_DATA_HEADER_V2* iS2DataPtr = (T_DATA_HEADER_V2*)((IS2DataHost)this).GetIS2DataPtr();
		if (IntPtr.Zero != (IntPtr)iS2DataPtr)
		{
			return (ushort)(*(int*)((byte*)iS2DataPtr + IrDataHeightOffset));
		}
		return 0;
	}

	public virtual unsafe T_DATA_FORMAT GetIRDataFormat()
	{
		T_DATA_HEADER_V2* iS2DataPtr = (T_DATA_HEADER_V2*)((IS2DataHost)this).GetIS2DataPtr();
		if (IntPtr.Zero != (IntPtr)iS2DataPtr)
		{
			return (T_DATA_FORMAT)(*(int*)((byte*)iS2DataPtr + IrDataFormatOffset));
		}
		return default(T_DATA_FORMAT);
	}

	public virtual unsafe uint GetPixelCount()
	{
		T_DATA_HEADER_V2* iS2DataPtr = (T_DATA_HEADER_V2*)((IS2DataHost)this).GetIS2DataPtr();
		if (IntPtr.Zero != (IntPtr)iS2DataPtr)
		{
			// Unlike the width and height getters, this multiplies the full 32-bit stored values.
			return (uint)(*(int*)((byte*)iS2DataPtr + IrDataHeightOffset) * *(int*)((byte*)iS2DataPtr + IrDataWidthOffset));
		}
		return 0u;
	}

	public virtual unsafe float* GetIRSensorDataPtrDirect(int frameIndex, IVideoIRFrameIndexDataInfo frameMap, ref int err)
	{
		// Forwards to the overload below, which does not use frameIndex either.
		return GetIRSensorDataPtrDirect(frameIndex, ref err);
	}

	public virtual unsafe float* GetIRSensorDataPtrDirect(int frameIndex, ref int err)
	{
		float* result = null;
		T_DATA_HEADER_V2* iS2DataPtr = (T_DATA_HEADER_V2*)((IS2DataHost)this).GetIS2DataPtr();
		if (IntPtr.Zero != (IntPtr)iS2DataPtr)
		{
			// Unpacking happens once. Later calls return the cached image even if the header or
			// pixels change, until m_unpackedData is reset.
			if (null == m_unpackedData.GetBlock())
			{
				uint height = (uint)(*(int*)((byte*)iS2DataPtr + IrDataHeightOffset));
				uint width = (uint)(*(int*)((byte*)iS2DataPtr + IrDataWidthOffset));
				// Each stored value is divided by this factor; for example, a factor of 100 turns
				// a stored 2534 into 25.34.
				float irTempScaleFactor = (float)(uint)(*(int*)((byte*)iS2DataPtr + TempScaleFactorOffset));
				int sizeOfTDataInMemory = (int)GetPixelCount() * 4;
				m_unpackedData.reset(MemoryBlock.New((uint)sizeOfTDataInMemory));
				float* destination = (float*)(void*)m_unpackedData.op_MemberSelection().GetMemoryPtrDirect();
				short* pixels = (short*)((byte*)((IS2DataHost)this).GetIS2DataPtr() + 60);
				switch (*(int*)((byte*)iS2DataPtr + PixelLayoutOffset))
				{
				// Layout 0: pixels are stored row by row and copied in order.
				case 0:
					for (uint row = 0; row < height; row++)
					{
						short* source = pixels + row * width;
						for (uint col = 0; col < width; col++)
						{
							*destination = (float)(source[col] / (double)irTempScaleFactor);
							destination++;
						}
					}
					break;
				// Layout 1: pixels are stored column by column at index col*height+row, as in the
				// default case. Each output row is read from the last column to the first, so it
				// comes out mirrored left to right compared with the default case.
				case 1:
					for (int row = 0; row < height; row++)
					{
						for (int col = (int)width - 1; col >= 0; col--)
						{
							*destination = (float)(pixels[col * (int)height + row] / (double)irTempScaleFactor);
							destination++;
						}
					}
					break;
				// Any other layout: pixels are stored column by column. source steps by height to
				// walk along one output row, transposing the data into row-major order.
				default:
					for (uint row = 0; row < height; row++)
					{
						short* source = pixels + row;
						for (uint col = 0; col < width; col++)
						{
							*destination = (float)(*source / (double)irTempScaleFactor);
							destination++;
							source += height;
						}
					}
					break;
				}
			}
			result = (float*)(void*)m_unpackedData.op_MemberSelection().GetMemoryPtrDirect();
			err = 0;
		}
		else
		{
			// With no data loaded the result is null and err is 13.
			err = 13;
		}
		return result;
	}

	protected TI_FAMILY GetDetectedTIDeviceFamily()
	{
		return m_loader.GetDetectedTIDeviceFamily();
	}

	protected static uint GetSizeOfTDataInMemory(TI_FAMILY tiDeviceFamily, uint version, T_DATA_FORMAT irDataFormat, uint irDataWidth, uint irDataHeight)
	{
		// Only width and height matter here: two bytes per pixel, with no header.
		return irDataWidth * irDataHeight * 2;
	}

	protected uint GetSizeOfTDataInMemory()
	{
		// A cached positive size is returned without rereading the header.
		if (m_sizeOfTDataInMemory > 0)
		{
			return (uint)m_sizeOfTDataInMemory;
		}
		GetDetectedTIDeviceFamily();
		uint irDataHeight = GetIRDataHeight();
		uint irDataWidth = GetIRDataWidth();
		GetIRDataFormat();
		GetSegmentVer32();
		uint size = irDataWidth * irDataHeight * 2;
		// The int cast rejects both a zero product and one that goes past int.MaxValue, returning
		// uint.MaxValue for either. For example, 320x240 caches 153600.
		if ((int)size > 0)
		{
			m_sizeOfTDataInMemory = (int)size;
			return size;
		}
		return uint.MaxValue;
	}

	protected static uint GetWholeTDataSegmentSerializationSize(TI_FAMILY tiDeviceFamily, uint version, uint headerSize, T_DATA_FORMAT irDataFormat, uint irDataWidth, uint irDataHeight)
	{
		// Only a 60-byte header is accepted. Any other header size, or dimensions failing the
		// multiple-of-4 and 16-bit test, gives uint.MaxValue.
		if (headerSize > 0 && headerSize == 60)
		{
			if (irDataWidth != 0 && irDataHeight != 0)
			{
				uint dims = irDataWidth | irDataHeight;
				if ((dims & 3) == 0 && (dims & 0xFFFF0000u) == 0)
				{
					return irDataWidth * irDataHeight * 2 + 60;
				}
			}
			return uint.MaxValue;
		}
		return uint.MaxValue;
	}

	protected uint GetWholeTDataSegmentSerializationSize()
	{
		GetDetectedTIDeviceFamily();
		uint irDataHeight = GetIRDataHeight();
		uint irDataWidth = GetIRDataWidth();
		GetIRDataFormat();
		GetSegmentVer32();
		if (irDataWidth != 0 && irDataHeight != 0)
		{
			uint dims = irDataWidth | irDataHeight;
			if ((dims & 3) == 0 && (dims & 0xFFFF0000u) == 0)
			{
				// Repeats the IsInitialized dimension test on the header's values; failing it
				// gives uint.MaxValue.
				return irDataWidth * irDataHeight * 2 + 60;
			}
		}
		return uint.MaxValue;
	}

	protected static uint GetTDataHeaderSize_V2()
	{
		return 60u;
	}

	protected static uint GetTDataHeaderSize()
	{
		return 60u;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	protected static bool IsValidIRDataDims(uint irDataWidth, uint irDataHeight)
	{
		if (irDataWidth != 0 && irDataHeight != 0)
		{
			uint dims = irDataWidth | irDataHeight;
			if ((dims & 3) == 0 && (dims & 0xFFFF0000u) == 0)
			{
				return true;
			}
		}
		return false;
	}

	protected static uint GetTDataOnlySerializationSize(TI_FAMILY tiDeviceFamily, uint version, T_DATA_FORMAT irDataFormat, uint irDataWidth, uint irDataHeight)
	{
		// Counts pixel bytes only, without the 60-byte header that the whole-segment size adds.
		return irDataWidth * irDataHeight * 2;
	}

	public virtual unsafe float EnergyFromTempC(int frameIndex, float tempC_Target, float em_Orig, float bgTempC_Orig, float transmissionCoeff_Orig)
	{
		if (null == m_TemperatureTable.GetBuffer())
		{
			// Only the temperature table is checked, because InitTempTable fills both tables
			// together.
			InitTempTable();
		}
		T_DATA_HEADER_V2* iS2DataPtr = (T_DATA_HEADER_V2*)((IS2DataHost)this).GetIS2DataPtr();
		float refEnergy = Interpolate(m_TemperatureTable.GetBuffer(), m_EnergyTable.GetBuffer(), bgTempC_Orig);
		double emissivity = em_Orig;
		float ambientEnergy = Interpolate(m_TemperatureTable.GetBuffer(), m_EnergyTable.GetBuffer(), 22f);
		Interpolate(m_TemperatureTable.GetBuffer(), m_EnergyTable.GetBuffer(), *(float*)((byte*)iS2DataPtr + TemperatureRangeOffset));
		double targetEnergy = Interpolate(m_TemperatureTable.GetBuffer(), m_EnergyTable.GetBuffer(), tempC_Target);
		double transmission = transmissionCoeff_Orig;
		// Blends three radiances weighted by transmission t and emissivity e: t*e*E(target) +
		// t*(1-e)*E(bg) + (1-t)*E(22 C).
		return (float)(targetEnergy * (transmission * emissivity) + (1.0 - emissivity) * transmission * (double)refEnergy + (1.0 - transmission) * (double)ambientEnergy);
	}

	public virtual unsafe float TempCFromEnergy(int frameIndex, float energy_Target, float em, float bgTempC, float transmissionCoeff)
	{
		if (null == m_TemperatureTable.GetBuffer())
		{
			InitTempTable();
		}
		T_DATA_HEADER_V2* iS2DataPtr = (T_DATA_HEADER_V2*)((IS2DataHost)this).GetIS2DataPtr();
		float refEnergy = Interpolate(m_TemperatureTable.GetBuffer(), m_EnergyTable.GetBuffer(), bgTempC);
		float ambientEnergy = Interpolate(m_TemperatureTable.GetBuffer(), m_EnergyTable.GetBuffer(), 22f);
		Interpolate(m_TemperatureTable.GetBuffer(), m_EnergyTable.GetBuffer(), *(float*)((byte*)iS2DataPtr + TemperatureRangeOffset));
		// Inverts the EnergyFromTempC blend: it subtracts the background and 22 C terms, divides
		// by e*t, then looks the radiance up in reverse, which works because the energy table
		// ascends. For example, with e = t = 1 the extra terms vanish and the energy maps straight
		// back to its temperature.
		float tempC = Interpolate(m_EnergyTable.GetBuffer(), m_TemperatureTable.GetBuffer(), (float)(((double)energy_Target - (1.0 - (double)em) * (double)transmissionCoeff * (double)refEnergy - (1.0 - (double)transmissionCoeff) * (double)ambientEnergy) * (1.0 / ((double)em * (double)transmissionCoeff))));
		return tempC;
	}

	public virtual unsafe float GetEmissivity()
	{
		T_DATA_HEADER_V2* iS2DataPtr = (T_DATA_HEADER_V2*)((IS2DataHost)this).GetIS2DataPtr();
		float result = 0f;
		if (IntPtr.Zero != (IntPtr)iS2DataPtr)
		{
			result = *(float*)((byte*)iS2DataPtr + EmissivityOffset);
		}
		return result;
	}

	public virtual unsafe float GetBgTempC()
	{
		T_DATA_HEADER_V2* iS2DataPtr = (T_DATA_HEADER_V2*)((IS2DataHost)this).GetIS2DataPtr();
		// With no data loaded these getters return fallbacks: -274.15 here, and 0 for emissivity
		// and transmission.
		float result = -274.15f;
		if (IntPtr.Zero != (IntPtr)iS2DataPtr)
		{
			result = *(float*)((byte*)iS2DataPtr + BgTempCOffset);
		}
		return result;
	}

	public virtual unsafe float GetTransmissionCorrectionCoefficient()
	{
		T_DATA_HEADER_V2* iS2DataPtr = (T_DATA_HEADER_V2*)((IS2DataHost)this).GetIS2DataPtr();
		float result = 0f;
		if (IntPtr.Zero != (IntPtr)iS2DataPtr)
		{
			result = *(float*)((byte*)iS2DataPtr + TransmissionOffset);
		}
		return result;
	}

	/// <summary>
	/// The setters write straight into the header, so they need loaded data; each returns the value
	/// unchanged.
	/// </summary>
	public virtual unsafe float SetEmissivity(float value)
	{
		*(float*)((byte*)((IS2DataHost)this).GetIS2DataPtr() + EmissivityOffset) = value;
		return value;
	}

	public virtual unsafe float SetBgTempC(float value)
	{
		*(float*)((byte*)((IS2DataHost)this).GetIS2DataPtr() + BgTempCOffset) = value;
		return value;
	}

	public virtual unsafe float SetTransmissionCorrectionCoefficient(float value)
	{
		*(float*)((byte*)((IS2DataHost)this).GetIS2DataPtr() + TransmissionOffset) = value;
		return value;
	}

	/// <summary>
	/// Humidity and distance are not stored here. The getters return 0, the setters ignore their
	/// value and return 0, and humidity transmission is fixed at 1.
	/// </summary>
	public virtual float GetHumidityPercent()
	{
		return 0f;
	}

	public virtual float SetHumidityPercent(int value)
	{
		return 0f;
	}

	public virtual float GetDistanceMeters()
	{
		return 0f;
	}

	public virtual float SetDistanceMeters(int value)
	{
		return 0f;
	}

	public virtual float GetHumidityTransmission()
	{
		return 1f;
	}

	public virtual int GetMovieTimeOffsetInMilliseconds(int frameIndex)
	{
		return 0;
	}

	/// <summary>
	/// Converts each stored pixel to energy using this segment's settings, then back to temperature
	/// using the new ones, and writes the result into the destination's raw pixels. The destination
	/// must be a TDataSegment with at least as many pixels.
	/// </summary>
	// Gives destination (a segment without data yet, such as the backup of the original data) a
	// copy of this segment's data, then recomputes it with the given parameters.
	[return: MarshalAs(UnmanagedType.U1)]
	public virtual unsafe bool CopyToAndCalculate(int frameIndex, IIRTemperatureData destination, float emissivity, float bgTempC, float transmissionFactor)
	{
		IS2DataHost target = destination as IS2DataHost;
		byte* source = (byte*)((IS2DataHost)this).GetIS2DataPtr();
		if (null == target || null == source)
		{
			return false;
		}
		int err = 0;
		// The whole block, header and pixels, is copied and offered to the target.
		// LoadFromTopLevelData takes the copy only when the target has no data yet; otherwise the
		// copy goes away with the handle at the end of the using block. A failed allocation or
		// load returns false before any recalculation.
		using (MemoryBlockHandle copy = new MemoryBlockHandle(MemoryBlock.NewCopyOfMemory(source, ((IS2DataHost)this).GetIS2DataSizeBytes())))
		{
			if (null == copy.GetBlock() || target.LoadFromTopLevelData(copy, false, ref err) < 0)
			{
				return false;
			}
		}
		return Recalculate(frameIndex, destination, emissivity, bgTempC, transmissionFactor);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual unsafe bool Recalculate(int frameIndex, IIRTemperatureData destination, float emissivity_new, float bgTempC_new, float transmissionFactor_new)
	{
		if (null == destination)
		{
			return false;
		}
		T_DATA_HEADER_V2* iS2DataPtr = (T_DATA_HEADER_V2*)((IS2DataHost)this).GetIS2DataPtr();
		((IS2DataHost)destination).GetIS2DataPtr();
		bool recalculate = true;
		float emissivity = GetEmissivity();
		float transmissionCorrectionCoefficient = GetTransmissionCorrectionCoefficient();
		float bgTempC = GetBgTempC();
		// If all three new values lie within 0.001 of this segment's own, the originals are kept
		// and pixels are copied unchanged. For example, emissivity 0.95 against 0.9505 differs by
		// 0.0005, so with matching background and transmission there is no round trip.
		if (Math.Abs((float)((double)emissivity - (double)emissivity_new)) < 0.001 && Math.Abs((float)((double)bgTempC - (double)bgTempC_new)) < 0.001 && Math.Abs((float)((double)transmissionCorrectionCoefficient - (double)transmissionFactor_new)) < 0.001)
		{
			emissivity_new = emissivity;
			bgTempC_new = bgTempC;
			transmissionFactor_new = transmissionCorrectionCoefficient;
			recalculate = false;
		}
		((TDataSegment)destination).SetBgTempC(bgTempC_new);
		((TDataSegment)destination).SetTransmissionCorrectionCoefficient(transmissionFactor_new);
		((TDataSegment)destination).SetEmissivity(emissivity_new);
		short* sourcePixels = (short*)((byte*)((IS2DataHost)this).GetIS2DataPtr() + 60);
		short* destinationPixels = (short*)((byte*)((IS2DataHost)destination).GetIS2DataPtr() + 60);
		// Scale factor and pixel count come from this segment's header only.
		float irTempScaleFactor = (float)(uint)(*(int*)((byte*)iS2DataPtr + TempScaleFactorOffset));
		uint pixelCount = (uint)(*(int*)((byte*)iS2DataPtr + IrDataHeightOffset) * *(int*)((byte*)iS2DataPtr + IrDataWidthOffset));
		for (uint index = 0; index < pixelCount; index++)
		{
			float value = sourcePixels[index];
			if (recalculate)
			{
				// Per pixel: the stored value divided by the scale gives a temperature, which
				// becomes an energy under the old settings, then a temperature under the new
				// settings, then is multiplied by the scale again.
				float energyFromTempC = EnergyFromTempC(frameIndex, value / irTempScaleFactor, emissivity, bgTempC, transmissionCorrectionCoefficient);
				value = TempCFromEnergy(frameIndex, energyFromTempC, emissivity_new, bgTempC_new, transmissionFactor_new);
				value *= irTempScaleFactor;
			}
			// The cast truncates toward zero; for example, 2534.9 is stored as 2534.
			destinationPixels[index] = (short)(int)value;
		}
		((TDataSegment)destination).m_unpackedData.reset((MemoryBlock)null);
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual unsafe bool GetCompassReadingValid_ImageTypeSpecific(int frameIndex)
	{
		T_DATA_HEADER_V2* iS2DataPtr = (T_DATA_HEADER_V2*)((IS2DataHost)this).GetIS2DataPtr();
		if (IntPtr.Zero != (IntPtr)iS2DataPtr)
		{
			// A nonzero int at CompassReadingOffset marks a valid reading, while bearing and pitch
			// are floats. Without data these give false and -1, and frameIndex is not read.
			return *(int*)((byte*)iS2DataPtr + CompassReadingOffset) != 0;
		}
		return false;
	}

	public virtual unsafe double GetCompassBearing_ImageTypeSpecific(int frameIndex)
	{
		T_DATA_HEADER_V2* iS2DataPtr = (T_DATA_HEADER_V2*)((IS2DataHost)this).GetIS2DataPtr();
		if (IntPtr.Zero != (IntPtr)iS2DataPtr)
		{
			return *(float*)((byte*)iS2DataPtr + CompassBearingOffset);
		}
		return -1.0;
	}

	public virtual unsafe double GetCompassPitch_ImageTypeSpecific(int frameIndex)
	{
		T_DATA_HEADER_V2* iS2DataPtr = (T_DATA_HEADER_V2*)((IS2DataHost)this).GetIS2DataPtr();
		if (IntPtr.Zero != (IntPtr)iS2DataPtr)
		{
			return *(float*)((byte*)iS2DataPtr + CompassPitchOffset);
		}
		return -1.0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool GetCompassReadingValid(int frameIndex)
	{
		// The generic compass methods forward to the image-specific ones, which subclasses can
		// override.
		return GetCompassReadingValid_ImageTypeSpecific(frameIndex);
	}

	public virtual double GetCompassBearing(int frameIndex)
	{
		return GetCompassBearing_ImageTypeSpecific(frameIndex);
	}

	public virtual double GetCompassPitch(int frameIndex)
	{
		return GetCompassPitch_ImageTypeSpecific(frameIndex);
	}

	public unsafe T_DATA_HEADER_V2* GetHeaderDataPtr_V2()
	{
		return (T_DATA_HEADER_V2*)((IS2DataHost)this).GetIS2DataPtr();
	}

	public unsafe T_DATA_HEADER_V2* InitHeaderDataPtr_V2(uint payloadSize)
	{
		DataSegment dataSegment = (DataSegment)(object)m_dataHost;
		MemoryBlockHandle block = new MemoryBlockHandle();
		try
		{
			// The host's cached block is replaced with a new one of payloadSize bytes at offset 0,
			// and any earlier data is dropped. IsLoadedDataValid later requires payloadSize to
			// equal width*height*2 + 60, for example 153660 for 320x240.
			block.reset(MemoryBlock.New(payloadSize));
			dataSegment.m_cachedData.reset(block.release());
			dataSegment.m_cachedDataOffset = 0;
			dataSegment.m_cachedDataCookie = 0L;
		}
		finally
		{
			((IDisposable)block).Dispose();
		}
		T_DATA_HEADER_V2* iS2DataPtr = (T_DATA_HEADER_V2*)((IS2DataHost)this).GetIS2DataPtr();
		if (IntPtr.Zero != (IntPtr)iS2DataPtr)
		{
			*(int*)iS2DataPtr = 2;
			*(int*)((byte*)iS2DataPtr + StructSizeOffset) = (int)payloadSize;
		}
		return iS2DataPtr;
	}

	protected unsafe short* GetStoredPixelDataPtr_V2()
	{
		// 30 shorts past the block start is byte 60, the first pixel.
		return (short*)((IS2DataHost)this).GetIS2DataPtr() + 30;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	protected unsafe override bool IsLoadedDataValid()
	{
		T_DATA_HEADER_V2* iS2DataPtr = (T_DATA_HEADER_V2*)((IS2DataHost)this).GetIS2DataPtr();
		if (IntPtr.Zero == (IntPtr)iS2DataPtr)
		{
			return false;
		}
		GetDetectedTIDeviceFamily();
		// Raw ints are read, so negative values cast to uint fail the 0xFFFF limit. The size
		// product is computed in ulong and cannot overflow. Unlike IsInitialized, this check does
		// not require multiples of 4.
		int rawHeight = *(int*)((byte*)iS2DataPtr + IrDataHeightOffset);
		int rawWidth = *(int*)((byte*)iS2DataPtr + IrDataWidthOffset);
		if ((uint)rawHeight > 0xFFFFu || (uint)rawWidth > 0xFFFFu)
		{
			return false;
		}
		ulong expectedSize = (ulong)(uint)rawHeight * (ulong)(uint)rawWidth * 2uL + 60uL;
		if ((ulong)((IS2DataHost)this).GetIS2DataSizeBytes() != expectedSize)
		{
			return false;
		}
		bool result = false;
		// The embedded version must be exactly 2.
		if (2u == GetIS2DataEmbeddedVersion())
		{
			result = true;
		}
		return result;
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			// The base is disposed first, then the energy table, the temperature table and the
			// float image. Each step runs in a finally, so a throw from one still disposes the
			// rest. With disposing false, only the base runs.
			try
			{
				base.Dispose(true);
			}
			finally
			{
				try
				{
					((IDisposable)m_EnergyTable).Dispose();
				}
				finally
				{
					try
					{
						((IDisposable)m_TemperatureTable).Dispose();
					}
					finally
					{
						((IDisposable)m_unpackedData).Dispose();
					}
				}
			}
		}
		else
		{
			base.Dispose(false);
		}
	}
}
