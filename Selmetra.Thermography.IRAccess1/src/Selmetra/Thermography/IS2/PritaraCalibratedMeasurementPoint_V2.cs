/*
 * Concrete 0x24-byte backup record that inherits all of its field access and InitializeNew from
 * PritaraCalibratedMeasurementPointBackup. It adds only two overrides: byte-order handling, which
 * performs no swap, and validation, which accepts only a version 2, size 0x24 block. The backup
 * data segment constructs it both when loading stored data and when building a new record.
 */
namespace Selmetra.Thermography.IS2
{
    using Selmetra.Thermography;
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRData;
    using Selmetra.Thermography.LibSupport1;
    using ClrMarshal;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    internal partial class PritaraCalibratedMeasurementPoint_V2 : PritaraCalibratedMeasurementPointBackup
    {
        /// <summary>
        /// Passes its arguments to the backup base unchanged; this class stores no state of its
        /// own.
        /// </summary>
        public PritaraCalibratedMeasurementPoint_V2(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
        {
        }

        /// <summary>
        /// Returns true without swapping, so the V2 record's byte order is left as stored.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected override bool ChangeEndianess(IO_STAGE ioStage)
        {
            return true;
        }

        /// <summary>
        /// Accepts the data only when the block is 0x24 bytes and its embedded header says version
        /// 2 and size 0x24.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected override unsafe bool IsLoadedDataValid()
        {
            bool isValid = false;
            // The block's total size is checked before the embedded header, so a block of any
            // other length is rejected whatever its header words say.
            if (base.GetIS2DataSizeBytes() != 0x24)
            {
                return false;
            }
            if ((base.GetIS2DataEmbeddedVersion() == 2) && (base.GetIS2DataEmbeddedSize() == 0x24))
            {
                isValid = true;
            }
            return isValid;
        }

        /// <summary>
        /// Adds no cleanup of its own; both branches forward the flag to the backup base class.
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
