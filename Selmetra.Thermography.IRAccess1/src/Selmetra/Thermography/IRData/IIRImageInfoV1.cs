/*
 * Image settings view with capability checks for picture-in-picture, blending level and
 * temperature alarms. It reports IR and visible data sizes, a timestamp, lens types, a language
 * code and a transmission correction coefficient. It also gives a flat, indexed list of
 * user-defined markers. PopulatePropertiesTo and PopulatePropertiesFrom move properties between
 * this view and an IIRImageInfo, using an IS2Loader, the camera area subset and the center box
 * data.
 */
namespace Selmetra.Thermography.IRData
{
    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IS2;
    using System.Runtime.InteropServices;

    internal interface IIRImageInfoV1 : IIRImageInfoBase
    {
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsPIPModeSupported();
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsPIPModeRequired();
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsFSModeRequired();
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsBlendingLevelAdjustmentSupported();
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsTempAlarmsSupported();
        ushort GetIRDataWidth();
        ushort GetIRDataHeight();
        ushort GetVLDataWidth();
        ushort GetVLDataHeight();
        long GetImageTimestampInWindowsFormat();
        IRLENS_TYPE GetIRLensType();
        ADDON_IRLENS_TYPE GetAddOnIRLensType();
        int GetLanguageCode();
        float GetTransmissionCorrectionCoefficient();
        int SetTransmissionCorrectionCoefficient(float transmissionCoeff);
        [return: MarshalAs(UnmanagedType.U1)]
        bool GetPIPMode();
        /// <summary>
        /// Unlike IControlImageFlexCam, SetPIPMode here returns an int status; GetPIPModeFlag is a
        /// separate read next to GetPIPMode.
        /// </summary>
        int SetPIPMode([MarshalAs(UnmanagedType.U1)] bool pipMode);
        [return: MarshalAs(UnmanagedType.U1)]
        bool GetPIPModeFlag();
        byte GetAlphaLevel();
        byte SetAlphaLevel(byte alphaLevel);
        /// <summary>
        /// Takes the IR sensor size by raw pointer, so the caller must keep that Size valid for the
        /// call.
        /// </summary>
        unsafe System.Drawing.Point GetCenterpoint(System.Drawing.Size* irSensorSize);
        string GetIRLensDescription();
        string GetIRLensSerialNumber();
        /// <summary>
        /// Only the To direction takes the initialPropertiesMigration flag; both directions return
        /// an int status.
        /// </summary>
        int PopulatePropertiesTo(IS2Loader loader, IIRImageInfo imageInfo, ICameraAvailableIRData cameraAvailablePData, IGladiatorCenterbox centerboxData, [MarshalAs(UnmanagedType.U1)] bool initialPropertiesMigration);
        int PopulatePropertiesFrom(IS2Loader loader, IIRImageInfo imageInfo, ICameraAvailableIRData cameraAvailablePData, IGladiatorCenterbox centerboxData);
        /// <summary>
        /// These center box members repeat signatures from IIRImageInfoBase, so one implementing
        /// method satisfies both declarations.
        /// </summary>
        uint GetMinimumCenterBoxWidth();
        uint GetMinimumCenterBoxHeight();
        uint GetMaximumCenterBoxWidth();
        uint GetMaximumCenterBoxHeight();
        uint GetCenterBoxFlags();
        System.Drawing.Rectangle GetCenterBoxRectangle();
        void SetCenterBoxAverageTemperature(float value);
        uint GetUserDefinedMarkersCount();
        /// <summary>
        /// For an index below GetUserDefinedMarkersCount, the ref arguments receive the marker's
        /// name and enabled flag and its type. They also receive upper-left and lower-right pixel
        /// indexes, emissivity, background temperature and transmission. The call returns a
        /// one-byte boolean.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool GetUserDefinedMarkerInfo(uint markerIndex, ref string markerName, ref uint markerEnabledFlag, ref uint markerType, ref int markerPixelIndexUL, ref int markerPixelIndexLR, ref float markerEmissivity, ref float markerBackgroundTemp, ref float markerTransmission);
    }
}
