/*
 * Compresses one 16-bit IR frame relative to the previous frame. EncodeData reads the frame's
 * header length, width and height from fixed offsets, then diffs each pixel against previousData
 * in chunks on the thread pool. When every difference fits in a signed byte, it encodes the
 * differences with SpHuffEncoder; otherwise, or when a key frame is forced, it encodes the whole
 * frame with OptVarIntEncoder. The output starts with a type byte and a header written by
 * WriteHeader, and previousData is replaced with the unencoded frame for the next call. Formats
 * other than Phantom_IR_U16 go to NoCompressionEncoder.
 */
namespace Selmetra.Thermography.IRAccess.Utilities
{
    using System.Collections.Generic;
    using System.Threading;

    public class LosslessHighCompressionEncoder
    {
        /// <summary>
        /// The single leading type byte: 0x05 for a key frame, 0x04 for a difference frame.
        /// </summary>
        private const int HeaderSize = 1;

        public static bool CanHandle(DataFormatType dft)
        {
            switch (dft)
            {
                case DataFormatType.Phantom_IR_U16:
                    return true;
                default:
                    return false;
            }
        }

        private static void WriteHeader(ref byte[] data, LosslessHighCompressionStandardHeader header)
        {
            // Byte 0 holds the type byte, so the header starts at byte 1. The 16-bit fields are
            // written little-endian, low byte first.
            data[1] = (byte)header.DataFormatType;
            data[2] = header.KeyFrame;
            data[3] = header.NumOfChunks;
            data[4] = (byte)header.TreeType;
            data[5] = (byte)header.HeaderLength;
            data[6] = (byte)(header.HeaderLength >> 8);
            data[7] = (byte)header.IrWidth;
            data[8] = (byte)(header.IrWidth >> 8);
            data[9] = (byte)header.IrHeight;
            data[10] = (byte)(header.IrHeight >> 8);
        }

        // previousData gets updated after encoding with inputData
        public static unsafe byte[] EncodeData(byte[] inputData, ref byte[] previousData, bool forceKeyFrame, ref bool isKeyFrame, ushort[] tree, StaticHuffmanTree treeType, DataFormatType dataFormatType, byte numOfChunks)
        {
            // The frame counts as a key frame until DiffEncode succeeds. So a forced key frame, an
            // unsupported format and a failed diff all report true.
            isKeyFrame = true;
            var save = inputData;
            var header = new LosslessHighCompressionStandardHeader();
            var totalHeaderSize = HeaderSize;

            switch (dataFormatType)
            {
                case DataFormatType.Phantom_IR_U16:
                    header.DataFormatType = DataFormatType.Phantom_IR_U16;
                    header.KeyFrame = 0x00;
                    header.NumOfChunks = numOfChunks;
                    header.TreeType = treeType;
                    // The frame layout read here: bytes 0-1 hold the header length in bytes, 34-35
                    // the width and 36-37 the height, each little-endian.
                    header.HeaderLength = (ushort)((inputData[1] << 8) + inputData[0]);
                    header.IrWidth = (ushort)((inputData[35] << 8) + inputData[34]);
                    header.IrHeight = (ushort)((inputData[37] << 8) + inputData[36]);
                    totalHeaderSize += sizeof(LosslessHighCompressionStandardHeader);
                    break;
                // This path returns before previousData is updated, so the next frame is diffed
                // against whatever was stored before.
                default:
                    //unsupported type
                    return NoCompressionEncoder.EncodeData(inputData);
            }

            // DiffEncode reads previousData at the same offsets as inputData, so previousData must
            // hold an earlier frame of the same length. Without one, a key frame has to be forced.
            if (forceKeyFrame == false)
            {
                inputData = DiffEncode(inputData, previousData, ref isKeyFrame, header);
            }

            byte[] encodedData;
            if (isKeyFrame)
            {
                // OptVarIntEncoder works on the full 16-bit frame, SpHuffEncoder on the one-byte
                // differences.
                encodedData = OptVarIntEncoder.EncodeData(inputData, header);
            }
            else
            {
                encodedData = SpHuffEncoder.EncodeData(inputData, tree, header);
            }

            var returnData = new byte[totalHeaderSize + encodedData.Length];
            returnData[0] = isKeyFrame ? (byte)0x05 : (byte)0x04;
            // KeyFrame is set only here because DiffEncode decides it; the encoders above saw 0.
            header.KeyFrame = isKeyFrame ? (byte)0x01 : (byte)0x00;
            WriteHeader(ref returnData, header);
            System.Buffer.BlockCopy(encodedData, 0, returnData, totalHeaderSize, encodedData.Length);
            // A copy: callers may refill the same array with the next frame (the IRB sequence
            // import does), which would otherwise make every later delta zero.
            previousData = (byte[])save.Clone();
            return returnData;
        }

        private static unsafe byte[] DiffEncode(byte[] current, byte[] previous, ref bool isKeyFrame, LosslessHighCompressionStandardHeader header)
        {
            fixed (byte* c = current, p = previous)
            {
                // copy unencoded header first
                ushort lenSkipHeader = header.HeaderLength;
                // The header bytes stay raw and each 2-byte pixel shrinks to one byte. For
                // example, a 1000-byte frame with a 200-byte header gives 200 + 800/2 = 600 bytes.
                var delta = new byte[(current.Length + lenSkipHeader) / 2];
                fixed (byte* d = delta)
                {
                    for (var i = 0; i < lenSkipHeader; i++)
                    {
                        d[i] = c[i];
                    }

                    // Chunks are rounded down to an even size so no pixel is split, and the last
                    // chunk takes the rest. For example, 802 pixel bytes in 3 chunks: 267 becomes
                    // 266, and the last chunk gets 802 - 532 = 270.
                    var chunkSize = ((current.Length - lenSkipHeader) / header.NumOfChunks) & ~1;
                    var inList = new List<byte[]>(header.NumOfChunks);
                    var prevList = new List<byte[]>(header.NumOfChunks);
                    var doneEvents = new ManualResetEvent[header.NumOfChunks];
                    var hiResTime = new TimeDelta[header.NumOfChunks];
                    for (var chunk = 0; chunk < header.NumOfChunks - 1; chunk++)
                    {
                        inList.Add(new byte[chunkSize]);
                        System.Array.Copy(current, (chunk * chunkSize) + lenSkipHeader, inList[chunk], 0, chunkSize);
                        prevList.Add(new byte[chunkSize]);
                        System.Array.Copy(previous, (chunk * chunkSize) + lenSkipHeader, prevList[chunk], 0, chunkSize);
                    }

                    var index = (((header.NumOfChunks - 1) * chunkSize) + lenSkipHeader);
                    var length = current.Length - index;

                    inList.Add(new byte[length]);
                    System.Array.Copy(current, index, inList[header.NumOfChunks - 1], 0, length);

                    prevList.Add(new byte[previous.Length - index]);
                    System.Array.Copy(previous, index, prevList[header.NumOfChunks - 1], 0, previous.Length - index);

                    for (var chunk = 0; chunk < header.NumOfChunks; chunk++)
                    {
                        doneEvents[chunk] = new ManualResetEvent(false);
                        var hrt = new TimeDelta(inList[chunk], prevList[chunk], doneEvents[chunk]);
                        hiResTime[chunk] = hrt;
                        // Each chunk is diffed on a thread-pool thread, and WaitAll blocks until
                        // every chunk has signalled. WaitAll accepts at most 64 handles, so more
                        // than 64 chunks makes it throw NotSupportedException.
                        ThreadPool.QueueUserWorkItem(hrt.ThreadPoolCallback, chunk);
                    }

                    var waitHandles = doneEvents;
                    WaitHandle.WaitAll(waitHandles);

                    for (var chunk = 0; chunk < header.NumOfChunks; chunk++)
                    {
                        // One pixel change too large for a byte, in any chunk, makes the whole
                        // frame a key frame. The original frame is returned and isKeyFrame stays
                        // true.
                        if (hiResTime[chunk].Failed)
                        {
                            return current;
                        }
                    }

                    // Chunk results go in chunk order after the raw header, matching the order of
                    // the input.
                    int inserted = lenSkipHeader;
                    for (var chunk = 0; chunk < header.NumOfChunks; chunk++)
                    {
                        System.Array.Copy(
                            hiResTime[chunk].OutData,
                            0,
                            delta,
                            inserted,
                            hiResTime[chunk].OutData.Length);
                        inserted += hiResTime[chunk].OutData.Length;
                    }

                    isKeyFrame = false;
                    return delta;
                }
            }
        }

        /// <summary>
        /// Diffs one chunk of pixels against the same bytes of the previous frame. OutData and
        /// Failed are read only after its event is set.
        /// </summary>
        private class TimeDelta
        {
            private readonly byte[] _current;

            private readonly byte[] _previous;

            private byte[] _outData;

            private bool _failed;

            private ManualResetEvent _doneEvent;

            public bool Failed => _failed;

            public byte[] OutData => _outData;

            public TimeDelta(byte[] current, byte[] previous, ManualResetEvent doneEvent)
            {
                _current = current;
                _previous = previous;
                _doneEvent = doneEvent;
                _outData = null;
            }

            public void ThreadPoolCallback(object threadContext)
            {
                // Runs DiffEncode while OutData is still null, at most twice. The event is then
                // set, after a failure too, so WaitAll can return.
                for (var i = 2; _outData == null && i > 0; i--)
                {
                    DiffEncode();
                }

                _doneEvent.Set();
            }

            private unsafe void DiffEncode()
            {
                fixed (byte* cur = _current, pre = _previous)
                {
                    _failed = false;
                    _outData = new byte[_current.Length / 2];
                    var j = 0;
                    for (var i = 0; i < _current.Length; i += 2)
                    {
                        var previousPixel = (ushort)((pre[i + 1] << 8) + pre[i]);
                        // Pixels are little-endian, and the difference is cut to 16 bits before
                        // the range check. For example, previous 1000 and current 997 give -3,
                        // stored as 0xFD.
                        var tempResult = (short)(((cur[i + 1] << 8) + cur[i]) - previousPixel);

                        // Only differences from -127 to 127 fit. For example, a change from 1000
                        // to 1200 is 200 and fails the chunk at once.
                        if (tempResult >= 128 || tempResult <= -128)
                        {
                            _failed = true;
                            break;
                        }

                        _outData[j] = (byte)(((int)(ushort)((cur[i + 1] << 8) + cur[i]) - previousPixel) & 0xFF);
                        j++;
                    }
                }
            }
        }
    }
}
