using System.Drawing;

namespace Selmetra.Thermography.IRAccess
{
	public interface ISimpleMarkerCollection
	{
		bool MarkersVisible { get; set; }
	}

	/// <summary>
	/// The markers of an image: the standard ones by type and the user-defined ones by index.
	/// </summary>
	public interface MarkersCollection : ISimpleMarkerCollection
	{
		IRMarker GetStdMarker(IR_MARKER_TYPE stdMarkerType);
		int GetMarkerCount(IR_MARKER_TYPE userDefinedMarkerType);
		IRMarker GetPointMarkerByIndex(int pointMarkerIndex);
		IRMarker GetRectangleMarkerByIndex(int markerIndex);
		IRMarker GetEllipseMarkerByIndex(int markerIndex);
		IRMarker GetPolygonMarkerByIndex(int markerIndex);
		IRMarker GetLineMarkerByIndex(int markerIndex);
		int GetUserDefinedMarkerCount();
		IRMarker GetUserDefinedMarkerByIndex(int markerIndex);
		IRMarker CreateMarker(IR_MARKER_TYPE userDefinedMarkerType, ref Rectangle markerLocation, string markerName, bool visible, bool sensorLocation);
		void DeleteMarker(IRMarker marker);
		int DeleteSpecifiedMarkers(IR_MARKER_TYPE typeOfMarkersToDelete);
		IRMarker2 GetMarkerByIndex(IR_MARKER_TYPE markerType, int markerIndex);
		IRMarker2 CreatePointRectEllipseMarker(IR_MARKER_TYPE markerType, Rectangle markerLocation, string markerName, bool visible, bool sensorLocation);
		IRMarker2 CreateLineMarker(Point lineStart, Point lineEnd, string markerName, bool visible, bool sensorLocation);
		IRMarker2 CreatePolygonMarker(Point[] polygonPoints, string markerName, bool visible, bool sensorLocation);
	}

	public interface IRMarker2 : IRMarker
	{
	}

	/// <summary>
	/// Kinds of statistics a marker-statistics request asks for.
	/// </summary>
	public enum MarkerStatisticType
	{
	}
}
