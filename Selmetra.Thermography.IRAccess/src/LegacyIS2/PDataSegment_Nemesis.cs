/*
 * Holds one P_DATA_V2 record decoded from a segment's raw bytes and writes it back out. Load
 * decodes the bytes at offset 0 into _record and keeps the array as _cachedData. Save serializes
 * the current _record rather than the cached array, so a value assigned through
 * NextGenRepresentation is what gets written.
 */
namespace Selmetra.Thermography.IRAccess.LegacyIS2 {
    using System;


    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRAccess.Utilities;
    using System.IO;

    public class PDataSegment_Nemesis : DataSegment {
        private P_DATA_V2 _record;

        public PDataSegment_Nemesis()
            : base(SegmentTypes.ST_PDATA) {
        }
        public PDataSegment_Nemesis(SegmentTypes st)
            : base(st) {
        }
        ~PDataSegment_Nemesis() {
        }

        public override bool Initialized {
            get { return (null != _cachedData); }
        }



        protected override int Load(byte[] segmentData, ref ErrorCodes err) {  // if there was an error -1 is returned
            Object record = null;
            record = RawDeserialize(segmentData, 0, typeof(P_DATA_V2));
            if (record != null) {
                _record = (P_DATA_V2)record;
            } else {
                // _record and _cachedData keep their previous values, so Initialized does not
                // change.
                return -1;
            }

            _cachedData = segmentData;
            return segmentData.Length;
        }

        /// <summary>
        /// Requires an EndianBinaryWriter, which is switched to big-endian and left that way.
        /// </summary>
        public override int Save(BinaryWriter writerParam, ref ErrorCodes err) {
            (writerParam as EndianBinaryWriter).BigEndian = true;
            BinaryWriter _writer = (BinaryWriter)(writerParam as EndianBinaryWriter);
            long initialPos = _writer.BaseStream.Position;

            byte[] h = RawSerialize(_record);
            _writer.Write(h);

            // Bytes written, taken from the position change: moving from 100 to 160 returns 60.
            return (int)(_writer.BaseStream.Position - initialPos);
        }

        public P_DATA_V2 NextGenRepresentation {
            get {
                return _record;
            }
            set {
                _record = value;
            }
        }
    }

}
