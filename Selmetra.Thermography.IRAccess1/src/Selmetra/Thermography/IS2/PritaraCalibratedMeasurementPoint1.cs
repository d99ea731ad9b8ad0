/*
 * Exposes a calibrated measurement point stored as a fixed 0x1c-byte record inside the IS2 data
 * that the IS2DataProxy base holds. Every reader first checks that the embedded size is 0x1c and
 * then reads fields at fixed byte offsets: the temperature unit at 8, a decimal count at 12, X and
 * Y at 0x10 and 0x14, and a scaled integer value at 0x18. If the size does not match, readers
 * return sentinels. Recalculate writes new values back into the same record. The V1 subclass
 * accepts only records with version 1 and size 0x1c, and PointV1Handle owns one V1 instance for
 * the data segment.
 */
namespace Selmetra.Thermography.IS2
{
    using Selmetra.Thermography;
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRData;
    using Selmetra.Thermography.IRImage;
    using Selmetra.Thermography.LibSupport1;
    using ClrMarshal;
    using System;
    using System.Drawing;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    internal abstract class PritaraCalibratedMeasurementPoint : IS2DataProxy, ICalibratedMeasurementPoint, IIRMarkerSetup
    {
        protected PritaraCalibratedMeasurementPoint(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
        {
        }

        /// <summary>
        /// Returns null unless the embedded size is exactly 0x1c, so callers must check for null
        /// before dereferencing.
        /// </summary>
        public unsafe CALIBRATED_ELEMENT_INFO_V1* GetDataPtr_V1()
        {
            if (base.GetIS2DataEmbeddedSize() == 0x1c)
            {
                return (CALIBRATED_ELEMENT_INFO_V1*) base.GetIS2DataPtr();
            }
            return null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsInitialized()
        {
            return true;
        }

        /// <summary>
        /// Returns (-1, -1) when the record has the wrong size or its pointer is null.
        /// </summary>
        public virtual unsafe System.Drawing.Point GetLocation()
        {
            if (base.GetIS2DataEmbeddedSize() == 0x1c)
            {
                CALIBRATED_ELEMENT_INFO_V1* pointer = (CALIBRATED_ELEMENT_INFO_V1*) base.GetIS2DataPtr();
                if (null != pointer)
                {
                    return new System.Drawing.Point(*((int*) ((byte*) pointer + 0x10)), *((int*) ((byte*) pointer + 0x14)));
                }
            }
            return new System.Drawing.Point(-1, -1);
        }

        public virtual unsafe float GetValue(TemperatureUnit units)
        {
            if (base.GetIS2DataEmbeddedSize() == 0x1c)
            {
                CALIBRATED_ELEMENT_INFO_V1* pointer = (CALIBRATED_ELEMENT_INFO_V1*) base.GetIS2DataPtr();
                if (null != pointer)
                {
                    // The stored value is an integer scaled by a power of ten, and the int at
                    // offset 12 gives that power. For example, 2345 with a count of 2 is divided
                    // twice to give 23.45.
                    float value = (float) *((int*) ((byte*) pointer + 0x18));
                    for (int i = *((int*) ((byte*) pointer + 12)); i > 0; i--)
                    {
                        value /= 10f;
                    }
                    // The record's own unit is stored at offset 8, so the value is converted from
                    // that unit into the requested one.
                    TempHelpers.ConvertTemp(ref value, (TemperatureUnit)(*((int*) ((byte*) pointer + 8))), units);
                    return value;
                }
            }
            // -274 is the result when no usable record is present; callers cannot otherwise tell
            // this apart from a real reading.
            return -274f;
        }

        /// <summary>
        /// Rewrites this point's unit, decimal count and scaled value in place from originalValue.
        /// The fast path copies the stored fields from the backup unchanged, and the slow path
        /// computes a new temperature.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool Recalculate(ICalibratedMeasurementPoint originalValue, float newEmissivity, float newBGTempC)
        {
            if (base.GetIS2DataEmbeddedSize() == 0x1c)
            {
                CALIBRATED_ELEMENT_INFO_V1* pointer = (CALIBRATED_ELEMENT_INFO_V1*) base.GetIS2DataPtr();
                if (null != pointer)
                {
                    // originalValue is assumed to also implement
                    // ICalibratedMeasurementPointBackup, because backup is dereferenced without a
                    // null check.
                    float temp = originalValue.GetValue(TemperatureUnit.Celsius);
                    ICalibratedMeasurementPointBackup backup = originalValue as ICalibratedMeasurementPointBackup;
                    float originalEmissivity = backup.GetEmissivity();
                    float originalBgTemp = backup.GetBgTempC();
                    // When emissivity and background temperature are unchanged and the backup is a
                    // Pritara backup, the raw record is copied instead of recomputed, which avoids
                    // rounding drift.
                    if (((originalEmissivity == newEmissivity) && (originalBgTemp == newBGTempC)) && (null != (backup as PritaraCalibratedMeasurementPointBackup)))
                    {
                        // The int indices 2, 3 and 6 are byte offsets 8, 12 and 0x18, so the unit,
                        // decimal count and scaled value come from the same positions in the V2
                        // backup record.
                        CALIBRATED_ELEMENT_INFO_V2* backupInfo = ((PritaraCalibratedMeasurementPointBackup) backup).GetDataPtr_V2();
                        *((int*) ((byte*) pointer + 12)) = *(((int*) backupInfo) + 3);
                        *((int*) ((byte*) pointer + 0x18)) = *(((int*) backupInfo) + 6);
                        *((int*) ((byte*) pointer + 8)) = *(((int*) backupInfo) + 2);
                    }
                    else
                    {
                        // The unit is saved before conversion so the result can be returned to the
                        // record's original unit at the end.
                        TemperatureUnit unit = (TemperatureUnit)(*((int*) ((byte*) pointer + 8)));
                        TempHelpers.ConvertTemp(ref temp, TemperatureUnit.Celsius, TemperatureUnit.Kelvin);
                        TempHelpers.ConvertTemp(ref originalBgTemp, TemperatureUnit.Celsius, TemperatureUnit.Kelvin);
                        TempHelpers.ConvertTemp(ref newBGTempC, TemperatureUnit.Celsius, TemperatureUnit.Kelvin);
                        // The native routines take integers: temperature times 100, emissivity
                        // times 100, and background temperature in Kelvin times 1000.
                        double rawValue = Module1.CompensateEmissivity((int) (temp * 100.0), (int) (originalEmissivity * 100.0), (int) (originalBgTemp * 1000.0));
                        // rawValue is cut to a multiple of 100 (12345.6 becomes 12300) before the
                        // new emissivity is applied. The result divided by 100 is then truncated
                        // to a whole number before the unit conversion.
                        float newTemp = (int) (Module1.ApplyEmissivity((int) (((int) (rawValue / 100.0)) * 100.0), (int) (newEmissivity * 100.0), (int) (newBGTempC * 1000.0)) / 100.0);
                        TempHelpers.ConvertTemp(ref newTemp, TemperatureUnit.Kelvin, unit);
                        // The value is scaled by 10 until no fraction above 0.0001 remains, for at
                        // most two digits. For example, 23.456 becomes 234.56 and then 2345.6, so
                        // 2345 is stored with a count of 2.
                        int decimals = 0;
                        if ((newTemp - ((int) newTemp)) > 0.0001)
                        {
                            do
                            {
                                newTemp *= 10f;
                                decimals++;
                            }
                            while ((decimals <= 1) && ((newTemp - ((int) newTemp)) > 0.0001));
                        }
                        *((int*) ((byte*) pointer + 12)) = decimals;
                        *((int*) ((byte*) pointer + 0x18)) = (int) newTemp;
                    }
                }
            }
            // Keeps this object alive until the raw pointer writes above are finished.
            GC.KeepAlive(this);
            return false;
        }

        /// <summary>
        /// The base class stores no emissivity, background temperature, label or config, so these
        /// members return fixed defaults and their setters store nothing.
        /// </summary>
        public virtual float GetEmissivity()
        {
            return 0f;
        }

        public virtual int SetEmissivity(float em)
        {
            return 0;
        }

        public virtual float GetBgTempC()
        {
            return -274f;
        }

        public virtual int SetBgTempC(float bgTempC)
        {
            return 0;
        }

        public virtual IConfigDataContainerIRData GetConfigData()
        {
            return null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool GetVisible()
        {
            return true;
        }

        public virtual void SetVisible([MarshalAs(UnmanagedType.U1)] bool visible)
        {
        }

        public virtual int GetMarkerType()
        {
            return 0x103;
        }

        public virtual string GetLabel()
        {
            return "Centerpoint";
        }

        public virtual int SetLabel(string label)
        {
            return 0;
        }

        /// <summary>
        /// Runs the base disposal inside a finally block so that it still happens if the
        /// surrounding code throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            try
            {
                if (disposing)
                {
                    try
                    {
                    }
                    finally
                    {
                        base.Dispose(true);
                    }
                }
                else
                {
                    base.Dispose(false);
                }
            }
            finally
            {
            }
        }
    }
}

namespace Selmetra.Thermography.IS2
{
    using Selmetra.Thermography;
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRData;
    using Selmetra.Thermography.LibSupport1;
    using ClrMarshal;
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    internal partial class PritaraCalibratedMeasurementPoint_V1 : PritaraCalibratedMeasurementPoint
    {
        public PritaraCalibratedMeasurementPoint_V1(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
        {
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override bool ChangeEndianess(IO_STAGE ioStage)
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool IsLoadedDataValid()
        {
            bool isValid = false;
            if (base.GetIS2DataSizeBytes() != 0x1c)
            {
                return false;
            }
            if ((base.GetIS2DataEmbeddedVersion() == 1) && (base.GetIS2DataEmbeddedSize() == 0x1c))
            {
                isValid = true;
            }
            return isValid;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            try
            {
                if (disposing)
                {
                    try
                    {
                    }
                    finally
                    {
                        base.Dispose(true);
                    }
                }
                else
                {
                    base.Dispose(false);
                }
            }
            finally
            {
            }
        }
    }
}

namespace ClrMarshal
{
    using Selmetra.Thermography.IS2;
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Owns one PritaraCalibratedMeasurementPoint_V1 with the same ownership rules as
    /// PointV2Handle: reset and Dispose dispose the held point, while the getters only lend it.
    /// </summary>
    internal class PointV1Handle : IDisposable
    {
        private PritaraCalibratedMeasurementPoint_V1 m_handle;

        public PointV1Handle(PritaraCalibratedMeasurementPoint_V1 _ptr)
        {
            this.m_handle = _ptr;
        }

        public PritaraCalibratedMeasurementPoint_V1 GetPoint()
        {
            return this.m_handle;
        }

        /// <summary>
        /// The field is not cleared after disposal, so the point stays reachable through GetPoint.
        /// </summary>
        private void ReleaseHandle()
        {
            PritaraCalibratedMeasurementPoint_V1 m_handle;
            if (this.m_handle != null)
            {
                m_handle = this.m_handle;
                if (m_handle != null)
                {
                    m_handle.Dispose();
                }
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool valid()
        {
            return (this.m_handle != null);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseHandle();
            }
        }

        [SpecialName]
        public PritaraCalibratedMeasurementPoint_V1 op_MemberSelection()
        {
            return this.m_handle;
        }

        /// <summary>
        /// Disposes the previous point only when it differs from _new_ptr, so resetting to the same
        /// instance does not destroy it.
        /// </summary>
        public void reset(PritaraCalibratedMeasurementPoint_V1 _new_ptr)
        {
            PritaraCalibratedMeasurementPoint_V1 m_handle = this.m_handle;
            if (m_handle != _new_ptr)
            {
                if (m_handle != null)
                {
                    m_handle.Dispose();
                }
                this.m_handle = _new_ptr;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
