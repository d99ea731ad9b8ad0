// SelmetraCommXMLList_XSpectraData_Windows/SecondGenProcessing/HuffmanDecoder.cs
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using ProtoBuf;
using System.Collections.Concurrent;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    /**
 * @brief The HuffmanDecoder class transforms a buffer of already huffmn encoded data into a buffer of raw IR data.
 * 
 * As such the class contains the algorithm required for the decompression of the specialized huffman encoded IR data. An instance reuses its 
 * internal buffers for each call of the decode, so one instance should not decode several streams at the same time.
 *
 */
    public class HuffmanDecoder : System.IDisposable
    {
        public enum VideoFrameTypes
        {
            FrameDelta = 0,
            FrameIndex,
            Uncompressed
        };

        private int _codeLookupTableSize;

        private long _errorSizeSamples;

        private SelmetraCodeTableEntry[] _codeTableLookup;
        private GCHandle _tableHandle;

        private ushort[] _errorFrame;

        private ushort[] _rawData;

        private int _frameWidth;
        private int _frameHeight;
         
        //-----------------------
        // constructors and destructors

        /**
         * @brief HuffmanDecoder constructor takes the frame height and width and creates the internal representation of the code table.
         * 
         * @param frameWidth number of pixels per X axis of the IR data
         * @param frameHeight number of pixels per Y axis of the IR data
         */
        public HuffmanDecoder(int frameWidth, int frameHeight)
        {
            _frameWidth = frameWidth;
            _frameHeight = frameHeight;

            _codeLookupTableSize = 65536;
            _errorSizeSamples = _frameWidth * (1 + _frameHeight);

            _codeTableLookup = new SelmetraCodeTableEntry[_codeLookupTableSize];
            _tableHandle = GCHandle.Alloc(_codeLookupTableSize, GCHandleType.Pinned);

            _errorFrame = new ushort[_errorSizeSamples];
            _rawData = new ushort[_errorSizeSamples];
        }

        /**
         * @brief Dispose frees the pinned handle
         */
        public void Dispose()
        {
            if (_tableHandle.IsAllocated)
            {
                _tableHandle.Free();
            }
        }

        //-----------------------
        // public methods

        /**
         * @brief decodeHuffmanEncodedData takes a byte array and deliver the decompressed byte array. If the output array is null a new array is created and output.
         * 
         * @inputData input buffer with huffman encoded data
         * 
         * @outputData output buffer. This buffer should at least be the size needed to hold the IR_streamLength 
         * in order to avoid to have to create a new array. For uncompressed frames it is replaced by the raw data of the input buffer.
         */
        public void decodeHuffmanEncodedData(byte[] inputData, ref byte[] outputData)
        {
            using (MemoryStream ms = new MemoryStream(inputData))
            {
                using (BinaryReader rdr = new BinaryReader(ms))
                {
                    Selmetra.Thermography.IRAccess.Utilities.SelmetraHuffHeader huffHead = Selmetra.Thermography.IRAccess.Utilities.SelmetraHuffHeader.readSelmetraHuffHeader(rdr, 0);
                    if (huffHead == null || ((huffHead.FrameType != (byte)VideoFrameTypes.FrameIndex && huffHead.FrameType != (byte)VideoFrameTypes.FrameDelta && huffHead.FrameType != (byte)VideoFrameTypes.Uncompressed)
                        || ((huffHead.SingletonEntryPresent != 0 && huffHead.SingletonEntryPresent != 1)
                         || (huffHead.CodeTableLength < 0))))
                    {
                        return;
                    }

                    switch (huffHead.FrameType)
                    {
                        case (byte)VideoFrameTypes.FrameDelta:
                        case (byte)VideoFrameTypes.FrameIndex:
                            ushort[] prevRawData = null;
                            if (outputData != null)
                            {
                                prevRawData = new ushort[outputData.Length / 2];
                                Buffer.BlockCopy(outputData, 0, prevRawData, 0, outputData.Length); 
                            }

                            // gather what we need and then proceed to particular step of the compression.
                            if (rdr.BaseStream.Length - rdr.BaseStream.Position < huffHead.CodeTableLength * 2)
                            {
                                throw new Exception("Unknown Frame Type");
                            }

                            long srcDataFilePosition = rdr.BaseStream.Position;

                            ushort minCodeLength = 0;
                            ushort maxCodeLength = 0;

                            buildCodeTableLookup(rdr,
                                srcDataFilePosition,
                                huffHead.CodeTableLength,
                                ref _codeTableLookup,
                                ref minCodeLength,
                                ref maxCodeLength
                            );

                            SelmetraCodeTableEntry singletonPrefix = new SelmetraCodeTableEntry();

                            if (huffHead.SingletonEntryPresent == 1)
                            {
                                long singletonPrefixPosition = srcDataFilePosition + ((long)huffHead.CodeTableLength - 1) * 6;
                                singletonPrefix = readSelmetraCodeTableEntry(rdr, singletonPrefixPosition);
                            }

                            long irDataFilePosition = srcDataFilePosition + (long)huffHead.CodeTableLength * 6;

                            decodeData2(rdr,
                                irDataFilePosition,
                                ref _errorFrame,
                                _errorSizeSamples,
                                srcDataFilePosition,
                                _codeTableLookup,
                                minCodeLength,
                                maxCodeLength,
                                singletonPrefix);

                            if (_errorFrame != null && _errorFrame.Length > 0)
                            {
                                if (huffHead.FrameType == (byte)VideoFrameTypes.FrameDelta)
                                {
                                    unpredict(prevRawData, _errorFrame, _rawData, (int)(_errorSizeSamples));
                                }
                                else
                                {
                                    auto_unpredict(_errorFrame, _rawData, (int)(_errorSizeSamples));
                                }
                            }
                            if (outputData == null)
                            {
                                outputData = new byte[_rawData.Length * sizeof(ushort)];
                            }
                            Buffer.BlockCopy(_rawData, 0, outputData, 0, Math.Min(outputData.Length, _rawData.Length * sizeof(ushort)));

                            break;

                        case (byte)VideoFrameTypes.Uncompressed:
                            rdr.BaseStream.Seek(4, SeekOrigin.Begin);
                            outputData = rdr.ReadBytes(inputData.Length - 4);
                            break;

                        default:
                            throw new Exception("Unknown Frame Type");
                    }
                }
            }
        }

        //-----------------------
        // private methods
        // 
        // the methods below work on the internal variables and split the decompression into its single steps

        /**
         * @brief buildCodeTableLookup fills the internal code lookup table. 
         * 
         * @param reader internal stream reader of the in buffer
         * 
         * @param codeTableFilePosition the position in buffer where the code table starts
         * 
         * @param codeTableSize unsigned short value of the size of the table
         *
         * @param codeTablelookup reference to the internal code table lookup
         *
         * @param minCodeLength value of the min code length in the in buffer
         * 
         * @param maxCodeLength value of the max code length in the in buffer
         */
        private void buildCodeTableLookup(BinaryReader reader,
             long codeTableFilePosition,
             ushort codeTableSize,
             ref SelmetraCodeTableEntry[] codeTableLookup,
             ref ushort minCodeLength,
             ref ushort maxCodeLength
         )
        {
            Selmetra.Thermography.IRAccess.Utilities.SelmetraCodeTableEntry nextTableEntry;

            minCodeLength = UInt16.MaxValue;

            maxCodeLength = 0;

            for (int i = 0; i < _codeLookupTableSize; i++)
            {
                if (65535 != codeTableLookup[i].Code)
                {
                    codeTableLookup[i].Code = 65535;
                    codeTableLookup[i].CodeLength = 0;
                    codeTableLookup[i].Symbol = 0;
                }
            }

            for (ushort i = 0; i < codeTableSize; i++)
            {
                nextTableEntry = readSelmetraCodeTableEntry(reader, reader.BaseStream.Position);

                codeTableLookup[nextTableEntry.Code] = nextTableEntry;

                if (nextTableEntry.CodeLength > maxCodeLength)
                {
                    maxCodeLength = nextTableEntry.CodeLength;
                }

                if (nextTableEntry.CodeLength < minCodeLength)
                {
                    minCodeLength = nextTableEntry.CodeLength;
                }
            }
        }

        /**
         * @brief decodeData decodes the stream within the input buffer. 
         * 
         * @reader internal reader of the in buffer
         * 
         * @dataFilePosition the position in buffer where the date to be decoded starts
         * 
         * @dataSizeSamples the number of words available to decode within the buffer
         *
         * @err_msg output buffer
         *
         * @err_msg_size_samples output buffer max size
         * 
         * @codeTableFilePosition the position in the in buffer where the code table starts
         * 
         * @codeTableLookup reference to the code table to be used for this decode
         *
         * @minCodeLength value of the min code length in the in buffer
         * 
         * @maxCodeLength value of the max code length in the in buffer
         */
        private bool decodeData(BinaryReader reader,
            long dataFilePosition,
            long dataSizeSamples,
            ref ushort[] err_msg, long err_msg_size_samples,
            long codeTableFilePosition,
            ushort[] codeTableLookup,
            ushort minCodeLength,
            ushort maxCodeLength,
            SelmetraCodeTableEntry singletonPrefix)
        {
            UInt32 numBits = 0;
            int numCodedBits = 0;

            long srcWordPosition = dataFilePosition;
            ushort nextWord = 0;

            for (long numSamples = 0; numSamples < err_msg_size_samples; numSamples++)
            {
                if (maxCodeLength > numCodedBits)
                {
                    // Shift code by 16 bits
                    if (dataSizeSamples-- <= 0)
                    {
                        if (numCodedBits > 0)
                        {
                            maxCodeLength = (ushort)numCodedBits;
                        }
                        else
                        {
                            // Unexpected end of message after decoding
                            throw new Exception(string.Format("Unexpected end of message after decoding {0}/{1} samples.", numSamples, err_msg_size_samples));
                        }
                    }
                    try
                    {
                        reader.BaseStream.Seek(srcWordPosition, SeekOrigin.Begin);
                        nextWord = reader.ReadUInt16();
                    }
                    catch
                    { }

                    numBits = numBits | (uint)(nextWord << numCodedBits);

                    numCodedBits += 16;

                    srcWordPosition = reader.BaseStream.Position;
                }

                int p = minCodeLength;
                for (; p <= maxCodeLength; p++)
                {
                    ushort mask = (ushort)~(-1 << p);

                    ushort lookupIndex = (ushort)(numBits & mask);

                    ushort codeTableIndex = codeTableLookup[lookupIndex];

                    if (codeTableIndex != 65535)
                    {
                        // Read next codeword
                        long nextCodeTablePosition = codeTableFilePosition + ((long)codeTableIndex * 6);

                        SelmetraCodeTableEntry entry = readSelmetraCodeTableEntry(reader, nextCodeTablePosition);

                        if (entry.CodeLength == p)
                        {
                            if ((entry.Code == singletonPrefix.Code) && (entry.CodeLength == singletonPrefix.CodeLength) && (entry.Symbol == singletonPrefix.Symbol))
                            {
                                // The next entry is a singleton - skipping the prefix code, the raw 16 bit value follows;
                                numBits = numBits >> p;

                                numCodedBits -= p;

                                if (16 > numCodedBits)
                                {
                                    if (dataSizeSamples-- <= 0)
                                    {
                                        // Unexpected end of message after decoding
                                        throw new Exception(string.Format("Unexpected end of message after decoding {0}/{1} samples (num_coded_bits={2})", numSamples, err_msg_size_samples, numCodedBits));
                                    }
                                    try
                                    {
                                        reader.BaseStream.Seek(srcWordPosition, SeekOrigin.Begin);
                                        nextWord = reader.ReadUInt16();
                                    }
                                    catch
                                    { }

                                    numBits = numBits | (uint)(nextWord << numCodedBits);

                                    numCodedBits += 16;

                                    srcWordPosition = reader.BaseStream.Position;
                                }
                                err_msg[numSamples] = (ushort)(numBits & 0x00ffff);
                                numBits = numBits >> 16;
                                numCodedBits -= 16;
                            }
                            else
                            {
                                err_msg[numSamples] = entry.Symbol;

                                numBits = numBits >> p;  /* Shift nn_bits to remove the bits from the code   */
                                numCodedBits -= p;       /* Decrement the number of valid bits in the buffer */
                            }
                            break;                   /* exit FOR loop to process another symbol          */
                        }
                    }
                }
                if (maxCodeLength < p)
                {
                    // Code not found after decoding
                    throw new Exception(string.Format("Code 0x{0} not found after decoding {1}/{2} samples", numBits, numSamples, err_msg_size_samples));
                }
            }

            return true;
        }

        /**
         * @brief decodeData2 decodes the stream within the input buffer. 
         * 
         * @param reader internal reader of the in buffer
         * 
         * @param irDataFilePosition the position in buffer where the date to be decoded starts
         *
         * @param err_msg output buffer
         *
         * @param err_msg_size_samples buffer size
         * 
         * @param codeTableFilePosition the position in the in buffer where the code table starts
         * 
         * @param codeTableLookup reference to the code table to be used for this decode
         *
         * @param minCodeLength value of the min code length
         * 
         * @param maxCodeLength value of the max code length
         * 
         * @param singletonPrefix code table entry that marks a raw 16 bit value
         */
        private bool decodeData2(BinaryReader reader,
            long irDataFilePosition, ref ushort[] err_msg, long err_msg_size_samples,
            long codeTableFilePosition,
            SelmetraCodeTableEntry[] codeTableLookup,
            ushort minCodeLength,
            ushort maxCodeLength,
            SelmetraCodeTableEntry singletonPrefix)
        {
            ushort nextWord = 0;
            UInt32 numBits = 0;
            int numCodedBits = 0;

            long srcWordPosition = irDataFilePosition;
            for (long numSamples = 0; numSamples < err_msg_size_samples; numSamples++)
            {
                for (int p = minCodeLength; p <= maxCodeLength; p++)
                {
                    if (p > numCodedBits)
                    {
                        try
                        {
                            reader.BaseStream.Seek(srcWordPosition, SeekOrigin.Begin);
                            nextWord = reader.ReadUInt16();
                            srcWordPosition = reader.BaseStream.Position;
                            numBits = numBits | (uint)(nextWord << numCodedBits);
                            numCodedBits += 16;
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(string.Format("Error reading IR data while performing the Huffman decoding of the IR data. Exception message: {0}", ex.Message));
                        }
                    }

                    ushort mask = (ushort)~(-1 << p);

                    ushort lookupIndex = (ushort)(numBits & mask);

                    if (codeTableLookup[lookupIndex].Code != 65535)
                    {
                        SelmetraCodeTableEntry entry = codeTableLookup[lookupIndex];

                        if (entry.CodeLength == p)
                        {
                            if ((entry.Code == singletonPrefix.Code) && (entry.CodeLength == singletonPrefix.CodeLength) && (entry.Symbol == singletonPrefix.Symbol))
                            {
                                // The next entry is a singleton - skipping the prefix code, the raw 16 bit value follows;
                                numBits = numBits >> p;

                                numCodedBits -= p;

                                if (16 > numCodedBits)
                                {
                                    try
                                    {
                                        reader.BaseStream.Seek(srcWordPosition, SeekOrigin.Begin);
                                        nextWord = reader.ReadUInt16();
                                        srcWordPosition = reader.BaseStream.Position;
                                        numBits = numBits | (uint)(nextWord << numCodedBits);
                                        numCodedBits += 16;
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new Exception(string.Format("Error reading IR data while performing the Huffman decoding of the IR data. Exception message: {0}", ex.Message));
                                    }
                                }
                                err_msg[numSamples] = (ushort)(numBits & 0x00ffff);
                                numBits = numBits >> 16;
                                numCodedBits -= 16;
                            }
                            else
                            {
                                err_msg[numSamples] = entry.Symbol;

                                numBits = numBits >> p;  /* Shift nn_bits to remove the bits from the code   */
                                numCodedBits -= p;       /* Decrement the number of valid bits in the buffer */
                            }
                            break;                   /* exit FOR loop to process another symbol          */
                        }
                    }
                }
            }
            return true;
        }

        /**
         * @brief unpredict adds the error frame to the previous frame
         */
        private void unpredict(ushort[] prev, ushort[] err, ushort[] outbuf, int image_size_samples)
        {
            var current = prev;
            for (int i = 0; i < image_size_samples; i++)
            {
                outbuf[i] = (ushort)(err[i] + current[i]);
            }
        }

        /**
         * @brief auto_unpredict accumulates the error frame into the output frame
         */
        private void auto_unpredict(ushort[] err, ushort[] outbuf, int image_size_samples)
        {
            int i;
            ushort val = 0;
            for (i = 0; i < image_size_samples; i++)
            {
                val += (ushort)(err[i]);
                outbuf[i] = val;
            }
        }

        public static SelmetraCodeTableEntry readSelmetraCodeTableEntry(BinaryReader reader, long position)
        {
            SelmetraCodeTableEntry returnSelmetraCodeTableEntry;

            returnSelmetraCodeTableEntry = new SelmetraCodeTableEntry();

            if (position < reader.BaseStream.Length)
            {
                try
                {
                    reader.BaseStream.Seek(position, SeekOrigin.Begin);

                    returnSelmetraCodeTableEntry.Code = reader.ReadUInt16();
                    returnSelmetraCodeTableEntry.CodeLength = reader.ReadUInt16();
                    returnSelmetraCodeTableEntry.Symbol = reader.ReadUInt16();
                }
                catch
                { }
            }

            return returnSelmetraCodeTableEntry;
        }
    }

    public class SelmetraHuffHeader
    {
        public byte FrameType { get; set; }
        public byte SingletonEntryPresent { get; set; }
        public ushort CodeTableLength { get; set; }

        public static SelmetraHuffHeader readSelmetraHuffHeader(BinaryReader reader, long position)
        {
            SelmetraHuffHeader returnSelmetraHuffHeader;

            returnSelmetraHuffHeader = new SelmetraHuffHeader();

            if (position < reader.BaseStream.Length)
            {
                try
                {
                    reader.BaseStream.Seek(position, SeekOrigin.Begin);

                    returnSelmetraHuffHeader.FrameType = reader.ReadByte();
                    returnSelmetraHuffHeader.SingletonEntryPresent = reader.ReadByte();
                    returnSelmetraHuffHeader.CodeTableLength = reader.ReadUInt16();
                }
                catch { }
            }

            return returnSelmetraHuffHeader;
        }
    }

}
