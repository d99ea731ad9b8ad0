using System;

namespace Selmetra.Thermography.IS2
{
    /// <summary>
    /// Reads or writes bits most significant bit first over a caller-supplied buffer. It never
    /// allocates, so the buffer must outlive the stream. One cursor, m_dwNextBitPos, is shared by
    /// pushes and pops.
    /// </summary>
    class BitStream
    {
        uint m_dwStreamSize;
        uint m_dwNextBitPos;
        uint m_dwMaxBitPos;
        unsafe byte* m_pStreamData;
        
        public unsafe BitStream(void* data, uint dataSizeBytes)
        {
            m_dwStreamSize = dataSizeBytes;
            m_dwNextBitPos = 0;
            // Capacity in bits. For example, 10 bytes give 80 bits. Shifting by 3 overflows for
            // buffers of 512 MiB or more.
            m_dwMaxBitPos = dataSizeBytes << 3;
            m_pStreamData = (byte*)data;
        }
        
        /// <summary>
        /// zeroStorage matters for writing: PushZeroBit only advances the cursor, and the Push
        /// methods OR bits in, so any bits already in the buffer would show through.
        /// </summary>
        public unsafe BitStream(Selmetra.Thermography.LibSupport1.MemoryBlock storage, System.Boolean zeroStorage)
        {
            uint allocatedBytes = storage.GetNumAllocatedBytes();
            this.m_dwStreamSize = allocatedBytes;
            this.m_dwNextBitPos = 0u;
            this.m_dwMaxBitPos = allocatedBytes << 3;
            this.m_pStreamData = (byte*)storage.GetMemoryPtrDirect();
            if (zeroStorage)
            {
                storage.ZeroMem(0u, this.m_dwStreamSize);
            }
        }
        
        public uint GetMaxSizeBytes()
        {
            return this.m_dwStreamSize;
        }
        
        /// <summary>
        /// Rounds a partly filled last byte up. For example, 13 bits give 13 &gt;&gt; 3 = 1, plus 1
        /// for the remainder, so 2 bytes.
        /// </summary>
        public uint GetLengthBytes()
        {
            uint bitPos = this.m_dwNextBitPos;
            int partialByte;
            if ((bitPos & 7u) != 0u)
            {
                partialByte = 1;
            }
            else
            {
                partialByte = 0;
            }
            return (bitPos >> 3) + (uint)partialByte;
        }
        
        public unsafe byte* GetStreamDataPtr()
        {
            return this.m_pStreamData;
        }
        
        /// <summary>
        /// Returns 0 on success and -1 when the stream is full. Bit 0 of each byte is its 0x80 bit.
        /// </summary>
        public unsafe int PushOneBit()
        {
            uint bitPos = this.m_dwNextBitPos;
            if (bitPos >= this.m_dwMaxBitPos)
            {
                return -1;
            }
            byte* streamByte = this.m_pStreamData + (bitPos >> 3);
            *streamByte = (byte)((128 >> (int)(bitPos & 7)) | *streamByte);
            this.m_dwNextBitPos = this.m_dwNextBitPos + 1u;
            return 0;
        }
        
        /// <summary>
        /// Relies on the target bit already being zero, because nothing is written.
        /// </summary>
        public int PushZeroBit()
        {
            uint bitPos = this.m_dwNextBitPos;
            if (bitPos >= this.m_dwMaxBitPos)
            {
                return -1;
            }
            this.m_dwNextBitPos = bitPos + 1u;
            return 0;
        }
        
        /// <summary>
        /// Writes value across two bytes when the cursor is not byte-aligned. With bitOffset = 3, the top 5
        /// bits of value go into the low 5 bits of the current byte and the low 3 bits go into the
        /// top of the next byte. The cursor ends up 8 bits further on.
        /// </summary>
        public unsafe int PushByte(byte value)
        {
            uint bitPos = this.m_dwNextBitPos;
            if (bitPos + 8u > this.m_dwMaxBitPos)
            {
                return -1;
            }
            byte bitOffset = (byte)((byte)bitPos & 7u);
            byte highMask = (byte)(255u << (int)bitOffset);
            byte* firstByte = (byte*)(this.m_pStreamData + (int)(this.m_dwNextBitPos >> 3));
            *firstByte = (byte)((int)(*firstByte) | ((int)(highMask & value) >> (int)bitOffset));
            // The cursor first moves only to the next byte boundary, so nextBytePos >> 3 addresses the
            // second byte, and the remaining bitOffset bits are added afterwards.
            uint nextBytePos = 8u - bitOffset + this.m_dwNextBitPos;
            this.m_dwNextBitPos = nextBytePos;
            if (bitOffset == 0)
            {
                return 0;
            }
            byte* secondByte = this.m_pStreamData + (nextBytePos >> 3);
            *secondByte = (byte)(((int)(~(int)highMask & value) << (int)(8 - bitOffset)) | (int)(*secondByte));
            this.m_dwNextBitPos = bitOffset + this.m_dwNextBitPos;
            return 0;
        }
        
        /// <summary>
        /// Returns 1 or 0 for the bit read, or -1 at the end of the stream, so callers must check
        /// for a negative result before treating it as a bit.
        /// </summary>
        public unsafe int PopBit()
        {
            uint bitPos = this.m_dwNextBitPos;
            if (bitPos >= this.m_dwMaxBitPos)
            {
                return -1;
            }
            int result;
            if ((*(this.m_pStreamData + (bitPos >> 3)) & (128 >> (int)(bitPos & 7))) != 0)
            {
                result = 1;
            }
            else
            {
                result = 0;
            }
            this.m_dwNextBitPos = bitPos + 1u;
            return result;
        }
        
        /// <summary>
        /// Mirror of PushByte. With bitOffset = 3, the low 5 bits of the current byte become the high bits
        /// of the result and the top 3 bits of the next byte fill the low bits. Returns -1 and
        /// leaves *pbValue untouched when out of range.
        /// </summary>
        public unsafe int PopByte(byte* pbValue)
        {
            uint bitPos = this.m_dwNextBitPos;
            uint endBitPos = bitPos + 8u;
            int result;
            if (endBitPos > this.m_dwMaxBitPos)
            {
                result = -1;
            }
            else
            {
                byte bitOffset = (byte)((byte)bitPos & 7u);
                byte lowMask = (byte)(255 >> (int)bitOffset);
                this.m_dwNextBitPos = endBitPos;
                uint byteIndex = bitPos >> 3;
                byte highPart = (byte)((*(this.m_pStreamData + byteIndex) & lowMask) << (int)bitOffset);
                *pbValue = highPart;
                if (bitOffset != 0)
                {
                    *pbValue = (byte)(((*(this.m_pStreamData + byteIndex + 1) & ~(int)lowMask) >> (8 - bitOffset)) | highPart);
                }
                result = 0;
            }
            return result;
        }
    }
}
