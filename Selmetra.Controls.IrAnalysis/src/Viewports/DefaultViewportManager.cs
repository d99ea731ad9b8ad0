using SciChart.Charting.ViewportManagers;
using System;
using System.Collections.Generic;
using System.Linq;
using Selmetra.Controls.IrAnalysis.Models;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using SciChart.Charting.Services;
using Selmetra.Controls.IrAnalysis.ViewModels;

namespace Selmetra.Controls.IrAnalysis.Viewports
{
    /// <summary>
    /// Provides a default viewport implementation. The viewport scrolls along as new data arrives.
    /// </summary>
    public class DefaultViewportManager : ViewportManagerBase
    {
        /// <summary>
        /// Called when the visible range of an axis changes
        /// </summary>
        /// <param name="axis">The <see cref="IAxis" /> that is having it's VisibleRange changed</param>
        public override void OnVisibleRangeChanged(IAxis axis)
        {
        }

        /// <summary>
        /// This is the signal from the parent <see cref="ISciChartSurface" /> that it has finished rendering.
        /// </summary>
        /// <param name="sciChartSurface">The parent <see cref="ISciChartSurface" /></param>
        public override void OnParentSurfaceRendered(SciChart.Charting.Visuals.ISciChartSurface sciChartSurface)
        {
        }

        /// <summary>
        /// First-frame flags are per manager instance, so the initial range jump happens once per
        /// chart, not once per source change.
        /// </summary>
        private bool _isFirstStreamFrame = true;
        private bool _isFirstVideoFrame = true;
        /// <summary>
        /// Spacing in milliseconds between the last two X values, measured during Y range
        /// calculation and used to advance the X range.
        /// </summary>
        private int _xIncrement;
        private bool _isLastVideoFrame;
        /// <summary>
        /// Calculates a new XRange for an <see cref="IAxis" />, involving the current XRange and the data series attached to the axis renderableSeries
        /// </summary>
        /// <param name="xAxis">The X <see cref="IAxis" /> instance</param>
        /// <returns>
        /// A new <see cref="IRange" /> instance for the X Range
        /// </returns>
        protected override IRange OnCalculateNewXRange(IAxis xAxis)
        {
            // The parent surface's DataContext must be an IrViewModel, otherwise this cast throws.
            IrViewModel vm = (IrViewModel)((SciChart.Charting.Visuals.SciChartSurface)xAxis.ParentSurface).DataContext;

            // Reset every pass; it is set only when an IsiImageSource reports its last frame.
            _isLastVideoFrame = false;
            if (vm.ImageSource is PhantomImageSource || vm.ImageSource is StreamingImageSource)
            {
                if (_isFirstStreamFrame)
                {
                    _isFirstStreamFrame = false;
                    // Live sources start with a one-second window placed four seconds ahead of
                    // now, so incoming points first appear at the left edge.
                    return new DateRange(DateTime.Now.AddSeconds(4), DateTime.Now.AddSeconds(5));
                }
            }
            else
            {
                if (_isFirstVideoFrame)
                {
                    _isFirstVideoFrame = false;
                    // Played-back sources start with a 100 ms window ending at now.
                    return new DateRange(DateTime.Now.Subtract(TimeSpan.FromMilliseconds(100)), DateTime.Now);
                }
                else if (vm.ImageSource is IsiImageSource && ((IsiImageSource)vm.ImageSource).IsLastVideoFrame)
                {
                    _isLastVideoFrame = true;
                }
            }

            DateTime d = DateTime.Now;

            if (vm.ImageSource is PhantomImageSource || vm.ImageSource is StreamingImageSource)
            {
                // Live data grows the window by half the last sample spacing per pass; with 200 ms
                // spacing the max moves 100 ms.
                d = ((DateTime)xAxis.VisibleRange.Max).AddMilliseconds(_xIncrement / 2);
                return new DateRange((DateTime)xAxis.VisibleRange.Min, d);
            }
            else
            {
                if (vm.PlayChecked)
                {
                    if (_isLastVideoFrame)
                    {
                        // While playing, reaching the last frame snaps back to a 100 ms window
                        // ending at now.
                        return new DateRange(DateTime.Now.Subtract(TimeSpan.FromMilliseconds(100)), DateTime.Now);
                    }

                    // During playback the max advances by one full sample spacing, keeping the
                    // minimum fixed so the window widens.
                    d = ((DateTime)xAxis.VisibleRange.Max).AddMilliseconds(_xIncrement);

                    return new DateRange((DateTime)xAxis.VisibleRange.Min, d);
                }
                else
                {
                    if (_isLastVideoFrame)
                    { 
                        // When paused on the last frame the max advances by two sample spacings;
                        // this is zero when the last frame also zeroed the spacing.
                        d = ((DateTime)xAxis.VisibleRange.Max).AddMilliseconds(2 * _xIncrement);

                        return new DateRange((DateTime)xAxis.VisibleRange.Min, d);
                    }
                }
            }

            // Paused playback away from the last frame keeps the current range.
            return xAxis.VisibleRange;
        }

        protected override IRange OnCalculateNewYRange(IAxis yAxis, RenderPassInfo renderPassInfo)
        {
            // Only the first renderable series is sampled; its X values must be DateTime.
            System.Collections.IList xValues = renderPassInfo.RenderableSeries[0].DataSeries.XValues;

            // Fewer than two points gives no spacing, so the previous increment is kept.
            if (xValues.Count > 1)
            {
                DateTime lastTime = (DateTime)xValues[xValues.Count - 1];

                DateTime lastSecondTime = (DateTime)xValues[xValues.Count - 2];

                _xIncrement = (int)(lastTime - lastSecondTime).TotalMilliseconds;
                if (_isLastVideoFrame)
                {
                    // At the last video frame the increment is forced to zero so the X range stops
                    // advancing.
                    _xIncrement = 0;
                }
            }

            //if autoRange, calculate the new Y range on the data of attached series
            if (yAxis.AutoRange == AutoRange.Always)
            {
                var newYRange = yAxis.CalculateYRange(renderPassInfo);

                if (newYRange != null && newYRange.IsDefined)
                {
                    return newYRange;
                }
            }

            //return the current visible YRange
            return yAxis.VisibleRange;
        }
    }
}
