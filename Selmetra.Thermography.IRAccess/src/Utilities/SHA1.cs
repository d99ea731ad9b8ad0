/*
 * Computes SHA-1 digests of whole byte arrays, returned either as uppercase hex text or as 20 raw
 * bytes. Each public call resets one context per instance, feeds the whole array, pads and
 * finalizes, then reads the five 32-bit state words out big-endian. Full 64-byte blocks are
 * compressed as soon as they fill, and the last partial block is finished by padding. Two calls
 * made on one instance at the same time would share the same context.
 */
using System;

namespace Selmetra.Thermography.IRAccess.Utilities
{
	/// <summary>
	/// Computes SHA-1 hashes.
	/// </summary>
    public class SHA1
    {
        /// <summary>
        /// This is the single mutable hash state. Every public method calls SHA1Reset before using
        /// it.
        /// </summary>
        private SHA1Context context;

        public SHA1() 
		{ 
            SHA1Reset();
        }

        /// <summary>
        /// Allocates the context only once, then reloads the five initial state words and zeroes
        /// the counters. Message_Block keeps stale bytes, but every byte is rewritten before the
        /// next compression, because the index restarts at 0.
        /// </summary>
        private SHA1_State SHA1Reset()
        {
            if (context == null)
                context = new SHA1Context();

            context.Length_Low = 0;
            context.Length_High = 0;
            context.Message_Block_Index = 0;

            context.Intermediate_Hash[0] = 0x67452301;
            context.Intermediate_Hash[1] = 0xEFCDAB89;
            context.Intermediate_Hash[2] = 0x98BADCFE;
            context.Intermediate_Hash[3] = 0x10325476;
            context.Intermediate_Hash[4] = 0xC3D2E1F0;

            context.Computed = 0;
            context.Corrupted = 0;

            return SHA1_State.shaSuccess;
        }

		/// <summary>
		/// The digest is 20 bytes, that is 160 bits.
		/// </summary>
		public const uint SHA1HashSize = 20;
		
		/// <summary>
		/// A null message leaves the context untouched, so the result is the digest of empty input.
		/// </summary>
		public string ProcessMessage(byte[] message)
		{
            SHA1Reset();

            SHA1Input(message);

            byte[] digest = new byte[SHA1HashSize];
            SHA1Result(ref digest);

            String digest_string = string.Empty;
            for ( var i = 0; i < digest.Length; i++)
            {
                // "X" writes no leading zero, so 0x0A becomes "A" and PadLeft turns it into "0A".
                // The result is always 40 characters.
                String tmp = digest[i].ToString("X");

                digest_string += tmp.PadLeft(2, '0');

            }

            return digest_string;
        }
		
		public byte[] ProcessMessageForBytes(byte[] message)
		{
            SHA1Reset();

            SHA1Input(message);

            byte[] digest = new byte[SHA1HashSize];
            SHA1Result(ref digest);

			return digest;
		}

        /// <summary>
        /// The private methods return these codes, but both public methods ignore them.
        /// </summary>
        private enum SHA1_State
        {
            shaSuccess = 0x00,
            shaNull,          /* Null pointer parameter */
            shaInputTooLong,  /* input data too long */
            shaStateError,    /* called input after Result */
			corrupted,
        }

        /// <summary>
        /// Finalizes only once. Padding compresses the last block or blocks, then the block and bit
        /// length are wiped and Computed is set. Later calls therefore reuse the finished state. If
        /// Corrupted is set, the method returns early without writing the digest.
        /// </summary>
        private SHA1_State SHA1Result(ref byte[] Message_Digest)
        {
            if (context.Corrupted != 0)
                return SHA1_State.corrupted;

            if (context.Computed == 0)
            {
                SHA1PadMessage();
                for (var i = 0; i < 64; ++i)
                    context.Message_Block[i] = 0;
                context.Length_Low = 0;    
                context.Length_High = 0;   
                context.Computed = 1;
            }

            // Byte i comes from word i >> 2, shifted right by 8 * (3 - (i & 3)). For example, i =
            // 5 takes word 1 shifted by 16, its second-highest byte.
            for (int i = 0; i < 20; ++i)
                Message_Digest[i] = (byte)((context.Intermediate_Hash[i >> 2] >> 8 * (3 - (i & 0x03))) & 0xFF);

            return SHA1_State.shaSuccess;
        }

        /// <summary>
        /// Null input returns shaNull and empty input returns success, both with no change. Input
        /// after finalizing marks the context corrupted with 3. Neither public method reaches that
        /// case, because both reset first.
        /// </summary>
        private SHA1_State SHA1Input(byte[] message_array)
        {
            if (message_array == null)
                return SHA1_State.shaNull;

            if (message_array.Length <= 0) 
                return SHA1_State.shaSuccess;

            if (context.Computed > 0)
            {
                context.Corrupted = 3;
                return SHA1_State.shaStateError;
            }

            if (context.Corrupted > 0)
                return SHA1_State.corrupted;

            int length = message_array.Length;
            int i = 0;

            while (length-- > 0 && context.Corrupted == 0)
            {
                context.Message_Block[context.Message_Block_Index++] = message_array[i];

                // The length is counted in bits, 8 per byte. When Length_Low wraps to 0, the carry
                // goes into Length_High, and an overflow there sets Corrupted to 1.
                context.Length_Low += 8;
                if (context.Length_Low == 0)
                {
                    ++context.Length_High;
                    if (context.Length_High == 0)
                    {
                        // Message is too long 
                        context.Corrupted = 1;
                    }
                }

                // A full block is compressed right away. SHA1ProcessMessageBlock sets the index
                // back to 0, and the next byte depends on that.
                if (context.Message_Block_Index == 64)
                    SHA1ProcessMessageBlock();

                ++i;
            }

            return SHA1_State.shaSuccess;
        }

        /// <summary>
        /// Expands the block to 80 words and runs four 20-step rounds, using the choose, parity,
        /// majority and parity functions with K0 to K3. It then adds the result into the state and
        /// resets the block index.
        /// </summary>
        private void SHA1ProcessMessageBlock()
        {
            const uint K0 = 0x5A827999;
            const uint K1 = 0x6ED9EBA1;
            const uint K2 = 0x8F1BBCDC;
            const uint K3 = 0xCA62C1D6;

            uint[] K = new uint[] { K0, K1, K2, K3 };

            int t;

            uint temp;

            uint[] W = new uint[80];

            // Packs each group of four bytes big-endian, so bytes 01 02 03 04 give 0x01020304.
            for (t = 0; t < 16; ++t)
            {
                W[t] = ((uint)context.Message_Block[t * 4]) << 24;
                W[t] |= ((uint)context.Message_Block[t * 4 + 1]) << 16;
                W[t] |= ((uint)context.Message_Block[t * 4 + 2]) << 8;
                W[t] |= ((uint)context.Message_Block[t * 4 + 3]);
            }

            for (t = 16; t < 80; ++t)
                W[t] = SHA1CircularShift(1, W[t - 3] ^ W[t - 8] ^ W[t - 14] ^ W[t - 16]);

            uint a = context.Intermediate_Hash[0];
            uint b = context.Intermediate_Hash[1];
            uint c = context.Intermediate_Hash[2];
            uint d = context.Intermediate_Hash[3];
            uint e = context.Intermediate_Hash[4];

            for (t = 0; t < 20; ++t)
            {
                temp = SHA1CircularShift(5, a) + ((b & c) | ((~b) & d)) + e + W[t] + K[0];
                e = d; d = c; c = SHA1CircularShift(30, b); b = a; a = temp;
            }

            for (t = 20; t < 40; ++t)
            {
                temp = SHA1CircularShift(5, a) + (b ^ c ^ d) + e + W[t] + K[1];
                e = d; d = c; c = SHA1CircularShift(30, b); b = a; a = temp;
            }

            for (t = 40; t < 60; ++t)
            {
                temp = SHA1CircularShift(5, a) + ((b & c) | (b & d) | (c & d)) + e + W[t] + K[2];
                e = d; d = c; c = SHA1CircularShift(30, b); b = a; a = temp;
            }

            for (t = 60; t < 80; ++t)
            {
                temp = SHA1CircularShift(5, a) + (b ^ c ^ d) + e + W[t] + K[3];
                e = d; d = c; c = SHA1CircularShift(30, b); b = a; a = temp;
            }

            // These additions wrap modulo 2^32, as uint arithmetic does in C#'s default unchecked
            // context.
            context.Intermediate_Hash[0] += a;
            context.Intermediate_Hash[1] += b;
            context.Intermediate_Hash[2] += c;
            context.Intermediate_Hash[3] += d;
            context.Intermediate_Hash[4] += e;

            context.Message_Block_Index = 0;
        }

        /// <summary>
        /// Appends 0x80, then zeros, then the 64-bit bit length big-endian in bytes 56 to 63. Above
        /// index 55 there is no room for 0x80 plus eight length bytes, so an extra block is needed.
        /// For example, a 60-byte tail puts 0x80 at byte 60, compresses, then zero-fills 0 to 55.
        /// For "abc", the length 24 lands as 0x18 in byte 63.
        /// </summary>
        private void SHA1PadMessage()
        {
            if (context.Message_Block_Index > 55)
            {
                context.Message_Block[context.Message_Block_Index++] = 0x80;
                while (context.Message_Block_Index < 64)
                    context.Message_Block[context.Message_Block_Index++] = 0;

                SHA1ProcessMessageBlock();

                while (context.Message_Block_Index < 56)
                    context.Message_Block[context.Message_Block_Index++] = 0;
            }
            else
            {
                context.Message_Block[context.Message_Block_Index++] = 0x80;
                while (context.Message_Block_Index < 56)
                    context.Message_Block[context.Message_Block_Index++] = 0;
            }

            context.Message_Block[56] = (byte)((context.Length_High >> 24) & 0xFF);
            context.Message_Block[57] = (byte)((context.Length_High >> 16) & 0xFF);
            context.Message_Block[58] = (byte)((context.Length_High >> 8) & 0xFF);
            context.Message_Block[59] = (byte)((context.Length_High) & 0xFF);
            context.Message_Block[60] = (byte)((context.Length_Low >> 24) & 0xFF);
            context.Message_Block[61] = (byte)((context.Length_Low >> 16) & 0xFF);
            context.Message_Block[62] = (byte)((context.Length_Low >> 8) & 0xFF);
            context.Message_Block[63] = (byte)((context.Length_Low) & 0xFF);

            SHA1ProcessMessageBlock();
        }

        /// <summary>
        /// Rotates left. The only shifts used here are 1, 5 and 30, so the right shift of 32 - bits
        /// always stays between 2 and 31.
        /// </summary>
        private uint SHA1CircularShift(uint bits, uint word)
        {
            return ((word << (int)bits) | (word >> (32 - (int)bits)));
        }

        /// <summary>
        /// Computed and Corrupted are integer flags. Corrupted is 1 for a length overflow and 3 for
        /// input after the digest is finished.
        /// </summary>
        private class SHA1Context
        {
            public uint[] Intermediate_Hash = new uint[5];
            public uint Length_Low;
            public uint Length_High;
            public int Message_Block_Index;
            public byte[] Message_Block = new byte[64];
            public int Computed;
            public int Corrupted;
        }
    } 

}
