/*
 * Gives typed read and write access to a version-2 thermal image info block of 332 bytes held by
 * the IS2 data proxy. It also keeps emissivity, background temperature and transmission values in
 * memory only. Each method that touches the block first checks that the embedded size equals
 * InfoSize. On a mismatch or a missing block it returns a default or an error code, or writes
 * nothing. One 32-bit flags word packs the alpha level, language code, display temperature unit
 * and seven on/off switches, and each setter rewrites only its own bits. PIP, blending and alarm
 * support all follow from whether a visual image of nonzero size is recorded, and user-defined
 * markers are read from an array placed straight after the block.
 */
using System;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Selmetra.Thermography.IS2
{
    internal abstract class RomulusImageInfoRoot : IS2DataProxy, IIRImageInfoV1
    {
        /// <summary>
        /// RomulusImageInfo_V2 requires this block size and version when data is loaded, and every
        /// block read here compares the embedded size with InfoSize.
        /// </summary>
        protected const uint InfoSize = 332;
        protected const uint InfoVersion = 2;

        /// <summary>
        /// Status codes returned by the setters and SetPIPMode; 0 means the value was stored.
        /// </summary>
        private const int cWRITE_SUCCEEDED = 0;
        private const int cUNSUPPORTED_OPERATION_ERROR = 50;
        private const int cPARAMETER_ERROR = 87;
        private const int cNO_DATA_ERROR = 5023;

        /// <summary>
        /// Lens model strings and marker names are read as at most 32 UTF-16 characters each.
        /// </summary>
        private const int cIR_LENS_MODEL_STRING_SIZE = 32;
        private const uint cMARKER_NAME_MAX_SIZE = 32;

        // The marker's UTF-16 name, up to the first NUL or maxSize characters.
        private static unsafe string GetMarkerName(USER_DEFINED_MARKER_V1* marker, uint maxSize)
        {
            int length = 0;
            while (length < maxSize && 0 != marker->markerName[length])
                length++;
            return new string((char*)marker->markerName, 0, length);
        }
        /// <summary>
        /// Fixed IR image dimensions reported by GetIRDataWidth and GetIRDataHeight; pixel-index
        /// and centre-box arithmetic divides by or halves these.
        /// </summary>
        private const ushort IR_SENSOR_WIDTH = 120;
        private const ushort IR_SENSOR_HEIGHT = 160;
        /// <summary>
        /// A visual image of exactly this width makes IsPIPModeSupported true even when the PIP
        /// flag is clear.
        /// </summary>
        private const int AUGMAVISION_VERTICAL_IMAGE_SIZE = 1200;
        private const float cABSOLUTE_ZERO_CELSIUS = -273.15f;

        /// <summary>
        /// Layout of the flags word: bits 0-7 alpha level, 8-13 language code, 14 PIP, 15 cold
        /// point, 16 hot point, 17 centre point, 18 centre box, 19 radiometric annotations, 20-22
        /// display temperature unit. Each MASK covers its field starting at its BIT_INDEX.
        /// </summary>
        private const uint ALPHA_MASK = 0x000000FF;
        private const uint LANG_MASK = 0x00003F00;
        private const int LANG_BIT_INDEX = 8;
        private const uint PIP_MASK = 0x00004000;
        private const int PIP_BIT_INDEX = 14;
        private const uint COLDPOINT_MASK = 0x00008000;
        private const int COLDPOINT_BIT_INDEX = 15;
        private const uint HOTPOINT_MASK = 0x00010000;
        private const int HOTPOINT_BIT_INDEX = 16;
        private const uint CENTERPOINT_MASK = 0x00020000;
        private const int CENTERPOINT_BIT_INDEX = 17;
        private const uint CENTERBOX_MASK = 0x00040000;
        private const int CENTERBOX_BIT_INDEX = 18;
        private const uint RADIOMETRIC_ANNOTATIONS_MASK = 0x00080000;
        private const int RADIOMETRIC_ANNOTATIONS_BIT_INDEX = 19;
        private const uint TEMP_UNIT_MASK = 0x00700000;
        private const int TEMP_UNIT_BIT_INDEX = 20;
        /// <summary>
        /// This bit belongs to the value from GetCenterBoxFlags, not to the flags word;
        /// GetShowCenterbox moves it into CENTERBOX_MASK.
        /// </summary>
        private const uint CENTERBOX_VISIBLE_FLAG = 0x00000001;

        /// <summary>
        /// Stored only in this object and never written to the block; the setters accept any value
        /// and always report success.
        /// </summary>
        protected float _emissivity;
        protected float _bgTempC;
        protected float _transmissionFactor;

        protected RomulusImageInfoRoot(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle imageInfoData) :
            base(dataHost, tiDeviceFamily, imageInfoData)
        {
            _emissivity = 0.0f;
            // -274 lies below absolute zero (-273.15 °C), so it is outside any physical
            // temperature.
            _bgTempC = -274.0f;
            _transmissionFactor = 0.0f;
        }

        /// <summary>
        /// Returns null whenever the embedded size differs from InfoSize, so a wrongly sized block
        /// is handled exactly like a missing one. Each caller checks for null before dereferencing.
        /// </summary>
        protected unsafe THERMAL_IMAGE_INFO_DATA_V2* GetDataPtr_V2()
        {
            if (GetIS2DataEmbeddedSize() != InfoSize)
            {
                return null;
            }
            return (THERMAL_IMAGE_INFO_DATA_V2*)GetIS2DataPtr();
        }

        /// <summary>
        /// Reads 32 characters at the primary offset. It returns an empty string instead of null
        /// when the block is missing or wrongly sized, or when the read yields null.
        /// </summary>
        protected unsafe String ExtractIRLensString(int primaryIRLensStringOffset, int addOnIRLensStringOffset)
        {
            if (GetIS2DataEmbeddedSize() != InfoSize || GetIS2DataPtr() == null)
            {
                return String.Empty;
            }
            String irLensString = ExtractFixedLengthUnicodeString(GetIS2DataPtr(), primaryIRLensStringOffset, cIR_LENS_MODEL_STRING_SIZE);
            if (irLensString == null)
            {
                irLensString = String.Empty;
            }
            return irLensString;
        }

        /// <summary>
        /// A visual image counts as present only when both its width and height are nonzero. The
        /// PIP, full-screen, blending and alarm checks all build on this.
        /// </summary>
        protected Boolean HasAssociatedControlImage()
        {
            return (GetVLDataWidth() > 0) && (GetVLDataHeight() > 0);
        }

        protected uint GetNumCenterPointPixels()
        {
            return 1;
        }

        protected unsafe uint GetFirstCenterPointPixelIndex()
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = GetDataPtr_V2();
            // 0 when there is no usable block.
            return ( null == dataPtr ) ? 0u : (uint)dataPtr->firstCenterPoint;
        }

        /// <summary>
        /// Converts a row-major pixel index into coordinates; pass -1 to use the IR data width. For
        /// example, with width 120 and index 250: Y = 250 / 120 = 2 and X = 250 - 2 * 120 = 10.
        /// </summary>
        protected Point GetPointCoordinates(uint pixelIndex, int sensorWidth)
        {
            uint width = (-1 == sensorWidth) ? GetIRDataWidth() : (uint)sensorWidth;
            Point pixelCoord = default(Point);
            pixelCoord.Y = (int)( pixelIndex / width );
            pixelCoord.X = (int)pixelIndex - pixelCoord.Y * (int)width;
            return pixelCoord;
        }

        /***************************************
        ***** IIRImageInfoV1 implementation *****
        ****************************************/
        public virtual Boolean IsInitialized()
        {
            return true;
        }

        public virtual float GetEmissivity()
        {
            return _emissivity;
        }

        public virtual int SetEmissivity(float em)
        {
            _emissivity = em;
            return cWRITE_SUCCEEDED;
        }

        public virtual float GetBgTempC()
        {
            return _bgTempC;
        }

        public virtual int SetBgTempC(float bgTempC)
        {
            _bgTempC = bgTempC;
            return cWRITE_SUCCEEDED;
        }

        public virtual unsafe TemperatureUnit GetDisplayTemperatureUnits()
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = GetDataPtr_V2();
            uint etuFlags = ( null == dataPtr ) ? 0u : dataPtr->flags;
            // Isolates bits 20-22. For example, flags 0x00200000 give (0x00200000 & 0x00700000) >>
            // 20 = 2. With no block the result is 0.
            return (TemperatureUnit)(int)( ( etuFlags & TEMP_UNIT_MASK ) >> TEMP_UNIT_BIT_INDEX );
        }

        public virtual unsafe int SetDisplayTemperatureUnits(TemperatureUnit dispTU)
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = GetDataPtr_V2();
            if (null == dataPtr)
            {
                return cNO_DATA_ERROR;
            }
            switch (dispTU)
            {
            case TemperatureUnit.Celsius:
            case TemperatureUnit.Fahrenheit:
            case TemperatureUnit.Kelvin:
                // Replaces only bits 20-22 with the new unit. flags ^ new marks the bits that
                // differ, & TEMP_UNIT_MASK keeps only those inside the field, and XOR-ing them
                // back flips exactly those bits. Any other unit returns the parameter error and
                // leaves the flags unchanged.
                dataPtr->flags ^= ( dataPtr->flags ^ ( ( (uint)dispTU ) << TEMP_UNIT_BIT_INDEX ) ) & TEMP_UNIT_MASK;
                // Keeps this object reachable until the write through the raw pointer has
                // finished.
                GC.KeepAlive( this );
                return cWRITE_SUCCEEDED;
            default:
                GC.KeepAlive( this );
                return cPARAMETER_ERROR;
            }
        }

        public virtual unsafe Boolean GetShowRadiometricAnnotations()
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = GetDataPtr_V2();
            if (null == dataPtr)
            {
                return false;
            }
            return ( ( dataPtr->flags & RADIOMETRIC_ANNOTATIONS_MASK ) >> RADIOMETRIC_ANNOTATIONS_BIT_INDEX ) != 0;
        }

        public virtual unsafe void SetShowRadiometricAnnotations(Boolean showRA)
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = GetDataPtr_V2();
            if (null != dataPtr)
            {
                uint etuFlags = dataPtr->flags;
                // Same masked replace on bit 19; in C# & binds tighter than ^. For example, with
                // showRA true and bit 19 clear in f, ((1 << 19) ^ f) & mask is 0x00080000, and XOR
                // with f sets only that bit.
                dataPtr->flags = ((((showRA == true) ? 1u : 0u) << RADIOMETRIC_ANNOTATIONS_BIT_INDEX) ^ etuFlags) & RADIOMETRIC_ANNOTATIONS_MASK ^ etuFlags;
            }
        }

        public virtual unsafe Byte GetZoomFactor()
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = GetDataPtr_V2();
            return ( null == dataPtr ) ? (Byte)0 : (Byte)dataPtr->zoomFactor;
        }

        public virtual unsafe int SetZoomFactor(Byte zoomFactor)
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = GetDataPtr_V2();
            if (null == dataPtr)
            {
                return cNO_DATA_ERROR;
            }
            dataPtr->zoomFactor = zoomFactor;
            return cWRITE_SUCCEEDED;
        }

        public virtual Byte GetCenterPointWidth()
        {
            return 1;
        }

        public virtual int SetCenterPointWidth(Byte cpWidth)
        {
            return cUNSUPPORTED_OPERATION_ERROR;
        }

        public virtual unsafe Boolean GetShowCenterpoint()
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = GetDataPtr_V2();
            if (null == dataPtr)
            {
                return false;
            }
            return ( ( dataPtr->flags & CENTERPOINT_MASK ) >> CENTERPOINT_BIT_INDEX ) != 0;
        }

        public virtual unsafe void SetShowCenterpoint(Boolean showCP)
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = GetDataPtr_V2();
            if (null != dataPtr)
            {
                uint etuFlags = dataPtr->flags;
                // Same masked replace, on bit 17 only.
                dataPtr->flags = ((((showCP == true) ? 1u : 0u) << CENTERPOINT_BIT_INDEX) ^ etuFlags) & CENTERPOINT_MASK ^ etuFlags;
            }
        }

        public virtual unsafe Boolean GetShowCenterbox()
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = GetDataPtr_V2();
            if (null == dataPtr)
            {
                return false;
            }
            uint etuFlags = dataPtr->flags;
            // When the centre-box bit is clear but GetCenterBoxFlags carries the visible flag, the
            // setting is moved into the flags word and cleared from the other value. This class's
            // GetCenterBoxFlags returns 0, so the move happens only when a subclass overrides it.
            if (0 == ( etuFlags & CENTERBOX_MASK ))
            {
                uint centerBoxFlags = GetCenterBoxFlags();
                if (0 != ( centerBoxFlags & CENTERBOX_VISIBLE_FLAG ))
                {
                    SetShowCenterbox(true);
                    SetCenterBoxFlags(centerBoxFlags & ~CENTERBOX_VISIBLE_FLAG);
                    // The local copy must be updated as well, because it was read before
                    // SetShowCenterbox wrote the block.
                    etuFlags |= CENTERBOX_MASK;
                }
            }
            return ( ( etuFlags & CENTERBOX_MASK ) >> CENTERBOX_BIT_INDEX ) != 0;
        }

        public virtual unsafe void SetShowCenterbox(Boolean showCB)
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = GetDataPtr_V2();
            if (null != dataPtr)
            {
                uint etuFlags = dataPtr->flags;
                // Same masked replace, on bit 18 only.
                dataPtr->flags = ((((showCB == true) ? 1u : 0u) << CENTERBOX_BIT_INDEX) ^ etuFlags) & CENTERBOX_MASK ^ etuFlags;
            }
        }

        public virtual int GetHotpointPixelIndex()
        {
            // -1: no hot-point position is provided by this class.
            return -1;
        }

        public virtual unsafe Boolean GetShowHotpoint()
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = GetDataPtr_V2();
            if (null == dataPtr)
            {
                return false;
            }
            return ( ( dataPtr->flags & HOTPOINT_MASK ) >> HOTPOINT_BIT_INDEX ) != 0;
        }

        public virtual unsafe void SetShowHotpoint(Boolean showHot)
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = GetDataPtr_V2();
            if (null != dataPtr)
            {
                uint etuFlags = dataPtr->flags;
                // Same masked replace, on bit 16 only.
                dataPtr->flags = ((((showHot == true) ? 1u : 0u) << HOTPOINT_BIT_INDEX) ^ etuFlags) & HOTPOINT_MASK ^ etuFlags;
            }
        }

        public virtual int GetColdpointPixelIndex()
        {
            return -1;
        }

        public virtual unsafe Boolean GetShowColdpoint()
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = GetDataPtr_V2();
            if (null == dataPtr)
            {
                return false;
            }
            return ( ( dataPtr->flags & COLDPOINT_MASK ) >> COLDPOINT_BIT_INDEX ) != 0;
        }

        public virtual unsafe void SetShowColdpoint(Boolean showCold)
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = GetDataPtr_V2();
            if (null != dataPtr)
            {
                uint etuFlags = dataPtr->flags;
                // Same masked replace, on bit 15 only.
                dataPtr->flags = ((((showCold == true) ? 1u : 0u) << COLDPOINT_BIT_INDEX) ^ etuFlags) & COLDPOINT_MASK ^ etuFlags;
            }
        }

        public virtual Boolean IsPIPModeSupported()
        {
            // Requires a visual image, and also either a 1200-wide visual image or the PIP flag
            // already set. For example, a 640x480 visual image with the PIP bit clear is not
            // supported.
            Boolean isPreIRLensOnPIPModePresent = HasAssociatedControlImage();
            Boolean isPostIRLensOnPIPModePresent = ( AUGMAVISION_VERTICAL_IMAGE_SIZE == GetVLDataWidth() );
            // Reads the raw flag rather than GetPIPMode, because GetPIPMode calls this method and
            // would recurse.
            Boolean isPIPModeEnabled = GetPIPModeFlag();
            return isPreIRLensOnPIPModePresent && ( isPostIRLensOnPIPModePresent || isPIPModeEnabled );
        }

        public virtual Boolean IsPIPModeRequired()
        {
            Boolean isPreIRLensOnPIPModePresent = HasAssociatedControlImage();
            Boolean isPostIRLensOnPIPModePresent = ( AUGMAVISION_VERTICAL_IMAGE_SIZE == GetVLDataWidth() );
            Boolean isPIPModeEnabled = GetPIPModeFlag();
            // Always false here, so SetPIPMode never refuses to turn PIP off unless a subclass
            // overrides this method.
            return false;
        }

        public virtual Boolean IsFSModeRequired()
        {
            // Full-screen mode is required exactly when there is no visual image; in that case
            // SetPIPMode refuses to enable PIP.
            return !HasAssociatedControlImage();
        }

        public virtual Boolean IsBlendingLevelAdjustmentSupported()
        {
            return HasAssociatedControlImage();
        }

        public virtual Boolean IsTempAlarmsSupported()
        {
            return HasAssociatedControlImage();
        }

        // The centre point's sensor coordinates: its pixel index over the width of the given sensor
        // size, or of the IR data when none is given.
        public virtual unsafe System.Drawing.Point GetCenterpoint(System.Drawing.Size* irSensorSize)
        {
            int width = irSensorSize != null ? irSensorSize->Width : GetIRDataWidth();
            uint idx = GetFirstCenterPointPixelIndex();
            // A width of 0 or less gives Point.Empty instead of dividing. For example, index 9660
            // with width 120 gives X = 9660 % 120 = 60 and Y = 9660 / 120 = 80.
            return width > 0 ? new System.Drawing.Point((int)(idx % (uint)width), (int)(idx / (uint)width)) : System.Drawing.Point.Empty;
        }

        public virtual ushort GetIRDataWidth()
        {
            return IR_SENSOR_WIDTH;
        }

        public virtual ushort GetIRDataHeight()
        {
            return IR_SENSOR_HEIGHT;
        }

        public virtual unsafe ushort GetVLDataWidth()
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = GetDataPtr_V2();
            // 0 when there is no block, which makes HasAssociatedControlImage report no visual
            // image.
            uint vliWidth = ( null == dataPtr ) ? 0u : (uint)dataPtr->visualImageWidth;
            return (ushort)vliWidth;
        }

        public virtual unsafe ushort GetVLDataHeight()
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = GetDataPtr_V2();
            uint vliHeight = ( null == dataPtr ) ? 0u : (uint)dataPtr->visualImageHeight;
            return (ushort)vliHeight;
        }

        public virtual unsafe long GetImageTimestampInWindowsFormat()
        {
            long timestampInWindowsFormat;
            // Returns -1 when the block is missing or wrongly sized, or when it stores a negative
            // value. Otherwise the stored value goes through
            // ClassicWallClock.ConvertFromRomulusToWindowsTimestampNanos.
            if (GetIS2DataEmbeddedSize() == InfoSize)
            {
                THERMAL_IMAGE_INFO_DATA_V2* dataPtr = (THERMAL_IMAGE_INFO_DATA_V2*)GetIS2DataPtr();
                if (dataPtr != null)
                {
                    timestampInWindowsFormat = dataPtr->captureWindowsTimestamp;
                    if (timestampInWindowsFormat >= 0)
                    {
                        long convertedTimestamp = ClassicWallClock.ConvertFromRomulusToWindowsTimestampNanos(timestampInWindowsFormat);
                        GC.KeepAlive( this );
                        return convertedTimestamp;
                    }
                }
            }
            return -1L;
        }

        public virtual IRLENS_TYPE GetIRLensType()
        {
            return IRLENS_TYPE.IRLENS_TYPE_UNDEFINED;
        }

        public virtual ADDON_IRLENS_TYPE GetAddOnIRLensType()
        {
            return ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_NONE;
        }

        public virtual unsafe int GetLanguageCode()
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr;
            if (GetIS2DataEmbeddedSize() == InfoSize)
            {
                dataPtr = (THERMAL_IMAGE_INFO_DATA_V2*)GetIS2DataPtr();
                if (dataPtr != null)
                {
                    // Bits 8-13, so the result lies between 0 and 63; it is also 0 when there is
                    // no block.
                    return (int)( ( dataPtr->flags & LANG_MASK ) >> LANG_BIT_INDEX );
                }
            }
            return 0;
        }

        public virtual float GetTransmissionCorrectionCoefficient()
        {
            return _transmissionFactor;
        }

        public virtual int SetTransmissionCorrectionCoefficient(float transmissionCoeff)
        {
            _transmissionFactor = transmissionCoeff;
            return cWRITE_SUCCEEDED;
        }

        public virtual unsafe Boolean GetPIPMode()
        {
            if (GetIS2DataEmbeddedSize() == InfoSize)
            {
                THERMAL_IMAGE_INFO_DATA_V2* dataPtr = (THERMAL_IMAGE_INFO_DATA_V2*)GetIS2DataPtr();
                // The PIP bit is reported only while IsPIPModeSupported holds, so a set bit still
                // reads as false without a visual image. GetPIPModeFlag reads the bit without this
                // condition.
                if (dataPtr != null && IsPIPModeSupported())
                {
                    Boolean pipMode = ( ( dataPtr->flags & PIP_MASK ) >> PIP_BIT_INDEX ) != 0;
                    return pipMode;
                }
            }
            return false;
        }

        public virtual unsafe int SetPIPMode(Boolean pipMode)
        {
            if (GetIS2DataEmbeddedSize() != InfoSize)
            {
                return cNO_DATA_ERROR;
            }
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr = (THERMAL_IMAGE_INFO_DATA_V2*)GetIS2DataPtr();
            if (dataPtr == null)
            {
                return cNO_DATA_ERROR;
            }
            // Compares against the value GetPIPMode reports, so a request that matches the current
            // state succeeds without writing.
            if (GetPIPMode() == pipMode)
            {
                return cWRITE_SUCCEEDED;
            }
            Boolean pipModePossible = IsPIPModeSupported();
            if (!pipModePossible && !pipMode)
            {
                return cWRITE_SUCCEEDED;
            }
            Boolean pipModeRequired = IsPIPModeRequired();
            Boolean fsModeRequired = IsFSModeRequired();
            // Enabling PIP without a visual image, or disabling it where it is required, is
            // refused before the general support check.
            Boolean invalidChangeRequested = pipModeRequired && !pipMode;
            if ((fsModeRequired && pipMode) || invalidChangeRequested)
            {
                return cUNSUPPORTED_OPERATION_ERROR;
            }
            if (!pipModePossible)
            {
                return cUNSUPPORTED_OPERATION_ERROR;
            }
            uint etuFlags = dataPtr->flags;
            // Writes bit 14 only. For example, with a 1200x900 visual image and the bit clear,
            // SetPIPMode(true) passes every check above and sets bit 14.
            dataPtr->flags = ((((pipMode == true) ? 1u : 0u) << PIP_BIT_INDEX) ^ etuFlags) & PIP_MASK ^ etuFlags;
            return cWRITE_SUCCEEDED;
        }

        public virtual unsafe Boolean GetPIPModeFlag()
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr;
            if (GetIS2DataEmbeddedSize() == InfoSize)
            {
                dataPtr = (THERMAL_IMAGE_INFO_DATA_V2*)GetIS2DataPtr();
                if (dataPtr != null)
                {
                    Boolean pipModeFlag = ( ( dataPtr->flags & PIP_MASK ) >> PIP_BIT_INDEX ) != 0;
                    return pipModeFlag;
                }
            }
            return false;
        }

        public virtual unsafe Byte GetAlphaLevel()
        {
            // 255 is returned when there is no block or no visual image; otherwise the low byte of
            // the flags word is returned.
            Byte alphaLevelValue = 255; /**< 0% / 100% */
            if (GetIS2DataEmbeddedSize() == InfoSize)
            {
                THERMAL_IMAGE_INFO_DATA_V2* dataPtr = (THERMAL_IMAGE_INFO_DATA_V2*)GetIS2DataPtr();
                if (dataPtr != null && IsBlendingLevelAdjustmentSupported())
                {
                    alphaLevelValue = (Byte)( dataPtr->flags & ALPHA_MASK );
                }
            }
            return alphaLevelValue;
        }

        public virtual unsafe Byte SetAlphaLevel(Byte alphaLevel)
        {
            // Returns the value the block now holds. That is alphaLevel when it was written, or
            // 255 when nothing changed.
            Byte alphaLevelValue = 255; /**< 0% / 100% */
            if (GetIS2DataEmbeddedSize() == InfoSize)
            {
                THERMAL_IMAGE_INFO_DATA_V2* dataPtr = (THERMAL_IMAGE_INFO_DATA_V2*)GetIS2DataPtr();
                if (dataPtr != null && IsBlendingLevelAdjustmentSupported())
                {
                    // Clears bits 0-7 and ORs in the byte. A Byte cannot reach past bit 7, so the
                    // other flags survive.
                    dataPtr->flags = ( dataPtr->flags & ~ALPHA_MASK ) | alphaLevel;
                    alphaLevelValue = alphaLevel;
                }
            }
            return alphaLevelValue;
        }

        public virtual String GetIRLensDescription()
        {
            return null;
        }

        public virtual String GetIRLensSerialNumber()
        {
            return null;
        }

        public virtual int PopulatePropertiesTo(IS2Loader loader, IIRImageInfo imageInfo, ICameraAvailableIRData cameraAvailablePData, IGladiatorCenterbox centerboxData, Boolean initialPropertiesMigration)
        {
            // Passes this object as the source. PopulatePropertiesFrom passes it as the target, in
            // the opposite argument position.
            return ImageInfoV1Helpers.PopulatePropertiesTo(loader, this, imageInfo, cameraAvailablePData, centerboxData, initialPropertiesMigration);
        }

        public virtual int PopulatePropertiesFrom(IS2Loader loader, IIRImageInfo imageInfo, ICameraAvailableIRData cameraAvailablePData, IGladiatorCenterbox centerboxData)
        {
            return ImageInfoV1Helpers.PopulatePropertiesFrom(loader, imageInfo, this, cameraAvailablePData, centerboxData);
        }

        /// <summary>
        /// Both paths give half the IR width, 120 &gt;&gt; 1 = 60. The height methods give 160
        /// &gt;&gt; 1 = 80, and the maximum sizes equal the minimums.
        /// </summary>
        public virtual unsafe uint GetMinimumCenterBoxWidth()
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr;
            if (GetIS2DataEmbeddedSize() != InfoSize)
            {
                dataPtr = null;
            }
            else
            {
                dataPtr = (THERMAL_IMAGE_INFO_DATA_V2*)GetIS2DataPtr();
            }
            if (null == dataPtr)
            {
                return (uint)GetIRDataWidth() >> 1;
            }
            return (uint)GetIRDataWidth() >> 1;
        }

        public virtual unsafe uint GetMinimumCenterBoxHeight()
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr;
            if (GetIS2DataEmbeddedSize() != InfoSize)
            {
                dataPtr = null;
            }
            else
            {
                dataPtr = (THERMAL_IMAGE_INFO_DATA_V2*)GetIS2DataPtr();
            }
            if (null == dataPtr)
            {
                return (uint)GetIRDataHeight() >> 1;
            }
            return (uint)GetIRDataHeight() >> 1;
        }

        public virtual unsafe uint GetMaximumCenterBoxWidth()
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr;
            if (GetIS2DataEmbeddedSize() != InfoSize)
            {
                dataPtr = null;
            }
            else
            {
                dataPtr = (THERMAL_IMAGE_INFO_DATA_V2*)GetIS2DataPtr();
            }
            if (null == dataPtr)
            {
                return (uint)GetIRDataWidth() >> 1;
            }
            return (uint)GetIRDataWidth() >> 1;
        }

        public virtual unsafe uint GetMaximumCenterBoxHeight()
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr;
            if (GetIS2DataEmbeddedSize() != InfoSize)
            {
                dataPtr = null;
            }
            else
            {
                dataPtr = (THERMAL_IMAGE_INFO_DATA_V2*)GetIS2DataPtr();
            }
            if (null == dataPtr)
            {
                return (uint)GetIRDataHeight() >> 1;
            }
            return (uint)GetIRDataHeight() >> 1;
        }

        public virtual uint GetCenterBoxFlags()
        {
            return 0;
        }

        public virtual uint SetCenterBoxFlags(uint value)
        {
            return 0;
        }

        public virtual unsafe Rectangle GetCenterBoxRectangle()
        {
            THERMAL_IMAGE_INFO_DATA_V2* dataPtr;
            if (GetIS2DataEmbeddedSize() != InfoSize)
            {
                dataPtr = null;
            }
            else
            {
                dataPtr = (THERMAL_IMAGE_INFO_DATA_V2*)GetIS2DataPtr();
            }
            Rectangle cbRect;
            if (null == dataPtr)
            {
                // Without a block, the rectangle is a centred box of half the IR size: (30, 40,
                // 60, 80).
                cbRect = new Rectangle(GetIRDataWidth() >> 2, GetIRDataHeight() >> 2, GetIRDataWidth() >> 1, GetIRDataHeight() >> 1);
            }
            else
            {
                // Corners are stored as pixel indexes. The +1 makes the lower-right pixel part of
                // the rectangle. For example, indexes 4830 and 14369 give corners (30, 40) and
                // (89, 119), so the rectangle is L30 T40 R90 B120, 60 by 80.
                Point upLeft = GetPointCoordinates( (uint)dataPtr->cbUpLeft, GetIRDataWidth() );
                Point upRight = GetPointCoordinates( (uint)dataPtr->cbRightDown, GetIRDataWidth() );
                cbRect = Rectangle.FromLTRB( upLeft.X, upLeft.Y, upRight.X + 1, upRight.Y + 1 );
            }
            return cbRect;
        }

        /// <summary>
        /// Fixed values: the centre-box temperature is never valid, and its average is absolute
        /// zero (-273.15 °C). The matching setters ignore their input.
        /// </summary>
        public virtual Boolean GetCenterBoxTemperatureIsValid()
        {
            return false;
        }

        public virtual void SetCenterBoxTemperatureIsValid(Boolean flag)
        {}

        public virtual float GetCenterBoxAverageTemperature()
        {
            return cABSOLUTE_ZERO_CELSIUS;
        }

        public virtual void SetCenterBoxAverageTemperature(float value)
        {}

        public virtual unsafe uint GetUserDefinedMarkersCount()
        {
            if (GetIS2DataEmbeddedSize() == InfoSize)
            {
                THERMAL_IMAGE_INFO_DATA_V2* dataPtr = (THERMAL_IMAGE_INFO_DATA_V2*)GetIS2DataPtr();
                if (dataPtr != null)
                {
                    // Returns the count as stored. GetUserDefinedMarkerInfo still checks that each
                    // marker lies inside the data.
                    return (uint)dataPtr->userDefinedMarkerCount;
                }
            }
            return 0;
        }

        /// <summary>
        /// Markers form an array directly after the V2 block. The ref outputs are assigned only
        /// when true is returned; on false the caller's values stay as they were.
        /// </summary>
        public virtual unsafe Boolean GetUserDefinedMarkerInfo(uint markerIndex, ref String markerName, ref uint markerEnabledFlag, ref uint markerType, ref int markerPixelIndexUL, ref int markerPixelIndexLR, ref float markerEmissivity, ref float markerBackgroundTemp, ref float markerTransmission)
        {
            if (GetIS2DataEmbeddedSize() == InfoSize)
            {
                USER_DEFINED_MARKER_V1* marker;
                THERMAL_IMAGE_INFO_DATA_V2* dataPtr = (THERMAL_IMAGE_INFO_DATA_V2*)GetIS2DataPtr();
                if (dataPtr != null && markerIndex < (uint)dataPtr->userDefinedMarkerCount)
                {
                    // Computed in long so that a large index cannot overflow. The end of marker i
                    // is sizeof(V2 block) + (i + 1) * sizeof(marker), and it must be a valid data
                    // offset before the pointer is formed.
                    long markerEndOffset = (long)sizeof( THERMAL_IMAGE_INFO_DATA_V2 ) + ( (long)markerIndex + 1L ) * sizeof( USER_DEFINED_MARKER_V1 );
                    if (markerEndOffset > int.MaxValue || !IsValidIS2DataOffset( (int)markerEndOffset ))
                    {
                        return false;
                    }
                    marker = (USER_DEFINED_MARKER_V1*)((byte*)dataPtr + ( markerIndex * sizeof( USER_DEFINED_MARKER_V1 ) ) + sizeof( THERMAL_IMAGE_INFO_DATA_V2 ));
                    if (null != marker)
                    {
                        markerName = GetMarkerName(marker, cMARKER_NAME_MAX_SIZE );
                        markerEnabledFlag = marker->enabledFlag;
                        markerType = marker->type;
                        markerPixelIndexUL = marker->pixelIndexUL;
                        markerPixelIndexLR = marker->pixelIndexLR;
                        markerEmissivity = marker->emissivity;
                        markerBackgroundTemp = marker->backgroundTemp;
                        markerTransmission = marker->transmission;
                        return true;
                    }
                }
            }
            return false;
        }

        public virtual InterpolationScheme GetInterpolationScheme()
        {
            return InterpolationScheme.INTERP_LINEAR;
        }
    }
}
