/*
 * Describes one camera calibration range: its index, temperature limits, frame rate, resolution,
 * span limits and level/sense values. All of these are fixed at construction, because every setter
 * is private. The static Load builds an instance from a RangeLimit and a PowerInfo, converting the
 * Celsius limits to Kelvin for TminKelvin and TmaxKelvin while keeping the Celsius values for the
 * calibration and display ranges. GetDisplayLabel turns the Kelvin limits back into the caller's
 * unit to make a one-line label.
 */
using System;
using System.Drawing;
using static Selmetra.Thermography.IRAccess.McLaren.McLarenWrapper.Helper;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.Streaming
{
	public class McLaren_CalibrationRangeInfo : McLaren_CalibrationRangeInfo_Interface, CalibrationRangeInfo_Interface
	{
		public int	CalibRangeIndex		{ get; private set; }
		public double TminKelvin		{ get; private set; }
		public double TmaxKelvin		{ get; private set; }
		public double ApertureIndex		{ get; private set; }
		public string Description		{ get; private set; }
		public Size	 Resolution			{ get; private set; }
		public int	FramesPerSecond		{ get; private set; }
		public double CalRange_MinC		{ get; private set; }
		public double CalRange_MaxC		{ get; private set; }
		public double DisplayRange_MinC	{ get; private set; }
		public double DisplayRange_MaxC	{ get; private set; }
		public double SpanMin			{ get; private set; }
		public double SpanMax			{ get; private set; }
		public double Sense				{ get; private set; }
		public double Level				{ get; private set; }

		/// <summary>
		/// Builds "N (min..max) @ fps" with N one-based and both limits rounded to whole numbers by
		/// F0; for example, CalibRangeIndex 0 with converted limits 20.4 and 119.6 at 30 fps gives
		/// "1 (20..120) @ 30".
		/// </summary>
		public string GetDisplayLabel(TemperatureUnit units)
		{
			double temp1 = TemperatureMath.ConvertTemperatureUnits(TminKelvin, TemperatureUnit.Kelvin, units);
			double temp2 = TemperatureMath.ConvertTemperatureUnits(TmaxKelvin, TemperatureUnit.Kelvin, units);
			return ((1 + CalibRangeIndex).ToString("0") + " (" + temp1.ToString("F0") + ".." + temp2.ToString("F0") + ")") + " @ " + FramesPerSecond.ToString();
		}

		public McLaren_CalibrationRangeInfo(
			int index
			, double minKelvin
			, double maxKelvin
			, int fps
			, Size resolution
			, double rangeMinC
			, double rangeMaxC
			, double spanMin
			, double spanMax
			, double level
			, double sense
			)
		{
			CalibRangeIndex = index;
			TminKelvin = minKelvin;
			TmaxKelvin = maxKelvin;
			// Aperture index and description are not taken from the arguments and stay 0 and
			// empty, since nothing outside the class can set them.
			ApertureIndex = 0.0;
			Description = string.Empty;
			FramesPerSecond = fps;
			Resolution = resolution;
			CalRange_MinC = rangeMinC;
			CalRange_MaxC = rangeMaxC;
			// The display range starts out equal to the calibration range.
			DisplayRange_MinC = rangeMinC;
			DisplayRange_MaxC = rangeMaxC;
			SpanMin = spanMin;
			SpanMax = spanMax;
			Level = level;
			Sense = sense;
		}

		/*==============================**
		** ======== STATIC REGION ======**
		**==============================*/
		public static Selmetra.Thermography.IRAccess.Streaming.McLaren_CalibrationRangeInfo_Interface Load(
			int fps
			, RangeLimit rangeLimit
			, PowerInfo powerInfo)
		{
			// The Celsius limits are used twice: converted to Kelvin for the Kelvin properties,
			// and as given for CalRange_MinC and CalRange_MaxC.
			return new McLaren_CalibrationRangeInfo(
				rangeLimit.Range
				, TemperatureMath.ConvertTemperatureUnits(rangeLimit.LowerLimitCelsius, TemperatureUnit.Celsius, TemperatureUnit.Kelvin)
				, TemperatureMath.ConvertTemperatureUnits(rangeLimit.UpperLimitCelsius, TemperatureUnit.Celsius, TemperatureUnit.Kelvin)
				, fps
				, powerInfo.Resolution
				, rangeLimit.LowerLimitCelsius
				, rangeLimit.UpperLimitCelsius
				, rangeLimit.SpanLowerLimit
				, rangeLimit.SpanUpperLimit
				, powerInfo.Level
				, powerInfo.Sense
				);
		}
	}
}
