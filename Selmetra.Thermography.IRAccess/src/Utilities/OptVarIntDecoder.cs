/*
 * Rebuilds a key frame from a payload laid out as: HeaderLength raw bytes, NumOfChunks 32-bit
 * chunk sizes, one byte giving the values-per-block count, then the chunk bytes. VarInt splits out
 * the chunks and decodes each one on its own task with OVInt. It concatenates the results after a
 * prefix of 16-bit words copied from the raw header bytes. RowDeltaDecodeData then turns each
 * row's deltas back into absolute 16-bit pixels and emits little-endian bytes.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;

namespace Selmetra.Thermography.IRAccess.Utilities {
    public class OptVarIntDecoder {
        /// <summary>
        /// Decodes one chunk, reading its bits most significant first: a 32-bit output byte count
        /// followed by a series of blocks of signed variable-width values.
        /// </summary>
        private class OVInt {
            private byte[] _inData;
            private short[] _outData;

            private ManualResetEvent _doneEvent;

            static readonly byte[] mask = { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };

            private int _width;
            private byte _numPerBlock;

            public short[] OutData {
                get { return _outData; }
            }

            public OVInt(byte[] inputData, byte numPerBlock) {
                _numPerBlock = numPerBlock;
                _inData = inputData;
                _outData = null;
            }

            public void DecodeData() {
                for (var i = 2; _outData == null && i > 0; i--) {
                    Decode();
                }
            }

            private unsafe void Decode() {
                if (_inData.Length < 4) {
                    throw new IndexOutOfRangeException();
                }

                fixed (byte* data = _inData) {
                    // The chunk's first four bytes give its output size in bytes, little-endian,
                    // so bytes 00 02 00 00 mean 512 bytes, or 256 shorts.
                    var outLen = (data[3] << 24) + (data[2] << 16) + (data[1] << 8) + data[0];
                    _outData = new short[outLen / 2];
                    var inByteIndex = 4;
                    var numBits = 0;
                    int numCount = 0;
                    short rad = 0;
                    byte numOfBits = 0;
                    byte numOf1Bits = 0;
                    int numPerBlock = 0;

                    while (numCount < _outData.Length) {
                        rad = 0;
                        numOfBits = 0;

                        // Reads an 8-bit width header. The byte cast keeps rad within 8 bits, so
                        // the result is 0–255.
                        while (numOfBits <= 7) {
                            numOfBits++;
                            rad = (byte)(rad << 1);

                            if (numBits >= 8) {
                                inByteIndex++;
                                numBits = 0;
                            }

                            if (inByteIndex >= _inData.Length) {
                                throw new IndexOutOfRangeException();
                            }

                            if ((data[inByteIndex] & mask[numBits]) > 0) {
                                rad++;
                            }

                            numBits++;
                        }

                        numOf1Bits = (byte)rad;

                        // A width of 255 is an escape: the next 16 raw bits form one value. It
                        // also counts toward numPerBlock, so the following width header yields
                        // that many fewer values. For example, with 4 per block, an escape
                        // followed by a width header gives 3 values at that width.
                        if (numOf1Bits == 255) {
                            rad = 0;
                            numOfBits = 0;

                            while (numOfBits <= 15) {
                                numOfBits++;
                                rad <<= 1;

                                if (numBits >= 8) {
                                    inByteIndex++;
                                    numBits = 0;
                                }

                                if (inByteIndex >= _inData.Length) {
                                    throw new IndexOutOfRangeException();
                                }

                                if ((data[inByteIndex] & mask[numBits]) > 0) {
                                    rad++;
                                }

                                numBits++;
                            }

                            _outData[numCount] = rad;

                            numCount++;
                            numPerBlock++;
                        }
                        else {
                            // Each value is one sign bit followed by width−1 magnitude bits. For
                            // example, width 3 with bits 1 0 1 gives −1, and width 0 or 1 gives 0.
                            // The outer loop only checks the count between blocks, so a block that
                            // overruns the output throws IndexOutOfRangeException.
                            while (numPerBlock < _numPerBlock) {
                                rad = 0;
                                numOfBits = 0;

                                var negative = false;

                                if (numBits >= 8) {
                                    inByteIndex++;
                                    numBits = 0;
                                }

                                if (inByteIndex >= _inData.Length) {
                                    throw new IndexOutOfRangeException();
                                }

                                if ((data[inByteIndex] & mask[numBits]) > 0) {
                                    negative = true;
                                }

                                numBits++;
                                numOfBits++;

                                while (numOfBits < numOf1Bits) {
                                    numOfBits++;
                                    rad <<= 1;

                                    if (numBits >= 8) {
                                        inByteIndex++;
                                        numBits = 0;
                                    }

                                    if (inByteIndex >= _inData.Length) {
                                        throw new IndexOutOfRangeException();
                                    }

                                    if ((data[inByteIndex] & mask[numBits]) > 0) {
                                        rad++;
                                    }

                                    numBits++;
                                }

                                if (negative) rad *= -1;

                                _outData[numCount] = rad;

                                numCount++;
                                numPerBlock++;
                            }

                            // The reset lets the next width header start a full block.
                            numPerBlock = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first HeaderLength/2 shorts are written back verbatim. After that, each row of
        /// IrWidth values starts with an absolute pixel, and the remaining values are deltas added
        /// to a running sum with 16-bit wrap. For example, a row of 100, 3, −5 becomes 100, 103,
        /// 98. With a width of 0 or 1, every value is absolute, and the final row may be shorter
        /// than the width.
        /// </summary>
        private static unsafe byte[] RowDeltaDecodeData(short[] inputData, LosslessHighCompressionStandardHeader header) {
            fixed (short* shortData = inputData) {
                var headerLength = header.HeaderLength;
                var width = header.IrWidth;
                var outData = new byte[inputData.Length * 2];

                // The raw header words must fit in the decoded buffer, or an exception is thrown
                // before anything is written.
                if (headerLength / 2 > inputData.Length) {
                    throw new IndexOutOfRangeException();
                }

                fixed (byte* data = outData) {
                    var outZ = 0;
                    var inZ = 0;

                    for (var i = 0; i < headerLength / 2; i++) {
                        data[outZ] = (byte)shortData[i];
                        outZ++;

                        data[outZ] = (byte)(shortData[i] >> 8);
                        outZ++;
                    }

                    inZ = headerLength / 2;

                    while (inZ < inputData.Length) {
                        var previousPixel = (ushort)shortData[inZ];
                        inZ++;
                        data[outZ] = (byte)previousPixel;
                        outZ++;

                        data[outZ] = (byte)(previousPixel >> 8);
                        outZ++;

                        for (var j = 1; j < width && inZ < inputData.Length; j++) {
                            var delta = shortData[inZ];
                            inZ++;

                            var decodedPixel = (ushort)(previousPixel + delta);
                            data[outZ] = (byte)decodedPixel;
                            outZ++;

                            data[outZ] = (byte)(decodedPixel >> 8);
                            outZ++;

                            previousPixel = decodedPixel;
                        }
                    }

                    return outData;
                }
            }
        }

        public static byte[] DecodeData(byte[] inputData, LosslessHighCompressionStandardHeader header) {
            return RowDeltaDecodeData(VarInt(inputData, header), header);
        }

        /// <summary>
        /// Returns the chunk values as shorts, with the first HeaderLength/2 slots holding the
        /// header bytes re-read as little-endian words.
        /// </summary>
        private static unsafe short[] VarInt(byte[] inputData, LosslessHighCompressionStandardHeader header) {
            fixed (byte* data = inputData) {
                var numBlocks = header.NumOfChunks;

                var headerLen = header.HeaderLength;

                // This check ensures the values-per-block byte after the size table exists.
                if (headerLen + (numBlocks * 4) >= inputData.Length) {
                    throw new IndexOutOfRangeException();
                }

                var removeAdjust = data[headerLen + (numBlocks * 4)];

                var sizes = new int[numBlocks];

                for (var i = 0; i < numBlocks; i++) {
                    // Chunk sizes follow the raw header and are read in the machine's byte order
                    // by BitConverter.
                    sizes[i] = BitConverter.ToInt32(inputData, (i * 4) + headerLen);
                }

                var ovIn = new List<byte[]>(numBlocks);
                var taskList = new Task[numBlocks];
                var ovInt = new OVInt[numBlocks];

                var n = headerLen + (numBlocks * 4) + 1;

                for (var i = 0; i < numBlocks; i++) {
                    ovIn.Add(new byte[sizes[i]]);
                    // A size larger than the remaining input makes Array.Copy throw, and
                    // LosslessHighCompressionDecoder.Decode then returns null.
                    Array.Copy(inputData, n, ovIn[i], 0, sizes[i]);
                    n += sizes[i];
                }

                for (var i = 0; i < numBlocks; i++) {
                    // in2 is a fresh local on each iteration, so each task's lambda captures its
                    // own decoder rather than the last one created.
                    var in2 = new OVInt(ovIn[i], removeAdjust);
                    ovInt[i] = in2;
                    taskList[i] = Task.Factory.StartNew(() => in2.DecodeData());
                }

                // Any chunk failure is rethrown here as an AggregateException after all tasks
                // finish.
                Task.WaitAll(taskList);

                // The header words are counted with integer division before the chunk results are
                // added.
                var outSize = headerLen / 2;
                for (var i = 0; i < numBlocks; i++) {
                    outSize += ovInt[i].OutData.Length;
                }

                var outData = new short[outSize];

                n = headerLen / 2;

                for (var i = 0; i < numBlocks; i++) {
                    Array.Copy(ovInt[i].OutData, 0, outData, n, ovInt[i].OutData.Length);
                    n += ovInt[i].OutData.Length;
                }

                var j = 0;
                var n2 = 0;

                // This step fills the reserved prefix from the input's leading bytes, pairing them
                // little-endian; for example, 0x34, 0x12 become 0x1234.
                while (j < headerLen / 2) {
                    outData[j] = (short)((data[n2 + 1] << 8) + data[n2]);
                    j++;
                    n2 += 2;
                }

                return outData;
            }
        }
    }
}
