/*
 * Wraps an IVLData source and answers queries about the VL data and how its field of view sits
 * within it. The constructor probes the source once through VLDataInfoHelpers and caches the
 * answers as bits in _flags, along with the largest FOV rectangle size. After that, the mode
 * queries read only the cached bits, while width, height, PIP area, FOV and parallax offsets are
 * read live from the source. Bit 0 gates most methods: when the source was null or invalid at
 * construction, sizes come back 0, mode queries return false and GetFOV returns 5023. The offset
 * getters and setters, ZeroAdjustment and GetImageOffsetDelta skip that check and call the source
 * directly.
 */
using System;
using System.Drawing;

using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IRData
{
    /// <summary>
    /// VLData class: allows client code to manipulate the fusion data, which contains
    /// information about the physical relationship between the DV sensor
    /// and the IR sensor..
    /// </summary>
    partial class VLData : IDisposable
    {   
        #region PRIVATE DATA MEMBERS

        /// <summary>
        /// Set only by the constructors, so a later change in the source is not reflected here.
        /// </summary>
        protected UInt32 _flags;
        /// <summary>
        /// Written through GetMaxFOVRectDims, and bit 1 records whether that call succeeded; GetFOV
        /// passes both values to the source either way.
        /// </summary>
        protected Int32 _maxFOVRectWidth;
        protected Int32 _maxFOVRectHeight;
        protected IVLData _vlData;
        #endregion PRIVATE DATA MEMBERS

        /// <summary>
        /// Bits 1 to 4 are probed only when the source is non-null and valid. _vlData is stored
        /// even when the source is invalid, and in that case every flag stays clear.
        /// </summary>
        public VLData(IVLData vlData)
        {
            _flags = 0;
            _vlData = vlData;

            IVLData localData = _vlData;

            if ( (null != localData) && VLDataInfoHelpers.IsValidVLDataInfo(localData))
            {
                _flags |= ((UInt32)flag_bits.VLDI_BIT0);

                // The maximum FOV size is written through the ref arguments, and bit 1 is set only
                // when the helper reports success.
                if ( VLDataInfoHelpers.GetMaxFOVRectDims(_vlData, 
                                                    ref _maxFOVRectWidth, 
                                                    ref _maxFOVRectHeight) )
                {
                     _flags |= ((UInt32)flag_bits.VLDI_BIT1);
                }

                if (VLDataInfoHelpers.IsPIPModeSupported(_vlData))
                {
                     _flags |= ((UInt32)flag_bits.VLDI_BIT2);
                }

                if (VLDataInfoHelpers.IsPIPModeRequired(_vlData))
                {
                     _flags |= ((UInt32)flag_bits.VLDI_BIT3);
                }

                if (VLDataInfoHelpers.IsFSModeRequired(_vlData))
                {
                     _flags |= ((UInt32)flag_bits.VLDI_BIT4);
                }
            }
        }

        #region Dispose
        /// <summary>
        /// Normal and recommended MS doc on this: The Finalize method's role is to ensure objects are properly cleaned up when the class is made garbage. 
        /// Don't rely on Finalize for production code — it's primarily to help you catch memory leaks during your testing. 
        /// If you often rely on Finalize for production code, you haven't implemented Dispose properly. 
        /// 
        /// Dispose executes faster and uses fewer system resources than the Finalize method, so you should use Dispose to write code for freeing resources. 
        /// 
        /// This is the normal Dispose interface method...
        /// </summary>
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] Boolean disposing)
        {
            // Only drops the reference to the source; it neither disposes the IVLData nor clears
            // _flags.
            if (disposing)
            {
                _vlData = null;
            }
        }

        public void Dispose()
        {
            // C# nuance: Call a helper Dispose interface method...
            Dispose(true);
            // And suppress the destructor...
            GC.SuppressFinalize(this);
        }
        #endregion Dispose

        #region IMPUTED PRIVATE METHODS
        /// <summary>
        /// Leaves every flag clear, so each gated query on such an object reports 0, false or 5023.
        /// </summary>
        private VLData()
        {

            _flags = 0;
            _maxFOVRectWidth = 0;
            _maxFOVRectHeight = 0;
            _vlData = null;
        }
        #endregion IMPUTED PRIVATE METHODS

        #region enum flag_bits
        /// <summary>
        /// VLDI_VALID is bit 0, the others just follow..
        /// </summary>
        enum flag_bits
        {
            /// <summary>
            /// Bit 0 means a valid source, bit 1 that the maximum FOV size was read, bit 2 that PIP
            /// is supported, bit 3 that PIP is required and bit 4 that FS is required, matching the
            /// order the constructor sets them.
            /// </summary>
            VLDI_BIT0 = (1 << 0),
            VLDI_BIT1 = (1 << 1),
            VLDI_BIT2 = (1 << 2),
            VLDI_BIT3 = (1 << 3),
            VLDI_BIT4 = (1 << 4)
        }
        #endregion enum flag_bits

        #region public methods
        #region GetVLDataWidth
        public virtual Int32 GetVLDataWidth()
        {
            // An invalid source gives 0 without the source being called.
            if (0 == (_flags & (UInt32)flag_bits.VLDI_BIT0))
            {
                return 0;
            }
            return _vlData.ReadVLDataWidthField();
        }
        #endregion GetVLDataWidth

        #region GetVLDataHeight
        public virtual Int32 GetVLDataHeight()
        {
            if (0 == (_flags & (UInt32)flag_bits.VLDI_BIT0))
            {
                return 0;
            }
            return _vlData.ReadVLDataHeightField();
        }
        #endregion GetVLDataHeight

        #region IsFOVAdjustmentSupported
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual Boolean IsFOVAdjustmentSupported()
        {
            UInt32 flags = _flags;
            // (flags >> 1) & 1 tests bit 1 in the same way the mask does. For example, flags 0b011
            // give true, while 0b010 give false because bit 0 is clear.
            return ((0 != (flags & (UInt32)flag_bits.VLDI_BIT0)) && (0 != ((flags >> 1) & 0x01)));
        }
        #endregion IsFOVAdjustmentSupported

        #region IsPIPModeSupported
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual Boolean IsPIPModeSupported()
        {
            UInt32 flags = _flags;
            if (0 == (flags & (UInt32)flag_bits.VLDI_BIT0))
            {
                return false;
            }
            return (0 != ((flags >> 2) & 0x01));
        }
        #endregion IsPIPModeSupported

        #region IsPIPModeRequired
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual Boolean IsPIPModeRequired()
        {
            UInt32 flags = _flags;
            if (0 == (flags & (UInt32)flag_bits.VLDI_BIT0))
            {
                return false;
            }
            // A required PIP mode also needs bit 2: with bit 3 set but bit 2 clear, the result is
            // false.
            if (0 == (flags & (UInt32)flag_bits.VLDI_BIT2))
            {
                return false;
            }
            return (0 != ((flags >> 3) & 0x01));
        }
        #endregion IsPIPModeRequired

        #region IsFSModeRequired
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual Boolean IsFSModeRequired()
        {
            UInt32 flags = _flags;
            if (0 == (flags & (UInt32)flag_bits.VLDI_BIT0))
            {
                return false;
            }
            if (0 == (flags & (UInt32)flag_bits.VLDI_BIT2))
            {
                return false;
            }
            // FS mode is reported only when PIP is supported but not required. For example, flags
            // 0b10101 (bits 0, 2 and 4) give true, while 0b11101 give false.
            if (0 != (flags & (UInt32)flag_bits.VLDI_BIT3))
            {
                return false;
            }
            return (0 != ((flags >> 4) & 0x01));
        }
        #endregion IsFSModeRequired

        #region GetPIPAreaSize
        public virtual Size GetPIPAreaSize(Size irSensorSize)
        {
            // IsPIPModeSupported checks both bit 0 and bit 2, so an invalid source or unsupported
            // PIP yields (0,0) without the source being read.
            if (!IsPIPModeSupported())
            {
                return(new Size(0,0));
            }
            Size pipArea = new System.Drawing.Size(_vlData.ReadPIPModeAreaWidthField(), 
                                           _vlData.ReadPIPModeAreaHeightField()); 
            return (pipArea);
            
        }
        #endregion GetPIPAreaSize

        #region GetFOV
        public virtual Int32 GetFOV([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] Boolean pipMode, 
            Int32 fovOffsetX, 
            Int32 fovOffsetY, 
            ref Rectangle fovRect)
        {
            // Cleared first so that each early return in this method leaves the rectangle empty.
            fovRect = Rectangle.Empty;

            if (0 == (_flags & (UInt32)flag_bits.VLDI_BIT0))
            {
                return (5023);
            }

            // A non-PIP request needs only bit 0; a PIP request also needs bit 2.
            if (pipMode && (0 == (_flags & (UInt32)flag_bits.VLDI_BIT2)))
            {
                return (50);
            }

            IVLData localData = _vlData;
            if (null != localData)
            {  
                // The source computes the rectangle from the offsets and the cached maximum FOV
                // size. Its return code is passed back unchanged, and GetRemainingFOVTravelLimit
                // treats 0 as success.
                return localData.GetFOV(pipMode, fovOffsetX, fovOffsetY, _maxFOVRectWidth, _maxFOVRectHeight, ref fovRect);
            }

            return (5023);
        }
        #endregion GetFOV

        #region GetRemainingFOVTravelLimit
        public virtual Int32 GetRemainingFOVTravelLimit([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] Boolean pipMode,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] Boolean xDirSelector,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] Boolean leftOrUp)
        {
            // Both a valid source and a read maximum FOV size are required; otherwise the limit is
            // 0, as it also is when GetFOV fails.
            if (((_flags & (UInt32)flag_bits.VLDI_BIT0) != 0) && ((_flags & (UInt32)flag_bits.VLDI_BIT1) != 0))
            {
                Rectangle fovRect = Rectangle.Empty;
                // The FOV is placed using the source's current parallax offsets for the chosen
                // mode, so the limit is measured from where the FOV is now.
                Int32 result = GetFOV(pipMode,
                    _vlData.ReadXParallaxOffsetField(pipMode),
                    _vlData.ReadYParallaxOffsetField(pipMode),
                    ref fovRect);
                if (0 != result)
                {
                    return 0;
                }

                Rectangle vldRect = Selmetra.Thermography.LibSupport1.GeometryHelpers.InitRectFromLTRB(0, 0, 
                                     _vlData.ReadVLDataWidthField(),
                                     _vlData.ReadVLDataHeightField());

                // The limit is the gap between the FOV edge and the same edge of the data bounds.
                // For example, if vldRect spans x 0 to 640 and fovRect spans 100 to 500, moving
                // left gives 100 and moving right gives 140.
                Int32 limit;
                
                // xDirSelector
                if(xDirSelector)
                {
                    // left/right
                    if (leftOrUp)
                    {
                        limit = fovRect.Left - vldRect.Left;
                    }
                    else
                    {
                        limit = vldRect.Right - fovRect.Right;
                    }

                    // A FOV that touches or overhangs the edge (gap 0 or less) reports half its
                    // own width instead. For example, a width of 301 gives 150 by integer
                    // division.
                    if (0 >= limit)
                    {
                        limit = (fovRect.Width / 2);
                    }
                }
                else
                {
                    // up/down
                    if (leftOrUp)
                    {
                        limit = fovRect.Top - vldRect.Top;
                    }
                    else
                    {
                        limit = vldRect.Bottom - fovRect.Bottom;
                    }

                    // The same fallback applies vertically, using half the FOV height.
                    if (0 >= limit)
                    {
                        limit = (fovRect.Height / 2);
                    }
                }
                return (limit);
            }
            return (0);
        }
        #endregion GetRemainingFOVTravelLimit

        #region ZeroAdjustment
        public virtual Int32 ZeroAdjustment(Point zeroPoint)
        {
            // Writes the point as the non-PIP parallax offsets and always returns 0; no flag is
            // checked first.
            _vlData.WriteXParallaxOffsetField(false, zeroPoint.X);
            _vlData.WriteYParallaxOffsetField(false, zeroPoint.Y);
            return (0);
        }
        #endregion ZeroAdjustment

        #region getter/setter GetCurrentOffset/SetCurrentOffset - combined get/setter together..
        public virtual Point GetCurrentOffset()
        {
            // The getter and setter both use only the non-PIP offsets, the same fields that
            // ZeroAdjustment writes.
            Point currentOffset = new Point(_vlData.ReadXParallaxOffsetField(false),
                                            _vlData.ReadYParallaxOffsetField(false));
            return currentOffset;
        }
        public virtual void SetCurrentOffset(Point value)
        {
            _vlData.WriteXParallaxOffsetField(false, value.X);
            _vlData.WriteYParallaxOffsetField(false, value.Y);
        }
        #endregion getter/setter GetCurrentOffset/SetCurrentOffset - combined get/setter together..
        #region GetImageOffsetDelta
        public virtual Point GetImageOffsetDelta(FusionAdjustmentDirection direction)
        {
            int deltaOffX = 0, deltaOffY = 0;
            // The width is read up front because it decides the mirroring below. A direction
            // outside the four cases leaves the delta at (0,0).
            int vldWidth = _vlData.ReadVLDataWidthField();

            switch (direction)
            {
                case FusionAdjustmentDirection.Left:
                    deltaOffX = -1;
                    break;

                case FusionAdjustmentDirection.Right:
                    deltaOffX = 1;
                    break;

                case FusionAdjustmentDirection.Up:
                    deltaOffY = -1;
                    break;

                case FusionAdjustmentDirection.Down:
                    deltaOffY = 1;
                    break;
            }

            // A data width of exactly 1200 mirrors the X step, so Right gives (-1, 0); Y
            // is never mirrored.
            if (1200 == vldWidth)
            {
                deltaOffX = -deltaOffX;
            }

            Point result = new Point(deltaOffX, deltaOffY);
            return result;
        }
        #endregion GetImageOffsetDelta
        #endregion public methods
    }
}
