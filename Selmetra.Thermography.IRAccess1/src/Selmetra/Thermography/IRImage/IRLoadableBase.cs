/*
 * Base of the loaded-image classes: it holds the LoaderHandle for the opened file and maps the
 * loader's detected device family to a camera family. It also offers one Read...Segment method per
 * data kind, which finds the first segment of the requested type and asks the loader for that
 * segment's typed object. Emissivity, background temperature and transmission coefficients are
 * validated through TempHelpers, and each check either returns the result or throws
 * ArgumentException. Disposing the object disposes the loader handle and, with it, the loader;
 * derived classes extend this through the virtual Dispose(bool).
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess1;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IS2;

namespace Selmetra.Thermography.IRImage
{
	#region IRLoadableBase

	/// <summary>
	/// Base class providing access to the data segments of a loaded IR image file
	/// and validation of its measurement parameters.
	/// </summary>
	abstract class IRLoadableBase : IDisposable
	{
		/// <summary>
		/// Owned by this object from construction on and disposed by Dispose; derived classes read
		/// it directly.
		/// </summary>
		protected readonly LoaderHandle _loader;

		/// <summary>
		/// Keeps the given handle itself rather than a copy, so disposing this object later
		/// disposes the caller's handle too.
		/// </summary>
		protected IRLoadableBase(LoaderHandle loader)
		{
			_loader = loader;
		}

		public abstract bool ContainsEmbeddedControlImage();
		public abstract bool ContainsEmbeddedControlMovie();

		public IS2Loader GetLoader(){ return _loader.GetLoader(); }

		public virtual IR_CAMERA_FAMILY GetIRCameraFamily()
		{
			// The three named families map one to one; any other value yields TI_GLADIATOR.
			switch (_loader.Target().GetDetectedTIDeviceFamily())
			{
				case TI_FAMILY.NEMESIS_TI_FAMILY: return IR_CAMERA_FAMILY.TI_NEMESIS;
				case TI_FAMILY.ROMULUS_TI_FAMILY: return IR_CAMERA_FAMILY.TI_ROMULUS;
				case TI_FAMILY.PRITARA_TI_FAMILY: return IR_CAMERA_FAMILY.TI_PRITARA;
				default: return IR_CAMERA_FAMILY.TI_GLADIATOR;
			}
		}

		public Guid GetImageDataGuid()
		{
			return _loader.GetLoader().GetImageDataGuid();
		}

		/// <summary>
		/// Each Read...Segment method here follows the same steps. It returns null when there is no
		/// loader or the type is ST_NONE or ST_INVALID. Otherwise it looks up the first segment of
		/// that type and, when the index is 0 or more, has the loader build the typed object for
		/// it. unused is passed on to the loader unchanged.
		/// </summary>
		public IRData.IFWCSData ReadFwcsSegment(SegmentType dataSegmentType, IRData.IFWCSData unused)
		{
			if (_loader.GetLoader() != null)
			{
				if (dataSegmentType != SegmentType.ST_NONE && dataSegmentType != SegmentType.ST_INVALID)
				{
					int segmentIndex = _loader.Target().FindFirstSegmentOfType(dataSegmentType);
					// GC.KeepAlive keeps this object, and so the handle it owns, reachable up to
					// this point while the loader calls run.
					GC.KeepAlive(this); 
					return segmentIndex >= 0 ? _loader.Target().GetFWCSDataAt(segmentIndex, unused) : null;
				}
			}
			GC.KeepAlive(this);
			return null;
		}
		
		/// <summary>
		/// Checks if an emissivity values is valid
		/// </summary>
		/// <param name="emissivity">The emissivity value to check.</param>
		/// <param name="throwOnError">
		/// If true throws an exception if the emissivity value is invalid
		/// </param>
		public virtual bool IsValidEmissivity(bool throwOnError, double emissivity)
		{
			// Narrows to float before checking, so the float overload's rules apply.
			return IsValidEmissivity(throwOnError, (float) emissivity);
		}

		public virtual bool IsValidEmissivity(bool throwOnError, float emissivity)
		{
			bool isValid = TempHelpers.IsValidEmissivity(emissivity);
			if (!isValid && throwOnError)
			{
				// The string becomes the exception message, not a parameter name, because the
				// one-argument ArgumentException constructor takes a message.
				throw new System.ArgumentException("emissivity");
			}
			else
			{
				return isValid;
			}
		}

        /// <summary>
        /// Normalize an emissivity value.
        /// </summary>
        /// <param name="emissivity">The emissivity value.</param>
        /// <param name="throwOnError">
        /// If true, throw an exception if the emissivity value is invalid.
        /// </param>
        public virtual float GetNormalizedEmissivityValue(bool throwOnError, float emissivity)
        {
            float normalizedValue = emissivity;

            // A nonzero result from NormalizeEmissivity means the value could not be normalized;
            // without throwOnError the caller gets 0f instead.
            if (TempHelpers.NormalizeEmissivity(ref normalizedValue) != 0)
            {
                if (throwOnError)
                    throw new System.ArgumentException("emissivity");
                return 0f;
            }

            return normalizedValue;
        }

		/// <summary>
		/// Checks if a background temperature value is valid
		/// </summary>
		/// <param name="bgTempC">The BG temp value to check.</param>
		/// <param name="throwOnError">
		/// If true throws an exception if the background temperature value is invalid
		/// </param>
		public virtual bool IsValidBgTempC(bool throwOnError, float bgTempC, float minDisplayTempC, float maxDisplayTempC)
		{
			// Valid only when TempHelpers accepts the temperature and it does not exceed
			// maxDisplayTempC; for example, bgTempC 50 with maxDisplayTempC 40 is rejected
			// whatever TempHelpers says.
			bool isValid = TempHelpers.IsValidTempC(bgTempC)
						&& bgTempC <= maxDisplayTempC;
			if (!isValid && throwOnError)
			{
				throw new System.ArgumentException("bgTempC");
			}
			else
			{
				return isValid;
			}
		}

		/// <summary>
		/// Checks if a transmission correction coefficient is valid
		/// </summary>
		/// <param name="transmissionCoeff">The transmission correction coefficient to check.</param>
		/// <param name="throwOnError">
		/// If true throws an exception if the transmission correction coefficient is invalid
		/// </param>
		public virtual bool IsValidTransmissionCorrectionCoeff(bool throwOnError, float transmissionCoeff)
		{
			// As with the other validators, false is returned only when throwOnError is false;
			// otherwise an invalid value throws.
			bool isValid = TempHelpers.IsValidTransmissionCorrectionCoefficient(transmissionCoeff);
			if (!isValid && throwOnError)
			{
				throw new System.ArgumentException("transmissionCoeff");
			}
			else
			{
				return isValid;
			}
		}

		public void Touch()
		{
		}
		
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			// Only the disposing path disposes the loader; the image base's override calls this
			// before disposing its own handle.
			if (disposing == true)
			{
				_loader.Dispose();
			}
		}
		public void Dispose()
		{
			// Dispose(bool) is virtual, so a derived override such as the image base's runs here
			// and disposes its own handles as well.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Same steps as ReadFwcsSegment, returning the loader's palette container for the segment.
		/// </summary>
		public IRData.IPaletteDataContainer ReadPaletteSegment(SegmentType dataSegmentType, IRData.IPaletteDataContainer unused)
		{
			if (_loader.GetLoader() != null)
			{
				if (dataSegmentType != SegmentType.ST_NONE && dataSegmentType != SegmentType.ST_INVALID)
				{
					int segmentIndex = _loader.Target().FindFirstSegmentOfType(dataSegmentType);
					GC.KeepAlive(this); 
					return segmentIndex >= 0 ? _loader.Target().GetPaletteDataContainerAt(segmentIndex, unused) : null;
				}
			}
			GC.KeepAlive(this);
			return null;
		}
		public IRData.IVLData ReadVlSegment(SegmentType dataSegmentType, IRData.IVLData unused)
		{
			if (_loader.GetLoader() != null)
			{
				if (dataSegmentType != SegmentType.ST_NONE && dataSegmentType != SegmentType.ST_INVALID)
				{
					int segmentIndex = _loader.Target().FindFirstSegmentOfType(dataSegmentType);
					GC.KeepAlive(this); 
					return segmentIndex >= 0 ? _loader.Target().GetVLDataAt(segmentIndex, unused) : null;
				}
			}
			GC.KeepAlive(this);
			return null;
		}
		public IRData.ICalibratedMeasurementPoint ReadCalibratedPointSegment(SegmentType dataSegmentType, IRData.ICalibratedMeasurementPoint unused)
		{
			if (_loader.GetLoader() != null)
			{
				if (dataSegmentType != SegmentType.ST_NONE && dataSegmentType != SegmentType.ST_INVALID)
				{
					int segmentIndex = _loader.Target().FindFirstSegmentOfType(dataSegmentType);
					GC.KeepAlive(this); 
					return segmentIndex >= 0 ? _loader.Target().GetCalibratedMeasurementPointAt(segmentIndex, unused) : null;
				}
			}
			GC.KeepAlive(this);
			return null;
		}
		/// <summary>
		/// Same lookup, returning the sensor data object for the first segment of the type.
		/// </summary>
		public IRData.IIRSensorData2 ReadIRSensorDataSegment(SegmentType dataSegmentType, IRData.IIRSensorData2 unused)
		{
			if (_loader.GetLoader() != null)
			{
				if (dataSegmentType != SegmentType.ST_NONE && dataSegmentType != SegmentType.ST_INVALID)
				{
					int segmentIndex = _loader.Target().FindFirstSegmentOfType(dataSegmentType);
					GC.KeepAlive(this); 
					return segmentIndex >= 0 ? _loader.Target().GetIRSensorData2At(segmentIndex, unused) : null;
				}
			}
			GC.KeepAlive(this);
			return null;
		}
		public IRData.ICalibratedMeasurementPointBackup ReadCalibratedPointBackupSegment(SegmentType dataSegmentType, IRData.ICalibratedMeasurementPointBackup unused)
		{
			if (_loader.GetLoader() != null)
			{
				if (dataSegmentType != SegmentType.ST_NONE && dataSegmentType != SegmentType.ST_INVALID)
				{
					int segmentIndex = _loader.Target().FindFirstSegmentOfType(dataSegmentType);
					GC.KeepAlive(this); 
					return segmentIndex >= 0 ? _loader.Target().GetCalibratedMeasurementPointBackupAt(segmentIndex, unused) : null;
				}
			}
			GC.KeepAlive(this);
			return null;
		}
		public IRData.INemesisCalDataExtension ReadNemesisCalExtensionSegment(SegmentType dataSegmentType, IRData.INemesisCalDataExtension unused)
		{
			if (_loader.GetLoader() != null)
			{
				if (dataSegmentType != SegmentType.ST_NONE && dataSegmentType != SegmentType.ST_INVALID)
				{
					int segmentIndex = _loader.Target().FindFirstSegmentOfType(dataSegmentType);
					GC.KeepAlive(this); 
					return segmentIndex >= 0 ? _loader.Target().GetNemesisCalDataExtensionAt(segmentIndex, unused) : null;
				}
			}
			GC.KeepAlive(this);
			return null;
		}
		public IRData.IVideoData ReadVideoSegment(SegmentType dataSegmentType, IRData.IVideoData unused)
		{
			if (_loader.GetLoader() != null)
			{
				if (dataSegmentType != SegmentType.ST_NONE && dataSegmentType != SegmentType.ST_INVALID)
				{
					int segmentIndex = _loader.Target().FindFirstSegmentOfType(dataSegmentType);
					GC.KeepAlive(this); 
					return segmentIndex >= 0 ? _loader.Target().GetVideoDataAt(segmentIndex, unused) : null;
				}
			}
			GC.KeepAlive(this);
			return null;
		}
		/// <summary>
		/// Same steps for a video IR frame; like the others, it returns null rather than throwing
		/// when no segment of the type exists.
		/// </summary>
		public IRData.IVideoIRFrameData ReadVideoIRFrameSegment(SegmentType dataSegmentType, IRData.IVideoIRFrameData unused)
		{
			if (_loader.GetLoader() != null)
			{
				if (dataSegmentType != SegmentType.ST_NONE && dataSegmentType != SegmentType.ST_INVALID)
				{
					int segmentIndex = _loader.Target().FindFirstSegmentOfType(dataSegmentType);
					GC.KeepAlive(this); 
					return segmentIndex >= 0 ? _loader.Target().GetVideoIRFrameDataAt(segmentIndex, unused) : null;
				}
			}
			GC.KeepAlive(this);
			return null;
		}
	}
	#endregion IRLoadableBase

}
