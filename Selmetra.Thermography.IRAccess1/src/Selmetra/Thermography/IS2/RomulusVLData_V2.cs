/*
 * Concrete visible-light data object for all three header layouts (2, 3 and 5), built on
 * RomulusVLDataRoot. It copies the payload that follows the header into a new memory block. The
 * block's length comes from the header's size field, bounded by the bytes actually present. It
 * swaps the header's byte order when the serializer's endianness differs from the platform's, and
 * accepts loaded data only when a known layout has a non-zero format field. A bitmap cache handle
 * is created empty, then cleared before and disposed after the base disposal.
 */
namespace Selmetra.Thermography.IS2;

internal class RomulusVLData_V2 : RomulusVLDataRoot
{
    public RomulusVLData_V2(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, ClrMarshal.MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
    {
        m_vlDataBitmapCache = new ClrMarshal.BitmapHandle();
    }

    /// <summary>
    /// Created empty in the constructor. ReleaseBitmapCache clears it, and Dispose(true) disposes
    /// the handle last.
    /// </summary>
    protected readonly ClrMarshal.BitmapHandle m_vlDataBitmapCache;

    private void ReleaseBitmapCache()
    {
        m_vlDataBitmapCache.reset(null);
    }

    /// <summary>
    /// The payload starts right after the header: 56 bytes in for V2 and 60 for V3/V5. Its length
    /// is the header's size field minus that header length.
    /// </summary>
    public override unsafe void GetVLPayloadData(ref ClrMarshal.MemoryBlockHandle vlDataPayloadBlock, ref int dataSizeBytes)
    {
        byte* src = null;
        uint cookieOnStack = 0u;
        ClrMarshal.MemoryBlockHandle copiedBlock = null;
        cookieOnStack = 0u;
        src = null;
        VL_DATA_HEADER_V2* headerV2 = GetVLDataHeaderPtr_V2();
        if (0 != (nint)headerV2)
        {
            src = (byte*)GetIS2DataPtr() + 56;
            dataSizeBytes = *(int*)((nint)headerV2 + 4) - 56;
        }
        else
        {
            VL_DATA_HEADER_V3* headerV3 = GetVLDataHeaderPtr_V3();
            if (0 != (nint)headerV3)
            {
                src = (byte*)GetIS2DataPtr() + 60;
                dataSizeBytes = *(int*)((nint)headerV3 + 4) - 60;
            }
            else
            {
                VL_DATA_HEADER_V5* headerV5 = GetVLDataHeaderPtr_V5();
                if (0 != (nint)headerV5)
                {
                    src = (byte*)GetIS2DataPtr() + 60;
                    dataSizeBytes = *(int*)((nint)headerV5 + 4) - 60;
                }
            }
        }
        // Clamps the length to what the IS2 data actually holds past the header. A V3 size field
        // of 1060 over 1000 bytes of data gives 1000 from the field but only 940 available, so 940
        // bytes are copied. A negative length becomes 0.
        if (src != null)
        {
            long availableBytes = (long)((IS2DataProxy)this).GetIS2DataSizeBytes() - (long)(src - (byte*)GetIS2DataPtr());
            if (availableBytes < 0)
            {
                availableBytes = 0;
            }
            if (dataSizeBytes < 0)
            {
                dataSizeBytes = 0;
            }
            else if (dataSizeBytes > availableBytes)
            {
                dataSizeBytes = (int)availableBytes;
            }
        }
        ClrMarshal.MemoryBlockHandle copyHandle = new ClrMarshal.MemoryBlockHandle(Selmetra.Thermography.LibSupport1.MemoryBlock.NewCopyOfMemory(src, (uint)dataSizeBytes));
        bool outerCompleted = false;
        try
        {
            bool innerCompleted = false;
            try
            {
                copiedBlock = copyHandle;
                ClrMarshal.MemoryBlockHandle resultHandle = new ClrMarshal.MemoryBlockHandle(copiedBlock);
                // Bit 1 marks that vlDataPayloadBlock now holds the new handle. The outer finally
                // disposes that handle only when the bit is set and the method did not finish.
                cookieOnStack |= 1u;
                vlDataPayloadBlock = resultHandle;
                innerCompleted = true;
            }
            finally
            {
                if (!innerCompleted)
                {
                    ((System.IDisposable)copiedBlock).Dispose();
                }
            }
            ((System.IDisposable)copiedBlock).Dispose();
            outerCompleted = true;
        }
        finally
        {
            if (!outerCompleted && (0 != (cookieOnStack & 1u)))
            {
                cookieOnStack &= ~1u;
                ((System.IDisposable)vlDataPayloadBlock).Dispose();
            }
        }
    }

    /// <summary>
    /// Acts only for a little-endian serializer on data longer than 56 bytes. In that case, if the
    /// platform is not little-endian, it swaps each 4-byte header field: 14 fields for V2 (56
    /// bytes) and 15 for V3/V5 (60 bytes). Returns true whenever it acts, even when no swap is
    /// needed, and false for a big-endian serializer or shorter data.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    protected override unsafe bool ChangeEndianess(IO_STAGE ioStage)
    {
        Selmetra.Thermography.LibSupport1.DataSerializer serializer = ((DataSegment)m_dataHost).GetLoader().GetDataSerializer();
        if (serializer.IsLittleEndianSerializer() && (((IS2DataProxy)this).GetIS2DataSizeBytes() > 56))
        {
            if (serializer.IsLittleEndianSerializer() != Selmetra.Thermography.LibSupport1.DataSerializer.IsLittleEndianPlatform())
            {
                if (0 != (nint)GetVLDataHeaderPtr_V2())
                {
                    Selmetra.Thermography.LibSupport1.DataSerializer.ChangeEndianess(GetVLDataHeaderPtr_V2(), 14, 4);
                }
                else if (0 != (nint)GetVLDataHeaderPtr_V3())
                {
                    Selmetra.Thermography.LibSupport1.DataSerializer.ChangeEndianess(GetVLDataHeaderPtr_V3(), 15, 4);
                }
                else if (0 != (nint)GetVLDataHeaderPtr_V5())
                {
                    Selmetra.Thermography.LibSupport1.DataSerializer.ChangeEndianess(GetVLDataHeaderPtr_V5(), 15, 4);
                }
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Valid only when the embedded version is 2, 3 or 5 and the matching header's format field at
    /// offset 20 is non-zero, so a V3 header with format 0 is rejected. The checks on the
    /// non-matching headers pass because their pointers are null.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    protected override unsafe bool IsLoadedDataValid()
    {
        bool isValid = false;
        VL_DATA_HEADER_V2* headerV2 = GetVLDataHeaderPtr_V2();
        VL_DATA_HEADER_V3* headerV3 = GetVLDataHeaderPtr_V3();
        VL_DATA_HEADER_V5* headerV5 = GetVLDataHeaderPtr_V5();
        if ((headerV2 != null) || (headerV3 != null) || (headerV5 != null))
        {
            if (((IS2DataProxy)this).GetIS2DataEmbeddedVersion() == 2 ||
                (((IS2DataProxy)this).GetIS2DataEmbeddedVersion() == 3) ||
                (((IS2DataProxy)this).GetIS2DataEmbeddedVersion() == 5))
            {
                if ((0 == (nint)headerV2) || (0 != *(int*)((nint)headerV2 + 20)))
                {
                    if ((0 == (nint)headerV3) || (0 != *(int*)((nint)headerV3 + 20)))
                    {
                        if ((0 == (nint)headerV5) || (0 != *(int*)((nint)headerV5 + 20)))
                        {
                            isValid = true;
                        }
                    }
                }
            }
        }
        return isValid;
    }

    /// <summary>
    /// Clears the bitmap cache first, then lets RomulusVLDataRoot release the header and base data,
    /// then disposes the cache handle. The finally blocks keep later steps running if an earlier
    /// one throws.
    /// </summary>
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            try
            {
                ReleaseBitmapCache();
            }
            finally
            {
                try
                {
                    base.Dispose(true);
                }
                finally
                {
                    ((System.IDisposable)(m_vlDataBitmapCache)).Dispose();
                }
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
