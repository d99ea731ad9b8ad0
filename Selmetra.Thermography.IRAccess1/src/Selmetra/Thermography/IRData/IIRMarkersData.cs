/*
 * Marker collection holding the fixed center box, center point, hot point and cold point. It also
 * keeps indexed lists of point, rectangle, line, ellipse and polygon markers with count, get,
 * create and delete operations. It declares the same marker members as IIRImageInfo, and neither
 * interface inherits from the other.
 */
namespace Selmetra.Thermography.IRData
{
    using Selmetra.Thermography.IRAccess;

    internal interface IIRMarkersData
    {
        IIRRectMarkerSetup GetCenterBox();
        IIRPointMarkerSetup GetCenterPoint();
        IIRPointMarkerSetup GetHotPoint();
        IIRPointMarkerSetup GetColdPoint();
        int GetPointMarkersCount();
        /// <summary>
        /// Get and create return the general IIRMarkerSetup, so members that belong to one kind
        /// need a cast to that kind's setup interface; failure is reported through err.
        /// </summary>
        IIRMarkerSetup GetPointMarker(int markerIdx, ref int err);
        IIRMarkerSetup CreatePointMarker(string markerName, ref int err);
        int DeletePointMarker(int markerIdx);
        int GetRectMarkersCount();
        IIRMarkerSetup GetRectMarker(int markerIdx, ref int err);
        IIRMarkerSetup CreateRectMarker(string markerName, ref int err);
        int DeleteRectMarker(int markerIdx);
        int GetLineMarkersCount();
        IIRMarkerSetup GetLineMarker(int markerIdx, ref int err);
        IIRMarkerSetup CreateLineMarker(string markerName, ref int err);
        int DeleteLineMarker(int markerIdx);
        int GetEllipseMarkersCount();
        IIRMarkerSetup GetEllipseMarker(int markerIdx, ref int err);
        IIRMarkerSetup CreateEllipseMarker(string markerName, ref int err);
        int DeleteEllipseMarker(int markerIdx);
        int GetPolygonMarkersCount();
        IIRMarkerSetup GetPolygonMarker(int markerIdx, ref int err);
        IIRMarkerSetup CreatePolygonMarker(string markerName, ref int err);
        int DeletePolygonMarker(int markerIdx);
        /// <summary>
        /// Deletion works per kind by index, by marker reference, or in bulk through an int kind
        /// selector, each returning an int status.
        /// </summary>
        int DeleteMarker(IIRMarkerSetup marker);
        int DeleteAllMarkers(int markerTypeSelector);
    }
}
