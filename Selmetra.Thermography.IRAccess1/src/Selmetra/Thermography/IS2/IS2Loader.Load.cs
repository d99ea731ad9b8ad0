using System;
using ClrMarshal;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2
{
    // The reading half of IS2Loader, whose native code did not come with the port. The file
    // layout is the one CreateInMemorySegmentTable and UpdateSegmentTableEntry write (and 011's
    // LegacyIS2 IS2V2FileTableOfContents.Deserialize reads): a big-endian magic number whose low
    // byte is 1 for big-endian and 2 for little-endian data, the version, the camera family, the
    // entry count, for version 2 two 16-byte signatures, then the table of (type, size) entries.
    // The segments follow the table back to back; padding entries (ST_INVALID) take space but
    // get no descriptor.
    internal partial class IS2Loader
    {
        private IS2Loader()
        {
            m_segmentsDescriptors = new LibSupportHandle();
            m_is2Descriptor = new IS2DescriptorHolder();
            is2FileSignature = new MemoryBlockHandle();
            irImageSignature = new MemoryBlockHandle();
        }

        // Reads the header and segment table of the descriptor's file and loads the segments; the
        // loader owns the descriptor from here on. Null with err 13 for data that is not IS2.
        protected static unsafe IS2Loader LoadIS2_Internal(IS2Descriptor is2Descriptor, uint openFlags, ref int err)
        {
            IS2Loader loader = new IS2Loader();
            loader.m_is2Descriptor.reset(is2Descriptor);
            loader.m_flags = openFlags;
            BufferedIO reader = is2Descriptor.GetIO();
            byte[] header = new byte[44];
            int headerBytes;
            fixed (byte* headerPtr = header)
                headerBytes = reader.Read(headerPtr, header.Length, 0, ref err);
            if (headerBytes < 10)
            {
                err = 0 != err && 38 != err ? err : 13;
                ((IDisposable)loader).Dispose();
                return null;
            }
            fixed (byte* h = header)
            {
                loader.m_magicNumber = DataSerializer.bigEndianDataSerializer.U16FromBuffer(h, 0);
                switch (loader.m_magicNumber & 0xFF)
                {
                    case 1: loader.m_dataSerializer = DataSerializer.bigEndianDataSerializer; break;
                    case 2: loader.m_dataSerializer = DataSerializer.littleEndianDataSerializer; break;
                    default:
                        err = 13;
                        ((IDisposable)loader).Dispose();
                        return null;
                }
                DataSerializer ds = loader.m_dataSerializer;
                loader.m_fileVersion = ds.U16FromBuffer(h, 2);
                loader.m_cameraFamily = ds.S32FromBuffer(h, 4);
                uint count;
                int tableOffset;
                int entrySize = GetSegmentTableEntrySize(loader.m_fileVersion);
                if (2 == loader.m_fileVersion && 4 != loader.m_cameraFamily && headerBytes >= 44)
                {
                    count = ds.U32FromBuffer(h, 8);
                    loader.is2FileSignature.reset(MemoryBlock.NewCopyOfMemory(h + 12, 16));
                    loader.irImageSignature.reset(MemoryBlock.NewCopyOfMemory(h + 28, 16));
                    tableOffset = 44;
                }
                else
                {
                    // Version 1 and 258, and version 2 of camera family 4, have a 16-bit count.
                    count = ds.U16FromBuffer(h, 8);
                    tableOffset = 2 == loader.m_fileVersion || 258 == loader.m_fileVersion ? 12 : 10;
                    if (2 == loader.m_fileVersion)
                    {
                        loader.is2FileSignature.reset(MemoryBlock.NewZeroed(16));
                        loader.irImageSignature.reset(MemoryBlock.NewZeroed(16));
                    }
                }
                if (0 == entrySize || 0 == count || count > 0xFFFF)
                {
                    err = 13;
                    ((IDisposable)loader).Dispose();
                    return null;
                }
                err = ReadSegmentTable(loader, reader, tableOffset, (int)count, entrySize);
            }
            if (0 == err)
                err = LoadSegments(loader, loader.m_segmentsDescriptors.get(), reader);
            if (0 != err)
            {
                ((IDisposable)loader).Dispose();
                return null;
            }
            return loader;
        }

        private static unsafe int ReadSegmentTable(IS2Loader loader, BufferedIO reader, int tableOffset, int count, int entrySize)
        {
            int err = 0;
            byte[] table = new byte[count * entrySize];
            fixed (byte* t = table)
            {
                if (reader.Read(t, table.Length, tableOffset, ref err) != table.Length)
                    return 0 != err ? err : 13;
                err = AllocateSegmentsDescriptors(loader.m_segmentsDescriptors, (ushort)count);
                if (0 != err)
                    return err;
                DataSerializer ds = loader.m_dataSerializer;
                long offset = tableOffset + table.Length;
                for (int i = 0; i < count; i++)
                {
                    byte* entry = t + i * entrySize;
                    uint type = 2 == loader.m_fileVersion ? ds.U32FromBuffer(entry, 0) : ds.U16FromBuffer(entry, 0);
                    uint size = ds.U32FromBuffer(entry, 1 == loader.m_fileVersion ? 2 : 4);
                    if (0 == type || 0 == size)
                    {
                        if (0 == type && 0 != size)
                            return 13;
                        continue;
                    }
                    if ((uint)SegmentType.ST_INVALID != type)
                    {
                        if (offset + size > int.MaxValue)
                            return 13;
                        IS2SegmentDescriptor descriptor = IS2SegmentDescriptor.New((SegmentType)type, (int)offset, (int)size);
                        if (null == descriptor)
                            return 8;
                        loader.m_segmentsDescriptors.get().Add(descriptor, ref err);
                        if (0 != err)
                            return err;
                    }
                    offset += size;
                }
            }
            return loader.m_segmentsDescriptors.get().GetLength() > 0 ? 0 : 5023;
        }

        // The family the header names.
        protected virtual TI_FAMILY GetConfirmedTIDeviceFamily()
        {
            return (TI_FAMILY)m_cameraFamily;
        }

        // Nothing is held beyond what Dispose frees.
        protected virtual void ReleaseResources()
        {
        }
    }
}
