using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// The analysis tab of the editors: palette (colour scheme, maximum and minimum of the range,
    /// rescale to the image's own range), emissivity and transmission, showing the markers, and the
    /// colour alarm or isotherm (when EnableColorAlarm). Every edit goes straight to the interfaces
    /// set (an image, or the proxies that hand it to all open images); the image control and palette
    /// scale are redrawn.
    /// </summary>
    public class ImageAnalysisCtrl : UserControl
    {
        private readonly ComboBox schemeBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, FormattingEnabled = true };
        private readonly NumericUpDown maxBox = NewNumber(-1000, 10000, 1), minBox = NewNumber(-1000, 10000, 1);
        private readonly Button rescaleButton = new Button { AutoSize = true };
        private readonly NumericUpDown emissivityBox = NewNumber(0.01m, 1m, 2), transmissionBox = NewNumber(0.01m, 1m, 2);
        private readonly ComboBox materialBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckBox showMarkersBox = new CheckBox { AutoSize = true };
        private readonly ComboBox alarmModeBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, FormattingEnabled = true };
        private readonly EnumComboBox alarmRangeBox = new EnumComboBox();
        private readonly NumericUpDown alarmLowBox = NewNumber(-1000, 10000, 1), alarmHighBox = NewNumber(-1000, 10000, 1);
        private readonly GroupBox paletteGroup = new GroupBox(), emissivityGroup = new GroupBox(), markersGroup = new GroupBox(), alarmGroup = new GroupBox();

        private ISimplePalette paletteInterface;
        private IEmissivity emissivityInterface;
        private IMarkers markersInterface;
        private TemperatureUnit temperatureUnit = TemperatureUnit.Celsius;
        private bool enableColorAlarm = true;
        private bool showMarkers;
        private bool filling;

        public ImageAnalysisCtrl()
        {
            FlowLayoutPanel groups = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            Controls.Add(groups);

            paletteGroup.Text = Phrase("PALETTE", "Palette");
            Arrange(paletteGroup, Row(Phrase("COLOR", "Color"), schemeBox), Row(Phrase("MAX", "Max"), maxBox), Row(Phrase("MIN", "Min"), minBox), Row(string.Empty, rescaleButton));
            rescaleButton.Text = Phrase("AUTO", "Auto");
            emissivityGroup.Text = Phrase("EMISSIVITY", "Emissivity");
            Arrange(emissivityGroup, Row(Phrase("EMISSIVITY", "Emissivity"), emissivityBox), Row(string.Empty, materialBox), Row(Phrase("TRANSMISSION", "Transmission"), transmissionBox));
            markersGroup.Text = Phrase("MARKERS", "Markers");
            showMarkersBox.Text = Phrase("MARKERS", "Markers");
            Arrange(markersGroup, Row(string.Empty, showMarkersBox));
            alarmGroup.Text = Phrase("COLOR_ALARM", "Color Alarm");
            Arrange(alarmGroup, Row(string.Empty, alarmModeBox), Row(string.Empty, alarmRangeBox), Row(Phrase("MIN", "Min"), alarmLowBox), Row(Phrase("MAX", "Max"), alarmHighBox));
            groups.Controls.AddRange(new Control[] { paletteGroup, emissivityGroup, markersGroup, alarmGroup });

            materialBox.Items.AddRange(Emissivity.Materials.Cast<object>().ToArray());
            alarmModeBox.Items.AddRange(new object[] { ColorAlarmMode.Disabled, ColorAlarmMode.Isotherm, ColorAlarmMode.ColorAlarm });
            alarmModeBox.Format += delegate (object sender, ListControlConvertEventArgs e) { e.Value = Phrase(e.ListItem.ToString().ToUpperInvariant(), e.ListItem.ToString()); };
            alarmRangeBox.EnumeratedType = typeof(ColorAlarmRangeSelection);
            schemeBox.Format += SchemeTitle;

            schemeBox.SelectedIndexChanged += delegate { Edit(() => { RadiometricPalette.ColorScheme = ((KeyValuePair<int, PaletteColorScheme>)schemeBox.SelectedItem).Value; }); };
            maxBox.ValueChanged += delegate { Edit(SetRange); };
            minBox.ValueChanged += delegate { Edit(SetRange); };
            rescaleButton.Click += delegate { Edit(Rescale); };
            emissivityBox.ValueChanged += delegate { Edit(() => { emissivityInterface.Emissivity.Value = emissivityBox.Value; }); };
            materialBox.SelectedIndexChanged += delegate { Edit(PickMaterial); };
            transmissionBox.ValueChanged += delegate { Edit(() => { emissivityInterface.Transmission.Value = transmissionBox.Value; }); };
            showMarkersBox.CheckedChanged += delegate { if (!filling) ShowMarkers = showMarkersBox.Checked; };
            alarmModeBox.SelectedIndexChanged += delegate { Edit(() => { Alarm.AlarmMode = (ColorAlarmMode)alarmModeBox.SelectedItem; }); };
            alarmRangeBox.SelectedValueChanged += delegate { Edit(() => { Alarm.AlarmRange = (ColorAlarmRangeSelection)alarmRangeBox.SelectedValue; }); };
            alarmLowBox.ValueChanged += delegate { Edit(SetAlarmThresholds); };
            alarmHighBox.ValueChanged += delegate { Edit(SetAlarmThresholds); };
            Fill();
        }

        #region Layout helpers
        private static NumericUpDown NewNumber(decimal min, decimal max, int decimals)
        {
            return new NumericUpDown { Minimum = min, Maximum = max, DecimalPlaces = decimals, Increment = decimals == 2 ? 0.01m : 1m, Width = 90 };
        }

        private static string Phrase(string id, string english)
        {
            return LanguageLookup.GetString(id) ?? english;
        }

        private static Control[] Row(string label, Control control)
        {
            return new Control[] { new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, control };
        }

        private static void Arrange(GroupBox group, params Control[][] rows)
        {
            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Top };
            foreach (Control[] row in rows)
            {
                table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                table.Controls.AddRange(row);
            }
            group.Controls.Add(table);
            group.AutoSize = true;
            group.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            group.MinimumSize = new Size(240, 0);
        }
        #endregion

        #region Interfaces
        /// <summary>The palette edited (a radiometric palette gets the range, scheme and alarm parts).</summary>
        public ISimplePalette PaletteInterface
        {
            get { return paletteInterface; }
            set
            {
                if (RadiometricPalette != null && RadiometricPalette.Palette != null)
                    RadiometricPalette.Palette.PaletteChanged -= PaletteChanged;
                paletteInterface = value;
                // Changes made elsewhere (dragging the palette scale) show here too.
                if (RadiometricPalette != null && RadiometricPalette.Palette != null)
                    RadiometricPalette.Palette.PaletteChanged += PaletteChanged;
                Fill();
            }
        }

        private void PaletteChanged(object sender, PaletteChangedHint hint)
        {
            if (filling)
                return;
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)Fill);
            else
                Fill();
        }

        public IEmissivity EmissivityInterface
        {
            get { return emissivityInterface; }
            set { emissivityInterface = value; Fill(); }
        }

        public IMarkers MarkersInterface
        {
            get { return markersInterface; }
            set
            {
                markersInterface = value;
                if (value != null)
                    showMarkers = value.ShowMarkers;
                Fill();
            }
        }

        public IFusion Fusion { get; set; }
        /// <summary>Redrawn after each edit.</summary>
        public IsiImageCtrl IsiImageCtrl { get; set; }
        /// <summary>Redrawn after each edit.</summary>
        public PaletteScaleCtrl PaletteScaleCtrl { get; set; }

        public TemperatureUnit TemperatureUnit
        {
            get { return temperatureUnit; }
            set { temperatureUnit = value; Fill(); }
        }

        /// <summary>Whether the colour alarm part is offered.</summary>
        public bool EnableColorAlarm
        {
            get { return enableColorAlarm; }
            set { enableColorAlarm = value; Fill(); }
        }

        /// <summary>Keeps the rescale button usable while the palette span is fixed.</summary>
        public bool RescaleLevelSpanButton_FullTimeAutoEnabled { get; set; }

        /// <summary>Whether the markers are shown (handed to the markers interface).</summary>
        public bool ShowMarkers
        {
            get { return showMarkers; }
            set
            {
                showMarkers = value;
                if (markersInterface != null && markersInterface.ShowMarkers != value)
                    markersInterface.ShowMarkers = value;
                filling = true;
                showMarkersBox.Checked = value;
                filling = false;
                Redraw();
            }
        }

        private IRadiometricPalette RadiometricPalette
        {
            get { return paletteInterface as IRadiometricPalette; }
        }

        private TemperatureAlarm Alarm
        {
            get { return RadiometricPalette != null && RadiometricPalette.Palette != null ? RadiometricPalette.Palette.ColorAlarm : null; }
        }

        private bool ShowsTemperatures
        {
            get { return temperatureUnit != TemperatureUnit.UltraContrast && RadiometricPalette != null && RadiometricPalette.Palette != null && !RadiometricPalette.UltraContrastRequired; }
        }
        #endregion

        #region Edits
        private void Edit(Action edit)
        {
            if (filling)
                return;
            edit();
            Fill();
            Redraw();
        }

        private void Redraw()
        {
            if (IsiImageCtrl != null)
                IsiImageCtrl.Invalidate();
            if (PaletteScaleCtrl != null)
                PaletteScaleCtrl.Invalidate();
        }

        private void SetRange()
        {
            decimal max = Math.Max(maxBox.Value, minBox.Value + 0.1m);
            RadiometricPalette.Palette.Range.SetMinMaxValues(temperatureUnit, (double)minBox.Value, (double)max);
        }

        /// <summary>The range goes back to the image's own temperatures.</summary>
        private void Rescale()
        {
            TemperatureRange auto = RadiometricPalette.AutoScaleRange;
            if (auto != null)
                RadiometricPalette.Palette.Range.SetMinMaxValues(auto);
        }

        /// <summary>A material "name (0.95)" sets the emissivity it names.</summary>
        private void PickMaterial()
        {
            string text = materialBox.SelectedItem as string;
            int open = text != null ? text.LastIndexOf('(') : -1, close = text != null ? text.LastIndexOf(')') : -1;
            if (open >= 0 && close > open && decimal.TryParse(text.Substring(open + 1, close - open - 1), NumberStyles.Number, CultureInfo.CurrentCulture, out decimal value))
                emissivityInterface.Emissivity.Value = Math.Max(emissivityBox.Minimum, Math.Min(emissivityBox.Maximum, value));
        }

        private void SetAlarmThresholds()
        {
            Alarm.ThresholdValues.SetMinMaxValues(temperatureUnit, (double)alarmLowBox.Value, (double)Math.Max(alarmLowBox.Value, alarmHighBox.Value));
        }
        #endregion

        /// <summary>Shows the interfaces' current values; parts the image lacks are disabled.</summary>
        private void Fill()
        {
            filling = true;
            try
            {
                IRadiometricPalette palette = RadiometricPalette;
                bool temperatures = ShowsTemperatures;
                paletteGroup.Enabled = palette != null && palette.Palette != null;
                schemeBox.Items.Clear();
                if (palette != null && palette.AllowedColorSchemes != null)
                {
                    foreach (KeyValuePair<int, PaletteColorScheme> scheme in palette.AllowedColorSchemes)
                        schemeBox.Items.Add(scheme);
                    schemeBox.SelectedIndex = palette.AllowedColorSchemes.Keys.ToList().IndexOf(palette.ColorScheme.key);
                }
                maxBox.Enabled = minBox.Enabled = temperatures;
                rescaleButton.Enabled = temperatures && (RescaleLevelSpanButton_FullTimeAutoEnabled || !palette.IsFixedImage);
                if (temperatures && palette.Palette.Range != null)
                {
                    SetNumber(maxBox, palette.Palette.Range.Max.GetAs(temperatureUnit));
                    SetNumber(minBox, palette.Palette.Range.Min.GetAs(temperatureUnit));
                }

                emissivityGroup.Enabled = emissivityInterface != null && emissivityInterface.Emissivity != null;
                if (emissivityGroup.Enabled)
                {
                    SetNumber(emissivityBox, (double)emissivityInterface.Emissivity.Value);
                    Transmission transmission = emissivityInterface.Transmission;
                    transmissionBox.Enabled = transmission != null && transmission.Supported;
                    if (transmissionBox.Enabled)
                        SetNumber(transmissionBox, (double)transmission.Value);
                }

                markersGroup.Enabled = markersInterface != null;
                showMarkersBox.Checked = showMarkers;

                TemperatureAlarm alarm = Alarm;
                alarmGroup.Visible = enableColorAlarm;
                alarmGroup.Enabled = enableColorAlarm && temperatures && alarm != null;
                if (alarmGroup.Enabled)
                {
                    alarmModeBox.SelectedItem = alarm.AlarmMode;
                    alarmRangeBox.SelectedValue = alarm.AlarmRange;
                    if (alarm.MinThreshold != null)
                        SetNumber(alarmLowBox, alarm.MinThreshold.GetAs(temperatureUnit));
                    if (alarm.MaxThreshold != null)
                        SetNumber(alarmHighBox, alarm.MaxThreshold.GetAs(temperatureUnit));
                }
            }
            finally
            {
                filling = false;
            }
        }

        private void SchemeTitle(object sender, ListControlConvertEventArgs e)
        {
            if (e.ListItem is KeyValuePair<int, PaletteColorScheme>)
                e.Value = ((KeyValuePair<int, PaletteColorScheme>)e.ListItem).Value.title;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                PaletteInterface = null;
            base.Dispose(disposing);
        }

        private static void SetNumber(NumericUpDown box, double value)
        {
            box.Value = Math.Max(box.Minimum, Math.Min(box.Maximum, (decimal)Math.Round(value, box.DecimalPlaces)));
        }
    }
}
