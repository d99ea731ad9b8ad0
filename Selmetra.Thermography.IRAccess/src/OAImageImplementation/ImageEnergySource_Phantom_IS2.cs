/*
 * Supplies energy values for a single Phantom IR image, held in the source dictionary either as
 * IRB file bytes or as an IRB file entry. On the first single-frame request, embedded bytes are
 * written to a temporary file and one PhantomSingleFrameDataProvider is built. That provider is
 * reused for later frames and for IRB header lookups. Energy frames come from the base
 * GetEnergyFrame and are optionally rescaled to the picture-in-picture area, upscaled or cropped
 * to a region, and passed through this class's AdjustForEBT hook.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.LegacyIS2;
using Selmetra.Thermography.IRAccess.Phantom;

/*
 *          ROIs in sample       ROI counts
 * Spot     x=320, y=255         Min - 672
 * Box      1,1 through 630,510  Max - 16068, Mean - 10614.2, STD - 173.2
 * Ellipse  UL=100,100 LR=270,430
 */

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Temperature source for Phantom data.
    /// All adjustments (20:1, Plate Calibration) are performed outside of this class.
    /// </summary>
    public class ImageEnergySource_Phantom_IS2 : ImageEnergySource_Common, ImageEnergySource, ImageEnergySource_Phantom
    {
        /// <summary>
        /// Built by the first GetIRDataFrameForSingleFrame call that finds IRB data, then reused
        /// for all later indices, including header lookups.
        /// </summary>
        private PhantomSingleFrameDataProvider _frameDataProvider = null;

        #region Public interface methods

        #region Constructor

        public ImageEnergySource_Phantom_IS2()
            : base()
        {
        }
        #endregion Constructor


        #region Factory methods

        public static bool CanHandleThis(ImageTypes imageType, Dictionary<string, object> sourceData)
        {
            // Only IR images qualify, and the dataset for index -1 must hold non-null IRB bytes or an
            // IRB file name.
            bool canHandle = false;
            switch (imageType)
            {
                case ImageTypes.IRImage:
                    {
                        object data = null;
                        Dictionary<string, object> rawData  = DictionaryBufferHelpers.GetDatasetForSingleFrame(-1, sourceData);
                        String tempFile = String.Empty;

                        if (!canHandle && rawData != null)
                        {
                            if (rawData.ContainsKey("SourceFile.IRB"))
                            {
                                rawData.TryGetValue("SourceFile.IRB", out data);
                                if (data != null)
                                {
                                    canHandle = true;
                                }
                            }
                            // The file-name entry is checked even after the bytes entry matched; a
                            // non-null value in either is enough.
                            if (rawData.ContainsKey("SourceIRBFileName"))
                            {
                                rawData.TryGetValue("SourceIRBFileName", out data);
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

        public static ImageEnergySource_Phantom_IS2 New(ImageTypes imageType,
                                                       GetControlImageMetaData vlFrameCallback,
                                                       EmissivityBGTempTransmission ebt,
                                                       ref Dictionary<string, object> sourceData)
        {
            ImageEnergySource_Phantom_IS2 ies = new ImageEnergySource_Phantom_IS2();
            ies.EBTInfo = ebt;
            ies.VLFrameCallback = vlFrameCallback;
            ies.SourceData = sourceData;
            return ies;
        }


        #endregion Factory methods

        #region Replace with new single-frame method soon.

        /// <summary>
        /// The provider is built only once, from the dataset of the first requested frame that has
        /// IRB data; later indices reuse it.
        /// </summary>
        public override IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {
            IRDataFrame irDataFrame = null; // Not the same as the IRBFrameHeader
            

            if (_frameDataProvider == null)
            {
                object data = null;
                Dictionary<string, object> singleFramePackage = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, SourceData);

                if (singleFramePackage != null)
                {
                    TemporaryFileProxy proxy = null;
                    // Embedded IRB bytes are written to a new temporary file, and that file's
                    // name, written with EndianBinaryWriter, is stored back into the package under
                    // _tempDataFileContents.IRB.
                    if (singleFramePackage.ContainsKey("SourceFile.IRB"))
                    {
                        singleFramePackage.TryGetValue("SourceFile.IRB", out data);
                        if (data != null)
                        {
                            proxy = TemporaryFileProxy.New(null);
                            File.WriteAllBytes(proxy.Filename, (byte[])data);
                            MemoryStream temporaryMetadata = new MemoryStream();
                            EndianBinaryWriter ebw = new EndianBinaryWriter(temporaryMetadata);
                            ebw.Write(proxy.Filename);
                            singleFramePackage["_tempDataFileContents.IRB"] = temporaryMetadata.ToArray();
                        }
                    }
                    // When a file-name entry exists, it replaces the proxy made from the bytes.
                    // Its value is taken only if it is a TemporaryFileProxy; otherwise proxy
                    // becomes null.
                    if (singleFramePackage.ContainsKey("SourceIRBFileName"))
                    {
                        singleFramePackage.TryGetValue("SourceIRBFileName", out data);
                        if (data != null)
                        {
                            proxy = data as TemporaryFileProxy;
                        }
                    }
                    // data holds the value from the last lookup that ran, so this tests the
                    // file-name entry when present, and otherwise the bytes entry.
                    if (data != null)
                    {
                        _frameDataProvider = PhantomSingleFrameDataProvider.New(proxy);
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
            int[,] results = null;
            int[,] data = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);

            if (data != null)
            {
                // Null is passed, so no caller settings reach the adjustment here. The rescale
                // that follows uses the picture-in-picture area from the frame's visible-light
                // metadata.
                AdjustForEBT(ref data, null);
                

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
        /// An index of -1, the value CanHandleThis passes to GetDatasetForSingleFrame, is mapped to
        /// frame 0. Null is returned when there is no frame or the frame is not an
        /// IRDataFrame_Phantom.
        /// </summary>
        public Selmetra.Thermography.IRAccess.Phantom.PhantomWrapper.VC_IRB_IRDATA_HEADER GetIrbIRHeader(int frameIndex)
        {
            if (-1 == frameIndex)
            {
                frameIndex = 0;
            }
            IRDataFrame irDataFrame = GetIRDataFrameForSingleFrame(frameIndex);
            if (irDataFrame != null)
            {
                IRDataFrame_Phantom phantomIRDataFrame = irDataFrame as IRDataFrame_Phantom;
                if (phantomIRDataFrame != null)
                {
                    return phantomIRDataFrame.IrbIRHeader;
                }
            }
            return null;
        }
        

        /// <summary>
        /// Wraps one pixel in a 1 by 1 array so that single values share the whole-frame path.
        /// </summary>
        private void AdjustForEBT(ref int pixelData, EmissivityBGTempTransmission ebtInfo)
        {
            int[,] singlePixel = new int[1, 1];
            singlePixel[0, 0] = pixelData;
            AdjustForEBT(ref singlePixel, ebtInfo);
            pixelData = singlePixel[0, 0];
        }

        private void AdjustForEBT(ref int[,] pixelData, EmissivityBGTempTransmission ebtInfo)
        {
        }//AdjustForEBT


        /// <summary>
        /// The region is resolved first. Negative width and height, or exactly the frame size, keep
        /// the frame; larger in both sides upscales it by nearest neighbour; anything else crops.
        /// Example: 640 by 480 on a 320 by 240 frame is upscaled. The adjustment hook then gets
        /// only the resulting pixels.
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

                AdjustForEBT(ref tempResults, ebtInfo);

                results = tempResults;
            }

            return results;
        }


        /// <summary>
        /// int.MaxValue marks a missing frame; the point indexes the frame as [X, Y] with no range
        /// check.
        /// </summary>
        public int GetEnergyValue(int frameIndex, Point p, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex)
        {
            int result = int.MaxValue;
            int[,] data = GetEnergyFrame(frameIndex, out irScaleFactor,out calRangeIndex);

            if (data != null)
            {
                int energy = data[p.X, p.Y];
                AdjustForEBT(ref energy, ebtInfo);
                result = energy;
            }

            return result;
        }

        public void NotifyEBTChanged()
        {
        }

        #endregion Temperature related Overrides

        #endregion Temperature data related methods

        #endregion Public interface methods

    }//ImageEnergySource_Phantom_IS2
}
