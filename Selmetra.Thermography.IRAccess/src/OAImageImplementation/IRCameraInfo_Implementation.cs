/*
 * Exposes camera details from a THERMAL_IMAGER_INFO_DATA_GPB buffer together with the owning
 * IRImg. New returns null for null input; otherwise it keeps both objects, and each property reads
 * them on demand. Properties substitute defaults such as empty strings, Size(-1, -1) or
 * DateTime.MaxValue when fields are missing or invalid. Sensor size can come from the parent
 * image's model size, and for the TI_NEMESIS family the IR lens description is inferred from the
 * parent's visible-camera geometry and alpha multiplier.
 */
using System;
using System.Drawing;
using System.Text;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation {
	public class IRCameraInfo_Implementation : IRCameraInfo {
		/// <summary>
		/// Every property reads these two fields, so both must be set before any getter runs; New
		/// does this through the constructor and LoadFrom.
		/// </summary>
		ProtocolBuffers.THERMAL_IMAGER_INFO_DATA_GPB _srcBuffer;
        IRImg _irImageImplementation;
        #region IRCameraInfo Implementation

        /// <summary>
        /// used for IS3 and Instantview and Connect series
        /// which have the thermal_image_info_data_gpb struct available.
        /// </summary>
        public static IRCameraInfo_Implementation New(ProtocolBuffers.THERMAL_IMAGER_INFO_DATA_GPB srcData, IRImg parent) {
			IRCameraInfo_Implementation retVal = null;
			if (srcData != null) {
				retVal = new IRCameraInfo_Implementation(parent);
				retVal.LoadFrom(srcData);
			}

			return retVal;
		}

		private IRCameraInfo_Implementation(IRImg parent) {
            _irImageImplementation = parent;
        }

		private bool LoadFrom(ProtocolBuffers.THERMAL_IMAGER_INFO_DATA_GPB dataBuffer) {
			_srcBuffer = dataBuffer;
			return true;
		}

		#region IRImageInfo stuff

		public IRImg IRImage {
			get {
				// Always null; the parent passed to New is kept privately and not exposed here.
				return null;
			}
		}

		public Size IRSensorSize {
			get {
                // When the parent's model sensor is wider than the recorded width, the whole model
                // size wins. For example, a model 640 wide against a recorded 320 returns the
                // model Size; otherwise the recorded width and height are used together.
                if (_irImageImplementation.ModelIRSensorSize.Width > _srcBuffer.irSensorWidth ) {
                    //
                    // TILT correction for the Tiled display
                    //
                    return _irImageImplementation.ModelIRSensorSize;
                }
				return new Size(_srcBuffer.irSensorWidth, _srcBuffer.irSensorHeight);
			}
		}

		public Size VLSensorSize // returns sensor size of the internal VL camera
		{
			get {
				// A zero in either dimension is reported as Size(-1, -1).
				if (_srcBuffer.vlSensorWidth == 0 || _srcBuffer.vlSensorHeight == 0) {
					return new Size(-1, -1);
				}
				return new Size(_srcBuffer.vlSensorWidth, _srcBuffer.vlSensorHeight);
			}
		}

		public string ModelName {
			get {
				try {
					// With no model name, the model is the serial number up to its first hyphen,
					// so "ABC-1234" gives "ABC". A serial without a hyphen makes Substring throw,
					// as does a null serial, and the catch turns both into String.Empty.
					if (String.IsNullOrEmpty(_srcBuffer.modelName32Chars) || _srcBuffer.modelName32Chars.Length == 0) {
						string retVal = _srcBuffer.cameraSerialNumber32Chars;
						retVal = retVal.Substring(0, retVal.IndexOf("-"));
						return retVal;
					} else {
						return _srcBuffer.modelName32Chars;
					}
				} catch {
				}

				return String.Empty;
			}
		}

		public string CompanyName {
			get {
				if (_srcBuffer.companyName32Chars == null) {
					return String.Empty;
				}

				return _srcBuffer.companyName32Chars;
			}
		}
		public string SerialNumber {
			get {
				if (_srcBuffer.cameraSerialNumber32Chars == null) {
					return String.Empty;
				}

				return _srcBuffer.cameraSerialNumber32Chars;
			}
		}

		/// <summary>
		/// "0.0.0.0" the OCA software version.
		/// </summary>
		public string OCASoftwareVersion {
			get {
				if (_srcBuffer.softwareVersion != null) {
					return VersionToString(_srcBuffer.softwareVersion);
				}
				return "0.0.0.0";
			}
		}
		/// <summary>
		/// The "0" format prints each integer without padding: 2, 1, 15 gives "2.1.15".
		/// </summary>
		string VersionToString(VERSION_DATA_VGPB v) {
			int major = v.versionMajor;
			int mid = v.versionMid;
			int min = v.versionMin;
			StringBuilder sb = new StringBuilder();
			sb.Append(major.ToString("0"));
			sb.Append(".");
			sb.Append(mid.ToString("0"));
			sb.Append(".");
			sb.Append(min.ToString("0"));
			return sb.ToString();
		}

		public string DSPSoftwareVersion {
			get {
				// Returns the same value as OCASoftwareVersion.
				return OCASoftwareVersion;
			}
		}

		public string IRLensDescription {
			get {
				string lensDesc = String.Empty;

				// Only TI_NEMESIS images that have a parent get a description; every other case
				// returns String.Empty.
				if (this.IRCameraFamily == IR_CAMERA_FAMILY.TI_NEMESIS) {
                    IRImageCommonAttributes irImg = _irImageImplementation;
                    if (irImg != null) {
                        {
                            double vlm = _irImageImplementation.VLAlphaMultiplier;
                            var vlSensorFov = irImg.VLSensorFOV;
                            var visSensorSize = irImg.VLSensorFOV.SensorLocation.Size;
                            var fovWin = irImg.FSModeFOVWindowSize;
                            //
                            // scale the visible width up to the underlying visible sensor resolution
                            //
                            int fovExtent = vlSensorFov.GetXTravelLimit(0) + fovWin.Width;
                            int visWidth = visSensorSize.Width;
                            if (fovExtent == 1280) {
                                visWidth *= 2;
                            } else if (fovExtent == 640) {
                                visWidth *= 4;
                            }

                            // Thresholds depend on the model IR width (320 or 640) and on the
                            // alpha multiplier truncated to int, so 1.7 counts as 1. Example:
                            // width 320, multiplier 1, and visible width 400 with extent 1280
                            // gives 800, which is below 1368, so the result is TELE2. Other widths
                            // or multipliers leave the string empty.
                            switch (_irImageImplementation.ModelIRSensorSize.Width ) {
                                case 320: {
                                        switch ((int)vlm) {
                                            case 0:
                                                if (visWidth < 1432) {
                                                    lensDesc = "FLK-LENS/TELE4";
                                                } else {
                                                    lensDesc = "FLK-LENS/MACRO";
                                                }
                                                break;
                                            case 1:
                                                if (visWidth < 1368) {
                                                    lensDesc = "FLK-LENS/TELE2";
                                                } else if (visWidth > 1650) {
                                                    lensDesc = "FLK-LENS/WIDE2";
                                                } else {
                                                    lensDesc = "FLK-LENS/STD";
                                                }
                                                break;
                                        }
                                        break;
                                    }
                                case 640: {
                                        switch ((int)vlm) {
                                            case 0:
                                                if (visWidth < 1770) {
                                                    lensDesc = "FLK-LENS/TELE4";
                                                } else {
                                                    lensDesc = "FLK-LENS/MACRO";
                                                }
                                                break;
                                            case 1:
                                                if (visWidth < 1525) {
                                                    lensDesc = "FLK-LENS/TELE2";
                                                } else if (visWidth > 1810) {
                                                    lensDesc = "FLK-LENS/WIDE2";
                                                } else {
                                                    lensDesc = "FLK-LENS/STD";
                                                }
                                                break;
                                        }
                                        break;
                                    }
                            }
                        }
					}
				}

				return lensDesc;
			}
		}

		public string IRLensSerialNumber {
			get {
				return String.Empty;
			}
		}

		public IR_LENS_TYPE IRLensType {
			get {
				return IR_LENS_TYPE.UNKNOWN;
			}
		}

		public IR_CAMERA_FAMILY IRCameraFamily {
			get {
				// Casts the raw field straight to the enum, so values without a named member pass
				// through as numbers.
				return (IR_CAMERA_FAMILY)_srcBuffer.cameraFamily;
			}
		}

		public Size IRCameraScreenSize {
			get {
				return new Size(640,480);
			}
		}

		public DateTime CalibrationDate {
			get {
				// An out-of-range year, month or day, or a missing date structure, throws inside
				// the try and yields DateTime.MaxValue.
				try {
					int year = _srcBuffer.cameraCalibrationDate.calibrationYear4Digits;
					int month = _srcBuffer.cameraCalibrationDate.calibrationMonth;
					int day = _srcBuffer.cameraCalibrationDate.calibrationDay;
					return new DateTime(year, month, day);
				} catch {
					return DateTime.MaxValue;
				}
			}
		}

		public int CalibrationRun {
			get {
				return _srcBuffer.cameraCalibrationDate.calibrationRun;
			}
		}

		public IR_LENS_TYPE AddOnIRLensType {
			get {
				return IR_LENS_TYPE.UNKNOWN;
			}
		}

		public string AddOnIRLensDescription {
			get {
				return String.Empty;
			}
		}

		public string AddOnIRLensSerialNumber {
			get {
				return String.Empty;
			}
		}

        #endregion // IRImageInfo Implementation

        #endregion // IRCameraInfo Implementation
    }
}
