/*
 * Keeps a center-box record of a fixed 24 bytes. It holds the minimum and maximum width and
 * height, a flags word and an LTRB rectangle, all as 16-bit values. LoadFromTopLevelData parses a
 * version-0 block into the fields, and GetSerializedSegmentData writes them back at the same
 * offsets, with the two reserved words at 2 and 12 written as zero. The stored rectangle keeps
 * right and bottom as inclusive edges. GetRectangle and SetRectangle shift those edges by one, so
 * callers always see exclusive bounds.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.LibSupport1;
using Selmetra.Thermography.IRData;
using System.Drawing;

namespace Selmetra.Thermography.IS2
{
    /// <summary>
    /// Represents the CenterboxDataSegment information in an SDF file.
    /// </summary>
    internal class GladiatorCenterBoxDataSegment : DataSegment, IGladiatorCenterbox
    {
        public GladiatorCenterBoxDataSegment(DemandLoad_Interface loader) : base(loader)
        {
        }

        /// <summary>
        /// These are filled from offsets 4, 6, 8, 10 and 14 of the loaded block and are written
        /// back at the same offsets.
        /// </summary>
        protected ushort m_MinWidth ;
        protected ushort m_MinHeight ;
        protected ushort m_MaxWidth ;
        protected ushort m_MaxHeight ;
        protected ushort m_CenterboxFlags ;

        /// <summary>
        /// Right and Bottom hold the last pixel inside the box, not the one past it.
        /// </summary>
        protected Rectangle m_centerboxCoordinates;

        /// <summary>
        /// Overridden segment size
        /// </summary>
        protected internal override int GetSegmentSize(int fileOffset)
        {
            // The size is fixed whatever the contents. It matches GetMinSegmentSize(0) and the
            // byte count that LoadFromTopLevelData returns.
            return 24;
        }

        // IMPLEMENTATION

        /// <summary>
        /// Gets the segment type for this DataSegment object.
        /// </summary>
        public override SegmentType GetSegmentType() { return SegmentType.ST_GLADIATOR_CENTER_BOX; }

        /// <summary>
        /// This method always returns true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)] public override bool IsInitialized() { return true; }
    
    
        /// <summary>
        /// Serializes the passed data into the DataSegment object.
        /// </summary>
        public override unsafe int LoadFromTopLevelData(ClrMarshal.MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)]bool reload, ref int err)
        {
            // Rejects blocks shorter than the 24 bytes read below. A 20-byte block, for example,
            // returns -1 with err 13.
            if (data.op_MemberSelection().GetNumAllocatedBytes() <= 0 ||        // empty data?
                data.op_MemberSelection().GetNumAllocatedBytes() < (int) GetMinSegmentSize(0))  // too small?
            {
                err = 13;
                GC.KeepAlive(this);
                return -1;
            }

            byte* pInBuf = (byte*) data.op_MemberSelection().GetMemoryPtrDirect();

            //Get the version number
            ushort segmentVersion = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 0);

            // Only version 0 is accepted, and any other version is rejected before a field is
            // changed.
            if (segmentVersion != 0)
            {
                err = 13;
                GC.KeepAlive(this);
                return -1;
            }

            // The words at 2 and 12 are read into a throwaway local and not kept; serialization
            // writes zero in their place.
            ushort unused = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 2);
        
            m_MinWidth = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 4);
        
            m_MinHeight = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 6);
        
            m_MaxWidth = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 8);
        
            m_MaxHeight = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 10);
        
            unused = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 12);
            
            m_CenterboxFlags = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 14);

            ushort left, top, right, bottom;

            left = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 16);

            top = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 18);

            right = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 20);

            bottom = m_loader.GetDataSerializer().U16FromBuffer(pInBuf, 22);

            // FromLTRB keeps the raw edges, so the internal Width is right - left. For example,
            // left 10 and right 19 give an internal width of 9, which GetRectangle reports as 10.
            Rectangle r = Rectangle.FromLTRB(left, top, right, bottom);

            m_centerboxCoordinates = r;

            // Returns 24, the number of bytes consumed. The block's values are copied into fields
            // and the block itself is not stored.
            err = 0;
            GC.KeepAlive(this);
            return 24;
        }

        /// <summary>
        /// Gets the serialized segment data. See DataSegment.GetSerializedSegmentData for details.
        /// </summary>
        public override unsafe MemoryBlock GetSerializedSegmentData(int fileOffset, ref int err)
        {
            // The block is sized by AllocateMemForSerialization for fileOffset; a nonzero err from
            // it ends the call with null.
            using (ClrMarshal.MemoryBlockHandle segArray = new ClrMarshal.MemoryBlockHandle(AllocateMemForSerialization(fileOffset, ref err)))
            {
                if (err != 0)
                    return null;
            
                byte* pArray = (byte*) segArray.op_MemberSelection().GetMemoryPtrDirect();
                int nAllocated = (int) segArray.op_MemberSelection().GetNumAllocatedBytes();
                // The field offsets mirror LoadFromTopLevelData, and the reserved words at 2 and
                // 12 are written as zero.
                m_loader.GetDataSerializer().U16ToBuffer(pArray, 0, GetSegmentVer());
                m_loader.GetDataSerializer().U16ToBuffer(pArray, 2, 0);
                m_loader.GetDataSerializer().U16ToBuffer(pArray, 4, m_MinWidth);
                m_loader.GetDataSerializer().U16ToBuffer(pArray, 6, m_MinHeight);

                m_loader.GetDataSerializer().U16ToBuffer(pArray, 8, m_MaxWidth);
                m_loader.GetDataSerializer().U16ToBuffer(pArray, 10 , m_MaxHeight);
                m_loader.GetDataSerializer().U16ToBuffer(pArray, 12 , 0);
                m_loader.GetDataSerializer().U16ToBuffer(pArray, 14 , m_CenterboxFlags);
                // The casts to ushort wrap values outside 0..65535, so a Left of -1 is written as
                // 65535.
                m_loader.GetDataSerializer().U16ToBuffer(pArray, 16 , (ushort) m_centerboxCoordinates.Left);
                m_loader.GetDataSerializer().U16ToBuffer(pArray, 18 , (ushort) m_centerboxCoordinates.Top);
                m_loader.GetDataSerializer().U16ToBuffer(pArray, 20 , (ushort) m_centerboxCoordinates.Right);
                m_loader.GetDataSerializer().U16ToBuffer(pArray, 22 , (ushort) m_centerboxCoordinates.Bottom);

                // The writes above do not change err, so this branch returns the block whenever
                // the allocation succeeded.
                if( err == 0 )
                {
                    return segArray.release();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary> @see Selmetra.Thermography.IRData.IGladiatorCenterbox#GetSegmentVersion() </summary>
        public virtual ushort GetSegmentVersion() { return (ushort) m_segmentVersion; }
    
        /// <summary> @see Selmetra.Thermography.IRData.IGladiatorCenterbox#GetMinWidth() </summary>
        public virtual ushort GetMinWidth() {return m_MinWidth;}

        /// <summary> @see Selmetra.Thermography.IRData.IGladiatorCenterbox#GetMinHeight() </summary>
        public virtual ushort GetMinHeight() {return m_MinHeight;}

        /// <summary> @see Selmetra.Thermography.IRData.IGladiatorCenterbox#GetMaxWidth() </summary>
        public virtual ushort GetMaxWidth() {return m_MaxWidth;}

        /// <summary> @see Selmetra.Thermography.IRData.IGladiatorCenterbox#GetMaxHeight() </summary>
        public virtual ushort GetMaxHeight() {return m_MaxHeight;}

        /// <summary> @see Selmetra.Thermography.IRData.IGladiatorCenterbox#GetCenterboxFlags() </summary>
        public virtual ushort GetCenterboxFlags() {return m_CenterboxFlags;}
    
        /// <summary> @see Selmetra.Thermography.IRData.IGladiatorCenterbox#setCenterboxFlags( ushort ) </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SetCenterboxFlags(ushort value)
        {
            // Any value is stored as given and true is always returned.
            m_CenterboxFlags = value;
            return true;
        }


        ///<summary> @see Selmetra.Thermography.IRData.IGladiatorCenterbox#getRectangle() </summary>
        public virtual System.Drawing.Rectangle GetRectangle()
        {
            Rectangle r = new Rectangle();

            // Adds one to right and bottom to turn the inclusive stored edges into exclusive
            // bounds. Stored edges 10..19 become Right 20 and Width 10.
            r = Rectangle.FromLTRB(m_centerboxCoordinates.Left, m_centerboxCoordinates.Top, m_centerboxCoordinates.Right + 1, m_centerboxCoordinates.Bottom + 1);
            return r;
        }
    
        ///<summary> @see Selmetra.Thermography.IRData.IGladiatorCenterbox#setRectangle(Rectangle) </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SetRectangle(System.Drawing.Rectangle newArea)
        {
            // SetRectangle subtracts one from right and bottom. A rectangle read with
            // GetRectangle and set back therefore keeps its size.
            Rectangle r = Rectangle.FromLTRB( newArea.Left, newArea.Top, newArea.Right - 1, newArea.Bottom - 1);
            m_centerboxCoordinates = r;
            return true;
        }


        // Internal Methods

        /// <summary>
        /// Returns the bytes of the segment that should be present at the specified version.
        /// </summary>
        protected static uint GetMinSegmentSize(ushort ver)
        {
            // Any version other than 0 yields 0. LoadFromTopLevelData only ever asks for version
            // 0.
            return (ver == 0) ? (uint)24 : (uint)0;
        }

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            // Both branches end in base.Dispose; the disposing branch runs it from a finally block
            // behind an empty try.
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose( disposing );
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }
    }
}
