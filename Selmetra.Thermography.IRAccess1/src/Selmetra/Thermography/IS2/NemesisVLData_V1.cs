/*
 * Version-1 visible-light data is a 56-byte header followed directly by 16-bit RGB565 pixels in
 * one IS2 block. IsLoadedDataValid accepts one fixed frame layout and fills in missing
 * field-of-view sizes. ChangeEndianess fixes the header's byte order, and GetVLPixelData fixes the
 * pixels' byte order when they are first requested. GetVLDataBitmap then wraps those pixels in a
 * Bitmap without copying.
 */
namespace Selmetra.Thermography.IS2
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRData;
    using Selmetra.Thermography.LibSupport1;
    using ClrMarshal;

    internal class NemesisVLData_V1 : NemesisVLDataRoot
    {
        public NemesisVLData_V1(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle vlData) : base(dataHost, tiDeviceFamily, vlData)
        {
        }

        /// <summary>
        /// The Bitmap reads the IS2 pixel memory directly, so that memory must stay allocated while
        /// the bitmap is in use. The stride is width times 2 bytes, e.g. 1280 for 640 pixels. err
        /// is read here but never cleared, so callers must pass 0 to get a bitmap.
        /// </summary>
        public override unsafe Bitmap GetVLDataBitmap(int requiredWidth, int requiredHeight, ref int err)
        {
            //
            // Analysi: Todellinen bitmap on suoraan pixelien päällä, ei kopiota.
            //
            BitmapHandle bitmapHolder = new BitmapHandle();
            try
            {
                int width = ReadVLDataWidthField();
                int height = ReadVLDataHeightField();
                int pixelDataSize = 0;
                byte* pixelData = (byte*)GetVLPixelData(ref pixelDataSize);

                try
                {
                    IntPtr scan0 = new IntPtr((void*)pixelData);
                    bitmapHolder.reset(new Bitmap(width, height, width << 1, PixelFormat.Format16bppRgb565, scan0));
                }
                catch (System.OutOfMemoryException)
                {
                    bitmapHolder.reset(null);
                }

                if (bitmapHolder.PeekBitmap() == null)
                {
                    err = 8;
                    return null;
                }

                if (err != 0)
                {
                    return null;
                }

                return bitmapHolder.release();
            }
            finally
            {
                bitmapHolder.Dispose();
            }
        }

        /// <summary>
        /// Needs a version-1 header, because the header pointer is dereferenced without a null
        /// check. Pixels start right after the 56 header bytes. dataSizeBytes is height times width
        /// times 2, for example 614400 for 640 by 480.
        /// </summary>
        public override unsafe void* GetVLPixelData(ref int dataSizeBytes)
        {
            VL_DATA_HEADER_V1* header = (VL_DATA_HEADER_V1*)GetVLDataHeaderPtr();
            byte* pixelData = (byte*)GetIS2DataPtr() + 56;

            // A swap is due when the flag is set on a little-endian platform or clear on a
            // big-endian one. The swap is done in place and the flag is then flipped, so later
            // calls don't swap again. Example: flag 1 on a little-endian platform swaps 307200
            // shorts and sets the flag to 0.
            if ((header->m_invertHalfWordsInDataProduction != 0) != !DataSerializer.IsLittleEndianPlatform())
            {
                SIMDHelpers.PackedShorts_SwapBytes(pixelData, header->m_height * header->m_width);
                header->m_invertHalfWordsInDataProduction = header->m_invertHalfWordsInDataProduction == 0 ? 1 : 0;
            }

            //
            // Analysi: Data on 565 RGB.
            //
            dataSizeBytes = header->m_height * header->m_width << 1;
            return pixelData;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool ChangeEndianess(IO_STAGE ioStage)
        {
            DataSerializer serializer = ((DataSegment)m_dataHost).GetLoader().GetDataSerializer();
            // Handles only a little-endian serializer with more than the 56 header bytes. It swaps
            // the header only when the platform's byte order differs and leaves the pixels to
            // GetVLPixelData.
            if (serializer.IsLittleEndianSerializer() && GetIS2DataSizeBytes() > 56U)
            {
                if (serializer.IsLittleEndianSerializer() != DataSerializer.IsLittleEndianPlatform())
                {
                    DataSerializer.ChangeEndianess(GetVLDataHeaderPtr(), 14U, 4U);
                }

                return true;
            }

            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool IsLoadedDataValid()
        {
            bool isValid = false;
            VL_DATA_HEADER_V1* header = (VL_DATA_HEADER_V1*)GetVLDataHeaderPtr();
            // Accepts only a 640 by 480 frame in format 1, with a 56-byte version-1 header, 614456
            // bytes in total, and a PIP ROI of 400 by 300 of either sign.
            if (header != null
                && GetIS2DataEmbeddedVersion() == 1U
                && GetIS2DataEmbeddedSize() == 56U
                && header->m_width == 640
                && header->m_height == 480
                && header->m_ccdFormat == 1
                && header->m_height * header->m_width * 2 + 56 == (int)GetIS2DataSizeBytes()
                && System.Math.Abs(header->m_pipModeCCDUsedROIWidth) == 400
                && System.Math.Abs(header->m_pipModeCCDUsedROIHeight) == 300)
            {
                // Missing sizes are filled in place. An absent PIP FOV becomes the full frame, and
                // an absent or full-frame full-screen FOV becomes the ROI size, so 640 by 480
                // turns into 400 by 300.
                if (header->m_pipModeUsedFOVWidth == 0 && header->m_pipModeUsedFOVHeight == 0)
                {
                    header->m_pipModeUsedFOVWidth = header->m_width;
                    header->m_pipModeUsedFOVHeight = header->m_height;
                }

                if (header->m_fsModeUsedFOVWidth == 0 && header->m_fsModeUsedFOVHeight == 0)
                {
                    header->m_fsModeUsedFOVWidth = System.Math.Abs(header->m_pipModeCCDUsedROIWidth);
                    header->m_fsModeUsedFOVHeight = System.Math.Abs(header->m_pipModeCCDUsedROIHeight);
                }

                if (header->m_fsModeUsedFOVWidth == header->m_width && header->m_fsModeUsedFOVHeight == header->m_height)
                {
                    header->m_fsModeUsedFOVWidth = System.Math.Abs(header->m_pipModeCCDUsedROIWidth);
                    header->m_fsModeUsedFOVHeight = System.Math.Abs(header->m_pipModeCCDUsedROIHeight);
                }

                m_vlPixelDataShouldBeSerializedInBigEndianFormat = header->m_invertHalfWordsInDataProduction != 0;
                isValid = true;
            }

            return isValid;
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
}
