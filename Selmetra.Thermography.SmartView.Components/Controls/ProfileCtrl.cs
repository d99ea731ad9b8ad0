using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// The graph of an image's temperatures: the profiles along its line markers (Line), along the
    /// row or column through each point marker (XProfile, YProfile; through the centre when there is
    /// none), a histogram of all its temperatures, or a surface view of them. The control draws it at
    /// its own size; the statics draw it as a picture for reports.
    /// </summary>
    public partial class ProfileCtrl : UserControl
    {
        public enum ChartTypes { Line, XProfile, YProfile, Histogram, Surface }

        private static readonly Color[] ProfileColors = { Color.Red, Color.Blue, Color.Green, Color.DarkOrange, Color.Purple, Color.Teal, Color.Brown, Color.Magenta };
        private const int HistogramBins = 32;

        private IsiImage isiImage;
        private IMarkers markersInterface;
        private ChartTypes chartType = ChartTypes.Line;
        private TemperatureUnit temperatureUnit = TemperatureUnit.Celsius;
        private int currentFrameIndex;

        public ProfileCtrl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            BackColor = Color.White;
        }

        public ChartTypes ChartType
        {
            get { return chartType; }
            set { chartType = value; Invalidate(); }
        }

        /// <summary>The image whose temperatures are drawn; its markers are followed.</summary>
        public IsiImage IsiImage
        {
            get { return isiImage; }
            set
            {
                isiImage = value;
                MarkersInterface = value as IMarkers;
                Invalidate();
            }
        }

        /// <summary>The markers whose additions, moves and removals redraw the graph.</summary>
        public IMarkers MarkersInterface
        {
            get { return markersInterface; }
            set
            {
                if (markersInterface != null)
                {
                    markersInterface.MarkerAdded -= MarkersChanged;
                    markersInterface.MarkerModified -= MarkersChanged;
                    markersInterface.MarkerRemoved -= MarkersChanged;
                }
                markersInterface = value;
                if (markersInterface != null)
                {
                    markersInterface.MarkerAdded += MarkersChanged;
                    markersInterface.MarkerModified += MarkersChanged;
                    markersInterface.MarkerRemoved += MarkersChanged;
                }
                Invalidate();
            }
        }

        public IRadiometricPalette PaletteInterface { get; set; }
        public IFusion Fusion { get; set; }
        /// <summary>Settings of the histogram view (bar colours, background) when the image has them.</summary>
        public IHistogram HistogramInterface { get; set; }

        public TemperatureUnit TemperatureUnit
        {
            get { return temperatureUnit; }
            set { temperatureUnit = value; Invalidate(); }
        }

        /// <summary>Movie frame whose temperatures are drawn.</summary>
        public int CurrentFrameIndex
        {
            get { return currentFrameIndex; }
            set { currentFrameIndex = value; Invalidate(); }
        }

        /// <summary>Picture of the current movie frame (kept for the frame it belongs to).</summary>
        public Image CurrentFrameBackgroundImage { get; set; }

        /// <summary>Reads the temperatures again (after the image was rotated or its markers moved).</summary>
        public void ReloadChart()
        {
            Invalidate();
        }

        private void MarkersChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (isiImage == null || ClientSize.Width < 2 || ClientSize.Height < 2)
                return;
            try
            {
                DrawChart(e.Graphics, ClientRectangle, isiImage, currentFrameIndex, temperatureUnit, chartType, HistogramInterface, BackColor, Font);
            }
            catch (Exception)
            {
                // An image that cannot give its temperatures (yet) leaves the graph empty.
            }
        }

        #region Pictures for reports
        /// <summary>Size of the picture when the caller names none.</summary>
        public static readonly Size DefaultImageSize = new Size(400, 300);

        /// <summary>
        /// How many profiles the graph of the image shows: the chart type when graphTypeOverride is
        /// set, else the line-marker profiles the control shows by default.
        /// </summary>
        public static int GetNumberOfProfiles(IsiImage image, bool graphTypeOverride, ChartTypes chartType)
        {
            if (!(image is IRadiometric))
                return 0;
            switch (graphTypeOverride ? chartType : ChartTypes.Line)
            {
                case ChartTypes.Line:
                    return GetMarkers<MarkerLine>(image).Count;
                case ChartTypes.XProfile:
                case ChartTypes.YProfile:
                    return Math.Max(1, GetMarkers<MarkerPoint>(image).Count);
                default:
                    return 1;
            }
        }

        public static Image GetImage(IsiImage image, int frameIndex, TemperatureUnit unit, bool graphTypeOverride, ChartTypes chartType)
        {
            return GetImage(image, frameIndex, unit, DefaultImageSize, graphTypeOverride, chartType);
        }

        public static Image GetImage(IsiImage image, int frameIndex, TemperatureUnit unit, Size size, bool graphTypeOverride, ChartTypes chartType)
        {
            Bitmap bmp = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
            using (Graphics g = Graphics.FromImage(bmp))
            {
                DrawChart(g, new Rectangle(Point.Empty, bmp.Size), image, frameIndex, unit, graphTypeOverride ? chartType : ChartTypes.Line,
                    image as IHistogram, Color.White, SystemFonts.DefaultFont);
            }
            return bmp;
        }
        #endregion

        #region Drawing
        private static List<T> GetMarkers<T>(IsiImage image) where T : Marker
        {
            IMarkers markers = image as IMarkers;
            IEnumerable<IsiImage> source = markers != null && markers.Markers != null ? markers.Markers.Cast<IsiImage>() : image.ChildImages;
            return source.OfType<T>().Where(m => m.Visible).ToList();
        }

        private static void DrawChart(Graphics g, Rectangle area, IsiImage image, int frameIndex, TemperatureUnit unit, ChartTypes chartType,
            IHistogram histogram, Color backColor, Font font)
        {
            g.Clear(histogram != null && chartType == ChartTypes.Histogram ? histogram.BackColor : backColor);
            IRadiometric radiometric = image as IRadiometric;
            if (radiometric == null)
                return;
            if (unit == TemperatureUnit.UltraContrast)
                unit = TemperatureUnit.Celsius;
            switch (chartType)
            {
                case ChartTypes.Line:
                    DrawProfiles(g, area, unit, font, GetMarkers<MarkerLine>(image).Select(m => new KeyValuePair<string, double[]>(m.Name, LineProfile(m, frameIndex, unit))).ToList());
                    break;
                case ChartTypes.XProfile:
                case ChartTypes.YProfile:
                    DrawProfiles(g, area, unit, font, RowOrColumnProfiles(image, radiometric, frameIndex, unit, chartType == ChartTypes.XProfile));
                    break;
                case ChartTypes.Histogram:
                    // The image's own histogram values (its original sensor pixels) when it has them.
                    double[] values = histogram != null ? histogram.GetValues(frameIndex, unit) : null;
                    DrawHistogram(g, area, unit, font, values ?? Field(radiometric, frameIndex, unit, out Size _).Cast<double>().ToArray(), histogram);
                    break;
                case ChartTypes.Surface:
                    DrawSurface(g, area, radiometric, frameIndex);
                    break;
            }
        }

        /// <summary>The temperatures along a line marker, from its start to its end.</summary>
        private static double[] LineProfile(MarkerLine line, int frameIndex, TemperatureUnit unit)
        {
            IRadiometric parent = line.ParentImage as IRadiometric;
            if (parent == null)
                return new double[0];
            IEnumerable<SensorTemperaturePoint> points = parent.GetAllSensorTemperatures(frameIndex, line, out Size sensorSize);
            if (points == null)
                return new double[0];
            RectangleF rel = line.Location.LocationRel;
            PointF start = new PointF(rel.Left * sensorSize.Width, rel.Top * sensorSize.Height);
            PointF direction = new PointF(rel.Width * sensorSize.Width, rel.Height * sensorSize.Height);
            return points.OrderBy(p => (p.X - start.X) * direction.X + (p.Y - start.Y) * direction.Y)
                .Select(p => p.TemperatureValue.GetAs(unit)).ToArray();
        }

        /// <summary>All temperatures of the frame row by row, in unit.</summary>
        private static double[,] Field(IRadiometric radiometric, int frameIndex, TemperatureUnit unit, out Size sensorSize)
        {
            return Field(radiometric, frameIndex, unit, out sensorSize, out Color[,] _);
        }

        /// <summary>All temperatures of the frame row by row, in unit, and the colours the pixels are shown in.</summary>
        private static double[,] Field(IRadiometric radiometric, int frameIndex, TemperatureUnit unit, out Size sensorSize, out Color[,] colors)
        {
            IEnumerable<SensorTemperaturePoint> points = radiometric.GetAllSensorTemperatures(frameIndex, out sensorSize);
            double[,] field = new double[Math.Max(0, sensorSize.Height), Math.Max(0, sensorSize.Width)];
            colors = new Color[field.GetLength(0), field.GetLength(1)];
            if (points != null)
            {
                foreach (SensorTemperaturePoint p in points)
                {
                    if (p.X >= 0 && p.Y >= 0 && p.X < sensorSize.Width && p.Y < sensorSize.Height)
                    {
                        field[p.Y, p.X] = p.TemperatureValue.GetAs(unit);
                        colors[p.Y, p.X] = p.PixelColor;
                    }
                }
            }
            return field;
        }

        private static List<KeyValuePair<string, double[]>> RowOrColumnProfiles(IsiImage image, IRadiometric radiometric, int frameIndex, TemperatureUnit unit, bool row)
        {
            double[,] field = Field(radiometric, frameIndex, unit, out Size size);
            List<KeyValuePair<string, PointF>> through = GetMarkers<MarkerPoint>(image)
                .Select(m => new KeyValuePair<string, PointF>(m.Name, m.Location.LocationRel.Location)).ToList();
            if (through.Count == 0)
                through.Add(new KeyValuePair<string, PointF>(string.Empty, new PointF(0.5f, 0.5f)));
            List<KeyValuePair<string, double[]>> profiles = new List<KeyValuePair<string, double[]>>();
            foreach (KeyValuePair<string, PointF> point in through)
            {
                int y = Math.Min(size.Height - 1, Math.Max(0, (int)(point.Value.Y * size.Height)));
                int x = Math.Min(size.Width - 1, Math.Max(0, (int)(point.Value.X * size.Width)));
                double[] values = new double[row ? size.Width : size.Height];
                for (int i = 0; i < values.Length; i++)
                    values[i] = row ? field[y, i] : field[i, x];
                profiles.Add(new KeyValuePair<string, double[]>(point.Key, values));
            }
            return profiles;
        }

        /// <summary>The plot area inside the axes, and the labels of the value axis.</summary>
        private static Rectangle DrawAxes(Graphics g, Rectangle area, Font font, double min, double max, string unitText)
        {
            string top = max.ToString(Temperature.DisplayPrecisionFormatString) + unitText;
            string bottom = min.ToString(Temperature.DisplayPrecisionFormatString) + unitText;
            int labelWidth = (int)Math.Ceiling(Math.Max(g.MeasureString(top, font).Width, g.MeasureString(bottom, font).Width)) + 4;
            int textHeight = font.Height;
            Rectangle plot = new Rectangle(area.X + labelWidth, area.Y + textHeight / 2, Math.Max(1, area.Width - labelWidth - 6), Math.Max(1, area.Height - textHeight - 4));
            g.DrawLine(Pens.Black, plot.Left, plot.Top, plot.Left, plot.Bottom);
            g.DrawLine(Pens.Black, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
            g.DrawString(top, font, Brushes.Black, area.X, plot.Top - textHeight / 2);
            g.DrawString(bottom, font, Brushes.Black, area.X, plot.Bottom - textHeight / 2);
            return plot;
        }

        private static void DrawProfiles(Graphics g, Rectangle area, TemperatureUnit unit, Font font, List<KeyValuePair<string, double[]>> profiles)
        {
            profiles = profiles.Where(p => p.Value.Length > 0).ToList();
            if (profiles.Count == 0)
                return;
            double min = profiles.Min(p => p.Value.Min());
            double max = profiles.Max(p => p.Value.Max());
            if (max - min < 1e-6)
            {
                min -= 0.5;
                max += 0.5;
            }
            Rectangle plot = DrawAxes(g, area, font, min, max, Temperature.GetUnitAbbreviation(unit));
            g.SmoothingMode = SmoothingMode.AntiAlias;
            for (int n = 0; n < profiles.Count; n++)
            {
                double[] values = profiles[n].Value;
                PointF[] points = new PointF[Math.Max(2, values.Length)];
                for (int i = 0; i < points.Length; i++)
                {
                    double v = values[Math.Min(i, values.Length - 1)];
                    points[i] = new PointF(plot.Left + plot.Width * i / (float)(points.Length - 1),
                        (float)(plot.Bottom - (v - min) / (max - min) * plot.Height));
                }
                Color color = ProfileColors[n % ProfileColors.Length];
                using (Pen pen = new Pen(color, 1.5f))
                    g.DrawLines(pen, points);
                if (!string.IsNullOrEmpty(profiles[n].Key))
                    using (Brush brush = new SolidBrush(color))
                        g.DrawString(profiles[n].Key, font, brush, plot.Right - g.MeasureString(profiles[n].Key, font).Width, plot.Top + n * font.Height);
            }
        }

        /// <summary>Bars of how many values fall in each of the bins (the image's bin count when it sets one) between the lowest and highest value.</summary>
        private static void DrawHistogram(Graphics g, Rectangle area, TemperatureUnit unit, Font font, double[] values, IHistogram settings)
        {
            if (values.Length == 0)
                return;
            int bins = settings != null && settings.BinCount > 0 ? settings.BinCount : HistogramBins;
            double min = values.Min(), max = values.Max();
            int[] counts = new int[bins];
            foreach (double v in values)
                counts[max > min ? Math.Min(bins - 1, (int)((v - min) / (max - min) * bins)) : 0]++;
            int top = counts.Max();
            int textHeight = font.Height;
            Rectangle plot = new Rectangle(area.X + 4, area.Y + 4, Math.Max(1, area.Width - 8), Math.Max(1, area.Height - textHeight - 8));
            using (Brush bar = new SolidBrush(settings != null ? settings.BarColor : Color.SteelBlue))
            using (Pen border = new Pen(settings != null ? settings.BarBorderColor : Color.Black))
            {
                float width = plot.Width / (float)bins;
                for (int i = 0; i < bins; i++)
                {
                    float height = top == 0 ? 0 : plot.Height * counts[i] / (float)top;
                    RectangleF r = new RectangleF(plot.Left + i * width, plot.Bottom - height, width, height);
                    g.FillRectangle(bar, r);
                    g.DrawRectangle(border, r.X, r.Y, r.Width, r.Height);
                }
            }
            g.DrawLine(Pens.Black, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
            string unitText = Temperature.GetUnitAbbreviation(unit);
            string right = max.ToString(Temperature.DisplayPrecisionFormatString) + unitText;
            g.DrawString(min.ToString(Temperature.DisplayPrecisionFormatString) + unitText, font, Brushes.Black, plot.Left, plot.Bottom + 2);
            g.DrawString(right, font, Brushes.Black, plot.Right - g.MeasureString(right, font).Width, plot.Bottom + 2);
        }

        /// <summary>The temperatures as a raised grid seen from above at an angle, in the image's colours.</summary>
        private static void DrawSurface(Graphics g, Rectangle area, IRadiometric radiometric, int frameIndex)
        {
            double[,] field = Field(radiometric, frameIndex, TemperatureUnit.Celsius, out Size size, out Color[,] colors);
            if (size.Width < 2 || size.Height < 2)
                return;
            int step = Math.Max(1, Math.Max(size.Width, size.Height) / 48);
            double min = field.Cast<double>().Min(), max = field.Cast<double>().Max();
            double range = max > min ? max - min : 1;
            float cell = Math.Min(area.Width / (float)(size.Width + size.Height / 2), area.Height * 0.6f / size.Height);
            float rise = area.Height * 0.35f;
            Func<int, int, PointF> project = (x, y) => new PointF(area.X + (x + y / 2f) * cell,
                (float)(area.Bottom - (size.Height - y) * cell * 0.6f - (field[y, x] - min) / range * rise));
            g.SmoothingMode = SmoothingMode.AntiAlias;
            for (int y = 0; y + step < size.Height; y += step)
            {
                for (int x = 0; x + step < size.Width; x += step)
                {
                    PointF[] quad = { project(x, y), project(x + step, y), project(x + step, y + step), project(x, y + step) };
                    using (Brush brush = new SolidBrush(Color.FromArgb(255, colors[y, x])))
                        g.FillPolygon(brush, quad);
                }
            }
        }
        #endregion
    }
}
