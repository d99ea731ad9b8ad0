/*
 * Shows a small borderless gray dialog holding one SelmetraProgressBar that follows a
 * BackgroundWorker's progress reports and closes itself once a report goes above 98 percent.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    public class PopUpFormProgressBar : Form
    {
        private IContainer components;
        private SelmetraProgressBar pBar;
        private BackgroundWorker _bw;

        public PopUpFormProgressBar()
        {
            InitializeComponent();
        }

        public PopUpFormProgressBar(BackgroundWorker bw) : this()
        {
            _bw = bw;
            // Without this subscription the dialog never closes on its own, so a caller that shows
            // it modally depends on the worker sending a final report such as 100.
            _bw.ProgressChanged += BwOnProgressChanged;
        }

        /* Close the pop up once the worker reports completion */
        private void BwOnProgressChanged(object sender, ProgressChangedEventArgs progressChangedEventArgs)
        {
            pBar.Value = progressChangedEventArgs.ProgressPercentage;
            if (pBar.Value > 98)
                Close();
        }

        private void InitializeComponent()
        {
            pBar = new SelmetraProgressBar();
            pBar.Size = new Size(400, 40);
            pBar.Location = new Point(20, 20);
            pBar.Minimum = 0;
            pBar.Maximum = 100;
            pBar.Value = 0;
            this.Controls.Add(pBar);

            components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Text = "";
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(440, 80);
            ShowIcon = false;
            ShowInTaskbar = false;
            ControlBox = false;
            this.BackColor = Color.FromArgb(120, 120, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
