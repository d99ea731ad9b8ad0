/*
 * Chooses the normalized-power source for an image from its camera family. Only the Gemini family
 * with Gemini calibration data produces a source; every other case returns null.
 */
using System.Collections.Generic;

using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using System;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    internal class ImageNormalizedPowerSource_Factory
    {
        public static ImageNormalizedPowerSource New(ImageTypes imageType, ImageEnergySource energyDataSource, ref Dictionary<String, Object> sourceDataDictionary)
        {
            ImageNormalizedPowerSource result = null;

            // The image type matters only when the dictionary has no camera info: the family is
            // then Gemini, or ComboTool for PowerImage.
            TI_FAMILY camFamily = TI_FAMILY.TI_FAMILY_GEMINI;
            if (imageType == ImageTypes.PowerImage)
            {
                camFamily = TI_FAMILY.TI_FAMILY_COMBOTOOL;
            }
            THERMAL_IMAGER_INFO_DATA_GPB gpbCameraInfo = DictionaryBufferHelpers.GetCameraInfo(sourceDataDictionary);
            if (gpbCameraInfo != null)
            {
                camFamily = gpbCameraInfo.cameraFamily;
            }

            if (camFamily == TI_FAMILY.TI_FAMILY_GEMINI)
            {
                CALIBRATION_DATA_VGPB gpbCalData = DictionaryBufferHelpers.GetCalibrationData_Gemini(sourceDataDictionary);
                if (gpbCalData != null)
                {
                    result = ImagePowerSource_Gemini.New(energyDataSource, gpbCalData) as ImageNormalizedPowerSource;
                }
            }

            return result;
        }
    }
}
