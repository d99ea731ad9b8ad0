using System;
using System.Drawing;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2
{
    // Pieces of the FlexCam/Gladiator image info whose native code did not come with the port.
    internal partial class IRImageInfoDataSegment
    {
        // Writes one annotation segment as its 16-bit type, its 16-bit byte size and its data (the
        // 4 bytes of framing GetSegmentSize counts). Returns the bytes written, 0 for no segment,
        // or -1 with err set (122 when the buffer is too small).
        protected unsafe int SerializeAnnotationSegmentIntoBuffer(DataSegment annotSeg, DataSerializer serializer, byte* buffer, int bufferLen, ref int writeLen, ref int err)
        {
            writeLen = 0;
            if (annotSeg == null)
            {
                return 0;
            }
            using (ClrMarshal.MemoryBlockHandle data = new ClrMarshal.MemoryBlockHandle(annotSeg.GetSerializedSegmentData(-1, ref err)))
            {
                if (data.GetBlock() == null)
                {
                    if (err == 0) err = 13;
                    return -1;
                }
                int size = (int)data.op_MemberSelection().GetNumAllocatedBytes();
                if (size > ushort.MaxValue)
                {
                    err = 13;
                    return -1;
                }
                if (4 + size > bufferLen)
                {
                    err = 122;
                    return -1;
                }
                serializer.U16ToBuffer(buffer, 0, (ushort)annotSeg.GetSegmentType());
                serializer.U16ToBuffer(buffer, 2, (ushort)size);
                Buffer.MemoryCopy(data.op_MemberSelection().GetMemoryPtrDirect(), buffer + 4, bufferLen - 4, size);
                writeLen = 4 + size;
                err = 0;
                return writeLen;
            }
        }

        // Default settings with fresh standard segments and no user markers.
        public virtual int ReinitFresh()
        {
            ResetData();
            m_centerPoint.reset(new PointMarkerSegment(m_loader));
            m_hotPoint.reset(new PointMarkerSegment(m_loader));
            m_coldPoint.reset(new PointMarkerSegment(m_loader));
            m_centerBox.reset(new RectMarkerSegment(m_loader));
            m_palScale.reset(new GladiatorImagePaletteScale(m_loader));
            m_isoScale.reset(new ImageIsothermScale(m_loader));
            m_pointMarkers.reset(NewMarkersArray(0));
            m_rectMarkers.reset(NewMarkersArray(0));
            m_lineMarkers.reset(NewMarkersArray(0));
            m_ellipseMarkers.reset(NewMarkersArray(0));
            m_polygonMarkers.reset(NewMarkersArray(0));
            return 0;
        }

        // Moves every user marker by (xOffset, yOffset); returns the first error met, else 0.
        public virtual int AdjustUserDefinedMarkerOffsets(int xOffset, int yOffset)
        {
            int err = 0;
            for (int i = 0; i < GetPointMarkersCount() && err == 0; i++)
            {
                IIRPointMarkerSetup point = GetPointMarker(i, ref err) as IIRPointMarkerSetup;
                if (point != null)
                {
                    Point p = point.GetPointLocation();
                    p.Offset(xOffset, yOffset);
                    point.SetPointLocation(p);
                }
            }
            for (int i = 0; i < GetRectMarkersCount() && err == 0; i++)
            {
                IIRRectMarkerSetup rect = GetRectMarker(i, ref err) as IIRRectMarkerSetup;
                if (rect != null)
                {
                    Rectangle r = rect.GetRectLocation();
                    r.Offset(xOffset, yOffset);
                    rect.SetRectLocation(r);
                }
            }
            for (int i = 0; i < GetLineMarkersCount() && err == 0; i++)
            {
                IIRLineMarkerSetup line = GetLineMarker(i, ref err) as IIRLineMarkerSetup;
                if (line != null)
                {
                    Point start = line.GetStartLocation();
                    Point end = line.GetEndLocation();
                    start.Offset(xOffset, yOffset);
                    end.Offset(xOffset, yOffset);
                    line.SetStartLocation(start);
                    line.SetEndLocation(end);
                }
            }
            for (int i = 0; i < GetEllipseMarkersCount() && err == 0; i++)
            {
                IIREllipseMarkerSetup ellipse = GetEllipseMarker(i, ref err) as IIREllipseMarkerSetup;
                if (ellipse != null)
                {
                    Rectangle r = ellipse.GetEllipseLocation();
                    r.Offset(xOffset, yOffset);
                    ellipse.SetEllipseLocation(r);
                }
            }
            for (int i = 0; i < GetPolygonMarkersCount() && err == 0; i++)
            {
                IIRPolygonMarkerSetup polygon = GetPolygonMarker(i, ref err) as IIRPolygonMarkerSetup;
                if (polygon != null)
                {
                    Point[] points = polygon.GetPointList(true);
                    for (int k = 0; k < points.Length; k++)
                    {
                        points[k].Offset(xOffset, yOffset);
                    }
                    err = polygon.SetPointList(points, (ushort)points.Length, false);
                }
            }
            return err;
        }
    }
}
