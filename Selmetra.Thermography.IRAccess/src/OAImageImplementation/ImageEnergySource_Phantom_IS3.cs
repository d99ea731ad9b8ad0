/*
 * Reads infrared frames from a recorded IS3 movie and serves them as energy arrays, frame headers
 * and frame objects. CanHandleThis and New pick and build the source from the source-data
 * dictionary, whose MovieFrameData entry carries the frame map. GetIRData is the decoding path: it
 * opens the file on first use, walks the frame map back to the nearest key frame, resumes from the
 * closest cached frame and decodes each following block in order, because delta frames build on
 * the frame before them. The reader, the IR data cache and the delta reference buffer persist
 * between calls, and CloseIS3Reader releases the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class ImageEnergySource_Phantom_IS3 : ImageEnergySource_Common, ImageEnergySource, ImageEnergySource_Phantom
    {
        #region Private Member Vars

        /// <summary>
        /// Opened lazily by GetIRData and kept open across calls, so later frames need no reopen;
        /// CloseIS3Reader closes it and sets it back to null so the next GetIRData opens the file
        /// again.
        /// </summary>
        private BinaryReader _is3Reader = null;
        private const int _maxCachedIRDataItems = 20;
        /// <summary>
        /// Holds up to 20 decoded frames tagged with their movie frame number, so a request near an
        /// earlier one can resume decoding from a cached frame instead of from the key frame.
        /// </summary>
        private IRDataCache _irDataCache = new IRDataCache(_maxCachedIRDataItems);
        /// <summary>
        /// Decoding tree handed to LosslessHighCompressionDecoder for every lossless block; one
        /// instance is reused for the life of the source.
        /// </summary>
        private DecodeStaticTree _tree = new DecodeStaticTree();
        /// <summary>
        /// Built in New from the camera's sensor width and height, and used for every Huffman-coded
        /// block.
        /// </summary>
        private HuffmanDecoder _huffDecoder = null;
        /// <summary>
        /// Reference frame for lossless delta blocks: the decoder takes it by ref, and GetIRData
        /// reseeds it with a copy of a cached frame when decoding resumes from the cache.
        /// </summary>
        private byte[] _previousData = null;
        private int _maxFrameIndex = 1;
        private PhantomSingleFrameDataProvider _frameDataProvider;



        #endregion


        #region ImageEnergySource_Phantom_IS3 New

        /// <summary>
        /// Accepts only IR movie requests from a Phantom camera whose source data has a
        /// MovieFrameData entry; the Realtime source checks the reverse condition for streaming
        /// requests. Every other image type, including visible light, returns false.
        /// </summary>
        public static bool CanHandleThis(ImageTypes imageType, Dictionary<string, Object> sourceData)
        {
            bool canOpenIS2 = false;

           
            switch (imageType)
            {
                case ImageTypes.VISIBLE_LIGHT_IMAGE:
                    {
                        // IS2 files can only contain current IR framegrabs - no video
                        canOpenIS2 = false;
                        break;
                    }
                case ImageTypes.IRMovie:
                    {
                        // check that we have received correct camera info
                        THERMAL_IMAGER_INFO_DATA_GPB camInfo = DictionaryBufferHelpers.GetCameraInfo(sourceData);

                        if (camInfo != null)
                        {
                            if (camInfo.cameraFamily == TI_FAMILY.TI_FAMILY_PHANTOM)
                            {                 
                                    // check whether we have a valid MovieFrameData value
                                    // i.e. whether this is an IS3 file or a live view from the Phantom camera
                                    if (sourceData.ContainsKey("MovieFrameData"))
                                    {
                                        canOpenIS2 = true;
                                    }                             
                            }
                            else
                            {
                                canOpenIS2 = false;
                            }
                        }
                        else
                        {
                            canOpenIS2 = false;
                        }

                        break;
                    }
                    
            }

            return canOpenIS2;
        }

        /// <summary>
        /// camInfo is dereferenced directly for the sensor size, so sourceData must hold camera
        /// info, which CanHandleThis requires before this is called.
        /// </summary>
        public static ImageEnergySource_Phantom_IS3 New(String fileName, ImageTypes imageType,
                                                                   GetControlImageMetaData vlFrameCallback,
                                                                   EmissivityBGTempTransmission ebt,
                                                                   ref Dictionary<String, Object> sourceData)
        {
            ImageEnergySource_Phantom_IS3 emitter = new ImageEnergySource_Phantom_IS3();

            emitter.FileName = fileName;
            emitter.EBTInfo = ebt;
            emitter.VLFrameCallback = vlFrameCallback;
            emitter.SourceData = sourceData;

            THERMAL_IMAGER_INFO_DATA_GPB camInfo = DictionaryBufferHelpers.GetCameraInfo(sourceData);
            emitter._huffDecoder = new HuffmanDecoder(camInfo.irSensorWidth, camInfo.irSensorHeight);

            return emitter;
        }

        #endregion

        #region Overrides of Base Class Methods

        /// <summary>
        /// Decodes the frame's bytes from the file through GetIRData and wraps them in a
        /// single-frame provider to build the frame object.
        /// </summary>
        protected IRDataFrame GetIRDataFrameForSingleFrame_TemporaryFunction(int frameIndex)
        {
            return PhantomSingleFrameDataProvider.New(GetIRData(frameIndex), null).GetIRDataFrameForSingleFrame(frameIndex);
        }

        public Phantom.PhantomWrapper.VC_IRB_IRDATA_HEADER GetIrbIRHeader(int frameIndex)
        {
            // -1 is taken to mean the first frame, index 0.
            if (-1 == frameIndex)
            {
                frameIndex = 0;
            }

            // A frame that exists but is not an IRDataFrame_Phantom falls through to the final
            // null.
            IRDataFrame frame = GetIRDataFrameForSingleFrame(frameIndex);
            if (frame != null)
            {
                IRDataFrame_Phantom phantomFrame = frame as IRDataFrame_Phantom;
                if (phantomFrame != null)
                {
                    return phantomFrame.IrbIRHeader;
                }
            }
            else // If not in Frame Cache
            {
                // Reached only when no frame object was produced; the header is then read from a
                // provider built directly on the decoded bytes.
                PhantomSingleFrameDataProvider dataProvider = PhantomSingleFrameDataProvider.New(GetIRData(frameIndex), null);
                if (dataProvider != null)
                {
                    return dataProvider.IrbIRHeader;
                }
            }

            return null;
        }

        public override IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {
            IRDataFrame frame = null;

            // _frameCache is consulted first; on a miss the frame is decoded from the file, and
            // the result is returned without being stored in _frameCache here.
            if (!_frameCache.TryGetValue(frameIndex, out frame))
            {
                frame = GetIRDataFrameForSingleFrame_TemporaryFunction(frameIndex);
                
            }

            return frame;

        }
        
        /// <summary>
        /// Builds a synthetic 640 by 480 frame of 16-bit values as a big-endian byte buffer, with
        /// the ripple moving as frameIndexScaled changes.
        /// </summary>
        public static byte[] Sample_CreatePData(double frameIndexScaled)
        {
            int cols = 640;
            int rows = 480;

            // create memory output stream
            MemoryStream msOut = new MemoryStream();
            EndianBinaryWriter bwOut = new EndianBinaryWriter(msOut);
            
            ushort[,] pixelData = new ushort[cols, rows];

            int pixelValue = 0;

            // concentric ripple pattern for demo purposes, computed for one quadrant and mirrored into the others
            double amplitude = 100.0;
            double height = pixelData.GetLength(1);
            double width = pixelData.GetLength(0);
            double ringCount = 3.0;
            double twoPi = 2.0 * Math.PI;
            // The phase shifts by 100 radians per unit of frameIndexScaled, so successive scaled
            // indexes move the rings.
            double phase = frameIndexScaled * 100.0;

            for (int y = 0; y < height / 2.0; y++)
            {
                for (int x = 0; x < width / 2.0; x++)
                {
                    // sin(...) + 1 lies in 0..2; times amplitude / 2 gives 0..100, and times 25
                    // gives 0..2500. At x = 0, y = 0 with frameIndexScaled 0 the sine is 0, so the
                    // value is 1 * 50 * 25 = 1250.
                    pixelValue = (int)(Math.Abs((Math.Sin(ringCount * (Math.Sqrt(x * x + y * y) / width / 2.0) * twoPi + phase) + 1.0) * (amplitude / 2.0)) * 25.0);
                    pixelData[x, y] = (ushort)pixelValue;
                    // Each computed pixel is copied to its mirror positions across both axes, so
                    // only x below 320 and y below 240 need computing.
                    pixelData[(int)width - x - 1, y] = (ushort)pixelValue;
                    pixelData[(int)width - x - 1, (int)height - y - 1] = (ushort)pixelValue;
                    pixelData[x, (int)height - y - 1] = (ushort)pixelValue;
                }
            }

            // write bulk image data, requires BigEndian
            bwOut.BigEndian = true;     // set write mode store short in BigEndian
            bwOut.Write(pixelData);

            // Appends 640 zero ushorts after the pixel block; being zero, they come out the same
            // in either byte order.
            for (int i = 0; i < 640; i++)
            {
                ushort pad = 0;
                ((BinaryWriter)bwOut).Write(pad);
            }

            // Extract the buffer
            byte[] pData = msOut.ToArray();

            return pData;
        }

        #endregion

        #region Energy Value Retrieval

        /// <summary>
        /// Fetches the frame through GetEnergyFrame, then, when asked, resizes it by nearest
        /// neighbour to the visible-light picture-in-picture area; GetVLDataFrame must return
        /// metadata for that frame, since its fields are read directly.
        /// </summary>
        public int[,] GetEnergyValues(int frameIndex, bool scaledToPIPDimensions, out int irScaleFactor, out int calRangeIndex)
        {
            int[,] raw = null;
            int[,] cooked = null;

            raw = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (raw != null)
            {
                VL_IMAGE_METADATA_VGPB vlData = null;

                AdjustForEBT(calRangeIndex, ref raw, _ebtInfo);

                if (scaledToPIPDimensions)
                {
                    vlData = GetVLDataFrame(frameIndex);
                    cooked = PixelUtilities.RescaleUsingNearestNeighbor<int>(raw, vlData.pipModeAreaWidth, vlData.pipModeAreaHeight);
                }
                else
                {
                    cooked = raw;
                }
            }

            return cooked;
        }

        public int[,] GetEnergyValues(int frameIndex, Rectangle region, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex)
        {
            int[,] raw = null;
            int[,] cooked = null;

            raw = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (raw != null)
            {
                AdjustForEBT(calRangeIndex, ref raw, _ebtInfo);

                // Whole frame when both sizes are negative or both match the frame; rescale when
                // both exceed it, e.g. a 160 by 120 frame with a 320 by 240 region becomes a 2x
                // nearest-neighbour enlargement; every mixed case, such as only the width larger,
                // goes to SelectRegion.
                if (region.Width < 0 && region.Height < 0)
                {
                    // No cropping required
                    cooked = raw;
                }
                else if (region.Width == raw.GetLength(0) && region.Height == raw.GetLength(1))
                {
                    // No cropping required
                    cooked = raw;
                }
                else if (region.Width > raw.GetLength(0) && region.Height > raw.GetLength(1))
                {
                    // Rescale whole data to produce BLIR effect
                    cooked = PixelUtilities.RescaleUsingNearestNeighbor<int>(raw, region.Width, region.Height);
                }
                else
                {
                    // Select a region of the original data
                    cooked = PixelUtilities.SelectRegion(raw, region);
                }
            }

            return cooked;
        }

        /// <summary>
        /// Returns int.MaxValue when no frame is available; p indexes the array as [x, y], so a
        /// point outside the frame throws IndexOutOfRangeException. The EBT step is skipped when
        /// ebtInfo is null.
        /// </summary>
        public int GetEnergyValue(int frameIndex, Point p, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex)
        {
            int energyValue = int.MaxValue;

            int[,] data = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (data != null)
            {
                int rawEnergyValue = data[p.X, p.Y];
                if (ebtInfo != null)
                {
                    AdjustForEBT(calRangeIndex, ref rawEnergyValue, ebtInfo);
                }

                energyValue = rawEnergyValue;
            }

            return energyValue;
        }

        private void AdjustForEBT(int calRangeIndex, ref int pixelData, EmissivityBGTempTransmission ebtInfo)
        {
        }

        private void AdjustForEBT(int calRangeIndex, ref int[,] pixelData, EmissivityBGTempTransmission ebtInfo)
        {
        }
        
        #endregion

        public void NotifyEBTChanged()
        {
        }

        #region Access IRData From IS3 File

        /// <summary>
        /// Returns the decoded bytes of one movie frame, or null when the file cannot be opened,
        /// among other cases such as a block with an unknown compression type.
        /// </summary>
        public byte[] GetIRData(int movieFrameNumber)
        {
            bool frameFound = false;
            byte[] irData = null;
            byte[] originalIRData = null;
            
            int numTries = 40;

            // The pre-decrement gives 39 open attempts, 250 ms apart, so a file that cannot yet be
            // opened is retried for up to about 9.75 s before giving up.
            while (_is3Reader == null && (--numTries) > 0)
            {
                try
                {
                    _is3Reader = new BinaryReader(File.Open(FileName, FileMode.Open, FileAccess.Read));
                }
                catch (Exception /* e */)
                {
                    System.Threading.Thread.Sleep(250);
                }
            }
            
            if (_is3Reader != null)
            {
                MatroskaParser parser = new MatroskaParser();

                // Decoding must start at the nearest key frame at or before the target, because
                // delta frames only describe changes from the previous frame.
                int irIndexFrameNumber = getIRIndexFrameNumber(movieFrameNumber);
                int startLoop = irIndexFrameNumber;

                IRDataInstance cachedItem = _irDataCache.findNearestFrame(movieFrameNumber, irIndexFrameNumber);
                // An exact cache hit is returned as is; otherwise decoding resumes after the
                // cached frame, with _previousData reseeded from a copy so the cache entry stays
                // unchanged. Example: target 7, key frame 4 and cached frame 5 decode only 6 and
                // 7; with no cache hit, 4 through 7 are decoded.
                if (cachedItem != null)
                {
                    originalIRData = cachedItem.IRData;
                    if (cachedItem.FrameNumber == movieFrameNumber)
                    {
                        frameFound = true;
                    }
                    else
                    {
                        startLoop = cachedItem.FrameNumber + 1;
                        _previousData = (byte[])cachedItem.IRData.Clone();
                    }
                }

                if (frameFound == false)
                {
                    // The Huffman decoder writes into originalIRData, so the cached array is copied.
                    if (originalIRData != null) originalIRData = (byte[])originalIRData.Clone();
                    // Each iteration applies one block on top of the previous result, so blocks
                    // are decoded in ascending order up to and including the target.
                    for (int i = startLoop; i <= movieFrameNumber; i++)
                    {
                        long blockPosition = getIRDataBlockPosition(i);

                        // A frame without a block is not decoded; the previous frame's data is kept.
                        if (blockPosition > 0)
                        {
                            irData = parser.getIRData(_is3Reader, blockPosition);
                        }
                        else
                        {
                            continue;
                        }

                        using (MemoryStream ms = new MemoryStream(irData))
                        using (BinaryReader br = new BinaryReader(ms))
                        {
                            br.BaseStream.Seek(0, SeekOrigin.Begin);
                            // The first byte of each block names its compression algorithm.
                            CompressionAlgorithm compAlg = (CompressionAlgorithm)br.ReadByte();

                            switch (compAlg)
                            {
                                case CompressionAlgorithm.LosslessHighCompressionDelta:
                                case CompressionAlgorithm.LosslessHighCompressionKeyFrame:

                                    // Lossless blocks drop the header byte; the decoder updates
                                    // _previousData by ref so the next delta block builds on this
                                    // one.
                                    irData = br.ReadBytes(irData.Length - 1);
                                    originalIRData = LosslessHighCompressionDecoder.Decode(irData, ref _previousData, _tree);
                                    break;

                                case CompressionAlgorithm.HuffmanDecoderFrameDelta:
                                case CompressionAlgorithm.HuffmanDecoderFrameIndex:
                                case CompressionAlgorithm.HuffmanUncompressed:

                                    // The Huffman decoder gets the whole block, header byte
                                    // included, and writes its output into originalIRData.
                                    _huffDecoder.decodeHuffmanEncodedData(irData, ref originalIRData);
                                    break;

                                case CompressionAlgorithm.NoCompression:

                                    // Uncompressed blocks are simply the bytes after the header
                                    // byte.
                                    originalIRData = br.ReadBytes(irData.Length - 1);
                                    break;

                                default:
                                    {
                                        originalIRData = null;
                                        break;
                                    }
                            }
                        }
                        

                        // Each decoded frame is cached as a copy, so later decoding into
                        // originalIRData cannot alter the cached bytes; empty or null results are
                        // not cached.
                        if (originalIRData != null && originalIRData.Length > 0)
                        {
                            var cacheItem = new IRDataInstance(i, (byte[])originalIRData.Clone());
                            _irDataCache.Enqueue_Override(cacheItem);
                        }
                    }
                }
            }

            return originalIRData;
        }
        
        /// <summary>
        /// Resetting the field to null lets a later GetIRData call open the file again.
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
        /// Walks back from frameNumber to the closest frame whose type is one of the four key
        /// types; returns 0 when the map is missing, the number is past its end, or no key frame is
        /// found. Example: types key, delta, delta, key, delta and frame 4 give 3.
        /// </summary>
        private int getIRIndexFrameNumber(int frameNumber)
        {
            int irFrameNumber = 0;

            FrameMapEntry[] frameMap = GetFrameMap();

            if (frameMap != null && frameNumber < frameMap.Length)
            {
                while (frameNumber >= 0)
                {
                    FrameMapEntry_Implementation entry = frameMap[frameNumber] as FrameMapEntry_Implementation;
                    if (entry != null)
                    {
                        if (entry.GetFrameType() == (int)CompressionAlgorithm.HuffmanDecoderFrameIndex ||
                            entry.GetFrameType() == (int)CompressionAlgorithm.HuffmanUncompressed ||
                            entry.GetFrameType() == (int)CompressionAlgorithm.NoCompression ||
                            entry.GetFrameType() == (int)CompressionAlgorithm.LosslessHighCompressionKeyFrame)
                        {
                            irFrameNumber = frameNumber;
                            break;
                        }
                    }

                    frameNumber--;
                }
            }

            return irFrameNumber;
        }

        /// <summary>
        /// 0 means no block: it is returned when the map is missing, the index is past its end or
        /// the entry is not a FrameMapEntry_Implementation, and GetIRData skips such frames.
        /// </summary>
        private long getIRDataBlockPosition(int frameNumber)
        {
            long blockPosition = 0;

            FrameMapEntry[] frameMap = GetFrameMap();

            if (frameMap != null && frameNumber < frameMap.Length)
            {
                FrameMapEntry_Implementation entry = frameMap[frameNumber] as FrameMapEntry_Implementation;

                if (entry != null)
                {
                    blockPosition = entry.GetBlockPositionInMKVFile();
                }
            }

            return blockPosition;
        }

        /// <summary>
        /// The map sits under SourceData["MovieFrameData"]["FrameMap"] and is null when either key
        /// is missing. It is looked up afresh on each call, including once per frame in the
        /// decoding loop.
        /// </summary>
        public FrameMapEntry[] GetFrameMap()
        {
            FrameMapEntry[] frameMap = null;

            if (SourceData.ContainsKey("MovieFrameData"))
            {
                Dictionary<string, Object> movieFrameData = (Dictionary<string, Object>)SourceData["MovieFrameData"];
                if (movieFrameData.ContainsKey("FrameMap"))
                {
                    frameMap = (FrameMapEntry[])movieFrameData["FrameMap"];
                }
            }

            return frameMap;
        }
        #endregion
        
    }
}
