/*
 * Holds the V2 centre-point backup record for devices of the PRITARA_TI_FAMILY family. A point
 * reaches it in one of two ways. LoadFromTopLevelData checks the device family, the block length
 * and the version and size header words, builds a PritaraCalibratedMeasurementPoint_V2 over the
 * block and lets that point do the actual load. InitializeNew instead builds a fresh 0x24-byte
 * block from the device-side V1 marker and the given capture settings. GetDataInterface and
 * IsInitialized both depend only on whether the owned handle currently holds a point.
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

    internal partial class PritaraCalibratedMeasurementPointBackupDataSegment : DataSegment
    {
        public PritaraCalibratedMeasurementPointBackupDataSegment(DemandLoad_Interface loader) : base(loader)
        {
            // Starts with an empty handle, so IsInitialized stays false until a load or
            // InitializeNew succeeds.
            m_pointInfo = new PointV2Handle(null);
        }

        /// <summary>
        /// Owned by this segment; Dispose releases it after the base segment has been disposed.
        /// </summary>
        private readonly PointV2Handle m_pointInfo;

        public override IIRRelatedData GetDataInterface()
        {
            // Hands out the point itself as IIRRelatedData, or null while the handle is empty.
            return ((this.m_pointInfo.GetPoint() != null) ? ((IIRRelatedData) this.m_pointInfo.GetPoint()) : null);
        }

        public override SegmentType GetSegmentType()
        {
            return SegmentType.ST_ONLINE_IMAGING_CALIBRATED_MEASUREMENT_POINT;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsInitialized()
        {
            return (this.m_pointInfo.GetPoint() != null);
        }

        /// <summary>
        /// Unlike the V1 segment, this load does not refuse reloads and does not check for an
        /// existing point; a new point replaces the old one.
        /// </summary>
        public override unsafe int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
        {
            // Stays -1 unless the point's own load succeeds, and -1 is also what every failure
            // path returns.
            int totalDataProcessed = -1;
            void* memoryPtrDirect = data.op_MemberSelection().GetMemoryPtrDirect();
            int numAllocatedBytes = (int) data.op_MemberSelection().GetNumAllocatedBytes();
            TI_FAMILY detectedTIDeviceFamily = this.m_loader.GetDetectedTIDeviceFamily();
            DataSerializer dataSerializer = this.m_loader.GetDataSerializer();
            // If the family, length or header check below fails, the block is skipped and this 13
            // survives, so the method drops any point and returns -1.
            err = 13;
            // Requires a legacy device, more than 8 bytes, and a header of version 2 with size
            // 0x24.
            if (((detectedTIDeviceFamily == TI_FAMILY.PRITARA_TI_FAMILY) && ((numAllocatedBytes > 0) && (numAllocatedBytes > 8))) && ((dataSerializer.U32FromBuffer(((byte*) memoryPtrDirect), 0) == 2) && (dataSerializer.U32FromBuffer(((byte*) memoryPtrDirect), 4) == 0x24)))
            {
                try
                {
                    this.m_pointInfo.reset(new PritaraCalibratedMeasurementPoint_V2(this, TI_FAMILY.PRITARA_TI_FAMILY, data));
                }
                catch (OutOfMemoryException)
                {
                    this.m_pointInfo.reset(null);
                }
                // Reaching here with no point means construction ran out of memory, which is
                // reported as error 8.
                if (this.m_pointInfo.GetPoint() == null)
                {
                    err = 8;
                }
                else
                {
                    // From here the point's own load sets both err and the count of bytes
                    // processed.
                    totalDataProcessed = this.m_pointInfo.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
                }
            }
            // Success needs err to be exactly 0 after the point's load; any other code falls
            // through to the failure path.
            if (0 == err)
            {
                GC.KeepAlive(this);
                return totalDataProcessed;
            }
            // Clears the handle on failure, so a half-loaded point is never exposed through
            // GetDataInterface.
            this.m_pointInfo.reset(null);
            GC.KeepAlive(this);
            return -1;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SupportsDirectToFileSerialization()
        {
            return true;
        }

        /// <summary>
        /// Creates the backup segment's point from the device's V1 marker and the capture settings.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool InitializeNew(IS2Loader loader, float captureEmissivity, float captureBackgroundTempC)
        {
            CALIBRATED_ELEMENT_INFO_V2* newInfo;
            CALIBRATED_ELEMENT_INFO_V1* sourceInfo;
            MemoryBlockHandle dataBlock = null;
            bool hasPoint = false;
            // Uses the same source lookup as the backup proxy's InitializeNew, so both build from
            // the same device-side V1 marker.
            IIRMarkerSetup timarkersetup = IIRDataServices.GetTIDeviceSideCalibratedMarkerData(loader, false);
            if (null != timarkersetup)
            {
                PritaraCalibratedMeasurementPoint point = timarkersetup as PritaraCalibratedMeasurementPoint;
                if (null != point)
                {
                    sourceInfo = point.GetDataPtr_V1();
                    if (null != sourceInfo)
                    {
                        // Unlike the proxy's InitializeNew, this allocates a standalone 0x24-byte
                        // block and hands it to a new point, rather than allocating through an
                        // existing proxy.
                        MemoryBlockHandle newBlock = new MemoryBlockHandle(MemoryBlock.New(0x24));
                        // Set only after the point is built; if an exception escapes earlier, the
                        // finally block below disposes the new data block.
                        bool completed = false;
                        try
                        {
                            dataBlock = newBlock;
                            newInfo = (CALIBRATED_ELEMENT_INFO_V2*) dataBlock.op_MemberSelection().GetMemoryPtrDirect();
                            // Uses the same layout as the backup proxy: version 2 and size 0x24 in
                            // the header, the five V1 ints copied from matching offsets, then the
                            // emissivity at +0x1c and the background °C at +0x20.
                            if (null != newInfo)
                            {
                                *((int*) newInfo) = 2;
                                *((int*) ((byte*) newInfo + 4)) = 0x24;
                                *((int*) ((byte*) newInfo + 8)) = *((int*) ((byte*) sourceInfo + 8));
                                *((int*) ((byte*) newInfo + 12)) = *((int*) ((byte*) sourceInfo + 12));
                                *((int*) ((byte*) newInfo + 0x10)) = *((int*) ((byte*) sourceInfo + 0x10));
                                *((int*) ((byte*) newInfo + 20)) = *((int*) ((byte*) sourceInfo + 20));
                                *((int*) ((byte*) newInfo + 0x18)) = *((int*) ((byte*) sourceInfo + 0x18));
                                *((float*) ((byte*) newInfo + 0x1c)) = captureEmissivity;
                                *((float*) ((byte*) newInfo + 0x20)) = captureBackgroundTempC;
                            }
                            try
                            {
                                // The point is built over dataBlock, so if construction throws
                                // OutOfMemoryException the handle is emptied instead.
                                this.m_pointInfo.reset(new PritaraCalibratedMeasurementPoint_V2(this, TI_FAMILY.PRITARA_TI_FAMILY, dataBlock));
                            }
                            catch (OutOfMemoryException)
                            {
                                this.m_pointInfo.reset(null);
                            }
                            // A failed construction leaves no point, so the method returns false.
                            hasPoint = (this.m_pointInfo.GetPoint() != null) || hasPoint;
                            completed = true;
                        }
                        finally
                        {
                            if (!completed && (dataBlock != null))
                            {
                                dataBlock.Dispose();
                            }
                        }
                        // The local handle is disposed once the point has been built from it, so
                        // the point must not depend on this handle staying open.
                        dataBlock.Dispose();
                    }
                }
            }
            return hasPoint;
        }

        /// <summary>
        /// Disposes the base segment first, and the inner finally still releases the point handle
        /// if the base disposal throws.
        /// </summary>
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
