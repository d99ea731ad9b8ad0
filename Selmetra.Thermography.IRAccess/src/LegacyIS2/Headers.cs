/*
 * Defines packed, byte-exact layouts for legacy IS2 header records so they can be marshaled
 * between raw bytes and managed structs. There are three IR data headers that differ only in fixed
 * pixel capacity, a wireless FWCS header with device and record entries, and four thumbnail header
 * versions. ByValArray needs a compile-time length, so each fixed-size IR variant converts to and
 * from the general T_DATA_HEADER_V2 by copying every field. That lets a fixed layout be marshaled
 * and then handed on as the general type. FWCS byte buffers become strings on each property read,
 * and thumbnail headers map to the protocol buffer header through NextGenRepresentation.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    //---------------------------------------

	[StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
    public struct T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_160_120
    {
        /// <summary>
        /// With Pack = 1 and sequential layout, the fifteen 4-byte scalar fields fill bytes 0 to 59
        /// with no padding, so pixels starts at byte 60 and the marshaled size is 60 + 160*120*2 =
        /// 38460 bytes. Reordering, adding or resizing any field shifts every later offset.
        /// </summary>
        public uint version;        // data structure version for backward compatiblility
        public uint structSize;     // header size, since V1 the struct may be bigger (using with backware compatibility)
        /// <summary>
        /// Stored as a flag only; nothing in this struct swaps bytes, so every value is exactly as
        /// the marshaler read it.
        /// </summary>
        public uint dataIsInBigEndianFormat;
        // Metadata describing IR Data
        public uint irDataWidth;
        public uint irDataHeight;
        /// <summary>
        /// Kept as the raw signed number; no conversion or range check happens here.
        /// </summary>
        public int irDataFormat;             //values taken from DATA_IR_FORMAT 
        public uint irOrientation;           //values taken from DATA_ORIENT
        public uint irScaleFactor;           //values taken from DATA_IR_SCALE
        public float irFpaTempC;           // NEW as of V2 structure - forubsequent metadata maybe should use floats for temps
        public float capturedEmissivity;
        public float capturedTransmissionFactor;
        public float capturedBackgroundTempC;
        // Metadata describing compass direction
        public uint compassValid;
        /// <summary>
        /// Bearing and pitch are plain stored floats; compassValid sits beside them and is not
        /// consulted anywhere in this struct.
        /// </summary>
        public float compassBearing;
        public float compassPitch;
        /// <summary>
        /// IR image data in variable array length of [irDataWidth x irDataHeight x (varying with image format)} length
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 160 * 120)]
        public Int16[] pixels;

        /// <summary>
        /// Casts the raw uint without validation, so a stored number with no matching DATA_ORIENT
        /// member comes back as an unnamed enum value rather than an error. Being a property, it
        /// takes no space in the marshaled layout.
        /// </summary>
        public DATA_ORIENT IROrientation => (DATA_ORIENT)irOrientation;

        /// <summary>
        /// Copies every field into the general header. irDataWidth and irDataHeight are carried
        /// over as stored rather than derived from the array length, so the general header
        /// describes the image exactly as this fixed layout recorded it.
        /// </summary>
        public T_DATA_HEADER_V2 Generalize()
        {
            T_DATA_HEADER_V2 ret = new T_DATA_HEADER_V2();
            ret.capturedBackgroundTempC = capturedBackgroundTempC;
            ret.version = version;
            ret.structSize = structSize;
            ret.dataIsInBigEndianFormat = dataIsInBigEndianFormat;
            ret.irDataWidth = irDataWidth;
            ret.irDataHeight = irDataHeight;
            ret.irDataFormat = irDataFormat;
            ret.irOrientation = irOrientation;
            ret.irScaleFactor = irScaleFactor;
            ret.irFpaTempC = irFpaTempC;
            ret.capturedEmissivity = capturedEmissivity;
            ret.capturedTransmissionFactor = capturedTransmissionFactor;
            ret.capturedBackgroundTempC = capturedBackgroundTempC;
            ret.compassValid = compassValid;
            ret.compassBearing = compassBearing;
            ret.compassPitch = compassPitch;
            // Assigned, not cloned, so with array fields on both sides the result and this struct
            // share one pixel buffer and a write through either is seen by both.
            ret.pixels = pixels;
            return ret;
        }
        /// <summary>
        /// Reverse of Generalize: o must hold a T_DATA_HEADER_V2, or the cast throws
        /// InvalidCastException, and a null o ends in NullReferenceException. The pixel reference
        /// is taken over as is, so nothing here checks that it has the 19200 elements this layout
        /// marshals.
        /// </summary>
        public static T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_160_120 Particularize(object o)
        {
            T_DATA_HEADER_V2 t_DATA_HEADER_V2_OLD = (T_DATA_HEADER_V2)o;
            T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_160_120 ret = new T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_160_120();
            ret.capturedBackgroundTempC = t_DATA_HEADER_V2_OLD.capturedBackgroundTempC;
            ret.version = t_DATA_HEADER_V2_OLD.version;
            ret.structSize = t_DATA_HEADER_V2_OLD.structSize;
            ret.dataIsInBigEndianFormat = t_DATA_HEADER_V2_OLD.dataIsInBigEndianFormat;
            ret.irDataWidth = t_DATA_HEADER_V2_OLD.irDataWidth;
            ret.irDataHeight = t_DATA_HEADER_V2_OLD.irDataHeight;
            ret.irDataFormat = t_DATA_HEADER_V2_OLD.irDataFormat;
            ret.irOrientation = t_DATA_HEADER_V2_OLD.irOrientation;
            ret.irScaleFactor = t_DATA_HEADER_V2_OLD.irScaleFactor;
            ret.irFpaTempC = t_DATA_HEADER_V2_OLD.irFpaTempC;
            ret.capturedEmissivity = t_DATA_HEADER_V2_OLD.capturedEmissivity;
            ret.capturedTransmissionFactor = t_DATA_HEADER_V2_OLD.capturedTransmissionFactor;
            ret.capturedBackgroundTempC = t_DATA_HEADER_V2_OLD.capturedBackgroundTempC;
            ret.compassValid = t_DATA_HEADER_V2_OLD.compassValid;
            ret.compassBearing = t_DATA_HEADER_V2_OLD.compassBearing;
            ret.compassPitch = t_DATA_HEADER_V2_OLD.compassPitch;
            ret.pixels = t_DATA_HEADER_V2_OLD.pixels;
            return ret;
        }
    }
    //---------------------------------------
    
    //---------------------------------------

	[StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
    public struct T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_80
    {

        /// <summary>
        /// Same 60-byte scalar prefix as the 160 x 120 variant; only the pixel capacity differs, 80
        /// * 80 = 6400 Int16 values, giving 60 + 12800 = 12860 bytes in total.
        /// </summary>
        public uint version;        // data structure version for backward compatiblility
        public uint structSize;     // header size, since V1 the struct may be bigger (using with backware compatibility)
        public uint dataIsInBigEndianFormat;
        // Metadata describing IR Data
        public uint irDataWidth;
        public uint irDataHeight;
        public int irDataFormat;             //values taken from DATA_IR_FORMAT 
        public uint irOrientation;           //values taken from DATA_ORIENT
        public uint irScaleFactor;           //values taken from DATA_IR_SCALE
        public float irFpaTempC;           // NEW as of V2 structure - forubsequent metadata maybe should use floats for temps
        public float capturedEmissivity;
        public float capturedTransmissionFactor;
        public float capturedBackgroundTempC;
        // Metadata describing compass direction
        public uint compassValid;
        public float compassBearing;
        public float compassPitch;

        /// <summary>
        /// IR image data in variable array length of [irDataWidth x irDataHeight x (varying with image format)} length
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80 * 80)]
        public Int16[] pixels;

        /// <summary>
        /// Unvalidated cast, as in the other fixed-size variants.
        /// </summary>
        public DATA_ORIENT IROrientation => (DATA_ORIENT)irOrientation;

        /// <summary>
        /// Field-for-field copy into the general header, with the pixel array shared rather than
        /// copied element by element.
        /// </summary>
        public T_DATA_HEADER_V2 Generalize()
        {
            T_DATA_HEADER_V2 ret = new T_DATA_HEADER_V2();
            ret.capturedBackgroundTempC = capturedBackgroundTempC;
            ret.version = version;
            ret.structSize = structSize;
            ret.dataIsInBigEndianFormat = dataIsInBigEndianFormat;
            ret.irDataWidth = irDataWidth;
            ret.irDataHeight = irDataHeight;
            ret.irDataFormat = irDataFormat;
            ret.irOrientation = irOrientation;
            ret.irScaleFactor = irScaleFactor;
            ret.irFpaTempC = irFpaTempC;
            ret.capturedEmissivity = capturedEmissivity;
            ret.capturedTransmissionFactor = capturedTransmissionFactor;
            ret.capturedBackgroundTempC = capturedBackgroundTempC;
            ret.compassValid = compassValid;
            ret.compassBearing = compassBearing;
            ret.compassPitch = compassPitch;
            ret.pixels = pixels;
            return ret;
        }

        /// <summary>
        /// Expects o to box or reference a T_DATA_HEADER_V2 and throws otherwise. No check ties the
        /// incoming pixel count to the 6400 elements this layout marshals.
        /// </summary>
        public static T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_80 Particularize(object o)
        {
            T_DATA_HEADER_V2 t_DATA_HEADER_V2_OLD = (T_DATA_HEADER_V2)o;
            T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_80 ret = new T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_80();
            ret.capturedBackgroundTempC = t_DATA_HEADER_V2_OLD.capturedBackgroundTempC;
            ret.version = t_DATA_HEADER_V2_OLD.version;
            ret.structSize = t_DATA_HEADER_V2_OLD.structSize;
            ret.dataIsInBigEndianFormat = t_DATA_HEADER_V2_OLD.dataIsInBigEndianFormat;
            ret.irDataWidth = t_DATA_HEADER_V2_OLD.irDataWidth;
            ret.irDataHeight = t_DATA_HEADER_V2_OLD.irDataHeight;
            ret.irDataFormat = t_DATA_HEADER_V2_OLD.irDataFormat;
            ret.irOrientation = t_DATA_HEADER_V2_OLD.irOrientation;
            ret.irScaleFactor = t_DATA_HEADER_V2_OLD.irScaleFactor;
            ret.irFpaTempC = t_DATA_HEADER_V2_OLD.irFpaTempC;
            ret.capturedEmissivity = t_DATA_HEADER_V2_OLD.capturedEmissivity;
            ret.capturedTransmissionFactor = t_DATA_HEADER_V2_OLD.capturedTransmissionFactor;
            ret.capturedBackgroundTempC = t_DATA_HEADER_V2_OLD.capturedBackgroundTempC;
            ret.compassValid = t_DATA_HEADER_V2_OLD.compassValid;
            ret.compassBearing = t_DATA_HEADER_V2_OLD.compassBearing;
            ret.compassPitch = t_DATA_HEADER_V2_OLD.compassPitch;
            ret.pixels = t_DATA_HEADER_V2_OLD.pixels;
            return ret;
        }
    }
    //---------------------------------------
    
    //---------------------------------------

	[StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
    public struct T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_60
    {
        /// <summary>
        /// 80 * 60 = 4800 pixel values follow the shared 60-byte prefix, so the marshaled struct is
        /// 60 + 9600 = 9660 bytes. Among the three fixed-size variants, only the SizeConst differs.
        /// </summary>
        public uint version;        // data structure version for backward compatiblility
        public uint structSize;     // header size, since V1 the struct may be bigger (using with backware compatibility)
        public uint dataIsInBigEndianFormat;
        // Metadata describing IR Data
        public uint irDataWidth;
        public uint irDataHeight;
        public int irDataFormat;             //values taken from DATA_IR_FORMAT 
        public uint irOrientation;           //values taken from DATA_ORIENT
        public uint irScaleFactor;           //values taken from DATA_IR_SCALE
        public float irFpaTempC;           // NEW as of V2 structure - forubsequent metadata maybe should use floats for temps
        public float capturedEmissivity;
        public float capturedTransmissionFactor;
        public float capturedBackgroundTempC;
        // Metadata describing compass direction
        public uint compassValid;
        public float compassBearing;
        public float compassPitch;

        /// <summary>
        /// IR image data in variable array length of [irDataWidth x irDataHeight x (varying with image format)} length
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80 * 60)]
        public Int16[] pixels;

        public DATA_ORIENT IROrientation => (DATA_ORIENT)irOrientation;

        /// <summary>
        /// Same copy as the other Generalize methods. Width and height come from the stored fields,
        /// so the general header can carry values that do not match 80 x 60.
        /// </summary>
        public T_DATA_HEADER_V2 Generalize()
        {
            T_DATA_HEADER_V2 ret = new T_DATA_HEADER_V2();
            ret.capturedBackgroundTempC = capturedBackgroundTempC;
            ret.version = version;
            ret.structSize = structSize;
            ret.dataIsInBigEndianFormat = dataIsInBigEndianFormat;
            ret.irDataWidth = irDataWidth;
            ret.irDataHeight = irDataHeight;
            ret.irDataFormat = irDataFormat;
            ret.irOrientation = irOrientation;
            ret.irScaleFactor = irScaleFactor;
            ret.irFpaTempC = irFpaTempC;
            ret.capturedEmissivity = capturedEmissivity;
            ret.capturedTransmissionFactor = capturedTransmissionFactor;
            ret.capturedBackgroundTempC = capturedBackgroundTempC;
            ret.compassValid = compassValid;
            ret.compassBearing = compassBearing;
            ret.compassPitch = compassPitch;
            ret.pixels = pixels;
            return ret;
        }

        /// <summary>
        /// Converts back from the general header; as in the other variants, only the cast can fail,
        /// and the pixel array is neither resized nor checked against 4800 elements.
        /// </summary>
        public static T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_60 Particularize(object o)
        {
            T_DATA_HEADER_V2 t_DATA_HEADER_V2_OLD = (T_DATA_HEADER_V2)o;
            T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_60 ret = new T_DATA_HEADER_V2_ARRAY_SIZE_FIXED_80_60();
            ret.capturedBackgroundTempC = t_DATA_HEADER_V2_OLD.capturedBackgroundTempC;
            ret.version = t_DATA_HEADER_V2_OLD.version;
            ret.structSize = t_DATA_HEADER_V2_OLD.structSize;
            ret.dataIsInBigEndianFormat = t_DATA_HEADER_V2_OLD.dataIsInBigEndianFormat;
            ret.irDataWidth = t_DATA_HEADER_V2_OLD.irDataWidth;
            ret.irDataHeight = t_DATA_HEADER_V2_OLD.irDataHeight;
            ret.irDataFormat = t_DATA_HEADER_V2_OLD.irDataFormat;
            ret.irOrientation = t_DATA_HEADER_V2_OLD.irOrientation;
            ret.irScaleFactor = t_DATA_HEADER_V2_OLD.irScaleFactor;
            ret.irFpaTempC = t_DATA_HEADER_V2_OLD.irFpaTempC;
            ret.capturedEmissivity = t_DATA_HEADER_V2_OLD.capturedEmissivity;
            ret.capturedTransmissionFactor = t_DATA_HEADER_V2_OLD.capturedTransmissionFactor;
            ret.capturedBackgroundTempC = t_DATA_HEADER_V2_OLD.capturedBackgroundTempC;
            ret.compassValid = t_DATA_HEADER_V2_OLD.compassValid;
            ret.compassBearing = t_DATA_HEADER_V2_OLD.compassBearing;
            ret.compassPitch = t_DATA_HEADER_V2_OLD.compassPitch;
            ret.pixels = t_DATA_HEADER_V2_OLD.pixels;
            return ret;
        }
    }
    //---------------------------------------
    
    //---------------------------------------
	[StructLayout(LayoutKind.Sequential, Pack=1), Serializable]
    public struct WIRELESS_FWCS_HEADER_V1
    {
        /// <summary>
        /// Packed layout of version, structSize_bytes, 20 raw version bytes, numDevices and
        /// numRecords, 36 bytes in all, so numDevices sits at offset 28.
        /// </summary>
        public uint version;        // data structure version for backward compatiblility
        public uint structSize_bytes;

        /// <summary>
        /// Kept as raw bytes inline in the record; text is produced only on demand through
        /// FwcsVersion.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] fwcsVersion;
        /// <summary>
        /// Counts only; this struct neither reads nor checks the device and record entries they
        /// describe.
        /// </summary>
        public uint numDevices;
        public uint numRecords;

        // Marshaled up strings
        public string FwcsVersion
        {
            get
            {
                // Converts on every read, so repeated calls redo the conversion while the raw
                // bytes remain the stored value.
                return StringUtilities.FWCSStringToCLRString(this.fwcsVersion);
            }
        }
    }
    //---------------------------------------
    
    //---------------------------------------
	[StructLayout(LayoutKind.Sequential, Pack=1), Serializable]
    public struct WIRELESS_FWCS_DEVICE_INFO
    {
        /// <summary>
        /// Packed to 4 + 92 + 92 + 4 = 192 bytes; deviceDisplaySaveMode sits at offset 188, after
        /// the two fixed text buffers.
        /// </summary>
        public uint deviceNumber;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 92)]
        public byte[] deviceInfo;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 92)]
        public byte[] deviceUserString;

        public uint deviceDisplaySaveMode;

        /// <summary>
        /// Device Info marhsaled into UTF-16 String
        /// </summary>
        public string DeviceInfo
        {
            get
            {
                // Trim removes leading and trailing white space after conversion, so blank padding
                // in the fixed 92-byte buffer does not reach callers.
                return StringUtilities.FWCSStringToCLRString(this.deviceInfo).Trim();
            }
        }

        /// <summary>
        /// Device User String marhsaled into UTF-16 String
        /// </summary>
        public string DeviceUserString
        {
            get
            {
                // Same conversion and trimming as DeviceInfo, applied to the user string buffer.
                return StringUtilities.FWCSStringToCLRString(this.deviceUserString).Trim();
            }
        }
    
    }
    //---------------------------------------
    
    //---------------------------------------
	[StructLayout(LayoutKind.Sequential, Pack=1), Serializable]
    public struct WIRELESS_FWCS_DEVICE_DATA_RECORD
    {
        /// <summary>
        /// Packed to 4 + 4 + 4 + 20 = 32 bytes; frameIndex is signed while deviceNumber and
        /// recordOffset_ms are unsigned.
        /// </summary>
        public uint deviceNumber;
        public uint recordOffset_ms;
        public Int32 frameIndex;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] measurement;

        public string Measurement
        {
            get
            {
                // Returned untrimmed, unlike the device strings, so any white space the conversion
                // leaves stays in the text.
                return StringUtilities.FWCSStringToCLRString(this.measurement);
            }
        }
    }
    //---------------------------------------
    
    //---------------------------------------
	[StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
    public struct THUMBNAIL_DATA_HEADER_V1
    {
        /// <summary>
        /// Thirteen 4-byte fields with no padding make 52 bytes. V2 has the same layout, while V3
        /// and V4 insert thumbnailOrientation after thumbnailHeight and grow to 56 bytes.
        /// </summary>
        public uint version;        // data structure version for backward compatiblility
        public uint structSize;     // header size, since V1 the struct may be bigger (using with backware compatibility)
        public uint dataIsInBigEndianFormat;
        public Int32 thumbnailGenerator;
        public Int32 thumbnailDataFormat;
        public uint thumbnailWidth;
        public uint thumbnailHeight;
        public Int32 cameraFamily;
        public Int32 cameraCalibrationMethod;     // CalibrationMethod enumerated type, need to check this
        public uint irDataWidth;
        public uint irDataHeight;
        public uint vlDataWidth;
        public uint vlDataHeight;

        public ProtocolBuffers.THUMBNAIL_DATA_HEADER_VGPB NextGenRepresentation
        {
            get
            {
                // Only width, height, format and generator are carried over; the camera fields and
                // the IR and visible image sizes are dropped. In the default unchecked context, a
                // width above int.MaxValue becomes negative, and the enum casts accept any stored
                // number.
                return new ProtocolBuffers.THUMBNAIL_DATA_HEADER_VGPB
                {
                    thumbnailWidth = (int)this.thumbnailWidth,
                    thumbnailHeight = (int)this.thumbnailHeight,
                    thumbnailDataFormat = (ProtocolBuffers.THUMBNAIL_DATA_FORMAT)this.thumbnailDataFormat,
                    thumbnailGenerator = (ProtocolBuffers.THUMBNAIL_DATA_GENERATOR)this.thumbnailGenerator
                };
            }
        }


    }
    //---------------------------------------
    
    //---------------------------------------
	[StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
    public struct THUMBNAIL_DATA_HEADER_V2
    {
        /// <summary>
        /// Same field order and 52-byte size as V1, so the same bytes marshal into either struct
        /// with identical values.
        /// </summary>
        public uint version;        // data structure version for backward compatiblility
        public uint structSize;     // header size, since V1 the struct may be bigger (using with backware compatibility)
        public uint dataIsInBigEndianFormat;
        public Int32 thumbnailGenerator;
        public Int32 thumbnailDataFormat;
        public uint thumbnailWidth;
        public uint thumbnailHeight;
        public Int32 cameraFamily;
        public Int32 cameraCalibrationMethod;     // CalibrationMethod enumerated type, need to check this
        public uint irDataWidth;
        public uint irDataHeight;
        public uint vlDataWidth;
        public uint vlDataHeight;

        public ProtocolBuffers.THUMBNAIL_DATA_HEADER_VGPB NextGenRepresentation
        {
            get
            {
                ProtocolBuffers.THUMBNAIL_DATA_HEADER_VGPB tdhv = new ProtocolBuffers.THUMBNAIL_DATA_HEADER_VGPB();
                return tdhv;
            }
        }
    }
    //---------------------------------------
    
    //---------------------------------------
	[StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
    public struct THUMBNAIL_DATA_HEADER_V3
    {
        public uint version;        // data structure version for backward compatiblility
        public uint structSize;     // header size, since V1 the struct may be bigger (using with backware compatibility)
        public uint dataIsInBigEndianFormat;
        public Int32 thumbnailGenerator;
        public Int32 thumbnailDataFormat;
        public uint thumbnailWidth;
        public uint thumbnailHeight;
        public uint thumbnailOrientation;               // v3 of the header addressed the need to specify thumb orientation separately

        /// <summary>
        /// Because thumbnailOrientation comes first, cameraFamily and every later field sit 4 bytes
        /// further on than in V1 and V2; for example, cameraFamily is at offset 32 rather than 28.
        /// </summary>
        public Int32 cameraFamily;
        public Int32 cameraCalibrationMethod;     // CalibrationMethod enumerated type, need to check this
        public uint irDataWidth;
        public uint irDataHeight;
        public uint vlDataWidth;
        public uint vlDataHeight;
        public ProtocolBuffers.THUMBNAIL_DATA_HEADER_VGPB NextGenRepresentation
        {
            get
            {
                // Same mapping as V1, plus the orientation cast straight to the protocol buffer
                // DATA_ORIENT without a range check.
                return new ProtocolBuffers.THUMBNAIL_DATA_HEADER_VGPB
                {   
                    thumbnailWidth = (int)this.thumbnailWidth,
                    thumbnailHeight = (int)this.thumbnailHeight,
                    thumbnailDataFormat = (ProtocolBuffers.THUMBNAIL_DATA_FORMAT)this.thumbnailDataFormat,
                    thumbnailGenerator = (ProtocolBuffers.THUMBNAIL_DATA_GENERATOR)this.thumbnailGenerator, 
                    thumbnailOrientation = (ProtocolBuffers.DATA_ORIENT)this.thumbnailOrientation
                };
            }
        }
    }
    //---------------------------------------
    
    //---------------------------------------
	[StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
    public struct THUMBNAIL_DATA_HEADER_V4
    {
        /// <summary>
        /// Identical to V3 field for field, including the 56-byte size and every offset.
        /// </summary>
        public uint version;        // data structure version for backward compatiblility
        public uint structSize;     // header size, since V1 the struct may be bigger (using with backware compatibility)
        public uint dataIsInBigEndianFormat;
        public Int32 thumbnailGenerator;
        public Int32 thumbnailDataFormat;
        public uint thumbnailWidth;
        public uint thumbnailHeight;
        public uint thumbnailOrientation;               // v3 of the header addressed the need to specify thumb orientation separately
        public Int32 cameraFamily;
        public Int32 cameraCalibrationMethod;     // CalibrationMethod enumerated type, need to check this
        public uint irDataWidth;
        public uint irDataHeight;
        public uint vlDataWidth;
        public uint vlDataHeight;

        public ProtocolBuffers.THUMBNAIL_DATA_HEADER_VGPB NextGenRepresentation
        {
            get
            {
                // Produces the same five-field mapping as V3.
                return new ProtocolBuffers.THUMBNAIL_DATA_HEADER_VGPB
                {
                    thumbnailWidth = (int)this.thumbnailWidth,
                    thumbnailHeight = (int)this.thumbnailHeight,
                    thumbnailDataFormat = (ProtocolBuffers.THUMBNAIL_DATA_FORMAT)this.thumbnailDataFormat,
                    thumbnailGenerator = (ProtocolBuffers.THUMBNAIL_DATA_GENERATOR)this.thumbnailGenerator,
                    thumbnailOrientation = (ProtocolBuffers.DATA_ORIENT)this.thumbnailOrientation
                };
            }
        }
    }
    //---------------------------------------


 
    
}
