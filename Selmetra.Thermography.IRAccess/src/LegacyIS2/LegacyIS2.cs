using System;
using System.Linq;
using System.Runtime.InteropServices;
namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary>
    /// Segment type codes; the numbers are persisted in files, so existing values must not change.
    /// Several names deliberately share a value, so a value-to-name lookup returns only one of
    /// them.
    /// </summary>
    public enum SegmentTypes
    {
        // THE ST_NONE TYPE DOES NOT HAVE ALL THE FIELDS OF SEGMENT_HEADER.  SO DO NOT USE THIS TYPE WITH ALL
						// THE FIELDS OF SEGMENT_HEADER.
						ST_NONE,
						/// <summary>
						/// Padding sits at the top of the 16-bit range, clear of every grouped code
						/// below.
						/// </summary>
						ST_PADDING								= 0xffff,

						// Various Camera and User Data
						ST_CAMERAINFO							= 1,
						/// <summary>
						/// Implicitly 2, and ST_CAMERAINFO_GLADIATOR is implicitly 3.
						/// </summary>
						ST_SECURITYINFO							,
						// Same as ST_ThermalCameraInfo above. The ThermalCameraInfo definition is rationalized to work for both thermal and visible imaging. So ThermalCameraInfo is to be used from the Gladiator Era onwards and the CameraInfo is not to be used.				
						ST_CAMERAINFO_GLADIATOR					,
			 			/// <summary>
			 			/// An alias for the same code 3, not a separate segment type.
			 			/// </summary>
			 			ST_THERMAL_IMAGER_INFO					= ST_CAMERAINFO_GLADIATOR,

						// Various Pixel Data
						ST_YDATA								= 16,// Obsolete
						ST_TEMPERATUREDATA						,//Obsolete SIR TemperatureData
						ST_JPEGDATA								,
						ST_CONTROLIMAGE							,//Obsolete Jpeg Pixel Data
						ST_INSIGHTDATA							,//Obsolete InsightData SIR3000 Data
						ST_FLOATDATA							,
						ST_CONTROLIMAGE_640_480					,//Obsolete used by 3050/4050 SIR cameras
						ST_PDATA								,
						ST_VLDATA								,
						
						// Thumbnail Data
						ST_PALETTEDATA							,	// Do not change the relative order of ST_PALLETDATAST_THUMBNAIL,  ST_THUMBNAILDATA and ST_THUMBNAILIMAGE.   This is by design
						ST_THUMBNAIL							= 32,// Do not change the relative order of ST_PALLETDATAST_THUMBNAIL,  ST_THUMBNAILDATA and ST_THUMBNAILIMAGE.   This is by design
						ST_THUMBNAILDATA						,
						ST_THUMBNAILIMAGE						,
						
						/// the feature upgrades information has been 
						///				approved to be included in the structure
      					ST_TRANSMISSION							,
						ST_FEATURES_UPGRADES					,

						// Visible Image Data
						ST_VLDATA_REFERENCE_IMAGE				= 37,

						// Non Primary Palette.  Never to be in primary images.  These are for multiple image only.
						ST_TEMPERATURE_DATA_ROMULUS				= 48,// Obsolete
						/// <summary>
						/// Implicitly 49.
						/// </summary>
						ST_TEMPERATURE_DATA_ROMULUS_ORIGINAL	,// Obsolete


						// Other
						ST_IMAGEINFO							= 64,//Image information - Table0.  Not to be included in offline saved images (Acq SIRs).  These are for images that do not have Table0s
						ST_IMAGECOEFFICIENTS					,//Image coefficients - Table1. - obsolete - the coefficients should only be written into acquisition SIRs
						ST_SIMPLEIMAGEINFO						,	// is not used by any supported Camera firmwares 12/31/2009
						ST_IMAGEMARKERINFO						,	// Obsolete
						ST_IMAGECOEFFICIENTS_GLADIATOR			,//Image coefficients.  To be replaced with ImageCalibrationData in Gladiator Only Rev1
						ST_FUSIONPARALLAXPARAMS					,
						ST_AVAILABLEPDATA_GLADIATOR				,
						ST_CENTERBOX_GLADIATOR					,	// Obsolete

						/// <summary>
						/// Codes from 80 upward run to ST_AUDIODATA at 83.
						/// </summary>
						ST_USERANNOTATIONS						= 80,// Obsolete
						ST_TEXTDATA								,// Obsolete
						ST_COLORALARM							,// Obsolete, SIR3000
						ST_AUDIODATA							,
						
						// Calibration Data
						ST_CALIBRATION_DATA						= 85,// Obsolete
						/// <summary>
						/// Implicitly 86, so it shares a value with
						/// ST_NEMESIS_CALIBRATION_DATA_EXTENSION below.
						/// </summary>
						ST_CALIBRATION_DATA_EXTENSION			,	 // Obsolete.  Was Added temporarily has been immediately replaced by ST_NEMESIS_CALIBRATION_DATA.  Do not use this segment. 

						//Both ST_CALIBRATION_DATA and ST_CALIBRATION_DATA_EXTENSION are both  Obsolete.  They are to be replaced by  ST_NEMESIS_CALIBRATION_DATA
						ST_NEMESIS_CALIBRATION_DATA				= 85,		
						ST_NEMESIS_CALIBRATION_DATA_EXTENSION	= 86,	
							
						// image channel data streaming segments, used by Thermal Reveal
						ST_T_VIDEO								= 87,
						ST_T_VIDEO_INDEX						= 88,
						ST_VL_VIDEO								= 89,	

						// FW update segment
						ST_FWCS									= 96,	

						// Radiometric Annotations
						ST_RADIOMETRICANNOTATION_PALETTE		= 257,
						ST_RADIOMETRICANNOTATION_ISOTHERM		= 258,
						ST_RADIOMETRICANNOTATION_POINT			= 259,
						ST_RADIOMETRICANNOTATION_LINE			= 260,
						ST_RADIOMETRICANNOTATION_BOX			= 261,
						ST_RADIOMETRICANNOTATION_ELLIPSE		= 262,
						ST_RADIOMETRICANNOTATION_POLYGON		= 263,
						ST_RADIOMETRICANNOTATION_PALETTE_GLADIATOR	= 264,
						ST_RADIOMETRICANNOTATION_POINT_GLADIATOR	= 265,
						ST_THUMBNAILIMAGE_SOURCE_CONTROL_IMAGE	= 546, // Obsolete. Used very early in the program life for the first mobile app, development was ceased as more than 90% was completed
	}

    /// <summary>
    /// Pack = 1 gives a byte-exact layout with no padding, so the field order and sizes are the
    /// on-disk record. Reordering, resizing or inserting fields breaks reading of stored data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [Serializable()]
    public struct THERMAL_IMAGER_INFO_DATA_V3 // v3 was introduced in IR9000RM 16.0
    {
	    /// <summary>
	    /// Version and structSize let a reader tell which layout and length it was given.
	    /// </summary>
	    public uint version;   
        public uint structSize;                                                                   
        public uint cameraFamily;              // See TI_DEVICE_FAMILY_MODEL.  This is a persisted. So only change it in a backwards compatible manner
        public uint cameraModelNumber;         // See TI_DEVICE_FAMILY_MODEL.  This is a persisted. So only change it in a backwards compatible manner
        public uint cameraCapabilityFlags;
	    public uint irSensorWidth;
	    public uint irSensorHeight;
	    public uint vlSensorWidth;
	    public uint vlSensorHeight;
        public int centerPointPixelIndex;
        /// <summary>
        /// The number of pixels averaged for the center reading, which starts at
        /// centerPointPixelIndex.
        /// </summary>
        public int numCenterPointPixels;               // normally 1, could be 16 for averaging
        public CALIBRATION_DATE cameraCalibrationDate;         	
        public TI_SERIAL_NUMBER cameraSerialNumber;                // This is the part currently number but now we are combing it with the Serial number
        public TI_SERIAL_NUMBER irEngineSerialNumber;
        public VERSION_DATA_V2 softwareVersion;  
       
        /// <summary>
        /// Each of these text fields is exactly 32 UTF-16 code units, which is 64 bytes when
        /// marshalled. The array must hold exactly SizeConst elements when the struct is
        /// marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
       	 public UInt16[] companyName32Chars; 
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
         public UInt16[] modelName32Chars;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
         public UInt16[] cameraSerialNumber32Chars; 
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
         public UInt16[] irEngineSerialNumber32Chars;
		                        
    }

    /// <summary>
    /// Values below 128 use the Gladiator base and values from 128 use the Nemesis base, matching
    /// TI_DEVICE_FAMILY_MODEL_BASE. The values are stored in cameraFamily and cameraModelNumber, so
    /// they must stay stable.
    /// </summary>
    enum TI_DEVICE_FAMILY_MODEL
    {
        TI_GldUnknown = 0,
        TI_GldE,
        TI_10,
        TI_25,
        TI_R1,
        TI_R,
        TI_5,
        TI_XB,
      TI_9,
      TI_RX,            
      /// <summary>
      /// Resets to 128, so TI32_SERIES_60HZ is 129 and so on through TIR32_9HZ at 133.
      /// </summary>
      TI32_SERIES_9HZ  = 128,
      TI32_SERIES_60HZ, 
      TI32_60HZ,
      TIR32_60HZ,
      TI32_9HZ,
      TIR32_9HZ,     
    };
    
    enum TI_DEVICE_FAMILY_MODEL_BASE
    {
       GLADIATOR_FAMILY_MODEL_BASE = 0,
       NEMESIS_FAMILY_MODEL_BASE = 128
    };


    /// <summary>
    /// These values are persisted, so existing numbers must stay fixed.
    /// </summary>
    public enum T_DATA_FORMAT
    {
        T_DATA_FORMAT_INVALID = 0,
        T_DATA_FORMAT_C_FIXP_S16 = 1,
        T_DATA_FORMAT_C_FIXP_S16_HUF = 2,
        T_DATA_FORMAT_RAW_FIXP_S16 = 3,
        T_DATA_FORMAT_RAW_FIXP_Int32 = 4,

        //Note:
        //When adding a new type which is applicable for MetaData(i.e the pixel data to 
        //be persisted in metadata), keep the enum value less than 256.

    };

    /// <summary>
    /// A byte-packed record whose field order is the stored layout. markerName is 32 UTF-16 code
    /// units.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [Serializable()]
    public struct USER_DEFINED_MARKER_V1
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public UInt16[] markerName;

        public uint markerEnabledFlag;
        public uint markerType;
                
        /// <summary>
        /// Pixel indices of the marker's upper-left and lower-right corners.
        /// </summary>
        public int markerPixelIndexUL;
        public int markerPixelIndexLR;
        public float markerEmissivity;
        public float markerBackgroundTemp;
        public float markerTransmission;
    }

    /// <summary>
    /// A byte-packed record. The layout must match the stored header exactly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [Serializable()]
    public struct VL_DATA_HEADER_V4 // renamed with v4 as per 16.0RM conversion.  See LD_CameraInfoDataBase::SaveToBlokMemBegin 
    {
        public uint version;
        public uint structSize;
        /// <summary>
        /// A non-zero value means the multi-byte data that follows is big-endian.
        /// </summary>
        public uint dataIsInBigEndianFormat;
        public uint vlDataWidth;
        public uint vlDataHeight;
        public int vlDataFormat;
        public uint vlOrientation;
      

        // Visible Image Parallax parameters – these parameters define the amount of shift in pixels between IR Pixel(0,0) and TL Pixel(0,0)
        public int xParallaxOffset;
        public int yParallaxOffset;
      
        // PIP mode FOV size in TL Pixels – used to match IR Pixels  - NOT USED - Duplicate of the above values.  Added above.
        public int pipModeAreaWidth; // = xParallaxOffset
        public int pipModeAreaHeight; // = yParallaxOffset
         
        // PIP Mode FOV size in TL Pixels
        public int pipModeFOVWidth;
        public int pipModeFOVHeight;
        // FS Mode FOV size in TL Pixels
        public int fsModeFOVWidth;
        public int fsModeFOVHeight;
    }
}
