/*
 * Rectangle and ellipse markers, each kept as two corner points along with the marker state held
 * by the IRMarkerSegment base: visibility, emissivity, background temperature, label and optional
 * config data. Both serialize to the same layout: a visibility byte at offset 0, emissivity and
 * background temperature floats at 1 and 5, the UTF-8 label from offset 9, then four 16-bit corner
 * coordinates. The rectangle adds three statistic floats, and config data, if any, comes last.
 * GetSegmentSize sizes the buffer that AllocateMemForSerialization provides, and
 * GetSerializedSegmentData fills it in that order while tracking a running offset.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Drawing;

using ClrMarshal;
using Selmetra.Thermography.LibSupport1;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRImage;


namespace Selmetra.Thermography.IS2
{
  /// <summary>
  /// Class for managing Rect segments
  /// </summary>
  internal partial class RectMarkerSegment : IRMarkerSegment, IIRRectMarkerSetup
  {
    /// <summary>
    /// Corner coordinates as left, top, right and bottom, filled by SetRectLocation with truncation
    /// to 16 bits.
    /// </summary>
    protected short m_IRSensorX1;
    protected short m_IRSensorY1;
    protected short m_IRSensorX2;
    protected short m_IRSensorY2;
    //serialized info for recently calc'd stats, if any
    protected float m_Min;
    /// <summary>
    /// The constructor starts these at zero, and serialization writes them in min, avg, max order.
    /// </summary>
    protected float m_Max;
    protected float m_Avg;

    public RectMarkerSegment(DemandLoad_Interface loader)
      : base(loader)
    {
      this.m_IRSensorX1 = 0;
      this.m_IRSensorY1 = 0;
      this.m_IRSensorX2 = 0;
      this.m_IRSensorY2 = 0;
      this.m_Min = 0.0f;
      this.m_Max = 0.0f;
      this.m_Avg = 0.0f;
    }

    /// <summary>
    /// Total bytes = config data size + label bytes + 33. Example: a label needing 10 bytes and no
    /// config data gives 43 bytes.
    /// </summary>
    protected internal override int GetSegmentSize(int fileOffset)
    {
      int segsize = base.GetSizeBytesRequiredForLabel() + this.GetMinSegmentSize();
      return (int)(base.GetConfigDataSize() + segsize);
    }

    [return:
    MarshalAs(UnmanagedType.U1)]
    public override bool IsInitialized()
    {
      return true;
    }

    public override SegmentType GetSegmentType()
    {
      return SegmentType.RECT_MARK_DATA;
    }

    /// <summary>
    /// Returns null with err as set by the failing step when allocation fails, or when the label or
    /// config writer reports a negative byte count. Otherwise it sets err to no error and returns
    /// the filled block.
    /// </summary>
    public unsafe override
      MemoryBlock GetSerializedSegmentData(int fileOffset, ref int err)
    {
      using (var serializedpacket = new
        MemoryBlockHandle(base.AllocateMemForSerialization(fileOffset, ref err)))
      {
        if (err != (int)IRProcessingErrors.i_NO_ERROR)
        {
          return null;
        }
        // The allocated length bounds the label and config writers, which each get the space left
        // after their start offset.
        Int32 totalSize = unchecked((Int32)serializedpacket.op_MemberSelection().GetNumAllocatedBytes());
        void* dataDestinationPointer = serializedpacket.op_MemberSelection().GetMemoryPtrDirect();

        //fill in the header
        System.SByte modChar = this.m_Visible ? (sbyte)1 : (sbyte)0;
        *(sbyte*)(dataDestinationPointer) = modChar;

        //base_data_marker class data:
        base.GetImageTypeSpecificSerializer().FloatToBuffer(
          (byte*)dataDestinationPointer, 1, base.m_Emissivity);
        // Background temperature follows emissivity at offset 5, so the label begins at 1 + 4 + 4
        // = 9.
        base.GetImageTypeSpecificSerializer().FloatToBuffer(
          (byte*)dataDestinationPointer, 1 + sizeof(float), base.m_BgTempC);
        // The label writer gets the space remaining after the 9-byte header and the serializer's
        // endianness. Its return value is used as the byte count the label took.
        Int32 LabelBytesUsed = unchecked(IRRadiometricDataSubstrate.LFAE_AppendStringDatumToInBufSegment(
          (void*)((byte*)(dataDestinationPointer) + 9),
          totalSize - 9, base.m_MarkerLabel.get()
          , IRSegStrEnc.utf8,
          this.GetImageTypeSpecificSerializer().
            IsLittleEndianSerializer(),
          true, ref err));

        // A negative result is the failure signal, and err is left as the label writer set it.
        if (LabelBytesUsed < 0)
        {
          System.GC.KeepAlive(this);
          return null;
        }
        //label size so far:
        Int32 sizeBytesSoFar = LabelBytesUsed + (Int32)
          9;

        // Coordinates start right after the label. Example: a label using 10 bytes puts X1 at 19,
        // Y1 at 21, X2 at 23 and Y2 at 25.
        this.GetImageTypeSpecificSerializer().S16ToBuffer((byte*)
          (dataDestinationPointer), sizeBytesSoFar, this.m_IRSensorX1);
        sizeBytesSoFar += sizeof(System.Int16);
        this.GetImageTypeSpecificSerializer().S16ToBuffer((byte*)
          (dataDestinationPointer), sizeBytesSoFar, this.m_IRSensorY1);
        sizeBytesSoFar += sizeof(System.Int16);
        this.GetImageTypeSpecificSerializer().S16ToBuffer((byte*)
          (dataDestinationPointer), sizeBytesSoFar, this.m_IRSensorX2);
        sizeBytesSoFar += sizeof(System.Int16);
        this.GetImageTypeSpecificSerializer().S16ToBuffer((byte*)
          (dataDestinationPointer), sizeBytesSoFar, this.m_IRSensorY2);
        sizeBytesSoFar += sizeof(System.Int16);

        // The statistics go out as min, average, max, which is not the field declaration order. In
        // the 10-byte label example they sit at offsets 27, 31 and 35.
        this.GetImageTypeSpecificSerializer().FloatToBuffer((byte*)
          (dataDestinationPointer), sizeBytesSoFar, this.m_Min);
        sizeBytesSoFar += sizeof(float);
        this.GetImageTypeSpecificSerializer().FloatToBuffer((byte*)
          (dataDestinationPointer), sizeBytesSoFar, this.m_Avg);
        sizeBytesSoFar += sizeof(float);
        this.GetImageTypeSpecificSerializer().FloatToBuffer((byte*)
          (dataDestinationPointer), sizeBytesSoFar, this.m_Max);
        sizeBytesSoFar += sizeof(float);

        // Config data is appended only when its size is non-zero, into the space after the
        // statistics; a negative return aborts with null.
        if (this.GetConfigDataSize() > 0)
        {
          LabelBytesUsed = this.m_ConfigData.op_MemberSelection().
            SerializeIntoBuffer(
              this.GetImageTypeSpecificSerializer(),
            (void*)((byte*)(dataDestinationPointer) + sizeBytesSoFar), totalSize - sizeBytesSoFar, ref err);
          if (LabelBytesUsed < 0)
          {
            System.GC.KeepAlive(this);
            return null;
          }
        }

        err = (int)IRProcessingErrors.i_NO_ERROR;
        System.GC.KeepAlive(this);
        return serializedpacket.release();
      }
    }

    public override Selmetra.Thermography.IRData.IConfigDataContainerIRData GetConfigData()
    {
      return this.m_ConfigData.get();
    }

    public override float GetEmissivity()
    {
      return this.m_Emissivity;
    }

    /// <summary>
    /// Any float is accepted, unlike SetBgTempC.
    /// </summary>
    public override int SetEmissivity(float em)
    {
      this.m_Emissivity = em;
      return (int)IRProcessingErrors.i_NO_ERROR;
    }

    public override float GetBgTempC()
    {
      return this.m_BgTempC;
    }

    /// <summary>
    /// Temperatures rejected by TempHelpers.IsValidTempC return error code 13 and keep the previous
    /// value.
    /// </summary>
    public override int SetBgTempC(float bgTempC)
    {
      if (!TempHelpers.IsValidTempC(bgTempC))
      {
        return 13;
      }
      this.m_BgTempC = bgTempC;

      return (int)IRProcessingErrors.i_NO_ERROR;
    }

    [return:
    MarshalAs(UnmanagedType.U1)]
    public override bool GetVisible()
    {
      return this.m_Visible;
    }

    public override void SetVisible(
    [MarshalAs(UnmanagedType.U1)]
      bool visible)
    {
      this.m_Visible = visible;
    }

    /// <summary>
    /// The same value as GetSegmentType, cast to int.
    /// </summary>
    public override int GetMarkerType()
    {
      return (int)this.GetRadiometricAnnotationType();
    }

    public override string GetLabel()
    {
      return base.GetLabel();
    }

    public override int SetLabel(string label)
    {
      return base.SetLabel(label);
    }

    public override SegmentType
      GetRadiometricAnnotationType()
    {
      return SegmentType.RECT_MARK_DATA;
    }

    /// <summary>
    /// FromLTRB gives width X2 - X1 and height Y2 - Y1, so corners stored in reverse order yield a
    /// negative size.
    /// </summary>
    public virtual System.Drawing.Rectangle GetRectLocation()
    {
      return
        System.Drawing.Rectangle.FromLTRB(this.m_IRSensorX1, this.m_IRSensorY1, this.m_IRSensorX2, this.m_IRSensorY2);
    }

    /// <summary>
    /// Each edge is truncated to 16 bits with no overflow check: a Right of 40000 is stored as
    /// -25536. Values that fit come back unchanged through GetRectLocation.
    /// </summary>
    public virtual void SetRectLocation(System.Drawing.Rectangle rc)
    {
      this.m_IRSensorX1 = unchecked((System.Int16)rc.Left);
      this.m_IRSensorY1 = unchecked((System.Int16)rc.Top);
      this.m_IRSensorX2 = unchecked((System.Int16)rc.Right);
      this.m_IRSensorY2 = unchecked((System.Int16)rc.Bottom);
    }


    /// <summary>
    /// The fixed part of the segment; GetSegmentSize adds the label and config bytes to it.
    /// </summary>
    protected override int GetMinSegmentSize()
    {
      return 33;
    }

    /// <summary>
    /// The same sum as GetSegmentSize without the config data size.
    /// </summary>
    protected int GetSegmentSizeBytes_v1()
    {
      return this.GetMinSegmentSize() + base.GetSizeBytesRequiredForLabel();
    }


    /// <summary>
    /// The base Dispose runs in a finally block, so it is reached even if the body before it
    /// throws; the finalizer path passes false straight through.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose(
        [MarshalAs(UnmanagedType.U1)]
      bool disposing)
    {
      if (disposing)
      {
        try
        {
          this.m_IRSensorX1 = (System.Int16)42;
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
  };
  //////////////////////////////////////
  //
  /// <summary>
  /// Class for managing ellipse segments
  /// </summary>
  internal partial class EllipseMarkerSegment
    : IRMarkerSegment, IIREllipseMarkerSetup
  {
    /// <summary>
    /// Bounding-box corners of the ellipse, stored and converted the same way as the rectangle's.
    /// </summary>
    protected System.Int16 m_IRSensorX1;
    protected System.Int16 m_IRSensorY1;
    protected System.Int16 m_IRSensorX2;
    protected System.Int16 m_IRSensorY2;

    public EllipseMarkerSegment(DemandLoad_Interface loader)
      : base(loader)
    {
      this.m_IRSensorX1 = 0;
      this.m_IRSensorY1 = 0;
      this.m_IRSensorX2 = 0;
      this.m_IRSensorY2 = 0;
    }


    [return:
    MarshalAs(UnmanagedType.U1)]
    public override bool IsInitialized()
    {
      return true;
    }

    public override SegmentType GetSegmentType()
    {
      return SegmentType.ELLIPSE_MARK_DATA;
    }

    /// <summary>
    /// Total bytes = config size + label bytes + 21. With a 10-byte label and no config data that
    /// is 31.
    /// </summary>
    protected internal override int GetSegmentSize(int fileOffset)
    {
      int segsize = base.GetSizeBytesRequiredForLabel() + this.GetMinSegmentSize();
      return (int)(base.GetConfigDataSize() + segsize);
    }

    /// <summary>
    /// Same layout and error handling as the rectangle, except that only the optional config data
    /// follows the four coordinates.
    /// </summary>
    public unsafe override MemoryBlock GetSerializedSegmentData(int fileOffset, ref int err)
    {
      using (MemoryBlockHandle serializedpacket
        = new MemoryBlockHandle(
          this.AllocateMemForSerialization(fileOffset, ref err)))
      {
        if (err != (int)IRProcessingErrors.i_NO_ERROR)
        {
          return null;
        }
        Int32 totalSize = unchecked((Int32)serializedpacket.op_MemberSelection().GetNumAllocatedBytes());
        void* dataDestinationPointer = serializedpacket.op_MemberSelection().GetMemoryPtrDirect();

        //fill in the header
        System.SByte modChar = this.m_Visible ? (sbyte)1 : (sbyte)0;
        *(sbyte*)(dataDestinationPointer) = modChar;

        //base_data_marker class data:
        base.GetImageTypeSpecificSerializer().FloatToBuffer(
        (byte*)dataDestinationPointer, 1, this.m_Emissivity);
        base.GetImageTypeSpecificSerializer().FloatToBuffer(
        (byte*)dataDestinationPointer, 1 + sizeof(float), this.m_BgTempC);
        // The label is written at offset 9, limited to the space remaining after the 9-byte
        // header.
        Int32 LabelBytesUsed = unchecked(IRRadiometricDataSubstrate.LFAE_AppendStringDatumToInBufSegment(
          (void*)((byte*)(dataDestinationPointer) + 9),
          totalSize - 9, base.m_MarkerLabel.get()
            ,
          IRSegStrEnc.utf8,
          this.GetImageTypeSpecificSerializer().
            IsLittleEndianSerializer(),
          true, ref err));

        if (LabelBytesUsed < 0)
        {
          System.GC.KeepAlive(this);
          return null;
        }
        //label size so far:

        Int32 sizeBytesSoFar = LabelBytesUsed + (Int32)9;
        // With a 10-byte label the coordinates land at 19, 21, 23 and 25, and config data would
        // start at 27.
        this.GetImageTypeSpecificSerializer().S16ToBuffer((byte*)
                       (dataDestinationPointer), sizeBytesSoFar, this.m_IRSensorX1);
        sizeBytesSoFar += sizeof(System.Int16);
        this.GetImageTypeSpecificSerializer().S16ToBuffer((byte*)
                       (dataDestinationPointer), sizeBytesSoFar, this.m_IRSensorY1);
        sizeBytesSoFar += sizeof(System.Int16);
        this.GetImageTypeSpecificSerializer().S16ToBuffer((byte*)
                       (dataDestinationPointer), sizeBytesSoFar, this.m_IRSensorX2);
        sizeBytesSoFar += sizeof(System.Int16);
        this.GetImageTypeSpecificSerializer().S16ToBuffer((byte*)
                       (dataDestinationPointer), sizeBytesSoFar, this.m_IRSensorY2);
        sizeBytesSoFar += sizeof(System.Int16);
        if (this.GetConfigDataSize() > 0)
        {
          LabelBytesUsed = this.m_ConfigData.op_MemberSelection().
            SerializeIntoBuffer(
              this.GetImageTypeSpecificSerializer(),
            (void*)((byte*)(dataDestinationPointer) + sizeBytesSoFar), totalSize - sizeBytesSoFar, ref err);
          if (LabelBytesUsed < 0)
          {
            System.GC.KeepAlive(this);
            return null;
          }
        }

        err = (int)IRProcessingErrors.i_NO_ERROR;
        System.GC.KeepAlive(this);
        return serializedpacket.release();
      }
    }

    public override IConfigDataContainerIRData GetConfigData()
    {
      return this.m_ConfigData.get();
    }

    public override float GetEmissivity()
    {
      return this.m_Emissivity;
    }

    public override int SetEmissivity(float em)
    {
      this.m_Emissivity = em;
      return (int)IRProcessingErrors.i_NO_ERROR;
    }

    public override float GetBgTempC()
    {
      return this.m_BgTempC;
    }

    /// <summary>
    /// Invalid temperatures return error code 13 and leave the stored value unchanged.
    /// </summary>
    public override int SetBgTempC(float bgTempC)
    {
      if (!TempHelpers.IsValidTempC(bgTempC))
      {
        return 13;
      }
      this.m_BgTempC = bgTempC;
      return (int)IRProcessingErrors.i_NO_ERROR;
    }

    [return:
    MarshalAs(UnmanagedType.U1)]
    public override bool GetVisible()
    {
      return this.m_Visible;
    }

    public override void SetVisible(
    [MarshalAs(UnmanagedType.U1)]
      bool visible)
    {
      this.m_Visible = visible;
    }

    public override int GetMarkerType()
    {
      return (int)this.GetRadiometricAnnotationType();
    }

    public override string GetLabel()
    {
      return base.GetLabel();
    }

    public override int SetLabel(string label)
    {
      return base.SetLabel(label);
    }

    public override SegmentType
      GetRadiometricAnnotationType()
    {
      return SegmentType.ELLIPSE_MARK_DATA;
    }

    /// <summary>
    /// The ellipse is described by its bounding rectangle, rebuilt from the stored corners.
    /// </summary>
    public virtual System.Drawing.Rectangle GetEllipseLocation()
    {
      return
        System.Drawing.Rectangle.FromLTRB(this.m_IRSensorX1, this.m_IRSensorY1, this.m_IRSensorX2, this.m_IRSensorY2);
    }

    /// <summary>
    /// Each edge is truncated to 16 bits with no overflow check.
    /// </summary>
    public virtual void SetEllipseLocation(System.Drawing.Rectangle rc)
    {
      this.m_IRSensorX1 = unchecked((System.Int16)rc.Left);
      this.m_IRSensorY1 = unchecked((System.Int16)rc.Top);
      this.m_IRSensorX2 = unchecked((System.Int16)rc.Right);
      this.m_IRSensorY2 = unchecked((System.Int16)rc.Bottom);
    }

    /// <summary>
    /// The fixed part of the ellipse segment; GetSegmentSize adds the label and config bytes.
    /// </summary>
    protected override int GetMinSegmentSize()
    {
      return 21;
    }


    protected int GetSegmentSizeBytes_v1()
    {
      return this.GetMinSegmentSize() + base.GetSizeBytesRequiredForLabel();
    }

    /// <summary>
    /// Only the base Dispose does work here, with the disposing flag passed through.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose(
        [MarshalAs(UnmanagedType.U1)]
      bool disposing)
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
  }
}
