using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// The markers tool bar of the image editor: choose what the mouse does on the image control
    /// (select and move markers, or draw point, line or rectangle markers, as far as the image supports
    /// them) and delete the selected marker.
    /// </summary>
    public class MarkersToolbarCtrl : UserControl
    {
        private readonly ToolStrip strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Fill };
        private readonly ToolStripButton selectButton, pointButton, lineButton, rectangleButton, deleteButton;
        private IsiImageCtrl isiImageCtrl;
        private IMarkers markersInterface;

        public MarkersToolbarCtrl()
        {
            selectButton = AddModeButton("TOOLTIP_SELECT_MARKERS", MarkerTypes.None, (g, r) =>
                g.FillPolygon(Brushes.Black, new[] { new Point(r.Left + 3, r.Top + 1), new Point(r.Left + 3, r.Bottom - 2), new Point(r.Left + 7, r.Bottom - 6), new Point(r.Right - 3, r.Bottom - 6) }));
            pointButton = AddModeButton("TOOLTIP_DRAW_POINT_MARKERS", MarkerTypes.PointMarker, (g, r) =>
            {
                g.DrawLine(Pens.Black, r.Left + r.Width / 2, r.Top + 2, r.Left + r.Width / 2, r.Bottom - 3);
                g.DrawLine(Pens.Black, r.Left + 2, r.Top + r.Height / 2, r.Right - 3, r.Top + r.Height / 2);
            });
            lineButton = AddModeButton("TOOLTIP_DRAW_LINE_MARKERS", MarkerTypes.LineMarker, (g, r) => g.DrawLine(Pens.Black, r.Left + 2, r.Bottom - 3, r.Right - 3, r.Top + 2));
            rectangleButton = AddModeButton("TOOLTIP_DRAW_RECTANGLE_MARKERS", MarkerTypes.ShapeMarker, (g, r) => g.DrawRectangle(Pens.Black, r.Left + 2, r.Top + 3, r.Width - 5, r.Height - 7));
            deleteButton = new ToolStripButton { ToolTipText = LanguageLookup.GetString("DELETE_MARKER"), DisplayStyle = ToolStripItemDisplayStyle.Image, Image = Glyph((g, r) =>
            {
                using (Pen pen = new Pen(Color.DarkRed, 2))
                {
                    g.DrawLine(pen, r.Left + 3, r.Top + 3, r.Right - 4, r.Bottom - 4);
                    g.DrawLine(pen, r.Right - 4, r.Top + 3, r.Left + 3, r.Bottom - 4);
                }
            }) };
            deleteButton.Click += delegate { DeleteSelectedMarker(); };
            strip.Items.Add(new ToolStripSeparator());
            strip.Items.Add(deleteButton);
            Controls.Add(strip);
            UpdateButtons();
        }

        private static Image Glyph(Action<Graphics, Rectangle> draw)
        {
            Bitmap bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                draw(g, new Rectangle(0, 0, 16, 16));
            }
            return bmp;
        }

        private ToolStripButton AddModeButton(string tipPhrase, MarkerTypes mode, Action<Graphics, Rectangle> draw)
        {
            ToolStripButton button = new ToolStripButton { ToolTipText = LanguageLookup.GetString(tipPhrase), DisplayStyle = ToolStripItemDisplayStyle.Image, Image = Glyph(draw), Tag = mode };
            button.Click += delegate { SetMode(mode); };
            strip.Items.Add(button);
            return button;
        }

        /// <summary>The image control the buttons drive.</summary>
        public IsiImageCtrl IsiImageCtrl
        {
            get { return isiImageCtrl; }
            set
            {
                if (isiImageCtrl != null)
                    isiImageCtrl.DrawsMarkers = false;
                isiImageCtrl = value;
                if (isiImageCtrl != null)
                    isiImageCtrl.DrawsMarkers = true;
                UpdateButtons();
            }
        }

        public IMarkers MarkersInterface
        {
            get { return markersInterface; }
            set { markersInterface = value; UpdateButtons(); }
        }

        private void SetMode(MarkerTypes mode)
        {
            if (isiImageCtrl != null)
                isiImageCtrl.MarkerMouseMode = mode;
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            MarkerTypes supported = markersInterface != null ? markersInterface.SupportedMarkerTypes : MarkerTypes.None;
            MarkerTypes mode = isiImageCtrl != null ? isiImageCtrl.MarkerMouseMode : MarkerTypes.None;
            if ((supported & mode) == 0 && isiImageCtrl != null)
                isiImageCtrl.MarkerMouseMode = mode = MarkerTypes.None;
            bool usable = isiImageCtrl != null && markersInterface != null;
            foreach (ToolStripButton button in new[] { selectButton, pointButton, lineButton, rectangleButton })
            {
                MarkerTypes buttonMode = (MarkerTypes)button.Tag;
                button.Enabled = usable && (buttonMode == MarkerTypes.None || (supported & buttonMode) != 0);
                button.Checked = usable && buttonMode == mode;
            }
            deleteButton.Enabled = usable;
        }

        private void DeleteSelectedMarker()
        {
            Marker marker = isiImageCtrl != null ? isiImageCtrl.SelectedMarker : null;
            if (marker == null || markersInterface == null)
            {
                MessageBox.Show(this, LanguageLookup.GetString("MESSAGE_THERE_IS_NO_SELECTED_MARKER_TO_DELETE"), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (!marker.Deleteable)
            {
                MessageBox.Show(this, LanguageLookup.GetString("MESSAGE_MARKERS_OF_PRIMARYTYPE_CANNOT_BE_DELETED"), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (MessageBox.Show(this, LanguageLookup.GetString("MESSAGE_CONFIRM_DELETE"), Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            isiImageCtrl.SelectedMarker = null;
            markersInterface.RemoveMarker(marker);
            isiImageCtrl.Invalidate();
        }
    }
}
