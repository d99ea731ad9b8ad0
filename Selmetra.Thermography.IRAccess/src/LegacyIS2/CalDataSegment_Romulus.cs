using System;
using System.IO;

using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
	/// <summary>
	/// Calibration Data Segment implementation
	/// </summary>
	public class CalDataSegment_Romulus : DataSegment
    {
        Object _record;

        /// <summary>
        /// Constructor
        /// </summary>
        public CalDataSegment_Romulus()
            : base(SegmentTypes.ST_CALIBRATION_DATA)
		{
		}

        /// <summary>
        /// Destructor
        /// </summary>
        ~CalDataSegment_Romulus()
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
                // The V3 layout is tried first; V2 is the fallback.
                record = RawDeserialize(segmentData, 0, typeof(ROMULUS_CALIBRATION_DATA_V3));
            }
            catch (Exception)
			{
			}

            // The existing mainline image can be a Romulus V2 or V3, check for that next
            if (record == null)
            {
                try
                {
                    record = RawDeserialize(segmentData, 0, typeof(ROMULUS_CALIBRATION_DATA_V2));
                }
                catch
                {
                }
                // Failing both layouts rejects the segment before anything is cached, so
                // Initialized stays false.
                if (record == null)
                {
                    return -1;
                }
            }

	        _record = record;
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

            // Writes the loaded bytes back; changes made through NextGenRepresentation's setter
            // are not serialized.
            writer.Write(_cachedData);

            return (int)(writer.BaseStream.Position - start);
        }

        /// <summary>
        ///  On subscription,  get the equivalent nextgen representation of this data segment, based on legacy format.
        /// </summary>
        public virtual ROMULUS_CALIBRATION_DATA_V3 NextGenRepresentation
        {
            get
            {
                ROMULUS_CALIBRATION_DATA_V3 _calibration;
                // Throws when neither Load nor the setter has set a record.
                if (_record.GetType() == typeof(ROMULUS_CALIBRATION_DATA_V3))
                {
                    _calibration = (ROMULUS_CALIBRATION_DATA_V3)_record;
                }
                else
                {
                    ROMULUS_CALIBRATION_DATA_V2 _calibration_V2 = (ROMULUS_CALIBRATION_DATA_V2)_record;
                    _calibration = new ROMULUS_CALIBRATION_DATA_V3();
                    // V2 data is widened to V3 with range 0 active.
                    _calibration.activeRange = 0;
                    _calibration.FilterTab = _calibration_V2.FilterTab;
                    _calibration.overallCalData = _calibration_V2.OverallCalData_V3;
                    _calibration.range = _calibration_V2.Range_V3;
                    // Holds the size of the V2 struct, not of V3.
                    _calibration.structSize = (uint)Marshal.SizeOf(_calibration_V2);
                    _calibration.version = 3;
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
