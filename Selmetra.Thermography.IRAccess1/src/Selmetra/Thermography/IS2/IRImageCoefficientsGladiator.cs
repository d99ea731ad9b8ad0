/*
 * Holds one image-coefficient record of a data segment: a computation id, two float factors,
 * scalar sensor readings, display temperature limits, and a count plus an array of U-inverse
 * segments. Each segment is a temperature band with three coefficients. The constructor starts
 * with an empty array, so IsInitialized stays false until the array, a positive count and an
 * accepted id (4 or 5) are all set. CalcSegmentSize derives the serialized size from the id and
 * count, and FeedIdentityData serializes the segment and feeds its bytes to a UUID generator.
 * Dispose drops the array after base disposal, even if that throws.
 */
using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;

namespace Selmetra.Thermography.IS2
{
    partial class IRImageCoefficientsGladiator : DataSegment, IIRImageCoefficientsGladiator
    {
        public IRImageCoefficientsGladiator(DemandLoad_Interface loader) : base(loader)
        {
            // An empty holder rather than a null field, so get() can be called before any segments
            // are loaded.
            m_UInverseSegments = new SegmentArrayHandle(null);
        }

        /// <summary>
        /// Sequential layout of two shorts and three floats, for which Marshal.SizeOf gives 16
        /// bytes, the per-segment unit in CalcSegmentSize.
        /// </summary>
        internal struct GLADIATOR_UINVERSE_SEGMENT_ATTRIBUTES
        {
            public short minT;
            public short maxT;
            public float Coefficient0;
            public float Coefficient1;
            public float Coefficient2;
        }


        protected int m_ComputationId;
        protected float m_M0;
        protected float m_M1;
        protected uint m_FPGAVBias;
        protected UInt16 m_CavityTemp;
        protected UInt16 m_ShutterTemp;
        protected UInt16 m_LensTemp;
        protected UInt16 m_PackageTemp;
        protected UInt16 m_HallOUTb;
        protected UInt16 m_ThermistorOUTb;
        protected UInt16 m_FineOffserAtCenterPixel;
        protected float m_DisplayTempMinC;
        protected float m_DisplayTempMaxC;
        protected UInt16 m_NumUInverseSegments;

        /// <summary>
        /// Readonly: the holder object never changes, and its array is swapped through the holder.
        /// </summary>
        protected readonly SegmentArrayHandle m_UInverseSegments;

        protected internal override int
        GetSegmentSize(int fileOffset)
        {
            // The file offset plays no part; the size depends only on the id and the count.
            return CalcSegmentSize(m_ComputationId, m_NumUInverseSegments);
        }

        protected override void Dispose(Boolean disposing)
        {
            // The finalizer path leaves the managed segment holder alone.
            if (disposing == false)
            {
                base.Dispose(false);
                return;
            }

            try
            {
                base.Dispose(true);
            }
            finally
            {
                // In finally, so the segment array is dropped even if base disposal throws.
                m_UInverseSegments.Dispose();
            }
        }

        #region Implementing IIRRelatedData

        

        public override SegmentType
        GetSegmentType()
        {
            return SegmentType.ST_IR_IMAGE_COEFFICIENTS_GLADIATOR;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean
        IsInitialized()
        {
            // All three checks must pass; for example, a count of 3 with no array, or an array
            // with id 6, reports false.
            return (m_UInverseSegments.get() == null || m_NumUInverseSegments <= 0 || IsValidComputationId(m_ComputationId) == false) 
                ? false : true;
        }

        public override IIRRelatedData
        GetDataInterface()
        {
            return this;
        }

        #endregion

        #region Implementing IIRImageCoefficientsGladiator

        public override Int32
        GetIdentityPriority()
        {
            return 3;
        }

        public override Int32
        FeedIdentityData(LibSupport1.UUIDGenerator uuidGenerator)
        {
            if (IsInitialized() == false)
            {
                // Returned before any serialization, leaving the generator untouched.
                return 5023;
            }

            Int32 serializedBlockLength = 0;
            // Offset -1 is passed to the serializer, and the using block disposes the handle on
            // every return path below.
            using (MemoryBlockHandle
                memBlock = new MemoryBlockHandle(
                GetSerializedSegmentData(-1, ref serializedBlockLength)))
            {
                if (memBlock.GetBlock() == null)
                {
                    // With no block, the value the serializer wrote through its ref argument is
                    // returned.
                    return serializedBlockLength;
                }

                unsafe
                {
                    // Feeds the whole allocated block and returns the generator's result.
                    return uuidGenerator.StartContinueGeneration(
                        (byte*)memBlock.GetBlock().GetMemoryPtrDirect(), memBlock.GetBlock().GetNumAllocatedBytes());
                }
            }
        }

        public virtual int
        GetComputationID()
        {
            return m_ComputationId;
        }

        public virtual float
        GetDisplayMinTempC()
        {
            return m_DisplayTempMinC;
        }

        public virtual float
        GetDisplayMaxTempC()
        {
            return m_DisplayTempMaxC;
        }

        public virtual float
        GetM0()
        {
            return m_M0;
        }

        public virtual float
        GetM1()
        {
            return m_M1;
        }

        public virtual uint
        GetFPGAVBias()
        {
            return m_FPGAVBias;
        }

        public virtual UInt16
        GetCavityTemp()
        {
            return m_CavityTemp;
        }

        public virtual UInt16
        GetShutterTemp()
        {
            return m_ShutterTemp;
        }

        public virtual UInt16
        GetLensTemp()
        {
            return m_LensTemp;
        }

        public virtual UInt16
        GetPackageTemp()
        {
            return m_PackageTemp;
        }

        public virtual UInt16
        GetHallOUTb()
        {
            return m_HallOUTb;
        }

        public virtual UInt16
        GetThermistorOUTb()
        {
            return m_ThermistorOUTb;
        }

        public virtual UInt16
        GetFineOffsetAtCenterPixel()
        {
            return m_FineOffserAtCenterPixel;
        }

        public virtual UInt16
        GetUInverseSegmentsCount()
        {
            return m_NumUInverseSegments;
        }

        // The temperature band and coefficients of one U-inverse segment; 87 for an index outside
        // the loaded segments.
        public virtual int GetUInverseSegmentAttributes(UInt16 segmentIdx, ref short minT, ref short maxT, ref float a0, ref float a1, ref float a2)
        {
            GLADIATOR_UINVERSE_SEGMENT_ATTRIBUTES[] segments = m_UInverseSegments.get();
            // Checks the index against both the count and the real array length, so a count larger
            // than the array yields 87 instead of an exception; on 87 the ref arguments keep their
            // values.
            if (segments == null || segmentIdx >= m_NumUInverseSegments || segmentIdx >= segments.Length)
            {
                return 87;
            }
            minT = segments[segmentIdx].minT;
            maxT = segments[segmentIdx].maxT;
            a0 = segments[segmentIdx].Coefficient0;
            a1 = segments[segmentIdx].Coefficient1;
            a2 = segments[segmentIdx].Coefficient2;
            return 0;
        }

        #endregion

        #region Out of interface members

        [return: MarshalAs(UnmanagedType.U1)]
        protected static Boolean
        IsValidComputationId(int id)
        {
            // Only ids 4 and 5 are accepted, the same two that CalcSegmentSize sizes.
            return (id == 5 ||
                    id == 4)
                ? true : false;
        }

        protected static int 
        CalcSegmentSize(int computationId, UInt16 numUInverseSegments)
        {
            switch (computationId)
            {
                case 5:
                case 4:
                    {
                        // Count times 16 plus 34 fixed bytes, with 8 more for id 5. With 3
                        // segments, id 4 gives 82 and id 5 gives 90; any other id gives 0.
                        int ts = (numUInverseSegments > 0 ? numUInverseSegments : 0) * Marshal.SizeOf(new GLADIATOR_UINVERSE_SEGMENT_ATTRIBUTES()) + 34;
                        return computationId == 5 ? ts + 8 : ts;
                    }
                default:
                    break;
            }
            return 0;
        }

        #endregion
    }
}
