/*
 * Undoes the static-tree Huffman coding of a delta frame. The payload starts with NumOfChunks
 * 32-bit chunk sizes followed by the chunks themselves. Each chunk is decoded on its own task by
 * SPHuff, and all tasks read the same tree array from DecodeStaticTree. The decoded chunks are
 * joined in order into one byte array.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selmetra.Thermography.IRAccess.Utilities {
    public class SpHuffDecoder {
        private class SPHuff {
            private byte[] _inData;

            private byte[] _outData;

            /// <summary>
            /// The tree is shared across all chunk tasks and is only read, never written.
            /// </summary>
            private int[,] huffTree;

            public byte[] OutData {
                get { return _outData; }
            }

            public SPHuff(byte[] inputData, int[,] tree) {
                huffTree = tree;
                _inData = inputData;
                _outData = null;
            }

            public void DecodeData() {
                for (var i = 2; _outData == null && i > 0; i--) {
                    Decode();
                }
            }

            private void Decode() {
                // Each chunk begins with its decoded byte count; the bitstream follows from byte
                // 4, most significant bit first.
                var outLen = BitConverter.ToInt32(_inData, 0);
                var outData = new byte[outLen];
                var inByteIndex = 4;
                var numBits = 0;
                var numCount = 0;
                var rad = 0;
                byte numOfBits = 0;

                // Bits are shifted into rad, and from 3 bits onward each prefix is looked up at
                // huffTree[length, bits]. For example, bits 1 1 0 give huffTree[3, 6], which is 0
                // in DecodeStaticTree. A prefix still unmatched at 10 bits indexes past the table
                // and throws, as does reading past the chunk's end.
                while (numCount < outLen) {
                    numOfBits++;
                    rad <<= 1;

                    if (numBits >= 8) {
                        inByteIndex++;
                        numBits = 0;
                    }

                    if ((_inData[inByteIndex] & mask[numBits]) > 0) {
                        rad++;
                    }

                    numBits++;

                    if (numOfBits >= 3) {

                        var value = huffTree[numOfBits, rad];

                        if (value != Int32.MaxValue) {
                            // An escape code: the next 8 bits give the byte directly. For example,
                            // bits 0 0 0 0 0 1 0 1 give 5.
                            if (value == 128) {
                                value = 0;
                                numOfBits = 0;

                                while (numOfBits <= 7) {
                                    numOfBits++;
                                    value = (byte)(value << 1);

                                    if (numBits >= 8) {
                                        inByteIndex++;
                                        numBits = 0;
                                    }

                                    if ((_inData[inByteIndex] & mask[numBits]) > 0) {
                                        value++;
                                    }

                                    numBits++;
                                }

                                outData[numCount] = (byte)value;
                            }
                            else {
                                outData[numCount] = (byte)value;
                            }

                            // Resetting rad and the bit count starts the next code at the current
                            // bit position.
                            rad = 0;
                            numOfBits = 0;
                            numCount++;
                        }
                    }
                }

                _outData = outData;
            }
        }

        static readonly byte[] mask = { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };

        public static byte[] DecodeData(byte[] inputData, DecodeStaticTree tree, LosslessHighCompressionStandardHeader header) {
            var numBlocks = header.NumOfChunks;

            var sizes = new int[numBlocks];

            for (var i = 0; i < numBlocks; i++) {
                // Chunk sizes are read from the start of the input in the machine's byte order, so
                // the chunks begin at NumOfChunks × 4.
                sizes[i] = BitConverter.ToInt32(inputData, i * 4);
            }

            var spIn = new List<byte[]>(numBlocks);
            var taskList = new Task[numBlocks];
            var spHuff = new SPHuff[numBlocks];

            var n = numBlocks * 4;

            for (var i = 0; i < numBlocks; i++) {
                spIn.Add(new byte[sizes[i]]);
                Array.Copy(inputData, n, spIn[i], 0, sizes[i]);
                n += sizes[i];
            }

            for (var i = 0; i < numBlocks; i++) {
                // spH is a fresh local on each iteration, so each task decodes its own chunk.
                var spH = new SPHuff(spIn[i], tree.GetTree());
                spHuff[i] = spH;
                taskList[i] = Task.Factory.StartNew(() => spH.DecodeData());
            }
            // All chunks must finish before the output length can be summed; failures come back as
            // an AggregateException.
            Task.WaitAll(taskList);

            var outLen = 0;

            for (var i = 0; i < numBlocks; i++) {
                outLen += spHuff[i].OutData.Length;
            }

            var output = new byte[outLen];

            n = 0;

            for (var i = 0; i < numBlocks; i++) {
                Buffer.BlockCopy(spHuff[i].OutData, 0, output, n, spHuff[i].OutData.Length);
                n += spHuff[i].OutData.Length;
            }

            return output;
        }
    }
}
