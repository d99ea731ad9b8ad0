/*
 * Reads energy and IR pixel data for Gemini and Aurora picture-in-picture movie files whose IR
 * frames are stored as Huffman-encoded blocks in a Matroska container. GetIRData opens the file
 * lazily and reads the frame map from the source dictionary to find the nearest index frame and
 * each frame's block position. It then decodes frames in order up to the requested one, starting
 * after the closest frame already held in a bounded cache. The energy accessors take frames from
 * the base class and apply a calibration-range-based EBT adjustment. Two bounded FIFO caches keyed
 * by frame number and a frame-number/bytes pair class support this.
 */
using System;
using System.Collections.Generic;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using System.ComponentModel;
using System.Drawing;
using System.IO;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class ImageEnergySource_Gemini_Power_IS3 : ImageEnergySource_Common, ImageEnergySource, INotifyPropertyChanged {

        /// <summary>
        /// Opened on the first GetIRData call with read access and shared read/write, then kept
        /// open until CloseIS3Reader disposes it. If opening fails it stays null and the next call
        /// tries again.
        /// </summary>
        BinaryReader _is3Reader = null;

        /// <summary>
        /// Capacity of _irDataCache, the number of decoded frames kept as starting points for later
        /// decodes.
        /// </summary>
        const int _maxCachedIRDataItems = 33;

        private SingleFrameDataProvider _frameDataProvider = null;

        /// <summary>
        /// PowerImage is never handled. PIP is handled only when camera info exists and names the
        /// Gemini or Aurora family, and other image types return false.
        /// </summary>
        public static bool CanHandleThis(ImageTypes imageType, Dictionary<string, object> sourceData) {
            bool canHandle = false;
            switch (imageType) {
                case ImageTypes.PowerImage:
                    canHandle = false;
                    break;
                case ImageTypes.PIP:
                    THERMAL_IMAGER_INFO_DATA_GPB tiProtocolInfo = DictionaryBufferHelpers.GetCameraInfo(sourceData);
                    if (tiProtocolInfo != null) {
                        if (tiProtocolInfo.cameraFamily == TI_FAMILY.TI_FAMILY_GEMINI ||
                            tiProtocolInfo.cameraFamily == TI_FAMILY.TI_FAMILY_AURORA) {
                            canHandle = true;
                        }
                    } else {
                        canHandle = false;
                    }
                    break;
            }

            return canHandle;
        }


        /// <summary>
        /// Camera info must be present, since its sensor width and height size the Huffman decoder
        /// and tiInfo is dereferenced without a check.
        /// </summary>
        public static ImageEnergySource_Gemini_Power_IS3 New(string fileName, ImageTypes imageType, GetControlImageMetaData vlFrameCallback, EmissivityBGTempTransmission ebt, ref Dictionary<string, object> sourceData) {
            ImageEnergySource_Gemini_Power_IS3 data = new ImageEnergySource_Gemini_Power_IS3() {
                FileName = fileName,
                EBTInfo = ebt,
                VLFrameCallback = vlFrameCallback,
                SourceData = sourceData
            };

            THERMAL_IMAGER_INFO_DATA_GPB tiInfo = DictionaryBufferHelpers.GetCameraInfo(sourceData);
            data._huffDecoder = new HuffmanDecoder(tiInfo.irSensorWidth, tiInfo.irSensorHeight);
            return data;
        }

        private HuffmanDecoder _huffDecoder = null;

        /// <summary>
        /// GetIRData both searches this cache for a starting frame and fills it with every frame it
        /// decodes.
        /// </summary>
        private IRDataCache _irDataCache = new IRDataCache(_maxCachedIRDataItems);

        private int _maxFrameIndex = 1;

        /// <summary>
        /// Private, so instances come only from New, which also builds the Huffman decoder.
        /// </summary>
        private ImageEnergySource_Gemini_Power_IS3() {
        }

        ~ImageEnergySource_Gemini_Power_IS3() {
        }

        /// <summary>
        /// Decodes the frame's IR bytes and wraps them in a fresh provider on every call, with no
        /// enhanced image; only GetIRData's cache carries over between calls.
        /// </summary>
        protected IRDataFrame GetIRDataFrameForSingleFrame_TemporaryFunction(int frameIndex) {
            byte[] irData = GetIRData(frameIndex);
            SingleFrameDataProvider frameProvider = GeminiSingleFrameData.New(irData, null);
            IRDataFrame irFrame = frameProvider.GetIRDataFrameForSingleFrame(frameIndex);
            return irFrame;
        }

        public override IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex) {
            IRDataFrame irFrame = null;
            irFrame = GetIRDataFrameForSingleFrame_TemporaryFunction(frameIndex);
            return irFrame;
        }

        /// <summary>
        /// Builds a synthetic 320x240 ushort frame and returns its bytes. tempOffset,
        /// frameIndexScaled times 100, shifts the phase of the pattern, so different inputs give
        /// shifted patterns. With funcType set to 3, the mirrored pattern branch is chosen.
        /// </summary>
        public static byte[] Sample_CreatePData(double frameIndexScaled) {
            int width = 320;
            int height = 240;
            int tickSeed = Environment.TickCount;
            MemoryStream outSubStream = new MemoryStream();
            Selmetra.Thermography.IRAccess.Utilities.EndianBinaryWriter binWriter = new Selmetra.Thermography.IRAccess.Utilities.EndianBinaryWriter(outSubStream);
            ushort val;
            ushort[,] pixData = new ushort[width, height];
            int temp;

            int funcType = 3;
            double amplitude = 100;
            // centerPixX takes dimension 1 (240) and centerPixY dimension 0 (320), so the quadrant
            // loops below run iy over 0..119 and ix over 0..159.
            double centerPixX = pixData.GetLength(1);
            double centerPixY = pixData.GetLength(0);
            double binWidth = 3;
            double degrees = 2 * Math.PI;
            double tempOffset = (double)frameIndexScaled * 100f;

            switch (funcType) {
                default: {
                        // Display -3 to 3 in x and y with origin at the center
                        float xPixToTime;
                        float yPixToTime;
                        double ptVal;
                        for (int iy = 0; iy < pixData.GetLength(1); iy++) {
                            for (int ix = 0; ix < pixData.GetLength(0); ix++) {
                                // Maps the pixel to x and y in -3..3, then stores (sin(r2)/r2 +
                                // 0.6) scaled by 100 and then 25, where r2 is x squared plus y
                                // squared plus tempOffset.
                                xPixToTime = (float)(-3 + 6 * ((float)ix / (float)width));
                                yPixToTime = (float)(-3 + 6 * ((float)iy / (float)height));
                                ptVal = xPixToTime * xPixToTime + yPixToTime * yPixToTime;
                                ptVal += tempOffset;
                                temp = (int)((Math.Sin(ptVal) / ptVal + 0.6) * 100D);
                                temp *= 25;
                                pixData[ix, iy] = (ushort)temp;
                            }
                        }
                        break;
                    }
                case 3: {
                        int max = -1 * 1000;
                        int min = 10 * 1000;

                        for (int iy = 0; iy < (centerPixX) / 2; iy++) {
                            for (int ix = 0; ix < (centerPixY) / 2; ix++) {
                                // Each value is |sin(phase) + 1| times 50 times 25, so it lies in
                                // 0..2500. The phase grows with distance from (0,0), and the value
                                // is written to four mirrored positions to give a frame symmetric
                                // about both centre lines.
                                temp = (int)(Math.Abs((Math.Sin(binWidth * (Math.Sqrt(ix * ix + iy * iy) / centerPixY / 2) * degrees + tempOffset) + 1) * (amplitude / 2)) * 25);
                                pixData[ix, iy] = (ushort)temp;
                                pixData[(int)centerPixY - ix - 1, iy] = (ushort)temp;
                                pixData[(int)centerPixY - ix - 1, (int)centerPixX - iy - 1] = (ushort)temp;
                                pixData[ix, (int)centerPixX - iy - 1] = (ushort)temp;
                                if (temp < min) {
                                    min = temp;
                                }
                                if (temp > max) {
                                    max = temp;
                                }
                            }
                        }
                        break;
                    }
            }
            // The writer is switched to big-endian before the pixel array is written, and 320 zero
            // ushorts are appended after it.
            binWriter.BigEndian = true;
            binWriter.Write(pixData);
            val = 0;
            for (int i = 0; i < 320; i++) {
                ((BinaryWriter)binWriter).Write(val);
            }
            byte[] irData = outSubStream.ToArray();
            int elapsedTicks = Environment.TickCount;
            return irData;
        }

        /// <summary>
        /// Wraps the single value in a 1x1 array so it goes through the same adjustment as a full
        /// frame, then unwraps it.
        /// </summary>
        private void AdjustForEBT(int calRangeIndex, ref int pixelData, EmissivityBGTempTransmission ebtInfo) {
            int[,] data = new int[1, 1] { { pixelData } };
            AdjustForEBT(calRangeIndex, ref data, ebtInfo);
            pixelData = data[0, 0];
        }

        /// <summary>
        /// A null ebtInfo falls back to EBTInfo. The displayable temperature limits of the
        /// calibration range at calRangeIndex, which must be valid, are converted to graybody
        /// energies that bound the shared Gemini adjustment.
        /// </summary>
        private void AdjustForEBT(int calRangeIndex, ref int[,] pixelData, EmissivityBGTempTransmission ebtInfo) {
            if (ebtInfo == null) {
                // Use the one set from NotifyEBTChanged
                ebtInfo = EBTInfo;
            }

            CALIBRATION_RANGE_INFO_VGPB calRange = DictionaryBufferHelpers.GetCalibrationData_Gemini(SourceData).calRangesInfo[calRangeIndex];
            float min = calRange.minDisplayableTempC;
            float max = calRange.maxDisplayableTempC;
            int minEnergy = ImageTemperatureSource_Gemini.GraybodyEnergyForTemperature(min, calRange);
            int maxEnergy = ImageTemperatureSource_Gemini.GraybodyEnergyForTemperature(max, calRange);

            ImageTemperatureSource_Gemini.AdjustForEBT(ref pixelData, ebtInfo, minEnergy, maxEnergy, calRange);

        }

        /// <summary>
        /// Adjusts the whole frame with the _ebtInfo field, falling back to EBTInfo when it is
        /// null. It then optionally rescales by nearest neighbour to the VL PIP area, which needs a
        /// VL frame for this index. Returns null when the base class gives no frame.
        /// </summary>
        public int[,] GetEnergyValues(
            int frameIndex,
            bool scaledToPIPDimensions,
            out int irScaleFactor,
            out int calRangeIndex
            ) {
            int[,] pixelData = null;

            int[,] energyFrame = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (energyFrame != null) {
                AdjustForEBT(calRangeIndex, ref energyFrame, _ebtInfo);
                if (scaledToPIPDimensions) {
                    // Clip it to the VL dimensions.
                    VL_IMAGE_METADATA_VGPB goData = null;
                    goData = base.GetVLDataFrame(frameIndex);

                    // This could be it ... so we could size it to VL.
                    pixelData = PixelUtilities.RescaleUsingNearestNeighbor<int>(energyFrame, goData.pipModeAreaWidth, goData.pipModeAreaHeight);
                } else {
                    pixelData = energyFrame;
                }
            }

            return pixelData;
        }

        /// <summary>
        /// Returned the requested region of pixel data adjusted for the EBT values.
        /// The returned value can also be scaled up to the size of the region,
        /// but not larger.
        /// </summary>
        /// <param name="frameIndex"></param>
        /// <param name="region"></param>
        /// <param name="ebtInfo"></param>
        /// <param name="irScaleFactor"></param>
        /// <param name="calRangeIndex"></param>
        /// <returns></returns>
        public int[,] GetEnergyValues(
            int frameIndex,
            Rectangle region,
            EmissivityBGTempTransmission ebtInfo,
            out int irScaleFactor,
            out int calRangeIndex) {

            // Brightest == highest energy
            int[,] pixelData = null;

            int[,] energyFrame = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (energyFrame != null) {
                // EBT is applied to the full frame before selecting or rescaling the region.
                AdjustForEBT(calRangeIndex, ref energyFrame, ebtInfo);
                int[,] nextPixelData;
                // Both dimensions negative or an exact size match returns the frame. Larger in
                // both dimensions rescales up to the region, and anything else is cropped with
                // SelectRegion. For a 320x240 frame, 640x480 rescales and 100x100 crops.
                if (region.Width < 0 && region.Height < 0) {
                    nextPixelData = energyFrame;
                } else if (region.Width == energyFrame.GetLength(0) && region.Height == energyFrame.GetLength(1)) {
                    nextPixelData = energyFrame;
                } else if (region.Width > energyFrame.GetLength(0) && region.Height > energyFrame.GetLength(1)) {
                    // If region is larger (up to twice as large), then resize the array up.
                    // Otherwise Resize the array to that of the region.
                    nextPixelData = Utilities.PixelUtilities.RescaleUsingNearestNeighbor(energyFrame, region.Width, region.Height);
                } else {
                    nextPixelData = PixelUtilities.SelectRegion(energyFrame, region);
                }

                pixelData = nextPixelData;
            }
            return pixelData;
        }

        /// <summary>
        /// Returns the energy value at the specified point (rectangle a 1 pixel).
        /// </summary>
        /// <param name="frameIndex"></param>
        /// <param name="p"></param>
        /// <param name="ebtInfo"></param>
        /// <param name="irScaleFactor"></param>
        /// <param name="calRangeIndex"></param>
        /// <returns></returns>
        public int GetEnergyValue(
            int frameIndex,
            Point p,
            EmissivityBGTempTransmission ebtInfo,
            out int irScaleFactor,
            out int calRangeIndex) {

            // Brightest == highest energy
            int retValue = int.MaxValue;
            // Returns int.MaxValue when no frame is available; p indexes [x, y] directly and must
            // lie inside the frame.
            int[,] energyFrame = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (energyFrame != null) {
                int pixelValue = energyFrame[p.X, p.Y];
                // Unlike the region overloads, a null ebtInfo leaves the pixel unadjusted instead
                // of falling back to EBTInfo.
                if (ebtInfo != null) {
                    AdjustForEBT(calRangeIndex, ref pixelValue, ebtInfo);
                }
                retValue = pixelValue;
            }

            return retValue;
        }

        public void NotifyEBTChanged() {
        }

        /// <summary>
        /// Returns decoded IR bytes for a movie frame, or null when the file cannot be opened.
        /// Decoding starts at the nearest index frame at or before the target, or just after the
        /// latest cached frame between that index frame and the target, and runs forward frame by
        /// frame. Example: target 10, index frame 6, cache holding 8, so frames 9 and 10 are
        /// decoded and cached.
        /// </summary>
        public byte[] GetIRData(int movieFrameNumber) {
            bool foundIt = false;
            DateTime start = DateTime.Now;
            byte[] decompressedPixelDataBytes = null;
            byte[] pixelData = null;

            if (_is3Reader == null) {
                try {
                    FileStream fs = File.Open((string)_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    _is3Reader = new BinaryReader((Stream)fs);
                } catch (Exception) { 
                    // Ignore for now
                }
            }

            if (_is3Reader != null) {

                // Passing the target as both bounds limits findNearestFrame to that exact frame
                // number, and a hit returns the cached array itself.
                IRDataInstance cachedIRData = _irDataCache.findNearestFrame(movieFrameNumber, movieFrameNumber);
                if (cachedIRData != null && cachedIRData.FrameNumber == movieFrameNumber) {
                    pixelData = cachedIRData.IRData;
                    foundIt = true;
                } else {

                    MatroskaParser parser = new MatroskaParser();
                    // If the frame map is missing or the target lies beyond it, the index frame is
                    // 0 and decoding starts from frame 0.
                    int irIndexFrameNumber = getIRIndexFrameNumber(movieFrameNumber);
                    int startFromIRFrameNumber = irIndexFrameNumber;

                    IRDataInstance nearestFrame = _irDataCache.findNearestFrame(movieFrameNumber, irIndexFrameNumber);
                    if (nearestFrame != null) {
                        pixelData = nearestFrame.IRData;
                        if (nearestFrame.FrameNumber == movieFrameNumber) {
                            foundIt = true;
                        } else {
                            startFromIRFrameNumber = nearestFrame.FrameNumber + 1;
                        }
                    }


                    if (!foundIt) {
                        if (pixelData != null) {
                            // Protects the pixelData in the cache
                            pixelData = (byte[])pixelData.Clone();
                        }

                        for (int i = startFromIRFrameNumber; i <= movieFrameNumber; i++) {
                            long irDataBlockPosition = getIRDataBlockPosition(i);
                            // With no block position, the previous frame's pixels are kept.
                            if (irDataBlockPosition > 0) {
                                decompressedPixelDataBytes = parser.getIRData(_is3Reader, irDataBlockPosition);
                                // The decoder receives the previous frame's pixels by ref and
                                // leaves this frame's pixels in the same buffer, so frames must be
                                // decoded in order from an index frame or a cached predecessor.
                                _huffDecoder.decodeHuffmanEncodedData(decompressedPixelDataBytes, ref pixelData);
                            }


                            // Every frame decoded in the run is cached as a copy, not only the
                            // target, so a later request for a nearby frame can resume from it.
                            if (pixelData != null && pixelData.Length > 0) {
                                IRDataInstance iri = new IRDataInstance(i, (byte[])pixelData.Clone());
                                _irDataCache.Enqueue_Override(iri);
                            }
                        }
                    }
                }
            }

            return pixelData;
        }

        /// <summary>
        /// Releases the file handle; the next GetIRData call reopens the file.
        /// </summary>
        public void CloseIS3Reader() {
            if (_is3Reader != null) {
                _is3Reader.Dispose();
                _is3Reader = null;
            }
        }
        /*
         * Method determines which frame has IR data. In the case of forward index frames
         * they may have duplicate frames following. It has to strip off those duplicate
         * frames to retrieve the correct IR data blocks for the MPEG-4 file blocks.
         */
        private int getIRIndexFrameNumber(int frameNumber) {
            int irIndexFrameNumber = 0;
            FrameMapEntry[] irFrameMap = GetFrameMap();
            // Returns 0 when the map is missing, the frame lies outside it, or no entry of type 1
            // or 2 is found walking back; a negative frameNumber also yields 0 because the loop
            // never runs.
            if ((irFrameMap != null) && frameNumber < irFrameMap.Length) {
                while (frameNumber >= 0) {
                    FrameMapEntry_Implementation irFrame = irFrameMap[frameNumber] as FrameMapEntry_Implementation;
                    // A null or other-type entry is skipped.
                    if (irFrame != null) {
                        if (irFrame.GetFrameType() == 1
                                || irFrame.GetFrameType() == 2) {
                            irIndexFrameNumber = frameNumber;
                            break;
                        } else {
                            --frameNumber;
                        }
                    } else {
                        --frameNumber;
                    }
                }
            }
            return irIndexFrameNumber;
        }

        private long getIRDataBlockPosition(int frameNumber) {
            // Stays 0 when the map is missing, the frame is out of range, or the entry is not a
            // FrameMapEntry_Implementation; GetIRData then skips decoding for that frame.
            long irDataBlockPosition = 0;
            FrameMapEntry[] irFrameMap = GetFrameMap();
            if ((irFrameMap != null) && frameNumber < irFrameMap.Length) {
                FrameMapEntry_Implementation irFrame = irFrameMap[frameNumber] as FrameMapEntry_Implementation;
                if (irFrame != null) {
                    irDataBlockPosition = irFrame.GetBlockPositionInMKVFile();
                }
            }
            return irDataBlockPosition;
        }

        /// <summary>
        /// Looked up in SourceData on every call and null when either key is missing. The casts
        /// require MovieFrameData to be a string-keyed dictionary and FrameMap a FrameMapEntry
        /// array, and throw otherwise.
        /// </summary>
        public FrameMapEntry[] GetFrameMap() {
            FrameMapEntry[] frameMap = null;

            if (SourceData.ContainsKey("MovieFrameData")) {
                Dictionary<string, object> mfData = (Dictionary<string, object>)SourceData["MovieFrameData"];
                if (mfData.ContainsKey("FrameMap")) {
                    frameMap = (FrameMapEntry[])mfData["FrameMap"];
                }
            }
            return frameMap;
        }
    }

    /// <summary>
    /// Bounded FIFO of IRDataFrame objects on a ConcurrentQueue, keyed by FrameIndex, with the same
    /// eviction rules as IRDataCache.
    /// </summary>
    public class IRDataFrameCache : System.Collections.Concurrent.ConcurrentQueue<IRDataFrame> {
        private int _maxItems;
        public IRDataFrameCache(int maxItems) {
            _maxItems = maxItems;
        }

        /// <summary>
        /// Returns null on an empty queue; if another thread empties it between the Count check and
        /// TryDequeue, the out value stays null and null is returned.
        /// </summary>
        public IRDataFrame Dequeue() {
            if (this.Count > 0) {
                IRDataFrame result;
                this.TryDequeue(out result);
                return result;
            } else {
                return null;
            }
        }

        public void Enqueue_Override(IRDataFrame objectToPutIntoQueue) {
            // Skips items that are already in the queue and
            // drops the oldest item when the queue is full
            foreach (IRDataFrame item in this) {
                // Matching is by FrameIndex only, so the object already queued for a frame is kept
                // and the new one is dropped.
                if (item.FrameIndex == objectToPutIntoQueue.FrameIndex) {
                    return;
                }
            }

            if (this.Count >= _maxItems) {
                Dequeue();
            }
            Enqueue(objectToPutIntoQueue);
        }

        /// <summary>
        /// Linear scan by FrameIndex; null when the frame is not queued.
        /// </summary>
        public IRDataFrame findFrame(int movieFrameNumber) {
            foreach (IRDataFrame item in this) {
                if (item.FrameIndex == movieFrameNumber) {
                    return item;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Bounded FIFO of decoded frames keyed by FrameNumber; GetIRData fills it and searches it with
    /// findNearestFrame.
    /// </summary>
    public class IRDataCache : System.Collections.Concurrent.ConcurrentQueue<IRDataInstance> {
        private int _maxItems;
        public IRDataCache(int maxItems) {
            _maxItems= maxItems;
        }

        public IRDataInstance Dequeue() {
            if (this.Count > 0) {
                IRDataInstance result;
                this.TryDequeue(out result);
                return result;
            } else {
                return null;
            }
        }

        public void Enqueue_Override(IRDataInstance objectToPutIntoQueue) {
            // Skips items that are already in the queue and
            // drops the oldest item when the queue is full
            foreach (IRDataInstance item in this) {
                if (item.FrameNumber == objectToPutIntoQueue.FrameNumber) {
                    return;
                }
            }

            // Eviction follows enqueue order, not use. With the capacity of 33 that GetIRData
            // uses, the 34th distinct frame evicts the one enqueued first, however recently it was
            // read.
            if (this.Count >= _maxItems) {
                Dequeue();
            }
            Enqueue(objectToPutIntoQueue);
        }

        /// <summary>
        /// Returns the exact frame if present, else the highest-numbered cached frame between
        /// nearestIndexFrameNumber and movieFrameNumber inclusive, else null. Example: cache {3, 5,
        /// 8}, target 9, lower bound 4, so 8 is returned; with lower bound 9, nothing is.
        /// </summary>
        public IRDataInstance findNearestFrame(int movieFrameNumber, int nearestIndexFrameNumber) {
            IRDataInstance retInstance = null;

            foreach (IRDataInstance item in this) {
                if (item.FrameNumber == movieFrameNumber) {
                    retInstance = item;
                    break;
                }

                if (item.FrameNumber <= movieFrameNumber &&
                    item.FrameNumber >= nearestIndexFrameNumber) {
                    if (retInstance == null ||
                        item.FrameNumber > retInstance.FrameNumber) {
                        retInstance = item;
                    }
                }
            }

            return retInstance;
        }
    }

    /// <summary>
    /// Pairs a frame number with its IR bytes and keeps the array passed in; GetIRData passes
    /// clones so cache entries stay separate from its working buffer.
    /// </summary>
    public class IRDataInstance {
        int _frameNumber;
        byte[] _irData;

        public int FrameNumber {
            get {
                return _frameNumber;
            }
        }

        public byte[] IRData {
            get {
                return _irData;
            }
        }

        public IRDataInstance(int frameNumber, byte[] irData) {
            _frameNumber = frameNumber;
            _irData = irData;
        }
    }
}
