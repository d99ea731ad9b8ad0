using System;
using System.Collections.Generic;

using System.Drawing;
using System.Drawing.Imaging;

using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
	/// <summary>
	/// GetControlImageBitmap is a delegate used to return a Control Image (what the
	/// camera view screen looks like and what a person would see if they were
	/// standing at the camera's position) for the given frame.
	/// </summary>
	public delegate Bitmap GetControlImageBitmap(int frameIndex);
    /// <summary>
    /// Returns the control image meta data associated with the given frame.
    /// </summary>
    public delegate VL_IMAGE_METADATA_VGPB GetControlImageMetaData(int frameIndex);
    /// <summary>
    /// Returns the IR data frame for the given frame.
    /// </summary>
    public delegate IRDataFrame GetIRDataFrame(int frameIndex);

    // this interface is intended to both make testing easier and also compartmentalize
    // what we expect a filem to provide.   It has essentially all the functionality
    // BM would need to render a single frame

    /// <summary>
    /// Interface implemented by components that can provide IR data ordered in a
    /// top => bottom and left => right fashion.
    /// </summary>
    public interface IRDataFrame
    {
        int FrameIndex { get; }
        
        // native dimensions of IR image.  Will always be landscape format, regardless of
        // operator changes of FS/PIP/Single Image
        int IRDataWidth { get; }
        /// <summary>
        /// This is always in landscape order, whatever the display mode.
        /// </summary>
        int IRDataHeight { get; }

        IR_DATA_FORMAT IRDataFormat { get; }

        /// <summary>
        /// 1 for normal data and 4 for high sensitivity. Pixel values are scaled by this factor.
        /// </summary>
        int IRScaleFactor { get; }   // 1 for normal, 4 for Highsensity

		/// <summary>
		/// Emissivity the camera used when the data was captured.
		/// </summary>
		float CapturedEmissivity { get; }
		/// <summary>
		/// Background temperature the camera used when the data was captured.
		/// </summary>
		float CapturedBackgroundTempC { get; }
		/// <summary>
		/// Transmission factor the camera used when the data was captured.
		/// </summary>
		float CapturedTransmissionFactor { get; }

        /// <summary>
        /// Returns a DISTANCE_READING if available.  NULL if not.
        /// </summary>
        /// <value>
        /// DISTANCE_READING if available, NULL if not.
        /// </value>
        DISTANCE_READING DistanceReading { get; }

        /// <summary>
        /// Returns the Camera Palette Min/Max handling to use for this IR frame.
        /// </summary>
        FRAME_PALETTESCALE_RANGE CameraPaletteScaling { get; }

        // data as either jagged array or rectangular
        int[,] PixelData { get; }
        /// <summary>
        /// The same data as PixelData, held as an array of rows.
        /// </summary>
        int[][] PixelData_Jagged { get; }

        // Data at a specific point, relative to the IR data dimensions
        // Not range-checked.  That is, the caller must assure that the value
        // of 'index' is within the dimensions of the IR image data.
        int GetPixelValue(System.Drawing.Point index);

		/// <summary>
		/// The cal range index to be used with this frame.
		/// </summary>
		int CalRangeIndex { get; }

		/// <summary>
		/// PDataSettings associted with this frame for markers.
		/// </summary>
		MarkerStatistics MarkerStats { get; }

		/// <summary>
		/// Compute PDataStatistics over a region. Int value - not temperature.
		/// </summary>
		/// <param name="region">Region to compute PDataStatistics</param>
		/// <returns>data statistic over a region</returns>
		MarkerStatistics ComputeStats(Rectangle region);
	}

    /// <summary>
    /// Interface implemented by components that can return energy-based
    /// IR data.  
    /// </summary>
    public interface ImageEnergySource : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Energy methods report the scale factor and calibration range of the returned data
        /// through out parameters, so callers can interpret the values.
        /// </summary>
        IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex);
        /// <summary>
        /// When scaledToPIPDimensions is true, the grid is sized to the PIP view rather than the
        /// native IR size.
        /// </summary>
        int[,] GetEnergyValues(int frameIndex, bool scaledToPIPDimensions, out int irScaleFactor, out int calRangeIndex);
        int[,] GetEnergyValues(int frameIndex, Rectangle region, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex);
        int GetEnergyValue(int frameIndex, Point p, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex);

        /// <summary>
        /// Returns false when no minimum or maximum is available for the frame.
        /// </summary>
        bool GetMinMax(int frameIndex, out int minFrameValue, out int maxFrameValue, out int calRangeIndex);
        bool GetMinMaxLocations(int frameIndex, out Point minFrameLoc, out Point maxFrameLoc);
        void NotifyEBTChanged(string propertyName);
        /// <summary>
        /// Redeclared with new. Implementations must raise this event for subscribers on the
        /// interface to be notified.
        /// </summary>
        new event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

	
	/// <summary>
	/// Per-pixel values (temperatures or normalized power) that the colour engine maps to colours.
	/// </summary>
	public interface ImagePixelValueSource
	{
		float[,] GetPixelValues(int frameIndex, bool scaledToPIPDimensions, EmissivityBGTempTransmission ebtInfo);
		float[,] GetPixelValues(int frameIndex, Rectangle region, EmissivityBGTempTransmission ebtInfo);
		float GetPixelValue(int frameIndex, Point p, EmissivityBGTempTransmission ebtInfo);
		bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue);
		float[] GetEnergyToPixelValueTable(int calRangeIndex, EmissivityBGTempTransmission ebtInfo, out int minEnergy, out int maxEnergy);
	}

	/// <summary>
	/// Interface implemented by components that can provide normalized power
	/// IR data.
	/// </summary>
	public interface ImageNormalizedPowerSource : ImagePixelValueSource
	{
		float[,] GetNormalizedPowerValues(int frameIndex, bool scaledToPIPDimensions);
		float[,] GetNormalizedPowerValues(int frameIndex, Rectangle region);
		float GetNormalizedPowerValue(int frameIndex, Point p);

		bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue);

		/// <summary>
		/// Returns a lookup table over the energy range, with minEnergy and maxEnergy giving the
		/// bounds that the table indices cover.
		/// </summary>
		float[] GetEnergyToNormalizedPowerTable(int calRangeIndex, out int minEnergy, out int maxEnergy);
	}

    /// <summary>
    /// Interface implemented by components that can provide EBT-rendered temperature
    /// IR data.
    /// </summary>
    public interface ImageTemperatureSource : ImagePixelValueSource
    {
        float[,] GetTemperatureValuesCelsius(int frameIndex, bool scaledToPIPDimensions, EmissivityBGTempTransmission ebtInfo);
        float[,] GetTemperatureValuesCelsius(int frameIndex, Rectangle region, EmissivityBGTempTransmission ebtInfo);
        float GetTemperatureValueCelsius(int frameIndex, Point p, EmissivityBGTempTransmission ebtInfo);

        bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue, EmissivityBGTempTransmission ebtInfo);

        /// <summary>
        /// A lookup table from energy to Celsius, built for the given calibration range and
        /// emissivity, background and transmission. minEnergy and maxEnergy bound the table.
        /// </summary>
        float[] GetEnergyToCelsiusTemperatureTable(int calRangeIndex, EmissivityBGTempTransmission ebtInfo, out int minEnergy, out int maxEnergy);
    }
    
	/// <summary>
	/// Gemini themo provides an unlinearized energy that can be temperature and emissivity scaled.
	/// </summary>
    public interface ImageTemperatureSource_GeminiSpecific
    {
        /// <summary>
        /// ComputePMeasured and ComputeTempC convert in opposite directions for the same
        /// calibration range and emissivity, background temperature and transmission.
        /// </summary>
        int ComputePMeasured(int calRangeIndex, double tempC, double em, double bgTempC, double tr);
        double ComputeTempC(int calRangeIndex, int Pmeasured, double em, double bgTempC, double tr);
    }

    /// <summary>
    /// Common functions for when IR data frame is available
    /// </summary>
    public interface ImageEnergySource_Streaming
    {
        /// <summary>
        ///  Returns the IR segment header information.
        /// </summary>
        Streaming.StreamingHeaderHandler.StreamingHeader GetIRHeader(int frameIndex);
    }

    /// <summary>
    /// Common functions for when IR data frame is available
    /// </summary>
    public interface ImageEnergySource_Phantom
    {
        /// <summary>
        /// Returns an IR_DATA_HEADER segment header information.
        /// </summary>
        Phantom.PhantomWrapper.VC_IRB_IRDATA_HEADER GetIrbIRHeader(int frameIndex);
    }

    /// <summary>
    /// Takes live Phantom frames into the frame store.
    /// </summary>
    public interface ImageEnergySink_Phantom
    {
        bool AddFrame(IRDataFrame_Phantom frame);
    }

    /// <summary>
    /// Called before a component's state is serialized.
    /// </summary>
    internal interface SerializationControl
    {
        void PrepareForSerialization();
    }

	/// <summary>
    /// A LargeFilem contains image data that can be loaded in a single frame, but for output purposes
    /// can contain multiple frames like a movie.  For example, in an isotherm GIF, the visible image and
    /// the isotherm annotation are combined in a single image.  A filem may contain many different images
    /// like this.  Thus, a filem is defined as a file that will contain one or more imaging formats per frame.
    /// </summary>
    public interface SingleFrameDataProvider
    {
        IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex);
    }

    internal interface StateSerialization
    {
        /// <summary>
        /// Keys are state names and values are the state items.
        /// </summary>
        Dictionary<string, object> State { get; }
    }

    public interface VisibleDataFrame
    {
        int FrameIndex { get; }
        int VisibleDataWidth { get; }
        int VisibleDataHeight { get; }
        /// <summary>
        /// Reuses the IR data format enum to describe the visible data.
        /// </summary>
        IR_DATA_FORMAT VisibleDataFormat { get; }
        int[,] PixelData { get; }
        Bitmap GetBitmap();
    }

    public interface IPrivatePropertiesContainer2 : IPrivatePropertiesContainer
    {
        /// <summary>
        /// Properties are identified by string key, and their values are also strings.
        /// </summary>
        string GetPrivateProperty(string propertyIdentifier);
        void SetPrivateProperty(string propertyIdentifier, string propertyValue);
        void DeletePrivateProperty(string propertyIdentifier);
    }
}
