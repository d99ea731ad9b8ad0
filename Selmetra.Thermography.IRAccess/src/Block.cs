/*
 * Decodes the raw bytes of a Matroska Block element into a track number, a timecode, an invisible
 * flag, a lacing mode and a payload, and lets each of these values also be set through its
 * property. The byte[] constructor parses the input once. The parameterless constructor leaves
 * every field at its default.
 */
using System;

namespace Selmetra.Thermography.IRAccess
{
    internal class Block
    {
        /// <summary>
        /// Header length as this parser reads it: one track byte, two timecode bytes and one flags
        /// byte; Data receives every byte from this offset on.
        /// </summary>
        private const int MatroskaBlockHeaderSize = 4;
        
        protected Int32 _trackNumber;        
        protected int _timecode_ms;        
        protected bool _invisible;        
        protected byte _lacing;        
        protected byte[] _data;

        public Int32 TrackNumber
        {
            get
            {
                return _trackNumber;
            }
            set
            {
                _trackNumber = value;
            }
        }

        public Int32 Timecode_ms
        {
            get
            {
                return _timecode_ms;
            }
            set
            {
                _timecode_ms = value;
            }
        }

        public bool Invisible
        {
            get
            {
                return _invisible;
            }
            set
            {
                _invisible = value;
            }
        }

        public byte Lacing
        {
            get
            {
                return _lacing;
            }
            set
            {
                _lacing = value;
            }
        }

        public byte[] Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        private enum Lace
        {
            NoLacing = 0,
            XiphLacing = 1,
            FixedSizeLacing = 2,
            EBMLLacing = 3
        };

        public Block()
        {
        }
          
        public Block(byte[] block)
        {
            parseBlock(block);          
        }

        private void parseBlock(byte[] block)
        {
            /*    
             * The Block Element contains the blockdata defined by the Matroska specification http://matroska.org/technical/specs/index.html   
             */

            byte width = 128;
            // width starts at 0x80 and is passed by reference to getVarIntSize; whatever bits it
            // then holds are cleared from block[0], so the track number comes from that one byte,
            // e.g. 0x81 masked with 0x80 gives track 1.
            EBMLElement.getVarIntSize(block[0], ref width);
            // we can safely assume that width is <= 4. 
            TrackNumber = block[0] & ~width; // mask length width

            Timecode_ms = 0;
            // Bytes 1 and 2 form a big-endian unsigned timecode from 0 to 65535: 0x01, 0x2C gives
            // (1 << 8) + 44 = 300.
            for (int index = 1; index < 3; index++)
            {
                Timecode_ms = (Timecode_ms << 8) + block[index];
            }
            // In flags byte 3, bit 0x08 marks the block invisible and bits 1-2, shifted down, give
            // a lacing value from 0 to 3, matching the Lace enum.
            Invisible = (block[3] & 0x08) > 0;
            Lacing = (byte)((block[3] >> 1) & 0x03);
            
            // The payload is copied into a new array, so the input must hold at least the four
            // header bytes.
            _data = new byte[block.Length - MatroskaBlockHeaderSize];
            Array.Copy(block, MatroskaBlockHeaderSize, Data, 0, block.Length - MatroskaBlockHeaderSize);            
        }
    }
}
