/*
 * Base for visible-light image data held in an IS2 block. The block's start is read as a
 * VL_DATA_HEADER_V1 only when its embedded version is 1, and every field accessor goes through
 * that one pointer. With any other version the pointer is null, so reads return 0 and writes are
 * dropped. GetFOV combines the header's field-of-view size and frame size into a rectangle, while
 * subclasses supply the pixel pointer and the bitmap.
 */
namespace Selmetra.Thermography.IS2
{
    using System.Drawing;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRData;
    using Selmetra.Thermography.LibSupport1;
    using ClrMarshal;

    internal abstract class NemesisVLDataRoot : IS2DataProxy, IVLData
    {
        public NemesisVLDataRoot(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
        {
            m_vlDataHeader = new MemoryBlockHandle();
        }

        /// <summary>
        /// Set by subclasses while they validate loaded data, from the header's halfword-inversion
        /// flag.
        /// </summary>
        protected bool m_vlPixelDataShouldBeSerializedInBigEndianFormat;

        /// <summary>
        /// Created in the constructor and owned by this object; Dispose releases it after the base
        /// cleanup.
        /// </summary>
        protected readonly MemoryBlockHandle m_vlDataHeader;

        /// <summary>
        /// The header pointer is the IS2 data start itself, so header fields and stored data share
        /// one block of memory.
        /// </summary>
        protected unsafe void* GetVLDataHeaderPtr()
        {
            return GetIS2DataEmbeddedVersion() == 1 ? GetIS2DataPtr() : null;
        }

        public abstract unsafe void* GetVLPixelData(ref int dataSizeBytes);

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool IsInitialized()
        {
            return GetVLDataHeaderPtr() != null;
        }

        public virtual unsafe int ReadVLDataWidthField()
        {
            VL_DATA_HEADER_V1* header = (VL_DATA_HEADER_V1*)GetVLDataHeaderPtr();
            return header != null ? header->m_width : 0;
        }

        public virtual unsafe int ReadVLDataHeightField()
        {
            VL_DATA_HEADER_V1* header = (VL_DATA_HEADER_V1*)GetVLDataHeaderPtr();
            return header != null ? header->m_height : 0;
        }

        public virtual unsafe int ReadVLDataFormatField()
        {
            VL_DATA_HEADER_V1* header = (VL_DATA_HEADER_V1*)GetVLDataHeaderPtr();
            return header != null ? header->m_ccdFormat : 0;
        }

        public virtual unsafe int ReadPIPModeAreaWidthField()
        {
            VL_DATA_HEADER_V1* header = (VL_DATA_HEADER_V1*)GetVLDataHeaderPtr();
            return header != null ? header->m_pipModeCCDUsedROIWidth : 0;
        }

        public virtual unsafe int ReadPIPModeAreaHeightField()
        {
            VL_DATA_HEADER_V1* header = (VL_DATA_HEADER_V1*)GetVLDataHeaderPtr();
            return header != null ? header->m_pipModeCCDUsedROIHeight : 0;
        }

        /// <summary>
        /// The upper-left row and column accessors have no header field behind them and report 0 in
        /// both modes.
        /// </summary>
        public virtual int ReadPIPModeFOVULRowField()
        {
            return 0;
        }

        public virtual int ReadPIPModeFOVULColumnField()
        {
            return 0;
        }

        public virtual int ReadFSModeFOVULRowField()
        {
            return 0;
        }

        public virtual int ReadFSModeFOVULColumnField()
        {
            return 0;
        }

        public virtual unsafe int ReadPIPModeFOVWidthField()
        {
            VL_DATA_HEADER_V1* header = (VL_DATA_HEADER_V1*)GetVLDataHeaderPtr();
            return header != null ? header->m_pipModeUsedFOVWidth : 0;
        }

        public virtual unsafe int ReadPIPModeFOVHeightField()
        {
            VL_DATA_HEADER_V1* header = (VL_DATA_HEADER_V1*)GetVLDataHeaderPtr();
            return header != null ? header->m_pipModeUsedFOVHeight : 0;
        }

        public virtual unsafe int ReadFSModeFOVWidthField()
        {
            VL_DATA_HEADER_V1* header = (VL_DATA_HEADER_V1*)GetVLDataHeaderPtr();
            return header != null ? header->m_fsModeUsedFOVWidth : 0;
        }

        public virtual unsafe int ReadFSModeFOVHeightField()
        {
            VL_DATA_HEADER_V1* header = (VL_DATA_HEADER_V1*)GetVLDataHeaderPtr();
            return header != null ? header->m_fsModeUsedFOVHeight : 0;
        }

        /// <summary>
        /// pipMode is ignored here and in the other parallax accessors, so both modes share one X
        /// offset and one Y offset in the header.
        /// </summary>
        public virtual unsafe int ReadXParallaxOffsetField([MarshalAs(UnmanagedType.U1)] bool pipMode)
        {
            VL_DATA_HEADER_V1* header = (VL_DATA_HEADER_V1*)GetVLDataHeaderPtr();
            return header != null ? header->m_ccdXParallaxOffset : 0;
        }

        /// <summary>
        /// Writes go straight into the IS2 data in place. Without a version-1 header the value is
        /// discarded.
        /// </summary>
        public virtual unsafe void WriteXParallaxOffsetField([MarshalAs(UnmanagedType.U1)] bool pipMode, int xParallaxOffset)
        {
            VL_DATA_HEADER_V1* header = (VL_DATA_HEADER_V1*)GetVLDataHeaderPtr();
            if (header != null)
            {
                header->m_ccdXParallaxOffset = xParallaxOffset;
            }
        }

        public virtual unsafe int ReadYParallaxOffsetField([MarshalAs(UnmanagedType.U1)] bool pipMode)
        {
            VL_DATA_HEADER_V1* header = (VL_DATA_HEADER_V1*)GetVLDataHeaderPtr();
            return header != null ? header->m_ccdYParallaxOffset : 0;
        }

        public virtual unsafe void WriteYParallaxOffsetField([MarshalAs(UnmanagedType.U1)] bool pipMode, int yParallaxOffset)
        {
            VL_DATA_HEADER_V1* header = (VL_DATA_HEADER_V1*)GetVLDataHeaderPtr();
            if (header != null)
            {
                header->m_ccdYParallaxOffset = yParallaxOffset;
            }
        }

        /// <summary>
        /// Default for data that can't produce a bitmap: it sets err to 50 and returns null.
        /// </summary>
        public virtual Bitmap GetVLDataBitmap(int requiredWidth, int requiredHeight, ref int err)
        {
            err = 50;
            return null;
        }

        /// <summary>
        /// Returns 0 with fovRect set, or 5023 when the rectangle has no area.
        /// </summary>
        public virtual int GetFOV([MarshalAs(UnmanagedType.U1)] bool pipMode, int fovOffsetX, int fovOffsetY, int maxFOVRectWidth, int maxFOVRectHeight, ref Rectangle fovRect)
        {
            fovRect = Rectangle.Empty;
            int fovWidth;
            int fovHeight;

            if (pipMode)
            {
                fovWidth = ReadPIPModeFOVWidthField();
                fovHeight = ReadPIPModeFOVHeightField();
            }
            else
            {
                fovWidth = ReadFSModeFOVWidthField();
                fovHeight = ReadFSModeFOVHeightField();
            }

            int dataWidth = ReadVLDataWidthField();
            int dataHeight = ReadVLDataHeightField();
            // The data rectangle spans the whole stored frame from (0,0), and GetCenteredArea
            // places the FOV within it.
            Rectangle dataRect = GeometryHelpers.InitRectFromLTRB(0, 0, dataWidth, dataHeight);
            GeometryHelpers.GetCenteredArea(dataRect, maxFOVRectWidth, maxFOVRectHeight);
            fovRect = GeometryHelpers.GetCenteredArea(dataRect, fovWidth, fovHeight);

            // A zero product means an empty width or height, and a single negative side makes the
            // product negative. If both sides are negative the product is positive, so the width
            // test catches that case. Example: a FOV of 0 by 300 gives 0 and returns 5023.
            if (fovRect.Width * fovRect.Height <= 0 || fovRect.Width < 0)
            {
                return 5023;
            }

            // Zero offsets keep the rectangle where it was placed.
            if (fovOffsetX == 0 && fovOffsetY == 0)
            {
                return 0;
            }

            if (ReadXParallaxOffsetField(pipMode) == fovOffsetX)
            {
                ReadYParallaxOffsetField(pipMode);
            }

            // Moves the rectangle against the offsets. For example, fovOffsetX 10 and fovOffsetY
            // -5 subtract 10 from X and add 5 to Y.
            fovRect.Offset(-fovOffsetX, -fovOffsetY);
            return 0;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // The header block is disposed in the finally even if base cleanup throws, and only on
            // the explicit-dispose path.
            if (disposing)
            {
                try
                {
                    base.Dispose(true);
                }
                finally
                {
                    m_vlDataHeader.Dispose();
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
