/*
 * Parses a configuration block of key/value string pairs from a stream and keeps the exact bytes
 * it consumed. Save can then write the block back verbatim, while the dictionary offers the parsed
 * view. Load must run first, because SegmentSize and Save both read the cached bytes.
 */
using Selmetra.Thermography.IRAccess.Utilities;
using System;
using System.Collections.Generic;
using System.IO;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    public class ConfigData
    {
        #region members
        private byte[] _originalSegmentData;
        /// <summary>
        /// Parsed pairs; null until Load reads a nonzero count, so Initialized stays false for an
        /// empty block even though its count bytes are cached.
        /// </summary>
        private Dictionary<string, string> _contents;
        #endregion

        #region constructors/destructor
        /// <summary>
        /// The default constructor.
        /// </summary>
        public ConfigData() { }

        /// <summary>
        /// Do nothing
        /// </summary>
        ~ConfigData() { }
        #endregion

        #region properties
        public uint SegmentSize

        {
            get
            {
                uint result = 0;

                result += (uint)_originalSegmentData.Length;

                return result;
            }
        }

        public bool Initialized

        {
            get { return (null != _contents); }
        }
        #endregion

        #region methods

        public int Load(EndianBinaryReader br, TI_FAMILY cameraFamily, bool littleEndianOverride, ref ErrorCodes err)
        {
            long origPos = br.BaseStream.Position;

            #region read the config

            UInt16 numConfigEntries = br.ReadUInt16();

            if (numConfigEntries > 0)
            {
                _contents = new Dictionary<string, string>();
                // Length prefixes are 4 bytes for a big-endian reader and 2 otherwise, so three
                // entries read big-endian use six 4-byte prefixes; a NEMESIS family forces 2
                // regardless of endianness.
                uint strLenLength = (uint)(br.BigEndian?4:2);

                if (cameraFamily == TI_FAMILY.NEMESIS) //Nemesis files can have 2-byte length prefixes instead of 4.
                {
                    strLenLength = 2;
                }

                for (int i = 0; i < numConfigEntries; i++)
                {
                    string key = br.ReadLengthPrefixedUnicodeString(strLenLength, false);
                    string value = br.ReadLengthPrefixedUnicodeString(strLenLength, false);
                    // Indexer assignment lets a repeated key overwrite the earlier value instead
                    // of throwing.
                    _contents[key] = value;
                }
            }

            #endregion

            long finishedReadingPos = br.BaseStream.Position;
            long dataLength = finishedReadingPos - origPos;

            // Rewinding and re-reading the same span copies exactly the bytes parsed, including
            // the count; the stream must be seekable, and afterwards it is positioned where
            // parsing ended.
            br.BaseStream.Seek(origPos, SeekOrigin.Begin);

            _originalSegmentData = br.ReadBytes((int)dataLength);

            return (int)(br.BaseStream.Position - origPos);

        }

        public int Save(BinaryWriter writerParam, ref ErrorCodes err)
        {

            EndianBinaryWriter writer = writerParam as EndianBinaryWriter;

            writer.BigEndian = true;
            BinaryWriter br = (BinaryWriter)writer;
            long startPos = br.BaseStream.Position;
            br.Write(_originalSegmentData);

            return (int)(br.BaseStream.Position - startPos);
        }

        public virtual object NextGenRepresentation
        {

            get
            {
                return null;
            }
            set { }
        }
        #endregion
    }
}
