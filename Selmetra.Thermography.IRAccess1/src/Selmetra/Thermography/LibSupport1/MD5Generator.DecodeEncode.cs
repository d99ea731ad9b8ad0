/*
 * Converts between MD5's little-endian 32-bit words and bytes. Decode and Encode are inverses over
 * whole words.
 */
using System.Runtime.ExceptionServices;
using ClrMarshal;
namespace Selmetra.Thermography.LibSupport1
{
    internal partial class MD5Generator
    {
		private static unsafe void Decode(uint* output, byte* input, uint len)
        {
            unsafe
            {
                if (0 < len)
                {
                    uint i = 0;
                    // The word count is ceil(len / 4); for example, len 64 gives (63 >> 2) + 1 =
                    // 16 words. The outer check makes len 0 do nothing, because the do-while would
                    // otherwise run once.
                    uint stride = (len - 1 >> 2) + 1;
                    do
                    {
                        // Byte 4i is the low byte, so bytes 01 02 03 04 give 0x04030201.
                        output[i] = (uint)input[3 + (int)(i << 2)] << 24 | (uint)input[2 + (int)(i << 2)] << 16 | (uint)input[1 + (int)(i << 2)] << 8 | (uint)input[(int)(i << 2)];
                        ++i;
                    } while (0U < (stride = stride - 1));
                }
            }
        }

		private static unsafe void Encode(byte* output, uint* input, uint len)
        {
            unsafe
            {
                if (0 < len)
                {
                    uint i = 0;
                    uint stride = (len - 1 >> 2) + 1;
                    do
                    {
                        // Each word is written low byte first. For example, len 16 writes 4 words.
                        output[(int)(i << 2)] = (byte)input[i];
                        output[1 + (int)(i << 2)] = (byte)(input[i] >> 8);
                        output[2 + (int)(i << 2)] = (byte)(input[i] >> 16);
                        output[3 + (int)(i << 2)] = (byte)(input[i] >> 24);
                        ++i;
                    } while (0U < (stride = stride - 1));
                }
            }
        }
    }
}
