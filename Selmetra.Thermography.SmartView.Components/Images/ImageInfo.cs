using System;
using System.Drawing;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>Which part of an image's information changed.</summary>
    [Flags]
    public enum ImageInfoTypes
    {
        None = 0,
        Comments = 0x0001,
        Severity = 0x0002,
        ImageHeader = 0x0004,
        GraphConfiguration = 0x0008,
        EBTSettings = 0x0010,
        TempSettings = 0x0020,
        PaletteSettings = 0x0040,
        PresentationSettings = 0x0080,
        ImageRotation = 0x0100,
        All = 0x01FF
    }

    public class ImageInfoChangedEventArgs : EventArgs
    {
        private readonly ImageInfoTypes infoTypes;

        public ImageInfoChangedEventArgs(ImageInfoTypes infoTypes)
        {
            this.infoTypes = infoTypes;
        }

        public ImageInfoTypes InfoTypes
        {
            get { return infoTypes; }
        }
    }

    public delegate void ImageInfoChangedEventHandler(object sender, ImageInfoChangedEventArgs e);

    /// <summary>
    /// The information shown about an image (info window, reports): capture data, camera, ranges
    /// and the texts the user attaches.
    /// </summary>
    public interface IImageInfo
    {
        event ImageInfoChangedEventHandler ImageInfoChanged;

        string FileName { get; }
        DateTime ImageTime { get; }
        Emissivity Emissivity { get; }
        string GetFormattedEmissivity();
        Temperature BackgroundTemp { get; }
        string GetFormattedBackgroundTemp(TemperatureUnit unit);
        Transmission Transmission { get; }
        HumidityCompensation HumidityCompensation { get; }
        TemperatureRange TempRange { get; }
        string GetFormattedTempRange(TemperatureUnit unit);
        Temperature AverageTemp { get; }
        string GetFormattedAverageTemp(TemperatureUnit unit);
        string Model { get; }
        Size DisplayableIRSize { get; }
        string Manufacturer { get; }
        TemperatureRange CalRange { get; }
        string GetFormattedCalRange(TemperatureUnit unit);
        TemperatureRange DisplayRange { get; }
        string GetFormattedDisplayRange(TemperatureUnit unit);
        string CameraSerialNum { get; }
        string LensDescription { get; }
        string LensSerialNum { get; }
        IRLens_Type LensType { get; }
        Version DspVersion { get; }
        string DspVersionLabel { get; }
        Version OcaVersion { get; }
        string Comments { get; set; }
        string Severity { get; set; }
        string ImageHeader { get; set; }
        string GraphConfiguration { get; set; }
        bool GetCompassReadingValid(int frameIndex);
        double GetCompassBearing(int frameIndex);
        double GetCompassPitch(int frameIndex);
        string GetCompassBearingString(int frameIndex);
        string GetCompassPitchString(int frameIndex);
        bool GetGPSReadingValid(int frameIndex);
        string GetGPSReading(int frameIndex);
        string GetGPSReadingString(int frameIndex);
        double GetAirTemperature();
        double SetAirTemperature(double value);
        string GetAirTemperatureString();
        double GetRelativeHumidity();
        double SetRelativeHumidity(double value);
        string GetRelativeHumidityString();
        double GetDewpoint();
        bool GetDistanceMeasurementValid(int frameIndex);
        double GetDistanceMeasurementInMillimeters(int frameIndex);
        string GetDistanceMeasurementInMillimetersString(int frameIndex, MeasurementUnitSystem? units);
        string GetAssetTagString(int frameIndex);
        string GetAssetFlagString(int frameIndex);
        string GetPresentationSetting(string key);
        void SetPresentationSetting(string key, string value);
    }

    /// <summary>
    /// An image that stands for a file: the host saves it, asks whether it changed and shows its icon.
    /// </summary>
    public interface IIsiImageFile
    {
        event EventHandler DirtyChanged;
        string FileName { get; }
        string FileFilter { get; }
        void OpenFile(string fileNameToOpen, IDebuggingLogger log, bool showProgressBar);
        void SaveFile(IDebuggingLogger log, bool showProgressBar);
        void SaveFileAs(string newFileName, IDebuggingLogger log, bool showProgressBar);
        bool Dirty { get; }
        Icon DocumentIcon { get; }
    }

    /// <summary>Lens fitted when the image was taken.</summary>
    public enum IRLens_Type
    {
        Unknown = 0,
        None,
        Lens20Degree,
        Lens45Degree,
        Lens24Degree,
        Lens24DegreeT,
        LensD45,
        MacroLens,
        IRw,
        Rugd,
        Prima
    }
}
