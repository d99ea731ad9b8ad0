/*
 * Builds the temperature source for an image by first settling on a camera family, then reading
 * that family's calibration block from the shared source-data dictionary through
 * DictionaryBufferHelpers and passing it, with the energy source, to a family-specific New method.
 * The image type sets a default family, and camera info found in the dictionary overrides it. For
 * Gemini, Aurora, Rex and unlisted families, the Romulus source is built when the preferred
 * builder gives null. For Rex, the calibration object is patched in place before use: missing
 * dates and ranges are filled in, and the first range gets fixed temperature limits chosen by
 * calibration method.
 */
using System;
using System.Collections.Generic;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using CALIBRATION_DATE = Selmetra.Thermography.IRAccess.ProtocolBuffers.CALIBRATION_DATE;
using TI_FAMILY = Selmetra.Thermography.IRAccess.ProtocolBuffers.TI_FAMILY;
using System.Windows;
using Selmetra.Thermography.IRAccess.LegacyIS2;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    class ImageTemperatureSource_Factory
    {
        /// <summary>
        /// Returns null when a Phantom or Streaming camera has no Gemini-format calibration in the
        /// dictionary, because those cases have no fallback. The dictionary is only read here,
        /// apart from what the ComboTool builder may do with it. The Rex case changes the
        /// calibration object that the helper returns.
        /// </summary>
        public static ImageTemperatureSource New(ImageTypes imageType ,ImageEnergySource energyDataSource,
            ref Dictionary<string, Object> sourceDataDictionary)
        {
            ImageTemperatureSource theSource = null;

            // Set the default source based on the imaeg type.
            TI_FAMILY cameraFamily = TI_FAMILY.TI_FAMILY_GEMINI;
            // Only combo tool images start as the combo tool family; every other image type starts
            // as Gemini until camera info says otherwise.
            if (ImageTypes.IMAGE_TYPE_COMBOTOOL == imageType)
                cameraFamily = TI_FAMILY.TI_FAMILY_COMBOTOOL;

            // Check to see if the dictioanry contains camera info with family info.
            THERMAL_IMAGER_INFO_DATA_GPB cameraInfoData = DictionaryBufferHelpers.GetCameraInfo(sourceDataDictionary);
            // Camera info takes precedence over the image type, so a combo tool image whose camera
            // info reports another family takes that family's branch.
            if (cameraInfoData != null)
                cameraFamily = cameraInfoData.cameraFamily;

            switch (cameraFamily)
            {
                case TI_FAMILY.TI_FAMILY_PHANTOM:
                    {
                        // Phantom reads the same Gemini-format calibration as Gemini but builds a
                        // Phantom source. If that data is absent, theSource stays null and is
                        // returned as null.
                        CALIBRATION_DATA_VGPB oaCalibrationData = DictionaryBufferHelpers.GetCalibrationData_Gemini(sourceDataDictionary);
                        if (oaCalibrationData != null)
                            theSource = ImageTemperatureSource_Phantom.New(energyDataSource, oaCalibrationData);
                    }
                    break;
                case TI_FAMILY.TI_FAMILY_STREAMING:
                    {
                        // Streaming cameras reuse the Gemini builder and, unlike Gemini itself,
                        // have no Romulus fallback.
                        CALIBRATION_DATA_VGPB oaCalibrationData = DictionaryBufferHelpers.GetCalibrationData_Gemini(sourceDataDictionary);
                        if (oaCalibrationData != null)
                            theSource = ImageTemperatureSource_Gemini.New(energyDataSource, oaCalibrationData);
                    }
                    break;
                case TI_FAMILY.TI_FAMILY_GEMINI:
                case TI_FAMILY.TI_FAMILY_AURORA:
                    {
                        CALIBRATION_DATA_VGPB oaCalibrationData = DictionaryBufferHelpers.GetCalibrationData_Gemini(sourceDataDictionary);
                        if (oaCalibrationData != null)
                            theSource = ImageTemperatureSource_Gemini.New(energyDataSource, oaCalibrationData);

                        // This covers both missing Gemini-format calibration and a Gemini builder
                        // that returns null. The Romulus calibration is passed on without a null
                        // check, so that builder decides how to handle an absent block.
                        if (theSource == null)
                        {
                            ROMULUS_CALIBRATION_DATA_V3 cameraCalibrationData = DictionaryBufferHelpers.GetCalibrationData_Romulus(sourceDataDictionary);
                            theSource = ImageTemperatureSource_Romulus.New(energyDataSource, cameraCalibrationData);
                        }
                    }
                    break;
                case TI_FAMILY.TI_FAMILY_REX:
                    {
                        CALIBRATION_DATA_VGPB oaCalibrationData = DictionaryBufferHelpers.GetCalibrationData_Gemini(sourceDataDictionary);

                        // Set when the calibration block or its first range cannot be trusted. It
                        // only controls whether the calibration date is replaced below.
                        bool isFaked = false;

                        // If this is null, just create a faked on.
                        if (oaCalibrationData == null)
                        {
                            // An empty object stands in for absent calibration, so the code below
                            // can fill it in the same way as a partial block.
                            oaCalibrationData = new CALIBRATION_DATA_VGPB();
                            isFaked = true;
                        }

                        // Any of these conditions marks the data as faked: a missing range list, a
                        // missing date, an empty list, or -1 (treated as unset) in any of the four
                        // limits of the first range.
                        if (oaCalibrationData.calRangesInfo == null ||
                            oaCalibrationData.cameraCalibrationDate == null ||
                            oaCalibrationData.calRangesInfo.Count == 0 ||
                            -1 == oaCalibrationData.calRangesInfo[0].calRangeMaxTempC ||
                            -1 == oaCalibrationData.calRangesInfo[0].calRangeMinTempC ||
                            -1 == oaCalibrationData.calRangesInfo[0].maxDisplayableTempC ||
                            -1 == oaCalibrationData.calRangesInfo[0].minDisplayableTempC)
                        {
                            isFaked = true;
                        }

                        // If this series doesn't have the relevant calibration information set 
                        // (in the case of things like A6xx, and other ARTIC 380 based cameras), fake it.
                        if (isFaked)
                        {
                            // Whenever isFaked is set, this overwrites any existing date with
                            // today's date and run 0, even when only a range limit was -1. For
                            // example, data faked on 5 March 2024 gets year 2024, month 3, day 5.
                            oaCalibrationData.cameraCalibrationDate = new CALIBRATION_DATE();
                            DateTime currentDateTime = DateTime.Now;
                            oaCalibrationData.cameraCalibrationDate.calibrationYear4Digits = currentDateTime.Year;
                            oaCalibrationData.cameraCalibrationDate.calibrationMonth = currentDateTime.Month;
                            oaCalibrationData.cameraCalibrationDate.calibrationDay = currentDateTime.Day;
                            oaCalibrationData.cameraCalibrationDate.calibrationRun = 0;
                        }


                        // Only the first range is edited. An empty list gets one new entry, so the
                        // later code always has a range at index 0.
                        CALIBRATION_RANGE_INFO_VGPB calibrationRangeInfo = null;
                        if (oaCalibrationData.calRangesInfo.Count == 0)
                        {
                            calibrationRangeInfo = new CALIBRATION_RANGE_INFO_VGPB();
                            oaCalibrationData.calRangesInfo.Add(calibrationRangeInfo);
                        }
                        else
                        {
                            calibrationRangeInfo = oaCalibrationData.calRangesInfo[0];
                        }
                        
                        // The first range is forced to index 0, matching the maxCalRangeIndex of 0
                        // set below.
                        calibrationRangeInfo.calRangeIndex = 0;

                        // This runs whether or not the data was faked, so real limits are
                        // overwritten for every listed method. The default case leaves the limits
                        // untouched, so -1 values survive for any unlisted method.
                        switch (oaCalibrationData.cameraCalibrationMethod)
                        {
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_REX_RESERVED_3:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_REX_RESERVED_4:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_REX_RESERVED_5:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_REX_RESERVED_6:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHORD_RAPTOR_DISTANCE_EMISS_BG_TRANSMISSIVITY_2:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHORD_RAPTOR_DISTANCE_EMISS_BG_TRANSMISSIVITY_3:
                                {
                                    // Calibrated span is -10 to 400 °C. The displayable span
                                    // extends 5 degrees above it (405) and 20 degrees below it
                                    // (-30).
                                    calibrationRangeInfo.calRangeMaxTempC = 400;
                                    calibrationRangeInfo.calRangeMinTempC = -10;
                                    calibrationRangeInfo.maxDisplayableTempC = 405;
                                    calibrationRangeInfo.minDisplayableTempC = -30;
                                }
                                break;

                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_REX_DISTANCE:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_REX_DISTANCE_EMISS_BG_TRANSMISSIVITY:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_REX_DISTANCE_EMISS_BG_TRANSMISSIVITY_2:
                                {
                                    // Same pattern with a lower ceiling: calibrated from -10 to
                                    // 150 °C, displayable from -30 to 155 °C.
                                    calibrationRangeInfo.calRangeMaxTempC = 150;
                                    calibrationRangeInfo.calRangeMinTempC = -10;
                                    calibrationRangeInfo.maxDisplayableTempC = 155;
                                    calibrationRangeInfo.minDisplayableTempC = -30;
                                }
                                break;

                            case TI_CALIBRATION_METHOD.TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_2:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_3:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_4:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_5:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_6:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_7:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHORD_DAYTONA_DISTANCE_EMISS_BG_TRANSMISSIVITY_8:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_TIS75:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_TIS75_EMISS_BG_FIX_1:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_TIS75_SPARE_1:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_TIS75_SPARE_2:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_TIS75_SPARE_3:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_TIS75_SPARE_4:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_TIS75_SPARE_5:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_TIS55:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_TIS55_EMISS_BG_FIX_1:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_TIS55_SPARE_1:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_TIS55_SPARE_2:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_TIS55_SPARE_3:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_TIS55_SPARE_4:
                            case TI_CALIBRATION_METHOD.TI_CAL_METHOD_TIS55_SPARE_5:
                                {
                                    // Same pattern with a higher ceiling: calibrated from -10 to
                                    // 550 °C, displayable from -30 to 555 °C.
                                    calibrationRangeInfo.calRangeMaxTempC = 550;
                                    calibrationRangeInfo.calRangeMinTempC = -10;
                                    calibrationRangeInfo.maxDisplayableTempC = 555;
                                    calibrationRangeInfo.minDisplayableTempC = -30;
                                }
                                break;
                            default:
                                break;
                        }

                        // These palette spans and the single-range index are set for every Rex
                        // block, including ones that had real data.
                        calibrationRangeInfo.minManualPaletteSpanDegreesC = 1;
                        calibrationRangeInfo.minAutoPaletteSpanDegreesC = 2;
                        calibrationRangeInfo.maxCalRangeIndex = 0;

                        // Still images go to the Rex builder and movies to the Daytona video
                        // builder. Any other image type leaves theSource null, which leads to the
                        // Romulus fallback below. cameraInfoData may be null if the family came
                        // from the default.
                        switch (imageType)
                        {
                            case ImageTypes.IRImage:
                                theSource = ImageTemperatureSource_Rex.New(energyDataSource, oaCalibrationData, cameraInfoData);
                                break;
                            case ImageTypes.IRMovie:
                                theSource = ImageTemperatureSource_Daytona_Video.New(energyDataSource, oaCalibrationData, cameraInfoData);
                                break;
                        }

                        // The Romulus builder is used if neither Rex builder was chosen or if the
                        // chosen builder returned null. The Romulus builder does not receive the
                        // patched Gemini-format data.
                        if (theSource == null)
                        {
                            ROMULUS_CALIBRATION_DATA_V3 cameraCalibrationData =
                            DictionaryBufferHelpers.GetCalibrationData_Romulus(sourceDataDictionary);
                            theSource = ImageTemperatureSource_Romulus.New(energyDataSource, cameraCalibrationData);
                        }
                    }
                    break;
                case TI_FAMILY.TI_FAMILY_NEMESIS:
                    {
                        // Nemesis has its own calibration format and no fallback, so whatever its
                        // builder returns, including null, is the result.
                        NEMESIS_CALIBRATION_DATA_V1 cameraCalibrationData =
                            DictionaryBufferHelpers.GetCalibrationData_Nemesis(sourceDataDictionary);
                        theSource = ImageTemperatureSource_Nemesis.New(energyDataSource, cameraCalibrationData);
                    }
                    break;

                case TI_FAMILY.TI_FAMILY_COMBOTOOL:
                    {
                        // The combo tool builder gets no separate calibration object. It receives
                        // the whole dictionary and reads what it needs from it.
                        theSource = ImageTemperatureSource_ComboTool.New(energyDataSource, null, sourceDataDictionary);
                    }
                    break;

                default:
                    {
                        // Nothing assigns theSource before the switch, so this is still null here,
                        // and every family not listed above gets a Romulus source.
                        if (theSource == null)
                        {
                            ROMULUS_CALIBRATION_DATA_V3 cameraCalibrationData =
                            DictionaryBufferHelpers.GetCalibrationData_Romulus(sourceDataDictionary);
                            theSource = ImageTemperatureSource_Romulus.New(energyDataSource, cameraCalibrationData);
                        }
                    }
                    break;
            }

            // This may be null in the Phantom, Streaming, Nemesis and ComboTool branches, or if a
            // Romulus builder returns null.
            return theSource;
        }
    }
}
