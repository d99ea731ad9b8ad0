using System.Drawing;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess1;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IRImage
{
	// The frame-indexed colour and temperature maps: the sensor's temperatures, in place turned
	// into ARGB colours by the image's mapper with the palette's isotherm and alarm settings
	// (IRBitmapGenerator.GenerateIRColorArray). rectOnSensor returns the area used.
	internal abstract partial class IRImageBase
	{
		public virtual MemoryBlock GetColorMapOfIRSensor(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData,
			ref Rectangle rectOnSensor, float emissivity, float bgTempC, float transmissionCorrectionCoeff)
		{
			int err = 0;
			return IRBitmapGenerator.Init(_tcMapper.GetHandle(), _irSensor.GetHandle()).GenerateIRColorArray(frameIndex, getPIPScaledData,
				ref rectOnSensor, emissivity, bgTempC, transmissionCorrectionCoeff, -1, -1, -1, 255, -1, -1, ref err);
		}
	}

	internal abstract partial class IRMovieObjectBase
	{
		public virtual MemoryBlock GetColorMapOfIRSensor(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData,
			ref Rectangle rectOnSensor, float emissivity, float bgTempC, float transmissionCorrectionCoeff)
		{
			int err = 0;
			return IRBitmapGenerator.Init(_tcMapper.GetHandle(), _irSensor.GetHandle()).GenerateIRColorArray(frameIndex, getPIPScaledData,
				ref rectOnSensor, emissivity, bgTempC, transmissionCorrectionCoeff, -1, -1, -1, 255, -1, -1, ref err);
		}

		// The sensor's temperature map of the frame (null on an error).
		public virtual MemoryBlock GetTemperatureMapOfIRSensor(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool tempsInDoubles,
			[MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, ref Rectangle rectOnSensor, float emissivity, float bgTempC,
			float transmissionCorrectionCoeff, TemperatureUnit desiredTempUnits, ref double average, ref double stdDev,
			ref int minTempArrayIndex, ref int maxTempArrayIndex)
		{
			int err = 0;
			return _irSensor.GetHandle().GetTempMap(frameIndex, tempsInDoubles, getPIPScaledData, emissivity, transmissionCorrectionCoeff,
				bgTempC, desiredTempUnits, ref rectOnSensor, ref err, ref average, ref stdDev, ref minTempArrayIndex, ref maxTempArrayIndex);
		}
	}
}
