/*
 * Custom-paints a progress bar: it draws the themed empty bar first, then an amber fill inset by
 * two pixels whose width is proportional to Value over Maximum.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    public class SelmetraProgressBar : ProgressBar
    {
        public SelmetraProgressBar()
        {
            this.SetStyle(ControlStyles.UserPaint, true);
        }

        /* Draw the background bar then fill the completed part in amber */
        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rec = e.ClipRectangle;
            // For example, a 400-pixel clip at Value 50 of 100 gives 400 * 0.5 - 4 = 196 pixels.
            rec.Width = (int)(rec.Width * ((double)Value / (double)Maximum)) - 4;

            if (ProgressBarRenderer.IsSupported)
                ProgressBarRenderer.DrawHorizontalBar(e.Graphics, e.ClipRectangle);

            rec.Height = rec.Height - 4;
            using (var brush = new SolidBrush(Color.FromArgb(255, 191, 0)))
            {
                e.Graphics.FillRectangle(brush, 2, 2, rec.Width, rec.Height);
            }
        }
    }
}
