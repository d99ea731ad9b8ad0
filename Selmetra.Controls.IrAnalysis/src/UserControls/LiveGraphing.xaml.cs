/*
 * Wraps a SciChart surface that plots temperature against time and localizes its axis titles and
 * clear-graph menu item. Callers can switch the temperature axis between automatic and manual
 * range, read or move the manual bounds, shift the time window and reset the viewport. Manual mode
 * shows the temperature axis scrollbar for the user, while auto mode hides it.
 */
using Selmetra.Controls.IrAnalysis.Viewports;
using Selmetra.Thermography.IRAccess.Language;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using System;
using System.Windows.Controls;

namespace Selmetra.Controls.IrAnalysis.UserControls
{
    /// <summary>
    /// Interaction logic for LiveGraphing.xaml
    /// </summary>
    public partial class LiveGraphing : UserControl
    {
        public LiveGraphing()
        {
            InitializeComponent();
            SetLanguageContent();
        }

        private void SetLanguageContent()
        {
            xAxis.AxisTitle = LanguageLookup.GetString("TIME");
            yAxis.AxisTitle = LanguageLookup.GetString("TEMPERATURE");
            miClear.Header = LanguageLookup.GetString("CLEAR_GRAPH");
        }

        public void SetAutoTemperatureRange() 
        {
            sciChart.YAxis.AutoRange = AutoRange.Always;
            ((NumericAxis)sciChart.YAxis).Scrollbar.Visibility = System.Windows.Visibility.Collapsed;
        }

        public void SetManualTemperatureRange() 
        {
            sciChart.YAxis.AutoRange = AutoRange.Never;
            ((NumericAxis)sciChart.YAxis).Scrollbar.Visibility = System.Windows.Visibility.Visible;
        }

        public double GetManualMinTemperatureRange() 
        {
            return (double)sciChart.YAxis.VisibleRange.Min;
        }

        public double GetManualMaxTemperatureRange()
        {
            return (double)sciChart.YAxis.VisibleRange.Max;
        }

        public void SetManualMinTemperatureRange(double min) 
        {
            // A new minimum is ignored unless it stays below the current maximum, so the range
            // never inverts; for example, with a maximum of 40, a minimum of 45 is dropped.
            if(min < (double)sciChart.YAxis.VisibleRange.Max)
                sciChart.YAxis.VisibleRange.Min = min;
        }

        public void SetManualMaxTemperatureRange(double max)
        {
            // Mirrors the minimum check: a maximum at or below the current minimum is ignored.
            if (max > (double)sciChart.YAxis.VisibleRange.Min)
                sciChart.YAxis.VisibleRange.Max = max;
        }

        public void ResetVisibleRangeOnCalibrationChange() 
        {
            // Moves the time axis to a 10-second window that starts 10 seconds ahead of now.
            DateTime current = DateTime.Now;
            sciChart.XAxis.VisibleRange = new DateRange(current.AddSeconds(10), current.AddSeconds(20));
        }

        public void ResetGraph() 
        {
            sciChart.ViewportManager = new DefaultViewportManager();   
        }
    }
}
