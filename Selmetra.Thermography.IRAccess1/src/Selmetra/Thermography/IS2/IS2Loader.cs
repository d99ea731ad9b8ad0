/*
 * Loads a segmented file into a list of segment descriptors, gives typed access to their segment
 * objects, and writes the list back out as a file. LoadIS2 opens a file descriptor and passes it
 * to LoadIS2_Internal. AllocateSegmentForDescriptor picks each segment's class from its type, the
 * detected camera family and the byte order, and LoadSegments reads each recognized segment from
 * its file position. The descriptor list in m_segmentsDescriptors is the state shared by the
 * getters, the Find and Create methods and DeleteSegment. Saves go through ReSave_Internal to
 * SaveSegments, which writes the segments after a zeroed header and table and writes the header
 * last.
 */
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;

namespace Selmetra.Thermography.IS2
{
    using ClrMarshal;
    using Selmetra.Thermography.IRAccess;


    // Holds the information from file header and segment table, and the interpreting objects.
    internal partial class IS2Loader : DemandLoad_Interface, IDisposable
    {
        /// <summary>
        /// Bit value 1 within the open flags. The name marks it as the switch that turns off
        /// caching of large segment buffers.
        /// </summary>
        public const uint DISABLE_CACHING_FLAG = 0b_01;

        /// <summary>
        /// The magic number from the header. On save it goes to CreateInMemorySegmentTable, which
        /// writes it big-endian at byte 0 whatever byte order the rest of the header uses, so its
        /// bytes are the same in either kind of file.
        /// </summary>
        protected ushort m_magicNumber;
        /// <summary>
        /// File format version from the header. Through the static size helpers it sets the header
        /// size, the table entry size and the width of the count field. Only 1, 2 and 258 have
        /// their own layout; any other value gets version 1's header size but an entry size of 0.
        /// </summary>
        protected ushort m_fileVersion;
        /// <summary>
        /// Camera family as stored in the header. GetDetectedTIDeviceFamily takes it as is only
        /// when it is 2 or more, and SaveSegments writes it back unchanged as a 4-byte value at
        /// byte 4.
        /// </summary>
        protected int m_cameraFamily;
        /// <summary>
        /// Zero means no family has been confirmed yet. SetConfirmedTIDeviceFamily stores a value
        /// once and from then on only compares against it.
        /// </summary>
        protected int m_confirmedCameraFamily;
        protected uint m_flags;
        /// <summary>
        /// Returned by GetImageDataGuid and handed to SaveSegments as originalGuid on every save
        /// the loader makes.
        /// </summary>
        protected Guid m_is2Guid;
        /// <summary>
        /// Descriptor list in table order. The index taken by every getter, Find method and
        /// InMemoryOnly call is a position in this list. Create methods add to it through Add, and
        /// DeleteSegment and ExcludeSegment take descriptors out through RemoveAt.
        /// </summary>
        protected readonly LibSupportHandle m_segmentsDescriptors;
        /// <summary>
        /// Holder of the file the loader reads from. The field is readonly but ReSave changes what
        /// it holds: first the newly created file, then, after an in-place save, the original path
        /// opened again.
        /// </summary>
        protected readonly IS2DescriptorHolder m_is2Descriptor;
        /// <summary>
        /// Serializer for the loaded file's byte order. GetDetectedTIDeviceFamily uses its byte
        /// order when the header family is below 2, the segment class choice takes that byte order
        /// as an argument, and ReSave_Internal saves in the same order.
        /// </summary>
        protected DataSerializer m_dataSerializer;
        /// <summary>
        /// Sixteen bytes that a version 2 header carries at byte 12. SaveSegments copies them back
        /// there, and no other version writes them.
        /// </summary>
        protected readonly MemoryBlockHandle is2FileSignature;
        /// <summary>
        /// Second 16-byte block, written at byte 28 of a version 2 header right after the file
        /// signature, so together they end at byte 44.
        /// </summary>
        protected readonly MemoryBlockHandle irImageSignature;

        /// <summary>
        /// Opens a loader over an I/O object that is already open. On failure it returns null and
        /// leaves the reason in err; a null ioObject gives 87 without touching any file.
        /// </summary>
        public static IS2Loader LoadIS2(BufferedIO ioObject, uint openFlags, ref int err) {
            // err is cleared before any work, so a caller sees 0 unless one of the steps below
            // reports a code.
            err = 0;
            if (ioObject == null) {
                err = 87;   // ERROR_INVALID_PARAMETER
                return null;
            }
            // The holder owns the file descriptor until release() hands it to LoadIS2_Internal.
            // The finally block disposes the holder on every path, including the early return when
            // opening fails.
            IS2DescriptorHolder is2Descriptor = new IS2DescriptorHolder();
            try {
                // OpenExistingIS2File reports its own failure through err. A null result is passed
                // straight back with that code.
                is2Descriptor.reset(IS2FileDescriptor.OpenExistingIS2File(ioObject, ref err));
                if (is2Descriptor.get() == null) {
                    return null;
                }
                // After release the holder is empty, so the finally disposes nothing and the
                // descriptor now belongs to LoadIS2_Internal. err then carries that method's code.
                return IS2Loader.LoadIS2_Internal(is2Descriptor.release(), openFlags, ref err);
            }
            finally {
                ((System.IDisposable) is2Descriptor).Dispose();
            }
        }

        /// <summary>
        /// Same as the I/O overload, but opens the file by name. A null or empty name gives 87.
        /// </summary>
        public static IS2Loader LoadIS2(string fileName, uint openFlags, ref int err)
        {
            // As in the other overload, err starts at 0 and only the steps below change it.
            err = 0;
            if (string.IsNullOrEmpty(fileName)) {
                err = 87;   // ERROR_INVALID_PARAMETER
                return null;
            }
            // The holder is disposed in the finally on every exit, so a descriptor that was opened
            // but never released to LoadIS2_Internal is disposed there and not left behind.
            IS2DescriptorHolder is2Descriptor = new IS2DescriptorHolder();
            try {
                // 131072 is the second argument to the file open; the same value is used where
                // ReSave creates files.
                is2Descriptor.reset(IS2FileDescriptor.OpenExistingIS2File(fileName, 131072, ref err));
                // A failed open returns null with err as OpenExistingIS2File set it, and no loader
                // is built.
                if (is2Descriptor.get() == null) {
                    return null;
                }
                return IS2Loader.LoadIS2_Internal(is2Descriptor.release(), openFlags, ref err);
            }
            finally {
                ((System.IDisposable) is2Descriptor).Dispose();
            }
        }

        /// <summary>
        /// Reports whether the backing file's descriptor says it sits on CD-ROM media.
        /// </summary>
        public bool IsOnCDROM()
        {
            // The answer comes from the current descriptor, which ReSave may have replaced, so
            // after a save to a new name it describes the new file.
            return this.m_is2Descriptor.op_MemberSelection().IsOnCDROM();
        }
        
        /// <summary>
        /// Returns true for a CD-ROM file, and also when the attributes cannot be read. Otherwise
        /// only bit 0 of the attributes counts. GetReadOnlyAttribute also counts bits 1 and 2, so a
        /// file with attributes 0x2 is writable here but read-only there.
        /// </summary>
        public bool IsReadOnly()
        {
            bool funcResult;
            uint attributes = 0;
            long cchCreation = 0L;
            long cchLastAccess = 0L;

            // CD-ROM media is settled first, so no attribute read happens for such a file.
            if (this.m_is2Descriptor.op_MemberSelection().IsOnCDROM())
                funcResult = true;
            else {
                int err = 0;
                // A nonzero return from ReadFileAttributes means the read failed. The method then
                // answers true instead of reporting the failure, so a caller cannot tell an
                // unreadable file from a read-only one.
                if (this.m_is2Descriptor.op_MemberSelection().ReadFileAttributes(ref err, ref cchLastAccess, ref cchCreation, ref attributes) != 0)
                    funcResult = true;
                else {
                    // Only bit 0 is tested, e.g. attributes 0x21 gives 1 and so read-only, while
                    // 0x20 gives 0.
                    uint localreadOnlyFlagB = (uint) (1 & attributes);
                    funcResult = (localreadOnlyFlagB != 0u);
                }
            }
            return funcResult;
        }
        
        public virtual Guid GetImageDataGuid()
        {
            return this.m_is2Guid;
        }

        /// <summary>
        /// Returns the FWCS interface of the segment at idx. It returns null for an index outside
        /// 0..count-1, for a failed GetAt, or for a descriptor with no segment object. The second
        /// parameter only selects the overload.
        /// </summary>
        public IFWCSData GetFWCSDataAt(int idx, IFWCSData unused)
        {
            DataSegment iFWCSData;
            IS2SegmentDescriptor iS2SegmentDescriptor;
            int segmentType;
            // The count is taken once before the range test. Example: with 5 descriptors, indexes
            // 0 to 4 pass, while 5 and -1 return null at once.
            int segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            IFWCSData funcResult;
            // segmentType is used first as an in-range flag (1 or 0) and then as the error code
            // from GetAt. It never holds a segment type.
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                // KeepAlive keeps the loader reachable until this point, so it cannot be finalized
                // while its descriptor list is still in use.
                GC.KeepAlive(this);
                funcResult = null;
            } else {
                segmentType = 0;
                // GetAt reports failure through its ref argument, which the next line checks
                // before the descriptor is used.
                iS2SegmentDescriptor = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
                if (segmentType != 0) {
                    GC.KeepAlive(this);
                    funcResult = null;
                } else {
                    // A descriptor can lack an object when AllocateSegmentForDescriptor found no
                    // class for its type and family, as with ST_FWCS outside ROMULUS_TI_FAMILY.
                    iFWCSData = iS2SegmentDescriptor.GetSegmentObj();
                    if (iFWCSData == null) {
                        GC.KeepAlive(this);
                        funcResult = null;
                    } else {
                        GC.KeepAlive(this);
                        // GetDataInterface's result is cast; a segment whose interface is of
                        // another type throws InvalidCastException rather than returning null.
                        funcResult = (IFWCSData) iFWCSData.GetDataInterface();
                    }
                }
            }
            return funcResult;
        }
        
        /// <summary>
        /// Removes the descriptor that holds segment from the table and disposes the descriptor.
        /// Returns 87 for a null segment or one not in the table, otherwise 0.
        /// </summary>
        public int DeleteSegment(DataSegment segment)
        {
            IS2SegmentDescriptor removedSegment;

            if (segment == null) {
                return 87;
            }
            // IndexOfSegment matches by segment object, so only a segment obtained from this
            // loader can be found.
            int idx = Module1.FindSegmentIndex(this.m_segmentsDescriptors.get(), segment);
            
            int funcResult;
            // A negative index means the segment is not in this loader's list, for example one
            // that was already deleted.
            if (idx < 0) {
                GC.KeepAlive(this);
                funcResult = 87;
            } else {
                int err = 0;
                // Unlike ExcludeSegment, the segment object is still attached to the descriptor
                // when it is disposed here. The err that RemoveAt sets is not returned, and a null
                // result just skips the disposal.
                removedSegment = this.m_segmentsDescriptors.op_MemberSelection().RemoveAt(idx, ref err);
                if (removedSegment != null)
                {
                    ((IDisposable) removedSegment).Dispose();
                }
                GC.KeepAlive(this);
                funcResult = 0;
            }
            return funcResult;
        }
        
        /// <summary>
        /// Like DeleteSegment, but the segment object is first detached from its descriptor. The
        /// caller's DataSegment then stays out of the descriptor's disposal.
        /// </summary>
        public int ExcludeSegment(DataSegment segment)
        {
            IS2SegmentDescriptor removedSegment;

            if (segment == null) {
                return 87;
            }
            // The search is the same as in DeleteSegment, so a segment not in this loader's list
            // gives 87 and the list is left as it was.
            int idx = Module1.FindSegmentIndex(this.m_segmentsDescriptors.get(), segment);

            int funcResult;
            if (idx < 0) {
                GC.KeepAlive(this);
                funcResult = 87;
            } else {
                int err = 0;
                // Removal comes first, so the table no longer lists the segment even though the
                // object lives on with the caller; a later save does not write it.
                removedSegment = this.m_segmentsDescriptors.op_MemberSelection().RemoveAt(idx, ref err);
                // Detaching has to come before Dispose, because the descriptor is gone after that.
                removedSegment.AssociateSegmentObject((DataSegment) null);
                if (removedSegment != null)
                {
                    ((IDisposable) removedSegment).Dispose();
                }
                GC.KeepAlive(this);
                funcResult = 0;
            }
            return funcResult;
        }
        
        /// <summary>
        /// Writes the whole segment set into an in-memory I/O object. The read-only and loss flags
        /// that ReSave_Internal fills are not passed back to the caller.
        /// </summary>
        public int Save(BufferedIO_RAM ioObject)
        {
            // The three flags only fill ReSave_Internal's ref parameters. Their values are dropped
            // when Save returns.
            bool unused3 = false;
            bool unused2 = false;
            bool unused1 = false;
            int openErr = 0;
            
            // The error from opening ioObject is kept in openErr and returned, since ReSave_Internal
            // returns 0 without saving when the descriptor is null.
            IS2DescriptorHolder outIS2Descriptor = new IS2DescriptorHolder(IS2FileDescriptor.OpenExistingIS2File(ioObject, ref openErr));
            // The target is a descriptor over the RAM object, not m_is2Descriptor, so the loader
            // keeps reading from its own file after this save.
            try {
                // release moves the new descriptor into ReSave_Internal, where SaveSegments closes
                // its file handle. When opening failed, nothing is released and the finally
                // disposes whatever the holder received.
                return 0 != openErr ? openErr : this.ReSave_Internal(outIS2Descriptor.release(), ref unused1, ref unused2, ref unused3);
            }
            finally {
                ((System.IDisposable) outIS2Descriptor).Dispose();
            }
        }
        
        /// <summary>
        /// This class always answers false, so GetCache below always returns null unless a derived
        /// class overrides this.
        /// </summary>
        public virtual bool IsCachingAllowed()
        {
            return false;
        }
        
        /// <summary>
        /// Returns the shared large-segment cache only when caching is allowed. Otherwise it
        /// returns null.
        /// </summary>
        public virtual LargeBuffersCache GetCache()
        {
            LargeBuffersCache localm_lbc_srcReader;
            // The check runs on every call, so a derived class whose answer changes at run time
            // changes what GetCache returns from then on.
            if (!this.IsCachingAllowed())
                localm_lbc_srcReader = null;
            else {
                // The cache comes from the static GetLargeSegmentsCache and not from a field of
                // this loader, so Dispose does not release it.
                localm_lbc_srcReader = LargeBuffersCache.GetLargeSegmentsCache();
            }
            return localm_lbc_srcReader;
        }
        
        public string GetFullFilePath()
        {
            // After an in-place ReSave this is the original path again, because the descriptor is
            // opened there again; after a save to a new name it is the new file's path.
            return this.m_is2Descriptor.op_MemberSelection().GetFullFilePath();
        }
        public bool IsLoadedFromCDROM()
        {
            // Same test as IsOnCDROM. Both ask the current descriptor instead of a value stored at
            // load time.
            return this.m_is2Descriptor.op_MemberSelection().IsOnCDROM();
        }
        
        /// <summary>
        /// Sets readOnly when any of the low three attribute bits is set. If reading the attributes
        /// fails, it returns that error and leaves readOnly unchanged.
        /// </summary>
        public int GetReadOnlyAttribute(ref bool readOnly)
        {
            long lastAccessTime = 0L;

            long creationTime = 0L;
            uint attributes = 0u;
            int funcResult;
            // err receives the detailed code from the attribute read, but only the call's return
            // value decides the outcome below.
            int err = 0;
            funcResult = this.m_is2Descriptor.op_MemberSelection().ReadFileAttributes(ref err, ref lastAccessTime, ref creationTime, ref attributes);
            if (funcResult != 0) {
                return funcResult;
            }

            // Any of these bits constitutes read-only status:
            //   FILE_ATTRIBUTE_READONLY, FILE_ATTRIBUTE_HIDDEN, FILE_ATTRIBUTE_SYSTEM
            uint localreadOnlyFlagB = (attributes & 7) & 0xFFFFFFFFu;
            // For example, attributes 0x4 give 4 & 7 = 4, so readOnly is true; attributes 0x20
            // give 0, so it is false.
            readOnly = (0u != localreadOnlyFlagB);
            return 0;
        }
        
        public virtual DataSerializer GetDataSerializer()
        {
            // LoadSegments and every Create method read the byte order through this getter, so a
            // derived class that overrides it also changes which segment classes they choose.
            return this.m_dataSerializer;
        }
        
        /// <summary>
        /// The header's camera family counts only when a serializer exists and the value is 2 or
        /// more. For values below 2, a little-endian file is taken as NEMESIS_TI_FAMILY and a big-endian one
        /// as TI_FAMILY_UNKNOWN.
        /// </summary>
        public virtual TI_FAMILY GetDetectedTIDeviceFamily()
        {
            TI_FAMILY funcResult;
            // Both fields are copied to locals once, so every test below works on the same pair of
            // values.
            DataSerializer localm_dataSerializer = this.m_dataSerializer;
            int localm_cameraFamily = this.m_cameraFamily;
            // Examples: family 3 with a serializer gives (TI_FAMILY)3, family 0 with a
            // little-endian serializer gives NEMESIS_TI_FAMILY, and any family with no serializer gives
            // TI_FAMILY_UNKNOWN.
            if ((localm_dataSerializer != null) && (localm_cameraFamily >= 2))
            {
                funcResult = (TI_FAMILY) localm_cameraFamily;
            }
            else
            {
                // With no serializer the header family is ignored, even a value of 2 or more.
                if (localm_dataSerializer == null)
                {
                    funcResult = TI_FAMILY.TI_FAMILY_UNKNOWN;
                }
                else
                {
                    // The family is always below 2 here, because the first branch took every
                    // larger value that had a serializer, so only the byte order decides.
                    if ((localm_cameraFamily < 2) && (localm_dataSerializer.IsLittleEndianSerializer()))
                        funcResult = TI_FAMILY.NEMESIS_TI_FAMILY;
                    else
                        funcResult = TI_FAMILY.TI_FAMILY_UNKNOWN;
                }
            }
            return funcResult;
        }
        
        /// <summary>
        /// Accepts a family only if it agrees with what is already confirmed. The first
        /// confirmation is stored and later calls must match it. Returns false on a mismatch and
        /// never overwrites a confirmed value.
        /// </summary>
        public bool SetConfirmedTIDeviceFamily(TI_FAMILY tiDeviceFamily)
        {
            TI_FAMILY confirmedDetection;
            bool funcResult;
            int cff = this.m_confirmedCameraFamily;
            // A nonzero stored value means a family was confirmed earlier, so only an equal
            // request succeeds.
            if (cff != 0) {
            	int cf = (int) tiDeviceFamily;
            	bool localm_cameraFamilyB = (cff == cf);
                funcResult = (localm_cameraFamilyB != false);
            } else {
                // With nothing stored, a family that GetConfirmedTIDeviceFamily reports at NEMESIS_TI_FAMILY
                // or above also binds the request. Only below that is the new value stored.
                confirmedDetection = this.GetConfirmedTIDeviceFamily();
                // Example: if GetConfirmedTIDeviceFamily gives NEMESIS_TI_FAMILY, a request for
                // NEMESIS_TI_FAMILY returns true and a request for any other family returns false.
                // Nothing is stored on either path.
                if (confirmedDetection >= TI_FAMILY.NEMESIS_TI_FAMILY) {
                    bool localm_cameraFamilyB = (confirmedDetection == tiDeviceFamily);
                    funcResult = (localm_cameraFamilyB != false);
                } else {
                    // A family whose numeric value is 0 is stored as 0, the same marker tested
                    // above, so the loader stays unconfirmed and the next call takes this path
                    // again.
                    this.m_confirmedCameraFamily = (int) tiDeviceFamily;
                    funcResult = true;
                }
            }
            return funcResult;
        }
        
        /// <summary>
        /// Finds the first segment of type st at or after startingIdx. On a hit, startingIdx is
        /// moved to the match's index; on a miss it is set to -1 and null is returned.
        /// </summary>
        public DataSegment LookupDataSegmentByType(SegmentType st, ref int startingIdx)
        {
            int assertExpression;
            // LookupDescriptorByType refuses the same two types, so this early test gives the same
            // -1 and null that the helper would.
            switch (st) {
            // The invalid and invalidated markers are never looked up. They fail at once with
            // startingIdx at -1.
            case SegmentType.ST_INVALID:
            case SegmentType.ST_INVALIDATED_SEGMENT:
                assertExpression = 1;
                break;
            default:
                assertExpression = 0;
                break;
            }
            DataSegment funcResult;
            if (assertExpression != 0) {
            	startingIdx = -1;
            	GC.KeepAlive(this);
            	funcResult = null;
        	} else {
    	    	// The static helper does the scan and moves startingIdx to the match. This method
    	    	// only turns the found descriptor into its segment object.
    	    	IS2SegmentDescriptor tmpSegDescriptor = IS2Loader.LookupDescriptorByType(ref startingIdx, this.m_segmentsDescriptors.get(), st);
    	        if (tmpSegDescriptor == null) {
    	            startingIdx = -1;
    	            GC.KeepAlive(this);
    	            funcResult = null;
    	        } else {
    	        	GC.KeepAlive(this);
    	        	// The result can be null even on a hit when the descriptor has no object.
    	        	// startingIdx then still holds the hit's index, but a caller that tests only
    	        	// the return value treats the type as absent.
    	        	funcResult = tmpSegDescriptor.GetSegmentObj();
    	    	}
    	   }

            return funcResult;
        }
        
        /// <summary>
        /// Index of the first segment of segType, or -1 when there is none.
        /// </summary>
        public int FindFirstSegmentOfType(SegmentType segType)
        {
            // Starting at 0 makes the lookup cover the whole table. Example: with types [A, B, B],
            // a search for B returns 1.
            int startIdx = 0;

            int funcResult;
            // As in LookupDataSegmentByType, a first match without a segment object gives -1 here,
            // and later segments of the same type are not tried.
            if (this.LookupDataSegmentByType(segType, ref startIdx) == null) {
                funcResult = -1;
            } else {
                funcResult = startIdx;
            }
            return funcResult;
        }
        
        /// <summary>
        /// Finds a text segment by its property name, ignoring case. Returns its index or -1. A
        /// null or empty name gives -1 without any search.
        /// </summary>
        public int FindNamedTextSegment(string segmentName)
        {
            if (string.IsNullOrEmpty(segmentName)) {
                return -1;
            }

            int segmentIdx = -1;

            // look for a converted annotations segment first, then fall back to the named text segments.
            if (0 == string.Compare(segmentName, "UserAnnotations_Converted", StringComparison.OrdinalIgnoreCase))
            {
                // An annotations match returns the first document annotation index at once,
                // without comparing any property name. With no annotation segment the search goes
                // on to the text blobs under the same name.
                int docAnnotationIdx = 0;
                int annotationIdx = this.LookupDataSegmentByType(SegmentType.ST_DOCUMENT_ANNOTATION_TEXT, ref docAnnotationIdx) == null ? -1 : docAnnotationIdx;
                segmentIdx = annotationIdx;
                if (annotationIdx >= 0)
                {
                    return annotationIdx;
                }
            }

            // The scan then visits each ST_TEXT_BLOB segment in table order, starting from index
            // 0.
            int textBlobIdx = 0;
            // Example: with text blobs at 2 and 5 and a name that matches only the one at 5, the
            // loop reads 2, steps to 3, the lookup moves on to 5, the name matches and 5 is
            // returned.
            int localnew = this.LookupDataSegmentByType(SegmentType.ST_TEXT_BLOB, ref textBlobIdx) == null ? -1 : textBlobIdx;
            
            segmentIdx = localnew;
            if (localnew >= 0)
            {
                while (true)
                {
                    if (segmentIdx < 0)
                    {
                        return -1;
                    }
                    // GetStringPropertyAt returns null when the index lookup fails, and
                    // GetPropertyName is then called on that result.
                    string propertyName = this.GetStringPropertyAt(segmentIdx, null).GetPropertyName();
                    // The comparison is ordinal and ignores case, so "Notes" matches "NOTES". A
                    // blob with a null or empty property name never matches.
                    if (!string.IsNullOrEmpty(propertyName) && (0 == string.Compare(segmentName, propertyName, StringComparison.OrdinalIgnoreCase)))
                    {
                        break;
                    }
                    // Stepping one past the current match lets the lookup resume after it. Without
                    // this step the loop would keep finding the same blob.
                    segmentIdx++;
                    if (this.LookupDataSegmentByType(SegmentType.ST_TEXT_BLOB, ref segmentIdx) == null)
                    {
                        return -1;
                    }
                }
                return segmentIdx;
            }
            // Reached when the table holds no text blob at all.
            return -1;
        }

        /// <summary>
        /// Both methods fetch the descriptor without checking the index. A segment marked
        /// in-memory-only is left out of the saved table and out of the segment writes.
        /// </summary>
        public bool InMemoryOnly(int segmentIdx)
        {
            int err = 0;
            IS2SegmentDescriptor descriptor = this.m_segmentsDescriptors.op_MemberSelection().GetAt(segmentIdx, ref err);
            return descriptor.InMemoryOnly();
        }
        public void MarkInMemoryOnly(int segmentIdx, bool value)
        {
            int err = 0;
            IS2SegmentDescriptor descriptor = this.m_segmentsDescriptors.op_MemberSelection().GetAt(segmentIdx, ref err);
            // The descriptor stays in the list, so getters still reach the segment at the same
            // index; only saving treats it differently.
            descriptor.MarkInMemoryOnly(value);
        }

        /// <summary>
        /// Linear scan from startingIdx for the first descriptor of type st. startingIdx is set to
        /// -1 before the scan and only gets a value on a match, so a negative start, an empty list
        /// or no match all leave it at -1 with a null result.
        /// </summary>
        public static IS2SegmentDescriptor LookupDescriptorByType(ref int startingIdx, SegmentDescriptorList descriptors, SegmentType st)
        {
            IS2SegmentDescriptor descriptor;
            int assertExpression;
            // The same two marker types are refused as in LookupDataSegmentByType, so direct
            // callers of this static method get the same -1 and null.
            switch (st) {
            case SegmentType.ST_INVALID:
            case SegmentType.ST_INVALIDATED_SEGMENT:
                assertExpression = 1;
                break;
            default:
                assertExpression = 0;
                break;
            }
            IS2SegmentDescriptor funcResult;
            if (assertExpression != 0) {
                startingIdx = -1;
                funcResult = null;
            } else {
                // The start is copied before startingIdx is reset, because startingIdx is the only
                // way the found index comes back.
                int tmpIdx = startingIdx;
                int lengthOfSegmentsList = descriptors.GetLength();
                IS2SegmentDescriptor tmpSegDescriptor = null;
                startingIdx = -1;
                if (tmpIdx >= 0) {
                    int localerr = 0;
                    // The loop ends at the list length or on a match. The tmpIdx >= 0 condition
                    // also stops it if incrementing were to wrap the int.
                    do {
                        if (tmpIdx >= lengthOfSegmentsList)
                            break;
                        tmpSegDescriptor = descriptors.GetAt(tmpIdx, ref localerr);
                        descriptor = tmpSegDescriptor;
                        // Example: start 1 over types [A, B, A, B] with st = A reads index 1 (B),
                        // then 2 (A), so startingIdx becomes 2 and the descriptor at 2 is
                        // returned.
                        if (descriptor.GetSegmentType() == st)
                        {
                            startingIdx = tmpIdx;
                            break;
                        }
                        tmpIdx++;
                    } while (tmpIdx >= 0);

                    // On a miss tmpSegDescriptor still holds the last descriptor read, so the
                    // index test and not the descriptor decides whether anything was found.
                    if (startingIdx >= 0) {
                        funcResult = tmpSegDescriptor;
                        return funcResult;
                    }
                }

                funcResult = null;
            }
            return funcResult;
        }
        
        /// <summary>
        /// Table bytes are entries times the entry size for the version. Example: version 2 with 20
        /// entries gives 20 * 8 = 160. An unknown version has entry size 0, so its table size is 0.
        /// </summary>
        protected static int GetSegmentTableSize(int fileVersion, ushort numSegments)
        {
            int segTblEntrySize;
            // Example: version 1 with 20 entries gives 120 bytes, and version 258 with 3 entries
            // gives 24.
            switch (fileVersion) {
            case 1:
                segTblEntrySize = 6;
                break;
            case 2:
            case 258:
                segTblEntrySize = 8;
                break;
            default:
                segTblEntrySize = 0;
                break;
            }
            // numSegments is at most 65535 and the entry size at most 8, so the product, 524280 at
            // most, fits in an int.
            int funcResult = (int) ((int)numSegments * segTblEntrySize);
            return funcResult;
        }
        
        /// <summary>
        /// Entry layout: version 1 has a 2-byte type and a 4-byte size (6 bytes). Versions 2 and
        /// 258 put the size at byte 4 (8 bytes). Any other version gives 0.
        /// </summary>
        protected static int GetSegmentTableEntrySize(int fileVersion)
        {
            int funcResult;
            // The same version-to-size switch also appears in GetSegmentTableSize and inside
            // CreateInMemorySegmentTable. They must all agree, or UpdateSegmentTableEntry writes
            // entries at places the table was not sized for.
            switch (fileVersion) {
            case 1:
                funcResult = 6;
                break;
            case 2:
            case 258:
                funcResult = 8;
                break;
            default:
                funcResult = 0;
                break;
            }
            return funcResult;
        }
        
        /// <summary>
        /// Header bytes for each version. Version 2 is longer because it carries two 16-byte
        /// signatures after the 4-byte count. Unknown versions are treated like version 1.
        /// </summary>
        protected static uint GetFileHeaderSize(int fileVersion)
        {
            uint funcResult;
            // Example: version 1 uses 10 bytes: 2 for magic, 2 for version, 4 for family and 2 for
            // the count. Version 258 also writes a 2-byte count at byte 8, so its bytes 10 and 11
            // are never written and stay zero from NewZeroed.
            switch (fileVersion) {
            case 1:
                funcResult = 10u;
                break;
            case 2:
                funcResult = 44u;
                break;
            case 258:
                funcResult = 12u;
                break;
            default:
                funcResult = 10u;
                break;
            }
            return funcResult;
        }
        
        /// <summary>
        /// The table starts right where the header ends, so these values must stay equal to
        /// GetFileHeaderSize. For example, with version 258 both are 12.
        /// </summary>
        protected static uint GetSegmentTableOffset(int fileVersion)
        {
            uint funcResult;
            // CreateInMemorySegmentTable sizes the block from GetFileHeaderSize, while
            // UpdateSegmentTableEntry places entries with this method, so any change to one set of
            // values needs the same change in the other.
            switch (fileVersion) {
            case 1:
                funcResult = 10u;
                break;
            case 2:
                funcResult = 44u;
                break;
            case 258:
                funcResult = 12u;
                break;
            default:
                funcResult = 10u;
                break;
            }
            return funcResult;
        }
        
        /// <summary>
        /// Builds a zero-filled block that holds the file header and an empty segment table sized
        /// for the segments that will be saved. Entries are filled in later by
        /// UpdateSegmentTableEntry. On failure it returns null with err set (87 for a bad count, 8
        /// for no memory). segmentsForSave receives the padded entry count.
        /// </summary>
        protected static unsafe MemoryBlock CreateInMemorySegmentTable(SegmentDescriptorList descriptors, ushort magicNumber, ushort fileVersion, int cameraFamily, DataSerializer dataSerializer, ref int segmentsForSave, MemoryBlock is2FileSignature, MemoryBlock irImageSignature, ref int err)
        {
            int segTblEntrySize;
            // segmentsForSave stays 0 on every failure return, so a caller cannot mistake a failed
            // build for a table with entries.
            err = 0;
            segmentsForSave = 0;
            // The list length is only the loop bound. The number of entries to save is counted
            // separately below and can be smaller.
            int sizeOfSegmentsTable = descriptors.GetLength();
            int numSegments = 0;
            MemoryBlockHandle segmentTable = new MemoryBlockHandle();
            try {
                for (int idxOfDescriptorToLoad = 0; idxOfDescriptorToLoad < sizeOfSegmentsTable; ++idxOfDescriptorToLoad) {
                    // A GetAt failure ends the build with GetAt's err and a null block.
                    IS2SegmentDescriptor tempIS2Descriptor = descriptors.GetAt(idxOfDescriptorToLoad, ref err);
                    if (err != 0) {
                        return null;
                    }
                    // A segment counts if it is saved to file and either is unrecognized (its raw
                    // bytes are copied) or has an initialized segment object.
                    if (!tempIS2Descriptor.InMemoryOnly()) {
                        // For recognized descriptors the count follows the object's own
                        // IsInitialized. SaveSegments makes the same test before writing, so an
                        // uninitialized segment gets an entry in neither place.
                        if (tempIS2Descriptor.IsUnrecognized()) {
                            ++numSegments;
                        }
                        else if (tempIS2Descriptor.GetSegmentObj().IsInitialized()) {
                            ++numSegments;
                        }
                    }
                }
                // Don't ever try to save more segment table entries than will fit in a uint16.
                if ((numSegments < 1) || (numSegments > 0xFFFF)) {
                    err = 87; // ERROR_INVALID_PARAMETER
                    return null;
                }
                // The table always has at least 20 entries, and the unused ones stay zero.
                // Example: 3 segments in version 1 give 10 + 20 * 6 = 130 bytes; 25 segments give
                // 10 + 150 = 160.
                if (numSegments <= 20)
                    numSegments = 20;
                // The variable holds only the header size at first; the table bytes are added in
                // the allocation below.
                uint headerAndSegmentTableSize = IS2Loader.GetFileHeaderSize(fileVersion);
                switch (fileVersion) {
                case 1:
                    segTblEntrySize = 6;
                    break;
                case 2:
                case 258:
                    segTblEntrySize = 8;
                    break;
                default:
                    segTblEntrySize = 0;
                    break;
                }
                // Zeroed memory is needed because padding entries and the unused header bytes are
                // never written.
                segmentTable.reset(MemoryBlock.NewZeroed((uint) (segTblEntrySize * numSegments) + headerAndSegmentTableSize));
                if (segmentTable.GetBlock() == null) {
                    err = 8;  // ERROR_NOT_ENOUGH_MEMORY
                    return null;
                }
                // Writes go through a raw pointer with no bounds check, so every offset below must
                // stay inside the block. For version 2 the last write ends at byte 44, exactly the
                // header size.
                byte* writePtr = (byte*) (void*) segmentTable.op_MemberSelection().GetMemoryPtrDirect();
                // The magic number is always written big-endian, whatever byte order the rest of
                // the header uses.
                DataSerializer.bigEndianDataSerializer.U16ToBuffer(writePtr, 0, magicNumber);
                // The version and every field after it use dataSerializer. Example: version 2 is
                // stored as bytes 00 02 in a big-endian file and 02 00 in a little-endian one.
                dataSerializer.U16ToBuffer(writePtr, 2, fileVersion);
                // Layout: magic at byte 0, version at 2, and a 4-byte camera family at 4. The
                // count starts at byte 8.
                dataSerializer.S32ToBuffer(writePtr, 4, cameraFamily);
                switch (fileVersion) {
                case 1:
                    // Version 1 stores the count in two bytes, which the 0xFFFF check above keeps
                    // in range. Padding up to 20 cannot push the count past that limit.
                    dataSerializer.U16ToBuffer(writePtr, 8, (ushort) numSegments);
                    break;
                case 2:
                    // Version 2 has a 4-byte count, then the file signature at 12 and the image
                    // signature at 28, each 16 bytes, which ends at byte 44.
                    dataSerializer.U32ToBuffer(writePtr, 8, (uint) numSegments);
                    // Each signature block must hold at least 16 bytes, since 16 are copied from
                    // each without a length check.
                    dataSerializer.ByteArrayToBuffer((void*) writePtr, 12u, is2FileSignature.GetMemoryPtrDirect(), 16u);
                    dataSerializer.ByteArrayToBuffer((void*) writePtr, 28u, irImageSignature.GetMemoryPtrDirect(), 16u);
                    break;
                case 258:
                    dataSerializer.U16ToBuffer(writePtr, 8, (ushort) numSegments);
                    break;
                default:
                    // Unknown versions get a 2-byte count at byte 8, as version 1 does.
                    dataSerializer.U16ToBuffer(writePtr, 8, (ushort) numSegments);
                    break;
                }
                // The reported count includes padding, so callers compare filled entries against
                // it rather than against the real segment count.
                segmentsForSave = numSegments;
                // release passes the block to the caller, so the finally does not free the table
                // being returned. On the early returns the handle holds no block yet, or only the
                // null one.
                return segmentTable.release();
            }
            finally {
                ((System.IDisposable) segmentTable).Dispose();
            }
        }
        
        /// <summary>
        /// Writes the type and byte size of one segment into table entry entryIdx. No file offset
        /// is stored. Segments follow the table back to back in entry order, so each offset is the
        /// table end plus the sizes of earlier entries. Returns 87 when entryIdx is outside the
        /// table.
        /// </summary>
        protected static unsafe int UpdateSegmentTableEntry(MemoryBlock segmentTableAndFixedHeader, int entryIdx, SegmentType st, int segmentFileSize, ushort fileVersion, DataSerializer dataSerializer)
        {
            // Offset and entry size come from the same version used to build the block, which
            // keeps entry positions in step with the space reserved for them.
            uint segmentTableBaseOffset = IS2Loader.GetSegmentTableOffset(fileVersion);
            int segTblEntrySize = IS2Loader.GetSegmentTableEntrySize(fileVersion);

            // The entry count comes from the block size. Example: a version 2 block of 204 bytes
            // gives (204 - 44) / 8 = 20 entries.
            int numSegments = (int) ((segmentTableAndFixedHeader.GetNumAllocatedBytes() - segmentTableBaseOffset) / (uint) segTblEntrySize);
            if (numSegments > 0)
            {
                // Example: a table with 20 entries writes entryIdx 19 but returns 87 for 20 or for
                // -1.
                if ((entryIdx >= 0) && (entryIdx < numSegments))
                {
                    // Example: in version 2, entry 3 starts at 44 + 8 * 3 = 68, so its type is at
                    // bytes 68 to 71 and its size at 72 to 75.
                    byte* writePtr = (byte*) (void*) segmentTableAndFixedHeader.GetMemoryPtrDirect() + segmentTableBaseOffset + segTblEntrySize * entryIdx;
                    int startOfSegLocSetter;
                    switch (fileVersion)
                    {
                        case 2:
                            // Version 2 stores the type in 4 bytes and version 258 in 2 bytes.
                            // Both place the size at byte 4 of the entry; version 1 places it at
                            // byte 2.
                            dataSerializer.U32ToBuffer(writePtr, 0, (ushort) st);
                            startOfSegLocSetter = 4;
                            break;
                        case 258:
                            dataSerializer.U16ToBuffer(writePtr, 0, (ushort) st);
                            startOfSegLocSetter = 4;
                            break;
                        default:
                            dataSerializer.U16ToBuffer(writePtr, 0, (ushort) st);
                            startOfSegLocSetter = 2;
                            break;
                    }
                    // SaveSegments calls this only after SaveSegment returned a size of 0 or more,
                    // so from that caller the uint cast never sees a negative value.
                    dataSerializer.U32ToBuffer(writePtr, startOfSegLocSetter, (uint) segmentFileSize);
                    return 0;
                }
            }
            return 87;
        }
        
        /// <summary>
        /// Creates the descriptor list only if none exists yet, so a second call is a no-op
        /// returning 0. Out of memory gives 8 and leaves the handle empty.
        /// </summary>
        protected static int AllocateSegmentsDescriptors(LibSupportHandle descriptors, ushort numSegments)
        {
            // An existing list is kept as it is, and numSegments is ignored in that case.
            if (descriptors.get() != null) {
                return 0;
            }

            try {
                descriptors.reset(new SegmentDescriptorList(numSegments, 65535, 10));
            }
            catch (OutOfMemoryException) {
                // The catch turns a failed allocation into an empty handle, so the test below
                // reports 8 instead of letting the exception escape.
                descriptors.reset((SegmentDescriptorList) null);
            }
            int funcResult;
            if (descriptors.get() != null)
                funcResult = 0;
            else
                funcResult = 8;
            return funcResult;
        }
        
        /// <summary>
        /// Reads exactly fileSize bytes at fileOffset into a fresh buffer and has the segment parse
        /// them. Returns the segment's load size, or -1 with err set.
        /// </summary>
        protected unsafe static int LoadSegment(BufferedIO reader, IS2DataHost dataSegment, bool reloadFlag, int fileOffset, int fileSize, ref int err)
        {
            // The buffer has exactly fileSize bytes, the amount the read below must fill for the
            // load to go on.
            MemoryBlockHandle buffer = new MemoryBlockHandle(MemoryBlock.New((uint) fileSize));
            try {
                if (buffer.GetBlock() == null) {
                    err = 8;    // ERROR_NOT_ENOUGH_MEMORY
                    return -1;
                }
                byte* bufferPtr = (byte*) (void*) buffer.op_MemberSelection().GetMemoryPtrDirect();
                // The read is positioned by fileOffset, so the result does not depend on where the
                // reader stood before, and segments can be read in any order.
                int numBytesActuallyRead = reader.Read(bufferPtr, fileSize, fileOffset, ref err);
                if (numBytesActuallyRead < 0) {
                    return -1;
                }
                // A short read is treated as corrupt data (13) rather than a partial load. A
                // negative read keeps the reader's own error.
                if (numBytesActuallyRead != fileSize) {
                    err = 13;   // ERROR_INVALID_DATA
                    return -1;
                }
                // The buffer handle is disposed in the finally after parsing, whatever the segment
                // did with the data.
                int loadSize = dataSegment.LoadFromTopLevelData(buffer, reloadFlag, ref err);
                if (loadSize < 0) {
                    return -1;
                }
                // err is set to 0 on success, whatever value LoadFromTopLevelData left in it.
                err = 0;
                return loadSize;
            }
            finally {
                ((System.IDisposable) buffer).Dispose();
            }
        }
        
        /// <summary>
        /// Picks the segment class from the descriptor's type, the detected camera family and the
        /// byte order, then attaches a new instance to the descriptor. Types listed as invalid give
        /// 13. Out of memory gives 8. A type/family pair with no matching branch creates nothing
        /// and attaches null.
        /// </summary>
        protected static int AllocateSegmentForDescriptor(IS2Loader loader, IS2SegmentDescriptor descriptor, bool littleEndianSerialization)
        {
            // The handle owns the new object until the final release. On any return before that,
            // including the error returns, the finally disposes it.
            DataSegmentHandle segmentObject = new DataSegmentHandle();
            try {
                // It stays false for refused types and for branches whose family tests match
                // nothing, so neither case is reported as out of memory.
                bool memAllocSuccess = false;
                // The family is read once here. Comparisons such as tiDevice < NEMESIS_TI_FAMILY depend on
                // the numeric order of the TI_FAMILY values.
                TI_FAMILY tiDevice = loader.GetDetectedTIDeviceFamily();
                int err = 0;
                // For a loaded file this is the type read from the table entry; for the Create
                // methods it is the st given to IS2SegmentDescriptor.New.
                SegmentType segmentType = descriptor.GetSegmentType();

                switch (segmentType) {
                // These types are never turned into objects here; they give error 13 and no
                // segment object is created.
                case SegmentType.ST_INVALID:
                case SegmentType.ST_ENCRYPTED_DATA:
                case SegmentType.ST_MENTOR2_CAMERA_INFO_PACKET:
                case SegmentType.ST_CAMERA_INFO_PACKET_2:
                case SegmentType.ST_CAMERA_INFO_PACKET_3:
                case SegmentType.ST_CAMERA_INFO_PACKET_4:
                case SegmentType.ST_CAMERA_INFO_PACKET_5:
                case SegmentType.ST_CAMERA_INFO_PACKET_6:
                case SegmentType.ST_CAMERA_INFO_PACKET_7:
                case SegmentType.ST_CONTROL_IMAGE_INDEX_BASED_2:
                case SegmentType.ST_INVALIDATED_SEGMENT:
                    err = 13;  // ERROR_INVALID_DATA
                    break;
                case SegmentType.ST_CAMERA_INFO_PACKET:
                    memAllocSuccess = true;
                    try {
                        // Every constructor receives the loader, and each one is wrapped so that
                        // an OutOfMemoryException becomes a null handle instead of leaving this
                        // method.
                        segmentObject.reset(new CameraInfoDataSegment(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_GLADIATOR_CAMERA_INFO_PACKET:
                    // The same camera-info type maps to a different class for each family.
                    // Families above NEMESIS_TI_FAMILY other than ROMULUS_TI_FAMILY and PRITARA_TI_FAMILY get no object.
                    if (tiDevice < TI_FAMILY.NEMESIS_TI_FAMILY) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new GladiatorCameraInfoDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    } else if (tiDevice == TI_FAMILY.NEMESIS_TI_FAMILY) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new NemesisCameraInfoDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    } else if (tiDevice == TI_FAMILY.ROMULUS_TI_FAMILY) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new RomulusCameraInfoDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    } else if (tiDevice == TI_FAMILY.PRITARA_TI_FAMILY) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new PritaraCameraInfoDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    }
                    break;
                case SegmentType.ST_Y_DATA:
                    // Types handled like this one get the same class in every family and byte
                    // order, so family detection does not affect them.
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new YDataSegment(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_T_DATA:
                    // Only two families get an object for ST_T_DATA. Any other family leaves
                    // memAllocSuccess false and a null object is attached.
                    if (tiDevice == TI_FAMILY.ROMULUS_TI_FAMILY) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new TDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    } else if (tiDevice == TI_FAMILY.PRITARA_TI_FAMILY) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new PritaraTempDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    }
                    break;
                case SegmentType.ST_CONTROL_IMAGE_FLEXCAM:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new ControlImageSegmentFlexCam(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_CONTROL_IMAGE_GLADIATOR:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new ControlImageSegmentGladiator(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_P_DATA:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new PDataSegment(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_VL_DATA:
                    // Little-endian files of family NEMESIS_TI_FAMILY or lower take the first branch, even
                    // when the family is ROMULUS_TI_FAMILY or PRITARA_TI_FAMILY by another test.
                    if (littleEndianSerialization && (tiDevice <= TI_FAMILY.NEMESIS_TI_FAMILY)) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new NemesisVLDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    } else if (tiDevice == TI_FAMILY.ROMULUS_TI_FAMILY) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new RomulusVLDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    } else if (tiDevice == TI_FAMILY.PRITARA_TI_FAMILY) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new PritaraVLDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    }
                    break;
                case SegmentType.ST_PALETTE_INFO:
                    // The same family and byte-order tests as ST_VL_DATA, applied to the palette
                    // classes.
                    if (littleEndianSerialization && (tiDevice <= TI_FAMILY.NEMESIS_TI_FAMILY)) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new NemesisPaletteInfoDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    } else if (tiDevice == TI_FAMILY.ROMULUS_TI_FAMILY) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new RomulusPaletteInfoDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    } else if (tiDevice == TI_FAMILY.PRITARA_TI_FAMILY) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new PritaraPaletteInfoDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    }
                    break;
                case SegmentType.ST_THUMBNAIL_IMAGE_FLEXCAM:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new FlexCamThumbnailSegment(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_THUMBNAIL_IMAGE_INDEX_BASED:
                    // Big-endian files never get an index-based thumbnail object, whatever the
                    // family.
                    if (littleEndianSerialization) {
                        if (tiDevice <= TI_FAMILY.NEMESIS_TI_FAMILY) {
                            memAllocSuccess = true;
                            try {
                                segmentObject.reset(new NemesisThumbnailDataSegment(loader));
                            }
                            catch (OutOfMemoryException) {
                                segmentObject.reset(null);
                            }
                        } else if (tiDevice == TI_FAMILY.ROMULUS_TI_FAMILY) {
                            memAllocSuccess = true;
                            try {
                                segmentObject.reset(new RomulusThumbnailDataSegment(loader));
                            }
                            catch (OutOfMemoryException) {
                                segmentObject.reset(null);
                            }
                        } else if (tiDevice == TI_FAMILY.PRITARA_TI_FAMILY) {
                            memAllocSuccess = true;
                            try {
                                segmentObject.reset(new PritaraThumbnailDataSegment(loader));
                            }
                            catch (OutOfMemoryException) {
                                segmentObject.reset(null);
                            }
                        }
                    }
                    break;
                case SegmentType.ST_TRANSMISSION_DATA:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new TransmissionDataSegment(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_UPGRADED_FEATURES_DATA:
                    memAllocSuccess = true;
                    try {
                        // The constructor takes the loader as DemandLoad_Interface, the interface
                        // IS2Loader implements; ST_IMAGE_COLOR_ALARM below does the same.
                        segmentObject.reset(new FeaturesUpgradesDataSegment((DemandLoad_Interface) loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_VL_DATA_REFERENCE:
                    // Only ROMULUS_TI_FAMILY gets a reference image object; other families attach
                    // null.
                    if (tiDevice == TI_FAMILY.ROMULUS_TI_FAMILY) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new RomulusVLDataReferenceImageSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    }
                    break;
                case SegmentType.ST_T_DATA_2:
                    memAllocSuccess = true;
                    try {
                        // ST_T_DATA_2 uses the TDataSegment class that ST_T_DATA gets only under
                        // ROMULUS_TI_FAMILY, but here for every family and byte order.
                        segmentObject.reset(new TDataSegment(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_T_DATA_ORIG:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new TDataSegment_Original(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                // memAllocSuccess is set before the branch, because both paths always allocate.
                case SegmentType.ST_IR_IMAGE_INFO:
                    memAllocSuccess = true;
                    // Example: a PRITARA_TI_FAMILY file gets PritaraImageInfoDataSegment for both
                    // ST_IR_IMAGE_INFO and ST_IR_SIMPLE_IMAGE_INFO.
                    if (tiDevice == TI_FAMILY.PRITARA_TI_FAMILY) {
                        try {
                            segmentObject.reset(new PritaraImageInfoDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    } else {
                        try {
                            segmentObject.reset(new IRImageInfoDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    }
                    break;
                case SegmentType.ST_IR_IMAGE_COEFFICIENTS_FLEXCAM:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new IRImageCoefficientsFlexCam(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_IR_SIMPLE_IMAGE_INFO:
                    // Big-endian files below NEMESIS_TI_FAMILY get the simple class. Little-endian files up
                    // to NEMESIS_TI_FAMILY get the Nemesis class.
                    if ((tiDevice < TI_FAMILY.NEMESIS_TI_FAMILY) && !littleEndianSerialization) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new IRSimpleImageInfoDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    } else if ((tiDevice <= TI_FAMILY.NEMESIS_TI_FAMILY) && littleEndianSerialization) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new NemesisImageInfoDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    } else if (tiDevice == TI_FAMILY.ROMULUS_TI_FAMILY) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new RomulusImageInfoDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    } else if (tiDevice == TI_FAMILY.PRITARA_TI_FAMILY) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new PritaraImageInfoDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    }
                    break;
                case SegmentType.ST_IR_IMAGE_COEFFICIENTS_GLADIATOR:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new IRImageCoefficientsGladiator(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_IR_FUSION_PARALLAX_PARAMS:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new IRFusionParallaxParams(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_CAMERA_AVAILABLE_P_DATA:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new CameraAvailablePData(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_GLADIATOR_CENTER_BOX:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new GladiatorCenterBoxDataSegment(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_DOCUMENT_ANNOTATION_TEXT:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new TextDataSegment_UserAnnotations(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_TEXT_BLOB:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new TextDataSegment(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_IMAGE_COLOR_ALARM:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new ImageColorAlarm((DemandLoad_Interface) loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_AUDIO_DATA:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new AudioDataSegment(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_CAL_DATA:
                    // Family NEMESIS_TI_FAMILY gets the Nemesis class in either byte order. Families below
                    // it get it only when little-endian.
                    if (((tiDevice < TI_FAMILY.NEMESIS_TI_FAMILY) && littleEndianSerialization) || (tiDevice == TI_FAMILY.NEMESIS_TI_FAMILY)) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new NemesisCalDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    } else if (tiDevice == TI_FAMILY.ROMULUS_TI_FAMILY) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new RomulusCalDataSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    }
                    break;
                case SegmentType.ST_CAL_DATA_EXTENSION:
                    // Only little-endian NEMESIS_TI_FAMILY files get an extension object; every
                    // other combination attaches null.
                    if ((tiDevice == TI_FAMILY.NEMESIS_TI_FAMILY) && littleEndianSerialization) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new NemesisCalDataExtensionSegment(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    }
                    break;
                case SegmentType.ST_MOVIE:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new TDataSegment_Movie(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_VIDEO_INDEXES_V3:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new VideoIRFrameIndexSegment(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_VL_DATA_VIDEO:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new VideoVLDataSegment(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_FWCS:
                    // Other families leave ST_FWCS descriptors without an object, so GetFWCSDataAt
                    // and GetRomulusFWCSAt return null for them.
                    if (tiDevice == TI_FAMILY.ROMULUS_TI_FAMILY) {
                        memAllocSuccess = true;
                        try {
                            segmentObject.reset(new RomulusFWCS(loader));
                        }
                        catch (OutOfMemoryException) {
                            segmentObject.reset(null);
                        }
                    }
                    // The trace runs even when no object was made, and then logs a null segment.
                    object[] tmpArgsList = new object[1] {
                        (object) segmentObject.get()
                    };
                    IS2Globals.TraceWrite("IS2Loader::AllocateSegment...() allocating class for ST_FWCS segment=0x%08x\r\n", tmpArgsList);
                    break;
                case SegmentType.ST_GLADIATOR_IMAGE_PALETTE_SCALE:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new GladiatorImagePaletteScale(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_THUMBNAIL_IMAGE_INDEX_BASED_2:
                    // Big-endian files and families other than the two tested get no object for
                    // this type.
                    if (littleEndianSerialization) {
                        if (tiDevice == TI_FAMILY.ROMULUS_TI_FAMILY) {
                            memAllocSuccess = true;
                            try {
                                segmentObject.reset(new RomulusThumbnailDataSegmentSourceControlImage(loader));
                            }
                            catch (OutOfMemoryException) {
                                segmentObject.reset(null);
                            }
                        } else if (tiDevice == TI_FAMILY.PRITARA_TI_FAMILY) {
                            memAllocSuccess = true;
                            try {
                                segmentObject.reset(new PritaraThumbnailDataSegmentSourceControlImage(loader));
                            }
                            catch (OutOfMemoryException) {
                                segmentObject.reset(null);
                            }
                        }
                    }
                    break;
                case SegmentType.ST_THERMA_DATA_2:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new PritaraCalibratedMeasurementPointDataSegment(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                case SegmentType.ST_ONLINE_IMAGING_CALIBRATED_MEASUREMENT_POINT:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new PritaraCalibratedMeasurementPointBackupDataSegment(loader));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                // Any other type is kept as an unrecognized segment with its raw type code, so it
                // can be written back unchanged.
                default:
                    memAllocSuccess = true;
                    try {
                        segmentObject.reset(new UnrecognizedDataSegment(loader, (uint) descriptor.GetSegmentType()));
                    }
                    catch (OutOfMemoryException) {
                        segmentObject.reset(null);
                    }
                    break;
                }

                // err is set only by the refused types, so a nonzero value here is 13 and no
                // constructor was run.
                if (err != 0) {
                    return err;
                }
                // A null object counts as out of memory only when a constructor was attempted. A
                // branch that matched nothing falls through to AssociateSegmentObject with null.
                if (memAllocSuccess && (segmentObject.get() == null)) {
                    return 8;   // ERROR_NOT_ENOUGH_MEMORY
                }
                // release() moves ownership to the descriptor before the finally disposes the
                // handle.
                return descriptor.AssociateSegmentObject(segmentObject.release());
            }
            finally {
                ((System.IDisposable) segmentObject).Dispose();
            }
        }
        
        /// <summary>
        /// Builds a segment object for every descriptor, then loads each recognized one from its
        /// file position. Stops at the first allocation or load failure. An empty table gives 87.
        /// </summary>
        protected static int LoadSegments(IS2Loader loader, SegmentDescriptorList descriptors, BufferedIO reader)
        {
            int err = 0;

            int sizeOfSegmentsTable = descriptors.GetLength();
            if (sizeOfSegmentsTable <= 0) {
                return 87;    // ERROR_INVALID_PARAMETER
            }

            // The byte order is read once and used for every descriptor, since it steers class
            // choice in AllocateSegmentForDescriptor.
            bool littleEndianSerialization = loader.GetDataSerializer().IsLittleEndianSerializer();
            // Descriptors are handled strictly in table order, and each one gets its object before
            // its bytes are read.
            for (int idxOfDescriptorToLoad = 0; idxOfDescriptorToLoad < sizeOfSegmentsTable; idxOfDescriptorToLoad++) {
                IS2SegmentDescriptor curDescriptor = descriptors.GetAt(idxOfDescriptorToLoad, ref err);
                // The byte order goes in as read above, while the family is read on each call from
                // the header value. SetConfirmedTIDeviceFamily therefore has no effect on the
                // classes chosen.
                err = IS2Loader.AllocateSegmentForDescriptor(loader, curDescriptor, littleEndianSerialization);
                // A type refused here (13) is left without an object, as one with no class for the
                // family is, and copied unread on save; any other allocation error stops the load.
                if (err == 13)
                    err = 0;
                else if (err != 0)
                    break;
                // Unrecognized descriptors are not read here.
                if (!curDescriptor.IsUnrecognized()) {
                    // The object chosen above receives the bytes at the offset and size recorded
                    // in this descriptor.
                    DataSegment tsegmentObject = curDescriptor.GetSegmentObj();
                    // err is overwritten by LoadSegment, so the value returned comes from the last
                    // step run.
                    if (IS2Loader.LoadSegment(reader, tsegmentObject, false, curDescriptor.GetFileOffset(), curDescriptor.GetFileSize(), ref err) < 0) {
                        break;
                    }
                }
            }
            // Example: if the third descriptor's read comes back short, err is 13 and the loop
            // stops. The first two stay loaded, and the fourth and later descriptors get no
            // object.
            return err;
        }
        
        /// <summary>
        /// Writes one segment at dstOffset and returns its byte count, or -1 with err set. The new
        /// position is recorded whenever bytes were written, even if an error followed.
        /// </summary>
        protected static int SaveSegment(BufferedIO dstWriter, int dstOffset, IS2SegmentDescriptor descriptor, ref int err)
        {
            err = 0;
            // SaveSegments has already tested IsInitialized on this same object, so the object
            // exists when this runs from there.
            int numBytes = descriptor.GetSegmentObj().SerializeToFile(dstWriter, dstOffset, ref err);
            // Only a positive byte count records a position. A segment that writes 0 bytes keeps
            // the position it had before.
            if (numBytes > 0)
                descriptor.SetSaveFilePos(dstOffset, numBytes);
            if (err != 0) {
                return -1;
            }
            // A return of 0 still counts as success: SaveSegments gives it a table entry of size 0
            // and does not move the offset.
            return numBytes;
        }
        
        /// <summary>
        /// Rewrites the whole file. A zeroed header and table are built first; each savable segment
        /// is written right after them in list order while its table entry is filled; the header
        /// and table go to offset 0 last. Returns 0 or an error code, and always closes the output
        /// handle.
        /// </summary>
        protected static unsafe int SaveSegments(IS2Descriptor outIS2Descriptor, SegmentDescriptorList descriptors, Guid originalGuid, ushort magicNumber, ushort fileVersion, bool saveDataInLittleEndianFormat, int cameraFamily, MemoryBlock is2FileSignature, MemoryBlock irImageSignature, ref bool lossOfOriginalFile)
        {
            int err = 0;
            int numSegments = 0;
            int largestUnrecognizedSize = 0;
            DataSerializer localm_dataSerializer;
            int cnt = 0;
            // The serializer is chosen from the flag and not taken from a loader, so every header
            // and table field uses this one byte order. ReSave_Internal passes the loaded file's
            // order.
            if (saveDataInLittleEndianFormat)
            {
                localm_dataSerializer = DataSerializer.littleEndianDataSerializer;
            }
            else
            {
                localm_dataSerializer = DataSerializer.bigEndianDataSerializer;
            }
            MemoryBlockHandle segmentTable = new MemoryBlockHandle();
            try {
                MemoryBlockHandle unrecognizedTempBuffer = new MemoryBlockHandle();
                try {
                    // lossOfOriginalFile is cleared at the start, and nothing below sets it again.
                    lossOfOriginalFile = false;
                    int sizeOfSegmentsTable = descriptors.GetLength();
                    // Scan through descriptors for unrecognized data segments and allocate a buffer that can hold the largest of these.
                    for (int idxOfDescriptorToScan = 0; idxOfDescriptorToScan < sizeOfSegmentsTable; ++idxOfDescriptorToScan) {
                        IS2SegmentDescriptor curDescriptor = descriptors.GetAt(idxOfDescriptorToScan, ref err);
                        if (!curDescriptor.InMemoryOnly() && curDescriptor.IsUnrecognized()) {
                            largestUnrecognizedSize = Math.Max(curDescriptor.GetFileSize(), largestUnrecognizedSize);
                        }
                    }
                    segmentTable.reset(IS2Loader.CreateInMemorySegmentTable(descriptors, magicNumber, fileVersion, cameraFamily, localm_dataSerializer, ref numSegments, is2FileSignature, irImageSignature, ref err));
                    // A null block means CreateInMemorySegmentTable failed; its err is returned
                    // and nothing is written.
                    if (segmentTable.GetBlock() != null) {
                        // An empty table has already been refused above. This keeps 5023 for a
                        // zero count.
                        if (numSegments <= 0) {
                            err = 5023; // no image data
                        } else {
                            bool bufferReady = true;
                            // A buffer is allocated only when some unrecognized segment exists.
                            // Allocation failure leaves err at 0 and skips all writing.
                            if (largestUnrecognizedSize > 0) {
                                unrecognizedTempBuffer.reset(MemoryBlock.New((uint) largestUnrecognizedSize));
                                bufferReady = (unrecognizedTempBuffer.GetBlock() != null);
                            }
                            if (bufferReady) {
                                // Segment data starts just past the header and padded table.
                                // Example: version 1 with 20 entries starts at byte 130.
                                int fileOffsetCounterStart = (int) segmentTable.op_MemberSelection().GetNumAllocatedBytes();
                                // All segment and header writes go through the output descriptor's
                                // I/O object, not through the one the segments were loaded from.
                                BufferedIO dstWriter = outIS2Descriptor.GetIO();
                                for (int idxOfDescriptorToLoad = 0; idxOfDescriptorToLoad < sizeOfSegmentsTable; ++idxOfDescriptorToLoad) {
                                    IS2SegmentDescriptor curDescriptor = descriptors.GetAt(idxOfDescriptorToLoad, ref err);
                                    if ((null == curDescriptor) || curDescriptor.InMemoryOnly())
                                        continue;
                                    DataSegment tsegmentObject = curDescriptor.GetSegmentObj();
                                    // An uninitialized segment gets position 0, size 0 and no
                                    // table entry. This matches it not being counted in
                                    // CreateInMemorySegmentTable.
                                    if (!tsegmentObject.IsInitialized()) {
                                        curDescriptor.SetSaveFilePos(0, 0);
                                        continue;
                                    }
                                    // A segment that loads on demand but has no file position has
                                    // nothing to copy, so it is skipped too.
                                    if (tsegmentObject.RequiresOnDemandLoad() && !curDescriptor.HasFileInfo())
                                        continue;
                                    // Each segment is written at the running offset, so the file
                                    // is the header, the table, then the segments back to back in
                                    // list order.
                                    int segmentFileSize = IS2Loader.SaveSegment(dstWriter, fileOffsetCounterStart, curDescriptor, ref err);
                                    if (segmentFileSize < 0)
                                        break;
                                    // The sum is an int; a sum that wraps negative or below the
                                    // start means the file would pass the int range.
                                    if ((fileOffsetCounterStart + segmentFileSize < 0) || (fileOffsetCounterStart + segmentFileSize < fileOffsetCounterStart)) {
                                        err = 13; // ERROR_INVALID_DATA: segment too big
                                        break;
                                    }
                                    // cnt counts only segments that were written, so table entries
                                    // stay dense with no gaps for skipped descriptors.
                                    err = IS2Loader.UpdateSegmentTableEntry(segmentTable.GetBlock(), cnt, curDescriptor.GetSegmentType(), segmentFileSize, fileVersion, localm_dataSerializer);
                                    if (err != 0)
                                        break;
                                    cnt++;
                                    // Example: version 1 with a 130-byte table block and segment
                                    // sizes 400 and 60 puts the segments at 130 and 530, and the
                                    // file ends at 590.
                                    fileOffsetCounterStart += segmentFileSize;
                                }
                                if (err == 0) {
                                    // More entries than the padded table holds fail with
                                    // 5023; a full table is fine.
                                    if (cnt > numSegments) {
                                        err = 5023;
                                    } else {
                                        // A zero-length write with offset -1 is issued before the
                                        // header. If it fails, the header is never written.
                                        err = dstWriter.Write((byte*) null, 0, -1, false);
                                        if (err == 0) {
                                            // The header and table are written last and at offset
                                            // 0, after all segment sizes are known.
                                            err = dstWriter.Write((byte*) (void*) segmentTable.op_MemberSelection().GetMemoryPtrDirect(), (int) segmentTable.op_MemberSelection().GetNumAllocatedBytes(), 0, false); // final step: overwrite header.
                                            if (err == 0)
                                                outIS2Descriptor.CloseFileHandle();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The handle is closed on every path, including after a successful close just
                    // above.
                    if (outIS2Descriptor != null) {
                        outIS2Descriptor.CloseFileHandle();
                    }
                    // err is the first failure met, or 0 once the header write and close
                    // succeeded.
                    return err;
                }
                finally {
                    ((System.IDisposable) unrecognizedTempBuffer).Dispose();
                }
            }
            finally {
                ((System.IDisposable) segmentTable).Dispose();
            }
        }

        /// <summary>
        /// Saves to requestedFileName, or back to the current file when it is null. The current
        /// file is refused on CD-ROM media (19) or with the read-only attribute set (1013). On
        /// success the loader switches to the newly created descriptor.
        /// </summary>
        protected internal int ReSave(string requestedFileName, ref bool readOnlyMedia, ref bool readOnlyFile, ref bool lossOfFile)
        {
            int err = 0;
            IS2DescriptorHolder outIS2Descriptor = new IS2DescriptorHolder();
            try
            {
                // createNewFile becomes false only for the two refusals below, and then no file is
                // created.
                bool createNewFile = true;
                if (requestedFileName == null)
                {
                    if (this.m_is2Descriptor.op_MemberSelection().IsOnCDROM())
                    {
                        readOnlyMedia = true;
                        err = 19;   // ERROR_WRITE_PROTECT
                        createNewFile = false;
                    }
                    else
                    {
                        uint attributes = 0;
                        long cchLastAccess = 0L;
                        long cchCreation = 0L;
                        int attributesErr = 0;
                        // If reading the attributes fails, err keeps that code but the save still
                        // goes ahead, since only bit 0 of attributes is checked.
                        err = this.m_is2Descriptor.op_MemberSelection().ReadFileAttributes(ref attributesErr, ref cchLastAccess, ref cchCreation, ref attributes);
                        if ((attributes & 1) != 0u)
                        {   // attributes & FILE_ATTRIBUTE_READONLY
                            readOnlyFile = true;
                            err = 1013;
                            createNewFile = false;
                        }
                    }
                }

                if (createNewFile)
                {
                    // An in-place save writes to a temporary file first, so the current file is
                    // overwritten only after the whole save has succeeded. A named target is
                    // instead created or overwritten directly and becomes the loader's file.
                    if (requestedFileName == null)
                        outIS2Descriptor.reset(IS2FileDescriptor.CreateTempIS2File(131072, ref err));
                    else
                        outIS2Descriptor.reset(IS2FileDescriptor.CreateOrOverwriteIS2File(requestedFileName, 131072, true, ref err));
                }

                // originalPath is set only for an in-place save into a temp file that was created;
                // it triggers the copy back below.
                string originalPath = null;
                if (null != outIS2Descriptor.get())
                {
                    // The descriptor is replaced only when creation succeeded. Otherwise the save
                    // below targets the existing descriptor.
                    originalPath = requestedFileName == null ? this.m_is2Descriptor.op_MemberSelection().GetFullFilePath() : null;
                    this.m_is2Descriptor.reset(outIS2Descriptor.release());
                }
                int result = this.ReSave_Internal(this.m_is2Descriptor.get(), ref readOnlyMedia, ref readOnlyFile, ref lossOfFile);
                if (0 == result && null != originalPath)
                {
                    // Saving in place: the temporary file's contents go over the current file,
                    // which the loader reads from again.
                    string tempPath = this.m_is2Descriptor.op_MemberSelection().GetFullFilePath();
                    // lossOfFile is passed on to the copy, so that step can set it too.
                    result = this.m_is2Descriptor.op_MemberSelection().WriteContentsToFile(originalPath, ref lossOfFile);
                    if (0 == result)
                    {
                        // The original file, opened again, replaces the temp descriptor; only then
                        // is the temp file deleted through the path read before the copy.
                        this.m_is2Descriptor.reset(IS2FileDescriptor.OpenExistingIS2File(originalPath, 131072, ref result));
                        // File.Delete throws on failures such as denied access instead of
                        // returning a code, so such a failure leaves this method as an exception.
                        System.IO.File.Delete(tempPath);
                    }
                }
                return result;
            }
            finally
            {
                ((System.IDisposable)outIS2Descriptor).Dispose();
            }
        }

        // The read-only flags are always cleared here.
        protected int ReSave_Internal(IS2Descriptor outIS2Descriptor, ref bool readOnlyMedia, ref bool readOnlyFile, ref bool lossOfFile)
        {
            // All three flags are reset even when ReSave set them, so a caller of ReSave sees them
            // cleared after this call.
            lossOfFile = false;
            readOnlyFile = false;
            readOnlyMedia = false;
            int funcResult = 0;
            if (outIS2Descriptor != null) {
                // The header fields are kept exactly as loaded: GUID, magic, version, family, byte
                // order and both signatures.
                funcResult = IS2Loader.SaveSegments(outIS2Descriptor, this.m_segmentsDescriptors.get(), this.m_is2Guid, this.m_magicNumber, this.m_fileVersion, this.m_dataSerializer.IsLittleEndianSerializer(), this.m_cameraFamily, this.is2FileSignature.GetBlock(), this.irImageSignature.GetBlock(), ref lossOfFile);
                if (funcResult == 0) {
                    // Saved positions are committed only after the whole file is written. A failed
                    // save leaves the previous positions in place.
                    funcResult = Module1.RestoreSavedFilePositions(this.m_segmentsDescriptors.get());
                }
            }
            // KeepAlive keeps the loader reachable through the whole save, since only its fields
            // were handed to SaveSegments.
            GC.KeepAlive(this);
            return funcResult;
        }

        /// <summary>
        /// Releases resources, then the signatures, the file descriptor and the descriptor list.
        /// Each step sits in a finally of the one before, so a throw in one step still lets the
        /// rest run.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) {
                return;
            }
            try {
                // ReleaseResources runs first, while the signatures, the file descriptor and the
                // descriptor list are all still alive.
                this.ReleaseResources();
            }
            finally {
                try {
                    ((System.IDisposable) this.irImageSignature).Dispose();
                }
                finally {
                    try {
                        ((System.IDisposable) this.is2FileSignature).Dispose();
                    }
                    finally {
                        // The file descriptor is released before the descriptor list, and both
                        // after the two signatures.
                        try {
                            ((System.IDisposable) this.m_is2Descriptor).Dispose();
                        }
                        finally {
                            ((System.IDisposable) this.m_segmentsDescriptors).Dispose();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Finalization is suppressed because Dispose(false) does nothing.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns the segment at idx as an audio segment. It returns null out of range or when
        /// there is no object. A segment of another type throws InvalidCastException.
        /// </summary>
        public AudioDataSegment GetAudioSegmentAt(int idx)
        {
            int segmentType;
            AudioDataSegment funcResult;
            // The length is read once, so the range test uses the list as it stands at the call.
            // Example: length 3 accepts 0, 1 and 2.
            int segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount)) {
                segmentType = 1;
            } else {
                segmentType = 0;
            }
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else {
                segmentType = 0;
                // Unlike the interface getters, the GetAt error code is not consulted before the
                // descriptor is used.
                IS2SegmentDescriptor iS2SegmentDescriptor = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
                GC.KeepAlive(this);
                DataSegment tsegmentObject = iS2SegmentDescriptor.GetSegmentObj();
                if (tsegmentObject == null)
                    funcResult = null;
                else {
                    // ST_AUDIO_DATA maps to AudioDataSegment in AllocateSegmentForDescriptor, so
                    // that is the type this cast matches.
                    funcResult = (AudioDataSegment) tsegmentObject;
                }
            }
            return funcResult;
        }

        // Creates, initializes and adds a new derived segment type to the file...
        public AudioDataSegment CreateAudioSegment(SegmentType st, ref int err)
        {
            AudioDataSegment funcResult = null;
            // Offset 0 and size 0 mean the segment has no file data until it is saved.
            SegmentDescriptorHandle newSegment = new SegmentDescriptorHandle(IS2SegmentDescriptor.New(st, 0, 0));
            try
            {
                // A null descriptor from New is reported as 8, the same code as a failed segment
                // allocation.
                if (newSegment.GetHandle() == null)
                {
                    err = 8;
                    return funcResult;
                }

                // The class depends on st and the detected family. An st that maps to another
                // class makes the cast below throw.
                int result = IS2Loader.AllocateSegmentForDescriptor(this, newSegment.GetHandle(), this.GetDataSerializer().IsLittleEndianSerializer());
                // err takes the allocation result, so a refused type gives 13 and a failed
                // constructor gives 8; on both paths nothing is added to the list.
                err = result;
                if (result != 0)
                {
                    return funcResult;
                }

                DataSegment segmentObj = newSegment.op_MemberSelection().GetSegmentObj();

                // An allocation that returned 0 without an object still adds the descriptor below,
                // and the caller gets null.
                if (segmentObj == null)
                {
                    funcResult = null;
                }
                else
                {
                    funcResult = (AudioDataSegment)segmentObj;
                }

                // release() hands ownership to the list. If Add fails, the finally disposes the
                // handle, which no longer owns it.
                if (this.m_segmentsDescriptors.op_MemberSelection().Add(newSegment.release(), ref err) < 0)
                {
                    return null;
                }
                // The returned object belongs to the descriptor now in the list; passing it to
                // DeleteSegment removes that descriptor and disposes it.
                return funcResult;
            }
            finally
            {
                ((System.IDisposable)newSegment).Dispose();
            }
        }
        /// <summary>
        /// These As helpers pass null through and otherwise cast, so a segment of the wrong class
        /// throws InvalidCastException.
        /// </summary>
        protected AudioDataSegment AsAudioSegment(DataSegment segment)
        {
            AudioDataSegment funcResult;
            if (segment == null) {
                funcResult = null;
            } else {
                funcResult = (AudioDataSegment) segment;
            }
            return funcResult;
        }
        /// <summary>
        /// Same steps as CreateAudioSegment. ST_THUMBNAIL_IMAGE_FLEXCAM is the type that
        /// AllocateSegmentForDescriptor maps to FlexCamThumbnailSegment, in any family and byte
        /// order.
        /// </summary>
        public FlexCamThumbnailSegment CreateFlexCamThumbnailSegment(SegmentType st, ref int err)
        {
            FlexCamThumbnailSegment funcResult = null;
            SegmentDescriptorHandle newSegment = new SegmentDescriptorHandle(IS2SegmentDescriptor.New(st, 0, 0));
            try
            {
                if (newSegment.GetHandle() == null)
                {
                    err = 8;
                    return funcResult;
                }

                int result = IS2Loader.AllocateSegmentForDescriptor(this, newSegment.GetHandle(), this.GetDataSerializer().IsLittleEndianSerializer());
                err = result;
                if (result != 0)
                {
                    return funcResult;
                }

                DataSegment segmentObj = newSegment.op_MemberSelection().GetSegmentObj();

                if (segmentObj == null)
                {
                    funcResult = null;
                }
                else
                {
                    funcResult = (FlexCamThumbnailSegment)segmentObj;
                }
                if (this.m_segmentsDescriptors.op_MemberSelection().Add(newSegment.release(), ref err) < 0)
                {
                    return null;
                }
                return funcResult;
            }
            finally
            {
                ((System.IDisposable)newSegment).Dispose();
            }
        }
        protected FlexCamThumbnailSegment AsFlexCamThumbnailSegment(DataSegment segment)
        {
            FlexCamThumbnailSegment funcResult;
            if (segment == null) {
                funcResult = null;
            } else {
                funcResult = (FlexCamThumbnailSegment) segment;
            }
            return funcResult;
        }
        /// <summary>
        /// This variant has no cast, so any st is accepted: a refused type returns its error, and a
        /// type or family with no class adds the descriptor and returns null.
        /// </summary>
        public DataSegment CreateDataSegment(SegmentType st, ref int err)
        {
            DataSegment funcResult = null;
            SegmentDescriptorHandle newSegment = new SegmentDescriptorHandle(IS2SegmentDescriptor.New(st, 0, 0));
            try {
                if (newSegment.GetHandle() == null)
                {
                    err = 8;
                    return funcResult;
                }

                int result = IS2Loader.AllocateSegmentForDescriptor(this, newSegment.GetHandle(), this.GetDataSerializer().IsLittleEndianSerializer());
                err = result;
                if (result != 0)
                {
                    return funcResult;
                }

                DataSegment segmentObj = newSegment.op_MemberSelection().GetSegmentObj();

                if (segmentObj == null)
                {
                    funcResult = null;
                }
                else
                {
                    funcResult = segmentObj;
                }
                if (this.m_segmentsDescriptors.op_MemberSelection().Add(newSegment.release(), ref err) < 0)
                {
                    return null;
                }
                return funcResult;
            }
            finally {
                ((System.IDisposable)newSegment).Dispose();
            }
        }
        protected DataSegment AsDataSegment(DataSegment segment)
        {
            DataSegment funcResult;
            if (segment == null) {
                funcResult = null;
                return funcResult;
            }
            funcResult = segment;
            return funcResult;
        }
        /// <summary>
        /// ST_VL_DATA_VIDEO maps to VideoVLDataSegment in every family, so that is the type this
        /// getter's cast matches.
        /// </summary>
        public VideoVLDataSegment GetVideoVLDataSegmentAt(int idx)
        {
            DataSegment segment;
            int segmentType;
            int segmentsCount;
            VideoVLDataSegment funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();

            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else {
                segmentType = 0;
                IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
                GC.KeepAlive(this);
                segment = info.GetSegmentObj();
                if (segment == null)
                    funcResult = null;
                else 
                    funcResult = (VideoVLDataSegment) segment;
            }
            return funcResult;
        }
        /// <summary>
        /// RomulusVLDataSegment is made for ST_VL_DATA only when ROMULUS_TI_FAMILY is detected and
        /// the little-endian Nemesis branch did not match first.
        /// </summary>
        public RomulusVLDataSegment GetRomulusVLDataSegmentAt(int idx)
        {
            DataSegment segment;
            int segmentType;
            int segmentsCount;
            RomulusVLDataSegment funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();

            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else {
                segmentType = 0;
                IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
                GC.KeepAlive(this);
                segment = info.GetSegmentObj();
                if (segment == null)
                    funcResult = null;
                else 
                    funcResult = (RomulusVLDataSegment) segment;
            }
            return funcResult;
        }
        /// <summary>
        /// ST_MOVIE maps to TDataSegment_Movie in every family and byte order.
        /// </summary>
        public TDataSegment_Movie GetTDataSegmentMovieAt(int idx)
        {
            DataSegment segment;
            int segmentType;
            int segmentsCount;
            TDataSegment_Movie funcResult;

            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else {
                segmentType = 0;
                IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
                GC.KeepAlive(this);
                segment = info.GetSegmentObj();
                if (segment == null)
                    funcResult = null;
                else 
                    funcResult = (TDataSegment_Movie) segment;
            }
            return funcResult;
        }
        /// <summary>
        /// TDataSegment is built for ST_T_DATA_2 in every family, and for ST_T_DATA only when
        /// ROMULUS_TI_FAMILY is detected.
        /// </summary>
        public TDataSegment GetTDataSegmentAt(int idx)
        {
            DataSegment segment;
            int segmentType;
            int segmentsCount;
            TDataSegment funcResult;

            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else {
                segmentType = 0;
                IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
                GC.KeepAlive(this);
                segment = info.GetSegmentObj();
                if (segment == null)
                    funcResult = null;
                else 
                    funcResult = (TDataSegment) segment;
            }
            return funcResult;
        }
        /// <summary>
        /// Only ST_FWCS with ROMULUS_TI_FAMILY detected yields this class; for other families the
        /// descriptor has no object and null comes back.
        /// </summary>
        public RomulusFWCS GetRomulusFWCSAt(int idx)
        {
            int segmentType;
            int segmentsCount;
            RomulusFWCS funcResult;
            DataSegment tempSeg;

            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else {
                segmentType = 0;
                IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
                GC.KeepAlive(this);
                tempSeg = info.GetSegmentObj();
                if (tempSeg == null)
                    funcResult = null;
                else 
                    funcResult = (RomulusFWCS) tempSeg;
            }
            return funcResult;
        }   

        /// <summary>
        /// The cast matches when st is ST_VL_DATA and ROMULUS_TI_FAMILY is detected without the
        /// little-endian Nemesis branch matching first. An object of an unrelated class makes the
        /// cast throw.
        /// </summary>
        public RomulusVLDataSegment CreateRomulusVLDataSegment(SegmentType st, ref int err)
        {
            RomulusVLDataSegment funcResult = null;
            SegmentDescriptorHandle newSegment = new SegmentDescriptorHandle(IS2SegmentDescriptor.New(st, 0, 0));
            try
            {
                if (newSegment.GetHandle() == null)
                {
                    err = 8;
                    return funcResult;
                }

                int result = IS2Loader.AllocateSegmentForDescriptor(this, newSegment.GetHandle(), this.GetDataSerializer().IsLittleEndianSerializer());
                err = result;
                if (result != 0)
                {
                    return funcResult;
                }

                DataSegment segmentObj = newSegment.op_MemberSelection().GetSegmentObj();

                if (segmentObj == null)
                {
                    funcResult = null;
                }
                else
                {
                    funcResult = (RomulusVLDataSegment)segmentObj;
                }
                if (this.m_segmentsDescriptors.op_MemberSelection().Add(newSegment.release(), ref err) < 0)
                {
                    return null;
                }
                return funcResult;
            }
            finally
            {
                ((System.IDisposable)newSegment).Dispose();
            }
        }
        /// <summary>
        /// ST_T_DATA_2 gives a TDataSegment in every family, while ST_T_DATA gives one only under
        /// ROMULUS_TI_FAMILY.
        /// </summary>
        public TDataSegment CreateTDataSegment(SegmentType st, ref int err)
        {
            TDataSegment funcResult = null;
            SegmentDescriptorHandle newSegment = new SegmentDescriptorHandle(IS2SegmentDescriptor.New(st, 0, 0));
            try
            {
                if (newSegment.GetHandle() == null)
                {
                    err = 8;
                    return funcResult;
                }

                int result = IS2Loader.AllocateSegmentForDescriptor(this, newSegment.GetHandle(), this.GetDataSerializer().IsLittleEndianSerializer());
                err = result;
                if (result != 0)
                {
                    return funcResult;
                }

                DataSegment segmentObj = newSegment.op_MemberSelection().GetSegmentObj();

                if (segmentObj == null)
                {
                    funcResult = null;
                }
                else
                {
                    funcResult = (TDataSegment)segmentObj;
                }

                if (this.m_segmentsDescriptors.op_MemberSelection().Add(newSegment.release(), ref err) < 0)
                {
                    return null;
                }
                return funcResult;
            }
            finally
            {
                ((System.IDisposable)newSegment).Dispose();
            }
        }   
        protected VideoVLDataSegment AsVideoVLDataSegment(DataSegment segment)
        {
            VideoVLDataSegment funcResult;
            if (segment == null) {
                funcResult = null;
            } else {
                funcResult = (VideoVLDataSegment) segment;
            }
            return funcResult;
        }
        protected RomulusVLDataSegment AsRomulusVLDataSegment(DataSegment segment)
        {
            RomulusVLDataSegment funcResult;
            if (segment == null) {
                funcResult = null;
            } else {
                funcResult = (RomulusVLDataSegment) segment;
            }
            return funcResult;
        }
        protected TDataSegment_Movie AsTDataSegmentMovie(DataSegment segment)
        {
            TDataSegment_Movie funcResult;
            if (segment == null) {
                funcResult = null;
            } else {
                funcResult = (TDataSegment_Movie) segment;
            }
            return funcResult;
        }
        protected TDataSegment AsTDataSegment(DataSegment segment)
        {
            TDataSegment funcResult;
            if (segment == null) {
                funcResult = null;
            } else {
                funcResult = (TDataSegment) segment;
            }
            return funcResult;
        }
        protected RomulusFWCS AsRomulusFWCS(DataSegment segment)
        {
            RomulusFWCS funcResult;
            if (segment == null) {
                funcResult = null;
            } else {
                funcResult = (RomulusFWCS) segment;
            }
            return funcResult;
        }
        /// <summary>
        /// ST_TEXT_BLOB maps to TextDataSegment. ST_DOCUMENT_ANNOTATION_TEXT maps to
        /// TextDataSegment_UserAnnotations, which passes this cast only if it derives from
        /// TextDataSegment.
        /// </summary>
        public TextDataSegment GetTextDataSegmentAt(int idx)
        {
            TextDataSegment funcResult;
            
            int segType;
            int segCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segCount))
                segType = 1;
            else
                segType = 0;
            if (segType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else {
                segType = 0;
                IS2SegmentDescriptor descriptor = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segType);
                GC.KeepAlive(this);
                DataSegment segmentObj = descriptor.GetSegmentObj();
                if (segmentObj == null)
                    funcResult = null;
                else 
                    funcResult = (TextDataSegment) segmentObj;
            }
            return funcResult;
        }
        /// <summary>
        /// ST_TEXT_BLOB gives a plain TextDataSegment, which FindNamedTextSegment can later find by
        /// the name its string property reports.
        /// </summary>
        public TextDataSegment CreateTextDataSegment(SegmentType st, ref int err)
        {
            TextDataSegment funcResult = null;
            SegmentDescriptorHandle newSegment = new SegmentDescriptorHandle(IS2SegmentDescriptor.New(st, 0, 0));
            try
            {
                if (newSegment.GetHandle() == null)
                {
                    err = 8;
                    return funcResult;
                }

                int result = IS2Loader.AllocateSegmentForDescriptor(this, newSegment.GetHandle(), this.GetDataSerializer().IsLittleEndianSerializer());
                err = result;
                if (result != 0)
                {
                    return funcResult;
                }

                DataSegment segmentObj = newSegment.op_MemberSelection().GetSegmentObj();

                if (segmentObj == null)
                {
                    funcResult = null;
                }
                else
                {
                    funcResult = (TextDataSegment)segmentObj;
                }
                if (this.m_segmentsDescriptors.op_MemberSelection().Add(newSegment.release(), ref err) < 0)
                {
                    return null;
                }
                return funcResult;
            }
            finally
            {
                ((System.IDisposable)newSegment).Dispose();
            }
        }
        protected TextDataSegment AsTextDataSegment(DataSegment segment)
        {
            TextDataSegment funcResult;
            if (segment == null) {
                funcResult = null;
            } else {
                funcResult = (TextDataSegment) segment;
            }
            return funcResult;
        }
        /// <summary>
        /// Interface getters like this one return null when the index is out of range, GetAt fails
        /// or there is no segment object. Otherwise they cast GetDataInterface to the requested
        /// interface; the unused parameter only selects the overload.
        /// </summary>
        public IVLData GetVLDataAt(int idx, IVLData unused)
        {
            int segmentType;
            int segmentsCount;
            IVLData funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else {
                DataSegment segment = info.GetSegmentObj();

                if (segment == null) {
                    GC.KeepAlive(this);
                    funcResult = null;
                } else {
                    GC.KeepAlive(this);
                    // The result comes from the segment's GetDataInterface and not from a cast of
                    // the segment itself, so the returned object can differ from the segment
                    // object.
                    funcResult = (IVLData) segment.GetDataInterface();
                }
            }
            return funcResult;       
        }
        /// <summary>
        /// ST_IMAGE_COLOR_ALARM maps to ImageColorAlarm in every family. Unlike the interface
        /// getters, this getter casts the segment object itself.
        /// </summary>
        public ImageColorAlarm GetImageColorAlarmAt(int idx)
        {
            int segmentType;
            int segmentsCount;
            ImageColorAlarm funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                funcResult = null;
                GC.KeepAlive(this);
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            GC.KeepAlive(this);
            DataSegment segment = info.GetSegmentObj();

            if (segment == null)
                funcResult = null;
            else {
                funcResult = (ImageColorAlarm) segment;
            }
            return funcResult;
        }
        /// <summary>
        /// ST_IMAGE_COLOR_ALARM is the type that gives an ImageColorAlarm object here, whatever the
        /// family and byte order.
        /// </summary>
        public ImageColorAlarm CreateImageColorAlarm(SegmentType st, ref int err)
        {
            ImageColorAlarm funcResult = null;
            SegmentDescriptorHandle newSegment = new SegmentDescriptorHandle(IS2SegmentDescriptor.New(st, 0, 0));
            try
            {
                if (newSegment.GetHandle() == null)
                {
                    err = 8;
                    return funcResult;
                }

                int result = IS2Loader.AllocateSegmentForDescriptor(this, newSegment.GetHandle(), this.GetDataSerializer().IsLittleEndianSerializer());
                err = result;
                if (result != 0)
                {
                    return funcResult;
                }

                DataSegment segmentObj = newSegment.op_MemberSelection().GetSegmentObj();

                if (segmentObj == null)
                {
                    funcResult = null;
                }
                else
                {
                    funcResult = (ImageColorAlarm)segmentObj;
                }
                if (this.m_segmentsDescriptors.op_MemberSelection().Add(newSegment.release(), ref err) < 0)
                {
                    return null;
                }
                return funcResult;
            }
            finally
            {
                ((System.IDisposable)newSegment).Dispose();
            }
        }
        protected ImageColorAlarm AsImageColorAlarm(DataSegment segment)
        {
            ImageColorAlarm funcResult;
            if (segment == null) {
                funcResult = null;
            } else {
                funcResult = (ImageColorAlarm) segment;
            }
            return funcResult;
        }
        /// <summary>
        /// ST_CONTROL_IMAGE_FLEXCAM maps to ControlImageSegmentFlexCam in every family and byte
        /// order.
        /// </summary>
        public ControlImageSegmentFlexCam GetControlImageSegmentFlexCamAt(int idx)
        {
            int segmentType;
            int segmentsCount;
            ControlImageSegmentFlexCam funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                funcResult = null;
                GC.KeepAlive(this);
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            GC.KeepAlive(this);
            DataSegment segment = info.GetSegmentObj();

            if (segment == null)
                funcResult = null;
            else {
                funcResult = (ControlImageSegmentFlexCam) segment;
            }
            return funcResult;
        }
        protected ControlImageSegmentFlexCam AsControlImageSegmentFlexCam(DataSegment segment)
        {
            ControlImageSegmentFlexCam funcResult;
            if (segment == null) {
                funcResult = null;
            } else {
                funcResult = (ControlImageSegmentFlexCam) segment;
            }
            return funcResult;
        }
        /// <summary>
        /// For an ST_PALETTE_INFO index an object exists only for the three family branches in
        /// AllocateSegmentForDescriptor; a descriptor that got none gives null here.
        /// </summary>
        public IPaletteDataContainer GetPaletteDataContainerAt(int idx, IPaletteDataContainer unused)
        {
            int segmentType;
            int segmentsCount;
            IPaletteDataContainer funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else { 
                DataSegment segment = info.GetSegmentObj();

                if (segment == null) {
                    GC.KeepAlive(this);
                    funcResult = null;
                    return funcResult;
                }
                GC.KeepAlive(this);
                funcResult = (IPaletteDataContainer) segment.GetDataInterface();
            }
            return funcResult;    
        }
        /// <summary>
        /// ST_CONTROL_IMAGE_GLADIATOR maps to ControlImageSegmentGladiator in every family and byte
        /// order.
        /// </summary>
        public ControlImageSegmentGladiator GetControlImageSegmentGladiatorAt(int idx)
        {
            int segmentType;
            int segmentsCount;
            ControlImageSegmentGladiator funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                funcResult = null;
                GC.KeepAlive(this);
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            GC.KeepAlive(this);
            DataSegment segment = info.GetSegmentObj();

            if (segment == null)
                funcResult = null;
            else {
                funcResult = (ControlImageSegmentGladiator) segment;
            }
            return funcResult;     
        }
        /// <summary>
        /// ST_IR_FUSION_PARALLAX_PARAMS maps to IRFusionParallaxParams in every family and byte
        /// order.
        /// </summary>
        public IRFusionParallaxParams GetIRFusionParallaxParamsAt(int idx)
        {
            int segmentType;
            int segmentsCount;
            IRFusionParallaxParams funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                funcResult = null;
                GC.KeepAlive(this);
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            GC.KeepAlive(this);
            DataSegment segment = info.GetSegmentObj();

            if (segment == null)
                funcResult = null;
            else {
                funcResult = (IRFusionParallaxParams) segment;
            }
            return funcResult;        
        }
        /// <summary>
        /// ST_IR_IMAGE_INFO gives IRImageInfoDataSegment except under PRITARA_TI_FAMILY, where
        /// PritaraImageInfoDataSegment is made and the cast passes only if it derives from
        /// IRImageInfoDataSegment.
        /// </summary>
        public IRImageInfoDataSegment CreateIRImageInfoDataSegment(SegmentType st, ref int err)
        {
            IRImageInfoDataSegment funcResult = null;
            SegmentDescriptorHandle newSegment = new SegmentDescriptorHandle(IS2SegmentDescriptor.New(st, 0, 0));
            try
            {
                if (newSegment.GetHandle() == null)
                {
                    err = 8;
                    return funcResult;
                }

                int result = IS2Loader.AllocateSegmentForDescriptor(this, newSegment.GetHandle(), this.GetDataSerializer().IsLittleEndianSerializer());
                err = result;
                if (result != 0)
                {
                    return funcResult;
                }

                DataSegment segmentObj = newSegment.op_MemberSelection().GetSegmentObj();

                if (segmentObj == null)
                {
                    funcResult = null;
                }
                else
                {
                    funcResult = (IRImageInfoDataSegment)segmentObj;
                }
                if (this.m_segmentsDescriptors.op_MemberSelection().Add(newSegment.release(), ref err) < 0)
                {
                    return null;
                }
                return funcResult;
            }
            finally
            {
                ((System.IDisposable)newSegment).Dispose();
            }
        }
        protected IRImageInfoDataSegment AsIRImageInfoDataSegment(DataSegment segment)
        {
            IRImageInfoDataSegment funcResult;
            if (segment == null) {
                funcResult = null;
            } else {
                funcResult = (IRImageInfoDataSegment) segment;
            }
            return funcResult;
        }
        protected ControlImageSegmentGladiator AsControlImageSegmentGladiator(DataSegment segment)
        {
            ControlImageSegmentGladiator funcResult;
            if (segment == null) {
                funcResult = null;
            } else {
                funcResult = (ControlImageSegmentGladiator) segment;
            }
            return funcResult;
        }
        protected IRFusionParallaxParams AsIRFusionParallaxParams(DataSegment segment)
        {
            IRFusionParallaxParams funcResult;
            if (segment == null) {
                funcResult = null;
            } else {
                funcResult = (IRFusionParallaxParams) segment;
            }
            return funcResult;
        }
        /// <summary>
        /// An out-of-range index, a failed GetAt and a missing object all give the same null, so a
        /// caller cannot tell these cases apart.
        /// </summary>
        public ICalibratedMeasurementPoint GetCalibratedMeasurementPointAt(int idx, ICalibratedMeasurementPoint unused)
        {
            int segmentType;
            int segmentsCount;
            ICalibratedMeasurementPoint funcResult = null;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            DataSegment segment = info.GetSegmentObj();

            if (segment == null) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            GC.KeepAlive(this);
            funcResult = (ICalibratedMeasurementPoint) segment.GetDataInterface();
            return funcResult;    
        }
        public IIRSensorData2 GetIRSensorData2At(int idx, IIRSensorData2 unused)
        {
            int segmentType;
            int segmentsCount;
            IIRSensorData2 funcResult = null;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            DataSegment segment = info.GetSegmentObj();

            if (segment == null) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            GC.KeepAlive(this);
            funcResult = (IIRSensorData2) segment.GetDataInterface();
            return funcResult; 
        }
        public ICalibratedMeasurementPointBackup GetCalibratedMeasurementPointBackupAt(int idx, ICalibratedMeasurementPointBackup unused)
        {
            int segmentType;
            int segmentsCount;
            ICalibratedMeasurementPointBackup funcResult = null;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            DataSegment segment = info.GetSegmentObj();

            if (segment == null) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            GC.KeepAlive(this);
            funcResult = (ICalibratedMeasurementPointBackup) segment.GetDataInterface();
            return funcResult; 
        }
        /// <summary>
        /// NemesisCalDataExtensionSegment is made only on little-endian NEMESIS_TI_FAMILY files, so
        /// on any other file an ST_CAL_DATA_EXTENSION index gives null here.
        /// </summary>
        public INemesisCalDataExtension GetNemesisCalDataExtensionAt(int idx, INemesisCalDataExtension unused)
        {
            int segmentType;
            int segmentsCount;
            INemesisCalDataExtension funcResult = null;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();     
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            DataSegment segment = info.GetSegmentObj();

            if (segment == null) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            GC.KeepAlive(this);
            funcResult = (INemesisCalDataExtension) segment.GetDataInterface();
            return funcResult; 
        }
        public IVideoData GetVideoDataAt(int idx, IVideoData unused)
        {
            int segmentType;
            int segmentsCount;
            IVideoData funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else { 
                DataSegment segment = info.GetSegmentObj();

                if (segment == null) {
                    GC.KeepAlive(this);
                    funcResult = null;
                    return funcResult;
                }
                GC.KeepAlive(this);
                funcResult = (IVideoData) segment.GetDataInterface();
            }
            return funcResult;    
        }
        public IVideoIRFrameData GetVideoIRFrameDataAt(int idx, IVideoIRFrameData unused)
        {
            int segmentType;
            int segmentsCount;
            IVideoIRFrameData funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else { 
                DataSegment segment = info.GetSegmentObj();

                if (segment == null) {
                    GC.KeepAlive(this);
                    funcResult = null;
                    return funcResult;
                }
                GC.KeepAlive(this);
                funcResult = (IVideoIRFrameData) segment.GetDataInterface();
            }
            return funcResult;    
        }
        /// <summary>
        /// FindNamedTextSegment calls this with text blob indexes and reads GetPropertyName from
        /// the result.
        /// </summary>
        public IStringProperty GetStringPropertyAt(int idx, IStringProperty unused)
        {
            int segmentType;
            int segmentsCount;
            IStringProperty funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else { 
                DataSegment segment = info.GetSegmentObj();

                if (segment == null) {
                    GC.KeepAlive(this);
                    funcResult = null;
                    return funcResult;
                }
                GC.KeepAlive(this);
                funcResult = (IStringProperty) segment.GetDataInterface();
            }
            return funcResult;    
        }
        /// <summary>
        /// FindIRSensorData calls this with the index of the first segment of the requested type.
        /// </summary>
        public IIRSensorData GetIRSensorDataAt(int idx, IIRSensorData unused)
        {
            int segmentType;
            int segmentsCount;
            IIRSensorData funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else { 
                DataSegment segment = info.GetSegmentObj();

                if (segment == null) {
                    GC.KeepAlive(this);
                    funcResult = null;
                    return funcResult;
                }
                GC.KeepAlive(this);
                funcResult = (IIRSensorData) segment.GetDataInterface();
            }
            return funcResult; 
        }
        public IIRTemperatureData GetIRTemperatureDataAt(int idx, IIRTemperatureData unused)
        {
            int segmentType;
            int segmentsCount;
            IIRTemperatureData funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else { 
                DataSegment segment = info.GetSegmentObj();

                if (segment == null) {
                    GC.KeepAlive(this);
                    funcResult = null;
                    return funcResult;
                }
                GC.KeepAlive(this);
                funcResult = (IIRTemperatureData) segment.GetDataInterface();
            }
            return funcResult; 
        }
        /// <summary>
        /// For an ST_CAL_DATA index an object exists only under NEMESIS_TI_FAMILY, on little-endian
        /// files below it, or under ROMULUS_TI_FAMILY; other families give null here.
        /// </summary>
        public ICalDataRoot GetCalDataRootAt(int idx, ICalDataRoot unused)
        {
            int segmentType;
            int segmentsCount;
            ICalDataRoot funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else { 
                DataSegment segment = info.GetSegmentObj();

                if (segment == null) {
                    GC.KeepAlive(this);
                    funcResult = null;
                    return funcResult;
                }
                GC.KeepAlive(this);
                funcResult = (ICalDataRoot) segment.GetDataInterface();
            }
            return funcResult; 
        }
        public IIRCameraInfo2 GetIRCameraInfo2At(int idx, IIRCameraInfo2 unused)
        {
            int segmentType;
            int segmentsCount;
            IIRCameraInfo2 funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else { 
                DataSegment segment = info.GetSegmentObj();

                if (segment == null) {
                    GC.KeepAlive(this);
                    funcResult = null;
                    return funcResult;
                }
                GC.KeepAlive(this);
                funcResult = (IIRCameraInfo2) segment.GetDataInterface();
            }
            return funcResult; 
        }
        public IIRCameraInfo3 GetIRCameraInfo3At(int idx, IIRCameraInfo3 unused)
        {
            int segmentType;
            int segmentsCount;
            IIRCameraInfo3 funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else { 
                DataSegment segment = info.GetSegmentObj();

                if (segment == null) {
                    GC.KeepAlive(this);
                    funcResult = null;
                    return funcResult;
                }
                GC.KeepAlive(this);
                funcResult = (IIRCameraInfo3) segment.GetDataInterface();
            }
            return funcResult; 
        }
        public IIRImageInfoBase GetIRImageInfoBaseAt(int idx, IIRImageInfoBase unused)
        {
            int segmentType;
            int segmentsCount;
            IIRImageInfoBase funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else { 
                DataSegment segment = info.GetSegmentObj();

                if (segment == null) {
                    GC.KeepAlive(this);
                    funcResult = null;
                    return funcResult;
                }
                GC.KeepAlive(this);
                funcResult = (IIRImageInfoBase) segment.GetDataInterface();
            }
            return funcResult; 
        }
        /// <summary>
        /// For an ST_THUMBNAIL_IMAGE_INDEX_BASED index on a big-endian file there is never an
        /// object, so this returns null.
        /// </summary>
        public IThumbnailImageData GetThumbnailImageDataAt(int idx, IThumbnailImageData unused)
        {
            int segmentType;
            int segmentsCount;
            IThumbnailImageData funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else { 
                DataSegment segment = info.GetSegmentObj();

                if (segment == null) {
                    GC.KeepAlive(this);
                    funcResult = null;
                    return funcResult;
                }
                GC.KeepAlive(this);
                funcResult = (IThumbnailImageData) segment.GetDataInterface();
            }
            return funcResult; 
        }
        public IUpgradedFeaturesData GetUpgradedFeaturesDataAt(int idx, IUpgradedFeaturesData unused)
        {
            int segmentType;
            int segmentsCount;
            IUpgradedFeaturesData funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else { 
                DataSegment segment = info.GetSegmentObj();

                if (segment == null) {
                    GC.KeepAlive(this);
                    funcResult = null;
                    return funcResult;
                }
                GC.KeepAlive(this);
                funcResult = (IUpgradedFeaturesData) segment.GetDataInterface();
            }
            return funcResult; 
         }
        public IIRMarkerSetup GetIRMarkerSetupAt(int idx, IIRMarkerSetup unused)
        {
            int segmentType;
            int segmentsCount;
            IIRMarkerSetup funcResult;
            segmentsCount = this.m_segmentsDescriptors.op_MemberSelection().GetLength();
            if ((idx >= 0) && (idx < segmentsCount))
                segmentType = 1;
            else
                segmentType = 0;
            if (segmentType == 0) {
                GC.KeepAlive(this);
                funcResult = null;
                return funcResult;
            }
            segmentType = 0;
            IS2SegmentDescriptor info = this.m_segmentsDescriptors.op_MemberSelection().GetAt(idx, ref segmentType);
            if (segmentType != 0) {
                GC.KeepAlive(this);
                funcResult = null;
            } else { 
                DataSegment segment = info.GetSegmentObj();

                if (segment == null) {
                    GC.KeepAlive(this);
                    funcResult = null;
                    return funcResult;
                }
                GC.KeepAlive(this);
                funcResult = (IIRMarkerSetup) segment.GetDataInterface();
            }
            return funcResult;  
         }
        /// <summary>
        /// Each Find method locates the first segment of type st and hands its index to the
        /// matching getter. It returns null when there is none.
        /// </summary>
        public IIRSensorData FindIRSensorData(SegmentType st, IIRSensorData unused)
        {
            int startIdx = 0;

            IIRSensorData funcResult;
            // Example: with types [A, B, B] and st = B, index 1 goes to GetIRSensorDataAt, and the
            // later B segment is never reached.
            if ((this.LookupDataSegmentByType(st, ref startIdx) == null) || (startIdx < 0)) {
                funcResult = null;
            } else {
                funcResult = this.GetIRSensorDataAt(startIdx, null);
            }
            return funcResult;
        }
        public IIRTemperatureData FindIRTemperatureData(SegmentType st, IIRTemperatureData unused)
        {
            int startIdx = 0;

            IIRTemperatureData funcResult;
            // A first match with no segment object gives null here even when a later segment of
            // the same type has one, because the lookup already returned null.
            if ((this.LookupDataSegmentByType(st, ref startIdx) == null) || (startIdx < 0)) {
                funcResult = null;
            } else {
                funcResult = this.GetIRTemperatureDataAt(startIdx, null);
            }
            return funcResult;
        }
        public ICalDataRoot FindCalDataRoot(SegmentType st, ICalDataRoot unused)
        {
            int startIdx = 0;

            ICalDataRoot funcResult;
            // The getter checks the range again, although the lookup has already found this index
            // inside the list.
            if ((this.LookupDataSegmentByType(st, ref startIdx) == null) || (startIdx < 0)) {
                funcResult = null;
            } else {
                funcResult = this.GetCalDataRootAt(startIdx, null);
            }
            return funcResult;
        }
        public IIRCameraInfo2 FindIRCameraInfo2(SegmentType st, IIRCameraInfo2 unused)
        {
            int startIdx = 0;

            IIRCameraInfo2 funcResult;
            if ((this.LookupDataSegmentByType(st, ref startIdx) == null) || (startIdx < 0)) {
                funcResult = null;
            } else {
                funcResult = this.GetIRCameraInfo2At(startIdx, null);
            }
            return funcResult;
        }
        public IIRCameraInfo3 FindIRCameraInfo3(SegmentType st, IIRCameraInfo3 unused)
        {
            int startIdx = 0;

            IIRCameraInfo3 funcResult;
            if ((this.LookupDataSegmentByType(st, ref startIdx) == null) || (startIdx < 0)) {
                funcResult = null;
            } else {
                funcResult = this.GetIRCameraInfo3At(startIdx, null);
            }
            return funcResult;
        }
        public IIRImageInfoBase FindIRImageInfoBase(SegmentType st, IIRImageInfoBase unused)
        {
            int startIdx = 0;

            IIRImageInfoBase funcResult;
            if ((this.LookupDataSegmentByType(st, ref startIdx) == null) || (startIdx < 0)) {
                funcResult = null;
            } else {
                funcResult = this.GetIRImageInfoBaseAt(startIdx, null);
            }
            return funcResult;
        }
        public IPaletteDataContainer FindPaletteDataContainer(SegmentType st, IPaletteDataContainer unused)
        {
            int startIdx = 0;

            IPaletteDataContainer funcResult;
            // Only the first segment of st is reached. Later ones need LookupDataSegmentByType
            // with a start one past the previous match.
            if ((this.LookupDataSegmentByType(st, ref startIdx) == null) || (startIdx < 0)) {
                funcResult = null;
            } else {
                funcResult = this.GetPaletteDataContainerAt(startIdx, null);
            }
            return funcResult;
        }
        public IThumbnailImageData FindThumbnailImageData(SegmentType st, IThumbnailImageData unused)
        {
            int startIdx = 0;
            IThumbnailImageData funcResult;
            if ((this.LookupDataSegmentByType(st, ref startIdx) == null) || (startIdx < 0)) {
                funcResult = null;
            } else {
                funcResult = this.GetThumbnailImageDataAt(startIdx, null);
            }
            return funcResult;
        }
        public IUpgradedFeaturesData FindUpgradedFeaturesData(SegmentType st, IUpgradedFeaturesData unused)
        {
            int startIdx = 0;

            IUpgradedFeaturesData funcResult;
            if ((this.LookupDataSegmentByType(st, ref startIdx) == null) || (startIdx < 0)) {
                funcResult = null;
            } else {
                funcResult = this.GetUpgradedFeaturesDataAt(startIdx, null);
            }
            return funcResult;
        }
        public IIRMarkerSetup FindIRMarkerSetup(SegmentType st, IIRMarkerSetup unused)
        {
            int startIdx = 0;

            IIRMarkerSetup funcResult;
            if ((this.LookupDataSegmentByType(st, ref startIdx) == null) || (startIdx < 0)) {
                funcResult = null;
            } else {
                funcResult = this.GetIRMarkerSetupAt(startIdx, null);
            }
            return funcResult;
        }
        /// <summary>
        /// ST_UPGRADED_FEATURES_DATA maps to FeaturesUpgradesDataSegment in every family and byte
        /// order.
        /// </summary>
        public FeaturesUpgradesDataSegment CreateFeaturesUpgradesDataSegment(SegmentType st, ref int err)
        {
            FeaturesUpgradesDataSegment funcResult = null;
            SegmentDescriptorHandle newSegment = new SegmentDescriptorHandle(IS2SegmentDescriptor.New(st, 0, 0));
            try
            {
                if (newSegment.GetHandle() == null)
                {
                    err = 8;
                    return funcResult;
                }

                int result = IS2Loader.AllocateSegmentForDescriptor(this, newSegment.GetHandle(), this.GetDataSerializer().IsLittleEndianSerializer());
                err = result;
                if (result != 0)
                {
                    return funcResult;
                }

                DataSegment segmentObj = newSegment.op_MemberSelection().GetSegmentObj();

                if (segmentObj == null)
                {
                    funcResult = null;
                }
                else
                {
                    funcResult = (FeaturesUpgradesDataSegment)segmentObj;
                }

                if (this.m_segmentsDescriptors.op_MemberSelection().Add(newSegment.release(), ref err) < 0)
                {
                    return null;
                }
                return funcResult;
            }
            finally
            {
                ((System.IDisposable)newSegment).Dispose();
            }
        }
        protected FeaturesUpgradesDataSegment AsFeaturesUpgradesDataSegment(DataSegment segment)
        {
            FeaturesUpgradesDataSegment funcResult;
            if (segment == null) {
                funcResult = null;
            } else {
                funcResult = (FeaturesUpgradesDataSegment) segment;
            }
            return funcResult;
        }

        /// <summary>
        /// Only ST_FWCS with ROMULUS_TI_FAMILY detected produces an object. For other families, if
        /// the allocation result is 0, the descriptor is still added and null is returned.
        /// </summary>
        public RomulusFWCS CreateRomulusFWCS(SegmentType st, ref int err)
        {
            RomulusFWCS funcResult = null;
            SegmentDescriptorHandle newSegment = new SegmentDescriptorHandle(IS2SegmentDescriptor.New(st, 0, 0));
            try
            {
                if (newSegment.GetHandle() == null)
                {
                    err = 8;
                    return funcResult;
                }

                int result = IS2Loader.AllocateSegmentForDescriptor(this, newSegment.GetHandle(), this.GetDataSerializer().IsLittleEndianSerializer());
                err = result;
                if (result != 0)
                {
                    return funcResult;
                }

                DataSegment segmentObj = newSegment.op_MemberSelection().GetSegmentObj();

                if (segmentObj == null)
                {
                    funcResult = null;
                }
                else
                {
                    funcResult = (RomulusFWCS)segmentObj;
                }
                if (this.m_segmentsDescriptors.op_MemberSelection().Add(newSegment.release(), ref err) < 0)
                {
                    return null;
                }
                return funcResult;
            }
            finally
            {
                ((System.IDisposable)newSegment).Dispose();
            }
        }

    }
}
