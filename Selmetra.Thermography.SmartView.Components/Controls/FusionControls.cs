using System;
using System.Drawing;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>A slider for the opacity of the infrared picture over the visible one (IFusion.Alpha, 0..255).</summary>
    public class AlphaCtrl : UserControl
    {
        private readonly TrackBar slider = new TrackBar { Minimum = 0, Maximum = 255, TickFrequency = 32, LargeChange = 32, SmallChange = 8, Dock = DockStyle.Fill };
        private IFusion fusion;
        private bool filling;

        public AlphaCtrl()
        {
            Controls.Add(slider);
            slider.ValueChanged += delegate
            {
                if (!filling && fusion != null)
                    fusion.Alpha = slider.Value;
            };
        }

        public IFusion Fusion
        {
            get { return fusion; }
            set
            {
                fusion = value;
                filling = true;
                slider.Value = value != null ? Math.Max(0, Math.Min(255, value.Alpha)) : slider.Maximum;
                filling = false;
            }
        }
    }

    /// <summary>
    /// Arrow buttons that shift the visible picture of a fused image against the infrared one, one
    /// camera step at a time, and a button that restores the camera's shift. Changed is raised after
    /// each shift.
    /// </summary>
    public class ParallaxAdjustmentCtrl : UserControl
    {
        public delegate void ParallaxChanged(object sender, EventArgs e);

        public event ParallaxChanged Changed;

        private IFusion targetImage;

        public ParallaxAdjustmentCtrl()
        {
            TableLayoutPanel grid = new TableLayoutPanel { ColumnCount = 3, RowCount = 3, Dock = DockStyle.Fill };
            for (int i = 0; i < 3; i++)
            {
                grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3f));
                grid.RowStyles.Add(new RowStyle(SizeType.Percent, 33.3f));
            }
            grid.Controls.Add(MakeButton("\u25B2", FusionAdjustmentDirection.Up), 1, 0);
            grid.Controls.Add(MakeButton("\u25C0", FusionAdjustmentDirection.Left), 0, 1);
            grid.Controls.Add(MakeButton("\u25CF", FusionAdjustmentDirection.None), 1, 1);
            grid.Controls.Add(MakeButton("\u25B6", FusionAdjustmentDirection.Right), 2, 1);
            grid.Controls.Add(MakeButton("\u25BC", FusionAdjustmentDirection.Down), 1, 2);
            Controls.Add(grid);
            Enabled = false;
        }

        /// <summary>The fused image shifted (one that is IFusion2 with parallax adjustment).</summary>
        public IFusion TargetImage
        {
            get { return targetImage; }
            set
            {
                targetImage = value;
                IFusion2 adjustable = value as IFusion2;
                Enabled = adjustable != null && adjustable.SupportsParallaxAdjustment;
            }
        }

        private Button MakeButton(string text, FusionAdjustmentDirection direction)
        {
            Button button = new Button { Text = text, Dock = DockStyle.Fill, Margin = new Padding(0) };
            button.Click += delegate { Shift(direction); };
            return button;
        }

        /// <summary>One step in the direction; None restores the camera's shift.</summary>
        private void Shift(FusionAdjustmentDirection direction)
        {
            IFusion2 adjustable = targetImage as IFusion2;
            if (adjustable == null || !adjustable.SupportsParallaxAdjustment)
                return;
            if (direction == FusionAdjustmentDirection.None)
            {
                adjustable.ResetImageOffset();
            }
            else
            {
                Point offset = adjustable.ImageOffset;
                Point delta = adjustable.GetImageOffsetDelta(direction);
                adjustable.ImageOffset = new Point(offset.X + delta.X, offset.Y + delta.Y);
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
