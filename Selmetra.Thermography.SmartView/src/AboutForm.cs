using System;
using System.Drawing;
using System.Windows.Forms;

using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.Properties;

namespace Selmetra.Thermography.SmartView
{
    /// <summary>
    /// Help ▸ About: the program's title, version, copyright and company, with a link to the company website.
    /// </summary>
    public class AboutForm : Form
    {
        public AboutForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = LanguageLookup.GetString("ABOUT_PERCENT_1").Replace("%1", Settings.Default.AppTitle);
            ClientSize = new Size(400, 170);

            string version = LanguageLookup.GetString("VERSION_PERCENT_1")
                .Replace("%1", System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString());
            Label label = new Label
            {
                Text = Settings.Default.AppTitle + Environment.NewLine + version + Environment.NewLine
                     + Settings.Default.Copyright + " " + Settings.Default.CompanyName
            };
            label.SetBounds(12, 12, 376, 70);
            LinkLabel website = new LinkLabel { Text = Settings.Default.CompanyWebsite };
            website.SetBounds(12, 90, 376, 20);
            website.LinkClicked += delegate { System.Diagnostics.Process.Start(Settings.Default.CompanyWebsite); };
            Button ok = new Button { Text = LanguageLookup.GetString("OK"), DialogResult = DialogResult.OK };
            ok.SetBounds(313, 130, 75, 25);
            AcceptButton = ok;
            CancelButton = ok;
            Controls.Add(label);
            Controls.Add(website);
            Controls.Add(ok);
        }
    }
}
