/*
 * A polygon marker: an ordered list of points held in a PointArrayHandle, with m_NumPoints giving
 * how many of the held array's elements are in use. Adding or deleting a point builds a new array
 * each time, updating a point writes it in place, and SetPointList can adopt a caller's array as
 * it is. Serialization follows the shared marker layout (visibility byte, emissivity, background
 * temperature, label from offset 9), then a 16-bit point count, four bytes per point and optional
 * config data. With fewer than three points the polygon reports itself uninitialized and
 * serialization fails.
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
  ///////////////////////////
  //PolygonMarkerSegment
  //

  /// <summary>
  /// Class for managing Polygon segments
  /// </summary>
  internal partial class PolygonMarkerSegment : IRMarkerSegment,
                                        IIRPolygonMarkerSetup
  {
    /// <summary>
    /// Count of points in use. After SetPointList without copying it can be smaller than the held
    /// array's length.
    /// </summary>
    protected System.UInt16 m_NumPoints;
    /// <summary>
    /// The handle itself is never replaced: its array is swapped through reset, and the handle is
    /// disposed with this object.
    /// </summary>
    protected readonly PointArrayHandle m_Points;

    public PolygonMarkerSegment(DemandLoad_Interface loader)
      : base(loader)
    {
      m_Points = new PointArrayHandle();
      m_NumPoints = 0;
    }


    /// <summary>
    /// Each point takes 4 bytes (two 16-bit coordinates), hence the shift by 2. Example: 5 points
    /// add 20 bytes to the 15 fixed bytes plus the label and config sizes.
    /// </summary>
    protected internal override int GetSegmentSize(int fileOffset)
    {
      Int32 pointCoordCombinedBytes;
      UInt16 numberPointsStored = this.m_NumPoints;
      pointCoordCombinedBytes = numberPointsStored == 0 ? 0 : ((Int32)numberPointsStored << 2);
      Int32 labelOctets = base.GetSizeBytesRequiredForLabel();
      return (int)(this.GetConfigDataSize() + (this.GetMinSegmentSize() + labelOctets) + pointCoordCombinedBytes);
    }


    [return:
    MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public override bool IsInitialized()
    {
      // The count is compared in unsigned arithmetic: with 2 points, 2 - 3 wraps to 4294967295 and
      // fails, while 3 to 65535 points map to 0..65532 and pass.
      bool retval;
      //if we have three to 65535 points
      if (this.m_NumPoints - 3u <= 65532u)
        retval = true;
      else
        retval = false;
      GC.KeepAlive(this);
      return retval;
    }

    public override SegmentType GetSegmentType()
    {
      return SegmentType.POLYGON_MARK_DATA;
    }


    /// <summary>
    /// The initialization check runs after allocation. A polygon with fewer than three points
    /// therefore returns null with err 5023, and the using statement disposes the handle.
    /// </summary>
    public unsafe override MemoryBlock GetSerializedSegmentData(int fileOffset, ref int err)
    {
      using (MemoryBlockHandle serializedpacket = new
                      MemoryBlockHandle(
          this.AllocateMemForSerialization(fileOffset, ref err)))
      {

        if (this.IsInitialized() == false)
        {
          err = 5023;
          return null;
        }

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
          (byte*)dataDestinationPointer, 1, base.m_Emissivity);
        base.GetImageTypeSpecificSerializer().FloatToBuffer(
          (byte*)dataDestinationPointer, 1 + sizeof(float), base.m_BgTempC);
        // The label goes at offset 9 with the remaining space as its limit, as for the other
        // markers.
        Int32 LabelBytesUsed = unchecked(IRRadiometricDataSubstrate.LFAE_AppendStringDatumToInBufSegment(
          (void*)((byte*)(dataDestinationPointer) + 9),
          totalSize - 9, base.m_MarkerLabel.get()
          , IRSegStrEnc.utf8,
          this.GetImageTypeSpecificSerializer().
            IsLittleEndianSerializer(),
          true, ref err));

        if (LabelBytesUsed < 0)
        {
          System.GC.KeepAlive(this);
          return null;
        }
        //label size so far:

        Int32 sizeBytesSoFar = LabelBytesUsed +
          (Int32)9;

        // 2-byte unsigned followed by key number of points;
        this.GetImageTypeSpecificSerializer().U16ToBuffer((byte*)
          (dataDestinationPointer), sizeBytesSoFar, (this.m_NumPoints));
        sizeBytesSoFar += sizeof(System.UInt16);

        //write the points:
        Point[] pts = this.m_Points.GetPoints();
        // Each point is written as X then Y, each truncated to 16 bits. With a 10-byte label the
        // count sits at 19 and the first point's X and Y at 21 and 23. Only the first m_NumPoints
        // elements are read, so extra elements in a longer held array are ignored.
        for (System.UInt16 i = 0; i < m_NumPoints; ++i)
        {
          Point pt = pts[i];
          this.GetImageTypeSpecificSerializer().S16ToBuffer((byte*)
            (dataDestinationPointer), sizeBytesSoFar, unchecked((System.Int16)pt.X));
          sizeBytesSoFar += sizeof(Int16);
          this.GetImageTypeSpecificSerializer().S16ToBuffer((byte*)
            (dataDestinationPointer), sizeBytesSoFar, unchecked((System.Int16)(pt.Y)));
          sizeBytesSoFar += sizeof(Int16);
        }


        // Config data, if any, follows the last point.
        if (this.GetConfigDataSize() > 0)
        {
          LabelBytesUsed = this.m_ConfigData.op_MemberSelection().
            SerializeIntoBuffer(
              this.GetImageTypeSpecificSerializer(),
            (void*)((byte*)(dataDestinationPointer) + sizeBytesSoFar),
            totalSize - sizeBytesSoFar, ref err);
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
    /// Invalid temperatures return error code 13 and leave the field as it was.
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


    //the obsolete marker system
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

    public override SegmentType GetRadiometricAnnotationType()
    {
      return SegmentType.POLYGON_MARK_DATA;
    }



    //'m_points' only changes when you delete all points,
    //or edit individual points.
    public virtual int GetPointCount()
    {
      return m_NumPoints;
    }

    // The points, as the held array (shared) or a copy of the used part.
    public virtual Point[] GetPointList(bool clone)
    {
      // With clone false the held array itself is returned; it is shared with this object and may
      // be longer than the point count. With clone true only the first m_NumPoints elements are
      // copied, and a null array is returned as null either way.
      Point[] points = m_Points.GetPoints();
      if (!clone || points == null)
        return points;
      Point[] copy = new Point[m_NumPoints];
      System.Array.Copy(points, copy, m_NumPoints);
      return copy;
    }

    // Takes the first numPoints points (the array itself, or a copy of them).
    public virtual int SetPointList(Point[] points, ushort numPoints, bool makeArrayCopy)
    {
      // Error 87 is returned for a count larger than the array, or a non-zero count with a null
      // array. Example: a 5-element array with numPoints 3 and no copy is kept whole, with the
      // count set to 3.
      if (points == null ? numPoints != 0 : numPoints > points.Length)
        return 87;
      Point[] held = points;
      if (makeArrayCopy && points != null)
      {
        held = new Point[numPoints];
        System.Array.Copy(points, held, numPoints);
      }
      // If the array is already the held one it stays in place, but the count is still updated.
      m_Points.reset(held);
      m_NumPoints = numPoints;
      return (int)IRProcessingErrors.i_NO_ERROR;
    }

    // Appends a point and returns its index, or -1 with err 87 when 65535 points are there.
    public virtual int AddPoint(Point pt, ref int err)
    {
      if (m_NumPoints == ushort.MaxValue)
      {
        err = 87;
        return -1;
      }
      // The new array is sized to exactly the new count, which also drops any unused tail of an
      // adopted array. The returned index is the count before the add: with 3 points the new point
      // gets index 3 and the count becomes 4.
      Point[] points = new Point[m_NumPoints + 1];
      if (m_NumPoints > 0)
        System.Array.Copy(m_Points.GetPoints(), points, m_NumPoints);
      points[m_NumPoints] = pt;
      m_Points.reset(points);
      err = (int)IRProcessingErrors.i_NO_ERROR;
      return m_NumPoints++;
    }

    public virtual int DeletePoint(int pointIndex)
    {
      // The unsigned cast pushes negative indexes past the count, so -1 is rejected with 87 like
      // any index at or beyond it.
      if ((uint)pointIndex >= (uint)m_NumPoints)
        return 87;
      Point[] old = m_Points.GetPoints();
      Point[] points = new Point[m_NumPoints - 1];
      // Example: deleting index 1 of 4 copies element 0, then elements 2 and 3 into positions 1
      // and 2 of a new 3-element array.
      System.Array.Copy(old, 0, points, 0, pointIndex);
      System.Array.Copy(old, pointIndex + 1, points, pointIndex, m_NumPoints - pointIndex - 1);
      m_Points.reset(points);
      m_NumPoints--;
      return (int)IRProcessingErrors.i_NO_ERROR;
    }

    public virtual void DeleteAllPoints()
    {
      // Count and array are cleared together, leaving the polygon uninitialized until it has three
      // points again.
      this.m_NumPoints = 0;
      this.m_Points.reset(null);
    }

    public virtual int GetPoint(int pointIndex, ref Point pt)
    {
      if ((uint)pointIndex >= (uint)m_NumPoints)
      {
        System.GC.KeepAlive(this);
        return 87;
      }

      pt = this.m_Points.GetPoints()[pointIndex];
      System.GC.KeepAlive(this);
      return (int)IRProcessingErrors.i_NO_ERROR;
    }
    public virtual int UpdatePoint(int pointIndex, Point pt)
    {
      if ((uint)pointIndex >= (uint)m_NumPoints)
      {
        System.GC.KeepAlive(this);
        return 87;
      }

      // Writes into the held array in place. A caller holding that array, from GetPointList(false)
      // or an uncopied SetPointList, sees the change.
      ref Point tmp = ref m_Points.GetPoints()[pointIndex];
      tmp = pt;
      System.GC.KeepAlive(this);
      return (int)IRProcessingErrors.i_NO_ERROR;
    }
    #region non-public

    protected override int GetMinSegmentSize()
    {
      return 15;
    }

    /// <summary>
    /// The same as GetSegmentSize without the point and config bytes.
    /// </summary>
    protected int GetSegmentSizeBytes_v1()
    {
      return base.GetSizeBytesRequiredForLabel() + this.GetMinSegmentSize();
    }


    /// <summary>
    /// The base Dispose runs first, and the point handle is disposed in an inner finally even if
    /// the base call throws. The finalizer path leaves the handle alone.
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
          ;
        }
        finally
        {
          try
          {
            base.Dispose(true);
          }
          finally
          {
            ((System.IDisposable)(m_Points)).Dispose();
          }
        }
      }
      else
      {
        base.Dispose(false);
      }

    }
    #endregion

  }

}
