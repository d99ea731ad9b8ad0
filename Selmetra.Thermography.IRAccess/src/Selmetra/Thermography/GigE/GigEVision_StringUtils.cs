/*
 * Turns fixed-size character or byte buffers padded with zeros into .NET strings.
 */
namespace Selmetra.Thermography.GigE
{
    using System;

    public class GigEVision_StringUtils
    {
        public static String ZeroFilledCharArrayToString(char[] src)
        {
            int length;
            if (src != null)
            {
                length = 0;
                for (int i = 0; i < src.Length; i++)
                {
                    if (src[i] != 0)
                    {
                        length++;
                    }
                }
                // Keeps the first N characters, where N is the count of non-zero elements. For
                // example, {'A','B',0,0} gives 2 and therefore "AB". A null array gives an empty
                // string.
                return new string(src, 0, length);
            }
            return string.Empty;
        }

        public static String ZeroFilledByteArrayToString(byte[] src)
        {
            if (src != null)
            {
                char[] dst = new char[src.Length];
                int length = 0;
                for (int i = 0; i < src.Length; i++)
                {
                    if (src[i] != 0)
                    {
                        // Each byte is widened directly to a char, so values above 127 become the
                        // matching Latin-1 characters rather than being UTF-8 decoded.
                        dst[i] = (char)src[i];
                        length++;
                    }
                }
                return new string(dst, 0, length);
            }
            return string.Empty;
        }
    }
}
