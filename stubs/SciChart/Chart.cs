// Stand-in for SciChart's WPF chart (surface, axes, ranges, renderable series, viewport manager base and
// the runtime licence call): plain WPF elements holding what the callers set and bind; nothing is drawn.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Services;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Axes")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.RenderableSeries")]

namespace SciChart.Data.Model
{
    public interface IRange
    {
        IComparable Min { get; set; }
        IComparable Max { get; set; }
        /// <summary>Both ends set, comparable and Min not above Max.</summary>
        bool IsDefined { get; }
    }

    public abstract class Range<T> : IRange where T : IComparable
    {
        protected Range(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public IComparable Min { get; set; }
        public IComparable Max { get; set; }

        public virtual bool IsDefined
        {
            get { return Min is T && Max is T && Min.CompareTo(Max) <= 0; }
        }
    }

    public class DateRange : Range<DateTime>
    {
        public DateRange(DateTime min, DateTime max) : base(min, max) { }
    }

    public class DoubleRange : Range<double>
    {
        public DoubleRange(double min, double max) : base(min, max) { }

        public override bool IsDefined
        {
            get { return base.IsDefined && !double.IsNaN((double)Min) && !double.IsNaN((double)Max); }
        }
    }
}

namespace SciChart.Charting.Services
{
    public class RenderPassInfo
    {
        public IRenderableSeries[] RenderableSeries { get; set; }
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }
    }

    public abstract class BaseRenderableSeries : FrameworkElement, IRenderableSeries
    {
        public static readonly DependencyProperty DataSeriesProperty = DependencyProperty.Register("DataSeries", typeof(IDataSeries), typeof(BaseRenderableSeries));
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Color), typeof(BaseRenderableSeries));
        public static new readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(BaseRenderableSeries), new PropertyMetadata(true));

        public IDataSeries DataSeries
        {
            get { return (IDataSeries)GetValue(DataSeriesProperty); }
            set { SetValue(DataSeriesProperty, value); }
        }

        public Color Stroke
        {
            get { return (Color)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public new bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        public double[] StrokeDashArray { get; set; }
    }

    public class FastLineRenderableSeries : BaseRenderableSeries
    {
    }

    public class FastBandRenderableSeries : BaseRenderableSeries
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Color), typeof(FastBandRenderableSeries));
        public static readonly DependencyProperty FillY1Property = DependencyProperty.Register("FillY1", typeof(Color), typeof(FastBandRenderableSeries));

        public Color Fill
        {
            get { return (Color)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public Color FillY1
        {
            get { return (Color)GetValue(FillY1Property); }
            set { SetValue(FillY1Property, value); }
        }
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    public enum AutoRange { Once, Always, Never }

    public interface IAxis
    {
        IRange VisibleRange { get; set; }
        AutoRange AutoRange { get; set; }
        ISciChartSurface ParentSurface { get; }
        IRange CalculateYRange(RenderPassInfo renderPassInfo);
    }

    public abstract class AxisBase : Control, IAxis
    {
        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register("VisibleRange", typeof(IRange), typeof(AxisBase));
        public static readonly DependencyProperty AutoRangeProperty = DependencyProperty.Register("AutoRange", typeof(AutoRange), typeof(AxisBase), new PropertyMetadata(AutoRange.Once));
        public static readonly DependencyProperty AxisTitleProperty = DependencyProperty.Register("AxisTitle", typeof(string), typeof(AxisBase));

        public IRange VisibleRange
        {
            get { return (IRange)GetValue(VisibleRangeProperty); }
            set { SetValue(VisibleRangeProperty, value); }
        }

        public AutoRange AutoRange
        {
            get { return (AutoRange)GetValue(AutoRangeProperty); }
            set { SetValue(AutoRangeProperty, value); }
        }

        public string AxisTitle
        {
            get { return (string)GetValue(AxisTitleProperty); }
            set { SetValue(AxisTitleProperty, value); }
        }

        public ISciChartSurface ParentSurface { get; internal set; }

        /// <summary>
        /// Range of the Y values (and Y1 values of two-valued series) of the series in the pass;
        /// null when they hold no values.
        /// </summary>
        public IRange CalculateYRange(RenderPassInfo renderPassInfo)
        {
            double min = double.MaxValue, max = double.MinValue;
            if (renderPassInfo != null && renderPassInfo.RenderableSeries != null)
            {
                foreach (IRenderableSeries series in renderPassInfo.RenderableSeries)
                {
                    if (series == null || series.DataSeries == null)
                        continue;
                    foreach (IList values in series.DataSeries.ValueLists)
                        foreach (object y in values)
                        {
                            double v = Convert.ToDouble(y);
                            if (double.IsNaN(v))
                                continue;
                            min = Math.Min(min, v);
                            max = Math.Max(max, v);
                        }
                }
            }
            return min <= max ? new DoubleRange(min, max) : null;
        }
    }

    public class NumericAxis : AxisBase
    {
        public SciChartScrollbar Scrollbar { get; set; }
    }

    public class DateTimeAxis : AxisBase
    {
    }
}

namespace SciChart.Charting.ViewportManagers
{
    public abstract class ViewportManagerBase
    {
        public virtual void OnVisibleRangeChanged(IAxis axis)
        {
        }

        public virtual void OnParentSurfaceRendered(SciChart.Charting.Visuals.ISciChartSurface sciChartSurface)
        {
        }

        protected abstract IRange OnCalculateNewXRange(IAxis xAxis);

        protected abstract IRange OnCalculateNewYRange(IAxis yAxis, RenderPassInfo renderPassInfo);
    }
}

namespace SciChart.Charting.Visuals
{
    public interface ISciChartSurface
    {
        IAxis XAxis { get; set; }
        IAxis YAxis { get; set; }
    }

    public class SciChartScrollbar : Control
    {
    }

    public class SciChartSurface : Control, ISciChartSurface
    {
        private IAxis _xAxis, _yAxis;

        public static readonly DependencyProperty RenderableSeriesProperty = DependencyProperty.Register("RenderableSeries",
            typeof(ObservableCollection<IRenderableSeries>), typeof(SciChartSurface));

        /// <summary>
        /// The runtime licence key the program sets; it is kept and unlocks nothing.
        /// </summary>
        public static string RuntimeLicenseKey { get; private set; }

        public static void SetRuntimeLicenseKey(string key)
        {
            RuntimeLicenseKey = key;
        }

        public IAxis XAxis
        {
            get { return _xAxis; }
            set { _xAxis = Attach(value); }
        }

        public IAxis YAxis
        {
            get { return _yAxis; }
            set { _yAxis = Attach(value); }
        }

        public ViewportManagerBase ViewportManager { get; set; }

        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get { return (ObservableCollection<IRenderableSeries>)GetValue(RenderableSeriesProperty); }
            set { SetValue(RenderableSeriesProperty, value); }
        }

        private IAxis Attach(IAxis axis)
        {
            AxisBase a = axis as AxisBase;
            if (a != null)
                a.ParentSurface = this;
            return axis;
        }
    }
}
