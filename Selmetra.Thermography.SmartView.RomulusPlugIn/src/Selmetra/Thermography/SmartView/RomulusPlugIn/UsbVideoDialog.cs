using System;
using System.Drawing;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.Language;
using Raylib.IO.USB.Romulus;

namespace Selmetra.Thermography.SmartView.RomulusPlugIn
{
    /// <summary>
    /// Remote display: shows the connected camera's screen, read over USB a few times a second.
    /// </summary>
    public class UsbVideoDialog : Form
    {
        private readonly PictureBox screen = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
        private readonly Timer timer = new Timer { Interval = 200 };

        public UsbVideoDialog()
        {
            Text = LanguageLookup.GetString("REMOTE_DISPLAY");
            ClientSize = new Size(320, 240);
            Controls.Add(screen);
            timer.Tick += (sender, e) => RefreshScreen();
            Shown += (sender, e) => { RefreshScreen(); timer.Start(); };
            FormClosed += (sender, e) => timer.Stop();
        }

        /// <summary>The camera whose screen is shown.</summary>
        public RomDevice Engine { get; set; }

        /// <summary>Reads the camera's screen once; a failed read keeps the last picture.</summary>
        public void RefreshScreen()
        {
            try
            {
                Bitmap frame = Engine != null ? Engine.ReadScreen() : null;
                if (frame != null)
                {
                    Image old = screen.Image;
                    screen.Image = frame;
                    if (old != null) old.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer.Dispose();
                if (screen.Image != null) screen.Image.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
