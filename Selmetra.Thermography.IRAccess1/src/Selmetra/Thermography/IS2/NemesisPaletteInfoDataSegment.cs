/*
 * Handles the palette-info segment of IS2 data. LoadFromTopLevelData checks the block's leading
 * version and size words; if they match, it creates a NemesisPaletteData_V1 and lets that object
 * parse the block. The created object lives in a HandleHolder2, which GetDataInterface and
 * IsInitialized read. The holder is emptied on any load error and disposed with the segment, so a
 * segment loads only once.
 */
namespace Selmetra.Thermography.IS2
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRData;
    using Selmetra.Thermography.LibSupport1;
    using ClrMarshal;

    internal class NemesisPaletteInfoDataSegment : DataSegment
    {
        public NemesisPaletteInfoDataSegment(DemandLoad_Interface loader) : base(loader)
        {
            m_paletteInfo = new HandleHolder2(null);
        }

        private readonly HandleHolder2 m_paletteInfo;

        public override IIRRelatedData GetDataInterface()
        {
            NemesisPaletteDataRoot paletteData;

            if (m_paletteInfo.GetHandle() == null)
            {
                paletteData = null;
            }
            else
            {
                paletteData = m_paletteInfo.GetHandle();
            }

            return paletteData;
        }

        public override SegmentType GetSegmentType()
        {
            return SegmentType.ST_PALETTE_INFO;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsInitialized()
        {
            return m_paletteInfo.GetHandle() != null;
        }

        /// <summary>
        /// err starts at 13 and keeps that value if a format check fails. A reload, or a segment
        /// that already holds data, gives 50; a failed allocation gives 8; otherwise the palette's
        /// own load sets err. Any nonzero err empties the holder and returns -1, so a reload also
        /// disposes a palette already held. Example: 100 bytes on a Nemesis device with words 1 and
        /// 76 returns the palette's result if it sets err to 0. Version 2 leaves err at 13 and
        /// returns -1.
        /// </summary>
        public override unsafe int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
        {
            int result = -1;
            void* dataPtr = data.op_MemberSelection().GetMemoryPtrDirect();
            int dataSize = (int)data.op_MemberSelection().GetNumAllocatedBytes();
            TI_FAMILY deviceFamily = m_loader.GetDetectedTIDeviceFamily();
            DataSerializer serializer = m_loader.GetDataSerializer();
            err = 13;

            if (!reload && m_paletteInfo.GetHandle() == null)
            {
                if (deviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY && dataSize > 0 && dataSize > 8)
                {
                    uint version = serializer.U32FromBuffer((byte*)dataPtr, 0);
                    uint sizeBytes = serializer.U32FromBuffer((byte*)dataPtr, 4);

                    if (version == 1U && sizeBytes == 76U)
                    {
                        try
                        {
                            m_paletteInfo.reset(new NemesisPaletteData_V1(this, deviceFamily, data));
                        }
                        catch (System.OutOfMemoryException)
                        {
                            m_paletteInfo.reset(null);
                        }

                        if (m_paletteInfo.GetHandle() == null)
                        {
                            err = 8;
                        }
                        else
                        {
                            result = m_paletteInfo.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
                        }
                    }
                }
            }
            else
            {
                err = 50;
            }

            if (err != 0)
            {
                m_paletteInfo.reset(null);
                // Keeps this segment reachable until the method ends, so its finalizer can't run
                // while the load is still in progress.
                System.GC.KeepAlive(this);
                return -1;
            }

            System.GC.KeepAlive(this);
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SupportsDirectToFileSerialization()
        {
            return true;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Base cleanup runs first, and the finally disposes the palette holder even if that
            // cleanup throws. On the finalizer path the managed holder is left alone.
            if (disposing)
            {
                try
                {
                    base.Dispose(true);
                }
                finally
                {
                    m_paletteInfo.Dispose();
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
