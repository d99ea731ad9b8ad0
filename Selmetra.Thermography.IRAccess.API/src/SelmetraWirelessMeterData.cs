/*
 * Describes wireless meter data attached to an image: per-device info and timed measurements. Both
 * kinds of record carry a DeviceNumber, which links a measurement to its device.
 */
using System;

namespace Selmetra.Thermography.IRAccess
{
	public interface SelmetraWirelessDeviceInfo
	{
		int DeviceNumber { get;}
		String DeviceInfo { get;}
		String DeviceUserString { get;}
		int DeviceDisplaySaveMode { get;}
	}

	public interface SelmetraWirelessMeterMeasurement
	{
		int DeviceNumber { get;}
		int MSReading { get;}
		int FrameIndex { get;}
		String FullMeasurementString { get;}
		String PrettifiedMeasurementString { get;}
	}

	public interface ISelmetraWirelessMeterData
	{
		/// <summary>
		/// The counts are properties, while the lists are returned as arrays. Measurements are
		/// fetched per frame number.
		/// </summary>
		int DeviceInfoCount { get;}
		int MeasurementCount { get;}
		SelmetraWirelessDeviceInfo [] GetDeviceInfoList();
		SelmetraWirelessMeterMeasurement [] GetMeasurementList(int frameNumber);
	}
}
