/*
 * Stores a key and a text string as one segment. Load reads the key and then the text as
 * length-prefixed Unicode strings and keeps the raw bytes. While that cache exists, Save writes
 * the cached bytes unchanged. Once either setter has cleared the cache, Save re-encodes both
 * strings in the same order. Both Load and Save choose the byte order from the camera family.
 */
namespace Selmetra.Thermography.IRAccess.LegacyIS2 {
    using System;

    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRAccess.Utilities;
    using System.IO;

    public class TextDataSegment_General : DataSegment {

        private String _key = String.Empty;
        private String _text = String.Empty;

        public TextDataSegment_General()
            : base(SegmentTypes.ST_TEXTDATA) {
        }

        /// <summary>
        /// Clearing _cachedData makes Save re-encode the strings, and makes Initialized false until
        /// the next Load.
        /// </summary>
        public String Key {
            get { return _key; }
            set {
                _cachedData = null;
                _key = value;
            }
        }

        public String Text {
            get { return _text; }
            set {
                _cachedData = null;
                _text = value;
            }
        }

        ~TextDataSegment_General() {
        }


        #region IRDataSegment Members

        public override uint SegmentSize {
            get { return 0; }
        }

        public override bool Initialized {
            get { return (null != _cachedData); }
        }

        protected override int Load(byte[] segmentData, ref ErrorCodes err) {
            EndianBinaryReader reader = new EndianBinaryReader(segmentData);
            reader.BigEndian = false;      // non-protocol buffer  

            // BigEndian was just set to false, so length is 2 here; the NEBULA branch switches to
            // big-endian and keeps 2, so every path passes 2.
            UInt32 length = (UInt32)((reader.BigEndian) ? 4 : 2);

            if (CameraFamily == TI_FAMILY.NEBULA) {
				reader.BigEndian = true;
				length = 2;
			}


            // The key is read before the text, matching the order Save writes them.
            _key = reader.ReadLengthPrefixedUnicodeString(length, false);
            _text = reader.ReadLengthPrefixedUnicodeString(length, false);


            _cachedData = segmentData;
            return segmentData.Length;
        }

        public override int Save(BinaryWriter writerParam, ref ErrorCodes err) {
            EndianBinaryWriter writer = writerParam as EndianBinaryWriter;

            // Saved so that the caller's byte order can be put back on both paths.
            Boolean priorBigEndian = writer.BigEndian;
            long startPos = writer.BaseStream.Position;

            // No cache means a setter ran or Load never did, so the strings are encoded with the
            // same byte order and length rules Load uses.
            if (_cachedData == null) {
                writer.BigEndian = false;      // non-protocol buffer    

                int length = ((writer.BigEndian) ? 4 : 2);

                if (CameraFamily == TI_FAMILY.NEBULA) {
					writer.BigEndian = true;
					length = 2;
				}

                writer.WriteLengthPrefixedUnicodeString(_key, length, false);
                writer.WriteLengthPrefixedUnicodeString(_text, length, false);

                // The caller's byte order is restored.
                writer.BigEndian = priorBigEndian;
            } else {
				// On the cached-bytes path, the NEBULA switch to big-endian lasts until the
				// caller's byte order is restored.
				if (CameraFamily == TI_FAMILY.NEBULA) {
                    writer.BigEndian = true;
                }

                writer.Write(_cachedData);

                writer.BigEndian = priorBigEndian;
            }

            // Bytes written, taken from the stream position change.
            return (int)(writer.BaseStream.Position - startPos);
        }
        #endregion

    }
}
