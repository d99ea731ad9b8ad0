/*
 * Wraps an ordinary raster image, which has no thermal data, as an IsiImage so it can be shown
 * next to infrared images. LoadImage puts the image in MainImage, and RenderMe draws it through
 * the base class only once that is set. Most IImageInfo members return fixed placeholders (null,
 * empty strings, false, -1 or NaN), and their setters throw the value away. Assigning
 * LoadableObject ignores the value and raises DirtyChanged and then ImageInfoChanged, so listeners
 * reload their view of this object.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.SmartView.Components;

namespace Selmetra.Thermography.SmartView.VisibleLightPlugIn
{
    public class VisibleLightImage : IsiImage, IImageInfo, IRLoadable, IDisposable
    {
        #region IsiImage overrides

        /// <summary>
        /// Returns a new, empty instance of this exact type; it carries no image until one is
        /// loaded or copied in.
        /// </summary>
        public override IsiImage NewTypeOfThis()
        {
            return new VisibleLightImage();
        }

        #region Clone and copying

        /// <summary>
        /// Adds no state of its own to the copy, so a copy gets only what the base class copies;
        /// subclasses that hold extra data call this first and then copy their own fields.
        /// </summary>
        public override void CopyPropertiesTo(IsiImage newImage, bool showProgressBar)
        {
            base.CopyPropertiesTo(newImage, showProgressBar);
        }

        #endregion //Clone and copying

        #region Events
        public event EventHandler DirtyChanged;
        #endregion // Events
        #region Loaded image

        /// <summary>
        /// The getter returns the object itself, so the loaded data and the loader are one
        /// instance.
        /// </summary>
        public override IRLoadable LoadableObject
        {
            get { return this; }  //this is itself a loadable object; this is how it happens.
            // The assigned value is never stored; setting the property only acts as a trigger to
            // notify listeners.
            set
            {
                // DirtyChanged is raised before ImageInfoChanged, and ImageInfoTypes.All tells
                // listeners that every info field may have changed.
                DirtyChanged?.Invoke(this, new EventArgs());
                ImageInfoChanged?.Invoke(this, new ImageInfoChangedEventArgs(ImageInfoTypes.All));
            }
        }

        /// <summary>
        /// Always false, since nothing here can be edited or saved.
        /// </summary>
        public override bool Dirty
        {
            get
            {
                return false;
            }
        }

        public Icon DocumentIcon
        {
            get { return null; }
        }

        /// <summary>
        /// Only assigns the given image to MainImage; the logger and the progress flag are not
        /// used.
        /// </summary>
        public void LoadImage(Image img, IDebuggingLogger log, bool showProgressBar)
        {
            this.MainImage = img;
        }
        #endregion //Loaded image

        #region Image information
        public event ImageInfoChangedEventHandler ImageInfoChanged;
        #region IImageInfo methods

        string IImageInfo.FileName { get { return string.Empty; } }
        /// <summary>
        /// Reads the clock on every call, so this is the time of the query rather than a capture
        /// time, and two reads give different values.
        /// </summary>
        public DateTime ImageTime { [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.DateTime.ToString")] get { return DateTime.Now; } }
        public Emissivity Emissivity { get { return null; } }
        public string GetFormattedEmissivity()
        {
            return string.Empty;
        }
        public Temperature BackgroundTemp { get { return null; } }
        public string GetFormattedBackgroundTemp(TemperatureUnit unit)
        {
            return string.Empty;
        }
        public Transmission Transmission { get { return null; } }
        public HumidityCompensation HumidityCompensation { get { return null; } }
        public TemperatureRange TempRange { get { return null; } }
        public string GetFormattedTempRange(TemperatureUnit unit)
        {
            return string.Empty;
        }
        public Temperature AverageTemp { get { return null; } }
        public string GetFormattedAverageTemp(TemperatureUnit unit)
        {
            return string.Empty;
        }
        public string Model { get { return string.Empty; } }
        /// <summary>
        /// A zero size means the image has no displayable infrared pixels.
        /// </summary>
        public Size DisplayableIRSize { get { return new Size(0, 0); } }
        public string Manufacturer { get { return string.Empty; } }
        public TemperatureRange CalRange { get { return null; } }
        public string GetFormattedCalRange(TemperatureUnit unit)
        {
            return string.Empty;
        }
        public TemperatureRange DisplayRange { get { return null; } }
        public string GetFormattedDisplayRange(TemperatureUnit unit)
        {
            return string.Empty;
        }
        public string CameraSerialNum { get { return string.Empty; } }
        public string LensDescription { get { return string.Empty; } }
        public string LensSerialNum { get { return string.Empty; } }
        /// <summary>
        /// Returns Unknown because no lens information exists.
        /// </summary>
        public IRLens_Type LensType { get { return IRLens_Type.Unknown; } }
        public Version DspVersion { get { return null; } }
        public string DspVersionLabel { get { return null; } }
        public Version OcaVersion { get { return null; } }
        /// <summary>
        /// These setters accept a value and discard it, so reading it back always gives an empty
        /// string.
        /// </summary>
        public string Comments { get { return string.Empty; } set { } }
        public string Severity { get { return string.Empty; } set { } }
        public string ImageHeader { get { return string.Empty; } set { } }
        public string GraphConfiguration { get { return string.Empty; } set { } }
        public bool GetCompassReadingValid(int frameIndex)
        {
            return false;
        }

        /// <summary>
        /// -1 is returned as a sentinel, and GetCompassReadingValid is always false, so callers
        /// that check validity first never use it.
        /// </summary>
        public double GetCompassBearing(int frameIndex)
        {
            return -1d;
        }

        public double GetCompassPitch(int frameIndex)
        {
            return -1d;
        }

        public string GetCompassBearingString(int frameIndex)
        {
            return null;
        }

        public string GetCompassPitchString(int frameIndex)
        {
            return null;
        }

        public bool GetGPSReadingValid(int frameIndex)
        {
            return false;
        }

        public string GetGPSReading(int frameIndex)
        {
            return string.Empty;
        }

        public string GetGPSReadingString(int frameIndex)
        {
            return string.Empty;
        }

        public double GetAirTemperature()
        {
            return -1d;
        }

        /// <summary>
        /// The given value is ignored, and -1 is returned just as the matching getter returns it.
        /// </summary>
        public double SetAirTemperature(double value)
        {
            return -1d;
        }

        public string GetAirTemperatureString()
        {
            return string.Empty;
        }

        public double GetRelativeHumidity()
        {
            return -1d;
        }

        public double SetRelativeHumidity(double value)
        {
            return -1d;
        }

        public string GetRelativeHumidityString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Dewpoint uses NaN, while air temperature and humidity use -1, so callers must test each
        /// one with its own sentinel.
        /// </summary>
        public double GetDewpoint()
        {
            return double.NaN;
        }

        public bool GetDistanceMeasurementValid(int frameIndex)
        {
            return false;
        }

        public double GetDistanceMeasurementInMillimeters(int frameIndex)
        {
            return Double.NaN;
        }

        public string GetDistanceMeasurementInMillimetersString(int frameIndex, MeasurementUnitSystem? units)
        {
            return string.Empty;
        }

        public string GetAssetTagString(int frameIndex)
        {
            return string.Empty;
        }

        public string GetAssetFlagString(int frameIndex)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns null rather than empty, so no key ever counts as set, and SetPresentationSetting
        /// below stores nothing.
        /// </summary>
        public string GetPresentationSetting(string key)
        {
            return null;
        }

        public void SetPresentationSetting(string key, string value)
        {
        }
        #endregion //IImageInfo methods
        #endregion //Image information

        #region Rendering
        protected override void RenderMe(Graphics g, System.Drawing.Rectangle rectParent, Size topLevelDrawingSurfaceSize, bool forPrinting,
           IsiImage parentImage)
        {
            // With no MainImage, nothing is drawn at all, so the base renderer is never handed a
            // missing image.
            if (MainImage != null)
            {
                // The interpolation mode is set before the base draws, so any scaling to
                // rectParent is bicubic; the mode stays set on g after this returns.
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                base.RenderMe(g, rectParent, topLevelDrawingSurfaceSize, forPrinting, parentImage);
            }
        }
        #endregion // Rendering
        #endregion // IsiImage Overrides
        #region IIsiImageFile members
        public IRFile_Base File { get { return null; } }
        /// <summary>
        /// Only StillImage returns an object, which is this instance; File, MultiframeImage and
        /// MovieObject are null because there is no file, frame set or movie behind it.
        /// </summary>
        public object StillImage { get { return this; } }
        public object MultiframeImage { get { return null; } }
        public object MovieObject { get { return null; } }
        #endregion // IIsiImageFile members

        /// <summary>
        /// Reports the same visible-light type that the plug-in itself declares.
        /// </summary>
        public override ImageTypes ImageType { get { return ImageTypes.VISIBLE_LIGHT_IMAGE; } }
    }


}
