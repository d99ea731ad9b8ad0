/*
 * Dual COM interface describing the camera that took an image: sensor sizes, model and vendor
 * strings, firmware versions, lens data, camera family, screen size and calibration details. It
 * also links back to its IRImg.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess
{
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("6DCFB995-1A40-4b66-A5DA-F4A8FA115804")]
	public interface IRCameraInfo
	{
		/// <summary>
		/// DispIds 1 through 15 run without gaps; the three add-on lens members at the end have
		/// none.
		/// </summary>
		[DispId(1)]
		IRImg IRImage { get; }
		[DispId(2)]
		Size IRSensorSize { get; }
		[DispId(3)]
		Size VLSensorSize { get; }
		[DispId(4)]
		String ModelName { get; }
		[DispId(5)]
		String CompanyName { get; }
		[DispId(6)]
		String SerialNumber { get; }
		[DispId(7)]
		String OCASoftwareVersion { get; }
		[DispId(8)]
		String DSPSoftwareVersion { get; }
		[DispId(9)]
		String IRLensDescription { get; }
		[DispId(10)]
		String IRLensSerialNumber { get; }
		[DispId(11)]
		IR_LENS_TYPE IRLensType { get; }
		[DispId(12)]
		IR_CAMERA_FAMILY IRCameraFamily { get; }
		/// <summary>
		/// System.Drawing.Size is the same type as the Size used above; it is only written out with
		/// its namespace.
		/// </summary>
		[DispId(13)]
		System.Drawing.Size IRCameraScreenSize { get; }
		[DispId(14)]
		DateTime CalibrationDate { get; }
		[DispId(15)]
		int CalibrationRun { get; }
		IR_LENS_TYPE AddOnIRLensType { get; }
		String AddOnIRLensDescription { get; }
		String AddOnIRLensSerialNumber { get; }
	}
}
