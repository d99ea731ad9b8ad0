/*
 * Builds the visible-light or fused image for an infrared image and keeps the palette's
 * color-alarm or isotherm settings in step with the colorAlarm object. It also loads and saves
 * user annotations, moves audio annotations in and out of the image, and reports capability flags
 * and histogram settings. Annotations go through one of two paths: camera families with native
 * annotation support use Attributes.Annotations directly, and the rest keep old-syntax XML in
 * named text segments on Attributes, keyed by a string or mapped to a Guid. Cached state
 * (_fusionDataValid, annotationSeg, the comment and label segments, _audioDurationMs,
 * _hasAudioAnnotation) is filled lazily on first read and reset on writes. The change handlers do
 * nothing while initializing is set; otherwise they write back to Attributes and mark the image
 * Dirty.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.Interfaces.CameraTypes;

namespace Selmetra.Thermography.SmartView.OpenAccessPlugIn
{
    public partial class OANemesisImage : IsiImage, IIsiImageFile, IAnnotationsContainer, IEmissivity, IFusion2, IFusion, IHistogram, 
        IImageInfo, IInfraredImage, IMarkers, IRadiometricPalette, ISimplePalette, IRadiometric, IReferenceImagesContainer, 
        IAudioAnnotationContainer, ICapabilities, Selmetra.Thermography.SmartView.Components.IRSensorBulkData, CameraType_Interface, 
        CompassData, GPSData, AirTemperatureData, RelativeHumidityData, FusionImageDrawingAttributes
    {
    
        /// <summary>
        /// Returns null when there is no IrImage. CropSize.Full returns either the embedded control
        /// image (index 0) or a reference image (index above 0), rotated to match Angle. Every
        /// other size picks a fusion display mode and returns a fused bitmap, the control image at
        /// native size, a reference image, or null. In the fused case the IRImg does the rotation
        /// itself, because Angle is passed to GetFusedBitmap.
        /// </summary>
        public System.Drawing.Image GetVisibleLightImage(System.Drawing.Size requestedEnvelope, Selmetra.Thermography.SmartView.Components.CropSize size, int index) {
            if (IrImage == null) {
                return null;
            }
            Selmetra.Thermography.IRAccess.ReferenceImages references = null;
            int referenceImageCount = 0;
            System.Drawing.Image bitmap = null;
            // The palette's alarm settings are copied into colorAlarm once, before the first image
            // is built. The flag stays false while Attributes is null, so the copy is tried again
            // on the next call.
            if (!_fusionDataValid) {
                GetFusionData();
            }
            if (size == Selmetra.Thermography.SmartView.Components.CropSize.Full) {
                if (index == 0) {
                    // Index 0 is the embedded control image, scaled to the requested envelope's
                    // width and height.
                    bitmap = IrImage.GetControlImageBitmap(Selmetra.Thermography.IRAccess.BITMAP_OBJECT_TYPE.NET_BITMAP, requestedEnvelope.Width, requestedEnvelope.Height) as System.Drawing.Image;
                } else {
                    references = Attributes.ReferenceImagesList;
                    if (references != null) {
                        referenceImageCount = references.GetReferenceImageCount(0);
                    }
                    // A reference image is fetched only when the first list holds more than one
                    // image. If references is null, referenceImageCount stays 0 and this is skipped.
                    if (referenceImageCount > 1) {
                        bitmap = references.GetReferenceImageByIndex(0, index).GetImage();
                    }
                }
                // if the image is rotated we need to rotate the regular visible for it too
	            if (bitmap != null) {
		            // Only the exact angles 90, 180 and 270 rotate the bitmap. Any other Angle,
		            // such as 0 or 45, returns it as fetched. RotateFlip changes the bitmap in
		            // place.
		            if (Angle == 90.0f) {
			            bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
		            } 
		            else if (Angle == 180.0f) {
			            bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
		            } 
		            else if (Angle == 270.0f) {
			            bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
		            }
	            }
            } else {
                // When the camera has no PIP support, the mode is forced to Standard, so the
                // size-based switch below runs only for PIP-capable images.
                FusionDisplayMode mode = DisplayMode;
                if (!Attributes.IsPIPModeSupported) {
                    mode = FusionDisplayMode.Standard;
                } else {
                    // ViewSettings keeps the user's display mode, Cropped forces a blend and PIP
                    // forces PIP. Other sizes keep the current DisplayMode.
                    switch (size) {
                        case Selmetra.Thermography.SmartView.Components.CropSize.ViewSettings:
                            mode = DisplayMode;
                            break;
                        case Selmetra.Thermography.SmartView.Components.CropSize.Cropped:
                            mode = FusionDisplayMode.Standard;
                            break;
                        case Selmetra.Thermography.SmartView.Components.CropSize.PIP:
                            mode = FusionDisplayMode.PictureInPicture;
                            break;
                    }
                }
                // When LoadableObject is not an IRImg, none of these branches runs and the method
                // returns null for every non-Full size.
                if (LoadableObject as IRImg != null) {
                    Size pIPAreaSize = ((IRImg)LoadableObject).GetPIPAreaSize();
                    // The native-size control image (-1, -1) is chosen only for ViewSettings on an
                    // image without PIP support and without a PIP area. With no PIP support, mode
                    // was forced to Standard, so this also requires DisplayMode to be Standard.
                    // Example: DisplayMode Standard, IsPIPModeSupported false, PIP width 0 gives
                    // the control image unscaled.
                    if (((size == Selmetra.Thermography.SmartView.Components.CropSize.ViewSettings) && (mode == DisplayMode)) && (!Attributes.IsPIPModeSupported && (pIPAreaSize.Width == 0))) {
                        bitmap = IrImage.GetControlImageBitmap(Selmetra.Thermography.IRAccess.BITMAP_OBJECT_TYPE.NET_BITMAP, -1, -1) as System.Drawing.Image;
                    } else if ((pIPAreaSize.Width == 0) && (mode == FusionDisplayMode.PictureInPicture)) {
                        bitmap = null;
                    } else if (index == 0) {
                        // The fused image blends at FullVisibleAlpha into a 32-bit ARGB bitmap and
                        // is PIP-framed only when mode is PictureInPicture. The IRImg rotates it
                        // by Angle, so the RotateFlip step of the Full branch is not repeated
                        // here.
                        bitmap = ((IRImg)LoadableObject).GetFusedBitmap(requestedEnvelope.Width, requestedEnvelope.Height, FullVisibleAlpha, (mode == FusionDisplayMode.PictureInPicture), 0, "", PixelFormat.Format32bppArgb, InterpolationMode.Default, InterpolationMode.Default, Angle);
                    } else {
                        // Same reference-image lookup as in the Full branch: list 0 is used only
                        // when it holds more than one image.
                        references = Attributes.ReferenceImagesList;
                        if (references != null) {
                            referenceImageCount = references.GetReferenceImageCount(0);
                        }
                        if (referenceImageCount > 1) {
                            bitmap = references.GetReferenceImageByIndex(0, index).GetImage();
                        }
                    }
                }
            }
            return bitmap;
        }
        
        /// <summary>
        /// Parallax can be adjusted on still images only. A macro lens or a loaded movie object
        /// turns it off.
        /// </summary>
        public bool SupportsParallaxAdjustment {
            get {
                if (LensType == IRLens_Type.MacroLens) {
                    return false;
                }
                if (_loadableObject != null && _loadableObject.MovieObject != null) {
                    return false;
                }
                return true;
            }
        }

        private System.Drawing.Point NormalizeFlexCamParallaxOffset(System.Drawing.Point p) { return p; }
        
        /// <summary>
        /// Copies the palette's active mode into colorAlarm. A color alarm wins over isotherms when
        /// both are enabled. With neither enabled, the thresholds span the palette's full range
        /// limits. The thresholds are set in Celsius.
        /// </summary>
        private void GetFusionData() {
            if (Attributes != null) {
                IRPalette palette = Attributes.Palette;
                // The color-alarm branch is taken only when ColorAlarmSettings exists, so its
                // boundary temperatures and alarm mode can be read from those settings.
                if (palette.IsColorAlarmsEnabled && palette.ColorAlarmSettings != null) {
                    colorAlarm.AlarmMode = ColorAlarmMode.ColorAlarm;
                    if (palette.ColorAlarmSettings != null) {
                        colorAlarm.MinThreshold.Celsius = palette.ColorAlarmSettings.TempRange.GetLowBoundaryTemp();
                        colorAlarm.MaxThreshold.Celsius = palette.ColorAlarmSettings.TempRange.GetHighBoundaryTemp();
                    } else {
                        colorAlarm.MinThreshold.Celsius = palette.Settings.TempRange.LowBoundaryTempLimit;
                        colorAlarm.MaxThreshold.Celsius = palette.Settings.TempRange.HighBoundaryTempLimit;
                    }
                    // The inside- or outside-range choice comes from the color-alarm settings, but
                    // the isotherm and disabled branches always fix it to AlarmInsideRange.
                    colorAlarm.AlarmRange = palette.ColorAlarmSettings.TempRange.GetAlarmMode();

                } else if (palette.IsIsothermsEnabled) {
                    colorAlarm.AlarmMode = ColorAlarmMode.Isotherm;
                    colorAlarm.MinThreshold.Celsius = palette.IsothermSettings.TempRange.GetLowBoundaryTemp(); 
                    colorAlarm.MaxThreshold.Celsius = palette.IsothermSettings.TempRange.GetHighBoundaryTemp();
                    colorAlarm.AlarmRange = ColorAlarmRangeSelection.AlarmInsideRange;
                } else {
                    colorAlarm.AlarmMode = ColorAlarmMode.Disabled;
                    // In the disabled state, the thresholds are the palette's full temperature
                    // limits rather than any alarm range.
                    colorAlarm.MinThreshold.Celsius = palette.Settings.TempRange.LowBoundaryTempLimit;
                    colorAlarm.MaxThreshold.Celsius = palette.Settings.TempRange.HighBoundaryTempLimit;
                    colorAlarm.AlarmRange = ColorAlarmRangeSelection.AlarmInsideRange;
                }
            
                // Marks colorAlarm as filled so GetVisibleLightImage skips this copy on later
                // calls.
                _fusionDataValid = true;
            }
        }

        private void GetImageOffsetDefault() {
        }

        /// <summary>
        /// Writes the colorAlarm state back to the palette after a user change. Nothing happens
        /// while initializing or when the palette has no ColorAlarmSettings, and then the image is
        /// not marked Dirty either.
        /// </summary>
        private void colorAlarm_Changed(object sender, EventArgs e) {
            if (!initializing) {
                if (null != Attributes.Palette.ColorAlarmSettings) {
                    // Exactly one of color alarm or isotherm is enabled when the mode is one of
                    // them. In Disabled mode both are switched off.
                    Attributes.Palette.EnableColorAlarms(ColorAlarmMode.ColorAlarm == ColorAlarm.AlarmMode);
                    Attributes.Palette.EnableIsotherms(ColorAlarmMode.Isotherm == ColorAlarm.AlarmMode);

                    if (null != Attributes.Palette.ColorAlarmSettings) {
                        // The thresholds are converted with GetAs to the image's TempUnits before
                        // being stored as float boundaries. For example, a Celsius threshold is
                        // written in Fahrenheit when the image uses Fahrenheit.
                        TemperatureRange tr = ColorAlarm.ThresholdValues;
                        bool handled = false;

                        switch (ColorAlarm.AlarmMode) {
                            case ColorAlarmMode.Isotherm:
                                Attributes.Palette.IsothermSettings.TempRange.SetLowBoundaryTemp((float)tr.Min.GetAs(Attributes.TempUnits));
                                Attributes.Palette.IsothermSettings.TempRange.SetHighBoundaryTemp((float)tr.Max.GetAs(Attributes.TempUnits));
                                handled = true;
                                break;
                        
                            case ColorAlarmMode.ColorAlarm:
                                Attributes.Palette.ColorAlarmSettings.TempRange.SetLowBoundaryTemp((float)tr.Min.GetAs(Attributes.TempUnits));
                                Attributes.Palette.ColorAlarmSettings.TempRange.SetHighBoundaryTemp((float)tr.Max.GetAs(Attributes.TempUnits));
                                handled = true;
                                break;
                        }

                        // The range selection is written into ColorAlarmSettings in both the
                        // Isotherm and the ColorAlarm modes. Disabled leaves it untouched.
                        if (handled) {
                            Attributes.Palette.ColorAlarmSettings.TempRange.SetAlarmMode(ColorAlarm.AlarmRange);
                        }
                    }

                    // The image is rebuilt so the new alarm coloring shows, and it is marked for
                    // saving.
                    InvalidateImage();
                    Dirty = true;
                }
            }
        }
        
        /// <summary>
        /// Exposes the shared annotations object that GetAnnotations fills and whose Changed event
        /// leads to SaveAnnotations.
        /// </summary>
        public Selmetra.Thermography.SmartView.Components.Annotations Annotations {
            get {
                return annotations;
            }
        }

        /// <summary>
        /// Getter for the raw annotation XML. For FLEXCAM it is regenerated from the native
        /// annotations on every read. For other families it is read once from the named segment
        /// into annotationSeg, and any leftover converted segment is merged into it first.
        /// </summary>
        private string AnnotationSeg {
            get {
                // get or construct based on camera type
                var cameraFamily = Attributes.CameraInfo.IRCameraFamily;

                // flex cam family - So far only Fd76
                if ((cameraFamily == IR_CAMERA_FAMILY.FLEXCAM) && (Attributes != null) && (Attributes.Annotations != null)) {
                    // The FLEXCAM value is never served from the cache, so native edits show up on
                    // the next read.
                    annotationSeg = Attributes.Annotations.ToXml(false);
                } else {
                    // Only an empty cache triggers a read from the named segments. After that the
                    // cached value is returned as is.
                    if (string.IsNullOrEmpty(annotationSeg)) {
                        string unusedSeg = string.Empty;
                        string safeDupeRemovedSeg;
                        try {
                            // A failure reading the converted segment is swallowed and leaves
                            // unusedSeg empty, which skips the merge.
                            unusedSeg = GetNamedTextSegment("UserAnnotations_Converted");
                        }
                        catch { }

                        // get the zone
                        annotationSeg = GetNamedTextSegment(userAnnotationsMarkerConfigKey);

                        if (!String.IsNullOrEmpty(unusedSeg)) {

                            string mergedSeg = string.Empty;

                            // With no main segment, the converted XML becomes the result
                            // unchanged.
                            if (String.IsNullOrEmpty(annotationSeg)) {
                                mergedSeg = unusedSeg;
                            } else {
                                Selmetra.Thermography.SmartView.Components.Annotations unusedAnnotations = new Selmetra.Thermography.SmartView.Components.Annotations();
                                unusedAnnotations.Xml = unusedSeg;
                                Selmetra.Thermography.SmartView.Components.Annotations mergedAnnotations = new Selmetra.Thermography.SmartView.Components.Annotations();
                                // The nested get returns the cached annotationSeg at once, because
                                // it is non-empty here and the family is not FLEXCAM.
                                mergedAnnotations.Xml = this.AnnotationSeg;

                                // Categories are matched by exact name comparison. A converted
                                // category whose name already exists in the main XML is counted as
                                // handled and is not added. Its items are not copied.
                                foreach (AnnotationCategory unusedCategory in unusedAnnotations.Categories) {
                                    bool handled = false;

                                    foreach (AnnotationCategory mergedCategory in mergedAnnotations.Categories) {
                                        // we have a category match
                                        if (mergedCategory.Name.CompareTo(unusedCategory.Name) == 0) {

                                            // look for a duplicate in merged version of category
                                            foreach (AnnotationItem ai in unusedCategory.AnnotationItems) {
                                                foreach(AnnotationItem merged_ai in mergedCategory.AnnotationItems) {
                                                    if (0 == merged_ai.Text.CompareTo(ai.Text)) {
                                                        break;
                                                    }
                                                }
                                            }
                                            handled = true;
                                        }
                                    }

                                    // Only categories missing by name are appended. For example,
                                    // merging main {Site} with converted {Site, Notes} yields
                                    // {Site, Notes}.
                                    if (!handled) {
                                        mergedAnnotations.Categories.Add(unusedCategory);
                                    }                                
                                }

                                mergedSeg = mergedAnnotations.Xml;
                            }

                            safeDupeRemovedSeg = mergedSeg;

                            // kill the extract away and update
                            DeleteNamedTextSegment("UserAnnotations_Converted");
                            
                            // The converted segment is deleted before the setter stores the merged
                            // XML, so later reads find only the main segment and do not merge
                            // again.
                            AnnotationSeg = safeDupeRemovedSeg;
                        }
                    }                                        
                }

                return annotationSeg; 
            }
                
            // Updates the cache and then the backing store. FLEXCAM images reload their native
            // annotation set from the XML, and the others save it to the named text segment.
            set { 
                annotationSeg = value; 

                // store or use camera specific pv3 native xml routines
                if ((Attributes.CameraInfo.IRCameraFamily == IR_CAMERA_FAMILY.FLEXCAM) && (Attributes != null) && (Attributes.Annotations != null)) {
                    // All native annotations are cleared before reloading, so the XML fully
                    // replaces the set rather than adding to it.
                    Attributes.Annotations.DeleteAllAnnotations();
                    Attributes.Annotations.InitFromXml(annotationSeg, false);
                } 
                else {
                    SetNamedTextSegment(userAnnotationsMarkerConfigKey, annotationSeg);
                }
            }
        }

        /// <summary>
        /// Saves the annotations and marks the image Dirty when the user edits them. This is
        /// skipped during initializing, so loading annotations does not dirty the image.
        /// </summary>
        private void annotations_Changed(object sender, EventArgs e) {
            if (!initializing) {
                SaveAnnotations();
                Dirty = true;
            }
        }

        /// <summary>
        /// Fills the shared annotations object from the image. The camera family picks the source:
        /// native annotation XML in new syntax, or the old-syntax segment converted to new syntax.
        /// </summary>
        private void GetAnnotations() {
            IR_CAMERA_FAMILY cameraFamily;
            
            if (IrImage != null) {
                // Movies have no IrImage, so their family is read from the movie's camera info
                // instead.
                cameraFamily = IrImage.IRCameraFamily;
            } else {
                cameraFamily = IrMovie.CameraInfo.IRCameraFamily;
            }

            switch (cameraFamily) {
                case IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_P:
                case IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_E_OR_P_SERIES:
                case IR_CAMERA_FAMILY.FLEXCAM:
                case IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_TS: {
                    annotations.IsOldSyntaxXml = false;
                    // Native families give new-syntax XML straight from Attributes.Annotations, so
                    // no conversion or legacy flag is needed.
                    annotations.Xml = Attributes.Annotations.ToXml(false);
                    break;                 
                }
                default: {
                     // Other families use the old-syntax segment. An empty segment leaves
                     // annotations as they were.
                     if (!String.IsNullOrEmpty(AnnotationSeg)) {
                        try {
                            // unconvertable is as good as it gets.
                            string convertedXml = AnnotationUtils.ConvertOldAnnotationSyntaxToNew(AnnotationSeg);
                            annotations.IsOldSyntaxXml = true;
                            // IsOldSyntaxXml is set only after a successful conversion. On a
                            // conversion failure, the catch leaves annotations unchanged.
                            annotations.Xml = convertedXml;
                        }
                        catch {
                        }
                     }
                     break;
                 }
            }
        }

        /// <summary>
        /// Reverse of GetAnnotations: native families reload Attributes.Annotations from the
        /// new-syntax XML, and others convert the XML back to old syntax and store it in the named
        /// segment.
        /// </summary>
        private void SaveAnnotations() {
            IR_CAMERA_FAMILY cameraFamily;
            
            if (IrImage != null) {
                cameraFamily = IrImage.IRCameraFamily;
            } else {
                cameraFamily = IrMovie.CameraInfo.IRCameraFamily;
            }

            switch (cameraFamily) {
                case IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_P:
                case IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_E_OR_P_SERIES:
                case IR_CAMERA_FAMILY.FLEXCAM:
                case IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_TS:
                    Attributes.Annotations.InitFromXml(annotations.Xml, false);
                    break;
                default: {
                        if (String.IsNullOrEmpty(AnnotationSeg)) {
                            // Creates an empty entry for the segment before its first write when
                            // none is cached. AddNamedTextDataSegment leaves existing content
                            // alone.
                            AddNamedTextDataSegment(userAnnotationsMarkerConfigKey);
                        }

                        // Goes through the AnnotationSeg setter, which updates both annotationSeg
                        // and the stored segment.
                        AnnotationSeg = AnnotationUtils.ConvertNewAnnotationSyntaxToOld(annotations.Xml);                        
                        break;
                    }
            }
        }

        /// <summary>
        /// Reads a named segment through the string-keyed container when Attributes provides one,
        /// and otherwise through the Guid-keyed container using the mapped Guid. It returns an
        /// empty string when Attributes offers neither interface.
        /// </summary>
        protected string GetNamedTextSegment(string name) {
            string value = string.Empty;
            IPrivatePropertiesContainer2 pc2 = Attributes as IPrivatePropertiesContainer2;
            if (pc2 != null) {
                value = pc2.GetPrivateProperty(name);
            } else {
                IPrivatePropertiesContainer pc = Attributes as IPrivatePropertiesContainer;
                if (pc != null) {
                    Guid guid = PropertyNameStringToGuid(name);
                    value = pc.GetPrivateProperty(guid);
                }
            }
            return value;
        }

        /// <summary>
        /// Deletes through whichever container interface Attributes offers, and does nothing when
        /// it offers neither. The return value is always an empty string.
        /// </summary>
        protected string DeleteNamedTextSegment(string name) {
            string retVal = string.Empty;

            IPrivatePropertiesContainer2 pc2 = Attributes as IPrivatePropertiesContainer2;
            if (pc2 != null) {
                pc2.DeletePrivateProperty(name);
                return retVal;
            } else {
                IPrivatePropertiesContainer pc = Attributes as IPrivatePropertiesContainer;
                if (pc != null) {
                    Guid guid = PropertyNameStringToGuid(name);
                    pc.DeletePrivateProperty(guid);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the stored value only on the string-keyed path. The Guid-keyed path and the case
        /// with no container both return an empty string.
        /// </summary>
        protected string SetNamedTextSegment(string name, string value) {
            string retVal = string.Empty;

            IPrivatePropertiesContainer2 pc2 = Attributes as IPrivatePropertiesContainer2;
            if (pc2 != null) {
                pc2.SetPrivateProperty(name, value);
                retVal = value;
            } else {
                IPrivatePropertiesContainer pc = Attributes as IPrivatePropertiesContainer;
                if (pc != null) {
                    Guid guid = PropertyNameStringToGuid(name);
                    pc.SetPrivateProperty(guid, value);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Maps the segment names used in this class to fixed Guids for the Guid-keyed container.
        /// Any other name gets the Guid created on the first line, unchanged.
        /// </summary>
        protected Guid PropertyNameStringToGuid(string name) {

            Guid gPropName = new Guid();

            if (0 == name.CompareTo(userAnnotationsMarkerConfigKey)) {
                gPropName = new Guid("{1B020FBC-437C-42C2-A1A7-33D0FBA9BFB2}");
            } else if (0 == name.CompareTo(referenceImagesRootNodeName)) {
                gPropName = new Guid("{C3847FA3-8A36-4E24-BF4F-AC4F70A0F1AC}");
            } else if (0 == name.CompareTo("Comments")) {
                gPropName = new Guid("{A1A8F6E9-7F79-4463-85E7-E957A19662F8}");
            } else if (0 == name.CompareTo("ImageHeader")) {
                gPropName = new Guid("{4F0A615D-D113-460F-8F0F-15E86AD808B9}");
            } else if (0 == name.CompareTo("GraphConfiguration")) {
                gPropName = new Guid("{0A7A7980-2B57-4d91-82D2-584EB2A8BD0F}");
            } else if (0 == name.CompareTo("PresentationSettings")) {
                gPropName = new Guid("{FA74C14D-1763-41d7-B0F8-F38B015CF398}");
            } else if (0 == name.CompareTo("UserAnnotations_Converted")) {
                gPropName = new Guid("{937D797C-95D5-4D03-AB41-0057B6E54C29}");
            }

            return gPropName;
        }

        /// <summary>
        /// Creates the segment with an empty value only when it is missing or empty, and returns
        /// true in that case. It returns false when content already exists or when Attributes has
        /// no container.
        /// </summary>
        protected bool AddNamedTextDataSegment(string name) {
            bool retVal = false;
            // update object
            IPrivatePropertiesContainer2 pc2 = Attributes as IPrivatePropertiesContainer2;
            if (pc2 != null) {
                if (string.IsNullOrEmpty(pc2.GetPrivateProperty(name))) {
                    pc2.SetPrivateProperty(name, "");
                    retVal = true;
                }
            } else {
                IPrivatePropertiesContainer pc = Attributes as IPrivatePropertiesContainer;
                if (pc != null) {
                    Guid guid = PropertyNameStringToGuid(name);
                    if (string.IsNullOrEmpty(pc.GetPrivateProperty(guid))) {
                        pc.SetPrivateProperty(guid, "");
                        retVal = true;
                    }
                }
                return retVal;
            }
            return retVal;
        }
        
        /// <summary>
        /// Lazy cache over the "Comments" segment. An empty stored value is re-read on every get,
        /// because an empty cache triggers the lookup. The setter writes both the cache and the
        /// store.
        /// </summary>
        private string CommentsSeg {
            get {
                if (string.IsNullOrEmpty(commentsSeg)) {
                    commentsSeg = GetNamedTextSegment("Comments");
                }
                return commentsSeg;
            }
            set {
                commentsSeg = value;
                SetNamedTextSegment("Comments", value);
            }
        }

        /// <summary>
        /// Same lazy caching as CommentsSeg, over the "ImageHeader" segment.
        /// </summary>
        private string ImageLabelSeg {
            get {
                if (string.IsNullOrEmpty(imageLabelSeg)) {
                    imageLabelSeg = GetNamedTextSegment("ImageHeader");
                }
                return imageLabelSeg;
            }
            set {
                imageLabelSeg = value;
                SetNamedTextSegment("ImageHeader", value);
            }
        }

        /// <summary>
        /// Same lazy caching, over the segment named by referenceImagesRootNodeName.
        /// </summary>
        private string ReferenceImagesSeg {
            get {
                if (string.IsNullOrEmpty(referenceImagesSeg)) {
                    referenceImagesSeg = GetNamedTextSegment(referenceImagesRootNodeName);
                }
                return referenceImagesSeg;
            }
            set {
                referenceImagesSeg = value;
                SetNamedTextSegment(referenceImagesRootNodeName, value);
            }
        }
        
        /// <summary>
        /// Fills the two audio caches from a freshly fetched stream. A null stream leaves
        /// _hasAudioAnnotation false and _audioDurationMs null. Any exception sets them to false
        /// and -1.
        /// </summary>
        private void ExtractAudioStats() {
            try {
                _hasAudioAnnotation = false;
                _audioDurationMs = null;

                // The using block disposes the stream fetched here once the duration has been
                // read.
                using (Selmetra.Thermography.AudioLib.AudioDataStream audioStream = Attributes.AudioAnnotation) {
                    if (audioStream != null) {
                        _audioDurationMs = audioStream.DurationMs;
                        // A zero or negative duration counts as no audio annotation.
                        if (_audioDurationMs > 0) {
                            _hasAudioAnnotation = true;
                        }
                    }
                }
            } catch {
                _hasAudioAnnotation = false;
                _audioDurationMs = -1;
            }
        }

        /// <summary>
        /// Returns the total length of the audio annotation in milliseconds.
        /// -1 returned if no audio annotation exists.
        /// </summary>
        public int DurationMs {
            // Reloads the stats when no duration is cached, then returns -1 unless an annotation
            // exists. Example: a 4500 ms clip returns 4500, and an image without audio returns -1
            // even though the cache may still hold null.
            get {
                if (!_audioDurationMs.HasValue) {
                    ExtractAudioStats();
                }
                return (HasAudioAnnotation ? _audioDurationMs.Value : -1);
            }
        }

        /// <summary>
        /// Returns true if the image is storing an audio annotation; false otherwise.
        /// </summary>
        public bool HasAudioAnnotation {
            // Extracts the stats on first use and caches the result in _hasAudioAnnotation until
            // Drop or Import clears it.
            get {
                try {
                    if (!_hasAudioAnnotation.HasValue) {
                        ExtractAudioStats();
                    }
                } catch {
                    _hasAudioAnnotation = false;
                }
                return _hasAudioAnnotation.Value;
            }
        }

        /// <summary>
        /// Returns an AudioStream object that represents the audio annotation if one exists, or null if none exists.
        /// The calling code is responsible for cleaning up the AudioStream object when finished with it.
        /// </summary>
        public Selmetra.Thermography.AudioLib.AudioDataStream AudioAnnotationStream {
            get {
                if (!HasAudioAnnotation) {
                    return null;
                }

                // Each call fetches a new stream from Attributes rather than a cached one.
                return Attributes.AudioAnnotation;
            }
        }

        /// <summary>
        /// Provides a suggested default export filename for use by code calling ExportToAudioFile(void).
        /// If the image does not have an audio annotation, returns an empty string.
        /// If the image has an audio annotation, returns a default filename which (preferable) corresponds
        /// in some way to the image (like sharing a common prefix) but with an extension which indicates
        /// that the file format is audio.
        /// </summary>
        public string DefaultAudioAnnotationExportFileName {
            // Gives just the file name, with no directory. For example, an image named
            // folder\IR_0001.jpg gives IR_0001.wav. A missing file name or a name that is only an
            // extension gives an empty string.
            get {
                string imageFileName = this.FileName;
                if ((null == imageFileName) || (0 == imageFileName.Length)) {
                    return String.Empty;
                }

                string filenameWOExtension = Path.GetFileNameWithoutExtension(imageFileName);
                if (0 == filenameWOExtension.Length) {
                    return String.Empty;
                }

                filenameWOExtension = filenameWOExtension + ".wav";

                return filenameWOExtension;
            }
        }

        /// <summary>
        /// Always creates a new PCM player constructed with 0.
        /// </summary>
        public Selmetra.Thermography.AudioLib.AudioPlayer CreateAudioAnnotationPlayer() {
            return new Selmetra.Thermography.AudioLib.PCMAudioPlayer(0);
        }

        /// <summary>
        /// If the image is currently storing an audio annotation, remove it and set
        /// the Dirty property to true.  If the image is not storing an audio
        /// annotation, take no action.
        /// </summary>
        public void DropAudioAnnotation() {
            // Clears the audio annotation. IRImage_Implementation images get a null byte array,
            // and others get a new GladiatorAudioStream built without a file. It then marks the
            // image Dirty and raises the change event.
            if (!HasAudioAnnotation) {
                return;
            }

            // Clearing both caches makes the next HasAudioAnnotation or DurationMs read the stats
            // from the image again.
            _audioDurationMs = null;
            _hasAudioAnnotation = null;

            if (Attributes is IRImage_Implementation) {
                ((Attributes as IRImage_Implementation)).setAudioAnnotation((byte[])null);
            } else {
                // The stream is created without a file and is disposed when the using block ends,
                // after it has been assigned.
                using (Selmetra.Thermography.AudioLib.GladiatorAudioStream gas = new Selmetra.Thermography.AudioLib.GladiatorAudioStream()) {
                    Attributes.AudioAnnotation = gas;
                }
            }
            Dirty = true;
            // Dropping audio raises the image-changed event. ImportFromAudioFile only sets Dirty.
            RaiseImageChangedEvent();
        }

        /// <summary>
        /// Use an external audio sample file to over-write the audio annotation for the current image.
        /// Passing a null or empty string filename takes no action.
        /// </summary>
        public void ImportFromAudioFile(string fName, bool enforceMaxAudioAnnotationLength) {
            // Replaces the audio annotation with the contents of fName. IRImage_Implementation
            // images get the raw file bytes, and others get a GladiatorAudioStream opened on the
            // path. A null or empty path does nothing, and a missing file throws from
            // File.OpenRead.
            if ((null == fName) || (0 == fName.Length)) {
                return;
            }

            // Cleared so the stats are re-read from the new audio on next access.
            _audioDurationMs = null;
            _hasAudioAnnotation = null;

            if (Attributes is IRImage_Implementation) {
                // The whole file is read into one array sized from the stream length before it is
                // handed to setAudioAnnotation.
                FileStream fInput = File.OpenRead(fName);
                try {
                    byte[] audioBytes = new byte[fInput.Length];
                    fInput.Read(audioBytes, 0, System.Convert.ToInt32(fInput.Length));
                    fInput.Close();
                    (Attributes as IRImage_Implementation).setAudioAnnotation(audioBytes);
                }
                finally {
                    fInput.Close();
                }                
            } else {
                // Other attribute types take the file through a GladiatorAudioStream constructed
                // from the path.
                Selmetra.Thermography.AudioLib.GladiatorAudioStream gas = new Selmetra.Thermography.AudioLib.GladiatorAudioStream(fName);
                Attributes.AudioAnnotation = gas;
            }

            Dirty = true;
        }

        public void ExtendFromAudioFile(string fName, bool enforceMaxAudioAnnotationLength) {
        } 

        /// <summary>
        /// Exports the current audio annotation stream to another file.  Generates a default filename
        /// to use and returns it to the caller.  If no audio annotation exists on the image, returns
        /// null.
        /// </summary>
        public string ExportToAudioFile() {
            // Writes the audio next to the image as name.wav and returns that full path. It
            // returns null when there is no audio or when the image file name has no name part.
            if (!HasAudioAnnotation) {
                return null;
            }

            string fName = Path.GetFileNameWithoutExtension(this.FileName);
            if (0 == fName.Length) {
                return null;
            }

            fName = fName + ".wav";

            // For example, image folder\IR_0001.jpg exports to folder\IR_0001.wav.
            FileInfo fInfo = new FileInfo(FileName);
            String exportFile = fInfo.DirectoryName + "\\" + fName;
            ExportToAudioFile(exportFile);

            return exportFile;
        }

        /// <summary>
        /// Exports the current audio annotation stream to a file located at a given path.
        /// If no audio annotation exists on the image, takes no action.
        /// </summary>
        public void ExportToAudioFile(string fName) {
            // Writes the audio annotation to fName as a wave file. A null or empty path does
            // nothing.
            if ((null == fName) || (0 == fName.Length)) {
                return;
            }

            // AudioAnnotationStream is null when there is no audio. A null stream fails the
            // is-check, and the cast in the else branch then gives null, so nothing is written.
            Selmetra.Thermography.AudioLib.AudioDataStream audioStream = AudioAnnotationStream;
            if (audioStream is AudioAnnotation_Implementation) {
                AudioAnnotation_Implementation aa = audioStream as AudioAnnotation_Implementation;

                if (aa != null) {
                    ((Selmetra.Thermography.AudioLib.AudioDataStream)aa).ExportToWaveFile(fName);
                }
            } else {
                // The stream is fetched again here and disposed by the using block after the
                // export.
                Selmetra.Thermography.AudioLib.GladiatorAudioStream gas = (Selmetra.Thermography.AudioLib.GladiatorAudioStream)AudioAnnotationStream;

                if (gas != null) {
                    using (gas) {
                        ((Selmetra.Thermography.AudioLib.AudioDataStream)gas).ExportToWaveFile(fName);
                    }
                }
            }
        }
    
        public bool HasControlSegment {
            get {
                return Attributes.HasEmbeddedControlImage;
            }
        }

        /// <summary>
        /// Returns true if this camera model is capable of recording audio in its
        /// image files (and is therefore qualified for audio annotations under KASE),
        /// or false otherwise.
        /// </summary>
        public bool AreAudioAnnotationsSupported {
            // The listed families always support audio annotations. The TS family qualifies only
            // when its upper-cased model name matches the regex, and every other family returns
            // false.
            get {
                bool retVal = false;
                switch (Attributes.CameraInfo.IRCameraFamily) {
                        case IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_E:
                        case IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_P:
                        case IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_E_OR_P_SERIES:
                        case IR_CAMERA_FAMILY.FLEXCAM:
                        case IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_T:
                        case IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_TLT:
                            retVal = true;
                            break;

                        case IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_TS: {
                            // The pattern needs a T, any single character, an S, one character
                            // from the bracket class, a 5 and a literal plus sign. Match finds it
                            // anywhere in the name.
                            System.Text.RegularExpressions.Regex tsRegex = new System.Text.RegularExpressions.Regex("T.S[5,7]5\\+");
                            string tsModelName = Attributes.CameraInfo.ModelName.ToUpperInvariant();                        

                            if (tsRegex.Match(tsModelName).Success) {
                                retVal = true;
                            }
                            break;
                        }
                             
                }
                return retVal;
            }
        }

        /// <summary>
        /// Returns the total limit on audio annotation length that has been programmed into
        /// Nemesis.  Usually this check is enforced in the camera hardware itself, so this
        /// information is primarily intended to perform the same checks in software when
        /// file-based imports are done and only when the camera has not explicitly authorized
        /// that the user's desired action may exceed its capabilities.
        /// Length returned is in seconds.
        /// </summary>
        public int MaxCameraAllowableAudioAnnotationLengthSecs {
            get {
                // Fixed at 180 seconds, which is three minutes.
                return 180;
            }
        }

        public bool SupportsRotation {
            get {
                return true;
            }
        }

        /// <summary>
        /// The FLEXCAM_S60 camera type is the only one whose pixel field cannot be exported.
        /// </summary>
        public bool PixelFieldIsExportable {
            get {
                if (CameraType == Selmetra.Thermography.SmartView.Interfaces.CameraTypes.CameraType_enum.IRCAMERA_TYPE_FLEXCAM_S60) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Raised by histogram consumers when the values change.
        /// </summary>
        public event EventHandler HistogramValuesChanged;

        /// <summary>
        /// The histogram is offered for every image type except IRImage.
        /// </summary>
        public bool SupportsHistogram {
            get {                
                // if 16 bit color; do not allow the histogram, it doesn't work well and crashes
                if (ImageTypes.IRImage == ImageType)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// The mode-style histogram properties are fixed: range, bin count and tick modes always
        /// report AUTO, and their setters discard the value.
        /// </summary>
        XAxisRangeMode IHistogram.XAxisRangeMode {
            get { 
                return XAxisRangeMode.AUTO;
            }
            set { 
            }
        }

        /// <summary>
        /// The range, count, axis and unit settings are kept in plain fields so callers can read
        /// back what they set.
        /// </summary>
        TemperatureRange IHistogram.XAxisRange {
            get { 
                return histogramXAxisRange;
            }
            set {
                histogramXAxisRange = value;
            }
        }

        BinCountMode IHistogram.BinCountMode {
            get { 
                return BinCountMode.AUTO;
            }
            set { 
            }
        }

        int IHistogram.BinCount {
            get { 
                return histogramBinCount;
            }
            set {
                histogramBinCount = value;
            }
        }

        bool IHistogram.ShowXAxis {
            get { 
                return showHistogramXAxis;
            }
            set {
                showHistogramXAxis = value;
            }
        }

        bool IHistogram.ShowUnits {
            get { 
                return showHistogramUnits;
            }
            set {
                showHistogramUnits = value;
            }
        }

        YAxisRangeMode IHistogram.YAxisRangeMode {
            get { 
                return YAxisRangeMode.AUTO;
            }
            set { 
            }
        }

        int IHistogram.YAxisMin {
            get { 
                return histogramYAxisMin;
            }
            set {
                histogramYAxisMin = value;
            }
        }

        int IHistogram.YAxisMax {
            get { 
                return histogramYAxisMax;
            }
            set {
                histogramYAxisMax = value;
            }
        }

        YTickCountMode IHistogram.YTickCountMode {
            get { 
                return YTickCountMode.AUTO;
            }
            set { 
            }
        }

        int IHistogram.YTickCount {
            get { 
                return histogramYTickCount;
            }
            set {
                histogramYTickCount = value;
            }
        }

        bool IHistogram.ShowYAxis {
            get { 
                return showHistogramYAxis;
            }
            set {
                showHistogramYAxis = value;
            }
        }

        /// <summary>
        /// The color mode always reports DEFAULT, and the setter ignores assignments.
        /// </summary>
        HistogramColorMode IHistogram.HistogramColorMode {
            get { 
                return HistogramColorMode.DEFAULT;
            }
            set {
            }
        }
    }
}
