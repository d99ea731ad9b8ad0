using System.Runtime.InteropServices;

namespace Selmetra.Thermography.LibSupport1
{
    // The code table and tree of the Huffman decompressor of compressed Romulus movie frames.
    // The native table reader and decoder did not come with the port, and the stream layout is
    // not known from any writer (011's LegacyIS2 HuffmanDecoder reads a different, Selmetra
    // format: 6-byte code/length/symbol entries and an LSB-first bit stream of 16-bit words).
    // The entry and node layouts below fit the table sizes the constructor allocates (2048
    // entries of 6 bytes, 16384 nodes of 4 bytes); readCodeTable reports failure, so Decode
    // returns -1 and no frame is decoded.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct codeTableEntry_t
    {
        public ushort code;
        public ushort codeLength;
        public ushort symbol;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct huffNode_t
    {
        public short left;
        public short right;
    }

    internal partial class HuffmanDecompressor
    {
        private bool readCodeTable()
        {
            return false;
        }

        private ushort getNextSymbol()
        {
            return 0;
        }
    }
}
