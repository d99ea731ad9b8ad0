/*
 * Reads and writes the fields of a version 4 Visible Light image header held in the IS2 data
 * block, and exposes the payload that follows it. Each Read...Field method goes through
 * GetVLDataHeaderPtr_V4, which yields null for any other embedded version, so those readers return
 * 0 and the offset writers store nothing unless the data is version 4. In picture-in-picture mode
 * the parallax offsets are shifted by half the gap between the PIP and full-screen FOV sizes on
 * read, and shifted back on write. GetFOV builds the field of view rectangle from the FOV and
 * payload fields. PritaraVLData_V4 adds payload copying, header byte swapping and load validation
 * for this layout.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

using Selmetra.Thermography.LibSupport1;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRAccess;
using ClrMarshal;

namespace Selmetra.Thermography.IS2
{
	//
	// Base class to store payload data and access tools for Visible Light image
	//
	unsafe internal abstract partial class PritaraVLDataRoot : IS2DataProxy, IVLData
	{
		public PritaraVLDataRoot(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
		{
			m_vlDataHeader = new MemoryBlockHandle();
		}

		/// <summary>
		/// Created empty in the constructor; Dispose resets it to no block and disposes the handle
		/// itself last.
		/// </summary>
		protected readonly MemoryBlockHandle m_vlDataHeader;
		protected bool m_vlPixelDataShouldBeSerializedInBigEndianFormat;

		//
		// core functions
		//

		// The header of the data, of whatever version; null without data.
		protected void* GetVLDataHeaderPtr()
		{
			return GetIS2DataPtr();
		}

		/// <summary>
		/// Reinterprets the raw data as the V4 header only when the embedded version is 4; callers
		/// treat null as having no fields and return 0.
		/// </summary>
		protected VL_DATA_HEADER_V4* GetVLDataHeaderPtr_V4()
		{
			return GetIS2DataEmbeddedVersion() == 4 ? (VL_DATA_HEADER_V4*)GetIS2DataPtr() : null;
		}

		public abstract void GetVLPayloadData(ref MemoryBlockHandle ppPayloadData, ref int dataSizeBytes);

		private void ReleaseHeader()
		{
			m_vlDataHeader.reset((MemoryBlock)null);
		}

		/// <summary>
		/// The nested finally blocks make the base proxy's disposal and the header handle's own
		/// disposal run even if clearing the header throws. The handle is disposed after the base
		/// has run. A call with disposing false goes straight to the base.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose( [MarshalAs(UnmanagedType.U1)] bool disposing )
		{
			if(disposing)
			{
				try
				{
					ReleaseHeader();
				}
				finally
				{
					try
					{
						// IS2DataProxy
						base.Dispose(true);
					}
					finally
					{
						((IDisposable)m_vlDataHeader).Dispose();
					}
				}
			}
			else
				base.Dispose(false);
		}

		//
		// IVLData
		//

		[return:MarshalAs(UnmanagedType.U1)]
		public virtual bool IsInitialized()
		{
			// True for any loaded data, whatever its version, while the field readers below answer
			// only for version 4.
			return (this.GetVLDataHeaderPtr() != null);
		}

		public virtual int ReadVLDataWidthField()
		{
			int result = 0;
			VL_DATA_HEADER_V4 *header = GetVLDataHeaderPtr_V4();
			if(header != null)
				result = header->payloadWidth;
			return result;
		}

		public virtual int ReadVLDataHeightField()
		{
			int result = 0;
			VL_DATA_HEADER_V4 *header;
			header = (VL_DATA_HEADER_V4*)this.GetVLDataHeaderPtr_V4();
			if(header != null)
			{
				result = header->payloadHeight;
			}
			else
			{
				header = (VL_DATA_HEADER_V4*)this.GetVLDataHeaderPtr_V4();
				if(header != null)
				{
					result = header->payloadHeight;
				}
			}
			return result;
		}

		public virtual int ReadVLDataFormatField()
		{
			int result = 0;
			VL_DATA_HEADER_V4 *header = GetVLDataHeaderPtr_V4();
			if(header != null)
				result = header->payloadFormat;
			return result;
		}

		public virtual int ReadPIPModeAreaWidthField()
		{
			int result = 0;
			VL_DATA_HEADER_V4 *header = GetVLDataHeaderPtr_V4();
			if(header != null)
				result = header->pipImageWidth;
			return result;
		}

		public virtual int ReadPIPModeAreaHeightField()
		{
			int result = 0;
			VL_DATA_HEADER_V4 *header = GetVLDataHeaderPtr_V4();
			if(header != null)
				result = header->pipImageHeight;
			return result;
		}

		/// <summary>
		/// With pipFOVHeight 900 the result is 225; integer division drops any remainder, and data
		/// that is not version 4 gives 0.
		/// </summary>
		public virtual int ReadPIPModeFOVULRowField()
		{
			GetVLDataHeaderPtr_V4();
			// The upper-left row and column are a quarter of the pip FOV size; the full-screen
			// variants below use the full-screen fields in the same way.
			return ReadPIPModeFOVHeightField()/4;
		}

		public virtual int ReadPIPModeFOVULColumnField()
		{
			GetVLDataHeaderPtr_V4();
			return ReadPIPModeFOVWidthField()/4;
		}

		public virtual int ReadFSModeFOVULRowField()
		{
			GetVLDataHeaderPtr_V4();
			return ReadFSModeFOVHeightField()/4;
		}

		public virtual int ReadFSModeFOVULColumnField()
		{
			GetVLDataHeaderPtr_V4();
			return ReadFSModeFOVWidthField()/4;
		}

		public virtual int ReadPIPModeFOVWidthField()
		{
			int result = 0;
			VL_DATA_HEADER_V4 *header  = GetVLDataHeaderPtr_V4();
			if(header != null)
				result = header->pipFOVWidth;
			return result;
		}

		public virtual int ReadPIPModeFOVHeightField()
		{
			int result = 0;
			VL_DATA_HEADER_V4 *header = this.GetVLDataHeaderPtr_V4();
			if(header != null)
				result = header->pipFOVHeight;
			return result;
		}

		public virtual int ReadFSModeFOVWidthField()
		{
			int result = 0;
			VL_DATA_HEADER_V4 *header = GetVLDataHeaderPtr_V4();
			if(header != null)
				result = header->fsFOVWidth;
			return result;
		}

		public virtual int ReadFSModeFOVHeightField()
		{
			int result = 0;
			VL_DATA_HEADER_V4 *header = GetVLDataHeaderPtr_V4();
			if(header != null)
				result = header->fsFOVHeight;
			return result;
		}

		/// <summary>
		/// Only in PIP mode with a 1200-pixel-wide payload is the stored offset adjusted. Example:
		/// xParallaxOffset 10, pipFOVWidth 600 and fsFOVWidth 1200 give (0.5 - 1.0) * 1200 * 0.5 =
		/// -300, so the result is 10 - (-300) = 310. The quotient is taken in double because fsFovW
		/// is a double.
		/// </summary>
		public virtual int ReadXParallaxOffsetField( [MarshalAs(UnmanagedType.U1)] bool pipMode )
		{
			VL_DATA_HEADER_V4 *header = GetVLDataHeaderPtr_V4();
			int result = 0;
			if(header != null)
			{
				result = header->xParallaxOffset;
				if(pipMode == true && header->payloadWidth == 1200)
				{
					double fsFovW = header->fsFOVWidth;
					result = result - (int)( ((header->pipFOVWidth/fsFovW) - 1.0) * fsFovW * 0.5);
				}
			}
			return result;
		}

		/// <summary>
		/// Reverses the read's PIP adjustment with the opposite sign: writing 310 with the same
		/// header (600 and 1200) subtracts (0.5 - 1.0) * 1200 * -0.5 = 300 and stores 10, so a read
		/// returns what was written, up to the truncation of the int cast. Without a V4 header
		/// payloadW stays 0, no adjustment applies and nothing is stored.
		/// </summary>
		public virtual void WriteXParallaxOffsetField( [MarshalAs(UnmanagedType.U1)] bool pipMode, int xParallaxOffset )
		{
			VL_DATA_HEADER_V4 *header = GetVLDataHeaderPtr_V4();
			int payloadW = 0;
			int fovW = 0;
			double fsFovW = 0;

			if(header != null)
			{
				fovW = header->pipFOVWidth;
				fsFovW = header->fsFOVWidth;
				payloadW = header->payloadWidth;
			}

			int pipXParallaxOffset = xParallaxOffset;
			if(pipMode == true && payloadW == 1200 )
			{
				pipXParallaxOffset = xParallaxOffset - (int)( ((fovW/fsFovW) - 1.0 ) * fsFovW * -0.5);
			}

			if(header != null)
				header->xParallaxOffset  = pipXParallaxOffset ;
		}

		/// <summary>
		/// Same conversion as the X offset, but keyed on a payload height of 1600 and the FOV
		/// heights. Without a V4 header every input stays 0 and the result is 0.
		/// </summary>
		public virtual int ReadYParallaxOffsetField( [MarshalAs(UnmanagedType.U1)] bool pipMode )
		{
			VL_DATA_HEADER_V4 *header;
			int result;
			double pipFovH = 0.0, fsFovH = 0.0;
			int yOffset = 0;
			int payloadH = 0;

			header = GetVLDataHeaderPtr_V4();

			if(header != null)
			{
				yOffset = header->yParallaxOffset;
				pipFovH = header->pipFOVHeight;
				fsFovH = header->fsFOVHeight;
				payloadH = header->payloadHeight;
			}

			result = yOffset;
			if(pipMode == true && 1600 == payloadH)
			{
				result = yOffset - (int)( ((pipFovH/fsFovH) - 1.0) * fsFovH * 0.5);
			}
			return result;
		}

		/// <summary>
		/// Reverses ReadYParallaxOffsetField: the -0.5 factor adds back the half-height gap that
		/// the read subtracts.
		/// </summary>
		public virtual void WriteYParallaxOffsetField( [MarshalAs(UnmanagedType.U1)] bool pipMode, int yParallaxOffset )
		{
			VL_DATA_HEADER_V4 *header;
			int payloadH = 0;
			double pipFovH = 0.0, fsFovH = 0.0;
			int pipYParallaxOffset = yParallaxOffset;

			header = GetVLDataHeaderPtr_V4();
			if(header != null)
			{
				pipFovH = header->pipFOVHeight;
				fsFovH = header->fsFOVHeight;
				payloadH = header->payloadHeight;
			}

			if(pipMode == true && 1600 == payloadH)
				pipYParallaxOffset = yParallaxOffset - (int)( ((pipFovH/fsFovH) - 1.0) * fsFovH * -0.5);

			if(header != null)
				header->yParallaxOffset = (pipYParallaxOffset);
		}

		/// <summary>
		/// This base version produces no bitmap: it reports error code 50 and returns null.
		/// </summary>
		public virtual Bitmap GetVLDataBitmap( int requiredWidth, int requiredHeight, ref int err )
		{
			err = 50;
			return null;
		}

		/// <summary>
		/// Returns 0 on success, or 5023 when the chosen FOV size is not positive. fovRect is set
		/// to empty first, so it stays empty on that error.
		/// </summary>
		public virtual int GetFOV( [MarshalAs(UnmanagedType.U1)] bool pipMode, int fovOffsetX, int fovOffsetY, int maxFOVRectWidth, int maxFOVRectHeight, ref Rectangle fovRect )
		{
			fovRect = Rectangle.Empty;

			int fovW = 0,
				fovH = 0;
			if(pipMode == true)
			{
				fovW = this.ReadPIPModeFOVWidthField();
				fovH = this.ReadPIPModeFOVHeightField();
			}
			else
			{
				fovW = this.ReadFSModeFOVWidthField();
				fovH = this.ReadFSModeFOVHeightField();
			}

			// get the payload size
			int payloadW = this.ReadVLDataWidthField();
			int payloadH = this.ReadVLDataHeightField();

			//
			// a payload that is not 1200 pixels wide is returned whole, shifted back by the offsets
			//
			GeometryHelpers.InitRectFromLTRB(0, 0, payloadW, payloadH);
			if( 1200 != payloadW )
			{
				Rectangle rect = new Rectangle(0, 0, payloadW, payloadH);
				fovRect = rect;
				fovRect.Offset(-fovOffsetX, -fovOffsetY);
				return 0;
			}

			Rectangle rectFOV = new Rectangle(0, 0, fovW, fovH);
			fovRect = rectFOV;

			// A positive product together with a non-negative width means both dimensions are
			// positive. Data that is not version 4 gives 0 x 0 and lands on 5023.
			if(fovRect.Width * fovRect.Height > 0 && fovRect.Width >= 0)
			{
				// Offsets of zero leave the rectangle at the origin; otherwise the Y offset is
				// counted up from the payload's bottom edge. Example: payloadH 1600, fovH 1200 and
				// offsets (10, 50) place the rectangle at (10, 350).
				if(fovOffsetX != 0 || fovOffsetY != 0)
				{
					fovRect.Offset(fovOffsetX, payloadH - fovH - fovOffsetY);
				}
			}
			else
			{
				return 5023;
			}
			return 0;
		}

		//
		// internal helper
		//

		protected virtual byte *GetVLDataPayloadPtr()
		{
			// The payload starts 60 bytes past the header start, which is the size of the 15
			// four-byte fields that ChangeEndianess swaps. The result is null for any header other
			// than V4.
			byte *result = null;
			VL_DATA_HEADER_V4 *header = this.GetVLDataHeaderPtr_V4();
			if(header != null)
				result = (byte *)header + 60;
			return result;
		}
	}

	unsafe internal partial class PritaraVLData_V4 : PritaraVLDataRoot
	{
		public PritaraVLData_V4(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
		{
			m_vlDataBitmapCache = new BitmapHandle();
		}

		/// <summary>
		/// Created empty in the constructor; Dispose resets it to no bitmap before the base dispose
		/// runs and disposes the handle itself last.
		/// </summary>
		protected readonly BitmapHandle m_vlDataBitmapCache;

		//
		// Destructor/Dispose
		//

		private void ReleaseBitmapCache()
		{
			m_vlDataBitmapCache.reset((Bitmap)null);
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if(disposing)
			{
				try
				{
					// PritaraVLData
					ReleaseBitmapCache();
				}
				finally
				{
					try
					{
						// PritaraVLDataRoot
						base.Dispose(true);
					}
					finally
					{
						((IDisposable)m_vlDataBitmapCache).Dispose();
					}
				}
			}
			else
				base.Dispose(false);
		}

		/// <summary>
		/// Copies the bytes between the 60-byte header and thermalOffset into a new memory block
		/// for the caller. The length is thermalOffset - 60, clamped between 0 and the data size
		/// beyond the header. With 1000 bytes of data, a thermalOffset of 500 gives 440 bytes and a
		/// thermalOffset of 2000 gives 940.
		/// </summary>
		public override void GetVLPayloadData( ref MemoryBlockHandle ppPayloadData, ref int dataSizeBytes)
		{
			byte* pCurrentMemPosition = null;
			VL_DATA_HEADER_V4 *ptrV4 = GetVLDataHeaderPtr_V4();
			if(ptrV4 != null)
			{
				pCurrentMemPosition = (byte *)this.GetIS2DataPtr() + 60;
				long available = (long)GetIS2DataSizeBytes() - 60;
				if(available < 0)
					available = 0;
				long requested = (long)ptrV4->thermalOffset - 60;
				if(requested < 0)
					requested = 0;
				if(requested > available)
					requested = available;
				dataSizeBytes = (int)requested;
			}

			// The copy is wrapped in a temporary handle, the caller's handle is built from it, and
			// the finally block disposes only the temporary.
			MemoryBlockHandle payload = new MemoryBlockHandle( MemoryBlock.NewCopyOfMemory(pCurrentMemPosition, (uint)dataSizeBytes) );
			try
			{
				ppPayloadData = new MemoryBlockHandle(payload);
			}
			finally
			{
				((IDisposable)payload).Dispose();
			}
		}

		//
		// overrides
		//

		[return:MarshalAs(UnmanagedType.U1)]
		protected override bool ChangeEndianess(IO_STAGE ioStage)
		{
			// Returns false for a serializer that is not little-endian, or for data no larger than
			// the header; otherwise it returns true. The header's fields are swapped in place only
			// when the serializer's byte order differs from the platform's, and the payload bytes
			// after the header are not touched.
			DataSerializer pLocalDataSerializer = ((DataSegment)(object)m_dataHost).GetLoader().GetDataSerializer();
			if(pLocalDataSerializer.IsLittleEndianSerializer() == false)
				return false;

			if(GetIS2DataSizeBytes() <= 60)
				return false;

			if(pLocalDataSerializer.IsLittleEndianSerializer() != DataSerializer.IsLittleEndianPlatform() )
			{
				if((void *)GetVLDataHeaderPtr_V4() != null)
					// swap the V4 header only: 15 fields of 32 bits
					DataSerializer.ChangeEndianess((void *)GetVLDataHeaderPtr_V4(), 15u, 4u );
			}
			return true;
		}

		[return:MarshalAs(UnmanagedType.U1)]
		protected override bool IsLoadedDataValid()
		{
			// Loaded data counts as valid only when it is version 4 and its payloadFormat field is
			// nonzero.
			bool result = false;
			VL_DATA_HEADER_V4 *header = this.GetVLDataHeaderPtr_V4();
			if(header != null && this.GetIS2DataEmbeddedVersion() == 4)
			{
				result = (header->payloadFormat != 0);
			}
			return result;
		}
	}
}
