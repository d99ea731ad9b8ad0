using System;
using System.Drawing;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;

namespace Selmetra.Thermography.IRAccess1
{
	/// <summary>
	/// This class provides properties exposing meta information about the reference IR device existing on the calling system
	/// for .NET platform.
	/// </summary>
	internal class IRCameraInfoImpl : IRCameraInfo3
	{
		internal IRCameraInfoImpl(IRMovieObjectISI irMovieObject)
		{
			_irImg = null;
			_IRMovieObject = irMovieObject;
		}

		internal IRCameraInfoImpl(IRImgISI irImg)
		{
			_irImg = irImg;
			_IRMovieObject = null;
		}

		#region IRCameraInfo3 Members

		/// <summary>
		/// This property provides a reference to the calling object's IR image.
		/// </summary>
		public virtual IRImg IRImage
		{
			get
			{
				return _irImg as IRImg;
			}
		}

		/// <summary>
		/// This property provides a reference to IR movie object.
		/// </summary>
		public virtual IRMovieObject IRMovieObjectProperty
		{
			get
			{
				return _IRMovieObject as IRMovieObject;
			}
		}

		/// <summary>
		/// This property provides the reference IR device sensor size.
		/// </summary>
		public virtual Size IRSensorSize
		{
			get
			{
				IRImgISI irImg = _irImg;
				if (null != irImg)
				{
					return irImg.IRSensorSize;
				}
				else
				{
					return _IRMovieObject.IRSensorSize;
				}
			}
		}

		/// <summary>
		/// This property provides the reference IR device visual light sensor size.
		/// </summary>
		public virtual Size VLSensorSize
		{
			get
			{
				IRImgISI irImg = _irImg;
				if (null != irImg)
				{
					return irImg.VLSensorSize;
				}
				else
				{
					return _IRMovieObject.VLSensorSize;
				}
			}
		}

		/// <summary>
		/// This property provides the reference IR device model name.
		/// </summary>
		public virtual String ModelName
		{
			get
			{
				// Computed once and cached; later calls return the same trimmed string, and a null
				// source result becomes an empty string.
				if (_modelName == null)
				{
					IRImgISI irImg = _irImg;
					if (null != irImg)
					{
						IRImgISI iri = (IRImgISI)irImg;
						_modelName = iri.GetImageObj().GetTIDeviceModelName();
					}
					IRMovieObjectISI irMovieObject = _IRMovieObject;
					if (null != irMovieObject)
					{
						IRMovieObjectISI irmo = (IRMovieObjectISI)irMovieObject;
						// When both sources are set the movie value overwrites the image value.
						_modelName = irmo.GetMovieObj().GetTIDeviceModelName();
					}

					if (_modelName == null)
					{
						_modelName = String.Empty;
					}
					else
					{
						// Removes trailing NUL, CR, LF and tab characters that can surround the
						// device string.
						char[] charsToTrim = {'\x0000', '\r', '\n', '\t'};
						_modelName = _modelName.Trim(charsToTrim);
					}
				}
				return _modelName;
			}
		}

		/// <summary>
		/// This property provides the reference IR device manufacturer name.
		/// </summary>
		public virtual String CompanyName
		{
			get
			{
				return "Selmetra Thermography";
			}
		}

		/// <summary>
		/// This property provides the reference IR device serial number.
		/// </summary>
		public virtual String SerialNumber
		{
			get
			{
				IRImgISI irImg = _irImg;
				if (null != irImg)
				{
					return irImg.GetImageObj().GetTIDeviceSerialNumber();
				}
				else
				{
					return _IRMovieObject.GetMovieObj().GetTIDeviceSerialNumber();
				}
			}
		}

		/// <summary>
		/// This property retrieves IR device OCA software version.
		/// </summary>
		public virtual String OCASoftwareVersion
		{
			get
			{
				UInt32 val;
				IRImgISI irImg = _irImg;
				if (null != irImg)
				{
					val = irImg.GetImageObj().GetEncodedTIDeviceSoftwareVersion();
				}
				else
				{
					val = _IRMovieObject.GetMovieObj().GetEncodedTIDeviceSoftwareVersion();
				}
				// A set top bit marks the version as absent, giving an empty string.
				if ((val & 0x80000000U) != 0U)
				{
					return String.Empty;
				}
				// The layout is major, minor, bugfix1, bugfix2, one byte each. A nonzero last byte
				// is merged into bugfix1, e.g. 0x01020304 gives "1.2.772" (3<<8|4), and 0x01020300
				// gives "1.2.3".
				UInt32 isiDevVersionMajor = val >> 24;
				UInt32 isiDevVersionMinor = (val >> 16) & 0xFFU;
				UInt32 isiDevVersionBugfix1 = (val >> 8) & 0xFFU;
				UInt32 isiDevVersionBugfix2 = (val) & 0xFFU;
				if (isiDevVersionBugfix2 != 0U)
				{
					isiDevVersionBugfix1 = (isiDevVersionBugfix1 << 8) | isiDevVersionBugfix2;
				}
				return (isiDevVersionMajor.ToString() + '.' + isiDevVersionMinor.ToString() + '.' +
					isiDevVersionBugfix1.ToString());
			}
		}

		/// <summary>
		/// This property retrieves IR device DSP software version.
		/// </summary>
		public virtual String DSPSoftwareVersion
		{
			get
			{
				UInt32 val;
				if (_irImg != null)
				{
					val = _irImg.GetImageObj().GetEncodedTIDeviceFirmwareVersion();
				}
				else
				{
					val = _IRMovieObject.GetMovieObj().GetEncodedTIDeviceFirmwareVersion();
				}
				// Same encoding and absence bit as the OCA version.
				if ((val & 0x80000000U) != 0U) return String.Empty;

				UInt32 isiDevVersionMajor = val >> 24;
				UInt32 isiDevVersionMinor = (val >> 16) & 0xFFU;
				UInt32 isiDevVersionBugfix1 = (val >> 8) & 0xFFU;
				UInt32 isiDevVersionBugfix2 = (val) & 0xFFU;
				if (isiDevVersionBugfix2 != 0U)
				{
					isiDevVersionBugfix1 = (isiDevVersionBugfix1 << 8) | isiDevVersionBugfix2;
				}
				return (isiDevVersionMajor.ToString() + '.' + isiDevVersionMinor.ToString() + '.' +
					isiDevVersionBugfix1.ToString());
			}
		}

		/// <summary>
		/// This property returns description of IR lens currently attached to IR device.
		/// </summary>
		public virtual String IRLensDescription
		{
			get
			{
				if (_lensDescription == null)
				{
					String lensDescr, AddOnLensDesc;
					IRImgISI irImg = _irImg;
					IRLENS_TYPE type;
					if (null != irImg)
					{
						type = irImg.GetImageObj().GetAddOnIRLensType();
						lensDescr = _irImg.GetImageObj().GetIRLensDescription();
						AddOnLensDesc = _irImg.GetImageObj().GetAddOnIRLensDescription();
					}
					else
					{
						type = _IRMovieObject.GetMovieObj().GetAddOnIRLensType();
						lensDescr = _IRMovieObject.GetMovieObj().GetIRLensDescription();
						AddOnLensDesc = _IRMovieObject.GetMovieObj().GetAddOnIRLensDescription();
					}

					// As for the lens serial and type, an add-on wide angle or telephoto lens uses
					// the add-on description and anything else, no add-on included, the base lens
					// description. The result is cached after first use.
					switch (IRLensTypes.ToIRLensType(type))
					{
						case IR_LENS_TYPE.WIDE_ANGLE_IR_LENS:
						case IR_LENS_TYPE.TELEPHOTO_IR_LENS:
							_lensDescription = AddOnLensDesc;
							break;

						default:
							_lensDescription = lensDescr;
							break;
					}
					if (_lensDescription == null)
					{
						_lensDescription = String.Empty;
					}
				}
				return _lensDescription;
			}
		}

		/// <summary>
		/// This property returns serial number of IR lens currently attached to IR device.
		/// </summary>
		public virtual String IRLensSerialNumber
		{
			get
			{
				if (_lensSerial == null)
				{
					IR_LENS_TYPE type;
					String serialStr;
					String addOnSerialStr;
					IRImgISI irImg = _irImg;
					if (null != irImg)
					{
						type = IRLensTypes.ToIRLensType(irImg.GetImageObj().GetAddOnIRLensType());
						serialStr = _irImg.GetImageObj().GetIRLensSerialNumber();
						addOnSerialStr = _irImg.GetImageObj().GetAddOnIRLensSerialNumber();
					}
					else
					{
						type = IRLensTypes.ToIRLensType(_IRMovieObject.GetMovieObj().GetAddOnIRLensType());
						serialStr = _IRMovieObject.GetMovieObj().GetIRLensSerialNumber();
						addOnSerialStr = _IRMovieObject.GetMovieObj().GetAddOnIRLensSerialNumber();
					}

					// Here the add-on wide angle and telephoto lens types select the add-on serial
					// and anything else the base serial, as in IRLensDescription.
					switch (type)
					{
						case IR_LENS_TYPE.WIDE_ANGLE_IR_LENS:
						case IR_LENS_TYPE.TELEPHOTO_IR_LENS:
							_lensSerial = addOnSerialStr;
							break;

						default:
							_lensSerial = serialStr;
							break;
					}
					if (_lensSerial == null)
					{
						_lensSerial = String.Empty;
					}
				}
				return _lensSerial;
			}
		}

		/// <summary>
		/// This method returns type of IR lens currently attached to IR device.
		/// </summary>
		public virtual IR_LENS_TYPE IRLensType
		{
			get
			{
				IR_LENS_TYPE baseCameraLensType;
				IR_LENS_TYPE addOnLensType;
				IR_LENS_TYPE effectiveLensType;

				IRImgISI irImg = _irImg;
				if (null != irImg)
				{
					baseCameraLensType = IRLensTypes.ToIRLensType(irImg.GetImageObj().GetIRLensType());
					addOnLensType = IRLensTypes.ToIRLensType(_irImg.GetImageObj().GetAddOnIRLensType());
				}
				else
				{
					baseCameraLensType = IRLensTypes.ToIRLensType(_IRMovieObject.GetMovieObj().GetIRLensType());
					addOnLensType = IRLensTypes.ToIRLensType(_IRMovieObject.GetMovieObj().GetAddOnIRLensType());
				}

				// An add-on lens overrides the base lens type; otherwise the base type applies.
				switch (addOnLensType)
				{
					case IR_LENS_TYPE.WIDE_ANGLE_IR_LENS:
					case IR_LENS_TYPE.TELEPHOTO_IR_LENS:
						effectiveLensType = addOnLensType;
						break;

					default:
						effectiveLensType = baseCameraLensType;
						break;
				}
				return effectiveLensType;
			}
		}

		/// <summary>
		/// This property returns IR camera's device family.
		/// </summary>
		public virtual IR_CAMERA_FAMILY IRCameraFamily
		{
			get
			{
				IRImgISI irImg = _irImg;
				if (null != irImg)
				{
					return irImg.IRCameraFamily;
				}
				IRMovieObjectISI movObj = _IRMovieObject;
				if (null != movObj)
				{
					return movObj.IRCameraFamily;
				}
				// With neither source set, the family defaults to SPRINTIR.
				return IR_CAMERA_FAMILY.FLEXCAM;
			}
		}

		/// <summary>
		/// This property returns IR camera's device screen size.
		/// </summary>
		public virtual Size IRCameraScreenSize
		{
			get
			{
				switch (this.IRCameraFamily)
				{
					case IR_CAMERA_FAMILY.FLEXCAM:
						{
							Size retSize = new Size(320, 240);
							return retSize;
						}
					case IR_CAMERA_FAMILY.TI_ROMULUS:
					case IR_CAMERA_FAMILY.TI_PRITARA:
						{
							Size retSize = new Size(640, 480);
							return retSize;
						}
					case IR_CAMERA_FAMILY.TI_GLADIATOR:
						{
							// BIRCH is reported as portrait, with width and height swapped
							// relative to SPRINTIR.
							Size retSize = new Size(240, 320);
							return retSize;
						}
				}
				// Unknown families give Size.Empty.
				return Size.Empty;
			}
		}

		/// <summary>
		/// This property returns IR device calibration date.
		/// </summary>
		public virtual DateTime CalibrationDate
		{
			get
			{
				Int64 calDateAsWinFmt;

				IRImgISI irImg = _irImg;
				if (null != irImg)
				{
					calDateAsWinFmt = irImg.GetImageObj().GetTIDeviceCalibrationDateInWindowsFormat();
				}
				else
				{
					calDateAsWinFmt = _IRMovieObject.GetMovieObj().GetTIDeviceCalibrationDateInWindowsFormat();
				}
				// The value is read as DateTime ticks in UTC. A negative value returns the current
				// time rather than throwing.
				if (calDateAsWinFmt < 0)
					return System.DateTime.UtcNow;
				else
					return new DateTime(calDateAsWinFmt, DateTimeKind.Utc);
			}
		}

		/// <summary>
		/// This property returns IR device calibration run number.
		/// </summary>
		public virtual int CalibrationRun
		{
			get
			{
				IRImgISI irImg = _irImg;
				if (null != irImg)
				{
					return irImg.GetImageObj().GetTIDeviceCalibrationRun();
				}
				else
				{
					return _IRMovieObject.GetMovieObj().GetTIDeviceCalibrationRun();
				}
			}
		}

		/// <summary>
		/// This method returns type of add-on IR lens currently attached to IR device.
		/// </summary>
		public virtual IR_LENS_TYPE AddOnIRLensType
		{
			get
			{
				IRImgISI irImg = _irImg;
				if (null != irImg)
				{
					return IRLensTypes.ToIRLensType(irImg.GetImageObj().GetAddOnIRLensType());
				}
				else
				{
					return IRLensTypes.ToIRLensType(_IRMovieObject.GetMovieObj().GetAddOnIRLensType());
				}
			}
		}

		/// <summary>
		/// This property returns description of add-on IR lens currently attached to IR device.
		/// </summary>
		public virtual String AddOnIRLensDescription
		{
			get
			{
				String addOnIrLensDescription;

				IRImgISI irImg = _irImg;
				if (null != irImg)
				{
					addOnIrLensDescription = irImg.GetImageObj().GetAddOnIRLensDescription();
				}
				else
				{
					addOnIrLensDescription = _IRMovieObject.GetMovieObj().GetAddOnIRLensDescription();
				}
				// Null from the backend is normalized to an empty string.
				return (addOnIrLensDescription != null) ? addOnIrLensDescription : String.Empty;
			}
		}

		/// <summary>
		/// This property returns serial number of add-on IR lens currently attached to IR device.
		/// </summary>
		public virtual String AddOnIRLensSerialNumber
		{
			get
			{
				String addOnIrLensSerial;

				IRImgISI irImg = _irImg;
				if (null != irImg)
				{
					addOnIrLensSerial = irImg.GetImageObj().GetAddOnIRLensSerialNumber();
				}
				else
				{
					addOnIrLensSerial = _IRMovieObject.GetMovieObj().GetAddOnIRLensSerialNumber();
				}
				return (addOnIrLensSerial != null) ? addOnIrLensSerial : String.Empty;
			}
		}

		#endregion

		#region Private Members

		private IRImgISI _irImg;
		private IRMovieObjectISI _IRMovieObject;
		private String _modelName;
		private String _lensSerial;
		private String _lensDescription;

		#endregion
	}
}
