/*
 * Wraps fixed-layout binary records from a thermal image container in managed objects. Segment
 * classes check the detected device family and a leading version/size pair in a raw memory block.
 * They then build a versioned record object over that block and pass loading on to it. Small owner
 * classes hold one record each and dispose the old record whenever a different one replaces it.
 * Record classes read fields straight from the block at fixed byte offsets, return 0, -1 or
 * all-ones when no block is present, and swap byte order in place around serialization when
 * serializer and platform disagree.
 */
namespace ClrMarshal
{
    using Selmetra.Thermography.IS2;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Owns at most one calibration-extension record; a null reference means empty. The owner
    /// disposes the record when it is replaced through reset or when the owner itself is disposed.
    /// </summary>
    internal class CalDataExtensionHandle : IDisposable
    {
        private NemesisCalDataExtensionRoot m_handle;

        public CalDataExtensionHandle(NemesisCalDataExtensionRoot _ptr)
        {
            this.m_handle = _ptr;
        }

        public NemesisCalDataExtensionRoot GetHandle()
        {
            return this.m_handle;
        }

        /// <summary>
        /// The repeated null test adds nothing beyond the outer one; the held record is disposed
        /// only when one is present.
        /// </summary>
        private void ReleaseHandle()
        {
            if (this.m_handle != null)
            {
                NemesisCalDataExtensionRoot handle = this.m_handle;
                if (handle != null)
                {
                    handle.Dispose();
                }
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool valid()
        {
            return (this.m_handle != null);
        }

        /// <summary>
        /// The class has no finalizer, so the false path only exists for overrides; with disposing
        /// false nothing is released here.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseHandle();
            }
        }

        /// <summary>
        /// SuppressFinalize runs after releasing so a derived finalizer does not release the record
        /// a second time.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns the same reference as GetHandle; callers use it to reach the record's members,
        /// so it yields null when the owner is empty.
        /// </summary>
        [SpecialName]
        public NemesisCalDataExtensionRoot op_MemberSelection()
        {
            return this.m_handle;
        }

        /// <summary>
        /// Swaps in a new record and disposes the old one. Passing the record already held is a
        /// no-op, so it is not disposed while still in use. reset(null) disposes the current record
        /// and leaves the owner empty.
        /// </summary>
        public void reset(NemesisCalDataExtensionRoot _new_ptr)
        {
            NemesisCalDataExtensionRoot oldHandle = this.m_handle;
            if (!ReferenceEquals(oldHandle, _new_ptr))
            {
                if (oldHandle != null)
                {
                    NemesisCalDataExtensionRoot toDispose = oldHandle;
                    if (toDispose != null)
                    {
                        toDispose.Dispose();
                    }
                }
                this.m_handle = _new_ptr;
            }
        }
    }
}

namespace Selmetra.Thermography.IS2
{
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRData;
    using Selmetra.Thermography.LibSupport1;
    using ClrMarshal;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Segment for the calibration-extension block. It creates a version-1 record only for the
    /// Nemesis device family and only when the block header reads version 1, size 0x38, and it
    /// discards the record again whenever loading does not end with err 0.
    /// </summary>
    internal class NemesisCalDataExtensionSegment : DataSegment
    {
        public NemesisCalDataExtensionSegment(Selmetra.Thermography.IS2.DemandLoad_Interface loader) : base(loader)
        {
            // Starts empty, so IsInitialized stays false and GetDataInterface returns null until a
            // load succeeds.
            m_calDataExtension = new CalDataExtensionHandle(null);
        }

        private readonly CalDataExtensionHandle m_calDataExtension;

        public override IIRRelatedData GetDataInterface()
        {
            return ((this.m_calDataExtension.GetHandle() != null) ? this.m_calDataExtension.GetHandle() : null);
        }

        public override SegmentType GetSegmentType()
        {
            return SegmentType.ST_CAL_DATA_EXTENSION;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsInitialized()
        {
            return (this.m_calDataExtension.GetHandle() != null);
        }

        /// <summary>
        /// Returns the record's own load result with err 0 on success; on any failure it returns
        /// -1, leaves err non-zero and drops the record. The reload flag is passed unchanged to the
        /// record, so a new load replaces an earlier record through reset.
        /// </summary>
        public unsafe override int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
        {
            DataSerializer dataSerializer;
            int allocatedBytes;
            void* memoryPtrDirect;
            int loadResult = -1;
            memoryPtrDirect = (void*) data.op_MemberSelection().GetMemoryPtrDirect();
            allocatedBytes = (int) data.op_MemberSelection().GetNumAllocatedBytes();
            TI_FAMILY detectedTIDeviceFamily = base.m_loader.GetDetectedTIDeviceFamily();
            dataSerializer = base.m_loader.GetDataSerializer();
            // Err stays 13 when the family, length, version or size checks below fail, which sends
            // control to the failure path.
            err = 13;
            // Bytes 0-3 and 4-7 hold the version and size, so the block must hold more than 8
            // bytes before either is read; the > 0 test is covered by > 8.
            if ((detectedTIDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY) && ((allocatedBytes > 0) && (allocatedBytes > 8)))
            {
                // Reading through the loader's serializer decodes both words in the file's byte
                // order rather than the platform's.
                uint version = dataSerializer.U32FromBuffer((byte*) memoryPtrDirect, 0);
                uint size = dataSerializer.U32FromBuffer((byte*) memoryPtrDirect, 4);
                // 0x38 is 56 bytes; any other version or size leaves err at 13.
                if ((version == 1) && (size == 0x38))
                {
                    try
                    {
                        // An OutOfMemoryException while building the record is caught and leaves
                        // the owner empty, which the next check turns into err 8.
                        this.m_calDataExtension.reset(new NemesisCalDataExtension_V1(this, TI_FAMILY.NEMESIS_TI_FAMILY, data));
                    }
                    catch (OutOfMemoryException)
                    {
                        this.m_calDataExtension.reset(null);
                    }
                    if (this.m_calDataExtension.GetHandle() == null)
                    {
                        err = 8;
                    }
                    else
                    {
                        // The record's own load writes err, and that value alone decides success
                        // below.
                        loadResult = this.m_calDataExtension.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
                    }
                }
                if (err == 0)
                {
                    // KeepAlive keeps this segment reachable until the record's load has returned.
                    GC.KeepAlive(this);
                    return loadResult;
                }
            }
            // Any non-zero err ends here: the record is disposed and the owner emptied, so
            // IsInitialized reports false afterwards.
            this.m_calDataExtension.reset(null);
            GC.KeepAlive(this);
            return -1;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SupportsDirectToFileSerialization()
        {
            return true;
        }

        /// <summary>
        /// The empty try with work in finally blocks makes base disposal run first, and the nested
        /// finally disposes the owned record even if base disposal throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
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
                        this.m_calDataExtension.Dispose();
                    }
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}

namespace Selmetra.Thermography.IS2
{
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRData;
    using Selmetra.Thermography.LibSupport1;
    using System;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    internal abstract partial class NemesisThumbnailDataRoot : IS2DataProxy, IThumbnailImageData
    {
        /// <summary>
        /// The header block starts empty; until it holds memory, header fields are read from the
        /// start of the IS2 data itself.
        /// </summary>
        public NemesisThumbnailDataRoot(Selmetra.Thermography.IS2.IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, ClrMarshal.MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
        {
            m_thumbnailDataHeader = new ClrMarshal.MemoryBlockHandle();
        }

        /// <summary>
        /// Byte offset into the IS2 data where the image bytes begin; SerializeToFile writes
        /// everything from here to the end of the data.
        /// </summary>
        protected uint m_thumbnailDataBlobOffset;
        /// <summary>
        /// Separate header copy. SerializeToFile and the V1 byte swap use only this block, while
        /// the read accessors fall back to the IS2 data when it is empty.
        /// </summary>
        protected readonly ClrMarshal.MemoryBlockHandle m_thumbnailDataHeader;

        /// <summary>
        /// Needs both a header source and IS2 data; with an empty header block the first test
        /// reduces to whether IS2 data is present.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool IsInitialized()
        {
            return ((this.GetThumbnailDataHeader() != null) && (base.GetIS2DataPtr() != null));
        }

        /// <summary>
        /// Reads a 32-bit int at byte 20 and keeps only its low 16 bits; with no header it returns
        /// 0.
        /// </summary>
        public virtual unsafe ushort GetThumbnailImageWidth()
        {
            THUMBNAIL_DATA_HEADER_V1* header_v1Ptr = (THUMBNAIL_DATA_HEADER_V1*) this.GetThumbnailDataHeader();
            return (ushort) ((header_v1Ptr != null) ? *((int*) (((byte*) header_v1Ptr) + 20)) : 0);
        }

        /// <summary>
        /// Same as width but from byte 24, truncated to 16 bits the same way.
        /// </summary>
        public virtual unsafe ushort GetThumbnailImageHeight()
        {
            THUMBNAIL_DATA_HEADER_V1* header_v1Ptr = (THUMBNAIL_DATA_HEADER_V1*) this.GetThumbnailDataHeader();
            return (ushort) ((header_v1Ptr != null) ? *((int*) (((byte*) header_v1Ptr) + 24)) : 0);
        }

        /// <summary>
        /// Reads the full 32-bit value at byte 16 without truncation; 0 when no header is
        /// available.
        /// </summary>
        public virtual unsafe int GetThumbnailImageBlobFormat()
        {
            THUMBNAIL_DATA_HEADER_V1* header_v1Ptr = (THUMBNAIL_DATA_HEADER_V1*) this.GetThumbnailDataHeader();
            return ((header_v1Ptr != null) ? *((int*) (((byte*) header_v1Ptr) + 16)) : 0);
        }

        /// <summary>
        /// Always null at this level; a derived class must override it to decode an image.
        /// </summary>
        public virtual Bitmap GetThumbnailImage()
        {
            return null;
        }

        /// <summary>
        /// Returns 50 without touching bmp or the stored data.
        /// </summary>
        public virtual int SetThumbnailImage(Bitmap bmp)
        {
            return 50;
        }

        // Like SetThumbnailImage, not supported (50) for these thumbnails.
        public virtual unsafe int SetThumbnailImageBlobPtr(void* thumbnailBlobPtr, uint stride, uint blobSizeBytes)
        {
            return 50;
        }

        /// <summary>
        /// Prefers the separate header block when it holds memory, otherwise points at the first
        /// byte of the IS2 data, so every header accessor works either way.
        /// </summary>
        protected unsafe void* GetThumbnailDataHeader()
        {
            return ((this.m_thumbnailDataHeader.GetBlock() != null) ? this.m_thumbnailDataHeader.op_MemberSelection().GetMemoryPtrDirect() : ((void*) base.GetIS2DataPtr()));
        }

        /// <summary>
        /// Base disposal runs first; the nested finally still releases the header block if that
        /// throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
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
                        this.m_thumbnailDataHeader.Dispose();
                    }
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}

namespace Selmetra.Thermography.IS2
{
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRData;
    using Selmetra.Thermography.LibSupport1;
    using ClrMarshal;
    using System;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Version-1 thumbnail record whose header is 0x34 bytes. It checks loaded header fields and
    /// writes header plus image bytes straight to a file stream.
    /// </summary>
    internal class NemesisThumbnailData_V1 : NemesisThumbnailDataRoot
    {
        public NemesisThumbnailData_V1(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle thumbnailData) : base(dataHost, tiDeviceFamily, thumbnailData)
        {
        }

        /// <summary>
        /// Writes a 52-byte header at outStreamOffset, then the image bytes right after it, and
        /// returns the total bytes written or -1 with err set.
        /// </summary>
        public unsafe override int SerializeToFile(BufferedIO outStream, int outStreamOffset, ref int err)
        {
            // Puts the header into the serializer's byte order before it is written; the matching
            // call after the write restores platform order.
            this.ChangeEndianess(IO_STAGE.IO_STAGE_BEFORE_SERIALIZE_OUT);
            // Writes from the separate header block, not from the IS2 data, for 0x34 = 52 bytes.
            err = outStream.Write((byte*) this.m_thumbnailDataHeader.op_MemberSelection().GetMemoryPtrDirect(), 0x34, outStreamOffset, true);
            // Runs whether or not the write failed, so the in-memory header is back in platform
            // order before any early return.
            this.ChangeEndianess(IO_STAGE.IO_STAGE_AFTER_SERIALIZE_OUT);
            if (err != 0)
            {
                return -1;
            }
            // Image bytes are the IS2 data from m_thumbnailDataBlobOffset to its end. For 1000
            // bytes of data and offset 100 this writes 900 bytes at outStreamOffset + 52.
            int writeErr = outStream.Write((byte*) (base.GetIS2DataPtr() + ((int) this.m_thumbnailDataBlobOffset)), (int) (base.GetIS2DataSizeBytes() - ((ulong) this.m_thumbnailDataBlobOffset)), outStreamOffset + 0x34, true);
            if (writeErr != 0)
            {
                err = writeErr;
                return -1;
            }
            // Header plus image size: with 1000 data bytes and offset 100, (1000 + 52) - 100 =
            // 952.
            return (int) ((base.GetIS2DataSizeBytes() + 0x34) - this.m_thumbnailDataBlobOffset);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool ChangeEndianess(IO_STAGE ioStage)
        {
            DataSerializer serializer = ((DataSegment) base.m_dataHost).GetLoader().GetDataSerializer();
            if (!serializer.IsLittleEndianSerializer() || (this.m_thumbnailDataHeader.GetBlock() == null))
            {
                return false;
            }
            if (serializer.IsLittleEndianSerializer() != DataSerializer.IsLittleEndianPlatform())
            {
                // Thirteen 4-byte values cover 13 × 4 = 52 bytes, the whole 0x34-byte header.
                DataSerializer.ChangeEndianess((void*) this.m_thumbnailDataHeader.op_MemberSelection().GetMemoryPtrDirect(), 13, 4);
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool IsLoadedDataValid()
        {
            bool isValid = false;
            THUMBNAIL_DATA_HEADER_V1* memoryPtrDirect = (THUMBNAIL_DATA_HEADER_V1*) this.GetThumbnailDataHeader();
            if (((memoryPtrDirect != null) && (base.GetIS2DataEmbeddedVersion() == 1)) && (base.GetIS2DataEmbeddedSize() == 0x34))
            {
                uint width = (uint) *((int*) (((byte*) memoryPtrDirect) + 20));
                // Width 64 passes (64 & 3 is 0); width 130 fails (130 & 3 is 2), as do 0 and 256
                // or more.
                if (((width != 0) && (width < 0x100)) && (0 == (width & 3)))
                {
                    uint height = (uint) *((int*) (((byte*) memoryPtrDirect) + 24));
                    // Height follows the width rules, and the int at byte 28 must equal 2.
                    if (((height != 0) && (height < 0x100)) && ((0 == (height & 3)) && (2 == *((int*) (((byte*) memoryPtrDirect) + 28)))))
                    {
                        // isValid starts false, so this OR makes the result depend only on the int
                        // at byte 8 being zero.
                        isValid |= 0 == *((int*) (((byte*) memoryPtrDirect) + 8));
                    }
                }
            }
            return isValid;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    // No own resources remain; the header block is released by the base class.
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}

namespace ClrMarshal
{
    using Selmetra.Thermography.IS2;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Owns at most one thumbnail record; it follows the same rules as the calibration-extension
    /// owner: null means empty, and a replaced or owner-disposed record is disposed.
    /// </summary>
    internal class ThumbnailDataHandle : IDisposable
    {
        private NemesisThumbnailDataRoot m_handle;

        public ThumbnailDataHandle(NemesisThumbnailDataRoot _ptr)
        {
            this.m_handle = _ptr;
        }

        public NemesisThumbnailDataRoot GetHandle()
        {
            return this.m_handle;
        }

        [SpecialName]
        public NemesisThumbnailDataRoot op_MemberSelection()
        {
            return this.m_handle;
        }

        private void ReleaseHandle()
        {
            if (this.m_handle != null)
            {
                NemesisThumbnailDataRoot handle = this.m_handle;
                if (handle != null)
                {
                    handle.Dispose();
                }
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool valid()
        {
            return (this.m_handle != null);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseHandle();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the old record only when a different reference is supplied; reset(null)
        /// disposes it and empties the owner.
        /// </summary>
        public void reset(NemesisThumbnailDataRoot _new_ptr)
        {
            NemesisThumbnailDataRoot oldHandle = this.m_handle;
            if (!ReferenceEquals(oldHandle, _new_ptr))
            {
                if (oldHandle != null)
                {
                    NemesisThumbnailDataRoot toDispose = oldHandle;
                    if (toDispose != null)
                    {
                        toDispose.Dispose();
                    }
                }
                this.m_handle = _new_ptr;
            }
        }
    }
}

namespace Selmetra.Thermography.IS2
{
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRData;
    using Selmetra.Thermography.LibSupport1;
    using ClrMarshal;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Segment for the index-based thumbnail block. It builds a version-1 thumbnail record for the
    /// Nemesis family when the block header reads version 1, size 0x34, and allows a single load
    /// per segment.
    /// </summary>
    internal class NemesisThumbnailDataSegment : DataSegment
    {
        public NemesisThumbnailDataSegment(Selmetra.Thermography.IS2.DemandLoad_Interface loader) : base(loader)
        {
            m_thumbnailData = new ThumbnailDataHandle(null);
        }

        protected readonly ThumbnailDataHandle m_thumbnailData;

        public override IIRRelatedData GetDataInterface()
        {
            return ((this.m_thumbnailData.GetHandle() != null) ? this.m_thumbnailData.GetHandle() : null);
        }

        public override SegmentType GetSegmentType()
        {
            return SegmentType.ST_THUMBNAIL_IMAGE_INDEX_BASED;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsInitialized()
        {
            // Requires both a record and the record's own check, that is, a header source plus IS2
            // data.
            return ((this.m_thumbnailData.GetHandle() != null) && this.m_thumbnailData.op_MemberSelection().IsInitialized());
        }

        /// <summary>
        /// Returns the record's load result with err 0 on success, otherwise -1 with err non-zero
        /// and the owner emptied.
        /// </summary>
        public unsafe override int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
        {
            DataSerializer dataSerializer;
            int allocatedBytes;
            void* memoryPtrDirect;
            int loadResult = -1;
            memoryPtrDirect = (void*) data.op_MemberSelection().GetMemoryPtrDirect();
            allocatedBytes = (int) data.op_MemberSelection().GetNumAllocatedBytes();
            TI_FAMILY detectedTIDeviceFamily = base.m_loader.GetDetectedTIDeviceFamily();
            dataSerializer = base.m_loader.GetDataSerializer();
            err = 13;
            // A reload request, or a record already present, sets err 50 and skips building, so
            // control reaches the failure path below.
            if ((reload || (this.m_thumbnailData.GetHandle() != null)))
            {
                err = 50;
            }
            else if ((detectedTIDeviceFamily == TI_FAMILY.NEMESIS_TI_FAMILY) && ((allocatedBytes > 0) && (allocatedBytes > 8)))
            {
                uint version = dataSerializer.U32FromBuffer((byte*) memoryPtrDirect, 0);
                uint size = dataSerializer.U32FromBuffer((byte*) memoryPtrDirect, 4);
                // 0x34 is 52, the V1 header size that ChangeEndianess and SerializeToFile use.
                if ((version == 1) && (size == 0x34))
                {
                    try
                    {
                        // An OutOfMemoryException during construction leaves the owner empty,
                        // which becomes err 8 below.
                        this.m_thumbnailData.reset(new NemesisThumbnailData_V1(this, TI_FAMILY.NEMESIS_TI_FAMILY, data));
                    }
                    catch (OutOfMemoryException)
                    {
                        this.m_thumbnailData.reset(null);
                    }
                    if (this.m_thumbnailData.GetHandle() == null)
                    {
                        err = 8;
                    }
                    else
                    {
                        loadResult = this.m_thumbnailData.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
                    }
                }
            }
            // This test sits outside the branches, so err 50, 13 and 8 all fall through to the
            // failure path, as do non-zero values from the record's load.
            if (err == 0)
            {
                GC.KeepAlive(this);
                return loadResult;
            }
            // Empties the owner on every failure, disposing any record it held.
            this.m_thumbnailData.reset(null);
            GC.KeepAlive(this);
            return -1;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SupportsDirectToFileSerialization()
        {
            return true;
        }

        /// <summary>
        /// Base disposal first; the nested finally releases the owned thumbnail record even if that
        /// throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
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
                        this.m_thumbnailData.Dispose();
                    }
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}

namespace Selmetra.Thermography.IS2
{
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRData;
    using Selmetra.Thermography.LibSupport1;
    using ClrMarshal;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Base for camera-info records read at fixed offsets from the IS2 data. Numeric getters read
    /// straight from memory on each call, while the three string getters decode once and cache the
    /// result.
    /// </summary>
    internal abstract class RomulusCameraInfoRoot : IS2DataProxy, IIRCameraInfo3
    {
        /// <summary>
        /// Cache for decoded strings: null means not yet read, and after the first read each holds
        /// a non-null string.
        /// </summary>
        protected string m_companyName;
        protected string m_modelName;
        protected string m_cameraSerialNumber;

        protected RomulusCameraInfoRoot(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle cameraInfoData) : base(dataHost, tiDeviceFamily, cameraInfoData)
        {
            this.m_companyName = null;
            this.m_modelName = null;
            this.m_cameraSerialNumber = null;
        }

        /// <summary>
        /// Resets all three caches, so a later getter call would decode again from the current
        /// data.
        /// </summary>
        private void ClearCachedStrings()
        {
            this.m_cameraSerialNumber = null;
            this.m_modelName = null;
            this.m_companyName = null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool IsInitialized()
        {
            return ((void*) base.GetIS2DataPtr() != null);
        }

        /// <summary>
        /// The company, model and serial strings sit at 0x74, 0xB4 and 0xF4, 64 bytes apart.
        /// </summary>
        public virtual string GetCompanyName()
        {
            return this.ExtractCameraInfoString(ref this.m_companyName, 0x74);
        }

        public virtual string GetModelName()
        {
            return this.ExtractCameraInfoString(ref this.m_modelName, 180);
        }

        /// <summary>
        /// This getter and the timestamp, serial and date getters below return fixed empty or zero
        /// values at this level rather than reading the data.
        /// </summary>
        public virtual string GetIRLensDescription()
        {
            return string.Empty;
        }

        public virtual string GetIRLensModelSerialNumber()
        {
            return string.Empty;
        }

        public virtual ushort GetEncodedCalibrationDate()
        {
            return 0;
        }

        public virtual uint GetImageTimestampInSecondsSince1970()
        {
            return 0;
        }

        public virtual uint GetEncodedSerialNumber()
        {
            return 0;
        }

        /// <summary>
        /// Reads the int at byte 80; with no data it returns uint.MaxValue instead of 0.
        /// </summary>
        public virtual unsafe uint GetDSPVersion()
        {
            uint version;
            THERMAL_IMAGER_INFO_DATA_V2* infoData = (THERMAL_IMAGER_INFO_DATA_V2*) ((void*) base.GetIS2DataPtr());
            version = uint.MaxValue;
            if (infoData != null)
            {
                version = (uint) *((int*) (((byte*) infoData) + 80));
                // When the low byte is zero, byte 1 moves down and the upper 16 bits stay:
                // 0x01020300 becomes 0x01020003.
                if (0 == (version & 0xff))
                {
                    version = ((version >> 8) & 0xff) | (version & 0xffff0000);
                }
            }
            return version;
        }

        /// <summary>
        /// Same rule as GetDSPVersion but from byte 68, so 0x00050700 becomes 0x00050007.
        /// </summary>
        public virtual unsafe uint GetOCAVersion()
        {
            uint version;
            THERMAL_IMAGER_INFO_DATA_V2* infoData = (THERMAL_IMAGER_INFO_DATA_V2*) ((void*) base.GetIS2DataPtr());
            version = uint.MaxValue;
            if (infoData != null)
            {
                version = (uint) *((int*) (((byte*) infoData) + 68));
                if (0 == (version & 0xff))
                {
                    version = ((version >> 8) & 0xff) | (version & 0xffff0000);
                }
            }
            return version;
        }

        /// <summary>
        /// These two return -1 rather than 0, so callers can tell them apart from a real value.
        /// </summary>
        public virtual long GetImageTimestampInWindowsFormat()
        {
            return -1L;
        }

        public virtual long GetCalibrationDateInWindowsFormat()
        {
            return -1L;
        }

        /// <summary>
        /// Reads 8 bytes at 0x2C (44); 0 when no data.
        /// </summary>
        public virtual unsafe ulong GetEncodedCalibrationDate64()
        {
            THERMAL_IMAGER_INFO_DATA_V2* infoData = (THERMAL_IMAGER_INFO_DATA_V2*) ((void*) base.GetIS2DataPtr());
            return (ulong) ((infoData != null) ? *((long*) (((byte*) infoData) + 0x2c)) : 0L);
        }

        /// <summary>
        /// Reads 8 bytes at 0x34 (52), straight after the calibration date; 0 when no data.
        /// </summary>
        public virtual unsafe ulong GetEncodedSerialNumber64()
        {
            THERMAL_IMAGER_INFO_DATA_V2* infoData = (THERMAL_IMAGER_INFO_DATA_V2*) ((void*) base.GetIS2DataPtr());
            return (ulong) ((infoData != null) ? *((long*) (((byte*) infoData) + 0x34)) : 0L);
        }

        /// <summary>
        /// The int at byte 8 is cast to the family enum, and missing data gives family 0.
        /// </summary>
        public virtual unsafe TI_FAMILY GetTIDeviceFamily()
        {
            THERMAL_IMAGER_INFO_DATA_V2* infoData = (THERMAL_IMAGER_INFO_DATA_V2*) ((void*) base.GetIS2DataPtr());
            return (TI_FAMILY) ((infoData != null) ? *((int*) (((byte*) infoData) + 8)) : 0);
        }

        public virtual unsafe uint GetTIDeviceModelID()
        {
            THERMAL_IMAGER_INFO_DATA_V2* infoData = (THERMAL_IMAGER_INFO_DATA_V2*) ((void*) base.GetIS2DataPtr());
            return (uint) ((infoData != null) ? *((int*) (((byte*) infoData) + 12)) : 0);
        }

        /// <summary>
        /// Width at byte 20 and height at byte 24 are 32-bit ints truncated to 16 bits; 0 when no
        /// data.
        /// </summary>
        public virtual unsafe ushort GetIRSensorWidth()
        {
            THERMAL_IMAGER_INFO_DATA_V2* infoData = (THERMAL_IMAGER_INFO_DATA_V2*) ((void*) base.GetIS2DataPtr());
            return (ushort) ((infoData != null) ? *((int*) (((byte*) infoData) + 20)) : 0);
        }

        public virtual unsafe ushort GetIRSensorHeight()
        {
            THERMAL_IMAGER_INFO_DATA_V2* infoData = (THERMAL_IMAGER_INFO_DATA_V2*) ((void*) base.GetIS2DataPtr());
            return (ushort) ((infoData != null) ? *((int*) (((byte*) infoData) + 24)) : 0);
        }

        /// <summary>
        /// Both model sizes simply return the sensor sizes at this level.
        /// </summary>
        public virtual ushort GetModelIRSensorHeight()
        {
            return this.GetIRSensorHeight();
        }

        public virtual ushort GetModelIRSensorWidth()
        {
            return this.GetIRSensorWidth();
        }

        /// <summary>
        /// Visible-light width at byte 28 and height at byte 32, truncated to 16 bits the same way.
        /// </summary>
        public virtual unsafe ushort GetVLSensorWidth()
        {
            THERMAL_IMAGER_INFO_DATA_V2* infoData = (THERMAL_IMAGER_INFO_DATA_V2*) ((void*) base.GetIS2DataPtr());
            return (ushort) ((infoData != null) ? *((int*) (((byte*) infoData) + 28)) : 0);
        }

        public virtual unsafe ushort GetVLSensorHeight()
        {
            THERMAL_IMAGER_INFO_DATA_V2* infoData = (THERMAL_IMAGER_INFO_DATA_V2*) ((void*) base.GetIS2DataPtr());
            return (ushort) ((infoData != null) ? *((int*) (((byte*) infoData) + 0x20)) : 0);
        }

        /// <summary>
        /// Index at byte 36 and count at byte 40; both are 0 without data.
        /// </summary>
        public virtual unsafe int GetFirstCenterPointPixelIndex()
        {
            THERMAL_IMAGER_INFO_DATA_V2* infoData = (THERMAL_IMAGER_INFO_DATA_V2*) ((void*) base.GetIS2DataPtr());
            return ((infoData != null) ? *((int*) (((byte*) infoData) + 36)) : 0);
        }

        public virtual unsafe uint GetCenterPointPixelsCount()
        {
            THERMAL_IMAGER_INFO_DATA_V2* infoData = (THERMAL_IMAGER_INFO_DATA_V2*) ((void*) base.GetIS2DataPtr());
            return (uint) ((infoData != null) ? *((int*) (((byte*) infoData) + 40)) : 0);
        }

        /// <summary>
        /// Read from 0x68 (104); 0 when no data.
        /// </summary>
        public virtual unsafe uint GetMaxInCameraAudioAnnotationDurationSecs()
        {
            THERMAL_IMAGER_INFO_DATA_V2* infoData = (THERMAL_IMAGER_INFO_DATA_V2*) ((void*) base.GetIS2DataPtr());
            return (uint) ((infoData != null) ? *((int*) (((byte*) infoData) + 0x68)) : 0);
        }

        public virtual string GetTIDeviceSerialNumberString()
        {
            return this.ExtractCameraInfoString(ref this.m_cameraSerialNumber, 0xf4);
        }

        /// <summary>
        /// Returns the cached string when one exists. Otherwise it decodes the string at offset,
        /// passing 0x20 as the length, and stores it through the ref argument so later calls skip
        /// decoding.
        /// </summary>
        protected unsafe string ExtractCameraInfoString(ref string cameraInfoString, int offset)
        {
            if (cameraInfoString != null)
            {
                return cameraInfoString;
            }
            cameraInfoString = ExtractFixedLengthUnicodeString((byte*) this.GetIS2DataPtr(), offset, 0x20);
            // A null result is stored as an empty string, so the next call returns the cache
            // rather than decoding again.
            if (cameraInfoString == null)
            {
                cameraInfoString = string.Empty;
            }
            return cameraInfoString;
        }

        /// <summary>
        /// Clears the string caches before base disposal; the finally makes base disposal run even
        /// if clearing throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.ClearCachedStrings();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}

namespace Selmetra.Thermography.IS2
{
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRData;
    using Selmetra.Thermography.LibSupport1;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    internal partial class RomulusCameraInfo_V2 : RomulusCameraInfoRoot
    {
        /// <summary>
        /// Version-2 camera-info record with a 0x174-byte (372-byte) block; it adds byte swapping
        /// and load validation on top of the shared getters.
        /// </summary>
        public RomulusCameraInfo_V2(Selmetra.Thermography.IS2.IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, ClrMarshal.MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
        {
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool ChangeEndianess(IO_STAGE ioStage)
        {
            DataSerializer serializer = ((DataSegment) base.m_dataHost).GetLoader().GetDataSerializer();
            if (!serializer.IsLittleEndianSerializer())
            {
                return false;
            }
            if (base.GetIS2DataSizeBytes() != 0x174)
            {
                return false;
            }
            if (serializer.IsLittleEndianSerializer() != DataSerializer.IsLittleEndianPlatform())
            {
                // The swaps cover the block end to end. They handle 11×4 bytes to 44, 3×8 to 68,
                // 8×4 to 100, 4×4 to 116 and 128×2 to 372 = 0x174. The three string fields
                // starting at 0x74 are swapped as 2-byte units.
                byte* memoryPtrDirect = (byte*) base.GetIS2DataPtr();
                DataSerializer.ChangeEndianess((void*) memoryPtrDirect, 11, 4);
                DataSerializer.ChangeEndianess((void*) (memoryPtrDirect + 0x2c), 3, 8);
                DataSerializer.ChangeEndianess((void*) (memoryPtrDirect + 0x44), 8, 4);
                byte* numPtr2 = memoryPtrDirect + 100;
                DataSerializer.ChangeEndianess((void*) numPtr2, 4, 4);
                DataSerializer.ChangeEndianess((void*) (numPtr2 + 0x10), 0x80, 2);
            }
            return true;
        }

        /// <summary>
        /// Rejects any block that is not 0x174 bytes before reading fields, then combines the size,
        /// version, family, sensor and flag-bit checks into one result.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected override bool IsLoadedDataValid()
        {
            if (base.GetIS2DataSizeBytes() != 0x174)
            {
                return false;
            }
            ushort vLSensorWidth = this.GetVLSensorWidth();
            ushort vLSensorHeight = this.GetVLSensorHeight();
            ushort iRSensorWidth = this.GetIRSensorWidth();
            ushort iRSensorHeight = this.GetIRSensorHeight();
            bool vLSensorSizeOk = false;
            // Visible-light sizes are accepted only as 1200 by 1600, 240 by 320, or 0 by 0.
            if (vLSensorWidth == 0x4b0)
            {
                vLSensorSizeOk = (vLSensorHeight == 0x640);
            }
            else if (vLSensorWidth == 240)
            {
                vLSensorSizeOk = (vLSensorHeight == 320);
            }
            else
            {
                vLSensorSizeOk = ((vLSensorWidth == 0) && (vLSensorHeight == 0));
            }
            bool iRSensorSizeOk = false;
            // Accepted IR sensor sizes are 120 by 160, 80 by 80 and 60 by 80; anything else leaves
            // iRSensorSizeOk false.
            if (iRSensorWidth == 120)
            {
                iRSensorSizeOk = (iRSensorHeight == 160);
            }
            else if (iRSensorWidth == 80)
            {
                iRSensorSizeOk = (iRSensorHeight == 80);
            }
            else
            {
                iRSensorSizeOk = ((iRSensorWidth == 60) && (iRSensorHeight == 80));
            }
            // Also requires embedded version 2 and size 0x174, the Romulus family and exactly one
            // center-point pixel. The top bit of the OCA version must be clear, which the byte
            // shift keeps, and so must the top bit of the 64-bit calibration date.
            return ((((((base.GetIS2DataEmbeddedVersion() == 2) && (base.GetIS2DataEmbeddedSize() == 0x174)) && ((this.GetTIDeviceFamily() == TI_FAMILY.ROMULUS_TI_FAMILY))) && (iRSensorSizeOk && (this.GetCenterPointPixelsCount() == 1))) && (vLSensorSizeOk && (0 == (this.GetOCAVersion() & 0x80000000)))) && (0 == (this.GetEncodedCalibrationDate64() & 0x8000000000000000UL)));
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    // The cached strings are cleared by the base class's Dispose.
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}

namespace ClrMarshal
{
    using Selmetra.Thermography.IS2;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Owns at most one camera-info record, following the same replace-and-dispose rules as the
    /// other owner classes in this file.
    /// </summary>
    internal class CameraInfoHandle2 : IDisposable
    {
        private RomulusCameraInfoRoot m_handle;

        public CameraInfoHandle2(RomulusCameraInfoRoot _ptr)
        {
            this.m_handle = _ptr;
        }

        public RomulusCameraInfoRoot GetHandle()
        {
            return this.m_handle;
        }

        [SpecialName]
        public RomulusCameraInfoRoot op_MemberSelection()
        {
            return this.m_handle;
        }

        private void ReleaseHandle()
        {
            if (this.m_handle != null)
            {
                RomulusCameraInfoRoot handle = this.m_handle;
                if (handle != null)
                {
                    handle.Dispose();
                }
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool valid()
        {
            return (this.m_handle != null);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseHandle();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the old record only when a different reference arrives; reset(null) disposes it
        /// and empties the owner.
        /// </summary>
        public void reset(RomulusCameraInfoRoot _new_ptr)
        {
            RomulusCameraInfoRoot oldHandle = this.m_handle;
            if (!ReferenceEquals(oldHandle, _new_ptr))
            {
                if (oldHandle != null)
                {
                    RomulusCameraInfoRoot toDispose = oldHandle;
                    if (toDispose != null)
                    {
                        toDispose.Dispose();
                    }
                }
                this.m_handle = _new_ptr;
            }
        }
    }
}
