using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.Interfaces.CameraTypes;

namespace Selmetra.Thermography.SmartView.OpenAccessPlugIn
{
    public partial class OANemesisImage : IsiImage,
        IIsiImageFile,
        IAnnotationsContainer,
        IEmissivity,
        IFusion2,
        IFusion,
        IHistogram,
        IImageInfo,
        IInfraredImage,
        IMarkers,
        IRadiometricPalette,
        ISimplePalette,
        IRadiometric, 
        IReferenceImagesContainer,
        IAudioAnnotationContainer,
        ICapabilities,
        IRSensorBulkData,
        CameraType_Interface,
        Selmetra.Thermography.IRAccess.CompassData,
        Selmetra.Thermography.IRAccess.GPSData,
        Selmetra.Thermography.IRAccess.AirTemperatureData,
        Selmetra.Thermography.IRAccess.RelativeHumidityData,
        FusionImageDrawingAttributes
    {
        /// <summary>
        /// Rebuilds the cached main bitmap only when it has been invalidated, so repeated draws
        /// reuse the last result until a setting that affects the picture changes.
        /// </summary>
        private void DrawMainImage()
        {
            // Nothing to do while the cached bitmap is still current; InvalidateImage clears this
            // flag.
            if (imageIsValid)
            {
                return;
            }

            // Movie frames are painted straight to the picture box, so an existing movie bitmap is
            // kept and not rebuilt here.
            if (ImageType == ImageTypes.IRMovie && mainNemesisImage != null)
            {
                // for movies, we're drawing directly to the picturebox
                return;
            }

            // The old bitmap is disposed before it is replaced so its GDI+ handle is released at
            // once rather than at garbage collection.
            if (mainNemesisImage != null)
            {
                mainNemesisImage.Dispose();
                mainNemesisImage = null;
            }
            Size mainSize = GetDesiredMainImageSize(false);
            int width = mainSize.Width;
            int height = mainSize.Height;
            PixelFormat pixelFormat = PixelFormat.Format32bppArgb;
            // With no infrared data a blank 32bpp ARGB bitmap of the desired size is used, so
            // callers always get a non-null bitmap to draw.
            if (IrImage == null)
            {
                mainNemesisImage = new Bitmap(width, height, pixelFormat);
            }
            else
            {
                // The fused bitmap depends on blending level, picture-in-picture mode and
                // sharpening, which is why changing sharpening must invalidate the cache.
                IRImageCommonAttributes ria = Attributes;
                mainNemesisImage = IrImage.GetFusedBitmap(
                    width,
                    height,
                    ria.BlendingLevel,
                    ria.PIPMode,
                    (int)ria.ImageSharpeningMode,
                    ria.ImageSharpeningModeSettings,
                    PixelFormat.Format32bppArgb, InterpolationMode.Default, InterpolationMode.Default, 0f);
            }

            // The cache is marked valid only for a 32bpp ARGB bitmap with a nonzero width; any
            // other result stays invalid and is rebuilt on the next call.
            try
            {
                if (mainNemesisImage.PixelFormat == PixelFormat.Format32bppArgb &&
                    mainNemesisImage.Width != 0)
                {
                    imageIsValid = true;
                }
            }
            catch
            {
                // Reading properties of an unusable bitmap can throw, so a failure leaves the
                // image invalid instead of propagating.
                imageIsValid = false;
            }
        }

        /// <summary>
        /// Marks the cached main bitmap stale; the next DrawMainImage call rebuilds it.
        /// </summary>
        protected virtual void InvalidateImage()
        {
            imageIsValid = false;
        }

        public override IMAGE_SHARPENING_MODE ImageSharpeningMode
        {
            get
            {
                IRImageCommonAttributes ria = this.LoadableObject as IRImageCommonAttributes;
                if (ria != null)
                {
                    return ria.ImageSharpeningMode;
                }
                return IMAGE_SHARPENING_MODE.ES_NONE;
            }

            set
            {
                // Without common image attributes the value is dropped and no change event is
                // raised.
                IRImageCommonAttributes ria = this.LoadableObject as IRImageCommonAttributes;
                if (ria != null)
                {
                    // The image is rebuilt and listeners notified only when the mode actually
                    // changes, so setting the same value twice is cheap.
                    bool change = (ria.ImageSharpeningMode != value);
                    ria.ImageSharpeningMode = value;
                    if (change)
                    {
                        InvalidateImage();
                        RaiseImageChangedEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Always false here, even though the mode can still be stored and read through
        /// ImageSharpeningMode.
        /// </summary>
        public override bool IsImageSharpeningModeSupported
        {
            get
            {
                return false;
            }
        }

        public override string ImageSharpeningModeSettings
        {
            get
            {
                IRImageCommonAttributes ria = this.LoadableObject as IRImageCommonAttributes;
                if (ria != null)
                {
                    return ria.ImageSharpeningModeSettings;
                }
                // Returns an empty string, not null, when there are no common image attributes.
                return string.Empty;
            }

            set
            {
                IRImageCommonAttributes ria = this.LoadableObject as IRImageCommonAttributes;
                if (ria != null)
                {
                    bool change = true;
                    ria.ImageSharpeningModeSettings = value;
                    if (change)
                    {
                        InvalidateImage();
                        RaiseImageChangedEvent();
                    }
                }
            }
        }

        /// <summary>
        /// This method loads the list of PaletteColorScheme structs with the allowed color schemes, and their
        /// icons, for this camera.  It only loads them once, and is called by the AllowedColorSchemes property.
        /// </summary>
        private void LoadPaletteColorSchemes(CameraType_enum ct)
        {
            // The list is built once per object and reused; it depends on the camera type passed
            // on the first call.
            if (availableColorSchemes != null)
            {
                return;
            }

            // Order of addition is the order schemes appear in the resulting list and in
            // AllowedColorSchemes.
            List<IRPaletteDef> paletteDefs = new List<IRPaletteDef>();
            paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_GRAYSCALE, 1024)); // Grayscale
            paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_GRAYSCALE_INVERTED, 1024)); // Grayscale inverted
            paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_BLUERED, 1024)); // Blue Red
            paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_HIGHCONTRAST, 1024)); // High Contrast
            paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_HOTMETAL, 1024)); // Hot Metal
            paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_IRONBOW, 1024)); // Ironbow
            paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_AMBER, 1024)); // Amber
            paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_AMBER_INVERTED, 1024)); // Amber inverted

            // versatile tools:
            paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_HIGH_CONTRAST_VT, 255)); // High Contrast VT
            // These three definitions are requested with 255 entries, unlike the 1024 used for the
            // others.
            paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_RAINBOW_VT, 255)); // Rainbow
            paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_IRONBOW_VT, 255)); // Ironbow VT
            // The extended rainbow is added for this camera type only; the open-access types get
            // it in the block below instead.
            if (ct == CameraType_enum.FlotoCam)
            {
                paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_PHANTOM_RAINBOW, 1024)); // Rainbow
            }
            if (ct == CameraType_enum.IR_OPEN_ACCESS || ct == CameraType_enum.IR_OPEN_ACCESS_EX)
            {
                paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_PHANTOM_BLRED, 1024)); // Blue Red
                paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_PHANTOM_VBW, 1024)); // Grayscale
                paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_PHANTOM_VIRON, 1024)); // Ironbow
                paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_PHANTOM_VVARIO, 1024)); // High Contrast
                paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_PHANTOM_RAINBOW, 1024)); // Rainbow
                paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_PHANTOM_STUF10, 1024)); // Stuf
                paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_PHANTOM_BKRED, 1024)); // Bkred
                paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_PHANTOM_FIRE, 1024)); // Hot Metal
                paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_PHANTOM_MENTHOL, 1024)); // Menthol
                paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_PHANTOM_SEPIA, 1024)); // Sepia
                paletteDefs.Add(IRPaletteDef.GetIRPaletteDefinition(PaletteSchemes.PALSCHEME_PHANTOM_SWVARIO, 1024)); // SW VARIO
            }

            // Every definition must exist; a null one throws before any scheme is stored, so
            // availableColorSchemes stays null and the next call retries.
            IRPaletteDef[] palettes = paletteDefs.ToArray();
            for (int i = 0; i < palettes.Length; i++)
            {
                if (palettes[i] == null)
                {
                    throw new ApplicationException();
                }
            }

            availableColorSchemes = new List<PaletteColorScheme>();
            for (int i = 0; i < palettes.Length; i++)
            {
                // Each entry keeps the scheme id as its key and the scheme's standard saturation
                // colours, which GetPalette copies onto the palette.
                PaletteColorScheme pcs = new PaletteColorScheme();
                pcs.title = GetPaletteSchemeName(palettes[i].Scheme);
                pcs.paletteColorsImage = palettes[i].GetPaletteImage(false, 16, -1);
                pcs.key = (int)palettes[i].Scheme;
                pcs.standardSatHighColor = palettes[i].SaturationHighColor;
                pcs.standardSatLowColor = palettes[i].SaturationLowColor;
                availableColorSchemes.Add(pcs);
            }
        }

        /// <summary>
        /// Maps a scheme id to its localized display name; "VT" and "X" suffixes set apart the
        /// variant palettes from the base ones sharing the same text.
        /// </summary>
        private static string GetPaletteSchemeName(PaletteSchemes schemeId)
        {
            string strResult = string.Empty;

            switch (schemeId)
            {
                case PaletteSchemes.PALSCHEME_AMBER:
                    {
                        strResult = LanguageLookup.GetString("AMBER");
                    }
                    break;

                case PaletteSchemes.PALSCHEME_AMBER_INVERTED:
                    {
                        strResult = LanguageLookup.GetString("AMBER_INVERTED");
                    }
                    break;

                case PaletteSchemes.PALSCHEME_BLUERED:
                    {
                        strResult = LanguageLookup.GetString("BLUE_RED");
                    }
                    break;

                case PaletteSchemes.PALSCHEME_GRAYSCALE:
                    {
                        strResult = LanguageLookup.GetString("GRAYSCALE");
                    }
                    break;

                case PaletteSchemes.PALSCHEME_GRAYSCALE_INVERTED:
                    {
                        strResult = LanguageLookup.GetString("GRAYSCALE_INVERTED");
                    }
                    break;

                case PaletteSchemes.PALSCHEME_HIGHCONTRAST:
                    {
                        strResult = LanguageLookup.GetString("HIGH_CONTRAST");
                    }
                    break;

                case PaletteSchemes.PALSCHEME_HOTMETAL:
                    {
                        strResult = LanguageLookup.GetString("HOT_METAL");
                    }
                    break;

                case PaletteSchemes.PALSCHEME_IRONBOW:
                    {
                        strResult = LanguageLookup.GetString("IRONBOW");
                    }
                    break;

                case PaletteSchemes.PALSCHEME_RAINBOW_VT:
                    {
                        strResult = LanguageLookup.GetString("RAINBOW");
                    }
                    break;

                case PaletteSchemes.PALSCHEME_HIGH_CONTRAST_VT:
                    {
                        strResult = LanguageLookup.GetString("HIGH_CONTRAST") + " VT";
                    }
                    break;

                case PaletteSchemes.PALSCHEME_IRONBOW_VT:
                    {
                        strResult = LanguageLookup.GetString("IRONBOW") + " VT";
                    }
                    break;

                case PaletteSchemes.PALSCHEME_HOTMETAL_VT:
                    {
                        strResult = LanguageLookup.GetString("HOT_METAL") + " VT";
                    }
                    break;

                case PaletteSchemes.PALSCHEME_PHANTOM_BLRED:
                    {
                        strResult = LanguageLookup.GetString("BLUE_RED") + " X";
                    }
                    break;

                case PaletteSchemes.PALSCHEME_PHANTOM_VBW:
                    {
                        strResult = LanguageLookup.GetString("GRAYSCALE") + " X";
                    }
                    break;

                case PaletteSchemes.PALSCHEME_PHANTOM_VIRON:
                    {
                        strResult = LanguageLookup.GetString("IRONBOW") + " X";
                    }
                    break;

                case PaletteSchemes.PALSCHEME_PHANTOM_VVARIO:
                    {
                        strResult = LanguageLookup.GetString("HIGH_CONTRAST") + " X";
                    }
                    break;

                case PaletteSchemes.PALSCHEME_PHANTOM_RAINBOW:
                    {
                        strResult = LanguageLookup.GetString("RAINBOW") + " X";
                    }
                    break;

                case PaletteSchemes.PALSCHEME_PHANTOM_STUF10:
                    {
                        strResult = LanguageLookup.GetString("PALSCHEME_PHANTOM_STUF10") + " X";
                    }
                    break;

                case PaletteSchemes.PALSCHEME_PHANTOM_BKRED:
                    {
                        strResult = LanguageLookup.GetString("PALSCHEME_PHANTOM_BKRED") + " X";
                    }
                    break;

                case PaletteSchemes.PALSCHEME_PHANTOM_FIRE:
                    {
                        strResult = LanguageLookup.GetString("HOT_METAL") + " X";
                    }
                    break;

                case PaletteSchemes.PALSCHEME_PHANTOM_MENTHOL:
                    {
                        strResult = LanguageLookup.GetString("PALSCHEME_PHANTOM_MENTHOL") + " X";
                    }
                    break;

                case PaletteSchemes.PALSCHEME_PHANTOM_SEPIA:
                    {
                        strResult = LanguageLookup.GetString("PALSCHEME_PHANTOM_SEPIA") + " X";
                    }
                    break;

                case PaletteSchemes.PALSCHEME_PHANTOM_SWVARIO:
                    {
                        strResult = LanguageLookup.GetString("PALSCHEME_PHANTOM_SWVARIO") + " X";
                    }
                    break;

                // Unlisted schemes get an empty title rather than an exception.
                default:
                    {
                        strResult = string.Empty;
                    }
                    break;          
            }

            return strResult;
        }
        
        public Palette Palette
        {
            get
            {
                return this.palette;
            }
        }

        /// <summary>
        /// Widens the image's temperature range by 1% of its span on each side; for example 20 to
        /// 120 (span 100) becomes 19 to 121.
        /// </summary>
        public TemperatureRange AutoScaleRange
        {
            get
            {
                TemperatureRange newDisplayRange = TempRange;
                TemperatureSpan span = newDisplayRange.Span / 100.0;
                newDisplayRange = new TemperatureRange(newDisplayRange.Min - span, newDisplayRange.Max + span);
                return newDisplayRange;
            }
        }

        public TemperatureRange PaletteLimits
        {
            get
            {
                // A clone is returned so callers cannot alter the display range through it.
                return displayRange.Clone;
            }
        }

        /// <summary>
        /// Isotherms are reported as unsupported only for the two PerformIR families; every other
        /// family allows them.
        /// </summary>
        public virtual bool SupportsIsotherm
        {
            get
            {
                IR_CAMERA_FAMILY family = Attributes.ImageInfo.IRCameraFamily;
                if (family == IR_CAMERA_FAMILY.PerformIR ||
                    family == IR_CAMERA_FAMILY.PerformIR_NoCompress)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Only the families listed below report ultracontrast support; any other family returns
        /// false.
        /// </summary>
        public virtual bool SupportsUltracontrast
        {
            get
            {
                if (Attributes.ImageInfo.IRCameraFamily == IR_CAMERA_FAMILY.SelmetraTiS)
                {
                    return true;
                }
                if (Attributes.ImageInfo.IRCameraFamily == IR_CAMERA_FAMILY.TiSeries)
                {
                    return true;
                }
                if (Attributes.ImageInfo.IRCameraFamily == IR_CAMERA_FAMILY.SD511)
                {
                    return true;
                }
                if (Attributes.ImageInfo.IRCameraFamily == IR_CAMERA_FAMILY.T62x)
                {
                    return true;
                }
                if (Attributes.ImageInfo.IRCameraFamily == IR_CAMERA_FAMILY.SelmetraBCamT300Series)
                {
                    return true;
                }
                if (Attributes.ImageInfo.IRCameraFamily == IR_CAMERA_FAMILY.SymsIR)
                {
                    return true;
                }
                return false;
            }
        }

        public virtual bool UltraContrastRequired
        {
            get
            {
                IRPalette ps = Attributes.Palette;
                if (ps.Settings.IsUltraContrastModeRequired)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// For PerformIR this depends only on an embedded control image; every other family follows
        /// SupportsColorAlarm.
        /// </summary>
        public bool SupportsAlphaBlendingAdjustment
        {
            get
            {
                if (Attributes.ImageInfo.IRCameraFamily == IR_CAMERA_FAMILY.PerformIR)
                {
                    if (Attributes.HasEmbeddedControlImage)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                return SupportsColorAlarm;
            }
        }

        public virtual bool SupportsColorAlarm
        {
            get
            {
                // An object that is also an IRPalette without colour alarm settings never supports
                // colour alarms, whatever the camera family.
                if (this is IRPalette && ((IRPalette)this).ColorAlarmSettings == null)
                {
                    return false;
                }

                // For every family that can support alarms, the answer also requires an embedded
                // control image or control movie.
                bool hasControlImages = Attributes.HasEmbeddedControlImage || Attributes.HasEmbeddedControlMovie;
                if (Attributes.ImageInfo.IRCameraFamily == IR_CAMERA_FAMILY.T62x)
                {
                    return hasControlImages;
                }
                else if (Attributes.ImageInfo.IRCameraFamily == IR_CAMERA_FAMILY.SelmetraTiS && LensType != IRLens_Type.IRw)
                {
                    return hasControlImages;
                }
                else if (Attributes.ImageInfo.IRCameraFamily == IR_CAMERA_FAMILY.SD511 &&
                    (this.lensType == IRLens_Type.Rugd || LensType == IRLens_Type.Prima))
                {
                    return hasControlImages;
                }
                else if (Attributes.ImageInfo.IRCameraFamily == IR_CAMERA_FAMILY.TiSeries)
                {
                    return hasControlImages;
                }

                else if (Attributes.ImageInfo.IRCameraFamily == IR_CAMERA_FAMILY.SelmetraBCamT300Series)
                {
                    return hasControlImages;
                }

                else if (Attributes.ImageInfo.IRCameraFamily == IR_CAMERA_FAMILY.SymsIR)
                {
                    return hasControlImages;
                }

                else if (Attributes.ImageInfo.IRCameraFamily == IR_CAMERA_FAMILY.UltraMax)
                {
                    return hasControlImages;
                }

                // Families not listed never support colour alarms.
                return false;
            }
        }

        public bool SupportsLevelSpan
        {
            get
            {
                IR_CAMERA_FAMILY family = Attributes.ImageInfo.IRCameraFamily;
                if (family == IR_CAMERA_FAMILY.PerformIR ||
                    family == IR_CAMERA_FAMILY.PerformIR_NoCompress)
                {
                    return false;
                }
                // Level and span are not offered while the palette is in ultracontrast scaling
                // mode.
                if (Attributes.Palette.Settings.PaletteScalingMode == PALETTE_MODE_TYPE.PALETTE_SCALING_ULTRACONTRAST)
                {
                    return false;
                }
                return true;
            }
        }

        public bool RequiresUltracontrast
        {
            get
            {
                if (Attributes.Palette.Settings.PaletteScalingMode == PALETTE_MODE_TYPE.PALETTE_SCALING_ULTRACONTRAST)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// This class derived from IRadiometricPalette allows us to interrogate the palette for allowable color schemes
        /// for this camera.  We generate the list and store it in this object.  Don't over-ride this often.  Normally
        /// applications will use this method to get a list of allowed palettes so they can populate a drop down of
        /// available color schemes.
        /// </summary>
        public Dictionary<int, PaletteColorScheme> AllowedColorSchemes
        {
            get
            {
                // Loads the cached scheme list on first use; the filtering below runs on every
                // call and returns a new dictionary each time.
                if (availableColorSchemes == null)
                {
                    LoadPaletteColorSchemes(this.CameraType);
                }

                // Build one dictionary for this case:

                Dictionary<int, PaletteColorScheme> result = new Dictionary<int, PaletteColorScheme>();
                // For this camera type, the scheme with key 5 is left out.
                if (CameraType_enum.ToughCam == this.CameraType)
                {
                    foreach (PaletteColorScheme pcs in availableColorSchemes)
                    {
                        if (pcs.key != 5)
                        {
                            result.Add(pcs.key, pcs);
                        }
                    }
                    return result;
                }

                // And a different one for cameras that support all colors:

                foreach (PaletteColorScheme pcs in availableColorSchemes)
                {
                    if ((pcs.key != 12) && (pcs.key != 13) && (pcs.key != 14))
                    {
                        // Keys are scheme ids; a duplicate id in the cached list would make Add
                        // throw.
                        result.Add(pcs.key, pcs);
                    }
                }
                return result;


            }
        }

        /// <summary>
        /// Each thermal camera (ToughCam/FlotoCam/TiLinkAdapter/IRManager) plugin should over-ride
        /// this routine and record the image specific subset of color types.  Note ...Standard colors imply
        /// a choice and are not fixed.  Setting the bit VALUE to 1 means this set of colors is a choise
        /// 
        /// Note: From our CX2 file version 4.39
        /// Bit 0 -- set means both sat colors are used, otherwise they all fixed or standard            =  1
        /// Bit 1 -- set means standard sat colors can be assigned or fixed, reset means fixed           =  2
        /// Bit 2 -- set means black-white colors can be assigned or fixed, reset means fixed            =  4
        /// Bit 3 -- set means blue-red colors can be assigned or fixed, reset means fixed                =  8
        /// Bit 4 -- set means custom colors can be assigned or fixed, reset means fixed                    = 16
        /// 
        /// IRControlAPI uses Bit3 as the choice of colors so:
        /// 
        /// Bit 0 -- set means both sat colors are used, otherwise they all fixed or standard (has to be set to enable the others)
        /// Bit 1 -- set means standard sat colors can be assigned or fixed, reset means fixed
        /// Bit 2 -- set means black-white colors can ONLY be assigned or fixed, reset means N/A
        /// Bit 3 -- set means blue-red colors can ONLY be assigned or fixed, reset means N/A
        /// Bit 4 -- set means custom colors can be assigned or fixed, reset means fixed
        /// </summary>
        public PaletteSaturationType AllowedSaturationColorTypes
        {
            get
            {
                // Bits 0 to 3 set (value 15): both saturation colours used, and standard,
                // black-white and blue-red colours selectable; custom (bit 4) is not set.
                PaletteSaturationType aslarmSettings = (PaletteSaturationType)(1 + 2 + 4 + 8);
                return aslarmSettings; // returning max for now
            }
        }

        /// <summary>
        /// IWindowsPalette.GetPaletteScaleImage():
        /// 
        /// This calls the Palette code to return an image suitable for use on
        /// a Palette scale control.  As of this writing, the image is in pixel
        /// arrangement form; i.e., it is horizontal, with the values pixel mapped
        /// onto it, so that we scan from low to high as the Pixel index goes from
        /// 0 to Width - 1.  The actual bitmap is in grayscale.  You will have to
        /// do the colorization somewhere else.
        /// </summary>
        /// <returns></returns>
        public Image GetPaletteScaleImage()
        {
            return this.ColorScheme.paletteColorsImage;
        }

        /// <summary>
        /// This is the same as the method above, except that it orients the
        /// Palette bitmap appropriately based on the input parameter.  If you
        /// just want the palette as a colored radiometric palette and do not
        /// want to make it into a PaletteScale yourself, this method will return
        /// exactly what you want.
        /// </summary>
        /// <param name="unit">A temperature unit Celsius, Fahrenheit, Kelvin.  If the value of
        /// of this parameter is "None", a percentage scale image will be generated.</param>
        /// <returns></returns>
        public Image GetPaletteScaleImage(TemperatureUnit unit)
        {
            return PaletteScaleCtrl.GetImage(this, unit);
        }

        public Image GetPaletteScaleImage(TemperatureUnit unit, Size sz)
        {
            return PaletteScaleCtrl.GetImage(this, unit, sz);
        }

        /// <summary>
        /// This method allows you to select a different image in a tiImage that you have
        /// created through use of the tiLink Library.  This is essentially used when you
        /// receive a video frame that is a tiImage, and you then want to change which image
        /// from the tiImage you want to look at, but maintain the real-time communication
        /// to the video frame.  Note that the tiImage plus a bunch of flags define what
        /// we call a snapshot, which is the external representation of image data (.IS2)
        /// in codebright.  The byte representation of a Snapshot as computed by
        /// ISnapshotAttributes.GetSnapshotData() represents our CX2 file format, but this
        /// method can be used in CX2 files just as well as for tiLink real-time video frames.
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public virtual bool SelectImage(IsiImage image)
        {
            return false;
        }

        public bool IsFixedImage
        {
            get
            {
                return this.isFixedImage;
            }

            set
            {
                // The absolute palette values are recomputed only on a switch to fixed; switching
                // back does not clear them.
                if (this.isFixedImage != value)
                {
                    this.isFixedImage = value;
                    if (this.isFixedImage == true)
                    {
                        CalculatePaletteYVAluesForFixedImage();
                    }
                }
            }
        }

        public PaletteColorScheme ColorScheme
        {
            get
            {
                // Returns a default scheme when no palette exists, so callers never get an
                // exception here.
                PaletteColorScheme pcs = new PaletteColorScheme();
                if (this.Palette != null)
                {
                    pcs = this.Palette.ColorScheme;
                }
                return pcs;
            }

            set
            {
                if (this.Palette != null)
                {
                    this.Palette.ColorScheme = value; 
                }
            }
        }

        public bool UltraContrastEnabled
        {
            get
            {
                bool ultraContrast = false;
                if (this.Palette != null)
                {
                    ultraContrast = this.Palette.UltraContrastEnabled;
                }
                return ultraContrast;
            }

            set
            {
                if (this.Palette != null)
                {
                    this.Palette.UltraContrastEnabled = value;
                }
            }
        }
        // Returns the color that encodes the temperature t in this image, using whatever relative threshholds
        // for the color are currently set.

        public Color GetColorFromTemp(Temperature t)
        {
            // The palette colour is read in Celsius; red and blue channels are swapped when
            // building the result and alpha is always 255.
            Color result = this.Attributes.Palette.GetPaletteColorForTemp(t.Celsius, TemperatureUnit.Celsius);
            return Color.FromArgb (255, result .B, result .G, result .R);
        }

        /// <summary>
        /// Copies the stored palette settings of the image attributes onto the display palette:
        /// range, alarm or isotherm thresholds, ultracontrast, scheme and saturation colours.
        /// </summary>
        private void GetPalette()
        {
            IRPalette ps = Attributes.Palette;
            this.palette.Range.SetMinMaxValues(TemperatureUnit.Celsius, ps.Settings.TempRange.GetLowBoundaryTemp(), ps.Settings.TempRange.GetHighBoundaryTemp());

            // Alarm thresholds take precedence; isotherm limits are used only when alarms are not
            // both present and enabled.
            if (ps.ColorAlarmSettings != null && ps.IsColorAlarmsEnabled)
            {
                this.palette.ColorAlarm.ThresholdValues.SetMinMaxValues(TemperatureUnit.Celsius, ps.ColorAlarmSettings.TempRange.GetLowBoundaryTemp(), ps.ColorAlarmSettings.TempRange.GetHighBoundaryTemp());
            }
            else if (ps.IsothermSettings != null && ps.IsIsothermsEnabled)
            {
                this.palette.ColorAlarm.ThresholdValues.SetMinMaxValues(TemperatureUnit.Celsius, ps.IsothermSettings.TempRange.GetLowBoundaryTemp(), ps.IsothermSettings.TempRange.GetHighBoundaryTemp());
            }
            this.palette.UltraContrastEnabled = ps.Settings.UltraContrastMode;
            this.palette.UltraContrastRequired = ps.Settings.IsUltraContrastModeRequired;
            // Isotherms win over alarms for the mode when both are enabled, the reverse of the
            // threshold order above; with neither enabled the mode is left unchanged.
            if (ps.IsIsothermsEnabled)
            {
                this.palette.ColorAlarm.AlarmMode = ColorAlarmMode.Isotherm;
            }
            else if (ps.IsColorAlarmsEnabled)
            {
                this.palette.ColorAlarm.AlarmMode = ColorAlarmMode.ColorAlarm;
            }

            // White is the isotherm colour when no isotherm settings exist.
            if (ps.IsothermSettings == null)
            {
                this.palette.ColorAlarm.IsothermColor = Color.White;
            }
            else
            {
                this.palette.ColorAlarm.IsothermColor = ps.IsothermSettings.IsothermColor;
            }

            // Only a scheme that is also allowed for this camera is applied, and its standard
            // saturation colours are applied with it; if none matches, the previous scheme stays.
            foreach (PaletteColorScheme scheme in this.AllowedColorSchemes.Values)
            {
                if (scheme.key == (int)ps.Settings.PaletteScheme)
                {
                    this.palette.ColorScheme = scheme;
                    this.palette.SaturationColorLow = scheme.standardSatLowColor;
                    this.palette.SaturationColorHigh = scheme.standardSatHighColor;
                    break;
                }
            }

            // We're getting here with zero for AreSaturationColorsInUse 
            // and putting the file into ULTRACONTRAST mode, which is wrong.
            if (!ps.Settings.AreSaturationColorsInUse)
            {
                this.palette.SaturationColorType = PaletteSaturationType.None;
            }
            else if (ps.Settings.AreStdSaturationColorsInUse)
            {
                this.palette.SaturationColorType = PaletteSaturationType.Standard;
            }
            else
            {
                // Stored custom colours are classified as blue-red or black-white by exact RGB
                // match; only a match replaces the scheme's standard colours set above.
                Color high = Color.Black;
                Color low = Color.Black;
                ps.Settings.GetLowTempSaturationColor(out low);
                ps.Settings.GetHighTempSaturationColor(out high);
                bool foundMatch = false;
                if (Matches(low, Color.Blue) && Matches(high, Color.Red))
                {
                    this.palette.SaturationColorType = PaletteSaturationType.BlueRed;
                    foundMatch = true;
                }
                else if (Matches(low, Color.Black) && Matches(high, Color.White))
                {
                    this.palette.SaturationColorType = PaletteSaturationType.BlackWhite;
                    foundMatch = true;
                }
                else
                {
                    // Unmatched colours are marked custom, but the palette keeps the colours set
                    // from the scheme.
                    this.palette.SaturationColorType = PaletteSaturationType.Custom;
                }
                if (foundMatch)
                {
                    this.palette.SaturationColorLow = low;
                    this.palette.SaturationColorHigh = high;
                }
            }
        }

        /// <summary>
        /// Compares RGB only; alpha is ignored.
        /// </summary>
        private bool Matches(Color a, Color b)
        {
            if (a.R == b.R && a.G == b.G && a.B == b.B)
            {
                return true;
            }
            return false;
        }

        // Take the current relative range that is set for the image and turn it into an absolute based on the current emissivity etc:

        private void CalculatePaletteYVAluesForFixedImage()
        {
            // we wrap this in a try so that if we're in the middle of a calculation, and something changes
            // an exception doesn't cause a crash.  So going forward, clients need to check that
            // the obj isn't null afterwards (rare case of it failing):
            try
            {
                // Sensor values are computed only when no calculation is already marked as
                // running; failures are swallowed, leaving the previous min and max sensor values
                // in place.
                if (this.calculatingFixedImagePalette == false)
                {
                    // watch the casting:

                    this.paletteMin_EnergyValue = this.IrImage.EBT.ConvertTempC2SensorValue(MovieFrameIndex, (float) this.Palette.Range.Min.Celsius,
                            (float) (double) this.Emissivity.Value, (float) this.BackgroundTemp.Celsius, (float) (double) this.Transmission.Value);
                    // Uses the same emissivity, background temperature and transmission as the
                    // minimum, so both limits are on the same scale for the current movie frame.
                    this.paletteMax_EnergyValue = this.IrImage.EBT.ConvertTempC2SensorValue(MovieFrameIndex, (float) this.Palette.Range.Max.Celsius,
                            (float) (double) this.Emissivity.Value, (float) this.BackgroundTemp.Celsius, (float) (double) this.Transmission.Value);
                }
            }
            catch { }
        }
    }
}
