/*
 * Interprets the start of the IS2 data buffer as a visible-light header in one of three layouts,
 * chosen by the embedded version: 2, 3 or 5. Each field accessor asks for the V2 pointer, then V3,
 * then V5. Each pointer is non-null only for its own version, so at most one branch runs, and a
 * read falls through to 0 when no version matches. The parallax and FOV methods convert between
 * stored and PIP-mode values when the frame is 1200 wide or 1600 high. The Create methods build a
 * fresh header block in m_vlDataHeader and hand a second block of the same size to the host
 * segment's cache.
 */
namespace Selmetra.Thermography.IS2;

internal abstract unsafe partial class RomulusVLDataRoot : IS2DataProxy, Selmetra.Thermography.IRData.IVLData
{
    /// <summary>
    /// m_vlDataHeader starts empty. The header the accessors read comes from the IS2 data passed to
    /// the base, so IsInitialized does not depend on this block.
    /// </summary>
    public RomulusVLDataRoot(Selmetra.Thermography.IS2.IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, ClrMarshal.MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
    {
        m_vlDataHeader = new ClrMarshal.MemoryBlockHandle();
    }

    protected bool m_vlPixelDataShouldBeSerializedInBigEndianFormat;

    /// <summary>
    /// Holds the block allocated by CreateVLDataHeaderPtr_V3 or _V5. The handle object is fixed for
    /// the object's life and only its contents are swapped or cleared, until Dispose disposes the
    /// handle itself.
    /// </summary>
    protected readonly ClrMarshal.MemoryBlockHandle m_vlDataHeader;

    /// <summary>
    /// Derived classes fill vlDataPayloadBlock with the pixel payload that follows the header and
    /// set dataSizeBytes to its length.
    /// </summary>
    public abstract void GetVLPayloadData(ref ClrMarshal.MemoryBlockHandle vlDataPayloadBlock, ref int dataSizeBytes);

    /// <summary>
    /// Frees the header block but keeps the handle object, so Dispose can still dispose the handle
    /// afterwards.
    /// </summary>
    private void ReleaseVLDataHeader()
    {
        m_vlDataHeader.reset((Selmetra.Thermography.LibSupport1.MemoryBlock)null);
    }

    /// <summary>
    /// True only when the embedded version is 2, 3 or 5 and the IS2 data pointer is non-null.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public virtual bool IsInitialized()
    {
        return (void*)GetVLDataHeaderPtr() != (void*)0;
    }

    /// <summary>
    /// All three layouts keep width at byte offset 12, height at 16 and format at 20. From offset
    /// 24 on, V3 and V5 place each field 4 bytes later than V2; for example, FS FOV width sits at
    /// 48 in V2 and at 52 in V3/V5. Returns 0 when no layout matches.
    /// </summary>
    public virtual int ReadVLDataWidthField()
    {
        int result = 0;
        VL_DATA_HEADER_V2* headerV2 = GetVLDataHeaderPtr_V2();
        if (0 != (nint)headerV2)
        {
            result = *(int*)((nint)headerV2 + 12);
        }
        else
        {
            VL_DATA_HEADER_V3* headerV3 = GetVLDataHeaderPtr_V3();
            if (0 != (nint)headerV3)
            {
                result = *(int*)((nint)headerV3 + 12);
            }
            else
            {
                VL_DATA_HEADER_V5* headerV5 = GetVLDataHeaderPtr_V5();
                if (0 != (nint)headerV5)
                {
                    result = *(int*)((nint)headerV5 + 12);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Same fallback as the width: offset 16 in every layout, and 0 when no header matches.
    /// </summary>
    public virtual int ReadVLDataHeightField()
    {
        int result = 0;
        VL_DATA_HEADER_V2* headerV2 = GetVLDataHeaderPtr_V2();
        if (0 != (nint)headerV2)
        {
            result = *(int*)((nint)headerV2 + 16);
        }
        else
        {
            VL_DATA_HEADER_V3* headerV3 = GetVLDataHeaderPtr_V3();
            if (0 != (nint)headerV3)
            {
                result = *(int*)((nint)headerV3 + 16);
            }
            else
            {
                VL_DATA_HEADER_V5* headerV5 = GetVLDataHeaderPtr_V5();
                if (0 != (nint)headerV5)
                {
                    result = *(int*)((nint)headerV5 + 16);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Offset 20 in every layout, and 0 when no header matches. IsLoadedDataValid rejects data
    /// whose matching header holds 0 here.
    /// </summary>
    public virtual int ReadVLDataFormatField()
    {
        int result = 0;
        VL_DATA_HEADER_V2* headerV2 = GetVLDataHeaderPtr_V2();
        if (0 != (nint)headerV2)
        {
            result = *(int*)((nint)headerV2 + 20);
        }
        else
        {
            VL_DATA_HEADER_V3* headerV3 = GetVLDataHeaderPtr_V3();
            if (0 != (nint)headerV3)
            {
                result = *(int*)((nint)headerV3 + 20);
            }
            else
            {
                VL_DATA_HEADER_V5* headerV5 = GetVLDataHeaderPtr_V5();
                if (0 != (nint)headerV5)
                {
                    result = *(int*)((nint)headerV5 + 20);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// V2 stores the PIP area width directly at offset 32. V3 and V5 store two dimensions at 36 and
    /// 40 and report the smaller one as the width, so the result does not depend on which field
    /// holds which. For 640 at 36 and 480 at 40, the width is 480. With no matching header the
    /// result is 0.
    /// </summary>
    public virtual int ReadPIPModeAreaWidthField()
    {
        VL_DATA_HEADER_V2* headerV2 = GetVLDataHeaderPtr_V2();
        int result;
        if (0 != (nint)headerV2)
        {
            result = *(int*)((nint)headerV2 + 32);
        }
        else
        {
            VL_DATA_HEADER_V3* headerV3 = GetVLDataHeaderPtr_V3();
            if (0 != (nint)headerV3)
            {
                int firstField = *(int*)((nint)headerV3 + 36);
                result = firstField;
                int secondField = *(int*)((nint)headerV3 + 40);
                if (firstField > secondField)
                {
                    result = secondField;
                }
            }
            else
            {
                VL_DATA_HEADER_V5* headerV5 = GetVLDataHeaderPtr_V5();
                if (0 != (nint)headerV5)
                {
                    int firstField = *(int*)((nint)headerV5 + 36);
                    result = firstField;
                    int secondField = *(int*)((nint)headerV5 + 40);
                    int smaller = ((firstField <= secondField) ? result : secondField);
                    result = smaller;
                }
                else
                {
                    result = 0;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Mirror of the width: V2 reads offset 36, while V3 and V5 take the larger of the fields at 40
    /// and 36. So 640 and 480 give a height of 640.
    /// </summary>
    public virtual int ReadPIPModeAreaHeightField()
    {
        VL_DATA_HEADER_V2* headerV2 = GetVLDataHeaderPtr_V2();
        int result;
        if (0 != (nint)headerV2)
        {
            result = *(int*)((nint)headerV2 + 36);
        }
        else
        {
            VL_DATA_HEADER_V3* headerV3 = GetVLDataHeaderPtr_V3();
            if (0 != (nint)headerV3)
            {
                int firstField = *(int*)((nint)headerV3 + 40);
                result = firstField;
                int secondField = *(int*)((nint)headerV3 + 36);
                if (secondField > firstField)
                {
                    result = secondField;
                }
            }
            else
            {
                VL_DATA_HEADER_V5* headerV5 = GetVLDataHeaderPtr_V5();
                if (0 != (nint)headerV5)
                {
                    int firstField = *(int*)((nint)headerV5 + 40);
                    result = firstField;
                    int secondField = *(int*)((nint)headerV5 + 36);
                    int larger = ((secondField <= firstField) ? result : secondField);
                    result = larger;
                }
                else
                {
                    result = 0;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// The upper-left row is a quarter of the PIP FOV height, truncated by integer division: a
    /// height of 1202 gives 300. With no header it is 0.
    /// </summary>
    public virtual int ReadPIPModeFOVULRowField()
    {
        return ReadPIPModeFOVHeightField() / 4;
    }

    /// <summary>
    /// A quarter of the PIP FOV width, truncated; a width of 1000 gives 250.
    /// </summary>
    public virtual int ReadPIPModeFOVULColumnField()
    {
        return ReadPIPModeFOVWidthField() / 4;
    }

    /// <summary>
    /// The full-screen upper-left point is a quarter of the full-screen FOV size, in the same way.
    /// </summary>
    public virtual int ReadFSModeFOVULRowField()
    {
        return ReadFSModeFOVHeightField() / 4;
    }

    /// <summary>
    /// The FS FOV width falls back to 800 when it reads 0. So this column is 200 even when no
    /// header matches, while the matching row is 0.
    /// </summary>
    public virtual int ReadFSModeFOVULColumnField()
    {
        return ReadFSModeFOVWidthField() / 4;
    }

    /// <summary>
    /// Offset 40 in V2 and 44 in V3 and V5, or 0 without a header. GetFOV uses this value in PIP
    /// mode.
    /// </summary>
    public virtual int ReadPIPModeFOVWidthField()
    {
        int result = 0;
        VL_DATA_HEADER_V2* headerV2 = GetVLDataHeaderPtr_V2();
        if (0 != (nint)headerV2)
        {
            result = *(int*)((nint)headerV2 + 40);
        }
        else
        {
            VL_DATA_HEADER_V3* headerV3 = GetVLDataHeaderPtr_V3();
            if (0 != (nint)headerV3)
            {
                result = *(int*)((nint)headerV3 + 44);
            }
            else
            {
                VL_DATA_HEADER_V5* headerV5 = GetVLDataHeaderPtr_V5();
                if (0 != (nint)headerV5)
                {
                    result = *(int*)((nint)headerV5 + 44);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Offset 44 in V2 and 48 in V3 and V5, or 0 without a header.
    /// </summary>
    public virtual int ReadPIPModeFOVHeightField()
    {
        int result = 0;
        VL_DATA_HEADER_V2* headerV2 = GetVLDataHeaderPtr_V2();
        if (0 != (nint)headerV2)
        {
            result = *(int*)((nint)headerV2 + 44);
        }
        else
        {
            VL_DATA_HEADER_V3* headerV3 = GetVLDataHeaderPtr_V3();
            if (0 != (nint)headerV3)
            {
                result = *(int*)((nint)headerV3 + 48);
            }
            else
            {
                VL_DATA_HEADER_V5* headerV5 = GetVLDataHeaderPtr_V5();
                if (0 != (nint)headerV5)
                {
                    result = *(int*)((nint)headerV5 + 48);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Offset 48 in V2 and 52 in V3 and V5. A stored 0, or no matching header, becomes 800, so this
    /// method never returns 0. The parallax methods read the raw field at the same offset and do
    /// not get this fallback.
    /// </summary>
    public virtual int ReadFSModeFOVWidthField()
    {
        int result = 0;
        VL_DATA_HEADER_V2* headerV2 = GetVLDataHeaderPtr_V2();
        if (0 != (nint)headerV2)
        {
            result = *(int*)((nint)headerV2 + 48);
        }
        else
        {
            VL_DATA_HEADER_V3* headerV3 = GetVLDataHeaderPtr_V3();
            if (0 != (nint)headerV3)
            {
                result = *(int*)((nint)headerV3 + 52);
            }
            else
            {
                VL_DATA_HEADER_V5* headerV5 = GetVLDataHeaderPtr_V5();
                if (0 != (nint)headerV5)
                {
                    result = *(int*)((nint)headerV5 + 52);
                }
            }
        }
        if (0 == result)
        {
            result = 800;
        }
        return result;
    }

    /// <summary>
    /// Offset 52 in V2 and 56 in V3 and V5. Unlike the width, a 0 is returned as is.
    /// </summary>
    public virtual int ReadFSModeFOVHeightField()
    {
        int result = 0;
        VL_DATA_HEADER_V2* headerV2 = GetVLDataHeaderPtr_V2();
        if (0 != (nint)headerV2)
        {
            result = *(int*)((nint)headerV2 + 52);
        }
        else
        {
            VL_DATA_HEADER_V3* headerV3 = GetVLDataHeaderPtr_V3();
            if (0 != (nint)headerV3)
            {
                result = *(int*)((nint)headerV3 + 56);
            }
            else
            {
                VL_DATA_HEADER_V5* headerV5 = GetVLDataHeaderPtr_V5();
                if (0 != (nint)headerV5)
                {
                    result = *(int*)((nint)headerV5 + 56);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Reads the stored X offset (24 in V2, 28 in V3/V5) from the matching header, together with
    /// the PIP FOV width, FS FOV width and frame width. Only in PIP mode on a 1200-wide frame is
    /// the offset shifted by half the difference between the two FOV widths. Otherwise the stored
    /// value is returned, and 0 when no header matches.
    /// </summary>
    public virtual int ReadXParallaxOffsetField([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool pipMode)
    {
        VL_DATA_HEADER_V2* headerV2;
        double fsFovWidth = 0.0;
        int parallaxOffset = 0;
        int vlDataWidth = 0;
        headerV2 = GetVLDataHeaderPtr_V2();
        double pipFovWidth = 0.0;
        if (0 != (nint)headerV2)
        {
            parallaxOffset = *(int*)((nint)headerV2 + 24);
            pipFovWidth = *(int*)((nint)headerV2 + 40);
            fsFovWidth = *(int*)((nint)headerV2 + 48);
            vlDataWidth = *(int*)((nint)headerV2 + 12);
        }
        else
        {
            VL_DATA_HEADER_V3* headerV3 = GetVLDataHeaderPtr_V3();
            if (0 != (nint)headerV3)
            {
                parallaxOffset = *(int*)((nint)headerV3 + 28);
                pipFovWidth = *(int*)((nint)headerV3 + 44);
                fsFovWidth = *(int*)((nint)headerV3 + 52);
                vlDataWidth = *(int*)((nint)headerV3 + 12);
            }
            else
            {
                VL_DATA_HEADER_V5* headerV5 = GetVLDataHeaderPtr_V5();
                if (0 != (nint)headerV5)
                {
                    parallaxOffset = *(int*)((nint)headerV5 + 28);
                    pipFovWidth = *(int*)((nint)headerV5 + 44);
                    fsFovWidth = *(int*)((nint)headerV5 + 52);
                    vlDataWidth = *(int*)((nint)headerV5 + 12);
                }
            }
        }
        int result = parallaxOffset;
        if (pipMode && 1200 == vlDataWidth)
        {
            // (pip/fs - 1) * fs * 0.5 reduces to (pip - fs) / 2, truncated toward zero. For
            // example, stored 10 with PIP width 1000 and FS width 800 gives 10 - 100 = -90.
            result = parallaxOffset - (int)((pipFovWidth / fsFovWidth - 1.0) * fsFovWidth * 0.5);
        }
        return result;
    }

    /// <summary>
    /// Inverse of ReadXParallaxOffsetField: same condition and same half-difference, but added
    /// instead of subtracted. Writing -90 with PIP width 1000 and FS width 800 stores -90 + 100 =
    /// 10, which reads back as -90. Outside PIP mode, or on a frame not 1200 wide, the value is
    /// stored unchanged.
    /// </summary>
    public virtual void WriteXParallaxOffsetField([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool pipMode, int xParallaxOffset)
    {
        VL_DATA_HEADER_V2* headerV2;
        VL_DATA_HEADER_V3* headerV3;
        VL_DATA_HEADER_V5* headerV5;
        double pipFovWidth = 0.0;
        double fsFovWidth = 0.0;
        int vlDataWidth;
        int storedOffset = xParallaxOffset;
        vlDataWidth = 0;
        // All three pointers are fetched up front and reused for both the read and the write. At
        // most one is non-null, and when none is, nothing is written.
        headerV2 = GetVLDataHeaderPtr_V2();
        headerV3 = GetVLDataHeaderPtr_V3();
        headerV5 = GetVLDataHeaderPtr_V5();
        if (0 != (nint)headerV2)
        {
            pipFovWidth = *(int*)((nint)headerV2 + 40);
            fsFovWidth = *(int*)((nint)headerV2 + 48);
            vlDataWidth = *(int*)((nint)headerV2 + 12);
        }
        else if (0 != (nint)headerV3)
        {
            pipFovWidth = *(int*)((nint)headerV3 + 44);
            fsFovWidth = *(int*)((nint)headerV3 + 52);
            vlDataWidth = *(int*)((nint)headerV3 + 12);
        }
        else if (0 != (nint)headerV5)
        {
            pipFovWidth = *(int*)((nint)headerV5 + 44);
            fsFovWidth = *(int*)((nint)headerV5 + 52);
            vlDataWidth = *(int*)((nint)headerV5 + 12);
        }
        if (pipMode && 1200 == vlDataWidth)
        {
            storedOffset = xParallaxOffset - (int)((pipFovWidth / fsFovWidth - 1.0) * fsFovWidth * -0.5);
        }
        // The X offset goes to offset 24 in V2 and 28 in V3/V5, the same slots
        // ReadXParallaxOffsetField reads.
        if (0 != (nint)headerV2)
        {
            *(int*)((nint)headerV2 + 24) = storedOffset;
        }
        else if (0 != (nint)headerV3)
        {
            *(int*)((nint)headerV3 + 28) = storedOffset;
        }
        else if (0 != (nint)headerV5)
        {
            *(int*)((nint)headerV5 + 28) = storedOffset;
        }
    }

    /// <summary>
    /// Same scheme as the X offset, on the vertical axis. The stored value sits at 28 in V2 or 32
    /// in V3/V5, and the PIP adjustment applies only when the frame height is 1600. Stored 5 with
    /// PIP height 1000 and FS height 800 reads as 5 - 100 = -95.
    /// </summary>
    public virtual int ReadYParallaxOffsetField([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool pipMode)
    {
        VL_DATA_HEADER_V2* headerV2;
        double fsFovHeight = 0.0;
        int parallaxOffset = 0;
        int vlDataHeight = 0;
        headerV2 = GetVLDataHeaderPtr_V2();
        double pipFovHeight = 0.0;
        if (0 != (nint)headerV2)
        {
            parallaxOffset = *(int*)((nint)headerV2 + 28);
            pipFovHeight = *(int*)((nint)headerV2 + 44);
            fsFovHeight = *(int*)((nint)headerV2 + 52);
            vlDataHeight = *(int*)((nint)headerV2 + 16);
        }
        else
        {
            VL_DATA_HEADER_V3* headerV3 = GetVLDataHeaderPtr_V3();
            if (0 != (nint)headerV3)
            {
                parallaxOffset = *(int*)((nint)headerV3 + 32);
                pipFovHeight = *(int*)((nint)headerV3 + 48);
                fsFovHeight = *(int*)((nint)headerV3 + 56);
                vlDataHeight = *(int*)((nint)headerV3 + 16);
            }
            else
            {
                VL_DATA_HEADER_V5* headerV5 = GetVLDataHeaderPtr_V5();
                if (0 != (nint)headerV5)
                {
                    parallaxOffset = *(int*)((nint)headerV5 + 32);
                    pipFovHeight = *(int*)((nint)headerV5 + 48);
                    fsFovHeight = *(int*)((nint)headerV5 + 56);
                    vlDataHeight = *(int*)((nint)headerV5 + 16);
                }
            }
        }
        int result = parallaxOffset;
        if (pipMode && 1600 == vlDataHeight)
        {
            result = parallaxOffset - (int)((pipFovHeight / fsFovHeight - 1.0) * fsFovHeight * 0.5);
        }
        return result;
    }

    /// <summary>
    /// Inverse of ReadYParallaxOffsetField: adds the half-difference of the FOV heights in PIP mode
    /// on a 1600-high frame. Otherwise the value is stored as given, and nothing is written when no
    /// header matches.
    /// </summary>
    public virtual void WriteYParallaxOffsetField([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool pipMode, int yParallaxOffset)
    {
        VL_DATA_HEADER_V2* headerV2;
        VL_DATA_HEADER_V3* headerV3;
        VL_DATA_HEADER_V5* headerV5;
        double pipFovHeight = 0.0;
        double fsFovHeight = 0.0;
        int vlDataHeight;
        int storedOffset = yParallaxOffset;
        vlDataHeight = 0;
        headerV2 = GetVLDataHeaderPtr_V2();
        headerV3 = GetVLDataHeaderPtr_V3();
        headerV5 = GetVLDataHeaderPtr_V5();
        if (0 != (nint)headerV2)
        {
            pipFovHeight = *(int*)((nint)headerV2 + 44);
            fsFovHeight = *(int*)((nint)headerV2 + 52);
            vlDataHeight = *(int*)((nint)headerV2 + 16);
        }
        else if (0 != (nint)headerV3)
        {
            pipFovHeight = *(int*)((nint)headerV3 + 48);
            fsFovHeight = *(int*)((nint)headerV3 + 56);
            vlDataHeight = *(int*)((nint)headerV3 + 16);
        }
        else if (0 != (nint)headerV5)
        {
            pipFovHeight = *(int*)((nint)headerV5 + 48);
            fsFovHeight = *(int*)((nint)headerV5 + 56);
            vlDataHeight = *(int*)((nint)headerV5 + 16);
        }
        if (pipMode && 1600 == vlDataHeight)
        {
            storedOffset = yParallaxOffset - (int)((pipFovHeight / fsFovHeight - 1.0) * fsFovHeight * -0.5);
        }
        if (0 != (nint)headerV2)
        {
            *(int*)((nint)headerV2 + 28) = storedOffset;
        }
        else if (0 != (nint)headerV3)
        {
            *(int*)((nint)headerV3 + 32) = storedOffset;
        }
        else if (0 != (nint)headerV5)
        {
            *(int*)((nint)headerV5 + 32) = storedOffset;
        }
    }

    /// <summary>
    /// This implementation produces no bitmap: it always sets err to 50 and returns null, whatever
    /// size is asked for.
    /// </summary>
    public virtual System.Drawing.Bitmap GetVLDataBitmap(int requiredWidth, int requiredHeight, ref int err)
    {
        err = 50;
        return null;
    }

    /// <summary>
    /// Starts from an empty rectangle and picks the PIP or FS FOV size. Returns 0 on success and
    /// 5023 when the chosen FOV has no positive area.
    /// </summary>
    public virtual int GetFOV([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool pipMode, int fovOffsetX, int fovOffsetY, int maxFOVRectWidth, int maxFOVRectHeight, ref System.Drawing.Rectangle fovRect)
    {
        fovRect = System.Drawing.Rectangle.Empty;
        int fovHeightField;
        int fovWidthField;
        if (pipMode)
        {
            fovWidthField = ReadPIPModeFOVWidthField();
            fovHeightField = ReadPIPModeFOVHeightField();
        }
        else
        {
            fovWidthField = ReadFSModeFOVWidthField();
            fovHeightField = ReadFSModeFOVHeightField();
        }
        int vLDataWidthField = ReadVLDataWidthField();
        int vLDataHeightField = ReadVLDataHeightField();
        Selmetra.Thermography.LibSupport1.GeometryHelpers.InitRectFromLTRB(0, 0, vLDataWidthField, vLDataHeightField);
        // For any frame width other than 1200, the FOV is the whole frame moved by the negated
        // offsets. A 640 by 480 frame with offsets 10 and 20 gives a 640 by 480 rectangle at (-10,
        // -20).
        if (1200 != vLDataWidthField)
        {
            System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle(0, 0, vLDataWidthField, vLDataHeightField);
            fovRect = rectangle;
            fovRect.Offset(-fovOffsetX, -fovOffsetY);
            return 0;
        }
        System.Drawing.Rectangle rectangle2 = new System.Drawing.Rectangle(0, 0, fovWidthField, fovHeightField);
        fovRect = rectangle2;
        // A positive product with a non-negative width means both sides are positive. A zero-width
        // or zero-height FOV leaves fovRect at that size at the origin and falls through to 5023.
        if (fovRect.Width * fovRect.Height > 0 && fovRect.Width >= 0)
        {
            // With both offsets zero, the rectangle stays at the origin.
            if (fovOffsetX == 0 && fovOffsetY == 0)
            {
                return 0;
            }
            // Otherwise Y is measured from the bottom of the frame and X is used as given. Frame
            // height 1600, FOV height 1200 and Y offset 100 put the top at 1600 - 1200 - 100 =
            // 300.
            fovRect.Offset(fovOffsetX, vLDataHeightField - fovHeightField - fovOffsetY);
            return 0;
        }
        return 5023;
    }

    /// <summary>
    /// Reinterprets the start of the IS2 data as a V2 header only when the embedded version is 2,
    /// and returns null otherwise. The V3 and V5 getters do the same for 3 and 5, so at most one of
    /// the three is non-null for a given version.
    /// </summary>
    protected VL_DATA_HEADER_V2* GetVLDataHeaderPtr_V2()
    {
        return GetIS2DataEmbeddedVersion() == 2 ? (VL_DATA_HEADER_V2*)GetIS2DataPtr() : null;
    }

    protected VL_DATA_HEADER_V3* GetVLDataHeaderPtr_V3()
    {
        return GetIS2DataEmbeddedVersion() == 3 ? (VL_DATA_HEADER_V3*)GetIS2DataPtr() : null;
    }

    protected VL_DATA_HEADER_V5* GetVLDataHeaderPtr_V5()
    {
        return GetIS2DataEmbeddedVersion() == 5 ? (VL_DATA_HEADER_V5*)GetIS2DataPtr() : null;
    }

    /// <summary>
    /// Checks each layout in turn. Only one getter can match the version, so a later assignment
    /// never replaces a non-null result with another.
    /// </summary>
    protected virtual void* GetVLDataHeaderPtr()
    {
        void* result = null;
        if (GetVLDataHeaderPtr_V2() != null)
        {
            result = GetVLDataHeaderPtr_V2();
        }
        if (GetVLDataHeaderPtr_V3() != null)
        {
            result = GetVLDataHeaderPtr_V3();
        }
        if (GetVLDataHeaderPtr_V5() != null)
        {
            result = GetVLDataHeaderPtr_V5();
        }
        return result;
    }

    /// <summary>
    /// Returns null when no layout matches. header + 1 advances by the size of the matching header
    /// struct, not by one byte.
    /// </summary>
    protected virtual byte* GetVLDataPayloadPtr()
    {
        byte* result = null;
        VL_DATA_HEADER_V2* headerV2 = GetVLDataHeaderPtr_V2();
        if (0 != (nint)headerV2)
        {
            // The payload pointer is just past the header in every layout, after the fields
            // written by the Create methods.
            result = (byte*)(headerV2 + 1);
        }
        else
        {
            VL_DATA_HEADER_V3* headerV3 = GetVLDataHeaderPtr_V3();
            if (0 != (nint)headerV3)
            {
                result = (byte*)(headerV3 + 1);
            }
            else
            {
                VL_DATA_HEADER_V5* headerV5 = GetVLDataHeaderPtr_V5();
                if (0 != (nint)headerV5)
                {
                    result = (byte*)(headerV5 + 1);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Allocates bytesInVLFrame + 60 bytes for a V3 header plus payload, so a 1000-byte frame gets
    /// a 1060-byte block. A failed allocation returns null before the host segment is touched.
    /// Otherwise a second block of the same size becomes the host segment's cached data with offset
    /// and cookie zeroed, and the new header is stamped with version 3 and its total size.
    /// </summary>
    public virtual VL_DATA_HEADER_V3* CreateVLDataHeaderPtr_V3(uint bytesInVLFrame)
    {
        ClrMarshal.MemoryBlockHandle vlDataPayloadBlock = null;
        uint blockSize = bytesInVLFrame + 60;
        m_vlDataHeader.reset(Selmetra.Thermography.LibSupport1.MemoryBlock.New(blockSize));
        if (m_vlDataHeader.GetBlock() == null)
        {
            return null;
        }
        // m_dataHost must be a DataSegment; otherwise the cast throws InvalidCastException, after
        // m_vlDataHeader has already been replaced.
        DataSegment hostSegment = (DataSegment)m_dataHost;
        ClrMarshal.MemoryBlockHandle r = new ClrMarshal.MemoryBlockHandle();
        bool completed = false;
        // If any step inside throws, the finally disposes the local handle. On success the block
        // has already been passed through release() into m_cachedData, and the handle is disposed
        // after the try as well.
        try
        {
            vlDataPayloadBlock = r;
            vlDataPayloadBlock.reset(Selmetra.Thermography.LibSupport1.MemoryBlock.New(blockSize));
            hostSegment.m_cachedData.reset(vlDataPayloadBlock.release());
            hostSegment.m_cachedDataOffset = 0;
            hostSegment.m_cachedDataCookie = 0L;
            completed = true;
        }
        finally
        {
            if (!completed)
            {
                vlDataPayloadBlock.Dispose();
            }
        }
        vlDataPayloadBlock.Dispose();
        // The first int of the header becomes the layout version and the second the total block
        // size, including the 60 header bytes. GetVLPayloadData subtracts 60 from that size field
        // to get the payload length, so 1060 yields 1000.
        VL_DATA_HEADER_V3* header = (VL_DATA_HEADER_V3*)(void*)m_vlDataHeader.op_MemberSelection().GetMemoryPtrDirect();
        *(int*)header = 3;
        *(int*)((nint)header + 4) = (int)blockSize;
        return header;
    }

    /// <summary>
    /// Same steps as CreateVLDataHeaderPtr_V3, except the header is stamped with version 5; both
    /// layouts reserve 60 header bytes.
    /// </summary>
    public virtual VL_DATA_HEADER_V5* CreateVLDataHeaderPtr_V5(uint bytesInVLFrame)
    {
        ClrMarshal.MemoryBlockHandle vlDataPayloadBlock = null;
        uint blockSize = bytesInVLFrame + 60;
        m_vlDataHeader.reset(Selmetra.Thermography.LibSupport1.MemoryBlock.New(blockSize));
        if (m_vlDataHeader.GetBlock() == null)
        {
            return null;
        }
        DataSegment hostSegment = (DataSegment)m_dataHost;
        ClrMarshal.MemoryBlockHandle r = new ClrMarshal.MemoryBlockHandle();
        bool completed = false;
        try
        {
            vlDataPayloadBlock = r;
            vlDataPayloadBlock.reset(Selmetra.Thermography.LibSupport1.MemoryBlock.New(blockSize));
            hostSegment.m_cachedData.reset(vlDataPayloadBlock.release());
            hostSegment.m_cachedDataOffset = 0;
            hostSegment.m_cachedDataCookie = 0L;
            completed = true;
        }
        finally
        {
            if (!completed)
            {
                vlDataPayloadBlock.Dispose();
            }
        }
        vlDataPayloadBlock.Dispose();
        VL_DATA_HEADER_V5* header = (VL_DATA_HEADER_V5*)(void*)m_vlDataHeader.op_MemberSelection().GetMemoryPtrDirect();
        *(int*)header = 5;
        *(int*)((nint)header + 4) = (int)blockSize;
        return header;
    }

    /// <summary>
    /// Frees the header block, then runs the base disposal, then disposes the m_vlDataHeader handle
    /// itself. Each later step sits in a finally, so it still runs if an earlier one throws. With
    /// disposing false, only the base is called and the header block is left alone.
    /// </summary>
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            try
            {
                ReleaseVLDataHeader();
            }
            finally
            {
                try
                {
                    base.Dispose(true);
                }
                finally
                {
                    ((System.IDisposable)m_vlDataHeader).Dispose();
                }
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
