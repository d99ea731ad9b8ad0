/*
 * Converts the packed image-info records of an older thermal-image format into protocol-buffer
 * presentation and marker types. Most display settings live in one 32-bit presentation word: V1_1
 * reaches it through its embedded V1_0 record and V2 through an embedded
 * THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_V2. Both expose the same bit fields as properties and
 * convert them to and from THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB. Center point, center box
 * and user markers become points via a column count, and the parameterless properties use each
 * record's own sensor-width constant. Because every type here is a struct, a setter changes only
 * the instance it runs on, so an edited copy must be stored back for the change to persist.
 */
using System;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary>
    /// Sequential layout with Pack = 1 places the fields back to back with no padding, so field
    /// order here is the byte order of the record: the V1_0 record comes first and the five
    /// center-box words follow it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [Serializable]
    public struct THERMAL_IMAGE_INFO_DATA_V1_1
    {
        public THERMAL_IMAGE_INFO_DATA_V1_0 olderData;

        public uint minimumCenterBoxWidthHeight;
        public uint maximumCenterBoxWidthHeight;
        public uint centerBoxFlags;
        public uint centerBoxLeftTop;
        public uint centerBoxRightBottom;

        /// <summary>
        /// Constants take no storage in the struct, so these defaults do not change the marshalled
        /// size; Centerpoint and Centerbox pass them to the parameterised methods.
        /// </summary>
        private const int _sensorWidth = 320;
        private const int _sensorHeight = 240;

        public ProtocolBuffers.THERMAL_IMAGE_DATE_TIME ImageDateTime
        {
            get
            {
                // The 64-bit value is split by shifting and masking: bits 0-31 hold milliseconds
                // since the start of the day, bits 32-39 the day, bits 40-47 the month and bits
                // 48-63 the four-digit year. For example, a low word of 0x00001388 gives 5000
                // milliseconds.
                int milliSinceStartOfDay = (int)(olderData.encodedImageDateTime64 & 0x00000000FFFFFFFF);
                int day = (int)(olderData.encodedImageDateTime64 >> 32) & 0xFF;
                int month = (int)(olderData.encodedImageDateTime64 >> 40) & 0xFF;
                int year = (int)(olderData.encodedImageDateTime64 >> 48) & 0xFFFF;

                return new ProtocolBuffers.THERMAL_IMAGE_DATE_TIME
                {
                    millisecondsSinceStartOfTheDay = milliSinceStartOfDay,
                    day = day,
                    month = month,
                    year4Digits = year
                };
            }
        }

        /// <summary>
        /// Turns the stored linear pixel index into a point using the given column count, so the
        /// caller's column count must match the row width the index was recorded with.
        /// </summary>
        public USER_DEFINED_MARKER_POINT GetCenterpoint(int irSensorColumnCount)
        {
            USER_DEFINED_MARKER_POINT retval
                = GProtoHelpers.CreateStockPoint();

            retval.markerPixelIndex = PixelUtilities.ConvertIndexToPoint(olderData.centerPointPixelIndex, irSensorColumnCount);
            // The marker is enabled only when both the radiometric-annotation bit and the
            // center-point bit are set; reading BasicPresentationFlags builds a new VGPB object
            // each time and goes through PresentationTempUnits, which may rewrite the unit bits.
            retval.characteristics.markerEnabledFlag = BasicPresentationFlags.showRadiometricAnnotations && this.ShowCenterPoint;
            return retval;
        }

        public USER_DEFINED_MARKER_POINT Centerpoint
        {
            get
            {
                return GetCenterpoint(_sensorWidth);
            }
        }

        /// <summary>
        /// The box is derived from the sensor size alone, spanning the middle half in each
        /// direction. With 320 by 240 the casts truncate to UL (80, 60) and LR (240, 180); with 121
        /// columns, 30.25 and 90.75 truncate to 30 and 90.
        /// </summary>
        public USER_DEFINED_MARKER_RECTANGLE GetCenterbox(int irSensorColumnCount, int irSensorRowCount)
        {
            USER_DEFINED_MARKER_RECTANGLE retval
                = GProtoHelpers.CreateStockRectangle();

            PointStructure pointUL = new PointStructure();
            pointUL.X = (int)(irSensorColumnCount * 0.25);
            pointUL.Y = (int)(irSensorRowCount * 0.25);

            PointStructure pointLR = new PointStructure();
            pointLR.X = (int)(irSensorColumnCount * 0.75);
            pointLR.Y = (int)(irSensorRowCount * 0.75);

            retval.markerPixelIndexUL = pointUL;
            retval.markerPixelIndexLR = pointLR;
            retval.characteristics.markerEnabledFlag = BasicPresentationFlags.showRadiometricAnnotations && this.ShowCenterBox;
            return retval;
        }

        public USER_DEFINED_MARKER_RECTANGLE Centerbox
        {
            get
            {
                return GetCenterbox(_sensorWidth, _sensorHeight);
            }
        }

        /// <summary>
        /// Bits 0-7 store 255 minus the alpha level, so both accessors invert: setting 200 stores
        /// 55, and a stored 55 reads back as 200. A byte input keeps 255 - value within 0..255.
        /// </summary>
        public byte IRAlphaLevel
        {
            get { return unchecked((byte)(255 - Bit.Get(olderData.basicPresentationFlags, 0, 8))); }
            set { olderData.basicPresentationFlags = Bit.SetInt32(olderData.basicPresentationFlags, 0, 8, unchecked((uint)(255 - value))); }
        }

        /// <summary>
        /// Reads the six bits 8-13, so the returned code is in 0..63.
        /// </summary>
        public UInt32 LanguageCode
        {
            get { return unchecked((byte)(Bit.Get(olderData.basicPresentationFlags, 8, 6))); }
            set { olderData.basicPresentationFlags = Bit.SetInt32(olderData.basicPresentationFlags, 8, 6, value); }
        }

        /// <summary>
        /// Each single-bit flag follows the same pattern: the getter maps a non-zero bit to true,
        /// and the setter turns the bool into 1 or 0 with Convert.ToUInt32 before writing bit 14.
        /// </summary>
        public bool PIPMode
        {
            get { return Bit.Get(olderData.basicPresentationFlags, 14, 1) == 0 ? false : true; }
            set
            {
                UInt32 newValue = Convert.ToUInt32(value);
                olderData.basicPresentationFlags =
                    Bit.SetInt32(olderData.basicPresentationFlags, 14, 1, newValue);
            }
        }

        public bool ShowColdPoint
        {
            get { return Bit.Get(olderData.basicPresentationFlags, 15, 1) == 0 ? false : true; }
            set
            {
                UInt32 newValue = Convert.ToUInt32(value);
                olderData.basicPresentationFlags =
                    Bit.SetInt32(olderData.basicPresentationFlags, 15, 1, newValue);
            }
        }

        public bool ShowHotPoint
        {
            get { return Bit.Get(olderData.basicPresentationFlags, 16, 1) == 0 ? false : true; }
            set
            {
                UInt32 newValue = Convert.ToUInt32(value);
                olderData.basicPresentationFlags =
                    Bit.SetInt32(olderData.basicPresentationFlags, 16, 1, newValue);
            }
        }

        public bool ShowCenterPoint
        {
            get { return Bit.Get(olderData.basicPresentationFlags, 17, 1) == 0 ? false : true; }
            set
            {
                UInt32 newValue = Convert.ToUInt32(value);
                olderData.basicPresentationFlags =
                    Bit.SetInt32(olderData.basicPresentationFlags, 17, 1, newValue);
            }
        }

        public bool ShowCenterBox
        {
            get { return Bit.Get(olderData.basicPresentationFlags, 18, 1) == 0 ? false : true; }
            set
            {
                UInt32 newValue = Convert.ToUInt32(value);
                olderData.basicPresentationFlags =
                    Bit.SetInt32(olderData.basicPresentationFlags, 18, 1, newValue);
            }
        }

        public bool ShowRadiometricAnnotations
        {
            get { return Bit.Get(olderData.basicPresentationFlags, 19, 1) == 0 ? false : true; }
            set
            {
                UInt32 newValue = Convert.ToUInt32(value);
                olderData.basicPresentationFlags =
                    Bit.SetInt32(olderData.basicPresentationFlags, 19, 1, newValue);
            }
        }

        /// <summary>
        /// Bits 20-22 can hold 0..7, but only 0, 1 and 2 are passed out as TEMP_UNIT.
        /// </summary>
        public TEMP_UNIT PresentationTempUnits
        {
            get
            {
                UInt32 unitsValue = Bit.Get(olderData.basicPresentationFlags, 20, 3);
                // A stored value above 2 is replaced by 1 and written back, so reading this
                // property can change the presentation word of this instance; a stored 5, for
                // example, is returned as 1 and becomes 1 in the bits.
                if (unitsValue > 2)
                {
                    unitsValue = 1;
                    olderData.basicPresentationFlags =
                        Bit.SetInt32(olderData.basicPresentationFlags, 20, 3, unitsValue);
                }
                return (TEMP_UNIT)unitsValue;
            }
            set
            {
                olderData.basicPresentationFlags =
                    Bit.SetInt32(olderData.basicPresentationFlags, 20, 3, (UInt32)value);
            }
        }

        public bool UseCenterBoxMinMax
        {
            get { return Bit.Get(olderData.basicPresentationFlags, 23, 1) == 0 ? false : true; }
            set
            {
                UInt32 newValue = Convert.ToUInt32(value);
                olderData.basicPresentationFlags =
                    Bit.SetInt32(olderData.basicPresentationFlags, 23, 1, newValue);
            }
        }

        /// <summary>
        /// These one-bit fields read as 0 or 1; DisplayMode below spans bits 27-28 and reads as
        /// 0..3.
        /// </summary>
        public uint DateFormat
        {
            get { return unchecked((byte)(Bit.Get(olderData.basicPresentationFlags, 24, 1))); }
            set { olderData.basicPresentationFlags = Bit.SetInt32(olderData.basicPresentationFlags, 24, 1, value); }
        }
        public uint TimeFormat
        {
            get { return unchecked((byte)(Bit.Get(olderData.basicPresentationFlags, 25, 1))); }
            set { olderData.basicPresentationFlags = Bit.SetInt32(olderData.basicPresentationFlags, 25, 1, value); }
        }

        public uint CompassMode
        {
            get { return unchecked((byte)(Bit.Get(olderData.basicPresentationFlags, 26, 1))); }
            set { olderData.basicPresentationFlags = Bit.SetInt32(olderData.basicPresentationFlags, 26, 1, value); }
        }
        public uint DisplayMode
        {
            get { return unchecked((byte)(Bit.Get(olderData.basicPresentationFlags, 27, 2))); }
            set { olderData.basicPresentationFlags = Bit.SetInt32(olderData.basicPresentationFlags, 27, 2, value); }
        }

        /// <summary>
        /// Only alpha, language, PIP mode, radiometric annotations, temperature units and compass
        /// mode cross into the VGPB; the other bits are neither reported by the getter nor touched
        /// by the setter.
        /// </summary>
        public THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB BasicPresentationFlags
        {
            get
            {
                THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB flags
                    = new THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB();

                // Undoes the inversion in IRAlphaLevel, so the VGPB carries the raw bits 0-7: a
                // stored 55 reads as alpha 200 and is reported here as 55.
                flags.irAlphaLevel = 255 - IRAlphaLevel;
                flags.languageCode = unchecked((int)LanguageCode);
                flags.pipMode = Convert.ToInt32(PIPMode);
                flags.showRadiometricAnnotations = ShowRadiometricAnnotations;
                flags.presentationTempUnits = PresentationTempUnits;
                // showLogo has no bit in this word, so it is reported as false.
                flags.showCompass = (this.CompassMode == 0) ? false : true;
                flags.showLogo = false;

                return flags;
            }
            set
            {
                // For an irAlphaLevel in 0..255 the absolute difference equals 255 - value, and
                // IRAlphaLevel inverts again, so the raw bits end up equal to irAlphaLevel: 55
                // gives 200, which stores 55.
                IRAlphaLevel = (byte)Math.Abs(value.irAlphaLevel - 255);
                LanguageCode = (byte)value.languageCode;
                // A negative pipMode matches neither branch and leaves the PIP bit as it was.
                if (value.pipMode > 0)
                    PIPMode = true;
                else if (value.pipMode == 0)
                    PIPMode = false;
                ShowRadiometricAnnotations = value.showRadiometricAnnotations;
                PresentationTempUnits = value.presentationTempUnits;
                CompassMode = value.showCompass ? (uint)1 : (uint)0;
            }
        }
    }

    /// <summary>
    /// Holds the presentation word itself rather than reaching into another record, so as a
    /// four-byte field it can sit directly in the V2 layout; its properties use the same bit map as
    /// the V1_1 accessors.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [Serializable]
    public struct THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_V2
    {
        //Layout of the 32 bit field is :
        //    Bit Offset      Number of Bits      Description
        //    0               8                   bppLUTOffset
        //    8               6                   language
        //    14              1                   PIPMode
        //    15              1                   showCF
        //    16              1                   showHF
        //    17              1                   showCenterPoint
        //    18              1                   showCenterBox
        //    19              1                   showRadiometricAnnotations
        //    20              3                   tempMeasurementUnits
        //    23              1                   useCenterBoxForMinMaxTemps
        //    24              1                   dateFormat
        //    25              1                   timeFormat
        //    26              1                   compassMode
        //    27              2                   displayMode
        //    29              3                   unused
        private UInt32 basicPresentationFlags;

        /// <summary>
        /// Same inversion as in V1_1: bits 0-7 hold 255 minus the alpha level.
        /// </summary>
        public byte IRAlphaLevel
        {
            get { return unchecked((byte)(255 - Bit.Get(basicPresentationFlags, 0, 8))); }
            set { basicPresentationFlags = Bit.SetInt32(basicPresentationFlags, 0, 8, unchecked((uint)(255 - value))); }
        }

        public UInt32 LanguageCode
        {
            get { return unchecked((byte)(Bit.Get(basicPresentationFlags, 8, 6))); }
            set { basicPresentationFlags = Bit.SetInt32(basicPresentationFlags, 8, 6, value); }
        }

        /// <summary>
        /// PIPMode and the following bool properties share one pattern: non-zero bit reads as true,
        /// and the setter writes 1 or 0 into the one bit.
        /// </summary>
        public bool PIPMode
        {
            get { return Bit.Get(basicPresentationFlags, 14, 1) == 0 ? false : true; }
            set
            {
                UInt32 newValue = Convert.ToUInt32(value);
                basicPresentationFlags =
                    Bit.SetInt32(basicPresentationFlags, 14, 1, newValue);
            }
        }

        public bool ShowColdPoint
        {
            get { return Bit.Get(basicPresentationFlags, 15, 1) == 0 ? false : true; }
            set
            {
                UInt32 newValue = Convert.ToUInt32(value);
                basicPresentationFlags =
                    Bit.SetInt32(basicPresentationFlags, 15, 1, newValue);
            }
        }

        public bool ShowHotPoint
        {
            get { return Bit.Get(basicPresentationFlags, 16, 1) == 0 ? false : true; }
            set
            {
                UInt32 newValue = Convert.ToUInt32(value);
                basicPresentationFlags =
                    Bit.SetInt32(basicPresentationFlags, 16, 1, newValue);
            }
        }

        public bool ShowCenterPoint
        {
            get { return Bit.Get(basicPresentationFlags, 17, 1) == 0 ? false : true; }
            set
            {
                UInt32 newValue = Convert.ToUInt32(value);
                basicPresentationFlags =
                    Bit.SetInt32(basicPresentationFlags, 17, 1, newValue);
            }
        }

        public bool ShowCenterBox
        {
            get { return Bit.Get(basicPresentationFlags, 18, 1) == 0 ? false : true; }
            set
            {
                UInt32 newValue = Convert.ToUInt32(value);
                basicPresentationFlags =
                    Bit.SetInt32(basicPresentationFlags, 18, 1, newValue);
            }
        }

        public bool ShowRadiometricAnnotations
        {
            get { return Bit.Get(basicPresentationFlags, 19, 1) == 0 ? false : true; }
            set
            {
                UInt32 newValue = Convert.ToUInt32(value);
                basicPresentationFlags =
                    Bit.SetInt32(basicPresentationFlags, 19, 1, newValue);
            }
        }

        /// <summary>
        /// Reading clamps a stored value above 2 to 1 and writes it back into this instance's word,
        /// so the result is one of 0, 1 or 2.
        /// </summary>
        public TEMP_UNIT PresentationTempUnits
        {
            get
            {
                UInt32 unitsValue = Bit.Get(basicPresentationFlags, 20, 3);
                if (unitsValue > 2)
                {
                    unitsValue = 1;
                    basicPresentationFlags =
                        Bit.SetInt32(basicPresentationFlags, 20, 3, unitsValue);
                }
                return (TEMP_UNIT)unitsValue;
            }
            set
            {
                basicPresentationFlags =
                    Bit.SetInt32(basicPresentationFlags, 20, 3, (UInt32)value);
            }
        }

        public bool UseCenterBoxMinMax
        {
            get { return Bit.Get(basicPresentationFlags, 23, 1) == 0 ? false : true; }
            set
            {
                UInt32 newValue = Convert.ToUInt32(value);
                basicPresentationFlags =
                    Bit.SetInt32(basicPresentationFlags, 23, 1, newValue);
            }
        }

        public uint DateFormat
        {
            get { return unchecked((byte)(Bit.Get(basicPresentationFlags, 24, 1))); }
            set { basicPresentationFlags = Bit.SetInt32(basicPresentationFlags, 24, 1, value); }
        }

        public uint TimeFormat
        {
            get { return unchecked((byte)(Bit.Get(basicPresentationFlags, 25, 1))); }
            set { basicPresentationFlags = Bit.SetInt32(basicPresentationFlags, 25, 1, value); }
        }

        public uint CompassMode
        {
            get { return unchecked((byte)(Bit.Get(basicPresentationFlags, 26, 1))); }
            set { basicPresentationFlags = Bit.SetInt32(basicPresentationFlags, 26, 1, value); }
        }

        public uint DisplayMode
        {
            get { return unchecked((byte)(Bit.Get(basicPresentationFlags, 27, 2))); }
            set { basicPresentationFlags = Bit.SetInt32(basicPresentationFlags, 27, 2, value); }
        }

        /// <summary>
        /// The same conversion as in V1_1: the VGPB carries the raw inverted alpha bits, showLogo
        /// is false, and the setter leaves untouched any bit the VGPB has no field for.
        /// </summary>
        public THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB BasicPresentationFlags
        {
            get
            {
                THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB flags
                    = new THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB();

                flags.irAlphaLevel = 255 - IRAlphaLevel;
                flags.languageCode = unchecked((int)LanguageCode);
                flags.pipMode = Convert.ToInt32(PIPMode);
                flags.showRadiometricAnnotations = ShowRadiometricAnnotations;
                flags.presentationTempUnits = PresentationTempUnits;
                flags.showCompass = (this.CompassMode == 0) ? false : true;
                flags.showLogo = false;

                return flags;
            }
            set
            {
                IRAlphaLevel = (byte)Math.Abs(value.irAlphaLevel - 255);
                LanguageCode = (byte)value.languageCode;
                // A negative pipMode leaves the PIP bit unchanged.
                if (value.pipMode > 0)
                    PIPMode = true;
                else if (value.pipMode == 0)
                    PIPMode = false;
                ShowRadiometricAnnotations = value.showRadiometricAnnotations;
                PresentationTempUnits = value.presentationTempUnits;
                CompassMode = value.showCompass ? (uint)1 : (uint)0;
            }
        }
    }//eof structure

    /// <summary>
    /// The sequential, packed layout fixes the byte order of the V2 record: four header words, the
    /// eight-byte date, the four-byte presentation word, center-point and center-box data, zoom,
    /// and a marker count followed by three marker records.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [Serializable]
    public struct THERMAL_IMAGE_INFO_DATA_V2
    {
        public uint version;                    //U_INT_32
        public uint structSize;                 //U_INT_32
        public uint vlDataWidth;                //U_INT_32
        public uint vlDataHeight;               //U_INT_32

        /// <summary>
        /// The stored 8-byte date (as in V1_0's encodedImageDateTime64: milliseconds since midnight,
        /// day, month, four-digit year); the protocol-buffer class of this name cannot be marshalled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        [Serializable]
        public struct THERMAL_IMAGE_DATE_TIME
        {
            public uint millisecondsSinceStartOfTheDay;
            public byte day;
            public byte month;
            public ushort year4Digits;
        }

        /// <summary>
        /// Uses the nested eight-byte struct, so the date is marshalled field by field and
        /// converted by ImageDateTime.
        /// </summary>
        public THERMAL_IMAGE_DATE_TIME imageDateTime;   //BYTE[8]
        public THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_V2 basicPresentationFlags;    //U_INT_32

        public int centerPointPixelIndex;   //S_INT_32
        public short minimumCenterBoxWidth;      //U_INT_16
        public short minimumCenterBoxHeight;     //U_INT_16
        public short maximumCenterBoxWidth;      //U_INT_16
        public short maximumCenterBoxHeight;     //U_INT_16
        public int centerBoxPixelIndexUL;   //S_INT_32
        public int centerBoxPixelIndexLR;   //S_INT_32
        public int zoomFactor;      //S_INT_32

        public uint markerCount;                  //U_INT_32
        /// <summary>
        /// ByValArray with SizeConst = 3 marshals exactly three marker records inline, whatever
        /// markerCount says.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public USER_DEFINED_MARKER_V1[] markerData;

        /// <summary>
        /// Default column count for Centerpoint, Centerbox and UserDefinedMarkers; the
        /// parameterised methods let callers pass a different width.
        /// </summary>
        private const int _sensorWidth = 120;

        /// <summary>
        /// Copies the stored date into the protocol-buffer type field by field; the byte and ushort
        /// parts widen, and the millisecond count is cast to int.
        /// </summary>
        public ProtocolBuffers.THERMAL_IMAGE_DATE_TIME ImageDateTime
        {
            get
            {
                return new ProtocolBuffers.THERMAL_IMAGE_DATE_TIME
                {
                    year4Digits = this.imageDateTime.year4Digits,
                    month = this.imageDateTime.month,
                    day = this.imageDateTime.day,
                    millisecondsSinceStartOfTheDay = (int)(this.imageDateTime.millisecondsSinceStartOfTheDay)
                };
            }
        } // ImageDateTime

        /// <summary>
        /// Delegates to the embedded flags struct; because it is a field and not a copy, the setter
        /// changes this record's presentation word.
        /// </summary>
        public THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB BasicPresentationFlags
        {
            get
            {
                return this.basicPresentationFlags.BasicPresentationFlags;
            }
            set
            {
                this.basicPresentationFlags.BasicPresentationFlags = value;
            }
        }//BasicPresentationFlags

        public USER_DEFINED_MARKER_POINT GetCenterpoint(int irSensorColumnCount)
        {
            USER_DEFINED_MARKER_POINT retval
                = GProtoHelpers.CreateStockPoint();

            retval.markerPixelIndex = PixelUtilities.ConvertIndexToPoint(centerPointPixelIndex, irSensorColumnCount);
            // Enabled only when the radiometric-annotation bit and the center-point bit are both
            // set.
            retval.characteristics.markerEnabledFlag = this.BasicPresentationFlags.showRadiometricAnnotations && this.basicPresentationFlags.ShowCenterPoint;
            return retval;
        }//GetCenterpoint

        public USER_DEFINED_MARKER_POINT Centerpoint
        {
            get
            {
                return GetCenterpoint(_sensorWidth);
            }
        }//Centerpoint

        public USER_DEFINED_MARKER_RECTANGLE GetCenterbox(int irSensorColumnCount)
        {
            USER_DEFINED_MARKER_RECTANGLE retval
                = GProtoHelpers.CreateStockRectangle();

            // Unlike V1_1, the corners come from the stored linear indices, each converted with
            // the same column count.
            retval.markerPixelIndexUL = PixelUtilities.ConvertIndexToPoint(centerBoxPixelIndexUL, irSensorColumnCount);
            retval.markerPixelIndexLR = PixelUtilities.ConvertIndexToPoint(centerBoxPixelIndexLR, irSensorColumnCount);
            retval.characteristics.markerEnabledFlag = this.BasicPresentationFlags.showRadiometricAnnotations && this.basicPresentationFlags.ShowCenterBox;
            return retval;
        }//GetCenterbox

        public USER_DEFINED_MARKER_RECTANGLE Centerbox
        {
            get
            {
                return GetCenterbox(_sensorWidth);
            }
        }//Centerbox

        /// <summary>
        /// Works in two passes over the first markerCount records: the first counts enabled markers
        /// to size the result exactly, the second fills it in record order. markerCount indexes
        /// markerData directly, so it must not exceed the array's length.
        /// </summary>
        public USER_DEFINED_MARKER_WRAPPER[] GetUserDefinedMarkers(int irSensorColumnCount)
        {
            int numEnabledMarkers = 0;
            // A record counts when its markerEnabledFlag is non-zero; an all-disabled set yields
            // an empty array.
            for (int x = 0; x < markerCount; x++)
            {
                if (markerData[x].markerEnabledFlag != 0)
                    numEnabledMarkers++;
            }

            USER_DEFINED_MARKER_WRAPPER[] markers
                = new USER_DEFINED_MARKER_WRAPPER[numEnabledMarkers];

            // Next free slot in the result, advanced only when a marker is written.
            int numPosnMarkers = 0;
            for (int x = 0; x < markerCount; x++)
            {
                if (markerData[x].markerEnabledFlag != 0)
                {
                    int ulPixel = this.markerData[x].markerPixelIndexUL;
                    int lrPixel = this.markerData[x].markerPixelIndexLR;
                    // Both point types become a USER_DEFINED_MARKER_POINT placed at the UL index
                    // alone; only MARKER_RECT uses both the UL and LR indices.
                    switch ((USER_DEFINED_MARKER_TYPE)this.markerData[x].markerType)
                    {
                        case USER_DEFINED_MARKER_TYPE.MARKER_POINT:
                        case USER_DEFINED_MARKER_TYPE.MARKER_POINT_HOT:
                            {
                                USER_DEFINED_MARKER_POINT point = new USER_DEFINED_MARKER_POINT();
                                point.characteristics = new MARKER_COMMON_CHARACTERISTICS();
                                point.characteristics.markerEnabledFlag = true;
                                // A new GUID is made on each call, so the same stored marker gets
                                // a different ID each time the markers are read.
                                point.characteristics.uniqueIDString = Guid.NewGuid().ToString();
                                point.characteristics.markerName = StringUtilities.FixedBufferToString(this.markerData[x].markerName);
                                // Converts with irSensorColumnCount, so the parameter sets the row
                                // width used for marker positions.
                                point.markerPixelIndex = PixelUtilities.ConvertIndexToPoint(ulPixel, irSensorColumnCount);
                                point.characteristics.annotationsXML = string.Empty;
                                point.characteristics.markerEmissivity = this.markerData[x].markerEmissivity;
                                point.characteristics.markerBackgroundTempC = this.markerData[x].markerBackgroundTemp;
                                point.characteristics.markerTransmission = this.markerData[x].markerTransmission;
                                // Falls back to the image-wide emissivity and background values
                                // when the marker's own are outside range: emissivity must be
                                // above 0 and at most 1.0, and background must be above -273.15 C.
                                // An emissivity of 0 or 1.2 sets the flag, while 0.95 with 20 C
                                // leaves it at the new object's default.
                                if (point.characteristics.markerEmissivity <= 0 || point.characteristics.markerEmissivity > 1.0 ||
                                    point.characteristics.markerBackgroundTempC <= -273.15f)
                                {
                                    point.characteristics.useImageEBT = true;
                                }
                                markers[numPosnMarkers++] = GProtoHelpers.WrapMarker(point);
                                break;
                            }

                        case USER_DEFINED_MARKER_TYPE.MARKER_RECT:
                            {
                                USER_DEFINED_MARKER_RECTANGLE rect = new USER_DEFINED_MARKER_RECTANGLE();
                                rect.characteristics = new MARKER_COMMON_CHARACTERISTICS();
                                rect.characteristics.markerEnabledFlag = true;
                                rect.characteristics.uniqueIDString = Guid.NewGuid().ToString();
                                rect.characteristics.markerName = StringUtilities.FixedBufferToString(this.markerData[x].markerName);
                                rect.markerPixelIndexUL = PixelUtilities.ConvertIndexToPoint(ulPixel, irSensorColumnCount);
                                rect.markerPixelIndexLR = PixelUtilities.ConvertIndexToPoint(lrPixel, irSensorColumnCount);
                                rect.characteristics.annotationsXML = string.Empty;
                                rect.characteristics.markerEmissivity = this.markerData[x].markerEmissivity;
                                rect.characteristics.markerBackgroundTempC = this.markerData[x].markerBackgroundTemp;
                                rect.characteristics.markerTransmission = this.markerData[x].markerTransmission;
                                // Same range check as for points: emissivity in (0, 1.0] and
                                // background above -273.15 C, otherwise the image values are used.
                                if (rect.characteristics.markerEmissivity <= 0 || rect.characteristics.markerEmissivity > 1.0 ||
                                    rect.characteristics.markerBackgroundTempC <= -273.15f)
                                {
                                    rect.characteristics.useImageEBT = true;
                                }
                                markers[numPosnMarkers++] = GProtoHelpers.WrapMarker(rect);
                                break;
                            }
                    }
                }
            }

            return markers;
        }//GetUserDefinedMarkers

        public USER_DEFINED_MARKER_WRAPPER[] UserDefinedMarkers
        {
            get
            {
                return GetUserDefinedMarkers(_sensorWidth);
            }
        }//UserDefinedMarkers
    }//eof structure

    /// <summary>
    /// Wraps one 32-bit word of alarm settings, one bit per property from bit 0 to bit 6.
    /// </summary>
    public struct TEMP_ALARM_FLAGS_V2
    {
        public uint tempAlarmFlags;

        public bool TempAlarmEnabled
        {
            get
            {
                return Bit.Get(this.tempAlarmFlags, 0);
            }
            set
            {
                Bit.SetUInt32(ref this.tempAlarmFlags, 0, value);
            }
        }

        public bool TempAlarmRangeInverted
        {
            get
            {
                return Bit.Get(this.tempAlarmFlags, 1);
            }
            set
            {
                Bit.SetUInt32(ref this.tempAlarmFlags, 1, value);
            }
        }

        public bool TempAlarmRangeMinEnabled
        {
            get
            {
                return Bit.Get(this.tempAlarmFlags, 2);
            }
            set
            {
                Bit.SetUInt32(ref this.tempAlarmFlags, 2, value);
            }
        }

        public bool TempAlarmRangeMaxEnabled
        {
            get
            {
                return Bit.Get(this.tempAlarmFlags, 3);
            }
            set
            {
                Bit.SetUInt32(ref this.tempAlarmFlags, 3, value);
            }
        }

        public bool TempAlarmUseLowTempColor
        {
            get
            {
                return Bit.Get(this.tempAlarmFlags, 4);
            }
            set
            {
                Bit.SetUInt32(ref this.tempAlarmFlags, 4, value);
            }
        }

        public bool TempAlarmUseHighTempColor
        {
            get
            {
                return Bit.Get(this.tempAlarmFlags, 5);
            }
            set
            {
                Bit.SetUInt32(ref this.tempAlarmFlags, 5, value);
            }
        }

        /// <summary>
        /// Bit 6 is stored inverted: a clear bit means the inside range, and setting true clears
        /// the bit.
        /// </summary>
        public bool TempAlarmRangeInside
        {
            get
            {
                return !Bit.Get(this.tempAlarmFlags, 6);
            }
            set
            {
                Bit.SetUInt32(ref this.tempAlarmFlags, 6, !value);
            }
        }
    }//eof structure

    /// <summary>
    /// Packed sequential header; every field before pixels is four bytes wide, as the trailing
    /// comments record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [Serializable]
    public struct T_DATA_HEADER_V2
    {
        public uint version;                            //U_INT_32
        public uint structSize;                         //U_INT_32
        public uint dataIsInBigEndianFormat;            //U_INT_32

        public uint irDataWidth;                        //U_INT_32
        public uint irDataHeight;                       //U_INT_32
        public Int32 irDataFormat;                      //S_INT_32
        public uint irOrientation;                      //U_INT_32
        public uint irScaleFactor;                      //U_INT_32
        public Single irFpaTempC;                       //4-byte float

        public Single capturedEmissivity;               //4-byte float
        public Single capturedTransmissionFactor;       //4-byte float
        public Single capturedBackgroundTempC;          //4-byte float

        public uint compassValid;                       //U_INT_32
        public Single compassBearing;                   //4-byte float
        public Single compassPitch;                     //4-byte float

        public Int16[] pixels;

        /// <summary>
        /// Casts the raw orientation word to DATA_ORIENT; a value the enum does not define passes
        /// through the cast unchanged.
        /// </summary>
        public DATA_ORIENT IROrientation
        {
            get { return (DATA_ORIENT)this.irOrientation; }
        }
    }
}
