/*
 * Base class for segment types: it holds the segment type, the cached raw bytes, the version word,
 * the camera family and the endian flag. Its default Load and Save return -1 with
 * ERROR_NOT_IMPLEMENTED. The public Load records the family and endian flag and then calls the
 * protected Load, so a subclass can override either entry point; an override of the public Load
 * that does not call the base skips that bookkeeping. DeepClone round-trips a segment through Save
 * and Load, and the static helpers marshal fixed-layout records to and from byte arrays.
 */
using Selmetra.Thermography.IRAccess.Utilities;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary>
    /// This is the base class of all data segment types
    /// </summary>
    public class DataSegment : IDataSegment
    {
        #region members
        private SegmentTypes _segmentType;
        protected byte[] _cachedData;
        private bool _littleEndianOverride;
        /// <summary>
        /// UInt32.MaxValue until a subclass sets it; its low 16 bits make 65535 the major version
        /// reported in that case.
        /// </summary>
        protected UInt32 _segmentVersion32 = UInt32.MaxValue;
        /// <summary>
        /// -1 until Load or the setter supplies a family.
        /// </summary>
        private TI_FAMILY _cameraFamily = (TI_FAMILY)(-1);
        #endregion

        #region constructors/destructor
        /// <param name="st"></param>
        protected DataSegment(SegmentTypes st)
        {
            _segmentType = st;
        }
        #endregion

        #region IDataSegment Implementations
        /// <summary>
        /// Returns the size of the actual stored segment.
        /// </summary>
        /// <returns></returns>
        public virtual UInt32 SegmentSize
        {
            get
            {
                if (null !=_cachedData)
                {
                    return (UInt32)_cachedData.Length;
                }
                return (UInt32)0;
            }
        }

        public virtual SegmentTypes SegmentType
        {
            get { return _segmentType; }
        }

        public UInt32 SegmentVersion

        {
            get { return ExtractMajorSegmentVersion(_segmentVersion32); }
        }

        public UInt32 SegmentVersion32

        {
            get { return _segmentVersion32; }
        }

        public virtual object NextGenRepresentation
        {
            get
            {
                return null;
            }
            set { }
        }


        public TI_FAMILY CameraFamily
        {
            get { return _cameraFamily; }
            set { _cameraFamily = value; }
        }

        public bool LittleEndianOverride
        {
            get { return _littleEndianOverride; }
        }

        /// <summary>
        /// Stores the camera family and endian override, then calls the protected load.
        /// </summary>
        /// <param name="segmentData"></param>
        /// <param name="cameraFamily"></param>
        /// <param name="littleEndianOverride"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public virtual int Load(byte[] segmentData, TI_FAMILY cameraFamily, bool littleEndianOverride, ref ErrorCodes err)
        {
            // Stored before dispatch so that the protected Load in a subclass can read
            // CameraFamily and LittleEndianOverride.
            _cameraFamily = cameraFamily;
            _littleEndianOverride = littleEndianOverride;
            return Load(segmentData, ref err);
        }

        protected virtual int Load(byte[] segmentData, ref ErrorCodes err)
        {
            err = ErrorCodes.ERROR_NOT_IMPLEMENTED;
            return -1;
        }
        /// <summary>
        /// The default implementation.  This may be overridden if
        /// the subclass can provide a more useful implementation.
        /// </summary>
        /// <returns></returns>
        public virtual object DeepClone()
        {
            ErrorCodes err = ErrorCodes.ERROR_NOT_IMPLEMENTED;
            DataSegment result = null;
            System.IO.MemoryStream ms = new System.IO.MemoryStream();

            EndianBinaryWriter br = new EndianBinaryWriter(ms);

            // Save must write into this MemoryStream; a count of zero or less, such as the -1 from
            // the default Save, ends the clone with null.
            int bytesWritten = Save(br, ref err);

            if (bytesWritten <= 0)
            {
                return null;
            }

            // A type without a public parameterless constructor is cloned as an
            // UnrecognizedDataSegment carrying the same segment type number.
            var ctor = this.GetType().GetConstructor(Type.EmptyTypes);

            if (null == ctor)
            {
                result = new UnrecognizedDataSegment((uint)this.SegmentType);
            }
            else
            {
                result = (DataSegment)ctor.Invoke(null);
            }

            // ToArray takes the whole buffer regardless of stream position, so the new segment
            // loads exactly the bytes Save wrote.
            int bytesRead = result.Load(ms.ToArray(), _cameraFamily, _littleEndianOverride, ref err);

            if (bytesWritten != bytesRead)
            {
                // A byte-count mismatch returns the boxed int -1 instead of a segment, so callers
                // must check the result's type, not just compare it with null.
                return (int)-1;
            }

            return result;
        }

        /// <summary>
        /// The default implementation.
        /// This is expected to be overridden by each subclass.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public virtual int Save(System.IO.BinaryWriter writer, ref ErrorCodes err)
        {

            err = ErrorCodes.ERROR_NOT_IMPLEMENTED;
            return -1;
        }


        public virtual bool Initialized
        {
            get { return false; }
        }

        #endregion

        #region static methods
        public static bool IsLoadableSegmentSize(int segmentSize)
        {
            // Only strictly positive sizes are loadable; zero and negative sizes are rejected.
            if (segmentSize > 0)
            {
                return true;
            }

            return false;
        }

        /// <param name="segmentVersion32"></param>
        /// <returns></returns>
        private static UInt16 ExtractMajorSegmentVersion(UInt32 segmentVersion32)
        {
            // The low 16 bits form the major version, so 0x00020001 gives 1, and the minor
            // extractor below gives 2 from the high half.
            return (UInt16)(segmentVersion32 & 0x0000FFFF);
        }
        /// <param name="segmentVersion32"></param>
        /// <returns></returns>
        private static UInt16 ExtractMinorSegmentVersion(UInt32 segmentVersion32)
        {
            return (UInt16)((segmentVersion32 & 0xFFFF0000) >> 16);
        }
        /// <param name="rawData"></param>
        /// <param name="position"></param>
        /// <param name="anyType"></param>
        /// <returns></returns>
        public static object RawDeserialize(byte[] rawData, int position, Type anyType)
        {
            int rawsize = Marshal.SizeOf(anyType);
            // Rejects a negative offset or a record that would run past the array: a 64-byte
            // record at position 40 of a 100-byte array fails, since only 60 bytes remain.
            if (position < 0 || rawsize > rawData.Length - position)
            {
                return null;
            }
            // The bytes go through an unmanaged buffer because Marshal.PtrToStructure reads from a
            // pointer, applying the type's marshalling layout.
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.Copy(rawData, position, buffer, rawsize);
            object retobj = Marshal.PtrToStructure(buffer, anyType);
            Marshal.FreeHGlobal(buffer);
            return retobj;
        }

        /// <param name="anything"></param>
        /// <returns></returns>
        public static byte[] RawSerialize(object anything)
        {
            try
            {
                int rawSize = Marshal.SizeOf(anything);
                IntPtr buffer = Marshal.AllocHGlobal(rawSize);
                Marshal.StructureToPtr(anything, buffer, false);
                byte[] rawDatas = new byte[rawSize];
                Marshal.Copy(buffer, rawDatas, 0, rawSize);
                Marshal.FreeHGlobal(buffer);
                return rawDatas;
            }
            catch
            {
                // Any exception, such as one from a type Marshal cannot size, yields null instead
                // of propagating.
                return null;
            }
        }

        #endregion
    }
}
