/*
 * Supplies energy frames for IR images whose single-frame dataset holds both raw IR bytes and an
 * IR image info JSON entry. CanHandleThis recognises that layout, and New stores the emissivity
 * settings and the source dictionary. GetIRDataFrameForSingleFrame builds one frame-data provider
 * from the IR bytes on its first successful call and reuses it afterwards. The energy accessors
 * all start from the base class's cached, cloned GetEnergyFrame result. They then rescale it to
 * the visible-light picture-in-picture area, crop or rescale it to a region, or read a single
 * pixel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
  public class ImageEnergySource_ComboTool : ImageEnergySource_Common, ImageEnergySource, System.ComponentModel.INotifyPropertyChanged
  {
    private SingleFrameDataProvider _frameDataProvider;

    /// <summary>
    /// Only the IRImage and RTVImages types can qualify, and the dataset is fetched with frame
    /// index -1. The result is true only when "IR.data" and "IRImageInfo.json" are both present and
    /// non-null. The Gemini IS2 check instead requires the JSON entry to be absent.
    /// </summary>
    public static bool CanHandleThis(ImageTypes imageType, Dictionary<string, object> sourceData)
    {
      bool canHandleIt = false;
      if (imageType == ImageTypes.IRImage || imageType == ImageTypes.RTVImages)
      {
        #region Check For ComboTool type
        object irObj = null;
        Dictionary<string, object> singleFrameData = DictionaryBufferHelpers.GetDatasetForSingleFrame(-1, sourceData);
        if (singleFrameData != null)
        {
          singleFrameData.TryGetValue("IR.data", out irObj);
          if (irObj != null)
          {
            object jsonInfo = null;
            singleFrameData.TryGetValue("IRImageInfo.json", out jsonInfo);
            if (jsonInfo != null)
            {
              canHandleIt= true;
            }
          }
        }
        #endregion
      }
      return canHandleIt;
    }

    /// <summary>
    /// When camera info JSON exists, the visible-light callback is not stored, so GetVLDataFrame
    /// yields null. PIP scaling in GetEnergyValues then falls back to the unscaled frame.
    /// </summary>
    public static ImageEnergySource_ComboTool New(ImageTypes imageType, GetControlImageMetaData vlFrameCallback, EmissivityBGTempTransmission ebt, ref Dictionary<string, object> sourceData)
    {
      ImageEnergySource_ComboTool myComboTool = new ImageEnergySource_ComboTool();
      myComboTool.EBTInfo = ebt;
      myComboTool.SourceData = sourceData;
      Dictionary<string, string> cameraInfo_Json = DictionaryBufferHelpers.GetCameraInfo_Json(sourceData);
      if (cameraInfo_Json != null)
      {
        myComboTool.PrepareVLImage();
      }
      else
      {
        myComboTool.VLFrameCallback = vlFrameCallback;
      }
      return myComboTool;
    }

    /// <summary>
    /// The provider is created once, from the dataset of whichever frameIndex is requested first,
    /// and later calls reuse it. The camera family is upper-cased before the prefix test, so
    /// matching ignores case, and a match rotates the IR data by 180 degrees. The indexer throws if
    /// the JSON lacks a "cameraFamily" key.
    /// </summary>
    public override IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
    {
      IRDataFrame irDataFrame = null;
      if (_frameDataProvider == null)
      {
        object irObj = null;
        Dictionary<string, object> singleFrameData = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, this.SourceData);
        if (singleFrameData != null)
        {
          int irFlipAngelDegrees = 0;
          Dictionary<string, string> cameraInfo_Json = DictionaryBufferHelpers.GetCameraInfo_Json(this.SourceData);
          if (cameraInfo_Json != null && cameraInfo_Json["cameraFamily"].ToUpper().StartsWith("NIGHTCRAWLER")) irFlipAngelDegrees = 180;
          singleFrameData.TryGetValue("IR.data", out irObj);
          if (irObj != null)
          {
            _frameDataProvider = FrameData_ComboTool.New(irObj as byte[], irFlipAngelDegrees);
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
    /// With PIP scaling requested, the frame is nearest-neighbour rescaled to the PIP area width
    /// and height of the visible-light frame. If there is no visible-light frame, the native-size
    /// clone is returned instead.
    /// </summary>
    public int[,] GetEnergyValues(int frameIndex, bool scaledToPIPDimensions, out int irScaleFactor, out int calRangeIndex)
    {
      int[,] output = null;
      int[,] energyFrame = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
      if (energyFrame != null)
      {
        if (scaledToPIPDimensions)
        {
          VL_IMAGE_METADATA_VGPB vlDataFrame = null;
          vlDataFrame = GetVLDataFrame(frameIndex);
          if(vlDataFrame != null)
          {
            output = PixelUtilities.RescaleUsingNearestNeighbor<int>(energyFrame, vlDataFrame.pipModeAreaWidth, vlDataFrame.pipModeAreaHeight);
          }
          else
          {
            output = energyFrame;
          }
        }
        else
        {
          output = energyFrame;
        }
      }
      return output;
    }
    void AdjustForEBT(int calRangeIndex, ref int pixelData, EmissivityBGTempTransmission ebtInfo)
    {
    }

    /// <summary>
    /// A negative width and height, or a size equal to the frame's, returns the whole frame. A
    /// width and height both larger than the frame rescale it to the region size and ignore the
    /// region's offset. Anything else crops. Example: for a 320x240 frame, a 640x480 region
    /// upscales, while a 100x50 region at (10,10) crops.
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
        output = retVal;
      }
      return output;
    }
    /// <summary>
    /// Returns Int32.MaxValue when no frame is available. The point indexes [X, Y] without a bounds
    /// check.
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
    private bool PrepareVLImage()
    {
      return false;
    }
  }
}
