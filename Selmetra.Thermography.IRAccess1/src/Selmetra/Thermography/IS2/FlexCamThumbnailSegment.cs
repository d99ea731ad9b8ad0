/*
 * Parses several small IS2 segments and exposes what they contain. FlexCamThumbnailSegment checks
 * a 12-byte header, a list of up to three thumbnail kinds and the fixed-size 56x44 RGB565 images
 * that follow. It keeps the whole buffer, remembers which slot holds each kind, and on request
 * builds a Bitmap over that buffer. IRFusionParallaxParams loads and serializes an 8-byte record
 * of four 16-bit fields in the same order. FeaturesUpgradesDataSegment recognises a version-1
 * upgraded-features block on its first load and wraps it in a FeaturesUpgradesDataSegment_V1
 * proxy, which it hands out as its data interface. That proxy is held by UpgradesSegmentHolder,
 * which disposes whatever it replaces. IRMovie_VideoIndexEntry pairs a frame index with a
 * millisecond offset.
 */
using System;
using System.Drawing;
using Selmetra.Thermography;
using Selmetra.Thermography.LibSupport1;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using ClrMarshal;

namespace Selmetra.Thermography.IS2 {
    class FlexCamThumbnailSegment : DataSegment {
        public FlexCamThumbnailSegment(DemandLoad_Interface loader) : base(loader)
        {
        }

        #region Constants
        public const int FLEXCAM_THUMBNAIL_WIDTH = 56;
        public const int FLEXCAM_THUMBNAIL_HEIGHT = 44;
        /// <summary>
        /// Equals 56 x 44 pixels x 2 bytes per RGB565 pixel.
        /// </summary>
        public const uint FLEXCAM_THUMBNAIL_SIZE_BYTES = 4928;
        public const ushort THUMBNAIL_KIND_IR = 1;
        public const ushort THUMBNAIL_KIND_VL = 2;
        public const ushort THUMBNAIL_KIND_FUSED = 3;
        #endregion Constants
        #region Members
        /// <summary>
        /// The slot number is also the image's position: the image for slot i starts i * 4928 bytes
        /// after the type list.
        /// </summary>
        private short m_irThumbnailIndex; // thumbnail index in the FlexCam_Thumbnail_X file or -1 if this thumbnail type is not stored in cam
        private short m_vlThumbnailIndex; // thumbnail index in the FlexCam_Thumbnail_X file or -1 if this thumbnail type is not stored in cam
		private short m_fusedThumbnailIndex; // thumbnail index in the FlexCam_Thumbnail_X file or -1 if this thumbnail type is not stored in cam
        #endregion Members
        /// <summary>
        /// Mirrors the load layout: a 12-byte header, then 2 bytes of type and 4928 bytes of image
        /// per thumbnail, so two thumbnails need 2 * 4930 + 12 = 9872 bytes.
        /// </summary>
        protected internal override int GetSegmentSize(int fileOffset) {
            return GetThumbnailsCount() * 4930 + 12;
        }
        /// <summary>
        /// Requires the cached block to exist and be valid, and at least one kind to be present.
        /// </summary>
        public override bool IsInitialized() {
            return (m_cachedData.GetBlock() != null
                && m_cachedData.op_MemberSelection().IsValid()
                && GetThumbnailsCount() != 0)
                ? true : false;
        }

        #region IS2 I/O

        public override SegmentType GetSegmentType() {
            return SegmentType.ST_THUMBNAIL_IMAGE_FLEXCAM;
        }

        /// <summary>
        /// Returns the bytes consumed (header, type list and images) and takes over data's block on
        /// success. Any malformed or short input returns -1 with err 13.
        /// </summary>
        public override int LoadFromTopLevelData(MemoryBlockHandle data, bool reload, ref int err) {
            int bytesParsed = -1;
            unsafe {
                void* memDataPtr = data.op_MemberSelection().GetMemoryPtrDirect();
                int avail = (int)data.op_MemberSelection().GetNumAllocatedBytes();
                // Blocks shorter than the 12-byte header fall through to the final else branch
                // with err 13.
                if (avail > 0 && avail >= 12) // min 12: 1 byte version + 2 bytes width + 2 bytes height + 1 rsvd + 4 bytes data size + 2 bytes thumbnail count
                {
                    short irThumbnIndex = -1, vlThumbnIndex = -1, fusedThumbnIndex = -1;
                    UInt16 numThumbnails = 0;

                    var fileVersion = *((byte*)memDataPtr); // uint8 fileVersion
                    // Header offsets: version at 0, width at 1, height at 3, reserved byte at 5,
                    // image length at 6 and count at 10. Multi-byte fields are decoded through the
                    // loader's serializer.
                    var thumbnRawDataLenghtBytes = m_loader.GetDataSerializer().U32FromBuffer((byte*)memDataPtr, 6); // uint32 imgDataLengthBytes
                    var imageWidth = m_loader.GetDataSerializer().U16FromBuffer((byte*)memDataPtr, 1); // uint16 width
                    var imageHeight = m_loader.GetDataSerializer().U16FromBuffer((byte*)memDataPtr, 3); // uint16 height
                    var formatRsvdPad0 = *(((byte*)memDataPtr) + 5); // uint8 rsvd
                    var rawDataCount = m_loader.GetDataSerializer().U16FromBuffer((byte*)memDataPtr, 10); // uint16 numThumbnails

                    bytesParsed = 12;
                    // Only version 0, 56x44 images of exactly 4928 bytes, a zero reserved byte and
                    // a count from 1 to 3 get past this check.
                    if (fileVersion != 0 || imageWidth != FLEXCAM_THUMBNAIL_WIDTH || imageHeight != FLEXCAM_THUMBNAIL_HEIGHT || formatRsvdPad0 != 0 || rawDataCount == 0 || rawDataCount > 3 || thumbnRawDataLenghtBytes != FLEXCAM_THUMBNAIL_SIZE_BYTES) {
                        // invalid data
                        err = 13; // ERROR_INVALID_DATA
                        GC.KeepAlive(this);
                        return -1;
                    }
                    // The block must hold every type entry and image: with a count of 3, that
                    // means at least 3 * 4930 + 12 = 14802 bytes.
                    if (rawDataCount * 4930 + 12 > avail) {
                        err = 13; // ERROR_INVALID_DATA
                        GC.KeepAlive(this);
                        return -1;
                    }
                    // deserialize data
                    for (int thumbIndex = 0; thumbIndex < rawDataCount; ++thumbIndex) {
                        ushort thumbType;
                        thumbType = m_loader.GetDataSerializer().U16FromBuffer((byte*)memDataPtr, bytesParsed); bytesParsed += 2;
                        // Only the first entry of each kind is taken; a repeated kind or an
                        // unknown value matches no branch and is not counted.
                        if (irThumbnIndex < 0 && thumbType == THUMBNAIL_KIND_IR) {
                            irThumbnIndex = (short)thumbIndex;
                            numThumbnails += 1;
                        }
                            
                        else if (vlThumbnIndex < 0 && thumbType == THUMBNAIL_KIND_VL) {
                            vlThumbnIndex = (short)thumbIndex;
                            numThumbnails += 1;
                        }
                        else if (fusedThumbnIndex < 0 && thumbType == THUMBNAIL_KIND_FUSED) {
                            fusedThumbnIndex = (short)thumbIndex;
                            numThumbnails += 1;
                        }
                    }

                    // For types IR, IR the second entry is skipped, numThumbnails is 1 against a
                    // count of 2, and the load fails.
                    if (numThumbnails != rawDataCount) {
                        err = 13; // ERROR_INVALID_DATA
                        GC.KeepAlive(this);
                        return -1;
                    }
                    else if (irThumbnIndex >= 0 || vlThumbnIndex >= 0 ||fusedThumbnIndex >= 0)
                    {
                        m_segmentVersion = 0;
                        // From here the segment owns the caller's block; the error paths above
                        // leave data untouched.
                        m_cachedData.reset(data.release());
                        // Images start right after the type list, at 12 + 4 = 16 when there are
                        // two thumbnails.
                        m_cachedDataOffset = bytesParsed;
                        m_irThumbnailIndex = irThumbnIndex;
                        m_vlThumbnailIndex = vlThumbnIndex;
                        m_fusedThumbnailIndex = fusedThumbnIndex;
                        // Adds 4928 for each present kind, so with two thumbnails bytesParsed ends
                        // at 16 + 9856 = 9872, matching GetSegmentSize.
                        if (irThumbnIndex >= 0)
                            bytesParsed += (int)FLEXCAM_THUMBNAIL_SIZE_BYTES;
                        if (vlThumbnIndex >= 0)
                            bytesParsed += (int)FLEXCAM_THUMBNAIL_SIZE_BYTES;
                        if (fusedThumbnIndex >= 0)
                            bytesParsed += (int)FLEXCAM_THUMBNAIL_SIZE_BYTES;
                    }
                    else
                    {
                        err = 13; // ERROR_INVALID_DATA
                        GC.KeepAlive(this);
                        return -1;
                    }
                }
                else {
                    err = 13; // Incomplete data
                    GC.KeepAlive(this);
                    return -1;
                }
            }
            err = 0;
            GC.KeepAlive(this);
            return bytesParsed;
        }
        #endregion IS2 I/O
        #region Thumbnail API

        /// <param name="thumbnailKind">One of the THUMBNAIL_KIND_XXX constants</param>
        public bool HasThumbnail(ushort thumbnailKind) {
            unsafe {
                switch (thumbnailKind) {
                    case THUMBNAIL_KIND_IR: return m_irThumbnailIndex >= 0 ? true : false;
                    case THUMBNAIL_KIND_VL: return m_vlThumbnailIndex >= 0 ? true : false;
                    case THUMBNAIL_KIND_FUSED: return m_fusedThumbnailIndex >= 0 ? true : false;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// The caller of this function must dispose the returned object if it is non-null
        /// </summary>
        public Bitmap GetThumbnail(UInt16 thumbnailKind, ref int err) {
            BitmapHandle imgGuard = null;
            err = 0; //ERROR_SUCCESS;
            // Returns 5023 when nothing has been loaded. An unknown kind gives 87, and a known but
            // absent kind gives null with err 0.
            if (false == IsInitialized()) {
                err = 5023;
                return null;
            }
            switch (thumbnailKind) {
                case THUMBNAIL_KIND_IR:
                case THUMBNAIL_KIND_VL:
                case THUMBNAIL_KIND_FUSED: {
                        if (!HasThumbnail(thumbnailKind))
                            return null;
                        unsafe {
                            imgGuard = new BitmapHandle();
                            try {
                                short imgIndex = GetThumbnailIndex(thumbnailKind);
                                // The image sits at its slot's offset: slot 1 in a two-thumbnail
                                // block starts 16 + 4928 = 4944 bytes into the cached block.
                                byte* p_imgData = ((byte*)m_cachedData.op_MemberSelection().GetMemoryPtrDirect() + m_cachedDataOffset + imgIndex * 4928);
                                try {
                                    // The stride (56 * 2 + 3) & ~3 is 112 bytes, so rows of 56
                                    // RGB565 pixels are packed with no padding. The bitmap reads
                                    // the cached pixels in place, so it depends on this segment
                                    // keeping that block.
                                    var dataPtr = new IntPtr(p_imgData);
                                    //img ctor requires 2 B aligned image data... we only hope our allocate memory is aligned according to documentation
                                    imgGuard.reset(new Bitmap(FLEXCAM_THUMBNAIL_WIDTH, FLEXCAM_THUMBNAIL_HEIGHT, (FLEXCAM_THUMBNAIL_WIDTH * 2 + 3) & ~3, System.Drawing.Imaging.PixelFormat.Format16bppRgb565, dataPtr));
                                }
                                catch (OutOfMemoryException) {
                                    // An allocation failure inside the Bitmap constructor is
                                    // reported as err 8 just below.
                                    imgGuard.reset(null);
                                }
                                // release is called before the finally block disposes the guard,
                                // so the caller receives the bitmap and is responsible for
                                // disposing it.
                                if (imgGuard.PeekBitmap() != null) {
                                    // all ok, return image data
                                    return imgGuard.release();
                                }
                                else {
                                    err = 8; // ERROR_NOT_ENOUGH_MEMORY
                                    return null;
                                }
                            }
                            finally {
                                ((IDisposable)imgGuard).Dispose();
                            }
                        }
                    }
                // Handles every value other than the three defined kinds.
                default:
                    err = 87; // ERROR_INVALID_PARAMETER
                    return null;
            }
        }

        public int SetThumbnail(Bitmap bmp, ushort thumbnailKind) {
            return 0;
        }
        static int GetMinSegmentSize() {
            return 12;
        }
        static bool IsValidThumbnailKind(ushort thumbnailKind) {
            switch (thumbnailKind) {
                case THUMBNAIL_KIND_IR:
                case THUMBNAIL_KIND_VL:
                case THUMBNAIL_KIND_FUSED:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// An unknown kind returns -1, the same value as an absent kind.
        /// </summary>
        short GetThumbnailIndex(ushort thumbnailKind) {
            switch (thumbnailKind) {
                case THUMBNAIL_KIND_IR: return m_irThumbnailIndex;
                case THUMBNAIL_KIND_VL: return m_vlThumbnailIndex;
                case THUMBNAIL_KIND_FUSED: return m_fusedThumbnailIndex;
                default:
                    return -1;
            }
        }
        /// <summary>
        /// Counts the present kinds, 0 to 3; IsInitialized and GetSegmentSize both depend on this
        /// count.
        /// </summary>
        ushort GetThumbnailsCount() {
            return (ushort)(((m_irThumbnailIndex >= 0) ? 1 : 0) + ((m_vlThumbnailIndex >= 0) ? 1 : 0) + ((m_fusedThumbnailIndex >= 0) ? 1 : 0));
        }
        /// <summary>
        /// With IR and fused present, this gives 2 * 4928 = 9856 bytes.
        /// </summary>
        uint GetCompositeThumbnailSizeBytes() {
            uint ret = 0;

            if (m_irThumbnailIndex >= 0) {
                ret = FLEXCAM_THUMBNAIL_SIZE_BYTES;
            }
            if (m_vlThumbnailIndex >= 0) {
                ret += FLEXCAM_THUMBNAIL_SIZE_BYTES;
            }
            if (m_fusedThumbnailIndex >= 0) {
                ret += FLEXCAM_THUMBNAIL_SIZE_BYTES;
            }
            return ret;
        }
        #endregion Thumbnail API
        #region Destroy
        protected override void Dispose(bool disposing) {
            try {
                {
                    if (disposing) {
                        // dispose of the managed and unmanaged resources
                    }
                    // free native resources if there are any.
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }
        #endregion Destroy
    };
    /// <summary>
    /// Holds the field of view X and Y and an algorithm id taken from an 8-byte version-0 record,
    /// and writes the same layout back out.
    /// </summary>
    class IRFusionParallaxParams : DataSegment, IIRFusionParallaxParams {
        public IRFusionParallaxParams(DemandLoad_Interface loader) : base(loader)
        {
        }

        private UInt16 m_fieldOfView_X;
        private UInt16 m_fieldOfView_Y;
        private UInt16 m_algorithmID;
        /// <summary>
        /// Fixed at 8 bytes: four 16-bit fields.
        /// </summary>
        protected internal override int GetSegmentSize(int fileOffset) {
            return 8;
        }

        public override SegmentType GetSegmentType() {
            return SegmentType.ST_IR_FUSION_PARALLAX_PARAMS;
        }

        public override int LoadFromTopLevelData(MemoryBlockHandle data, bool reload, ref int err) {
            unsafe {
                void* pSerialData = data.op_MemberSelection().GetMemoryPtrDirect();
                int numSerialDatabytes = (int)data.op_MemberSelection().GetNumAllocatedBytes();
                // Blocks shorter than the version-0 size of 8 bytes are rejected with err 13;
                // longer blocks are accepted and only their first 8 bytes are read.
                if (numSerialDatabytes > 0 && numSerialDatabytes >= GetMinSegmentSize(0)) {
                    // loaded parallax params version; useful to handle data structure changes
                    UInt16 loadedHeaderVersion = m_loader.GetDataSerializer().U16FromBuffer((byte*)pSerialData, 0);

                    // Any version other than 0 is rejected with err 13 before the fields are read,
                    // so the previous values stay intact.
                    if (loadedHeaderVersion != 0) {
                        err = 13;
                        GC.KeepAlive(this);
                        return -1;
                    }

                    // Offsets 2, 4 and 6 hold X, Y and the algorithm id, decoded in the loader
                    // serializer's byte order.
                    UInt16 fieldOfView_X = m_loader.GetDataSerializer().U16FromBuffer((byte*)pSerialData, 2);
                    UInt16 fieldOfView_Y = m_loader.GetDataSerializer().U16FromBuffer((byte*)pSerialData, 4);
                    UInt16 algorithmID = m_loader.GetDataSerializer().U16FromBuffer((byte*)pSerialData, 6);

                    m_segmentVersion = 0;
                    m_fieldOfView_X = fieldOfView_X;
                    m_fieldOfView_Y = fieldOfView_Y;
                    m_algorithmID = algorithmID;
                    err = 0;
                    GC.KeepAlive(this);
                    // Always reports exactly 8 bytes consumed.
                    return 8;
                }
                else {
                    err = 13;
                    GC.KeepAlive(this);
                    return -1;
                }
            }
        }

        /// <summary>
        /// Writes the version, X, Y and algorithm id at offsets 0, 2, 4 and 6, in the same order
        /// load reads them, so a load followed by serialization reproduces a version-0 record. If
        /// allocation sets err, null is returned.
        /// </summary>
        public override LibSupport1.MemoryBlock GetSerializedSegmentData(int fileOffset, ref int err) {
            using (MemoryBlockHandle metadataMemoryRawPtr = new MemoryBlockHandle(AllocateMemForSerialization(fileOffset, ref err))) {
                if (err != 0)
                    return null;
                unsafe {
                    var p_serialData = (byte*)metadataMemoryRawPtr.op_MemberSelection().GetMemoryPtrDirect();
                    m_loader.GetDataSerializer().U16ToBuffer(p_serialData, 0, GetSegmentVer());
                    m_loader.GetDataSerializer().U16ToBuffer(p_serialData, 2, m_fieldOfView_X);
                    m_loader.GetDataSerializer().U16ToBuffer(p_serialData, 4, m_fieldOfView_Y);
                    m_loader.GetDataSerializer().U16ToBuffer(p_serialData, 6, m_algorithmID);
                    // The block is released to the caller before the using block disposes its
                    // handle.
                    return metadataMemoryRawPtr.release();
                }
            }
        }

        /// <summary>
        /// Always true, so a fresh instance reports its zero-valued fields as valid data.
        /// </summary>
        public override bool IsInitialized() {
            return true;
        }
        public override IIRRelatedData GetDataInterface() {
            return this;
        }
        public virtual ushort GetSegmentVersion() {
            return GetSegmentVer();
        }
        public virtual ushort GetFieldOfView_X() {
            return m_fieldOfView_X;
        }
        public virtual ushort GetFieldOfView_Y() {
            return m_fieldOfView_Y;
        }
        public virtual ushort GetAlgorithmID() {
            return m_algorithmID;
        }

        /// <summary>
        /// Only version 0 has a known size; any other version yields 0.
        /// </summary>
        protected static int GetMinSegmentSize(ushort ver) {
            if (ver == 0) {
                return 8;
            }
            return 0;
        }

        #region Destroy
        protected override void Dispose(bool disposing) {
            try {
                {
                    if (disposing) {
                        // dispose of the managed and unmanaged resources
                    }
                    // free native resources if there are any.
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }
        #endregion Destroy
    }
    /// <summary>
    /// Base for the versioned upgraded-features proxies: IsInitialized and the header accessors all
    /// read the IS2 data held by the IS2DataProxy base.
    /// </summary>
    abstract class FeaturesUpgradesDataSegmentRoot : IS2DataProxy, IUpgradedFeaturesData {
        protected FeaturesUpgradesDataSegmentRoot(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle featuresUpgradesData) : base(dataHost, tiDeviceFamily, featuresUpgradesData) {
        }
        public virtual bool IsInitialized() {
            unsafe {
                // True once the proxy holds an IS2 data pointer.
                return ((void*)GetIS2DataPtr() != null) ? true : false;
            }
        }
        public virtual uint GetDataHeaderVersion() {
            return GetIS2DataEmbeddedVersion();
        }
        public virtual uint GetDataHeaderSize() {
            return GetIS2DataEmbeddedSize();
        }
        /// <summary>
        /// Returns the same pointer that IsInitialized tests, without copying.
        /// </summary>
        public virtual unsafe void* GetDataHeader() {
            return (void*)GetIS2DataPtr();
        }
        #region Destroy
        protected override void Dispose(bool disposing) {
            try {
                {
                    if (disposing) {
                        // dispose of the managed and unmanaged resources
                    }
                    // free native resources if there are any.
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }
        #endregion Destroy
    };
}
namespace ClrMarshal {
    /// <summary>
    /// Owns at most one upgraded-features proxy: reset disposes the previous proxy unless it is the
    /// same instance, and Dispose disposes the current one.
    /// </summary>
    class UpgradesSegmentHolder : IDisposable {
        private Selmetra.Thermography.IS2.FeaturesUpgradesDataSegmentRoot m_handle;
        public UpgradesSegmentHolder(Selmetra.Thermography.IS2.FeaturesUpgradesDataSegmentRoot _ptr) {
            m_handle = _ptr;
        }
        public Selmetra.Thermography.IS2.FeaturesUpgradesDataSegmentRoot GetHandle() {
            return m_handle;
        }
        void _destruct() {
            if (m_handle != null) {
                {
                    var _ptr = m_handle;
                    if (_ptr != null) {
                        ((IDisposable)_ptr).Dispose();
                    }
                }
            }
        }
        private bool valid() {
            return (m_handle != null) ? true : false;
        }
        /// <summary>
        /// Only the disposing path touches the proxy.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                _destruct();
            }
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        public Selmetra.Thermography.IS2.FeaturesUpgradesDataSegmentRoot op_MemberSelection() {
            return m_handle;
        }
        public void reset(Selmetra.Thermography.IS2.FeaturesUpgradesDataSegmentRoot _new_ptr)
        {
            var _old_ptr = m_handle;
            // Compares references, so resetting to the instance already held does not dispose it.
            if ((object)_old_ptr != (object)_new_ptr) {
                if (_old_ptr != null) {
                    {
                        var _ptr = _old_ptr;
                        if (_ptr != null) {
                            ((IDisposable)_ptr).Dispose();
                        }
                    }
                }
                m_handle = _new_ptr;
            }
        }
    };
}
namespace Selmetra.Thermography.IS2 {
    class FeaturesUpgradesDataSegment : DataSegment {
        public FeaturesUpgradesDataSegment(DemandLoad_Interface loader) : base(loader)
        {
            // Starts empty, so GetDataInterface returns null and IsInitialized returns false until
            // a load succeeds.
            m_upgradedFeatures = new UpgradesSegmentHolder(null);
        }

        private readonly UpgradesSegmentHolder m_upgradedFeatures;
        #region IIRRelatedData interface
        public override IIRRelatedData GetDataInterface() {
            IIRRelatedData iFeatures = (m_upgradedFeatures.GetHandle() != null)
                                        ? m_upgradedFeatures.GetHandle()
                                        : null;
            return iFeatures;
        }
        #endregion IIRRelatedData interface

        public override SegmentType GetSegmentType() {
            return SegmentType.ST_UPGRADED_FEATURES_DATA;
        }

        public override bool IsInitialized() {
            return (m_upgradedFeatures.GetHandle() != null)
                ? true
                : false;
        }
        #region IS2 I/O

        /// <summary>
        /// Accepts one non-reload load only; a reload, or a load after a proxy already exists,
        /// returns -1 with err 50.
        /// </summary>
        public override int LoadFromTopLevelData(MemoryBlockHandle data, bool reload, ref int err) {
            int bytesParsed = -1;
            unsafe {
                void* memDataPtr = data.op_MemberSelection().GetMemoryPtrDirect();
                int avail = (int)data.op_MemberSelection().GetNumAllocatedBytes();
                var dev = m_loader.GetDetectedTIDeviceFamily();
                DataSerializer littleEndianSer = m_loader.GetDataSerializer();
                // err starts at 13, so every check that fails without setting err falls through to
                // the error path.
                err = 13;
                if (!reload && m_upgradedFeatures.GetHandle() == null) {
                    // The block must be longer than the 8-byte prefix holding the type and size.
                    if (avail > 0 && avail > 2 * sizeof(uint)) {
                        UInt32 typeOfSegForLoadedData = littleEndianSer.U32FromBuffer((byte*)memDataPtr, 0 * 4);
                        UInt32 identifiedLoadedSegmentSerData_Size = littleEndianSer.U32FromBuffer((byte*)memDataPtr, 1 * 4);
                        // Only type 1 with a declared size of 24 (six 32-bit values) is
                        // recognised; any other pair leaves err at 13.
                        if (typeOfSegForLoadedData == 1 && identifiedLoadedSegmentSerData_Size == 24) {
                            try {
                                // The proxy gets this segment as its data host, which is how it
                                // reaches the loader's serializer.
                                m_upgradedFeatures.reset(new FeaturesUpgradesDataSegment_V1(this,dev, data));
                            }
                            catch(OutOfMemoryException)
                            {
                                m_upgradedFeatures.reset(null);
                            }
                            if (m_upgradedFeatures.GetHandle() == null) {
                                err = 8; // ERROR_NOT_ENOUGH_MEMORY
                            }
                            else {
                                // The proxy's own load decides the byte count and the final err.
                                bytesParsed = m_upgradedFeatures.op_MemberSelection().LoadFromTopLevelData(data, reload, ref err);
                            }
                        }
                    }
                }
                else {
                    err = 50; // ERROR_NOT_SUPPORTED
                }
                // On any error the holder is reset, which disposes a proxy that was just built, so
                // no half-loaded state is left behind.
                if (err != 0) {
                    m_upgradedFeatures.reset(null);
                    GC.KeepAlive(this);
                    return -1;
                }
                GC.KeepAlive(this);
                return bytesParsed;
            }
        }

        /*** direct to file ***/
        public override bool SupportsDirectToFileSerialization() {
            return true;
        }
        #endregion IS2 I/O

        #region Destroy
        /// <summary>
        /// The holder is disposed after the base, even if base disposal throws.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                // dispose of the managed and unmanaged resources
                try {
                    base.Dispose(true);
                }
                finally {
                    if (m_upgradedFeatures != null)
                        ((IDisposable)m_upgradedFeatures).Dispose();
                }
            }
            else {
                // free native resources if there are any.
                base.Dispose(false);
            }
        }
        #endregion Destroy
    };
    partial class FeaturesUpgradesDataSegment_V1 : FeaturesUpgradesDataSegmentRoot {
        public FeaturesUpgradesDataSegment_V1(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
        {
        }

        #region implementation for IS2DataProxy
        protected override unsafe bool ChangeEndianess(IO_STAGE ioStage) {
            // m_dataHost is the FeaturesUpgradesDataSegment that built this proxy, and the cast
            // reaches its loader.
            DataSerializer littleEndianSer = ((DataSegment)m_dataHost).GetLoader().GetDataSerializer();
            // Only exactly 24 bytes (six 32-bit words) are accepted; any other size returns false
            // with nothing swapped.
            bool bAllOk = (GetIS2DataSizeBytes() == (6 * sizeof(uint))) ? true : false;
            if (bAllOk) {
                // Each word is swapped in place only when the serializer's byte order differs from
                // the platform's.
                if (littleEndianSer.IsLittleEndianSerializer() != DataSerializer.IsLittleEndianPlatform())
                    DataSerializer.ChangeEndianess((void*)GetIS2DataPtr(), 6, 4);
            }
            return bAllOk;
        }
        /// <summary>
        /// Any block that passed the size check is accepted with no further validation.
        /// </summary>
        protected override bool IsLoadedDataValid() {
            return true;
        }
        #endregion

        #region Destroy
        protected override void Dispose(bool disposing) {
            try {
                unsafe {
                    if (disposing) {
                        // dispose of the managed and unmanaged resources
                    }
                    // free native resources if there are any.
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }
        #endregion Destroy
    }
    /// <summary>
    /// A frame map entry that pairs a frame index with its time offset in milliseconds;
    /// AdjustTimestamp can shift that offset.
    /// </summary>
    public class IRMovie_VideoIndexEntry :
    Selmetra.Thermography.IRAccess.FrameMapEntry

{
    int _frameIndex;
    int _frameOffset_ms;

    public IRMovie_VideoIndexEntry(
    int frameIndex,
    uint frameOffset_ms)
    {
        _frameIndex = frameIndex;
        // The unsigned offset is cast to int. In the default unchecked context, a value above
        // int.MaxValue wraps to a negative number: 3000000000 becomes -1294967296.
        _frameOffset_ms = (int)frameOffset_ms;
    }

    //--------------------------------------------------
    public virtual int GetMSReading()
    {
        return (int)_frameOffset_ms;
    }

    //--------------------------------------------------
    public virtual int GetFrameIndex()
    {
        return _frameIndex;
    }

    //--------------------------------------------------
    public virtual void AdjustTimestamp(int value)
    {
        // Adds a signed delta: an offset of 1500 adjusted by -500 becomes 1000.
        _frameOffset_ms += value;
    }
};

}
