/*
 * Reads and serves the visible-light image of a Gladiator segment: a fixed 640x480 frame of 16-bit
 * RGB565 pixels after a small header. LoadFromTopLevelData checks the header, takes over the
 * caller's memory block and records where the pixels start. GetImageDataRGB565Direct and
 * GetImageDataPtrDirect then hand out a pointer into that same block. Pixels stay in their loaded
 * byte order until the first pointer request, which swaps each 16-bit value in place and clears
 * m_vlDataInStorageFormat so later requests skip the swap.
 */
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2
{
	/// <summary>
	/// Gladiator control image (visible light view) segment, stored as 640x480 RGB565 pixels.
	/// </summary>
	class ControlImageSegmentGladiator : DataSegment, IControlImageDataRGB565
	{
		public ControlImageSegmentGladiator(DemandLoad_Interface loader) : base(loader)
		{
		}

		//Gladiator-specific control  image (vl-view) dimensions
		public const int CONTROL_IMAGE_WIDTH = 640;
		public const int CONTROL_IMAGE_HEIGHT = 480;
		/// <summary>
		/// 614400 bytes: two bytes for each of the 640*480 pixels.
		/// </summary>
		public const int CONTROL_IMAGE_SIZE_BYTES = CONTROL_IMAGE_WIDTH * CONTROL_IMAGE_HEIGHT * 2;
			
		protected static int GetMinSegmentSize()
		{
			// Six 16-bit header fields (12 bytes) plus one full frame, 614412 bytes. A block with
			// extra reserved header bytes must be larger still, which LoadFromTopLevelData checks
			// separately.
			return CONTROL_IMAGE_SIZE_BYTES + 2 + 2 + 2 + 2 + 2 + 2;
		}
		
		//DataSegment Public Methods
		public override bool IsInitialized()
		{
			// In this class both values are set only by a successful load, so this stays false
			// until one has happened.
			if(GetHeight() == CONTROL_IMAGE_HEIGHT && GetWidth() == CONTROL_IMAGE_WIDTH)
				return true;
			else
				return false;
		}

		public override bool SupportsDirectToFileSerialization()
		{
			return true;
			//Yes, we support zero-copy serialization...!
		}

		
		//DataSegment Pure Virtual Methods
		public override SegmentType GetSegmentType()
		{
			return SegmentType.ST_CONTROL_IMAGE_GLADIATOR;
		}
		public override IIRRelatedData GetDataInterface()
		{
			return this;
		}
		public override unsafe int LoadFromTopLevelData(ClrMarshal.MemoryBlockHandle data, bool reload, ref int err)
		{
			byte * topMemBlockPtr = (byte*)data.op_MemberSelection().GetMemoryPtrDirect();
			int allocBlockSize = (int)data.op_MemberSelection().GetNumAllocatedBytes();
			int minHeaderSize = GetMinSegmentSize();
			
			err = 0;//No error
			
			// A block shorter than the header plus one full frame is rejected with 13 before any
			// header field is read.
			if(allocBlockSize <= 0 || allocBlockSize < minHeaderSize)
			{
				err = 13;
				return -1;
			}
			
			//Evaluate the header
			if(m_loader.GetDataSerializer().U16FromBuffer(topMemBlockPtr, 0) != 0)
			{
				err = 13;
				return -1;
			}
			
			// Like the zero at offset 0, the height at 2, the width at 4 and the 16 bits per pixel
			// at 6 must match this fixed format exactly; any other value fails with 13.
			if(m_loader.GetDataSerializer().U16FromBuffer(topMemBlockPtr, 2) != CONTROL_IMAGE_HEIGHT)
			{
				err = 13;
				return -1;
			}
			
			if(m_loader.GetDataSerializer().U16FromBuffer(topMemBlockPtr, 4) != CONTROL_IMAGE_WIDTH)
			{
				err = 13;
				return -1;
			}

			if(m_loader.GetDataSerializer().U16FromBuffer(topMemBlockPtr, 6) != 16)
			{
				err = 13;
				return -1;
			}
			
			ushort compression = m_loader.GetDataSerializer().U16FromBuffer(topMemBlockPtr, 8);

			ushort reserved = m_loader.GetDataSerializer().U16FromBuffer(topMemBlockPtr, 10);
			
			// The word at offset 10 counts extra header bytes before the pixels. Example: reserved
			// 4 puts the pixels at offset 16 and makes the segment 614416 bytes, the count
			// returned so the caller can move past it.
			int totalSegmentsSize = 2 + 2 + 2 + 2 + 2 + 2 + reserved/*Skip some more if any*/ + CONTROL_IMAGE_SIZE_BYTES;
			int payloadOffset = 2 + 2 + 2 + 2 + 2 + 2 + reserved;
			
			int expectedTotalSize = payloadOffset + CONTROL_IMAGE_SIZE_BYTES;

			// This is checked again because the reserved bytes can push the frame past the end of
			// a block that passed the first size test.
			if(expectedTotalSize <= 0 || expectedTotalSize > allocBlockSize)
			{
				err = 13;
				return -1;
			}
			
			//Success
			m_segmentVersion = 0;
			m_vlDataInStorageFormat = true;
			m_compression = compression;
			m_vlWidth = CONTROL_IMAGE_WIDTH;
			m_vlHeight = CONTROL_IMAGE_HEIGHT;
			
			// The segment takes ownership of the caller's block without copying the pixels; the
			// offset marks where they start inside it.
			m_cachedData.reset(data.release());
			m_cachedDataOffset = payloadOffset;
			m_cachedDataCookie = 0;
			
			err = 0;//No Error
			
			return totalSegmentsSize;//Return total number of bytes processed
		}

		public virtual ushort GetHeight()
		{
			return m_vlHeight;
		}
		public virtual ushort GetWidth()
		{
			return m_vlWidth;
		}

		public virtual unsafe void * GetImageDataPtrDirect(ref int err)
		{
			return (void*)GetImageDataRGB565Direct(ref err);
		}
		
		//IControlImageDataRGB565 Members
		public virtual unsafe ushort * GetImageDataRGB565Direct(ref int err)
		{
			// Fails with 5023 before a successful load.
			if(!IsInitialized())
			{
				err = 5023;
				return null;
			}
						
			// The first access swaps every 16-bit value from the pixel offset on into memory
			// order. Later calls find the flag already false and return the same pointer without
			// swapping.
			ChangeVLDataFormat(false);
			err = 0;
			return (ushort*)((byte*)(m_cachedData.op_MemberSelection().GetMemoryPtrDirect()) + m_cachedDataOffset);
		}

		public virtual ushort GetPixelSize()
		{
			return 16;//RGB565 pixels are 16 bit
		}

		//Extra Protected Methods (Not Part of New IIRSensorData Interface)
		
		protected void ChangeVLDataFormat(bool storageFormatRequired)
		{
			// A byte swap is its own inverse, so the flag records which order the bytes are in
			// now, and the swap runs only when the requested order differs from it.
			if(m_vlDataInStorageFormat != storageFormatRequired)
			{
				m_vlDataInStorageFormat = storageFormatRequired;
				uint offset = (uint)m_cachedDataOffset;
				m_cachedData.op_MemberSelection().SwapUShortsInplaceStartingAtInternalOffset(offset);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				//Cleanup all unmanaged native AND managed DotNET resources...
				base.Dispose(true);
			}
			else
			{
				//Cleanup only the unmanaged native resources...
				base.Dispose(false);
			}
		}

		
		/// <summary>
		/// True while the pixels are still in the byte order they were loaded in.
		/// </summary>
		protected bool m_vlDataInStorageFormat;
		protected ushort m_compression;
		protected ushort m_vlWidth;
		protected ushort m_vlHeight;
	}
}
