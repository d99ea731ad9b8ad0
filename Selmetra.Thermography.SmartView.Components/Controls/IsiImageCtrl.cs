using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// Shows an image (turned by its Angle, scaled to fit, its markers over it) and follows its
    /// changes. The mouse selects and moves markers, shows the temperature under it in a tool tip,
    /// and, while a markers toolbar drives the control, draws new markers of MarkerMouseMode
    /// (point: click; line and rectangle: drag).
    /// </summary>
    public class IsiImageCtrl : UserControl
    {
        private const int HitTolerance = 4;
        private IsiImage isiImage;
        private float angle;
        private int movieFrameIndex;
        private TemperatureUnit temperatureUnit = TemperatureUnit.Celsius;
        private Marker selectedMarker;
        private readonly ToolTip temperatureTip = new ToolTip();
        private string lastTip;

        // Mouse state: where a drag started (relative to the picture), and what it does.
        private PointF dragStart;
        private PointF dragNow;
        private Marker movingMarker;
        private RectangleF movingStartRel;

        /// <summary>Raised after RotateImage turned the image.</summary>
        public event EventHandler OnImageRotated;

        public IsiImageCtrl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public IsiImage IsiImage
        {
            get { return isiImage; }
            set
            {
                if (isiImage != null)
                    isiImage.IsiImageChanged -= ImageChanged;
                isiImage = value;
                selectedMarker = null;
                movingMarker = null;
                MouseMoveDrawingMarker = false;
                if (isiImage != null)
                {
                    isiImage.IsiImageChanged += ImageChanged;
                    angle = isiImage.Angle;
                    (isiImage as IMarkers)?.SetTemperatureUnit(temperatureUnit);
                }
                Invalidate();
            }
        }

        /// <summary>The image's rotation in degrees.</summary>
        public float Angle
        {
            get { return isiImage != null ? isiImage.Angle : angle; }
            set
            {
                angle = value;
                if (isiImage != null)
                    isiImage.Angle = value;
                Invalidate();
            }
        }

        /// <summary>Opens the marker properties for each marker the mouse draws.</summary>
        public bool AutoEditMarkerProperties { get; set; }

        /// <summary>The kind of marker the mouse draws.</summary>
        public MarkerTypes MarkerMouseMode { get; set; }

        /// <summary>True while the mouse is drawing a new marker.</summary>
        public bool MouseMoveDrawingMarker { get; set; }

        /// <summary>Set by a markers toolbar: only then does the mouse draw new markers.</summary>
        internal bool DrawsMarkers { get; set; }

        public int MovieFrameIndex
        {
            get { return movieFrameIndex; }
            set
            {
                movieFrameIndex = value;
                if (isiImage != null && isiImage.MovieFrameIndex != value)
                    isiImage.MovieFrameIndex = value;
                Invalidate();
            }
        }

        /// <summary>Unit of the marker labels and the temperature tool tip.</summary>
        public TemperatureUnit TemperatureUnit
        {
            get { return temperatureUnit; }
            set
            {
                temperatureUnit = value;
                (isiImage as IMarkers)?.SetTemperatureUnit(value);
                Invalidate();
            }
        }

        public Marker SelectedMarker
        {
            get { return selectedMarker; }
            set
            {
                IMarkers markers = isiImage as IMarkers;
                if (markers != null)
                {
                    markers.SelectedMarker = value;
                }
                else
                {
                    if (selectedMarker != null)
                        selectedMarker.Selected = false;
                    if (value != null)
                        value.Selected = true;
                }
                selectedMarker = value;
                Invalidate();
            }
        }

        /// <summary>The size the control was given: the viewers size it to the zoom (AutoSize must not shrink it).</summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            return Size;
        }

        /// <summary>Turns the image by degrees (a quarter turn is 90 or -90).</summary>
        public void RotateImage(float degrees)
        {
            Angle = ((Angle + degrees) % 360 + 360) % 360;
            OnImageRotated?.Invoke(this, EventArgs.Empty);
        }

        public void TurnOffToolTip()
        {
            temperatureTip.Hide(this);
            temperatureTip.Active = false;
            lastTip = null;
        }

        private void ImageChanged(object sender, EventArgs e)
        {
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)Invalidate);
            else
                Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (isiImage == null || ClientSize.Width < 1 || ClientSize.Height < 1)
                return;
            isiImage.Draw(e.Graphics, ClientRectangle, ClientSize, false, isiImage.Angle, null);
            if (MouseMoveDrawingMarker && MarkerMouseMode != MarkerTypes.PointMarker)
            {
                using (Pen pen = new Pen(Color.White) { DashStyle = DashStyle.Dash })
                {
                    PointF a = RelativeToClient(dragStart), b = RelativeToClient(dragNow);
                    if (MarkerMouseMode == MarkerTypes.LineMarker)
                        e.Graphics.DrawLine(pen, a, b);
                    else
                        e.Graphics.DrawRectangle(pen, Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y));
                }
            }
        }

        #region Coordinates
        private int QuarterTurns
        {
            get { return isiImage == null ? 0 : ((int)Math.Round(isiImage.Angle / 90f) % 4 + 4) % 4; }
        }

        /// <summary>Where the unturned picture lies once turned back (as IsiImage.Draw places it).</summary>
        private RectangleF PictureArea(out SizeF turnedArea)
        {
            Size client = ClientSize;
            turnedArea = QuarterTurns % 2 == 1 ? new SizeF(client.Height, client.Width) : client;
            Image main = isiImage != null ? isiImage.MainImage : null;
            if (main == null || main.Width == 0 || main.Height == 0)
                return new RectangleF(-turnedArea.Width / 2, -turnedArea.Height / 2, turnedArea.Width, turnedArea.Height);
            double scale = Math.Min(turnedArea.Width / main.Width, turnedArea.Height / main.Height);
            float width = (float)Math.Round(main.Width * scale), height = (float)Math.Round(main.Height * scale);
            return new RectangleF(-width / 2, -height / 2, width, height);
        }

        /// <summary>A point of the control as a point relative to the unturned picture (0..1 inside it).</summary>
        private PointF ClientToRelative(Point p)
        {
            RectangleF picture = PictureArea(out SizeF _);
            float x = p.X - ClientSize.Width / 2f, y = p.Y - ClientSize.Height / 2f;
            for (int i = 0; i < QuarterTurns; i++)
            {
                float t = x;
                x = y;
                y = -t;
            }
            return new PointF((x - picture.X) / picture.Width, (y - picture.Y) / picture.Height);
        }

        private PointF RelativeToClient(PointF rel)
        {
            RectangleF picture = PictureArea(out SizeF _);
            float x = picture.X + rel.X * picture.Width, y = picture.Y + rel.Y * picture.Height;
            for (int i = 0; i < QuarterTurns; i++)
            {
                float t = x;
                x = -y;
                y = t;
            }
            return new PointF(x + ClientSize.Width / 2f, y + ClientSize.Height / 2f);
        }

        private RectangleF RelativeToAbsolute(RectangleF rel)
        {
            Size size = isiImage.MainImage != null ? isiImage.MainImage.Size : Size.Empty;
            return new RectangleF(rel.X * size.Width, rel.Y * size.Height, rel.Width * size.Width, rel.Height * size.Height);
        }

        private static bool Inside(PointF rel)
        {
            return rel.X >= 0 && rel.Y >= 0 && rel.X <= 1 && rel.Y <= 1;
        }
        #endregion

        #region Mouse
        /// <summary>The topmost visible marker under a point of the control.</summary>
        private Marker HitMarker(Point p)
        {
            IMarkers markers = isiImage as IMarkers;
            if (markers == null || markers.Markers == null)
                return null;
            foreach (Marker marker in Enumerable.Reverse(markers.Markers))
            {
                if (!marker.Visible)
                    continue;
                RectangleF rel = marker.Location.LocationRel;
                PointF a = RelativeToClient(rel.Location), b = RelativeToClient(new PointF(rel.Right, rel.Bottom));
                RectangleF box = RectangleF.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
                box.Inflate(HitTolerance, HitTolerance);
                if (marker is MarkerLine)
                {
                    if (box.Contains(p) && DistanceToSegment(p, a, b) <= HitTolerance)
                        return marker;
                }
                else if (box.Contains(p))
                {
                    return marker;
                }
            }
            return null;
        }

        private static double DistanceToSegment(PointF p, PointF a, PointF b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, length = dx * dx + dy * dy;
            double t = length == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / length));
            double x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
            return Math.Sqrt(x * x + y * y);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (isiImage == null || e.Button != MouseButtons.Left)
                return;
            PointF rel = ClientToRelative(e.Location);
            Marker hit = HitMarker(e.Location);
            IMarkers markers = isiImage as IMarkers;
            if (hit == null && DrawsMarkers && markers != null && Inside(rel)
                && MarkerMouseMode != MarkerTypes.None && (markers.SupportedMarkerTypes & MarkerMouseMode) != 0)
            {
                dragStart = dragNow = rel;
                MouseMoveDrawingMarker = true;
                Capture = true;
                return;
            }
            SelectedMarker = hit;
            if (hit != null && hit.Moveable && DrawsMarkers)
            {
                movingMarker = hit;
                movingStartRel = hit.Location.LocationRel;
                dragStart = rel;
                Capture = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (isiImage == null)
                return;
            PointF rel = ClientToRelative(e.Location);
            if (MouseMoveDrawingMarker)
            {
                dragNow = new PointF(Math.Max(0, Math.Min(1, rel.X)), Math.Max(0, Math.Min(1, rel.Y)));
                Invalidate();
            }
            else if (movingMarker != null)
            {
                // The whole marker stays on the picture.
                float dx = Math.Max(-movingStartRel.Left, Math.Min(1 - movingStartRel.Right, rel.X - dragStart.X));
                float dy = Math.Max(-movingStartRel.Top, Math.Min(1 - movingStartRel.Bottom, rel.Y - dragStart.Y));
                RectangleF moved = movingStartRel;
                moved.Offset(dx, dy);
                movingMarker.Location = new IsiImageLocation(moved, RelativeToAbsolute(moved));
            }
            else
            {
                ShowTemperatureTip(e.Location, rel);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            Capture = false;
            movingMarker = null;
            if (!MouseMoveDrawingMarker)
                return;
            MouseMoveDrawingMarker = false;
            Marker marker = CreateMarker(dragStart, dragNow);
            Invalidate();
            if (marker == null)
                return;
            (isiImage as IMarkers).AddMarker(marker);
            SelectedMarker = marker;
            if (AutoEditMarkerProperties)
            {
                using (MarkerProperties properties = new MarkerProperties(marker))
                    properties.ShowDialog(FindForm());
            }
        }

        /// <summary>A new marker of MarkerMouseMode from start to end (null when a line or rectangle has no extent).</summary>
        private Marker CreateMarker(PointF start, PointF end)
        {
            IRadiometric radiometric = isiImage as IRadiometric;
            IMarkers markers = isiImage as IMarkers;
            if (radiometric == null || markers == null)
                return null;
            TemperatureRange calibration = radiometric.AccurateRange, display = radiometric.ApproximateRange, table = radiometric.CalculationsRange;
            int number = markers.Markers.Count + 1;
            if (MarkerMouseMode == MarkerTypes.PointMarker)
            {
                RectangleF rel = new RectangleF(start, SizeF.Empty);
                RectangleF abs = RelativeToAbsolute(rel);
                return new MarkerPoint(calibration, display, table, temperatureUnit, abs.Location, rel.Location) { Name = "P" + number, DisplayNameOnLabel = true };
            }
            PointF a = RelativeToClient(start), b = RelativeToClient(end);
            if (Math.Abs(a.X - b.X) < HitTolerance && Math.Abs(a.Y - b.Y) < HitTolerance)
                return null;
            if (MarkerMouseMode == MarkerTypes.LineMarker)
            {
                RectangleF rel = new RectangleF(start.X, start.Y, end.X - start.X, end.Y - start.Y);
                return new MarkerLine(calibration, display, table, temperatureUnit, RelativeToAbsolute(rel), rel) { Name = "L" + number, DisplayNameOnLabel = true };
            }
            RectangleF box = RectangleF.FromLTRB(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y), Math.Max(start.X, end.X), Math.Max(start.Y, end.Y));
            return new MarkerRectangle(calibration, display, table, temperatureUnit, RelativeToAbsolute(box), box) { Name = "R" + number, DisplayNameOnLabel = true };
        }

        private void ShowTemperatureTip(Point location, PointF rel)
        {
            IRadiometric radiometric = isiImage as IRadiometric;
            Image main = isiImage.MainImage;
            string tip = null;
            if (radiometric != null && main != null && Inside(rel) && temperatureUnit != TemperatureUnit.UltraContrast)
            {
                Temperature t = radiometric.GetTemperature(movieFrameIndex, (int)(rel.X * main.Width), (int)(rel.Y * main.Height));
                if (t != null)
                    tip = t.ToString(temperatureUnit, radiometric.AccurateRange, radiometric.ApproximateRange);
            }
            if (tip == lastTip)
                return;
            lastTip = tip;
            if (tip == null)
            {
                temperatureTip.Hide(this);
            }
            else
            {
                temperatureTip.Active = true;
                temperatureTip.Show(tip, this, location.X + 12, location.Y + 12);
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            temperatureTip.Hide(this);
            lastTip = null;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (isiImage != null)
                    isiImage.IsiImageChanged -= ImageChanged;
                temperatureTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
