/*
 * Abstract base for infrared sensor models: it holds the sensor size, the radiometry settings and
 * cached conversion parameters, and builds shared queries on top of abstract per-sensor
 * operations. Min and max queries scan the whole sensor rectangle with DetermineMinMaxOfArea. The
 * resulting linear pixel index is then turned into a point, or into a temperature through
 * GetTempCByIndex. The shorter GetTempMap overloads fill in emissivity, background temperature and
 * the transmission coefficient, then forward to the abstract full overload. Pixels are indexed row
 * by row, so index = width * y + x. Derived classes must set the dimensions and _radiometryInfo,
 * because the constructor leaves them at zero and null.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IRImage
{
	internal abstract class IRSensor : IDisposable
	{
		/// <summary>
		/// Stays zero until a derived class sets it; GetMinTempLocation and GetMaxTempLocation
		/// divide by it, so a zero width throws DivideByZeroException.
		/// </summary>
		protected int _sensorWidth;

		protected int _sensorHeight;

		/// <summary>
		/// This and the next two fields are stored alongside _tempConversionTableCookie; the base
		/// class only zeroes them and never reads them.
		/// </summary>
		protected float _tempConversionTableEmissivity;

		protected float _tempConversionTableTransmissionCoefficient;

		protected float _tempConversionTableBgTempC;

		/// <summary>
		/// Null after construction and after Dispose(true); GetEmissivity and GetBgTempC
		/// dereference it without a check, so they fail while it is null.
		/// </summary>
		protected IRadiometryInfo _radiometryInfo;

		/// <summary>
		/// Readonly and created once in the constructor, so every instance keeps the same cookie
		/// object for its whole life.
		/// </summary>
		protected readonly CachedBufferCookie _tempConversionTableCookie;

		public virtual Rectangle GetSensorRect()
		{
			return new Rectangle(0, 0, _sensorWidth, _sensorHeight);
		}

		public abstract IR_SENSOR_DATA_TYPE GetIRSensorDataType();

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool GetIRSensorDataRadiometric()
		{
			return true;
		}

		public abstract float GetMinCalibratedTempC(int selectedRange);

		public abstract float GetMaxCalibratedTempC(int selectedRange);

		public abstract float GetMinDisplayTempC(int selectedRange);

		public abstract float GetMaxDisplayTempC(int selectedRange);

		public abstract float GetBackgroundTemp_MinTempC(int selectedRange);

		public abstract float GetBackgroundTemp_MaxTempC(int selectedRange);

		public abstract int GetLowestPossibleSensorValue(int selectedRange);

		public abstract int GetHighestPossibleSensorValue(int selectedRange);

		/// <summary>
		/// Callers in this class read minValueIdx and maxValueIdx as linear indices into the full
		/// sensor and ignore the returned code.
		/// </summary>
		protected abstract int DetermineMinMaxOfArea(int frameIndex, Rectangle sensorArea, ref int minValueIdx, ref int maxValueIdx);

		public abstract void SetTransmissionCorrectionCoeff(float transmissionCorrectionCoeff);

		public abstract float GetTransmissionCorrectionCoeff();

		public abstract int GetTempCByIndex(int frameIndex, int idx, ref float tempC);

		public abstract int GetTempC(int frameIndex, Point pt, float em, float transmissionCoeff, float bgTempC, ref float tempC);

		public abstract MemoryBlock GetTempMap(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool tempInDoubles, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, float em, float transmissionCoeff, float bgTempC, TemperatureUnit desiredTempUnits, ref Rectangle areaOfInterest, ref int err, ref double average, ref double stdDev, ref int minTempArrayIndex, ref int maxTempArrayIndex);

		public abstract int ConvertSensorValue2TempC(int frameIndex, float sensorValue, float em, float bgTempC, float transmissionCoeff, ref float tempC);

		public abstract int ConvertTempC2SensorValue(int frameIndex, float tempC, float em, float bgTempC, float transmissionCoeff, ref float sensorValue);

		public abstract MemoryBlock GetPixelDataMap(int frameIndex, int valueByteAlignment, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, ref Rectangle areaOfInterest, float em, float bgTempC, float transmissionCoeff, ref int err);

		public abstract MemoryBlock GetPixelDataMap(int frameIndex, int valueByteAlignment, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, ref Rectangle areaOfInterest, ref int err);

		public abstract int GetMovieTimeOffsetInMilliseconds(int frameIndex);

		protected abstract int MIN_SENSOR_VALUE();

		protected abstract int MAX_SENSOR_VALUE();

		protected IRSensor()
		{
			_sensorWidth = 0;
			_sensorHeight = 0;
			_tempConversionTableEmissivity = 0f;
			_tempConversionTableTransmissionCoefficient = 0f;
			_tempConversionTableBgTempC = 0f;
			_radiometryInfo = null;
			_tempConversionTableCookie = new CachedBufferCookie();
		}

		private void ReleaseRadiometryInfo()
		{
			_radiometryInfo = null;
		}

		public Size GetSize()
		{
			return new Size(_sensorWidth, _sensorHeight);
		}

		public int GetWidth()
		{
			return _sensorWidth;
		}

		public int GetHeight()
		{
			return _sensorHeight;
		}

		public virtual TemperatureUnit GetNativeTemperatureUnits()
		{
			return TemperatureUnit.Celsius;
		}

		public virtual CAL_RANGE_CLASSIFIER GetCalRangeClassifier(int selectedRange)
		{
			return CAL_RANGE_CLASSIFIER.NO_CALIBRATION;
		}

		public virtual float GetCalRangeMinTempC(int selectedRange)
		{
			return GetMinCalibratedTempC(selectedRange);
		}

		public virtual float GetCalRangeMaxTempC(int selectedRange)
		{
			return GetMaxCalibratedTempC(selectedRange);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsValidSensorValue(int sensorValue)
		{
			// Passes -1 as selectedRange; how that value is treated is up to the derived class.
			int lowest = GetLowestPossibleSensorValue(-1);
			int highest = GetHighestPossibleSensorValue(-1);
			bool result;
			// The range must be non-empty: if lowest is not strictly below highest, every value is
			// rejected. For example, with lowest 0 and highest 65535, values 0 through 65535
			// inclusive pass.
			if (lowest < highest && sensorValue >= lowest && sensorValue <= highest)
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public virtual Point GetMinTempLocation(int frameIndex)
		{
			// Example: with width 320 and index 650, row is 650 / 320 = 2 and x is 650 - 640 = 10,
			// giving the point (10, 2).
			int minTempIndex = GetMinTempIndex(frameIndex);
			int sensorWidth = _sensorWidth;
			int row = minTempIndex / sensorWidth;
			return new Point(minTempIndex - sensorWidth * row, row);
		}

		public virtual int GetMaxTempIndex(int frameIndex)
		{
			Rectangle sensorRect = GetSensorRect();
			int minValueIdx = default(int);
			int maxValueIdx = default(int);
			// The scan's return code is dropped, so if the scan fails the result stays at its
			// default 0, which is pixel (0, 0).
			DetermineMinMaxOfArea(frameIndex, sensorRect, ref minValueIdx, ref maxValueIdx);
			return maxValueIdx;
		}

		public virtual int GetMinTempIndex(int frameIndex)
		{
			Rectangle sensorRect = GetSensorRect();
			int minValueIdx = default(int);
			int maxValueIdx = default(int);
			// Each call runs its own full-sensor scan, so asking for both the min and the max
			// scans the frame twice.
			DetermineMinMaxOfArea(frameIndex, sensorRect, ref minValueIdx, ref maxValueIdx);
			return minValueIdx;
		}

		public virtual Point GetMaxTempLocation(int frameIndex)
		{
		    var maxTempIndex = GetMaxTempIndex(frameIndex);
			int sensorWidth = _sensorWidth;
			int row = maxTempIndex / sensorWidth;
			Point result = new Point(maxTempIndex - sensorWidth * row, row);
			return result;
		}

		public virtual int GetMinTempC(int frameIndex, ref float minTempC)
		{
			// The error code returned here comes only from GetTempCByIndex; a failed scan cannot
			// be told apart from a real minimum at index 0.
			return GetTempCByIndex(frameIndex, GetMinTempIndex(frameIndex), ref minTempC);
		}

		public virtual int GetMaxTempC(int frameIndex, ref float maxTempC)
		{
			return GetTempCByIndex(frameIndex, GetMaxTempIndex(frameIndex), ref maxTempC);
		}

		public virtual float GetEmissivity()
		{
			return _radiometryInfo.GetEmissivity();
		}

		public virtual float GetBgTempC()
		{
			return _radiometryInfo.GetBgTempC();
		}

		public virtual InterpolationScheme GetInterpolationScheme()
		{
			return InterpolationScheme.INTERP_LINEAR;
		}

		public virtual int GetTempCByXYIndex(int frameIndex, int x, int y, ref float tempC)
		{
			int pixelIndex = TranslateSensorPoint2SensorPixelIndex(x, y);
			if (pixelIndex < 0)
			{
				// Returns error code 87 and leaves tempC untouched when the point lies outside the
				// sensor.
				return 87;
			}
			return GetTempCByIndex(frameIndex, pixelIndex, ref tempC);
		}

		public virtual MemoryBlock GetTempMap(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool tempInDoubles, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, TemperatureUnit desiredTempUnits, ref Rectangle areaOfInterest, ref int err, ref double average, ref double stdDev, ref int minTempArrayIndex, ref int maxTempArrayIndex)
		{
			// Takes the current radiometry settings and the subclass's transmission coefficient,
			// so later changes to them affect each new map.
			float em = GetEmissivity();
			float bgTempC = GetBgTempC();
			float transmissionCorrectionCoeff = GetTransmissionCorrectionCoeff();
			return GetTempMap(frameIndex, tempInDoubles, getPIPScaledData, em, transmissionCorrectionCoeff, bgTempC, desiredTempUnits, ref areaOfInterest, ref err, ref average, ref stdDev, ref minTempArrayIndex, ref maxTempArrayIndex);
		}

		public virtual MemoryBlock GetTempMap(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool tempInDoubles, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, TemperatureUnit desiredTempUnits, ref int err, ref double average, ref double stdDev, ref int minTempArrayIndex, ref int maxTempArrayIndex)
		{
			// The full sensor rectangle is passed by ref, so any change the callee makes to the
			// area stays local and the caller never sees it.
			Rectangle sensorRect = GetSensorRect();
			return GetTempMap(frameIndex, tempInDoubles, getPIPScaledData, desiredTempUnits, ref sensorRect, ref err, ref average, ref stdDev, ref minTempArrayIndex, ref maxTempArrayIndex);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected bool IsValidPixelIndex(int sensorPixelIndex)
		{
			byte valid;
			if (sensorPixelIndex >= 0 && sensorPixelIndex < _sensorHeight * _sensorWidth)
			{
				valid = 1;
			}
			else
			{
				valid = 0;
			}
			return valid != 0;
		}

		protected int TranslateSensorPoint2SensorPixelIndex(int x, int y)
		{
			// Checking the bounds before computing the index keeps bad coordinates out. On a 320 x
			// 240 sensor, (10, 2) maps to 650, while (320, 0) or (0, 240) gives -1.
			if (x >= 0 && y >= 0)
			{
				int sensorWidth = _sensorWidth;
				if (x < sensorWidth)
				{
					int sensorHeight = _sensorHeight;
					if (y < sensorHeight)
					{
						int pixelIndex = sensorWidth * y + x;
						int result;
						if (pixelIndex >= 0 && pixelIndex < sensorHeight * sensorWidth)
						{
							result = pixelIndex;
						}
						else
						{
							result = -1;
						}
						return result;
					}
				}
			}
			return -1;
		}

		protected unsafe int ReadSignedSensorValue(int frameIndex, IIRSensorData sensorData, int pixelIndex)
		{
			int dataSize = default(int);
			// The size reported in dataSize is not compared with pixelIndex, so the caller must
			// pass an index that lies inside the frame.
			short* iRSensorDataPtrDirect = sensorData.GetIRSensorDataPtrDirect(frameIndex, ref dataSize);
			return iRSensorDataPtrDirect[pixelIndex];
		}

		protected unsafe int ReadUnsignedSensorValue(int frameIndex, IIRSensorData sensorData, int pixelIndex)
		{
			int dataSize = default(int);
			// Reads the same buffer as unsigned. For example, raw bits 0xFFFF read as 65535 here
			// but as -1 in ReadSignedSensorValue.
			ushort* sensorValues = (ushort*)sensorData.GetIRSensorDataPtrDirect(frameIndex, ref dataSize);
			return sensorValues[pixelIndex];
		}

		protected int MakeS32(uint value, IR_SENSOR_DATA_TYPE dt)
		{
			// Only the low 16 bits are kept. For example, 0x1FFFE becomes 0xFFFE, which yields -2
			// for S16 data and 65534 for any other type.
			ushort low16Bits = (ushort)value;
			int result;
			if (dt == IR_SENSOR_DATA_TYPE.IR_SENSOR_DATA_TYPE_S16)
			{
				result = (short)low16Bits;
			}
			else
			{
				result = low16Bits;
			}
			return result;
		}

		/// <summary>
		/// The base class only drops its radiometry reference here; derived classes override this
		/// method to release their own resources.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				_radiometryInfo = null;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Calls GC.SuppressFinalize after the explicit cleanup, so the garbage collector does
			// not run a finalizer for this object.
			GC.SuppressFinalize(this);
		}
	}
}
