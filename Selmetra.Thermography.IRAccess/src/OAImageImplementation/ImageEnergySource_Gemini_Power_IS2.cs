/*
 * Serves energy pixel values for single-frame Gemini power images that carry raw IR data. It can
 * also derive an enhanced IR image from a set of captured IR frames. CanHandleThis decides whether
 * a source dataset fits, and New wraps the source dictionary without reading it.
 * DoFrameCorrelation writes its computed image and completion stamps back into the frame dataset,
 * then doubles marker pixel coordinates when the result is a super-resolution image.
 * GetIRDataFrameForSingleFrame lazily builds a frame provider from the stored IR and enhanced
 * arrays. The GetEnergyValues/GetEnergyValue overloads take a frame from the base class, apply a
 * calibration-range-based EBT adjustment, and return it whole, cropped, rescaled or as one pixel.
 */
using System.Collections.Concurrent;
using System;
using System.Collections.Generic;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using System.ComponentModel;
using System.Drawing;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation {
    public class ImageEnergySource_Gemini_Power_IS2 : ImageEnergySource_Common, ImageEnergySource, INotifyPropertyChanged {
        /// <summary>
        /// Returns true only for a PowerImage whose frame dataset (looked up with index -1) holds
        /// IR.data and has neither IRB source key nor IRImageInfo.json. Streaming-family cameras
        /// are refused before the image type is checked, and PIP yields false.
        /// </summary>
        public static bool CanHandleThis(ImageTypes imageType, Dictionary<string, object> sourceData) {
            bool canHandle = false;

            THERMAL_IMAGER_INFO_DATA_GPB tiProtocolInfo = DictionaryBufferHelpers.GetCameraInfo(sourceData);
            if (tiProtocolInfo != null) {
                if (tiProtocolInfo.cameraFamily == TI_FAMILY.TI_FAMILY_STREAMING) {
                    return false;
                }
            }

            switch (imageType) {
                case ImageTypes.PowerImage:
                    object ir = null;
                    Dictionary<string, object> singleFrameDataSet = DictionaryBufferHelpers.GetDatasetForSingleFrame(-1, sourceData);
                    if (singleFrameDataSet != null) {
                        if (singleFrameDataSet.ContainsKey("SourceFile.IRB") || singleFrameDataSet.ContainsKey("SourceIRBFileName")) {
                            canHandle = false;
                        } else {
                            singleFrameDataSet.TryGetValue("IR.data", out ir);
                            if (ir != null) {
                                // Since it has IR data, if it has an IRImageInfo.json, it is already correlated
                                object irImageInfo = null;
                                singleFrameDataSet.TryGetValue("IRImageInfo.json", out irImageInfo);
                                if (irImageInfo == null) {
                                    canHandle = true;
                                }
                            }
                        }
                    }
                    break;
                case ImageTypes.PIP:
                    break;
            }

            return canHandle;
        }

        /// <summary>
        /// Only assigns the EBT settings, VL frame callback and source dictionary; nothing is read
        /// or validated here.
        /// </summary>
        public static ImageEnergySource_Gemini_Power_IS2 New(ImageTypes imageType, GetControlImageMetaData vlFrameCallback, EmissivityBGTempTransmission ebt, ref Dictionary<string, object> sourceData) {
            return new ImageEnergySource_Gemini_Power_IS2() {
                EBTInfo = ebt,
                VLFrameCallback = vlFrameCallback,
                SourceData = sourceData
            };
        }

        /// <summary>
        /// Checks for the existence of a IRFrames.data in the specifed singleFrameDataSet.
        /// If there is one, will call the MultiFrame processing runtime and create
        /// the new image correlated from those IR frames and add it into the
        /// specified data set.
        /// </summary>
        /// <param name="cameraFamily"></param>
        /// <param name="frameIndex"></param>
        /// <param name="sourceData"></param>
        /// <returns></returns>
        public static bool DoFrameCorrelation(IR_CAMERA_FAMILY cameraFamily, int frameIndex, Dictionary<string, object> sourceData) {
            // True only when a new image was computed in this call; a dataset that already has
            // IRx2.data or IRxFocus.data is never reprocessed, though its markers may still be
            // updated below.
            bool wasCorrelated = false;
            object irFrames = null;
            object irx2 = null;
            object irxFocus = null;
            object completeSignal = null;
            object multiSharpUpdatesComplete = null;

            Dictionary<string, object> singleFrameDataSet = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, sourceData);

            if (singleFrameDataSet != null) {
                singleFrameDataSet.TryGetValue("IRFrames.data", out irFrames);
                singleFrameDataSet.TryGetValue("IRx2.data", out irx2);
                singleFrameDataSet.TryGetValue("IRxFocus.data", out irxFocus);
                singleFrameDataSet.TryGetValue("SuperResUpdatesComplete", out completeSignal);
                singleFrameDataSet.TryGetValue("MultiSharpUpdatesComplete", out multiSharpUpdatesComplete);
                bool updateMarkers = false;

                // Running only when raw frames exist and no enhanced image is stored yet keeps
                // repeated calls on the same dataset from recomputing the image.
                if (irFrames != null && irx2 == null && irxFocus == null) {
                    // Processing is needed
                    int starttime = Environment.TickCount;
                    // When New returns null nothing is stored, and the marker check below still
                    // runs with the irx2 value read from the dataset.
                    MultipleIRFramesCaptureProcessingRuntime processRuntime = MultipleIRFramesCaptureProcessingRuntime.New(cameraFamily, MultipleIRFramesCaptureProcessingRuntime.ProcessingAlgorithm.ChooseBest, sourceData);
                    if (processRuntime != null) {
                        processRuntime.Init();
                        processRuntime.Run();
                        irx2 = processRuntime.ComputedImage;
                        int endTime = Environment.TickCount;
                        if (irx2 != null) {
                            // The runtime's concrete type decides the target key. A
                            // super-resolution result becomes IRx2.data and requests the marker
                            // update. Any other result becomes IRxFocus.data with its own stamp,
                            // and irx2 is cleared so the marker step is skipped.
                            if (processRuntime is MultipleIRFramesCaptureProcessingRuntime_SuperRes) {
                                singleFrameDataSet["IRx2.data"] = irx2;
                                updateMarkers = true;
                            } else {
                                irxFocus = irx2;
                                irx2 = null;
                                singleFrameDataSet["IRxFocus.data"] = irxFocus;
                                singleFrameDataSet["MultiSharpUpdatesComplete"] = "Completed: " + DateTime.Now.ToString();
                            }
                            wasCorrelated = true;
                        }
                    }
                }

                // Also covers a dataset that already held IRx2.data but has no
                // SuperResUpdatesComplete stamp; the stamp written below keeps later calls on the
                // same dataset from doubling the markers again.
                if (completeSignal == null && irx2 != null) {
                    updateMarkers = true;
                }

                if (updateMarkers == true) {
                    // Update the marker info
                    Dictionary<string, object> markerDict = null;
                    object markerDictRaw = null;
                    // Markers come from the top level of sourceData, not from the frame dataset; a
                    // missing or non-dictionary entry skips the rescale, but the stamp is still
                    // written.
                    if (sourceData.TryGetValue("Markers", out markerDictRaw)) {
                        markerDict = markerDictRaw as Dictionary<string, object>;
                    }

                    if (markerDict != null) {
                        foreach (string id in markerDict.Keys) {
                            Dictionary<string, object> markerData = markerDict[id] as Dictionary<string, object>;
                            if (markerData != null) {
                                UpdateMarkerCoordinates(markerData);
                            }
                        }
                    }

                    // Only the presence of this stamp is tested by this method; its text is the
                    // local time.
                    singleFrameDataSet["SuperResUpdatesComplete"] = "Completed: " + DateTime.Now.ToString();
                    completeSignal = singleFrameDataSet["SuperResUpdatesComplete"];
                }
            }
            return wasCorrelated;
        }

        /// <summary>
        /// Recursively descends into nested dictionaries as marker groups and doubles each marker's
        /// pixel coordinates in place. For example, a rectangle from (10,5) to (40,30) becomes
        /// (20,10) to (80,60). It always returns true, and a second call on the same markers
        /// doubles them again.
        /// </summary>
        public static bool UpdateMarkerCoordinates(Dictionary<string, object> dictionary) {
            foreach (string key in dictionary.Keys) {
                object markerOrGroup = dictionary[key];
                Dictionary<string, object> subgroup = markerOrGroup as Dictionary<string, object>;
                if (subgroup != null) {
                    UpdateMarkerCoordinates(subgroup);
                } else {
                    USER_DEFINED_MARKER_WRAPPER markerWrapper = markerOrGroup as USER_DEFINED_MARKER_WRAPPER;
                    USER_DEFINED_MARKER_POINT markerPoint = markerOrGroup as USER_DEFINED_MARKER_POINT;
                    USER_DEFINED_MARKER_RECTANGLE markerRectangle = markerOrGroup as USER_DEFINED_MARKER_RECTANGLE;
                    USER_DEFINED_MARKER_POINT_ELLIPSE markerEllipse = markerOrGroup as USER_DEFINED_MARKER_POINT_ELLIPSE;
                    USER_DEFINED_MARKER_POINT_LINE markerLine = markerOrGroup as USER_DEFINED_MARKER_POINT_LINE;
                    USER_DEFINED_MARKER_POINT_POLYGON markerPolygon = markerOrGroup as USER_DEFINED_MARKER_POINT_POLYGON;

                    // The ImageOperations manages USER_DEFINED_MARKER_WRAPPER objects
                    // as a point, rectangle, or ellipse directly.
                    if (markerWrapper != null) {
                        // For a wrapper, its contained shape fields replace the results of the
                        // direct casts.
                        markerPoint = markerWrapper.markerPoint;
                        markerRectangle = markerWrapper.markerRectangle;
                        markerEllipse = markerWrapper.markerEllipse;
                        markerLine = markerWrapper.markerLine;
                        markerPolygon = markerWrapper.markerPolygon;
                    }

                    // Only the first non-null shape in the order point, rectangle, ellipse, line,
                    // polygon is rescaled.
                    if (markerPoint != null) {
                        // if not busy
                        if (markerPoint.markerPixelIndex.X != -1) {
                            // A point whose X is -1 is left untouched, Y included, so the -1 value
                            // is never doubled to -2.
                            markerPoint.markerPixelIndex.X = 2 * markerPoint.markerPixelIndex.X;
                            markerPoint.markerPixelIndex.Y = 2 * markerPoint.markerPixelIndex.Y;
                        }
                    } else if (markerRectangle != null) {
                        markerRectangle.markerPixelIndexUL.X = 2 * markerRectangle.markerPixelIndexUL.X;
                        markerRectangle.markerPixelIndexUL.Y = 2 * markerRectangle.markerPixelIndexUL.Y;
                        markerRectangle.markerPixelIndexLR.X = 2 * markerRectangle.markerPixelIndexLR.X;
                        markerRectangle.markerPixelIndexLR.Y = 2 * markerRectangle.markerPixelIndexLR.Y;
                    } else if (markerEllipse != null) {
                        markerEllipse.markerPixelIndexUL.X = 2 * markerEllipse.markerPixelIndexUL.X;
                        markerEllipse.markerPixelIndexUL.Y = 2 * markerEllipse.markerPixelIndexUL.Y;
                        markerEllipse.markerPixelIndexLR.X = 2 * markerEllipse.markerPixelIndexLR.X;
                        markerEllipse.markerPixelIndexLR.Y = 2 * markerEllipse.markerPixelIndexLR.Y;
                    } else if (markerLine != null) {
                        markerLine.markerPixelIndexStart.X = 2 * markerLine.markerPixelIndexStart.X;
                        markerLine.markerPixelIndexStart.Y = 2 * markerLine.markerPixelIndexStart.Y;
                        markerLine.markerPixelIndexFinish.X = 2 * markerLine.markerPixelIndexFinish.X;
                        markerLine.markerPixelIndexFinish.Y = 2 * markerLine.markerPixelIndexFinish.Y;
                    } else if (markerPolygon != null) {
                        // Every polygon vertex is doubled; there is no -1 check here as there is
                        // for points.
                        foreach (PointStructure point in markerPolygon.markerPixelXIndices) {
                            point.X = (point.X * 2);
                            point.Y = (point.Y * 2);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Built on the first call that finds IR.data and reused for every later frame index; while
        /// it stays null, each call reads the dataset again.
        /// </summary>
        private SingleFrameDataProvider _frameDataProvider = null;

        public override IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex) {
            IRDataFrame irFrame = null;
            if (_frameDataProvider == null) {
                object irx1 = null;
                object irxFocus = null;
                object irx2 = null;

                // Get data for super resolution from source data
                Dictionary<string, object> singleFrameDataSet = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, SourceData);
                if (singleFrameDataSet != null) {
                    singleFrameDataSet.TryGetValue("IRx2.data", out irx2);
                    singleFrameDataSet.TryGetValue("IRxFocus.data", out irxFocus);
                    // When no super-resolution image exists the focus image takes its place, so
                    // the provider gets at most one enhanced array and IRx2.data wins.
                    if (irx2 == null) {
                        irx2 = irxFocus;
                    }
                    singleFrameDataSet.TryGetValue("IR.data", out irx1);

                    // Without IR.data no provider is made and null is returned; an enhanced entry
                    // that is not a byte array reaches New as null through the as cast.
                    if (irx1 != null) {
                        _frameDataProvider = GeminiSingleFrameData.New(irx1 as byte[], irx2 as byte[]);
                    }
                }
            }

            if (_frameDataProvider != null) {
                irFrame = _frameDataProvider.GetIRDataFrameForSingleFrame(frameIndex);
            }
            return irFrame;
        }

        /// <summary>
        /// Adjusts the whole frame with the stored EBTInfo (null is passed so AdjustForEBT falls
        /// back to it), then optionally rescales by nearest neighbour to the VL PIP area size.
        /// Returns null when the base class supplies no energy frame.
        /// </summary>
        public int[,] GetEnergyValues(
            int frameIndex,
            bool scaledToPIPDimensions,
            out int irScaleFactor,
            out int calRangeIndex
       ) {
            int[,] pixelData = null;

            int[,] energyFrame = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (energyFrame != null) {
                AdjustForEBT(calRangeIndex, ref energyFrame, null);
                if (scaledToPIPDimensions) {
                    // Clip it to the VL dimensions.
                    VL_IMAGE_METADATA_VGPB goData = null;
                    // A VL metadata frame must exist for this index when scaling is requested; its
                    // PIP area width and height set the output size.
                    goData = base.GetVLDataFrame(frameIndex);

                    // This could be it ... so we could size it to VL.
                    pixelData = PixelUtilities.RescaleUsingNearestNeighbor<int>(energyFrame, goData.pipModeAreaWidth, goData.pipModeAreaHeight);
                } else {
                    pixelData = energyFrame;
                }
            }

            return pixelData;
        }

        /// <summary>
        /// Wraps the single value in a 1x1 array so it goes through the same adjustment as a full
        /// frame, then unwraps it.
        /// </summary>
        private void AdjustForEBT(int calRangeIndex, ref int pixelData, EmissivityBGTempTransmission ebtInfo) {
            int[,] data = new int[1, 1] { { pixelData } };
            AdjustForEBT(calRangeIndex, ref data, ebtInfo);
            pixelData = data[0, 0];
        }

        /// <summary>
        /// A null ebtInfo falls back to EBTInfo. The calibration range at calRangeIndex, which must
        /// be a valid index, supplies displayable temperature limits. These are converted to
        /// graybody energies and passed with the settings to the Gemini temperature routine that
        /// rewrites pixelData.
        /// </summary>
        private void AdjustForEBT(int calRangeIndex, ref int[,] pixelData, EmissivityBGTempTransmission ebtInfo) {
            if (ebtInfo == null) {
                // Use the one set from NotifyEBTChanged
                ebtInfo = EBTInfo;
            }

            CALIBRATION_RANGE_INFO_VGPB calRange = DictionaryBufferHelpers.GetCalibrationData_Gemini(SourceData).calRangesInfo[calRangeIndex];
            float min = calRange.minDisplayableTempC;
            float max = calRange.maxDisplayableTempC;
            int minEnergy = ImageTemperatureSource_Gemini.GraybodyEnergyForTemperature(min, calRange);
            int maxEnergy = ImageTemperatureSource_Gemini.GraybodyEnergyForTemperature(max, calRange);

            ImageTemperatureSource_Gemini.AdjustForEBT(ref pixelData, ebtInfo, minEnergy, maxEnergy, calRange);

        }

        /// <summary>
        /// Returned the requested region of pixel data adjusted for the EBT values.
        /// The returned value can also be scaled up to the size of the region,
        /// but not larger.
        /// </summary>
        /// <param name="frameIndex"></param>
        /// <param name="region"></param>
        /// <param name="ebtInfo"></param>
        /// <param name="irScaleFactor"></param>
        /// <param name="calRangeIndex"></param>
        /// <returns></returns>
        public int[,] GetEnergyValues(
            int frameIndex,
            Rectangle region,
            EmissivityBGTempTransmission ebtInfo,
            out int irScaleFactor,
            out int calRangeIndex) {

            // Brightest == highest energy
            int[,] pixelData = null;

            int[,] energyFrame = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (energyFrame != null) {
                int[,] nextPixelData;
                // Both width and height negative, or an exact size match, returns the frame. A
                // region larger in both dimensions rescales up to the region size, and anything
                // else is cut out with SelectRegion. For a 320x240 frame, a 640x480 region
                // rescales while 640x100 is cropped. Dimension 0 is compared with width, so arrays
                // are indexed [x, y].
                if (region.Width < 0 && region.Height < 0) {
                    nextPixelData = energyFrame;
                } else if (region.Width == energyFrame.GetLength(0) && region.Height == energyFrame.GetLength(1)) {
                    nextPixelData = energyFrame;
                } else if (region.Width > energyFrame.GetLength(0) && region.Height > energyFrame.GetLength(1)) {
                    // If region is larger (up to twice as large), then resize the array up.
                    // Otherwise Resize the array to that of the region.
                    nextPixelData = Utilities.PixelUtilities.RescaleUsingNearestNeighbor(energyFrame, region.Width, region.Height);
                } else {
                    nextPixelData = PixelUtilities.SelectRegion(energyFrame, region);
                }

                // Here EBT is applied after cropping or rescaling, so only the returned pixels are
                // adjusted.
                AdjustForEBT(calRangeIndex, ref nextPixelData, ebtInfo);
                pixelData = nextPixelData;
            }
            return pixelData;
        }

        /// <summary>
        /// Reads one pixel at [p.X, p.Y], so p must lie inside the frame, and adjusts it, using
        /// EBTInfo when ebtInfo is null. Returns int.MaxValue when no energy frame is available.
        /// </summary>
        public int GetEnergyValue(
            int frameIndex,
            Point p,
            EmissivityBGTempTransmission ebtInfo,
            out int irScaleFactor,
            out int calRangeIndex) {

            // Brightest == highest energy
            int retValue = int.MaxValue;
            int[,] energyFrame = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (energyFrame != null) {
                int pixelValue = energyFrame[p.X, p.Y];
                AdjustForEBT(calRangeIndex, ref pixelValue, ebtInfo);
                retValue = pixelValue;
            }

            return retValue;
        }

        public void NotifyEBTChanged() {
        }
    }
}
