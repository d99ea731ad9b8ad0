/*
 * Holds one isotherm setting (an on/off flag, a range and a colour) and converts it to and from a
 * fixed 13-byte segment. The layout is a flag byte at offset 0, the minimum float at 1, the
 * maximum float at 5 and a 32-bit colour word at 9. LoadFromNestedData parses a buffer into the
 * protected fields, the ITempIsothermData read/write methods expose those fields directly, and
 * GetSerializedSegmentData writes them back out. Both directions get their byte order from
 * GetImageTypeSpecificSerializer, so multi-byte values follow the detected device family.
 */
using System;
using System.Runtime.InteropServices;

using ClrMarshal;
using Selmetra.Thermography.LibSupport1;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRAccess;



namespace Selmetra.Thermography.IS2
{
  //For manual and preset isotherms
  class ImageIsothermScale : DataSegment,
                             ITempIsothermData
  {
      public ImageIsothermScale(DemandLoad_Interface loader) : base(loader)
      {
      }

    // ITempIsothermaData setup fields 
    protected Boolean m_enabled;
    /// <summary>
    /// The write methods can set m_minimum above m_maximum; only serialization puts the two in
    /// order.
    /// </summary>
    protected float m_minimum;
    protected float m_maximum;
    /// <summary>
    /// Loading sets both of these from the same 32-bit value, but after that the write methods
    /// change each one independently.
    /// </summary>
    protected IsothermColorChoice m_colorChoice;
    protected UInt32 m_customColor;


    /// <summary>
    /// Devices detected as the GLADIATOR family always use the big-endian serializer; every other
    /// family uses the serializer the loader supplies.
    /// </summary>
    protected override DataSerializer GetImageTypeSpecificSerializer()
    {
      if (this.m_loader.GetDetectedTIDeviceFamily() == TI_FAMILY.GLADIATOR_TI_FAMILY)
      {
        return DataSerializer.bigEndianDataSerializer;
      }

      else
      {
        return this.m_loader.GetDataSerializer();
      }

    }


    [return:
    MarshalAs(UnmanagedType.U1)]
    public override bool IsInitialized()
    {
      return true;
    }

    public override SegmentType GetSegmentType()
    {
      return SegmentType.ISOTHERM_SEGMENT;
    }

    /// <summary>
    /// Fixed at 13 bytes (1 + 4 + 4 + 4) for any offset, which is why LoadFromNestedData can pass
    /// -1.
    /// </summary>
    protected internal override Int32 GetSegmentSize(Int32 fileOffset)
    {
      return sizeof(Byte) + 2 * sizeof(float) + sizeof(UInt32);
    }

    public unsafe override Int32 LoadFromNestedData(
      void* dataBuffer, Int32 bufferSizeBytes, ref Int32 err)
    {
      // A 12-byte buffer fails here: err is set to 13, -1 is returned and the fields are left
      // untouched. On success exactly 13 bytes are reported as consumed, even when the buffer is
      // longer.
      if (bufferSizeBytes > 0 && bufferSizeBytes >= GetSegmentSize(-1))
      {
        // Any non-zero flag byte counts as enabled.
        bool enabled = *(((Byte*)dataBuffer)) != 0 ? true : false;
        float miniVal = this.GetImageTypeSpecificSerializer().FloatFromBuffer((byte*)dataBuffer, sizeof(Byte));
        float maxiVal = this.GetImageTypeSpecificSerializer().FloatFromBuffer((byte*)dataBuffer, sizeof(Byte) + sizeof(float));
        UInt32 ccRGB = this.GetImageTypeSpecificSerializer().U32FromBuffer(
          (byte*)dataBuffer, sizeof(Byte) + 2 * sizeof(float));
        IsothermColorChoice iso;
        // Fixed color values map to preset choices: 0 is black, 0xff is red and 0xffffff is
        // white. Any other value counts as custom. The raw value is still kept in
        // m_customColor.
        if (ccRGB == 0u)
          iso = IsothermColorChoice.IRA_ISOTHERM_COLORCHOICE_BLACK;
        else if (ccRGB == 0xffu)
          iso = IsothermColorChoice.IRA_ISOTHERM_COLORCHOICE_RED;
        else if (ccRGB == 0xffffffu)
          iso = IsothermColorChoice.IRA_ISOTHERM_COLORCHOICE_WHITE;
        else
          iso = IsothermColorChoice.IRA_ISOTHERM_COLORCHOICE_CUSTOM;

        this.m_enabled = enabled;
        this.m_minimum = miniVal;
        this.m_maximum = maxiVal;
        this.m_colorChoice = iso;
        this.m_customColor = ccRGB;
        err = (int)IRProcessingErrors.i_NO_ERROR;
        GC.KeepAlive(this);
        return GetSegmentSize(-1);
      }
      else
      {
        err = 13;
        GC.KeepAlive(this);
        return -1;
      }
    }



    /// <summary>
    /// Allocates the buffer through the base class and returns null, with err as the allocation set
    /// it, if that reports an error. It then writes the flag, the ordered range and the colour at
    /// the same offsets LoadFromNestedData reads.
    /// </summary>
    public unsafe override MemoryBlock GetSerializedSegmentData(int fileOffset, ref int err)
    {
      using (MemoryBlockHandle serializedpacket =
        new MemoryBlockHandle(
          this.AllocateMemForSerialization(fileOffset, ref err)))
      {
        if (err != (int)IRProcessingErrors.i_NO_ERROR)
        {
          return null;
        }

        {
          Byte* dataDestinationPointer =
            (Byte*)serializedpacket.op_MemberSelection().GetMemoryPtrDirect();

          //fill in the header
          SByte modChar = this.m_enabled ? (sbyte)1 : (sbyte)0;
          *(sbyte*)(dataDestinationPointer) = modChar;

          //min/max are symmetric on deserialization; we take the lower one
          //at serialization to force them into correct ordering.
          this.GetImageTypeSpecificSerializer().FloatToBuffer(
            (byte*)dataDestinationPointer, sizeof(Byte),
            Math.Min(this.m_minimum, this.m_maximum));
          // Example: minimum 50 and maximum 20 are written as 20 at offset 1 and 50 at offset 5,
          // while the fields themselves stay unchanged.
          this.GetImageTypeSpecificSerializer().FloatToBuffer(
            (byte*)dataDestinationPointer, sizeof(Byte) + sizeof(float),
            Math.Max(this.m_minimum, this.m_maximum));
          // The colour word is obtained from TempIsothermDataHelpers for this object rather than
          // read straight from m_customColor.
          uint constcolor = TempIsothermDataHelpers.GetTempIsothermColor(this, false);
          this.GetImageTypeSpecificSerializer().U32ToBuffer(
            (byte*)dataDestinationPointer, sizeof(Byte) + 2 * sizeof(float),
            constcolor);
        }
        err = (int)IRProcessingErrors.i_NO_ERROR;
        // The early return leaves the handle to the using statement; this path hands the block out
        // through release().
        return serializedpacket.release();
      }
    }

    #region ITempIsothermData implementation

    [return:
    MarshalAs(UnmanagedType.U1)]
    public virtual Boolean ReadTempIsothermEnabledField()
    {
      return this.m_enabled;
    }

    public virtual void WriteTempIsothermEnabledField(
    [MarshalAs(UnmanagedType.U1)]
      Boolean enabled)
    {
      this.m_enabled = enabled;
    }

    public virtual float ReadTempIsothermRangeMinTempCField()
    {
      return this.m_minimum;
    }

    public virtual void WriteTempIsothermRangeMinTempCField(float rangeMinTempC)
    {
      this.m_minimum = rangeMinTempC;
    }

    public virtual float ReadTempIsothermRangeMaxTempCField()
    {
      return this.m_maximum;
    }

    public virtual void WriteTempIsothermRangeMaxTempCField(float rangeMaxTempC)
    {
      this.m_maximum = rangeMaxTempC;
    }

    public virtual int ReadTempIsothermColorChoiceField()
    {
      return (int)this.m_colorChoice;
    }

    public virtual void WriteTempIsothermColorChoiceField(int isothermColorChoice)
    {
      // The integer is cast to the enum as given, and m_customColor is not touched.
      this.m_colorChoice = (IsothermColorChoice)isothermColorChoice;
    }

    public virtual uint ReadTempIsothermCustomColor()
    {
      return this.m_customColor;
    }

    public virtual void WriteTempIsothermCustomColor(uint colorValueRGB32)
    {
      // Setting a custom colour leaves m_colorChoice as it was.
      this.m_customColor = colorValueRGB32;
    }

    #endregion

    /// <summary>
    /// Both branches end in the base Dispose with the same flag; in the disposing branch that call
    /// sits in a finally block.
    /// </summary>
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected override void Dispose(
        [MarshalAs(UnmanagedType.U1)]
      bool disposing)
    {
      if (disposing)
      {
        try
        {
          ;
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
};
