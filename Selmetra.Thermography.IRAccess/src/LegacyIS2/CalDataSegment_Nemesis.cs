using System;
using System.IO;

using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
	/// <summary>
	/// Calibration Data Segment implementation
	/// </summary>
	public class CalDataSegment_Nemesis : DataSegment
    {
        Object _record;

        /// <summary>
        /// Constructor
        /// </summary>
        public CalDataSegment_Nemesis()
            : base(SegmentTypes.ST_CALIBRATION_DATA)
		{
		}

        /// <summary>
        /// Destructor
        /// </summary>
        ~CalDataSegment_Nemesis()
		{
		}

        /// <summary>
        /// True if the data segment has been initialized; otherwise, false.
        /// </summary>
        public override bool Initialized
        {
            get { return (_cachedData != null); }
        }

        /// <summary>
        /// Deserializes raw data into a calibration stage data segment object
        /// </summary>
        /// <param name="segmentData"></param>
        /// <returns></returns>
        protected override int Load(byte[] segmentData, ref ErrorCodes err)
		{
			Object record = null;

            try
            {
                // A failed parse only leaves the record null; Load still succeeds and the segment
                // counts as initialized.
                record = RawDeserialize(segmentData, 0, typeof(NEMESIS_CALIBRATION_DATA_V1));
            }
            catch (Exception)
			{
			}

	        _record = record;
            // The raw bytes are kept for Save, which writes them back unchanged.
            _cachedData = segmentData;

			return segmentData.Length;
		}

        /// <summary>
        /// Serializes a calibration  data segment object to a byte array.
        /// </summary>
        /// <param name="writerParam"></param>
        /// <returns></returns>
        public override int Save(BinaryWriter writerParam, ref ErrorCodes err)
        {
            (writerParam as EndianBinaryWriter).BigEndian = true;
            BinaryWriter writer = (BinaryWriter)writerParam;
            long start = writer.BaseStream.Position;

            // A record assigned through NextGenRepresentation is not written; only the bytes from
            // Load are. Throws if Load was never called.
            writer.Write(_cachedData);

            return (int)(writer.BaseStream.Position - start);
        }

        /// <summary>
        ///  On subscription,  get the equivalent nextgen representation of this data segment, based on legacy format.
        /// </summary>
        public virtual NEMESIS_CALIBRATION_DATA_V1 NextGenRepresentation
        {
            get
            {
                NEMESIS_CALIBRATION_DATA_V1 _calibration;
                // A missing or unparsed record gives an empty default struct instead of null.
                if (_record != null && _record.GetType() == typeof(NEMESIS_CALIBRATION_DATA_V1))
                {
                    _calibration = (NEMESIS_CALIBRATION_DATA_V1)_record;
                }
                else
                {
                    _calibration = new NEMESIS_CALIBRATION_DATA_V1();
                }

                return _calibration;
            }
            set
            {
                _record = value;
            }
        }
    }

}
