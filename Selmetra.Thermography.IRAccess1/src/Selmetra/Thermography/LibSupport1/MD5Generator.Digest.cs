using System;
using ClrMarshal;

namespace Selmetra.Thermography.LibSupport1
{
    // The MD5 message digest (RFC 1321) over the 88-byte context m_ctx: four state words at 0,
    // the bit count at 16 and the 64-byte input block at 24. A context whose first state word is
    // 0 is not generating.
    internal partial class MD5Generator
    {
        public MD5Generator()
        {
            m_ctx = new ByteArrayHandle();
            m_ctx.reset(new byte[MD5_CONTEXT_SIZE]);
        }

        private void ZeroCtx()
        {
            Array.Clear(m_ctx.GetHandle(), 0, (int)MD5_CONTEXT_SIZE);
        }

        public unsafe bool IsGenerating()
        {
            fixed (byte* ctx = m_ctx.GetHandle())
                return ((uint*)ctx)[0] != 0;
        }

        public unsafe void Init()
        {
            ZeroCtx();
            fixed (byte* ctx = m_ctx.GetHandle())
            {
                uint* state = (uint*)ctx;
                state[0] = MD5_MAJIC_STATE_0;
                state[1] = MD5_MAJIC_STATE_1;
                state[2] = MD5_MAJIC_STATE_2;
                state[3] = MD5_MAJIC_STATE_3;
            }
        }

        public unsafe void Update(byte* input, uint inputLen)
        {
            fixed (byte* ctx = m_ctx.GetHandle())
            {
                uint* state = (uint*)ctx;
                uint* count = (uint*)(ctx + 16);
                byte* buffer = ctx + 24;
                uint index = (count[0] >> 3) & 0x3F;
                if ((count[0] += inputLen << 3) < (inputLen << 3))
                    count[1]++;
                count[1] += inputLen >> 29;
                uint partLen = 64 - index;
                uint i = 0;
                if (inputLen >= partLen)
                {
                    Buffer.MemoryCopy(input, buffer + index, partLen, partLen);
                    Transform(state, buffer);
                    for (i = partLen; i + 63 < inputLen; i += 64)
                        Transform(state, input + i);
                    index = 0;
                }
                Buffer.MemoryCopy(input + i, buffer + index, inputLen - i, inputLen - i);
            }
        }

        // Pads, appends the bit count and writes the 16-byte digest; the context is then zeroed.
        public unsafe void Final(byte* digest)
        {
            byte* bits = stackalloc byte[8];
            uint index;
            fixed (byte* ctx = m_ctx.GetHandle())
            {
                Encode(bits, (uint*)(ctx + 16), 8);
                index = (((uint*)(ctx + 16))[0] >> 3) & 0x3F;
            }
            uint padLen = index < 56 ? 56 - index : 120 - index;
            fixed (byte* padding = PADDING)
                Update(padding, padLen);
            Update(bits, 8);
            fixed (byte* ctx = m_ctx.GetHandle())
                Encode(digest, (uint*)ctx, MD5_DIGEST_LENGTH_BYTES);
            ZeroCtx();
        }

        private static uint Rotate(uint x, int n)
        {
            return (x << n) | (x >> (32 - n));
        }

        private static readonly int[] Shifts = { 7, 12, 17, 22, 5, 9, 14, 20, 4, 11, 16, 23, 6, 10, 15, 21 };

        private static unsafe void Transform(uint* state, byte* block)
        {
            uint* x = stackalloc uint[16];
            Decode(x, block, 64);
            uint a = state[0], b = state[1], c = state[2], d = state[3];
            for (int i = 0; i < 64; i++)
            {
                uint f;
                int g;
                if (i < 16) { f = (b & c) | (~b & d); g = i; }
                else if (i < 32) { f = (b & d) | (c & ~d); g = (5 * i + 1) & 15; }
                else if (i < 48) { f = b ^ c ^ d; g = (3 * i + 5) & 15; }
                else { f = c ^ (b | ~d); g = (7 * i) & 15; }
                uint t = (uint)Math.Floor(Math.Abs(Math.Sin(i + 1)) * 4294967296.0);
                uint next = b + Rotate(a + f + t + x[g], Shifts[(i >> 4) * 4 + (i & 3)]);
                a = d;
                d = c;
                c = b;
                b = next;
            }
            state[0] += a;
            state[1] += b;
            state[2] += c;
            state[3] += d;
        }
    }
}
