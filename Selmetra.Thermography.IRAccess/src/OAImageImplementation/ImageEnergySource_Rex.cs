/*
 * Supplies raw per-pixel energy frames for an IR image from a source-data dictionary. New only
 * stores the emissivity/background/transmission settings, the callback and the dictionary. The
 * frame provider is built on the first frame request, from either a temporary-file proxy or a
 * single-frame byte array found in that dictionary. Every later request reuses it until
 * ReleaseTemporaryFile clears it. Energy reads go through GetEnergyFrame, which copies the
 * provider's pixel matrix. The region and point variants first push the given EBT settings onto
 * the provider.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using System.ComponentModel;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class ImageEnergySource_Rex : ImageEnergySource_Common, ImageEnergySource, INotifyPropertyChanged
    {
        /// <summary>
        /// Created on demand by GetIRDataFrameForSingleFrame; null means no frame source has been
        /// opened yet, or it was released.
        /// </summary>
        private FrameData_Rex _frameDataProvider = null;

        /// <summary>
        /// For IRImage, a string answer from the full-capability probe decides on its own and must
        /// equal "true", ignoring case. Any other answer falls back to checking for a single-frame
        /// byte array. VISIBLE_LIGHT_IMAGE and every other type give false.
        /// </summary>
        public static bool CanHandleThis(ImageTypes imageType, System.Collections.Generic.Dictionary<string, object> sourceData)
        {
            bool result = false;

            Selmetra.Thermography.IRAccess.ProtocolBuffers.THERMAL_IMAGER_INFO_DATA_GPB gpbCameraInfo =
                        Selmetra.Thermography.IRAccess.OAImageImplementation.DictionaryBufferHelpers.GetCameraInfo(sourceData);


            switch (imageType)
            {
                case ImageTypes.IRImage:
                    object dataSource = DictionaryBufferHelpers.GetDatasetForSingleFrame_RexFullCapability(-1, sourceData, true);
                    if (dataSource is string)
                    {
                        result = String.Compare(dataSource as string, "true", StringComparison.InvariantCultureIgnoreCase) == 0;
                    }
                    else
                    {
                        byte[] singleFrameData = DictionaryBufferHelpers.GetDatasetForSingleFrame_RexSimple(-1, sourceData);
                        if (singleFrameData != null) result = true;
                    }
                    break;
                case ImageTypes.VISIBLE_LIGHT_IMAGE:
                    break;

            }
            return result;
        }

        /// <summary>
        /// Only stores settings; nothing is read from sourceData until the first frame request.
        /// </summary>
        public static ImageEnergySource_Rex New(ImageTypes imageType,
                                                    GetControlImageMetaData vlFrameCallback,
                                                    EmissivityBGTempTransmission ebt,
                                                    ref System.Collections.Generic.Dictionary<string, object> sourceData)
        {
            ImageEnergySource_Rex result = new ImageEnergySource_Rex();
            result.EBTInfo = ebt;
            result.VLFrameCallback = vlFrameCallback;
            result.SourceData = sourceData;

            return result;
        }

        /// <summary>
        /// Deletes the temporary archive the frame provider reads from, if it made one.
        /// </summary>
        public void ReleaseTemporaryFile()
        {
            if (_frameDataProvider != null)
            {
                _frameDataProvider.ReleaseTemporaryFile();
            }
            // Clearing the field makes the next frame request rebuild the provider from
            // SourceData.
            _frameDataProvider = null;
        }

        /// <summary>
        /// Builds the provider once and then answers every call from it, whatever frameIndex later
        /// calls pass. A TemporaryFileProxy from the full-capability lookup takes priority;
        /// otherwise the byte array for frameIndex is used. Both paths pass the dictionary's camera
        /// info and calibration data. Returns null when neither source exists.
        /// </summary>
        public override IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {
            IRDataFrame frameData = null;

            if (_frameDataProvider == null)
            {
                Object dataSource = DictionaryBufferHelpers.GetDatasetForSingleFrame_RexFullCapability(-1, _sourceData, false);
                if (dataSource is Selmetra.Thermography.IRAccess.Utilities.TemporaryFileProxy)
                {
                    THERMAL_IMAGER_INFO_DATA_GPB c = Selmetra.Thermography.IRAccess.OAImageImplementation.DictionaryBufferHelpers.GetCameraInfo(this.SourceData);
                    CalibrationInfo calData = DictionaryBufferHelpers.GetCalibrationData(this.SourceData);
                    _frameDataProvider = FrameData_Rex.New(dataSource as TemporaryFileProxy, 0, c, calData);
                }
                else
                {
                    byte[] singleFrameData = DictionaryBufferHelpers.GetDatasetForSingleFrame_RexSimple(frameIndex, this.SourceData);
                    if ((singleFrameData != null) && (singleFrameData != null) )
                    {
                        THERMAL_IMAGER_INFO_DATA_GPB c = Selmetra.Thermography.IRAccess.OAImageImplementation.DictionaryBufferHelpers.GetCameraInfo(this.SourceData);
                        CalibrationInfo calData = DictionaryBufferHelpers.GetCalibrationData(this.SourceData);
                        _frameDataProvider = FrameData_Rex.New(singleFrameData, 0, c, calData);
                    }
                }
            }

            if (_frameDataProvider != null)
            {
                frameData = _frameDataProvider.GetIRDataFrameForSingleFrame(frameIndex);
            }


            return frameData;
        }

        /// <summary>
        /// Returns the copied frame from GetEnergyFrame, or null when there is no frame; the out
        /// values come from GetEnergyFrame in both cases.
        /// </summary>
        public int[,] GetEnergyValues(int frameIndex,
                                        bool scaledToPIPDimensions,
                                        out int irScaleFactor,
                                        out int calRangeIndex)
        {
            int[,] result = null;

            int[,] data = this.GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (data != null)
            {
                result = data;
            }

            return result;

        }

        /// <summary>
        /// Clones PixelData so callers can change the returned matrix without touching the frame
        /// held by the provider. Without a frame it returns null, with scale factor 1 and range
        /// index 0.
        /// </summary>
        [CLSCompliant(false)]
        protected override int[,] GetEnergyFrame(int frameIndex, out int irScaleFactor, out int calRangeIndex)
        {
            int[,] result = null;

            IRDataFrame VarFrame = null;
            VarFrame = this.GetIRDataFrameForSingleFrame(frameIndex);

            if (VarFrame != null)
            {
                result = (int[,])VarFrame.PixelData.Clone();
                irScaleFactor = VarFrame.IRScaleFactor;
                calRangeIndex = VarFrame.CalRangeIndex;
                VarFrame = null;
            }
            else
            {
                irScaleFactor = 1;
                calRangeIndex = 0;
            }

            return result;
        }

        private void AdjustForEBT(int calRangeIndex, ref int pixelData, EmissivityBGTempTransmission ebtInfo)
        {
            this._frameDataProvider.EBTInfo = ebtInfo;
        }

        private void AdjustForEBT(int calRangeIndex, ref int[,] pixelData, EmissivityBGTempTransmission ebtInfo)
        {
            this._frameDataProvider.EBTInfo = ebtInfo;
        }

        /// <summary>
        /// The provider must exist before ebtInfo can be set on it, so it is loaded first; the
        /// frame is then read and shaped to region. Width and height both negative, or both equal
        /// to the frame's first and second dimensions, give the whole frame. Both larger give a
        /// nearest-neighbour rescale to the region size, and any other case is cut out with
        /// SelectRegion. For a 320x240 frame, a 640x480 region is rescaled, while 100x50 is
        /// selected.
        /// </summary>
        public int[,] GetEnergyValues(int frameIndex, Rectangle region, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex)
        {
            int[,] result = null;

            // Loads the frame provider first when no frame has been loaded yet.
            if (_frameDataProvider == null) this.GetIRDataFrameForSingleFrame(frameIndex);
            EmissivityBGTempTransmission prevEBT = (_frameDataProvider != null) ? _frameDataProvider.EBTInfo : default(EmissivityBGTempTransmission);
            if (_frameDataProvider != null) _frameDataProvider.EBTInfo = ebtInfo;

            int[,] data = this.GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (data != null)
            {
                int[,] region2 = null;
                if ((region.Width < 0) && (region.Height < 0))
                {
                    region2 = data;
                }
                else if ((region.Width == data.GetLength(0)) && (region.Height == data.GetLength(1)))
                {
                    region2 = data;
                }
                else if ((region.Width > data.GetLength(0)) && (region.Height > data.GetLength(1)))
                {
                    region2 = Selmetra.Thermography.IRAccess.Utilities.PixelUtilities.RescaleUsingNearestNeighbor<int>(data, region.Width, region.Height);
                }
                else
                {
                    region2 = PixelUtilities.SelectRegion(data, region);
                }
                result = region2;
            }

            return result;
        }

        /// <summary>
        /// Sets ebtInfo on the provider the same way as the region variant, then returns data[p.X,
        /// p.Y]. int.MaxValue means no frame was available, and a point outside the matrix throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int GetEnergyValue(int frameIndex, Point p, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex)
        {
            int result = int.MaxValue;

            if (this._frameDataProvider == null) this.GetIRDataFrameForSingleFrame(frameIndex);
            EmissivityBGTempTransmission prevEBT = (this._frameDataProvider != null) ? this._frameDataProvider.EBTInfo : default(EmissivityBGTempTransmission);
            if (_frameDataProvider != null) _frameDataProvider.EBTInfo = ebtInfo;

            int[,] data = this.GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (data != null)
            {
                result = data[p.X, p.Y];
            }

            return result;
        }

        public void NotifyEBTChanged()
        {
            return;
        }
    }
}
