/*
 * Builds one IR data frame from the raw bytes of a single capture: a required base frame and an
 * optional double-resolution frame. New stores both buffers, and Load infers the sensor size from
 * the base buffer length and decodes a protobuf header from its first row.
 * GetIRDataFrameForSingleFrame later turns the enhanced bytes into pixels if they are present,
 * otherwise the base bytes, and then copies the calibration range, distance reading and palette
 * scaling from the header. Base-frame dimensions must be set before the enhanced pixels are read,
 * because the enhanced size is derived from them.
 */
using System;
using System.IO;

using ProtoBuf;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;


namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class GeminiSingleFrameData : SingleFrameDataProvider
    {

        /// <summary>
        /// Working slot used while a frame is built. It is cleared before the frame is returned.
        /// </summary>
        IRDataFrame_Gemini _dataFrame;

        int _frameWidth;
        int _frameHeight;

        byte[] _rawData_baseFrame;
        byte[] _rawData_EnhancedFrame;
        byte[] _frameHeader;
        /// <summary>
        /// Decoded header, or a default with calibration range 0 when decoding fails. It stays null
        /// when the base length matches no known size.
        /// </summary>
        ATTACHMENT_DATA_VGPB _headerAsAttachment;

        /// <summary>
        /// Byte counts of 16-bit frames: 153600 for 320x240 and 614400 for 640x480. The complete
        /// variants add one header row of width × 2 bytes, giving 154240 and 615680.
        /// </summary>
        const int _FrameSize_320Source = 320 * 240 * 2;
        const int _FrameSize_Complete_320Source = _FrameSize_320Source + 320 * 2;
        const int _FrameSize_640Source = 640 * 480 * 2;
        const int _FrameSize_Complete_640Source = _FrameSize_640Source + 640 * 2;

        public static GeminiSingleFrameData New(byte[] rawData_baseFrame, byte[] rawData_EnhancedFrame)
        {
            GeminiSingleFrameData ret = new GeminiSingleFrameData();
            // Load runs first so that the sensor width and height exist before any enhanced data
            // is interpreted.
            ret.Load(rawData_baseFrame);
            if (rawData_EnhancedFrame != null)
            {
                ret.LoadEnhancedFrame(rawData_EnhancedFrame);
            }
            return ret;
        }

        GeminiSingleFrameData()
        {

        }

        bool Load(byte[] rawData)
        {

            bool fRet = false;

            if (rawData != null)
            {
                _rawData_baseFrame = rawData;

                // The size comes from the buffer length alone. Both the bare and the
                // header-bearing lengths map to the same dimensions.
                switch (_rawData_baseFrame.Length)
                {
                    case (_FrameSize_320Source):
                    case (_FrameSize_Complete_320Source):
                        // 320x240 image
                        _frameWidth = 320;
                        _frameHeight = 240;
                        Load_Frame_header(_rawData_baseFrame, _frameWidth, _frameHeight);
                        break;
                    case (_FrameSize_640Source):
                    case (_FrameSize_Complete_640Source):
                        // 640x480 image
                        _frameWidth = 640;
                        _frameHeight = 480;
                        Load_Frame_header(_rawData_baseFrame, _frameWidth, _frameHeight);
                        break;

                    // An unknown length leaves width and height at 0 and no header is decoded.
                    // Load still reports success, and later pixel reads then produce a zero-sized
                    // array.
                    default:
                        break;
                }


                fRet = true;
            }
            return fRet;
        }


        /// <summary>
        /// Reads the first width × 2 bytes as the header, whether or not the buffer length includes
        /// a separate header row.
        /// </summary>
        bool Load_Frame_header(byte[] rawData, int width, int height)
        {
            bool fRet = false;
            if (rawData != null)
            {
                EndianBinaryReader rdr = new EndianBinaryReader(rawData);
                rdr.LittleEndian = true;

                _frameHeader = rdr.ReadBytes(width * 2);

                //Find end of buffer
                int end_idx = _frameHeader.Length - 1;
                // The loop stops at index 0, so at least one byte is kept even when the whole row
                // is zero.
                for ( ; 0 < end_idx; end_idx--)
                {
                    if (_frameHeader[end_idx] != 0) break;
                }

                // Copies only the bytes up to the last non-zero one, so the zero padding is not
                // handed to the protobuf deserializer.
                byte[] headerBuffer = new byte[end_idx + 1];

                for (int i = 0; i < headerBuffer.Length; i++)
                {
                    headerBuffer[i] = _frameHeader[i];
                }

                MemoryStream headerStream = new MemoryStream(headerBuffer);
                try
                {
                    // Any failure, including a null result or a missing imageInfo, lands in the
                    // catch below through the property access that follows.
                    object protobufObject = ProtoBuf.Serializer.NonGeneric.Deserialize(typeof(ATTACHMENT_DATA_VGPB), headerStream);
                    _headerAsAttachment = protobufObject as ATTACHMENT_DATA_VGPB;
                    // The byte cast keeps only the low 8 bits of the calibration range index.
                    _headerAsAttachment.imageInfo.calRangeIndex = (byte)_headerAsAttachment.imageInfo.calRangeIndex;
                }
                catch (Exception) // fail to load header
                {
                    _headerAsAttachment = new ATTACHMENT_DATA_VGPB();
                    _headerAsAttachment.imageInfo = new THERMAL_IMAGE_INFO_DATA_VGPB();
                    _headerAsAttachment.imageInfo.calRangeIndex = 0;
                }
                // Closing the stream only releases it. The decoded header no longer depends on it.
                headerStream.Close();

                fRet = true;
            }
            return fRet;
        }

        ushort[,] Load_Frame_Pixels(byte[] rawData, int width, int height)
        {
            ushort[,] fRetNew = null;
            if (rawData != null)
            {
                EndianBinaryReader rdr = new EndianBinaryReader(rawData);
                rdr.LittleEndian = true;

                // When the buffer holds the extra header row of width * 2 bytes, reading it here
                // also advances the reader, so pixels start right after it.
                if (rawData.Length >= width * 2 + width * height * 2)
                {
                    _frameHeader = rdr.ReadBytes(width * 2);
                }

                // Pixels are read as little-endian 16-bit values. The array's first dimension is
                // the width and its second the height.
                fRetNew = rdr.ReadUInt16Array(width, height);
            }
            return fRetNew;
        }

        bool LoadEnhancedFrame(byte[] rawData)
        {
            bool fRet = false;
            if (rawData != null)
            {
                _rawData_EnhancedFrame = rawData;

                fRet = true;
            }
            return fRet;
        }


        /// <summary>
        /// Tries double resolution first. For a 320x240 sensor that needs 640 × 480 × 2 = 614400
        /// bytes, and a shorter buffer is read at 320x240 instead.
        /// </summary>
        ushort[,] LoadEnhancedFrame_pixels(byte[] rawData, int sensorWidth, int sensorHeight)
        {
            ushort[,] fRetNew = null;
            if (rawData != null)
            {
                int frameResX = sensorWidth * 2;
                int frameResY = sensorHeight * 2;

                if (rawData.Length < (frameResX * frameResY * 2))
                {
                    frameResX = sensorWidth;
                    frameResY = sensorHeight;
                }

                EndianBinaryReader rdr = new EndianBinaryReader(rawData);
                rdr.LittleEndian = true;

                fRetNew = rdr.ReadUInt16Array(frameResX, frameResY);
            }
            return fRetNew;
        }


        #region Public properties and methods

        /// <summary>
        /// Each call builds a new frame from the stored raw bytes, because the working slot is
        /// emptied before returning. The frame index is only recorded, not used for lookup. Returns
        /// null when neither buffer yields pixels.
        /// </summary>
        public IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {

            if (_dataFrame == null)
            {
                // The enhanced buffer takes priority. It yields null only when no enhanced bytes
                // were given.
                ushort[,] pixelValues_2x = LoadEnhancedFrame_pixels(_rawData_EnhancedFrame, _frameWidth, _frameHeight);
                if (pixelValues_2x != null)
                {
                    _dataFrame = new IRDataFrame_Gemini();

                    _dataFrame._pixelData_UInt16 = pixelValues_2x;
                    _dataFrame.frameIndex = frameIndex;
                    // Dimensions are taken from the array because the enhanced read may have
                    // fallen back to sensor size.
                    _dataFrame.irDataWidth = _dataFrame._pixelData_UInt16.GetLength(0);
                    _dataFrame.irDataHeight = _dataFrame._pixelData_UInt16.GetLength(1);
                }
                else
                {
                    ushort[,] pixelValues = Load_Frame_Pixels(_rawData_baseFrame, _frameWidth, _frameHeight);
                    if (pixelValues != null)
                    {
                        _dataFrame = new IRDataFrame_Gemini();

                        _dataFrame._pixelData_UInt16 = pixelValues;
                        _dataFrame.frameIndex = frameIndex;
                        _dataFrame.irDataWidth = _frameWidth;
                        _dataFrame.irDataHeight = _frameHeight;
                    }
                }

                if (_dataFrame != null)
                {
                    if (_headerAsAttachment != null)
                    {
                        _dataFrame.CalRangeIndex = _headerAsAttachment.imageInfo.calRangeIndex;
                        _dataFrame._distanceReading = _headerAsAttachment.imageInfo.distanceReading;
                        _dataFrame._cameraPaletteScaling = _headerAsAttachment.imageInfo.cameraPaletteScaling;
                    }
                    else
                    {
                        // Without a decoded header, the frame gets calibration range 0 and null
                        // distance and palette scaling.
                        _dataFrame.CalRangeIndex = 0;
                        _dataFrame._distanceReading = null;
                        _dataFrame._cameraPaletteScaling = null;
                    }
                }
            }
            IRDataFrame_Gemini fRet = _dataFrame;
            // Clearing the slot means the caller owns the returned frame, and the next call starts
            // fresh.
            _dataFrame = null;

            return fRet;
        }


        #endregion Public properties and methods
    }
}
