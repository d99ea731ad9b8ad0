/*
 * Picks the concrete ImageEnergySource for an image. It asks each candidate's CanHandleThis in a
 * fixed order and builds the first one that accepts. Candidates earlier in the chain win when more
 * than one could match, so moving a branch can change which class handles a file. Null is returned
 * when no candidate accepts.
 */
using System.Collections.Generic;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
  public class ImageEnergySource_Factory
  {
    /// <summary>
    /// ComboTool is tested before Gemini IS2. For an IRImage dataset that has raw "IR.data",
    /// ComboTool requires the "IRImageInfo.json" entry and Gemini IS2 requires it to be absent, so
    /// that entry decides between them.
    /// </summary>
    public static ImageEnergySource New(string fileName, ImageTypes imageType, ref Dictionary<string, object> sourceData, GetControlImageMetaData vlFrameCallback, EmissivityBGTempTransmission ebt)
    {
      ImageEnergySource retVal = null;
      if (ImageEnergySource_ComboTool.CanHandleThis(imageType, sourceData))
      {
        retVal = ImageEnergySource_ComboTool.New(imageType, vlFrameCallback, ebt, ref sourceData);
      } else if (ImageEnergySource_Gemini_IS2.CanHandleThis(imageType, sourceData))
      {
        retVal = ImageEnergySource_Gemini_IS2.New(imageType,vlFrameCallback, ebt, ref sourceData);
      }
      else if (ImageEnergySource_Romulus_IS2.CanHandleThis(imageType, sourceData))
      {
        retVal = ImageEnergySource_Romulus_IS2.New(imageType, vlFrameCallback, ebt, ref sourceData);
      }
      else if (ImageEnergySource_Phantom_Realtime.CanHandleThis(imageType, sourceData))
      {
        // The realtime sources are built without the visible-light callback or the file name.
        retVal = ImageEnergySource_Phantom_Realtime.New(imageType, ebt, ref sourceData);
      }
      else if (ImageEnergySource_Phantom_IS2.CanHandleThis(imageType, sourceData))
      {
        retVal = ImageEnergySource_Phantom_IS2.New(imageType, vlFrameCallback, ebt, ref sourceData);
      }
      else if (ImageEnergySource_Gemini_IS3.CanHandleThis(imageType, sourceData))
      {
        // The IS3 sources are the ones that also receive the file name.
        retVal = ImageEnergySource_Gemini_IS3.New(fileName, imageType, vlFrameCallback, ebt, ref sourceData);
      }
      else if (ImageEnergySource_Daytona_IS3.CanHandleThis(imageType, sourceData))
      {
        retVal = ImageEnergySource_Daytona_IS3.New(fileName, imageType, vlFrameCallback, ebt, ref sourceData);
      }
      else if (ImageEnergySource_Phantom_IS3.CanHandleThis(imageType, sourceData))
      {
        retVal = ImageEnergySource_Phantom_IS3.New(fileName, imageType, vlFrameCallback, ebt, ref sourceData);
      }
      else if (ImageEnergySource_Streaming_Realtime.CanHandleThis(imageType, sourceData))
      {
        retVal = ImageEnergySource_Streaming_Realtime.New(imageType, ebt, ref sourceData);
      }
      else if (ImageEnergySource_Streaming_IS3.CanHandleThis(imageType, sourceData))
      {
        retVal = ImageEnergySource_Streaming_IS3.New(fileName, imageType, vlFrameCallback, ebt, ref sourceData);
      }
      else if (ImageEnergySource_Streaming_IS2.CanHandleThis(imageType, sourceData))
      {
        retVal = ImageEnergySource_Streaming_IS2.New(imageType, vlFrameCallback, ebt, ref sourceData);
      }
      else if (ImageEnergySource_Nemesis_IS2.CanHandleThis(imageType, sourceData))
      {
        retVal = ImageEnergySource_Nemesis_IS2.New(imageType, vlFrameCallback, ebt, ref sourceData);
      }
      else if (ImageEnergySource_Rex.CanHandleThis(imageType, sourceData))
      {
        retVal = ImageEnergySource_Rex.New(imageType, vlFrameCallback, ebt, ref sourceData);
      }
      return retVal;
    }
  }
}
