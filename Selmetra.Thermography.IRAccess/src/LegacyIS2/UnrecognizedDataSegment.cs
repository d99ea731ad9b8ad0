using System.IO;
using Selmetra.Thermography.IRAccess.LegacyIS2;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary>
    /// MODEL = NONE
    /// DESCRIPTION:
    /// The purpose of this C# class is to own the contents of data segments in Infrared Systems iS1 files
    /// which can not be parsed into something more useful.  Instead of rejecting the iS1 (and therefore 
    /// refusing to open the entire file) taking the approach to encapuslate unrecognized data 
    /// segments using the UnrecognizedDataSegment class is intended to leave our hands untied 
    /// for the moment.
    /// is2segment
    /// </summary>
    public class UnrecognizedDataSegment : DataSegment
    {
        /// <summary>
        /// uint.MaxValue stays as the marker until the constructor stores the type it was given.
        /// </summary>
        protected uint _asDeliveredSegmentType = uint.MaxValue;

        #region Constructors
        /// <summary>
        /// needs a parameter that defines the class        
        /// </summary>
        public UnrecognizedDataSegment(uint designatedSegmentType)
            : base(SegmentTypes.ST_NONE)
        {
            // Every unrecognised segment reports version 1, whatever version was stored in the
            // file.
            _segmentVersion32 = (uint)1;
            _asDeliveredSegmentType = designatedSegmentType;
            _cachedData = null;
        }

        /// <summary>
        /// really only needs to destroy any dynamically instantiated instance of IRFCLASS
        /// but keep it in for now
        /// </summary>
        ~UnrecognizedDataSegment()
        {
        }
        #endregion

        public override SegmentTypes SegmentType
        {
            get
            {
                // Reports the type code the segment was read with, not ST_NONE, so that Save can
                // write the same type back.
                return (SegmentTypes)_asDeliveredSegmentType;
            }
        }

        /// <summary>
        /// Use the cached data approach to incorporate a raw buffer.....
        /// </summary>
        public byte[] RawDataBuffer
        {
            get { return _cachedData; }
            set { _cachedData = value; }
        }

        /// <summary>
        /// This helper routine takes an array of bytes and keeps a copy of them as the raw
        /// contents of an unrecognized data segment which is stored in the is2 file
        /// </summary>
        /// <param name="segmentData"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override int Load(byte[] segmentData, ref ErrorCodes err)
        {
            // The bytes are copied, so later changes to the caller's buffer do not affect this
            // segment.
            _cachedData = (byte[])segmentData.Clone();
            err = ErrorCodes.LIB_NO_ERR;
            return _cachedData.Length;
        }

        /// <summary>
        /// Writes the cached raw bytes of the segment to the disk through the caller provided writer
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public override int Save(BinaryWriter reader, ref ErrorCodes err)
        {
            // The data is written with no header. A segment that was never loaded or given a
            // RawDataBuffer fails here because _cachedData is null.
            reader.Write(_cachedData);
            err = ErrorCodes.LIB_NO_ERR;
            return _cachedData.Length;
        }
    }
}
