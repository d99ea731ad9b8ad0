/*
 * Reads infrared frames from a recorded streaming movie file and turns them into energy values
 * corrected for emissivity, background temperature and transmission. GetIRData gets each frame's
 * block position from the frame map in SourceData. It walks back to the nearest key frame, or
 * resumes from a cached frame, and decodes every frame in order up to the requested one, because
 * delta frames depend on the previous decoder state. Decoded byte arrays go into a small cache.
 * SplitData separates the header from the pixel payload, and a frame data provider builds the
 * frame object. The energy methods correct that frame and then crop or rescale it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Streaming;
using Selmetra.Thermography.IRAccess.Utilities;
using Microsoft.Win32;
using static Selmetra.Thermography.IRAccess.Streaming.StreamingHeaderHandler;
using static Selmetra.Thermography.IRAccess.Utilities.LosslessHighCompressionDecoder;
namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class ImageEnergySource_Streaming_IS3 : ImageEnergySource_Common, 
                                                   ImageEnergySource, 
                                                   INotifyPropertyChanged
    {
        #region is3 movie file processing

        #region public static methods
        /// <summary>
        /// Accepts only IRMovie sources whose camera info reports the streaming family and whose
        /// source data holds "MovieFrameData". Every other image type falls through the switch with
        /// false.
        /// </summary>
        public static bool CanHandleThis(ImageTypes imageType,
                                         Dictionary<string, object> sourceData)
        {
            bool rc = false;

            switch (imageType)
            {
                case ImageTypes.VISIBLE_LIGHT_IMAGE:
                    rc = false;
                    break;

                case ImageTypes.IRMovie:
                    var ci = DictionaryBufferHelpers.GetCameraInfo(sourceData);
                    if (ci != null)
                    {
                        if (ci.cameraFamily == TI_FAMILY.TI_FAMILY_STREAMING)
                        {
                            rc = sourceData.ContainsKey("MovieFrameData");
                        }
                    }
                    else
                    {
                        rc = false;
                    }
                    break;
            }

            return rc;
        }

        /// <summary>
        /// sourceData must contain camera info, because its sensor width and height are read
        /// without a null check to size the Huffman decoder.
        /// </summary>
        public static ImageEnergySource_Streaming_IS3 New(string fileName,
                                                          ImageTypes imageType,
                                                          GetControlImageMetaData vlFrameCallback,
                                                          EmissivityBGTempTransmission ebt,
                                                          ref Dictionary<string, object> sourceData)
        {
            var rc = new ImageEnergySource_Streaming_IS3();

            rc.FileName = fileName;
            rc.EBTInfo = ebt;
            rc.VLFrameCallback = vlFrameCallback;
            rc.SourceData = sourceData;

            var ci = DictionaryBufferHelpers.GetCameraInfo(sourceData);
            rc._huffDecoder = new HuffmanDecoder(ci.irSensorWidth, ci.irSensorHeight);
            return rc;
        }
        #endregion // public static methods

        #region public instance methods
        #region low level access methods
        /// <summary>
        /// Decodes the raw bytes for the frame, splits them into header and pixel payload, and lets
        /// a single-frame provider build the frame. The SplitData status is not checked, so the
        /// provider may receive null arrays.
        /// </summary>
        protected IRDataFrame GetIRDataFrameForSingleFrame_TemporaryFunction(int frameIndex)
        {
            IRDataFrame rc = null;

            byte[] irData, irHdr;
            var status = ImageEnergySource_Streaming_IS3.SplitData(GetIRData(frameIndex), out irData, out irHdr);
            var frameDataProvider = StreamingSingleFrameDataProvider.New(irData, irHdr, null);
            rc = frameDataProvider.GetIRDataFrameForSingleFrame(frameIndex);

            return rc;
        }

        /// <summary>
        /// Only reads _frameCache. A decoded frame is not stored there by this method, so each miss
        /// decodes again through GetIRData.
        /// </summary>
        public override IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {
            IRDataFrame rc = null;

            if (!_frameCache.TryGetValue(frameIndex, out rc))
            {
                rc = GetIRDataFrameForSingleFrame_TemporaryFunction(frameIndex);
            }
            return rc;
        }

        /// <summary>
        /// The first two bytes hold the header length, low byte first, and the header follows them.
        /// The rest is the pixel payload. For example, data[0]=0x10 and data[1]=0x00 give a 16-byte
        /// header at offsets 2 to 17, with IR data from offset 18. Returns true only when the
        /// payload is non-empty. Any exception is swallowed and reported as false.
        /// </summary>
        public static bool SplitData(byte[] data,
                                     out byte[] irData,
                                     out byte[] irHdr)
        {
            bool rc = false;

            irData = null;
            irHdr = null;

            if (data != null && data.Length > 2)
            {
                try 

                {
                    var headerSize = (((int)data[1]) << 8) + data[0];
                    if (data.Length > headerSize)
                    {
                        irHdr = new byte[headerSize];
                        Buffer.BlockCopy(data, 2, irHdr, 0, headerSize);

                        int irDataSize = data.Length - (headerSize + 2);
                        if (irDataSize > 0)
                        {
                            irData = new byte[irDataSize];
                            Buffer.BlockCopy(data, headerSize + 2, irData, 0, irDataSize);
                            rc = true;
                        }
                    }
                }
                catch { }
            }
            return rc;
        }
        #endregion // low level access methods
        /// <summary>
        /// Builds a synthetic 640x480 test frame whose values move with frameIndexScaled. The frame
        /// is followed by 640 zero words.
        /// </summary>
        public static byte[] Sample_CreatePData(double frameIndexScaled)
        {
            ////////////////////////////////////////////////////////
            // CPU load test variables ////////////////////////////
            int width = 640;
            int height = 480;
            ////////////////////////////////////////////////////////
            var t0 = Environment.TickCount;
            var ms = new MemoryStream();
            var bw = new EndianBinaryWriter(ms);

            ushort pix;
            ushort[,] irFrame = new ushort[width, height];
            int rawVal;

            // irType is fixed at 3, so the radial-wave case is the one that runs.
            int irType = 3;
            double hpTemp = 100;
            // The array is [640,480], so "cols" takes 480 from dimension 1 and "rows" takes 640
            // from dimension 0.
            double cols = (double)irFrame.GetLength(1);
            double rows = (double)irFrame.GetLength(0);
            double revs = 3;
            double waveScale = 2 * Math.PI;
            // frameIndexScaled is scaled by 100 and added as a phase, so consecutive calls shift
            // the pattern.
            double frames = frameIndexScaled * 100;

            switch (irType)
            {
                case 2:
                    {
                        for (int y = 0; y < irFrame.GetLength(1); y++)
                        {
                            for (int x = 0; x < irFrame.GetLength(0); x++)
                            {
                                // Maps pixel coordinates to the range -3 to 3 and draws a ripple
                                // of sin(d)/d plus 0.6, scaled by 100 and then by 25.
                                float x0 = (-3) + ((x / (float)width) * 6);
                                float y0 = (-3) + ((y / (float)height) * 6);

                                double dist = (x0 * x0) + (y0 * y0);

                                dist = dist + frames;
                                rawVal = (int)(((Math.Sin(dist) / dist) + .6) * 100);

                                rawVal = rawVal * 25;

                                irFrame[x, y] = (ushort)rawVal;
                            }
                        }
                    }
                    break;
                case 3:
                    {
                        int maxT = -1000;
                        int minT = 10000;

                        // Computes one quadrant of 320x240 and mirrors each value into the other
                        // three corners, so the pattern is symmetric about the frame center.
                        for (int r = 0; r < cols / 2; r++)
                        {
                            for (int c = 0; c < rows / 2; c++)
                            {
                                // (sin+1) ranges from 0 to 2; times hpTemp/2 (50) and then 25,
                                // this gives 0 to 2500. At c=r=0 with frameIndexScaled 0,
                                // sin(0)=0, so the value is 1*50*25 = 1250.
                                rawVal = (int)(Math.Abs((Math.Sin((revs * (Math.Sqrt((c * c) + (r * r)) / rows / 2) * waveScale) + frames) + 1) * (hpTemp / 2)) * 25);
                                irFrame[c, r] = (ushort)rawVal;
                                irFrame[((int)rows - c - 1), r] = (ushort)rawVal;
                                irFrame[((int)rows - c - 1), (int)cols - r - 1] = (ushort)rawVal;
                                irFrame[c, (int)cols - r - 1] = (ushort)rawVal;
                                if (rawVal < minT)
                                {
                                    minT = rawVal;
                                }
                                if (rawVal > maxT)
                                {
                                    maxT = rawVal;
                                }
                            }
                        }
                    }
                    break;
            }

            bw.BigEndian = true;      // DON'T CHANGE THIS!!
            bw.Write(irFrame);
            pix = 0;

            ////  Header is 640 zero words...
            for (int r = 0; r < 640; r++)
            {
                bw.Write(pix);
            }

            ////  Get final ByteArray
            var byteArrayOut = ms.ToArray();

            var t1 = Environment.TickCount;
            return byteArrayOut;
        }

        /// <summary>
        /// A frameIndex of -1 is treated as frame 0. If a frame exists but is not a streaming
        /// frame, the code falls through to the default legacy header.
        /// </summary>
        public StreamingHeaderHandler.StreamingHeader GetIRHeader(int frameIndex)
        {
            if (-1 == frameIndex)
            {
                frameIndex = 0;
            }

            var frame = GetIRDataFrameForSingleFrame(frameIndex);
            if (frame != null)
            {
                var streamingFrame = frame as IRDataFrame_Streaming;
                if (streamingFrame != null)
                {
                    return streamingFrame.IrHeader;
                }
            }
            else
            {
                // Field Cal Processing...
                // - access data directly (and quickly) using Streaming Frame Data Provider object...

                var frameDataProvider = StreamingSingleFrameDataProvider.New(GetIRData(frameIndex), null, null);
                if (frameDataProvider != null)
                {
                    return frameDataProvider.StreamingIRHeader;
                }
            }

            // Default header used when the frame is not a streaming frame, or no provider could be
            // created.
            return new StreamingHeader_NonPhantom_Rev1_LegacyData();
        }
        #region energy processing
        /// <summary>
        /// Wraps the single value in a 1x1 array so that the array overload does the correction,
        /// then copies the result back.
        /// </summary>
        private void AdjustForEBT(int calRangeIndex, ref int pixelData, EmissivityBGTempTransmission ebtInfo)
        {
            int[,] pixels = new int[1, 1];
            pixels[0, 0] = pixelData;
            AdjustForEBT(calRangeIndex, ref pixels, ebtInfo);
            pixelData = pixels[0, 0];
        }

        /// <summary>
        /// A null ebtInfo falls back to EBTInfo. calRangeIndex is used directly as a position in
        /// calRangesInfo. The minimum and maximum displayable temperatures are converted to
        /// graybody energies, which bound the correction.
        /// </summary>
        private void AdjustForEBT(int calRangeIndex, ref int[,] pixelData, EmissivityBGTempTransmission ebtInfo)
        {
            if (ebtInfo == null)
            {
                ebtInfo = this.EBTInfo;
            }

            var calData = DictionaryBufferHelpers.GetCalibrationData_Gemini(SourceData);
            var calRangeInfo = calData.calRangesInfo[calRangeIndex];

            float minR = calRangeInfo.minDisplayableTempC;
            float maxR = calRangeInfo.maxDisplayableTempC;
            var minEnergy = ImageTemperatureSource_Gemini.GraybodyEnergyForTemperature(minR, calRangeInfo);
            var maxEnergy = ImageTemperatureSource_Gemini.GraybodyEnergyForTemperature(maxR, calRangeInfo);

            ///////////////////////////////////////////////////////////////////////
            ImageTemperatureSource_Gemini.AdjustForEBT(ref pixelData, ebtInfo, minEnergy, maxEnergy, calRangeInfo);
            ///////////////////////////////////////////////////////////////////////
        }

        /// <summary>
        /// Gets the frame from GetEnergyFrame and always corrects it with _ebtInfo. With
        /// scaledToPIPDimensions set, it upsamples by nearest neighbor to the picture-in-picture
        /// area size from the visible-light metadata. Returns null when there is no energy frame.
        /// </summary>
        public int[,] GetEnergyValues(int frameIndex, bool scaledToPIPDimensions, out int irScaleFactor, out int calRangeIndex)
        {
            int[,] rc = null;

            int[,] pixels = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (pixels != null)
            {
                AdjustForEBT(calRangeIndex, ref pixels, _ebtInfo);

                if (scaledToPIPDimensions)
                {
                    VL_IMAGE_METADATA_VGPB vlFrameData = null;

                    vlFrameData = GetVLDataFrame(frameIndex);

                    rc = PixelUtilities.RescaleUsingNearestNeighbor(pixels, vlFrameData.pipModeAreaWidth, vlFrameData.pipModeAreaHeight);
                }
                else
                {
                    rc = pixels;
                }
            }
            return rc;
        }

        public int[,] GetEnergyValues(int frameIndex, Rectangle region,
                                      EmissivityBGTempTransmission ebtInfo, 
                                      out int irScaleFactor, out int calRangeIndex)
        {
            int[,] rc = null;

            var pixels = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (pixels != null)
            {
                // The ebtInfo argument is used for the correction. A null ebtInfo falls back to
                // the instance EBTInfo.
                AdjustForEBT(calRangeIndex, ref pixels, ebtInfo);

                int[,] energyFrame;

                // Negative width and height together select the whole frame.
                if ((region.Width < 0) && (region.Height < 0))
                {
                    energyFrame = pixels;
                }
                else if ((region.Width == pixels.GetLength(0)) && (region.Height == pixels.GetLength(1)))
                {
                    energyFrame = pixels;
                }
                else if ((region.Width > pixels.GetLength(0)) && (region.Height > pixels.GetLength(1)))
                {
                    energyFrame = PixelUtilities.RescaleUsingNearestNeighbor(pixels, region.Width, region.Height);
                }
                else
                {
                    energyFrame = PixelUtilities.SelectRegion(pixels, region);
                }

                rc = energyFrame;
            }

            return rc;
        }

        /// <summary>
        /// Indexes the frame as [X, Y]. The correction runs only when ebtInfo is non-null; there is
        /// no fallback to EBTInfo here. Returns int.MaxValue when no energy frame exists.
        /// </summary>
        public int GetEnergyValue(int frameIndex, Point p, EmissivityBGTempTransmission ebtInfo, 
                                  out int irScaleFactor, out int calRangeIndex)
        {
            int rc = int.MaxValue;

            var energyFrame = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (energyFrame != null)
            {
                var pixel = energyFrame[((int)p.X), ((int)p.Y)];
                if (ebtInfo != null)
                {
                    AdjustForEBT(calRangeIndex, ref pixel, ebtInfo);
                }
                rc = pixel;
            }

            return rc;
        }

        public void NotifyEBTChanged()
        {
        }
        #endregion // energy processing

        #region field calibration support
        #region raw IR data access methods
        /// <summary>
        /// Returns the decoded bytes for a movie frame, or null if the file cannot be opened. The
        /// file is opened lazily and stays open until CloseIS3Reader. An exact cache hit returns
        /// the cached array itself, not a copy.
        /// </summary>
        public byte[] GetIRData(int movieFrameNumber, int numReadTrys = 3)
        {
            bool bCacheFrameFound = false;
            DateTime t0 = DateTime.Now;

            byte[] IRFrame = null;
            byte[] FrameDataOut = null;

            if (_is3Reader == null)
            {
                try
                {
                    FileStream fs = File.Open(_fileName, FileMode.Open, FileAccess.Read);
                    _is3Reader = new BinaryReader(fs);
                }
                catch (Exception)
                {
                }
            }
            if (_is3Reader != null)
            {

                MatroskaParser mp = new MatroskaParser();

                // Nearest key frame at or before the request; decoding starts there unless a
                // cached frame allows resuming.
                int iIndexFrame = getIRIndexFrameNumber(movieFrameNumber);
                int ilookup = iIndexFrame;
                IRDataInstance irDataItem = _irDataCache.findNearestFrame(movieFrameNumber, iIndexFrame);
                if (irDataItem != null)
                {
                    FrameDataOut = irDataItem.IRData;
                    if (irDataItem.FrameNumber == movieFrameNumber)
                    {
                        bCacheFrameFound = true;
                    }
                    else if (irDataItem.FrameNumber == _lastDecodedFrameNumber)
                    {
                        // Resuming needs _previousData to still hold the state from this cached
                        // frame, so it is only done when that frame was the last one decoded.
                        ilookup = irDataItem.FrameNumber + 1;
                    }
                }
                if (!bCacheFrameFound)
                {
                    // The Huffman decoder writes into FrameDataOut, so the cached array is copied.
                    if (FrameDataOut != null) FrameDataOut = (byte[])FrameDataOut.Clone();
                    // Frames are decoded in ascending order because each delta frame builds on the
                    // state left by the previous one.
                    for (int i = ilookup; i <= movieFrameNumber; i++)
                    {
                        long lBlock = getIRDataBlockPosition(i);
                        // A block position of 0 means none was found. That frame is not
                        // decoded, and the previous frame's data is kept.
                        if (lBlock > 0)
                        {
                            IRFrame = mp.getIRData(_is3Reader, lBlock);
                        }
                        else
                        {
                            continue;
                        }

                        using (var ms = new MemoryStream(IRFrame))
                        using (BinaryReader iStreamReader = new BinaryReader(ms))
                        {
                            iStreamReader.BaseStream.Seek(0, SeekOrigin.Begin);
                            // The first byte of each block selects the compression mode; the
                            // remaining bytes are the payload.
                            CompressionAlgorithm hdMode = (CompressionAlgorithm)iStreamReader.ReadByte();
                            switch (hdMode)
                            {
                                case CompressionAlgorithm.LosslessHighCompressionDelta:
                                case CompressionAlgorithm.LosslessHighCompressionKeyFrame:
                                    {
                                        IRFrame = iStreamReader.ReadBytes(IRFrame.Length - 1);

                                        // _previousData carries the lossless decoder's state
                                        // between frames and is updated by reference.
                                        FrameDataOut = LosslessHighCompressionDecoder.Decode(IRFrame, ref _previousData, this._tree);

                                        break;
                                    }
                                case CompressionAlgorithm.HuffmanDecoderFrameDelta:
                                case CompressionAlgorithm.HuffmanDecoderFrameIndex:
                                case CompressionAlgorithm.HuffmanUncompressed:
                                    {
                                        // The Huffman decoder receives the whole block, including
                                        // the mode byte, and updates FrameDataOut in place from
                                        // the previous frame's contents.
                                        _huffDecoder.decodeHuffmanEncodedData(IRFrame, ref FrameDataOut);
                                        break;
                                    }
                                case CompressionAlgorithm.NoCompression:
                                    {
                                        FrameDataOut = iStreamReader.ReadBytes(IRFrame.Length - 1);
                                        break;
                                    }
                                default:
                                    {
                                        // An unknown mode yields null, so that frame is not
                                        // cached.
                                        FrameDataOut = null;
                                        break;
                                    }
                            }

                            // Recorded even when decoding gave no data; the resume check above
                            // compares against it.
                            _lastDecodedFrameNumber = i;

                            if ((FrameDataOut != null) && (FrameDataOut.Length > 0))
                            {
                                // A copy is cached, so later in-place Huffman decoding cannot
                                // change the cached entry.
                                IRDataInstance fc = new IRDataInstance(i, (byte[])FrameDataOut.Clone());
                                _irDataCache.Enqueue_Override(fc);
                            }
                        }
                    }
                }
            }
            return FrameDataOut;
        }

        /// <summary>
        /// Closes the movie file; the next GetIRData call opens it again.
        /// </summary>
        public void CloseIS3Reader()
        {
            if (_is3Reader != null)
            {
                _is3Reader.Close();
                _is3Reader.Dispose();
                _is3Reader = null;
            }
        }

        /// <summary>
        /// Walks backward from frameNumber to the first entry whose frame type is 1, 2, 3 or 5.
        /// Returns 0 when there is no map, when frameNumber is out of range or negative, or when no
        /// such entry exists. Example: if entries 7 to 4 have another type and entry 3 has type 2,
        /// a request for 7 returns 3.
        /// </summary>
        private int getIRIndexFrameNumber(int frameNumber)
        {
            int iRetFrameNumber = 0;
            FrameMapEntry[] fm = GetFrameMap();
            if (fm != null)
            {
                if (frameNumber < fm.Length)
                {
                    while (frameNumber >= 0)
                    {
                        FrameMapEntry_Implementation fmstr = fm[frameNumber] as FrameMapEntry_Implementation;
                        if (fmstr != null)
                        {
                            if (fmstr.GetFrameType() == 1 || fmstr.GetFrameType() == 2 ||
                                fmstr.GetFrameType() == 3 || fmstr.GetFrameType() == 5) // Generic i frame
                            {
                                iRetFrameNumber = frameNumber;
                                break;

                            }
                        }
                        frameNumber--;
                    }
                }
            }
            return iRetFrameNumber;
        }
        /// <summary>
        /// Returns 0 when the map is missing, the index is past its end, or the entry is not a
        /// FrameMapEntry_Implementation. GetIRData reads 0 as no block.
        /// </summary>
        private long getIRDataBlockPosition(int frameNumber)
        {
            long IRDataBlockPosition = 0;
            FrameMapEntry[] fm = GetFrameMap();
            if (fm != null && frameNumber < fm.Length)
            {
                FrameMapEntry_Implementation fmstr = fm[frameNumber] as FrameMapEntry_Implementation;
                if (fmstr != null)
                {
                    IRDataBlockPosition = fmstr.GetBlockPositionInMKVFile();
                }
            }
            return IRDataBlockPosition;
        }
        /// <summary>
        /// Reads SourceData["MovieFrameData"]["FrameMap"]. Returns null if either key is absent;
        /// the casts throw if the stored values have other types.
        /// </summary>
        public FrameMapEntry[] GetFrameMap()
        {
            FrameMapEntry[] fm = null;
            if (SourceData.ContainsKey("MovieFrameData"))
            {
                var mfd = (Dictionary<string, object>)SourceData["MovieFrameData"];
                if (mfd.ContainsKey("FrameMap"))
                {
                    fm = (FrameMapEntry[])mfd["FrameMap"];
                }
            }
            return fm;
        }
        /// <summary>
        /// Holds copies of decoded frame arrays, so that GetIRData can return repeats directly or
        /// resume decoding.
        /// </summary>
        private IRDataCache _irDataCache = new IRDataCache(maxCachedIRDataItems);
        /// <summary>
        /// Decoding tree passed to every LosslessHighCompressionDecoder.Decode call.
        /// </summary>
        private DecodeStaticTree _tree = new DecodeStaticTree();
        #endregion  //raw IR data access methods
        #endregion // field calibration support
        #endregion // is3 movie handling
        #endregion // public instance methods

        #region private instance
        /// <summary>
        /// IS3Reader configured for MKV input.
        /// </summary>
        private BinaryReader _is3Reader;

        /// <summary>
        /// Max cached ir data items
        /// </summary>
        private const int maxCachedIRDataItems = 20;

        private int _maxFrameIndex = 1;
        #region ProtocolBuffer Helpers
        private uint _irHeight;
        private uint _irWidth;
        private uint _vlHeight;
        private uint _vlWidth;
        #endregion // ProtocolBuffer Helpers

        #region streaming IR Data
        /// <summary>
        /// Created in New with the sensor dimensions from the camera info.
        /// </summary>
        private HuffmanDecoder _huffDecoder;
        /// <summary>
        /// State passed by reference to the lossless decoder and carried from one decoded frame to
        /// the next.
        /// </summary>
        private byte[] _previousData = null; 
        /// <summary>
        /// -1 means nothing has been decoded yet. Otherwise it is the frame that _previousData
        /// reflects, which decides whether a cached frame can be resumed from.
        /// </summary>
        private int _lastDecodedFrameNumber = -1;
        private StreamingSingleFrameDataProvider _frameDataProvider;
        #endregion // streaming IR Data

        #endregion // private instance
    }
}
