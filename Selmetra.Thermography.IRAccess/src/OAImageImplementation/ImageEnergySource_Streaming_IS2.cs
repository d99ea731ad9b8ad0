/*
 * Supplies energy data for IR images from streaming-family cameras. The static CanHandleThis check
 * and New factory let a caller pick and build this source from a source-data dictionary. Energy
 * requests fetch the frame through GetEnergyFrame, may crop or rescale it, and then pass it to
 * AdjustForEBT. AdjustForEBT converts the calibration range's displayable temperature limits to
 * energy and applies emissivity, background temperature and transmission through
 * ImageTemperatureSource_Gemini. GetIRDataFrameForSingleFrame builds a
 * StreamingSingleFrameDataProvider from the frame's raw buffers once and reuses it for every later
 * call.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Selmetra.Thermography.IRAccess.LegacyIS2;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using TI_FAMILY = Selmetra.Thermography.IRAccess.ProtocolBuffers.TI_FAMILY;
using Selmetra.Thermography.IRAccess.Streaming;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    class ImageEnergySource_Streaming_IS2 : ImageEnergySource_Common, ImageEnergySource, INotifyPropertyChanged
    {
        #region Factory stuff
        /// <summary>
        /// True only for IRImage requests whose camera info in sourceData reports the streaming
        /// family; if there is no camera info entry, the result is false.
        /// </summary>
        public static bool CanHandleThis(ImageTypes imageType, Dictionary<string, object> sourceData)
        {
            bool fCanHandle = false;

            if (imageType == ImageTypes.IRImage)
            {
                THERMAL_IMAGER_INFO_DATA_GPB cameraInfo = DictionaryBufferHelpers.GetCameraInfo(sourceData);

                if ((cameraInfo != null) && (cameraInfo.cameraFamily == TI_FAMILY.TI_FAMILY_STREAMING))
                {
                    fCanHandle = true;
                }
            }

            return fCanHandle;
        }

        public static ImageEnergySource_Streaming_IS2 New(ImageTypes imageType, GetControlImageMetaData vlFrameCallback, EmissivityBGTempTransmission ebt, ref Dictionary<string, object> sourceData)
        {
            // The object initializer stores the EBT settings, the VL callback and the source
            // dictionary; sourceData is passed by ref, but only its current reference is kept.
            ImageEnergySource_Streaming_IS2 instance = new ImageEnergySource_Streaming_IS2() { EBTInfo = ebt, VLFrameCallback = vlFrameCallback, SourceData = sourceData };

            return instance;
        }

        #endregion
        /// <summary>
        /// Built on the first successful call and then reused for every later frame index. It stays
        /// null until both the IR data and the streaming header are found.
        /// </summary>
        StreamingSingleFrameDataProvider _frameDataProvider = null;
        public override IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {
            IRDataFrame dataFrame = null;
            if (_frameDataProvider == null)
            {
                object data = null;
                object ir16Header=null;
                object vlData = null;
                Dictionary<string, object> datasetForFrame=DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, SourceData);
                if (datasetForFrame != null)
                {
                    if (datasetForFrame.ContainsKey("IR.data"))
                    {
                        datasetForFrame.TryGetValue("IR.data", out data);
                    }

                    // If both "IR.data" and "IRxFocus.data" are present, this later lookup
                    // overwrites data, so the IRxFocus buffer wins.
                    if (datasetForFrame.ContainsKey("IRxFocus.data"))
                    {
                        datasetForFrame.TryGetValue("IRxFocus.data", out data);
                    }

                    if (datasetForFrame.ContainsKey("VL.data"))
                    {
                        datasetForFrame.TryGetValue("VL.data", out vlData);
                    }

                    if (datasetForFrame.ContainsKey("Streaming.Header"))
                    {
                        datasetForFrame.TryGetValue("Streaming.Header", out ir16Header);
                    }

                    // The VL buffer is optional and may be passed as null. Without IR data or a
                    // header, no provider is created and the method returns null.
                    if ((data != null)&&(ir16Header!=null))
                    {
                        _frameDataProvider = StreamingSingleFrameDataProvider.New((byte[])data, (byte[])ir16Header, (byte[])vlData);
                    }
                }
            }

            if (_frameDataProvider != null)
            {
                dataFrame = _frameDataProvider.GetIRDataFrameForSingleFrame(frameIndex);
            }

            return dataFrame;
        }

        /// <summary>
        /// Returns null when no energy frame exists. The null argument makes the correction use the
        /// instance's EBTInfo, and it is applied at native resolution before any rescale.
        /// </summary>
        public int[,] GetEnergyValues(int frameIndex, bool scaledToPIPDimensions, out int irScaleFactor, out int calRangeIndex)
        {
            int[,] energyValues = null;
            int[,] nativeFormat = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (nativeFormat != null)
            {
                AdjustForEBT(calRangeIndex, ref nativeFormat, null);

                if (scaledToPIPDimensions)
                {
                    VL_IMAGE_METADATA_VGPB vlFrame = null;
                    vlFrame = GetVLDataFrame(frameIndex);
                    // Nearest-neighbour resize to the VL picture-in-picture area. For example, a
                    // 160x120 frame with a 320x240 PIP area repeats each pixel in a 2x2 block.
                    energyValues = PixelUtilities.RescaleUsingNearestNeighbor(nativeFormat, (int)vlFrame.pipModeAreaWidth, (int)vlFrame.pipModeAreaHeight);
                }
                else
                {
                    energyValues = nativeFormat;
                }

            }

            return energyValues;
        }

        /// <summary>
        /// Wraps a single value in a 1x1 array so it goes through the same array-based correction,
        /// then copies the adjusted value back.
        /// </summary>
        private void AdjustForEBT(int calRangeIndex, ref int pixelData, EmissivityBGTempTransmission ebtInfo)
        {
            int[,] pixelDataArray = new int[1, 1];
            pixelDataArray[0, 0] = pixelData;
            AdjustForEBT(calRangeIndex, ref pixelDataArray, ebtInfo);
            pixelData = pixelDataArray[0, 0];
        }
        private void AdjustForEBT(int calRangeIndex, ref int[,] pixelData, EmissivityBGTempTransmission ebtInfo)
        {
            // A null argument falls back to the EBT settings stored on this instance.
            if (ebtInfo == null)
            {
                ebtInfo = EBTInfo;
            }

            // calRangeIndex comes from GetEnergyFrame and must be a valid index into the Gemini
            // calibration data's range list.
            CALIBRATION_RANGE_INFO_VGPB calRange = DictionaryBufferHelpers.GetCalibrationData_Gemini(SourceData).calRangesInfo[calRangeIndex];

            float minDisplayableTempC = calRange.minDisplayableTempC;
            float maxDisplayableTempC = calRange.maxDisplayableTempC;

            // The range's displayable temperature limits are turned into graybody energies, so the
            // correction is bounded by the same range in energy units.
            int minDisplayableEnergy = ImageTemperatureSource_Gemini.GraybodyEnergyForTemperature(minDisplayableTempC, calRange);
            int maxDisplayableEnergy = ImageTemperatureSource_Gemini.GraybodyEnergyForTemperature(maxDisplayableTempC, calRange);

            ImageTemperatureSource_Gemini.AdjustForEBT(ref pixelData, ebtInfo, minDisplayableEnergy, maxDisplayableEnergy, calRange);

        }

        public int[,] GetEnergyValues(int frameIndex, Rectangle region, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex)
        {
            int[,] pdat = null;
            int[,] energyFrame = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (energyFrame != null)
            {
                int[,] energyValues;
                // Chooses the source pixels. Negative width and height mean the whole frame, and
                // an exact size match also uses the frame as is. A region larger in both
                // dimensions rescales the whole frame to the region size, and anything else is
                // cropped with SelectRegion. Width is compared with dimension 0 and height with
                // dimension 1, so the arrays are indexed [x, y].
                if ((region.Width < 0) && (region.Height < 0))
                {
                    energyValues = energyFrame;   //  Use the whole frame
                }
                else if ((region.Width == energyFrame.GetLength(0)) && (region.Height == energyFrame.GetLength(1)))
                {
                    energyValues = energyFrame;
                }
                else if ((region.Width > energyFrame.GetLength(0)) && (region.Height > energyFrame.GetLength(1)))
                {
                    //  Rescale the energy frame to fit the region
                    energyValues = PixelUtilities.RescaleUsingNearestNeighbor(energyFrame, region.Width, region.Height);
                }
                else
                {
                    energyValues = PixelUtilities.SelectRegion(energyFrame, region);
                }

                // apply ebt
                AdjustForEBT(calRangeIndex, ref energyValues, ebtInfo);

                pdat = energyValues;
            }

            return pdat;
        }

        public int GetEnergyValue(int frameIndex, Point p, Selmetra.Thermography.IRAccess.EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex)
        {
            // int.MaxValue is returned when no energy frame is available.
            int pdat = int.MaxValue;
            int[,] energyFrame = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (energyFrame != null)
            {
                // Indexed [x, y] like the other energy arrays; a point outside the frame throws.
                int energyValue = energyFrame[p.X, p.Y];
                AdjustForEBT(calRangeIndex, ref energyValue, ebtInfo);
                pdat = energyValue;
            }
            return pdat;
        }

        /// <summary>
        /// Has no body. Requests without explicit settings read EBTInfo at call time, so a changed
        /// setting applies on the next call.
        /// </summary>
        public void NotifyEBTChanged()
        {
        }
    }
}
