using System;
using System.Collections.Generic;
using System.Drawing;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>An image that combines an infrared and a visible-light picture.</summary>
    public interface IFusion
    {
        /// <summary>Opacity of the infrared picture over the visible one, 0..255.</summary>
        int Alpha { get; set; }
        FusionDisplayMode DisplayMode { get; set; }
        bool SupportsFusion { get; }
        Image GetInfraredImage();
        int GetVLReferenceImageCount();
        /// <summary>
        /// Visible-light picture number index (0 = the main one) at the requested size ((-1, -1) for
        /// its own size), cut as size says.
        /// </summary>
        Image GetVisibleLightImage(Size requestedEnvelope, CropSize size, int index);
    }

    /// <summary>How a fused image must be shown.</summary>
    public interface FusionImageDrawingAttributes
    {
        bool IsPIPModeRequired { get; }
        bool IsFSModeRequired { get; }
    }

    /// <summary>An image with temperatures per pixel.</summary>
    public interface IRadiometric
    {
        /// <summary>Where the radiometric (infrared) pixels are in the main picture.</summary>
        Rectangle RadiometricArea { get; }
        Point ColdPoint { get; }
        Point HotPoint { get; }
        TemperatureRange AccurateRange { get; }
        TemperatureRange ApproximateRange { get; }
        TemperatureRange CalculationsRange { get; }
        Temperature GetSensorTemperature(int frameIndex, int x, int y);
        Temperature GetTemperature(int frameIndex, int x, int y);
        /// <summary>The colour the pixel is shown in.</summary>
        Color GetColor(int frameIndex, int x, int y);
        IEnumerable<SensorTemperaturePoint> GetAllSensorTemperatures(int frameIndex, out Size sensorSize);
        /// <summary>The pixels a marker covers, with their temperatures.</summary>
        IEnumerable<SensorTemperaturePoint> GetAllSensorTemperatures(int frameIndex, MarkerRadiometric marker, out Size sensorSize);
    }

    /// <summary>An image whose colours come from a palette that maps temperatures.</summary>
    public interface IRadiometricPalette
    {
        /// <summary>The palette settings the image is coloured with.</summary>
        Palette Palette { get; }
        bool UltraContrastRequired { get; }
        /// <summary>Whether the palette span stays fixed instead of following the image.</summary>
        bool IsFixedImage { get; set; }
        TemperatureRange AutoScaleRange { get; }
        PaletteColorScheme ColorScheme { get; set; }
        /// <summary>The schemes the camera allows, by scheme key.</summary>
        Dictionary<int, PaletteColorScheme> AllowedColorSchemes { get; }
        Image GetPaletteScaleImage(TemperatureUnit unit);
        Image GetPaletteScaleImage(TemperatureUnit unit, Size sz);
    }

    /// <summary>An image with a palette but no temperatures.</summary>
    public interface ISimplePalette
    {
        Image GetPaletteScaleImage();
    }

    /// <summary>A colour scheme of a palette, as offered for choice.</summary>
    public struct PaletteColorScheme
    {
        public int key;
        public string title;
        public Image paletteColorsImage;
        public Color standardSatLowColor;
        public Color standardSatHighColor;
    }

    /// <summary>An image that carries measurement markers.</summary>
    public interface IMarkers
    {
        event EventHandler MarkerAdded;
        event EventHandler MarkerModified;
        event EventHandler MarkerRemoved;
        event EventHandler ShowMarkersChanged;
        List<Marker> Markers { get; }
        /// <summary>The kinds of marker the image can carry (what the mouse may draw on it).</summary>
        MarkerTypes SupportedMarkerTypes { get; }
        /// <summary>Whether the markers are drawn (hides or shows them all).</summary>
        bool ShowMarkers { get; set; }
        /// <summary>The marker flagged Selected (at most one).</summary>
        Marker SelectedMarker { get; set; }
        /// <summary>Adds a marker drawn by the user; the image works out its statistics and raises MarkerAdded.</summary>
        void AddMarker(Marker marker);
        /// <summary>Removes a deleteable marker and raises MarkerRemoved.</summary>
        void RemoveMarker(Marker marker);
        List<IPointMarker> PointMarkersForReport { get; }
        List<IShapeMarker> ShapeMarkersForReport { get; }
        void SetTemperatureUnit(TemperatureUnit unit);
    }

    /// <summary>What a report and an export show of a point marker.</summary>
    public interface IPointMarker
    {
        string Name { get; }
        string AnnotationText { get; }
        string EmissivityDisplayString { get; }
        string GetBackgroundTempDisplayString(TemperatureUnit unit, bool showUnits);
        string GetTemperatureDisplayString(TemperatureUnit unit, bool showUnits);
    }

    /// <summary>What a report and an export show of an area or line marker.</summary>
    public interface IShapeMarker
    {
        string Name { get; }
        string AnnotationText { get; }
        string EmissivityDisplayString { get; }
        string StdevDisplayString(TemperatureUnit unit);
        string GetBackgroundTempDisplayString(TemperatureUnit unit, bool showUnits);
        string GetMinTempDisplayString(TemperatureUnit unit, bool showUnits);
        string GetMaxTempDisplayString(TemperatureUnit unit, bool showUnits);
        string GetAvgTempDisplayString(TemperatureUnit unit, bool showUnits);
    }

    /// <summary>The emissivity and transmission correction of an image.</summary>
    public interface IEmissivity
    {
        Emissivity Emissivity { get; }
        Transmission Transmission { get; }
    }

    /// <summary>An image with reference images attached.</summary>
    public interface IReferenceImagesContainer
    {
        List<IReferenceImage> InfraredReferenceImages { get; }
        List<IReferenceImage> VisibleReferenceImages { get; }
        /// <summary>Attaches a reference image (infrared or visible); the image stores it.</summary>
        void Add(bool isIR, IReferenceImage referenceImage);
        void Remove(bool isIR, IReferenceImage referenceImage);
    }

    /// <summary>What an image can do beyond the base class.</summary>
    public interface ICapabilities
    {
        bool AreAudioAnnotationsSupported { get; }
        bool PixelFieldIsExportable { get; }
        bool SupportsRotation { get; }
    }

    /// <summary>Raw sensor temperatures of an image.</summary>
    public interface IRSensorBulkData
    {
        /// <summary>Temperatures [C] row by row; sensorAreaSize returns the sensor size. Null when the frame has none.</summary>
        double[] GetOriginalSensorPixelTemperatures(int frameIndex, ref Size sensorAreaSize);
        /// <summary>Temperatures [C] of the sensor data expanded to the displayed size.</summary>
        double[] GetExpandedSensorPixelTemperatures(int frameIndex, ref Size sensorAreaSize);
        /// <summary>Colours (ARGB) of the sensor data expanded to the displayed size.</summary>
        uint[] GetExpandedSensorPixelColors(int frameIndex, ref Size sensorAreaSize);
    }
}

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>An image whose visible light can be shifted against the infrared picture.</summary>
    public interface IFusion2
    {
        bool SupportsParallaxAdjustment { get; }
        /// <summary>Shift of the visible picture against the infrared one, in visible-light pixels.</summary>
        Point ImageOffset { get; set; }
        /// <summary>The shift one step in the direction makes.</summary>
        Point GetImageOffsetDelta(FusionAdjustmentDirection direction);
        /// <summary>Back to the shift the camera stored.</summary>
        void ResetImageOffset();
    }

    /// <summary>What the histogram view shows of an image's temperatures, and how.</summary>
    public interface IHistogram
    {
        IRadiometricPalette Palette { get; }
        TemperatureRange CalRange { get; }
        TemperatureRange DisplayRange { get; }
        TemperatureRange TempRange { get; }
        XAxisRangeMode XAxisRangeMode { get; set; }
        TemperatureRange XAxisRange { get; set; }
        BinCountMode BinCountMode { get; set; }
        int BinCount { get; set; }
        bool ShowXAxis { get; set; }
        bool ShowUnits { get; set; }
        YAxisRangeMode YAxisRangeMode { get; set; }
        int YAxisMin { get; set; }
        int YAxisMax { get; set; }
        YTickCountMode YTickCountMode { get; set; }
        int YTickCount { get; set; }
        bool ShowYAxis { get; set; }
        HistogramColorMode HistogramColorMode { get; set; }
        Color BarColor { get; set; }
        Color BarBorderColor { get; set; }
        Color BackColor { get; set; }
        /// <summary>The temperatures of one frame, in unit.</summary>
        double[] GetValues(int frameIndex, TemperatureUnit unit);
        Image GetHistogramImage(int frameIndex, TemperatureUnit unit);
        Image GetHistogramImage(int frameIndex, TemperatureUnit unit, Size size);
    }

    public enum XAxisRangeMode { AUTO }
    public enum YAxisRangeMode { AUTO }
    public enum BinCountMode { AUTO }
    public enum YTickCountMode { AUTO }
    public enum HistogramColorMode { DEFAULT }

    /// <summary>An image that can carry a voice note (a WAVE recording), as the audio-annotation control uses it.</summary>
    public interface IAudioAnnotationContainer
    {
        bool HasAudioAnnotation { get; }
        /// <summary>Length of the note in milliseconds (-1 without one).</summary>
        int DurationMs { get; }
        /// <summary>The note's sound; the caller disposes it.</summary>
        Selmetra.Thermography.AudioLib.AudioDataStream AudioAnnotationStream { get; }
        /// <summary>A player that can play the note's format.</summary>
        Selmetra.Thermography.AudioLib.AudioPlayer CreateAudioAnnotationPlayer();
        /// <summary>The file name an exported note gets ("image name.wav").</summary>
        string DefaultAudioAnnotationExportFileName { get; }
        void ImportFromAudioFile(string fName, bool enforceMaxAudioAnnotationLength);
        void ExportToAudioFile(string fName);
        void DropAudioAnnotation();
    }

    /// <summary>An infrared image: its picture.</summary>
    public interface IInfraredImage
    {
        Image Image { get; }
    }
}
