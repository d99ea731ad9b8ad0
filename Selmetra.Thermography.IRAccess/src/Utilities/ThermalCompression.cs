using System;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    #region Huffman Compression

    /// <summary>
    /// Struct for representing a Huffman code table entry.
    /// </summary>
    public struct SelmetraCodeTableEntry
    {
        /// <summary>
        /// The code used by the encoder to represent the symbol.
        /// </summary>
        public ushort Code;
        /// <summary>
        /// The length of the code used to represent the symbol.
        /// </summary>
        public ushort CodeLength;
        /// <summary>
        /// The symbol being represented by the code.
        /// </summary>
        public ushort Symbol;
    }

    /// <summary>
    /// Identifies the algorithm chosen to compress a frame.
    /// </summary>
    public enum CompressionAlgorithm : byte
    {
        /// <summary>
        /// Represents this frame is (variable length) encoded using delta tables. 
        /// </summary>
        HuffmanDecoderFrameDelta = 0,
        /// <summary>
        /// Represents this frame is (variable length) encoded using index tables.
        /// </summary>
        HuffmanDecoderFrameIndex,
        /// <summary>
        /// Represents the frame being a straight copy with no encoding done.
        /// </summary>
        HuffmanUncompressed,
        /// <summary>
        /// Represents that this IR frame is not compressed.
        /// </summary>
        NoCompression,
        /// <summary>
        /// Represents this frame is (losslessly) encoded using prediction-delta and arithmetic coding.
        /// </summary>
        LosslessHighCompressionDelta,
        /// <summary>
        /// Represents this frame is (losslessly) encoded using arithmetic coding.
        /// </summary>
        LosslessHighCompressionKeyFrame
    };

    /// <summary>
    /// Common to all lossless high compression headers.
    /// </summary>
    public enum StaticHuffmanTree : byte
    {
        /// <summary>
        /// Only one static table is defined, so TreeType in a header always names it.
        /// </summary>
        StandardTree = 0
    };


    /// <summary>
    /// Only 16-bit Phantom IR data is defined as a payload format.
    /// </summary>
    public enum DataFormatType : byte
    {
        Phantom_IR_U16 = 0,
    }

    /// <summary>
    /// Field order and sizes set the layout: four byte-sized fields, then three UInt16 fields, 10
    /// bytes in all. Reordering fields changes that layout.
    /// </summary>
    public struct LosslessHighCompressionStandardHeader
    {
        /// <summary>
        /// Stored as a byte because DataFormatType derives from byte.
        /// </summary>
        public DataFormatType DataFormatType;
        /// <summary>
        /// Determine whether it is a key frame. 0x0 for not a key frame 0x1 for a key frame
        /// </summary>
        public byte KeyFrame;
        /// <summary>
        /// How many chunks this frame was divided into for compression
        /// </summary>
        public byte NumOfChunks;
        /// <summary>
        /// Table to use for unchunking
        /// </summary>
        public StaticHuffmanTree TreeType;
        /// <summary>
        /// Header length
        /// </summary>
        public UInt16 HeaderLength;
        /// <summary>
        /// Width of the IR image.
        /// </summary>
        public UInt16 IrWidth;
        /// <summary>
        /// Height of the IR image.
        /// </summary>
        public UInt16 IrHeight;
    };
    #endregion
}
