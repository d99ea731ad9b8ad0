/*
 * Models analysis markers placed on an infrared frame: an abstract Marker base with point,
 * polygon, line, rectangle and ellipse subclasses, plus standard point and box markers built on
 * them. Each marker owns an Instance object made by its SetInstance override and keeps its pixel
 * geometry there, and the getters read the geometry back from that object. When an IrMarker is
 * attached, each geometry setter of the concrete markers also pushes the new coordinates to it, so
 * Instance and IrMarker stay in step only through those setters. The base also holds time series
 * of min, max, average and standard-deviation readings and copies their newest Y values into
 * nullable Latest properties with change notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Media;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess;
using Selmetra.Controls.IrAnalysis.Mvvm;
using SciChart.Charting.Model.DataSeries;

namespace Selmetra.Controls.IrAnalysis.Models.Markers
{
    /// <summary>
    /// SetInstance is called from this base constructor, before a subclass constructor body runs,
    /// so an override must not depend on the subclass's own fields. The subclass constructors then
    /// fill the returned object, and every cast in their properties assumes Instance has exactly
    /// the type their override returns.
    /// </summary>
    public abstract class Marker : PropertyChangedBase
    {
        /// <summary>
        /// Shape of marker has changed
        /// </summary>
        public event System.EventHandler ShapeChanged;
        /// <summary>
        /// Raises ShapeChanged with empty arguments when anyone is subscribed; no geometry setter
        /// here calls it, so code that changes a marker's shape decides when listeners hear about
        /// it.
        /// </summary>
        public virtual void OnShapeChanged()
        {
            if (this.ShapeChanged != null)
                this.ShapeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Color of marker has changed
        /// </summary>
        public event System.EventHandler ColorChanged;
        /// <summary>
        /// Same pattern for ColorChanged; Color is a plain auto-property and assigning it raises
        /// nothing, so this has to be called after the assignment.
        /// </summary>
        public virtual void OnColorChanged()
        {
            if (this.ColorChanged != null)
                this.ColorChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        public Marker(string name)
        {
            // For the Project Explorer
            this.Name = name;

            // For the instance
            this.Instance = this.SetInstance();

            // For the trend
            this.MinMaxTemperaturesData = new XyyDataSeries<DateTime, double>();
            this.AvgTemperaturesData = new XyDataSeries<DateTime, double>(0);
            this.MinTemperaturesData = new XyDataSeries<DateTime, double>(0);
            this.MaxTemperaturesData = new XyDataSeries<DateTime, double>(0);
            this.StandardDeviationsData = new XyDataSeries<DateTime, double>(0);

            // Only the four single-value series are hooked, each to a handler that refreshes its
            // matching Latest property; MinMaxTemperaturesData gets no handler.
            this.MinTemperaturesData.DataSeriesChanged += this.MinTemperaturesData_DataSeriesChanged;
            this.MaxTemperaturesData.DataSeriesChanged += this.MaxTemperaturesData_DataSeriesChanged;
            this.AvgTemperaturesData.DataSeriesChanged += this.AverageTemperaturesData_DataSeriesChanged;
            this.StandardDeviationsData.DataSeriesChanged += this.StDevTemperaturesData_DataSeriesChanged;
        }

        /// <summary>
        /// To set the instance using a marker type
        /// </summary>
        /// <returns></returns>
        protected abstract object SetInstance();

        /// <summary>
        /// On a DataChanged update the newest Y value of the min series becomes LatestMin; any
        /// other update kind sets it to null. A notification is raised in both branches because the
        /// LatestMin auto-property raises none itself.
        /// </summary>
        void MinTemperaturesData_DataSeriesChanged(object sender, DataSeriesChangedEventArgs e)
        {
            if (e.DataSeriesUpdate == DataSeriesUpdate.DataChanged)
            {
                this.LatestMin = (double?)this.MinTemperaturesData.LatestYValue;
                this.RaisePropertyChanged("LatestMin");
            }
            else
            {
                this.LatestMin = null;
                this.RaisePropertyChanged("LatestMin");
            }
        }

        /// <summary>
        /// Same rule as the min handler, applied to the max series and LatestMax.
        /// </summary>
        void MaxTemperaturesData_DataSeriesChanged(object sender, DataSeriesChangedEventArgs e)
        {
            if (e.DataSeriesUpdate == DataSeriesUpdate.DataChanged)
            {
                this.LatestMax = (double?)this.MaxTemperaturesData.LatestYValue;
                this.RaisePropertyChanged("LatestMax");
            }
            else
            {
                this.LatestMax = null;
                this.RaisePropertyChanged("LatestMax");
            }
        }
        /// <summary>
        /// Same rule, applied to the average series and LatestAvg.
        /// </summary>
        void AverageTemperaturesData_DataSeriesChanged(object sender, DataSeriesChangedEventArgs e)
        {
            if (e.DataSeriesUpdate == DataSeriesUpdate.DataChanged)
            {
                this.LatestAvg = (double?)this.AvgTemperaturesData.LatestYValue;
                this.RaisePropertyChanged("LatestAvg");
            }
            else
            {
                this.LatestAvg = null;
                this.RaisePropertyChanged("LatestAvg");
            }
        }
        /// <summary>
        /// Same rule, applied to the standard-deviation series and LatestStDev.
        /// </summary>
        void StDevTemperaturesData_DataSeriesChanged(object sender, DataSeriesChangedEventArgs e)
        {
            if (e.DataSeriesUpdate == DataSeriesUpdate.DataChanged)
            {
                this.LatestStDev = (double?)this.StandardDeviationsData.LatestYValue;
                this.RaisePropertyChanged("LatestStDev");
            }
            else
            {
                this.LatestStDev = null;
                this.RaisePropertyChanged("LatestStDev");
            }
        }


        public string Name { get; set; }

        /// <summary>
        /// Assigned by the standard subclasses at the end of this file from
        /// ZipFileLoader.GetKeyFor; the other marker types leave it null, which is what
        /// UserDefinedMarker tests.
        /// </summary>
        public string StandardMarkerKeyName {
            get; set; }

        /// <summary>
        /// Check to see if this is a User Defined marker
        /// </summary>
        public bool UserDefinedMarker
        {
            get
            {
                // Null and empty both count as user defined, so a standard marker whose key lookup
                // returns an empty string is treated as user defined too.
                return string.IsNullOrEmpty(StandardMarkerKeyName);
            }
        }

        /// <summary>
        /// Created once by SetInstance in the base constructor; the private setter keeps its type
        /// fixed for the subclass casts.
        /// </summary>
        public object Instance { get; private set; }

        public bool IsDisplayed { get; set; }
        public Color Color { get; set; }

        /// <summary>
        /// No constructor here sets this, so coordinates assigned before it is attached are not
        /// sent to it; only later setter calls push to it.
        /// </summary>
        public IRMarker2 IrMarker { get; set; }

        /// <summary>
        /// Holds two Y values per timestamp and has no change handler, so it does not feed the
        /// Latest properties.
        /// </summary>
        public XyyDataSeries<DateTime, double> MinMaxTemperaturesData { get; private set; }
        public XyDataSeries<DateTime, double> AvgTemperaturesData { get; private set; }
        public XyDataSeries<DateTime, double> MinTemperaturesData { get; private set; }
        public XyDataSeries<DateTime, double> MaxTemperaturesData { get; private set; }
        public XyDataSeries<DateTime, double> StandardDeviationsData { get; private set; }
        /// <summary>
        /// Null before the first DataChanged update and after any other update kind; assigning
        /// these directly raises no notification.
        /// </summary>
        public double? LatestMin { get; set; }           
        public double? LatestMax { get; set; }
        public double? LatestAvg { get; set; }
        public double? LatestStDev { get; set; }
    }

    /// <summary>
    /// Center point marker
    /// </summary>
    public class PointMarker : Marker
    {
        public delegate void CenterPixelChangedEventHandler(object sender, Point pixel);
        /// <summary>
        /// Raised only through OnCenterPixelChanged, with the pixel as a WPF Point.
        /// </summary>
        public event CenterPixelChangedEventHandler CenterPixelChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        public PointMarker (string name) :
            base (name)
        {
            ((USER_DEFINED_MARKER_POINT)this.Instance).markerPixelIndex = new PointStructure();
            ((USER_DEFINED_MARKER_POINT)this.Instance).characteristics = new MARKER_COMMON_CHARACTERISTICS();
        }

        /// <summary>
        /// Center pixel location
        /// </summary>
        public Point CenterPixel
        {
            // Builds a new WPF Point from the stored integer pixel on each read, so changing the
            // returned Point does not move the marker.
            get
            {
                var pixel = ((USER_DEFINED_MARKER_POINT)this.Instance).markerPixelIndex;
                return new Point(pixel.X, pixel.Y);
            }
            set
            {
                // The int casts truncate toward zero, e.g. (12.9, -0.5) becomes (12, 0). The
                // IrMarker gets a 1×1 rectangle at that pixel, the same inclusive size rule that
                // SetRectEllipseIrMarkerCoordinates uses.
                var pixel = ((USER_DEFINED_MARKER_POINT)this.Instance).markerPixelIndex;
                pixel.X = (int)value.X;
                pixel.Y = (int)value.Y;
                // update the Ir Marker if it's there
                if (this.IrMarker != null)
                {
                    this.IrMarker.SetPointRectEllipseCoordinates(true, new System.Drawing.Rectangle((int)value.X, (int)value.Y, 1, 1));
                }
            }
        }

        /// <summary>
        /// Center Pixel changed
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public virtual void OnCenterPixelChanged(int x, int y)
        {
            // Only builds a Point and forwards it to subscribers; it does not assign CenterPixel,
            // so the stored geometry and IrMarker stay as they were.
            if (this.CenterPixelChanged != null)
            {
                var pixel = new Point(x, y);
                this.CenterPixelChanged(this, pixel);
            }
        }

        /// <summary>
        /// To set the instance using a marker type
        /// </summary>
        /// <returns></returns>
        protected override object SetInstance()
        {
            // Runs from the base constructor, before the PointMarker constructor fills
            // markerPixelIndex and characteristics.
            return new USER_DEFINED_MARKER_POINT();
        }
    }

    /// <summary>
    /// Polygon shape, marker
    /// </summary>
    public class PolygonMarker : Marker
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        public PolygonMarker(string name) :
            base (name)
        {
            ((USER_DEFINED_MARKER_POINT_POLYGON)this.Instance).characteristics = new MARKER_COMMON_CHARACTERISTICS();
        }

        /// <summary>
        /// List of pixels to have to make up the polygon
        /// </summary>
        public List<PointStructure> Pixels
        {
            get
            {
                // Returns the instance's live list, so adding or removing items through it changes
                // the stored polygon without telling IrMarker; assign the property to update both.
                return ((USER_DEFINED_MARKER_POINT_POLYGON)this.Instance).markerPixelXIndices;
            }
            set
            {
                // The copy matters when the caller passes this same live list back in: without it,
                // the Clear below would empty the source before the loop reads it. A null value
                // throws here.
                var source = new List<PointStructure>(value);
                ((USER_DEFINED_MARKER_POINT_POLYGON)this.Instance).markerPixelXIndices.Clear();
                List<System.Drawing.Point> pixels = new List<System.Drawing.Point>(source.Count);
                // Rebuilds the stored list and a System.Drawing point array in the same order,
                // keeping vertex order; an empty input clears the polygon and, when IrMarker is
                // set, sends it an empty array.
                foreach (var p in source)
                {
                    ((USER_DEFINED_MARKER_POINT_POLYGON)this.Instance).markerPixelXIndices.Add(p);
                    pixels.Add(new System.Drawing.Point(p.X, p.Y));
                }
                // update the Ir Marker if it's there
                if (this.IrMarker != null)
                {
                    this.IrMarker.SetPolygonCoordinates(true, pixels.ToArray());
                }
            }
        }

        /// <summary>
        /// To set the instance using a marker type
        /// </summary>
        /// <returns></returns>
        protected override object SetInstance()
        {
            return new USER_DEFINED_MARKER_POINT_POLYGON();
        }
    }

    /// <summary>
    /// Shapes derived class for line, rectangle and ellipse
    /// </summary>
    public abstract class ShapeMarker : Marker
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        public ShapeMarker(string name):
            base(name)
        {
        }

        /// <summary>
        /// Upper left pixel
        /// </summary>
        public virtual Point UpperLeftPixel { get; set; }

        /// <summary>
        /// Lower right pixel
        /// </summary>
        public virtual Point LowerRightPixel { get; set; }

        /// <summary>
        /// Set the rect and ellipse pixel coordinates of iRMarker
        /// </summary>
        protected void SetRectEllipseIrMarkerCoordinates()
        {
            // update the Ir Marker if it's there
            if (this.IrMarker != null)
            {
                // Reads both corners through the overridden properties and truncates them to int,
                // then builds a rectangle whose size counts both edge pixels: corners (10, 20) and
                // (14, 22) give a rectangle at (10, 20) of size 5×3.
                var upperLeftIrPoint = new System.Drawing.Point((int) this.UpperLeftPixel.X, (int) this.UpperLeftPixel.Y);
                var lowerRightIrPoint = new System.Drawing.Point((int) this.LowerRightPixel.X, (int) this.LowerRightPixel.Y);
                // If the lower-right corner lies left of or above the upper-left one, width or
                // height comes out zero or negative; nothing here reorders the corners.
                var irSize = new System.Drawing.Size(lowerRightIrPoint.X - upperLeftIrPoint.X + 1, lowerRightIrPoint.Y - upperLeftIrPoint.Y + 1);
                var irRectangle = new System.Drawing.Rectangle(upperLeftIrPoint, irSize);           
                this.IrMarker.SetPointRectEllipseCoordinates(true, irRectangle);
            }
        }
    }

    /// <summary>
    /// Linear shape, derived from Shapes class
    /// </summary>
    public class LineMarker : ShapeMarker
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        public LineMarker(string name) :
            base(name)
        {
            ((USER_DEFINED_MARKER_POINT_LINE)this.Instance).markerPixelIndexStart = new PointStructure();
            ((USER_DEFINED_MARKER_POINT_LINE)this.Instance).markerPixelIndexFinish = new PointStructure();
            ((USER_DEFINED_MARKER_POINT_LINE)this.Instance).characteristics = new MARKER_COMMON_CHARACTERISTICS();
        }

        /// <summary>
        /// Upper left pixel location
        /// </summary>
        public override Point UpperLeftPixel
        {
            get
            {
                var pixel = ((USER_DEFINED_MARKER_POINT_LINE)this.Instance).markerPixelIndexStart;
                return new Point(pixel.X, pixel.Y); ;
            }
            set
            {
                // Sends the new start paired with the finish read back from the instance, so the
                // far end stays where it was; fractional coordinates are truncated as in the point
                // marker.
                var pixel = ((USER_DEFINED_MARKER_POINT_LINE)this.Instance).markerPixelIndexStart;
                pixel.X = (int)value.X;
                pixel.Y = (int)value.Y;
                // update the Ir Marker if it's there
                if (this.IrMarker != null)
                {
                    this.IrMarker.SetLineCoordinates(true, new System.Drawing.Point((int)value.X, (int)value.Y),
                        new System.Drawing.Point((int)this.LowerRightPixel.X, (int)this.LowerRightPixel.Y));
                }
            }
        }

        /// <summary>
        /// Lower right pixel location
        /// </summary>
        public override Point LowerRightPixel
        {
            get
            {
                var pixel = ((USER_DEFINED_MARKER_POINT_LINE)this.Instance).markerPixelIndexFinish;
                return new Point(pixel.X, pixel.Y); ;
            }
            set
            {
                // Mirror of the start setter: the stored start is read back and paired with the
                // new finish.
                var pixel = ((USER_DEFINED_MARKER_POINT_LINE)this.Instance).markerPixelIndexFinish;
                pixel.X = (int)value.X;
                pixel.Y = (int)value.Y;
                // update the Ir Marker if it's there
                if (this.IrMarker != null)
                {
                    this.IrMarker.SetLineCoordinates(true, new System.Drawing.Point((int)this.UpperLeftPixel.X, (int)this.UpperLeftPixel.Y),
                        new System.Drawing.Point((int)value.X, (int)value.Y));
                }
            }
        }

        /// <summary>
        /// To set the instance using a marker type
        /// </summary>
        /// <returns></returns>
        protected override object SetInstance()
        {
            return new USER_DEFINED_MARKER_POINT_LINE();
        }
    }

    /// <summary>
    /// Rectangular shape
    /// </summary>
    public class RectangleMarker : ShapeMarker
    {
        /// <summary>
        /// Bounds changed event
        /// </summary>
        public delegate void BoundsChangedEventHandler(
            object sender, Point upperLeft, Point lowerRight);

        /// <summary>
        /// Bounds changed event
        /// </summary>
        public event BoundsChangedEventHandler BoundsChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        public RectangleMarker(string name):
            base(name)
        {
            ((USER_DEFINED_MARKER_RECTANGLE)this.Instance).markerPixelIndexUL = new PointStructure();
            ((USER_DEFINED_MARKER_RECTANGLE)this.Instance).markerPixelIndexLR = new PointStructure();
            ((USER_DEFINED_MARKER_RECTANGLE)this.Instance).characteristics = new MARKER_COMMON_CHARACTERISTICS();
        }

        /// <summary>
        /// Upper left pixel
        /// </summary>
        public override Point UpperLeftPixel
        {
            get
            {
                var pixel = ((USER_DEFINED_MARKER_RECTANGLE)this.Instance).markerPixelIndexUL;
                return new Point(pixel.X, pixel.Y); ;
            }
            set
            {
                // Each corner setter sends the whole rectangle, so setting the upper-left and then
                // the lower-right sends two rectangles, the first pairing the new upper-left with
                // the old lower-right. With UL set to (10, 10) while LR is still (0, 0), that
                // first size is −9×−9.
                var pixel = ((USER_DEFINED_MARKER_RECTANGLE)this.Instance).markerPixelIndexUL;
                pixel.X = (int)value.X;
                pixel.Y = (int)value.Y;
                this.SetRectEllipseIrMarkerCoordinates();
            }
        }

        /// <summary>
        /// Lower right pixel
        /// </summary>
        public override Point LowerRightPixel
        {
            get
            {
                var pixel = ((USER_DEFINED_MARKER_RECTANGLE)this.Instance).markerPixelIndexLR;
                return new Point(pixel.X, pixel.Y); ;
            }
            set
            {
                var pixel = ((USER_DEFINED_MARKER_RECTANGLE)this.Instance).markerPixelIndexLR;
                pixel.X = (int)value.X;
                pixel.Y = (int)value.Y;
                this.SetRectEllipseIrMarkerCoordinates();
            }
        }

        /// <summary>
        /// Bounds Changed
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="x2"></param>
        /// <param name="y2"></param>
        public virtual void OnBoundsChanged(int x, int y, int x2, int y2)
        {
            // Wraps the four ints as two Points and raises BoundsChanged; like
            // OnCenterPixelChanged, it leaves the stored corners and IrMarker unchanged.
            if (this.BoundsChanged != null)
            {
                var upperLeft = new Point(x, y);
                var lowerRight = new Point(x2, y2);
                this.BoundsChanged(this, upperLeft, lowerRight);
            }
        }

        /// <summary>
        /// To set the instance using a marker type
        /// </summary>
        /// <returns></returns>
        protected override object SetInstance()
        {
            return new USER_DEFINED_MARKER_RECTANGLE();
        }
    }

    /// <summary>
    /// Ellipse shape
    /// </summary>
    public class EllipseMarker : ShapeMarker
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        public EllipseMarker(string name) :
            base (name)
        {
            ((USER_DEFINED_MARKER_POINT_ELLIPSE)this.Instance).markerPixelIndexUL = new PointStructure();
            ((USER_DEFINED_MARKER_POINT_ELLIPSE)this.Instance).markerPixelIndexLR = new PointStructure();
            ((USER_DEFINED_MARKER_POINT_ELLIPSE)this.Instance).characteristics = new MARKER_COMMON_CHARACTERISTICS();
        }

        /// <summary>
        /// Upper left pixel
        /// </summary>
        public override Point UpperLeftPixel
        {
            get
            {
                var pixel = ((USER_DEFINED_MARKER_POINT_ELLIPSE)this.Instance).markerPixelIndexUL;
                return new Point(pixel.X, pixel.Y); ;
            }
            set
            {
                // Same corner handling as RectangleMarker: the bounding rectangle goes through
                // SetRectEllipseIrMarkerCoordinates after each corner is written.
                var pixel = ((USER_DEFINED_MARKER_POINT_ELLIPSE)this.Instance).markerPixelIndexUL;
                pixel.X = (int)value.X;
                pixel.Y = (int)value.Y;
                this.SetRectEllipseIrMarkerCoordinates();
            }
        }

        /// <summary>
        /// Lower right pixel
        /// </summary>
        public override Point LowerRightPixel
        {
            get
            {
                var pixel = ((USER_DEFINED_MARKER_POINT_ELLIPSE)this.Instance).markerPixelIndexLR;
                return new Point(pixel.X, pixel.Y); ;
            }
            set
            {
                var pixel = ((USER_DEFINED_MARKER_POINT_ELLIPSE)this.Instance).markerPixelIndexLR;
                pixel.X = (int)value.X;
                pixel.Y = (int)value.Y;
                this.SetRectEllipseIrMarkerCoordinates();
            }
        }

        /// <summary>
        /// To set the instance using a marker type
        /// </summary>
        /// <returns></returns>
        protected override object SetInstance()
        {
            return new USER_DEFINED_MARKER_POINT_ELLIPSE();
        }
    }

    /// <summary>
    /// Hot point standard marker added
    /// </summary>
    public class HotPointMarker:PointMarker
    {
        /// <summary>
        /// Sets the standard key and puts the center at (-1, -1); IrMarker is still null during
        /// construction, so nothing reaches it until CenterPixel is assigned after IrMarker is
        /// attached.
        /// </summary>
        public HotPointMarker(string name) : base(name) {
            this.StandardMarkerKeyName = ZipFileLoader.GetKeyFor("Hotpoint");
            this.CenterPixel = new Point(-1, -1);
        }
    }
    public class ColdPointMarker : PointMarker
    {
        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="name"></param>
        public ColdPointMarker(string name) : base(name) {
            // Same setup as HotPointMarker, using the Coldpoint key.
            this.StandardMarkerKeyName = ZipFileLoader.GetKeyFor("Coldpoint");
            this.CenterPixel = new Point(-1, -1);
        }
    }

    public class CenterPointMarker : PointMarker
    {
        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="name"></param>
        public CenterPointMarker(string name) : base(name) {
            // Same setup as HotPointMarker, using the Centerpoint key.
            this.StandardMarkerKeyName = ZipFileLoader.GetKeyFor("Centerpoint");
            this.CenterPixel = new Point(-1,-1);
        }
    }
    /// <summary>
    /// Only sets the standard key; unlike the point markers it assigns no corners, so they keep the
    /// PointStructure objects made by the RectangleMarker constructor.
    /// </summary>
    public class CenterBoxMarker:RectangleMarker {
        public CenterBoxMarker(string name) : base(name) {
            this.StandardMarkerKeyName = ZipFileLoader.GetKeyFor("Centerbox");
        }
    }
}
