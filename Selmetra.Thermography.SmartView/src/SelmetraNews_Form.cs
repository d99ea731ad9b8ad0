using System;
using System.Drawing;
using System.Windows.Forms;

using Selmetra.Thermography.SmartView.Properties;

namespace Selmetra.Thermography.SmartView
{
    /// <summary>
    /// The news window MainForm shows at start in its news period: it points the user at the company website.
    /// </summary>
    public class SelmetraNews_Form : Form
    {
        /// <summary>There is news to show only when a company website is set.</summary>
        public bool CanBeShown
        {
            get { return !String.IsNullOrEmpty(Settings.Default.CompanyWebsite); }
        }

        public SelmetraNews_Form()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = Settings.Default.CompanyName;
            ClientSize = new Size(360, 60);
            LinkLabel website = new LinkLabel { Text = Settings.Default.CompanyWebsite };
            website.SetBounds(12, 20, 336, 20);
            website.LinkClicked += delegate { System.Diagnostics.Process.Start(Settings.Default.CompanyWebsite); };
            Controls.Add(website);
        }
    }
}
