/*
 * Adds an editable point list to a marker, with whole-list get and set plus single-point add,
 * read, update and delete.
 */
namespace Selmetra.Thermography.IRData
{
    using System.Drawing;
    using System.Runtime.InteropServices;

    internal interface IIRPolygonMarkerSetup : IIRMarkerSetup
    {
        int GetPointCount();
        Point[] GetPointList([MarshalAs(UnmanagedType.U1)] bool clone);
        /// <summary>
        /// numPoints is a ushort passed beside the array, so one call can set at most 65535 points.
        /// </summary>
        int SetPointList(Point[] points, ushort numPoints, [MarshalAs(UnmanagedType.U1)] bool makeArrayCopy);
        /// <summary>
        /// AddPoint reports failure through err; the single-point delete, get and update return an
        /// int status.
        /// </summary>
        int AddPoint(Point pt, ref int err);
        int DeletePoint(int pointIndex);
        void DeleteAllPoints();
        int GetPoint(int pointIndex, ref Point pt);
        int UpdatePoint(int pointIndex, Point pt);
    }
}
