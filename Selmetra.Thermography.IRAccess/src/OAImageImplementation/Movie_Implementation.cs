/*
 * Renders per-frame overlays for an IR movie and manages the temporary AVI made from its Matroska
 * source. GetOverlays produces up to three images per frame: the colorized IR bitmap centered in a
 * camera-dependent boundary, a transparent marker overlay whose shapes are mapped from sensor
 * coordinates and whose labels are rotated and kept on the canvas, and a palette legend with
 * swatches, alarm or isotherm bands and tick labels. Drawing reads palette, marker and camera
 * state from the shared IRImage_Implementation and frame data from _sourceData. The constructor
 * converts the movie and shares the AVI through that dictionary; Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Language;
using System.IO;


using System.Threading;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class Movie_Implementation : IDisposable
    {
        /// <summary>
        /// Corner of a line marker's bounding rectangle at which the line starts, once rotation is
        /// taken into account. getLineOriginLocation chooses it, and GetLineEndPoints turns it into
        /// the two end points from which the line's slope is computed.
        /// </summary>
        enum LineOriginLocation { LowerLeft, UpperLeft, LowerRight, UpperRight };

        /// <summary>
        /// Keys looked up by exact match among a marker's config items. Each holds a string that
        /// GetMarkerConfigBool parses with Boolean.TryParse, so a value that is present but cannot
        /// be parsed reads as false rather than as the caller's default.
        /// </summary>
        private const string displayNameOnLabelMarkerConfigKey = "DisplayNameOnLabel";
        private const string displayTempOnLabelMarkerConfigKey = "DisplayTempOnLabel";
        private const string displayMinOnLabelMarkerConfigKey = "DisplayMinOnLabel";
        private const string displayMaxOnLabelMarkerConfigKey = "DisplayMaxOnLabel";
        private const string displayAvgOnLabelMarkerConfigKey = "DisplayAvgOnLabel";
        /// <summary>
        /// Holds a ContentAlignment member name, parsed with Enum.Parse in
        /// GetMarkerConfig_ContentAlignment.
        /// </summary>
        private const string labelAlignmentMarkerConfigKey = "LabelAlignment";
        /// <summary>
        /// Holds a color string, converted with ColorConverter under the invariant culture in
        /// GetMarkerConfig_Color.
        /// </summary>
        private const string markerColorMakerConfigKey = "MarkerColor";
        /// <summary>
        /// Gap in pixels between a marker and its label on the GetLocation path: 4 horizontally and
        /// 2 vertically. GetLocation swaps the two when the image is rotated by 90 or 270 degrees.
        /// </summary>
        private Size textBufferPixels = new Size( 4, 2 );

        private string _fileName = string.Empty;
        private BinaryReader _is3Reader = null;
        IRDataCache _irDataCache = new IRDataCache(_maxCachedIRDataItems);
        /// <summary>
        /// Divisor for frame-index scaling in GetIRDataFrameForSingleFrame. It starts at 1 so the
        /// divisor is non-zero until GetFrameMap replaces it with the last frame index of the
        /// movie.
        /// </summary>
        int _maxFrameIndex = 1;
        private const int _maxCachedIRDataItems = 20;

        /// <summary>
        /// Shared per-file data keyed by string: palette data, per-frame datasets, the movie frame
        /// map, and the temporary AVI proxy under "__temp_AVIFilename". The caller's dictionary
        /// instance is stored, not a copy, so entries written here are visible to everyone holding
        /// it.
        /// </summary>
        private Dictionary<string, object> _sourceData;
        /// <summary>
        /// Supplies the camera info, palette, markers, rotation and PIP state for every drawing
        /// method. The drawing methods dereference it directly, so it must be non-null.
        /// </summary>
        private IRImage_Implementation _irImage_Implementation = null;
        /// <summary>
        /// Temporary AVI produced from the Matroska file. It may be shared with other instances
        /// through _sourceData, and Dispose releases this instance's reference to it.
        /// </summary>
        private TemporaryFileProxy _tmpAVIFile = null;
        private MatroskaParser _matroskaParser = null;

        /// <summary>
        /// Convenience form that allocates the three-slot result array itself.
        /// </summary>
        public IImageFrame[] GetOverlays(int frameIndex, OverlayFrameChoice frameChoice, Rectangle displayRect, EmissivityBGTempTransmission ebtInfo, TemperatureUnit units)
        {
            // A negative frame index gives null here instead of an array of nulls.
            if (frameIndex < 0)
                return null;

            // Slots are in the fixed order background image, marker overlay, palette, and slots
            // for unrequested overlays come back null. The other overload's bool result is
            // discarded, so the caller sees only the array.
            IImageFrame[] frames = new ImageFrame[3];
            GetOverlays(frameIndex, frameChoice, displayRect, ref frames, ebtInfo, units);
            return frames;
        }

        /// <summary>
        /// Fills frameArray with the overlays selected by the flags in frameChoice and returns true
        /// if at least one was produced. The background is sized to a camera-dependent boundary,
        /// the marker overlay is drawn on its own transparent canvas, and the palette image is the
        /// boundary width plus a scale strip. Without palette data for the frame it returns false
        /// and leaves the array untouched. The caller owns the bitmaps placed in the array.
        /// </summary>
        public bool GetOverlays(int frameIndex, OverlayFrameChoice frameChoice, Rectangle displayRect, ref IImageFrame[] frameArray, EmissivityBGTempTransmission ebtInfo, TemperatureUnit units)
        {
            bool status = false;

            IR_PALETTE_DATA_VGPB paletteData;
            // Palette data for this frame drives the automatic range handling below, and also
            // decides whether any overlay can be produced at all.
            DictionaryBufferHelpers.GetPaletteData(frameIndex, ref _sourceData, out paletteData);
            if (paletteData == null)
                return false;

            // In automatic scale mode the range is recomputed from the frame's own temperatures
            // and widened by 1% of the span on each side. Example: min 20 and max 40 give a 0.2
            // pad, so the palette spans 19.8 to 40.2. The widened range is written to the shared
            // palette settings, which the drawing helpers read, and to this paletteData instance.
            if (paletteData.paletteScaleMode == PaletteScaleMode.PSM_AUTO)
            {
                float tempMin;
                float tempMax;
                _irImage_Implementation.ImageTemperatureSource.GetMinMax(frameIndex, out tempMin, out tempMax, ebtInfo);
                float fPaletteBuffer = (tempMax - tempMin) / 100f;
                tempMin -= fPaletteBuffer;
                tempMax += fPaletteBuffer;

                _irImage_Implementation.Palette.Settings.TempRange.SetLowBoundaryTemp(tempMin);
                _irImage_Implementation.Palette.Settings.TempRange.SetHighBoundaryTemp(tempMax);

                paletteData.paletteRangeMaxTempC = ((float)tempMax);
                paletteData.paletteRangeMinTempC = ((float)tempMin);
            }

            // Array elements element 0 is IRImage, element 1 Overlay, element 2 Palette
            frameArray[0] = null;
            frameArray[1] = null;
            frameArray[2] = null;
            if (frameIndex < 0)
                return false;

            // Get the "boundary" size (for palette, backgroud image, marker overlay image)
            Size boundarySize = new Size(
                _irImage_Implementation.CameraInfo.VLSensorSize.Width,
                _irImage_Implementation.CameraInfo.VLSensorSize.Height);
            // The boundary starts as the visible-light sensor size. IP7 doubles it, PK410 replaces
            // it with the IR sensor size, and PT1x replaces it with the full-screen FOV window
            // size. Each family matches at most one of these branches.
            if (_irImage_Implementation.CameraInfo.IRCameraFamily == IR_CAMERA_FAMILY.IP7)
            {
                boundarySize.Width *= 2;
                boundarySize.Height *= 2;
            }
             if (_irImage_Implementation.CameraInfo.IRCameraFamily == IR_CAMERA_FAMILY.PK410)
            {
                boundarySize.Width = _irImage_Implementation.CameraInfo.IRSensorSize.Width;
                boundarySize.Height = _irImage_Implementation.CameraInfo.IRSensorSize.Height;
            }
            if (_irImage_Implementation.CameraInfo.IRCameraFamily == IR_CAMERA_FAMILY.PT1x)
            {
                boundarySize.Width = _irImage_Implementation.FSModeFOVWindowSize.Width;
                boundarySize.Height = _irImage_Implementation.FSModeFOVWindowSize.Height;
            }
            // PIP mode will eliminate the boundary
            Size imageSize;
            // In PIP mode the content size is the PIP area. Otherwise the same per-family rules as
            // for the boundary apply, plus an extra case for PT cameras.
            if (_irImage_Implementation.PIPMode)
            {
                imageSize = _irImage_Implementation.GetPIPAreaSize();
            }
            else
            {
                imageSize = new Size(
                    _irImage_Implementation.CameraInfo.VLSensorSize.Width,
                    _irImage_Implementation.CameraInfo.VLSensorSize.Height);
                if (_irImage_Implementation.CameraInfo.IRCameraFamily == IR_CAMERA_FAMILY.IP7)
                {
                    imageSize.Width *= 2;
                    imageSize.Height *= 2;
                }
                if (_irImage_Implementation.CameraInfo.IRCameraFamily == IR_CAMERA_FAMILY.PK410)
                {
                    imageSize.Width = _irImage_Implementation.CameraInfo.IRSensorSize.Width;
                    imageSize.Height = _irImage_Implementation.CameraInfo.IRSensorSize.Height;
                }
                if (_irImage_Implementation.CameraInfo.IRCameraFamily == IR_CAMERA_FAMILY.PT1x)
                {
                    imageSize.Width = _irImage_Implementation.FSModeFOVWindowSize.Width;
                    imageSize.Height = _irImage_Implementation.FSModeFOVWindowSize.Height;
                }
                // In fullscreen capture mode, we take the vl metadata fsModeFOVWindow(Width|Height) to calculate the image size
                //   since the fov (as opposed to fullscreen) mode does not have an IR_FIXED_IR_FOV_OFFSET_*.
                if (_irImage_Implementation.CameraInfo.IRCameraFamily == IR_CAMERA_FAMILY.PT)
                {
                    // For PT cameras the FOV window size is read from this frame's VL metadata, so
                    // the content size is looked up per frame while the boundary is not.
                    VL_IMAGE_METADATA_VGPB vlMetaData = DictionaryBufferHelpers.GetControlImageMetaDataForSingleFrame(frameIndex, _irImage_Implementation.CameraInfo.IRCameraFamily, _sourceData);
                    imageSize.Width = vlMetaData.fsModeFOVWindowWidth;
                    imageSize.Height = vlMetaData.fsModeFOVWindowHeight;
                }
            }

            // All three frames are anchored at the origin; any centering is done inside the
            // bitmaps themselves.
            Point boundaryTopLeftPoint = new Point(0, 0);

            // Get the IRImage for this frame
            Bitmap irImageBitmap = _irImage_Implementation.GetIRBitmap(frameIndex, imageSize.Width, imageSize.Height, PixelFormat.Format32bppArgb, System.Drawing.Drawing2D.InterpolationMode.Default, _irImage_Implementation.BlendingLevel);

            // The actual scaled image size may be different from the boundary size.
            // Here we create an image with the boundary dimensions,
            // then center the actual content image to create a buffer around the edges.
            if (!imageSize.Equals(boundarySize))
            {
                // Example: a 640x480 boundary and a 320x240 image put the content at (160,120),
                // leaving a 160-pixel margin left and right and a 120-pixel margin top and bottom.
                // The original bitmap is disposed and replaced, so only one bitmap leaves this
                // block.
                Bitmap finalIrImageBitmap = new Bitmap(boundarySize.Width, boundarySize.Height, irImageBitmap.PixelFormat);
                Graphics g = Graphics.FromImage(finalIrImageBitmap);
                Point ptTopLeft = new Point(
                    (boundarySize.Width - imageSize.Width) / 2,
                    (boundarySize.Height - imageSize.Height) / 2);
                g.DrawImage(irImageBitmap,
                    new Rectangle(ptTopLeft, imageSize),
                    new Rectangle(new Point(0, 0), irImageBitmap.Size),
                    GraphicsUnit.Pixel);
                g.Dispose();
                irImageBitmap.Dispose();
                irImageBitmap = finalIrImageBitmap;
            }

            Bitmap markerOverlayBitmap = null;

            // Create, if requested
            if ((frameChoice & OverlayFrameChoice.MarkerOverlay) != 0)
            {
                // The marker overlay's frame label is the frame index followed by ":0"; for
                // example frame 12 gives "12:0".
                string frameMarkersForID = null;
                frameMarkersForID = frameIndex.ToString();
                int frameIndex2 = 0;

                frameMarkersForID += ":";
                frameMarkersForID += frameIndex2.ToString();

                // In PIP mode the overlay is sized to the PIP area rather than the boundary,
                // matching the size used for the IR content above.
                if (_irImage_Implementation.PIPMode)
                {
                    Size size = _irImage_Implementation.GetPIPAreaSize();
                    markerOverlayBitmap = GetMarkerOverlay(frameMarkersForID, frameIndex, size, displayRect, units);
                }
                else
                {
                    markerOverlayBitmap = GetMarkerOverlay(frameMarkersForID, frameIndex, boundarySize, displayRect, units);
                }
            }

            // When the background is requested, ownership of irImageBitmap passes to the
            // ImageFrame. Otherwise it is disposed here.
            if ((frameChoice & OverlayFrameChoice.BackgroundImage) != 0)
            {
                frameArray[0] = new ImageFrame(irImageBitmap, boundaryTopLeftPoint, boundarySize);
                status = true;
            }
            else
            {
                irImageBitmap.Dispose();
            }

            if ((frameChoice & OverlayFrameChoice.MarkerOverlay) != 0)
            {
                // GetMarkerOverlay draws on a canvas at least 640x480, while this frame records
                // boundarySize as its size.
                frameArray[1] = new ImageFrame(markerOverlayBitmap, boundaryTopLeftPoint, boundarySize);
                status = true;
            }

            if ((frameChoice & OverlayFrameChoice.PaletteOverlay) != 0)
            {
                // The palette image is wider than the boundary by the scale strip, so its own size
                // is recorded instead of boundarySize.
                Image paletteImage = GetPalette(frameIndex, boundarySize, units);
                Size paletteSize = new Size(paletteImage.Width, paletteImage.Height);
                frameArray[2] = new ImageFrame(paletteImage, boundaryTopLeftPoint, paletteSize);
                status = true;
            }

            return status;
        }

        /// <summary>
        /// Builds the palette legend. A strip one fifth of the overlay width receives the units
        /// label, the saturation swatches, the color bar, any alarm or isotherm bands and the
        /// temperature axis. That strip is then copied onto a light gray bitmap as wide as the
        /// overlay plus the strip. Example: a 640x480 overlay gives a 128x480 strip placed at x 648
        /// on a 768x480 result. Returns null for a zero-sized overlay or when the frame has no
        /// palette data.
        /// </summary>
        private Bitmap GetPalette(int frameIndex, Size overlaySize, TemperatureUnit units)
        {
            if (overlaySize.Height == 0 || overlaySize.Width == 0)
                return null;

            // Integer division sets the strip width, so overlay widths below 5 give a zero-width
            // strip.
            Bitmap overlayImage = new Bitmap(overlaySize.Width / 5, overlaySize.Height);

            IR_PALETTE_DATA_VGPB palData;
            DictionaryBufferHelpers.GetPaletteData(frameIndex, ref _sourceData, out palData);
            if (palData == null)
            {
                overlayImage.Dispose();
                return null;
            }

            using (Graphics g = Graphics.FromImage(overlayImage))
            {
                Rectangle rectDrawArea = new Rectangle(new Point(0, 0), overlayImage.Size);

                // Order matters. The units band fixes where the low swatch sits, both swatches
                // bound the color bar, and the color bar in turn positions the bands and the axis.
                RectangleF rectUnits = DrawUnits(g, rectDrawArea, units);
                Rectangle rectSatHigh = DrawSatHigh(g, rectDrawArea);
                Rectangle rectSatLow = DrawSatLow(g, rectDrawArea, rectUnits);
                Rectangle rectPalette = DrawPalette(g, rectDrawArea, rectSatLow, rectSatHigh, palData, frameIndex);
                // Isotherm display takes precedence. Color alarm bands are drawn only when the
                // isotherm case does not apply and the frame's alarm mode is not disabled.
                if (_irImage_Implementation.Palette.IsIsothermsEnabled && palData.tempAlarmMode == TEMP_ALARM_MODE.TEMP_ALARM_ISOTHERM)
                {
                    DrawIsotherm(g, rectDrawArea, rectPalette);
                }
                else
                if (_irImage_Implementation.Palette.IsColorAlarmsEnabled && palData.tempAlarmMode != TEMP_ALARM_MODE.TEMP_ALARM_DISABLED)
                {
                    DrawColorAlarm(g, rectDrawArea, rectPalette, palData);
                }
                // The axis is drawn last so its tick labels sit to the right of the bar and over
                // nothing else in the strip.
                Rectangle rectYAxis = DrawYAxis(g, rectPalette, overlayImage.Size, units, palData, frameIndex);
            }

            Size newSize = new Size(overlaySize.Width + overlayImage.Width, overlaySize.Height);
            Bitmap overlayBitmap = new Bitmap(newSize.Width, newSize.Height);
            using (Graphics g2 = Graphics.FromImage(overlayBitmap))
            {
                // The gray fill covers the whole result, so the boundary-sized area to the left of
                // the strip stays plain gray in the palette frame.
                SolidBrush brushZero = new SolidBrush(Color.FromArgb(200,200,200));
                g2.FillRectangle(brushZero, new Rectangle(new Point(0, 0), new Size(overlayBitmap.Width,overlayBitmap.Height)));
                g2.DrawImage(overlayImage, overlaySize.Width + 8, 0, overlayImage.Width, overlayImage.Height);
            }
            overlayImage.Dispose();
            return overlayBitmap;
        }

        /// <summary>
        /// Draws the unit symbol centered in a full-width band at the bottom of the strip and
        /// returns that band. The band's height is the measured text height rounded up, and it sits
        /// 1 pixel above the strip's bottom edge.
        /// </summary>
        RectangleF DrawUnits(Graphics g, Rectangle rectDrawArea, TemperatureUnit tempUnit)
        {
            RectangleF rect;
            string unitDisplay = GetUnitAbbreviation(tempUnit);
            using (Font font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Regular))
            {
                SizeF textSize = g.MeasureString(unitDisplay, font);
                int maxExtant = (int)Math.Ceiling(textSize.Height);
                // Example: a measured height of 15.4 rounds up to 16, so on a 480-pixel strip the
                // band occupies y 463 to 478.
                rect = new RectangleF(0, rectDrawArea.Bottom - maxExtant - 1, rectDrawArea.Width, maxExtant);
                using (StringFormat fmt = new StringFormat())
                {
                    fmt.Alignment = StringAlignment.Center;
                    fmt.LineAlignment = StringAlignment.Center;
                    g.DrawString(unitDisplay, font, SystemBrushes.ControlText, rect, fmt);
                }
            }

            return rect;
        }

        /// <summary>
        /// Maps the unit to a localized symbol key. Any other unit, including UltraContrast, falls
        /// back to the Celsius symbol.
        /// </summary>
        private static string GetUnitAbbreviation(TemperatureUnit unit)
        {
            switch (unit)
            {
                case TemperatureUnit.Celsius:
                    return LanguageLookup.GetString("UNIT_SYMBOL_C");
                case TemperatureUnit.Fahrenheit:
                    return LanguageLookup.GetString("UNIT_SYMBOL_F");
                case TemperatureUnit.Kelvin:
                    return LanguageLookup.GetString("UNIT_SYMBOL_K");
                default:
                    return LanguageLookup.GetString("UNIT_SYMBOL_C");
            }
        }

        /// <summary>
        /// Paints a 16x8 swatch at the top of the strip. It uses the configured high-saturation
        /// color, or, when none is set, the palette color at the range's high boundary limit in
        /// Celsius.
        /// </summary>
        private Rectangle DrawSatHigh(Graphics g, Rectangle rectDrawArea)
        {
            Rectangle rectSatHigh = new Rectangle(rectDrawArea.Left, rectDrawArea.Top, 16, 8);

            Color clr;
            if (!_irImage_Implementation.Palette.Settings.GetHighTempSaturationColor(out clr))
            {
                IRPalette thePalette = _irImage_Implementation.Palette;
                IRPaletteSettings thePaletteSettings = thePalette.Settings;
                clr = thePalette.GetPaletteColorForTemp(thePaletteSettings.TempRange.HighBoundaryTempLimit, TemperatureUnit.Celsius);
            }

            g.FillRectangle(new SolidBrush(clr), rectSatHigh);
            return rectSatHigh;
        }

        /// <summary>
        /// Counterpart of DrawSatHigh for the low end. The 8-pixel swatch sits directly above the
        /// units band, so the units band must be computed first.
        /// </summary>
        private Rectangle DrawSatLow(Graphics g, Rectangle rectDrawArea, RectangleF rectUnits)
        {
            Rectangle rectSatLow = new Rectangle(rectDrawArea.Left, (int)rectUnits.Top - 8, 16, 8);

            Color clr;
            if (!_irImage_Implementation.Palette.Settings.GetLowTempSaturationColor(out clr))
            {
                IRPalette thePalette = _irImage_Implementation.Palette;
                IRPaletteSettings thePaletteSettings = thePalette.Settings;
                clr = thePalette.GetPaletteColorForTemp(thePaletteSettings.TempRange.LowBoundaryTempLimit, TemperatureUnit.Celsius);
            }

            g.FillRectangle(new SolidBrush(clr), rectSatLow);
            return rectSatLow;
        }

        /// <summary>
        /// Stretches a 256-slot image of the frame's palette scheme into the 16-pixel-wide gap
        /// between the two swatches. It then frames the whole swatch-and-bar column and the bar
        /// itself.
        /// </summary>
        private Rectangle DrawPalette(Graphics g, Rectangle rectDrawArea, Rectangle rectSatLow, Rectangle rectSatHigh, IR_PALETTE_DATA_VGPB palData, int frameIndex)
        {
            Rectangle rectPalette = new Rectangle(rectDrawArea.Left, rectSatHigh.Bottom, 16, rectSatLow.Top - rectSatHigh.Bottom);
            PaletteSchemes colorizationPaletteSchemes = GetPaletteSchemesFromProto(palData);
            int paletteSlots = 256;
            Bitmap paletteImage = IRPaletteDef.GetIRPaletteDefinition(colorizationPaletteSchemes, paletteSlots).GetPaletteImage(false, 15, paletteSlots);
            try
            {
                g.DrawImage(paletteImage, rectPalette);
                // The outer frame runs from the top of the high swatch to the bottom of the low
                // swatch, so the swatches and bar read as one column.
                g.DrawRectangle(SystemPens.WindowFrame, rectDrawArea.Left, rectSatHigh.Top, 15, (rectSatLow.Bottom - rectSatHigh.Top-1));
                g.DrawRectangle(SystemPens.WindowFrame, rectPalette.X, rectPalette.Y, rectPalette.Width - 1, rectPalette.Height - 1);
            }
            catch
            {
                //swallows exceptions when access violation in GDI+
            }

            return rectPalette;
        }

        private PaletteSchemes GetPaletteSchemesFromProto(IR_PALETTE_DATA_VGPB palData)
        {
            return palData.paletteScheme;
        }

        /// <summary>
        /// Fills the part of the color bar covered by the isotherm range with the isotherm color,
        /// inside a 1-pixel frame. Temperatures map to rows through YFromTemperature, so the higher
        /// isotherm bound gives the smaller y. When the color alarm settings are not in isotherm
        /// mode, it draws nothing and returns an empty rectangle.
        /// </summary>
        private Rectangle DrawIsotherm(Graphics g, Rectangle rectDrawArea, Rectangle rectPalette)
        {
            Rectangle rect = new Rectangle(0, 0, 0, 0);
            double LowBoundaryTemp = _irImage_Implementation.Palette.Settings.TempRange.GetLowBoundaryTemp();
            double HighBoundaryTemp = _irImage_Implementation.Palette.Settings.TempRange.GetHighBoundaryTemp();

            IRIsothermSettings userIsotherm = _irImage_Implementation.Palette.IsothermSettings;
            double isothermMax = userIsotherm.TempRange.GetHighBoundaryTemp();
            double isothermMin = userIsotherm.TempRange.GetLowBoundaryTemp();

            if (!(_irImage_Implementation.Palette.ColorAlarmSettings.IsothermMode))
            {
                return new Rectangle(0, 0, 0, 0);
            }

            // Get the location of the isotherm in the palette
            int yMax = YFromTemperature(rectPalette.Top, rectPalette.Bottom - 1, LowBoundaryTemp, HighBoundaryTemp, isothermMax);
            // The last row of the bar is passed as y2, so the palette's high boundary maps to the
            // bar's top row and its low boundary to the bottom row.
            int yMin = YFromTemperature(rectPalette.Top, rectPalette.Bottom - 1, LowBoundaryTemp, HighBoundaryTemp, isothermMin);

            // Keep locations of the isotherm in the palette
            yMax = Math.Max(yMax, rectPalette.Top);
            // Clamping stops an isotherm that extends past the palette range from spilling onto
            // the swatches: the top is limited to the bar's first row and the bottom to its last
            // row.
            yMin = Math.Min(yMin, rectPalette.Bottom - 1);
            rect = new Rectangle(rectDrawArea.Left, yMax, 16, yMin - yMax + 1);

            g.FillRectangle(new SolidBrush(userIsotherm.IsothermColor), rect.Left + 1, rect.Top + 1, rect.Width - 2, rect.Height - 2);
            g.DrawRectangle(SystemPens.WindowFrame, rect.Left, rect.Top, rect.Width - 1, rect.Height - 1);
            return rect;
        }

        /// <summary>
        /// Chooses temperature limits for the alarm mode and paints gray bands on the color bar.
        /// Above-max spans the palette low boundary to the alarm high value, and below-min spans
        /// the alarm low value to the palette high boundary. Outside-min-max spans the alarm low to
        /// high values; each of these three paints one band. Between-min-max and any other mode
        /// paint two bands, palette low to alarm low and alarm high to palette high, and only the
        /// second band's rectangle is returned.
        /// </summary>
        private Rectangle DrawColorAlarm(Graphics g, Rectangle rectDrawArea, Rectangle rectPalette, IR_PALETTE_DATA_VGPB palData)
        {
            Rectangle rect = new Rectangle(0, 0, 0, 0);

            IRColorAlarmSettings colorAlarmSettings = _irImage_Implementation.Palette.ColorAlarmSettings;
            double LowBoundaryTemp = _irImage_Implementation.Palette.Settings.TempRange.GetLowBoundaryTemp();
            double HighBoundaryTemp = _irImage_Implementation.Palette.Settings.TempRange.GetHighBoundaryTemp();


            double highLimit, lowLimit;
            double alarmHighValue = colorAlarmSettings.TempRange.GetHighBoundaryTemp();
            double alarmLowValue = colorAlarmSettings.TempRange.GetLowBoundaryTemp();
            switch (palData.tempAlarmMode)
            {
                case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS:
                    lowLimit = alarmLowValue;
                    highLimit = alarmHighValue;
                    break;
                case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_ABOVE_MAX_THRESHOLD:
                    lowLimit = LowBoundaryTemp;
                    highLimit = alarmHighValue;
                    break;
                case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BELOW_MIN_THRESHOLD:
                    lowLimit = alarmLowValue;
                    highLimit = HighBoundaryTemp;
                    break;
                default:
                    lowLimit = alarmLowValue;
                    highLimit = alarmHighValue;
                    break;
            }

            switch (palData.tempAlarmMode)
            {
                case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS:
                case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_ABOVE_MAX_THRESHOLD:
                case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BELOW_MIN_THRESHOLD:
                    rect = DrawColorAlarm(g, rectDrawArea, rectPalette, lowLimit, highLimit);
                    break;
                case TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS:
                default:
                    rect = DrawColorAlarm(g, rectDrawArea, rectPalette, LowBoundaryTemp, lowLimit);
                    rect = DrawColorAlarm(g, rectDrawArea, rectPalette, highLimit, HighBoundaryTemp);
                    break;
            }
            return rect;
        }

        /// <summary>
        /// Paints one gray (200,200,200) band between two temperatures inside a 1-pixel frame, with
        /// the higher temperature setting the top row. Example: bar rows 8 to 407, range 20 to 40
        /// and limits 25 to 30 give 20 pixels per degree. The top row is (40-30)*20+8 = 208, the
        /// bottom row is (40-25)*20+8 = 308, and the band is 101 rows tall.
        /// </summary>
        private Rectangle DrawColorAlarm(Graphics g, Rectangle rectDrawArea, Rectangle rectPalette, double lowLimit, double highLimit)
        {
            Rectangle rect = new Rectangle(0, 0, 0, 0);
            double LowBoundaryTemp = _irImage_Implementation.Palette.Settings.TempRange.GetLowBoundaryTemp();
            double HighBoundaryTemp = _irImage_Implementation.Palette.Settings.TempRange.GetHighBoundaryTemp();
           
            // Get the location of the alarm band in the palette
            int yMax = YFromTemperature(rectPalette.Top, rectPalette.Bottom - 1, LowBoundaryTemp, HighBoundaryTemp, highLimit);
            int yMin = YFromTemperature(rectPalette.Top, rectPalette.Bottom - 1, LowBoundaryTemp, HighBoundaryTemp, lowLimit);

            // Keep locations of the alarm band in the palette
            yMax = Math.Max(yMax, rectPalette.Top);
            // Same clamping as for the isotherm: the band never extends above the bar's top row or
            // below its last row.
            yMin = Math.Min(yMin, rectPalette.Bottom - 1);
            rect = new Rectangle(rectDrawArea.Left, yMax, 16, yMin - yMax + 1);

            g.FillRectangle(new SolidBrush(Color.FromArgb(200, 200, 200)), rect.Left + 1, rect.Top + 1, rect.Width - 2, rect.Height - 2);
            g.DrawRectangle(SystemPens.WindowFrame, rect.Left, rect.Top, rect.Width - 1, rect.Height - 1);
            return rect;
        }

        /// <summary>
        /// Draws the vertical axis 8 pixels right of the color bar and labels it. The range ends
        /// come first, then the isotherm bounds when isotherms apply, then evenly spaced
        /// intermediate ticks in a smaller font. Labels already drawn become forbidden areas, and
        /// later ticks that would overlap them are skipped. Returns the zero-width axis rectangle.
        /// </summary>
        private Rectangle DrawYAxis(Graphics g, Rectangle rectPalette, Size scaleSize, TemperatureUnit tempUnit, IR_PALETTE_DATA_VGPB palData, int frameIndex)
        {
            Rectangle rectAll = new Rectangle(new Point(0,0), scaleSize);
            // Zero width makes the axis a vertical line; its height stops one row short of the bar
            // so it ends on the bar's last row.
            Rectangle rectYAxis = new Rectangle (new Point(rectPalette.Right+8,rectPalette.Top), new Size(0, rectPalette.Height-1));
            g.DrawLine(SystemPens.WindowFrame, rectYAxis.Location, new Point(rectYAxis.Right , rectYAxis.Bottom));
            double LowBoundaryTemp = _irImage_Implementation.Palette.Settings.TempRange.GetLowBoundaryTemp();
            double HighBoundaryTemp = _irImage_Implementation.Palette.Settings.TempRange.GetHighBoundaryTemp();
           
            // The font size steps up with the axis height through GetFont(Size), and the using
            // block disposes it once all ticks are drawn.
            using (Font font = GetFont(rectYAxis.Size))
            {
                // The range-end labels are checked against an empty list, so they are always
                // drawn. They then become the obstacles for every later label.
                RectangleF[] rectForbiddenAreas = new RectangleF[] { };

                // Draw top and bottom ticks
                RectangleF rectHighTemp = DrawTick(g, HighBoundaryTemp, rectYAxis, rectPalette, rectForbiddenAreas, "F1", font, null, tempUnit);
                RectangleF rectLowTemp = DrawTick(g, LowBoundaryTemp, rectYAxis, rectPalette, rectForbiddenAreas, "F1", font, null, tempUnit);
                rectForbiddenAreas = new RectangleF[] { rectHighTemp, rectLowTemp };

                // Draw ticks for the isotherm (if any)
                IRIsothermSettings isothermSettings = _irImage_Implementation.Palette.IsothermSettings;
                // Isotherm tick labels are checked only against the two end labels, not against
                // each other. All four then become forbidden areas for the intermediate ticks.
                double alarmHighTemp = isothermSettings.TempRange.GetHighBoundaryTemp();
                double alarmLowTemp = isothermSettings.TempRange.GetLowBoundaryTemp();

                if (_irImage_Implementation.Palette.IsIsothermsEnabled && isothermSettings != null && palData.tempAlarmMode == TEMP_ALARM_MODE.TEMP_ALARM_ISOTHERM)
                {
                    RectangleF rectAlarmHighTemp = DrawTick(g, alarmHighTemp, rectYAxis, rectPalette,
                        rectForbiddenAreas, "F1", font, null, tempUnit);
                    RectangleF rectAlarmLowTemp = DrawTick(g, alarmLowTemp, rectYAxis, rectPalette,
                        rectForbiddenAreas, "F1", font, null, tempUnit);
                    rectForbiddenAreas = new RectangleF[] { rectHighTemp, rectLowTemp, rectAlarmHighTemp, rectAlarmLowTemp };
                }

                // The tick count aims for one label per 1.5 text heights. Example: a 480-pixel
                // strip and 16-pixel text give 20 ticks, so a 20 to 40 range yields 1 degree per
                // tick and whole-number labels. Any step under 0.9 degrees switches the labels to
                // one decimal.
                SizeF si = g.MeasureString("I", font);
                int ticks = (int)((double)scaleSize.Height / si.Height / 1.5);

                double tempPerTick = (HighBoundaryTemp - LowBoundaryTemp) / ticks;

                string format = "F0";

                if (tempPerTick < 0.9)
                    format = "F1";

                // Intermediate ticks are omitted in ultra-contrast mode. The positive-step check
                // keeps the loop below from running without advancing when the range is empty or
                // inverted.
                if (palData.ultraContrastMode == 0 && tempPerTick > 0)
                {
                    // The intermediate ticks use a font at 80% of the axis font size, truncated to
                    // a whole number.
                    using (Font smallFont = new Font(font.FontFamily, (int)(((double)font.Size) * 0.8)))
                    {
                        // Start at a reasonably even boundary
                        double fmod = (LowBoundaryTemp % tempPerTick);
                        // The first tick lands on the next multiple of the step above the low
                        // boundary. Example: low 19.8 with step 1.0 gives remainder 0.8 and a
                        // first tick at 20.0. For a negative low such as -3.3 the remainder is
                        // -0.3, which is corrected to 0.7, giving a first tick at -3.0.
                        if (fmod < 0) fmod += tempPerTick;
                        double t = LowBoundaryTemp + tempPerTick - fmod;
                        // Ticks stop before the high boundary, whose label already exists, and
                        // each one still goes through the forbidden-area check.
                        double end = HighBoundaryTemp;

                        // Put in the ticks
                        for (double ft = t; ft < end; ft += tempPerTick)
                        {
                            string isoTempFormat = format;
                            RectangleF rectIso = DrawTick(g, ft, rectYAxis, rectPalette, rectForbiddenAreas, isoTempFormat, smallFont, null, tempUnit);
                        }
                    }
                }
            }

            return rectYAxis;
        }

        /// <summary>
        /// Draws one 8-pixel tick and its label for temperature t, which is given in Celsius. It
        /// returns the label rectangle, or an empty rectangle when the label would collide with a
        /// forbidden area; in that case neither the tick nor the label is drawn. The row comes from
        /// the current palette range, and the label shows t converted to the display unit,
        /// formatted with format unless labelOverride is given.
        /// </summary>
        RectangleF DrawTick(Graphics g, double t, RectangleF rectYAxis, Rectangle rectPalette, RectangleF[] rectForbiddenAreas, string format, Font font, string labelOverride, TemperatureUnit tempUnit)
        {
            RectangleF rectOut = new RectangleF(0.0f, 0.0f, 0.0f, 0.0f);
            IRTempRange boundaries = _irImage_Implementation.Palette.Settings.TempRange;
            float yTick = YFromTemperature(rectPalette.Top, rectPalette.Bottom-1, _irImage_Implementation.Palette.Settings.TempRange.GetLowBoundaryTemp(), _irImage_Implementation.Palette.Settings.TempRange.GetHighBoundaryTemp(), t);
            RectangleF rectTick = new RectangleF(new PointF(rectYAxis.Right, yTick), new SizeF(8, 1));
            // Conversion happens after the row is computed, because the palette range and t share
            // Celsius while the label must show the display unit.
            t = TemperatureMath.ConvertTemperatureUnits(t, TemperatureUnit.Celsius, tempUnit);
            string strTick = null;
            if (labelOverride != null)
            {
                strTick = labelOverride;
            }
            else
            {
                strTick = t.ToString(format);
            }
            SizeF labelSize = g.MeasureString(strTick, font);
            // The label starts where the tick ends and is centered vertically on it. It is clamped
            // to non-negative x and y, so a label at the top edge shifts down instead of being cut
            // off.
            float left = rectTick.Right - 1;
            float top = yTick - labelSize.Height / 2;
            float width = labelSize.Width;
            float height = labelSize.Height;
            if (left < 0)
                left = 0;
            if (top < 0)
                top = 0;
            rectOut = new RectangleF(left, top, width, height);
            float bottom = rectOut.Top;
            // The returned rectangle is the label only, not the tick, and callers collect it as a
            // forbidden area for later ticks.
            if (!IsForbiddenArea(rectOut, rectForbiddenAreas))
            {
                g.DrawLine(SystemPens.WindowFrame, rectTick.Left, rectTick.Top, rectTick.Right - 1, rectTick.Bottom - 1);
                g.DrawString(strTick, font, SystemBrushes.ControlText, rectOut);
            }
            else
            {
                rectOut = new RectangleF(0.0f, 0.0f, 0.0f, 0.0f);
            }
            return rectOut;
        }

        /// <summary>
        /// Shrinks the candidate by 5 pixels at top and bottom before testing, so a label may
        /// overlap an existing one by up to 5 pixels vertically and still be drawn. Example: a
        /// label at y 100 with height 16 is tested as y 105 with height 6. RectangleF is a struct
        /// passed by value, so the caller's rectangle is unchanged.
        /// </summary>
        private static bool IsForbiddenArea(RectangleF rect, RectangleF[] rectForbiddenAreas)
        {
            const float lamdaSensitivityForClashingLabel = 5.0f;
            bool bIntersectsWith = false;
            rect.Inflate(0.0f, -lamdaSensitivityForClashingLabel);
            foreach (RectangleF rectForbiddenArea in rectForbiddenAreas)
            {
                if (rect.IntersectsWith(rectForbiddenArea))
                {
                    bIntersectsWith = true;
                    break; // -- sufficient
                }
            }
            rect.Inflate(0.0f, lamdaSensitivityForClashingLabel);
            return bIntersectsWith;
        }

        /// <summary>
        /// Maps a temperature linearly to a row, with t2 at y1 and lower temperatures further down;
        /// the span counts y1 and y2 inclusively. Example: rows 10 to 109 and range 20 to 40 give 5
        /// pixels per degree, so 30 maps to (40-30)*5+10 = 60. Temperatures outside the range give
        /// rows outside y1..y2, and callers clamp where needed.
        /// </summary>
        protected int YFromTemperature(int y1, int y2, double t1, double t2, double tmp)
        {
            int y0 = (y1 + y2) / 2;   // if temp range height is zero
            // A range of 0.05 degrees or less would give an extreme scale, so the middle row is
            // returned for every temperature instead.
            if (t2 - t1 > 0.05)
            {
                // The int cast truncates toward zero, so fractional rows round toward y1 for
                // temperatures inside the range.
                double pixelsPerDegree = (y2 - y1 + 1) / (t2 - t1);		// 1 is added since the temp2 is actually
                // truncated from temp1
                y0 = (int)((t2 - tmp) * pixelsPerDegree) + y1;
            }
            return y0;
        }

        /// <summary>
        /// Picks the palette axis font size from the strip height: over 2000 gives 36, over 1500
        /// gives 24, over 1000 gives 20, over 640 gives 16, otherwise 10. The caller disposes the
        /// font.
        /// </summary>
        private Font GetFont(Size drawingAreaSize)
        {
            float sf = 10;
            if (drawingAreaSize.Height > 2000)
            {
                sf = 36;
            }
            else
                if (drawingAreaSize.Height > 1500)
            {
                sf = 24;
            }
            else
                    if (drawingAreaSize.Height > 1000)
            {
                sf = 20;
            }
            else
                        if (drawingAreaSize.Height > 640)
            {
                sf = 16;
            }
            return new System.Drawing.Font(FontFamily.GenericSansSerif, sf, FontStyle.Regular);
        }

        /// <summary>
        /// Draws the frame label and all visible markers onto a transparent 32-bit canvas. The
        /// canvas is 640x480 with the content frame centered in it, unless the overlay is wider
        /// than 640; then the canvas and the frame both match the overlay. Example: a 320x240
        /// overlay gives a frame at (160,120). When the marker collection is hidden, only the
        /// transparent fill is drawn.
        /// </summary>
        private Bitmap GetMarkerOverlay(string frameLabel, int frameIndex, Size overlaySize, Rectangle displayRect, TemperatureUnit units)
        {
            Bitmap retBitmap = null;

            // Figure the frame size for drawing
            Rectangle rectFrame = new Rectangle((640 - overlaySize.Width) / 2, (480 - overlaySize.Height) / 2, overlaySize.Width, overlaySize.Height);
            Size topLevelDrawingSurfaceSize = new Size(640, 480);

            // Only width is tested: an overlay at most 640 wide but taller than 480 still gets the
            // 640x480 canvas, with a negative top offset for the frame.
            if (overlaySize.Width > 640)
            {
                rectFrame = new Rectangle(0, 0, overlaySize.Width, overlaySize.Height);
                topLevelDrawingSurfaceSize = overlaySize;
            }

            retBitmap = new Bitmap(topLevelDrawingSurfaceSize.Width, topLevelDrawingSurfaceSize.Height, PixelFormat.Format32bppArgb);

            // Rotate any drawings from now on
            float rotationAngle = (float)_irImage_Implementation.RotationAngle;

            // rotationAngle, taken from the image's rotation above, drives the label rotation.
            // Position offsets are applied only for exactly 0, 90, 180 and 270 degrees.
            using (Graphics g = Graphics.FromImage(retBitmap))
            {
                // Set the "origin" of the display, and the current font
                SolidBrush brushZero = new SolidBrush(Color.FromArgb(0, 0, 0, 0));
                // The fill uses fully transparent black, so only marker pixels are opaque when the
                // overlay is composited.
                g.FillRectangle(brushZero, rectFrame);

                // NOTE: Visibility flags (for example, isVisible) should go at the level of the lowest level call, as a matter
                //    of style. It's too difficult to determine whether something is visible or not on this side,
                //    as it compromises integrity.

                if (((ISimpleMarkerCollection)_irImage_Implementation.Markers).MarkersVisible)
                {
                    // Drawing order sets the stacking: later markers and labels paint over earlier
                    // ones, so user-defined markers end up on top.
                    DrawFrameID(frameLabel, frameIndex, rotationAngle, g, rectFrame, displayRect, false);
                    DrawCenterPointMarker(frameIndex, rotationAngle, g, rectFrame, overlaySize, displayRect, units, false);
                    DrawCenterBoxMarker(frameIndex, rotationAngle, g, rectFrame, overlaySize, displayRect, units, false);
                    DrawHotColdMarker(frameIndex, true, rotationAngle, g, rectFrame, overlaySize, displayRect, units, false);
                    DrawHotColdMarker(frameIndex, false, rotationAngle, g, rectFrame, overlaySize, displayRect, units, false);
                    DrawUserDefinedMarkers(frameIndex, rotationAngle, g, rectFrame, overlaySize, displayRect, units, false);
                }
            }
            return retBitmap;
        }

        /// <summary>
        /// Draws the frame label at a corner of the content frame chosen by rotation: bottom-left
        /// at 0, bottom-right at 90, top-right at 180 and top-left at 270. In PIP mode fixed canvas
        /// points replace the frame corners: (0,640) at 0, (480,640) at 90, (480,0) at 180 and
        /// (0,0) at 270. The label is then placed like a marker label around a 1x1 rectangle.
        /// </summary>
        private void DrawFrameID(string frameLabel, int frameIndex, float rotationAngle, Graphics g, Rectangle rectParent, Rectangle displayRect, bool forPrinting)
        {
            Font font = GetFont(rectParent.Size, displayRect, forPrinting);

            SizeF textSize = g.MeasureString("A", font);

            float left = rectParent.Left;
            float top = rectParent.Bottom;
            // The angle is truncated to an int, and any value other than 90, 180 or 270 keeps the
            // bottom-left default.
            switch ((int)rotationAngle)
            {
                case 90:
                    left = rectParent.Right;
                    top = rectParent.Bottom;
                    break;
                case 180:
                    left = rectParent.Right;
                    top = rectParent.Top;
                    break;
                case 270:
                    left = rectParent.Left;
                    top = rectParent.Top;
                    break;
            }
            if (_irImage_Implementation.PIPMode)
            {
                left = Convert.ToSingle(0);
                top = Convert.ToSingle(640);
                switch ((int)rotationAngle)
                {
                    case 90:
                        left = Convert.ToSingle(480);
                        break;
                    case 180:
                        left = Convert.ToSingle(480);
                        top = Convert.ToSingle(0);
                        break;
                    case 270:
                        top = Convert.ToSingle(0);
                        break;
                    default:
                        break;
                }
            }
            // A 1x1 rectangle makes the label's position depend only on the corner point and the
            // chosen alignment.
            Rectangle rectMarker = new Rectangle((int)left, (int)top, 1, 1);

            string drawMarkerText = frameLabel;
            Brush outline = new SolidBrush(Color.FromArgb(255, 64, 64, 64));
            Brush marker = new SolidBrush(Color.FromArgb(255, 255, 255, 255));

            PointF COMRotationOriginSensorPlaneNorm = new PointF(0.0f, 0.0f);
            ContentAlignment align = ContentAlignment.BottomLeft;        // Texas legacy
            DrawMarkerText(rotationAngle, align, font, drawMarkerText, g, rectMarker, rectParent.Size, displayRect, outline, marker, false, forPrinting);

            marker = null;
            outline = null;
            font = null;
        }

        // Draw a simple rectangle with the appropriate text label
        private void DrawCenterBoxMarker(int frameIndex, float rotationAngle, Graphics g, Rectangle rectParent, Size topLevelDrawingSurfaceSize, Rectangle displayRect, TemperatureUnit units, bool forPrinting)
        {
            // Fetches the standard center-box marker; the shared path below returns at once if it
            // is hidden.
            IRMarker marker = _irImage_Implementation.GetStdMarker(IR_MARKER_TYPE.STD_CENTER_BOX);
            DrawRectangleEllipseLineMarker(frameIndex, marker, rotationAngle, g, rectParent, topLevelDrawingSurfaceSize, displayRect, units, forPrinting);
        }
        /// <summary>
        /// Draws a rectangle, center box, ellipse or line marker and its label. Sensor coordinates
        /// are normalized by the IR sensor size, scaled to the content frame with rounding, and
        /// nudged per type and rotation. The shape is drawn as a dark outline under a colored
        /// stroke whose widths grow as the display shrinks. The label alignment comes from the
        /// marker config, TopCenter by default, and DrawMarkerText places the label.
        /// </summary>
        private void DrawRectangleEllipseLineMarker(int frameIndex, IRMarker marker, float rotationAngle, Graphics g, Rectangle rectParent, Size topLevelDrawingSurfaceSize, Rectangle displayRect, TemperatureUnit units, bool forPrinting)
        {
            if (marker.Visible == false)
                return;

            Rectangle rectXY;
            IR_MARKER_TYPE markerType = marker.Type;
            // For lines the rectangle runs from the first end point to the second. The sign of its
            // width and height is what getLineOriginLocation later reads to find the line's
            // starting corner.
            if (markerType == IR_MARKER_TYPE.LINE)
            {
                Point adjPointXY1;
                Point adjPointXY2;
                marker.GetLineCoordinates(true, out adjPointXY1, out adjPointXY2);
                rectXY = GeometryHelpers.RECT_INIT_LTRB(adjPointXY1.X, adjPointXY1.Y, adjPointXY2.X, adjPointXY2.Y);
            }
            else
            {
                rectXY = marker.GetSensorLocation(frameIndex);
            }
            // Marker coordinates are in IR sensor pixels, so they are divided by the IR sensor
            // size even when the boundary follows a different sensor.
            Size irBoundarySize = _irImage_Implementation.CameraInfo.IRSensorSize;  // Let's grab the IR camera sensor size(available dim1 x dim2, e.g. 320x240)
            // Example: with a 320x240 sensor, a left edge at 80 normalizes to 0.25. On a frame 320
            // wide at x 160 that becomes floor(80 + 0.5) + 160 = 240.
            float leftNorm = (float)rectXY.Left / irBoundarySize.Width;
            float topNorm = (float)rectXY.Top / irBoundarySize.Height;
            float rightNorm = (float)rectXY.Right / irBoundarySize.Width;
            float bottomNorm = (float)rectXY.Bottom / irBoundarySize.Height;
            // The normalized rectangle is kept for the label alignment choice, which takes a
            // position in the camera plane rather than on screen.
            RectangleF rectMarkerNorm = GeometryHelpers.RECTF_INIT_LTRB(leftNorm, topNorm, rightNorm, bottomNorm);

            // For drawing, convert to screen coordinates
            leftNorm = (float)(Math.Floor((leftNorm * rectParent.Width) + 0.5) + rectParent.X);
            topNorm = (float)(Math.Floor((topNorm * rectParent.Height) + 0.5) + rectParent.Y);
            rightNorm = (float)(Math.Floor((rightNorm * rectParent.Width) + 0.5) + rectParent.X);
            bottomNorm = (float)(Math.Floor((bottomNorm * rectParent.Height) + 0.5) + rectParent.Y);
            // The per-type corrections must come after the mapping to screen pixels, because they
            // are fixed pixel offsets.
            AdjustBoundingRect(markerType, rotationAngle, _irImage_Implementation.PIPMode, ref leftNorm, ref topNorm, ref rightNorm, ref bottomNorm);
            Rectangle rect = GeometryHelpers.RECT_INIT_LTRB(leftNorm, topNorm, rightNorm, bottomNorm);

            Color clrPenMarker = GetMarkerConfig_Color(marker);
            Color outlineColor = Color.FromArgb(255, 0, 0, 0);

            double lineWidth = 1;
            double lineWidthOutline = 1;
            double lineWidthEdgesOutline = 3;

            // Stroke widths scale with 480 over the display's shorter side. Example: a 960-pixel
            // shorter side gives a colored stroke of 0.62, an outline of 0.5 and an edge outline
            // of 3 x 0.62 x 0.75 = 1.395. A zero or negative display size keeps the widths at 1, 1
            // and 2.25.
            double minorAxis = (displayRect.Width < displayRect.Height) ? displayRect.Width : displayRect.Height;
            if (minorAxis > 0)
            {
                lineWidth = (480.0 / (double)minorAxis) * 1.240;

                lineWidthOutline = 480.0 / (double)minorAxis;
            }


            lineWidthEdgesOutline = 3 * lineWidth * (float)0.75;

            Pen penMarker = new Pen(clrPenMarker, (float)lineWidth);
            Pen penMarkerOutline = new Pen(outlineColor, (float)lineWidthOutline);
            Pen penMarkerOutlineEdges = new Pen(outlineColor, (float)lineWidthEdgesOutline);

            // Rounded out to pixels
            switch (markerType)
            {
                case IR_MARKER_TYPE.LINE:
                    {
                        g.DrawLine(penMarkerOutlineEdges, rect.Left, rect.Top, rect.Right, rect.Bottom);
                        g.DrawLine(penMarker, rect.Left, rect.Top, rect.Right, rect.Bottom);
                        break;
                    }
                case IR_MARKER_TYPE.STD_CENTER_BOX:
                case IR_MARKER_TYPE.RECTANGLE:
                    {
                        // Rectangles get two thin dark outlines, one just outside and one just
                        // inside the colored edge, so the color is bordered on both sides. Min and
                        // Abs let this work for rectangles stored with a negative width or height.
                        g.DrawRectangle(penMarkerOutline,
                            (int)(Math.Min(rect.Left, rect.Right) - lineWidthOutline),
                            (int)(Math.Min(rect.Top, rect.Bottom) - lineWidthOutline),
                            (int)((Math.Abs(rect.Size.Width) + (2 * lineWidthOutline))),
                            (int)((Math.Abs(rect.Size.Height) + (2 * lineWidthOutline))));
                        g.DrawRectangle(penMarkerOutline,
                            (int)(Math.Min(rect.Left, rect.Right) + lineWidthOutline),
                            (int)(Math.Min(rect.Top, rect.Bottom) + lineWidthOutline),
                            (int)((Math.Abs(rect.Size.Width) - (2 * lineWidthOutline))),
                            (int)((Math.Abs(rect.Size.Height) - (2 * lineWidthOutline))));
                        g.DrawRectangle(penMarker,
                            Math.Min(rect.Left, rect.Right), Math.Min(rect.Top, rect.Bottom), Math.Abs(rect.Size.Width), Math.Abs(rect.Size.Height));
                        break;
                    }
                case IR_MARKER_TYPE.ELLIPSE:
                    {
                        // Lines and ellipses use a single wide dark stroke beneath the colored
                        // one, so the dark edge shows on both sides of the colored line.
                        g.DrawEllipse(penMarkerOutlineEdges, rect.Left, rect.Top, rect.Width, rect.Height);
                        g.DrawEllipse(penMarker, rect.Left, rect.Top, rect.Width, rect.Height);
                        break;
                    }
            }

            IConfigDataContainer configData = marker.ConfigData;

            // Markers without config data keep TopCenter. With config data the stored alignment is
            // used, and a MiddleCenter result is replaced by the best-pick choice.
            ContentAlignment labelAlignment = ContentAlignment.TopCenter;
            if (configData != null)
            {
                labelAlignment = GetMarkerConfig_ContentAlignment(marker, rectMarkerNorm, ContentAlignment.TopCenter);
            }

            // The label font follows the top-level surface size and display size, not the marker's
            // own size.
            Font largeFont = GetFont(topLevelDrawingSurfaceSize, displayRect, forPrinting);
            Brush outline = new SolidBrush(Color.FromArgb(255, 64, 64, 64)); // black with alpha 255
            Brush marker2 = new SolidBrush(clrPenMarker);
            string drawMarkerText = GetMarkerLabelText(frameIndex, marker, units);

            // Interlaced drawing shadow and text (for legibility on bright backgrounds)
            bool isParentALineMarker = markerType == IR_MARKER_TYPE.LINE ? true : false;
            // Line markers get slope-based label placement instead of placement around the
            // bounding box, and they skip the marker-collision retry.
            DrawMarkerText(rotationAngle, labelAlignment, largeFont, drawMarkerText, g, rect, rectParent.Size, displayRect, outline, marker2, isParentALineMarker, forPrinting);

            largeFont = null;
            drawMarkerText = null;

            penMarkerOutlineEdges = null;
            penMarkerOutline = null;
            penMarker = null;

            marker2 = null;
            outline = null;
        }

        /// <summary>
        /// Applies small fixed pixel corrections to the corners of a drawn marker shape, chosen by
        /// marker type, rotation and PIP mode. Angles other than exactly 0, 90, 180 and 270, and
        /// types not listed, are left unchanged. Rectangles, center boxes and polygons use the same
        /// offsets with or without PIP. Lines apply identical offsets in both PIP branches, and
        /// ellipses differ between the branches only at 270 degrees.
        /// </summary>
        private void AdjustBoundingRect(IR_MARKER_TYPE markerType, float rotationAngle, bool isPIP, ref float x1, ref float y1, ref float x2, ref float y2)
        {
            switch (markerType)
            {
                // POINT corrections are applied by DrawPointMarker_Internal to the cross's
                // bounding box before the bars are drawn.
                case IR_MARKER_TYPE.POINT:
                    if (isPIP == false)
                    {
                        if (rotationAngle == 0)
                        {
                            x1 -= 1; y1 += 0; x2 += 0; y2 += 0;
                        }
                        else if (rotationAngle == 90)
                        {
                            x1 += 0; y1 -= 4; x2 += 0; y2 += 0;
                        }
                        else if (rotationAngle == 180)
                        {
                            x1 -= 3; y1 -= 4; x2 -= 0; y2 -= 0;
                        }
                        else if (rotationAngle == 270)
                        {
                            x1 -= 3; y1 -= 0; x2 -= 0; y2 -= 0;
                        }
                    }
                    else
                    {
                        if (rotationAngle == 0)
                        {
                            x1 += 1; y1 += 1; x2 += 0; y2 += 0;
                        }
                        else if (rotationAngle == 90)
                        {
                            x1 += 1; y1 -= 2; x2 += 0; y2 += 0;
                        }
                        else if (rotationAngle == 180)
                        {
                            x1 -= 2; y1 -= 2; x2 -= 0; y2 -= 0;
                        }
                        else if (rotationAngle == 270)
                        {
                            x1 -= 2; y1 += 2; x2 -= 0; y2 -= 0;
                        }
                    }
                    break;
                case IR_MARKER_TYPE.LINE:
                    if (isPIP == false)
                    {
                        if (rotationAngle == 0)
                        {
                            x1 -= 0; y1 -= 1; x2 += 0; y2 -= 0;
                        }
                        else if (rotationAngle == 90)
                        {
                            x1 += 1; y1 -= 6; x2 += 1; y2 -= 5;
                        }
                        else if (rotationAngle == 180)
                        {
                            x1 -= 4; y1 -= 6; x2 -= 3; y2 -= 5;
                        }
                        else if (rotationAngle == 270)
                        {
                            x1 -= 5; y1 -= 1; x2 -= 4; y2 -= 0;
                        }
                    }
                    else
                    {
                        if (rotationAngle == 0)
                        {
                            x1 -= 0; y1 -= 1; x2 += 0; y2 -= 0;
                        }
                        else if (rotationAngle == 90)
                        {
                            x1 += 1; y1 -= 6; x2 += 1; y2 -= 5;
                        }
                        else if (rotationAngle == 180)
                        {
                            x1 -= 4; y1 -= 6; x2 -= 3; y2 -= 5;
                        }
                        else if (rotationAngle == 270)
                        {
                            x1 -= 5; y1 -= 1; x2 -= 4; y2 -= 0;
                        }
                    }
                    break;
                case IR_MARKER_TYPE.STD_CENTER_BOX:
                case IR_MARKER_TYPE.RECTANGLE:
                    if (rotationAngle == 0)
                    {
                        x1 += 2; y1 += 2; x2 += 0; y2 += 1;
                    }
                    else if (rotationAngle == 90)
                    {
                        x1 += 3; y1 -= 3; x2 += 1; y2 -= 4;
                    }
                    else if (rotationAngle == 180)
                    {
                        x1 -= 2; y1 -= 3; x2 -= 3; y2 -= 4;
                    }
                    else if (rotationAngle == 270)
                    {
                        x1 -= 3; y1 += 2; x2 -= 4; y2 += 1;
                    }
                    break;
                case IR_MARKER_TYPE.ELLIPSE:
                    if (isPIP == false)
                    {
                        if (rotationAngle == 0)
                        {
                            x1 -= 1;
                            y1 += 1;
                            x2 -= 2;
                            y2 += 1;
                        }
                        else if (rotationAngle == 90)
                        {
                            x1 -= 0;
                            y1 -= 4;
                            x2 -= 1;
                            y2 -= 4;
                        }
                        else if (rotationAngle == 180)
                        {
                            x1 -= 4;
                            y1 -= 4;
                            x2 -= 5;
                            y2 -= 5;
                        }
                        else if (rotationAngle == 270)
                        {
                            x1 -= 5;
                            y1 += 1;
                            x2 -= 7;
                            y2 += 1;
                        }
                    }
                    else
                    {
                        if (rotationAngle == 0)
                        {
                            x1 -= 1;
                            y1 += 1;
                            x2 -= 2;
                            y2 += 1;
                        }
                        else if (rotationAngle == 90)
                        {
                            x1 -= 0;
                            y1 -= 4;
                            x2 -= 1;
                            y2 -= 4;
                        }
                        else if (rotationAngle == 180)
                        {
                            x1 -= 4;
                            y1 -= 4;
                            x2 -= 5;
                            y2 -= 5;
                        }
                        else if (rotationAngle == 270)
                        {
                            x1 -= 5;
                            y1 += 1;
                            x2 -= 6;
                            y2 += 0;
                        }
                    }
                    break;
                case IR_MARKER_TYPE.POLYGON:
                    if (rotationAngle == 0)
                    {
                        x1 -= 0; y1 += 1; x2 += 0; y2 += 1;
                    }
                    else if (rotationAngle == 90)
                    {
                        x1 += 1; y1 -= 4; x2 += 1; y2 -= 3;
                    }
                    else if (rotationAngle == 180)
                    {
                        x1 -= 4; y1 -= 4; x2 -= 3; y2 -= 3;
                    }
                    else if (rotationAngle == 270)
                    {
                        x1 -= 5; y1 += 1; x2 -= 4; y2 += 2;
                    }
                    break;
                // TEXT corrections are applied by DrawMarkerText to the label box in the rotated,
                // marker-centered coordinate system.
                case IR_MARKER_TYPE.TEXT:
                    if (isPIP == false)
                    {
                        if (rotationAngle == 0)
                        {
                            x1 += 0; y1 -= 2; x2 -= 0; y2 -= 0;
                        }
                        else if (rotationAngle == 90)
                        {
                            x1 += 6; y1 -= 2; x2 += 0; y2 += 0;
                        }
                        else if (rotationAngle == 180)
                        {
                            x1 += 3; y1 += 4; x2 -= 0; y2 -= 0;
                        }
                        else if (rotationAngle == 270)
                        {
                            x1 += 2; y1 += 1; x2 -= 0; y2 -= 0;
                        }
                    }
                    else
                    {
                        if (rotationAngle == 0)
                        {
                            x1 -= 2; y1 -= 2; x2 -= 0; y2 -= 0;
                        }
                        else if (rotationAngle == 90)
                        {
                            x1 += 6; y1 -= 3; x2 += 0; y2 += 0;
                        }
                        else if (rotationAngle == 180)
                        {
                            x1 += 4; y1 += 4; x2 -= 0; y2 -= 0;
                        }
                        else if (rotationAngle == 270)
                        {
                            x1 += 0; y1 += 4; x2 -= 0; y2 -= 0;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Draws the standard center-point marker in its configured color through DrawPointMarker.
        /// </summary>
        private void DrawCenterPointMarker(int frameIndex, float rotationAngle, Graphics g, Rectangle rectParent, Size topLevelDrawingSurfaceSize, Rectangle displayRect, TemperatureUnit units, bool forPrinting)
        {
            IRMarker marker = _irImage_Implementation.GetStdMarker(IR_MARKER_TYPE.STD_CENTER_POINT);
            DrawPointMarker(frameIndex, marker, rotationAngle, g, rectParent, topLevelDrawingSurfaceSize, displayRect, units, forPrinting);
        }
        /// <summary>
        /// Resolves the marker's configured color, white by default, and delegates to the overload
        /// that takes an explicit color. Hidden markers are skipped before the color lookup.
        /// </summary>
        private void DrawPointMarker(int frameIndex, IRMarker marker, float rotationAngle, Graphics g, Rectangle rectParent, Size topLevelDrawingSurfaceSize, Rectangle displayRect, TemperatureUnit units, bool forPrinting)
        {
            if (marker.Visible == false)
                return;

            Color drawColor = GetMarkerConfig_Color(marker);
            DrawPointMarker(frameIndex, marker, rotationAngle, drawColor, g, rectParent, topLevelDrawingSurfaceSize, displayRect, units, forPrinting);
        }
        /// <summary>
        /// Draws a point marker as a cross at its sensor location, scaled to the content frame,
        /// with its label placed by the configured alignment. The cross grows as the display
        /// shrinks. Unlike the box path, the position is truncated rather than rounded, and the
        /// frame's offset is added later in DrawPointMarker_Internal.
        /// </summary>
        private void DrawPointMarker(int frameIndex, IRMarker marker, float rotationAngle, Color markerColor, Graphics g, Rectangle rectParent, Size topLevelDrawingSurfaceSize, Rectangle displayRect, TemperatureUnit units, bool forPrinting)
        {
            if (marker.Visible == false)
                return;

            // Only the top-left of the sensor location is used as the point.
            Size irsensorSize = _irImage_Implementation.CameraInfo.IRSensorSize;
            Rectangle coordsi = marker.GetSensorLocation(frameIndex);
            Point pt = new Point(coordsi.Left, coordsi.Top);

            // Get the X, Y positions of the marker
            // Map onto full-screen image so that we call draw for this location
            Double xNorm = (float)pt.X / (float)irsensorSize.Width;
            Double yNorm = (float)pt.Y / (float)irsensorSize.Height;

            // Example: a 240-pixel shorter display side doubles the base size of 5 to 10. The int
            // cast truncates, so a 500-pixel side gives 4.
            int theSize = 5;
            // Adjust for the display size (larger display => larger markers)
            float minorAxis = (displayRect.Width < displayRect.Height) ? displayRect.Width : displayRect.Height;
            if (minorAxis > 0)
            {
                theSize = (int)(theSize * (480.0 / (float)minorAxis));
            }

            // Small normalized rectangle at the point, passed to the alignment picker as the
            // marker's extent in the camera plane.
            RectangleF rectMarkerPlaneNorm = new RectangleF((float)xNorm, (float)yNorm, 0.05f, 0.05f);

            // For drawing, convert to screen coordinates
            xNorm *= rectParent.Width;
            yNorm *= rectParent.Height;
            // The box is theSize plus 2 on each axis, centered on the point. Example: size 5 at x
            // 100 gives left 100 - 3 = 97 and width 7.
            Rectangle rect = new Rectangle((int)xNorm - ((theSize / 2) + 1), (int)yNorm - ((theSize / 2) + 1), theSize + 2, theSize + 2);

            // Get marker label position, aligned to center-right if not specified (Texas legacy)
            ContentAlignment labelAlignment = ContentAlignment.MiddleRight;

            IConfigDataContainer configData = marker.ConfigData;
            // With config data present the fallback becomes TopCenter instead of MiddleRight, and
            // a stored MiddleCenter also turns into TopCenter.
            if (configData != null)
            {
                labelAlignment = GetMarkerConfig_ContentAlignment(marker, rectMarkerPlaneNorm, ContentAlignment.TopCenter);
            }

            string drawMarkerText = GetMarkerLabelText(frameIndex, marker, units);
            Brush outline = new SolidBrush(Color.FromArgb(255, 64, 64, 64));
            Brush marker2 = new SolidBrush(markerColor);
            // The brushes here are the shadow and text colors for the cross and its label; the
            // label uses the marker color.
            DrawPointMarker_Internal(frameIndex, rotationAngle, labelAlignment, drawMarkerText, g, rectParent, topLevelDrawingSurfaceSize, rect, displayRect, outline, marker2, forPrinting);
            outline = null;
            marker2 = null;
        }

        /// <summary>
        /// Draws the hottest-point marker in opaque red or the coldest-point marker in opaque blue.
        /// A hidden marker keeps white, but DrawPointMarker returns before drawing it.
        /// </summary>
        private void DrawHotColdMarker(int frameIndex, bool drawHotMarker, float rotationAngle, Graphics g, Rectangle rectParent, Size topLevelDrawingSurfaceSize, Rectangle displayRect, TemperatureUnit units, bool forPrinting)
        {
            IRMarker marker = null;
            Color drawColor = Color.White;
            if (drawHotMarker)
            {
                marker = _irImage_Implementation.GetStdMarker(IR_MARKER_TYPE.STD_HOTTEST_POINT);
                if (marker.Visible)
                    drawColor = Color.FromArgb(255, 255, 0, 0);
            }

            else
            {
                marker = _irImage_Implementation.GetStdMarker(IR_MARKER_TYPE.STD_COLDEST_POINT);
                if (marker.Visible)
                    drawColor = Color.FromArgb(255, 0, 0, 255);
            }

            DrawPointMarker(frameIndex, marker, rotationAngle, drawColor, g, rectParent, topLevelDrawingSurfaceSize, displayRect, units, forPrinting);
        }

        // topLevelDrawingSurface is the surface size of the canvas onto which the marker labels are ultimately rendered.
        private void DrawPointMarker_Internal(int frameIndex, float rotationAngle, ContentAlignment textAlignment, string label, Graphics g, Rectangle rectParent, Size topLevelDrawingSurfaceSize, Rectangle location, Rectangle displayRect, Brush outlineBrush, Brush markerBrush, bool forPrinting)
        {
            // Draws the cross and its label after applying the POINT corrections for the rotation.
            // Two dark bars 3 pixels thick and lineWidth + 2 long go down first, then two colored
            // 1-pixel bars lineWidth long on top. lineWidth is location.Width - 2, the scaled
            // marker size. Example: size 5 gives dark bars of 3x7 and colored bars of 1x5, all
            // starting at left + 2 on their axis.
            int lineWidth = location.Width - 2;

            // The frame's origin is added here because DrawPointMarker computed the location
            // relative to the content frame.
            float left = location.X + rectParent.X;
            float top = location.Y + rectParent.Y;
            float right = location.X + lineWidth + rectParent.X;
            float bottom = location.Y + lineWidth + rectParent.Y;
            AdjustBoundingRect(IR_MARKER_TYPE.POINT, rotationAngle, _irImage_Implementation.PIPMode,
                ref left, ref top, ref right, ref bottom);
            // rect covers the dark bars including their 2-pixel extension, and rectPoint covers
            // the colored cross the label is placed around.
            Rectangle rect = GeometryHelpers.RECT_INIT_WIDTH_HEIGHT(left, top, location.Width, location.Height);
            Rectangle rectPoint = GeometryHelpers.RECT_INIT_WIDTH_HEIGHT(left, top, lineWidth, lineWidth);

            g.FillRectangle(outlineBrush, rect.Left + (lineWidth / 2), rect.Top, 3, lineWidth + 2);
            g.FillRectangle(outlineBrush, rect.Left, rect.Top + (lineWidth / 2), lineWidth + 2, 3);

            g.FillRectangle(markerBrush, rectPoint.Left + (lineWidth / 2), rectPoint.Top, 1, lineWidth);
            g.FillRectangle(markerBrush, rectPoint.Left, rectPoint.Top + (lineWidth / 2), lineWidth, 1);

            Font font = GetFont(topLevelDrawingSurfaceSize, displayRect, forPrinting);

            // The label is positioned around the colored cross, and the non-line placement rules
            // apply.
            DrawMarkerText(rotationAngle, textAlignment, font, label, g, rectPoint, topLevelDrawingSurfaceSize, displayRect, outlineBrush, markerBrush, false, forPrinting);
            font = null;
        }

        /// <summary>
        /// Builds the label one line per item, each ending with a newline. Point types show the
        /// name (off by default) and average temperature (on by default). Area types show the name,
        /// then MAX, AVG and MIN lines such as "MAX = 31.4" with localized prefixes. Ultra-contrast
        /// units suppress all temperatures. Hidden markers, markers without config data and other
        /// types get an empty string.
        /// </summary>
        private string GetMarkerLabelText(int frameIndex, IRMarker marker, TemperatureUnit units)
        {
            StringBuilder builderLabel = new StringBuilder(50);

            if (marker.Visible)
            {
                // I want to use getAvgTemp as this should always yield a valid result, thus getDisplayTemp will not be called
                // by GetTemp
                IR_MARKER_TYPE markerType = marker.Type;
                IConfigDataContainer configData = marker.ConfigData;
                if (configData != null)
                {
                    switch (markerType)
                    {
                        case IR_MARKER_TYPE.STD_CENTER_POINT:
                        case IR_MARKER_TYPE.STD_HOTTEST_POINT:
                        case IR_MARKER_TYPE.STD_COLDEST_POINT:
                        case IR_MARKER_TYPE.POINT:
                            {
                                bool displayMarkerName = GetMarkerConfigBool(configData, displayNameOnLabelMarkerConfigKey, false);
                                bool displayMarkerTemp = GetMarkerConfigBool(configData, displayTempOnLabelMarkerConfigKey, true);
                                // In ultra-contrast units the temperatures are forced off whatever
                                // the marker config says.
                                if (TemperatureUnit.UltraContrast == units)
                                {
                                    displayMarkerTemp = false;
                                }
                                if (displayMarkerName)
                                {
                                    String markerName = marker.Name;
                                    builderLabel.AppendLine(markerName);
                                }
                                if (displayMarkerTemp)
                                {
                                    double ctemp = marker.GetAvgTemp(frameIndex, units);
                                    builderLabel.AppendLine(ctemp.ToString("F1"));
                                }

                                break;
                            }
                        case IR_MARKER_TYPE.STD_CENTER_BOX:
                        case IR_MARKER_TYPE.RECTANGLE:
                        case IR_MARKER_TYPE.LINE:
                        case IR_MARKER_TYPE.ELLIPSE:
                        case IR_MARKER_TYPE.POLYGON:
                            {
                                bool displayMarkerName = GetMarkerConfigBool(configData, displayNameOnLabelMarkerConfigKey, false);
                                bool displayMarkerTempMin = GetMarkerConfigBool(configData, displayMinOnLabelMarkerConfigKey, true);
                                bool displayMarkerTempMax = GetMarkerConfigBool(configData, displayMaxOnLabelMarkerConfigKey, true);
                                bool displayMarkerTempAvg = GetMarkerConfigBool(configData, displayAvgOnLabelMarkerConfigKey, true);

                                if (TemperatureUnit.UltraContrast == units)
                                {
                                    displayMarkerTempMin = false;
                                    displayMarkerTempMax = false;
                                    displayMarkerTempAvg = false;
                                }
                                if (displayMarkerName)
                                {
                                    String markerName = marker.Name;
                                    builderLabel.AppendLine(markerName);
                                }
                                // The lines always come in max, average, min order regardless of
                                // the order of the config items.
                                if (displayMarkerTempMax)
                                {
                                    String markerMax = LanguageLookup.GetString("MAX");
                                    double ctemp = marker.GetMaxTemp(frameIndex, units);
                                    builderLabel.AppendLine(markerMax + " = " + ctemp.ToString("F1"));
                                }
                                if (displayMarkerTempAvg)
                                {
                                    String markerAvg = LanguageLookup.GetString("AVG");
                                    double ctemp = marker.GetAvgTemp(frameIndex, units);
                                    builderLabel.AppendLine(markerAvg + " = " + ctemp.ToString("F1"));
                                }
                                if (displayMarkerTempMin)
                                {
                                    String markerMin = LanguageLookup.GetString("MIN");
                                    double ctemp = marker.GetMinTemp(frameIndex, units);
                                    builderLabel.AppendLine(markerMin + " = " + ctemp.ToString("F1"));
                                }
                                break;
                            }
                    }
                }
            }

            return builderLabel.ToString();
        }

        /// <summary>
        /// Draws a label around a marker with the graphics transform moved to the marker's center
        /// and rotated by the negative image rotation. The line origin is found from the raw
        /// rectangle, before MakeCanonical, because canonicalizing discards the sign of a negative
        /// width or height. The text is drawn four times in the outline brush, offset one pixel
        /// left, right, up and down, then once in the marker brush.
        /// </summary>
        private void DrawMarkerText(float rotationAngle, ContentAlignment textAlignment, Font font, string label, Graphics g, Rectangle markerRect, Size topLevelDrawingSurfaceSize, Rectangle displayRect, Brush outlineBrush, Brush markerBrush, bool isParentALineMarker, bool forPrinting)
        {
            const int absoluteXOrigin = 0;
            const int absoluteYOrigin = 0;
            Point drawOrigin = new Point(absoluteXOrigin, absoluteYOrigin);

            LineOriginLocation lineOriginLocation = getLineOriginLocation(rotationAngle, markerRect, isParentALineMarker);
            Rectangle markerRectCanon = MakeCanonical(markerRect);

            // Integer halves are used, so the center of an odd-sized rectangle rounds toward its
            // top-left.
            Point markerCenter = new Point(
                (markerRectCanon.X + (markerRectCanon.Width / 2)),
                (markerRectCanon.Y + (markerRectCanon.Height / 2))
            );

            // Transform our graphics coordinates to the marker center
            g.TranslateTransform(markerCenter.X, markerCenter.Y);
            g.RotateTransform(-1.0f * rotationAngle);

            // The returned box is relative to the marker center in the rotated coordinate system
            // set up just above.
            Rectangle adjLocation = GetLocationOfTextBox(label, font, rotationAngle, textAlignment, g, drawOrigin,
                                                            topLevelDrawingSurfaceSize, markerRectCanon, markerCenter,
                                                            lineOriginLocation, forPrinting, isParentALineMarker);

            float left = adjLocation.Left;
            float right = adjLocation.Right;
            float top = adjLocation.Top;
            float bottom = adjLocation.Bottom;
            // The TEXT corrections only move the box; the width and height are taken from the box
            // before adjustment.
            AdjustBoundingRect(IR_MARKER_TYPE.TEXT, rotationAngle, _irImage_Implementation.PIPMode,
                ref left, ref top, ref right, ref bottom);
            Rectangle rectLabel = GeometryHelpers.RECT_INIT_WIDTH_HEIGHT(left, top, adjLocation.Size.Width, adjLocation.Size.Height);

            StringFormat fmt = new StringFormat();
            fmt.Alignment = StringAlignment.Near;
            fmt.LineAlignment = StringAlignment.Near;
            // The four one-pixel offsets of the shadow copies surround the text with a dark
            // outline wherever the background is bright.
            Rectangle rectBack = GeometryHelpers.RECT_INIT_WIDTH_HEIGHT(rectLabel.Left - 1, rectLabel.Top, rectLabel.Size.Width, rectLabel.Size.Height);
            Rectangle rectFront = GeometryHelpers.RECT_INIT_WIDTH_HEIGHT(rectLabel.Left + 1, rectLabel.Top, rectLabel.Size.Width, rectLabel.Size.Height);
            Rectangle rectDown = GeometryHelpers.RECT_INIT_WIDTH_HEIGHT(rectLabel.Left, rectLabel.Top - 1, rectLabel.Size.Width, rectLabel.Size.Height);
            Rectangle rectUp = GeometryHelpers.RECT_INIT_WIDTH_HEIGHT(rectLabel.Left, rectLabel.Top + 1, rectLabel.Size.Width, rectLabel.Size.Height);

            // First write shadow text to make for readability
            g.DrawString(label, font, outlineBrush, rectBack, fmt);
            g.DrawString(label, font, outlineBrush, rectFront, fmt);
            g.DrawString(label, font, outlineBrush, rectDown, fmt);
            g.DrawString(label, font, outlineBrush, rectUp, fmt);

            // Then write the actual text on top
            g.DrawString(label, font, markerBrush, rectLabel, fmt);

            // Untransform our coordinates to the previous ones
            g.RotateTransform(rotationAngle);
            // Translation is undone after rotation, reversing the order in which they were
            // applied. Both must be reverted because the same Graphics goes on to draw the next
            // marker.
            g.TranslateTransform(-markerCenter.X, -markerCenter.Y);
        }

        /// <summary>
        /// Computes the label rectangle in the marker-centered, rotated coordinate system that
        /// DrawMarkerText sets up. It starts from the requested alignment, or from the slope-based
        /// placement for lines, and clamps the result inside the drawing surface expressed in that
        /// coordinate system. For non-line markers it then tries other alignments when the label
        /// overlaps the marker.
        /// </summary>
        private Rectangle GetLocationOfTextBox(string label, Font font, float rotationAngle, ContentAlignment textAlignment, Graphics g, Point originalGraphicLocation, Size topLevelDrawingSurfaceSize, Rectangle rectMarker, Point markerCenter, LineOriginLocation lineOriginLocation, bool forPrinting, bool isParentALineMarker)
        {
            // The measured size is rounded up to whole pixels so the box never clips the text.
            SizeF labelSize = g.MeasureString(label, font);
            Size texSize = new Size((int)Math.Ceiling(labelSize.Width), (int)Math.Ceiling(labelSize.Height));
            Size markerSize = new Size(rectMarker.Width, rectMarker.Height);
            // Since the coordinate system is rotated, a 90 or 270 degree rotation swaps the
            // marker's width and height.
            if (rotationAngle == 90 || rotationAngle == 270)
            {
                markerSize.Width = rectMarker.Height;
                markerSize.Height = rectMarker.Width;
            }
            // The marker box is centered on the origin, which is the marker center after the
            // translation.
            Rectangle rotatedMarkerRect = new Rectangle(-markerSize.Width / 2, -markerSize.Height / 2, markerSize.Width, markerSize.Height);
            Rectangle unadjustedTextLocation = CalcTextMarkerLocation(texSize, markerSize, textAlignment);
            if (isParentALineMarker)
            {
                unadjustedTextLocation = CalcTextMarkerLocationForLine(unadjustedTextLocation, rotatedMarkerRect, lineOriginLocation, textAlignment);
            }

            int topLevelDrawingSurfaceSizeWidth;
            int topLevelDrawingSurfaceSizeHeight;
            // The clamping surface is never smaller than 640x480, matching the canvas
            // GetMarkerOverlay creates for overlays up to 640 wide.
            if (topLevelDrawingSurfaceSize.Width <= 640)
            {
                topLevelDrawingSurfaceSizeWidth = 640;
                topLevelDrawingSurfaceSizeHeight = 480;
            }
            else
            {
                topLevelDrawingSurfaceSizeWidth = topLevelDrawingSurfaceSize.Width;
                topLevelDrawingSurfaceSizeHeight = topLevelDrawingSurfaceSize.Height;
            }

            // The surface rectangle is shifted so the marker center is the origin, then rotated to
            // match the transform. Example: a 640x480 surface with the marker at (100,50) is
            // (-100,-50,640,480) at 0 degrees and (-540,-430,640,480) at 180 degrees.
            Rectangle boundingRectangle = new Rectangle(
                0 - markerCenter.X,
                0 - markerCenter.Y,
                topLevelDrawingSurfaceSizeWidth,
                topLevelDrawingSurfaceSizeHeight);

            Rectangle boundingRectangle90 = new Rectangle(
                    0 - markerCenter.X,
                    0 - markerCenter.Y,
                    topLevelDrawingSurfaceSizeHeight,
                    topLevelDrawingSurfaceSizeWidth);

            if (rotationAngle == 90)
            {
                boundingRectangle = new Rectangle(
                    0 - boundingRectangle90.Bottom,
                    boundingRectangle90.X,
                    topLevelDrawingSurfaceSizeWidth,
                    topLevelDrawingSurfaceSizeHeight);
            }
            else if (rotationAngle == 180)
            {
                boundingRectangle = new Rectangle(
                    0 - boundingRectangle.Right,
                    0 - boundingRectangle.Bottom,
                    topLevelDrawingSurfaceSizeWidth,
                    topLevelDrawingSurfaceSizeHeight);
            }
            else if (rotationAngle == 270)
            {
                boundingRectangle = new Rectangle(
                    boundingRectangle90.Y,
                    0 - boundingRectangle90.Right,
                    topLevelDrawingSurfaceSizeWidth,
                    topLevelDrawingSurfaceSizeHeight);
            }

            // screen drawing labels need to be kept within the screen, writing to file doesn't
            Rectangle adjustedLocation;
            // Clamping only moves the box; a label larger than the surface stays oversized and is
            // aligned to the left or top edge.
            adjustedLocation = KeepWithinRect(boundingRectangle, unadjustedTextLocation);

            // screen drawing labels need to not collide with the marker
            if (!isParentALineMarker && adjustedLocation.IntersectsWith(rotatedMarkerRect))
            {
                // Overlap is tested against the marker box in the rotated coordinate system, and
                // line markers never enter this search.
                bool foundNewAdjustedLocation = false;
                Rectangle newAdjustedLocation = adjustedLocation;

                // The loop counts every integer from 1 up to the BottomRight value, not only the
                // nine named alignments, and CalcTextMarkerLocation gives an empty rectangle at
                // the origin for unnamed values. The first candidate that stays clear of the
                // marker after clamping wins; if none does, the original placement is kept.
                for (int i = 1; i < (int)ContentAlignment.BottomRight; i++)
                {
                    unadjustedTextLocation = CalcTextMarkerLocation(texSize, markerSize, (ContentAlignment)i);
                    newAdjustedLocation = KeepWithinRect(boundingRectangle, unadjustedTextLocation);
                    if (!newAdjustedLocation.IntersectsWith(rotatedMarkerRect))
                    {
                        foundNewAdjustedLocation = true;
                        break;
                    }
                }

                if (foundNewAdjustedLocation)
                {
                    adjustedLocation = newAdjustedLocation;
                }
            }
            return adjustedLocation;
        }

        /// <summary>
        /// Returns the corner where a line marker starts, as seen after rotating by rotationAngle.
        /// The signs of the rectangle's width and height give the line's direction: when both are
        /// non-negative it starts at the upper left at 0 degrees, and each 90 degrees moves that
        /// corner clockwise. Non-line markers, and angles other than the four right angles, get
        /// UpperLeft.
        /// </summary>
        private LineOriginLocation getLineOriginLocation(float rotationAngle, Rectangle rectParent, bool isLineMarkerParent)
        {
            // The Point by default is in line with the prior edition - pin problem
            // It will find out the origin of line maker, also help the relevant calc method to find out the intersects position. 
            // The pin will be planted firmily into the relevant end of a line, no matter to which direction the marker will be dragged.
            LineOriginLocation lineOriginLocation = LineOriginLocation.UpperLeft;

            // This braceless if governs the entire if/else chain below, so non-line markers skip
            // every branch.
            if (isLineMarkerParent)

                if (rectParent.Width < 0 && rectParent.Height < 0)
                {
                    if (rotationAngle == 0)
                    {
                        lineOriginLocation = LineOriginLocation.LowerRight;
                    }
                    else if (rotationAngle == 90)
                    {
                        lineOriginLocation = LineOriginLocation.LowerLeft;
                    }
                    else if (rotationAngle == 180)
                    {
                        lineOriginLocation = LineOriginLocation.UpperLeft;
                    }
                    else if (rotationAngle == 270)
                    {
                        lineOriginLocation = LineOriginLocation.UpperRight;
                    }
                }

                else
                    if (rectParent.Width < 0 && rectParent.Height >= 0)
                {
                    if (rotationAngle == 0)
                    {
                        lineOriginLocation = LineOriginLocation.UpperRight;
                    }
                    else if (rotationAngle == 90)
                    {
                        lineOriginLocation = LineOriginLocation.LowerRight;
                    }
                    else if (rotationAngle == 180)
                    {
                        lineOriginLocation = LineOriginLocation.LowerLeft;
                    }
                    else if (rotationAngle == 270)
                    {
                        lineOriginLocation = LineOriginLocation.UpperLeft;
                    }
                }

                else if (rectParent.Width >= 0 && rectParent.Height < 0)
                {
                    if (rotationAngle == 0)
                    {
                        lineOriginLocation = LineOriginLocation.LowerLeft;
                    }
                    else if (rotationAngle == 90)
                    {
                        lineOriginLocation = LineOriginLocation.UpperLeft;
                    }
                    else if (rotationAngle == 180)
                    {
                        lineOriginLocation = LineOriginLocation.UpperRight;
                    }
                    else if (rotationAngle == 270)
                    {
                        lineOriginLocation = LineOriginLocation.LowerRight;
                    }
                }

                else
                {
                    if (rotationAngle == 0)
                    {
                        lineOriginLocation = LineOriginLocation.UpperLeft;
                    }
                    else if (rotationAngle == 90)
                    {
                        lineOriginLocation = LineOriginLocation.UpperRight;
                    }
                    else if (rotationAngle == 180)
                    {
                        lineOriginLocation = LineOriginLocation.LowerRight;
                    }
                    else if (rotationAngle == 270)
                    {
                        lineOriginLocation = LineOriginLocation.LowerLeft;
                    }
                }

            return lineOriginLocation;
        }

        /// <summary>
        /// Places a label of texSize around a marker of markerSize centered on the origin, keeping
        /// a 2-pixel gap. Left, Right, Top and Bottom put the text fully outside the marker on that
        /// side; Center centers it on that axis. Example: a 20x10 marker and 40x12 text with
        /// TopCenter give (-20,-19,40,12). Values that are not single named alignments give an
        /// empty rectangle.
        /// </summary>
        private Rectangle CalcTextMarkerLocation(Size texSize, Size markerSize,
            ContentAlignment textAlignment)
        {
            Rectangle rectLoc = new Rectangle();    // starting out with zero sizing

            Size textBufferSize = new Size(2, 2);  // soft 2-pixel gap between label and graphic
            switch (textAlignment)
            {
                case ContentAlignment.TopLeft:
                    rectLoc = new Rectangle(
                        -markerSize.Width / 2 - texSize.Width - textBufferSize.Width,
                        -markerSize.Height / 2 - texSize.Height - textBufferSize.Height,
                        texSize.Width,
                        texSize.Height);
                    break;
                case ContentAlignment.TopCenter:
                    rectLoc = new Rectangle(
                        -texSize.Width / 2,
                        -markerSize.Height / 2 - texSize.Height - textBufferSize.Height,
                        texSize.Width,
                        texSize.Height);
                    break;
                case ContentAlignment.TopRight:
                    rectLoc = new Rectangle(
                        +markerSize.Width / 2 + textBufferSize.Width,
                        -markerSize.Height / 2 - texSize.Height - textBufferSize.Height,
                        texSize.Width,
                        texSize.Height);
                    break;
                case ContentAlignment.MiddleLeft:
                    rectLoc = new Rectangle(
                        -markerSize.Width / 2 - texSize.Width - textBufferSize.Width,
                        -texSize.Height / 2,
                        texSize.Width,
                        texSize.Height);
                    break;
                case ContentAlignment.MiddleCenter:
                    rectLoc = new Rectangle(
                        -texSize.Width / 2,
                        -texSize.Height / 2,
                        texSize.Width,
                        texSize.Height);
                    break;
                case ContentAlignment.MiddleRight:
                    rectLoc = new Rectangle(
                        +markerSize.Width / 2 + textBufferSize.Width,
                        -texSize.Height / 2,
                        texSize.Width,
                        texSize.Height);
                    break;
                case ContentAlignment.BottomLeft:
                    rectLoc = new Rectangle(
                        -markerSize.Width / 2 - texSize.Width - textBufferSize.Width,
                        +markerSize.Height / 2 + textBufferSize.Height,
                        texSize.Width,
                        texSize.Height);
                    break;
                case ContentAlignment.BottomCenter:
                    rectLoc = new Rectangle(
                        -texSize.Width / 2,
                        +markerSize.Height / 2 + textBufferSize.Height,
                        texSize.Width,
                        texSize.Height);
                    break;
                case ContentAlignment.BottomRight:
                    rectLoc = new Rectangle(
                        +markerSize.Width / 2 + textBufferSize.Width,
                        +markerSize.Height / 2 + textBufferSize.Height,
                        texSize.Width,
                        texSize.Height);
                    break;
            }

            return rectLoc;
        }

        /// <summary>
        /// Repositions a label for a line marker. It first takes the line's slope from its end
        /// points. Then it moves the label's top-left to the point, on the ray from the marker
        /// center through the label's center, at a distance of half the label's diagonal, and
        /// shifts the result by alignment and slope. Example: a TopCenter label (-20,-19,40,12) has
        /// center (0,-13) and half-diagonal about 20.9, so its top-left becomes (0,-20.9); a
        /// horizontal line then subtracts 22 and 8, giving (-22,-28) after truncation.
        /// </summary>
        private Rectangle CalcTextMarkerLocationForLine(RectangleF unadjustedTextLocation, RectangleF transformedMarkerLocation, LineOriginLocation lineOriginLocation, ContentAlignment alignment)
        {
            PointF rectMarkerCenter = new PointF(0f, 0f);
            PointF point2 = new PointF(0f, 0f);
            GetLineEndPoints(transformedMarkerLocation, lineOriginLocation, ref rectMarkerCenter, ref point2);

            // Assume vertical line if X deltas are zero
            float markerLineSlope = float.MaxValue;
            // The slope is dy/dx in screen coordinates, where y grows downward; float.MaxValue
            // stands in for a vertical line.
            if (rectMarkerCenter.X - point2.X != 0f)
            {
                markerLineSlope = (rectMarkerCenter.Y - point2.Y) / (rectMarkerCenter.X - point2.X);
            }

            // Next, grab the position of the label in the frame
            PointF textLocation = new PointF(
                (float)(unadjustedTextLocation.Left + (unadjustedTextLocation.Width / 2)),
                (float)(unadjustedTextLocation.Top + (unadjustedTextLocation.Height / 2)));
            PointF corner = new PointF((float)unadjustedTextLocation.Right, (float)unadjustedTextLocation.Bottom);
            // dcenter is half the label's diagonal and dOriginText is the label center's distance
            // from the marker center; their ratio rescales the center vector.
            float dcenter = (float)Math.Sqrt((textLocation.X - corner.X) * (textLocation.X - corner.X) + (textLocation.Y - corner.Y) * (textLocation.Y - corner.Y));
            float dOriginText = (float)Math.Sqrt(textLocation.X * textLocation.X + textLocation.Y * textLocation.Y);

            RectangleF newLocationF = new RectangleF();
            newLocationF.Width = unadjustedTextLocation.Width;
            newLocationF.Height = unadjustedTextLocation.Height;
            newLocationF.X = textLocation.X * dcenter / dOriginText;
            newLocationF.Y = textLocation.Y * dcenter / dOriginText;

            newLocationF = adjustLocationForLineOverlap(unadjustedTextLocation, newLocationF, markerLineSlope, alignment);

            // The float result is truncated toward zero when it is converted back to integer
            // pixels.
            return new Rectangle((int)newLocationF.X, (int)newLocationF.Y, (int)(newLocationF.Width), (int)(newLocationF.Height));
        }

        /// <summary>
        /// Sets point1 to the origin corner of the marker rectangle and point2 to the diagonally
        /// opposite corner.
        /// </summary>
        private void GetLineEndPoints(RectangleF transformedMarkerLocation, LineOriginLocation lineOriginLocation, ref PointF point1, ref PointF point2)
        {
            switch (lineOriginLocation)
            {
                case LineOriginLocation.UpperLeft:
                    point1.X = transformedMarkerLocation.Left;
                    point1.Y = transformedMarkerLocation.Top;
                    point2.X = transformedMarkerLocation.Right;
                    point2.Y = transformedMarkerLocation.Bottom;
                    break;
                case LineOriginLocation.UpperRight:
                    point1.X = transformedMarkerLocation.Right;
                    point1.Y = transformedMarkerLocation.Top;
                    point2.X = transformedMarkerLocation.Left;
                    point2.Y = transformedMarkerLocation.Bottom;
                    break;
                case LineOriginLocation.LowerLeft:
                    point1.X = transformedMarkerLocation.Left;
                    point1.Y = transformedMarkerLocation.Bottom;
                    point2.X = transformedMarkerLocation.Right;
                    point2.Y = transformedMarkerLocation.Top;
                    break;
                case LineOriginLocation.LowerRight:
                    point1.X = transformedMarkerLocation.Right;
                    point1.Y = transformedMarkerLocation.Bottom;
                    point2.X = transformedMarkerLocation.Left;
                    point2.Y = transformedMarkerLocation.Top;
                    break;
            }
        }

        /// <summary>
        /// Shifts the slope-placed label so it clears the line, or returns the plain alignment
        /// placement when the slope already keeps the line away from that side. The base offset
        /// moves the label left by half its width plus 2 and up by half its height plus 2. Corner
        /// alignments add another such step toward their corner for slopes steeper than 2.5 either
        /// way. Edge-center alignments add one toward their side for slope magnitudes above 0.66
        /// and up to 1.66.
        /// </summary>
        private RectangleF adjustLocationForLineOverlap(RectangleF unadjustedTextLocation, RectangleF newLocationF, float markerLineSlope, ContentAlignment alignment)
        {
            PointF offsetPoint = new PointF(0f, 0f);
            SizeF textBufferSize = new SizeF(2, 2);  // soft 2-pixel gap between label and graphic
            float em1 = 0.66f; // not sure why .67 gets misread as .66 sometimes.  Adding a bit to compensate.
            float ep1 = 1.66f; // not sure why 1.67 gets misread as 1.66 sometimes.  Adding a bit to compensate.
            float em2 = 0.30f;
            float ep2 = 2.50f;
            offsetPoint.X = -(unadjustedTextLocation.Width / 2 + textBufferSize.Width);
            offsetPoint.Y = -(unadjustedTextLocation.Height / 2 + textBufferSize.Height);
            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                    if (markerLineSlope >= -em2 && markerLineSlope <= ep2)
                    {
                        return unadjustedTextLocation;
                    }
                    if (markerLineSlope < -ep2 || markerLineSlope > ep2)
                    {
                        offsetPoint.X += -(unadjustedTextLocation.Width / 2 + textBufferSize.Width);
                        offsetPoint.Y += -(unadjustedTextLocation.Height / 2 + textBufferSize.Height);
                    }
                    break;
                case ContentAlignment.TopCenter:
                    if (markerLineSlope > ep1 || markerLineSlope < -ep1)
                    {
                        return unadjustedTextLocation;
                    }
                    if ((markerLineSlope > em1 && markerLineSlope <= ep1) || (markerLineSlope > -ep1 && markerLineSlope <= -em1))
                    {
                        offsetPoint.Y += -(unadjustedTextLocation.Height / 2 + textBufferSize.Height);
                    }
                    break;
                case ContentAlignment.TopRight:
                    if (markerLineSlope <= em2 && markerLineSlope >= -ep2)
                    {
                        return unadjustedTextLocation;
                    }
                    if (markerLineSlope < -ep2 || markerLineSlope > ep2)
                    {
                        offsetPoint.X += (unadjustedTextLocation.Width / 2 + textBufferSize.Width);
                        offsetPoint.Y += -(unadjustedTextLocation.Height / 2 + textBufferSize.Height);
                    }
                    break;
                case ContentAlignment.MiddleLeft:
                    if (markerLineSlope > -em1 && markerLineSlope < em1)
                    {
                        return unadjustedTextLocation;
                    }
                    if ((markerLineSlope > em1 && markerLineSlope <= ep1) || (markerLineSlope > -ep1 && markerLineSlope <= -em1))
                    {
                        offsetPoint.X += -(unadjustedTextLocation.Width / 2 + textBufferSize.Width);
                    }
                    break;
                // MiddleCenter keeps only the base offset for every slope.
                case ContentAlignment.MiddleCenter:
                    offsetPoint.X += 0;
                    offsetPoint.Y += 0;
                    break;
                case ContentAlignment.MiddleRight:
                    if (markerLineSlope > -em1 && markerLineSlope < em1)
                    {
                        return unadjustedTextLocation;
                    }
                    if ((markerLineSlope > em1 && markerLineSlope <= ep1) || (markerLineSlope > -ep1 && markerLineSlope <= -em1))
                    {
                        offsetPoint.X += (unadjustedTextLocation.Width / 2 + textBufferSize.Width);
                    }
                    break;
                case ContentAlignment.BottomLeft:
                    if (markerLineSlope <= em2 && markerLineSlope >= -ep2)
                    {
                        return unadjustedTextLocation;
                    }
                    if (markerLineSlope < -ep2 || markerLineSlope > ep2)
                    {
                        offsetPoint.X += -(unadjustedTextLocation.Width / 2 + textBufferSize.Width);
                        offsetPoint.Y += (unadjustedTextLocation.Height / 2 + textBufferSize.Height);
                    }
                    break;
                case ContentAlignment.BottomCenter:
                    if (markerLineSlope > ep1 || markerLineSlope < -ep1)
                    {
                        return unadjustedTextLocation;
                    }
                    if ((markerLineSlope > em1 && markerLineSlope <= ep1) || (markerLineSlope > -ep1 && markerLineSlope <= -em1))
                    {
                        offsetPoint.Y += (unadjustedTextLocation.Height / 2 + textBufferSize.Height);
                    }
                    break;
                case ContentAlignment.BottomRight:
                    if (markerLineSlope >= -em2 && markerLineSlope <= ep2) //-.3 to 2.5
                    {
                        return unadjustedTextLocation;
                    }
                    if (markerLineSlope < -ep2 || markerLineSlope > ep2)
                    {
                        offsetPoint.X += (unadjustedTextLocation.Width / 2 + textBufferSize.Width);
                        offsetPoint.Y += (unadjustedTextLocation.Height / 2 + textBufferSize.Height);
                    }
                    break;
            }

            newLocationF.X = newLocationF.X + offsetPoint.X;
            newLocationF.Y = newLocationF.Y + offsetPoint.Y;
            return newLocationF;
        }

        /// <summary>
        /// Moves adjLocation by the smallest shift that brings each edge inside rectParent. Left is
        /// checked before right and top before bottom, so a label larger than the parent ends up
        /// flush with the left or top edge. Example: parent (0,0,640,480) and label (-10,5,40,12)
        /// shift by 10 to (0,5). The rectangle's size never changes.
        /// </summary>
        private Rectangle KeepWithinRect(Rectangle rectParent, Rectangle adjLocation)
        {
            if (rectParent.Contains(adjLocation))
            {
                return adjLocation;
            }

            int xOffset = 0;
            int yOffset = 0;
            if (adjLocation.Left < rectParent.Left)
            {
                xOffset = rectParent.Left - adjLocation.Left;
            }
            else if (adjLocation.Right > rectParent.Right)
            {
                xOffset = rectParent.Right - adjLocation.Right; // String will run off the page
            }

            if (adjLocation.Top < rectParent.Top)
            {
                yOffset = rectParent.Top - adjLocation.Top;
            }
            else if (adjLocation.Bottom > rectParent.Bottom)
            {
                yOffset = rectParent.Bottom - adjLocation.Bottom;
            }

            adjLocation.Offset(xOffset, yOffset);
            return adjLocation;
        }

        /// <summary>
        /// Computes a label rectangle relative to the marker's top-left for the GetDrawLocation
        /// path. The alignment is first remapped for the rotation, the marker size and text gap are
        /// swapped for 90 and 270 degrees, and GetTextDrawingLocation supplies the offset.
        /// </summary>
        private Rectangle GetLocation(Graphics g, Font font, string label, Rectangle markerRect, float rotationAngle, ContentAlignment textAlignment, Size topLevelDrawingSurfaceSize, bool forPrinting)
        {
            SizeF labelSize = g.MeasureString(label, font);
            Size texSize = new Size((int)Math.Ceiling(labelSize.Width), (int)Math.Ceiling(labelSize.Height));
            ContentAlignment tempTextAlignment = RotateTextAlignment(textAlignment, rotationAngle);

            Rectangle rotatedMarkerSize = markerRect;
            Size rotatedFontSize = textBufferPixels;
            // For quarter turns the marker rectangle's coordinates and size are transposed, so
            // later width and height reads refer to the rotated extents.
            if (rotationAngle == 90 || rotationAngle == 270)
            {
                rotatedMarkerSize = GeometryHelpers.RECT_INIT_WIDTH_HEIGHT(
                    markerRect.Top,
                    markerRect.Left,
                    markerRect.Height,
                    markerRect.Width);
                rotatedFontSize = new Size(textBufferPixels.Height, textBufferPixels.Width);
            }

            Point originOffset = GetTextDrawingLocation(tempTextAlignment, rotatedMarkerSize, rotationAngle, texSize, rotatedFontSize);

            return new Rectangle(originOffset, texSize);
        }

        /// <summary>
        /// Returns the label's top-left offset from the marker's top-left for each rotation. One
        /// part of the alignment sets x and the other sets y, with the roles exchanged at 90 and
        /// 270 degrees. Example at 0 degrees with a 20x10 marker, 40x12 text and a (4,2) gap:
        /// TopCenter gives (10 - 20, -12 - 2) = (-10,-14). Angles other than the four right angles
        /// return (0,0).
        /// </summary>
        private Point GetTextDrawingLocation(ContentAlignment textAlignment, Rectangle markerRect, float rotationAngle, Size texSize, Size textBufferPixels)
        {
            Point origin = new Point(0, 0);

            if (rotationAngle == 0)
            {
                // Choose horizontal position first
                switch (textAlignment)
                {
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.BottomCenter:
                        {
                            origin.X = markerRect.Width / 2 - texSize.Width / 2;
                            break;
                        }
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.BottomLeft:
                    case ContentAlignment.MiddleLeft:
                        {
                            origin.X = -texSize.Width - textBufferPixels.Width;
                            break;
                        }
                    case ContentAlignment.BottomRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.TopRight:
                        {
                            origin.X = markerRect.Width + textBufferPixels.Width;
                            break;
                        }
                }

                // Choose vertical position after horizontal
                switch (textAlignment)
                {
                    case ContentAlignment.BottomLeft:
                    case ContentAlignment.BottomCenter:
                    case ContentAlignment.BottomRight:
                        origin.Y = markerRect.Height + textBufferPixels.Height;
                        break;
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.MiddleRight:
                        origin.Y = markerRect.Height / 2 - texSize.Height / 2;
                        break;
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.TopRight:
                        origin.Y = 0 - texSize.Height - textBufferPixels.Height;
                        break;
                }
            }
            else if (rotationAngle == 90)
            {
                // Choose horizontal position first
                switch (textAlignment)
                {
                    case ContentAlignment.BottomLeft:
                    case ContentAlignment.BottomCenter:
                    case ContentAlignment.BottomRight:
                        origin.X = -(texSize.Width / 2) + (markerRect.Height) + (texSize.Height / 2) + textBufferPixels.Height;
                        break;
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.MiddleRight:
                        origin.X = markerRect.Height / 2 - texSize.Width / 2;
                        break;
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.TopRight:
                        origin.X = -(texSize.Width / 2) - (texSize.Height / 2) - textBufferPixels.Height;
                        break;
                }

                // Choose vertical position after horizontal
                switch (textAlignment)
                {
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.BottomCenter:
                        origin.Y = 0 - texSize.Height / 2 + markerRect.Width / 2;
                        break;
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.BottomLeft:
                        origin.Y = 0 - texSize.Height / 2 + markerRect.Width + texSize.Width / 2 + textBufferPixels.Width;
                        break;
                    case ContentAlignment.TopRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.BottomRight:
                        origin.Y = -texSize.Height / 2 - texSize.Width / 2 - textBufferPixels.Width;
                        break;
                }
            }
            else if (rotationAngle == 180)
            {
                // Choose horizontal position first
                switch (textAlignment)
                {
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.BottomCenter:
                        {
                            origin.X = -(texSize.Width / 2) + markerRect.Width / 2;
                            break;
                        }
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.BottomLeft:
                    case ContentAlignment.MiddleLeft:
                        {
                            origin.X = markerRect.Width + textBufferPixels.Width;
                            break;
                        }
                    case ContentAlignment.BottomRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.TopRight:
                        {
                            origin.X = -texSize.Width - textBufferPixels.Width;
                            break;
                        }
                }

                // Choose vertical position after horizontal
                switch (textAlignment)
                {
                    case ContentAlignment.BottomLeft:
                    case ContentAlignment.BottomCenter:
                    case ContentAlignment.BottomRight:
                        origin.Y = -texSize.Height - textBufferPixels.Height;
                        break;
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.MiddleRight:
                        origin.Y = markerRect.Height / 2 - texSize.Height / 2;
                        break;
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.TopRight:
                        origin.Y = markerRect.Height + textBufferPixels.Height;
                        break;
                }
            }
            else if (rotationAngle == 270)
            {
                // Choose horizontal position first
                switch (textAlignment)
                {
                    case ContentAlignment.BottomLeft:
                    case ContentAlignment.BottomCenter:
                    case ContentAlignment.BottomRight:
                        origin.X = -(texSize.Width / 2) - (texSize.Height / 2) - textBufferPixels.Height;
                        break;
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.MiddleRight:
                        origin.X = -(texSize.Width / 2) + markerRect.Height / 2;
                        break;
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.TopRight:
                        origin.X = -(texSize.Width / 2) + (markerRect.Height) + (texSize.Height / 2) + textBufferPixels.Height;
                        break;
                }

                // Choose vertical position after horizontal
                switch (textAlignment)
                {
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.BottomCenter:
                        origin.Y = -texSize.Height / 2 + markerRect.Width / 2;
                        break;
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.BottomLeft:
                        origin.Y = -(texSize.Height / 2) - (texSize.Width / 2) - textBufferPixels.Width;
                        break;
                    case ContentAlignment.TopRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.BottomRight:
                        origin.Y = -(texSize.Height / 2) + (markerRect.Width) + (texSize.Width / 2) + textBufferPixels.Width;
                        break;
                }
            }

            return origin;
        }

        /// <summary>
        /// Turns GetLocation's marker-relative rectangle into absolute coordinates by adding the
        /// canonical marker's top-left.
        /// </summary>
        private Rectangle GetDrawLocation(Graphics g, Font font, string label, Rectangle markerRect, float rotationAngle, ContentAlignment textAlignment, Size topLevelDrawingSurfaceSize, bool forPrinting)
        {
            markerRect = MakeCanonical(markerRect);
            Rectangle textRect = GetLocation(g, font, label, markerRect, rotationAngle, textAlignment, topLevelDrawingSurfaceSize, forPrinting);
            float left = markerRect.Left + textRect.Left;
            float right = markerRect.Left + textRect.Right;
            float top = markerRect.Top + textRect.Top;
            float bottom = markerRect.Top + textRect.Bottom;
            return GeometryHelpers.RECT_INIT_LTRB((int)left, (int)top, (int)right, (int)bottom);
        }

        /// <summary>
        /// Maps an alignment to its counterpart for the given rotation. At 180 every position goes
        /// to the opposite one, 90 and 270 use the tables below, and MiddleCenter maps to itself.
        /// Other angles, and values not listed, return the input unchanged.
        /// </summary>
        private ContentAlignment RotateTextAlignment(ContentAlignment value, float rotationAngle)
        {
            if (rotationAngle == 90)
            {
                switch (value)
                {
                    case ContentAlignment.BottomCenter: return ContentAlignment.MiddleRight;
                    case ContentAlignment.BottomLeft: return ContentAlignment.BottomRight;
                    case ContentAlignment.BottomRight: return ContentAlignment.TopRight;
                    case ContentAlignment.MiddleCenter: return ContentAlignment.MiddleCenter;
                    case ContentAlignment.MiddleLeft: return ContentAlignment.BottomCenter;
                    case ContentAlignment.MiddleRight: return ContentAlignment.TopCenter;
                    case ContentAlignment.TopCenter: return ContentAlignment.MiddleLeft;
                    case ContentAlignment.TopLeft: return ContentAlignment.BottomLeft;
                    case ContentAlignment.TopRight: return ContentAlignment.TopLeft;
                }
            }
            else if (rotationAngle == 180)
            {
                switch (value)
                {
                    case ContentAlignment.BottomCenter: return ContentAlignment.TopCenter;
                    case ContentAlignment.BottomLeft: return ContentAlignment.TopRight;
                    case ContentAlignment.BottomRight: return ContentAlignment.TopLeft;
                    case ContentAlignment.MiddleCenter: return ContentAlignment.MiddleCenter;
                    case ContentAlignment.MiddleLeft: return ContentAlignment.MiddleRight;
                    case ContentAlignment.MiddleRight: return ContentAlignment.MiddleLeft;
                    case ContentAlignment.TopCenter: return ContentAlignment.BottomCenter;
                    case ContentAlignment.TopLeft: return ContentAlignment.BottomRight;
                    case ContentAlignment.TopRight: return ContentAlignment.BottomLeft;
                }
            }
            else if (rotationAngle == 270)
            {
                switch (value)
                {
                    case ContentAlignment.BottomCenter: return ContentAlignment.MiddleLeft;
                    case ContentAlignment.BottomLeft: return ContentAlignment.TopLeft;
                    case ContentAlignment.BottomRight: return ContentAlignment.BottomLeft;
                    case ContentAlignment.MiddleCenter: return ContentAlignment.MiddleCenter;
                    case ContentAlignment.MiddleLeft: return ContentAlignment.TopCenter;
                    case ContentAlignment.MiddleRight: return ContentAlignment.BottomCenter;
                    case ContentAlignment.TopCenter: return ContentAlignment.MiddleRight;
                    case ContentAlignment.TopLeft: return ContentAlignment.TopRight;
                    case ContentAlignment.TopRight: return ContentAlignment.BottomRight;
                }
            }
            return value;
        }

        /// <summary>
        /// Returns the same area with non-negative width and height, taking the smaller coordinates
        /// as left and top. For example, (50,40) with size (-20,-10) becomes (30,30,20,10).
        /// </summary>
        private Rectangle MakeCanonical(Rectangle r)
        {
            return GeometryHelpers.RECT_INIT_LTRB(
                Math.Min(r.Left, r.Right),
                Math.Min(r.Top, r.Bottom),
                Math.Max(r.Left, r.Right),
                Math.Max(r.Top, r.Bottom));
        }

        /// <summary>
        /// Same clamping as the other KeepWithinRect, against a surface of
        /// topLevelDrawingSurfaceSize anchored at (0,0).
        /// </summary>
        private Rectangle KeepWithinRect(Size topLevelDrawingSurfaceSize, Rectangle adjLocation)
        {
            Rectangle rectSurface = new Rectangle(new Point(0, 0), topLevelDrawingSurfaceSize);
            if (rectSurface.Contains(adjLocation))
            {
                return adjLocation;
            }

            int xOffset = 0;
            int yOffset = 0;
            if (adjLocation.Left < rectSurface.Left)
            {
                xOffset = rectSurface.Left - adjLocation.Left;
            }
            else if (adjLocation.Right > rectSurface.Right)
            {
                xOffset = rectSurface.Right - adjLocation.Right; // String will run off the page
            }

            if (adjLocation.Top < rectSurface.Top)
            {
                yOffset = rectSurface.Top - adjLocation.Top;
            }
            else if (adjLocation.Bottom > rectSurface.Bottom)
            {
                yOffset = rectSurface.Bottom - adjLocation.Bottom;
            }

            adjLocation.Offset(xOffset, yOffset);
            return adjLocation;
        }

        /// <summary>
        /// Returns opaque white unless the marker config holds a non-empty color string. That
        /// string is converted with ColorConverter under the invariant culture, and a string the
        /// converter cannot read raises its exception uncaught.
        /// </summary>
        private Color GetMarkerConfig_Color(IRMarker marker)
        {
            Color retVal = Color.FromArgb(255, 255, 255, 255);  // white (alpha = 255)
            //--------
            IConfigDataContainer configData = marker.ConfigData;
            if (configData != null)
            {
                ColorConverter colorConverter = new ColorConverter();
                string strColor = GetMarkerConfigData(configData, markerColorMakerConfigKey);
                if (!string.IsNullOrEmpty(strColor))
                {
                    retVal = (Color)colorConverter.ConvertFromString(null, System.Globalization.CultureInfo.InvariantCulture, strColor);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads the stored alignment by its exact member name through Enum.Parse, which throws for
        /// an unknown name; an absent key keeps defaultValue.
        /// </summary>
        private ContentAlignment GetMarkerConfig_ContentAlignment(IRMarker marker, RectangleF markerExtent, ContentAlignment defaultValue)
        {
            ContentAlignment retVal = defaultValue;
            //--------
            IConfigDataContainer configData = marker.ConfigData;
            if (configData != null)
            {
                int indexConfig = GetMarkerConfigIndex(configData, labelAlignmentMarkerConfigKey);
                if (indexConfig >= 0)
                {
                    string strColor = GetMarkerConfigData(configData, labelAlignmentMarkerConfigKey);
                    retVal = (ContentAlignment)(System.Enum.Parse(typeof(ContentAlignment), strColor));
                }
            }
            //--------
            // For old markers, pick a good label position based on position in camera plane
            //--------
            if (ContentAlignment.MiddleCenter == retVal)
            {
                // MiddleCenter, whether stored or passed as the default, is replaced here by
                // GetLabelAlignment_BestPick.
                retVal = GetLabelAlignment_BestPick(markerExtent);
            }
            return retVal;
        }

        // Pick the best (i.e. least intrusive) place to put a label, based on where the marker is in the frame
        private ContentAlignment GetLabelAlignment_BestPick(RectangleF location)
        {
            // The location argument is ignored, and every call returns TopCenter.
            return ContentAlignment.TopCenter;  // default value.  Texas code didn't consider near or far positions in the display.  
                                                // This seems fine (assuming we don't redo near/far edge stuff in the Analysis engine code).
        }

        /// <summary>
        /// Returns the data string of the first config item whose key matches. It gives an empty
        /// string when config is null or the key is absent.
        /// </summary>
        private string GetMarkerConfigData(IConfigDataContainer config, string key)
        {
            string retVal = string.Empty;
            //--------
            if (config != null)
            {
                int indexConfig = GetMarkerConfigIndex(config, key);
                if (indexConfig >= 0)
                {
                    int ivalue = 0;
                    string svalue = string.Empty;
                    retVal = config.GetConfigItemData(indexConfig, ref ivalue);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Linear search for the first item whose key compares equal under String.CompareTo, which
        /// is a culture-sensitive comparison. Returns -1 when config is null or nothing matches.
        /// </summary>
        private int GetMarkerConfigIndex(IConfigDataContainer config, string key)
        {
            int retVal = -1;
            //--------
            if (config != null)
            {
                int cntItems = config.GetConfigItemsCount();
                for (int i = 0; i < cntItems; ++i)
                {
                    int ivalue = 0;
                    string svalue = string.Empty;
                    svalue = config.GetConfigItemKey(i, ref ivalue);
                    if (svalue.CompareTo(key) == 0)
                    {
                        retVal = i;
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// defaultValue is kept only when the key is absent. When the key is present,
        /// Boolean.TryParse decides: it ignores case, so "True" and "true" both give true, and a
        /// value it cannot parse yields false.
        /// </summary>
        private bool GetMarkerConfigBool(IConfigDataContainer config, string key, bool defaultValue)
        {
            bool retVal = defaultValue;
            //--------
            if (config != null)
            {
                int indexConfig = GetMarkerConfigIndex(config, key);
                if (indexConfig >= 0)
                {
                    string markerConfigValue = GetMarkerConfigData(config, key);
                    Boolean.TryParse(markerConfigValue, out retVal);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Chooses the marker label font size. For printing it steps by surface width: up to 320
        /// gives 10, up to 640 gives 14, up to 1280 gives 28, and anything wider gives 24. The
        /// caller owns the returned font.
        /// </summary>
        private Font GetFont(Size drawingSurfaceSize, Rectangle displayRect, bool forPrinting)
        {
            // There is a major need to have text be resizable to a point that resizes based on the screen size
            // so that we get crisp text relative to the font size.  This is a temporary fix.

            float sf = System.Drawing.SystemFonts.DefaultFont.SizeInPoints;
            sf = SystemFonts.DefaultFont.SizeInPoints;

            if (forPrinting)
            {
                if (drawingSurfaceSize.Width <= 320)
                {
                    sf = 10.0f;
                }
                else if (drawingSurfaceSize.Width <= 640)
                {
                    sf = 14.0f; //was 38.7 before the scalling fix
                }
                else if (drawingSurfaceSize.Width <= 1280)
                {
                    sf = 28.0f; // Warning - this is a double size from the other cases, so try only in prints of high res
                }
                else
                {
                    sf = 24.0f; // Warning - this is a double size from the other cases, so try only in prints of high res
                }

            }
            else // on screen rendering
            {
                // On screen the system default font size is scaled only for displays whose shorter
                // side is under 480: it is multiplied by 480 over that side, then 0.571 is added.
                // Example: a 240-pixel side doubles the size and adds 0.571.
                float minorAxis = (displayRect.Width < displayRect.Height) ? displayRect.Width : displayRect.Height;
                if (minorAxis > 0 && minorAxis < 480)
                {
                    sf = (float)(sf * (480.0 / (float)minorAxis) + 0.571);
                }
            }
            // In this case Font will be created each time the markers need to be displayed since there is no way to pass
            // the same font around. We need returned font to be destroyed, because we don't know, who will use it later
            return new Font(FontFamily.GenericSansSerif, sf, FontStyle.Regular);
        }

        /// <summary>
        /// Maps each vertex from sensor to frame coordinates with rounding, draws the outline edge
        /// by edge with a wide dark stroke under the colored one, and labels the polygon around its
        /// bounding box. Two vertices give a single segment. Three or more give consecutive edges,
        /// skipping repeated vertices, plus a closing edge between the first and last vertex. The
        /// label alignment defaults to MiddleRight.
        /// </summary>
        private void DrawPolygonMarker(int frameIndex, IRMarker marker, float rotationAngle, Graphics g, Rectangle rectParent, Size topLevelDrawingSurfaceSize, Rectangle displayRect, TemperatureUnit units, bool forPrinting)
        {
            if (marker.Visible == false)
                return;

            // Get polygon coordinates
            Size irsensorSize = _irImage_Implementation.CameraInfo.IRSensorSize;
            Point[] markerCoords = marker.GetPolygonCoordinates(true);

            // Entries of the returned coordinate array are replaced with frame coordinates, using
            // the same floor-plus-half rounding as the box markers.
            for (int ix = 0; ix < markerCoords.Length; ix++)
            {
                // Get the X, Y positions of the marker
                // Map onto full-screen image so that we call draw for this location
                float xNorm = (float)markerCoords[ix].X / (float)irsensorSize.Width;
                float yNorm = (float)markerCoords[ix].Y / (float)irsensorSize.Height;

                // For drawing, convert to screen coordinates
                xNorm = (float)(Math.Floor((xNorm * rectParent.Width) + 0.5) + rectParent.X);
                yNorm = (float)(Math.Floor((yNorm * rectParent.Height) + 0.5) + rectParent.Y);
                markerCoords[ix].X = (int)xNorm;
                markerCoords[ix].Y = (int)yNorm;
            }

            // Determine marker bounding rectangle
            int left = markerCoords[0].X, right = markerCoords[0].X;
            // The bounding box is seeded from the first vertex. else-if is enough because left
            // never exceeds right, so no single vertex can extend both sides.
            int top = markerCoords[0].Y, bottom = markerCoords[0].Y;
            for (int ix = 1; ix < markerCoords.Length; ix++)
            {
                if (left > markerCoords[ix].X)
                    left = markerCoords[ix].X;
                else if (right < markerCoords[ix].X)
                    right = markerCoords[ix].X;
                if (top > markerCoords[ix].Y)
                    top = markerCoords[ix].Y;
                else if (bottom < markerCoords[ix].Y)
                    bottom = markerCoords[ix].Y;
            }

            Rectangle marker_rect = GeometryHelpers.RECT_INIT_LTRB(left, top, right, bottom);
            RectangleF marker_rectF = GeometryHelpers.RECTF_INIT_LTRB(left, top, right, bottom);
            IConfigDataContainer configData = marker.ConfigData;
            ContentAlignment labelAlignment = GetMarkerConfig_ContentAlignment(marker, marker_rectF, ContentAlignment.MiddleRight);

            bool drawMinLabel = GetMarkerConfigBool(configData, displayMinOnLabelMarkerConfigKey, true);
            bool drawMaxLabel = GetMarkerConfigBool(configData, displayMaxOnLabelMarkerConfigKey, true);
            bool drawAvgLabel = GetMarkerConfigBool(configData, displayAvgOnLabelMarkerConfigKey, true);

            Color clrPenMarker = GetMarkerConfig_Color(marker);
            Color outlineColor = Color.FromArgb(255, 0, 0, 0);

            double lineWidth = 1;
            double lineWidthEdgesOutline = 3;

            // Stroke widths scale as in the box path: the colored line is 1.24 times 480 over the
            // shorter display side, and the dark stroke is 2.25 times that.
            double minorAxis = (displayRect.Width < displayRect.Height) ? displayRect.Width : displayRect.Height;
            if (minorAxis > 0)
            {
                lineWidth = (480.0 / (double)minorAxis) * 1.240;
            }

            lineWidthEdgesOutline = 3 * lineWidth * (float)0.75;

            Pen penMarker = new Pen(clrPenMarker, (float)lineWidth);
            Pen penMarkerOutlineEdges = new Pen(outlineColor, (float)lineWidthEdgesOutline);

            int root = markerCoords.Length;
            if (root > 1)
            {
                if (root == 2)
                {
                    DrawPolygonLine(g, rotationAngle, penMarkerOutlineEdges, penMarker, markerCoords[0], markerCoords[1], 1);
                }
                else
                {
                    Point pt1 = markerCoords[0];
                    for (int ix = 1; ix < markerCoords.Length; ix++)
                    {
                        Point pt2 = markerCoords[ix];

                        // Consecutive duplicate vertices are skipped because a zero-length segment
                        // has nothing to draw.
                        if (pt1 != pt2)
                            DrawPolygonLine(g, rotationAngle, penMarkerOutlineEdges, penMarker, pt1, pt2, 1);

                        pt1 = pt2;
                    }

                    // This closing edge joins the last vertex back to the first.
                    DrawPolygonLine(g, rotationAngle, penMarkerOutlineEdges, penMarker, markerCoords[0], markerCoords[markerCoords.Length - 1], 1);
                }
            }

            Font largeFont = GetFont(topLevelDrawingSurfaceSize, displayRect, forPrinting);

            Brush outline = new SolidBrush(Color.FromArgb(255, 64, 64, 64));  // color & alpha where alpha = 255
            Brush marker2 = new SolidBrush(clrPenMarker);

            string drawMarkerText = GetMarkerLabelText(frameIndex, marker, units);

            // The label is placed around the polygon's bounding box, with non-line placement
            // rules.
            DrawMarkerText(rotationAngle, labelAlignment, largeFont, drawMarkerText.ToString(), g, marker_rect, rectParent.Size, displayRect, outline, marker2, false, forPrinting);

            largeFont = null;
            drawMarkerText = null;

            penMarkerOutlineEdges = null;
            penMarker = null;

            marker2 = null;
            outline = null;
        }

        /// <summary>
        /// Applies the POLYGON corrections for the rotation to both end points, then draws the wide
        /// dark stroke with the colored stroke over it.
        /// </summary>
        private void DrawPolygonLine(Graphics g, float rotationAngle, Pen penOutline, Pen markerPen, Point p1, Point p2, int lineWidth)
        {
            float x1 = p1.X;
            float x2 = p2.X;
            float y1 = p1.Y;
            float y2 = p2.Y;

            AdjustBoundingRect(IR_MARKER_TYPE.POLYGON, rotationAngle, _irImage_Implementation.PIPMode,
                ref x1, ref y1, ref x2, ref y2);

            g.DrawLine(penOutline, x1, y1, x2, y2);
            g.DrawLine(markerPen, x1, y1, x2, y2);
        }

        /// <summary>
        /// Draws each visible user-defined marker in index order through the routine for its type.
        /// Rectangles, ellipses and lines share one path, while polygons and points have their own;
        /// any other type is skipped.
        /// </summary>
        private void DrawUserDefinedMarkers(int frameIndex, float rotationAngle, Graphics g, Rectangle rectParent, Size topLevelDrawingSurfaceSize, Rectangle displayRect, TemperatureUnit units, bool forPrinting)
        {
            int cnt = _irImage_Implementation.GetUserDefinedMarkerCount();
            for (int ix = 0; ix < cnt; ix++)
            {
                IRMarker marker = _irImage_Implementation.GetUserDefinedMarkerByIndex(ix);
                if (marker.Visible == false)
                    continue;

                switch (marker.Type)
                {
                    case IR_MARKER_TYPE.RECTANGLE:  // box
                    case IR_MARKER_TYPE.ELLIPSE: // circle
                    case IR_MARKER_TYPE.LINE: // line
                        DrawRectangleEllipseLineMarker(frameIndex, marker, rotationAngle, g, rectParent, topLevelDrawingSurfaceSize, displayRect, units, forPrinting);
                        break;
                    case IR_MARKER_TYPE.POLYGON:
                        DrawPolygonMarker(frameIndex, marker, rotationAngle, g, rectParent, topLevelDrawingSurfaceSize, displayRect, units, forPrinting);
                        break;
                    case IR_MARKER_TYPE.POINT:
                        DrawPointMarker(frameIndex, marker, rotationAngle, g, rectParent, topLevelDrawingSurfaceSize, displayRect, units, forPrinting);
                        break;
                }
            }
        }

        //---------------------------------------------

        private Movie_Implementation(string filename, ref Dictionary<string, object> sourceData, IRImage_Implementation irImage_Implementation, bool showProgressBar)
        {
            // Stores the shared inputs, then makes sure an AVI version of the Matroska file
            // exists. A proxy already stored under "__temp_AVIFilename" in sourceData is reused;
            // otherwise a new temporary name with the AVI extension is created. Conversion runs
            // out of process and is repeated, with a 100 ms pause, while the file is still
            // missing. The pre-decrement from 5 allows at most four attempts, and none when the
            // reused file already exists.
            _fileName = filename;
            _sourceData = sourceData;
            _irImage_Implementation = irImage_Implementation;

            _matroskaParser = new MatroskaParser();

            // The detected Matroska variant is passed on to the converter.
            MatroskaParser.MatroskaFileTypes matroskaFileType = _matroskaParser.MatroskaFileType(filename);

            object obAVIFileName = null;
            // success records whether the key existed, which decides below whether the proxy must
            // be stored back.
            bool success = _sourceData.TryGetValue(@"__temp_AVIFilename", out obAVIFileName);

            if (obAVIFileName != null)
            {
                _tmpAVIFile = obAVIFileName as TemporaryFileProxy;
            }
            else
            {
                _tmpAVIFile = TemporaryFileProxy.NewWithExtension("AVI");
            }
            int allowedTries = 5;
            while (!System.IO.File.Exists(_tmpAVIFile.Filename) && --allowedTries > 0)
            {
                VideoHelpers.MatroskaToAVIOutOfProc(matroskaFileType, filename, _tmpAVIFile.Filename, 600000, ref sourceData, showProgressBar);
                Thread.Sleep(100);
            }

            // Only a newly created proxy is stored, so later instances built on the same
            // dictionary reuse this AVI instead of converting again.
            if (!success)
            {
                _sourceData[@"__temp_AVIFilename"] = _tmpAVIFile;
            }
        }

        /// <summary>
        /// Forwards to the private constructor, so the AVI conversion attempts have run before this
        /// returns.
        /// </summary>
        public static Movie_Implementation New(string fileName, ref Dictionary<string, object> sourceData, IRImage_Implementation irImage_Implementation, bool showProgressBar)
        {
            return new Movie_Implementation(fileName, ref sourceData, irImage_Implementation, showProgressBar);
        }

        /// <summary>
        /// Releases only this instance's reference to the shared temporary AVI. The proxy is not
        /// removed from sourceData. When that was the last reference the AVI is deleted.
        /// </summary>
        public void Dispose()
        {
            // Clearing the field before releasing means a second Dispose call finds null and does
            // nothing.
            TemporaryFileProxy avi = _tmpAVIFile;
            _tmpAVIFile = null;
            if (avi != null && avi.ReleaseReference() == null)
            {
                avi.Dispose();
            }
        }

        /// <summary>
        /// Reads the entire temporary AVI into memory, or returns null when the proxy has no file
        /// name.
        /// </summary>
        public byte[] GetMovieBlob(ref Size nativeMovieDimensions)
        {
            if (_tmpAVIFile.Filename != null)
            {
                return System.IO.File.ReadAllBytes(_tmpAVIFile.Filename);
            }
            return null;
        }

        /// <summary>
        /// Creates or overwrites the file with the bytes and returns true. Any exception is written
        /// to the console and turns into false.
        /// </summary>
        private bool ByteArrayToFile(string _FileName, byte[] _ByteArray)
        {
            try
            {
                System.IO.FileStream _FileStream = new System.IO.FileStream(_FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                _FileStream.Write(_ByteArray, 0, _ByteArray.Length);
                _FileStream.Close();
                return true;
            }
            catch (Exception _Exception)
            {
                Console.WriteLine("Exception caught in process: {0}", _Exception.ToString());
            }
            return false;
        }

        /// <summary>
        /// Returns a collection of FrameMapEntrys describing the movie clip frames and their respective magnitudes.
        /// </summary>
        /// <returns></returns>
        public FrameMapEntry[] GetFrameMap()
        {
            // Looks up MovieFrameData and then FrameMap in the shared data, returning null when
            // either is missing. As a side effect, a non-empty map sets _maxFrameIndex to its last
            // entry's frame index, which GetIRDataFrameForSingleFrame divides by. This method must
            // therefore be called first for that scaling to reflect the movie.
            FrameMapEntry[] frameMap = null;
            if (_sourceData.ContainsKey(@"MovieFrameData"))
            {
                Dictionary<string, object> movieFrameData = (Dictionary<string, object>)_sourceData[@"MovieFrameData"];
                if (movieFrameData.ContainsKey(@"FrameMap"))
                {
                    frameMap = (FrameMapEntry[])movieFrameData[@"FrameMap"];
                }
            }

            if (null != frameMap && 0 != frameMap.Length)
            {
                _maxFrameIndex = frameMap[frameMap.Length - 1].GetFrameIndex();
            }

            return frameMap;
        }

        /// <summary>
        /// Estimates the frame rate as frame count over the last entry's time in seconds, then
        /// snaps it to 30, 60, 120 or 240. Example: 300 frames with the last reading at 10000 ms
        /// give 30 fps, which is under 45, so 30; 1000 frames in the same time give 100, which
        /// snaps to 120. Returns 0 when there is no frame map.
        /// </summary>
        public int GetFramesPerSecond()
        {
            int retVal = 0;
            FrameMapEntry[] frames = GetFrameMap();
            if (frames != null)
            {
                double rntime = (double)frames[frames.Length - 1].GetMSReading() / 1000.0;
                double fps = frames.Length / rntime;

                if (fps < 45)
                    retVal = 30;
                else if (fps < 90)
                    retVal = 60;
                else if (fps < 180)
                    retVal = 120;
                else
                    retVal = 240;
            }

            return retVal;
        }

        /// <summary>
        /// Reports IRVIDEO for every instance, whatever the source file contains.
        /// </summary>
        public FILE_TYPE GetFileType()
        {
            return FILE_TYPE.IRVIDEO;
        }

        public string GetMovieFileName()
        {
            return _tmpAVIFile.Filename;
        }

        /// <summary>
        /// Builds frame data from synthetic pixels rather than from the file. The index is scaled
        /// by _maxFrameIndex, so frame 50 of 100 passes 0.5 and shifts the generated pattern's
        /// phase by 50 radians.
        /// </summary>
        public IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {
            GeminiSingleFrameData singleFrame = GeminiSingleFrameData.New(Sample_CreatePData((double)frameIndex / (double)_maxFrameIndex), null);

            return singleFrame.GetIRDataFrameForSingleFrame(frameIndex);
        }
        /// <summary>
        /// Returns the VL image metadata from the frame's dataset, or null when the frame has no
        /// dataset or the entry is another type. The dataset must contain the key returned by
        /// ZipFileLoader.GetKeyFor, because the indexer is used directly.
        /// </summary>
        public VL_IMAGE_METADATA_VGPB GetControlImageMetaDataForSingleFrame(int frameIndex)
        {
            VL_IMAGE_METADATA_VGPB controlMetaData = null;
            Dictionary<string, object> dictionaryBuffers = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, _sourceData);

            if (dictionaryBuffers != null)
            {
                controlMetaData = dictionaryBuffers[ZipFileLoader.GetKeyFor(@"VLImageInfo")] as VL_IMAGE_METADATA_VGPB;
            }

            return controlMetaData;
        }

        /// <summary>
        /// Generates a 320x240 synthetic frame of 16-bit values and serializes it big-endian,
        /// followed by 320 zero ushort values. The pattern is radial ripples: one quadrant is
        /// computed and mirrored into the other three. frameIndexScaled times 100 shifts the phase,
        /// so successive scaled indices animate the ripples.
        /// </summary>
        public static byte[] Sample_CreatePData(double frameIndexScaled)
        {
            int width = 320;
            int height = 240;

            int tickCount = Environment.TickCount;

            MemoryStream ms = new MemoryStream();
            EndianBinaryWriter bw = new EndianBinaryWriter(ms);

            // The array is indexed [x, y]: dimension 0 holds the 320 columns and dimension 1 the
            // 240 rows. That is why qxMaxPixel holds the row count and tyMaxPixel the column
            // count.
            ushort[,] pixelData = new ushort[width, height];
            int pixel;

            double minColorDepthRequirement = 100;
            double qxMaxPixel = pixelData.GetLength(1);
            double tyMaxPixel = pixelData.GetLength(0);
            double frequencyExpand = 3;
            double radialPeriod = Math.PI * 2.0;
            // Phase offset in radians added inside the sine, for example 50 for a scaled index of
            // 0.5.
            double radialFrameMove = frameIndexScaled * 100;
            int pluginVisibleScheme = 3;
            if (pluginVisibleScheme == 2)
            {
                #region classic mathematical sinc function
                for (int v = 0; v < pixelData.GetLength(1); v++)
                {
                    for (int h = 0; h < pixelData.GetLength(0); h++)
                    {
                        float hPositionCenterZero = -3 + 6.0f * ((float)h / (float)width);
                        float vPositionCenterZero = -3 + 6.0f * ((float)v / (float)height);
                        double rayCenterZero = hPositionCenterZero * hPositionCenterZero + vPositionCenterZero * vPositionCenterZero;

                        rayCenterZero += radialFrameMove;
                        pixel = (int)((Math.Sin(rayCenterZero) / rayCenterZero + 0.6) * minColorDepthRequirement);
                        pixel *= 25;
                        pixelData[h, v] = (ushort)pixel;
                    }
                }
                #endregion
            }
            #region halfwaveNL
            else if (pluginVisibleScheme == 3)
            {
                // The loops below cover the top-left 160x120 quadrant, half of each dimension, and
                // every value is written to four mirrored positions.
                int min = 10000;
                int max = -1000;
                for (int v = 0; v < qxMaxPixel / 2; v++)
                {
                    for (int qx = 0; qx < tyMaxPixel / 2; qx++)
                    {
                        // Each value is (sin(3 * 2π * r / 640 + phase) + 1) * 50 * 25, truncated,
                        // where r is the distance from the corner; results span 0 to 2500. At the
                        // corner with phase 0 the value is 1 * 50 * 25 = 1250.
                        pixel = (int)(Math.Abs((Math.Sin(frequencyExpand * (Math.Sqrt(qx * qx + v * v) / tyMaxPixel / 2) * radialPeriod + radialFrameMove) + 1) * (minColorDepthRequirement / 2)) * 25);
                        // Writing the same value to the mirrored positions keeps the image
                        // symmetric about both center lines.
                        pixelData[qx, v] = (ushort)pixel;
                        pixelData[width - qx - 1, v] = (ushort)pixel;
                        pixelData[width - qx - 1, height - v - 1] = (ushort)pixel;
                        pixelData[qx, height - v - 1] = (ushort)pixel;
                        if (pixel < min)
                        {
                            min = pixel;
                        }

                        if (pixel > max)
                        {
                            max = pixel;
                        }
                    }
                }
            }
            #endregion

            // Big-endian mode is set before any write, so the pixel array and the trailer both use
            // it.
            bw.BigEndian = true;

            bw.Write(pixelData);
            ushort feelTheseSettingsNotRelevantToSourceData = 0;
            // The trailer is 320 ushort zeros written after the pixel data.
            for (int i = 0; i < 320; i++)
            {
                bw.Write(feelTheseSettingsNotRelevantToSourceData);
            }
            byte[] bytes = ms.ToArray();

            int timeMark = Environment.TickCount;

            return bytes;
        }
    }
}
