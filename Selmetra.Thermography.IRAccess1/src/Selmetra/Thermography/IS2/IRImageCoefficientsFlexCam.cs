using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2
{
    /// <summary>
    /// Descriptor class for single block of IR image coefficients block in an SDF file
    /// </summary>
    internal partial class IRImageCoefficientsFlexCam : DataSegment, IIRImageCoefficientsFlexCam
    {
        public IRImageCoefficientsFlexCam(DemandLoad_Interface loader) : base(loader)
        {
            m_coefficients = new ClrMarshal.FloatArrayHandle();
        }

        /// <summary>
        /// Coefficients of one block; the serialized size is 8 bytes of header plus 4 bytes per
        /// float.
        /// </summary>
        protected int	m_computationID;
        protected int	m_coeffCount;
        protected readonly ClrMarshal.FloatArrayHandle m_coefficients;


        /// <summary>
        /// Implement the part of GetSegmentSize(int fileOffset) that might be reused by subclasses.
        /// </summary>
        protected internal override int GetSegmentSize(int fileOffset)
        {
            // Example: 10 coefficients give 10 * 4 + 8 = 48 bytes. An uninitialized block reports
            // a size of 0.
            return IsInitialized() ? (m_coeffCount * 4 + 8): 0;
        }


        // IMPLEMENTATION

        public override SegmentType GetSegmentType() { return SegmentType.ST_IR_IMAGE_COEFFICIENTS_FLEXCAM; }
        /// <summary>
        /// Needs both a positive count and an array.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)] public override bool IsInitialized() { return (m_coeffCount > 0) && (m_coefficients.GetArray()!=null); }
        
        public override IIRRelatedData GetDataInterface() { return this; }

        /// <summary>
        /// Return priority of the segment in the process of identity data generation
        /// The greater is the number, the higher is priority
        /// </summary>
        public override int GetIdentityPriority() { return 1; }

        /// <summary>
        /// All subclasses must define the implementation to construct an identity data block specific to the segment type
        /// </summary>
        public override unsafe int FeedIdentityData(Selmetra.Thermography.LibSupport1.UUIDGenerator uuidGenerator)
        {
            if (!IsInitialized())
                return 5023;

            int err = 0;
        
            // The identity data is fed from the same bytes that would be written to the file; the
            // file offset -1 means no position in the file is used.
            using (ClrMarshal.MemoryBlockHandle segment = new ClrMarshal.MemoryBlockHandle(GetSerializedSegmentData(-1, ref err)))
            {
                if (segment.GetBlock() == null)
                    return err;
            
                return uuidGenerator.StartContinueGeneration((byte*) segment.op_MemberSelection().GetMemoryPtrDirect(), segment.op_MemberSelection().GetNumAllocatedBytes());
            }
        }

        public virtual int GetComputationID() { return m_computationID; }
        public virtual int GetCoefficientCount() { return m_coeffCount; }
        public virtual float[] GetCoefficients() { return m_coefficients.GetArray(); }

        /// <summary>
        /// Returns the minimum size in bytes of the segment.
        /// </summary>
        protected static uint GetMinSegmentSize()
        {
            // The 12-byte minimum is three 32-bit fields.
            return (3 * 4);
        }

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    try
                    {
                        base.Dispose( disposing );
                    }
                    finally
                    {
                        // The coefficient array handle is released after the base class disposes,
                        // and in a finally block so that it happens even if the base class throws.
                        m_coefficients.Dispose();
                    }
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }


    }
}
