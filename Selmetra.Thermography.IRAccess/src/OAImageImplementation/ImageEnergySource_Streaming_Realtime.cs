/*
 * Serves energy data for a live streaming source whose frames are pushed in by AddFrame and not
 * read from a file. Frames are kept in _frameList, keyed by frame index, and trimmed to the most
 * recent FramesToCache keys. The code that touches that dictionary in AddFrame,
 * GetIRDataFrameForSingleFrame and GetIRHeader runs under a lock on it. The energy methods get a
 * frame from GetEnergyFrame and apply the emissivity, background and transmission correction,
 * finding the calibration range by its calRangeIndex field. They then crop or rescale the result.
 * Dispose releases every held frame.
 */
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Streaming;
using Selmetra.Thermography.IRAccess.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using static Selmetra.Thermography.IRAccess.Streaming.StreamingHeaderHandler;
using static Selmetra.Thermography.IRAccess.Utilities.LosslessHighCompressionDecoder;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class ImageEnergySource_Streaming_Realtime : ImageEnergySource_Common, 
                                                        ImageEnergySource, 
                                                        INotifyPropertyChanged,
                                                        ImageEnergySource_Streaming,
                                                        IDisposable
    {
        #region public static methods
        /// <summary>
        /// Accepts only Streaming sources from a streaming-family camera that have no
        /// "MovieFrameData". Together with the movie-file class's check, a given source goes to at
        /// most one of the two.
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

                case ImageTypes.Streaming:
                    var ci = DictionaryBufferHelpers.GetCameraInfo(sourceData);
                    if (ci != null)
                    {
                        if (ci.cameraFamily == TI_FAMILY.TI_FAMILY_STREAMING)
                        {
                            rc = !sourceData.ContainsKey("MovieFrameData");
                        }
                    }
                    else
                    {
                        rc = false;
                    }
                    break;
                default:
                    rc = false;
                    break;
            }

            return rc;
        }

        public static ImageEnergySource_Streaming_Realtime New(ImageTypes imageType,
                                                               EmissivityBGTempTransmission ebt,
                                                               ref Dictionary<string, object> sourceData)
        {
            var rc = new ImageEnergySource_Streaming_Realtime();
            rc.EBTInfo = ebt;
            rc.SourceData = sourceData;
            return rc;
        }
        #endregion // public static methods

        #region public instance methods
        #region IDisposable
        /// <summary>
        /// Disposes every frame in both _frameCache and _frameList, clearing each slot before
        /// disposing it, then empties both dictionaries and requests a generation-0 collection.
        /// </summary>
        public void Dispose()
        {
            if (_frameCache != null)
            {
                int[] keys = _frameCache.Keys.ToArray();

                for (int I = 0; I < keys.Length; I++)
                {
                    IRDataFrame current = _frameCache[keys[I]];
                    _frameCache[keys[I]] = null;
                    if (current != null)
                    {
                        IDisposable disp = current as IDisposable;
                        if (disp != null)
                        {
                            disp.Dispose();
                        }
                        current = null;
                    }
                }
                _frameCache.Clear();
            }

            if (_frameList != null)
            {
                int[] keys = _frameList.Keys.ToArray();

                for (int I = 0; I < keys.Length; I++)
                {
                    IRDataFrame current = _frameList[keys[I]];
                    _frameList[keys[I]] = null;
                    if (current != null)
                    {
                        IDisposable disp = current as IDisposable;
                        if (disp != null)
                        {
                            disp.Dispose();
                        }
                        current = null;
                    }
                }
                _frameList.Clear();
            }

            GC.Collect(0);
        }
        #endregion  //IDisposable

        #region low level data acquisition methods
        /// <summary>
        /// Trimming runs before the insert and only when the count already exceeds FramesToCache.
        /// So with 50 frames, the 51st is added without trimming; on the next call one frame is
        /// removed and one added, and the list stays at 51. The lowest frame indices are removed
        /// and disposed. Re-adding an existing index replaces the old frame without disposing it.
        /// Always returns true.
        /// </summary>
        public bool AddFrame(IRDataFrame_Streaming frame)
        {
            lock (_frameList)
            {
                if (_frameList.Count > FramesToCache)
                {
                    int[] keys = _frameList.Keys.ToArray();

                    int frameToPurge = keys.Length - FramesToCache;

                    if (frameToPurge > 0)
                    {
                        Array.Sort(keys);
                        for (int I = 0; I < keys.Length - FramesToCache; I++)
                        {
                            var removedFrame = this._frameList[keys[I]];

                            _frameList.Remove(keys[I]);

                            if (removedFrame == null)
                            {
                                continue;
                            }
                            removedFrame.Dispose();
                        }
                    }
                }
                _frameList[frame.FrameIndex] = frame;
            }
            return true;
        }

        /// <summary>
        /// Looks only in _frameList and returns null when the index is not held there.
        /// </summary>
        public override IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {
            IRDataFrame_Streaming rc = null;
            lock (_frameList)
            {
                if (_frameList.TryGetValue(frameIndex, out rc))
                {
                    return rc;
                }
            }
            return null; 
        }
        #endregion // low level data acquisition methods

        #region energy processing
        /// <summary>
        /// Uses a 1x1 array so that the single pixel goes through the same correction as a whole
        /// frame.
        /// </summary>
        private void AdjustForEBT(int calRangeIndex, ref int pixelData, EmissivityBGTempTransmission ebtInfo)
        {
            int[,] pixels = new int[1,1];
            pixels[0, 0] = pixelData;
            AdjustForEBT(calRangeIndex, ref pixels, ebtInfo);
            pixelData = pixels[0, 0];
        }

        /// <summary>
        /// Matches on each entry's calRangeIndex field, not on its position in the list; returns
        /// null when no entry matches.
        /// </summary>
        private CALIBRATION_RANGE_INFO_VGPB FindCalRange(int index, CALIBRATION_DATA_VGPB calData)
        {
            CALIBRATION_RANGE_INFO_VGPB rc = null;
            foreach (var calRange in calData.calRangesInfo)
            {
                if (calRange.calRangeIndex == index)
                {
                    rc = calRange;
                    break;
                }
            }
            return rc;
        }

        /// <summary>
        /// A null ebtInfo falls back to EBTInfo. The energies for the range's minimum and maximum
        /// displayable temperatures bound the correction.
        /// </summary>
        private void AdjustForEBT(int calRangeIndex, ref int[,] pixelData, EmissivityBGTempTransmission ebtInfo)
        {
            if (ebtInfo == null)
            {
                ebtInfo = this.EBTInfo;
            }

            var calData = DictionaryBufferHelpers.GetCalibrationData_Gemini(SourceData);
            var calRangeInfo = FindCalRange(calRangeIndex, calData);

            float minR = calRangeInfo.minDisplayableTempC;
            float maxR = calRangeInfo.maxDisplayableTempC;
            var minEnergy = ImageTemperatureSource_Gemini.GraybodyEnergyForTemperature(minR, calRangeInfo);
            var maxEnergy = ImageTemperatureSource_Gemini.GraybodyEnergyForTemperature(maxR, calRangeInfo);

            ///////////////////////////////////////////////////////////////////////
            ImageTemperatureSource_Gemini.AdjustForEBT(ref pixelData, ebtInfo, minEnergy, maxEnergy, calRangeInfo);
            ///////////////////////////////////////////////////////////////////////
        }

        /// <summary>
        /// Returns null when the requested frame is not held, or when -1 is passed and the list is
        /// empty.
        /// </summary>
        public StreamingHeader GetIRHeader(int frameIndex)
        {
            lock (_frameList)
            {
                if (-1 == frameIndex)
                {
                    int[] keys = this._frameList.Keys.ToArray();
                    if (keys.Length > 0)
                    {
                        // Keys and the lookup below are taken under the lock that
                        // AddFrame takes.
                        frameIndex = keys.Min(); 
                    }
                }

                IRDataFrame_Streaming frame = null;
                if (_frameList.TryGetValue(frameIndex, out frame))
                {
                    return frame.IrHeader;
                }
            }
            return null;
        }

        /// <summary>
        /// Always corrects with _ebtInfo. With scaledToPIPDimensions set, it upsamples to the
        /// picture-in-picture area from the visible-light metadata. Returns null without an energy
        /// frame.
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
                // The correction uses the ebtInfo parameter; null falls back to the instance settings.
                AdjustForEBT(calRangeIndex, ref pixels, ebtInfo);

                int[,] energyFrame;

                // Negative width and height together mean the whole frame. An exact size match
                // also returns it unchanged.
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
        /// Applies the correction only for a non-null ebtInfo. Returns int.MaxValue when there is
        /// no energy frame. The point is used as [X, Y].
        /// </summary>
        public int GetEnergyValue(int frameIndex, Point p, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex)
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

        /// <summary>
        /// Forwards the property name to the base NotifyEBTChanged.
        /// </summary>
        public void EBTChanged(string property)
        {
            NotifyEBTChanged(property);
        }

        /// <summary>
        /// Gets the cold and hot point locations of a frame; falls back to legacy data.
        /// </summary>
        /// <param name="frameIndex">Target index</param>
        /// <param name="minFrameLoc">Cold point location</param>
        /// <param name="maxFrameLoc">Hot point location</param>
        /// <returns>found</returns>
        public override bool GetMinMaxLocations(int frameIndex, out Point minFrameLoc, out Point maxFrameLoc)
        {
            // Checks _frameCache first, then _frameList through GetIRDataFrameForSingleFrame. The
            // base class is used only when neither has a streaming frame.
            IRDataFrame frame = null;
            bool frameFound = this._frameCache.TryGetValue(frameIndex, out frame);
            IRDataFrame_Streaming streamingIRDataFrame = frame as IRDataFrame_Streaming;

            if (!frameFound || (null == streamingIRDataFrame))
            {
                streamingIRDataFrame = GetIRDataFrameForSingleFrame(frameIndex) as IRDataFrame_Streaming;
                if (null == streamingIRDataFrame)
                {
                    // get data frames for legacy data
                    return base.GetMinMaxLocations(frameIndex, out minFrameLoc, out maxFrameLoc);
                }
            }

            // The locations come from the frame's stored marker statistics, not from a search of
            // the pixels.
            minFrameLoc = streamingIRDataFrame.MarkerStats.Coldpoint_Index;
            maxFrameLoc = streamingIRDataFrame.MarkerStats.Hotpoint_Index;
            return true;
        }
        #endregion // energy processing  
        #endregion // public instance methods

        #region private instance

        #region streaming camera specific

        /// <summary>
        /// Maximum frames to cache.
        /// </summary>
        static int FramesToCache = 50;

        #region realtime processing
        /// <summary>
        /// IR Data cached - indexed by Frame Number.
        ///    keys --> frame number
        /// values --> streaming IR data frame.
        /// </summary>
        private Dictionary<int /* frame */, IRDataFrame_Streaming /* data */> _frameList = new Dictionary<int, IRDataFrame_Streaming>();
        #endregion // realtime processing

        #endregion // streaming camera specific

        #region field calibration support
        #region raw IR data access methods
        /// <summary>
        /// IS3Reader configured for MKV input.
        /// </summary>
        private BinaryReader _is3Reader;

        /// <summary>
        /// Max cached ir data items
        /// </summary>
        private const int maxCachedIRDataItems = 20;

        /// <summary>
        /// IR Data cache
        /// </summary>
        private IRDataCache _irDataCache = new IRDataCache(maxCachedIRDataItems);

        #endregion // raw IR data access methods
        #endregion // field calibration support
        #endregion // private instance
    }
}
