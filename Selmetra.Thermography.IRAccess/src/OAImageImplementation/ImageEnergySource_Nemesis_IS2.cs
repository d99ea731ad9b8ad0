/*
 * Supplies energy values for a single Nemesis IR image whose raw data is held in the source
 * dictionary under IRData.Nemesis. The first single-frame request casts that entry to P_DATA_V2
 * and builds one NemesisSingleFrameData provider, which later requests reuse. The energy methods
 * take frames from the base GetEnergyFrame, apply the emissivity, background and transmission
 * adjustment from the Nemesis calibration range, and optionally rescale or crop. A static helper
 * doubles the pixel coordinates of every user-defined marker found in a nested dictionary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.LegacyIS2;

/*
 *          ROIs in sample       ROI counts
 * Spot     x=320, y=255         Min - 672
 * Box      1,1 through 630,510  Max - 16068, Mean - 10614.2, STD - 173.2
 * Ellipse  UL=100,100 LR=270,430
 */

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Temperature source for Nemesis data, which is the raw TrueIR(tm) data.
    /// All adjustments (20:1, Plate Calibration) are performed outside of this class.
    /// </summary>
    public class ImageEnergySource_Nemesis_IS2 : ImageEnergySource_Common, ImageEnergySource
    {
        /// <summary>
        /// Built by the first GetIRDataFrameForSingleFrame call that succeeds, and reused for every
        /// later frame index.
        /// </summary>
        private SingleFrameDataProvider _frameDataProvider = null;

        #region Constructor

        public ImageEnergySource_Nemesis_IS2()
            : base()
        {
        }
        #endregion Constructor


        #region Factory methods

        /// <summary>
        /// Only IR images qualify. The dataset for index -1 must hold IRData.Nemesis and no
        /// SourceFile.IRB; data with SourceFile.IRB is accepted by the Phantom source.
        /// </summary>
        public static bool CanHandleThis(ImageTypes imageType, Dictionary<string, object> sourceData)
        {
            bool canHandle = false;
            switch (imageType)
            {
                case ImageTypes.IRImage:
                    {
                        object data = null;
                        Dictionary<string, object> rawData  = DictionaryBufferHelpers.GetDatasetForSingleFrame(-1, sourceData);

                        if(rawData !=null)
                        {
                            if (rawData.ContainsKey("SourceFile.IRB"))
                            {
                                canHandle = false;
                            }
                            else
                            {
                                rawData.TryGetValue("IRData.Nemesis", out data);
                                if (data != null)
                                {
                                    canHandle = true;
                                }
                            }
                        }
                    }
                    break;

                default:
                    break;
            }
            return canHandle;
        }

        public static ImageEnergySource_Nemesis_IS2 New(ImageTypes imageType,
                                                       GetControlImageMetaData vlFrameCallback,
                                                       EmissivityBGTempTransmission ebt,
                                                       ref Dictionary<string, object> sourceData)
        {
            // Only stores the inputs; the frame provider is built later, on the first frame
            // request.
            ImageEnergySource_Nemesis_IS2 ies = new ImageEnergySource_Nemesis_IS2();
            ies.EBTInfo = ebt;
            ies.VLFrameCallback = vlFrameCallback;
            ies.SourceData = sourceData;

            return ies;
        }

        #endregion Factory methods


        #region Code used only for correlation, so the movie frame has everything we need in a single "stream".
        public static bool DoFrameCorrelation(int frameIndex, Dictionary<String,Object> sourceData)
        {

            return false;
        }//DoFrameCorrelation


        /// <summary>
        /// Recurses into every nested dictionary. For each marker found directly or inside a
        /// wrapper, it shifts each coordinate left by one, which doubles it. Example: a spot at
        /// (160, 120) becomes (320, 240). The markers are changed in place, and true is returned
        /// whatever was found.
        /// </summary>
        static public bool UpdateMarkerCoordinates(Dictionary<String, Object> dictionary)
        {
            foreach (String key in dictionary.Keys)
            {
                object o = dictionary[key];
                if (o is Dictionary<String, Object>)
                {
                    UpdateMarkerCoordinates((Dictionary<String, Object>)o);
                }
                else
                {
                    USER_DEFINED_MARKER_WRAPPER wrapper = o as USER_DEFINED_MARKER_WRAPPER;
                    USER_DEFINED_MARKER_POINT point = o as USER_DEFINED_MARKER_POINT;
                    USER_DEFINED_MARKER_RECTANGLE rect = o as USER_DEFINED_MARKER_RECTANGLE;
                    USER_DEFINED_MARKER_POINT_ELLIPSE ellipse = o as USER_DEFINED_MARKER_POINT_ELLIPSE;
                    USER_DEFINED_MARKER_POINT_LINE line = o as USER_DEFINED_MARKER_POINT_LINE;
                    USER_DEFINED_MARKER_POINT_POLYGON poly = o as USER_DEFINED_MARKER_POINT_POLYGON;

                    // A wrapper's shape fields replace the direct casts. Because the tests below
                    // form an else-if chain, only the first non-null shape, in the order point,
                    // rectangle, ellipse, line, polygon, is scaled.
                    if (wrapper != null)
                    {
                        point = wrapper.markerPoint;
                        rect = wrapper.markerRectangle;
                        ellipse = wrapper.markerEllipse;
                        line = wrapper.markerLine;
                        poly = wrapper.markerPolygon;
                    }

                    if (point != null)
                    {
                        // An X of -1 marks a spot with no position; it is left as is rather than
                        // doubled to -2.
                        if (point.markerPixelIndex.X != -1)
                        {
                            point.markerPixelIndex.X = point.markerPixelIndex.X << 1;
                            point.markerPixelIndex.Y = point.markerPixelIndex.Y << 1;
                        }
                    }
                    else if (rect != null)
                    {
                        rect.markerPixelIndexUL.X = rect.markerPixelIndexUL.X << 1;
                        rect.markerPixelIndexUL.Y = rect.markerPixelIndexUL.Y << 1;
                        rect.markerPixelIndexLR.X = rect.markerPixelIndexLR.X << 1;
                        rect.markerPixelIndexLR.Y = rect.markerPixelIndexLR.Y << 1;
                    }
                    else if (ellipse != null)
                    {
                        ellipse.markerPixelIndexUL.X = ellipse.markerPixelIndexUL.X << 1;
                        ellipse.markerPixelIndexUL.Y = ellipse.markerPixelIndexUL.Y << 1;
                        ellipse.markerPixelIndexLR.X = ellipse.markerPixelIndexLR.X << 1;
                        ellipse.markerPixelIndexLR.Y = ellipse.markerPixelIndexLR.Y << 1;
                    }
                    else if (line != null)
                    {
                        line.markerPixelIndexStart.X = line.markerPixelIndexStart.X << 1;
                        line.markerPixelIndexStart.Y = line.markerPixelIndexStart.Y << 1;
                        line.markerPixelIndexFinish.X = line.markerPixelIndexFinish.X << 1;
                        line.markerPixelIndexFinish.Y = line.markerPixelIndexFinish.Y << 1;
                    }
                    else if (poly != null)
                    {
                        // Some ROI structures used arrays of int, others used int.
                        foreach (PointStructure pointVar in poly.markerPixelXIndices)
                        {
                            // Each point is changed through the loop variable, so the points in
                            // the polygon's list are updated in place.
                            pointVar.X = pointVar.X << 1;
                            pointVar.Y = pointVar.Y << 1;
                        }
                    }
                }
            }

            return true;
        }//UpdateMarkerCoordinates

        #endregion Code used only for correlation, so the movie frame has everything we need in a single "stream".

        #region Replace with new single-frame method soon.

        /// <summary>
        /// Builds the provider on the first call from the IRData.Nemesis entry of the dataset for
        /// that frame. A value that is not P_DATA_V2, or a failed provider build, is swallowed and
        /// leaves the provider null. Null is then returned, and the build is tried again on the
        /// next call.
        /// </summary>
        public override IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {
            IRDataFrame irDataFrame = null;
            if (_frameDataProvider == null)
            {
                object data = null;
                Dictionary<string, object> singleFramePackage = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, SourceData);

                if (singleFramePackage != null)
                {
                    singleFramePackage.TryGetValue("IRData.Nemesis", out data);
                    if (data != null)
                    {
                        try
                        {
                            P_DATA_V2 oldFormatData = (P_DATA_V2)data;
                            _frameDataProvider = NemesisSingleFrameData.New(oldFormatData);

                        }
                        catch { }
                    }
                }
            }

            if (_frameDataProvider != null)
            {
                irDataFrame = _frameDataProvider.GetIRDataFrameForSingleFrame(frameIndex);
            }

            return irDataFrame;
        }

        #endregion Replace with new single-frame method soon.


        #region Temperature data related methods

        #region Temperature related Overrides

        /// <summary>
        /// New overload to support coming IRFusion/CaptureAppScreen changes.
        /// </summary>
        public int[,] GetEnergyValues(int frameIndex, bool scaledToPIPDimensions, out int irScaleFactor, out int calRangeIndex)
        {
            // Passing null makes AdjustForEBT use EBTInfo. The whole frame is adjusted before the
            // optional rescale to the picture-in-picture area taken from the frame's visible-light
            // metadata.
            int[,] results = null;
            int[,] data = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            
            if (data != null)
            {
                AdjustForEBT(calRangeIndex, ref data, null);
                

                if (scaledToPIPDimensions)
                {
                    VL_IMAGE_METADATA_VGPB vlf = null;
                    vlf = GetVLDataFrame(frameIndex);
                    results = PixelUtilities.RescaleUsingNearestNeighbor<int>(data, vlf.pipModeAreaWidth, vlf.pipModeAreaHeight);
                    
                }
                else
                {
                    results = data;
                }
            }

            return results;
        }

        /// <summary>
        /// Wraps one pixel in a 1 by 1 array so that single values share the whole-frame path.
        /// </summary>
        private void AdjustForEBT(int calRangeIndex, ref int pixelData, EmissivityBGTempTransmission ebtInfo)
        {
            int[,] singlePixel = new int[1, 1];
            singlePixel[0, 0] = pixelData;
            AdjustForEBT(calRangeIndex, ref singlePixel, ebtInfo);
            pixelData = singlePixel[0, 0];
        }

        /// <summary>
        /// A null ebtInfo falls back to EBTInfo. The minimum and maximum temperatures come from the
        /// calRangeData of the Nemesis calibration, not from a list indexed by calRangeIndex. They
        /// are converted to graybody energies and passed as bounds to the Nemesis temperature
        /// source's adjustment.
        /// </summary>
        private void AdjustForEBT(int calRangeIndex, ref int[,] pixelData, EmissivityBGTempTransmission ebtInfo)
        {
            if (ebtInfo == null)
            {
                ebtInfo = EBTInfo;
            }

            NEMESIS_CALIBRATION_RANGE_DATA_V1 cal = DictionaryBufferHelpers.GetCalibrationData_Nemesis(SourceData).calRangeData;
 
            float minDisplayRange = cal.calRangeMinTempC;
            float maxDisplayRange = cal.calRangeMaxTempC;

            int minGrayBodyAdjustedValue = ImageTemperatureSource_Nemesis.GraybodyEnergyForTemperature(minDisplayRange, cal);
            int maxGrayBodyAdjustedValue = ImageTemperatureSource_Nemesis.GraybodyEnergyForTemperature(maxDisplayRange, cal);
            
            ImageTemperatureSource_Nemesis.AdjustForEBT(ref pixelData, ebtInfo, minGrayBodyAdjustedValue, maxGrayBodyAdjustedValue, cal);
        }//AdjustForEBT


        /// <summary>
        /// The region is resolved first. Negative width and height, or exactly the frame size, keep
        /// the frame; larger in both sides upscales it by nearest neighbour; anything else crops.
        /// The adjustment then runs only on the resulting pixels. Example: 640 by 480 on a 320 by
        /// 240 frame is upscaled, then adjusted.
        /// </summary>
        public int[,] GetEnergyValues(int frameIndex, Rectangle region, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex)
        {
            int[,] results = null;
            int[,] data = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);

            if (data != null)
            {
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

                AdjustForEBT(calRangeIndex, ref tempResults, ebtInfo);

                results = tempResults;
            }

            return results;
        }


        /// <summary>
        /// int.MaxValue marks a missing frame. The point indexes [X, Y] with no range check, and
        /// the adjustment always runs, with a null ebtInfo falling back to EBTInfo.
        /// </summary>
        public int GetEnergyValue(int frameIndex, Point p, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex)
        {
            int result = int.MaxValue;
            int[,] data = GetEnergyFrame(frameIndex, out irScaleFactor,out calRangeIndex);

            if (data != null)
            {
                int energy = data[p.X, p.Y];
                AdjustForEBT(calRangeIndex, ref energy, ebtInfo);
                result = energy;
            }

            return result;
        }

        public void NotifyEBTChanged()
        {
        }

        #endregion Temperature related Overrides

        #endregion Temperature data related methods

    }//ImageEnergySource_Nemesis_IS2
}
