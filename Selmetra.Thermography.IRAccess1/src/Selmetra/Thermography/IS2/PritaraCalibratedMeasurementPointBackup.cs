/*
 * Gives read and write access to a 0x24-byte centre-point record that also keeps the emissivity
 * and background temperature in effect at capture time. Each accessor first checks that the
 * embedded size is 0x24 and only then reads through the base proxy's data pointer. Otherwise it
 * returns a fallback: (-1, -1), -274, 0 or 13. InitializeNew builds the record from the
 * device-side V1 marker, copying its header-following fields and adding the two capture settings.
 * The V1 point's Recalculate reads those settings back through the backup interface, and when they
 * match it copies this record's stored digits.
 */
namespace Selmetra.Thermography.IS2
{
    using Selmetra.Thermography;
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRData;
    using Selmetra.Thermography.IRImage;
    using Selmetra.Thermography.LibSupport1;
    using ClrMarshal;
    using System.Drawing;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Backup over the V2 record (0x24 bytes): the V1 fields at the same offsets, plus capture-time
    /// emissivity at +0x1c and background °C at +0x20, both stored as float.
    /// </summary>
    internal abstract class PritaraCalibratedMeasurementPointBackup : IS2DataProxy, ICalibratedMeasurementPointBackup, IIRMarkerSetup
    {
        /// <summary>
        /// Only forwards the host, device family and memory block to the base proxy, which owns the
        /// data access.
        /// </summary>
        protected PritaraCalibratedMeasurementPointBackup(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
        {
        }

        /// <summary>
        /// Returns null unless the embedded size is 0x24.
        /// </summary>
        public unsafe CALIBRATED_ELEMENT_INFO_V2* GetDataPtr_V2()
        {
            // A 0x1c-byte V1 record fails this check, so GetEmissivity, SetEmissivity, GetBgTempC
            // and SetBgTempC all take their fallback paths on it.
            if (base.GetIS2DataEmbeddedSize() == 0x24)
            {
                return (CALIBRATED_ELEMENT_INFO_V2*) base.GetIS2DataPtr();
            }
            return null;
        }

        /// <summary>
        /// Reports true even with no data behind it, so callers can only detect missing data
        /// through the fallback values of the other getters.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsInitialized()
        {
            return true;
        }

        public virtual unsafe System.Drawing.Point GetLocation()
        {
            if (base.GetIS2DataEmbeddedSize() == 0x24)
            {
                CALIBRATED_ELEMENT_INFO_V2* pointer = (CALIBRATED_ELEMENT_INFO_V2*) base.GetIS2DataPtr();
                if (null != pointer)
                {
                    // X and Y use the same offsets as in the V1 record, because the V2 layout
                    // keeps every V1 field in place and only appends the two floats.
                    return new System.Drawing.Point(*((int*) ((byte*) pointer + 0x10)), *((int*) ((byte*) pointer + 0x14)));
                }
            }
            return new System.Drawing.Point(-1, -1);
        }

        /// <summary>
        /// Decodes the same way as the V1 point. For example, a stored 3102 with decimal count 1
        /// becomes 310.2 in the unit at +8, and is then converted to the requested unit.
        /// </summary>
        public virtual unsafe float GetValue(TemperatureUnit units)
        {
            if (base.GetIS2DataEmbeddedSize() == 0x24)
            {
                CALIBRATED_ELEMENT_INFO_V2* pointer = (CALIBRATED_ELEMENT_INFO_V2*) base.GetIS2DataPtr();
                if (null != pointer)
                {
                    float value = (float) *((int*) ((byte*) pointer + 0x18));
                    // Each decimal divides by 10 once, so a count of 2 turns 2345 into 23.45; a
                    // count of zero or below keeps the raw integer.
                    for (int i = *((int*) ((byte*) pointer + 12)); i > 0; i--)
                    {
                        value /= 10f;
                    }
                    TempHelpers.ConvertTemp(ref value, (TemperatureUnit)(*((int*) ((byte*) pointer + 8))), units);
                    return value;
                }
            }
            // This is the same below-absolute-zero marker that the V1 point returns when the
            // record is missing or has the wrong size.
            return -274f;
        }

        /// <summary>
        /// The backup is never recalculated; it always keeps the capture-time values.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Recalculate(ICalibratedMeasurementPoint originalValue, float originalEmissivity, float originalBGTempC)
        {
            // All three arguments are ignored.
            return false;
        }

        public virtual unsafe float GetEmissivity()
        {
            CALIBRATED_ELEMENT_INFO_V2* pointer = this.GetDataPtr_V2();
            if (null != pointer)
            {
                // The emissivity is stored as a raw float at +0x1c, not as a scaled integer like
                // the temperature.
                return *((float*) ((byte*) pointer + 0x1c));
            }
            // Returns 0 when there is no V2 data, since the emissivity cannot be read.
            return 0f;
        }

        /// <summary>
        /// Writes straight into the record's memory with no range check, so any float, including 0
        /// or a negative value, is stored as given.
        /// </summary>
        public virtual unsafe int SetEmissivity(float em)
        {
            CALIBRATED_ELEMENT_INFO_V2* pointer = this.GetDataPtr_V2();
            if (null != pointer)
            {
                *((float*) ((byte*) pointer + 0x1c)) = em;
                return 0;
            }
            // Returns 13 when there is no V2 block to write to.
            return 13;
        }

        public virtual unsafe float GetBgTempC()
        {
            CALIBRATED_ELEMENT_INFO_V2* pointer = this.GetDataPtr_V2();
            if (null != pointer)
            {
                // The background is stored in Celsius as a float at +0x20, whatever unit the
                // temperature field uses.
                return *((float*) ((byte*) pointer + 0x20));
            }
            return -274f;
        }

        /// <summary>
        /// Mirrors SetEmissivity: it returns 0 after writing and 13 when the record is not the V2
        /// size.
        /// </summary>
        public virtual unsafe int SetBgTempC(float bgTempC)
        {
            CALIBRATED_ELEMENT_INFO_V2* pointer = this.GetDataPtr_V2();
            if (null != pointer)
            {
                *((float*) ((byte*) pointer + 0x20)) = bgTempC;
                return 0;
            }
            return 13;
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

        /// <summary>
        /// Visibility is not stored, so GetVisible keeps returning true whatever is passed here.
        /// </summary>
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

        /// <summary>
        /// The label is fixed, so the argument is discarded while the call still reports 0.
        /// </summary>
        public virtual int SetLabel(string label)
        {
            return 0;
        }

        /// <summary>
        /// Builds a new V2 block by copying the device-side V1 marker and adding the capture
        /// settings. Returns false when there is no V1 marker or the allocation leaves no data.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool InitializeNew(IS2Loader loader, float captureEmissivity, float captureBackgroundTempC)
        {
            CALIBRATED_ELEMENT_INFO_V2* devDepInfo_V;
            CALIBRATED_ELEMENT_INFO_V1* sourceInfo;
            bool hasData = false;
            // The second argument is false; the marker found here is the source the copy is taken
            // from.
            IIRMarkerSetup timarkersetup = IIRDataServices.GetTIDeviceSideCalibratedMarkerData(loader, false);
            if (null != timarkersetup)
            {
                // Only the V1 point class offers GetDataPtr_V1, so a device-side marker of any
                // other type ends the method with false.
                PritaraCalibratedMeasurementPoint point = timarkersetup as PritaraCalibratedMeasurementPoint;
                if (null != point)
                {
                    sourceInfo = point.GetDataPtr_V1();
                    if (null != sourceInfo)
                    {
                        // The block is allocated through the base proxy, so later GetIS2DataPtr
                        // and GetDataPtr_V2 calls on this object return it.
                        devDepInfo_V = (CALIBRATED_ELEMENT_INFO_V2*) base.AllocateIS2DataBlock(0x24);
                        // Writes version 2 at +0 and size 0x24 at +4, the header that the V2
                        // IsLoadedDataValid and GetDataPtr_V2 check. It then copies the unit,
                        // decimal count, X, Y and scaled temperature one int each from the same V1
                        // offsets and appends the two capture floats.
                        if (null != devDepInfo_V)
                        {
                            *((int*) devDepInfo_V) = 2;
                            *((int*) ((byte*) devDepInfo_V + 4)) = 0x24;
                            *((int*) ((byte*) devDepInfo_V + 8)) = *((int*) ((byte*) sourceInfo + 8));
                            *((int*) ((byte*) devDepInfo_V + 12)) = *((int*) ((byte*) sourceInfo + 12));
                            *((int*) ((byte*) devDepInfo_V + 0x10)) = *((int*) ((byte*) sourceInfo + 0x10));
                            *((int*) ((byte*) devDepInfo_V + 20)) = *((int*) ((byte*) sourceInfo + 20));
                            *((int*) ((byte*) devDepInfo_V + 0x18)) = *((int*) ((byte*) sourceInfo + 0x18));
                            *((float*) ((byte*) devDepInfo_V + 0x1c)) = captureEmissivity;
                            *((float*) ((byte*) devDepInfo_V + 0x20)) = captureBackgroundTempC;
                        }
                        // The result reflects whether any data block now exists, even if the block
                        // just allocated was null.
                        hasData = null != base.GetIS2DataPtr();
                    }
                }
            }
            return hasData;
        }

        /// <summary>
        /// Adds no cleanup of its own; both branches pass the flag straight to the base proxy.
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
