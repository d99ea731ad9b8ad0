/*
 * A palette info data segment that builds a palette data root object from a top-level memory block
 * and keeps it in a HandleHolder3, which owns it. LoadFromTopLevelData checks the device family,
 * that the block is longer than 8 bytes, and a version/size header read through the loader's
 * serializer. It then creates the object and hands the rest of the load to it. IsInitialized and
 * GetDataInterface report the held object, which stays null until a load succeeds. Any nonzero
 * error code discards it, and Dispose releases the base segment before disposing the holder.
 */
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using Selmetra.Thermography.IRAccess;
using ClrMarshal;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IS2
{
    internal class RomulusPaletteInfoDataSegment : DataSegment
    {
        public RomulusPaletteInfoDataSegment(DemandLoad_Interface loader) : base(loader)
        {
            m_paletteInfo = new HandleHolder3(null);
        }

        private readonly HandleHolder3 m_paletteInfo;

        void OnDispose() { }

        public override IIRRelatedData GetDataInterface()
        {
            RomulusPaletteDataRoot paletteData;
            if (m_paletteInfo.GetHandle() != null)
                paletteData = m_paletteInfo.GetHandle();
            else
                paletteData = null;
            return paletteData;
        }

        public override SegmentType GetSegmentType() => SegmentType.ST_PALETTE_INFO;

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsInitialized() => m_paletteInfo.GetHandle() != null;

        /// <summary>
        /// A load proceeds only when reload is false and nothing is held yet; otherwise err becomes
        /// 50 and any held object is discarded. Because err starts at 13, a block from another
        /// family, a block of 8 bytes or less, or an unaccepted header also ends with 13 and a
        /// return of -1.
        /// </summary>
        public unsafe override int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
        {
            uint size, version;
            DataSerializer serializer;
            int numBytes;
            void* memory;
            int result = -1;

            memory = data.op_MemberSelection().GetMemoryPtrDirect();
            numBytes = (int)data.op_MemberSelection().GetNumAllocatedBytes();
            TI_FAMILY family = m_loader.GetDetectedTIDeviceFamily();
            serializer = m_loader.GetDataSerializer();
            err = 13;

            if (!reload && m_paletteInfo.GetHandle() == null)
            {
                if (family == TI_FAMILY.ROMULUS_TI_FAMILY && (numBytes > 0) && (numBytes > 8))
                {
                    version = serializer.U32FromBuffer((byte*)memory, 0);
                    size = serializer.U32FromBuffer((byte*)memory, 4);
                    // Only version 2 with size 96 or version 3 with size 116 is accepted; for
                    // example, version 3 with size 96 leaves err at 13.
                    if ((version == 2 && size == 96) || (version == 3 && size == 116))
                    {
                        try
                        {
                            m_paletteInfo.reset(new RomulusPaletteData_V1(this, TI_FAMILY.ROMULUS_TI_FAMILY, data));
                        }
                        catch (System.OutOfMemoryException)
                        {
                            // An allocation failure leaves the holder empty, and the check below
                            // turns that into err 8.
                            m_paletteInfo.reset(null);
                        }
                        if (m_paletteInfo.GetHandle() == null)
                            err = 8;
                        else
                            result = m_paletteInfo.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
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
                System.GC.KeepAlive(this);
                return -1;
            }
            System.GC.KeepAlive(this);
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SupportsDirectToFileSerialization() => true;

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try { OnDispose(); }
                finally
                {
                    try { base.Dispose(true); }
                    finally { m_paletteInfo.Dispose(); }
                }
            }
            else
                base.Dispose(false);
        }
    }
}
