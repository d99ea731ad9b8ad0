/*
 * Full image settings view. On top of the base image info it adds the temperature units, palette
 * data and isotherm data, and the fixed center box, center point, hot point and cold point. It
 * also has count, get, create and delete operations for point, rectangle, line, ellipse and
 * polygon markers. Its marker members match IIRMarkersData, but it does not inherit that
 * interface.
 */
namespace Selmetra.Thermography.IRData
{
    internal interface IIRImageInfo : IIRImageInfoBase
    {
        /// <summary>
        /// Returns an int status.
        /// </summary>
        int ReinitFresh();
        Selmetra.Thermography.IRAccess.TemperatureUnit GetTemperatureUnits();

        IIRPaletteData GetPaletteData();

        ITempIsothermData GetIsothermData();

        IIRRectMarkerSetup GetCenterBox();

        IIRPointMarkerSetup GetCenterPoint();

        IIRPointMarkerSetup GetHotPoint();

        IIRPointMarkerSetup GetColdPoint();

        int GetPointMarkersCount();

        /// <summary>
        /// Get and create return a marker and report failure through err; the delete methods return
        /// an int status instead.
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
        /// A marker can be deleted by reference, by index within its kind, or in bulk through an
        /// int kind selector.
        /// </summary>
        int DeleteMarker(IIRMarkerSetup marker);

        int DeleteAllMarkers(int markerTypeSelector);

        /// <summary>
        /// Shifts the user-defined markers by the given X and Y offsets and returns an int status.
        /// </summary>
        int AdjustUserDefinedMarkerOffsets(int xOffset, int yOffset);
    }
}
