using System;
using System.Drawing;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// The palette scale beside an edited image: the colour bar with the palette's range written at
    /// its ends (hottest at the top). The mouse sets the range: dragging near the top end moves the
    /// maximum, near the bottom end the minimum, elsewhere on the bar the level (both ends by the
    /// same amount). With IsothermTicks the alarm thresholds are marked beside the bar.
    /// </summary>
    public partial class PaletteScaleCtrl : UserControl
    {
        private const int EndGrip = 6;
        private IRadiometricPalette paletteInterface;
        private Palette palette;
        private TemperatureUnit temperatureUnit = TemperatureUnit.Celsius;
        private bool isothermTicks;

        private enum Drag { None, Max, Min, Level }
        private Drag drag;
        private int dragStartY;
        private double dragStartMin, dragStartMax;

        public PaletteScaleCtrl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        /// <summary>The image whose palette is shown and set.</summary>
        public IRadiometricPalette PaletteInterface
        {
            get { return paletteInterface; }
            set
            {
                if (palette != null)
                    palette.PaletteChanged -= PaletteChanged;
                paletteInterface = value;
                palette = value != null ? value.Palette : null;
                if (palette != null)
                    palette.PaletteChanged += PaletteChanged;
                Invalidate();
            }
        }

        public IFusion Fusion { get; set; }

        public TemperatureUnit TemperatureUnit
        {
            get { return temperatureUnit; }
            set { temperatureUnit = value; Invalidate(); }
        }

        public bool IsothermTicks
        {
            get { return isothermTicks; }
            set { isothermTicks = value; Invalidate(); }
        }

        private void PaletteChanged(object sender, PaletteChangedHint hint)
        {
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)Invalidate);
            else
                Invalidate();
        }

        private bool ShowsTemperatures
        {
            get { return palette != null && palette.Range != null && temperatureUnit != TemperatureUnit.UltraContrast && !palette.UltraContrastEnabled; }
        }

        /// <summary>The bar between the two end labels (as GetImage draws it).</summary>
        private Rectangle Bar
        {
            get
            {
                return BarArea(ClientSize);
            }
        }

        /// <summary>Temperature [C] shown at height y of the control: the maximum at the bar's top, the minimum at its bottom.</summary>
        private double CelsiusAt(int y, double min, double max)
        {
            Rectangle bar = Bar;
            return max - (y - bar.Top) * (max - min) / Math.Max(1, bar.Height - 1);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (paletteInterface == null)
                return;
            using (Image scale = GetImage(paletteInterface, temperatureUnit, ClientSize))
                e.Graphics.DrawImage(scale, 0, 0);
            if (!isothermTicks || !ShowsTemperatures || palette.ColorAlarm == null || palette.ColorAlarm.AlarmMode == ColorAlarmMode.Disabled)
                return;
            Rectangle bar = Bar;
            double min = palette.Range.Min.Celsius, max = palette.Range.Max.Celsius;
            if (max <= min)
                return;
            foreach (Temperature threshold in new[] { palette.ColorAlarm.MinThreshold, palette.ColorAlarm.MaxThreshold })
            {
                if (threshold == null || threshold.Celsius < min || threshold.Celsius > max)
                    continue;
                int y = bar.Top + (int)Math.Round((max - threshold.Celsius) / (max - min) * (bar.Height - 1));
                e.Graphics.FillPolygon(Brushes.Black, new[] { new Point(bar.Right + 1, y), new Point(bar.Right + 6, y - 4), new Point(bar.Right + 6, y + 4) });
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Rectangle bar = Bar;
            if (e.Button != MouseButtons.Left || !ShowsTemperatures)
                return;
            if (e.X > bar.Right || e.Y < bar.Top - EndGrip || e.Y > bar.Bottom + EndGrip)
                return;
            dragStartY = e.Y;
            dragStartMin = palette.Range.Min.Celsius;
            dragStartMax = palette.Range.Max.Celsius;
            drag = e.Y <= bar.Top + EndGrip ? Drag.Max : e.Y >= bar.Bottom - EndGrip ? Drag.Min : Drag.Level;
            Capture = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (drag == Drag.None)
                return;
            double min = dragStartMin, max = dragStartMax;
            // The temperature under the mouse now, on the scale as it was when the drag began.
            double moved = CelsiusAt(e.Y, dragStartMin, dragStartMax) - CelsiusAt(dragStartY, dragStartMin, dragStartMax);
            double smallest = (dragStartMax - dragStartMin) / Math.Max(1, Bar.Height);
            switch (drag)
            {
                case Drag.Max:
                    max = Math.Max(dragStartMin + smallest, dragStartMax + moved);
                    break;
                case Drag.Min:
                    min = Math.Min(dragStartMax - smallest, dragStartMin + moved);
                    break;
                default:
                    min += moved;
                    max += moved;
                    break;
            }
            palette.Range.SetMinMaxValues(TemperatureUnit.Celsius, min, max);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            drag = Drag.None;
            Capture = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && palette != null)
                palette.PaletteChanged -= PaletteChanged;
            base.Dispose(disposing);
        }
    }
}
