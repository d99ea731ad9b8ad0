/*
 * Builds a per-frame table of marker temperatures from an image source's marker data series and
 * exports it to CSV. A background task rebuilds the shared row list under a lock, and a version
 * counter lets only the newest load reattach the view. The load runs when the view model is
 * created, when the interval selection changes and on the refresh command. Export takes the same
 * lock, so it never reads the list while a rebuild is filling it. DataRow and DataSubRow hold one
 * time step and its per-marker values, and CSVExporter turns those rows into semicolon-separated
 * text with calibration-range flags.
 */
using Selmetra.Controls.IrAnalysis.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Data;
using SciChart.Charting.Model.DataSeries;
using System.Windows.Input;
using System.Windows.Forms;
using Selmetra.Controls.IrAnalysis.Mvvm;
using Selmetra.Thermography.IRAccess.Language;
using System.IO;
using Selmetra.Controls.IrAnalysis.Models.Markers;
using SciChart.Charting.Common.Extensions;

namespace Selmetra.Controls.IrAnalysis.ViewModels
{
    public class MarkerInfoViewModel : PropertyChangedBase
    {
        /// <summary>
        /// This is set only when the source is an IsiImageSource and stays null otherwise, which is
        /// what IsIS3File tests.
        /// </summary>
        private IsiImageSource _imageSource;
        private MarkerDataInterval _dataInterval;
        private double _maxCalibrationRange;
        private double _minCalibrationRange;
        /// <summary>
        /// This lock serialises the background rebuild of Collection with the CSV export, so
        /// neither sees a half-cleared list.
        /// </summary>
        private readonly object _collectionLock = new object();
        /// <summary>
        /// Counts the loads that have started; only the continuation whose captured number still
        /// matches reattaches the view.
        /// </summary>
        private int _loadVersion;
        public CollectionViewSource ViewSource { get; set; }
        public IList<DataRow> Collection { get; set; }

        public MarkerInfoViewModel(IrImageSource imageSource)
        {
            if (imageSource is IsiImageSource)
            {
                _imageSource = (IsiImageSource)imageSource;
            }
            // Wraps the source's markers in view models once; ToList fixes this set for the life
            // of the view model.
            Markers = imageSource.Markers.Select(x => new MarkerViewModel(x)).ToList();

            ToggleMarkers = new RelayCommand(param => this.ExecuteToggleMarkers(param));
            OpenSaveFileDialog = new RelayCommand(param => this.ExecuteOpenSaveFileDialog());
            RefreshTable = new RelayCommand(param => this.ExecuteRefreshTable());          

            MarkerDataIntervals = imageSource.MarkerDataIntervals;

            // _dataInterval already starts null, so this goes through the setter without change
            // and starts no load before Collection and ViewSource exist.
            MarkerDataInterval = null;

            Collection = new List<DataRow>();
            ViewSource = new CollectionViewSource();
            ViewSource.Source = Collection;

            MaxCalibrationRange = imageSource.MaxCalibrationRange;
            MinCalibrationRange = imageSource.MinCalibrationRange;

            // The first load starts only after the collection, the view source and the calibration
            // range are all in place.
            SetDataAsync();
        }

        public MarkerDataInterval MarkerDataInterval
        {
            get
            {
                return _dataInterval;
            }
            set
            {
                if (_dataInterval != value)
                {
                    _dataInterval = value;
                    // Any change of interval rebuilds the table, because the interval decides
                    // whether rows that go back in time are kept.
                    SetDataAsync();
                    RaisePropertyChanged("DataInterval");
                }
            }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    RaisePropertyChanged("IsLoading");
                }
            }
        }

        private bool IsIS3File
        {
            get
            {
                return _imageSource != null;
            }
        }

        public double MaxCalibrationRange
        {
            get
            {
                return _maxCalibrationRange;
            }
            set
            {
                if (_maxCalibrationRange != value)
                {
                    _maxCalibrationRange = value;
                    RaisePropertyChanged("MaxCalibrationRange");
                }
            }
        }

        public double MinCalibrationRange
        {
            get
            {
                return _minCalibrationRange;
            }
            set
            {
                if (_minCalibrationRange != value)
                {
                    _minCalibrationRange = value;
                    RaisePropertyChanged("MinCalibrationRange");
                }
            }
        }

        /// <summary>
        /// This must be called from the UI thread, because the continuation is scheduled on the
        /// captured synchronization context. Example: load 1 gets version 1, then load 2 gets
        /// version 2. The lock makes the two rebuilds run one after another. When load 1's
        /// continuation runs, 1 != 2, so it leaves the view detached and IsLoading true. Load 2's
        /// continuation then attaches the view and clears IsLoading.
        /// </summary>
        private void SetDataAsync()
        {
            IsLoading = true;

            // Detaching the view keeps the UI from enumerating Collection while the worker clears
            // and refills it.
            ViewSource.Source = null;
            int version = ++_loadVersion;

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                lock (_collectionLock)
                {
                    Collection.Clear();
                    SetData();
                }
            }).ContinueWith((t) => 
            {
                if (version == _loadVersion)
                {
                    ViewSource.Source = Collection;
                    IsLoading = false;
                }
            }, 
            System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Fills Collection with one DataRow per time step, using the single HotPointMarker's
        /// average series as the time axis. If there is no HotPointMarker the table stays empty,
        /// and if there is more than one, SingleOrDefault throws.
        /// </summary>
        private void SetData()
        {          
            var markers = Markers.Select(x => x.Marker);
            // The keys are the marker models, used to map each marker back to its view model in
            // the sub-rows; duplicate markers would make ToDictionary throw.
            var markerDictionary = Markers.ToDictionary(x => x.Marker, x => x);

            var superMarker = markers.SingleOrDefault(m => m is HotPointMarker);
            if (superMarker == null)
            {
                return;
            }

            DateTime now = DateTime.Now;

            int index = 0;
  
            // For an IsiImageSource the row count is the current frame index; otherwise it is the
            // position of the sample nearest the current time.
            if (IsIS3File)
            {
                index = _imageSource.CurrentFrameIndex;
            }
            else
            {
                index = superMarker.AvgTemperaturesData.FindIndex(now, SearchMode.Nearest);
            }

            // Index is exclusive: with index 3, rows are built for the reference times at
            // positions 0, 1 and 2.
            for (int i = 0; i < index; i++)
            {
                var time = superMarker.AvgTemperaturesData.XValues[i];

                List<DataSubRow> subRows = new List<DataSubRow>();
                foreach (var marker in markers)
                {
                    double? maxValue = null;
                    double? minValue = null;
                    double? stdDevValue = null;

                    // A PointMarker contributes only an average, so its max, min and standard
                    // deviation stay null.
                    if (!(marker is PointMarker))
                    {
                        // Values are taken only at exactly the same time stamp; a series without
                        // that time leaves the value null, which exports as an empty cell.
                        int maxIndex = marker.MaxTemperaturesData.FindIndex(time, SearchMode.Exact);
                        if (maxIndex > -1)
                        {
                            maxValue = marker.MaxTemperaturesData.YValues[maxIndex];
                        }

                        int minIndex = marker.MinTemperaturesData.FindIndex(time, SearchMode.Exact);
                        if (minIndex > -1)
                        {
                            minValue = marker.MinTemperaturesData.YValues[minIndex];
                        }

                        int stdDevIndex = marker.StandardDeviationsData.FindIndex(time, SearchMode.Exact);
                        if (stdDevIndex > -1)
                        {
                            stdDevValue = marker.StandardDeviationsData.YValues[stdDevIndex];
                        }
                    }

                    double? avgValue = null;
                    int avgIndex = marker.AvgTemperaturesData.FindIndex(time, SearchMode.Exact);
                    if (avgIndex > -1)
                    {
                        avgValue = marker.AvgTemperaturesData.YValues[avgIndex];
                    }

                    subRows.Add(new DataSubRow(markerDictionary[marker], maxValue, minValue, avgValue, stdDevValue));
                }

                if (subRows.Any())
                {
                    // A time step is kept only if at least one marker has an average at that exact
                    // time.
                    if (subRows.Any(sr => sr.Avg.HasValue))
                    {
                        // For an IsiImageSource, a row is also skipped once i reaches the length
                        // of CurrentIndexList.
                        if (!IsIS3File || i < _imageSource.CurrentIndexList.Count)
                        {
                            DataRow row = new DataRow(time, subRows);
                            // When an interval other than AllFrames is selected, a row is added
                            // only if its time is not earlier than the last added row. Example:
                            // after 10:00:02, a row at 10:00:01 is dropped and a row at 10:00:03
                            // is kept.
                            if (Collection.Count == 0 || MarkerDataInterval == null || MarkerDataInterval.Type == MarkerDataIntervalType.AllFrames)
                            {                                    
                                Collection.Add(row);
                            }
                            else
                            {
                                if (Collection.Last().Time <= time)
                                {                                               
                                    Collection.Add(row);
                                }
                            }
                        }
                    }
                }
            }
        }

        public IEnumerable<MarkerViewModel> Markers { get; private set; }

        public IEnumerable<MarkerDataInterval> MarkerDataIntervals { get; private set; }

        public ICommand ToggleMarkers { get; set; }
        private void ExecuteToggleMarkers(object param)
        {
            // The command parameter must be a bool; any other value makes this cast throw.
            var toggle = (bool)param;
            foreach (var item in Markers)
            {
                item.IsDisplayed = toggle;
            }
        }

        public ICommand RefreshTable { get; set; }
        private void ExecuteRefreshTable()
        {
            SetDataAsync();
        }

        public ICommand OpenSaveFileDialog { get; set; }
        private void ExecuteOpenSaveFileDialog()
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string newFileName = string.Empty;
            string fileName = string.Empty;
            int count = 0;
            // Picks the first free markers_NNNN.csv in the Personal folder. Example: if
            // markers_0000.csv and markers_0001.csv exist, markers_0002.csv is proposed.
            do
            {
                fileName = $"markers_{count.ToString("0000")}.csv";
                newFileName = Path.Combine(saveFileDialog.InitialDirectory, fileName);
                count++;
            } while (File.Exists(newFileName));

            saveFileDialog.FileName = newFileName;
            saveFileDialog.DefaultExt = "csv";
            saveFileDialog.Filter = LanguageLookup.GetString("FILESPEC_DESCRIPTION_COMMA_SEPARATED_CSV") + "|" + LanguageLookup.GetString("FILESPEC_FILTERSPEC_CSV");
            saveFileDialog.AddExtension = true;

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The export starts only when the user confirms the dialog; cancelling writes
                // nothing.
                this.ExecuteExportCSVAsync(saveFileDialog.FileName);                       
            }
        }

        /// <summary>
        /// Export runs on a worker thread while IsLoading shows progress; any exception is shown
        /// to the user.
        /// </summary>
        private void ExecuteExportCSVAsync(string filePath)
        {
            IsLoading = true;
            System.Threading.Tasks.Task.Factory.StartNew(() => ExecuteExportCSV(filePath)).ContinueWith((t) =>
            {
                IsLoading = false;
                if (t.IsFaulted)
                {
                    MessageBox.Show(t.Exception.GetBaseException().Message);
                }
            },
            System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Runs on a worker thread and holds the lock so that the export cannot overlap a rebuild;
        /// it writes whatever Collection holds at that moment.
        /// </summary>
        private void ExecuteExportCSV(string filePath)
        {
            lock (_collectionLock)
            {
                CSVExporter temperaturesFileCreator = new CSVExporter(Collection, ";", MaxCalibrationRange, MinCalibrationRange);
                temperaturesFileCreator.WriteCSVFile(filePath);
            }
        }
    }

    /// <summary>
    /// One table row: a time stamp and one sub-row per marker, in the order of Markers.
    /// </summary>
    public class DataRow
    {
        public DataRow(DateTime time, IList<DataSubRow> markers)
        {
            Time = time;
            Markers = markers;
        }

        public DateTime Time { get; private set; }

        public IList<DataSubRow> Markers { get; set; }
    }

    /// <summary>
    /// Values for one marker at one time; a null value means no sample at exactly that time.
    /// </summary>
    public class DataSubRow
    {
        public DataSubRow(MarkerViewModel marker, double? max, double? min, double? avg, double? stDev)
        {
            Source = marker;
            Max = max;
            Min = min;
            Avg = avg;
            StdDev = stDev;
        }

        public MarkerViewModel Source { get; private set; }

        public double? Max { get; private set; }

        public double? Min { get; private set; }

        public double? Avg { get; private set; }

        public double? StdDev { get; private set; }
    }

    /// <summary>
    /// Builds the whole file in memory and writes it in one call. Content accumulates in
    /// _csvContent, and ExecuteExportCSV creates a new instance for each export.
    /// </summary>
    public class CSVExporter
    {
        private readonly StringBuilder _csvContent = new StringBuilder();
        private IEnumerable<DataRow> _data;
        private readonly string _delimiter;
        private readonly double _maxCalibrationRange;
        private readonly double _minCalibrationRange;

        public CSVExporter(IEnumerable<DataRow> data, string delimiter, double maxCalibrationRange, double minCalibrationRange)
        {
            _data = data;
            _delimiter = delimiter;
            _maxCalibrationRange = maxCalibrationRange;
            _minCalibrationRange = minCalibrationRange;
        }

        /// <summary>
        /// Spaces are removed, every delimiter inside the value is wrapped in quotes (with ";", a;b
        /// becomes a";"b), and a delimiter is appended after the cell.
        /// </summary>
        private void AddValue(string value)
        {
            // remove unit of measurement extra space
            value = value.Replace(" ", string.Empty);

            _csvContent.Append(value.Replace(_delimiter, $"\"{_delimiter}\""));
            _csvContent.Append(_delimiter);
        }

        /// <summary>
        /// Appends a raw character with no delimiter, so the byte-order mark sits directly before
        /// the first header cell.
        /// </summary>
        private void AddValue(char c)
        {
            _csvContent.Append(c);
        }

        /// <summary>
        /// Removes the single trailing character, which is the delimiter added by the last
        /// AddValue; this relies on a one-character delimiter.
        /// </summary>
        private void AddLineBreak()
        { 
            // delete the last delimiter
            _csvContent.Remove(_csvContent.Length - 1, 1);
            _csvContent.AppendLine();
        }

        public void WriteCSVFile(String filePath)
        {
            // U+FEFF at the start is encoded by File.WriteAllText as a UTF-8 byte-order mark.
            AddValue('\uFEFF');
            AddValue(LanguageLookup.GetString("DATE"));
            AddValue(LanguageLookup.GetString("HEADER_TIME"));
            AddValue(LanguageLookup.GetString("HEADER_MARKERS"));
            AddValue(LanguageLookup.GetString("HEADER_MAX"));
            AddValue(LanguageLookup.GetString("HEADER_MIN"));
            AddValue(LanguageLookup.GetString("HEADER_AVG"));
            AddValue(LanguageLookup.GetString("HEADER_STDEV"));
            AddLineBreak();

            foreach (var row in _data)
            {
                if (row != null)
                {                    
                    // Each marker becomes its own line, and the row's date and time are repeated
                    // on every line.
                    foreach (var subRow in row.Markers)
                    {                        
                        AddValue(row.Time.Date.ToShortDateString());
                        AddValue(row.Time.TimeOfDay.ToString());                        
                        AddValue(subRow.Source.Marker.Name);
                        AddValue(FormatTemperatureData(subRow.Max));
                        AddValue(FormatTemperatureData(subRow.Min));
                        AddValue(FormatTemperatureData(subRow.Avg));
                        AddValue(FormatTemperatureData(subRow.StdDev));
                        AddLineBreak();
                    }
                }
            }

            File.WriteAllText(filePath, _csvContent.ToString());
        }

        /// <summary>
        /// Null gives an empty cell. Otherwise the value is formatted with one decimal in the
        /// current culture and prefixed with "~" when it lies outside the calibration range.
        /// Example: with a range of 0 to 100, 25 becomes "25.0" and 123.456 becomes "~123.5".
        /// </summary>
        private string FormatTemperatureData(double? temperature)
        {
            string temperatureFormatSpecifier = string.Empty;
            var cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
            if (temperature.HasValue)
            {
                if (temperature.Value < _minCalibrationRange || temperature.Value > _maxCalibrationRange)
                {
                    temperatureFormatSpecifier = "~";
                }
                temperatureFormatSpecifier += temperature.Value.ToString("F1", cultureInfo);
            }

            return temperatureFormatSpecifier;
        }
    }
}
