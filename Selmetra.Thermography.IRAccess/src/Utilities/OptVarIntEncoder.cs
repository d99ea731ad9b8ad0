/*
 * Encodes a full frame using only its own data. RowDeltaEncodeData keeps the header bytes and runs
 * one RowDelta worker per chunk of pixel bytes, whose results fill a short array. VarInt then
 * splits that array into chunks of whole rows. An OVInt worker per chunk packs each row as a
 * 16-bit reference value followed by blocks of sign-magnitude values, each block in the fewest
 * bits it needs. Both stages fan chunks out to the thread pool, wait for all of them and join the
 * results in chunk order. The output is the raw header, the per-chunk lengths, the block length,
 * then the chunk bit streams.
 */
namespace Selmetra.Thermography.IRAccess.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public partial class OptVarIntEncoder
    {
        private static unsafe short[] RowDeltaEncodeData(byte[] inputData, LosslessHighCompressionStandardHeader header)
        {
            fixed (byte* inData = inputData)
            {
                var lenSkipHeader = header.HeaderLength;
                var irWidth = header.IrWidth;
                var irHeight = header.IrHeight;

                // One short for every two input bytes.
                var delta = new short[inputData.Length / 2];

                var counterOut = 0;
                var counterIn = 0;
                // Header bytes are packed two per short, little-endian. VarInt unpacks the first
                // lenSkipHeader/2 shorts back into bytes, and chunk results written from index
                // lenSkipHeader/2 onward fill the rest.
                while (counterOut < lenSkipHeader)
                {
                    delta[counterOut] = (short)((inData[counterIn + 1] << 8) + inData[counterIn]);
                    counterOut++;
                    counterIn += 2;
                }

                // Bytes per chunk before the last. For example, 640 x 480 in 4 chunks gives 614400
                // / 4 = 153600 bytes, or 120 rows. The last chunk takes everything from its start
                // to the end of the input.
                var chunkSize = (irHeight * irWidth * 2) / header.NumOfChunks;
                var inList = new List<byte[]>(header.NumOfChunks);
                var doneEvents = new ManualResetEvent[header.NumOfChunks];
                var hiResTime = new RowDelta[header.NumOfChunks];

                for (var i = 0; i < header.NumOfChunks - 1; i++)
                {
                    inList.Add(new byte[chunkSize]);
                    System.Array.Copy(inputData, i * chunkSize + lenSkipHeader, inList[i], 0, chunkSize);
                }

                var index = (((header.NumOfChunks - 1) * chunkSize) + lenSkipHeader);
                var length = inputData.Length - index;
                inList.Add(new byte[length]);
                System.Array.Copy(inputData, index, inList[header.NumOfChunks - 1], 0, length);

                for (var i = 0; i < header.NumOfChunks; i++)
                {
                    doneEvents[i] = new ManualResetEvent(false);
                    var hrt = new RowDelta(inList[i], irWidth, doneEvents[i]);
                    hiResTime[i] = hrt;
                    ThreadPool.QueueUserWorkItem(hrt.ThreadPoolCallback, i);
                }

                var waitHandles = doneEvents;
                // Blocks until every RowDelta has set its event.
                WaitHandle.WaitAll(waitHandles);

                var inserted = lenSkipHeader / 2;
                for (var i = 0; i < header.NumOfChunks; i++)
                {
                    System.Array.Copy(hiResTime[i].OutData, 0, delta, inserted, hiResTime[i].OutData.Length);
                    inserted += hiResTime[i].OutData.Length;
                }

                return delta;
            }
        }

        public static byte[] EncodeData(byte[] inputData, LosslessHighCompressionStandardHeader header)
        {
            // The RowDelta pass must finish before VarInt runs, since VarInt reads the header back
            // from the short array it returns.
            return VarInt(RowDeltaEncodeData(inputData, header), header);
        }

        private static unsafe byte[] VarInt(short[] delta, LosslessHighCompressionStandardHeader header)
        {
            fixed (short* input = delta)
            {
                var lenSkipHeader = header.HeaderLength;
                var irWidth = header.IrWidth;
                var irHeight = header.IrHeight;

                var inCounter = lenSkipHeader / 2;

                // shifter is the smallest power of two from 4 upward that brings the width below
                // 255. width / shifter becomes the block length, which must fit in a byte. Width
                // 640 gives 160; width 1024 gives 256 at shifter 4, so it moves to 8 and gives
                // 128.
                ushort shifter = 4;
                while (irWidth / shifter >= 255)
                {
                    shifter *= 2;
                }

                var rowEncoding = (byte)(irWidth / shifter);

                // Rows per chunk. When the height does not divide evenly, a tenth of the height is
                // used instead. For example, 512 rows in 3 chunks gives 51 rows to each chunk but
                // the last, which takes all remaining rows. Multiplying by the width turns rows
                // into a count of shorts, so every chunk but the last holds whole rows.
                var chunkSize = irHeight / header.NumOfChunks;
                if (irHeight % header.NumOfChunks != 0)
                {
                    chunkSize = irHeight / 10;
                }
                
                chunkSize *= irWidth;

                var inList = new List<short[]>(header.NumOfChunks);
                var doneEvents = new ManualResetEvent[header.NumOfChunks];
                var hiResTime = new OVInt[header.NumOfChunks];

                for (var i = 0; i < header.NumOfChunks - 1; i++)
                {
                    inList.Add(new short[chunkSize]);
                    System.Array.Copy(delta, i * chunkSize + (lenSkipHeader / 2), inList[i], 0, chunkSize);
                }

                var index = (((header.NumOfChunks - 1) * chunkSize) + (lenSkipHeader / 2));
                inList.Add(new short[delta.Length - index]);
                System.Array.Copy(delta, index, inList[header.NumOfChunks - 1], 0, delta.Length - index);

                for (var i = 0; i < header.NumOfChunks; i++)
                {
                    doneEvents[i] = new ManualResetEvent(false);
                    // Every OVInt gets the same width and block length, and the block length is
                    // written once into the output below.
                    var hrt = new OVInt(inList[i], irWidth, rowEncoding, doneEvents[i]);
                    hiResTime[i] = hrt;
                    ThreadPool.QueueUserWorkItem(hrt.ThreadPoolCallback, i);
                }

                var waitHandles = doneEvents;
                WaitHandle.WaitAll(waitHandles);

                // 4 bytes for each chunk length plus 1 byte for the block length.
                var encodedData = 4 * header.NumOfChunks + 1;
                for (var i = 0; i < header.NumOfChunks; i++)
                {
                    encodedData += hiResTime[i].OutData.Length;
                }

                var serializedData = new byte[encodedData];
                for (var i = 0; i < header.NumOfChunks; i++)
                {
                    // Chunk lengths are little-endian and in chunk order, so a reader can find the
                    // start of each chunk's stream.
                    serializedData[i * 4] = (byte)hiResTime[i].OutData.Length;
                    serializedData[i * 4 + 1] = (byte)(hiResTime[i].OutData.Length >> 8);
                    serializedData[i * 4 + 2] = (byte)(hiResTime[i].OutData.Length >> 16);
                    serializedData[i * 4 + 3] = (byte)(hiResTime[i].OutData.Length >> 24);
                }

                serializedData[header.NumOfChunks * 4] = rowEncoding;
                var inserted = (header.NumOfChunks * 4) + 1;
                for (var i = 0; i < header.NumOfChunks; i++)
                {
                    System.Array.Copy(hiResTime[i].OutData, 0, serializedData, inserted, hiResTime[i].OutData.Length);
                    inserted += hiResTime[i].OutData.Length;
                }

                var headerData = new byte[encodedData + lenSkipHeader];

                inCounter = 0;
                for (var i = 0; i < lenSkipHeader; i += 2)
                {
                    // The header goes back out as raw bytes, taken from the shorts that
                    // RowDeltaEncodeData packed.
                    headerData[i] = (byte)input[inCounter];
                    headerData[i + 1] = (byte)(input[inCounter] >> 8);
                    inCounter++;
                }

                // Final layout: raw header, chunk lengths, block length byte, then the chunk
                // streams.
                System.Array.Copy(serializedData, 0, headerData, lenSkipHeader, serializedData.Length);

                return headerData;
            }
        }

        private partial class RowDelta
        {
            private byte[] _inData;

            private short[] _outData;

            private ManualResetEvent _doneEvent;

            private int _width;

            public short[] OutData => _outData;

            public RowDelta(byte[] inputData, int width, ManualResetEvent doneEvent)
            {
                _width = width;
                _inData = inputData;
                _doneEvent = doneEvent;
                _outData = null;
            }

            /// <summary>
            /// Calls DiffEncode at most twice while OutData is still null, then sets the event so
            /// WaitAll in RowDeltaEncodeData can return.
            /// </summary>
            public void ThreadPoolCallback(object threadContext)
            {
                for (var i = 2; _outData == null && i > 0; i--)
                {
                    DiffEncode();
                }

                _doneEvent.Set();
            }
        }

        private class OVInt
        {            
            private short[] _inData;

            private byte[] _outData;

            private ManualResetEvent _doneEvent;

            private int _width;

            /// <summary>
            /// Values per block: the rowEncoding byte from VarInt.
            /// </summary>
            private byte _numPerBlock;

            public byte[] OutData => _outData;

            public OVInt(short[] inputData, int width, byte numPerBlock, ManualResetEvent doneEvent)
            {
                _numPerBlock = numPerBlock;

                _width = width;
                _inData = inputData;
                _doneEvent = doneEvent;
                _outData = null;
            }

            public void ThreadPoolCallback(object threadContext)
            {
                for (var i = 2; _outData == null && i > 0; i--)
                {
                    Encode();
                }

                _doneEvent.Set();
            }

            private unsafe void Encode()
            {
                fixed (short* input = _inData)
                {
                    var br = new BitManager(_inData.Length, _numPerBlock);

                    var rowCounter = 0;
                    var lineCounter = 0;
                    short countPerBlock = 0;
                    // Each row starts with a reference value, and its other width - 1 values go
                    // out in blocks of _numPerBlock. The reference counts toward the first block,
                    // so with width 640 and 160 per block the blocks hold 159, 160, 160 and 160
                    // values, with none left over. The chunk must hold whole rows, since values
                    // are read through a pointer up to the row's end.
                    while (rowCounter < _inData.Length)
                    {   
                        br.AddRefValue(input[rowCounter]);
                        rowCounter++;
                        lineCounter++;
                        countPerBlock++;

                        while (lineCounter < _width)
                        {
                            br.AddValue(input[rowCounter]);

                            rowCounter++;
                            lineCounter++;
                            countPerBlock++;

                            if (countPerBlock >= _numPerBlock)
                            {
                                countPerBlock = 0;
                                br.ProcessBlock();
                            }
                        }

                        // A partly filled block at the end of a row is flushed, so no block
                        // crosses rows.
                        if (countPerBlock != 0)
                        {
                            br.ProcessBlock();
                        }

                        countPerBlock = 0;
                        lineCounter = 0;
                    }

                    _outData = br.GetByteArray();
                }
            }
        }

        /// <summary>
        /// Packs values into a byte list, most significant bit first, keeping at most 16 pending
        /// bits in buffer between calls.
        /// </summary>
        private class BitManager
        {
            private List<byte> encodedResult;

            private List<short> tempList;

            private long buffer;

            private int shiftTotal;

            private byte numberOfValues;

            /// <summary>
            /// bitReq[n] is the largest magnitude n bits can hold with one sign bit, 2^(n-1) - 1;
            /// for example, 7 for 4 bits.
            /// </summary>
            private static int[] bitReq = { 0, 0, 1, 3, 7, 15, 31, 63, 127, 255, 511, 1023, 2047, 4095, 8191, 16383, 32767, 65535 };

            /// <summary>
            /// Bit width of the block being collected. It starts at 1 and AddValue grows it.
            /// </summary>
            private byte lowestNumBits = 1;

            private byte _blockLength = 1;

            public BitManager(int inputLength, byte blockLength)
            {
                _blockLength = blockLength;

                encodedResult = new List<byte>(inputLength);
                tempList = new List<short>(blockLength);

                // The stream begins with the chunk size in bytes, little-endian: two bytes per
                // short.
                inputLength *= 2;

                encodedResult.Add((byte)inputLength);
                encodedResult.Add((byte)(inputLength >> 8));
                encodedResult.Add((byte)(inputLength >> 16));
                encodedResult.Add((byte)(inputLength >> 24));
            }

            public void AddValue(short value)
            {
                // Widens the block until every value fits. For 3, -5, 0, the width goes 1, 2, 3
                // for the 3, then 4 for the -5. Math.Abs throws OverflowException for
                // short.MinValue.
                while (Math.Abs(value) > bitReq[lowestNumBits])
                {
                    lowestNumBits++;
                }

                tempList.Add(value);
            }

            public void ProcessBlock()
            {
                // An 8-bit width prefix, then each value in that width. At width 4, the values 3,
                // -5, 0 become 0011, 1101, 0000.
                ProccessValue(8, lowestNumBits, false);

                foreach (var z in tempList)
                {
                    var value = z;
                    ProccessValue(lowestNumBits, value, value < 0);
                }

                lowestNumBits = 1;
                tempList = new List<short>(_blockLength);
            }

            public void AddRefValue(short value)
            {
                // An 8-bit 0xFF marker, then the 16-bit value. Block widths stay at 16 or below,
                // so the marker cannot be read as a width.
                ProccessValue(8, 0xFF, false);
                ProccessValue(16, value, false);
            }

            /// <summary>
            /// Adds 16 bits into encoding STream, ignoring the negative flag
            /// </summary>
            public void AddHeaderValue(short value)
            {
                ProccessValue(16, value, false);
            }

            private void ProccessValue(byte length, short value, bool isNeg)
            {
                if (isNeg)
                {
                    // Sign-magnitude: the top bit of the field marks a negative and the lower bits
                    // hold the magnitude. For example, -5 in 4 bits is 8 + 5 = 13.
                    value = (short)(((1 << (length - 1))) + Math.Abs(value));
                }

                shiftTotal += length;
                buffer <<= length;

                if (value >= 0)
                {
                    buffer += value;
                }
                else
                {
                    // A negative reaching this point can only be a reference or header value, and
                    // it is added as its 16-bit two's-complement pattern.
                    buffer += (ushort)value;
                }

                // While more than 16 bits are pending, bytes are emitted from the top. For
                // example, 12 pending plus 8 new is 20, so one byte goes out and 12 bits stay.
                // Subtracting op << shiftTotal clears the emitted bits.
                while (shiftTotal > 16)
                {
                    long op = buffer;
                    shiftTotal -= 8;
                    op >>= shiftTotal;

                    encodedResult.Add((byte)op);

                    buffer -= op << shiftTotal;
                }
            }

            public byte[] GetByteArray()
            {
                DumpBuffer();

                return encodedResult.ToArray();
            }

            /// <summary>
            /// Emits all whole bytes, then pads a final partial byte with zero bits on the right.
            /// GetByteArray calls it once, at the end.
            /// </summary>
            private void DumpBuffer()
            {
                while (shiftTotal >= 8)
                {
                    long op = buffer;
                    shiftTotal -= 8;
                    op >>= shiftTotal;

                    encodedResult.Add((byte)op);

                    buffer -= op << shiftTotal;
                }

                if (shiftTotal > 0)
                {
                    long op = buffer;
                    op <<= 8 - shiftTotal;

                    encodedResult.Add((byte)op);

                    buffer = 0;
                }
            }
        }
    }
}
