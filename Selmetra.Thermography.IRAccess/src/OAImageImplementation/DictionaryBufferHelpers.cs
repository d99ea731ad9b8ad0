/*
 * Static helpers that read and write the data of one thermal image held in a nested
 * Dictionary<string, object>. The top level holds calibration, camera info, annotations and asset
 * metadata, and an Images sub-dictionary holds per-frame entries such as image info, visible-light
 * JPEGs and legacy headers. Most getters try a decoded protocol-buffer object first, then legacy
 * byte segments or JSON text, and finally build defaults. Decoded or synthesized values are often
 * written back into the same dictionary, so a first call changes what later calls see.
 * GetDatasetForSingleFrame turns a frame index into that frame's sub-dictionary, and most
 * per-frame methods go through it. The control-image methods combine camera-info JSON, VL metadata
 * and size-encoded JPEG keys to find, patch, decode and crop the visible-light picture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.LegacyIS2;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using TI_FAMILY = Selmetra.Thermography.IRAccess.ProtocolBuffers.TI_FAMILY;
using CALIBRATION_DATE = Selmetra.Thermography.IRAccess.ProtocolBuffers.CALIBRATION_DATE;
using AUDIO_DATA_FORMAT = Selmetra.Thermography.IRAccess.ProtocolBuffers.AUDIO_DATA_FORMAT;
using IR_DATA_FORMAT = Selmetra.Thermography.IRAccess.ProtocolBuffers.IR_DATA_FORMAT;
using DATA_ORIENT = Selmetra.Thermography.IRAccess.ProtocolBuffers.DATA_ORIENT;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Has no instance state: every method is static, and the only shared state is the caller's
    /// dictionary, which many methods change by caching decoded, patched or default values under
    /// their lookup keys.
    /// </summary>
    public class DictionaryBufferHelpers
    {
        /// <summary>
        /// Frame index used by the calls that read metadata for the one frame of a single-frame
        /// file, such as the calibration fallback, camera info and meter data. It is a mutable
        /// static, so assigning it redirects all of those lookups at once.
        /// </summary>
        public static int DEFAULT_SINGLE_FRAME_INDEX = 0;

        /// <summary>
        /// Key prefix, compared ignoring case, that marks the visible-light JPEG entry of an
        /// IR_CAMERA_LEONARDO_FAMILY frame.
        /// </summary>
        private const string expectedFilename = "VL.jpg";

        #region "variables"

        /// <summary>
        /// Top-level dictionary key under which the rotated visible-light bitmap is cached, so that
        /// later image requests can skip decoding and rotation.
        /// </summary>
        private const string transientImageIdentifier = "_temp_finishedVLImage";

        #endregion

        #region "public: calibration data"
        /// <summary>
        /// Tries three sources in order: the protocol-buffer entry under the GetKeyFor form of
        /// CalibrationData, then the literal CalibrationData.Romulus key, then
        /// CalibrationData.Nemesis. Only the first non-null entry is used. Legacy byte arrays are
        /// decoded and written back under their own key. Decode and factory failures are swallowed,
        /// and whenever no result comes out a default calibration is synthesized, so null is
        /// returned only if IRCalData_Factory.New itself returns null.
        /// </summary>
        public static CalibrationInfo GetCalibrationData(Dictionary<string, object> sourceData)
        {
            CalibrationInfo result = null;

            CALIBRATION_DATA_VGPB gpbData = null;
            const string kCalibrationData = "CalibrationData";
            const string kCalibrationDataRomulus = "CalibrationData.Romulus";
            const string kCalibrationDataNemesis = "CalibrationData.Nemesis";
            // The two legacy keys are used as literals, while the protocol-buffer key goes through
            // ZipFileLoader.GetKeyFor.
            string kSource = ZipFileLoader.GetKeyFor(kCalibrationData);
            object rawdata = null;

            // TryGetValue leaves rawdata null when the key is absent, and a key that holds null is
            // treated the same way, so both cases fall through to the legacy keys.
            sourceData.TryGetValue(kSource, out rawdata);
            if (rawdata != null)
            {
                // A value of another type becomes null here and goes to the factory as such. The
                // legacy keys are not consulted in that case, but if the factory returns null the
                // default below still applies.
                gpbData = rawdata as CALIBRATION_DATA_VGPB;
                result = IRCalData_Factory.New(gpbData);
            }
            else
            {
                sourceData.TryGetValue(kCalibrationDataRomulus, out rawdata);
                if (rawdata != null)
                {
                    // Only a byte[] needs decoding. Any other value is taken as the decoded object
                    // left by an earlier call and goes straight to the cast below.
                    if (rawdata is byte[])
                    {
                        object data = null;
                        try
                        {
                            // As for a legacy calibration segment, the V3 layout is tried before
                            // V2, and V2 data is widened to V3. The decoded struct replaces the
                            // raw bytes in the dictionary, so later calls skip deserialisation.
                            CalDataSegment_Romulus segment = new CalDataSegment_Romulus();
                            LegacyIS2.ErrorCodes err = LegacyIS2.ErrorCodes.LIB_NO_ERR;
                            segment.Load(rawdata as byte[], LegacyIS2.TI_FAMILY.ROMULUS, false, ref err);
                            data = segment.NextGenRepresentation;
                            sourceData[kCalibrationDataRomulus] = data;
                        }
                        catch
                        { }
                        // If decoding threw, data is still null here and that null reaches the
                        // cast and factory below, whose failures are swallowed in the same way,
                        // leaving result unset.
                        rawdata = data;
                    }
                    try
                    {
                        result = IRCalData_Factory.New((ROMULUS_CALIBRATION_DATA_V3)rawdata);
                    }
                    catch
                    { }
                }
                else
                {
                    sourceData.TryGetValue(kCalibrationDataNemesis, out rawdata);
                    if (rawdata != null)
                    {
                        if (rawdata is byte[])
                        {
                            object data = null;
                            try
                            {
                                // Nemesis bytes are mapped straight onto the
                                // NEMESIS_CALIBRATION_DATA_V1 layout from offset 0, with no
                                // version step like the Romulus path has. The decoded value is
                                // cached under the same key.
                                data = LegacyIS2.DataSegment.RawDeserialize(rawdata as byte[], 0, typeof(NEMESIS_CALIBRATION_DATA_V1));
                                sourceData[kCalibrationDataNemesis] = data;
                            }
                            catch
                            { }
                            rawdata = data;
                        }
                        try
                        {
                            result = IRCalData_Factory.New((NEMESIS_CALIBRATION_DATA_V1)rawdata);
                        }
                        catch
                        { }
                    }
                }
            }
            // Default calibration, built when no source produced a result. It holds today's local
            // date with run 0, a fixed calibration method, and one range of 0..350 °C unless the
            // default frame's IRImageInfo.json supplies MinCalTempC or MaxCalTempC. It also holds
            // one curve from 0 to 255 with U0=0, U1=1, U2=0.
            if (result == null)
            {
                // Local time is used, so the default calibration date changes from one call to the
                // next.
                DateTime now = System.DateTime.Now;

                gpbData = new CALIBRATION_DATA_VGPB();
                gpbData.cameraCalibrationDate = new CALIBRATION_DATE();
                gpbData.cameraCalibrationDate.calibrationYear4Digits = now.Year;
                gpbData.cameraCalibrationDate.calibrationMonth = now.Month;
                gpbData.cameraCalibrationDate.calibrationDay = now.Day;
                gpbData.cameraCalibrationDate.calibrationRun = 0;

                gpbData.cameraCalibrationMethod = TI_CALIBRATION_METHOD.TI_CAL_METHOD_RC_THIEDE_20021114;

                CALIBRATION_RANGE_INFO_VGPB calRange = new CALIBRATION_RANGE_INFO_VGPB();
                calRange.calRangeIndex = 0;
                calRange.calRangeMinTempC = 0;
                calRange.calRangeMaxTempC = 350;
                calRange.minDisplayableTempC = 0;
                calRange.maxDisplayableTempC = 350;

                // The JSON comes from the frame chosen by DEFAULT_SINGLE_FRAME_INDEX. A JSON text
                // entry is parsed on each call here, because GetImageInfo_Json does not cache its
                // parse.
                Dictionary<string, string> imageInfoJSON = GetImageInfo_Json(DictionaryBufferHelpers.DEFAULT_SINGLE_FRAME_INDEX, sourceData);
                if (imageInfoJSON != null)
                {
                    try
                    {
                        string strMin = string.Empty;
                        // A missing key leaves strMin null, so float.Parse throws and the empty
                        // catch keeps the 0 default. A present value is parsed with the invariant
                        // culture, so "-20.5" gives -20.5 whatever the machine's decimal separator
                        // is.
                        imageInfoJSON.TryGetValue("MinCalTempC", out strMin);
                        float minCalTempC = float.Parse(strMin, System.Globalization.CultureInfo.InvariantCulture);
                        calRange.calRangeMinTempC = minCalTempC;
                    }
                    catch
                    { }
                    try
                    {
                        string strMax = string.Empty;
                        // The same pattern applies to the upper bound: a missing or unparsable
                        // MaxCalTempC keeps 350.
                        imageInfoJSON.TryGetValue("MaxCalTempC", out strMax);
                        float maxCalTempC = float.Parse(strMax, System.Globalization.CultureInfo.InvariantCulture);
                        calRange.calRangeMaxTempC = maxCalTempC;
                    }
                    catch
                    { }

                    // The displayable bounds reuse the MinCalTempC and MaxCalTempC keys with the
                    // same defaults. The displayable range therefore always equals the calibration
                    // range just set, for example 0 and 350 when neither key parses.
                    try
                    {
                        string strMin = string.Empty;
                        imageInfoJSON.TryGetValue("MinCalTempC", out strMin);
                        float displayableMinTempC = float.Parse(strMin, System.Globalization.CultureInfo.InvariantCulture);
                        calRange.minDisplayableTempC = displayableMinTempC;
                    }
                    catch
                    { }
                    try
                    {
                        string strMax = string.Empty;
                        imageInfoJSON.TryGetValue("MaxCalTempC", out strMax);
                        float displayableMaxTempC = float.Parse(strMax, System.Globalization.CultureInfo.InvariantCulture);
                        calRange.maxDisplayableTempC = displayableMaxTempC;
                    }
                    catch
                    { }
                }

                // Both palette modes get a minimum span of 1 °C in the synthesized range.
                calRange.minAutoPaletteSpanDegreesC = 1.0f;
                calRange.minManualPaletteSpanDegreesC = 1.0f;

                GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB curve = new GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB();
                curve.startTempC = 0.0f;
                curve.endTempC = 255;
                curve.U0 = 0.0f;
                curve.U1 = 1.0f;
                curve.U2 = 0.0f;

                // The curve must be attached to the range, and the range to the calibration data,
                // before the factory call, which receives the whole object tree.
                calRange.geminiUInverseCurves.Add(curve);

                gpbData.calRangesInfo.Add(calRange);

                // The synthesized data is kept under a "__tmp_"-prefixed key, not under the real
                // key. The next call does not find it in the first lookup, so it builds a fresh
                // default with the then-current date and overwrites this entry.
                sourceData["__tmp_" + kSource] = gpbData;

                result = IRCalData_Factory.New(gpbData);
            }
            return result;
        }

        /// <summary>
        /// Returns the decoded camera-info object from the top level. A missing calibration date is
        /// filled with 2000-01-01 run 1 and a missing software version with 0.0.0, in place, so the
        /// stored object stays patched for later callers. Without that entry, a new object is built
        /// from IRImageInfo.json and CameraInfo.json, or null is returned when there is no
        /// image-info JSON. The built object is not stored, so each such call rebuilds it.
        /// </summary>
        public static THERMAL_IMAGER_INFO_DATA_GPB GetCameraInfo(Dictionary<string, object> sourceData)
        {
            THERMAL_IMAGER_INFO_DATA_GPB gpbData = null;

            const string kCameraInfo = "CameraInfo.gpbenc";
            string kSource = ZipFileLoader.GetKeyFor(kCameraInfo);
            object rawdata = null;

            sourceData.TryGetValue(kSource, out rawdata);
            if (rawdata != null)
            {
                // as-casting gives the very object held in the dictionary, so the null checks
                // below write their defaults into sourceData.
                gpbData = rawdata as THERMAL_IMAGER_INFO_DATA_GPB;

                if (gpbData.cameraCalibrationDate == null)
                {
                    gpbData.cameraCalibrationDate = new CALIBRATION_DATE();
                    gpbData.cameraCalibrationDate.calibrationYear4Digits = 2000;
                    gpbData.cameraCalibrationDate.calibrationMonth = 1;
                    gpbData.cameraCalibrationDate.calibrationDay = 1;
                    gpbData.cameraCalibrationDate.calibrationRun = 1;
                }

                if (gpbData.softwareVersion == null)
                {
                    gpbData.softwareVersion = new VERSION_DATA_VGPB();
                    gpbData.softwareVersion.versionMajor = 0;
                    gpbData.softwareVersion.versionMid = 0;
                    gpbData.softwareVersion.versionMin = 0;
                }

            }
            if (gpbData == null)
            {
                // Image-info JSON for the default frame supplies the IR sizes. Camera-info JSON
                // supplies the serial number and model name.
                Dictionary<string, string> imageInfoJSON = GetImageInfo_Json(DictionaryBufferHelpers.DEFAULT_SINGLE_FRAME_INDEX, sourceData);
                Dictionary<string, string> cameraInfoJSON = GetCameraInfo_Json(sourceData);
                if (imageInfoJSON != null)
                {
                    gpbData = new THERMAL_IMAGER_INFO_DATA_GPB();

                    // The family is always set to TI_FAMILY_COMBOTOOL in this path, whatever the
                    // JSON says.
                    gpbData.cameraFamily = TI_FAMILY.TI_FAMILY_COMBOTOOL;

                    string sn;
                    // The serial number is looked up under "Serial #" first and then under "Serial
                    // " with a trailing space. When neither exists, the field stays unset.
                    bool isSNOK = cameraInfoJSON.TryGetValue("Serial #", out sn);
                    if (!isSNOK)
                    {
                        isSNOK = cameraInfoJSON.TryGetValue("Serial ", out sn);
                    }
                    if (isSNOK)
                    {
                        gpbData.cameraSerialNumber32Chars = sn;
                    }

                    gpbData.cameraAudioCapability = new AUDIO_CAPABILITY_DATA_VGPB();
                    gpbData.cameraAudioCapability.audioDataFormat = AUDIO_DATA_FORMAT.AUDIO_DATA_FORMAT_INVALID;

                    gpbData.cameraCalibrationDate = new CALIBRATION_DATE();
                    // Year 1600, January 1 is the same date value that CreateDefault_ImageInfo_GPB
                    // writes for image times.
                    gpbData.cameraCalibrationDate.calibrationYear4Digits = 1600;
                    gpbData.cameraCalibrationDate.calibrationMonth = 1;
                    gpbData.cameraCalibrationDate.calibrationDay = 1;

                    gpbData.centerPointPixelIndex = -1;

                    // A fixed company name is written here; nothing is read from the JSON for it.
                    gpbData.companyName32Chars = "Selmetra";

                    string model;
                    // The model name prefers "FC Device Name" and falls back to "Model".
                    bool isModelOK = cameraInfoJSON.TryGetValue("FC Device Name", out model);
                    if (!isModelOK)
                    {
                        isModelOK = cameraInfoJSON.TryGetValue("Model", out model);
                    }
                    if (isModelOK)
                    {
                        gpbData.modelName32Chars = model;
                    }

                    gpbData.vlSensorHeight = gpbData.vlSensorHeight = -1;

                    gpbData.softwareVersion = new VERSION_DATA_VGPB();
                    gpbData.softwareVersion.versionMajor = gpbData.softwareVersion.versionMid = gpbData.softwareVersion.versionMin = 0;

                    string arrangedValue = string.Empty;
                    // int.Parse is not inside a try, so a non-numeric height or width throws out
                    // of this method. A height of "120" sets both the effective resolution and the
                    // sensor height to 120, while the presentation height is fixed at 240 (width
                    // likewise, with presentation width 320).
                    if (imageInfoJSON.TryGetValue("height", out arrangedValue))
                    {
                        gpbData.effectiveIRResolutionHeight = gpbData.irSensorHeight = int.Parse(arrangedValue);

                        gpbData.endUserPresentationHeight = 240;
                    }

                    if (imageInfoJSON.TryGetValue("width", out arrangedValue))
                    {
                        gpbData.effectiveIRResolutionWidth = gpbData.irSensorWidth = int.Parse(arrangedValue);

                        gpbData.endUserPresentationWidth = 320;
                    }
                }
            }
            if (gpbData != null)
            {
                // FixupCameraInfoErrors runs on both the decoded and the built object. For the
                // decoded one, any model rename lands in the object stored in the dictionary.
                FixupCameraInfoErrors(ref gpbData);
            }

            return gpbData;
        }
        /// <summary>
        /// Renames the model to the fixed replacement name only when three conditions hold. The
        /// family must be TI_FAMILY_REX. The upper-cased model must contain a match for T.S75\+,
        /// where the dot allows any single character between T and S75+ and the match may sit
        /// anywhere in the name. The IR sensor must be exactly 256x192. Every other camera is left
        /// as it is.
        /// </summary>
        private static void FixupCameraInfoErrors(ref THERMAL_IMAGER_INFO_DATA_GPB cameraInfo)
        {
            // Older versions of the library (I believe only through at version 2.4.2.10) had a bug where cameras in the Rex camera family
            // would be mislabeled as TiS75+. The file itself also had a bug with the trailing '+' causing some language adapters to fail.
            if (cameraInfo.cameraFamily == TI_FAMILY.TI_FAMILY_REX)
            {
                // TiS55-like
                Regex misnamedS75PlusRegEx = new Regex("T.S75\\+");
                // Upper-casing first lets a lower-case model string match the upper-case pattern.
                // A null model name throws here.
                string modelName = cameraInfo.modelName32Chars.ToUpperInvariant();
                Match match = misnamedS75PlusRegEx.Match(modelName);
                if (match.Success)
                {
                    // The miscategorized cameras we've found all have this IR sensor width.
                    if (cameraInfo.irSensorWidth == 256 && cameraInfo.irSensorHeight == 192)
                        cameraInfo.modelName32Chars = "TiS55+";
                }
            }
        }

        /// <summary>
        /// Looks for the FWCS entry in the default frame's sub-dictionary first and at the top
        /// level second, so a frame-level entry wins when both exist. A value of another type
        /// yields null through the as-cast, and no default is built. The frame dictionary is used
        /// without a null check, so sourceData must contain an Images entry that resolves to a
        /// frame.
        /// </summary>
        public static WIRELESS_FWCS_HEADER_VGPB GetMeterData(Dictionary<string, object> sourceData)
        {
            // Selmetra MeterLink data
            WIRELESS_FWCS_HEADER_VGPB gpbData = null;
            Dictionary<string, object> singleFrameData = DictionaryBufferHelpers.GetDatasetForSingleFrame(DictionaryBufferHelpers.DEFAULT_SINGLE_FRAME_INDEX, sourceData);
            string key = ZipFileLoader.GetKeyFor("FWCS");
            object rawdata = null;
            singleFrameData.TryGetValue(key, out rawdata);
            if (rawdata != null)
            {
                gpbData = rawdata as WIRELESS_FWCS_HEADER_VGPB;
            }
            else
            {
                sourceData.TryGetValue(key, out rawdata);
                if (rawdata != null)
                {
                    gpbData = rawdata as WIRELESS_FWCS_HEADER_VGPB;
                }
            }
            return gpbData;
        }

        /// <summary>
        /// Resolves a frame index to its sub-dictionary inside the Images entry. Indexing
        /// sourceData directly means a missing Images key throws KeyNotFoundException, and an
        /// Images value that is not a dictionary gives null. With exactly one key in Images, that
        /// entry is returned whatever its name. Otherwise a key equal to MAIN in any case always
        /// wins, because reaching it replaces any earlier numeric match and ends the loop. Returns
        /// null when nothing matches.
        /// </summary>
        public static Dictionary<string, object> GetDatasetForSingleFrame(int frameIndex, Dictionary<string, object> sourceData)
        {
            // Find the frame that has the requested index (for single-frame data, where we still use the multi-frame archive format)			
            Dictionary<string, object> dict = null;
            Dictionary<string, object> frames = sourceData[ZipFileLoader.GetKeyFor("Images")] as Dictionary<string, object>;
            if (frames != null)
            {
                foreach (string key in frames.Keys)
                {
                    // Special archive case with only Main		
                    if ((1 == frames.Keys.Count) ||
                        (key.ToUpper().CompareTo("MAIN") == 0))
                    {
                        dict = frames[key] as Dictionary<string, object>;
                        break;
                    }
                    try
                    {
                        // Normal case
                        if (!string.IsNullOrEmpty(key))
                        {
                            // Keys are parsed as short, so "3" matches frameIndex 3. Names that do
                            // not parse, including numbers outside -32768..32767 such as "40000",
                            // throw and are skipped by the empty catch.
                            int keyIndex = short.Parse(key);
                            if (frameIndex == keyIndex)
                            {
                                // No break follows a numeric match. If two keys parse to the same
                                // index, such as "1" and "01", the one enumerated last is
                                // returned.
                                dict = frames[key] as Dictionary<string, object>;
                            }
                        }
                    }
                    catch
                    { }
                }
            }
            return dict;
        }

        /// <summary>
        /// Determines if the frame at the given index for Gemini SuperRes data is valid
        /// Primary distinguishing feature: Gemini SuperRes data has dual-sensor irFrames
        /// </summary>
        /// <param name="frameIndex"></param>
        /// <param name="sourceData"></param>
        public static bool SuperResDatasetForSingleFrameExists_Gemini(int frameIndex, Dictionary<string, object> sourceData)
        {
            bool isSuperRes = false;
            object irFrames = null;
            // Only presence matters: a non-null value under "IRx2.data" in the frame gives true,
            // its content is not inspected, and a frame that does not resolve gives false.
            Dictionary<string, object> currentFrameData = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, sourceData);
            if (currentFrameData != null)
            {
                currentFrameData.TryGetValue("IRx2.data", out irFrames);
                if (irFrames != null)
                    isSuperRes = true;
            }
            return isSuperRes;
        }

        /// <summary>
        /// Determines if the frame at the given index for Sierra FocusIR data is valid
        /// </summary>
        /// <param name="frameIndex"></param>
        /// <param name="sourceData"></param>
        public static bool MultiSharpDatasetForSingleFrameExists(int frameIndex, Dictionary<string, object> sourceData)
        {
            bool isMultiSharp = false;
            object irFrames = null;
            // Same presence test as the SuperRes check, but for the "IRxFocus.data" entry.
            Dictionary<string, object> currentFrameData = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, sourceData);
            if (currentFrameData != null)
            {
                currentFrameData.TryGetValue("IRxFocus.data", out irFrames);
                if (irFrames != null)
                    isMultiSharp = true;
            }
            return isMultiSharp;
        }

        /// <summary>
        /// Returns the frame's legacy header stored under keyname, or null when the frame or key is
        /// missing. A byte[] is mapped onto T_DATA_HEADER_V2 from offset 0, and the decoded value
        /// replaces the bytes in the frame dictionary. Later calls therefore take the else branch
        /// and only unbox it.
        /// </summary>
        public static T_DATA_HEADER_V2? GetDatasetForSingleFrame_Romulus(int frameIndex, string keyname, Dictionary<string, object> sourceData)
        {
            T_DATA_HEADER_V2? header = null;

            Dictionary<string, object> dict = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, sourceData);
            if (dict != null)
            {
                object rawdata = null;
                dict.TryGetValue(keyname, out rawdata);
                if (rawdata != null)
                {
                    if (rawdata is byte[])
                    {
                        object data = null;
                        try
                        {
                            data = LegacyIS2.DataSegment.RawDeserialize(rawdata as byte[], 0, typeof(T_DATA_HEADER_V2));
                            dict[keyname] = data;
                        }
                        catch
                        { }
                        // A failed decode leaves data null, and unboxing null into the struct
                        // throws here, outside the try. Undecodable bytes therefore surface as an
                        // exception, not as a null result.
                        header = (T_DATA_HEADER_V2)data;
                    }
                    else
                    {
                        header = (T_DATA_HEADER_V2)rawdata;
                    }
                }
            }
            return header;
        }

        /// <summary>
        /// Reads "CalTempData.gpbenc" from the top-level dictionary, not from a frame, so every
        /// frameIndex yields the same bytes. A value that is not a byte[] gives null.
        /// </summary>
        public static byte[] GetDatasetForSingleFrame_RexSimple(int frameIndex, Dictionary<string, object> sourceData)
        {
            byte[] header = null;
            object rawdata = null;
            if (sourceData.TryGetValue("CalTempData.gpbenc", out rawdata))
            {
                if (rawdata != null)
                {
                    header = rawdata as byte[];
                    return header;
                }
            }
            return header;
        }

        /// <summary>
        /// Returns one of three differently typed results. It returns the string "false" when
        /// "CalTempDataRex.gpbenc" is absent or null. It returns the string "true" when the entry
        /// is present and testOnly is set. Otherwise it returns a TemporaryFileProxy whose file has
        /// received the whole sourceData through ZipFileLoader.SaveToZip. Callers must test the
        /// runtime type.
        /// </summary>
        public static object GetDatasetForSingleFrame_RexFullCapability(int frameIndex, Dictionary<string, object> sourceData, bool testOnly)
        {
            object target = "false";
            object rawdata = null;
            if (sourceData.TryGetValue("CalTempDataRex.gpbenc", out rawdata))
            {
                if (rawdata != null)
                {
                    if (testOnly)
                    {
                        target = "true";
                    }
                    else
                    {
                        // The temporary file goes to the caller inside the proxy. This method
                        // keeps no reference to it after returning.
                        TemporaryFileProxy tempFile = Selmetra.Thermography.IRAccess.Utilities.TemporaryFileProxy.New(null);
                        Selmetra.Thermography.IRAccess.ZipFileLoader.SaveToZip(tempFile.Filename, sourceData, null, false);
                        target = tempFile;
                    }
                }
            }
            return target;
        }

        #endregion

        #region "public: "

        /// <summary>
        /// Resolves the frame's image info from the decoded object under the GetKeyFor form of
        /// IRImageInfo.gpbenc, filling missing presentation flags in place. Failing that, it builds
        /// a default object from IRImageInfo.json, fills it and caches it under the same key, so
        /// later calls take the first branch. Returns null when neither source exists. The frame
        /// dictionary is dereferenced directly, so the frame must resolve.
        /// </summary>
        public static THERMAL_IMAGE_INFO_DATA_VGPB GetImageInfo(int frameIndex, Dictionary<string, object> sourceData)
        {
            THERMAL_IMAGE_INFO_DATA_VGPB gpbData = null;

            Dictionary<string, object> singleFrameData = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, sourceData);
            string kImageInfo = "IRImageInfo.gpbenc";
            string key = ZipFileLoader.GetKeyFor(kImageInfo);
            object rawdata = null;

            singleFrameData.TryGetValue(key, out rawdata);
            if (rawdata != null)
            {
                gpbData = rawdata as THERMAL_IMAGE_INFO_DATA_VGPB;

                // Missing flags get the same values that CreateDefault_ImageInfo_GPB uses: alpha
                // 255, pipMode 0, annotations shown. Because gpbData is the stored object, the
                // patch persists.
                if (gpbData.basicPresentationFlags == null)
                {
                    gpbData.basicPresentationFlags = new THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB();
                    gpbData.basicPresentationFlags.irAlphaLevel = byte.MaxValue;
                    gpbData.basicPresentationFlags.pipMode = 0;
                    gpbData.basicPresentationFlags.showRadiometricAnnotations = true;
                }
            }
            if (gpbData == null)
            {
                string jsonKeyName = ZipFileLoader.GetKeyFor(kImageInfo);
                singleFrameData.TryGetValue(jsonKeyName, out rawdata);
                if (rawdata != null)
                {
                    gpbData = rawdata as THERMAL_IMAGE_INFO_DATA_VGPB;
                }
                else
                {
                    Dictionary<string, string> arrangedData = GetImageInfo_Json(frameIndex, sourceData);
                    if (arrangedData != null)
                    {
                        // The default object supplies date, flags, emissivity and data format. The
                        // JSON overrides only height, width, palette and capture time, and
                        // int.Parse throws on a non-numeric height, width or palette.
                        gpbData = CreateDefault_ImageInfo_GPB();

                        string arrangedValue = string.Empty;
                        if (arrangedData.TryGetValue("height", out arrangedValue))
                        {
                            gpbData.irDataHeight = int.Parse(arrangedValue);
                        }
                        if (arrangedData.TryGetValue("width", out arrangedValue))
                        {
                            gpbData.irDataWidth = int.Parse(arrangedValue);
                        }
                        if (arrangedData.TryGetValue("palette", out arrangedValue))
                        {
                            // A palette setup is created only when the JSON has a palette key.
                            // Without one, irPaletteSetup stays unset and GetPaletteData later
                            // supplies its own default.
                            gpbData.irPaletteSetup = CreateDefault_Palette_GPB();

                            int paletteIndex = int.Parse(arrangedValue);
                            const int kExpectedMaximumIndex = 29;
                            // Indices 0..29 go through the switch, which folds some values onto
                            // others and keeps the rest. 27 becomes 0, 12 becomes 3, 15 and 28
                            // become 4, 14 and 29 become 5, and 8, 13 and 20 become 19, while a
                            // value such as 7 stays 7. Values outside 0..29, such as 30 or -1,
                            // select PALSCHEME_BLUERED.
                            if ((paletteIndex >= 0) && (paletteIndex <= kExpectedMaximumIndex))
                            {
                                int paletteEnumValue = paletteIndex;
                                switch (paletteIndex)
                                {
                                    case 0:
                                    case 27:
                                        {
                                            paletteEnumValue = 0;
                                        }
                                        break;
                                    case 3:
                                    case 12:
                                        {
                                            paletteEnumValue = 3;
                                        }
                                        break;
                                    case 4:
                                    case 15:
                                    case 28:
                                        {
                                            paletteEnumValue = 4;
                                        }
                                        break;
                                    case 5:
                                    case 14:
                                    case 29:
                                        {
                                            paletteEnumValue = 5;
                                        }
                                        break;
                                    case 8:
                                    case 13:
                                    case 19:
                                    case 20:
                                        {
                                            paletteEnumValue = 19;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                // The folded integer is cast straight to PaletteSchemes, so the
                                // mapping depends on the enum's numeric values.
                                gpbData.irPaletteSetup.paletteScheme = (PaletteSchemes)paletteEnumValue;
                            }
                            else if (paletteIndex == 0)
                            {
                                // In early versions of Sierra, the default value was 0 even though the enum is otherwise completely 1-based
                                gpbData.irPaletteSetup.paletteScheme = PaletteSchemes.PALSCHEME_IRONBOW;
                            }
                            else
                            {
                                gpbData.irPaletteSetup.paletteScheme = PaletteSchemes.PALSCHEME_BLUERED;
                            }
                        }

                        if (arrangedData.TryGetValue("capture_time_epoch_ms", out arrangedValue))
                        {
                            // Int64.MinValue marks an unparsed value, but TryParse writes 0 on
                            // failure. Unparsable text therefore yields 1970-01-01 00:00, while a
                            // missing key keeps the default 1600-01-01 date.
                            long epochMilliseconds = Int64.MinValue;
                            Int64.TryParse(arrangedValue, out epochMilliseconds);

                            if (epochMilliseconds != Int64.MinValue)
                            {
                                // The epoch has no DateTimeKind and no time-zone conversion is
                                // applied, so date and time of day are plain offsets from
                                // 1970-01-01 00:00. For example, 90061000 ms gives 1970-01-02 with
                                // 3661000 ms into the day, which is 01:01:01.
                                DateTime file_epoc = new DateTime(1970, 1, 1);
                                DateTime file_time = file_epoc.AddMilliseconds(epochMilliseconds);
                                gpbData.imageDateTime.year4Digits = file_time.Year;
                                gpbData.imageDateTime.month = file_time.Month;
                                gpbData.imageDateTime.day = file_time.Day;
                                gpbData.imageDateTime.millisecondsSinceStartOfTheDay = (int)(file_time.TimeOfDay.TotalMilliseconds);
                            }
                        }
                        // Caching makes the JSON parse a one-time step for this frame. Once this
                        // entry exists, later changes made through PutImageInfo_Json no longer
                        // reach GetImageInfo.
                        singleFrameData[key] = gpbData;
                    }
                }
            }

            return gpbData;
        }
        /// <summary>
        /// Baseline image info for files that carry only JSON. It sets date 1600-01-01 00:00,
        /// full-opacity flags, calibration range 0, palette scaling 0..0 °C, 20 °C background,
        /// emissivity 0.95 and transmission 1.0, with little-endian top-down scalar intensity data.
        /// Sizes and palette are left for the caller.
        /// </summary>
        private static THERMAL_IMAGE_INFO_DATA_VGPB CreateDefault_ImageInfo_GPB()
        {
            THERMAL_IMAGE_INFO_DATA_VGPB gpbData = new THERMAL_IMAGE_INFO_DATA_VGPB();

            gpbData.imageDateTime = new THERMAL_IMAGE_DATE_TIME();
            gpbData.imageDateTime.year4Digits = 1600;
            gpbData.imageDateTime.month = 1;
            gpbData.imageDateTime.day = 1;
            gpbData.imageDateTime.millisecondsSinceStartOfTheDay = 0;

            gpbData.basicPresentationFlags = new THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB();
            gpbData.basicPresentationFlags.irAlphaLevel = byte.MaxValue;
            gpbData.basicPresentationFlags.pipMode = 0;
            gpbData.basicPresentationFlags.showRadiometricAnnotations = true;

            gpbData.calRangeIndex = 0;

            gpbData.cameraPaletteScaling = new FRAME_PALETTESCALE_RANGE();
            gpbData.cameraPaletteScaling.paletteRangeMinTempC = gpbData.cameraPaletteScaling.paletteRangeMaxTempC = 0.0f;

            gpbData.capturedBackgroundTempC = 20.0f;
            gpbData.capturedEmissivity = 0.95f;
            gpbData.capturedTransmissionFactor = 1.0f;

            gpbData.irDataFormat = IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_SCALAR_INTENSITY;
            gpbData.irDataEncoding = ENCODING_ENDIANNESS.T_ENCODING_LITTLE_ENDIAN;

            return gpbData;
        }

        /// <summary>
        /// Grayscale palette of size 255 with both bounds fixed at 0..255, saturation colours off,
        /// linear contrast and alarms disabled. GetImageInfo then overrides only the scheme.
        /// </summary>
        private static IR_PALETTE_DATA_VGPB CreateDefault_Palette_GPB()
        {
            IR_PALETTE_DATA_VGPB palette = new IR_PALETTE_DATA_VGPB()
            {
                paletteSize = 255,
                paletteScheme = Selmetra.Thermography.IRAccess.ProtocolBuffers.PaletteSchemes.PALSCHEME_GRAYSCALE,
                paletteScaleMode = PaletteScaleMode.PSM_FIX_BOTH,
                paletteSaturationColorsChoice =
                    PaletteSaturationColorChoice.PSCC_OFF,
                ultraContrastMode = PaletteModeType.LINEAR,
                paletteRangeMinTempC = 0.0f,
                paletteRangeMaxTempC = 255.0f,
                tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_DISABLED,
                tempAlarmRangeMinTempC = 0.0f,
                tempAlarmRangeMaxTempC = 0.0f,
            };
            return palette;
        }

        /// <summary>
        /// Replaces the frame's "IRImageInfo.json" entry with the given dictionary as an object,
        /// without serializing it, and GetImageInfo_Json then returns it unchanged. It uses the
        /// same literal key as GetImageInfo_Json and returns true unconditionally. A frame that
        /// does not resolve makes the assignment throw.
        /// </summary>
        public static bool PutImageInfo_Json(int frameIndex, Dictionary<string, object> sourceData, Dictionary<string, string> updatedData)
        {
            bool result = true;

            Dictionary<string, object> singleFrameData = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, sourceData);
            string key = "IRImageInfo.json";
            singleFrameData[key] = updatedData;
            return result;
        }

        /// <summary>
        /// Accepts the entry in two shapes. An already built Dictionary&lt;string,string&gt; is
        /// returned as is, and a string is parsed as a JSON object with Json.NET. The parse is not
        /// written back, so a string entry is parsed again on every call. Any other type, or a
        /// missing key, yields null, and JSON errors propagate to the caller.
        /// </summary>
        public static Dictionary<string, string> GetImageInfo_Json(int frameIndex, Dictionary<string, object> sourceData)
        {
            Dictionary<string, string> result = null;

            Dictionary<string, object> singleFrameData = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, sourceData);
            string key = "IRImageInfo.json";
            object rawdata = null;
            singleFrameData.TryGetValue(key, out rawdata);
            if (rawdata != null)
            {
                result = rawdata as Dictionary<string, string>;
                if (result == null)
                {
                    string line = rawdata as string;
                    if (line != null)
                    {
                        // A value wrapped in one pair of square brackets is unwrapped first, so
                        // [{"width":"320"}] becomes {"width":"320"}. The pattern has no
                        // RegexOptions.Singleline, so the dot stops at line breaks and a bracketed
                        // value spanning several lines is left as it is.
                        Regex bracketRegex = new Regex(@"^\[(.*)\]$");
                        Match match = bracketRegex.Match(line);
                        if (match.Success)
                        {
                            // The replacement runs with a 1.5 second match timeout; exceeding it
                            // throws RegexMatchTimeoutException out of this method.
                            line = Regex.Replace(line, @"^\[(.*)\]$", "$1", RegexOptions.None, TimeSpan.FromSeconds(1.5));
                        }
                        // Deserializing into Dictionary<string,string> needs a flat object whose
                        // values convert to strings. A nested object or array value makes Json.NET
                        // throw.
                        result = JsonConvert.DeserializeObject<Dictionary<string, string>>(line);
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Wraps the hand-written parser and turns any exception into null. A missing
        /// CameraInfo.json makes the parser return an empty dictionary, so null here means the text
        /// was present but could not be walked.
        /// </summary>
        public static Dictionary<string, string> GetCameraInfo_Json(Dictionary<string, object> sourceData)
        {
            System.Collections.Generic.Dictionary<string, string> cameraInfo = null;

            try
            {
                cameraInfo = GetCameraInfo_Json_Muse(sourceData);
            }
            catch
            { }

            return cameraInfo;
        }
        /// <summary>
        /// Walks CameraInfo.json token by token and flattens it into one string map. Top-level
        /// string properties are copied by name, and cameraFamily is kept only when it is exactly
        /// "Muse" or equals NIGHTCRAWLER ignoring case. The string properties of devInfo (any
        /// case), whether one object or an array of objects, are merged into the same map, so a
        /// later duplicate key overwrites an earlier one. For example,
        /// {"cameraFamily":"Muse","devInfo":{"Model":"X"}} yields cameraFamily=Muse and Model=X.
        /// </summary>
        public static Dictionary<string, string> GetCameraInfo_Json_Muse(Dictionary<string, object> sourceData)
        {
            Dictionary<string,string> results = new Dictionary<string,string>();
            object rawCameraInfo = null;
            sourceData.TryGetValue("CameraInfo.json", out rawCameraInfo);
            if (rawCameraInfo != null)
            {
                // A non-string entry makes json null, and the StringReader constructor then throws
                // ArgumentNullException, which GetCameraInfo_Json catches.
                string json = rawCameraInfo as string;

                JsonTextReader jsonReader = new JsonTextReader(new StringReader(json));
                bool keepGoing = jsonReader.Read();
                while (keepGoing)
                {
                    // The reader's Value is null for structural tokens such as StartObject, so the
                    // loop advances one token. It then acts only when the current token carries a
                    // non-empty string, which is either a property name or a string value.
                    if (jsonReader.Value == null || string.IsNullOrEmpty(jsonReader.Value as string))
                    {
                        keepGoing = jsonReader.Read();
                    }
                    if (jsonReader.Value != null)
                    {
                        string propertyName = jsonReader.Value as string;
                        if (!string.IsNullOrEmpty(propertyName))
                        {
                            if (propertyName.CompareTo("cameraFamily") == 0)
                            {
                                bool read = jsonReader.Read();
                                if (read)
                                {
                                    string value = jsonReader.Value as string;
                                    if (read)
                                    {
                                        // The "Muse" comparison is case-sensitive, while
                                        // NIGHTCRAWLER is compared after upper-casing, so
                                        // "nightcrawler" is kept but "muse" is dropped.
                                        bool isMatch = (value.CompareTo("Muse") == 0);
                                        if (isMatch)
                                        {
                                            results[propertyName] = value;
                                        }
                                        else if (value.ToUpper().CompareTo("NIGHTCRAWLER") == 0)
                                        {
                                            results[propertyName] = value;
                                        }
                                        keepGoing = jsonReader.Read();
                                    }
                                }
                            }
                            else if (propertyName.ToUpper().CompareTo("DEVINFO") == 0)
                            {
                                // After devInfo the reader sits on its value. A StartArray is
                                // stepped over so that each object in the array is handled by the
                                // loop below, and the closing EndArray is consumed afterwards.
                                bool readOk = jsonReader.Read();
                                bool isArray = false;
                                if (JsonToken.StartArray == jsonReader.TokenType)
                                {
                                    isArray = true;
                                    jsonReader.Read();
                                }
                                while (JsonToken.StartObject == jsonReader.TokenType)
                                {
                                    readOk = jsonReader.Read();
                                    bool isObject = false;
                                    if (JsonToken.StartObject == jsonReader.TokenType)
                                    {
                                        isObject = true;
                                        jsonReader.Read();
                                    }
                                    // Each property name is followed by reading its value and then
                                    // the next token. A value that is not a non-empty string is
                                    // still consumed but not stored, so "Serial #":"123" stores
                                    // 123 while "Count":5 stores nothing.
                                    while (readOk && JsonToken.PropertyName == jsonReader.TokenType)
                                    {
                                        string key = jsonReader.Value as string;
                                        if (!string.IsNullOrEmpty(key))
                                        {
                                            readOk = jsonReader.Read();
                                            string value = jsonReader.Value as string;
                                            if (!string.IsNullOrEmpty(value))
                                            {
                                                results[key] = value;
                                            }
                                            readOk = jsonReader.Read();
                                        }
                                    }
                                    if (isObject)
                                    {
                                        jsonReader.Read();
                                    }
                                    // This read moves past the object's EndObject. The loop
                                    // repeats only if the next token starts another object, as
                                    // with the second element of an array.
                                    keepGoing = jsonReader.Read();
                                }
                                if (isArray)
                                {
                                    jsonReader.Read();
                                }
                            }
                            else
                            {
                                // Any other property with a non-empty string value is stored under
                                // its own name. A property holding an object has a null Value at
                                // this point, so that object's string properties are picked up on
                                // later passes as if they were top-level.
                                string key = jsonReader.Value as string;
                                if (!string.IsNullOrEmpty(key))
                                {
                                    keepGoing = jsonReader.Read();
                                    string value = jsonReader.Value as string;
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        results[key] = value;
                                    }
                                    keepGoing = jsonReader.Read();
                                }
                            }
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Plain data shape with a family name and a devInfo string map, matching the two parts
        /// that GetCameraInfo_Json_Muse treats specially. The parser fills its own flat dictionary,
        /// not this type.
        /// </summary>
        public class CameraInfo_Muse
        {
            public string cameraFamily { get; set; }
            public System.Collections.Generic.IDictionary<string, string> devInfo { get; set; }
        };

        /// <summary>
        /// Always returns true and always sets paletteStruct. It uses the frame's irPaletteSetup
        /// from GetImageInfo when present. Otherwise it supplies a blue-red palette with automatic
        /// scaling over 0..100 °C, minimum spans of 1 °C and alarms off. The ref on sourceData is
        /// never reassigned.
        /// </summary>
        public static bool GetPaletteData(int frameIndex, ref Dictionary<string, object> sourceData, out IR_PALETTE_DATA_VGPB paletteStruct)
        {			
            IR_PALETTE_DATA_VGPB palette = null;
            THERMAL_IMAGE_INFO_DATA_VGPB gpbData = GetImageInfo(frameIndex, sourceData);
            if (gpbData != null)
            {
                palette = gpbData.irPaletteSetup;
            }
            if (palette == null)
            {
                palette = new IR_PALETTE_DATA_VGPB();
                palette.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_DISABLED;
                palette.minAutoPaletteSpanTempC = 1.0f;
                palette.minManualPaletteSpanTempC = 1.0f;
                palette.paletteRangeMinTempC = 0.0f;
                palette.paletteRangeMaxTempC = 100.0f;
                palette.paletteScaleMode = PaletteScaleMode.PSM_AUTO;
                palette.paletteScheme = PaletteSchemes.PALSCHEME_BLUERED;
                palette.paletteSize = 255;
                if (gpbData == null)
                {
                    gpbData = new THERMAL_IMAGE_INFO_DATA_VGPB();
                }
                // A gpbData that came from GetImageInfo is the object stored in the frame
                // dictionary. Attaching the default to it makes later calls return this same
                // palette.
                gpbData.irPaletteSetup = palette;
            }
            paletteStruct = palette;
            return true;
        }
  
        #endregion

        #region "public: control image"
        /// <summary>
        /// Dispatches on family. IR_CAMERA_LEONARDO_FAMILY goes to the Mystique path, which can
        /// synthesize and cache metadata from the image. Every other family only reads the frame's
        /// VLImageInfo entry, and gets null when the entry is missing or of another type.
        /// </summary>
        public static VL_IMAGE_METADATA_VGPB GetControlImageMetaDataForSingleFrame(int frameIndex, IR_CAMERA_FAMILY cameraFamily, Dictionary<string, object> sourceData)
        {
            VL_IMAGE_METADATA_VGPB gpbData = null;

            if (cameraFamily == IR_CAMERA_FAMILY.IR_CAMERA_LEONARDO_FAMILY)
            {
                gpbData = GetControlImageMetaDataForSingleFrame_Mystique(frameIndex, sourceData);
            }
            else // REX, etc
            {
                Dictionary<string, object> dict = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, sourceData);
                if (dict != null)
                {
                    string key = "VLImageInfo";
                    string kImageInfo = ZipFileLoader.GetKeyFor(key);
                    object rawdata = null;

                    dict.TryGetValue(kImageInfo, out rawdata);
                    gpbData = rawdata as VL_IMAGE_METADATA_VGPB;
                }
            }
            return gpbData;
        }

        /// <summary>
        /// Returns the cached VLImageInfo entry if present. Otherwise it produces the control image
        /// and builds metadata from that image's size plus fixed 640x480 field-of-view values,
        /// caching the result under the same key so later calls do not rebuild it.
        /// </summary>
        private static VL_IMAGE_METADATA_VGPB GetControlImageMetaDataForSingleFrame_Mystique(int frameIndex, Dictionary<string, object> sourceData)
        {
            VL_IMAGE_METADATA_VGPB gpbData = null;
            Dictionary<string, object> dict = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, sourceData);
            if (dict != null)
            {
                string key = "VLImageInfo";
                string kImageInfo = ZipFileLoader.GetKeyFor(key);
                object rawdata = null;
                bool hasKey = dict.TryGetValue(kImageInfo, out rawdata);
                if (hasKey)
                {
                    gpbData = rawdata as VL_IMAGE_METADATA_VGPB;
                }
            }
            if (gpbData == null)
            {
                // The two flags passed here do not change the outcome, because the Mystique image
                // path crops only by the fusion region. vlDataWidth and vlDataHeight therefore
                // describe the cropped region, not the whole JPEG.
                System.Drawing.Image img = GetControlImageForSingleFrame_Mystique(frameIndex, IR_CAMERA_FAMILY.IR_CAMERA_LEONARDO_FAMILY, true, true, sourceData);
                if (null != img)
                {
                    gpbData = new VL_IMAGE_METADATA_VGPB();
                    gpbData.vlDataWidth = img.Width;
                    gpbData.vlDataHeight = img.Height;

                    gpbData.fovImageWidth = 640;
                    gpbData.fovImageHeight = 480;
                    gpbData.fovDataRequired = 0;
                    gpbData.fovDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG;
                    gpbData.vlDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG;
                    gpbData.vlOrientation = DATA_ORIENT.DATA_ORIENT_NO_CHANGE;
                    gpbData.pipModeFOVWindowWidth = 640;
                    gpbData.pipModeFOVWindowHeight = 480;
                    // The PIP area is three quarters of the 640x480 window, giving 480x360. The
                    // full-screen window is four thirds of it with integer division: 640*4/3 = 853
                    // and 480*4/3 = 640.
                    gpbData.pipModeAreaWidth = ((gpbData.pipModeFOVWindowWidth) * 3) / 4;
                    gpbData.pipModeAreaHeight = ((gpbData.pipModeFOVWindowHeight) * 3) / 4;
                    gpbData.fsModeFOVWindowWidth = ((gpbData.pipModeFOVWindowWidth) * 4) / 3;
                    gpbData.fsModeFOVWindowHeight = ((gpbData.pipModeFOVWindowHeight) * 4) / 3;
                    gpbData.pipModeFOVWindowX = 0;
                    gpbData.pipModeFOVWindowY = 0;
                    gpbData.fsModeFOVWindowX = 0;
                    gpbData.fsModeFOVWindowY = 0;
                
                    // Stored under the same GetKeyFor key that was read above, so the next call
                    // returns this object from the first lookup.
                    dict[ZipFileLoader.GetKeyFor("VLImageInfo")] = gpbData;
                }
            }
            return gpbData;
        }

        /// <summary>
        /// Produces a frame's visible-light image in four stages. For TI_REX it patches the stored
        /// VL metadata according to which size-encoded JPEG keys exist, and for any family it
        /// derives missing PIP values from the full-screen window. It then picks a region by mode
        /// (full frame, PIP or full-screen), finds a JPEG and crops that region into a new bitmap.
        /// The metadata object is the one held in the frame dictionary, so every patch is written
        /// into sourceData and later calls start from the patched values.
        /// </summary>
        public static System.Drawing.Image GetControlImageForSingleFrame_REX_Family(int frameIndex, IR_CAMERA_FAMILY cameraFamily, bool fullFrame, bool requiredPIPMode, Dictionary<string, object> sourceData)
        {
            System.Drawing.Image img = null;

            // irInfo and cameraInfo are only dereferenced in the 2592x1944 and 1280x960 branches,
            // where the IR width and software version choose the scaling.
            THERMAL_IMAGE_INFO_DATA_VGPB irInfo = GetImageInfo(frameIndex, sourceData);
            THERMAL_IMAGER_INFO_DATA_GPB cameraInfo = GetCameraInfo(sourceData);
            VL_IMAGE_METADATA_VGPB gpbData = GetControlImageMetaDataForSingleFrame(frameIndex, cameraFamily, sourceData);
            if (null != gpbData)
            {
                Dictionary<string, object> dict = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, sourceData);
                if (dict != null)
                {
                    object jpg = null;

                    #region "Patch up insufficient metadata for VL stream in REX family."
                    // Only TI_REX gets the size-based patching and the 320x240 fallback below;
                    // other families go straight to the PIP check.
                    bool validRex = IR_CAMERA_FAMILY.TI_REX == cameraFamily;
                    if (validRex)
                    {
                        // First thing is to patch values to try and make this work with the gstreamer decoded values.
                        const int kRexOuterFovWidth = 640;
                        const int kRexOuterFovHeight = 480;

                        int width = kRexOuterFovWidth;
                        int height = kRexOuterFovHeight;

                        string key = Selmetra.Thermography.IRAccess.Utilities.StringUtilities.EncodingSizeIntoFilename(new System.Drawing.Size(width, height), ".jpg");
                        // Keys are tried in this order: 640x480, then the reported FOV size, then
                        // 2592x1944, then 1280x960. The first key found sets jpg, and that image
                        // is the one cropped later, whatever size the selected mode asks for.
                        bool isOuterSize = dict.TryGetValue(key, out jpg);

                        if (isOuterSize)
                        {
                            gpbData.fovImageWidth = kRexOuterFovWidth;   // 640;
                            gpbData.fovImageHeight = kRexOuterFovHeight; //480;
                            gpbData.vlDataWidth = kRexOuterFovWidth;     // 640;
                            gpbData.vlDataHeight = kRexOuterFovHeight;   // 480;
                            // Only in the case of returning the outer frame setting FsMode values to
                            // be the inner values, just as an attempt to fix Butterfly.
                            if ((gpbData.fsModeFOVWindowX == 0) && (gpbData.fsModeFOVWindowY == 0) &&
                                (320 == gpbData.fsModeFOVWindowWidth) && (240 == gpbData.fsModeFOVWindowHeight))
                            {
                                // A 320x240 full-screen window at the origin becomes 532x400 at
                                // (34,38). That is exactly twice the 266x200 at (17,19) used by
                                // the later 320x240 fallback, so both describe the same area at
                                // 640x480 and 320x240 scale.
                                const int kRexInnerImageStartingX = 34;
                                const int kRexInnerImageStartingY = 38;
                                const int kRexInnerImageWidth = 532;
                                const int kRexInnerImageHeight = 400;

                                gpbData.fsModeFOVWindowX = kRexInnerImageStartingX;
                                gpbData.fsModeFOVWindowY = kRexInnerImageStartingY;
                                gpbData.fsModeFOVWindowWidth = kRexInnerImageWidth;
                                gpbData.fsModeFOVWindowHeight = kRexInnerImageHeight;
                            }
                        }
                        else
                        {
                            // If the requested key is the outer, the values returned in the file didn't match the outer size
                            width = gpbData.fovImageWidth;
                            height = gpbData.fovImageHeight;
                            key = Selmetra.Thermography.IRAccess.Utilities.StringUtilities.EncodingSizeIntoFilename(new System.Drawing.Size(width, height), ".jpg");
                            jpg = null;
                            bool isInnerSize = dict.TryGetValue(key, out jpg);
                            if (isInnerSize)
                            {
                                const int kRexInnerImageWidth = 320;
                                const int kRexInnerImageHeight = 240;

                                // Halving applies only when the VL data is exactly 640x480 and the
                                // FOV exactly 320x240. A window of 532x400 at (34,38) becomes
                                // 266x200 at (17,19), and integer division drops odd remainders.
                                if ((kRexOuterFovWidth == gpbData.vlDataWidth) && (kRexOuterFovHeight == gpbData.vlDataHeight) &&
                                    (kRexInnerImageWidth == gpbData.fovImageWidth) && (kRexInnerImageHeight == gpbData.fovImageHeight))
                                {
                                    gpbData.vlDataWidth = kRexInnerImageWidth;  //320;
                                    gpbData.vlDataHeight = kRexInnerImageHeight; //240;
                                    gpbData.fsModeFOVWindowWidth /= 2;
                                    gpbData.fsModeFOVWindowHeight /= 2;
                                    gpbData.fsModeFOVWindowX /= 2;
                                    gpbData.fsModeFOVWindowY /= 2;
                                }
                            }
                            else
                            {
                                // The header information reports one thing, but the file is different.
                                // We've found samples where the header values didn't match for the outer frame size. 
                                // The resulting files are 2592x1944:
                                //                        "vlDataWidth": 2560,
                                //                        "vlDataHeight": 1920,
                                //                        "fovDataRequired": 0,
                                //                        "fovImageWidth": 640,
                                //                        "fovImageHeight": 480,
                                //                        "vlDataFormat": 4,
                                //                        "fovDataFormat": 4,
                                const int kAlternativeInnerImageWidth = 2592;
                                const int kAlternativeInnerImageHeight = 1944;

                                key = Selmetra.Thermography.IRAccess.Utilities.StringUtilities.EncodingSizeIntoFilename(new System.Drawing.Size(kAlternativeInnerImageWidth, kAlternativeInnerImageHeight), ".jpg");
                                jpg = null;
                                bool isAlternateInnerSize = dict.TryGetValue(key, out jpg);
                                if (isAlternateInnerSize)
                                {
                                    // From here on the VL size reports the 2592x1944 JPEG, and the
                                    // window is rescaled by the IR width in irInfo. IR widths
                                    // other than 384 and 256 leave the window unscaled.
                                    gpbData.vlDataWidth = kAlternativeInnerImageWidth;
                                    gpbData.vlDataHeight = kAlternativeInnerImageHeight;
                                    int resolution = irInfo.irDataWidth;
                                    switch (resolution)
                                    {
                                        case 384:
                                            // The first branch needs a major version of at most 1
                                            // and a middle version above 2, so 1.3 qualifies but
                                            // 2.3 and 1.2 do not. It multiplies the window by 4
                                            // when its width is under 1296, so 266x200 at (17,19)
                                            // becomes 1064x800 at (68,76).
                                            if ((cameraInfo.softwareVersion.versionMajor <= 1) && (cameraInfo.softwareVersion.versionMid > 2))
                                            {
                                                if (gpbData.fsModeFOVWindowWidth * 2 < kAlternativeInnerImageWidth)
                                                {
                                                    gpbData.fsModeFOVWindowWidth *= 4;
                                                    gpbData.fsModeFOVWindowHeight *= 4;
                                                    gpbData.fsModeFOVWindowX *= 4;
                                                    gpbData.fsModeFOVWindowY *= 4;
                                                }
                                            }
                                            else if (gpbData.fsModeFOVWindowWidth < kAlternativeInnerImageWidth / 2)
                                            {
                                                // The full sized image width doesn't match how the 320 images are scaled.
                                                // 2592 / 320 = 8.1, so scale it by 2
                                                gpbData.fsModeFOVWindowWidth *= 2;
                                                // For other versions the window is doubled and
                                                // centred, discarding its offsets. A 532x400 window
                                                // becomes 1064x800 with X = (2592-1064)/2 = 764 and
                                                // Y = (1944-800)/2 = 572.
                                                gpbData.fsModeFOVWindowHeight *= 2;
                                                gpbData.fsModeFOVWindowX = (gpbData.vlDataWidth - gpbData.fsModeFOVWindowWidth) / 2;
                                                gpbData.fsModeFOVWindowY = (gpbData.vlDataHeight - gpbData.fsModeFOVWindowHeight) / 2;
                                            }
                                            break;
                                        case 256:
                                            // For 256-wide IR the window is rescaled only when its
                                            // width is below 648, through the <= 648 test plus the
                                            // strict width*4 < 2592 test. Widths above 300 are
                                            // treated as measured on a 1280x960 frame, and smaller
                                            // ones on a 640x480 frame.
                                            bool is320Scale = gpbData.fsModeFOVWindowWidth <= kAlternativeInnerImageWidth / 4;
                                            if (is320Scale)
                                            {
                                                if (gpbData.fsModeFOVWindowWidth * 4 < kAlternativeInnerImageWidth)
                                                {
                                                    const int kMultiSharpSample = 300;
                                                    if (gpbData.fsModeFOVWindowWidth > kMultiSharpSample)
                                                    {
                                                        // Adjust from 1280x960
                                                        const int kIRTestImageFullWidth = 1280;
                                                        const int kIRTestImageFullHeight = 960;

                                                        // Proportional rescale to 2592x1944, truncating
                                                        // toward zero: width 400 becomes 400/1280*2592 =
                                                        // 810, and X 100 becomes 202.
                                                        gpbData.fsModeFOVWindowWidth = (int)((double)gpbData.fsModeFOVWindowWidth / kIRTestImageFullWidth * gpbData.vlDataWidth);
                                                        gpbData.fsModeFOVWindowHeight = (int)((double)gpbData.fsModeFOVWindowHeight / kIRTestImageFullHeight * gpbData.vlDataHeight);
                                                        gpbData.fsModeFOVWindowX = (int)((double)gpbData.fsModeFOVWindowX / kIRTestImageFullWidth * gpbData.vlDataWidth);
                                                        gpbData.fsModeFOVWindowY = (int)((double)gpbData.fsModeFOVWindowY / kIRTestImageFullHeight * gpbData.vlDataHeight);
                                                    }
                                                    else
                                                    {
                                                        // Adjust from 640x480
                                                        const int kMuseImageFullWidth = 640;
                                                        const int kMuseImageFullHeight = 480;

                                                        // Width 266 becomes 266/640*2592 = 1077, X 17
                                                        // becomes 68, and height 200 becomes 200/480*1944 =
                                                        // 810.
                                                        gpbData.fsModeFOVWindowWidth = (int)((double)gpbData.fsModeFOVWindowWidth / kMuseImageFullWidth * gpbData.vlDataWidth);
                                                        gpbData.fsModeFOVWindowHeight = (int)((double)gpbData.fsModeFOVWindowHeight / kMuseImageFullHeight * gpbData.vlDataHeight);
                                                        gpbData.fsModeFOVWindowX = (int)((double)gpbData.fsModeFOVWindowX / kMuseImageFullWidth * gpbData.vlDataWidth);
                                                        gpbData.fsModeFOVWindowY = (int)((double)gpbData.fsModeFOVWindowY / kMuseImageFullHeight * gpbData.vlDataHeight);
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                }
                                else
                                {
                                    // Test data showed the actual inner size is 1280x960, but the outer size is 2592x1944
                                    // which is not reported in anything yet.
                                    const int kAlternative2InnerImageWidth = 1280;
                                    const int kAlternative2InnerImageHeight = 960;
                                    key = Selmetra.Thermography.IRAccess.Utilities.StringUtilities.EncodingSizeIntoFilename(new System.Drawing.Size(kAlternative2InnerImageWidth, kAlternative2InnerImageHeight), ".jpg");
                                    jpg = null;
                                    isAlternateInnerSize = dict.TryGetValue(key, out jpg);
                                    if (isAlternateInnerSize)
                                    {
                                        // This branch reports 1280x960 and only ever doubles the
                                        // window. It does so for 384-wide IR under the same
                                        // version rule with width under 640, or for 256-wide IR
                                        // with width under 300. For example, 266x200 at (17,19)
                                        // becomes 532x400 at (34,38).
                                        gpbData.vlDataWidth = kAlternative2InnerImageWidth;
                                        gpbData.vlDataHeight = kAlternative2InnerImageHeight;
                                        int resolution = irInfo.irDataWidth;
                                        switch (resolution)
                                        {
                                            case 384:
                                                if ((cameraInfo.softwareVersion.versionMajor <= 1) &&
                                                    (cameraInfo.softwareVersion.versionMid > 2) &&
                                                    (gpbData.fsModeFOVWindowWidth * 2 < kAlternative2InnerImageWidth))
                                                {
                                                    gpbData.fsModeFOVWindowWidth *= 2;
                                                    gpbData.fsModeFOVWindowHeight *= 2;
                                                    gpbData.fsModeFOVWindowX *= 2;
                                                    gpbData.fsModeFOVWindowY *= 2;
                                                }
                                                break;
                                            case 256:
                                                bool is320Scale = gpbData.fsModeFOVWindowWidth <= kAlternative2InnerImageWidth / 4;
                                                if (is320Scale)
                                                {
                                                    if (gpbData.fsModeFOVWindowWidth < 300)
                                                    {
                                                        gpbData.fsModeFOVWindowWidth *= 2;
                                                        gpbData.fsModeFOVWindowHeight *= 2;
                                                        gpbData.fsModeFOVWindowX *= 2;
                                                        gpbData.fsModeFOVWindowY *= 2;
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                }
                            }
                        }

                        // Any TI_REX window still 320x240 at the origin at this point becomes
                        // 266x200 at (17,19). The 640x480 branch has already rewritten that exact
                        // window, so this applies only after the other branches or when none of
                        // the keys matched.
                        if ((gpbData.fsModeFOVWindowX == 0) && (gpbData.fsModeFOVWindowY == 0) &&
                            (320 == gpbData.fsModeFOVWindowWidth) && (240 == gpbData.fsModeFOVWindowHeight))
                        {
                            const int kUsRetailX = 17;
                            const int kUsRetailY = 19;
                            const int kUsRetailWidth = 266;
                            const int kUsRetailHeight = 200;

                            gpbData.fsModeFOVWindowX = kUsRetailX;
                            gpbData.fsModeFOVWindowY = kUsRetailY;
                            gpbData.fsModeFOVWindowWidth = kUsRetailWidth;
                            gpbData.fsModeFOVWindowHeight = kUsRetailHeight;
                        }
                    }
                    #endregion

                    #region "Insufficient PIP metadata"
                    // A negative PIP area height marks missing PIP metadata. The PIP window is
                    // then grown from the full-screen window by the ratio of the FOV to 480x360.
                    // With a 266x200 window at (17,19) and a 640x480 FOV, widthGrowth =
                    // 266*640/480 - 266 = 88 and heightGrowth = 200*480/360 - 200 = 66, giving
                    // 354x266 at (-27,-14).
                    bool isPipMode = (gpbData.pipModeAreaHeight >= 0);
                    if (!isPipMode)
                    {
                        const int kMuseWidthConstant = 480;
                        const int kMuseInnerHeightConstant = 360;

                        int widthFs = gpbData.fsModeFOVWindowWidth;
                        int heightFs = gpbData.fsModeFOVWindowHeight;

                        int totalFovWidth = gpbData.fovImageWidth;
                        int totalFovHeight = gpbData.fovImageHeight;

                        int widthGrowth = widthFs * totalFovWidth / kMuseWidthConstant - widthFs;
                        int heightGrowth = heightFs * totalFovHeight / kMuseInnerHeightConstant - heightFs;

                        gpbData.pipModeFOVWindowWidth = widthFs + widthGrowth;
                        gpbData.pipModeFOVWindowHeight = heightFs + heightGrowth;
                        gpbData.pipModeFOVWindowX = gpbData.fsModeFOVWindowX - widthGrowth / 2;
                        gpbData.pipModeFOVWindowY = gpbData.fsModeFOVWindowY - heightGrowth / 2;
                        gpbData.pipModeAreaWidth = kMuseWidthConstant;
                        gpbData.pipModeAreaHeight = kMuseInnerHeightConstant;
                    }
                    #endregion

                    int selectedWidth = 0;
                    int selectedHeight = 0;
                    int selectedX = 0;
                    int selectedY = 0;
                    // Full frame takes the whole VL size at the origin, PIP takes the PIP window,
                    // and otherwise the full-screen window is used.
                    if (fullFrame)
                    {
                        selectedWidth = gpbData.vlDataWidth;
                        selectedHeight = gpbData.vlDataHeight;
                    }
                    else if (requiredPIPMode)
                    {
                        // The block above leaves the PIP area height non-negative, so this null
                        // return can only come from pipModeAreaWidth being -1.
                        if ((gpbData.pipModeAreaHeight == -1) ||
                            (gpbData.pipModeAreaWidth == -1))
                        {
                            return null;
                        }
                        selectedWidth = gpbData.pipModeFOVWindowWidth;
                        selectedHeight = gpbData.pipModeFOVWindowHeight;
                        selectedX = gpbData.pipModeFOVWindowX;
                        selectedY = gpbData.pipModeFOVWindowY;
                    }
                    else
                    {
                        selectedWidth = gpbData.fsModeFOVWindowWidth;
                        selectedHeight = gpbData.fsModeFOVWindowHeight;
                        selectedX = gpbData.fsModeFOVWindowX;
                        selectedY = gpbData.fsModeFOVWindowY;
                    }
                    // This key matters only when none of the TI_REX lookups found an image. The
                    // first key starting with it, ignoring case, is taken without checking its
                    // type.
                    string jpegFilenameKey = Selmetra.Thermography.IRAccess.Utilities.StringUtilities.EncodingSizeIntoFilename(new System.Drawing.Size(selectedWidth, selectedHeight), ".jpg");

                    if (jpg == null)
                    {
                        foreach (string key in dict.Keys)
                        {
                            if (key.StartsWith(jpegFilenameKey, StringComparison.InvariantCultureIgnoreCase))
                            {
                                jpg = dict[key];
                                break;
                            }
                        }
                    }

                    if (jpg != null)
                    {
                        // Bytes are decoded into a temporary Bitmap and copied, because GDI+ needs
                        // its source stream to stay open for the life of a stream-built Bitmap.
                        // The copy lets both the stream and the decoded bitmap be disposed. A
                        // decode failure leaves img null for the fallback below.
                        if (jpg is byte[])
                        {
                            byte[] jpgBytes = jpg as byte[];
                            try
                            {
                                using (MemoryStream ms = new MemoryStream(jpgBytes))
                                {
                                    using (System.Drawing.Bitmap decoded = new System.Drawing.Bitmap(ms))
                                    {
                                        img = new System.Drawing.Bitmap(decoded);
                                    }
                                }
                            }
                            catch
                            { }
                        }
                        else
                        {
                            // A non-byte value is used only if it is already an Image; anything
                            // else leaves img null.
                            img = jpg as System.Drawing.Image;
                        }
                    }
                    // Fixup to make sure there's a return when otherwise impossible
                    if (img == null)
                    {
                        // Fallback: any key that starts with the VL size encoding with an empty
                        // extension qualifies, whatever its suffix. The first decodable byte entry
                        // ends the search and a failed decode moves on. A non-byte entry is taken
                        // but does not stop the loop, so a later match can replace it.
                        int width = gpbData.vlDataWidth;
                        int height = gpbData.vlDataHeight;
                        jpegFilenameKey = Selmetra.Thermography.IRAccess.Utilities.StringUtilities.EncodingSizeIntoFilename(new System.Drawing.Size(width, height), "");
                        foreach (string key in dict.Keys)
                        {
                            if (key.StartsWith(jpegFilenameKey, StringComparison.InvariantCultureIgnoreCase))
                            {
                                object rawJpg = dict[key];
                                if (rawJpg is byte[])
                                {
                                    byte[] jpgBytes = rawJpg as byte[];
                                    try
                                    {
                                        using (MemoryStream ms = new MemoryStream(jpgBytes))
                                        {
                                            using (System.Drawing.Bitmap decoded = new System.Drawing.Bitmap(ms))
                                            {
                                                img = new System.Drawing.Bitmap(decoded);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                    break;
                                }
                                else
                                {
                                    img = rawJpg as System.Drawing.Image;
                                }
                            }
                        }
                    }
                    // Make the frame fullsized.
                    // This is normally not part of the library, but removing this causes visible difference.
                    if ((null != img) && (selectedWidth > 0) && (selectedHeight > 0))
                    {
                        // Graphics.FromImage cannot draw onto indexed pixel formats (nor, under
                        // libgdiplus, onto 16-bit ones). Every format except the two RGB formats
                        // listed is therefore replaced by 32bpp ARGB for the target bitmap.
                        System.Drawing.Imaging.PixelFormat format = img.PixelFormat;

                        // cause Indexed content to fail - make this hmore generic
                        switch (format)
                        {
                            case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                            case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                                // accept
                                break;
                            default:
                                format = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
                                break;
                        }
                        // The output bitmap has the selected size. The source rectangle of the
                        // same size at (selectedX, selectedY) is drawn into it, so the copy is 1:1
                        // with no scaling.
                        System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(selectedWidth, selectedHeight, format);
                        using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
                        {
                            System.Drawing.Rectangle targetRect;
                            if (gpbData != null)
                            {
                                targetRect = new System.Drawing.Rectangle(0, 0, selectedWidth, selectedHeight);
                                targetRect.Offset(selectedX, selectedY);
                            }
                            else
                            {
                                targetRect = new System.Drawing.Rectangle(0, 0, gpbData.vlDataWidth, gpbData.vlDataHeight);
                            }
                            try
                            {
                                // Drawing failures are swallowed, and the bitmap of the selected
                                // size is still returned without the image content.
                                g.DrawImage(
                                        img,
                                        new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height),
                                        targetRect,
                                        System.Drawing.GraphicsUnit.Pixel);
                            }
                            catch
                            { }
                        }
                        img = bmp;
                    }
                }
            }
            return img;
        }

        /// <summary>
        /// Public entry for a frame's visible-light image. IR_CAMERA_LEONARDO_FAMILY uses the
        /// fusion-region path, and TI_REX is handed to GetControlImageForSingleFrame_REX_Family
        /// once metadata and frame are known to exist. Any other family selects a region from the
        /// stored metadata without patching it, finds the matching JPEG and crops it. Returns null
        /// when metadata or frame is missing, or when PIP is requested and either PIP area value is
        /// -1.
        /// </summary>
        public static System.Drawing.Image GetControlImageForSingleFrame(int frameIndex, IR_CAMERA_FAMILY cameraFamily, bool fullFrame, bool requiredPIPMode, Dictionary<string, object> sourceData)
        {
            System.Drawing.Image img = null;
            if (cameraFamily == IR_CAMERA_FAMILY.IR_CAMERA_LEONARDO_FAMILY)
            {
                img = GetControlImageForSingleFrame_Mystique(frameIndex, cameraFamily, fullFrame, requiredPIPMode, sourceData);
            }
            else
            {
                VL_IMAGE_METADATA_VGPB gpbData = GetControlImageMetaDataForSingleFrame(frameIndex, cameraFamily, sourceData);
                if (null != gpbData)
                {
                    Dictionary<string, object> dict = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, sourceData);
                    if (dict != null)
                    {
                        // StM-43320 - Detect the special case where a returned IR frame is very low vs. the VL frame.
                        // The retail case is: a stream of 320x240 from a Muse 1280x960 camera.  In that case, the code
                        // expects an well-defined set of jpg files, but Muse only gives [0].main, so these tests
                        // will always fall into the simple path (which has been verified through watching the execution)
                        if (IR_CAMERA_FAMILY.TI_REX == cameraFamily)
                        {
                            // StM-43320 - The requested solution is to represent an IR sized VL picture exactly.
                            // Get the values from GetControlImageForSingleFrame_REX_Family, and return at this time:
                            return GetControlImageForSingleFrame_REX_Family(frameIndex, cameraFamily, fullFrame, requiredPIPMode, sourceData);
                        }
                        int selectedX = 0;
                        int selectedY = 0;
                        int selectedWidth;
                        int selectedHeight;
                        if (fullFrame)
                        {
                            selectedWidth = gpbData.vlDataWidth;
                            selectedHeight = gpbData.vlDataHeight;
                        }
                        else if (requiredPIPMode)
                        {
                            // There is no PIP synthesis in this path, so metadata with a -1 PIP
                            // area returns null in PIP mode.
                            if ((gpbData.pipModeAreaHeight == -1) ||
                                (gpbData.pipModeAreaWidth == -1))
                            {
                                return null;
                            }
                            selectedWidth = gpbData.pipModeFOVWindowWidth;
                            selectedHeight = gpbData.pipModeFOVWindowHeight;
                            selectedX = gpbData.pipModeFOVWindowX;
                            selectedY = gpbData.pipModeFOVWindowY;
                        }
                        else
                        {
                            selectedWidth = gpbData.fsModeFOVWindowWidth;
                            selectedHeight = gpbData.fsModeFOVWindowHeight;
                            selectedX = gpbData.fsModeFOVWindowX;
                            selectedY = gpbData.fsModeFOVWindowY;
                        }
                        string jpegFilenameKey = Selmetra.Thermography.IRAccess.Utilities.StringUtilities.EncodingSizeIntoFilename(new System.Drawing.Size(selectedWidth, selectedHeight), ".jpg");

                        // Metadata reporting 640x481 VL data with a 400x300 selection has its JPEG
                        // looked up under the 640x480 key, while the crop still uses the 400x300
                        // selection.
                        if (640 == gpbData.vlDataWidth && 481 == gpbData.vlDataHeight && 400 == selectedWidth && 300 == selectedHeight)
                        {
                            const int extraEnergy = 480; // rather than 481, which is what it lists.
                            jpegFilenameKey = Selmetra.Thermography.IRAccess.Utilities.StringUtilities.EncodingSizeIntoFilename(new System.Drawing.Size(gpbData.vlDataWidth, extraEnergy), ".jpg");
                        }

                        // Every matching key is decoded in turn with no break after success, so
                        // when several keys share the prefix the last decodable one wins.
                        foreach (string key in dict.Keys)
                        {
                            if (key.StartsWith(jpegFilenameKey, StringComparison.InvariantCultureIgnoreCase))
                            {
                                object jpg = dict[key];

                                if (jpg is byte[])
                                {
                                    byte[] jpgBytes = jpg as byte[];
                                    try
                                    {
                                        using (MemoryStream ms = new MemoryStream(jpgBytes))
                                        {
                                            using (System.Drawing.Bitmap decoded = new System.Drawing.Bitmap(ms))
                                            {
                                                img = new System.Drawing.Bitmap(decoded);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    img = jpg as System.Drawing.Image;
                                }
                            }
                        }

                        if (img == null)
                        {
                            // Same fallback as in the REX path: any key starting with the VL size
                            // encoding, where the first decodable byte entry wins.
                            int width = gpbData.vlDataWidth;
                            int height = gpbData.vlDataHeight;
                            jpegFilenameKey = Selmetra.Thermography.IRAccess.Utilities.StringUtilities.EncodingSizeIntoFilename(new System.Drawing.Size(width, height), "");
                            foreach (string key in dict.Keys)
                            {
                                if (key.StartsWith(jpegFilenameKey, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    object rawJpg = dict[key];
                                    if (rawJpg is byte[])
                                    {
                                        byte[] jpgBytes = rawJpg as byte[];
                                        try
                                        {
                                            using (MemoryStream ms = new MemoryStream(jpgBytes))
                                            {
                                                using (System.Drawing.Bitmap decoded = new System.Drawing.Bitmap(ms))
                                                {
                                                    img = new System.Drawing.Bitmap(decoded);
                                                }
                                            }
                                        }
                                        catch
                                        {
                                            continue;
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        img = rawJpg as System.Drawing.Image;
                                    }
                                }
                            }
                        }

                        if ((null != img) && (selectedWidth > 0) && (selectedHeight > 0))
                        {
                            // Same format rule as in the REX path: only 24bpp and 32bpp RGB
                            // sources keep their format. Every other format, indexed ones
                            // included, gets a 32bpp ARGB target so that Graphics.FromImage can
                            // draw onto it.
                            System.Drawing.Imaging.PixelFormat format = img.PixelFormat;

                            // cause Indexed content to fail - make this hmore generic
                            switch (format)
                            {
                                    case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                                case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                                    // accept
                                    break;
                                default:
                                    format = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
                                    break;
                            }
                            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(selectedWidth, selectedHeight, format);
                            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
                            {
                                System.Drawing.Rectangle targetRect;
                                if (gpbData != null)
                                {
                                    targetRect = new System.Drawing.Rectangle(0, 0, selectedWidth, selectedHeight);
                                    targetRect.Offset(selectedX, selectedY);
                                }
                                else
                                {
                                    targetRect = new System.Drawing.Rectangle(0, 0, gpbData.vlDataWidth, gpbData.vlDataHeight);
                                }
                                try
                                {
                                    g.DrawImage(
                                        img,
                                        new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height),
                                        targetRect,
                                        System.Drawing.GraphicsUnit.Pixel);
                                }
                                catch
                                {
                                }
                            }
                            img = bmp;
                        }
                    }
                }
            }
            return img;
        }

        /// <summary>
        /// Checks availability without decoding anything. IR_CAMERA_LEONARDO_FAMILY needs a key
        /// starting with VL.jpg, and other families need any key starting with the VL size encoding
        /// from the stored metadata. The metadata is used as stored, without the TI_REX size
        /// patching, so only a JPEG named for the reported VL size counts.
        /// </summary>
        public static bool HasControlImageForSingleFrame(int frameIndex, IR_CAMERA_FAMILY cameraFamily, Dictionary<string, object> sourceData)
        {
            bool isValid = false;
            if (cameraFamily == IR_CAMERA_FAMILY.IR_CAMERA_LEONARDO_FAMILY)
            {
                isValid = HasControlImageForSingleFrame_Mystique(frameIndex, cameraFamily, sourceData);
            }
            else
            {
                VL_IMAGE_METADATA_VGPB gpbData = GetControlImageMetaDataForSingleFrame(frameIndex, cameraFamily, sourceData);
                if (null != gpbData)
                {
                    int width = gpbData.vlDataWidth;
                    int height = gpbData.vlDataHeight;
                    string jpegFilenameKey = Selmetra.Thermography.IRAccess.Utilities.StringUtilities.EncodingSizeIntoFilename(new System.Drawing.Size(width, height), ".jpg");
                    // Files that report a 640x481 VL frame store their JPEG under 640x480.
                    if (640 == gpbData.vlDataWidth && 481 == gpbData.vlDataHeight)
                    {
                        const int extraEnergy = 480; // rather than 481, which is what it lists.
                        jpegFilenameKey = Selmetra.Thermography.IRAccess.Utilities.StringUtilities.EncodingSizeIntoFilename(new System.Drawing.Size(gpbData.vlDataWidth, extraEnergy), ".jpg");
                    }

                    Dictionary<string, object> dict = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, sourceData);
                    if (dict != null)
                    {
                        foreach (string key in dict.Keys)
                        {
                            if (key.StartsWith(jpegFilenameKey, StringComparison.InvariantCultureIgnoreCase))
                            {
                                isValid = true;
                            }
                        }
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// True only when the camera-info JSON could be walked (GetCameraInfo_Json returned
        /// non-null, even if empty) and the frame has a key starting with VL.jpg, ignoring case. A
        /// cached rotated bitmap is not taken into account.
        /// </summary>
        private static bool HasControlImageForSingleFrame_Mystique(int frameIndex, IR_CAMERA_FAMILY cameraFamily, Dictionary<string, object> sourceData)
        {
            bool isValid = false;

            Dictionary<string, string> jsonDict = GetCameraInfo_Json(sourceData);
            if (null != jsonDict)
            {
                Dictionary<string, object> dict = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, sourceData);
                if (dict != null)
                {
                    foreach (string key in dict.Keys)
                    {
                        if (key.StartsWith(expectedFilename, StringComparison.InvariantCultureIgnoreCase))
                        {
                            isValid = true;
                            break;
                        }
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// Builds the IR_CAMERA_LEONARDO_FAMILY image. For a NIGHTCRAWLER family, a fusion
        /// rectangle comes from four VLFusion values in CameraInfo.json. The frame's VL.jpg is
        /// decoded, rotated by the negated VLIRTilt value about the rectangle's centre and cached
        /// in sourceData, and the region is then cut out with PixelUtilities.SelectRegion.
        /// fullFrame and requiredPIPMode do not affect the result.
        /// </summary>
        private static System.Drawing.Image GetControlImageForSingleFrame_Mystique(int frameIndex, IR_CAMERA_FAMILY cameraFamily, bool fullFrame, bool requiredPIPMode, Dictionary<string, object> sourceData)
        {
            System.Drawing.Image img = null;
            System.Drawing.Bitmap bmp = null;
            // Starting region: a 10x10 rectangle at the origin, which stays in force unless the
            // fusion values replace it.
            System.Drawing.Rectangle pipRegion = new System.Drawing.Rectangle(0, 0, 10, 10);
            // Rotation centre; it stays (0,0) unless a fusion region is computed.
            System.Drawing.Point fusionPointToApplyRectangle = new System.Drawing.Point(0, 0);

            Dictionary<string, string> jsonDict = GetCameraInfo_Json(sourceData);
            if (null != jsonDict)
            {
                string jCameraInfo = string.Empty;
                bool hasFamily = jsonDict.TryGetValue("cameraFamily", out jCameraInfo);
                bool hasFusionRegion = false;
                // The family value is upper-cased before comparing, so any casing of nightcrawler
                // enables the fusion region.
                if (hasFamily && jCameraInfo.ToUpper().CompareTo("NIGHTCRAWLER") == 0)
                {
                    hasFusionRegion = true;
                }
                if (hasFusionRegion)
                {
                    float x1, x2, y1, y2;
                    // The indexer throws KeyNotFoundException if any of the four VLFusion keys is
                    // missing, and nothing here catches it. An unparsable value leaves that
                    // coordinate at 0.
                    float.TryParse(jsonDict["VLFusionXStart"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x1);
                    float.TryParse(jsonDict["VLFusionYStart"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y1);
                    float.TryParse(jsonDict["VLFusionXStop"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x2);
                    float.TryParse(jsonDict["VLFusionYStop"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y2);

                    // JSON is 0-based, but image data is 1-based, so fix that issue.
                    x1 += 1;
                    x2 += 1;

                    // Negative coordinates are clamped to 0 after the shift. XStart -1, XStop 159,
                    // YStart 0 and YStop 119 give x1 0 and x2 160, the rectangle (0,0,160,119) and
                    // the centre (80,59).
                    if (0 > x1)
                    {
                        x1 = 0;
                    }
                    if (0 > y1)
                    {
                        y1 = 0;
                    }
                    if (0 > x2)
                    {
                        x2 = 0;
                    }
                    if (0 > y2)
                    {
                        y2 = 0;
                    }

                    // The float-to-int casts truncate toward zero, so 10.7 becomes 10, and a stop
                    // below its start gives a negative width or height.
                    pipRegion = new System.Drawing.Rectangle((int)x1, (int)y1, (int)(x2 - x1), (int)(y2 - y1));
                    fusionPointToApplyRectangle = new System.Drawing.Point((pipRegion.Right + pipRegion.Left) / 2, (pipRegion.Top + pipRegion.Bottom) / 2);
                }
                object rawBmp = null;
                // The cached bitmap sits in the top-level dictionary, not per frame. Once any
                // frame has been rotated, that same rotated bitmap is reused for every frame
                // index, and the tilt is not applied again.
                bool hasRotatedImage = sourceData.TryGetValue(transientImageIdentifier, out rawBmp);
                if (hasRotatedImage && (null != rawBmp))
                {
                    bmp = (System.Drawing.Bitmap)rawBmp;
                }
                else
                {
                    if (null != jsonDict)
                    {
                        float tilt = 0.0f;
                        string gyro_board = string.Empty;
                        // Without a VLIRTilt value no JPEG is decoded, bmp stays null and the
                        // method returns null. An unparsable tilt leaves 0, so the image still
                        // goes through RotateImg with angle 0.
                        if (jsonDict.TryGetValue("VLIRTilt", out gyro_board))
                        {
                            float.TryParse(gyro_board, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tilt);
                            tilt *= -1.0f;
                            Dictionary<string, object> dict = DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, sourceData);
                            if (dict != null)
                            {
                                // The first key starting with VL.jpg that decodes ends the loop; a
                                // failed decode moves on to the next key.
                                foreach (string key in dict.Keys)
                                {
                                    if (key.StartsWith(expectedFilename, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        byte[] jpgBytes = dict[key] as byte[];
                                        if (jpgBytes != null)
                                        {
                                            try
                                            {
                                                using (MemoryStream ms = new MemoryStream(jpgBytes))
                                                {
                                                    using (System.Drawing.Bitmap decoded = new System.Drawing.Bitmap(ms))
                                                    {
                                                        bmp = new System.Drawing.Bitmap(decoded);
                                                    }
                                                }
                                                break;
                                            }
                                            catch
                                            {
                                                continue;
                                            }
                                        }
                                        bmp = rawBmp as System.Drawing.Bitmap;
                                    }
                                }
                            }
                        }
                        if (bmp != null)
                        {
                            // RotateImg receives the negated tilt, the fusion centre and
                            // Color.Transparent as its last argument, so a VLIRTilt of 1.5 is
                            // applied as -1.5.
                            bmp = PixelUtilities.RotateImg(bmp, fusionPointToApplyRectangle, tilt, System.Drawing.Color.Transparent);
                        }
                    }
                    if (null != bmp)
                    {
                        // Caching the rotated bitmap lets later calls skip both decoding and
                        // rotation.
                        sourceData[transientImageIdentifier] = bmp;
                    }
                }

                if (null != bmp)
                {
                    // A zero-width or zero-height region, as when XStart and XStop are equal,
                    // selects the whole bitmap instead.
                    if (pipRegion.Width == 0 || pipRegion.Height == 0)
                    {
                        pipRegion = new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height);
                    }
                    img = Selmetra.Thermography.IRAccess.Utilities.PixelUtilities.SelectRegion(bmp, pipRegion);
                }
            }
            return img;
        }
        #endregion

        /// <summary>
        /// Plain lookup of the protocol-buffer calibration under the GetKeyFor form of
        /// CalibrationData. Returns null when the entry is absent or of another type, with none of
        /// the fallbacks GetCalibrationData applies.
        /// </summary>
        public static ProtocolBuffers.CALIBRATION_DATA_VGPB GetCalibrationData_Gemini(Dictionary<string, object> sourceDataDictionary)
        {
            ProtocolBuffers.CALIBRATION_DATA_VGPB result = null;

            const string kCalibrationData = "CalibrationData";
            string kSource = ZipFileLoader.GetKeyFor(kCalibrationData);
            object rawdata = null;
            sourceDataDictionary.TryGetValue(kSource, out rawdata);
            if (rawdata != null)
            {
                result = rawdata as ProtocolBuffers.CALIBRATION_DATA_VGPB;
            }
            return result;
        }

        /// <summary>
        /// Reads the CalibrationData.Romulus entry as a decoded value. Until GetCalibrationData has
        /// run, the entry may still be a raw byte[] and the cast throws InvalidCastException, so
        /// that call must come first to replace the bytes.
        /// </summary>
        public static ROMULUS_CALIBRATION_DATA_V3 GetCalibrationData_Romulus(Dictionary<string, object> sourceDataDictionary)
        {
            ROMULUS_CALIBRATION_DATA_V3 result;

            const string kCalibrationData = "CalibrationData.Romulus";
            object rawdata = null;
            sourceDataDictionary.TryGetValue(kCalibrationData, out rawdata);
            if (rawdata != null)
            {
                result = (ROMULUS_CALIBRATION_DATA_V3)rawdata;
            }
            else
            {
                result = default(ROMULUS_CALIBRATION_DATA_V3);
                result.version = 0;  // a version of 0 signals an error
            }
            return result;
        }
        /// <summary>
        /// Same order rule as the Romulus reader: GetCalibrationData must first replace raw Nemesis
        /// bytes with the decoded value, or the cast throws.
        /// </summary>
        public static NEMESIS_CALIBRATION_DATA_V1 GetCalibrationData_Nemesis(Dictionary<string, object> sourceDataDictionary)
        {
            NEMESIS_CALIBRATION_DATA_V1 result;

            const string kCalibrationData = "CalibrationData.Nemesis";
            object rawdata = null;
            sourceDataDictionary.TryGetValue(kCalibrationData, out rawdata);
            if (rawdata != null)
            {
                result = (NEMESIS_CALIBRATION_DATA_V1)rawdata;
            }
            else
            {
                result = default(NEMESIS_CALIBRATION_DATA_V1);
                result.version = 0;  // a version of 0 signals an error
            }
            return result;
        }

        /// <summary>
        /// Reads the XML document from a nested dictionary: the Annotations entry, then the
        /// ImageAnnotations.xml entry inside it, both under their GetKeyFor forms. Returns null
        /// when either level is missing or of another type.
        /// </summary>
        public static System.Xml.XmlDocument GetAnnotationsXmlDoc(Dictionary<string, object> sourceData)
        {
            System.Xml.XmlDocument doc = null;

            const string kAnnotations = "Annotations";
            const string kImageAnnotations = "ImageAnnotations.xml";
            string kSource = ZipFileLoader.GetKeyFor(kAnnotations);
            object rawdata = null;

            sourceData.TryGetValue(kSource, out rawdata);
            if (rawdata != null)
            {
                Dictionary<string, object> embeddedDict = rawdata as Dictionary<string, object>;
                if (embeddedDict != null)
                {
                    embeddedDict.TryGetValue(ZipFileLoader.GetKeyFor(kImageAnnotations), out rawdata);
                    if (rawdata != null)
                    {
                        doc = rawdata as System.Xml.XmlDocument;
                    }
                }
            }
            return doc;
        }
        /// <summary>
        /// Stores doc in the Annotations sub-dictionary, creating it when the key is absent, and
        /// returns true. Returns false when the existing entry is not a dictionary. The inner entry
        /// uses the literal ImageAnnotations.xml name while GetAnnotationsXmlDoc looks it up
        /// through GetKeyFor, so a round trip depends on those two names being equal.
        /// </summary>
        public static bool PutAnnotationsXmlDoc(Dictionary<string, object> sourceData, System.Xml.XmlDocument doc)
        {
            bool result = false;

            const string kAnnotations = "Annotations";
            const string kImageAnnotations = "ImageAnnotations.xml";
            string kSource = ZipFileLoader.GetKeyFor(kAnnotations);
            object rawdata = null;
            Dictionary<string, object> items = null;

            sourceData.TryGetValue(kSource, out rawdata);
            if (rawdata != null)
            {
                items = rawdata as Dictionary<string, object>;
            }
            else
            {
                items = new Dictionary<string, object>();
                // A key that exists but holds null also reaches this branch, and Add then throws
                // ArgumentException because the key is already present.
                sourceData.Add(kSource, items);
            }
            if (items != null)
            {
                if (items.ContainsKey(kImageAnnotations))
                {
                    items[kImageAnnotations] = doc;
                    result = true;
                }
                else
                {
                    items.Add(kImageAnnotations, doc);
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the Images/Main sub-dictionary, creating either level when missing, under the
        /// literal names Images and Main. Wherever GetDatasetForSingleFrame reads that same Images
        /// entry, the Main key created here wins for every frame index. Returns null when an
        /// existing level has another type, and any exception is swallowed.
        /// </summary>
        public static Dictionary<string, object> GetImagesMainDictionary(Dictionary<string, object> sourceDictionary)
        {
            Dictionary<string, object> imagesDictionary = null;
            Dictionary<string, object> mainDictionary = null;
            string kImagesKey = "Images";
            string kMainKey = "Main";
            object rawData = null;
            try
            {
                if (!sourceDictionary.TryGetValue(kImagesKey, out rawData))
                {
                    imagesDictionary = new Dictionary<string, object>();
                    sourceDictionary.Add(kImagesKey, imagesDictionary);
                }
                else
                {
                    imagesDictionary = rawData as System.Collections.Generic.Dictionary<string, object>;
                }
                if (imagesDictionary != null)
                {
                    if (!imagesDictionary.TryGetValue(kMainKey, out rawData))
                    {
                        mainDictionary = new Dictionary<string, object>();
                        imagesDictionary.Add(kMainKey, mainDictionary);
                    }
                    else
                    {
                        mainDictionary = rawData as System.Collections.Generic.Dictionary<string, object>;
                    }
                }
            }
            catch
            { }
            return mainDictionary;
        }

        /// <summary>
        /// Returns the top-level metadata.json text. A missing key or null value gives an empty
        /// string, while a non-string value gives null through the as-cast.
        /// </summary>
        public static string GetAssetInfo_Json(Dictionary<string, object> sourceData)
        {
            object rawdata = null;
            sourceData.TryGetValue("metadata.json", out rawdata);
            if (rawdata != null)
            {
                return rawdata as string;
            }
            return string.Empty;
        }
        /// <summary>
        /// Writes value, reads it back and returns it when the stored string compares equal. A null
        /// value reads back as null and yields an empty string, so the result cannot tell an empty
        /// value from a null one.
        /// </summary>
        public static string SetAssetInfo_Json(Dictionary<string, object> sourceData, string value)
        {
            sourceData["metadata.json"] = value;
            object rawdata = null;
            sourceData.TryGetValue("metadata.json", out rawdata);
            if (rawdata != null)
            {
                string result = rawdata as string;
                if (result.CompareTo(value) == 0)
                {
                    return result;
                }
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Creates four markers keyed by file-style names, storing the inner point or rectangle
        /// rather than the wrapper. Centerpoint sits at (w/2-1, h/2-1) and Centerbox spans
        /// (w/4,h/4) to (3w/4,3h/4), both disabled. Hotpoint and Coldpoint sit at (-1,-1) and stay
        /// enabled by the characteristics default. For 320x240 this gives a centre of (159,119) and
        /// a box of (80,60)-(240,180).
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, object> CreateMarkerDataset_Standard(int irWidth, int irHeight)
        {
            // Build the standard marker entries, so that the apps only need to overwrite entries.
            System.Collections.Generic.Dictionary<string, object> result = new System.Collections.Generic.Dictionary<string, object>();
            USER_DEFINED_MARKER_WRAPPER itemOne = DictionaryBufferHelpers.CreateMarkerPoint();
            itemOne.markerPoint.markerPixelIndex.X = irWidth / 2 - 1;
            itemOne.markerPoint.markerPixelIndex.Y = irHeight / 2 - 1;
            itemOne.markerPoint.characteristics.markerName = "Centerpoint";
            itemOne.markerPoint.characteristics.markerEnabledFlag = false;

            USER_DEFINED_MARKER_WRAPPER itemTwo = DictionaryBufferHelpers.CreateMarkerRectangle();
            itemTwo.markerRectangle.markerPixelIndexUL.X = irWidth / 4;
            itemTwo.markerRectangle.markerPixelIndexUL.Y = irHeight / 4;
            itemTwo.markerRectangle.markerPixelIndexLR.X = irWidth * 3 / 4;
            itemTwo.markerRectangle.markerPixelIndexLR.Y = irHeight * 3 / 4;
            itemTwo.markerRectangle.characteristics.markerName = "Centerbox";
            itemTwo.markerRectangle.characteristics.markerEnabledFlag = false;

            USER_DEFINED_MARKER_WRAPPER itemThree = DictionaryBufferHelpers.CreateMarkerPoint();
            itemThree.markerPoint.markerPixelIndex.X = -1;
            itemThree.markerPoint.markerPixelIndex.Y = -1;
            itemThree.markerPoint.characteristics.markerName = "Hotpoint";

            USER_DEFINED_MARKER_WRAPPER itemFour = DictionaryBufferHelpers.CreateMarkerPoint();
            itemFour.markerPoint.markerPixelIndex.X = -1;
            itemFour.markerPoint.markerPixelIndex.Y = -1;
            itemFour.markerPoint.characteristics.markerName = "Coldpoint";

            result.Add("Centerpoint.gpbenc", itemOne.markerPoint);
            result.Add("Centerbox.gpbenc", itemTwo.markerRectangle);
            result.Add("Hotpoint.gpbenc", itemThree.markerPoint);
            result.Add("Coldpoint.gpbenc", itemFour.markerPoint);

            return result;
        }


        /// <summary>
        /// Each call generates a new GUID string, so every marker gets a distinct uniqueIDString.
        /// Markers start enabled, with an empty name and useImageEBT set.
        /// </summary>
        public static MARKER_COMMON_CHARACTERISTICS CreateMarkerCharacteristics()
        {
            MARKER_COMMON_CHARACTERISTICS characteristics = new MARKER_COMMON_CHARACTERISTICS()
            {
                uniqueIDString = System.Guid.NewGuid().ToString(),//PR-1504127
                useImageEBT = true,
                markerEnabledFlag = true,
                markerName = "",
            };
            return characteristics;
        }

        /// <summary>
        /// Wrapper with only markerPoint set, whose pixel index is a new PointStructure with fresh
        /// characteristics; the other shape members stay unset.
        /// </summary>
        public static USER_DEFINED_MARKER_WRAPPER CreateMarkerPoint()
        {
            // Defaults
            USER_DEFINED_MARKER_WRAPPER markerPoint = new USER_DEFINED_MARKER_WRAPPER();
            markerPoint.markerPoint = new USER_DEFINED_MARKER_POINT();
            markerPoint.markerPoint.markerPixelIndex = new PointStructure();
            markerPoint.markerPoint.characteristics = DictionaryBufferHelpers.CreateMarkerCharacteristics();
            return markerPoint;
        }
        /// <summary>
        /// Same pattern for a rectangle, with separate upper-left and lower-right points.
        /// </summary>
        public static USER_DEFINED_MARKER_WRAPPER CreateMarkerRectangle()
        {
            // Defaults
            USER_DEFINED_MARKER_WRAPPER markerRectangle = new USER_DEFINED_MARKER_WRAPPER();
            markerRectangle.markerRectangle = new USER_DEFINED_MARKER_RECTANGLE();
            markerRectangle.markerRectangle.markerPixelIndexUL = new PointStructure();
            markerRectangle.markerRectangle.markerPixelIndexLR = new PointStructure();
            markerRectangle.markerRectangle.characteristics = DictionaryBufferHelpers.CreateMarkerCharacteristics();
            return markerRectangle;
        }
        /// <summary>
        /// Same pattern for an ellipse, bounded by upper-left and lower-right points.
        /// </summary>
        public static USER_DEFINED_MARKER_WRAPPER CreateMarkerEllipse()
        {
            // Defaults
            USER_DEFINED_MARKER_WRAPPER markerEllipse = new USER_DEFINED_MARKER_WRAPPER();
            markerEllipse.markerEllipse = new USER_DEFINED_MARKER_POINT_ELLIPSE();
            markerEllipse.markerEllipse.markerPixelIndexUL = new PointStructure();
            markerEllipse.markerEllipse.markerPixelIndexLR = new PointStructure();
            markerEllipse.markerEllipse.characteristics = DictionaryBufferHelpers.CreateMarkerCharacteristics();
            return markerEllipse;
        }
        /// <summary>
        /// Same pattern for a line, with separate start and finish points.
        /// </summary>
        public static USER_DEFINED_MARKER_WRAPPER CreateMarkerLine()
        {
            // Defaults
            USER_DEFINED_MARKER_WRAPPER markerLine = new USER_DEFINED_MARKER_WRAPPER();
            markerLine.markerLine = new USER_DEFINED_MARKER_POINT_LINE();
            markerLine.markerLine.markerPixelIndexStart = new PointStructure();
            markerLine.markerLine.markerPixelIndexFinish = new PointStructure();
            markerLine.markerLine.characteristics = DictionaryBufferHelpers.CreateMarkerCharacteristics();
            return markerLine;
        }
        /// <summary>
        /// Only the characteristics are initialised for the polygon; no point collection is set
        /// here.
        /// </summary>
        public static USER_DEFINED_MARKER_WRAPPER CreateMarkerPolygon()
        {
            // Defaults
            USER_DEFINED_MARKER_WRAPPER markerPolygon = new USER_DEFINED_MARKER_WRAPPER();
            markerPolygon.markerPolygon = new USER_DEFINED_MARKER_POINT_POLYGON();
            markerPolygon.markerPolygon.characteristics = DictionaryBufferHelpers.CreateMarkerCharacteristics();
            return markerPolygon;
        }


    }
}
