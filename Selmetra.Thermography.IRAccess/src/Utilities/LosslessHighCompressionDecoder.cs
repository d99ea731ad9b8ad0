/*
 * Decodes one frame of the lossless high-compression format. Header fields come from the leading
 * bytes, and the rest is handed to a decoder chosen by the frame type. Key frames go through
 * OptVarIntDecoder and replace previousData. Delta frames are Huffman-decoded by SpHuffDecoder,
 * and each resulting signed byte is added to the matching 16-bit pixel of previousData, which is
 * then replaced. The caller must therefore pass the same previousData reference for consecutive
 * frames, starting with a key frame.
 */
using System;

namespace Selmetra.Thermography.IRAccess.Utilities {
    public class LosslessHighCompressionDecoder {
        private enum VideoFrameType {
            DeltaFrame,
            KeyFrame,
        }

        /// <summary>
        /// Multi-byte fields are little-endian; for example, byte 4 = 0x20 and byte 5 = 0x01 give
        /// HeaderLength 0x0120 = 288. Input shorter than ten bytes throws inside the try, and the
        /// method returns false.
        /// </summary>
        private static unsafe bool ReadHeader(byte[] inputData, DataFormatType dataFormatType, ref LosslessHighCompressionStandardHeader header) {
            try {
                header.DataFormatType = dataFormatType;
                header.KeyFrame = inputData[1];
                header.NumOfChunks = inputData[2];
                header.TreeType = (StaticHuffmanTree)inputData[3];
                header.HeaderLength = (ushort)((inputData[5] << 8) + inputData[4]);
                header.IrWidth = (ushort)((inputData[7] << 8) + inputData[6]);
                header.IrHeight = (ushort)((inputData[9] << 8) + inputData[8]);
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        public static unsafe byte[] Decode(byte[] inputData, ref byte[] previousData, DecodeStaticTree tree) {
            var format = (DataFormatType)inputData[0];

            var header = new LosslessHighCompressionStandardHeader();

            if (!ReadHeader(inputData, format, ref header)) {
                return null;
            }

            // The payload starts after the header struct. HeaderLength marks a raw prefix inside
            // the decoded payload, not the size of this struct.
            var data = new byte[inputData.Length - sizeof(LosslessHighCompressionStandardHeader)];

            Array.Copy(inputData, sizeof(LosslessHighCompressionStandardHeader), data, 0, data.Length);

            try {
                if (header.KeyFrame == (byte)VideoFrameType.KeyFrame) {
                    return DecodeKeyFrameData(data, ref previousData, header);
                }
                else if (header.KeyFrame == (byte)VideoFrameType.DeltaFrame) {
                    return DecodeDeltaData(data, ref previousData, tree, header);
                }
            }
            catch (Exception) {}

            // Reached for a KeyFrame value other than the two known types, or after any exception
            // while decoding; previousData is left unchanged in those cases.
            return null;
        }

        private static byte[] DecodeKeyFrameData(byte[] inputData, ref byte[] previousData, LosslessHighCompressionStandardHeader header) {
            previousData = OptVarIntDecoder.DecodeData(inputData, header);

            return previousData;
        }

        private static unsafe byte[] DecodeDeltaData(byte[] inputData, ref byte[] previousData, DecodeStaticTree tree, LosslessHighCompressionStandardHeader header) {
            inputData = SpHuffDecoder.DecodeData(inputData, tree, header);

            var headerLength = header.HeaderLength;

            // The output size comes from the previous frame, so a delta frame needs previousData
            // from an earlier frame of the same size. A null previousData throws, and Decode
            // returns null.
            var decodedData = new byte[previousData.Length];

            // Each input byte after the header expands to two output bytes. For example,
            // headerLength 4 with 10 input bytes needs 4 + 2 × 6 = 16 output bytes.
            if (headerLength > inputData.Length || headerLength > decodedData.Length
                || (long)headerLength + 2L * (inputData.Length - headerLength) > decodedData.Length) {
                throw new IndexOutOfRangeException();
            }

            fixed (byte* prev = previousData, input = inputData, output = decodedData) {
                for (var i = 0; i < headerLength; i++) {
                    output[i] = input[i];
                }

                var inNum = headerLength;
                var outNum = headerLength;

                while (inNum < inputData.Length) {
                    var val = (sbyte)input[inNum];
                    // A signed byte delta is added to the previous little-endian pixel, and the
                    // result wraps at 16 bits; for example, previous 0x0001 plus delta 0xFE (−2)
                    // gives 0xFFFF.
                    var decodedPixel = (ushort)(((prev[outNum + 1] << 8) + prev[outNum]) + val);
                    output[outNum] = (byte)decodedPixel;
                    output[outNum + 1] = (byte)(decodedPixel >> 8);

                    inNum++;
                    outNum += 2;
                }
            }

            previousData = decodedData;

            return decodedData;
        }
    }
}
