/*
 * Holds the display settings shared by IIRImageInfo and IIRImageInfoV1. It covers the display
 * temperature unit, radiometric annotation visibility, zoom factor and center point width. It
 * holds the show flags for center point, center box, hot point and cold point. It also holds the
 * center box size limits, flags, rectangle, average temperature with its validity flag, and the
 * interpolation scheme.
 */
namespace Selmetra.Thermography.IRData
{
    using Selmetra.Thermography.IRAccess;
    using System.Drawing;
    using System.Runtime.InteropServices;

    internal interface IIRImageInfoBase : IRadiometryInfo
    {
        Selmetra.Thermography.IRAccess.TemperatureUnit GetDisplayTemperatureUnits();
        /// <summary>
        /// Setters that return an int report a status; the show flags are set through void methods
        /// with one-byte booleans.
        /// </summary>
        int SetDisplayTemperatureUnits(Selmetra.Thermography.IRAccess.TemperatureUnit dispTU);
        [return: MarshalAs(UnmanagedType.U1)]
        bool GetShowRadiometricAnnotations();
        void SetShowRadiometricAnnotations([MarshalAs(UnmanagedType.U1)] bool showFlag);
        byte GetZoomFactor();
        int SetZoomFactor(byte zoomFactor);
        byte GetCenterPointWidth();
        int SetCenterPointWidth(byte cpWidth);
        [return: MarshalAs(UnmanagedType.U1)]
        bool GetShowCenterpoint();
        void SetShowCenterpoint([MarshalAs(UnmanagedType.U1)] bool showCP);
        [return: MarshalAs(UnmanagedType.U1)]
        bool GetShowCenterbox();
        void SetShowCenterbox([MarshalAs(UnmanagedType.U1)] bool showCB);
        /// <summary>
        /// Hot and cold points come back as a single pixel index, not as X and Y coordinates.
        /// </summary>
        int GetHotpointPixelIndex();
        [return: MarshalAs(UnmanagedType.U1)]
        bool GetShowHotpoint();
        void SetShowHotpoint([MarshalAs(UnmanagedType.U1)] bool showHot);
        int GetColdpointPixelIndex();
        [return: MarshalAs(UnmanagedType.U1)]
        bool GetShowColdpoint();
        void SetShowColdpoint([MarshalAs(UnmanagedType.U1)] bool showCold);
        /// <summary>
        /// The center box average temperature comes with a separate validity flag, and each has its
        /// own getter and setter.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool GetCenterBoxTemperatureIsValid();
        void SetCenterBoxTemperatureIsValid([MarshalAs(UnmanagedType.U1)] bool flag);
        float GetCenterBoxAverageTemperature();
        void SetCenterBoxAverageTemperature(float value);
        /// <summary>
        /// The minimum and maximum center box widths and heights are read-only here and returned as
        /// unsigned values.
        /// </summary>
        uint GetMinimumCenterBoxWidth();
        uint GetMinimumCenterBoxHeight();
        uint GetMaximumCenterBoxWidth();
        uint GetMaximumCenterBoxHeight();
        uint GetCenterBoxFlags();
        System.Drawing.Rectangle GetCenterBoxRectangle();
        InterpolationScheme GetInterpolationScheme();
    }
}
