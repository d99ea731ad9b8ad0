/*
 * Reads a temperature segment by trying several fixed-size header layouts, widening the first
 * match into one common header record and remembering which layout matched. Callers read or
 * replace that common record through NextGenRepresentation between Load and Save. Save narrows the
 * record back to the remembered layout and writes it big-endian, so the geometry set by Load
 * decides the output format. Only a successful Load sets the cached bytes that Initialized checks.
 */
namespace Selmetra.Thermography.IRAccess.LegacyIS2 {
    using System;


    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRAccess.Utilities;
    using System.IO;

    /// <summary>
    /// Temperature data for three fixed sensor sizes. The size found at load is remembered so Save
    /// writes the same layout.
    /// </summary>
    public class TDataSegment_Romulus : DataSegment {
        /// <summary>
        /// Zero is the unknown geometry, and it is also the default value of the field below.
        /// </summary>
        public enum ROMULUS_IR_ARRAY_GEOMETRY : int {
            ROM_GEOM_UNKNOWN = 0,
            ROM_GEOM_160_120 = 1,
            ROM_GEOM_80_60 = 2,
            ROM_GEOM_80_80 = 3
        };

        /// <summary>
        /// The common header that all three layouts are widened into. Save narrows it again, and
        /// NextGenRepresentation reads or replaces it.
        /// </summary>
        private T_DATA_HEADER_V2 _record;
        /// <summary>
        /// This holds ROM_GEOM_UNKNOWN until a Load succeeds, so a Save before any successful Load
        /// writes nothing.
        /// </summary>
        private ROMULUS_IR_ARRAY_GEOMETRY _segmentDataGeometry;

        public TDataSegment_Romulus()
            : base(SegmentTypes.ST_TEMPERATURE_DATA_ROMULUS) {
        }

        public TDataSegment_Romulus(SegmentTypes st)
            : base(st) {
        }
        ~TDataSegment_Romulus() {
        }

        public override bool Initialized {
            get { return (null != _cachedData); }
        }

        /// <summary>
        /// Layouts are tried as 160x120, then 80x80, then 80x60, and the first that parses wins.
        /// Each one is widened to the common header.
        /// </summary>
        protected override int Load(byte[] segmentData, ref ErrorCodes err) {// if there was an error -1 is returned
            Object header = null;
            // Order matters here. If a buffer parses under more than one layout, the earlier
            // attempt is the one chosen.
            header = RawDeserialize(segmentData, 0, typeof(T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_160_120));
            if (header != null) {
                T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_160_120 fixedHeader = (T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_160_120)header;
                _record = fixedHeader.Generalize();
                _segmentDataGeometry = ROMULUS_IR_ARRAY_GEOMETRY.ROM_GEOM_160_120;
            } else {
                header = RawDeserialize(segmentData, 0, typeof(T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_80));
                if (header != null) {
                    T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_80 fixedHeader = (T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_80)header;
                    _record = fixedHeader.Generalize();
                    _segmentDataGeometry = ROMULUS_IR_ARRAY_GEOMETRY.ROM_GEOM_80_80;
                } else {
                    header = RawDeserialize(segmentData, 0, typeof(T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_60));
                    if (header != null) {
                        T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_60 fixedHeader = (T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_60)header;
                        _record = fixedHeader.Generalize();
                        _segmentDataGeometry = ROMULUS_IR_ARRAY_GEOMETRY.ROM_GEOM_80_60;
                    } else {
                        // On failure, the geometry and record keep their previous values.
                        return -1;
                    }
                }
            }



            // The cache is set only after a layout matched. Save never writes these bytes, but
            // they are what make Initialized true.
            _cachedData = segmentData;

            // The whole buffer counts as consumed, whichever layout matched.
            return segmentData.Length;
        }


        /// <summary>
        /// Unknown geometry yields an empty header with version 0.
        /// </summary>
        private T_DATA_HEADER_V2 Generalize(ROMULUS_IR_ARRAY_GEOMETRY geom, Object o) {
            // Takes an object already holding the fixed layout that geom names, and casts it to
            // that layout before widening it.
            T_DATA_HEADER_V2 tIR_specific;
            switch (geom) {
                case ROMULUS_IR_ARRAY_GEOMETRY.ROM_GEOM_160_120: {
                        tIR_specific = ((T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_160_120)o).Generalize();
                        break;
                    }
                case ROMULUS_IR_ARRAY_GEOMETRY.ROM_GEOM_80_60: {
                        tIR_specific = ((T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_60)o).Generalize();
                        break;
                    }
                case ROMULUS_IR_ARRAY_GEOMETRY.ROM_GEOM_80_80: {
                        tIR_specific = ((T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_80)o).Generalize();
                        break;
                    }
                default: {
                        tIR_specific = new T_DATA_HEADER_V2();
                        tIR_specific.version = 0;
                        break;
                    }
            }

            return tIR_specific;
        }

        /// <summary>
        /// The inverse of Generalize. It casts o to the layout named by geom and narrows it.
        /// Unknown geometry gives a common header with version 0, not a fixed-layout object.
        /// </summary>
        private Object Particularize(ROMULUS_IR_ARRAY_GEOMETRY geom, Object o) {
            Object t = null;
            switch (geom) {
                case ROMULUS_IR_ARRAY_GEOMETRY.ROM_GEOM_160_120: {
                        t = T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_160_120.Particularize((T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_160_120)o);
                        break;
                    }
                case ROMULUS_IR_ARRAY_GEOMETRY.ROM_GEOM_80_60: {
                        t = T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_60.Particularize((T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_60)o);
                        break;
                    }
                case ROMULUS_IR_ARRAY_GEOMETRY.ROM_GEOM_80_80: {
                        t = T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_80.Particularize((T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_80)o);
                        break;
                    }
                default: {
                        t = new T_DATA_HEADER_V2() { version = 0 };
                        break;
                    }
            }

            return t;
        }


        /// <summary>
        /// The record is narrowed back to the geometry detected at load. If the geometry is
        /// unknown, nothing is written and 0 is returned.
        /// </summary>
        public override int Save(BinaryWriter writerParam, ref ErrorCodes err) {
            // The writer must be an EndianBinaryWriter. Any other writer makes the as-cast yield
            // null, and the next line then fails.
            EndianBinaryWriter writer = writerParam as EndianBinaryWriter;
            // Big-endian order is not restored afterwards, so it stays in effect for the caller's
            // later writes.
            writer.BigEndian = true;
            long startPos = writer.BaseStream.Position;

            Object t = null;

            // Unlike Particularize, this has no default branch. For unknown geometry t stays null,
            // and the write below is skipped.
            switch (_segmentDataGeometry) {
                case ROMULUS_IR_ARRAY_GEOMETRY.ROM_GEOM_160_120: {
                        t = T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_160_120.Particularize(_record);
                        break;
                    }
                case ROMULUS_IR_ARRAY_GEOMETRY.ROM_GEOM_80_60: {
                        t = T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_60.Particularize(_record);
                        break;
                    }
                case ROMULUS_IR_ARRAY_GEOMETRY.ROM_GEOM_80_80: {
                        t = T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_80.Particularize(_record);
                        break;
                    }
            }
            if (t != null) {
                byte[] h = RawSerialize(t);
                writer.Write(h);
            }

            // The length is measured from the stream position. For example, a start at 100 and an
            // end at 100 gives 0 when nothing was written.
            return (int)(writer.BaseStream.Position - startPos);
        }


        /// <summary>
        /// The setter does not change the geometry, so a replacement record is narrowed to the
        /// layout detected at load.
        /// </summary>
        public T_DATA_HEADER_V2 NextGenRepresentation {
            get {
                return _record;
            }
            set {
                _record = value;
            }
        }
    }
}
