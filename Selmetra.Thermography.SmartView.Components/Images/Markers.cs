using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// Where a marker lies on its image: in the image's (scaled screen) pixels and relative to the
    /// image size (0..1). A point marker has an empty size; a line runs from the top-left to the
    /// bottom-right corner.
    /// </summary>
    public class IsiImageLocation
    {
        public IsiImageLocation(RectangleF locationRel, RectangleF locationAbs)
        {
            LocationRel = locationRel;
            LocationAbs = locationAbs;
        }

        public RectangleF LocationAbs { get; private set; }
        public RectangleF LocationRel { get; private set; }
    }

    /// <summary>A point marker whose place the image moves to a sensor pixel (hot and cold spots).</summary>
    public interface IRadiometricPoint
    {
        void UpdateLocationFromSensorCoordinate(PointF locationAbs, PointF locationRel);
    }

    /// <summary>
    /// A marker drawn over an image (a child image of it): name, annotation, colour, label, and its
    /// place. Changes that belong in the file raise IsiImageChanged; selection does not.
    /// </summary>
    public abstract class Marker : IsiImage
    {
        private string name = string.Empty;
        private string annotationText = string.Empty;
        private Color color = Color.White;
        private bool displayNameOnLabel;
        private ContentAlignment labelAlignment = ContentAlignment.MiddleCenter;
        private IsiImageLocation location = new IsiImageLocation(RectangleF.Empty, RectangleF.Empty);

        protected Marker()
        {
            Deleteable = true;
            Moveable = true;
            IndexInFile = -1;
        }

        public string Name
        {
            get { return name; }
            set { if (name != value) { name = value ?? string.Empty; Changed(); } }
        }

        /// <summary>Annotation XML attached to the marker.</summary>
        public string AnnotationText
        {
            get { return annotationText; }
            set { if (annotationText != value) { annotationText = value; Changed(); } }
        }

        public Color Color
        {
            get { return color; }
            set { if (color != value) { color = value; Changed(); } }
        }

        public bool DisplayNameOnLabel
        {
            get { return displayNameOnLabel; }
            set { if (displayNameOnLabel != value) { displayNameOnLabel = value; Changed(); } }
        }

        public ContentAlignment LabelAlignment
        {
            get { return labelAlignment; }
            set { if (labelAlignment != value) { labelAlignment = value; Changed(); } }
        }

        public virtual IsiImageLocation Location
        {
            get { return location; }
            set { location = value ?? new IsiImageLocation(RectangleF.Empty, RectangleF.Empty); Changed(); }
        }

        public bool Deleteable { get; set; }
        public bool Moveable { get; set; }
        /// <summary>Drawn highlighted; not a change of the image.</summary>
        public bool Selected { get; set; }
        /// <summary>Index of the marker in the file's marker list; -1 while it has none.</summary>
        public int IndexInFile { get; set; }
        public IsiImage ParentImage { get; set; }

        /// <summary>The text drawn beside the marker, as SetLabelText last made it.</summary>
        public string LabelText { get; private set; } = string.Empty;

        /// <summary>Makes the label again (after temperatures, units or precision changed).</summary>
        public void SetLabelText()
        {
            LabelText = BuildLabelText();
        }

        protected virtual string BuildLabelText()
        {
            return displayNameOnLabel ? name : string.Empty;
        }

        protected void Changed()
        {
            SetLabelText();
            RaiseImageChangedEvent();
        }

        public override void CopyPropertiesTo(IsiImage newImage, bool showProgressBar)
        {
            base.CopyPropertiesTo(newImage, showProgressBar);
            Marker marker = newImage as Marker;
            if (marker != null)
            {
                marker.name = name;
                marker.annotationText = annotationText;
                marker.color = color;
                marker.displayNameOnLabel = displayNameOnLabel;
                marker.labelAlignment = labelAlignment;
                marker.location = location;
                marker.Deleteable = Deleteable;
                marker.Moveable = Moveable;
                marker.IndexInFile = IndexInFile;
                marker.ParentImage = ParentImage;
                marker.Visible = Visible;
                marker.SetLabelText();
            }
        }

        /// <summary>The marker's relative place mapped into the image's drawing rectangle.</summary>
        protected static RectangleF ToDrawing(RectangleF relative, Rectangle imageArea)
        {
            return new RectangleF(imageArea.X + relative.X * imageArea.Width, imageArea.Y + relative.Y * imageArea.Height,
                relative.Width * imageArea.Width, relative.Height * imageArea.Height);
        }

        protected override void RenderMe(Graphics g, Rectangle rectParent, Size topLevelDrawingSurfaceSize, bool forPrinting, IsiImage parentImage)
        {
            RectangleF area = ToDrawing(Location.LocationRel, rectParent);
            SmoothingMode smoothing = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen pen = new Pen(color, Selected ? 2f : 1f))
            {
                if (Selected)
                    pen.DashStyle = DashStyle.Dash;
                DrawShape(g, pen, area);
            }
            g.SmoothingMode = smoothing;
            if (!string.IsNullOrEmpty(LabelText))
                DrawLabel(g, area);
        }

        /// <summary>Draws the marker's outline into area (drawing coordinates).</summary>
        protected abstract void DrawShape(Graphics g, Pen pen, RectangleF area);

        private void DrawLabel(Graphics g, RectangleF area)
        {
            Font font = SystemFonts.DefaultFont;
            SizeF text = g.MeasureString(LabelText, font);
            float x, y;
            switch (labelAlignment)
            {
                case ContentAlignment.TopLeft: case ContentAlignment.MiddleLeft: case ContentAlignment.BottomLeft:
                    x = area.Left - text.Width - 2; break;
                case ContentAlignment.TopRight: case ContentAlignment.MiddleRight: case ContentAlignment.BottomRight:
                    x = area.Right + 2; break;
                default:
                    x = area.Left + (area.Width - text.Width) / 2; break;
            }
            switch (labelAlignment)
            {
                case ContentAlignment.TopLeft: case ContentAlignment.TopCenter: case ContentAlignment.TopRight:
                    y = area.Top - text.Height - 2; break;
                case ContentAlignment.BottomLeft: case ContentAlignment.BottomCenter: case ContentAlignment.BottomRight:
                    y = area.Bottom + 2; break;
                default:
                    y = area.Bottom + 4; break;
            }
            // The label stays upright on a turned image: its centre is placed as turned, the text is not.
            PointF[] centre = { new PointF(x + text.Width / 2, y + text.Height / 2) };
            g.Transform.TransformPoints(centre);
            GraphicsState state = g.Save();
            g.ResetTransform();
            x = centre[0].X - text.Width / 2;
            y = centre[0].Y - text.Height / 2;
            using (Brush shadow = new SolidBrush(Color.FromArgb(160, Color.Black)))
            using (Brush brush = new SolidBrush(color))
            {
                g.DrawString(LabelText, font, shadow, x + 1, y + 1);
                g.DrawString(LabelText, font, brush, x, y);
            }
            g.Restore(state);
        }
    }

    /// <summary>
    /// A marker whose pixels have temperatures: the emissivity and background it measures with and
    /// the statistics the image works out for it (range, average, standard deviation).
    /// </summary>
    public abstract class MarkerRadiometric : Marker
    {
        protected readonly TemperatureRange calibrationRange;
        protected readonly TemperatureRange displayRange;
        protected readonly TemperatureRange calibrationTableRange;
        private TemperatureUnit temperatureUnit;
        private Emissivity emissivity;
        private Temperature backgroundTemp;
        private Transmission transmission;
        private HumidityCompensation humidityCompensation;
        private Temperature averageTemp;
        private TemperatureRange tempRange;
        private double stdev;

        protected MarkerRadiometric(TemperatureRange calibrationRange, TemperatureRange displayRange, TemperatureRange calibrationTableRange, TemperatureUnit displayUnits)
        {
            this.calibrationRange = calibrationRange;
            this.displayRange = displayRange;
            this.calibrationTableRange = calibrationTableRange;
            temperatureUnit = displayUnits;
        }

        /// <summary>Temperatures inside it are accurate (the calibration range).</summary>
        public TemperatureRange AccurateRange
        {
            get { return calibrationRange; }
        }

        /// <summary>Temperatures inside it are shown as approximate (the display range).</summary>
        public TemperatureRange ApproximateRange
        {
            get { return displayRange; }
        }

        /// <summary>The unit the label shows.</summary>
        public TemperatureUnit TemperatureUnit
        {
            get { return temperatureUnit; }
            set { temperatureUnit = value; SetLabelText(); }
        }

        public Emissivity Emissivity
        {
            get { return emissivity; }
            set { emissivity = value; Changed(); }
        }

        public Temperature BackgroundTemp
        {
            get { return backgroundTemp; }
            set { backgroundTemp = value; Changed(); }
        }

        public Transmission Transmission
        {
            get { return transmission; }
            set { transmission = value; Changed(); }
        }

        public HumidityCompensation HumidityCompensation
        {
            get { return humidityCompensation; }
            set { humidityCompensation = value; Changed(); }
        }

        /// <summary>Statistics set by the image; null when the marker covers no pixel.</summary>
        public Temperature AverageTemp
        {
            get { return averageTemp; }
            set { averageTemp = value; SetLabelText(); }
        }

        public TemperatureRange TempRange
        {
            get { return tempRange; }
            set { tempRange = value; SetLabelText(); }
        }

        /// <summary>Standard deviation of the temperatures [C].</summary>
        public double Stdev
        {
            get { return stdev; }
            set { stdev = value; SetLabelText(); }
        }

        public string EmissivityDisplayString
        {
            get { return emissivity != null ? emissivity.ToString() : string.Empty; }
        }

        public string GetBackgroundTempDisplayString(TemperatureUnit unit, bool showUnits)
        {
            return backgroundTemp != null ? backgroundTemp.ToString(unit, showUnits) : string.Empty;
        }

        /// <summary>A temperature as text; blank for none and for the "no value" statistic (below absolute zero).</summary>
        protected string Format(Temperature temperature, TemperatureUnit unit, bool showUnits)
        {
            if (temperature == null || temperature.Uninitialized || temperature.Celsius <= SmartCamImageStatistics.MIN_TEMP)
                return string.Empty;
            return temperature.ToString(unit, calibrationRange, displayRange, showUnits);
        }

        /// <summary>The temperatures of the marker's pixels, as the parent image reads them.</summary>
        public IEnumerable<Temperature> GetAllTemperatures(int frameIndex, ref Size sensorSize)
        {
            List<Temperature> temperatures = new List<Temperature>();
            IRadiometric parent = ParentImage as IRadiometric;
            if (parent != null)
            {
                Size size;
                IEnumerable<SensorTemperaturePoint> points = parent.GetAllSensorTemperatures(frameIndex, this, out size);
                sensorSize = size;
                if (points != null)
                {
                    foreach (SensorTemperaturePoint point in points)
                        temperatures.Add(point.TemperatureValue);
                }
            }
            return temperatures;
        }

        /// <summary>How many pixels the marker covers in a single image.</summary>
        public int GetTemperatureCount()
        {
            Size size = Size.Empty;
            int count = 0;
            foreach (Temperature t in GetAllTemperatures(RadiometricConstants.DEFAULT_SINGLE_FRAME_INDEX, ref size))
                count++;
            return count;
        }

        /// <summary>
        /// Writes the marker as rows "heading, value" (separator between the cells): the file (when a
        /// file heading is given), name, emissivity, background, average, minimum, maximum, and the
        /// temperature of every pixel it covers; then an empty row. Temperatures are in unit,
        /// without the unit sign (the headings carry it).
        /// </summary>
        public void ExportData(char separator, TemperatureUnit unit, System.IO.TextWriter writer, string fileNameHeader, string fileName,
            string labelHeader, string emissivityHeader, string backgroundHeader, string averageHeader, string minimumHeader,
            string maximumHeader, string pointsHeader)
        {
            if (writer == null)
                return;
            if (fileNameHeader != null)
                writer.WriteLine(fileNameHeader + separator + fileName);
            writer.WriteLine(labelHeader + separator + Name);
            writer.WriteLine(emissivityHeader + separator + EmissivityDisplayString);
            writer.WriteLine(backgroundHeader + separator + GetBackgroundTempDisplayString(unit, false));
            writer.WriteLine(averageHeader + separator + Format(AverageTemp, unit, false));
            writer.WriteLine(minimumHeader + separator + (TempRange != null ? Format(TempRange.Min, unit, false) : string.Empty));
            writer.WriteLine(maximumHeader + separator + (TempRange != null ? Format(TempRange.Max, unit, false) : string.Empty));
            System.Text.StringBuilder points = new System.Text.StringBuilder(pointsHeader);
            Size size = Size.Empty;
            foreach (Temperature t in GetAllTemperatures(RadiometricConstants.DEFAULT_SINGLE_FRAME_INDEX, ref size))
            {
                points.Append(separator);
                if (t != null)
                    points.Append(t.ToString(unit, false));
            }
            writer.WriteLine(points.ToString());
            writer.WriteLine();
        }

        /// <summary>
        /// The smallest box (inclusive bounds) around the values that are not NaN in rows of values;
        /// false when all are NaN.
        /// </summary>
        public static bool FindOutline(float[][] values, out int left, out int top, out int bottom, out int right)
        {
            left = int.MaxValue;
            top = int.MaxValue;
            right = -1;
            bottom = -1;
            if (values != null)
            {
                for (int y = 0; y < values.Length; y++)
                {
                    float[] row = values[y];
                    if (row == null)
                        continue;
                    for (int x = 0; x < row.Length; x++)
                    {
                        if (float.IsNaN(row[x]))
                            continue;
                        if (x < left) left = x;
                        if (x > right) right = x;
                        if (y < top) top = y;
                        if (y > bottom) bottom = y;
                    }
                }
            }
            if (right < 0)
            {
                left = top = right = bottom = 0;
                return false;
            }
            return true;
        }

        public override void CopyPropertiesTo(IsiImage newImage, bool showProgressBar)
        {
            base.CopyPropertiesTo(newImage, showProgressBar);
            MarkerRadiometric marker = newImage as MarkerRadiometric;
            if (marker != null)
            {
                marker.temperatureUnit = temperatureUnit;
                marker.emissivity = emissivity != null ? emissivity.Clone : null;
                marker.backgroundTemp = backgroundTemp != null ? backgroundTemp.Clone : null;
                marker.transmission = transmission;
                marker.humidityCompensation = humidityCompensation;
                marker.averageTemp = averageTemp != null ? averageTemp.Clone : null;
                marker.tempRange = tempRange != null ? tempRange.Clone : null;
                marker.stdev = stdev;
                marker.SetLabelText();
            }
        }
    }

    /// <summary>A marker on one pixel; its label shows that pixel's temperature.</summary>
    public class MarkerPoint : MarkerRadiometric, IPointMarker, IRadiometricPoint
    {
        private bool displayTemperatureOnLabel = true;

        public MarkerPoint(TemperatureRange calibrationRange, TemperatureRange displayRange, TemperatureRange calibrationTableRange, TemperatureUnit displayUnits, PointF locationAbs, PointF locationRel)
            : base(calibrationRange, displayRange, calibrationTableRange, displayUnits)
        {
            Location = new IsiImageLocation(new RectangleF(locationRel, SizeF.Empty), new RectangleF(locationAbs, SizeF.Empty));
        }

        public bool DisplayTemperatureOnLabel
        {
            get { return displayTemperatureOnLabel; }
            set { if (displayTemperatureOnLabel != value) { displayTemperatureOnLabel = value; Changed(); } }
        }

        public string GetTemperatureDisplayString(TemperatureUnit unit, bool showUnits)
        {
            return Format(AverageTemp, unit, showUnits);
        }

        public void UpdateLocationFromSensorCoordinate(PointF locationAbs, PointF locationRel)
        {
            Location = new IsiImageLocation(new RectangleF(locationRel, SizeF.Empty), new RectangleF(locationAbs, SizeF.Empty));
        }

        public override IsiImage NewTypeOfThis()
        {
            return new MarkerPoint(calibrationRange, displayRange, calibrationTableRange, TemperatureUnit, Location.LocationAbs.Location, Location.LocationRel.Location);
        }

        public override void CopyPropertiesTo(IsiImage newImage, bool showProgressBar)
        {
            base.CopyPropertiesTo(newImage, showProgressBar);
            MarkerPoint marker = newImage as MarkerPoint;
            if (marker != null)
            {
                marker.displayTemperatureOnLabel = displayTemperatureOnLabel;
                marker.SetLabelText();
            }
        }

        protected override string BuildLabelText()
        {
            string label = base.BuildLabelText();
            if (displayTemperatureOnLabel)
            {
                string temperature = GetTemperatureDisplayString(TemperatureUnit, true);
                if (temperature.Length > 0)
                    label = label.Length > 0 ? label + " " + temperature : temperature;
            }
            return label;
        }

        /// <summary>A cross-hair on the point.</summary>
        protected override void DrawShape(Graphics g, Pen pen, RectangleF area)
        {
            const float arm = 6f;
            g.DrawLine(pen, area.X - arm, area.Y, area.X + arm, area.Y);
            g.DrawLine(pen, area.X, area.Y - arm, area.X, area.Y + arm);
        }
    }

    /// <summary>The camera's centre-point marker; it stays where the camera put it.</summary>
    public class MarkerCenterPoint : MarkerPoint
    {
        public MarkerCenterPoint(TemperatureRange calibrationRange, TemperatureRange displayRange, TemperatureRange calibrationTableRange, TemperatureUnit displayUnits, PointF locationAbs, PointF locationRel)
            : base(calibrationRange, displayRange, calibrationTableRange, displayUnits, locationAbs, locationRel)
        {
            Deleteable = false;
            Moveable = false;
        }

        public override IsiImage NewTypeOfThis()
        {
            return new MarkerCenterPoint(calibrationRange, displayRange, calibrationTableRange, TemperatureUnit, Location.LocationAbs.Location, Location.LocationRel.Location);
        }
    }

    /// <summary>The hottest pixel; the image moves it there.</summary>
    public class MarkerHot : MarkerPoint
    {
        public MarkerHot(TemperatureRange calibrationRange, TemperatureRange displayRange, TemperatureRange calibrationTableRange, TemperatureUnit displayUnits, PointF locationAbs, PointF locationRel)
            : base(calibrationRange, displayRange, calibrationTableRange, displayUnits, locationAbs, locationRel)
        {
            Deleteable = false;
            Moveable = false;
        }

        public override IsiImage NewTypeOfThis()
        {
            return new MarkerHot(calibrationRange, displayRange, calibrationTableRange, TemperatureUnit, Location.LocationAbs.Location, Location.LocationRel.Location);
        }
    }

    /// <summary>The coldest pixel; the image moves it there.</summary>
    public class MarkerCold : MarkerPoint
    {
        public MarkerCold(TemperatureRange calibrationRange, TemperatureRange displayRange, TemperatureRange calibrationTableRange, TemperatureUnit displayUnits, PointF locationAbs, PointF locationRel)
            : base(calibrationRange, displayRange, calibrationTableRange, displayUnits, locationAbs, locationRel)
        {
            Deleteable = false;
            Moveable = false;
        }

        public override IsiImage NewTypeOfThis()
        {
            return new MarkerCold(calibrationRange, displayRange, calibrationTableRange, TemperatureUnit, Location.LocationAbs.Location, Location.LocationRel.Location);
        }
    }

    /// <summary>A marker over an area or along a line; its label shows minimum, maximum and average.</summary>
    public abstract class MarkerShape : MarkerRadiometric, IShapeMarker
    {
        private bool displayMinOnLabel = true;
        private bool displayMaxOnLabel = true;
        private bool displayAverageOnLabel = true;

        protected MarkerShape(TemperatureRange calibrationRange, TemperatureRange displayRange, TemperatureRange calibrationTableRange, TemperatureUnit displayUnits)
            : base(calibrationRange, displayRange, calibrationTableRange, displayUnits)
        {
        }

        public bool DisplayMinOnLabel
        {
            get { return displayMinOnLabel; }
            set { if (displayMinOnLabel != value) { displayMinOnLabel = value; Changed(); } }
        }

        public bool DisplayMaxOnLabel
        {
            get { return displayMaxOnLabel; }
            set { if (displayMaxOnLabel != value) { displayMaxOnLabel = value; Changed(); } }
        }

        public bool DisplayAverageOnLabel
        {
            get { return displayAverageOnLabel; }
            set { if (displayAverageOnLabel != value) { displayAverageOnLabel = value; Changed(); } }
        }

        public string GetMinTempDisplayString(TemperatureUnit unit, bool showUnits)
        {
            return TempRange != null ? Format(TempRange.Min, unit, showUnits) : string.Empty;
        }

        public string GetMaxTempDisplayString(TemperatureUnit unit, bool showUnits)
        {
            return TempRange != null ? Format(TempRange.Max, unit, showUnits) : string.Empty;
        }

        public string GetAvgTempDisplayString(TemperatureUnit unit, bool showUnits)
        {
            return Format(AverageTemp, unit, showUnits);
        }

        /// <summary>The standard deviation in the unit's degrees (a difference: no offset).</summary>
        public string StdevDisplayString(TemperatureUnit unit)
        {
            if (TempRange == null)
                return string.Empty;
            double value = unit == TemperatureUnit.Fahrenheit ? Stdev * 9.0 / 5.0 : Stdev;
            return value.ToString(Temperature.DisplayPrecision == 2 ? "F2" : "F1", CultureInfo.CurrentCulture);
        }

        protected override string BuildLabelText()
        {
            List<string> parts = new List<string>();
            string name = base.BuildLabelText();
            if (name.Length > 0)
                parts.Add(name);
            if (displayMinOnLabel && TempRange != null)
                parts.Add(GetMinTempDisplayString(TemperatureUnit, true));
            if (displayMaxOnLabel && TempRange != null)
                parts.Add(GetMaxTempDisplayString(TemperatureUnit, true));
            if (displayAverageOnLabel && AverageTemp != null)
                parts.Add(GetAvgTempDisplayString(TemperatureUnit, true));
            return string.Join(" ", parts.ToArray());
        }

        public override void CopyPropertiesTo(IsiImage newImage, bool showProgressBar)
        {
            base.CopyPropertiesTo(newImage, showProgressBar);
            MarkerShape marker = newImage as MarkerShape;
            if (marker != null)
            {
                marker.displayMinOnLabel = displayMinOnLabel;
                marker.displayMaxOnLabel = displayMaxOnLabel;
                marker.displayAverageOnLabel = displayAverageOnLabel;
                marker.SetLabelText();
            }
        }
    }

    public class MarkerRectangle : MarkerShape
    {
        public MarkerRectangle(TemperatureRange calibrationRange, TemperatureRange displayRange, TemperatureRange calibrationTableRange, TemperatureUnit displayUnits, RectangleF locationAbs, RectangleF locationRel)
            : base(calibrationRange, displayRange, calibrationTableRange, displayUnits)
        {
            Location = new IsiImageLocation(locationRel, locationAbs);
        }

        public override IsiImage NewTypeOfThis()
        {
            return new MarkerRectangle(calibrationRange, displayRange, calibrationTableRange, TemperatureUnit, Location.LocationAbs, Location.LocationRel);
        }

        protected override void DrawShape(Graphics g, Pen pen, RectangleF area)
        {
            g.DrawRectangle(pen, area.X, area.Y, area.Width, area.Height);
        }
    }

    /// <summary>The camera's centre-box marker; it stays where the camera put it.</summary>
    public class MarkerCenterBox : MarkerRectangle
    {
        public MarkerCenterBox(TemperatureRange calibrationRange, TemperatureRange displayRange, TemperatureRange calibrationTableRange, TemperatureUnit displayUnits, RectangleF locationAbs, RectangleF locationRel)
            : base(calibrationRange, displayRange, calibrationTableRange, displayUnits, locationAbs, locationRel)
        {
            Deleteable = false;
            Moveable = false;
        }

        public override IsiImage NewTypeOfThis()
        {
            return new MarkerCenterBox(calibrationRange, displayRange, calibrationTableRange, TemperatureUnit, Location.LocationAbs, Location.LocationRel);
        }
    }

    public class MarkerEllipse : MarkerShape
    {
        public MarkerEllipse(TemperatureRange calibrationRange, TemperatureRange displayRange, TemperatureRange calibrationTableRange, TemperatureUnit displayUnits, RectangleF locationAbs, RectangleF locationRel)
            : base(calibrationRange, displayRange, calibrationTableRange, displayUnits)
        {
            Location = new IsiImageLocation(locationRel, locationAbs);
        }

        public override IsiImage NewTypeOfThis()
        {
            return new MarkerEllipse(calibrationRange, displayRange, calibrationTableRange, TemperatureUnit, Location.LocationAbs, Location.LocationRel);
        }

        protected override void DrawShape(Graphics g, Pen pen, RectangleF area)
        {
            g.DrawEllipse(pen, area);
        }
    }

    /// <summary>A line from the top-left to the bottom-right corner of its location.</summary>
    public class MarkerLine : MarkerShape
    {
        public MarkerLine(TemperatureRange calibrationRange, TemperatureRange displayRange, TemperatureRange calibrationTableRange, TemperatureUnit displayUnits, RectangleF locationAbs, RectangleF locationRel)
            : base(calibrationRange, displayRange, calibrationTableRange, displayUnits)
        {
            Location = new IsiImageLocation(locationRel, locationAbs);
        }

        public override IsiImage NewTypeOfThis()
        {
            return new MarkerLine(calibrationRange, displayRange, calibrationTableRange, TemperatureUnit, Location.LocationAbs, Location.LocationRel);
        }

        protected override void DrawShape(Graphics g, Pen pen, RectangleF area)
        {
            g.DrawLine(pen, area.Left, area.Top, area.Right, area.Bottom);
        }
    }

    /// <summary>An area bounded by points (relative to the image size).</summary>
    public class MarkerPolygon : MarkerShape
    {
        private readonly List<PointF> points = new List<PointF>();

        public MarkerPolygon(TemperatureRange calibrationRange, TemperatureRange displayRange, TemperatureRange calibrationTableRange, TemperatureUnit displayUnits)
            : base(calibrationRange, displayRange, calibrationTableRange, displayUnits)
        {
        }

        /// <summary>The corners, relative to the image size.</summary>
        public List<PointF> Points
        {
            get { return points; }
        }

        /// <summary>Whether the last point joins the first (no more points to come).</summary>
        public bool CompletePolygon { get; set; }

        /// <summary>The box around the points.</summary>
        public override IsiImageLocation Location
        {
            get
            {
                if (points.Count == 0)
                    return base.Location;
                float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
                foreach (PointF p in points)
                {
                    left = Math.Min(left, p.X);
                    top = Math.Min(top, p.Y);
                    right = Math.Max(right, p.X);
                    bottom = Math.Max(bottom, p.Y);
                }
                return new IsiImageLocation(RectangleF.FromLTRB(left, top, right, bottom), base.Location.LocationAbs);
            }
            set { base.Location = value; }
        }

        public override IsiImage NewTypeOfThis()
        {
            return new MarkerPolygon(calibrationRange, displayRange, calibrationTableRange, TemperatureUnit);
        }

        public override void CopyPropertiesTo(IsiImage newImage, bool showProgressBar)
        {
            base.CopyPropertiesTo(newImage, showProgressBar);
            MarkerPolygon marker = newImage as MarkerPolygon;
            if (marker != null)
            {
                marker.points.Clear();
                marker.points.AddRange(points);
                marker.CompletePolygon = CompletePolygon;
            }
        }

        protected override void RenderMe(Graphics g, Rectangle rectParent, Size topLevelDrawingSurfaceSize, bool forPrinting, IsiImage parentImage)
        {
            drawingArea = rectParent;
            base.RenderMe(g, rectParent, topLevelDrawingSurfaceSize, forPrinting, parentImage);
        }

        private Rectangle drawingArea;

        protected override void DrawShape(Graphics g, Pen pen, RectangleF area)
        {
            if (points.Count < 2)
                return;
            PointF[] corners = new PointF[points.Count];
            for (int i = 0; i < points.Count; i++)
                corners[i] = new PointF(drawingArea.X + points[i].X * drawingArea.Width, drawingArea.Y + points[i].Y * drawingArea.Height);
            if (CompletePolygon)
                g.DrawPolygon(pen, corners);
            else
                g.DrawLines(pen, corners);
        }
    }
}
