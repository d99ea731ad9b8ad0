/*
 * Decodes the raw bytes of a Matroska SimpleBlock into a track number, a signed timecode, keyframe
 * and invisible flags, a lacing mode and a copied payload, with a settable property for each. The
 * byte layout is read the same way as in Block, except that the timecode is treated as signed and
 * the flags byte also yields a keyframe bit. Parsing happens once, in the byte[] constructor; the
 * parameterless constructor leaves all fields at their defaults.
 */
using System;

namespace Selmetra.Thermography.IRAccess
{
    internal class SimpleBlock
    {
        /// <summary>
        /// Fixed header length assumed here: one track byte, two timecode bytes and one flags byte.
        /// </summary>
        private const int MatroskaBlockHeaderSize = 4;
        
        protected Int32 _trackNumber;        
        protected int _timecode_ms;        
        protected bool _keyFrame;        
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

        public bool KeyFrame
        {
            get
            {
                return _keyFrame;
            }
            set
            {
                _keyFrame = value;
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

        public SimpleBlock()
        {
        }

        public SimpleBlock(byte[] block)
        {
            parseSimpleBlock(block);
        }

        private void parseSimpleBlock(byte[] block)
        {
            byte width = 128;
            // width starts at 0x80 and goes to getVarIntSize by reference; the bits it holds
            // afterward are masked off block[0], so that single byte alone supplies the track
            // number.
            EBMLElement.getVarIntSize(block[0], ref width);
            // we can safely assume that width is <= 4. 
            TrackNumber = block[0] & ~width; // mask length width

            // The timecode is relative and may be negative: bytes 0xFF, 0xF6 give 65526, which is
            // at or above 0x8000 and becomes -(65536 - 65526) = -10, while 0x01, 0x2C stays 300.
            int timecode = 0;
            // Builds an unsigned 16-bit value from bytes 1 and 2, high byte first, before the sign
            // is applied below.
            for (int index = 1; index < 3; index++)
            {
                timecode = (timecode << 8) + block[index];
            }
            
            // convert unsigned 16-bit to signed
            if (timecode < 0x8000)
                Timecode_ms = timecode;
            else
                Timecode_ms = -(65536 - timecode);

            // In the flags byte, 0x80 is the keyframe bit, 0x08 marks invisible, and bits 1-2,
            // shifted down, give a lacing value from 0 to 3 per the Lace enum.
            KeyFrame = (block[3] & 0x80) > 0;
            Invisible = (block[3] & 0x08) > 0;
            Lacing = (byte)((block[3] >> 1) & 0x03);
            
            // Every byte after the four header bytes is copied into a fresh array, so the input
            // must be at least four bytes long.
            _data = new byte[block.Length - MatroskaBlockHeaderSize];
            Array.Copy(block, MatroskaBlockHeaderSize, Data, 0, block.Length - MatroskaBlockHeaderSize);            
        }
    }
}
