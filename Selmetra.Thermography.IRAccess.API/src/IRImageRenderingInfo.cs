/*
 * Groups the rendering state of an IR image. It exposes the EBT, markers, calibration, image info,
 * camera info and palette sub-objects, a timestamp, and flags for embedded control images or
 * movies. It also holds a settable thumbnail source and the PIP, blending, FS and sharpening
 * modes. This interface declares no COM attributes, unlike most others here.
 */
using System;
using System.Drawing;

namespace Selmetra.Thermography.IRAccess
{
	public interface IRImageRenderingInfo
	{
        /// <summary>
        /// Each sub-object getter is read-only, so callers change the settings through the object
        /// that is returned, not by replacing it.
        /// </summary>
        EmissivityBGTempTransmission EBT
        {
            get;
        }

        MarkersCollection Markers {
            get;
        }

        //------------------------------------
        // Calibration info
		//
		CalibrationInfo CalInfo {
			get;
		}

		//------------------------------------
		// Image info
		//
		IRImageInfo ImageInfo {
			get;
		}

		//------------------------------------
		// Camera info
		//
		IRCameraInfo CameraInfo {
			get;
		}

		//------------------------------------
		// Palette object (assigned to IRFile obj)
		//
		IRPalette Palette {
			get;
		}

		//------------------------------------
		// Timestamp property
		//
		DateTime Timestamp {get;}

		//------------------------------------
		// Model Embedded Images properties
		//
		Boolean HasEmbeddedControlImage {get;}
		Boolean HasEmbeddedControlMovie {get;}

		//------------------------------------
		// Thumbnail property
		//
		Bitmap ThumbnailSourceControlImage {
			get;
            set;
		}

		//------------------------------------
		// PIP mode property and supplementary APIs
		//
		Boolean PIPMode {
			get;
			set;
		}

		int DeltaTRefPoint {
			get;
			set;
		}

		int BlendingLevel {
			get;
			set;
		}

		Boolean IsPIPModeSupported {
			get;
		}

		Boolean IsPIPModeRequired {
			get;
		}

        Boolean IsFSModeRequired
        {
            get;
        }
        
        /// <summary>
        /// GetPIPAreaSize is a method rather than a property and returns a System.Drawing.Size.
        /// </summary>
        System.Drawing.Size GetPIPAreaSize();

        // Image Sharpening Mode property and supplementary APIs
        //
        IMAGE_SHARPENING_MODE ImageSharpeningMode
        {
            get;
            set;
        }

        Boolean IsImageSharpeningModeSupported
        {
            get;
        }

        /// <summary>
        /// The sharpening settings are passed as a single string, separate from the
        /// IMAGE_SHARPENING_MODE value above.
        /// </summary>
        String ImageSharpeningModeSettings
        {
            get;
            set;
        }
	}
}
