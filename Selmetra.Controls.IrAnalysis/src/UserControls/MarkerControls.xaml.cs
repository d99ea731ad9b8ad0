using Selmetra.Controls.IrAnalysis.Controls;
using Selmetra.Controls.IrAnalysis.Mvvm;
using Selmetra.Thermography.IRAccess.Language;
using System.Windows;
using System.Windows.Controls;

namespace Selmetra.Controls.IrAnalysis.UserControls
{
    /// <summary>
    /// This user control provides the user the ability to interact with MarkerCanvas and its markers.  It provides options to create new markers
    /// and allows the user to move markers around and modify their properties when in selection mode.
    /// 
    /// The MarkerCanvas dependency property is required.  Without it, all buttons are disabled.
    /// </summary>
    public partial class MarkerControls : UserControl
    {
        /// <summary>
        /// Setting a canvas switches the control into selection mode. Until a canvas is set, every
        /// command's CanExecute is false.
        /// </summary>
        public static readonly DependencyProperty MarkerCanvasProperty = DependencyProperty.Register("MarkerCanvas", typeof(MarkerCanvasControl), typeof(MarkerControls),
            new PropertyMetadata(null, new PropertyChangedCallback(MarkerCanvasControlChanged)));

        /// <summary>
        /// Defaults to true. Only a change to true acts: it checks the select button and enters
        /// selection mode.
        /// </summary>
        public static readonly DependencyProperty HandSelectionProperty = DependencyProperty.Register("HandSelection", typeof(bool), typeof(MarkerControls),
            new PropertyMetadata(true, new PropertyChangedCallback(HandSelectionChanged)));

        public MarkerControls()
        {
            InitializeComponent();
            SetLanguageContent();
            // Every tool is disabled until a canvas exists, because each handler works on
            // MarkerCanvas.
            rbSelectMarkers.Command = new RelayCommand(x => BeginSelectingMarkers(), x => MarkerCanvas != null);
            rbDrawPoint.Command = new RelayCommand(x => ListenPointMarker(), x => MarkerCanvas != null);
            rbDrawLine.Command = new RelayCommand(x => ListenLineMarker(), x => MarkerCanvas != null);
            rbDrawRectangle.Command = new RelayCommand(x => ListenRectangleMarker(), x => MarkerCanvas != null);
            rbDrawEllipse.Command = new RelayCommand(x => ListenEllipseMarker(), x => MarkerCanvas != null);
            rbDrawPolygon.Command = new RelayCommand(x => ListenPolygonMarker(), x => MarkerCanvas != null);
        }

        private void SetLanguageContent()
        {
            rbSelectMarkers.ToolTip = LanguageLookup.GetString("TOOLTIP_SELECT_MARKERS");
            rbDrawPoint.ToolTip = LanguageLookup.GetString("TOOLTIP_DRAW_POINT_MARKERS");
            rbDrawLine.ToolTip = LanguageLookup.GetString("TOOLTIP_DRAW_LINE_MARKERS");
            rbDrawRectangle.ToolTip = LanguageLookup.GetString("TOOLTIP_DRAW_RECTANGLE_MARKERS");
            rbDrawEllipse.ToolTip = LanguageLookup.GetString("TOOLTIP_DRAW_ELLIPSE_MARKERS");
            rbDrawPolygon.ToolTip = LanguageLookup.GetString("TOOLTIP_DRAW_POLYGON_MARKERS");
            tbAddNewMarker.Text = LanguageLookup.GetString("ADD_NEW_MARKER");
        }

        /// <summary>
        /// Dependency Property - this property must be set for the DataVisualization object containing the Markers
        /// </summary>
        public MarkerCanvasControl MarkerCanvas
        {
            get { return (MarkerCanvasControl)GetValue(MarkerCanvasProperty); }
            set { SetValue(MarkerCanvasProperty, value); }
        }
        private static void MarkerCanvasControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MarkerCanvasControl canvas = e.NewValue as MarkerCanvasControl;

            if (canvas != null) 
            {
                (d as MarkerControls).MarkerCanvas = canvas;
                (d as MarkerControls).BeginSelectingMarkers();
            }
        }

        public bool HandSelection 
        {
            get { return (bool)GetValue(HandSelectionProperty); }
            set { SetValue(HandSelectionProperty, value); }
        }
        private static void HandSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                MarkerControls markerControl = (MarkerControls)d;
                markerControl.rbSelectMarkers.IsChecked = true;
                markerControl.BeginSelectingMarkers();
            }
        }

        /// <summary>
        /// Indicates that the user wants to place a point marker
        /// </summary>
        private void ListenPointMarker()
        {
            // Any marker still in progress is finished and selection is cleared before a new tool
            // starts, so only one mode is ever active.
            EndAddingMarkers();
            EndSelectingMarkers();
            PointMarkerControl.BeginAddingMarker(this.MarkerCanvas);
        }

        /// <summary>
        /// Indicates that the user wants to place a line marker
        /// </summary>
        private void ListenLineMarker()
        {
            EndAddingMarkers();
            EndSelectingMarkers();
            LineMarkerControl.BeginAddingMarker(this.MarkerCanvas);
        }

        /// <summary>
        /// Indicates that the user wants to place a rectangle marker
        /// </summary>
        private void ListenRectangleMarker()
        {
            EndAddingMarkers();
            EndSelectingMarkers();
            RectangleMarkerControl.BeginAddingMarker(this.MarkerCanvas);
        }

        /// <summary>
        /// Indicates that the user wants to place a ellipse marker
        /// </summary>
        private void ListenEllipseMarker()
        {
            EndAddingMarkers();
            EndSelectingMarkers();
            EllipseMarkerControl.BeginAddingMarker(this.MarkerCanvas);
        }

        /// <summary>
        /// Indicates that the user wants to place a polygon marker
        /// </summary>
        private void ListenPolygonMarker()
        {
            EndAddingMarkers();
            EndSelectingMarkers();
            PolygonMarkerControl.BeginAddingMarker(this.MarkerCanvas);
        }

        /// <summary>
        /// Forces any marker that is in "adding" mode to be added.
        /// </summary>
        private void EndAddingMarkers()
        {
            // Each marker type is told to finish, whichever one was actually in progress, so the
            // order here does not matter.
            PointMarkerControl.EndAddingMarker(this.MarkerCanvas);
            LineMarkerControl.EndAddingMarker(this.MarkerCanvas);
            RectangleMarkerControl.EndAddingMarker(this.MarkerCanvas);
            EllipseMarkerControl.EndAddingMarker(this.MarkerCanvas);
            PolygonMarkerControl.EndAddingMarker(this.MarkerCanvas);
        }

        /// <summary>
        /// Enables the ability to select and/or move markers
        /// </summary>
        private void BeginSelectingMarkers()
        {
            EndAddingMarkers();

            // IsSelecting and MarkerCanvas are static on MarkerControl, so the setting applies to
            // all markers at once rather than to this control alone.
            MarkerControl.IsSelecting = true;
            MarkerControl.MarkerCanvas = MarkerCanvas;
        }

        /// <summary>
        /// Disables the ability to select and/or move markers
        /// </summary>
        private void EndSelectingMarkers()
        {
            MarkerControl.IsSelecting = false;
            // Clears every selection so that no marker stays highlighted while a drawing tool is
            // active. MarkerCanvas must not be null here.
            foreach (MarkerControl m in MarkerCanvas.Markers)
            {
                m.IsSelected = false;
            }
        }
    }
}
