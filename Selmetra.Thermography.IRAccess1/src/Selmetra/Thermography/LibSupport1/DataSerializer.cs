/*
 * Converts integers, floats, GUIDs and byte arrays to and from raw byte buffers at a caller-given
 * offset, in one of two byte orders. The big-endian class builds each value one byte at a time
 * with shifts. The little-endian class stores the value's in-memory bytes directly through typed
 * pointers. GUID calls on the little-endian class go through
 * DataSerializer.bigEndianDataSerializer, so both classes share one GUID layout. No method checks
 * bounds, so the caller must make sure the buffer holds offs plus the value's width in bytes.
 */
using System;
using System.Runtime.ExceptionServices;

namespace Selmetra.Thermography.LibSupport1
{
    /// <summary>
    /// Most significant byte first. For example, U16 0x1234 is written as 0x12 then 0x34.
    /// </summary>
    class BigEndianDataSerializer : DataSerializer
    {
        public BigEndianDataSerializer()
            : base()
        {
        }

        /// <summary>
        /// This is a fixed answer for the class, not something read from data, so callers can use
        /// it to tell which byte order a serializer writes.
        /// </summary>
        public override System.Boolean IsLittleEndianSerializer()
        {
            return false;
        }

        public unsafe override void U16ToBuffer(byte* buffer, System.Int32 offs, ushort U16_value)
        {
            // The cast to byte keeps only the low 8 bits, so 0x1234 >> 8 leaves 0x12 here and the
            // next line keeps 0x34.
            buffer[offs] = (byte)(U16_value >> 8);
            buffer[offs + 1] = (byte)U16_value;
        }

        public unsafe override ushort U16FromBuffer(byte* buffer, System.Int32 offs)
        {
            // Reads back as buffer[offs] << 8 | buffer[offs+1], so bytes 0x12, 0x34 give 0x1234.
            ushort result = (ushort)(buffer[offs + 1] | buffer[offs] << 8);
            return result;
        }

        public unsafe override void S16ToBuffer(byte* buffer, System.Int32 offs, Int16 S16_value)
        {
            // The shift is arithmetic for negative values, but the byte cast drops the sign fill,
            // so -2 (0xFFFE) is written as 0xFF, 0xFE.
            buffer[offs] = (byte)(S16_value >> 8);
            buffer[offs + 1] = (byte)S16_value;
        }

        public unsafe override Int16 S16FromBuffer(byte* buffer, System.Int32 offs)
        {
            // The cast to Int16 restores the sign. Bytes 0xFF, 0xFE give -2.
            Int16 result = (Int16)(buffer[offs + 1] | buffer[offs] << 8);
            return result;
        }

        public unsafe override void S32ToBuffer(byte* buffer, System.Int32 offs, System.Int32 int_value)
        {
            // Each shift brings the wanted byte into the low 8 bits. For example, 0x01020304 >> 16
            // is 0x0102, and the cast keeps 0x02 for offs + 1.
            buffer[offs] = (byte)(int_value >> 24);
            buffer[offs + 1] = (byte)(int_value >> 16);
            buffer[offs + 2] = (byte)(int_value >> 8);
            buffer[offs + 3] = (byte)int_value;
        }

        public unsafe override int S32FromBuffer(byte* buffer, System.Int32 offs)
        {
            // Accumulates bytes from high to low. Bytes 01 02 03 04 give 0x01020304.
            int result = ((buffer[offs + 1] | buffer[offs] << 8) << 8 | buffer[offs + 2]) << 8 | buffer[offs + 3];
            return result;
        }

        public unsafe override void U32ToBuffer(byte* buffer, System.Int32 offs, System.UInt32 u32_value)
        {
            buffer[offs] = (byte)(u32_value >> 24);
            buffer[offs + 1] = (byte)(u32_value >> 16);
            buffer[offs + 2] = (byte)(u32_value >> 8);
            buffer[offs + 3] = (byte)u32_value;
        }

        public unsafe override System.UInt32 U32FromBuffer(byte* buffer, System.Int32 offs)
        {
            // This uses the same accumulation as S32FromBuffer but in uint, so a leading byte of
            // 0x80 or more gives a large positive value instead of a negative one.
            uint result = (((uint)buffer[offs + 1] | (uint)buffer[offs] << 8) << 8 | buffer[offs + 2]) << 8 | buffer[offs + 3];
            return result;
        }

        /// <summary>
        /// The high 32 bits go first, at offs, and the low 32 bits at offs + 4.
        /// </summary>
        public unsafe override void U64ToBuffer(byte* buffer, System.Int32 offs, ulong int64_value)
        {
            this.U32ToBuffer(buffer, offs, (uint)(int64_value >> 32));
            this.U32ToBuffer(buffer, offs + 4, (uint)int64_value);
        }

        public unsafe override ulong U64FromBuffer(byte* buffer, System.Int32 offs)
        {
            uint high = this.U32FromBuffer(buffer, offs);
            uint low = this.U32FromBuffer(buffer, offs + 4);
            // Bytes 00 00 00 01 00 00 00 02 give high = 1 and low = 2, which combine to
            // 0x0000000100000002.
            ulong result = (ulong)low | (ulong)high << 32;
            return result;
        }

        public unsafe override void S64ToBuffer(byte* buffer, System.Int32 offs, Int64 int64_value)
        {
            // For a negative value the arithmetic shift fills with ones and the uint cast keeps
            // the 32 bits that matter. For example, -1 writes eight 0xFF bytes.
            this.U32ToBuffer(buffer, offs, (uint)(int64_value >> 32));
            this.U32ToBuffer(buffer, offs + 4, (uint)int64_value);
        }

        public unsafe override Int64 S64FromBuffer(byte* buffer, System.Int32 offs)
        {
            uint high = this.U32FromBuffer(buffer, offs);
            uint low = this.U32FromBuffer(buffer, offs + 4);
            // Reinterprets the unsigned bits, so a value with its top bit set comes back negative.
            long result = (long)((ulong)low | (ulong)high << 32);
            return result;
        }

        /// <summary>
        /// Copies the 16 bytes of Guid.ToByteArray as they are. That method stores its first three
        /// fields little-endian, so this layout is not fully big-endian.
        /// </summary>
        public unsafe override void GuidToBuffer(byte* buffer, System.Int32 offs, System.Guid guid)
        {
            byte* dest = buffer + offs;
            // Guid.ToByteArray returns 16 bytes, so the buffer needs 16 bytes starting at offs.
            byte[] guidBytes = guid.ToByteArray();
            int i = 0;
            if (0 < guidBytes.Length)
            {
                do
                {
                    dest[i] = guidBytes[i];
                    i++;
                }
                while (i < guidBytes.Length);
            }
        }

        // A float is stored as its 32 bits, most significant byte first.
        public unsafe override void FloatToBuffer(byte* buffer, System.Int32 offs, System.Single float_value)
        {
            // The float's bit pattern is reinterpreted through a pointer, not converted
            // numerically. For example, 1.0f has bits 0x3F800000 and is written as 3F 80 00 00.
            U32ToBuffer(buffer, offs, *(uint*)&float_value);
        }

        public unsafe override float FloatFromBuffer(byte* buffer, System.Int32 offs)
        {
            uint bits = U32FromBuffer(buffer, offs);
            // Reinterpreting the bits, rather than converting them, makes a value written by
            // FloatToBuffer come back bit for bit.
            return *(float*)&bits;
        }

        // The 16 bytes GuidToBuffer writes.
        public unsafe override System.Guid GuidFromBuffer(byte* buffer, System.Int32 offs)
        {
            byte[] guidBytes = new byte[16];
            for (int i = 0; i < 16; i++)
                guidBytes[i] = buffer[offs + i];
            // The Guid(byte[]) constructor reads its first three fields in the same order that
            // ToByteArray writes them, so a GUID written by GuidToBuffer round-trips.
            return new System.Guid(guidBytes);
        }

        // Byte arrays are copied as they are: byte order does not apply to them.
        public unsafe override void ByteArrayToBuffer(void* dstBuffer, uint dstStartingPosition, void* srcByteArray, uint numElements)
        {
            // The destination size passed to MemoryCopy equals numElements, so the caller must
            // make sure dstBuffer has dstStartingPosition + numElements bytes.
            Buffer.MemoryCopy(srcByteArray, (byte*)dstBuffer + dstStartingPosition, numElements, numElements);
        }

        public unsafe override void ByteArrayFromBuffer(void* dstByteArray, void* srcBuffer, uint srcStartingPosition, uint numElements)
        {
            // The source must hold srcStartingPosition + numElements bytes, and dstByteArray must
            // hold numElements bytes.
            Buffer.MemoryCopy((byte*)srcBuffer + srcStartingPosition, dstByteArray, numElements, numElements);
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(System.Boolean disposing)
        {
            // This class owns no resources of its own. The empty try with the base call in finally
            // only forwards disposal to DataSerializer.
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
                return;
            }
            base.Dispose(false);
        }
    }

    /// <summary>
    /// Uses direct unaligned pointer stores, which give little-endian order only because the
    /// process runs on a little-endian CPU such as x86 or x64.
    /// </summary>
    class LittleEndianDataSerializer : DataSerializer
    {
        public LittleEndianDataSerializer()
            : base()
        {
        }

        /// <summary>
        /// The true result matches only a little-endian host, because the stores below write bytes
        /// in the CPU's native order.
        /// </summary>
        public override System.Boolean IsLittleEndianSerializer()
        {
            return true;
        }

        public unsafe override void U16ToBuffer(byte* buffer, System.Int32 offs, ushort U16_value)
        {
            *(ushort*)(buffer + offs) = U16_value;
        }

        public unsafe override ushort U16FromBuffer(byte* buffer, System.Int32 offs)
        {
            // On x86 or x64, bytes 34 12 read back as 0x1234. The typed pointer read does not need
            // offs to be aligned on those CPUs.
            return *(ushort*)(buffer + offs);
        }

        public unsafe override void S16ToBuffer(byte* buffer, System.Int32 offs, Int16 S16_value)
        {
            *(short*)(buffer + offs) = S16_value;
        }

        public unsafe override Int16 S16FromBuffer(byte* buffer, System.Int32 offs)
        {
            // The pointer is already short-typed, so the Int16 cast leaves the value unchanged.
            return (Int16)(*(short*)(buffer + offs));
        }

        public unsafe override void S32ToBuffer(byte* buffer, System.Int32 offs, System.Int32 int_value)
        {
            *(int*)(buffer + offs) = int_value;
        }

        public unsafe override int S32FromBuffer(byte* buffer, System.Int32 offs)
        {
            return *(int*)(buffer + offs);
        }

        public unsafe override void U32ToBuffer(byte* buffer, System.Int32 offs, System.UInt32 u32_value)
        {
            *(int*)(buffer + offs) = (int)u32_value;
        }

        public unsafe override System.UInt32 U32FromBuffer(byte* buffer, System.Int32 offs)
        {
            // Casting back to uint restores the unsigned value from the same bits that U32ToBuffer
            // stored.
            return (uint)*(int*)(buffer + offs);
        }

        public unsafe override void S64ToBuffer(byte* buffer, System.Int32 offs, Int64 int64_value)
        {
            *(long*)(buffer + offs) = int64_value;
        }

        public unsafe override Int64 S64FromBuffer(byte* buffer, System.Int32 offs)
        {
            return *(long*)(buffer + offs);
        }

        public unsafe override void U64ToBuffer(byte* buffer, System.Int32 offs, ulong int64_value)
        {
            *(long*)(buffer + offs) = (long)int64_value;
        }

        public unsafe override ulong U64FromBuffer(byte* buffer, System.Int32 offs)
        {
            return (ulong)*(long*)(buffer + offs);
        }

        public unsafe override void FloatToBuffer(byte* buffer, System.Int32 offs, System.Single float_value)
        {
            *(float*)(buffer + offs) = float_value;
        }

        public unsafe override float FloatFromBuffer(byte* buffer, System.Int32 offs)
        {
            // This reads the float bits that FloatToBuffer stored, without any byte swapping.
            return *(float*)(buffer + offs);
        }

        /// <summary>
        /// GUIDs are delegated to the big-endian serializer, so both serializers produce the same
        /// GUID byte layout.
        /// </summary>
        public unsafe override void GuidToBuffer(byte* buffer, System.Int32 offs, System.Guid guid)
        {
            // Delegating makes the GUID bytes identical whichever serializer wrote them, so GUID
            // data written by one class can be read by the other.
            DataSerializer.bigEndianDataSerializer.GuidToBuffer(buffer, offs, guid);
        }

        public unsafe override System.Guid GuidFromBuffer(byte* buffer, System.Int32 offs)
        {
            return DataSerializer.bigEndianDataSerializer.GuidFromBuffer(buffer, offs);
        }

        // Byte arrays are copied as they are: byte order does not apply to them.
        public unsafe override void ByteArrayToBuffer(void* dstBuffer, uint dstStartingPosition, void* srcByteArray, uint numElements)
        {
            // The caller must size dstBuffer, because MemoryCopy is given numElements as the
            // destination capacity.
            Buffer.MemoryCopy(srcByteArray, (byte*)dstBuffer + dstStartingPosition, numElements, numElements);
        }

        public unsafe override void ByteArrayFromBuffer(void* dstByteArray, void* srcBuffer, uint srcStartingPosition, uint numElements)
        {
            Buffer.MemoryCopy((byte*)srcBuffer + srcStartingPosition, dstByteArray, numElements, numElements);
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(System.Boolean disposing)
        {
            // Disposal is only forwarded, because this serializer holds no state of its own to
            // release.
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
                return;
            }
            base.Dispose(false);
        }
    }
}
