/*
 * Abstract base for markers, with selection, display and color dependency properties. Its data
 * comes from a DataContext that must be a MarkerViewModel, and changes to IsDisplayed are pushed
 * back to it. Two static members are shared by every marker: the IsSelecting mode flag and the
 * MarkerCanvas whose size bounds all dragging.
 */
using Selmetra.Controls.IrAnalysis.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Selmetra.Controls.IrAnalysis.Controls
{
    [TemplatePart(Name = "PART_Canvas", Type = typeof (Canvas))]
    public abstract class MarkerControl : Control
    {
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof (bool), typeof (MarkerControl), new PropertyMetadata(false));

        /// <summary>
        /// Static mode flag: while it is true, subclasses mark a marker selected on a left press.
        /// </summary>
        public static bool IsSelecting { get; set; }

        public static readonly DependencyProperty IsDisplayedProperty =
            DependencyProperty.Register("IsDisplayed", typeof (bool), typeof (MarkerControl),
                new PropertyMetadata(true));

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(MarkerControl),
                new PropertyMetadata(Colors.Transparent));

        /// <summary>
        /// One canvas for all markers, used for drag coordinates and limits.
        /// </summary>
        public static MarkerCanvasControl MarkerCanvas { get; set; }

        static MarkerControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (MarkerControl),
                new FrameworkPropertyMetadata(typeof (MarkerControl)));
        }

        /// <summary>
        /// Line markers pass two points, the start and end of the drawn line.
        /// </summary>
        public delegate void MarkerAddedEventHandler(object sender, params Point[] points);

        /// <summary>
        /// Throws instead of returning null, so callers can use the result directly.
        /// </summary>
        protected MarkerViewModel GetDataContext()
        {
            var vm = DataContext as MarkerViewModel;
            if (vm == null)
                throw new ArgumentException("DataContext");
            return vm;
        }

        public bool IsSelected
        {
            get
            {
                // A hidden marker always reads as not selected, even when the stored value is
                // true.
                return IsDisplayed && (bool)GetValue(IsSelectedProperty);
            }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsDisplayed
        {
            get { return (bool)GetValue(IsDisplayedProperty); }
            // The view model is updated first, so a wrong DataContext throws before the property
            // changes. Bindings that set the dependency property directly skip this update.
            set { GetDataContext().IsDisplayed = value; SetValue(IsDisplayedProperty, value); }
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
    }
}
