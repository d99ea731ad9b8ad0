using System.Drawing;
using System.Text;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.LibSupport1;

// The readers of the image info segment and its markers: each mirrors the layout that the class's
// GetSerializedSegmentData writes. A marker's configuration data after its fixed fields is not
// read back (its writer's format is the config items' own).
namespace Selmetra.Thermography.IS2
{
    abstract partial class IRMarkerSegment
    {
        // Visibility (byte 0), emissivity (1), background (5), then at 9 the label with a 16-bit
        // count: UTF-16 characters (Module1.ml) or, for utf8 labels, UTF-8 bytes. pos is set past
        // the label; false with err 13 when the data is too short.
        protected unsafe bool LoadMarkerBase(byte* b, int size, bool utf8Label, ref int pos, ref int err)
        {
            DataSerializer ds = GetImageTypeSpecificSerializer();
            if (null == b || size < 11)
            {
                err = 13;
                return false;
            }
            int count = ds.U16FromBuffer(b, 9);
            int labelBytes = utf8Label ? count : 2 * count;
            if (11 + labelBytes > size)
            {
                err = 13;
                return false;
            }
            m_Visible = 0 != b[0];
            m_Emissivity = ds.FloatFromBuffer(b, 1);
            m_BgTempC = ds.FloatFromBuffer(b, 5);
            Encoding encoding = utf8Label ? Encoding.UTF8 : (ds.IsLittleEndianSerializer() ? Encoding.Unicode : Encoding.BigEndianUnicode);
            m_MarkerLabel.reset(0 == labelBytes ? null : encoding.GetString(b + 11, labelBytes));
            pos = 11 + labelBytes;
            return true;
        }
    }

    partial class PointMarkerSegment
    {
        public override unsafe int LoadFromNestedData(void* dataBuffer, int bufferSizeBytes, ref int err)
        {
            byte* b = (byte*)dataBuffer;
            int pos = 0;
            if (!LoadMarkerBase(b, bufferSizeBytes, false, ref pos, ref err) || pos + 6 > bufferSizeBytes)
            {
                err = 13;
                return -1;
            }
            m_IRSensorX = GetImageTypeSpecificSerializer().S16FromBuffer(b, pos);
            m_IRSensorY = GetImageTypeSpecificSerializer().S16FromBuffer(b, pos + 2);
            err = 0;
            return bufferSizeBytes;
        }
    }

    partial class LineMarkerSegment
    {
        public override unsafe int LoadFromNestedData(void* dataBuffer, int bufferSizeBytes, ref int err)
        {
            byte* b = (byte*)dataBuffer;
            int pos = 0;
            if (!LoadMarkerBase(b, bufferSizeBytes, false, ref pos, ref err) || pos + 8 > bufferSizeBytes)
            {
                err = 13;
                return -1;
            }
            DataSerializer ds = GetImageTypeSpecificSerializer();
            m_IRSensorX1 = ds.S16FromBuffer(b, pos);
            m_IRSensorY1 = ds.S16FromBuffer(b, pos + 2);
            m_IRSensorX2 = ds.S16FromBuffer(b, pos + 4);
            m_IRSensorY2 = ds.S16FromBuffer(b, pos + 6);
            err = 0;
            return bufferSizeBytes;
        }
    }

    internal partial class RectMarkerSegment
    {
        public override unsafe int LoadFromNestedData(void* dataBuffer, int bufferSizeBytes, ref int err)
        {
            byte* b = (byte*)dataBuffer;
            int pos = 0;
            if (!LoadMarkerBase(b, bufferSizeBytes, true, ref pos, ref err) || pos + 20 > bufferSizeBytes)
            {
                err = 13;
                return -1;
            }
            DataSerializer ds = GetImageTypeSpecificSerializer();
            m_IRSensorX1 = ds.S16FromBuffer(b, pos);
            m_IRSensorY1 = ds.S16FromBuffer(b, pos + 2);
            m_IRSensorX2 = ds.S16FromBuffer(b, pos + 4);
            m_IRSensorY2 = ds.S16FromBuffer(b, pos + 6);
            m_Min = ds.FloatFromBuffer(b, pos + 8);
            m_Avg = ds.FloatFromBuffer(b, pos + 12);
            m_Max = ds.FloatFromBuffer(b, pos + 16);
            err = 0;
            return bufferSizeBytes;
        }
    }

    internal partial class EllipseMarkerSegment
    {
        public override unsafe int LoadFromNestedData(void* dataBuffer, int bufferSizeBytes, ref int err)
        {
            byte* b = (byte*)dataBuffer;
            int pos = 0;
            if (!LoadMarkerBase(b, bufferSizeBytes, true, ref pos, ref err) || pos + 8 > bufferSizeBytes)
            {
                err = 13;
                return -1;
            }
            DataSerializer ds = GetImageTypeSpecificSerializer();
            m_IRSensorX1 = ds.S16FromBuffer(b, pos);
            m_IRSensorY1 = ds.S16FromBuffer(b, pos + 2);
            m_IRSensorX2 = ds.S16FromBuffer(b, pos + 4);
            m_IRSensorY2 = ds.S16FromBuffer(b, pos + 6);
            err = 0;
            return bufferSizeBytes;
        }
    }

    internal partial class PolygonMarkerSegment
    {
        public override unsafe int LoadFromNestedData(void* dataBuffer, int bufferSizeBytes, ref int err)
        {
            byte* b = (byte*)dataBuffer;
            int pos = 0;
            DataSerializer ds = GetImageTypeSpecificSerializer();
            if (!LoadMarkerBase(b, bufferSizeBytes, true, ref pos, ref err) || pos + 2 > bufferSizeBytes
                || pos + 2 + 4 * ds.U16FromBuffer(b, pos) > bufferSizeBytes)
            {
                err = 13;
                return -1;
            }
            m_NumPoints = ds.U16FromBuffer(b, pos);
            Point[] points = new Point[m_NumPoints];
            for (int i = 0; i < points.Length; i++)
                points[i] = new Point(ds.S16FromBuffer(b, pos + 2 + 4 * i), ds.S16FromBuffer(b, pos + 4 + 4 * i));
            m_Points.reset(points);
            err = 0;
            return bufferSizeBytes;
        }
    }

    internal partial class IRImageInfoDataSegment
    {
        // The 41-byte header (background, emissivity, shutter, delta, date stamp, display flags,
        // units, annotation count at 35, area length at 37), the six standard segments in their
        // written order (palette scale, isotherm scale, centre point, centre box, hot point, cold
        // point), the user markers by type, then the delta-T reference index and flag.
        public override unsafe int LoadFromTopLevelData(MemoryBlockHandle data, bool reload, ref int err)
        {
            byte* b = null == data.GetBlock() ? null : (byte*)data.op_MemberSelection().GetMemoryPtrDirect();
            int size = null == b ? 0 : (int)data.op_MemberSelection().GetNumAllocatedBytes();
            DataSerializer ds = GetImageTypeSpecificSerializer();
            err = 13;
            if (size < 41 + 3 || HasStdIRMarkers())
            {
                return -1;
            }
            ReinitFresh();
            m_backgroundTemperature = ds.FloatFromBuffer(b, 0);
            m_emissivity = ds.FloatFromBuffer(b, 4);
            m_shutterTemperature = ds.FloatFromBuffer(b, 8);
            m_deltaTE = ds.FloatFromBuffer(b, 12);
            m_dateStamp = ds.S64FromBuffer(b, 16);
            m_displayFilename = 0 != b[28];
            m_zoomFactor = b[29];
            m_showAnnotations = 0 != b[30];
            m_displayTemperatureUnits = (TemperatureUnit)ds.U16FromBuffer(b, 33);
            int numAnnotSegs = ds.U16FromBuffer(b, 35);
            int pos = 41;
            for (int n = 0; n < numAnnotSegs; n++)
            {
                if (pos + 4 > size)
                    return -1;
                SegmentType st = (SegmentType)ds.U16FromBuffer(b, pos);
                int len = ds.U16FromBuffer(b, pos + 2);
                if (pos + 4 + len > size)
                    return -1;
                DataSegment annotSeg;
                switch (n)
                {
                    case 0: annotSeg = m_palScale.op_MemberSelection(); break;
                    case 1: annotSeg = m_isoScale.GetScale(); break;
                    case 2: annotSeg = m_centerPoint.op_MemberSelection(); break;
                    case 3: annotSeg = m_centerBox.op_MemberSelection(); break;
                    case 4: annotSeg = m_hotPoint.op_MemberSelection(); break;
                    case 5: annotSeg = m_coldPoint.op_MemberSelection(); break;
                    default:
                        MarkerSegmentList list = st == SegmentType.POINT_MARK_DATA ? m_pointMarkers.op_MemberSelection()
                            : st == SegmentType.RECT_MARK_DATA ? m_rectMarkers.op_MemberSelection()
                            : st == SegmentType.LINE_MARK_DATA ? m_lineMarkers.op_MemberSelection()
                            : st == SegmentType.ELLIPSE_MARK_DATA ? m_ellipseMarkers.op_MemberSelection()
                            : st == SegmentType.POLYGON_MARK_DATA ? m_polygonMarkers.op_MemberSelection() : null;
                        int markerIdx = 0;
                        annotSeg = null == list ? null : AddMarkerToArray(st, null, list, m_loader, ref markerIdx, ref err);
                        break;
                }
                if (null == annotSeg || st != annotSeg.GetSegmentType() || annotSeg.LoadFromNestedData(b + pos + 4, len, ref err) < 0)
                {
                    err = 13;
                    return -1;
                }
                pos += 4 + len;
            }
            if (pos + 3 > size)
                return -1;
            m_deltaTReferenceIndex = ds.S16FromBuffer(b, pos);
            m_deltaTActive = 0 != b[pos + 2];
            err = 0;
            return size;
        }
    }
}
