namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// How an image with infrared and visible light is shown: the infrared picture over the whole
    /// frame (Standard), or the infrared picture in a window inside the visible one.
    /// </summary>
    public enum FusionDisplayMode
    {
        Standard = 0,
        PictureInPicture = 1,
        /// <summary>Visible light scaled to match the infrared picture.</summary>
        MatchInfrared = 2,
        /// <summary>Visible light only.</summary>
        Visual = 3
    }

    /// <summary>Which part of the visible-light picture GetVisibleLightImage returns.</summary>
    public enum CropSize
    {
        /// <summary>The whole visible picture as taken.</summary>
        Full = 0,
        /// <summary>Cropped to the infrared area, blended.</summary>
        Cropped = 1,
        /// <summary>As a picture-in-picture view.</summary>
        PIP = 2,
        /// <summary>As the image's current view settings show it.</summary>
        ViewSettings = 3,
        /// <summary>Scaled to the size of the infrared picture.</summary>
        MatchInfrared = 4
    }

    /// <summary>
    /// What an export writes for an image with visible light (the export dialogs list these; the
    /// phrase table has the names InfraredOnly and VisibleLightOnly).
    /// </summary>
    public enum FusionImageType
    {
        InfraredOnly = 0,
        VisibleLightOnly = 1,
        /// <summary>The fused picture as displayed.</summary>
        BLEND = 2,
        REGISTERED = 3,
        /// <summary>Infrared drawn over the visible-light picture.</summary>
        Multi = 4
    }
}

namespace Selmetra.Thermography.SmartView.Interfaces.CameraTypes
{
    /// <summary>The camera model family an image was taken with.</summary>
    public enum CameraType_enum
    {
        CAMERA_TYPE_UNDEFINED = 0,
        CAMERA_TYPE_NON_PIP_FPA,
        CAMERA_TYPE_SPLIT_CORE,
        CAMERA_TYPE_SPLIT_CORE_VL640x480,
        CAMERA_TYPE_SPLIT_CORE1600x1200,
        CAMERA_TYPE_DUAL_SENSOR,
        CAMERA_TYPE_VL640X480,
        CAMERA_TYPE_VL_1280x1024,
        CAMERA_TYPE_GFW_1DETECTOR,
        CAMERA_TYPE_GFW_2DETECTORS,
        CAMERA_TYPE_TOPAZ_SPLIT,
        IRCAMERA_TYPE_FLEXCAM_S60,
        IR_OPEN_ACCESS,
        IR_OPEN_ACCESS_EX,
        RTV,
        NemesisOLD,
        NemesisD50,
        NemesisQ20,
        NemesisSC,
        ThunderMediaIR,
        P615Media,
        TITAN_CAM,
        ToughCam,
        FlotoCam,
        AnyDoor
    }

    /// <summary>An image that knows its camera family.</summary>
    public interface CameraType_Interface
    {
        CameraType_enum CameraType { get; }
    }
}
