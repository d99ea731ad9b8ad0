/*
 * Loads a single Phantom IR frame into a 16-bit grid indexed [column, row]. The frame comes either
 * from a temporary file, read through the native wrapper, or from an in-memory block that holds a
 * header followed by pixels. GetIRDataFrameForSingleFrame wraps that grid and the header in one
 * IRDataFrame_Phantom, built on the first request and reused afterwards. Dispose gives back the
 * file reference and disposes the frame, which returns its buffers to the frame class's pools.
 */
using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class PhantomSingleFrameDataProvider : SingleFrameDataProvider, IDisposable
    {
        /// <summary>
        /// Reference taken with AddReference in Load and given back with ReleaseReference in
        /// Dispose.
        /// </summary>
        TemporaryFileProxy _tempFile = null;
        IRDataFrame_Phantom _dataFrame = null;
        /// <summary>
        /// Header as read from the file or the byte block; its width and height size _pixels.
        /// </summary>
        PhantomWrapper.VC_IRB_IRDATA_HEADER_v2 _irHeader;
        ushort[] _irDataArray = null;
        /// <summary>
        /// Grid indexed [width, height] that GetIRDataFrameForSingleFrame hands to the frame.
        /// </summary>
        ushort[,] _pixels = null;
        byte[] _frameHeader;


        /// <summary>
        /// Load's result is not checked. A file that cannot be read gives a provider with no
        /// pixels, whose GetIRDataFrameForSingleFrame returns null.
        /// </summary>
        public static PhantomSingleFrameDataProvider New(TemporaryFileProxy localCopyFile)
        {
            PhantomSingleFrameDataProvider srcProvider = new PhantomSingleFrameDataProvider();
            srcProvider.Load(localCopyFile);
            return srcProvider;
        }

        /// <summary>
        /// Parses the header and pixels straight from frameData, with no temporary file involved.
        /// </summary>
        public static PhantomSingleFrameDataProvider New(byte[] frameData, byte[] extendedFrameData)
        {
            PhantomSingleFrameDataProvider srcProvider = new PhantomSingleFrameDataProvider();
            srcProvider.Load(frameData);
            return srcProvider;
        }

        PhantomSingleFrameDataProvider()
            : base()
        {
        }

        /// <summary>
        /// Gives back the file reference once, nulling it so a repeated call skips it, and disposes
        /// the frame, which pushes its buffers into IRDataFrame_Phantom's shared pools.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (_tempFile != null)
                {
                    _tempFile.ReleaseReference();
                    _tempFile = null;
                }
                if (_dataFrame != null)
                    _dataFrame.Dispose();
                _irDataArray = null;
                _pixels = null;
                _frameHeader = null;
            }
        }

        /// <summary>
        /// Succeeds only when the native length query returns 0, there is IR data, and the returned
        /// array holds at least width * height values.
        /// </summary>
        bool Load(TemporaryFileProxy localCopyFile)
        {
            bool ret = false;
            if (localCopyFile != null)
            {
                _tempFile = localCopyFile.AddReference();

                uint irThumbNailLength = 0, irLength = 0, visLength = 0, audio_length = 0, definitions_length = 0, frame_count = 0;
                int result = PhantomWrapper.IRBW_vc3_irb_get_data_length(_tempFile.Filename, ref irThumbNailLength, ref irLength, ref visLength, ref audio_length, ref definitions_length, ref frame_count);
                if (result == 0 && irLength != 0)
                {
                    System.Text.StringBuilder dmap = new System.Text.StringBuilder();
                    dmap.AppendLine("Filename: " + _tempFile.Filename);
                    dmap.AppendLine("\tIR preview length: " + irThumbNailLength);
                    dmap.AppendLine("\tIR length: " + irLength);
                    dmap.AppendLine("\tVIS length: " + visLength);
                    dmap.AppendLine("\tAudio length: " + audio_length);
                    dmap.AppendLine("\tDefinitions length: " + definitions_length);
                    dmap.AppendLine("\tFrame count: " + frame_count);

                    if (frame_count > 1)
                    {
                        PhantomWrapper.IRBW_vc_irb_get_irdata16(_tempFile.Filename, out _irHeader, out _irDataArray, irLength);
                    }
                    else
                    {
                        PhantomWrapper.IRBW_vc_irb_get_irdata16(_tempFile.Filename, out _irHeader, out _irDataArray, irLength);
                    }
                    // Computed as long so that width times height cannot overflow before the
                    // comparison.
                    long pixelCount = (long)_irHeader.ImgWidth * (long)_irHeader.ImgHeight;
                    if (_irDataArray != null && pixelCount <= _irDataArray.LongLength)
                    {
                        _pixels = new ushort[_irHeader.ImgWidth, _irHeader.ImgHeight];
                        int i = 0;
                        // The native array is read row after row and placed into [column, row]
                        // order. For example, with width 4, element 6 lands at [2, 1].
                        for (int nRow = 0; nRow < _irHeader.ImgHeight; nRow++)
                        {
                            for (int nCol = 0; nCol < _irHeader.ImgWidth; nCol++)
                            {
                                _pixels[nCol, nRow] = _irDataArray[i++];
                            }
                        }
                        ret = true;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// The header struct is built from the first Marshal.SizeOf bytes, copied through unmanaged
        /// memory, and the pixels start right after them. frameData must be at least that long, or
        /// Marshal.Copy throws.
        /// </summary>
        bool Load(byte[] frameData)
        {
            bool ret = false;
            if (frameData != null)
            {
                int szStruct = Marshal.SizeOf(typeof(PhantomWrapper.VC_IRB_IRDATA_HEADER_v2));
                IntPtr unmanagedHeader = Marshal.AllocHGlobal(szStruct);
                Marshal.Copy(frameData, 0, unmanagedHeader, szStruct);
                _irHeader = (PhantomWrapper.VC_IRB_IRDATA_HEADER_v2)PhantomWrapper.ConvertBufferToObject(ref unmanagedHeader, typeof(PhantomWrapper.VC_IRB_IRDATA_HEADER_v2), false);
                Marshal.FreeHGlobal(unmanagedHeader);

                EndianBinaryReader reader = new EndianBinaryReader(frameData);
                // Skips past the header so that the reader starts at the first pixel.
                reader.ReadBytes(szStruct);
                reader.LittleEndian = true;
                _pixels = reader.ReadUInt16Array_FixupTrailingLines(_irHeader.ImgWidth, _irHeader.ImgHeight);

                _tempFile = null;
            }
            return ret;
        }

        /// <summary>
        /// The frame is built on the first call and returned on every later one, so a later
        /// frameIndex has no effect. Null is returned while there are no pixels.
        /// </summary>
        public IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {
            if (_dataFrame == null && _pixels != null)
            {
                // The date is built from year, month and day, then the millisecond count is added;
                // for example, 45000000 ms gives 12:30 that day.
                DateTime frameReceivedTime = new DateTime(_irHeader.Timestamp.year4Digits, (int)_irHeader.Timestamp.month, (int)_irHeader.Timestamp.day);
                frameReceivedTime = frameReceivedTime.AddMilliseconds((double)_irHeader.Timestamp.millisecondsSinceStartOfTheDay);
                _dataFrame = IRDataFrame_Phantom.New(frameIndex, frameReceivedTime, (PhantomWrapper.VC_IRB_IRDATA_HEADER)_irHeader, _pixels);

            }
            return _dataFrame;
        }

        /// <summary>
        /// Converts the stored v2 header every time it is read.
        /// </summary>
        public PhantomWrapper.VC_IRB_IRDATA_HEADER IrbIRHeader
        {
            get { return (PhantomWrapper.VC_IRB_IRDATA_HEADER)_irHeader; }
        }
    }
}
