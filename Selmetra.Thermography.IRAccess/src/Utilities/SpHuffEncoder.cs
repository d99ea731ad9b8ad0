/*
 * Encodes the one-byte pixel differences of a non-key frame with a fixed code table. EncodeData
 * splits the bytes into chunks and gives each to an SPHuff worker on the thread pool, then waits
 * for all of them. Each worker looks every byte up in the table from EncodeStaticTree and writes
 * the code through its own BitManager, or a 14-bit escape when the entry is 0xFFFF. The output is
 * each chunk's byte length, then the chunk streams in order.
 */
namespace Selmetra.Thermography.IRAccess.Utilities
{
    using System.Collections.Generic;
    using System.Threading;

    public class SpHuffEncoder
    {
        public static byte[] EncodeData(byte[] inputData, ushort[] tree, LosslessHighCompressionStandardHeader header)
        {
            // Every chunk but the last is Length / NumOfChunks bytes, and the last takes the
            // remainder. For example, 600 bytes in 7 chunks gives six chunks of 85 and one of 90.
            // Chunking starts at byte 0, so header bytes are coded like any other byte.
            var chunkSize = inputData.Length / header.NumOfChunks;
            var inList = new List<byte[]>(header.NumOfChunks);
            var doneEvents = new ManualResetEvent[header.NumOfChunks];
            var threadTrees = new SPHuff[header.NumOfChunks];

            for (var i = 0; i < header.NumOfChunks - 1; i++)
            {
                inList.Add(new byte[chunkSize]);
                System.Array.Copy(inputData, i * chunkSize, inList[i], 0, chunkSize);
            }

            inList.Add(new byte[inputData.Length - ((header.NumOfChunks - 1) * chunkSize)]);
            System.Array.Copy(
                inputData, 
                (header.NumOfChunks - 1) * chunkSize, 
                inList[header.NumOfChunks - 1], 
                0, 
                inputData.Length - ((header.NumOfChunks - 1) * chunkSize));

            for (var i = 0; i < header.NumOfChunks; i++)
            {
                doneEvents[i] = new ManualResetEvent(false);
                var spHuff = new SPHuff(inList[i], tree, doneEvents[i]);
                threadTrees[i] = spHuff;
                // All workers share the tree array and only read from it.
                ThreadPool.QueueUserWorkItem(spHuff.ThreadPoolCallback, i);
            }

            var waitHandles = doneEvents;
            WaitHandle.WaitAll(waitHandles);

            // 4 bytes of little-endian length per chunk; unlike OptVarIntEncoder, there is no
            // block-length byte.
            var lenOutputData = 4 * header.NumOfChunks;
            for (var i = 0; i < header.NumOfChunks; i++)
            {
                lenOutputData += threadTrees[i].OutData.Length;
            }

            var outputData = new byte[lenOutputData];
            for (var i = 0; i < header.NumOfChunks; i++)
            {
                outputData[i * 4] = (byte)threadTrees[i].OutData.Length;
                outputData[(i * 4) + 1] = (byte)(threadTrees[i].OutData.Length >> 8);
                outputData[(i * 4) + 2] = (byte)(threadTrees[i].OutData.Length >> 16);
                outputData[(i * 4) + 3] = (byte)(threadTrees[i].OutData.Length >> 24);
            }

            var startStoringOutData = header.NumOfChunks * 4;
            for (var i = 0; i < header.NumOfChunks; i++)
            {
                System.Buffer.BlockCopy(
                    threadTrees[i].OutData, 
                    0, 
                    outputData, 
                    startStoringOutData, 
                    threadTrees[i].OutData.Length);
                startStoringOutData += threadTrees[i].OutData.Length;
            }

            return outputData;
        }

        private class SPHuff
        {
            private byte[] _inData;

            private byte[] _outData;

            private ManualResetEvent _doneEvent;

            private ushort[] _tree;

            public byte[] OutData => _outData;

            public SPHuff(byte[] inputData, ushort[] tree, ManualResetEvent doneEvent)
            {
                _tree = tree;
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

            private void Encode()
            {
                var br = new BitManager(_inData.Length);

                for (var i = 0; i < _inData.Length; i++)
                {
                    // The byte itself is the table index. A table entry gives the code's bit count
                    // in its high byte and the code in its low byte.
                    ushort val = _tree[_inData[i]];

                    if (val != 0xFFFF)
                    {
                        br.AddValue((byte)(val >> 8), (byte)val);
                    }
                    else
                    {
                        // The escape for bytes with no table code: 14 bits holding 10752 plus the
                        // byte. The maximum, 11007, fits below 16384.
                        br.AddValue(14, (short)(10752 + _inData[i]));
                    }
                }

                _outData = br.GetByteArray();
            }
        }

        /// <summary>
        /// Uses the same most-significant-bit-first packing as OptVarIntEncoder's BitManager, but
        /// with an int buffer and no sign handling.
        /// </summary>
        private class BitManager
        {
            private List<byte> encodedResult;

            private int buffer;

            private int shiftTotal;

            public BitManager(int inputLength)
            {
                // The stream starts with the chunk size in bytes, little-endian, without the
                // doubling OptVarIntEncoder applies.
                encodedResult = new List<byte>(inputLength / 2);

                encodedResult.Add((byte)inputLength);
                encodedResult.Add((byte)(inputLength >> 8));
                encodedResult.Add((byte)(inputLength >> 16));
                encodedResult.Add((byte)(inputLength >> 24));
            }

            public void AddValue(byte length, short value)
            {
                // value must be below 2^length, or its extra high bits spill into earlier codes.
                // With at most 16 bits pending between calls, any length up to 15 keeps the buffer
                // within a positive int.
                this.shiftTotal += length;
                this.buffer <<= length;
                this.buffer += value;

                // Emits the top byte while more than 16 bits are pending, and subtracting op <<
                // shiftTotal clears it from the buffer.
                while (this.shiftTotal > 16)
                {
                    int op = this.buffer;
                    this.shiftTotal -= 8;
                    op >>= this.shiftTotal;

                    this.encodedResult.Add((byte)op);

                    this.buffer -= op << this.shiftTotal;
                }
            }

            public byte[] GetByteArray()
            {
                this.DumpBuffer();

                return this.encodedResult.ToArray();
            }

            private void DumpBuffer()
            {
                while (this.shiftTotal >= 8)
                {
                    int op = this.buffer;
                    this.shiftTotal -= 8;
                    op >>= this.shiftTotal;

                    this.encodedResult.Add((byte)op);

                    this.buffer -= op << this.shiftTotal;
                }

                // A final partial byte is padded with zero bits on the right.
                if (this.shiftTotal > 0)
                {
                    int op = this.buffer;
                    op <<= 8 - this.shiftTotal;

                    this.encodedResult.Add((byte)op);

                    this.buffer = 0;
                }
            }
        }
    }
}
