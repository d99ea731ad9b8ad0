using System;

namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// AnnotationsData, FrameMapEntry and IConfigDataContainer interfaces are designed to become 
	/// a part of the extended (future) OpenAccess package, i.e. this is a first step towards migration 
	/// of this codebase into COM-based environment and unification of the interface with other parts 
	/// of the OA. Currently it is deployed from the existing .NET app code and is a part of the 
	/// DLL/SO/COM IRAccess.
	/// </summary>

	public interface AirTemperatureData
	{
		/// <summary>
		/// Air temperature and relative humidity apply to the whole image, while GPS and compass
		/// readings are looked up per frame.
		/// </summary>
		double GetAirTemperature();
		double SetAirTemperature(double value);
	}

	public interface GPSData
	{
		/// <summary>
		/// Check validity for a frame index before reading that frame's GPS string.
		/// </summary>
		bool GetGPSReadingValid(int frameIndex);
		String GetGPSReading(int frameIndex);
	}

	public interface RelativeHumidityData
	{
		double GetRelativeHumidity();
		double SetRelativeHumidity(double value);
	}

	public interface DistanceMeasurementData
	{
		/// <summary>
		/// The millimetre value is meaningful only while DistanceMeasurementValid is true.
		/// </summary>
		bool DistanceMeasurementValid { get; }
		double DistanceMeasurementInMillimeters { get; }
	}

	public interface CompassData
	{
		/// <summary>
		/// Check validity for the frame before reading its bearing or pitch.
		/// </summary>
		bool GetCompassReadingValid(int frameIndex);
		Double GetCompassBearing(int frameIndex);
		Double GetCompassPitch(int frameIndex);
	}
}
