/*
 * Supplies one thermal frame from a REX camera, either from a buffer of little-endian 16-bit
 * pixels or from an IS2 file that the Guide SDK converts to temperatures. The buffer path fills
 * _pixels at creation, and GetIRDataFrameForSingleFrame wraps them once in an IRDataFrame_Rex. The
 * file path only keeps the file proxy, and each request goes through GetPixelData. GetPixelData
 * opens the file in the SDK under a static lock and applies the file's or the EBTInfo measurement
 * parameters. It then maps every raw value to tenths of a degree through a 65536-entry lookup
 * table and caches both the table and the finished frame per parameter key.
 * GetPixelValueFromTemperature searches the SDK's conversion for the raw values that bound the
 * table's prefilled range.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess.OAImageImplementation.GuideCameraIS2SDK;
using System.Linq;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Holds one frame only: frameIndex arguments are ignored, and the frame is built either from
    /// pixels read at creation or, for a file-backed instance, on demand by the SDK.
    /// </summary>
    public class FrameData_Rex : SingleFrameDataProvider
    {
        /// <summary>
        /// Frame built from _pixels on the first request of a buffer-backed instance; once set, it
        /// is returned on every later request.
        /// </summary>
        private IRDataFrame_Rex _dataFrame;

        /// <summary>
        /// Raw pixels indexed [column, row]. For a file-backed instance this is only a zero-filled
        /// array of the default size, and nothing in this class fills it.
        /// </summary>
        private ushort[,] _pixels;
        private ushort[,] _pixels_Enhanced;
        private byte[] _frameHeader;
        private ATTACHMENT_DATA_VGPB _headerAsAttachment;
        /// <summary>
        /// Proxy for the IS2 file the SDK opens; non-null marks a file-backed instance, and
        /// ReleaseTemporaryFile clears it.
        /// </summary>
        private TemporaryFileProxy _rawData;
        /// <summary>
        /// Rotation recorded for the file-backed path and applied in GetPixelData, where only 180
        /// has an effect.
        /// </summary>
        private int _rotateAngleOnLoad;
        private EmissivityBGTempTransmission _ebtInfo;
        /// <summary>
        /// Static, so every instance serializes on one object while the SDK has a file open; the
        /// map also records the ids of threads inside that section.
        /// </summary>
        private static Dictionary<int, int> _LockAccessToTemperatureSDK = new Dictionary<int, int>();

        /// <summary>
        /// Per-instance tables from raw value to temperature, keyed by GetKeyForEBTParams with
        /// distance 0, so a table is reused for any request with the same emissivity, background
        /// and transmission.
        /// </summary>
        private Dictionary<string, float[]> _pixelYToTemperatureLookupCache = new Dictionary<string, float[]>();
        /// <summary>
        /// Finished file-backed frames keyed by the EBT key, or DEFAULT_EBT when EBTInfo is null;
        /// changing EBTInfo changes the key, and going back to earlier values returns the earlier
        /// cached frame.
        /// </summary>
        private Dictionary<string, IRDataFrame_Rex> _frameCache = new Dictionary<string, IRDataFrame_Rex>();

        /// <summary>
        /// Positive sensor dimensions from here override the 120 x 90 default in GetPixelData.
        /// </summary>
        THERMAL_IMAGER_INFO_DATA_GPB _imagerInfo;
        /// <summary>
        /// When present, GetPixelData searches for the raw-value bounds of the prefilled lookup
        /// range.
        /// </summary>
        CalibrationInfo _calData;

        /// <summary>
        /// Creates a buffer-backed instance; the pixels are read and rotated immediately. A null
        /// buffer leaves _pixels null, so no frame is ever returned.
        /// </summary>
        public static FrameData_Rex New(byte[] rawData_baseFrame, int rotateAngleOnLoad, THERMAL_IMAGER_INFO_DATA_GPB imagerInfo, CalibrationInfo calData)
        {
            FrameData_Rex rx = new FrameData_Rex();
            rx._imagerInfo = imagerInfo;
            rx._calData = calData;
            rx.Load(rawData_baseFrame, rotateAngleOnLoad);
            return rx;
        }

        /// <summary>
        /// Creates a file-backed instance; nothing is read until the first frame request.
        /// </summary>
        public static FrameData_Rex New(TemporaryFileProxy rawData, int rotateAngleOnLoad, THERMAL_IMAGER_INFO_DATA_GPB imagerInfo, CalibrationInfo calData)
        {
            FrameData_Rex rx = new FrameData_Rex();
            rx._imagerInfo = imagerInfo;
            rx._calData = calData;
            rx.Load(rawData, rotateAngleOnLoad);
            return rx;
        }

        private FrameData_Rex()
        {
        }

        /// <summary>
        /// Reads the buffer as a 120 x 90 frame, regardless of the imager info set by New.
        /// </summary>
        private bool Load(byte[] rawData, int rotateAngleOnLoad)
        {
            bool retVal = false;

            if (rawData != null)
            {
                retVal = Load(120, 90, rawData, rotateAngleOnLoad);
            }

            return retVal;
        }

        private bool Load(TemporaryFileProxy rawData, int rotateAngleOnLoad)
        {
            bool retVal = false;

            if (rawData != null)
            {
                retVal = Load(120, 90, rawData, rotateAngleOnLoad);
            }

            return retVal;
        }

        /// <summary>
        /// Expects at least width * height * 2 bytes stored row by row, so col runs fastest.
        /// Example: bytes 0-1 are pixel (0,0), bytes 2-3 are (1,0), and for width 120 byte 240
        /// begins row 1.
        /// </summary>
        private bool Load(int width, int height, byte[] rawData, int rotateAngleOnLoad)
        {
            bool retVal = false;

            if (rawData != null)
            {
                int cnt = 0;

                _pixels = new ushort[width, height];

                EndianBinaryReader reader = new EndianBinaryReader(rawData);
                reader.LittleEndian = true;

                for (int row = 0; row < height; ++row)
                {
                    for (int col = 0; col < width; ++col)
                    {
                        _pixels[col, row] = reader.ReadUInt16();
                        ++cnt;
                    }
                }

                retVal = true;

                // Rotation happens once here, so the frame built later already carries it.
                if (rotateAngleOnLoad != 0)
                {
                    ushort[,] rotated = PixelUtilities.RotateImg(_pixels, rotateAngleOnLoad);
                    _pixels = rotated;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Reads nothing here. It keeps the proxy and the angle so GetPixelData can open the file
        /// and rotate its frame later, and sizes _pixels to the default frame dimensions.
        /// </summary>
        private bool Load(int width, int height, TemporaryFileProxy rawData, int rotateAngleOnLoad)
        {
            // The result stays false here; New does not check it.
            bool retVal = false;

            if (rawData != null)
            {
                _pixels = new ushort[width, height];
                _rawData = rawData;
                _rotateAngleOnLoad = rotateAngleOnLoad;
            }

            return retVal;
        }

        /// <summary>
        /// Deletes the file a file-backed instance reads its frame from (the re-saved archive made
        /// for the temperature library); the instance delivers no frame afterwards.
        /// </summary>
        public void ReleaseTemporaryFile()
        {
            // The field is cleared before the delete, so even when the delete fails and the
            // exception is swallowed, the instance is no longer file-backed.
            TemporaryFileProxy rawData = _rawData;
            _rawData = null;
            if (rawData != null)
            {
                try
                {
                    System.IO.File.Delete(rawData.Filename);
                }
                catch (Exception)
                {
                    // no op
                }
            }
        }

        public EmissivityBGTempTransmission EBTInfo
        {
            get { return _ebtInfo; }
            set { _ebtInfo = value; }
        }

        /// <summary>
        /// A file-backed instance goes through GetPixelData, whose own cache holds the frame;
        /// _dataFrame is set only on the buffer path.
        /// </summary>
        public IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {
            IRDataFrame dataFrame = _dataFrame;

            if (null == _dataFrame)
            {
                if (_rawData != null)
                {
                    dataFrame = GetPixelData();
                }
                else
                {
                    if (_pixels != null)
                    {
                        _dataFrame = new IRDataFrame_Rex();
                        _dataFrame._pixelData = PixelUtilities.ConvertToInt32Array(_pixels);

                        _dataFrame.frameIndex = 0;
                        // The array is indexed [column, row], so GetLength(0) is the width.
                        _dataFrame.irDataWidth = _pixels.GetLength(0);
                        _dataFrame.irDataHeight = _pixels.GetLength(1);
                        _dataFrame.CalRangeIndex = 0;
                        _dataFrame._distanceReading = null;
                        _dataFrame._cameraPaletteScaling = null;
                    }
                    dataFrame = _dataFrame;
                }
            }

            return dataFrame;
        }

        /// <summary>
        /// Formats each value with at least three digits and a trailing semicolon. Example: 95, 0,
        /// 25, 100 gives 095;000;025;100; and a negative value such as -5 gives -005;.
        /// </summary>
        private string GetKeyForEBTParams(short emiss, short distance, short backgroundTemp, short transmissivity)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(emiss.ToString("000") + ";");
            sb.Append(distance.ToString("000") + ";");
            sb.Append(backgroundTemp.ToString("000") + ";");
            sb.Append(transmissivity.ToString("000") + ";");

            return sb.ToString();
        }

        /// <summary>
        /// Returns null when the SDK throws. The returned frame is the cached object itself, so
        /// every caller with the same key shares it.
        /// </summary>
        private IRDataFrame GetPixelData()
        {
            int height = 90;
            int width = 120;

            if (_imagerInfo != null)
            {
                if (_imagerInfo.irSensorHeight > 0)
                {
                    height = (int)_imagerInfo.irSensorHeight;
                }

                if (_imagerInfo.irSensorWidth > 0)
                {
                    width = (int)_imagerInfo.irSensorWidth;
                }
            }


            IRDataFrame_Rex frame = null;

            // Key for the frame cache. With EBTInfo set, it equals the key computed again inside
            // the lock, so the lookup here and the store below agree.
            string key = "DEFAULT_EBT";

            short emiss;
            short distance;
            short backgroundTemp;
            short transmissivity;

            if (null != _ebtInfo)
            {
                // Emissivity and transmission are kept as hundredths in a short, and the cast
                // truncates: 0.95 becomes 95, and 0.957 also gives 95.
                emiss = (short)(100d * _ebtInfo.GetEmissivity());
                // Distance is left out of the key because the conversion takes it from the file,
                // not from EBTInfo.
                distance = 0;
                backgroundTemp = (short)_ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius);
                transmissivity = (short)(100d * _ebtInfo.GetTransmissionCorrectionCoefficient());

                key = GetKeyForEBTParams(emiss, distance, backgroundTemp, transmissivity);
            }

            if (_frameCache.TryGetValue(key, out frame))
            {
                return frame;
            }

            // Row-major buffer of height * width raw values, pinned because the SDK writes into it
            // through a pointer.
            short[] guideManagedBuffer = new short[height * width];

            GCHandle intBuffer = GCHandle.Alloc(guideManagedBuffer, GCHandleType.Pinned);

            IntPtr unmanagedBuffer = intBuffer.AddrOfPinnedObject();

            // -1 means no file was opened, so finally skips closeIs2File.
            int is2Handle = -1;

            // The SDK keeps one open file and one set of measurement parameters, so the open, the
            // read, the parameter change and every temperature conversion must run inside this
            // lock.
            lock (_LockAccessToTemperatureSDK)
            {
                try
                {
                    frame = new IRDataFrame_Rex();

                    // A nested call on the same thread would enter the lock again, but this Add
                    // then throws on the duplicate id and the catch returns null.
                    _LockAccessToTemperatureSDK.Add(System.Threading.Thread.CurrentThread.ManagedThreadId, 1);

                    is2Handle = GuideApiImport.openIS2File(_rawData.Filename);

                    // Parameters stored in the file; emissivity and transmission are treated as
                    // hundredths below.
                    emiss = GuideApiImport.getEmiss();
                    distance = GuideApiImport.getDistance();
                    backgroundTemp = GuideApiImport.getBackgroundTemperature();
                    transmissivity = GuideApiImport.getTransmissivity();

                    float[] pixelYTemperatureLookup = null;

                    // Table key from the file's own parameters, used as is when EBTInfo is null.
                    string cacheKey = GetKeyForEBTParams(emiss, 0, backgroundTemp, transmissivity);

                    _pixelYToTemperatureLookupCache.TryGetValue(cacheKey, out pixelYTemperatureLookup);

                    frame.frameIndex = 0;
                    frame.CalRangeIndex = 0;
                    frame._distanceReading = new DISTANCE_READING();
                    // Treats the SDK distance as tenths of a metre: 25 gives 2.5 m, stored as 2500
                    // mm.
                    frame._distanceReading.distanceInMillimeters = GuideApiImport.getDistance() / 10f * 1000f;
                    // The captured fields record the file's values before any EBTInfo override.
                    frame.capturedEmissivity = emiss / 100f;
                    frame.capturedBackgroundTempC = backgroundTemp;
                    frame.capturedTransmissionFactor = transmissivity / 100f;

                    // EBTInfo replaces emissivity, background and transmission for the conversion;
                    // the file's distance is kept.
                    if (null != _ebtInfo)
                    {
                        emiss = (short)(100d * _ebtInfo.GetEmissivity());
                        backgroundTemp = (short)_ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius);
                        transmissivity = (short)(100d * _ebtInfo.GetTransmissionCorrectionCoefficient());

                        cacheKey = GetKeyForEBTParams(emiss, 0, backgroundTemp, transmissivity);
                        key = cacheKey;

                        _pixelYToTemperatureLookupCache.TryGetValue(cacheKey, out pixelYTemperatureLookup);
                    }

                    GuideApiImport.getY16OriginalData(unmanagedBuffer);
                    Marshal.Copy(unmanagedBuffer, guideManagedBuffer, 0, guideManagedBuffer.Length);


                    // Copy converted in place from raw values to tenths of a degree below; the raw
                    // buffer itself stays as read.
                    short[] temperatureData = new short[guideManagedBuffer.Length];

                    Array.Copy(guideManagedBuffer, temperatureData, guideManagedBuffer.Length);

                    // Without calibration data, these bounds hand the whole range to the SDK when
                    // the table is filled.
                    short minPixelVal = -32768;
                    short maxPixelVal = 32767;

                    // Must run before any getTemperatureByY16 call so that every conversion,
                    // including the bound search and the table fill, uses the chosen parameters.
                    GuideApiImport.modifyMeasureParam(emiss, distance, backgroundTemp, transmissivity);


                    int bias = 32768;

                    // This is a lookup table that maps the 16 bit pixel value and emit a temperature value for that pixel value.
                    // The integers range from -32768 to 32767. Indexing into an array whose values can be negative requires some gymnastics.
                    // We adjust all index values by adding 32768, which is the inverse of the start value of our indices. For example, an index of
                    // -2000 would be modified to 30768 prior to array access.
                    if (null == pixelYTemperatureLookup)
                    {
                        if (null != _calData)
                        {
                            TemperatureUnit minMaxToDisplayTemperatureUnits = TemperatureUnit.Celsius;
                            float minDisplayTemperature = (float)_calData.GetDisplayRangeMinTemp(minMaxToDisplayTemperatureUnits);
                            float maxDisplayTemperature = (float)_calData.GetDisplayRangeMaxTemp(minMaxToDisplayTemperatureUnits);

                            // The temperatures at raw values -32768 and 24575 are turned back into
                            // raw values by GetPixelValueFromTemperature, which stops within about
                            // 0.1 degree, so the bounds can differ from those raw values.
                            float minInterpolationValue = GuideApiImport.getTemperatureByY16(minPixelVal);
                            float maxInterpolationValue = GuideApiImport.getTemperatureByY16(24575);

                            minPixelVal = GetPixelValueFromTemperature(minInterpolationValue);
                            maxPixelVal = GetPixelValueFromTemperature(maxInterpolationValue);
                        }

                        // Initialize the lookup manually; otherwise you end up making a lot of native code calls.
                        // Values outside the interpolation range stay NaN and are computed on demand.
                        pixelYTemperatureLookup = new float[65536];

                        for (int i = -32768; i < minPixelVal; ++i)
                        {
                            pixelYTemperatureLookup[i + bias] = float.NaN;
                        }

                        // One SDK call per raw value in the range; this is the costly step that
                        // the table cache saves on later frames with the same key.
                        for (int i = minPixelVal; i < maxPixelVal; ++i)
                        {
                            pixelYTemperatureLookup[i + bias] = GuideApiImport.getTemperatureByY16((short)i);
                        }

                        for (int i = maxPixelVal; i < 32767; ++i)
                        {
                            pixelYTemperatureLookup[i + bias] = float.NaN;
                        }
                    }

                    // Each NaN met here is converted once and written back, so the stored table
                    // becomes more complete with use.
                    for (int i = 0; i < temperatureData.Length; ++i)
                    {
                        short pixelValue = temperatureData[i];

                        float temperatureValue = pixelYTemperatureLookup[bias + pixelValue];

                        if (float.IsNaN(temperatureValue))
                        {
                            temperatureValue = GuideApiImport.getTemperatureByY16(pixelValue);
                            pixelYTemperatureLookup[bias + pixelValue] = temperatureValue;
                        }

                        // Stores tenths of a degree, truncated toward zero: 23.47 becomes 234, and
                        // -5.06 becomes -50.
                        temperatureData[i] = (short)(temperatureValue * 10.0f);
                    }

                    // Stored under the key of the parameters actually used, so a later frame with
                    // those parameters skips the fill.
                    _pixelYToTemperatureLookupCache[cacheKey] = pixelYTemperatureLookup;


                    // As for buffer-backed frames, only a turn of 180 degrees is applied (see
                    // PixelUtilities.RotateImg); for the row-by-row data that is a reversal.
                    if (_rotateAngleOnLoad == 180)
                    {
                        Array.Reverse(temperatureData);
                    }

                    // Matches the factor of ten applied to each value above.
                    frame.irScaleFactor = 10;

                    // Width and height come from the same imager info as the buffer size, so they
                    // match its row-major layout.
                    frame._pixelData = PixelUtilities.ConvertToInt32Array(temperatureData, width, height);
                    frame.irDataWidth = width;
                    frame.irDataHeight = height;
                    frame._cameraPaletteScaling = null;

                    // A failed attempt caches nothing, so the next request tries the SDK again.
                    _frameCache[key] = frame;
                }
                catch (Exception)
                {
                    frame = null;
                }
                finally
                {
                    if (is2Handle != -1)
                    {
                        GuideApiImport.closeIs2File();
                    }

                    // Removes this thread's id whether the conversion succeeded or not, so a later
                    // call on this thread can add it again.
                    if (_LockAccessToTemperatureSDK.ContainsKey(System.Threading.Thread.CurrentThread.ManagedThreadId))
                    {
                        _LockAccessToTemperatureSDK.Remove(System.Threading.Thread.CurrentThread.ManagedThreadId);
                    }
                }
            }

            // The pin is released after the lock, on success and failure alike.
            if (intBuffer.IsAllocated)
            {
                intBuffer.Free();
            }

            return frame;
        }

        /// <summary>
        /// Returns the raw value whose SDK temperature lies within 0.1 of the target, or the last
        /// probe when the search stalls. It moves toward higher raw values while the probe is
        /// colder than the target and toward lower ones while it is warmer; a NaN probe pulls the
        /// moved end back toward the other bound.
        /// </summary>
        private short GetPixelValueFromTemperature(float temperatureValueCelsius)
        {
            // Use a binary search to locate the pixel value yielding a temperature close to the requested
            // temperature value.
            short low = 0;
            // Here high is the lower search bound and start the upper one, and low is the current
            // probe between them, starting at 0.
            short high = -32768;
            short start = 32767;

            float temperature = GuideApiImport.getTemperatureByY16(low);
            int maxIterations = 10;
            int iterationCount = 0;

            float error = temperature - temperatureValueCelsius;
            while (iterationCount < maxIterations && Math.Abs(error) > 0.1)
            {
                if (error < 0)
                {
                    // Probe too cold: the old probe becomes the lower bound, and the new probe is
                    // the midpoint up to start. Example: low 0 and start 32767 give (0 + 32767) /
                    // 2 = 16383.
                    high = low;
                    low = (short)((low + start) / 2);
                    float deltaTemp = GuideApiImport.getTemperatureByY16(low);
                    while (Single.IsNaN(deltaTemp))
                    {
                        start = low;
                        low = (short)((high + start) / 2);
                        deltaTemp = GuideApiImport.getTemperatureByY16(low);
                    }
                }
                else if (error > 0)
                {
                    // Probe too warm: the new probe is the midpoint down to high, and the old
                    // probe becomes the upper bound. Example: high -32768 and low 0 give -16384.
                    short tempLow = low;
                    low = (short)((high + low) / 2);
                    float deltaTemp = GuideApiImport.getTemperatureByY16(low);
                    while (Single.IsNaN(deltaTemp))
                    {
                        high = low;
                        low = (short)((high + tempLow) / 2);
                        deltaTemp = GuideApiImport.getTemperatureByY16(low);
                    }
                    start = tempLow;
                }

                temperature = GuideApiImport.getTemperatureByY16(low);

                var prevError = error;
                error = temperature - temperatureValueCelsius;

                // Only steps that change the error by less than 0.02 count toward the limit of
                // ten, so the loop ends on a close match or after ten small steps.
                if (Math.Abs(error - prevError) < 0.02)
                    ++iterationCount;
            }

            return low;
        }
    }
}
