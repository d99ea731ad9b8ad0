/*
 * Represents a data segment that builds a PritaraCalibratedMeasurementPoint_V1 from a top-level
 * memory block. LoadFromTopLevelData checks the device family and the 8-byte version/size header,
 * creates the point and hands it the same block to finish loading. The segment owns the point
 * through m_pointInfo, and the point gets this segment as its data host.
 */
namespace Selmetra.Thermography.IS2
{
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRData;
    using Selmetra.Thermography.LibSupport1;
    using ClrMarshal;
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    internal partial class PritaraCalibratedMeasurementPointDataSegment : DataSegment
    {
        /// <summary>
        /// The segment starts empty, so IsInitialized and GetDataInterface report no data until a
        /// load succeeds.
        /// </summary>
        public PritaraCalibratedMeasurementPointDataSegment(DemandLoad_Interface loader) : base(loader)
        {
            m_pointInfo = new PointV1Handle(null);
        }

        private readonly PointV1Handle m_pointInfo;

        public override IIRRelatedData GetDataInterface()
        {
            return ((this.m_pointInfo.GetPoint() != null) ? ((IIRRelatedData) this.m_pointInfo.GetPoint()) : null);
        }

        public override SegmentType GetSegmentType()
        {
            return SegmentType.ST_THERMA_DATA_2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsInitialized()
        {
            return (this.m_pointInfo.GetPoint() != null);
        }

        /// <summary>
        /// Returns the byte count that the point's own load reports, or -1 on any failure, in which
        /// case the held point is released.
        /// </summary>
        public override unsafe int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
        {
            int totalDataProcessed = -1;
            void* memoryPtrDirect = data.op_MemberSelection().GetMemoryPtrDirect();
            int numAllocatedBytes = (int) data.op_MemberSelection().GetNumAllocatedBytes();
            TI_FAMILY detectedTIDeviceFamily = this.m_loader.GetDetectedTIDeviceFamily();
            DataSerializer dataSerializer = this.m_loader.GetDataSerializer();
            // err starts nonzero, and only the point's own LoadFromTopLevelData can clear it. Any
            // skipped check, such as the wrong family, a buffer of 8 bytes or less, or a header
            // mismatch, therefore ends in failure.
            err = 13;
            // Loading happens once: a reload request or a second call on an already loaded segment
            // is rejected, and the existing point is then released below.
            if (!reload && (this.m_pointInfo.GetPoint() == null))
            {
                if (detectedTIDeviceFamily == TI_FAMILY.PRITARA_TI_FAMILY)
                {
                    if ((numAllocatedBytes > 0) && (numAllocatedBytes > 8))
                    {
                        // The header is read through the loader's serializer as two 32-bit values,
                        // the version at byte 0 and the size at byte 4.
                        uint version = dataSerializer.U32FromBuffer(((byte*) memoryPtrDirect), 0);
                        uint size = dataSerializer.U32FromBuffer(((byte*) memoryPtrDirect), 4);
                        if ((version == 1) && (size == 0x1c))
                        {
                            try
                            {
                                // An allocation failure is turned into a null point, which is
                                // reported below as error 8 instead of propagating.
                                this.m_pointInfo.reset(new PritaraCalibratedMeasurementPoint_V1(this, TI_FAMILY.PRITARA_TI_FAMILY, data));
                            }
                            catch (OutOfMemoryException)
                            {
                                this.m_pointInfo.reset(null);
                            }
                            if (this.m_pointInfo.GetPoint() == null)
                            {
                                err = 8;
                            }
                            else
                            {
                                totalDataProcessed = this.m_pointInfo.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
                            }
                        }
                    }
                }
            }
            else
            {
                err = 50;
            }
            // On any error the point is dropped so that IsInitialized returns false after a failed
            // load.
            if (0 != err)
            {
                this.m_pointInfo.reset(null);
                GC.KeepAlive(this);
                return -1;
            }
            GC.KeepAlive(this);
            return totalDataProcessed;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SupportsDirectToFileSerialization()
        {
            return true;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            try
            {
                if (disposing)
                {
                    try
                    {
                    }
                    finally
                    {
                        // The point is disposed in a finally block after the base disposal, so it
                        // is released even if the base disposal throws.
                        try
                        {
                            base.Dispose(true);
                        }
                        finally
                        {
                            this.m_pointInfo.Dispose();
                        }
                    }
                }
                else
                {
                    base.Dispose(false);
                }
            }
            finally
            {
            }
        }
    }
}
