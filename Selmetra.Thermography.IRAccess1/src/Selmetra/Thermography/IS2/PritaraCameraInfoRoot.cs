/*
 * Gives read-only access to a camera-info block that the IS2DataProxy base holds, and
 * version-specific subclasses supply byte-order fixing and validation. Numeric accessors cast the
 * raw data pointer to THERMAL_IMAGER_INFO_DATA_V3 and return a fixed fallback when there is no
 * data. Company, model and serial strings are cut from fixed offsets on first request and cached
 * in fields that Dispose clears. Accessors for fields outside this layout return constant values
 * without reading the data.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;

namespace Selmetra.Thermography.IS2;

internal abstract partial class PritaraCameraInfoRoot : IS2DataProxy, IIRCameraInfo3
{
	/// <summary>
	/// Cached strings; null means not read yet.
	/// </summary>
	protected string m_companyName;

	protected string m_modelName;

	protected string m_cameraSerialNumber;

	protected PritaraCameraInfoRoot(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle cameraInfoData)
		: base(dataHost, tiDeviceFamily, cameraInfoData)
	{
		m_companyName = null;
		m_modelName = null;
		m_cameraSerialNumber = null;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual unsafe bool IsInitialized()
	{
		// Initialized here means only that the base holds a data pointer; the contents are not
		// checked.
		return (nint)GetIS2DataPtr() != 0;
	}

	public virtual string GetCompanyName()
	{
		if (null == m_companyName)
		{
			// An empty result is cached too, because ExtractCameraInfoString returns an empty
			// string rather than null, so a missing name is not read again.
			m_companyName = ExtractCameraInfoString(72);
		}
		return m_companyName;
	}

	public virtual string GetModelName()
	{
		if (null == m_modelName)
		{
			m_modelName = ExtractCameraInfoString(136);
		}
		return m_modelName;
	}

	/// <summary>
	/// Lens, timestamp, audio and 32-bit date and serial accessors return fixed values and never
	/// touch the data.
	/// </summary>
	public virtual string GetIRLensDescription()
	{
		return string.Empty;
	}

	public virtual string GetIRLensModelSerialNumber()
	{
		return string.Empty;
	}

	public virtual ushort GetEncodedCalibrationDate()
	{
		return 0;
	}

	public virtual uint GetImageTimestampInSecondsSince1970()
	{
		return 0u;
	}

	public virtual uint GetEncodedSerialNumber()
	{
		return 0u;
	}

	public virtual unsafe uint GetDSPVersion()
	{
		THERMAL_IMAGER_INFO_DATA_V3* info = (THERMAL_IMAGER_INFO_DATA_V3*)GetIS2DataPtr();
		// With no data the version reads as uint.MaxValue, unlike the zero fallback of the size
		// and index accessors.
		return (info == null) ? uint.MaxValue : (uint)info->dspSWVersion;
	}

	public virtual unsafe uint GetOCAVersion()
	{
		THERMAL_IMAGER_INFO_DATA_V3* info = (THERMAL_IMAGER_INFO_DATA_V3*)GetIS2DataPtr();
		return (info == null) ? uint.MaxValue : (uint)info->dspSWVersion;
	}

	public virtual long GetImageTimestampInWindowsFormat()
	{
		return -1L;
	}

	public virtual long GetCalibrationDateInWindowsFormat()
	{
		return -1L;
	}

	public virtual unsafe ulong GetEncodedCalibrationDate64()
	{
		THERMAL_IMAGER_INFO_DATA_V3* info = (THERMAL_IMAGER_INFO_DATA_V3*)GetIS2DataPtr();
		return (info == null) ? 0uL : (ulong)info->calibrationDate;
	}

	public virtual unsafe ulong GetEncodedSerialNumber64()
	{
		THERMAL_IMAGER_INFO_DATA_V3* info = (THERMAL_IMAGER_INFO_DATA_V3*)GetIS2DataPtr();
		return (info == null) ? 0uL : (ulong)info->serialNumber;
	}

	public virtual unsafe TI_FAMILY GetTIDeviceFamily()
	{
		THERMAL_IMAGER_INFO_DATA_V3* info = (THERMAL_IMAGER_INFO_DATA_V3*)GetIS2DataPtr();
		// The family comes from the stored type field, so it is PRITARA_TI_FAMILY only when the
		// data says so; no data gives default(TI_FAMILY).
		return (info == null) ? default(TI_FAMILY) : (TI_FAMILY)info->thermalImagerFamilyType;
	}

	public virtual unsafe uint GetTIDeviceModelID()
	{
		THERMAL_IMAGER_INFO_DATA_V3* info = (THERMAL_IMAGER_INFO_DATA_V3*)GetIS2DataPtr();
		return (info == null) ? 0u : (uint)info->thermalImagerModelID;
	}

	public virtual unsafe ushort GetIRSensorWidth()
	{
		THERMAL_IMAGER_INFO_DATA_V3* info = (THERMAL_IMAGER_INFO_DATA_V3*)GetIS2DataPtr();
		return (info == null) ? (ushort)0 : (ushort)info->irImagerWidth;
	}

	public virtual unsafe ushort GetIRSensorHeight()
	{
		THERMAL_IMAGER_INFO_DATA_V3* info = (THERMAL_IMAGER_INFO_DATA_V3*)GetIS2DataPtr();
		return (info == null) ? (ushort)0 : (ushort)info->irImagerHeight;
	}

	public virtual ushort GetModelIRSensorHeight()
	{
		// The model sensor size is the same as the sensor size read from the data.
		return GetIRSensorHeight();
	}

	public virtual ushort GetModelIRSensorWidth()
	{
		return GetIRSensorWidth();
	}

	public virtual unsafe ushort GetVLSensorWidth()
	{
		THERMAL_IMAGER_INFO_DATA_V3* info = (THERMAL_IMAGER_INFO_DATA_V3*)GetIS2DataPtr();
		return (info == null) ? (ushort)0 : (ushort)info->vlImagerWidth;
	}

	public virtual unsafe ushort GetVLSensorHeight()
	{
		THERMAL_IMAGER_INFO_DATA_V3* info = (THERMAL_IMAGER_INFO_DATA_V3*)GetIS2DataPtr();
		return (info == null) ? (ushort)0 : (ushort)info->vlImagerHeight;
	}

	public virtual unsafe int GetFirstCenterPointPixelIndex()
	{
		THERMAL_IMAGER_INFO_DATA_V3* info = (THERMAL_IMAGER_INFO_DATA_V3*)GetIS2DataPtr();
		return (info == null) ? 0 : (int)info->centerPointIndex;
	}

	public virtual unsafe uint GetCenterPointPixelsCount()
	{
		THERMAL_IMAGER_INFO_DATA_V3* info = (THERMAL_IMAGER_INFO_DATA_V3*)GetIS2DataPtr();
		return (info == null) ? 0u : (uint)info->nCenterPointPixels;
	}

	public virtual uint GetMaxInCameraAudioAnnotationDurationSecs()
	{
		return 0u;
	}

	// The NUL-terminated ASCII string of up to 64 bytes at byteOffset of the camera info, or ""
	// when the data ends before it.
	protected unsafe string ExtractCameraInfoString(int byteOffset)
	{
		byte* data = (byte*)GetIS2DataPtr();
		// Example: with 328 bytes and offset 200, 128 bytes remain and the scan stops after 64
		// bytes or at the first zero byte; an offset at or past the end gives an empty string.
		int available = (int)GetIS2DataSizeBytes() - byteOffset;
		if (null == data || available <= 0)
		{
			return string.Empty;
		}
		int length = 0;
		int max = Math.Min(64, available);
		while (length < max && 0 != data[byteOffset + length])
		{
			length++;
		}
		return new string((sbyte*)data, byteOffset, length, System.Text.Encoding.ASCII);
	}

	public virtual string GetTIDeviceSerialNumberString()
	{
		if (null == m_cameraSerialNumber)
		{
			m_cameraSerialNumber = ExtractCameraInfoString(200);
		}
		return m_cameraSerialNumber;
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			// Caches are cleared before the base disposes, and the base disposal runs in finally.
			try
			{
				m_cameraSerialNumber = null;
				m_modelName = null;
				m_companyName = null;
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			base.Dispose(false);
		}
	}
}
