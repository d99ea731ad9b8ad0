/*
 * Base for Nemesis camera-info objects that read fields straight out of the raw IS-II data block
 * held by IS2DataProxy. Struct getters go through GetV1Ptr, which exposes the block only when it
 * is 372 or 380 bytes, and GetV1_1Ptr, which needs exactly 380. When the layout does not match,
 * the numeric getters return 0 or a sentinel instead of reading memory. The three text fields are
 * read as 32-character Unicode strings at fixed offsets and cached on first access, and dispose
 * clears these caches before the base releases the data.
 */
using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IS2
{
    internal abstract class NemesisCameraInfoRoot : IS2DataProxy, IIRCameraInfo3
    {
        // cached  values, stored as .NET strings.
        protected string m_companyName;
        /// <summary>
        /// Like m_companyName, these stay null until first requested and are then filled once by
        /// ExtractCameraInfoString.
        /// </summary>
        protected string m_modelName;
        protected string m_cameraSerialNumber;

        protected NemesisCameraInfoRoot(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, ClrMarshal.MemoryBlockHandle cameraInfoData)
            : base(dataHost, tiDeviceFamily, cameraInfoData)
        {
            m_companyName = null;
            m_modelName = null;
            m_cameraSerialNumber = null;
        }

        private void HandleChildClassDestructor()
        {
            m_cameraSerialNumber = null;
            m_modelName = null;
            m_companyName = null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe virtual bool IsInitialized()
        {
            // Checks only that a data block pointer exists, not its size or content.
            return GetIS2DataPtr() != null;
        }

        /* ---- IIRCameraInfo public interface ----- */

        public virtual string GetCompanyName()
        {
            // Company name starts at byte 116, model name at 180 and serial number at 244; 180 -
            // 116 = 64 bytes, which is 32 two-byte characters, so the three fields sit back to
            // back.
            return ExtractCameraInfoString(ref m_companyName, /*offset*/116);
        }

        public virtual string GetModelName()
        {
            return ExtractCameraInfoString(ref m_modelName, /*offset*/180);
        }

        public virtual string GetIRLensDescription()
        {
            return string.Empty;
        }

        public virtual string GetIRLensModelSerialNumber()
        {
            return string.Empty;
        }

        public virtual UInt16 GetEncodedCalibrationDate()
        {
            return 0;
        }

        public virtual UInt32 GetImageTimestampInSecondsSince1970()
        {
            return 0; 
        }

        public virtual UInt32 GetEncodedSerialNumber()
        {
            return 0;
        }

        public virtual UInt32 GetDSPVersion()
        // DSP_Version is not available in Nemesis camera info, for now returns OCAModelVersion far better than zero
        {
            // Yields 0xFFFFFFFF when the block has no V1 layout, through GetOCAVersion.
            return GetOCAVersion();
        }

        /* ---- public interface ----- */

        public unsafe virtual THERMAL_IMAGER_INFO_DATA_V1* GetV1Ptr()
        // will return NULL if this is a specialized camera info with different data layout (adv ir lens support) ... such other object will have
        // its specialized public interface .. but maybe coul derive from this one...
        {
            // A V1 view is valid for both sizes because the 380-byte layout is the 372-byte one
            // plus 8 trailing bytes; any other size gives null.
            if (GetIS2DataSizeBytes() != 372 && GetIS2DataSizeBytes() != 380)
                return null;

            return (THERMAL_IMAGER_INFO_DATA_V1*)GetIS2DataPtr();
        }

        public unsafe virtual THERMAL_IMAGER_INFO_DATA_V1_1* GetV1_1Ptr()
        {
            // Only the 380-byte layout carries the V1_1 fields, so a 372-byte block returns null
            // and callers fall back to V1 values.
            if (GetIS2DataSizeBytes() != 380)
                return null;

            return (THERMAL_IMAGER_INFO_DATA_V1_1*)GetIS2DataPtr();
        }

        public unsafe virtual UInt32 GetOCAVersion()
        {
            THERMAL_IMAGER_INFO_DATA_V1* v1Ptr = GetV1Ptr();
            // With no V1 layout, -1 cast to UInt32 gives 0xFFFFFFFF; its top bit is set, so
            // IsLoadedDataValid's negative-OCA check rejects it.
            return (UInt32)(v1Ptr == null ? -1 : v1Ptr->OCAModelVersion);
        }

        public virtual Int64 GetImageTimestampInWindowsFormat()
        {
            return -1;
        }

        public virtual Int64 GetCalibrationDateInWindowsFormat()
        {
            return -1; 
        }

        public unsafe virtual UInt64 GetEncodedCalibrationDate64()
        {
            THERMAL_IMAGER_INFO_DATA_V1* v1Ptr = GetV1Ptr();
            // Returns 0 when there is no V1 layout, the same value as a zero date stored in the
            // block.
            return (UInt64)(v1Ptr == null ? 0 : v1Ptr->EncodedCalibrationDate);
        }

        public unsafe virtual UInt64 GetEncodedSerialNumber64()
        {
            THERMAL_IMAGER_INFO_DATA_V1* v1Ptr = GetV1Ptr();
            return (UInt64)(v1Ptr == null ? 0 : v1Ptr->EncodedSerialNumber);
        }

        public unsafe virtual TI_FAMILY GetTIDeviceFamily()
        {
            THERMAL_IMAGER_INFO_DATA_V1* v1Ptr = GetV1Ptr();
            // A missing layout maps to TI_FAMILY value 0, which never equals NEMESIS_TI_FAMILY in
            // the validity check unless that enum member is 0.
            return (TI_FAMILY)(v1Ptr == null ? 0 : v1Ptr->iDeviceFamily);
        }

        public unsafe virtual UInt32 GetTIDeviceModelID()
        {
            THERMAL_IMAGER_INFO_DATA_V1* v1Ptr = GetV1Ptr();
            return (UInt32)(v1Ptr == null ? 0 : v1Ptr->iModelID);
        }

        public unsafe virtual UInt16 GetIRSensorWidth()
        {
            THERMAL_IMAGER_INFO_DATA_V1* v1Ptr = GetV1Ptr();
            return (UInt16)(v1Ptr == null ? 0 : v1Ptr->nIRSensorWidth);
        }

        public unsafe virtual UInt16 GetIRSensorHeight()
        {
            THERMAL_IMAGER_INFO_DATA_V1* v1Ptr = GetV1Ptr();
            return (UInt16)(v1Ptr == null ? 0 : v1Ptr->nIRSensorHeight);
        }

        public unsafe virtual UInt16 GetModelIRSensorHeight()
        {
            THERMAL_IMAGER_INFO_DATA_V1_1* v1_1Ptr = GetV1_1Ptr();
            // For 372-byte blocks this falls back to the sensor height, so the result is 0 only
            // when there is no V1 layout at all.
            return (UInt16)(v1_1Ptr != null ? v1_1Ptr->nModelIRSensorHeight : GetIRSensorHeight());
        }

        public unsafe virtual UInt16 GetModelIRSensorWidth()
        {
            THERMAL_IMAGER_INFO_DATA_V1_1* v1_1Ptr = GetV1_1Ptr();
            // Same fallback as the height: a 372-byte block yields the IR sensor width.
            return (UInt16)(v1_1Ptr != null ? v1_1Ptr->nModelIRSensorWidth : GetIRSensorWidth());
        }

        public unsafe virtual UInt16 GetVLSensorWidth()
        {
            THERMAL_IMAGER_INFO_DATA_V1* v1Ptr = GetV1Ptr();
            return (UInt16)(v1Ptr == null ? 0 : v1Ptr->nVLSensorWidth);
        }

        public unsafe virtual UInt16 GetVLSensorHeight()
        {
            THERMAL_IMAGER_INFO_DATA_V1* v1Ptr = GetV1Ptr();
            return (UInt16)(v1Ptr == null ? 0 : v1Ptr->nVLSensorHeight);
        }

        public unsafe virtual Int32 GetFirstCenterPointPixelIndex()
        {
            THERMAL_IMAGER_INFO_DATA_V1* v1Ptr = GetV1Ptr();
            return v1Ptr == null ? 0 : v1Ptr->iFirstCenterPointPixelIndex;
        }

        public unsafe virtual UInt32 GetCenterPointPixelsCount()
        {
            THERMAL_IMAGER_INFO_DATA_V1* v1Ptr = GetV1Ptr();
            return (UInt32)(v1Ptr == null ? 0 : v1Ptr->nCenterPointPixelsCount);
        }
        public unsafe virtual UInt32 GetMaxInCameraAudioAnnotationDurationSecs()
        {
            THERMAL_IMAGER_INFO_DATA_V1* v1Ptr = GetV1Ptr();
            return (UInt32)(v1Ptr == null ? 0 : v1Ptr->nMaxInCameraAudioAnnotationDurationSecs);
        }

        // complete access to camera info fields 

        public virtual string GetTIDeviceSerialNumberString()
        {
            return ExtractCameraInfoString(ref m_cameraSerialNumber,  /*offset*/244);
        }
        
        /* ---- utilities ------ */
        protected unsafe string ExtractCameraInfoString(ref string cameraInfoString, int offset)
        {
            // A cached value, including an empty string left by an earlier failed read, is
            // returned without touching the block.
            if (cameraInfoString != null)
                return cameraInfoString;

            // create the string from the cestrum pointer to unicode characters on the camera info
            string theString = ExtractFixedLengthUnicodeString(GetIS2DataPtr(), /*offset*/ offset, /*length*/32);
            // A null result is stored as string.Empty, so each field's block read happens at most
            // once.
            cameraInfoString = (theString != null) ? theString : string.Empty;
            return cameraInfoString;

        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            try
            {
                // The caches are cleared only on explicit dispose, and base.Dispose in finally
                // still releases the proxy data if clearing them throws.
                if (disposing)
                {
                    HandleChildClassDestructor();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

    }
}
