using System;
using System.Diagnostics;
using System.Text;

// Helpers of the native IS2 reader that the port calls and nothing declared.
namespace Selmetra.Thermography.IS2
{
    internal static class IS2Globals
    {
        // The reader's trace output: the printf-style format with its arguments.
        public static void TraceWrite(string format, object[] args)
        {
            Trace.Write(format + (args != null && args.Length > 0 ? " " + string.Join(" ", args) : ""));
        }
    }

    internal static class ModuleFunctions
    {
        // Writes str as NUL-terminated UTF-16, as Module1.ReadUnicodeString reads it; returns the
        // bytes written, or -1 with err set when it does not fit.
        public static unsafe int CalcMStrEncodedSize(byte* buffer, int bufferLengthBytes, string str, bool lsbFirst, ref int err)
        {
            string s = str ?? string.Empty;
            int size = 2 * (s.Length + 1);
            if (buffer == null || size > bufferLengthBytes)
            {
                err = 122;
                return -1;
            }
            for (int i = 0; i <= s.Length; i++)
            {
                char c = i < s.Length ? s[i] : '\0';
                buffer[2 * i] = (byte)(lsbFirst ? c : c >> 8);
                buffer[2 * i + 1] = (byte)(lsbFirst ? c >> 8 : c);
            }
            err = 0;
            return size;
        }

        public static unsafe int CalcMStrEncodedSize(void* buffer, int bufferLengthBytes, string str, bool lsbFirst, ref int err)
        {
            return CalcMStrEncodedSize((byte*)buffer, bufferLengthBytes, str, lsbFirst, ref err);
        }
    }

    internal enum IRSegStrEnc
    {
        utf16 = 0,
        utf8 = 1,
    }

    internal static class IRRadiometricDataSubstrate
    {
        // Appends str in the given encoding behind a 2-byte byte count; returns the bytes used, or
        // -1 with err set. With truncate a label longer than the buffer holds is cut to fit.
        public static unsafe int LFAE_AppendStringDatumToInBufSegment(void* buffer, int bufferLengthBytes, string str, IRSegStrEnc encoding, bool lsbFirst, bool truncate, ref int err)
        {
            if (buffer == null || bufferLengthBytes < 2)
            {
                err = 87;
                return -1;
            }
            Encoding enc = encoding == IRSegStrEnc.utf8 ? Encoding.UTF8 : (lsbFirst ? Encoding.Unicode : Encoding.BigEndianUnicode);
            byte[] bytes = enc.GetBytes(str ?? string.Empty);
            int count = Math.Min(bytes.Length, 0xffff);
            if (count > bufferLengthBytes - 2)
            {
                if (!truncate)
                {
                    err = 122;
                    return -1;
                }
                count = bufferLengthBytes - 2;
            }
            byte* b = (byte*)buffer;
            b[lsbFirst ? 0 : 1] = (byte)count;
            b[lsbFirst ? 1 : 0] = (byte)(count >> 8);
            for (int i = 0; i < count; i++)
                b[2 + i] = bytes[i];
            err = 0;
            return 2 + count;
        }
    }
}
