/*
 * Wraps a Marker so a view can bind to it, passing IsDisplayed and Color straight through to the
 * marker while keeping selection in the view model. Whether the marker may be edited is fixed
 * once, in the constructor, from its runtime type. Modify picks a branch by marker type and point
 * count, compares the new points with the stored geometry, and only on a difference calls
 * OnShapeChanged and then writes the new coordinates.
 */
using System.Windows;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Controls.IrAnalysis.Mvvm;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Selmetra.Controls.IrAnalysis.Models.Markers;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace Selmetra.Controls.IrAnalysis.ViewModels
{
    public class MarkerViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Set only in the constructor and exposed through the read-only CanModify, so it never
        /// changes for the life of the view model.
        /// </summary>
        private bool _canModify;
        private bool _isSelected;

        #region Constructors

        public MarkerViewModel(Marker marker)
        {
            Marker = marker;
            // Goes through the property setter, so a change notification is raised only if the
            // wrapped marker was hidden.
            IsDisplayed = true;

            // Hot point, center point, cold point and center box markers get false here, which
            // makes every later Modify call a no-op for them.
            _canModify = !(Marker is HotPointMarker) && !(Marker is CenterPointMarker) &&
                         !(Marker is ColdPointMarker) && !(Marker is CenterBoxMarker);
        }

        #endregion

        #region Properties

        public Marker Marker { get; private set; }   

        public bool IsDisplayed
        {
            get { return Marker.IsDisplayed; }
            set
            {
                // Assigning the value already held raises no notification.
                if (Marker.IsDisplayed != value)
                {
                    Marker.IsDisplayed = value;
                    RaisePropertyChanged("IsDisplayed");
                }
            }
        }

        public Color Color
        {
            get { return Marker.Color; }
            set
            {
                if (Marker.Color != value)
                {
                    Marker.Color = value;
                    // The new color is stored on the marker before OnColorChanged runs and before
                    // bindings are notified.
                    Marker.OnColorChanged();
                    RaisePropertyChanged("Color");
                }
            }
        }

        public bool IsSelected
        {
            // A hidden marker reports false even when _isSelected is true; the flag is kept, so
            // showing the marker again brings the selection back.
            get { return IsDisplayed && _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        public bool CanModify
        {
            get { return _canModify; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing when points is null, CanModify is false, or the count does not fit the
        /// shape; for example, a LineMarker given three points stays unchanged.
        /// </summary>
        public void Modify(params Point[] points)
        {
            if (points != null && CanModify)
            {
                if (Marker is PointMarker && points.Length > 0)
                {
                    var marker = (PointMarker) Marker;
                    if (marker.CenterPixel != points[0])
                    {
                        // OnShapeChanged runs while the marker still holds its old coordinates,
                        // and only when the new point differs.
                        marker.OnShapeChanged();
                        marker.CenterPixel = points[0];
                    }
                }
                else if (Marker is LineMarker && points.Length == 2)
                {
                    var marker = (LineMarker) Marker;
                    // A difference in either corner counts as a change; points[0] and points[1]
                    // are stored as given, without reordering.
                    if (marker.UpperLeftPixel != points[0] || marker.LowerRightPixel != points[1])
                    {
                        marker.OnShapeChanged();
                        marker.UpperLeftPixel = points[0];
                        marker.LowerRightPixel = points[1];
                    }
                }
                else if (Marker is RectangleMarker && points.Length == 2)
                {
                    var marker = (RectangleMarker) Marker;
                    if (marker.UpperLeftPixel != points[0] || marker.LowerRightPixel != points[1])
                    {
                        marker.OnShapeChanged();
                        marker.UpperLeftPixel = points[0];
                        marker.LowerRightPixel = points[1];
                    }
                }
                else if (Marker is EllipseMarker && points.Length == 2)
                {
                    var marker = (EllipseMarker) Marker;
                    if (marker.UpperLeftPixel != points[0] || marker.LowerRightPixel != points[1])
                    {
                        marker.OnShapeChanged();
                        marker.UpperLeftPixel = points[0];
                        marker.LowerRightPixel = points[1];
                    }
                }
                else if (Marker is PolygonMarker && points.Length > 0)
                {
                    var marker = (PolygonMarker) Marker;
                    var pixels = new List<PointStructure>();
                    foreach (var point in points)
                    {
                        // The casts truncate toward zero, so (3.7, -0.5) becomes (3, 0), and
                        // nearby mouse positions can map to the same pixel.
                        pixels.Add(new PointStructure {X = (int) point.X, Y = (int) point.Y});
                    }
                    // A different vertex count is a change on its own, so no per-vertex comparison
                    // is needed.
                    if (pixels.Count != marker.Pixels.Count)
                    {
                        marker.OnShapeChanged();
                        marker.Pixels = pixels;
                    }
                    else
                    {
                        var isModified = false;
                        // Vertices are compared by index, so the same pixels listed in another
                        // order count as modified.
                        for (var index = 0; index < pixels.Count; index++)
                        {
                            if (pixels[index].X != marker.Pixels[index].X || pixels[index].Y != marker.Pixels[index].Y)
                            {
                                isModified = true;
                                break;
                            }
                        }
                        if (isModified)
                        {
                            marker.OnShapeChanged();
                            marker.Pixels = pixels;
                        }
                    }
                }                
            }            
        }

        #endregion
    }
}
