/*
 * Reads out and serializes a camera-info segment variant that carries a 64-bit encoded calibration
 * date. Its layout is a 22-byte fixed header (version, calibration date, serial number and two
 * version words) followed by four encoded strings. GetSegmentSize and GetMinSegmentSize both count
 * that header plus the string sizes. The segment counts as initialized once the calibration date
 * is 0 or more, and GetCalibrationDateInWindowsFormat decodes that date into year, month and day
 * before converting it to a tick count.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2
{
    /// <summary>
    /// Represents the CAMERA_INFO segment of an SDF file.
    /// </summary>
    internal class GladiatorCameraInfoDataSegment : CameraInfoDataSegment
    {
        /// <summary>
        /// -1 marks that no calibration date is set, so IsInitialized stays false until a value of
        /// 0 or more is stored.
        /// </summary>
        protected long m_CalibrationDate64 = -1;

        public GladiatorCameraInfoDataSegment(DemandLoad_Interface loader) : base( loader )
        {
        }


        /// <summary>
        /// Returns the size in bytes of the segment for the current strings.
        /// </summary>
        protected internal override int GetSegmentSize(int fileOffset)
        {
            // 22 is the fixed header that GetSerializedSegmentData writes before the strings: a
            // U16 version, an S64 date and three U32 values (2 + 8 + 4 + 4 + 4).
            return ((int) CalcSegmentSizeForStrings( m_CompanyName.get(), m_ModelName.get(), m_LensDescription.get(), m_LensModelSerialNumber.get() )) + 22;
        }



        // IMPLEMENTATION

        public override SegmentType GetSegmentType() { return SegmentType.ST_GLADIATOR_CAMERA_INFO_PACKET; }
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsInitialized() { return (m_CalibrationDate64 >= 0) ? true : false; }
        public override unsafe MemoryBlock GetSerializedSegmentData(int fileOffset, ref int err)
        {
            using (ClrMarshal.MemoryBlockHandle segArray = new ClrMarshal.MemoryBlockHandle(AllocateMemForSerialization(fileOffset, ref err)))
            {
                if (err != 0)
                    return null;
            
                byte* pArray = (byte*) segArray.op_MemberSelection().GetMemoryPtrDirect();
                int cbArray = (int) segArray.op_MemberSelection().GetNumAllocatedBytes();
                // Header layout: the version is at 0, the calibration date at 2 (8 bytes), the
                // serial number at 10, the OCA version at 14 and the DSP version at 18. The
                // strings start at 22.
                m_loader.GetDataSerializer().U16ToBuffer( pArray, 0, GetSegmentVer() );
                m_loader.GetDataSerializer().S64ToBuffer( pArray, 2, m_CalibrationDate64);
                m_loader.GetDataSerializer().U32ToBuffer( pArray, 10, m_SerialNumber );
                m_loader.GetDataSerializer().U32ToBuffer( pArray, 14, m_OCAVersion );
                m_loader.GetDataSerializer().U32ToBuffer( pArray, 18, m_DSPVersion );

                // The strings are chained. Each call gets the space left after res, and its
                // non-negative result is added to res to give the next string's start. For
                // example, a result of 10 here puts the model name at 32. A negative result skips
                // the remaining strings.
                int offset = ModuleFunctions.CalcMStrEncodedSize((void*)(pArray + 22), cbArray - 22, m_CompanyName.get(), false, ref err);
                if (offset >= 0)
                {
                    int res = offset + 22;
                    offset = ModuleFunctions.CalcMStrEncodedSize((void*)(pArray + res), cbArray - res, m_ModelName.get(), false, ref err);
                    if (offset >= 0)
                    {
                        res = offset + res;
                        offset = ModuleFunctions.CalcMStrEncodedSize((void*)(pArray + res), cbArray - res, m_LensDescription.get(), false, ref err);
                        if (offset >= 0)
                        {
                            res = offset + res;
                            ModuleFunctions.CalcMStrEncodedSize((void*)(pArray + res), cbArray - res, m_LensModelSerialNumber.get(), false, ref err);
                        }
                    }
                }

                // Success is judged by err alone, so the block is returned only when no call above
                // reported an error.
                if (err != 0) 
                {
                    GC.KeepAlive(this);
                    return null;
                }
                else
                {
                    GC.KeepAlive(this);
                    return segArray.release(); // transfer ownership
                }
            }
        }
        public override TI_FAMILY GetTIDeviceFamily() { return TI_FAMILY.GLADIATOR_TI_FAMILY; }
    
        /// <summary>
        /// This segment carries no image timestamp, so fixed values are returned instead: 0 here
        /// and -1 for the Windows format.
        /// </summary>
        public override uint GetImageTimestampInSecondsSince1970() { return (uint)0; }
    
        public override long GetImageTimestampInWindowsFormat() { return -1; }



        /// <summary>
        /// Explicit conversion from 64-bit representation to Windows File System format
        /// </summary>
        /// <returns>The calibration date in the windows file format if successful, else -1.</returns>
        public override long GetCalibrationDateInWindowsFormat()
        {
            // Stays -1 unless the conversion succeeds, so any decoding or tick failure returns -1.
            long calDateWinFormat = -1;
            if(ConvertCalibrationDate2WindowsFormat(m_CalibrationDate64, ref calDateWinFormat))
            {
                return calDateWinFormat;
            }
            else
            {
                return -1;
            }
        }


        /// <summary>
        /// @see Selmetra.Thermography.IRAccess.ICameraInfo#getEncodedCalibrationDate64()
        /// </summary>
        public override ulong GetEncodedCalibrationDate64() { return (ulong)m_CalibrationDate64; }

        /// <summary>
        /// @see Selmetra.Thermography.IRAccess.ICameraInfo#getEncodedSerialNumber64()
        /// </summary>
        public override ulong GetEncodedSerialNumber64() { return base.GetEncodedSerialNumber64();}


        /// <summary>
        /// Returns the minimum possible segment size for the specified segment version.
        /// </summary>
        protected static uint GetMinSegmentSize(ushort ver)
        {
            // Only version 0 has a known minimum: the size of four empty strings plus the 22-byte
            // header. Every other version returns 0.
            switch(ver)
            {
            case 0:
                return (uint) (CalcSegmentSizeForStrings(null, null, null, null) + 22);
            default:
                return 0;
            }
        }

        /// <summary>
        /// Converts encodedCalDate to Windows filesystem format
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected static bool ConvertCalibrationDate2WindowsFormat(long encodedCalDate, ref long calDateWinFormat)
        {
            ushort year = 0;
            byte month = 0, day = 0;
            uint retCode;
            uint timeFromCalendarValue = 0;

            // Set first, so that every false return leaves -1 in the out value.
            calDateWinFormat = -1;

            if (!Module1.DecodeTimeStamp(encodedCalDate, ref year, ref month, ref day, ref timeFromCalendarValue)) return false;
            // The time-of-day part from decoding is discarded, so the ticks always refer to the
            // start of the calibration day.
            timeFromCalendarValue = 0;

            if((month == 2) && (day == 29))
            {
                retCode = (uint)year % 4;
                if(retCode != 0)
                {
                    year =(ushort)(year + retCode);
                }
            }
            long lResult = Module1.DateToTicks(year, month, day, timeFromCalendarValue);	// day = 0..30
            // A negative tick count is treated as a failed conversion.
            if(lResult<0) return false;

            calDateWinFormat = (long) lResult;
            return true;
        }


        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            // Both branches end in base.Dispose. The disposing branch runs it from a finally block
            // behind an empty try.
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose( disposing );
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }
    }
}
