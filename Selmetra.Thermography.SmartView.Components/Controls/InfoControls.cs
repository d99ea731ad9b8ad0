using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>Shared by the list controls: a two-or-more column details list that fills the control.</summary>
    internal static class InfoList
    {
        public static ListView Create(Control owner, params string[] columns)
        {
            ListView list = new ListView
            {
                View = View.Details,
                FullRowSelect = true,
                HeaderStyle = ColumnHeaderStyle.Nonclickable,
                Dock = DockStyle.Fill,
                HideSelection = false
            };
            foreach (string column in columns)
                list.Columns.Add(column, 120);
            owner.Controls.Add(list);
            return list;
        }

        public static string Phrase(string id, string english)
        {
            return LanguageLookup.GetString(id) ?? english;
        }

        /// <summary>Columns widened to their content once the rows are in.</summary>
        public static void Fit(ListView list)
        {
            foreach (ColumnHeader column in list.Columns)
                column.Width = -2;
        }
    }

    /// <summary>
    /// The image information tab: camera, lens, time, measurement settings and ranges of an image,
    /// in TemperatureUnit and MeasurementSystem, kept current as the image's information changes.
    /// </summary>
    public class ImageInfoCtrl : UserControl
    {
        private readonly ListView list;
        private IImageInfo imageInfo;
        private TemperatureUnit temperatureUnit = TemperatureUnit.Celsius;
        private MeasurementUnitSystem measurementSystem = MeasurementUnitSystem.SI;

        public ImageInfoCtrl()
        {
            list = InfoList.Create(this, InfoList.Phrase("NAME", "Name"), string.Empty);
        }

        public IImageInfo ImageInfo
        {
            get { return imageInfo; }
            set
            {
                if (imageInfo != null)
                    imageInfo.ImageInfoChanged -= InfoChanged;
                imageInfo = value;
                if (imageInfo != null)
                    imageInfo.ImageInfoChanged += InfoChanged;
                Fill();
            }
        }

        public TemperatureUnit TemperatureUnit
        {
            get { return temperatureUnit; }
            set { temperatureUnit = value; Fill(); }
        }

        public MeasurementUnitSystem MeasurementSystem
        {
            get { return measurementSystem; }
            set { measurementSystem = value; Fill(); }
        }

        private void InfoChanged(object sender, ImageInfoChangedEventArgs e)
        {
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)Fill);
            else
                Fill();
        }

        /// <summary>The rows shown for an image (those it has a value for).</summary>
        private List<KeyValuePair<string, string>> Rows()
        {
            List<KeyValuePair<string, string>> rows = new List<KeyValuePair<string, string>>();
            IImageInfo info = imageInfo;
            TemperatureUnit unit = temperatureUnit;
            Action<string, string, Func<string>> add = (id, english, value) =>
            {
                string text;
                try { text = value(); }
                catch (Exception) { text = null; }
                if (!string.IsNullOrEmpty(text))
                    rows.Add(new KeyValuePair<string, string>(InfoList.Phrase(id, english), text));
            };
            add("FILE_NAME", "File name", () => System.IO.Path.GetFileName(info.FileName));
            add("IMAGE_TIME", "Image time", () => info.ImageTime == DateTime.MinValue ? null : info.ImageTime.ToString(CultureInfo.CurrentCulture));
            add("CAMERA_MANUFACTURER", "Manufacturer", () => info.Manufacturer);
            add("CAMERA_MODEL", "Camera model", () => info.Model);
            add("CAMERA_SERIAL_NUMBER", "Camera serial number", () => info.CameraSerialNum);
            add("IR_SENSOR_SIZE", "IR sensor size", () => info.DisplayableIRSize.IsEmpty ? null : info.DisplayableIRSize.Width + " x " + info.DisplayableIRSize.Height);
            add("LENS_DESCRIPTION", "Lens", () => info.LensDescription);
            add("LENS_SERIAL_NUMBER", "Lens serial number", () => info.LensSerialNum);
            add("DSP_VERSION", "DSP version", () => info.DspVersion == null ? null : info.DspVersion.ToString());
            add("OCA_VERSION", "OCA version", () => info.OcaVersion == null ? null : info.OcaVersion.ToString());
            if (unit != TemperatureUnit.UltraContrast)
            {
                add("EMISSIVITY", "Emissivity", () => info.GetFormattedEmissivity());
                add("BACKGROUND_TEMPERATURE", "Background temperature", () => info.GetFormattedBackgroundTemp(unit));
                add("TRANSMISSION", "Transmission", () => info.Transmission != null && info.Transmission.Supported ? info.Transmission.ToString() : null);
                add("AVERAGE_TEMPERATURE", "Average temperature", () => info.GetFormattedAverageTemp(unit));
                add("IMAGE_RANGE", "Image range", () => info.GetFormattedTempRange(unit));
                add("CALIBRATION_RANGE", "Calibration range", () => info.GetFormattedCalRange(unit));
                add("RANGE", "Range", () => info.GetFormattedDisplayRange(unit));
            }
            int frame = RadiometricConstants.DEFAULT_SINGLE_FRAME_INDEX;
            add("AIR_TEMP_ADJUSTMENT", "Air temperature", () => info.GetAirTemperatureString());
            add("HUMIDITY_ADJUSTMENT", "Relative humidity", () => info.GetRelativeHumidityString());
            add("DISTANCE_TO_TARGET", "Distance to target", () => info.GetDistanceMeasurementValid(frame) ? info.GetDistanceMeasurementInMillimetersString(frame, measurementSystem) : null);
            add("COMPASS", "Compass", () => info.GetCompassReadingValid(frame) ? info.GetCompassBearingString(frame) : null);
            add("GPS", "GPS", () => info.GetGPSReadingValid(frame) ? info.GetGPSReadingString(frame) : null);
            add("SEVERITY", "Severity", () => info.Severity);
            return rows;
        }

        private void Fill()
        {
            list.BeginUpdate();
            list.Items.Clear();
            if (imageInfo != null)
            {
                foreach (KeyValuePair<string, string> row in Rows())
                    list.Items.Add(new ListViewItem(new[] { row.Key, row.Value }));
            }
            InfoList.Fit(list);
            list.EndUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && imageInfo != null)
                imageInfo.ImageInfoChanged -= InfoChanged;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The marker data tab: one row per marker of the image with its temperatures (a point's value;
    /// a shape's minimum, maximum, average and deviation) and emissivity, kept current as markers are
    /// added, moved or removed. With AllowMarkerChanges a double click opens the marker's properties.
    /// </summary>
    public class MarkerDataCtrl : UserControl
    {
        private readonly ListView list;
        private IMarkers markersInterface;
        private TemperatureUnit temperatureUnit = TemperatureUnit.Celsius;

        public MarkerDataCtrl()
        {
            list = InfoList.Create(this, InfoList.Phrase("NAME", "Name"), InfoList.Phrase("TEMPERATURE", "Temperature"),
                InfoList.Phrase("HEADER_MIN", "Min"), InfoList.Phrase("HEADER_MAX", "Max"), InfoList.Phrase("HEADER_AVG", "Avg"),
                InfoList.Phrase("HEADER_STDEV", "Stdev"), InfoList.Phrase("EMISSIVITY", "Emissivity"));
            list.DoubleClick += ListDoubleClick;
        }

        public bool AllowMarkerChanges { get; set; }

        public IMarkers MarkersInterface
        {
            get { return markersInterface; }
            set
            {
                if (markersInterface != null)
                {
                    markersInterface.MarkerAdded -= MarkersChanged;
                    markersInterface.MarkerModified -= MarkersChanged;
                    markersInterface.MarkerRemoved -= MarkersChanged;
                    markersInterface.ShowMarkersChanged -= MarkersChanged;
                }
                markersInterface = value;
                if (markersInterface != null)
                {
                    markersInterface.MarkerAdded += MarkersChanged;
                    markersInterface.MarkerModified += MarkersChanged;
                    markersInterface.MarkerRemoved += MarkersChanged;
                    markersInterface.ShowMarkersChanged += MarkersChanged;
                }
                Fill();
            }
        }

        public TemperatureUnit TemperatureUnit
        {
            get { return temperatureUnit; }
            set { temperatureUnit = value; Fill(); }
        }

        private void MarkersChanged(object sender, EventArgs e)
        {
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)Fill);
            else
                Fill();
        }

        /// <summary>Reads the markers' values again (after their statistics were worked out for another movie frame).</summary>
        public void ResetItems()
        {
            Fill();
        }

        private void Fill()
        {
            list.BeginUpdate();
            list.Items.Clear();
            List<Marker> markers = markersInterface != null ? markersInterface.Markers : null;
            if (markers != null)
            {
                TemperatureUnit unit = temperatureUnit;
                bool temperatures = unit != TemperatureUnit.UltraContrast;
                foreach (Marker marker in markers)
                {
                    if (!marker.Visible)
                        continue;
                    string[] cells = new string[7];
                    cells[0] = marker.Name;
                    IPointMarker point = marker as IPointMarker;
                    IShapeMarker shape = marker as IShapeMarker;
                    if (temperatures && point != null)
                        cells[1] = point.GetTemperatureDisplayString(unit, true);
                    if (temperatures && shape != null)
                    {
                        cells[2] = shape.GetMinTempDisplayString(unit, true);
                        cells[3] = shape.GetMaxTempDisplayString(unit, true);
                        cells[4] = shape.GetAvgTempDisplayString(unit, true);
                        cells[5] = shape.StdevDisplayString(unit);
                    }
                    cells[6] = point != null ? point.EmissivityDisplayString : shape != null ? shape.EmissivityDisplayString : null;
                    list.Items.Add(new ListViewItem(cells) { Tag = marker });
                }
            }
            InfoList.Fit(list);
            list.EndUpdate();
        }

        private void ListDoubleClick(object sender, EventArgs e)
        {
            if (!AllowMarkerChanges || list.SelectedItems.Count == 0)
                return;
            using (MarkerProperties properties = new MarkerProperties((Marker)list.SelectedItems[0].Tag))
                properties.ShowDialog(FindForm());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                MarkersInterface = null;
            base.Dispose(disposing);
        }
    }

    /// <summary>A text box over one text of the image's information (read and written through IImageInfo).</summary>
    public abstract class ImageInfoTextCtrl : UserControl
    {
        private readonly TextBox box = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, AcceptsReturn = true };
        private IImageInfo imageInfo;
        private bool filling;

        protected ImageInfoTextCtrl()
        {
            Controls.Add(box);
            box.TextChanged += delegate
            {
                if (!filling && imageInfo != null)
                    Value = box.Text;
            };
        }

        public IImageInfo ImageInfo
        {
            get { return imageInfo; }
            set
            {
                imageInfo = value;
                filling = true;
                box.Text = value != null ? Value ?? string.Empty : string.Empty;
                box.Enabled = value != null;
                filling = false;
            }
        }

        /// <summary>The text this box edits.</summary>
        protected abstract string Value { get; set; }
    }

    /// <summary>The image header text of an image.</summary>
    public class ImageHeaderCtrl : ImageInfoTextCtrl
    {
        protected override string Value
        {
            get { return ImageInfo.ImageHeader; }
            set { ImageInfo.ImageHeader = value; }
        }
    }

    /// <summary>The comments of an image.</summary>
    public class ImageCommentsCtrl : ImageInfoTextCtrl
    {
        protected override string Value
        {
            get { return ImageInfo.Comments; }
            set { ImageInfo.Comments = value; }
        }
    }
}
