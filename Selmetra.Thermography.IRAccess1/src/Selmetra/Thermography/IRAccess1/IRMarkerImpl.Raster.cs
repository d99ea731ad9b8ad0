using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRImage;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IRAccess1
{
    // Marker locations, rasters and temperature statistics, whose native half did not come with
    // the port. A raster is a list of scan lines in sensor coordinates, each its Y, its X values
    // and -1, closed by one more -1 (the layout BuildPointOrRectCoordinateRaster writes).
    internal partial class IRMarkerImpl
    {
        private IRSensor GetIRSensorOfParent()
        {
            if (null != _irImg) { return _irImg.GetImageObj().GetIRSensor(); }
            if (null != _IRMovieObject) { return _IRMovieObject.GetMovieObj().GetIRSensor(); }
            return null;
        }

        // The sensor rectangle of the marker: the hottest/coldest pixel, the centre point or box,
        // the whole sensor or the stored location. nonNullArea widens it to at least one pixel.
        private Rectangle GetPointRectEllipseIRSensorLocation(int frameIndex, [MarshalAs(UnmanagedType.I1)] bool nonNullArea)
        {
            Rectangle location;
            switch (_markerType) {
                case IR_MARKER_TYPE.STD_HOTTEST_POINT:
                    location = null != _irImg ? _irImg.GetHotPointIRSensorLocation(frameIndex) : _IRMovieObject.GetHotPointIRSensorLocation(frameIndex);
                    break;
                case IR_MARKER_TYPE.STD_COLDEST_POINT:
                    location = null != _irImg ? _irImg.GetColdPointIRSensorLocation(frameIndex) : _IRMovieObject.GetColdPointIRSensorLocation(frameIndex);
                    break;
                case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
                    location = GetIRSensorOfParent().GetSensorRect();
                    break;
                case IR_MARKER_TYPE.STD_CENTER_BOX:
                case IR_MARKER_TYPE.RECTANGLE:
                    if (_markerSetup is IIRRectMarkerSetup) {
                        location = ((IIRRectMarkerSetup) _markerSetup).GetRectLocation();
                        break;
                    }
                    goto case IR_MARKER_TYPE.POINT;
                case IR_MARKER_TYPE.STD_CENTER_POINT:
                case IR_MARKER_TYPE.POINT: {
                    Point pt = ((IIRPointMarkerSetup) _markerSetup).GetPointLocation();
                    location = new Rectangle(pt.X, pt.Y, 0, 0);
                    break;
                }
                case IR_MARKER_TYPE.ELLIPSE:
                    location = ((IIREllipseMarkerSetup) _markerSetup).GetEllipseLocation();
                    break;
                default:
                    throw new InvalidOperationException();
            }
            return nonNullArea ? GeometryHelpers.MakeSureRectHasNonNullArea(location) : location;
        }

        private void GetLineIRSensorLocation(ref Point startPoint, ref Point endPoint)
        {
            if (_markerType != IR_MARKER_TYPE.LINE) { throw new InvalidOperationException(); }

            IIRLineMarkerSetup lineSetup = (IIRLineMarkerSetup) _markerSetup;
            startPoint = lineSetup.GetStartLocation();
            endPoint = lineSetup.GetEndLocation();
        }

        // The sensor pixels whose centres lie inside the path or on its outline.
        private unsafe MemoryBlock BuildCoordinateRaster(GraphicsPath path, ref Rectangle irSensorOverlapArea, out Size sensorSize)
        {
            irSensorOverlapArea = Rectangle.Empty;
            IRSensor sensor = GetIRSensorOfParent();
            Rectangle sensorRect = null != sensor ? sensor.GetSensorRect() : Rectangle.Empty;
            sensorSize = sensorRect.Size;

            Rectangle bounds = Rectangle.Round(path.GetBounds());
            bounds.Inflate(1, 1);
            bounds.Intersect(sensorRect);
            if (bounds.Width <= 0 || bounds.Height <= 0) { return null; }

            short[] raster = new short[(bounds.Width + 2) * bounds.Height + 1];
            int count = 0;
            int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
            using (Pen pen = new Pen(Color.Black, 1f)) {
                for (int y = bounds.Top; y < bounds.Bottom; y++) {
                    int lineStart = count;
                    raster[count++] = (short) y;
                    for (int x = bounds.Left; x < bounds.Right; x++) {
                        if (path.IsVisible(x + 0.5f, y + 0.5f) || path.IsOutlineVisible(x + 0.5f, y + 0.5f, pen)) {
                            raster[count++] = (short) x;
                            left = Math.Min(left, x);
                            right = Math.Max(right, x + 1);
                        }
                    }
                    if (count == lineStart + 1) {
                        count = lineStart;
                        continue;
                    }
                    raster[count++] = -1;
                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y + 1);
                }
            }
            if (0 == count) { return null; }
            raster[count++] = -1;

            MemoryBlock memoryBlock = MemoryBlock.New((uint) (count * 2));
            if (null == memoryBlock) { throw new OutOfMemoryException(); }
            Marshal.Copy(raster, 0, (IntPtr) memoryBlock.GetMemoryPtrDirect(), count);
            irSensorOverlapArea = Rectangle.FromLTRB(left, top, right, bottom);
            return memoryBlock;
        }

        public virtual IRasterizedIRMarkerIterator GetMarkerRaster(int frameIndex, out Size sensorSize)
        {
            ThrowIfOrphan();
            Rectangle overlap = Rectangle.Empty;
            MemoryBlock raster;
            switch (_markerType) {
                case IR_MARKER_TYPE.LINE:
                    raster = GetRasterizedLineMarkerCoordinates(ref overlap, out sensorSize);
                    break;
                case IR_MARKER_TYPE.ELLIPSE:
                    raster = GetRasterizedEllipseMarkerCoordinates(ref overlap, out sensorSize);
                    break;
                case IR_MARKER_TYPE.POLYGON:
                    raster = GetRasterizedPolygonMarkerCoordinates(ref overlap, out sensorSize);
                    break;
                default:
                    raster = GetRasterizedPointOrRectMarkerCoordinates(frameIndex, ref overlap, out sensorSize);
                    break;
            }
            return null == raster ? null : new RasterizedIRMarkerIteratorImpl(raster, overlap);
        }

        // Min, max, average and standard deviation in Celsius of the frame's temperatures under
        // the marker, with the pixels of the min and max; NaN statistics for a marker off the
        // sensor.
        private unsafe void CacheMinMaxAvg(int frameIndex)
        {
            _cachedMinTempC = _cachedMaxTempC = _cachedAvgTempC = _cachedStdDevC = Double.NaN;
            _cachedMinLoc = _cachedMaxLoc = new Point(-1, -1);
            _temperaturePixelCount = 0;
            _cachedFrameIndex = frameIndex;

            IRSensor sensor = GetIRSensorOfParent();
            Size sensorSize;
            IRasterizedIRMarkerIterator iterator = GetMarkerRaster(frameIndex, out sensorSize);
            try
            {
                if (null == iterator || null == sensor) { return; }

                Rectangle sensorRect = sensor.GetSensorRect();
                int err = 0, minIndex = 0, maxIndex = 0;
                double average = 0, stdDev = 0;
                using (ClrMarshal.MemoryBlockHandle map = new ClrMarshal.MemoryBlockHandle(sensor.GetTempMap(frameIndex, false, false, TemperatureUnit.Celsius, ref sensorRect, ref err, ref average, ref stdDev, ref minIndex, ref maxIndex)))
                {
                    if (null == map.GetBlock()) { return; }
                    float* temps = (float*) map.GetBlock().GetMemoryPtrDirect();
                    double sum = 0, sumSquares = 0, min = Double.MaxValue, max = Double.MinValue;
                    int count = 0, row;
                    for (int[] line = iterator.GetFirstRasterLine(out row); null != line; line = iterator.GetNextRasterLine(out row)) {
                        foreach (int x in line) {
                            double t = temps[(row - sensorRect.Top) * sensorRect.Width + (x - sensorRect.Left)];
                            if (Double.IsNaN(t)) { continue; }
                            if (t < min) { min = t; _cachedMinLoc = new Point(x, row); }
                            if (t > max) { max = t; _cachedMaxLoc = new Point(x, row); }
                            sum += t;
                            sumSquares += t * t;
                            count++;
                        }
                    }
                    if (0 == count) { return; }
                    _temperaturePixelCount = count;
                    _cachedMinTempC = min;
                    _cachedMaxTempC = max;
                    _cachedAvgTempC = sum / count;
                    _cachedStdDevC = Math.Sqrt(Math.Max(0, sumSquares / count - _cachedAvgTempC * _cachedAvgTempC));
                }
            }
            finally
            {
                IDisposable disposable = iterator as IDisposable;
                if (null != disposable) { disposable.Dispose(); }
            }
        }
    }
}
