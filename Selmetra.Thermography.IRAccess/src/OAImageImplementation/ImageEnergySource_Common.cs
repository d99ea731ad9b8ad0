/*
 * Base for image energy sources. It holds the source dictionary, file name, emissivity settings
 * and a visible-light metadata callback, and keeps a cache of IR data frames keyed by frame index.
 * Derived classes override GetIRDataFrameForSingleFrame; GetEnergyFrame checks the cache, calls
 * that override on a miss, and hands out a clone of the pixel array so callers can change it
 * without touching the cached frame. NotifyEBTChanged empties the cache, runs the HandleEBTChange
 * hook and raises PropertyChanged. The min/max helpers scan a fetched frame.
 */
using System;
using System.Collections.Generic;
using Selmetra.Thermography.IRAccess;
using System.Drawing;
using System.ComponentModel;
using Selmetra.Thermography.IRAccess.Utilities;
using System.Linq;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class ImageEnergySource_Common
    {
        protected string _fileName;
        public event PropertyChangedEventHandler PropertyChanged;

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        protected EmissivityBGTempTransmission _ebtInfo;
        public EmissivityBGTempTransmission EBTInfo
        {
            get { return _ebtInfo; }
            set { _ebtInfo = value; }
        }
        protected GetControlImageMetaData _vlFrameCallback;
        public GetControlImageMetaData VLFrameCallback
        {
            get { return _vlFrameCallback; }
            set {  _vlFrameCallback = value; }
        }
        protected Dictionary<string, object> _sourceData;
        public Dictionary<string, object> SourceData
        {
            get { return _sourceData; }
            set { _sourceData = value; }
        }
        /// <summary>
        /// Returns null when no callback has been set; callers treat that as "no visible-light
        /// frame".
        /// </summary>
        protected VL_IMAGE_METADATA_VGPB GetVLDataFrame(int frameIndex)
        {
            VL_IMAGE_METADATA_VGPB retVal = null;
            if (this._vlFrameCallback != null)
            {
                retVal = _vlFrameCallback(frameIndex);
            }
            return retVal;
        }

        protected bool _frameRecalcNeeded = false;
        /// <summary>
        /// The cache is cleared before the hook and the event run, so any handler that fetches a
        /// frame gets it rebuilt through GetIRDataFrameForSingleFrame rather than from the cache.
        /// </summary>
        public void NotifyEBTChanged(string propertyName)
        {
            _frameRecalcNeeded = true;
            this.ClearFrameCache();
            HandleEBTChange(propertyName);
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        protected virtual void HandleEBTChange(string propertyName)
        {
        }
        protected int MAX_CACHE_ENTRIES = 10;
        protected Dictionary<int, IRDataFrame> _frameCache = new Dictionary<int, IRDataFrame>();
        /// <summary>
        /// If the dictionary is null it is re-created, so later cache lookups have a dictionary to
        /// use.
        /// </summary>
        protected void ClearFrameCache()
        {
            if(_frameCache != null) _frameCache.Clear();
            else _frameCache = new Dictionary<int, IRDataFrame>();
        }
        /// <summary>
        /// Eviction removes the smallest frame index, not the least recently used one. It runs
        /// before the insert, so the dictionary can hold up to the limit plus one. Example with a
        /// limit of 10 and keys 0–10 cached: adding 20 removes 0 and leaves 11 entries. Re-adding
        /// an existing index overwrites it, and the parameter hides the field of the same name.
        /// </summary>
        protected bool AddToCache(int frameIndex, IRDataFrame frame, int MAX_CACHE_ENTRIES)
        {
            while (_frameCache.Count > MAX_CACHE_ENTRIES)
            {
                int[] keys = (from k in _frameCache.Keys orderby k select k).ToArray<int>();
                _frameCache.Remove(keys[0]);
            }
            _frameCache[frameIndex] = frame;
            return true;
        }
        /// <summary>
        /// Frames that come back null are never cached, so they are requested again on every call.
        /// In that case the method returns null with a scale factor of 1 and a range index of 0.
        /// Only the cached frame's PixelData is cloned before it is returned.
        /// </summary>
        [System.CLSCompliant(false)]
        protected virtual int[,] GetEnergyFrame(int frameIndex, out int irScaleFactor, out int calRangeIndex)
        {
            int[,] output = null;
            IRDataFrame irFrame = null;
            if (!_frameCache.TryGetValue(frameIndex, out irFrame))
            {
                irFrame = this.GetIRDataFrameForSingleFrame(frameIndex);
                if (irFrame != null)
                {
                    AddToCache(frameIndex, irFrame, MAX_CACHE_ENTRIES);
                }
            }
            if (irFrame != null)
            {
                output = irFrame.PixelData.Clone() as int[,];
                irScaleFactor = irFrame.IRScaleFactor;
                calRangeIndex = irFrame.CalRangeIndex;
            }
            else
            {
                irScaleFactor = 1;
                calRangeIndex = 0;
            }
            return output;
        }
        /// <summary>
        /// The scan runs row by row (y outer), and strict comparisons keep the first location found
        /// for tied values. Example: if the lowest value 5 sits at (0,0) and at (3,1), the minimum
        /// location is (0,0). With no frame, the result is false and both points are (-1,-1).
        /// </summary>
        public virtual bool GetMinMaxLocations(int frameIndex, out Point minFrameLoc, out Point maxFrameLoc)
        {
            bool retVal = false;
            minFrameLoc = new Point(-1, -1);
            maxFrameLoc = new Point(-1, -1);
            int irScaleFactor = 0;
            int calRangeIndex = 0;
            int[,] energyFrame = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (energyFrame != null)
            {
                int height = energyFrame.GetLength(1);
                int width = energyFrame.GetLength(0);
                int x, y;
                int minEnergy = Int32.MaxValue;
                int maxEnergy = Int32.MinValue;
                for (y = 0; y < height; y++)
                {
                    for (x = 0; x < width; x++)
                    {
                        int energy = energyFrame[x, y];
                        if (minEnergy > energy) { minEnergy = energy; minFrameLoc.X = x; minFrameLoc.Y = y; }
                        if (maxEnergy < energy) { maxEnergy = energy; maxFrameLoc.X = x; maxFrameLoc.Y = y; }
                    }
                }
                retVal = true;
            }
            return retVal;
        }
        /// <summary>
        /// With no frame, the result is false and the defaults are 0 and 65535. Otherwise the
        /// values are read from the frame at the locations GetMinMaxLocations reports.
        /// </summary>
        public virtual bool GetMinMax(int frameIndex, out int minFrameValue, out int maxFrameValue, out int calRangeIndex)
        {
            bool retVal = false;
            int irScaleFactor = 1;
            int[,] energyValues = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (energyValues != null)
            {
                Point p, q;
                retVal = GetMinMaxLocations(frameIndex, out p, out q);
                minFrameValue = energyValues[p.X, p.Y];
                maxFrameValue = energyValues[q.X, q.Y];
                retVal = true;
            }
            else
            {
                minFrameValue = 0;
                maxFrameValue = 65535;
            }
            return retVal;
        }
        /// <summary>
        /// The base returns null, so a class that doesn't override this reports no frame to every
        /// energy query.
        /// </summary>
        public virtual IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {
            return null;
        }
    }
}
