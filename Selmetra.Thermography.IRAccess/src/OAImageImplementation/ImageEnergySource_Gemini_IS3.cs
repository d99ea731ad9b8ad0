/*
 * Serves energy frames from a Gemini or Aurora IS3 movie, whose IR frames are stored as
 * Huffman-coded blocks in a Matroska file and located through a frame map in the source
 * dictionary. GetIRData2 opens the file on first use and finds a starting point, either a cached
 * frame or the nearest key frame. It then decodes block after block up to the requested frame,
 * caching each decoded byte frame along the way. GetIRDataFrame parses those bytes through
 * GeminiSingleFrameData and keeps the parsed frames in a second, smaller cache. The energy methods
 * apply the emissivity, background and transmission adjustment from the selected Gemini
 * calibration range. A background thread, started only when _bufferEnabled is true at
 * construction, reads ahead of the last requested frame and shares its position with GetIRData
 * through plain fields.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.LegacyIS2;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using TI_FAMILY = Selmetra.Thermography.IRAccess.ProtocolBuffers.TI_FAMILY;
using Selmetra.Thermography.IRAccess.Utilities;


namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Source for Gemini IS3 Data.
    /// </summary>
    public class ImageEnergySource_Gemini_IS3 : ImageEnergySource_Common, ImageEnergySource, IDisposable
    {
        #region Buffering related members
        /// <summary>
        /// Opened lazily by GetIRData2 and kept open across calls; it is released by
        /// CloseIS3Reader, which Dispose calls.
        /// </summary>
        private BinaryReader _is3Reader = null;
        /// <summary>
        /// Sized in New from the camera's IR sensor width and height; each block it decodes is
        /// applied on top of the previous frame's bytes.
        /// </summary>
        private HuffmanDecoder _huffDecoder = null;
        /// <summary>
        /// Filled lazily by GetFrameMap; while the source dictionary has no movie frame map it
        /// stays null, and IsInFrameMap then rejects every index.
        /// </summary>
        private FrameMapEntry[] _frameMap = null;
        private Thread _bufferThread = null;
        /// <summary>
        /// Polled on every pass by the buffer thread and by GetIRData; clearing it in Dispose ends
        /// both loops.
        /// </summary>
        private bool _bufferEnabled = false;
        private bool _bufferPaused = false;
        /// <summary>
        /// Written by GetIRData and read by BufferLoop on the other thread; the read-ahead window
        /// is measured from this frame.
        /// </summary>
        private int _lastFrameRequested = 0;
        /// <summary>
        /// Set by GetIRData when the requested frame is not yet in the byte cache; BufferLoop then
        /// restarts reading at _lastFrameRequested and clears the flag.
        /// </summary>
        private bool _forceFramePosition = false;
        /// <summary>
        /// Used as the parsed-frame cache size, as the read-ahead depth in frames and as the sleep
        /// in milliseconds of each polling pass.
        /// </summary>
        const int BUFFERSIZE = 10;
        private const int _maxCachedIRDataItems = 43;
        /// <summary>
        /// Holds decoded byte frames together with their frame numbers; besides serving exact hits,
        /// these are the points from which later frames are decoded incrementally.
        /// </summary>
        IRDataCache _irDataCache = new IRDataCache(_maxCachedIRDataItems);
        /// <summary>
        /// Holds parsed IRDataFrame objects, filled both by GetIRDataFrame and by the buffer
        /// thread.
        /// </summary>
        IRDataFrameCache _irDataFrameCache = new IRDataFrameCache(BUFFERSIZE);

        private int _maxFrameIndex = 1;
        private SingleFrameDataProvider _frameDataProvider = null;

        #endregion Buffering related members


        #region Temperature data related

        /// <summary>
        /// Private, so instances come only from New, which sets the file name, source data and
        /// decoder.
        /// </summary>
        private ImageEnergySource_Gemini_IS3()
            : base()
        {
        }

        #endregion Temperature data related


        #region Factory Methods

        /// <summary>
        /// Only IS3 files whose camera info names the Gemini or Aurora family are accepted; IS2 images
        /// and every other type are refused.
        /// </summary>
        public static bool CanHandleThis(ImageTypes imageType, Dictionary<string, object> sourceData)
        {
            bool canHandle = false;
            switch (imageType)
            {
                case ImageTypes.IRImage:
                    canHandle = false;
                    break;

                case ImageTypes.IRMovie:
                    {
                        THERMAL_IMAGER_INFO_DATA_GPB info = DictionaryBufferHelpers.GetCameraInfo(sourceData);
                        if (info != null)
                        {

                            if (info.cameraFamily == TI_FAMILY.TI_FAMILY_GEMINI
                                || info.cameraFamily == TI_FAMILY.TI_FAMILY_AURORA
                                )
                            {
                                canHandle = true;
                            }
                        }
                        else // No Info, or not a buffer
                        {
                            canHandle = false;
                        }
                    }
                    break;
            }
            return canHandle;
        }

        public static ImageEnergySource_Gemini_IS3 New(string fileName,
                                                       ImageTypes imageType,
                                                       GetControlImageMetaData vlFrameCallback,
                                                       EmissivityBGTempTransmission ebt,
                                                       ref Dictionary<string, object> sourceData)
        {
            ImageEnergySource_Gemini_IS3 ies = new ImageEnergySource_Gemini_IS3();
            ies.FileName = fileName;
            ies.EBTInfo = ebt;
            ies.VLFrameCallback = vlFrameCallback;
            ies.SourceData = sourceData;

            // Camera info is read without a null check, so this factory expects source data that
            // CanHandleThis has accepted.
            THERMAL_IMAGER_INFO_DATA_GPB info = DictionaryBufferHelpers.GetCameraInfo(sourceData);
            ies._huffDecoder = new HuffmanDecoder(info.irSensorWidth, info.irSensorHeight);


            // The read-ahead thread is created and started only when _bufferEnabled is already
            // true at this point.
            if (ies._bufferEnabled == true)
            {
                ies._bufferThread = new Thread(new ThreadStart(
                    () => { ies.BufferLoop(); }));
                string name = Path.GetFileName(fileName);
                ies._bufferThread.Name = "IES_Gem_IS3 Buffer Thread " + name;
                ies._bufferThread.Start();
            }

            return ies;
        }

        /// <summary>
        /// Clearing _bufferEnabled first lets BufferLoop and any waiting GetIRData leave their
        /// loops. The thread then gets at most two 2 ms sleeps before Abort is tried, with any
        /// exception from Abort swallowed, and the file reader is closed last.
        /// </summary>
        public void Dispose()
        {
            _bufferEnabled = false;
            if (_bufferThread != null)
            {
                for (int i = 2; i > 0; i--)
                {
                    if (_bufferThread.IsAlive)
                    {
                        Thread.Sleep(2);
                    }
                }
                if (_bufferThread != null)
                {
                    try
                    {
                        _bufferThread.Abort();
                    }
                    catch { }
                    _bufferThread = null;
                }
            }
            CloseIS3Reader();
        }

        /// <summary>
        /// The finalizer runs the same shutdown, so an undisposed instance still stops its thread
        /// and closes the file when collected.
        /// </summary>
        ~ImageEnergySource_Gemini_IS3()
        {
            Dispose();
        }

        #endregion Factory Methods

        #region Replace with new single-frame method soon.

        /// <summary>
        /// Decodes the bytes with GetIRData and parses them into a fresh provider each time,
        /// without touching the parsed-frame cache that GetIRDataFrame uses.
        /// </summary>
        protected IRDataFrame GetIRDataFrameForSingleFrame_TemporaryFunction(int frameIndex)
        {
            byte[] rawSingleFrame = GetIRData(frameIndex);
            SingleFrameDataProvider singleFrameDataProvider = GeminiSingleFrameData.New(rawSingleFrame, null);
            return singleFrameDataProvider.GetIRDataFrameForSingleFrame(frameIndex);
        }

        /// <summary>
        /// Routes single-frame requests through GetIRDataFrame, so a repeated request for the same
        /// frame reuses the cached parse.
        /// </summary>
        public override IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {
            return GetIRDataFrame(frameIndex);
        }

        #endregion Replace with new single-frame method soon.



        #region Development Sample Code 

        /// <summary>
        /// Builds a synthetic frame: a 320 by 240 grid of unsigned 16-bit values written
        /// big-endian, then 320 zero values. frameIndexScaled shifts the pattern's phase, so
        /// successive calls animate it.
        /// </summary>
        public static byte[] Sample_CreatePData(double frameIndexScaled)
        {
            int width = 320;
            int height = 240;
            int currentTickCount = Environment.TickCount;
            int raw;


            MemoryStream ms = new MemoryStream();
            EndianBinaryWriter ew = new EndianBinaryWriter(ms);

            UInt16[,] data = new UInt16[width, height];

            #region algorithm selection and defaults
            // Picks the ring pattern of case 3; any other value falls through to the pattern under
            // case 2.
            int algorithmSelection=3;
            double energyScaleFactor = 100.0;
            // data is indexed [x, y] with x up to 320, so sxLength is the height, 240, and
            // syLength the width, 320.
            double sxLength = data.GetLength(1);
            double syLength = data.GetLength(0);
            double amplitude = 3.0; //algorithmSelection 3

            double phase = 2 * Math.PI;
            // Added to the sine argument, so a frameIndexScaled of 0.01 shifts the pattern by 1
            // radian.
            double dynamicOffset = (frameIndexScaled * 100);


            switch (algorithmSelection)
            {
                case 2:
                default:
                    for (int y = 0; y < data.GetLength(1); y++)
                    {
                        for (int x = 0; x < data.GetLength(0); x++)
                        {
                            // Maps pixel coordinates onto -3 to 3 on each axis, so c1 is the
                            // squared distance from the image centre plus the offset.
                            float px = -3.0F + 6.0F * ((float)x / (float)width);
                            float py = -3.0F + 6.0F * ((float)y / (float)height);
                            double c1 = px * px + py * py;

                            c1 += dynamicOffset;

                            raw = (int)(((Math.Sin(c1) / c1) + 0.6) * 100);
                            raw *= 25;
                            data[x, y] = (ushort)raw;
                        }
                    }
                    break;
                case 3:
                        // The loops fill one quadrant, 120 rows by 160 columns, and mirror each
                        // value into the other three, so the pattern is symmetric about both
                        // centre lines.
                        int sampleMin = 10000;
                        int sampleMax = -1000;
                        for (int outterY = 0; outterY < (double)sxLength / 2; outterY++)
                        {
                            for (int x = 0; x < (double)syLength / 2; x++)
                            {
                                // Sin plus 1 lies in 0..2, so scaling by 100/2 gives 0..100 and
                                // the factor 25 gives raw values from 0 to 2500. The distance is
                                // taken from the quadrant's corner, so after mirroring the rings
                                // are centred on the four image corners.
                                raw = (int)(Math.Abs((Math.Sin(amplitude * (Math.Sqrt((double)(x * x + outterY * outterY)) / syLength / 2) * phase + dynamicOffset) + 1) * energyScaleFactor / 2) * 25);
                                data[x, outterY] = (ushort)raw;
                                data[(int)syLength - x - 1, outterY] = (ushort)raw;
                                data[(int)syLength - x - 1, (int)sxLength - outterY - 1] = (ushort)raw;
                                data[x, (int)sxLength - outterY - 1] = (ushort)raw;
                                if (raw < sampleMin)
                                {
                                    sampleMin = raw;
                                }
                                if (raw > sampleMax)
                                {
                                    sampleMax = raw;
                                }
                            }
                        }

                        break;
            }
                    #endregion algorithm selection and defaults

            // Set before writing so each 16-bit value is stored high byte first.
            ew.BigEndian = true;
            ew.Write(data);

            ushort lo = 0x00;
            for (int i = 0; i < 320; i++)
            ew.Write(lo);
            byte[] result = ms.ToArray();
            int elapsedTickCount = Environment.TickCount - currentTickCount;
            return result;
        }

        #endregion Development Sample Code 

        #region Buffer Thread

        /// <summary>
        /// Keeps decoded frames up to BUFFERSIZE ahead of the last requested frame. Example: with
        /// _lastFrameRequested 20 and framesToGet 25, 10 &gt; 5, so frame 25 is decoded and queued.
        /// Once framesToGet reaches 30 the loop only sleeps until a new request moves the window.
        /// </summary>
        private void BufferLoop()
        {
            int cachedItemCount = BUFFERSIZE;
            int framesToGet = 0;

            while (_bufferEnabled && _bufferThread.IsAlive)
            {
                if (!_bufferPaused)
                {
                    // A forced jump restarts reading at the requested frame instead of continuing
                    // from the old read position.
                    if (_forceFramePosition)
                    {
                        framesToGet = _lastFrameRequested;
                        _forceFramePosition = false;
                    }

                    if (cachedItemCount > framesToGet - _lastFrameRequested)
                    {
                        // Calls GetIRData2 directly, because GetIRData would wait on this thread's
                        // own output and not return while buffering is enabled.
                        IRDataFrame cacheRecord = GeminiSingleFrameData.New(GetIRData2(framesToGet), null).GetIRDataFrameForSingleFrame(framesToGet);
                        
                        if (cacheRecord != null)
                        {
                            _irDataFrameCache.Enqueue_Override(cacheRecord);
                        }
                        framesToGet++;
                    }
                }
                Thread.Sleep(BUFFERSIZE);
                Thread.Yield();
            }
        }


        #endregion Buffer Thread


        #region Overrides

        /// <summary>
        /// Returns the cached parse when there is one. Otherwise it decodes through GetIRData,
        /// parses the bytes and caches the result; a null parse is returned but not cached.
        /// </summary>
        private IRDataFrame GetIRDataFrame(int frameIndex)
        {
            IRDataFrame cacheRecord = _irDataFrameCache.findFrame(frameIndex);

            if (cacheRecord != null)
            {
                return cacheRecord;
            }

            cacheRecord = GeminiSingleFrameData.New(GetIRData(frameIndex), null).GetIRDataFrameForSingleFrame(frameIndex);
            if (cacheRecord != null)
            {
                _irDataFrameCache.Enqueue_Override(cacheRecord);
            }

            return cacheRecord;
        }



        /// <summary>
        /// Wraps one pixel in a 1 by 1 array so that single values go through the same calibration
        /// path as whole frames.
        /// </summary>
        private void AdjustForEBT(int calRangeIndex, ref int pixelData, EmissivityBGTempTransmission ebtInfo)
        {
            int[,] singlePixel = new int[1, 1];
            singlePixel[0, 0] = pixelData;
            AdjustForEBT(calRangeIndex, ref singlePixel, ebtInfo);
            pixelData = singlePixel[0, 0];
        }
        
        
        
        /// <summary>
        /// A null ebtInfo falls back to the instance's EBTInfo. The lowest and highest displayable
        /// temperatures of the chosen calibration range are converted to graybody energies and
        /// passed, with the pixels, to the Gemini temperature source's adjustment.
        /// </summary>
        private void AdjustForEBT(int calRangeIndex, ref int[,] pixelData, EmissivityBGTempTransmission ebtInfo)
        {
            if (ebtInfo == null)
            {
                ebtInfo = EBTInfo;
            }

            // calRangeIndex comes from GetEnergyFrame and must be a valid index into the Gemini
            // calRangesInfo list.
            CALIBRATION_RANGE_INFO_VGPB cal = DictionaryBufferHelpers.GetCalibrationData_Gemini(SourceData).calRangesInfo[calRangeIndex];

            float minDisplayRange = cal.minDisplayableTempC;
            float maxDisplayRange = cal.maxDisplayableTempC;

            int minGrayBodyAdjustedValue = ImageTemperatureSource_Gemini.GraybodyEnergyForTemperature(minDisplayRange, cal);
            int maxGrayBodyAdjustedValue = ImageTemperatureSource_Gemini.GraybodyEnergyForTemperature(maxDisplayRange, cal);


            ImageTemperatureSource_Gemini.AdjustForEBT(ref pixelData, ebtInfo, minGrayBodyAdjustedValue, maxGrayBodyAdjustedValue, cal);
        }

        /// <summary>
        /// The whole frame is adjusted with _ebtInfo before any rescaling. With
        /// scaledToPIPDimensions set, the frame is resized by nearest neighbour to the
        /// picture-in-picture area from the same frame's visible-light metadata. Null is returned
        /// when there is no energy frame.
        /// </summary>
        public int[,] GetEnergyValues(int frameIndex, bool scaledToPIPDimensions, out int irScaleFactor, out int calRangeIndex)
        {
            int[,] results = null;
            int[,] data = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);

            if (data != null)
            {
                AdjustForEBT(calRangeIndex, ref data, _ebtInfo);


                if (scaledToPIPDimensions)
                {
                    VL_IMAGE_METADATA_VGPB vlf = null;
                    vlf = GetVLDataFrame(frameIndex);
                    results = PixelUtilities.RescaleUsingNearestNeighbor(data, vlf.pipModeAreaWidth, vlf.pipModeAreaHeight);
                }
                else
                {
                    results = data;
                }
            }
            return results;
        }

        /// <summary>
        /// The frame is adjusted first, then the region decides the output. Negative width and
        /// height, or exactly the frame size, return the whole frame; larger in both sides upscales
        /// it; anything else crops. Example: on a 320 by 240 frame, 640 by 480 is upscaled, while
        /// 640 by 100 goes to SelectRegion.
        /// </summary>
        public int[,] GetEnergyValues(int frameIndex, Rectangle region, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex)
        {
            int[,] results = null;
            int[,] data = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);

            if (data != null)
            {
                AdjustForEBT(calRangeIndex, ref data, ebtInfo);
                int[,] tempResults;
                if (region.Width < 0 && region.Height < 0)
                {
                    tempResults = data;
                }
                else if (region.Width == data.GetLength(0) && region.Height == data.GetLength(1))
                {
                    tempResults = data;
                }
                else if (region.Width > data.GetLength(0) && region.Height > data.GetLength(1))
                {
                    tempResults = PixelUtilities.RescaleUsingNearestNeighbor(data, region.Width, region.Height);
                }
                else
                {
                    tempResults = PixelUtilities.SelectRegion(data, region);
                }
                results = tempResults;
            }
            return results;
        }


        /// <summary>
        /// int.MaxValue marks a missing frame. The point indexes the frame as [X, Y] with no range
        /// check, and the adjustment runs only when ebtInfo is given, so a null ebtInfo returns the
        /// raw energy.
        /// </summary>
        public int GetEnergyValue(int frameIndex, Point p, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor,out int calRangeIndex)
        {
            int result = int.MaxValue;

            int[,] data =GetEnergyFrame(frameIndex,out irScaleFactor, out calRangeIndex);

            if (data != null)
            {
                int energy = data[p.X, p.Y];
                if (ebtInfo != null)
                {
                    AdjustForEBT(calRangeIndex, ref energy, ebtInfo);
                }

                result = energy;
            }
            return result;
        }

        public void NotifyEBTChanged()
        {
        }
        #endregion Overrides

        //To get particular frame from IS3/MKV file.

        public byte[] GetIRData(int movieFrameNumber)
        {
            
            // A missing frame map or an index outside 0 to map length minus 1 returns null.
            if (IsInFrameMap(movieFrameNumber))
            {
                // The request is published first so the buffer thread can aim its read-ahead at
                // this frame.
                _lastFrameRequested = movieFrameNumber;
                // While read-ahead runs, this polls the byte cache every 10 ms and forces a jump
                // each time the frame is not there yet. Without the thread it decodes directly.
                while (_bufferEnabled && _bufferThread.IsAlive)
                {
                    {
                        IRDataInstance irData = _irDataCache.findNearestFrame(movieFrameNumber, movieFrameNumber);
                        if ((irData != null) && (irData.FrameNumber == movieFrameNumber))
                        {
                            return irData.IRData;
                        }
                        _forceFramePosition = true;
                    }
                    Thread.Sleep(BUFFERSIZE);
                    Thread.Yield();
                }
                
                // Also reached when Dispose clears _bufferEnabled during the wait.
                return GetIRData2(movieFrameNumber);
            }

            return null;
        }

        private bool IsInFrameMap(int movieFrameNumber)
        {

            FrameMapEntry[] frameMap = GetFrameMap();
            if (frameMap != null && (movieFrameNumber >= 0 && movieFrameNumber < frameMap.Length))
            {
                return true;
            }
            return false;
        }

        public byte[] GetIRData2(int movieFrameNumber)
        {
            // Indices past the end are rejected here only once the map is loaded; on the first
            // call _frameMap can still be null until GetFrameMap below fills it.
            if (_frameMap != null && _frameMap.Length <= movieFrameNumber)
            {
                return null;
            }
            bool gotIt = false;
            byte[] mkvBlock = null;
            byte[] result = null;
            if (_is3Reader == null)
            {
                try
                {

                    // The file is opened read-only but shared for read and write. An open failure
                    // is swallowed and leaves _is3Reader null, so null is returned.
                    FileStream reader = File.Open(_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    _is3Reader = new BinaryReader(reader);
                    FrameMapEntry[] map = GetFrameMap();
                }
                catch (Exception)
                {

                }
                
            }
            if (_is3Reader != null)
            {
                {
                    IRDataInstance irData = _irDataCache.findNearestFrame(movieFrameNumber, movieFrameNumber);
                    if ((irData != null) && (irData.FrameNumber == movieFrameNumber))
                    {
                        result = irData.IRData;
                        gotIt = true;
                    }
                    else
                    {
                        MatroskaParser mkvParser = new MatroskaParser();
                        // Decoding must begin at a key frame, type 1 or 2, found by walking back
                        // from the requested frame.
                        int irFrameIndex = getIRIndexFrameNumber(movieFrameNumber);                        
                        int firstFrameToUse = irFrameIndex;
                        // If the cache returns a frame other than the target, decoding resumes
                        // after it instead of at the key frame. Example: request 7, key frame 4
                        // and a cached frame 5 give firstFrameToUse 6, so blocks 6 and 7 are
                        // decoded.
                        irData = _irDataCache.findNearestFrame(movieFrameNumber, irFrameIndex);
                        if (irData != null)
                        {
                            result = irData.IRData;
                            if (irData.FrameNumber == movieFrameNumber)
                            {
                                gotIt = true;
                            }
                            else
                            {
                                firstFrameToUse = irData.FrameNumber + 1;
                            }
                        }

                        if (!gotIt)
                        {
                            // Preventing IRData from being overwritten by Huffman decoder.
                            if (result != null) result = (byte[])result.Clone();
                            // Each block is decoded on top of result, the previous frame's bytes,
                            // so frames must be applied in order; with no cached start, result
                            // begins null and the key frame's block builds it. Every intermediate
                            // frame is cloned into the byte cache, so later requests can resume
                            // from it.
                            for (int i = firstFrameToUse; i <= movieFrameNumber; i++)
                            {
                                long blockPosition = getIRDataBlockPosition(i);

                                // A position of 0 means no usable map entry; that frame's block is
                                // not decoded, and the current bytes are still cached under its
                                // number.
                                if (blockPosition > 0)
                                {
                                    mkvBlock = mkvParser.getIRData(_is3Reader, blockPosition);
                                    _huffDecoder.decodeHuffmanEncodedData(mkvBlock, ref result);
                                }
                                if (result != null && result.Length > 0)
                                {
                                    // Add current results to cache if successful...
                                    IRDataInstance cachedData = new IRDataInstance(i, (byte[])result.Clone());
                                    _irDataCache.Enqueue_Override(cachedData);
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A second call finds the reader null and does nothing.
        /// </summary>
        public void CloseIS3Reader()
        {
            if (_is3Reader != null)
            {
                _is3Reader.Dispose();
                _is3Reader = null;
            }
        }

        /// <summary>
        /// Walks backwards to the nearest frame of type 1 or 2. Example: if frames 3 and 6 are type
        /// 1, a request for 5 returns 3. An out-of-range frame, or a map with no such frame at or
        /// before it, gives 0.
        /// </summary>
        private int getIRIndexFrameNumber(int frameNumber)
        {
            int result = 0;
            FrameMapEntry[] mappings = GetFrameMap();
            if (mappings != null && frameNumber < mappings.Length)
            {
                while (frameNumber >= 0)
                {
                    FrameMapEntry_Implementation entry = mappings[frameNumber] as FrameMapEntry_Implementation;
                    if (entry != null)
                    {
                        if (entry.GetFrameType() == 1 ||
                            entry.GetFrameType() == 2)
                        {
                            result = frameNumber;
                            break;
                        }
                    }
                    frameNumber--;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 0 when the map is missing, the index is past the end or the entry is not a
        /// FrameMapEntry_Implementation.
        /// </summary>
        private Int64 getIRDataBlockPosition(int frameNumber)
        {
            Int64 result = 0;
            FrameMapEntry[] mappings = GetFrameMap();
            if (mappings != null && frameNumber < mappings.Length)
            {

                FrameMapEntry_Implementation entry = mappings[frameNumber] as FrameMapEntry_Implementation;
        
                if (entry != null)
                {
                    result = entry.GetBlockPositionInMKVFile();
                }
            }
            return result;
        }

        /// <summary>
        /// Loaded once from SourceData["MovieFrameData"]["FrameMap"] and cached; while either key
        /// is missing it returns null and tries again on the next call.
        /// </summary>
        public FrameMapEntry[] GetFrameMap()
        {
            if (_frameMap == null)
            {
                if (SourceData.ContainsKey("MovieFrameData"))
                {
                    Dictionary<String,Object> srcMap = (Dictionary<String,Object>)SourceData["MovieFrameData"];
                    if (srcMap.ContainsKey("FrameMap"))
                    {
                        _frameMap = (FrameMapEntry[])srcMap["FrameMap"];
                    }
                }
            }
            return _frameMap;
        }

    }
}
