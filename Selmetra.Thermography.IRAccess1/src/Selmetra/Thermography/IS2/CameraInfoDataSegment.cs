/*
 * Holds camera identity data, namely four strings, a calibration date word, a serial number, an
 * image timestamp and two version numbers, and serializes them into one segment buffer.
 * GetSegmentSize and GetSerializedSegmentData share one layout: 18 bytes of numbers followed by
 * the four strings in a fixed order. Each string costs two bytes per character plus two. The
 * accessors turn the packed calibration date and serial number into DateTime ticks or into wider
 * 64-bit values with one field per byte group.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using ClrMarshal;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IS2
{
    /// <summary>
    /// Segment that also serves as its own IIRCameraInfo2 data interface, as GetDataInterface
    /// shows.
    /// </summary>
    class CameraInfoDataSegment : DataSegment, IIRCameraInfo2
    {
        public CameraInfoDataSegment(DemandLoad_Interface loader) : base(loader)
        {
            // The handles are created once here and are readonly; their string values may still be
            // null, which the getters map to empty strings.
            m_CompanyName = new StringHandle();
            m_ModelName = new StringHandle();
            m_LensDescription = new StringHandle();
            m_LensModelSerialNumber = new StringHandle();
        }

        protected readonly StringHandle m_CompanyName;
        protected readonly StringHandle m_ModelName;
        protected readonly StringHandle m_LensDescription;
        protected readonly StringHandle m_LensModelSerialNumber;
        protected uint m_SerialNumber;
        protected ushort m_CalibrationDate;
        protected uint m_ImageTimestamp;
        protected uint m_OCAVersion;
        protected uint m_DSPVersion;

        protected internal override int GetSegmentSize(int fileOffset)
        {
            // For example, strings of 3, 5, 0 and null characters add 8 + 12 + 2 + 2 = 24 bytes,
            // for 42 in all.
            return CalcSegmentSizeForStrings(
                m_CompanyName.@get(),
                m_ModelName.@get(),
                m_LensDescription.@get(),
                m_LensModelSerialNumber.@get())
                + 18; // 1 * uint16 + 4 * uint32
        }

        public override SegmentType GetSegmentType()
        {
            return SegmentType.ST_CAMERA_INFO_PACKET;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool IsInitialized()
        {
            return true;
        }

        public override IIRRelatedData GetDataInterface()
        {
            return this;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // The nested finally blocks make sure every string handle is disposed even if
            // base.Dispose or an earlier handle throws. The order is base, then lens serial, lens
            // description, model and finally company.
            if (disposing)
            {
                try
                {
                    base.Dispose(true);
                }
                finally
                {
                    try
                    {
                        m_LensModelSerialNumber.Dispose();
                    }
                    finally
                    {
                        try
                        {
                            m_LensDescription.Dispose();
                        }
                        finally
                        {
                            try
                            {
                                m_ModelName.Dispose();
                            }
                            finally
                            {
                                m_CompanyName.Dispose();
                            }
                        }
                    }
                }
            }
            else
            {
                // The finalizer path only lets the base class clean up and leaves the string
                // handles alone.
                base.Dispose(false);
            }
        }

        public override unsafe MemoryBlock GetSerializedSegmentData(int fileOffset, ref int err)
        {
            using (MemoryBlockHandle Mm_mb = new MemoryBlockHandle(AllocateMemForSerialization(fileOffset, ref err)))
            {
                if (err != 0)
                    return null;

                byte* mbuf = (byte*)Mm_mb.op_MemberSelection().GetMemoryPtrDirect();
                int mbufSize = (int)Mm_mb.op_MemberSelection().GetNumAllocatedBytes();

                // Numeric layout: calibration date as 2 bytes at 0, then 4-byte timestamp, serial
                // number, OCA version and DSP version at offsets 2, 6, 10 and 14.
                m_loader.GetDataSerializer().U16ToBuffer(mbuf,  0, m_CalibrationDate);
                m_loader.GetDataSerializer().U32ToBuffer(mbuf,  2, m_ImageTimestamp);
                m_loader.GetDataSerializer().U32ToBuffer(mbuf,  6, m_SerialNumber);
                m_loader.GetDataSerializer().U32ToBuffer(mbuf, 10, m_OCAVersion);
                m_loader.GetDataSerializer().U32ToBuffer(mbuf, 14, m_DSPVersion);

                // Each string is encoded after the previous one, and its returned size moves
                // bufPos forward. A negative result skips the strings that follow it.
                int strEncSize = ModuleFunctions.CalcMStrEncodedSize(mbuf + 18, mbufSize - 18, m_CompanyName.@get(), true, ref err);
                if (strEncSize >= 0)
                {
                    int bufPos = 18 + strEncSize;

                    strEncSize = ModuleFunctions.CalcMStrEncodedSize(mbuf + bufPos, mbufSize - bufPos, m_ModelName.@get(), true, ref err);
                    if (strEncSize >= 0)
                    {
                        bufPos += strEncSize;

                        strEncSize = ModuleFunctions.CalcMStrEncodedSize(mbuf + bufPos, mbufSize - bufPos, m_LensDescription.@get(), true, ref err);
                        if (strEncSize >= 0)
                        {
                            bufPos += strEncSize;

                            strEncSize = ModuleFunctions.CalcMStrEncodedSize(mbuf + bufPos, mbufSize - bufPos, m_LensModelSerialNumber.@get(), true, ref err);
                        }
                    }
                }

                // The return value of the last encoding is not inspected here; err alone decides
                // the result.
                if (err != 0) // If any of the strings could not be converted, don't return the segment data
                {
                    GC.KeepAlive(this);
                    return null;
                }

                GC.KeepAlive(this);
                return Mm_mb.release();
            }
        }

        public virtual TI_FAMILY GetTIDeviceFamily()
        {
            // Always returns the unknown family; no family is stored in this segment.
            return TI_FAMILY.TI_FAMILY_UNKNOWN;
        }

        public virtual string GetCompanyName()
        {
            return (m_CompanyName.@get() == null) ? string.Empty : m_CompanyName.@get();
        }

        public virtual string GetModelName()
        {
            return (m_ModelName.@get() == null) ? string.Empty : m_ModelName.@get();
        }

        public virtual string GetIRLensDescription()
        {
            return (m_LensDescription.@get() == null) ? string.Empty : m_LensDescription.@get();
        }

        public virtual string GetIRLensModelSerialNumber()
        {
            return (m_LensModelSerialNumber.@get() == null) ? string.Empty : m_LensModelSerialNumber.@get();
        }

        public virtual uint GetImageTimestampInSecondsSince1970()
        {
            // Raw seconds from the epoch fixed in GetImageTimestampInWindowsFormat, returned
            // unconverted.
            return m_ImageTimestamp;
        }

        public virtual ushort GetEncodedCalibrationDate()
        {
            return m_CalibrationDate;
        }

        public virtual uint GetEncodedSerialNumber()
        {
            return m_SerialNumber;
        }

        public virtual uint GetOCAVersion()
        {
            return m_OCAVersion;
        }

        public virtual uint GetDSPVersion()
        {
            return m_DSPVersion;
        }

        public virtual System.Int64 GetImageTimestampInWindowsFormat()
        {
            DateTime dt = new DateTime(1970, 1, 1);
            // Ticks are 100-nanosecond units, so one stored second adds 10,000,000 ticks to the
            // epoch's tick count.
            dt = dt.AddSeconds(m_ImageTimestamp);

            return dt.Ticks;
        }

        public virtual System.Int64 GetCalibrationDateInWindowsFormat()
        {
            unchecked
            {
                ushort enc = m_CalibrationDate;
                // Bits 2 to 6 hold the day, bits 7 to 10 the month and bits 11 to 15 the year
                // minus 2000, which gives years 2000 to 2031.
                UInt16 day = (UInt16)(((ushort)(enc & (ushort)0x7C)) >> 2);
                UInt16 month = (UInt16)(((ushort)(enc & (ushort)0x780)) >> 7);
                UInt16 year = (UInt16)((enc >> 11) + 2000);

                // Out-of-range fields fall back to 1: a day field of 0 or a month field of 13 to
                // 15 becomes 1. An invalid combination such as day 31 in a 30-day month is still
                // passed to the DateTime constructor as it stands.
                if ((day <= 0) || (day > 31))
                    day = 1;

                if ((month <= 0) || (month > 12))
                    month = 1;

                DateTime dt = new DateTime(year,
                                            month,
                                            day,
                                            0, 0, 0, 0); // H,M,S, not used

                return dt.Ticks;
            }

        }

        public virtual UInt64 GetEncodedCalibrationDate64()
        {
            unchecked
            {
                ushort enc = m_CalibrationDate;
                UInt16 day = (UInt16)(((ushort)(enc & (ushort)0x7C)) >> 2);
                UInt16 month = (UInt16)(((ushort)(enc & (ushort)0x780)) >> 7);
                // The year is kept as the raw 5-bit field here, without the 2000 offset that
                // GetCalibrationDateInWindowsFormat adds.
                UInt16 year = (UInt16)((enc >> 11) & 2047);
                UInt16 extension = (UInt16)(enc & 3);

                UInt64 day64 = (UInt64)day;
                UInt64 month64 = (UInt64)month;
                UInt64 year64 = (UInt64)year;

                UInt64 res = year64;
                res = (res << 8) | month64;
                res = (res << 8) | day64;

                // The result holds the year from bit 48, the month in bits 40 to 47, the day in
                // bits 32 to 39 and the two low bits of the encoded word in bits 0 to 1.
                return ((ulong)res << 32) | extension;
            }
        }

        public virtual UInt64 GetEncodedSerialNumber64()
        {
            unchecked
            {
                uint enc = m_SerialNumber;
                // Serial layout: bits 0 to 14 are the serial counter (up to 32767), bits 15 to 22
                // the day, bits 23 to 27 the year minus 2000 and bits 28 to 31 the month.
                UInt16 year = (UInt16)((enc >> 23) & 31);
                UInt16 month = (UInt16)(enc >> 28);
                UInt16 day = (UInt16)((enc >> 15) & 255);
                UInt16 intSerNo = (UInt16)(enc & ((UInt16)0x7FFF));

                UInt64 day64 = (UInt64)day;
                UInt64 month64 = (UInt64)month;
                UInt64 year64 = (UInt64)year + 2000; // YY is produced with 2000-00 offset
                UInt64 intSerNo64 = (UInt64)intSerNo;

                UInt64 res = year64;
                res = (res << 8) | month64;
                res = (res << 8) | day64;
                // Same packing as the date value: year from bit 48, month at 40, day at 32, and
                // the counter in the low 32 bits.
                res = (res << 32) | intSerNo64;

                return (res);
            }
        }

        protected static int GetMinSegmentSize()
        {
            // With all strings null each adds 2 bytes, so the minimum is 8 + 18 = 26 bytes.
            return (CalcSegmentSizeForStrings(null, null, null, null) + 18);
        }

        protected static int CalcSegmentSizeForStrings(string company, string model, string lensDescr, string lensSerial)
        {
            int addBytes = 0;

            // Each string costs two bytes per character plus 2 more, so "ABC" adds 8. A null
            // string costs the same 2 bytes as an empty one.
            if (company != null)
                addBytes = company.Length * 2 + 2;
            else
                addBytes += 2;

            if (model != null)
                addBytes += model.Length * 2 + 2;
            else
                addBytes += 2;

            if (lensDescr != null)
                addBytes += lensDescr.Length * 2 + 2;
            else
                addBytes += 2;

            if (lensSerial != null)
                addBytes += lensSerial.Length * 2 + 2;
            else
                addBytes += 2;

            return addBytes;
        }
    }
}
