/*
 * Energy source for single-frame IR images stored as raw "IR.data" without the JSON info entry,
 * optionally with an enhanced frame ("IRx2.data" or "IRxFocus.data"). DoFrameCorrelation is a
 * separate static step that can compute that enhanced frame from a multi-frame capture and write
 * it back into the source dictionary. When a super-resolution frame is involved, it also doubles
 * the coordinates of user-defined markers. GetIRDataFrameForSingleFrame builds one provider from
 * the raw and enhanced bytes. The energy accessors take the base class's cached frame, apply the
 * emissivity, background and transmission correction for the frame's calibration range, and then
 * rescale, crop or read one pixel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
  public class ImageEnergySource_Gemini_IS2 : ImageEnergySource_Common, ImageEnergySource, System.ComponentModel.INotifyPropertyChanged
  {
    private SingleFrameDataProvider _frameDataProvider;

    /// <summary>
    /// A streaming camera family is rejected before any dataset lookup, and only the IRImage type
    /// can pass. Datasets that name an IRB source file are rejected, and "IR.data" must be present
    /// while the JSON entry is absent.
    /// </summary>
    public static bool CanHandleThis(ImageTypes imageType, Dictionary<string, object> sourceData)
    {
      bool canHandleIt = false;
      THERMAL_IMAGER_INFO_DATA_GPB cameraInfo = DictionaryBufferHelpers.GetCameraInfo(sourceData);
      if (cameraInfo != null && cameraInfo.cameraFamily == TI_FAMILY.TI_FAMILY_STREAMING)
        return false;
      switch (imageType)
      {
        case ImageTypes.IRImage:
          #region Check for IS 2 IR-4.0 file (isx or ldr)
          object irObj = null;
          Dictionary<string, object> singleFrameData = DictionaryBufferHelpers.GetDatasetForSingleFrame(-1, sourceData);
          if (singleFrameData != null)
          {
            if (singleFrameData.ContainsKey("SourceFile.IRB") || singleFrameData.ContainsKey("SourceIRBFileName"))
            {
              canHandleIt = false;
            }
            else
            {
              singleFrameData.TryGetValue("IR.data", out irObj);
              if (irObj != null)
              {
                object jsonInfo = null;
                singleFrameData.TryGetValue("IRImageInfo.json", out jsonInfo);
                if (jsonInfo == null)
                {
                  canHandleIt = true;
                }
              }
            }
          }
          #endregion
          break;
        default:
          break;
      }
      return canHandleIt;
    }

    public static ImageEnergySource_Gemini_IS2 New(ImageTypes imageType, GetControlImageMetaData vlFrameCallback, EmissivityBGTempTransmission ebt, ref Dictionary<string, object> sourceData)
    {
      ImageEnergySource_Gemini_IS2 myGemini = new ImageEnergySource_Gemini_IS2();
      myGemini.EBTInfo = ebt;
      myGemini.VLFrameCallback = vlFrameCallback;
      myGemini.SourceData = sourceData;
      return myGemini;
    }

    /// <summary>
    /// Returns true only when this call computed a new enhanced frame. A "SuperResUpdatesComplete"
    /// stamp written into the dataset keeps marker coordinates from being doubled a second time.
    /// </summary>
    public static bool DoFrameCorrelation(IR_CAMERA_FAMILY cameraFamily, int frameIndex, Dictionary<string, object> sourceData)
    {
      bool retVal = false;
      object irFramesObj = null;
      object irSharpObj = null;
      object irFocusObj = null;
      object superResUpdatesInfo = null;
      object multiSharpUpdatesInfo = null;
      Dictionary<string, object> singleFrameData = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, sourceData);
      if (singleFrameData != null)
      {
        singleFrameData.TryGetValue("IRFrames.data", out irFramesObj);
        singleFrameData.TryGetValue("IRx2.data", out irSharpObj);
        singleFrameData.TryGetValue("IRxFocus.data", out irFocusObj);
        singleFrameData.TryGetValue("SuperResUpdatesComplete", out superResUpdatesInfo);
        singleFrameData.TryGetValue("MultiSharpUpdatesComplete", out multiSharpUpdatesInfo);
        bool fixUserDefinedMarkers = false;
        // Processing runs only when a multi-frame capture exists and neither enhanced frame has
        // been stored yet. Once a result is stored, later calls skip this block.
        if (irFramesObj != null && irSharpObj == null && irFocusObj == null)
        {
          long startTime = Environment.TickCount;
          MultipleIRFramesCaptureProcessingRuntime irDataProcessor = MultipleIRFramesCaptureProcessingRuntime.New(cameraFamily, MultipleIRFramesCaptureProcessingRuntime.ProcessingAlgorithm.ChooseBest, sourceData);
          if (irDataProcessor != null)
          {
            irDataProcessor.Init();
            irDataProcessor.Run();
            irSharpObj = irDataProcessor.ComputedImage;
            long endTime = Environment.TickCount;
            if (irSharpObj != null)
            {
              // The runtime type of the chosen processor decides where the result goes. A
              // super-resolution result is stored as "IRx2.data" and marks the markers for
              // scaling. Any other result is stored as "IRxFocus.data" with a completion stamp.
              if (irDataProcessor is MultipleIRFramesCaptureProcessingRuntime_SuperRes)
              {
                singleFrameData["IRx2.data"] = irSharpObj;
                fixUserDefinedMarkers = true;
              }
              else
              {
                irFocusObj = irSharpObj;
                irSharpObj = null;
                singleFrameData["IRxFocus.data"] = irFocusObj;
                singleFrameData["MultiSharpUpdatesComplete"] = "Completed: " + System.DateTime.Now.ToString();
              }
              retVal = true;
            }
          }
        }
        // This also covers a dataset that already held "IRx2.data" before this call but has no
        // stamp yet, so its markers still get scaled once.
        if (superResUpdatesInfo == null && irSharpObj != null) fixUserDefinedMarkers = true;
        if (fixUserDefinedMarkers)
        {
          object markerShadow;
          Dictionary<string, object> userDefinedMarkers = null;
          // Markers are read from the top-level source dictionary, not from the frame's dataset,
          // and each marker entry that is itself a dictionary is passed on.
          if (sourceData.TryGetValue("Markers", out markerShadow))
          {
            userDefinedMarkers = markerShadow as Dictionary<string, object>;
          }
          if (userDefinedMarkers != null)
          {
            foreach (string userMarkerName in userDefinedMarkers.Keys)
            {
              Dictionary<string, object> userMarkerDictionary = userDefinedMarkers[userMarkerName] as Dictionary<string, object>;
              if (userMarkerDictionary != null) UpdateMarkerCoordinates(userMarkerDictionary);
            }
          }
          singleFrameData["SuperResUpdatesComplete"] = "Completed: " + System.DateTime.Now.ToString();
          superResUpdatesInfo = singleFrameData["SuperResUpdatesComplete"];
        }
      }
      return retVal;
    }

    /// <summary>
    /// Walks the dictionary recursively and doubles every marker coordinate in place. For a
    /// wrapper, its inner markers are used. Only the first non-null marker kind is scaled, in the
    /// order point, rectangle, ellipse, line, polygon. Example: a rectangle with UL (10,20) and LR
    /// (50,60) becomes (20,40) and (100,120).
    /// </summary>
    public static bool UpdateMarkerCoordinates(Dictionary<string, object> dictionary)
    {
      foreach (string userMarkerName in dictionary.Keys)
      {
        object userMarkerObject = dictionary[userMarkerName];
        Dictionary<string, object> userMarkerDictionary = userMarkerObject as Dictionary<string, object>;
        if (userMarkerDictionary != null)
        {
          UpdateMarkerCoordinates(userMarkerDictionary);
          continue;
        }
        else
        {
          USER_DEFINED_MARKER_WRAPPER userDefinedMarkerWrapper = userMarkerObject as USER_DEFINED_MARKER_WRAPPER;
          USER_DEFINED_MARKER_POINT userDefinedMarkerPoint = userMarkerObject as USER_DEFINED_MARKER_POINT;
          USER_DEFINED_MARKER_RECTANGLE userDefinedMarkerRectangle = userMarkerObject as USER_DEFINED_MARKER_RECTANGLE;
          USER_DEFINED_MARKER_POINT_ELLIPSE userDefinedMarkerPointEllipse = userMarkerObject as USER_DEFINED_MARKER_POINT_ELLIPSE;
          USER_DEFINED_MARKER_POINT_LINE userDefinedMarkerPointLine = userMarkerObject as USER_DEFINED_MARKER_POINT_LINE;
          USER_DEFINED_MARKER_POINT_POLYGON userDefinedMarkerPointPolygon = userMarkerObject as USER_DEFINED_MARKER_POINT_POLYGON;
          if (userDefinedMarkerWrapper != null)
          {
            userDefinedMarkerPoint = userDefinedMarkerWrapper.markerPoint;
            userDefinedMarkerRectangle = userDefinedMarkerWrapper.markerRectangle;
            userDefinedMarkerPointEllipse = userDefinedMarkerWrapper.markerEllipse;
            userDefinedMarkerPointLine = userDefinedMarkerWrapper.markerLine;
            userDefinedMarkerPointPolygon = userDefinedMarkerWrapper.markerPolygon;
          }

          #region Update Markers
          if (userDefinedMarkerPoint != null)
          {
            // An X of -1 leaves the point unscaled.
            if (userDefinedMarkerPoint.markerPixelIndex.X != -1)
            {
              userDefinedMarkerPoint.markerPixelIndex.X = userDefinedMarkerPoint.markerPixelIndex.X * 2;
              userDefinedMarkerPoint.markerPixelIndex.Y = userDefinedMarkerPoint.markerPixelIndex.Y * 2;
            }
          }
          else if (userDefinedMarkerRectangle != null)
          {
            userDefinedMarkerRectangle.markerPixelIndexUL.X = userDefinedMarkerRectangle.markerPixelIndexUL.X * 2;
            userDefinedMarkerRectangle.markerPixelIndexUL.Y = userDefinedMarkerRectangle.markerPixelIndexUL.Y * 2;
            userDefinedMarkerRectangle.markerPixelIndexLR.X = userDefinedMarkerRectangle.markerPixelIndexLR.X * 2;
            userDefinedMarkerRectangle.markerPixelIndexLR.Y = userDefinedMarkerRectangle.markerPixelIndexLR.Y * 2;
          }
          else if (userDefinedMarkerPointEllipse != null)
          {
            userDefinedMarkerPointEllipse.markerPixelIndexUL.X = userDefinedMarkerPointEllipse.markerPixelIndexUL.X * 2;
            userDefinedMarkerPointEllipse.markerPixelIndexUL.Y = userDefinedMarkerPointEllipse.markerPixelIndexUL.Y * 2;
            userDefinedMarkerPointEllipse.markerPixelIndexLR.X = userDefinedMarkerPointEllipse.markerPixelIndexLR.X * 2;
            userDefinedMarkerPointEllipse.markerPixelIndexLR.Y = userDefinedMarkerPointEllipse.markerPixelIndexLR.Y * 2;
          }
          else if (userDefinedMarkerPointLine != null)
          {
            userDefinedMarkerPointLine.markerPixelIndexStart.X = userDefinedMarkerPointLine.markerPixelIndexStart.X * 2;
            userDefinedMarkerPointLine.markerPixelIndexStart.Y = userDefinedMarkerPointLine.markerPixelIndexStart.Y * 2;
            userDefinedMarkerPointLine.markerPixelIndexFinish.X = userDefinedMarkerPointLine.markerPixelIndexFinish.X * 2;
            userDefinedMarkerPointLine.markerPixelIndexFinish.Y = userDefinedMarkerPointLine.markerPixelIndexFinish.Y * 2;
          }
          else if (userDefinedMarkerPointPolygon != null)
          {
            // Each polygon vertex has both X and Y doubled.
            foreach (PointStructure p in userDefinedMarkerPointPolygon.markerPixelXIndices)
            {
              p.X = p.X * 2;
              p.Y = p.Y * 2;
            }
          }
          #endregion
        }
      }
      return true;
    }

    /// <summary>
    /// The provider is built once and reused for every later frame index. "IRx2.data" is preferred
    /// and "IRxFocus.data" is the fallback; the enhanced bytes may be null, while the raw "IR.data"
    /// is required.
    /// </summary>
    public override IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
    {
      IRDataFrame irDataFrame = null;
      if (_frameDataProvider == null)
      {
        object irSharpObj = null;
        object irFocusObj = null;
        object irDataObj = null;
        Dictionary<string, object> singleFrameData = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, this.SourceData);
        if (singleFrameData != null)
        {
          singleFrameData.TryGetValue("IRx2.data", out irSharpObj);
          singleFrameData.TryGetValue("IRxFocus.data", out irFocusObj);
          if (irSharpObj == null) irSharpObj = irFocusObj;
          singleFrameData.TryGetValue("IR.data", out irDataObj);
          if (irDataObj != null)
          {
            _frameDataProvider = GeminiSingleFrameData.New(irDataObj as byte[], irSharpObj as byte[]);
          }
        }
      }
      if (_frameDataProvider != null)
      {
        irDataFrame = _frameDataProvider.GetIRDataFrameForSingleFrame(frameIndex);
      }
      return irDataFrame;
    }
    /// <summary>
    /// The correction is applied with a null EBT argument, so the instance's EBTInfo is used. The
    /// PIP target defaults to the visible-light data size, and the PIP area replaces it when its
    /// width is not -1. Without a visible-light frame, the image is rescaled to its own size.
    /// </summary>
    public int[,] GetEnergyValues(int frameIndex, bool scaledToPIPDimensions, out int irScaleFactor, out int calRangeIndex)
    {
      int[,] output = null;
      int[,] energyFrame = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
      if (energyFrame != null)
      {
        AdjustForEBT(calRangeIndex, ref energyFrame, null);
        if (scaledToPIPDimensions)
        {
          VL_IMAGE_METADATA_VGPB vlDataFrame = null;
          vlDataFrame = GetVLDataFrame(frameIndex);
          int imageWidth = vlDataFrame != null ? vlDataFrame.vlDataWidth : energyFrame.GetLength(0);
          int imageHeight = vlDataFrame != null ? vlDataFrame.vlDataHeight : energyFrame.GetLength(1);
          if (vlDataFrame != null && vlDataFrame.pipModeAreaWidth != -1)
          {
            imageWidth = vlDataFrame.pipModeAreaWidth;
            imageHeight = vlDataFrame.pipModeAreaHeight;
          }
          output = PixelUtilities.RescaleUsingNearestNeighbor<int>(energyFrame, imageWidth, imageHeight);
        }
        else
        {
          output = energyFrame;
        }
      }
      return output;
    }
    /// <summary>
    /// A single pixel is wrapped in a 1x1 grid so the same grid correction can be reused, then read
    /// back.
    /// </summary>
    void AdjustForEBT(int calRangeIndex, ref int pixelData, EmissivityBGTempTransmission ebtInfo)
    {
      int[,] irFrame = new int[1, 1];
      irFrame[0, 0] = pixelData;
      AdjustForEBT(calRangeIndex, ref irFrame, ebtInfo);
      pixelData = irFrame[0, 0];
    }
    /// <summary>
    /// A null ebtInfo falls back to EBTInfo, and calRangeIndex selects the calibration range from
    /// the Gemini calibration data. The range's displayable minimum and maximum temperatures are
    /// converted to graybody energies and passed as bounds to the shared correction. The grid is
    /// passed by ref, so the array the caller holds may be replaced.
    /// </summary>
    void AdjustForEBT(int calRangeIndex, ref int[,] pixelData, EmissivityBGTempTransmission ebtInfo)
    {
      if (ebtInfo == null) ebtInfo = this.EBTInfo;
      CALIBRATION_RANGE_INFO_VGPB rangeInfo = DictionaryBufferHelpers.GetCalibrationData_Gemini(this.SourceData).calRangesInfo[calRangeIndex];
      float minDisplayableTempC = rangeInfo.minDisplayableTempC;
      float maxDisplayableTempC = rangeInfo.maxDisplayableTempC;
      int grayMinEnergy = ImageTemperatureSource_Gemini.GraybodyEnergyForTemperature(minDisplayableTempC, rangeInfo);
      int grayMaxEnergy = ImageTemperatureSource_Gemini.GraybodyEnergyForTemperature(maxDisplayableTempC, rangeInfo);
      ImageTemperatureSource_Gemini.AdjustForEBT(ref pixelData, ebtInfo, grayMinEnergy, grayMaxEnergy, rangeInfo);
    }

    /// <summary>
    /// The region is chosen or rescaled first and the correction runs afterwards, so only the
    /// returned pixels are corrected. Example: for a 320x240 frame, a 100x50 region is cropped and
    /// then adjusted.
    /// </summary>
    public int[,] GetEnergyValues(int frameIndex, System.Drawing.Rectangle region, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex)
    {
      int[,] output = null;
      int[,] energyFrame = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
      if (energyFrame != null)
      {
        int[,] retVal;
        if (region.Width < 0 && region.Height < 0) retVal = energyFrame;
        else if (region.Width == energyFrame.GetLength(0) && region.Height == energyFrame.GetLength(1)) retVal = energyFrame;
        else if (region.Width > energyFrame.GetLength(0) && region.Height > energyFrame.GetLength(1))
          retVal = PixelUtilities.RescaleUsingNearestNeighbor<int>(energyFrame, region.Width, region.Height);
        else retVal = PixelUtilities.SelectRegion(energyFrame, region);
        AdjustForEBT(calRangeIndex, ref retVal, ebtInfo);
        output = retVal;
      }
      return output;
    }
    /// <summary>
    /// Returns Int32.MaxValue when there is no frame; otherwise the single pixel at [X, Y] is
    /// corrected for the frame's calibration range.
    /// </summary>
    public int GetEnergyValue(int frameIndex, System.Drawing.Point p, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex)
    {
      int retVal = Int32.MaxValue;
      int[,] energyFrame = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
      if (energyFrame != null)
      {
        int v = energyFrame[p.X, p.Y];
        AdjustForEBT(calRangeIndex, ref v, ebtInfo);
        retVal = v;
      }
      return retVal;
    }

    public void NotifyEBTChanged()
    {
    }
  }
}
