/*
 * Reads a movie segment held in one memory block as thermal data with temperatures per frame. The
 * block is a 48-byte T_VIDEO_V1 header followed by a chain of frames, and each frame opens with a
 * 60-byte T_VIDEO_FRAME_V2 header. Frames are located by walking nextFrameOffset links or through
 * an unmanaged lookup table that ExtractFrameLookupTable builds once. Uncompressed frames are
 * divided by the header's bestRawDiv into floats and kept in a four-slot cache, and
 * GetIRSensorDataPtrDirect hands out pointers into that cache. Emissivity, background and
 * transmission live in the header. Recalculate converts each stored pixel to band radiance and
 * back through interpolation tables that are built on first use.
 */
#pragma warning disable 282

using System;
using System.Runtime.InteropServices;

using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using Selmetra.Thermography.IRAccess;


namespace Selmetra.Thermography.IS2 {


	internal unsafe partial class TDataSegment_Movie : DataSegment, CompassData, IIRTemperatureData {
		/// <summary>
		/// Each owner field starts empty here. The interpolation tables stay empty until
		/// EnergyFromTempC or TempCFromEnergy fills them, and the frame cache starts with the four
		/// slots from NewFrameCache.
		/// </summary>
		public TDataSegment_Movie(DemandLoad_Interface loader) : base(loader)
		{
			m_frameCache = new ClrMarshal.HandleOwner(NewFrameCache());
			m_decompressor = new LibSupport1.HuffmanDecompressor();
			m_TemperatureTable = new ClrMarshal.OwnedArray();
			m_EnergyTable = new ClrMarshal.OwnedArray();
		}

		protected float inMemory_capturedBackgroundTempC;
		protected float inMemory_capturedTransmissionFactor;
		protected float inMemory_capturedEmissivity;
		protected readonly ClrMarshal.HandleOwner m_frameCache;
		protected readonly LibSupport1.HuffmanDecompressor m_decompressor;
		/// <summary>
		/// Cached result of GetSizeOfTDataInMemory; zero or less means it has not been computed
		/// yet.
		/// </summary>
		protected int m_sizeOfTDataInMemory;
		/// <summary>
		/// Unmanaged array with one FrameLookupEntry per frame, allocated with AllocHGlobal by
		/// ExtractFrameLookupTable and freed in ReleaseFrameData. It stays null until a call that
		/// needs frame positions builds it.
		/// </summary>
		protected FrameLookupEntry* m_frameLookupTable;
		/// <summary>
		/// m_TemperatureTable and m_EnergyTable hold matching ascending arrays, so Interpolate can
		/// map in either direction between them.
		/// </summary>
		protected readonly ClrMarshal.OwnedArray m_TemperatureTable;
		protected readonly ClrMarshal.OwnedArray m_EnergyTable;

		// The conversion tables between temperature and band radiance (Module1.TemperatureToRadiance,
		// in millikelvin), one entry per whole degree from -70 to 1500 C, where the radiance rises
		// monotonically.
		protected void InitTempTable()
		{
			// The 1571 entries cover -70 through 1500 inclusive, since 1500 - (-70) + 1 = 1571.
			const int firstTempC = -70, count = 1571;
			double[] temps = new double[count];
			double[] energies = new double[count];
			for (int i = 0; i < count; i++)
			{
				temps[i] = firstTempC + i;
				// Celsius is converted to millikelvin and truncated to long, so 25 C is passed as
				// about 298150.
				energies[i] = global::Module1.TemperatureToRadiance((long)((temps[i] + 273.15) * 1000.0));
			}
			m_TemperatureTable.reset(temps);
			m_EnergyTable.reset(energies);
		}

		// Linear interpolation of ys at x in the ascending table xs, clamped to its ends.
		protected static float Interpolate(double[] xs, double[] ys, float x)
		{
			// BinarySearch returns the index on an exact hit, and otherwise the bitwise complement
			// of the index of the first larger element. Example with the temperature table: x =
			// 21.5 gives ~92 (the 22 C entry), so lo = 91 (21 C) and the result lies halfway
			// between those two radiances.
			int hi = Array.BinarySearch(xs, (double)x);
			if (hi >= 0)
				return (float)ys[hi];
			hi = ~hi;
			// An x below the first entry returns the first y and an x above the last entry returns
			// the last y, so values outside the table are clamped rather than extrapolated.
			if (hi == 0)
				return (float)ys[0];
			if (hi == xs.Length)
				return (float)ys[xs.Length - 1];
			int lo = hi - 1;
			return (float)(ys[lo] + (ys[hi] - ys[lo]) * ((x - xs[lo]) / (xs[hi] - xs[lo])));
		}


		/// <summary>
		/// Offsets count from the end of the 48-byte segment header. The result is true only when
		/// both values are non-negative and the whole span fits inside the loaded data.
		/// </summary>
		private bool IsFrameInBuffer(long frameOffset, long frameBytes)
		{
			long dataSize = (long)((IS2DataHost)this).GetIS2DataSizeBytes();
			return frameOffset >= 0 && frameBytes >= 0 && 48/*_HEADERSIZE_*/ + frameOffset + frameBytes <= dataSize;
		}


		/// <summary>
		/// The tables are rebuilt later by EnergyFromTempC and TempCFromEnergy when the temperature
		/// buffer is null, but the frame cache is not recreated here.
		/// </summary>
		private void ReleaseFrameData()
        {
			m_frameCache.reset((LibSupport1.FrameCacheList)null);
			m_TemperatureTable.reset((double[])null);
			m_EnergyTable.reset((double[])null);

			// Clear unmanaged memory.
			FrameLookupEntry* ptrFrameLookupTable = m_frameLookupTable;
			if (null != ptrFrameLookupTable)
			{
				Marshal.FreeHGlobal(new IntPtr(ptrFrameLookupTable));
				m_frameLookupTable = null;
			}
			// Keeps this object reachable until the unmanaged free has finished.
			GC.KeepAlive(this);
		}


		/// <summary>
		/// Returns 0 for a segment without valid dimensions, and otherwise the header plus w*h*2
		/// bytes. An invalid size of 0xFFFFFFFF becomes -1 through the int cast.
		/// </summary>
		protected internal override int GetSegmentSize(int fileOffset)
		{
			if (!IsInitialized())
				return 0;    // Though don't crash!
			return (int)GetWholeTDataSegment_MovieSerializationSize();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		override public bool	IsInitialized() {

			// h | w has its two low bits clear only if both dimensions are multiples of 4, and its
			// upper 16 bits clear only if both fit in 16 bits. Example: 160 | 120 = 248, which
			// divides by 4, so the result is true; 162 | 120 = 250, so the result is false.
			uint h, w;
			h = GetIRDataHeight();
			w = GetIRDataWidth();
			if ((w != 0) && (h != 0))	{
				uint dimOrU = (h | w);
				if (0 == (dimOrU%4) && 0 == (dimOrU & 0xFFFF0000))	{
					return true;
				}
			}
			return false;
		}


		[return: MarshalAs(UnmanagedType.U1)]
		override public bool	SupportsDirectToFileSerialization() {return true;}	// We can serialize direct to file, via serialization proxies, as needed


		override public SegmentType GetSegmentType() {
			return (SegmentType.ST_MOVIE);
		}


		override public IIRRelatedData GetDataInterface() {
			return (IIRRelatedData)this;
		}


		override public int GetIdentityPriority() {
			return (2);
		}


		/// <summary>
		/// Feeds the generator the w*h*2 bytes that follow the 48-byte segment header, without the
		/// header itself. When the dimensions are invalid it returns 5023 and feeds nothing.
		/// </summary>
		override public int FeedIdentityData(UUIDGenerator uuidGenerator)
		{
			if (!IsInitialized()) {
				return 5023;
			}
			
			byte* tDataDataPtr = ((IS2DataHost)this).GetIS2DataPtr();
			TI_FAMILY tiDeviceFamily = m_loader.GetDetectedTIDeviceFamily();

			uint irDataHeight;
			uint irDataWidth;
			T_DATA_FORMAT irDataFormat;
			uint tDataSegmentVer;

			irDataHeight = GetIRDataHeight();
			irDataWidth = GetIRDataWidth();
			irDataFormat = GetIRDataFormat();
			tDataSegmentVer = GetSegmentVer32();

			// No header for this one.
			return uuidGenerator.StartContinueGeneration(tDataDataPtr + 48/*_HEADERSIZE_*/, irDataWidth*irDataHeight*2);
		}


		/// <summary>
		/// If the host has no data yet, ownership of the block moves out of data into the host's
		/// cache, with offset and cookie set to zero. If the host already has data, the block stays
		/// in data. On failure err is left as passed in.
		/// </summary>
		override public int LoadFromTopLevelData(ClrMarshal.MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
		{
			DataSegment theDataSegment = (DataSegment) m_dataHost;
			if (null == ((IS2DataHost)this).GetIS2DataPtr())	{
				theDataSegment.m_cachedData.reset(data.release());
				theDataSegment.m_cachedDataOffset = 0;
				theDataSegment.m_cachedDataCookie	= 0;
			}
			if (IsLoadedDataValid()) {
				// Required tests passed.  Our job now is to set the error to zero and return the number of
				// bytes of thermal data loaded.
				err = 0;
				return	(int)((IS2DataHost)this).GetIS2DataSizeBytes();
			}
			else {
				// We're not a flavor of thermal data segment that we know about.
				return	-1;
			}
		}


		// A version 1 header (T_VIDEO_V1) with dimensions the frames can hold.
		[return: MarshalAs(UnmanagedType.U1)]
		protected override bool IsLoadedDataValid() {
			// The size check comes before headerSize is read, so a block shorter than the header
			// is rejected without reading past its end.
			T_VIDEO_V1*	pHeaderData = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
			return null != pHeaderData && ((IS2DataHost)this).GetIS2DataSizeBytes() >= GetTDataHeaderSize_V1()
				&& GetTDataHeaderSize_V1() == pHeaderData->headerSize && IsValidIRDataDims(pHeaderData->width, pHeaderData->height);
		}


		/// <summary>
		/// Writes the whole loaded block, header included. The value returned by Write is stored in
		/// err and treated as an error code: zero returns the full size and any other value returns
		/// -1. A null stream or a negative offset sets err to 87.
		/// </summary>
		override public int SerializeToFile(LibSupport1.BufferedIO outStream, int outStreamOffset, ref int err)
		{
			if	((null != outStream) && (outStreamOffset >= 0))	{
				if (!IsInitialized())	{
					err = 5023;
					return	-1;
				}
				((DataSegment)m_dataHost).m_loader.GetDataSerializer();
				int  serializationSize = (int) ((IS2DataHost)this).GetIS2DataSizeBytes();
				int bytesWritten = outStream.Write(((IS2DataHost)this).GetIS2DataPtr(), serializationSize, outStreamOffset, true);
				err = bytesWritten;
				return	 ( ( (0 == bytesWritten) ? (int)serializationSize : -1) );
			}
			else	{
				err = 87;
				return	-1;
			}
		}


		/// <summary>
		/// Width, height and pixel count are read straight from the header and are 0 when nothing
		/// is loaded.
		/// </summary>
		virtual public ushort GetIRDataWidth() {
			// Header detail, for the reference.  Subject to change, sensitive to segment version.
			T_VIDEO_V1*	pHeaderData = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
			return (pHeaderData != null) ? (ushort)pHeaderData->width : (ushort) 0;
		}


		virtual public ushort GetIRDataHeight() {
			T_VIDEO_V1*	pHeaderData = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
			return (pHeaderData != null) ? (ushort)pHeaderData->height : (ushort) 0;
		}


		/// <summary>
		/// Any loaded movie reports signed 16-bit Celsius, whatever the header fields contain.
		/// </summary>
		virtual public T_DATA_FORMAT GetIRDataFormat() {
			return ((IS2DataHost)this).GetIS2DataPtr() != null ? T_DATA_FORMAT.FMT_SINT16_CELSIUS : T_DATA_FORMAT.FMT_NONE;
		}


		virtual public uint GetPixelCount() {
			T_VIDEO_V1* pHeaderData = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
			return (pHeaderData != null) ? (uint)(pHeaderData->height * pHeaderData->width) : (uint) 0;
		}


		/// <summary>
		/// Dispatches on the header's compType: 0 takes the uncompressed path and any other value
		/// the compressed one. When no data is loaded it returns null and leaves err untouched.
		/// </summary>
		virtual public float* GetIRSensorDataPtrDirect(int frameIndex, ref int err)
		{
			float* retVal = null;
			T_VIDEO_V1*	pHeaderData = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
			if (null != pHeaderData)
			{
				if ((uint)0 == pHeaderData->compType)
				{
					retVal = GetIRSensorDataPtrDirect_uncompressed(frameIndex, ref err);
				}
				else
				{
					retVal = GetIRSensorDataPtrDirect_compressed(frameIndex, ref err);
				}
			}

			return retVal;
		}


		/// <summary>
		/// Copies one frame into destination as a 60-byte V2 header followed by shorts. The copy
		/// happens only when the frame is found and the image has at least 160*120 pixels, and only
		/// a 160 by 120 region is written.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		virtual public bool UpdateTemperatureDataSegment(TDataSegment destination, int frameIndex) {
			int		h, w;

			w = this.GetIRDataWidth();
			h = this.GetIRDataHeight();
			// Example: 160 by 120 gives 38400 pixel bytes and a destination size of 38460.
			uint srcDataDataSize = (uint)h*(uint)w*2;
			uint destDataDataSize = 60/*_HEADERSIZE_*/ + srcDataDataSize;
			IRData.T_DATA_HEADER_V2*	header = destination.InitHeaderDataPtr_V2(destDataDataSize);
			T_VIDEO_FRAME_V2*	srcFrame = GetFramePointer(frameIndex);
			if (null != header && null != srcFrame && (uint)w*(uint)h >= 160*120) {
				int err = 0;

				// Header detail, for the reference.  Subject to change, sensitive to segment version.
				T_VIDEO_V1*	srcHeader = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
				header->fileOffset = 0;
				header->width = srcHeader->width;
				header->height = srcHeader->height;
				header->bytesPerPixel = 1;
				header->rangeIndex = srcHeader->rangeIndex;
				header->temperatureDivisor = (uint)srcHeader->bestRawDiv;
				header->detectorTemperature = srcFrame->detectorTemperature;
				header->capturedEmissivity = srcHeader->emissivity;
				header->capturedTransmissionFactor = srcHeader->transmissionCoeff;
				header->capturedBackgroundTempC = srcHeader->bkgndTemp;
				header->capturedCompass = srcFrame->capturedCompass;
				header->heading = srcFrame->heading;
				header->cameraPitch = srcFrame->cameraPitch;
				GetPixelCount();
				// These are float Celsius values from the frame cache. If the pointer is null the
				// loop below does not run, and the method still returns true without writing any
				// pixels.
				float* anotherRawDataSrc = GetIRSensorDataPtrDirect(frameIndex, ref err);
				// Source is stored column by column, bottom row first; destination is row by row.
				short* st = (short*)((byte*)header + 60/*_HEADERSIZE_*/) + 119*160;
				uint px = 0;
				for (int col = 0; null != anotherRawDataSrc && col < 160; col++) {
					short* dt = st;
					for (int row = 0; row < 120; row++) {
						// Multiplying by the divisor restores the stored integer scale, and the
						// cast truncates toward zero.
						float raw = anotherRawDataSrc[px];
						*dt = (short)(int)(float)((float)(uint)header->temperatureDivisor * raw);
						px++;
						dt -= 160;
					}
					st++;
				}
				return true;
			}
			return false;
		}


		// Compressed frames need the Huffman decompressor, whose native half did not come with the
		// port (see HuffmanDecompressor): 50, not supported.
		virtual protected float* GetIRSensorDataPtrDirect_compressed(int frameIndex, ref int err)
		{
			// The compressed path always fails with err set to 50 and a null result.
			err = 50;
			return null;
		}

		/// <summary>
		/// Returns a pointer into a cached block. A later call that caches another frame may reuse
		/// the slot and reset its block, so the pointer should not be kept across such calls.
		/// </summary>
		virtual protected float* GetIRSensorDataPtrDirect_uncompressed(int frameIndex, ref int err)
		{
			float* retVal = null;

			T_VIDEO_V1*	pHeaderData = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
			if (null != pHeaderData)
			{
				// The lookup table is built here on first use, so GetFrameType and GetFramePointer
				// can use stored offsets.
				if (null == m_frameLookupTable)
				{
					ExtractFrameLookupTable(pHeaderData);
				}

				// First, check the cache.
				if (!((-1) != FindCachedFrameIndex(frameIndex)))
				{
					// Frame not in cache, decompress it and place it in the cache.
					short* rawData;
					float* frameCacheData;
					float divisor;
					uint columns;

					divisor = (float)pHeaderData->bestRawDiv;

					// The block holds one float per pixel. The fill below writes 160*120 floats,
					// and the pixel-count check further down keeps that within the block.
					MemoryBlock mb = MemoryBlock.New((uint)(GetPixelCount() << 2));   // sizeof(float)
					frameCacheData = (float*)mb.GetMemoryPtrDirect();

 					// We don't support other kinds of video frames yet.
					if (GetFrameType(frameIndex) != T_VIDEO_FRAME_TYPE.INT16_CT_TDATA) {
						// A frame of any other type returns null before anything is cached, and
						// err is left unchanged.
						return null;
					}

					T_VIDEO_FRAME_V2* pFrameData = this.GetFramePointer(frameIndex);
					// Pixel data starts after the frame's 60-byte header. If the frame cannot be
					// found, the data right after the segment header is used instead.
					byte* frameDataStart = pFrameData != null ? ((byte*)pFrameData + 60) : ((byte*)((IS2DataHost)this).GetIS2DataPtr() + 48/*_HEADERSIZE_*/);

					// Both checks must pass before the fixed-size unpack: the block must hold
					// 160*120 floats, and the frame must hold 160*120 shorts inside the loaded
					// data.
					if (GetPixelCount() < 160*120 ||
						!IsFrameInBuffer(frameDataStart - ((byte*)pHeaderData + 48/*_HEADERSIZE_*/), 160*120*2)) {
						return null;
					}

					// Each outer pass fills one column of 120 cache values. The inner loop takes
					// 10 source values per pass, spaced 160 shorts apart in descending address,
					// for 12 passes. rawData then moves one short forward to the next column.
					rawData = (short*)(frameDataStart + 37440);
					columns = 160;
					do {
						short* lineData = rawData;
						uint w = 12;
						do {
							frameCacheData[0] = (float)lineData[320]/divisor;
							frameCacheData[1] = (float)lineData[160]/divisor;
							frameCacheData[2] = (float)lineData[0]/divisor;
							frameCacheData[3] = (float)lineData[-160]/divisor;
							frameCacheData[4] = (float)lineData[-320]/divisor;
							frameCacheData[5] = (float)lineData[-480]/divisor;
							frameCacheData[6] = (float)lineData[-640]/divisor;
							frameCacheData[7] = (float)lineData[-800]/divisor;
							frameCacheData[8] = (float)lineData[-960]/divisor;
							frameCacheData[9] = (float)lineData[-1120]/divisor;
							// Stepping back 1600 shorts skips the 10 rows of 160 just read.
							lineData -= 1600;
							frameCacheData += 10;
						} while (--w > 0);
						rawData++;
					} while (--columns > 0);

					// CacheFrame takes the block into a slot, and the lookup below then returns
					// the frame from the cache.
					CacheFrame(frameIndex, mb);
				}

				{
					// Retrieve the data from the cache.
					FrameCacheEntry foundData = FindCachedFrame(frameIndex);
					if (null != foundData)
					{
						retVal = (float*)foundData.packedData.GetBlock().GetMemoryPtrDirect();
						err = 0;
					}
				}
			}
			else
			{
				// err is set to 13 when no data is loaded.
				err = 13;
			}

			return retVal;
		}


		protected TI_FAMILY	GetDetectedTIDeviceFamily() { return m_loader.GetDetectedTIDeviceFamily(); }
		/// <summary>
		/// The result depends only on the dimensions: width*height*2 bytes, for example 38400 for
		/// 160 by 120. The other parameters are not used.
		/// </summary>
		static protected uint GetSizeOfTDataInMemory(TI_FAMILY tiDeviceFamily, uint version, T_DATA_FORMAT irDataFormat, uint irDataWidth, uint irDataHeight) {
			uint retVal = (irDataWidth*irDataHeight*2);
			return retVal;
		}


		/// <summary>
		/// The first positive result is stored in m_sizeOfTDataInMemory and reused. A zero size (no
		/// data) is not stored, and 0xFFFFFFFF is returned instead.
		/// </summary>
		protected uint GetSizeOfTDataInMemory()	{
			if (m_sizeOfTDataInMemory > 0)
				return (uint)m_sizeOfTDataInMemory;
			uint size = GetSizeOfTDataInMemory(GetDetectedTIDeviceFamily(), GetSegmentVer32(), GetIRDataFormat(), GetIRDataWidth(), GetIRDataHeight());
			if ((int)size > 0) {
				m_sizeOfTDataInMemory = (int)size;
				return size;
			}
			return 0xFFFFFFFF;
		}


		/// <summary>
		/// Returns 0xFFFFFFFF unless headerSize is 48 and both dimensions pass the same tests as
		/// IsValidIRDataDims; otherwise it returns w*h*2+48, for example 38448 for 160 by 120.
		/// </summary>
		static protected uint GetWholeTDataSegment_MovieSerializationSize(TI_FAMILY tiDeviceFamily, uint version, uint headerSize, T_DATA_FORMAT irDataFormat, uint irDataWidth, uint irDataHeight) {
			return (headerSize <= 0 || headerSize != 48 ? 0xFFFFFFFF : (irDataWidth != 0 && irDataHeight != 0 && 0 == (irDataWidth%4) && 0 == (irDataHeight%4) && 0 == (irDataWidth&0xFFFF0000) && 0 == (irDataHeight&0xFFFF0000) ? (uint)(irDataWidth*irDataHeight*2+48) : 0xFFFFFFFF));
		}


		protected uint GetWholeTDataSegment_MovieSerializationSize()	{
			return GetWholeTDataSegment_MovieSerializationSize(GetDetectedTIDeviceFamily(), GetSegmentVer32(), GetTDataHeaderSize(), GetIRDataFormat(), GetIRDataWidth(), GetIRDataHeight());
		}

		static protected uint GetTDataHeaderSize_V1()	{ return 48/*_HEADERSIZE_*/; }

		static protected uint GetTDataHeaderSize() { return GetTDataHeaderSize_V1(); }

		/// <summary>
		/// Both dimensions must be non-zero multiples of 4 that fit in 16 bits.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		static protected bool IsValidIRDataDims(uint irDataWidth, uint irDataHeight) { return irDataWidth != 0 && irDataHeight != 0 && 0 == (irDataWidth%4) && 0 == (irDataHeight%4) && 0 == (irDataWidth&0xFFFF0000) && 0 == (irDataHeight&0xFFFF0000); }
		

		static protected uint GetTDataOnlySerializationSize(TI_FAMILY tiDeviceFamily, uint version, T_DATA_FORMAT irDataFormat, uint irDataWidth, uint irDataHeight) { return irDataWidth*irDataHeight*2; }


		/// <summary>
		/// Models the radiance the camera would measure. That is transmission times (emissivity
		/// times the target's radiance plus (1 - emissivity) times the background's radiance), plus
		/// (1 - transmission) times the radiance at a fixed 22 C atmosphere. Example: emissivity 1
		/// and transmission 1 give just the target's own radiance.
		/// </summary>
		virtual public float EnergyFromTempC(int frameIndex, float tempC_Target, float em_Orig, float bgTempC_Orig, float transmissionCoeff_Orig)
		{
			// If there is no data table, reinitialize it.
			if (null == m_TemperatureTable.GetBuffer())
			{
				InitTempTable();
			}

			T_VIDEO_V1*	pHeaderData = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());

			double emissivity = em_Orig;

			double	radiant_Background = Interpolate(m_TemperatureTable.GetBuffer(), m_EnergyTable.GetBuffer(), bgTempC_Orig);
			double	radiant_Atm = Interpolate(m_TemperatureTable.GetBuffer(), m_EnergyTable.GetBuffer(), 22f);
			double	radiant_FPA = Interpolate(m_TemperatureTable.GetBuffer(), m_EnergyTable.GetBuffer(), GetIRFPATempC(frameIndex));
			double	targetRadiantExitance = Interpolate(m_TemperatureTable.GetBuffer(), m_EnergyTable.GetBuffer(), tempC_Target);

			float	energy_Target = (float)(
				(targetRadiantExitance * (transmissionCoeff_Orig*emissivity)) +
				((1.0-emissivity) * transmissionCoeff_Orig * radiant_Background) + 
				((1.0 - transmissionCoeff_Orig) * (radiant_Atm)));

			return energy_Target;
		}


		/// <summary>
		/// Solves the EnergyFromTempC formula for the target radiance, then maps it back to Celsius
		/// through the tables with their roles swapped. em and transmissionCoeff must both be
		/// non-zero because their product is the divisor. Results are clamped to -70..1500 C by
		/// Interpolate.
		/// </summary>
		virtual public float TempCFromEnergy(int frameIndex, float energy_Target, float em, float bgTempC, float transmissionCoeff)
		{
			// If there is no data table, reinitialize it.
			if (null == m_TemperatureTable.GetBuffer())
			{
				InitTempTable();
			}

			((IS2DataHost)this).GetIS2DataPtr();
			float	centerTemp = bgTempC;

			double	radiant_Background = Interpolate(m_TemperatureTable.GetBuffer(), m_EnergyTable.GetBuffer(), centerTemp);
			double	radiant_Atm = Interpolate(m_TemperatureTable.GetBuffer(), m_EnergyTable.GetBuffer(), 22f);
			double	radiant_FPA = Interpolate(m_TemperatureTable.GetBuffer(), m_EnergyTable.GetBuffer(), GetIRFPATempC(frameIndex));
			float	targetRadiantExitance = (float)(
				(energy_Target - (1.0 - em) * transmissionCoeff * radiant_Background - (1.0 - transmissionCoeff) * radiant_Atm) /
				(em * transmissionCoeff));

			// The energy table serves as the x axis here; it is ascending only because radiance
			// rises with temperature across the table.
			float targetTempC = Interpolate(m_EnergyTable.GetBuffer(), m_TemperatureTable.GetBuffer(), targetRadiantExitance);

			return targetTempC;
		}


		virtual public float GetEmissivity() {
			T_VIDEO_V1*	pHeaderData = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
			return (pHeaderData != null) ? pHeaderData->emissivity : 0.0f;
		}


		virtual public float GetBgTempC() {
			T_VIDEO_V1*	pHeaderData = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
			// Returns -274.15 when nothing is loaded.
			return (pHeaderData != null) ? pHeaderData->bkgndTemp : -274.15f;
		}


		virtual public float GetTransmissionCorrectionCoefficient() {
			T_VIDEO_V1*	pHeaderData = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
			return (pHeaderData != null) ? pHeaderData->transmissionCoeff : 0.0f;
		}


		/// <summary>
		/// The setters write into the loaded header without a null check, so data must be loaded
		/// first. The change is made in the block itself, which SerializeToFile writes out.
		/// </summary>
		virtual public float SetEmissivity(float value) {
			T_VIDEO_V1*	pHeaderData = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
			pHeaderData->emissivity = value;
			return value;
		}


		virtual public float SetBgTempC(float value) {
			T_VIDEO_V1*	pHeaderData = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
			pHeaderData->bkgndTemp = value;
			return value;
		}


		virtual public float SetTransmissionCorrectionCoefficient(float value) {
			T_VIDEO_V1*	pHeaderData = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
			pHeaderData->transmissionCoeff = value;
			return value;
		}


		/// <summary>
		/// Humidity and distance do not apply to movies: the getters return fixed values and the
		/// setters store nothing.
		/// </summary>
		virtual public float GetHumidityPercent() { return 0; } // NA for movie, pt and non-temp data in general


		virtual public float SetHumidityPercent(int value) { return 0; } // NA for movie, pt and non-temp data in general
		

		virtual public float GetDistanceMeters() { return 0; } // NA for movie, pt and non-temp data in general


		virtual public float SetDistanceMeters(int value) { return 0; } // NA for movie, pt and non-temp data in general


		virtual public float GetHumidityTransmission() { return 1; } // NA for movie, pt and non-temp data in general


		/// <summary>
		/// Returns the frameTimeDeltaMS stored for the frame in the lookup table, building the
		/// table first if needed. Returns 0 for an index outside numFrames or when nothing is
		/// loaded.
		/// </summary>
		virtual public int GetMovieTimeOffsetInMilliseconds(int frameIndex) {
			int retVal = 0;
			T_VIDEO_V1*	pHeaderData = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
			if (null == m_frameLookupTable) {
				if (null != pHeaderData) {
					ExtractFrameLookupTable(pHeaderData);
				}
			}
			if (null != m_frameLookupTable && null != pHeaderData && (uint)frameIndex < pHeaderData->numFrames) {
				retVal = m_frameLookupTable[frameIndex].frameTimeDeltaMS;
			}
			return retVal;
		}


		// Gives destination (a segment without data yet, such as the backup of the original data) a
		// copy of this segment's data, then recomputes it with the given parameters.
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe bool CopyToAndCalculate(int frameIndex, IIRTemperatureData destination, float emissivity, float bgTempC, float transmissionFactor)
		{
			// destination must be an IS2DataHost to receive the bytes, and a TDataSegment_Movie
			// for the setters that Recalculate calls.
			IS2DataHost target = destination as IS2DataHost;
			byte* source = (byte*)((IS2DataHost)this).GetIS2DataPtr();
			if (null == target || null == source)
			{
				return false;
			}
			int err = 0;
			// The copy is a fresh block holding the whole segment. If destination has no data,
			// LoadFromTopLevelData takes the block out of the handle before the handle is
			// disposed. If destination already has data, it keeps its own.
			using (ClrMarshal.MemoryBlockHandle copy = new ClrMarshal.MemoryBlockHandle(MemoryBlock.NewCopyOfMemory(source, ((IS2DataHost)this).GetIS2DataSizeBytes())))
			{
				if (null == copy.GetBlock() || target.LoadFromTopLevelData(copy, false, ref err) < 0)
				{
					return false;
				}
			}
			// Recalculate reads pixels from this segment and writes the results into destination.
			return Recalculate(frameIndex, destination, emissivity, bgTempC, transmissionFactor);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		virtual public bool Recalculate(int frameIndex, IIRTemperatureData destination, float emissivity_new, float bgTempC_new, float transmissionFactor_new)
		{
			// Returns true without changing anything when the three new values equal the current
			// ones. It returns false only for a null destination.
			bool retVal = false;
			if (null != destination)
			{
				T_VIDEO_V1*	srcHeaderData = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
				((IS2DataHost)destination).GetIS2DataPtr();
				// The current values are read before the destination header changes, which matters
				// when destination is this same segment.
				float emissivity_curr = this.GetEmissivity();
				float transmissionCoeff_curr = this.GetTransmissionCorrectionCoefficient();
				float bgTempC_curr = this.GetBgTempC();

				if ((emissivity_curr != emissivity_new) ||
					(bgTempC_curr != bgTempC_new) ||
					(transmissionCoeff_curr != transmissionFactor_new))
				{
					//  Updating meta data, which specifies all surface variable measurements
					((TDataSegment_Movie)destination).SetBgTempC(bgTempC_new);
					((TDataSegment_Movie)destination).SetTransmissionCorrectionCoefficient(transmissionFactor_new);
					((TDataSegment_Movie)destination).SetEmissivity(emissivity_new);

					//  Update each pixel TrueTemperature based on previous measurement and new measurement (conversion between measurement and calculated environment)

					//  Pixel data is scaled by the divisor.  Need to apply divisor, then process.
					float	divisor = (float)srcHeaderData->bestRawDiv;
					// This is the byte distance from a destination pixel to the same pixel in this
					// segment, so the loop reads old values here while writing into destination.
					// It is 0 when both are the same segment.
					int offset = (int)((byte*)((IS2DataHost)this).GetIS2DataPtr() + 48/*_HEADERSIZE_*/ - (byte*)((IS2DataHost)destination).GetIS2DataPtr() - 48/*_HEADERSIZE_*/);
					short* destTemperatureFrame = (short*)((byte*)((IS2DataHost)destination).GetIS2DataPtr() + 48/*_HEADERSIZE_*/);

					float baseMDivisor = divisor;
					uint totalPixels = GetPixelCount();
					long pixelBytes = (long)totalPixels * 2;
					// If either block is too small to hold w*h shorts after the header, no pixel
					// is recalculated, although the header values have already been changed.
					if (48/*_HEADERSIZE_*/ + pixelBytes > (long)((IS2DataHost)this).GetIS2DataSizeBytes() ||
						48/*_HEADERSIZE_*/ + pixelBytes > (long)((IS2DataHost)destination).GetIS2DataSizeBytes())
					{
						totalPixels = 0;
					}
					for (uint px = 0; px < totalPixels; px++)
					{
						{
							//  Recalc each pixel.
							float currTemperature = ((float)*(short*)((byte*)destTemperatureFrame + offset))/baseMDivisor;
							float currEnergy = this.EnergyFromTempC(frameIndex, currTemperature, emissivity_curr, bgTempC_curr, transmissionCoeff_curr);

							float resultTemperature = this.TempCFromEnergy(frameIndex, currEnergy, emissivity_new, bgTempC_new, transmissionFactor_new);

							*destTemperatureFrame = (short)(int)((float)resultTemperature*baseMDivisor);
						}

						destTemperatureFrame++;
					}
				}
				retVal = true;
			}
			return retVal;
		}


		[return: MarshalAs(UnmanagedType.U1)]
		virtual public bool GetCompassReadingValid_ImageTypeSpecific(int frameIndex)
		{
			// Compass values come from the frame's own header. A frame that cannot be found reads
			// as not valid, with a bearing and pitch of -1.
			T_VIDEO_FRAME_V2*	pFrameData = GetFramePointer(frameIndex);
			if (null != pFrameData) {
				return pFrameData->capturedCompass != 0;
			}
			return false;
		}


		virtual public double GetCompassBearing_ImageTypeSpecific(int frameIndex)
		{
			T_VIDEO_FRAME_V2*	pFrameData = GetFramePointer(frameIndex);
			if (null != pFrameData) {
				return (double)pFrameData->heading;
			}
			return (double)(-1.0f);
		}


		virtual public double GetCompassPitch_ImageTypeSpecific(int frameIndex)
		{
			T_VIDEO_FRAME_V2*	pFrameData = GetFramePointer(frameIndex);
			if (null != pFrameData) {
				return (double)pFrameData->cameraPitch;
			}
			return (double)(-1.0f);
		}


		/// <summary>
		/// These three methods forward to the _ImageTypeSpecific versions.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		virtual public bool GetCompassReadingValid(int frameIndex)
		{
			return GetCompassReadingValid_ImageTypeSpecific(frameIndex);
		}


		virtual public double GetCompassBearing(int frameIndex)
		{
			return GetCompassBearing_ImageTypeSpecific(frameIndex);
		}


		virtual public double GetCompassPitch(int frameIndex)
		{
			return GetCompassPitch_ImageTypeSpecific(frameIndex);
		}
		

		/// <summary>
		/// Scans the cache slots in order and returns the index of the first slot holding
		/// frameIndex, or -1 if none does.
		/// </summary>
		protected int FindCachedFrameIndex(int frameIndex)
		{
			int err = 0;
			int retVal = -1;

			LibSupport1.FrameCacheList frameCache = m_frameCache.CurrentHandle();
			int frameCacheLength = frameCache.GetLength();
			if (0 < frameCacheLength)
			{
				int i = 0;
				while (true)
				{
					FrameCacheEntry entry = (FrameCacheEntry)frameCache.GetAt(i, ref err);
					if ((null != entry) && (frameIndex == entry.frameNum))
					{
						// Found it!
						retVal = i;
						break;
					}

					i++;
					if (i >= frameCacheLength)
						break;
				}
			}
			return retVal;
		}


		/// <summary>
		/// Uses the same scan as FindCachedFrameIndex but returns the entry itself, or null.
		/// </summary>
		protected FrameCacheEntry FindCachedFrame(int frameIndex)
		{
			int err = 0;
			FrameCacheEntry retVal = null;

			LibSupport1.FrameCacheList frameCache = m_frameCache.CurrentHandle();

			int frameCacheLength = frameCache.GetLength();
			if (0 < frameCacheLength)
			{
				int i = 0;
				while (true)
				{
					FrameCacheEntry entry = (FrameCacheEntry)frameCache.GetAt(i, ref err);
					if ((null != entry) && (frameIndex == entry.frameNum))
					{
						// Found it!
						retVal = entry;
						break;
					}

					i++;
					if (i >= frameCacheLength)
						break;
				}
			}
			return retVal;
		}


		// The slots CacheFrame fills and reuses: a few decoded frames (the count is a choice here;
		// the native one is not known).
		private static LibSupport1.FrameCacheList NewFrameCache()
		{
			// Four FrameCacheEntry slots are added up front, so CacheFrame only ever reuses slots
			// and never adds any.
			const int slots = 4;
			int err = 0;
			var cache = new LibSupport1.FrameCacheList(slots, slots, 0);
			for (int i = 0; i < slots; i++)
				cache.Add(new FrameCacheEntry(), ref err);
			return cache;
		}

		/// <summary>
		/// A slot whose frameNum is -1 ends the scan and is used. Otherwise the slot with the
		/// lowest frame number is replaced; for example, slots holding frames 5, 2, 9 and 7 send a
		/// new frame to slot 1. If frameIndex is already cached, its block is replaced and that
		/// slot's index is returned. In every other case -1 is returned, even though the frame was
		/// stored.
		/// </summary>
		protected int CacheFrame(int frameIndex, MemoryBlock frame)
		{
			int err = 0;
			int retVal = -1;
			int slot = -1;
			int youngest = 0;

			LibSupport1.FrameCacheList frameCache = m_frameCache.CurrentHandle();
			if (0 < frameCache.GetLength())
			{
				int u = 0;
				while (true)
				{
					FrameCacheEntry entry = (FrameCacheEntry) frameCache.GetAt(u, ref err);
					if (null != entry)
					{
						if (-1 == entry.frameNum)
						{
							slot = u;
							break;
						}

						FrameCacheEntry candidateEntry = (FrameCacheEntry) frameCache.GetAt(youngest, ref err);

						int entryFrameNum = entry.frameNum;
						// youngest moves to u only when this entry's frame number is lower than
						// that of the current pick.
						youngest = (entryFrameNum >= candidateEntry.frameNum ? youngest : u);

						if (frameIndex == entryFrameNum)
						{
							retVal = u;
							entry.packedData.reset(frame);
						}
					}
					u++;
					if (u >= frameCache.GetLength())
						break;
				}
				if (-1 != retVal)
					return retVal;
			}
			if (-1 == slot)
			{
				slot = youngest;
			}
			FrameCacheEntry entryToInit = (FrameCacheEntry) frameCache.GetAt(slot, ref err);
			entryToInit.frameNum = frameIndex;
			entryToInit.packedData.reset(frame);

			return retVal;
		}


		/// <summary>
		/// GetHeaderDataPtr_V1 and GetStoredPixelDataPtr_V1 return the header and the shorts that
		/// directly follow it.
		/// </summary>
		protected T_VIDEO_V1*	GetHeaderDataPtr_V1() {
			return (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
		}


		protected short* GetStoredPixelDataPtr_V1() {
			return (short*)((byte*)((IS2DataHost)this).GetIS2DataPtr() + 48/*_HEADERSIZE_*/);
		}


		/// <summary>
		/// Returns null for an index outside numFrames, for a frame header that does not fit in the
		/// data, or when the header found carries a fileFrameIndex other than frameIndex.
		/// </summary>
		protected T_VIDEO_FRAME_V2* GetFramePointer(int frameIndex)
		{
			T_VIDEO_FRAME_V2* retVal = null;
			T_VIDEO_V1*	pHeaderData = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
			if ((null != pHeaderData) && ((uint)pHeaderData->numFrames > (uint)frameIndex))
			{
				byte* frameBase = (byte*)pHeaderData + 48/*_HEADERSIZE_*/;
				long frameOffset = 0;
				// With the lookup table the stored offset is used directly. Without it, the chain
				// is walked from the first frame by nextFrameOffset until a header carries the
				// wanted index or the walk leaves the buffer.
				if (null != m_frameLookupTable)
				{
					frameOffset = m_frameLookupTable[frameIndex].filePositionOffset;
				}
				else
				{
					while (IsFrameInBuffer(frameOffset, 60) && ((T_VIDEO_FRAME_V2*)(frameBase + frameOffset))->fileFrameIndex != frameIndex)
					{
						frameOffset += ((T_VIDEO_FRAME_V2*)(frameBase + frameOffset))->nextFrameOffset;
					}
				}
				if (!IsFrameInBuffer(frameOffset, 60))
				{
					retVal = null;
				}
				else
				{
					retVal = (T_VIDEO_FRAME_V2*)(frameBase + frameOffset);
					if (retVal->fileFrameIndex != frameIndex)
					{
						retVal = null;
					}
				}
			}
			else
			{
				retVal = null;
			}
			return retVal;
		}


		/// <summary>
		/// Walks the frame chain and records, for each frame, its index, type, time delta and
		/// offset from the end of the segment header.
		/// </summary>
		protected void ExtractFrameLookupTable(T_VIDEO_V1* pHeaderData)
		{
			if (null != pHeaderData)
			{
				uint numFramesTotal = pHeaderData->numFrames;

				// Each entry takes 16 bytes. Counts above 268435455 would overflow the uint
				// product, so for those the size is set to 0xFFFFFFFF instead.
				uint sizeInBytes = numFramesTotal <= (uint)268435455 ? (uint)(numFramesTotal*16) : 0xFFFFFFFF;
				m_frameLookupTable = (FrameLookupEntry*)Marshal.AllocHGlobal(new IntPtr((long)sizeInBytes)).ToPointer();

				FrameLookupEntry* ft = m_frameLookupTable;
				T_VIDEO_FRAME_V2* frameData = (T_VIDEO_FRAME_V2*)((byte*)pHeaderData + 48/*_HEADERSIZE_*/);

				int frameOffsetBase = 0;
				uint numFrames = 0;
				if (0 < numFramesTotal)
				{
					while (true)
					{
						// When the next frame header would run past the data, the header's
						// numFrames is cut down to the frames recorded so far, which changes the
						// loaded block.
						if (!IsFrameInBuffer(frameOffsetBase, 60))
						{
							pHeaderData->numFrames = numFrames;
							break;
						}

						T_VIDEO_FRAME_TYPE frameType = (T_VIDEO_FRAME_TYPE)(frameData->frameType);
						// An unknown frame type also cuts numFrames to the frames before it. The
						// table is then freed and rebuilt with the smaller count, so the rebuild
						// stops before that frame. Example: numFrames 10 with an unknown type at
						// the seventh frame leaves numFrames at 6.
						if (T_VIDEO_FRAME_TYPE.INT16_CT != frameType &&
							T_VIDEO_FRAME_TYPE.INT16_CT_TDATA != frameType &&
							T_VIDEO_FRAME_TYPE.INT16_CT_AUDIO != frameType)
						{
							pHeaderData->numFrames = numFrames;
							Marshal.FreeHGlobal(new IntPtr(m_frameLookupTable));
							m_frameLookupTable = null;
							ExtractFrameLookupTable(pHeaderData);
							break;
						}

						ft->fileFrameIndex = frameData->fileFrameIndex;
						// In an uncompressed movie every entry is recorded as INT16_CT_TDATA,
						// whatever the frame header says, which lets
						// GetIRSensorDataPtrDirect_uncompressed accept it.
						ft->frameType = pHeaderData->compType != 0 ? frameData->frameType : (int)T_VIDEO_FRAME_TYPE.INT16_CT_TDATA;
						ft->frameTimeDeltaMS = (int)frameData->frameTimeDeltaMS;
						ft->filePositionOffset = frameOffsetBase;
						int nextFrameOffset = frameData->nextFrameOffset;
						frameOffsetBase += nextFrameOffset;
						frameData = (T_VIDEO_FRAME_V2*)((byte*)frameData + nextFrameOffset);
						ft++;
						// Stops after numFrames entries, reading the count afresh on each pass.
						if (++numFrames >= pHeaderData->numFrames)
							break;
					}
				}
			}
			GC.KeepAlive(this);
		}


		/// <summary>
		/// An out-of-range index is clamped to the last frame. With numFrames at 0 the index
		/// becomes -1, no frame is found and INT16_CT_TDATA is returned.
		/// </summary>
		protected T_VIDEO_FRAME_TYPE GetFrameType(int frameIndex)
		{
			uint numFrames;
			T_VIDEO_FRAME_TYPE retVal = T_VIDEO_FRAME_TYPE.INT16_CT_TDATA;	/* INT16_CT_TDATA is the default. */
			
			T_VIDEO_V1*	pHeaderData = (T_VIDEO_V1*)(((IS2DataHost)this).GetIS2DataPtr());
			if (null != pHeaderData)
			{
				numFrames = pHeaderData->numFrames;
				if ((uint)frameIndex >= numFrames)
					frameIndex = (int)(numFrames - 1);
			}

			if (null != m_frameLookupTable && null != pHeaderData && (uint)frameIndex < pHeaderData->numFrames)
			{
				retVal = (T_VIDEO_FRAME_TYPE)(m_frameLookupTable[frameIndex].frameType);
			}
			else
			{
				T_VIDEO_FRAME_V2*	pFrameData = GetFramePointer(frameIndex);
				if (null != pFrameData)
				{
					retVal = (T_VIDEO_FRAME_TYPE)(pFrameData->frameType);
				}
			}
			return retVal;
		}


		/// <summary>
		/// Returns the detector temperature from the frame header, or 0 if the frame cannot be
		/// found.
		/// </summary>
		protected virtual float GetIRFPATempC(int frameIndex)
		{
			T_VIDEO_FRAME_V2* pFrameData = GetFramePointer(frameIndex);
			return (pFrameData != null) ? pFrameData->detectorTemperature : 0.0f;
		}


		/// <summary>
		/// Nested finally blocks make each later step run even if an earlier one throws. The
		/// unmanaged lookup table is released only on the disposing path, through ReleaseFrameData.
		/// </summary>
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					ReleaseFrameData();
				}
				finally
				{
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
								try
								{
									((IDisposable)m_decompressor).Dispose();
								}
								finally
								{
									((IDisposable)m_frameCache).Dispose();
								}
							}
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
}
