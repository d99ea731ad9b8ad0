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
            m_pointInfo = new PointV2Handle(null);
        }

        private readonly PointV2Handle m_pointInfo;

        public override IIRRelatedData GetDataInterface()
        {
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
            int totalDataProcessed = -1;
            void* memoryPtrDirect = data.op_MemberSelection().GetMemoryPtrDirect();
            int numAllocatedBytes = (int) data.op_MemberSelection().GetNumAllocatedBytes();
            TI_FAMILY detectedTIDeviceFamily = this.m_loader.GetDetectedTIDeviceFamily();
            DataSerializer dataSerializer = this.m_loader.GetDataSerializer();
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
                if (this.m_pointInfo.GetPoint() == null)
                {
                    err = 8;
                }
                else
                {
                    totalDataProcessed = this.m_pointInfo.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
                }
            }
            if (0 == err)
            {
                GC.KeepAlive(this);
                return totalDataProcessed;
            }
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
            CALIBRATED_ELEMENT_INFO_V2* pointer2;
            CALIBRATED_ELEMENT_INFO_V1* pointer3;
            MemoryBlockHandle _ptr = null;
            bool flag = false;
            IIRMarkerSetup timarkersetup = IIRDataServices.GetTIDeviceSideCalibratedMarkerData(loader, false);
            if (null != timarkersetup)
            {
                PritaraCalibratedMeasurementPoint point = timarkersetup as PritaraCalibratedMeasurementPoint;
                if (null != point)
                {
                    pointer3 = point.GetDataPtr_V1();
                    if (null != pointer3)
                    {
                        MemoryBlockHandle newBlock = new MemoryBlockHandle(MemoryBlock.New(0x24));
                        bool completed = false;
                        try
                        {
                            _ptr = newBlock;
                            pointer2 = (CALIBRATED_ELEMENT_INFO_V2*) _ptr.op_MemberSelection().GetMemoryPtrDirect();
                            if (null != pointer2)
                            {
                                *((int*) pointer2) = 2;
                                *((int*) ((byte*) pointer2 + 4)) = *((int*) ((byte*) pointer3 + 4));
                                *((int*) ((byte*) pointer2 + 8)) = *((int*) ((byte*) pointer3 + 8));
                                *((int*) ((byte*) pointer2 + 12)) = *((int*) ((byte*) pointer3 + 12));
                                *((int*) ((byte*) pointer2 + 0x10)) = *((int*) ((byte*) pointer3 + 0x10));
                                *((int*) ((byte*) pointer2 + 20)) = *((int*) ((byte*) pointer3 + 20));
                                *((int*) ((byte*) pointer2 + 0x18)) = *((int*) ((byte*) pointer3 + 0x18));
                                *((float*) ((byte*) pointer2 + 0x1c)) = captureEmissivity;
                                *((float*) ((byte*) pointer2 + 0x20)) = captureBackgroundTempC;
                            }
                            try
                            {
                                this.m_pointInfo.reset(new PritaraCalibratedMeasurementPoint_V2(this, TI_FAMILY.PRITARA_TI_FAMILY, _ptr));
                            }
                            catch (OutOfMemoryException)
                            {
                                this.m_pointInfo.reset(null);
                            }
                            // A failed construction leaves no point, so the method returns false.
                            flag = (this.m_pointInfo.GetPoint() != null) || flag;
                            completed = true;
                        }
                        finally
                        {
                            if (!completed && (_ptr != null))
                            {
                                _ptr.Dispose();
                            }
                        }
                        // The local handle is disposed once the point has been built from it, so
                        // the point must not depend on this handle staying open.
                        _ptr.Dispose();
                    }
                }
            }
            return flag;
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
