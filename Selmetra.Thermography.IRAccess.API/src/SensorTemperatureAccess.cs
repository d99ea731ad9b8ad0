using System.Drawing;
using Selmetra.Thermography.LibSupport;

namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// Per-frame temperature and colour maps of an area of the IR sensor.
	/// </summary>
	public interface SensorTemperatureAccess
	{
		IDisposableDataBlock GetTempMapOfIRSensor3Ex(int frameIndex, bool tempsInDoubles, bool getPIPScaledData, Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex);
		IDisposableDataBlock GetColorMapOfIRSensor3Ex(int frameIndex, bool getPIPScaledData, Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius);
	}
}
