using System;
using System.Drawing;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.Utils;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// The marker properties dialog: the marker's name, colour and what its label shows (name; the
    /// temperature of a point; minimum, maximum and average of a shape). OK writes them to the marker.
    /// Help opens the topic set once by the application.
    /// </summary>
    public partial class MarkerProperties : Form
    {
        public static string HelpTopic { get; private set; }
        public static string HelpFileName { get; private set; }

        public static void SetHelpTopicAndFileName(string helpTopic, string helpFileName)
        {
            HelpTopic = helpTopic;
            HelpFileName = helpFileName;
        }

        private readonly Marker marker;
        private readonly TextBox nameBox = new TextBox();
        private readonly Button colorButton = new Button();
        private readonly CheckBox showName = new CheckBox();
        private readonly CheckBox showTemperature = new CheckBox();
        private readonly CheckBox showMin = new CheckBox();
        private readonly CheckBox showMax = new CheckBox();
        private readonly CheckBox showAverage = new CheckBox();

        public MarkerProperties(Marker marker)
        {
            this.marker = marker;
            Text = LanguageLookup.GetString("EDIT_MARKER_PROPERTIES") ?? "Marker Properties";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 230);

            int y = 12;
            AddRow(new Label { Text = LanguageLookup.GetString("NAME") ?? "Name" }, nameBox, ref y);
            AddRow(new Label { Text = LanguageLookup.GetString("COLOR") ?? "Color" }, colorButton, ref y);
            nameBox.Text = marker.Name;
            colorButton.BackColor = marker.Color;
            colorButton.Click += delegate
            {
                using (ColorDialog dialog = new ColorDialog { Color = colorButton.BackColor })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        colorButton.BackColor = dialog.Color;
                }
            };
            AddCheck(showName, LanguageLookup.GetString("NAME") ?? "Name", marker.DisplayNameOnLabel, ref y);
            MarkerPoint point = marker as MarkerPoint;
            if (point != null)
                AddCheck(showTemperature, LanguageLookup.GetString("TEMPERATURE") ?? "Temperature", point.DisplayTemperatureOnLabel, ref y);
            MarkerShape shape = marker as MarkerShape;
            if (shape != null)
            {
                AddCheck(showMin, LanguageLookup.GetString("MINIMUM") ?? "Minimum", shape.DisplayMinOnLabel, ref y);
                AddCheck(showMax, LanguageLookup.GetString("MAXIMUM") ?? "Maximum", shape.DisplayMaxOnLabel, ref y);
                AddCheck(showAverage, LanguageLookup.GetString("AVERAGE") ?? "Average", shape.DisplayAverageOnLabel, ref y);
            }

            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, Height = 36 };
            Button help = new Button { Text = LanguageLookup.GetString("HELP") ?? "Help" };
            Button cancel = new Button { Text = LanguageLookup.GetString("CANCEL") ?? "Cancel", DialogResult = DialogResult.Cancel };
            Button ok = new Button { Text = LanguageLookup.GetString("OK") ?? "OK", DialogResult = DialogResult.OK };
            help.Click += delegate
            {
                if (!string.IsNullOrEmpty(HelpFileName))
                    PDFHelp.ShowHelp(this, HelpFileName, HelpNavigator.Topic, HelpTopic);
            };
            ok.Click += delegate { Apply(); };
            buttons.Controls.AddRange(new Control[] { help, cancel, ok });
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void AddRow(Label label, Control control, ref int y)
        {
            label.SetBounds(12, y + 3, 80, 20);
            control.SetBounds(96, y, 190, 23);
            Controls.Add(label);
            Controls.Add(control);
            y += 30;
        }

        private void AddCheck(CheckBox box, string text, bool value, ref int y)
        {
            box.Text = text;
            box.Checked = value;
            box.SetBounds(96, y, 190, 22);
            Controls.Add(box);
            y += 24;
        }

        private void Apply()
        {
            marker.Name = nameBox.Text;
            marker.Color = colorButton.BackColor;
            marker.DisplayNameOnLabel = showName.Checked;
            MarkerPoint point = marker as MarkerPoint;
            if (point != null)
                point.DisplayTemperatureOnLabel = showTemperature.Checked;
            MarkerShape shape = marker as MarkerShape;
            if (shape != null)
            {
                shape.DisplayMinOnLabel = showMin.Checked;
                shape.DisplayMaxOnLabel = showMax.Checked;
                shape.DisplayAverageOnLabel = showAverage.Checked;
            }
        }
    }
}
