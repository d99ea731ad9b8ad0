/*
 * Holds the raw IR sensor frame of a thermography file and serves it as 16-bit pixel data. A load
 * picks one of two header layouts by the device family the loader detected: Gladiator has a
 * 12-byte header of 16-bit fields, and Nemesis has a 24-byte header of 32-bit fields. The load
 * takes over the memory block and records where the pixels start. Pointer requests swap the pixels
 * in place into platform byte order when needed. Writing to a file swaps them back and rewrites
 * the header at the start of the same block. A sub-area definition, when set, makes the accessors
 * return a cropped copy that is built once and cached.
 */
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.LibSupport1;
using System;

namespace Selmetra.Thermography.IS2
{
	partial class PDataSegment : DataSegment, IIRSensorData
	{
		public PDataSegment(DemandLoad_Interface loader) : base(loader)
		{
			// The handle is created once and kept for the object's life, so the crop cache can be
			// tested and reset, and Dispose can release it, without null checks.
			m_availableDataBlock = new ClrMarshal.MemoryBlockHandle();
		}

		//DataSegment Methods
		protected internal override int GetSegmentSize(int fileOffset)
		{
			if(!IsInitialized())
				return 0;
			
			// This is the header plus pixel bytes for the loaded layout, or 0 before a load.
			return (int)GetWholePDataSegmentSerializationSize();
		}
		
		public override bool IsInitialized()
		{
			uint irSensorWidth;
			uint irSensorHeight;
			uint segmentVersion;
			
			irSensorHeight = m_irSensorHeight;
			irSensorWidth = m_irSensorWidth;
			
			if(irSensorWidth == 0 || irSensorHeight == 0)
				return false;
				
			// Each dimension must be a non-zero multiple of 4 that fits in 16 bits. ORing them
			// tests both at once: for 160|120 the low two bits are clear, while 162 would fail.
			if((((irSensorWidth | irSensorHeight) & 0x3) != 0 || ((irSensorWidth | irSensorHeight) & 0xFFFF0000) != 0)) 
				return false;
				
			segmentVersion = GetSegmentVer32();
			
			// A zero version from GetSegmentVer32 also counts as not loaded.
			if(segmentVersion == 0)
				return false;
			
			return true;
		}

		public override bool  SupportsDirectToFileSerialization()
		{
			return true;//We support it! ;)
		}

		public override SegmentType  GetSegmentType()
		{
			return SegmentType.ST_P_DATA;
		}

		public override IIRRelatedData GetDataInterface()
		{
			return this;
		}

		public override int GetIdentityPriority()
		{
			return 2;
		}

		//Pure Virtual Methods (User Must Implement Them)
		public override unsafe int FeedIdentityData(UUIDGenerator uuidGenerator)
		{
			// Identity is fed only from pixels still in their loaded byte order. Once a pointer
			// request has cleared the storage flag, this returns 5023.
			if(IsInitialized() && m_irSensorDataInStorageFormat)
			{
				uint identityDataLength;
				TI_FAMILY tiDeviceFamily;
				uint irDataWidth;
				IR_DATA_FORMAT irDataFormat;
				uint segmentVer;
				uint irDataHeight;
				byte * identityData;

				identityData = (byte *)m_cachedData.op_MemberSelection().GetMemoryPtrDirect() + m_cachedDataOffset;
				
				irDataHeight = m_irSensorHeight;//This is header value, not effective IR data height
				irDataWidth = m_irSensorWidth;
				irDataFormat = m_irDataFormat;
				segmentVer = GetSegmentVer32();
				tiDeviceFamily = m_loader.GetDetectedTIDeviceFamily();
				
				// Only the two known family/version pairs with user IR data give a length of
				// width*height*2. Any other combination passes UInt32.MaxValue to the generator.
				if(tiDeviceFamily == TI_FAMILY.GLADIATOR_TI_FAMILY && segmentVer == 1 && irDataFormat == IR_DATA_FORMAT.IRDF_USER_IR_DATA)
					identityDataLength = irDataHeight * irDataWidth * 2;
				else if(tiDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY && segmentVer == 2 && irDataFormat == IR_DATA_FORMAT.IRDF_USER_IR_DATA)
					identityDataLength = irDataHeight * irDataWidth * 2;
				else
					identityDataLength = UInt32.MaxValue;

				return uuidGenerator.StartContinueGeneration(identityData, identityDataLength);
			}

			return 5023;
		}

		public override unsafe int LoadFromTopLevelData(ClrMarshal.MemoryBlockHandle data, bool reload, ref int err)
		{
			int blockSize = (int)data.op_MemberSelection().GetNumAllocatedBytes();
			void * memPtr = data.op_MemberSelection().GetMemoryPtrDirect();
			uint minHeaderSize = GetMinPossiblePDataHeaderSize();
			int totalSize;
			
			err = 0;//No error
			
			if(blockSize <= 0)
			{
				err = 13;
				return -1;
			}

			// The smaller of the two header sizes, 12, is the floor here; each family loader then
			// applies its own header size.
			if(blockSize <= (int)minHeaderSize)
			{
				err = 13;
				return -1;
			}

			TI_FAMILY tiDeviceFamily = m_loader.GetDetectedTIDeviceFamily();
			if(tiDeviceFamily == TI_FAMILY.GLADIATOR_TI_FAMILY)
				totalSize = LoadGladiatorTIFamilyPData(data, reload, ref err);
			else if(tiDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY)
				totalSize = LoadNemesisTIFamilyPData(data, reload, ref err);
			else
			{
				err = 13;
				return -1;
			}
			
			// A loader that set an error and one that returned a non-positive size both end as -1.
			if(err != 0)
				return -1;
			
			if(totalSize <= 0)
				return -1;
			
			err = 0;
			return totalSize;
		}

		public override int SerializeToFile(BufferedIO outStream, int outStreamOffset, ref int err)
		{
			// The error is 87 for a null stream or a negative offset, 5023 before a load, and 50
			// for an unknown family.
			if(outStream == null || outStreamOffset < 0)
			{
				err = 87;
				return -1;
			}
			
			if(!IsInitialized())
			{
				err = 5023;
				return -1;
			}
			
			//Are we GLADIATOR TI family?
			TI_FAMILY tiDeviceFamily = m_loader.GetDetectedTIDeviceFamily();
			if(tiDeviceFamily == TI_FAMILY.GLADIATOR_TI_FAMILY)
				return SerializeToFileGladiatorTIFamilyPData(outStream, outStreamOffset, ref err);
			else if(tiDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY)
				return SerializeToFileNemesisTIFamilyPData(outStream, outStreamOffset, ref err);
			else
			{
				err = 50;
				return -1;
			}
		}

		//IIrSensorData Members
		public virtual ushort GetIRDataWidth()
		{
			// With a sub-area set, the dimensions are those of the cropped view rather than the
			// full sensor.
			ICameraAvailableIRData cameraAvailableIRData = m_availableIRData;
			if(null != cameraAvailableIRData)
				return cameraAvailableIRData.GetEffectiveWidth();
			
			return m_irSensorWidth;
		}

		public virtual ushort GetIRDataHeight()
		{
			ICameraAvailableIRData cameraAvailableIRData = m_availableIRData;
			if(null != cameraAvailableIRData)
				return cameraAvailableIRData.GetEffectiveHeight();
			
			return m_irSensorHeight;
		}

		public virtual unsafe short * GetIRSensorDataPtrDirect(int frameIndex, ref int err)
		{
			short * irSensorData = null;
			short * retVal = null;
			
			// Fetching the full frame first also swaps it into platform order, which the crop copy
			// relies on.
			irSensorData = GetIRSensorDataPtrDirect_FullField(frameIndex, ref err);
			if(irSensorData == null)
				return retVal;
			
			if(m_availableIRData == null)
				retVal = irSensorData;
			else
			{
				// The cropped copy is built once and reused on later calls; replacing the sub-area
				// definition or loading new data discards it so it is rebuilt.
				if(m_availableDataBlock.GetBlock() == null)
				{
					int upperLeftX = m_availableIRData.GetUpperLeft_X();
					int upperLeftY = m_availableIRData.GetUpperLeft_Y();
					int lowerRightX = m_availableIRData.GetLowerRight_X();
					int lowerRightY = m_availableIRData.GetLowerRight_Y();
					
					// The rectangle must lie inside the sensor, and its inclusive area must fit in
					// GetPixelCount entries, because the copy is written into a block of that
					// size. The area is computed in long so the product cannot overflow int.
					if(upperLeftX < 0 || upperLeftY < 0 || lowerRightX < upperLeftX || lowerRightY < upperLeftY ||
						lowerRightX >= (int)m_irSensorWidth || lowerRightY >= (int)m_irSensorHeight ||
						(long)(lowerRightX - upperLeftX + 1) * (long)(lowerRightY - upperLeftY + 1) > (long)m_availableIRData.GetPixelCount())
					{
						err = 13;
						return null;
					}
					
					int nbytes = (int)m_availableIRData.GetPixelCount() * 2;
					m_availableDataBlock.reset(MemoryBlock.New((uint)nbytes));
					ushort * block = (ushort*)m_availableDataBlock.op_MemberSelection().GetMemoryPtrDirect();
					
					int blockOffset = 0;
					
					// This is a row-major copy of the inclusive rectangle. Example: upper-left
					// (2,1) and lower-right (5,3) on an 8-wide sensor copy 3 rows of 4 pixels, the
					// first from index 8*1+2 = 10.
					for(int ir_y = m_availableIRData.GetUpperLeft_Y(); ir_y <= m_availableIRData.GetLowerRight_Y(); ++ir_y)
					{
						for(int ir_x = m_availableIRData.GetUpperLeft_X(); ir_x <= m_availableIRData.GetLowerRight_X(); ++ir_x)
						{
							block[blockOffset] = (ushort)irSensorData[m_irSensorWidth * ir_y + ir_x];
							blockOffset += 1;
						}
					}
				}
				
				// On later calls the cached copy is returned as it is, without reading the full
				// frame again.
				retVal = (short*)m_availableDataBlock.op_MemberSelection().GetMemoryPtrDirect();
			}
			
			err = 0;
			return retVal;
		}

		//Legacy Methods For Backward Compatibility (GetIRSensorDataPtrDirect method should be called instead)
		public unsafe short * GetPDataPtrDirect(int frameIndex, ref int err)
		{
			return GetIRSensorDataPtrDirect(frameIndex, ref err);//Redirect to the new method
		}


		//Public Methods
		/// <summary>
		/// Sets the sub-area of the sensor that the IR data accessors return.
		/// </summary>
		public virtual void SetAreaSubsetDefinition(ICameraAvailableIRData subsetSegment)
		{
			m_availableIRData = subsetSegment;
			// Dropping the held block forces the next pointer request to rebuild the crop from the
			// new definition.
			m_availableDataBlock.reset(null);
		}

		//Extra Protected Methods (Not Part of New IIRSensorData Interface)
		protected unsafe short * GetIRSensorDataPtrDirect_FullField(int frameIndex, ref int err)
		{
			if(!IsInitialized())
			{
				err = 5023;
				return null;
			}
						
			// A pointer handed out earlier points at these same bytes. After a save swaps them
			// back to storage order, the pointer's contents stay in that order until the next
			// request.
			ChangePDataFormat(false);
			err = 0;
			return (short *)((byte*)(m_cachedData.op_MemberSelection().GetMemoryPtrDirect()) + m_cachedDataOffset);
		}

		protected unsafe int LoadGladiatorTIFamilyPData(ClrMarshal.MemoryBlockHandle data, bool reload, ref int err)
		{		
			byte * topMemBlockPtr = (byte*)data.op_MemberSelection().GetMemoryPtrDirect();
			int expectedTotalSize;
			ushort irSensorWidth;
			ushort irSensorHeight;
			ushort pixelSize;
			float scaleFactor;
			int allocBlockSize = (int)data.op_MemberSelection().GetNumAllocatedBytes();
			uint minHeaderSize = GetMinPossiblePDataHeaderSize(TI_FAMILY.GLADIATOR_TI_FAMILY);//If header size check passed the supplied data block is good for be flagged as PDataSegment (hopefully)
			int pDataSectionOffset = 12;

			
			err = 0;//No error
			
			// This layout is read only through a serializer that is not little-endian, and its
			// pixels are marked big-endian below.
			if(m_loader.GetDataSerializer().IsLittleEndianSerializer())
			{
				err = 13;
				return -1;
			}
			
			if(allocBlockSize <= (int)minHeaderSize)
			{
				err = 13;
				return -1;
			}
			
			//First check out the segment version
			ushort version = m_loader.GetDataSerializer().U16FromBuffer(topMemBlockPtr, 0);
			if(version != 1)
			{
				err = 13;
				return -1;
			}
			
			irSensorHeight = m_loader.GetDataSerializer().U16FromBuffer(topMemBlockPtr, 2);
			irSensorWidth = m_loader.GetDataSerializer().U16FromBuffer(topMemBlockPtr, 4);
			
			// The shared helper validates the dimensions and the header size. A rejected
			// combination gives UInt32.MaxValue, which the int cast turns into -1, so the check
			// below catches it.
			expectedTotalSize = (int)GetWholePDataSegmentSerializationSize(TI_FAMILY.GLADIATOR_TI_FAMILY, (uint)1/*version_1*/, (uint)12/*gladiator*/, IR_DATA_FORMAT.IRDF_USER_IR_DATA, (uint)irSensorWidth, (uint)irSensorHeight);
			if(expectedTotalSize <= 0 || expectedTotalSize > allocBlockSize)
			{
				err = 13;
				return -1;
			}
			
			pixelSize = m_loader.GetDataSerializer().U16FromBuffer(topMemBlockPtr, 6);
			if(pixelSize != 16)
			{
				err = 13;
				return -1;
			}
			
			// The four bytes at offset 8 hold a float scale factor, which is stored in
			// m_scaleFactor and written back on save.
			scaleFactor = m_loader.GetDataSerializer().FloatFromBuffer(topMemBlockPtr, 8);
			
			// Example: 160x120 gives 12 + 38400 = 38412 bytes, the count returned to the caller.
			expectedTotalSize = 12 + irSensorWidth*irSensorHeight*2;
			pDataSectionOffset = 12;

			if(expectedTotalSize <= 0)
			{
				err = 13;
				return -1;
			}
			
			m_dataIsInBigEndianFormat = true;
			
			m_irSensorDataInStorageFormat = true;
			
			m_irDataFormat = IR_DATA_FORMAT.IRDF_USER_IR_DATA;
			
			m_segmentVersion = 1;
			m_irSensorWidth = irSensorWidth;
			m_irSensorHeight = irSensorHeight;
			m_scaleFactor = scaleFactor;
			
			// Ownership of the caller's block passes to the segment, and any crop built from
			// earlier data is dropped.
			m_cachedData.reset(data.release());
			m_availableDataBlock.reset(null);
			m_cachedDataOffset = pDataSectionOffset;
			m_cachedDataCookie = 0;
			
			err = 0;//No error
			
			return expectedTotalSize;
		}

		// The writers of the two layouts the loaders read: the header rewritten from the fields at
		// the start of the held block, followed by the pixels in storage byte order. They return
		// the bytes written, or -1 with the writer's error.
		protected unsafe int SerializeToFileGladiatorTIFamilyPData(BufferedIO outStream, int outStreamOffset, ref int err)
		{
			// The pixels must be back in storage byte order before the block is written, because
			// the write copies the held bytes as they are.
			ChangePDataFormat(true);
			DataSerializer serializer = m_loader.GetDataSerializer();
			byte* block = (byte*)m_cachedData.op_MemberSelection().GetMemoryPtrDirect();
			int size = 12 + m_irSensorWidth * m_irSensorHeight * 2;
			// The header is rebuilt over the first bytes of the held block, where the loader found
			// it, so the block matches the file layout.
			serializer.U16ToBuffer(block, 0, 1);
			serializer.U16ToBuffer(block, 2, m_irSensorHeight);
			serializer.U16ToBuffer(block, 4, m_irSensorWidth);
			serializer.U16ToBuffer(block, 6, 16);
			serializer.FloatToBuffer(block, 8, m_scaleFactor);
			return WritePDataBlock(outStream, block, size, outStreamOffset, ref err);
		}

		protected unsafe int SerializeToFileNemesisTIFamilyPData(BufferedIO outStream, int outStreamOffset, ref int err)
		{
			ChangePDataFormat(true);
			DataSerializer serializer = m_loader.GetDataSerializer();
			byte* block = (byte*)m_cachedData.op_MemberSelection().GetMemoryPtrDirect();
			// This is a 24-byte header followed by the pixels; for example, 320x240 writes 24 +
			// 153600 = 153624 bytes.
			int size = 24 + m_irSensorWidth * m_irSensorHeight * 2;
			serializer.U32ToBuffer(block, 0, 2);
			serializer.U32ToBuffer(block, 4, 24);
			// The byte-order flag read at load is written back unchanged, so it still describes
			// the stored pixels.
			serializer.U32ToBuffer(block, 8, m_dataIsInBigEndianFormat ? 1u : 0u);
			serializer.U32ToBuffer(block, 12, m_irSensorWidth);
			serializer.U32ToBuffer(block, 16, m_irSensorHeight);
			serializer.S32ToBuffer(block, 20, (int)m_irDataFormat);
			return WritePDataBlock(outStream, block, size, outStreamOffset, ref err);
		}

		private unsafe int WritePDataBlock(BufferedIO outStream, byte* block, int size, int outStreamOffset, ref int err)
		{
			// Any non-zero result from Write is passed on in err.
			err = outStream.Write(block, size, outStreamOffset, true);
			return err == 0 ? size : -1;
		}

		protected unsafe int LoadNemesisTIFamilyPData(ClrMarshal.MemoryBlockHandle data, bool reload, ref int err)
		{
			byte * topMemBlockPtr = (byte*)data.op_MemberSelection().GetMemoryPtrDirect();
			int expectedTotalSize;
			uint irDataHeight;
			uint irDataWidth;
			int irDataFormat;
			int allocBlockSize = (int)data.op_MemberSelection().GetNumAllocatedBytes();
			uint minHeaderSize = GetMinPossiblePDataHeaderSize(TI_FAMILY.NEMESIS_TI_FAMILY);//If header size check passed the supplied data block is good for be flagged as PDataSegment (hopefully)
			int pDataSectionOffset = 24;
			
			err = 0;//No error
			
			if(allocBlockSize <= (int)minHeaderSize)
			{
				err = 13;
				return -1;
			}
			
			//First check out the segment version
			uint segmentVer = m_loader.GetDataSerializer().U32FromBuffer(topMemBlockPtr, 0);
			// All Nemesis header fields are 32-bit: version 2 at offset 0, header size 24 at 4,
			// byte-order flag at 8, width at 12, height at 16 and data format at 20.
			if(segmentVer != 2)
			{
				err = 13;
				return -1;
			}
			
			uint headerSize = m_loader.GetDataSerializer().U32FromBuffer(topMemBlockPtr, 4);
			if(headerSize != 24)
			{
				err = 13;
				return -1;
			}

			uint bigendian = m_loader.GetDataSerializer().U32FromBuffer(topMemBlockPtr, 8);
			irDataWidth = m_loader.GetDataSerializer().U32FromBuffer(topMemBlockPtr, 12);
			irDataHeight = m_loader.GetDataSerializer().U32FromBuffer(topMemBlockPtr, 16);
			irDataFormat = m_loader.GetDataSerializer().S32FromBuffer(topMemBlockPtr, 20);
			// The helper rejects a width or height above 16 bits, which keeps the later ushort
			// casts lossless.
			expectedTotalSize = (int)GetWholePDataSegmentSerializationSize(TI_FAMILY.NEMESIS_TI_FAMILY, (uint)2/*version_2*/, (uint)24/*nemesis*/, (IR_DATA_FORMAT)irDataFormat, irDataWidth, irDataHeight);
			if((expectedTotalSize <= 0) || (expectedTotalSize > allocBlockSize))
			{
				err = 13;
				return -1;
			}

			if(irDataFormat != (int)IR_DATA_FORMAT.IRDF_USER_IR_DATA)
			{
				err = 13;
				return -1;
			}

			// Unlike Gladiator, either byte order is accepted here; any non-zero flag means
			// big-endian.
			if(bigendian == 0)
				m_dataIsInBigEndianFormat = false;
			else
				m_dataIsInBigEndianFormat = true;
			
			m_irSensorDataInStorageFormat = true;

			m_irDataFormat = IR_DATA_FORMAT.IRDF_USER_IR_DATA;
			
			m_segmentVersion = 2;
			m_irSensorWidth = (ushort)irDataWidth;
			m_irSensorHeight = (ushort)irDataHeight;
			
			m_cachedData.reset(data.release());
			m_availableDataBlock.reset(null);
			m_cachedDataOffset = pDataSectionOffset;
			m_cachedDataCookie = 0;
			
			err = 0;//No error
			
			return expectedTotalSize;
		}

		/// <summary>
		/// Gives the pixel bytes for a family/version/format combination, or UInt32.MaxValue for
		/// any combination this segment cannot hold.
		/// </summary>
		protected static uint GetSizeOfPDataInMemory(TI_FAMILY tiDeviceFamily, uint version, IR_DATA_FORMAT irDataFormat, uint irDataWidth, uint irDataHeight)
		{
			uint sizeOfPDataInMemory;
			if(tiDeviceFamily == TI_FAMILY.GLADIATOR_TI_FAMILY && version == 1 && irDataFormat == IR_DATA_FORMAT.IRDF_USER_IR_DATA)
				sizeOfPDataInMemory = irDataWidth * irDataHeight * 2;
			else if(tiDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY && version == 2 && irDataFormat == IR_DATA_FORMAT.IRDF_USER_IR_DATA)
				sizeOfPDataInMemory = irDataWidth * irDataHeight * 2;
			else
				sizeOfPDataInMemory = UInt32.MaxValue;
			
			return sizeOfPDataInMemory;
		}

		protected uint GetSizeOfPDataInMemory()
		{
			// Once a positive value is cached, later calls return it without recomputing from the
			// dimensions or the sub-area.
			if(m_sizeOfPDataInMemory > 0)
				return (uint)m_sizeOfPDataInMemory;
			
			uint sizeOfPDataInMemory = 0;
			
			TI_FAMILY tiDeviceFamily = m_loader.GetDetectedTIDeviceFamily();
			// These are the effective dimensions, so with a sub-area set the result is the cropped
			// size.
			uint irDataHeight = GetIRDataHeight();
			uint irDataWidth = GetIRDataWidth();
			uint version = GetSegmentVer32();
			IR_DATA_FORMAT irDataFormat = m_irDataFormat;
			
			bool calculationSuccessful = false;
			
			if(tiDeviceFamily == TI_FAMILY.GLADIATOR_TI_FAMILY && version == 1 && irDataFormat == IR_DATA_FORMAT.IRDF_USER_IR_DATA)
			{
				sizeOfPDataInMemory = irDataHeight * irDataWidth * 2;
				calculationSuccessful = true;
			}
			else if(tiDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY && version == 2 && irDataFormat == IR_DATA_FORMAT.IRDF_USER_IR_DATA)
			{
				sizeOfPDataInMemory = irDataHeight * irDataWidth * 2;
				calculationSuccessful = true;
			}
		
			if(!calculationSuccessful)
				return UInt32.MaxValue;
			
			// Rejects any result whose int view is not positive, that is zero or 2^31 and above.
			if((int)sizeOfPDataInMemory <= 0)
				return UInt32.MaxValue;

			m_sizeOfPDataInMemory = (int)sizeOfPDataInMemory;
			
			return sizeOfPDataInMemory;
		}
		
		protected static uint GetWholePDataSegmentSerializationSize(
			TI_FAMILY tiDeviceFamily,
			uint version,
			uint headerSize,
			IR_DATA_FORMAT irDataFormat,
			uint irDataWidth,
			uint irDataHeight)
		{
			// The int view turns the UInt32.MaxValue sentinel from header-size lookups into -1, so
			// an unknown layout is rejected here.
			if((int)headerSize <= 0)
				return UInt32.MaxValue;
				
			uint validHeaderSize;
			uint dataSegmentMemorySize;
			
			if(tiDeviceFamily == TI_FAMILY.GLADIATOR_TI_FAMILY && version == 1)
				validHeaderSize = 12;
			else if(tiDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY && version == 2)
				validHeaderSize = 24;
			else
				validHeaderSize = UInt32.MaxValue;
			
			// The header size passed in must equal the one for this family and version: 12 for
			// Gladiator version 1, or 24 for Nemesis version 2.
			if(headerSize != validHeaderSize)
				return UInt32.MaxValue;
			
			if(irDataWidth == 0 || irDataHeight == 0)
				return UInt32.MaxValue;
				
			// This is the same dimension rule as in IsInitialized.
			if((((irDataWidth | irDataHeight) & 0x3) != 0) || (((irDataWidth | irDataHeight) & 0xFFFF0000) != 0))
				return UInt32.MaxValue;

			if(tiDeviceFamily == TI_FAMILY.GLADIATOR_TI_FAMILY && version == 1 && irDataFormat == IR_DATA_FORMAT.IRDF_USER_IR_DATA)
				dataSegmentMemorySize = irDataWidth * irDataHeight * 2;
			else if(tiDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY && version == 2 && irDataFormat == IR_DATA_FORMAT.IRDF_USER_IR_DATA)
				dataSegmentMemorySize = irDataWidth * irDataHeight * 2;
			else
				return UInt32.MaxValue;

			if((int)dataSegmentMemorySize <= 0)
				return UInt32.MaxValue;

			// Example: Nemesis version 2 at 640x480 gives 614400 + 24 = 614424.
			if(tiDeviceFamily == TI_FAMILY.GLADIATOR_TI_FAMILY && version == 1)
				return dataSegmentMemorySize + 12;
			else if(tiDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY && version == 2)
				return dataSegmentMemorySize + 24;
			
			return UInt32.MaxValue;
		}
		
		protected uint GetWholePDataSegmentSerializationSize()
		{
			TI_FAMILY tiDeviceFamily = m_loader.GetDetectedTIDeviceFamily();
			uint version = GetSegmentVer32();
			uint headerSize;
			
			if(tiDeviceFamily == TI_FAMILY.GLADIATOR_TI_FAMILY && version == 1)
				headerSize = 12;
			else if(tiDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY && version == 2)
				headerSize = 24;
			else
				headerSize = UInt32.MaxValue;

			// Passes the header size for the detected family. An unknown family gives
			// UInt32.MaxValue, which the helper rejects.
			return GetWholePDataSegmentSerializationSize(tiDeviceFamily, GetSegmentVer32(), headerSize, m_irDataFormat, (uint)m_irSensorWidth, (uint)m_irSensorHeight);
		}

		protected void ChangePDataFormat(bool storageFormatRequired)
		{
			// The flag always follows the request, but bytes are swapped only when their stored
			// order differs from the platform's. For example, big-endian Gladiator data on a
			// little-endian platform is swapped on the first pointer request and swapped back
			// before a save.
			if(m_irSensorDataInStorageFormat != storageFormatRequired)
			{
				m_irSensorDataInStorageFormat = storageFormatRequired;

				TI_FAMILY tiDeviceFamily = m_loader.GetDetectedTIDeviceFamily();
				if(tiDeviceFamily == TI_FAMILY.GLADIATOR_TI_FAMILY)
				{
					if(m_irDataFormat == IR_DATA_FORMAT.IRDF_USER_IR_DATA)
					{
						Boolean bufferIsBigEndian = m_dataIsInBigEndianFormat;
						Boolean targetMemoryIsBigEndian = !DataSerializer.IsLittleEndianPlatform();
						if(bufferIsBigEndian != targetMemoryIsBigEndian)
						{
							uint offset = (uint)m_cachedDataOffset;
							m_cachedData.op_MemberSelection().SwapUShortsInplaceStartingAtInternalOffset(offset);
						}
					}
				}
				else if(tiDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY)
				{
					if(m_irDataFormat == IR_DATA_FORMAT.IRDF_USER_IR_DATA)
					{
						Boolean bufferIsBigEndian = m_dataIsInBigEndianFormat;
						Boolean targetMemoryIsBigEndian = !DataSerializer.IsLittleEndianPlatform();
						if(bufferIsBigEndian != targetMemoryIsBigEndian)
						{
							uint offset = (uint)m_cachedDataOffset;
							m_cachedData.op_MemberSelection().SwapUShortsInplaceStartingAtInternalOffset(offset);
						}					
					}
				}
			}
		}

		protected static uint GetPDataHeaderSize_V1()
		{
			return 12;
		}

		protected static uint GetPDataHeaderSize_V2()
		{
			return 24;
		}

		protected static uint GetPDataHeaderSize(TI_FAMILY tiDeviceFamily, uint version)
		{
			if(tiDeviceFamily == TI_FAMILY.GLADIATOR_TI_FAMILY && version == 1)
				return 12;
			else if(tiDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY && version == 2)
				return 24;

			return UInt32.MaxValue;
		}

		protected static uint GetMinPossiblePDataHeaderSize()
		{
			// Returns 12, the Gladiator header, because it is the smaller of the two.
			return Math.Min(GetMinPossiblePDataHeaderSize(TI_FAMILY.GLADIATOR_TI_FAMILY), GetMinPossiblePDataHeaderSize(TI_FAMILY.NEMESIS_TI_FAMILY));
		}

		protected static uint GetMinPossiblePDataHeaderSize(TI_FAMILY tiDeviceFamily)
		{
			if(tiDeviceFamily == TI_FAMILY.GLADIATOR_TI_FAMILY)
				return GetPDataHeaderSize(TI_FAMILY.GLADIATOR_TI_FAMILY, 1u);
			else if(tiDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY)
				return GetPDataHeaderSize(TI_FAMILY.NEMESIS_TI_FAMILY, 2u);

			return UInt32.MaxValue;
		}
		
		/// <summary>
		/// Applies the same rule as IsInitialized and the size helper: non-zero multiples of 4 that
		/// fit in 16 bits.
		/// </summary>
		protected static bool IsValidIRDataDims(uint irDataWidth, uint irDataHeight)
		{
			//A zero width or height is invalid data as well
			if(irDataWidth == 0 || irDataHeight == 0)
				return false;

			if((((irDataWidth | irDataHeight) & 0x3) != 0) || (((irDataWidth | irDataHeight) & 0xFFFF0000) != 0))
				return false;
			
			return true;
		}
		
		/// <summary>
		/// Gives the pixel bytes only, without the header, or UInt32.MaxValue for unsupported
		/// combinations.
		/// </summary>
		protected static uint GetPDataOnlySerializationSize(TI_FAMILY tiDeviceFamily, uint version, IR_DATA_FORMAT irDataFormat, uint irDataWidth, uint irDataHeight)
		{
			if(tiDeviceFamily == TI_FAMILY.GLADIATOR_TI_FAMILY && version == 1 && irDataFormat == IR_DATA_FORMAT.IRDF_USER_IR_DATA)
				return irDataWidth * irDataHeight * 2;
			else if(tiDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY && version == 2 && irDataFormat == IR_DATA_FORMAT.IRDF_USER_IR_DATA)
				return irDataWidth * irDataHeight * 2;
			
			return UInt32.MaxValue;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				//Cleanup all unmanaged native AND managed DotNET resources...
				try
				{
					// The crop block is released in finally, so it is freed even if the base
					// cleanup throws.
					base.Dispose(true);
				}
				finally
				{
					//To ensure improved GC-ability the big memory block m_availableDataBlock is explicitly de-allocated
					IDisposable disposable = m_availableDataBlock;
					disposable.Dispose();
				}
			}
			else
			{
				//Cleanup only the unmanaged native resources...
				base.Dispose(false);
			}
		}

		
		//Data Members
		protected bool m_dataIsInBigEndianFormat;//NOTE: Nemesis TI Family allows this to be false as well
		/// <summary>
		/// True while the pixels are in their loaded byte order; false after a pointer request has
		/// put them in platform order.
		/// </summary>
		protected bool m_irSensorDataInStorageFormat;
		protected IR_DATA_FORMAT m_irDataFormat;
		protected int m_sizeOfPDataInMemory;//Written when method GetSizeOfPDataInMemory() is called for the first time
		protected ushort m_irSensorWidth;
		protected ushort m_irSensorHeight;
		protected float m_scaleFactor;
		
		/// <summary>
		/// When this is null, the accessors return the full sensor frame.
		/// </summary>
		protected ICameraAvailableIRData m_availableIRData;
		protected readonly ClrMarshal.MemoryBlockHandle m_availableDataBlock;//NOTE: Important to be read-only/non-mutable!
	}
}
