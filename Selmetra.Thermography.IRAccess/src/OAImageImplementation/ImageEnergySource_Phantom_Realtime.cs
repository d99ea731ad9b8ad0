/*
 * Holds live frames pushed from a streaming Phantom camera and serves them as energy arrays,
 * headers and min/max locations. The camera side calls AddFrame, which stores each frame by index
 * in _frameList_Phantom and keeps the count near 50 by disposing the lowest indexes, while readers
 * take the same lock to look frames up. Energy requests go through GetEnergyFrame followed by the
 * optional picture-in-picture rescale or region selection. Dispose swaps out and disposes both the
 * inherited frame cache and the frame list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class ImageEnergySource_Phantom_Realtime : ImageEnergySource_Common, ImageEnergySource, ImageEnergySource_Phantom, ImageEnergySink_Phantom, IDisposable
    {
        #region Private Member Vars

        private BinaryReader _is3Reader = null;
        private const int _maxCachedIRDataItems = 20;
        private IRDataCache _irDataCache = new IRDataCache(_maxCachedIRDataItems);

        private Dictionary<int, IRDataFrame_Phantom> _frameList_Phantom = new Dictionary<int, IRDataFrame_Phantom>();

        /// <summary>
        /// Static and writable, so one limit is shared by every instance; AddFrame compares against
        /// it before inserting.
        /// </summary>
        static  int FramesToCache = 50;
        
        #endregion

        /// <summary>
        /// Mirror of the IS3 check: a streaming request from a Phantom camera is accepted only when
        /// MovieFrameData is absent, which marks live data rather than a recorded file.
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
                case ImageTypes.Streaming:
                    {
                        // check that we have received correct camera info
                        THERMAL_IMAGER_INFO_DATA_GPB camInfo = DictionaryBufferHelpers.GetCameraInfo(sourceData);

                        if (camInfo != null)
                        {
                            if (camInfo.cameraFamily == TI_FAMILY.TI_FAMILY_PHANTOM)
                            {
                                // check whether we have a valid MovieFrameData value
                                // i.e. whether this is an IS3 file or a live view from the Phantom camera
                                if (!sourceData.ContainsKey("MovieFrameData"))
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
        /// No file name or visible-light callback is set here; frames reach this source only
        /// through AddFrame.
        /// </summary>
        public static ImageEnergySource_Phantom_Realtime New(ImageTypes imageType,
                                                                             EmissivityBGTempTransmission ebt,
                                                                             ref Dictionary<String, Object> sourceData)
        {
            ImageEnergySource_Phantom_Realtime emitter = new ImageEnergySource_Phantom_Realtime();

            emitter.EBTInfo = ebt;
            emitter.SourceData = sourceData;

            return emitter;
        }


        #region IDisposable Members

        public void Dispose()
        {
            // Each dictionary is replaced by an empty one before its frames are disposed, so code
            // reading the field afterwards finds an empty collection rather than disposed frames.
            Dictionary<int, IRDataFrame> empty_frameCache = new Dictionary<int, IRDataFrame>();
            Dictionary<int, IRDataFrame> poorlyNamedDictionaryReference = _frameCache;
            _frameCache = empty_frameCache;
            foreach (IRDataFrame frame in poorlyNamedDictionaryReference.Values)
            {
                if (frame != null)
                {
                    IDisposable disposable = frame as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }

            Dictionary<int, IRDataFrame_Phantom> empty_frameList = new Dictionary<int, IRDataFrame_Phantom>();
            Dictionary<int, IRDataFrame_Phantom> poorlyNamedDictionaryReference_2 = _frameList_Phantom;
            _frameList_Phantom = empty_frameList;
            // Frames are disposed only when they implement IDisposable; null values are skipped.
            foreach (IRDataFrame frame in poorlyNamedDictionaryReference_2.Values)
            {
                if (frame != null)
                {
                    IDisposable disposable = frame as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }

            // special case: this is typically followed by a garbage-collection, so force it right away.
            GC.Collect(0);
        }

        #endregion

        /// <summary>
        /// Always returns true. The lock on _frameList_Phantom is the same one every reader in this
        /// class takes.
        /// </summary>
        public bool AddFrame(IRDataFrame_Phantom frame)
        {

            lock (_frameList_Phantom)
            {
                #region Prune the list of frames we should keep

                // Pruning runs before the insert and only above 50 entries, so the list settles at
                // 51: at 51 the lowest index is removed and disposed, then a new frame makes 51
                // again.
                if (_frameList_Phantom.Count > FramesToCache)
                {
                    int[] frameIndexes = _frameList_Phantom.Keys.ToArray();
                    int framesToRemove = frameIndexes.Length - FramesToCache;

                    if (framesToRemove > 0)
                    {
                        // Sorting the keys makes the lowest frame indexes the ones removed,
                        // whatever order the frames arrived in.
                        Array.Sort(frameIndexes);
                        for (int i = 0; i < framesToRemove; i++)
                        {
                            IRDataFrame_Phantom f = _frameList_Phantom[frameIndexes[i]];
                            _frameList_Phantom.Remove(frameIndexes[i]);
                            if (f != null)
                            {
                                f.Dispose();
                            }
                        }
                    }
                }

                #endregion

                // A frame with an index already present replaces the stored entry.
                _frameList_Phantom[frame.FrameIndex] = frame;
            }

            return true;
        }

        /// <summary>
        /// Reads under the same lock that AddFrame holds; returns null for frames that were
        /// never added or have been pruned.
        /// </summary>
        public override IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {
            IRDataFrame_Phantom frame = null;

            lock (_frameList_Phantom)
            {
                // The stored instance itself is returned, so a later prune that removes it
                // disposes the same object the caller holds.
                if (_frameList_Phantom.TryGetValue(frameIndex, out frame))
                {
                    return frame;
                }
            }

            return null;
        }

        public Phantom.PhantomWrapper.VC_IRB_IRDATA_HEADER GetIrbIRHeader(int frameIndex)
        {
            lock (_frameList_Phantom)
            {
                // -1 selects the lowest stored index; with an empty list it stays -1 and the
                // lookup below gives null.
                if (-1 == frameIndex)
                {
                    int[] indexList = _frameList_Phantom.Keys.ToArray();
                    if (indexList.Length > 0)
                    {
                        frameIndex = indexList.Min();
                    }
                }

                IRDataFrame_Phantom frame = null;
                if (_frameList_Phantom.TryGetValue(frameIndex, out frame))
                {
                    return frame.IrbIRHeader;
                }
            }


            return null;
        }



        
        private void AdjustForEBT(int calRangeIndex, ref int pixelData, EmissivityBGTempTransmission ebtInfo)
        {
            
        }

        private void AdjustForEBT(int calRangeIndex, ref int[,] pixelData, EmissivityBGTempTransmission ebtInfo)
        {
        }
        
        #region Energy Value Retrieval

        /// <summary>
        /// Same flow as the IS3 source: fetch the frame through GetEnergyFrame, then optionally
        /// resize it to the visible-light picture-in-picture area, whose metadata must exist for
        /// that frame.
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

                // Whole frame when both sizes are negative or match the frame; rescale when both
                // exceed it; any mixed case, such as only the width larger, goes to SelectRegion.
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
        /// int.MaxValue signals that no frame was returned; p indexes the array as [x, y], and the
        /// EBT step runs only when ebtInfo is given.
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


        #endregion

        public void NotifyEBTChanged()
        {
        }

        #region ImageEnergySource Property Overrides

        /// <summary>
        /// Looks in the inherited _frameCache first, then in the streamed list; the frame's marker
        /// statistics supply the cold point as minimum and the hot point as maximum. When neither
        /// holds a Phantom frame, the base implementation decides the result.
        /// </summary>
        public override bool GetMinMaxLocations(int frameIndex, out System.Drawing.Point minFrameLoc, out System.Drawing.Point maxFrameLoc)
        {
            IRDataFrame frame = null;
            bool gotFrameIndex = _frameCache.TryGetValue(frameIndex, out frame);
            IRDataFrame_Phantom phantomFrame = frame as IRDataFrame_Phantom;
            if (!gotFrameIndex || null == phantomFrame)
            {
                phantomFrame = (GetIRDataFrameForSingleFrame(frameIndex) as IRDataFrame_Phantom);
                if (phantomFrame == null)
                {
                    return base.GetMinMaxLocations(frameIndex, out minFrameLoc, out maxFrameLoc);
                }
            }

            minFrameLoc = phantomFrame.MarkerStats.Coldpoint_Index;
            maxFrameLoc = phantomFrame.MarkerStats.Hotpoint_Index;

            return true;
        }

        #endregion

    }
}
