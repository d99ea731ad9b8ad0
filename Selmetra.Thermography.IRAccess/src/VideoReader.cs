using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.Streaming;

namespace Selmetra.Thermography.IRAccess
{
    public class VideoReader : IDisposable
    {
        private MatroskaParser _matroskaParser;
        private BinaryReader _is3Reader = null;
        string _filename = string.Empty;

        FileStream _fileStream = null;
        Dictionary<int, object> _trackNumbers = null;
        Dictionary<int, FrameMapEntry_Implementation[]> _allFrameMaps = null;

        HuffmanDecoder _huffDecoder = null;
        DecodeStaticTree _decoderTree = new DecodeStaticTree();

        private Dictionary<int, IRDataCache> _irDataCache = new Dictionary<int, IRDataCache>();
        /* IR image is 320x240 X 2 bytes = 150K bytes + uncompressed MetaData + Overhead ~ 300Kb -*/
        /* Compressed Huffman data is a fluctuating packet size - created caches for data and rendered Bitmap above. */
        /* 20 Cached frames ~6Mb (+ difference and packet compression + overhead)  */
        /* Thermal Pro caches up to 2 seconds @ 8fps camera rate internally */
        private const int _maxCachedIRDataItems = 20;

        private IRDataCache GetDataCacheForTrack(int trackID)
        {
            IRDataCache irCache = null;
            if (!_irDataCache.TryGetValue(trackID, out irCache))
            {
                irCache = new IRDataCache(_maxCachedIRDataItems);
                _irDataCache.Add(trackID, irCache);
            }

            return irCache;
        }

        public bool IsMatroska { get; private set; }

        public MatroskaParser MatroskaParser
        {
            get
            {
                return _matroskaParser;
            }
            set
            {
                _matroskaParser = value;
            }
        }

        public VideoReader(string filename)
        {
            _matroskaParser = new MatroskaParser();
            MatroskaParser.MatroskaFileTypes mkvType = _matroskaParser.MatroskaFileType(filename);
            if (mkvType != MatroskaParser.MatroskaFileTypes.NotMatroska)
            {
                IsMatroska = true;
                _filename = filename;
                _fileStream = File.Open(_filename, FileMode.Open, FileAccess.Read);
                _is3Reader = new BinaryReader(_fileStream);
            }
        }

        ~VideoReader()
        {
            Dispose(true);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (_fileStream != null)
                _fileStream.Dispose();
            _fileStream = null;

            if (_is3Reader != null)
                _is3Reader.Dispose();
            _is3Reader = null;

            if (_huffDecoder != null)
                _huffDecoder.Dispose();
            _huffDecoder = null;

            if (_decoderTree != null)
                _decoderTree.Dispose();
            _decoderTree = null;
        }

        /* application level logic needs to deal with video codecs from different manufacturers */
        private void InitializeOpenH264Library(Int32 pixelWidth, Int32 pixelHeight, Int32 fps, float keyFrameInterval)
        {
        }



        /// <summary>
        /// 
        /// First in the signature is the VL (Visible Light) 
        /// and the second one is the IR (Infrared).
        /// 
        /// The latest SPROP parameter must be for both VL and IR, of course, there is no reason 
        /// that each both track of IR and LV to have a several combinations of other SPROP parameter.
        /// 
        /// Sample: a=rtpmap:96 VP8/90000
        /// A=FMTP:203 FILEFORMAT=VP80/CODECPRIVATE=000200505F56503830 SPROP-B=-1,248,120,-1,120/FILEFORMAT=V_UNCOMPRESSED/CODECPRIVATE=000000000002000A1800010020000000000000000002/WIDTH=320/HEIGHT=240/DEPTH=16/SPROP-B=-1,-1,0,0,115200
        /// 
        /// 000200505F56503830                                  =  \x00\x02PV80
        /// 000000000002000A1800010020000000000000000002        =  Don't know what it is -different lengths
        /// 
        /// </summary>
        /// <param name="trackIndex"></param>
        /// <param name="frameID"></param>
        /// <returns></returns>
        public System.Drawing.Bitmap ReadVLFrame(int trackIndex, int frameID)
        {
            return null;
        }


        /* Helper class to return all private tracks*/

        public Dictionary<int, object> GetTrackNumbers()
        {
            if (_trackNumbers == null)
            {
                _trackNumbers = _matroskaParser.GetAllTrackNumbers(_is3Reader);

                /* Get size of IR frame to initialize the decoder all tracks should have an 
                 * "Enabled" attribute set to "1" at a minimum
                 * https://matroska.org/technical/specs/index.html?highlight=tracktimestampscale#TrackEntry
                 */

                var dic = _trackNumbers[_trackNumbers.Keys.Min()] as Dictionary<string, string>;
                if (dic != null)
                {
                    string widthText = dic["FrameWidth"]; 
                    string heightText = dic["FrameHeight"];
                    int width;
                    int.TryParse(widthText, out width);
                    int height;
                    int.TryParse(heightText, out height);

                    _huffDecoder = new HuffmanDecoder(width, height);
                }
            }

            return _trackNumbers;
        }



        public Dictionary<int, FrameMapEntry_Implementation[]> GetAllFrameMaps(List<int> trackNumbers)
        {
            if (_allFrameMaps == null)
            {
                /* All Frame Maps in file */
                _allFrameMaps = _matroskaParser.GetAllFrameMaps(_is3Reader, trackNumbers);
            }

            /* Return filtered Frame Maps by Track Number */
            Dictionary<int, FrameMapEntry_Implementation[]> filteredFrames = new Dictionary<int, FrameMapEntry_Implementation[]>();


            if (_allFrameMaps != null)
            {
                foreach (int trackNumber in trackNumbers)
                {
                    FrameMapEntry_Implementation[] frameMaps = null;

                    /* If the map is found, add the track number and the single index list to the dictionary */
                    if (_allFrameMaps.TryGetValue(trackNumber, out frameMaps) == true)
                        filteredFrames.Add(trackNumber, frameMaps);
                }
            }

            return filteredFrames;
        }

        string GetIndexValue(string key, object o)
        {
            Dictionary<string, string> h = o as Dictionary<string, string>;
            if (h != null)
            {
                string value = h[key];
                return value;
            }
            return string.Empty;
        }


        /* Decode visible light H.264 or JPEG stream or composite IR MKV stream */
        /* frameNumber - means return the decoded data of frameNumber.  All IR frames must be decompressed from a root key frame */

        /* A few complications with Matroska decoding - while for basic FFMpeg.exe seek we can use body byte offsets to seek a block frame,
         * we do not have that option if the user needs to decompress a sequence of Huffman or related IR data image data containing
         * any one of the following three Flavors of Huffman.
         * UNCOMPRESSED_DIFFERENCE    == 1  == UncompressedDifferenceUncompressedData
         * UNCOMPRESSED_INDEX         == 2  == UncompressedDifferenceUncompressedData
         * UNCOMPRESSED               == 3  == 
         * 
         * cache any previous decompressed (I)stream and uncompressed (P)stream frame(s) but this introduces complications with
         * long running datasets - the amount of cache has to be relatively deep to avoid decompressing from (I)stream root of the GOP each frame time.
         * 
         * Default cache will hold 20 uncompressed frames. IR Data is big - 320x240 X 2bytes = 153,600 bytes.
         * 
         * ~3Mb of uncompressed IR data.
         * 
         */
        public object ReadFrameOfData(int trackIndex, int frameNumber, bool decode)
        {
            object result = null;

            if (_allFrameMaps.ContainsKey(trackIndex))
            {
                FrameMapEntry_Implementation[] list = _allFrameMaps[trackIndex];
                if (frameNumber >= 0 && frameNumber < list.Length)
                {
                    byte[] data = _matroskaParser.GetFrameData(_is3Reader, list[frameNumber].GetBlockPositionInMKVFile());
                    if (!decode)
                    {
                        result = data;
                    }
                    else
                    {
                        string codecSpecifier = GetIndexValue("CodecID", _trackNumbers[trackIndex]);

                        if (codecSpecifier.StartsWith("V_MPEG4/ISO/AVC") == true)
                        {
                            /* Determine its a Key frame, need a little work for managing cache */
                            result = data;
                        }
                        else if (codecSpecifier.StartsWith("V_SELMETRA_VL0/JPEG", StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            /* Part of codec is definited in attrbutes file */
                            MemoryStream ms = new System.IO.MemoryStream(data);
                            var image = System.Drawing.Image.FromStream(ms);
                            if (image != null)
                                result = image;
                            else
                                result = data;

                        }
                        else if (codecSpecifier.StartsWith("V_SELMETRA_IR") == true && codecSpecifier.Contains("/HUFF") == true)
                        { /* Huffman */
                            bool cached = false;

                            /* Container for either new key frame data or existing key frame data from cache */
                            byte[] irFrameData = null;
                            byte[] decodedIRData = null;

                            /* Need to check if need to decode (or resume at a found I frame position) from origin adding one frame of difference
                             * to Huffman and adds to cache for most recently decompressed frame - since this can be computation intensive per frame transition.
                             * 
                             * When a frame set is decoded first position is generally used a key frame with no difference, when multiple frames are stacked
                             * the codec is used to add difference one image frame will be constructed "difference to preceding frame".  uncompress GOP
                             * for first and intermittent frames 0 to keyframe instance.  */

                            /* Cache is "R" and "I" {R = Difference (P-frame), I = {I-frame} } 
                             * Where R stands for residual, and I for intra */
                            int keyframeIndex = getIRIndexFrameNumber(trackIndex, frameNumber);
                            int nextDifferenceFrameIndex = keyframeIndex;

                            /* Only cache one previous decoded frame , frame rate 9Hz  ~ ((uint)image width * image height * 2bytes) / (8x1024x1024) a bit under 0.5Mbps*/
                            IRDataInstance cachedIrData = GetDataCacheForTrack(trackIndex).findNearestFrame(frameNumber, keyframeIndex);
                            if (cachedIrData != null)
                            {
                                /* Get a current cached image */
                                decodedIRData = cachedIrData.IRData;

                                /* Already cached - use the expensive copy if requested - most data can be confined to a readonly frame image buffer */
                                if (cachedIrData.FrameNumber == frameNumber)
                                {
                                    cached = true;
                                }
                                else
                                {
                                    nextDifferenceFrameIndex = cachedIrData.FrameNumber + 1;
                                }
                            }

                            /* Decompress to the current requested frame - note the clone above, keep the cached copy fresh*/
                            if (cached == false)
                            {
                                /* Decompress frame iteratively*/
                                /* Additive if needed */

                                /* Create a Reference Frame is it has not been found in the cache */
                                for (int i = nextDifferenceFrameIndex; i <= frameNumber; i++)
                                {

                                    long blockPos = getIRDataBlockPosition(trackIndex, i);
                                    if (blockPos <= 0)
                                    {
                                        continue; // a frame with no block keeps the previous frame's data
                                    }
                                    irFrameData = _matroskaParser.GetFrameData(_is3Reader, blockPos);

                                    /* Check for Compression Type first byte of IR packet */
                                    using (MemoryStream irMemStr = new System.IO.MemoryStream(irFrameData))
                                    {
                                        using (BinaryReader irFrame = new System.IO.BinaryReader(irMemStr))
                                        {
                                            irFrame.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);

                                            switch ((CompressionAlgorithm)irFrame.ReadByte())
                                            {
                                                case CompressionAlgorithm.LosslessHighCompressionDelta:
                                                case CompressionAlgorithm.LosslessHighCompressionKeyFrame:
                                                    /* Skip CompressionType */
                                                    irFrameData = irFrame.ReadBytes(irFrameData.Length - 1);

                                                    byte[] prevDecoded = decodedIRData != null ? (byte[])decodedIRData.Clone() : null;
                                                    decodedIRData = LosslessHighCompressionDecoder.Decode(irFrameData, ref prevDecoded, _decoderTree);
                                                    break;
                                                case CompressionAlgorithm.HuffmanDecoderFrameDelta:
                                                case CompressionAlgorithm.HuffmanDecoderFrameIndex:
                                                case CompressionAlgorithm.HuffmanUncompressed:
                                                    /* Previous decoded frame contained in irInstance */
                                                    _huffDecoder.decodeHuffmanEncodedData(irFrameData, ref decodedIRData);
                                                    break;
                                                case CompressionAlgorithm.NoCompression:
                                                    /* Strip off compression identifier byte */
                                                    decodedIRData = irFrame.ReadBytes(irFrameData.Length - 1);
                                                    break;
                                                default:
                                                    decodedIRData = null;
                                                    break;
                                            }
                                        }
                                    }

                                    if (i == frameNumber)
                                    {
                                        break;
                                    }
                                }
                            }


                            if ((decodedIRData != null) && decodedIRData.Length > 0)
                            {
                                IRDataInstance irDataInstance = new IRDataInstance(frameNumber, decodedIRData);
                                GetDataCacheForTrack(trackIndex).Enqueue_Override(irDataInstance);

                                result = DecodeIRFrame(decodedIRData);
                            }
                        }
                        else if (codecSpecifier.StartsWith("V_SELMETRA_OOBDATA") == true && codecSpecifier.Contains("/JSON") == true)
                        { /* Json */

                            result = data;
                        }
                    }
                }
            }

            return result;
        }

        private IRDataFrame DecodeIRFrame(byte[] fullData)
        {
            byte[] metaData;
            byte[] imageData;
            ImageEnergySource_Streaming_IS3.SplitData(fullData, out imageData, out metaData);
            var streamProvider = StreamingSingleFrameDataProvider.New(imageData, metaData, null);

            return streamProvider.GetIRDataFrameForSingleFrame(0);
        }

        /* Use track and frame number */
        private Int64 getIRDataBlockPosition(int trackIndex, int frameNumber)
        {
            Int64 blockPos = 0;

            var algorithmMap = _allFrameMaps[trackIndex];
            if (algorithmMap != null)
            {
                if (frameNumber < algorithmMap.Length)
                {
                    FrameMapEntry_Implementation e = algorithmMap[frameNumber];
                    if (e != null)
                    {
                        blockPos = e.GetBlockPositionInMKVFile();
                    }
                }
            }

            return blockPos;
        }


        /* Return the path of the Frame Key - private helper for IR Huffman data which resolves the Huffman data before rendering a Bitmap image */
        private int getIRIndexFrameNumber(int trackIndex, int frameNumber)
        {
            int result = 0; /* Often track the root key frame of the GOP (Group of Pictures - Scene) for IR camera data */

            /* Work backwards to find a Key Frame
             * UNCOMPRESSED_DIFFERENCE    == 1  == UncompressedDifferenceUncompressedData
             * UNCOMPRESSED_INDEX         == 2  == UncompressedDifferenceUncompressedData
             * UNCOMPRESSED               == 3  == 
             * */

            FrameMapEntry[] iList, algorithmMap = _allFrameMaps[trackIndex];
            iList = algorithmMap;
            if (iList != null)
            {
                if (frameNumber < iList.Length)
                {
                    while (frameNumber >= 0)
                    {
                        FrameMapEntry_Implementation e = iList[frameNumber] as FrameMapEntry_Implementation;
                        
                        /* .Net memory management, open FrameMapEntry_Implementation wrapper calls available for list */
                        if (e != null)
                        {
                            if ((e.GetFrameType() == (int)CompressionAlgorithm.HuffmanDecoderFrameIndex)
                            || (e.GetFrameType() == (int)CompressionAlgorithm.NoCompression)
                            || (e.GetFrameType() == (int)CompressionAlgorithm.LosslessHighCompressionKeyFrame)
                            || (e.GetFrameType() == (int)CompressionAlgorithm.HuffmanUncompressed))
                            {
                                result = frameNumber;
                                break;
                            }
                        }

                        frameNumber--;
                    }
                }
            }

            return result;
        }

        public Dictionary<string, object> getAttachments()
        {
            return _matroskaParser.getAttachments(_is3Reader);
        }
    }
}
