/*
 * Reads IR frames from IS3 movie files of REX-family cameras and turns their raw 16-bit readings
 * into scaled temperatures with the Guide SDK. A frame request first checks a ten-frame cache. It
 * then finds the frame's block position in the frame map taken from the source data and reads that
 * block's bytes through a Matroska parser on a lazily opened reader. ConvertPixelDataToDataFrame
 * converts them, running one SDK measurement session per frame under a static lock with
 * calibration bytes taken from the attachments. The energy-value methods take a frame from
 * GetEnergyFrame and return all of it, a rescaled copy, a region or one pixel. Dispose and the
 * finalizer close the file reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.OAImageImplementation.GuideCameraIS2SDK;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Frames are accessed at random by movie frame number, and one file reader stays open across
    /// calls until Dispose or CloseIS3Reader.
    /// </summary>
    public class ImageEnergySource_Daytona_IS3 : ImageEnergySource_Common, ImageEnergySource, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// True only for IS3 movies (IRMovie) whose camera info is REX family with "75" in the
        /// model name. Every other type, including IS2 images (IRImage), gives false.
        /// </summary>
        public static bool CanHandleThis(ImageTypes imageType, Dictionary<string, Object> sourceData)
        {
            bool retVal = false;

            switch (imageType)
            {
                case ImageTypes.IRImage:
                    retVal = false;
                    break;

                case ImageTypes.IRMovie:
                    {
                        THERMAL_IMAGER_INFO_DATA_GPB cameraInfo = DictionaryBufferHelpers.GetCameraInfo(sourceData);

                        if (null != cameraInfo)
                        {

                            // Contains is a substring test, so any model name with 75 anywhere in
                            // it matches.
                            if (cameraInfo.cameraFamily == TI_FAMILY.TI_FAMILY_REX &&
                                cameraInfo.modelName32Chars.Contains("75"))
                            {
                                retVal = true;
                            }
                        }
                        else
                        {
                            retVal = false;
                        }
                        break;
                    }
            }

            return retVal;
        }

        /// <summary>
        /// Only stores the inputs and pulls camera and calibration info from the source data; the
        /// file is not opened until the first frame read.
        /// </summary>
        public static ImageEnergySource_Daytona_IS3 New(string fileName, ImageTypes imageType, GetControlImageMetaData vlFrameCallback, EmissivityBGTempTransmission ebt, ref Dictionary<string, object> sourceData)
        {
            ImageEnergySource_Daytona_IS3 retVal = new ImageEnergySource_Daytona_IS3();

            retVal.FileName = fileName;
            retVal.EBTInfo = ebt;
            retVal.VLFrameCallback = vlFrameCallback;
            retVal.SourceData = sourceData;
            retVal._cameraInfo = DictionaryBufferHelpers.GetCameraInfo(sourceData);
            retVal._calData = DictionaryBufferHelpers.GetCalibrationData(sourceData);

            return retVal;
        }

        private ImageEnergySource_Daytona_IS3()
        {
        }

        /// <summary>
        /// Closing the reader is all Dispose does, and calling it again does nothing because
        /// CloseIS3Reader checks for null.
        /// </summary>
        public void Dispose()
        {
            CloseIS3Reader();
        }

        /// <summary>
        /// Closes the reader if Dispose was never called.
        /// </summary>
        ~ImageEnergySource_Daytona_IS3()
        {
            Dispose();
        }

        /// <summary>
        /// Opened lazily by GetIRData_Bytes and kept open between frames.
        /// </summary>
        BinaryReader _is3Reader = null;
        /// <summary>
        /// Loaded once from the source data by GetFrameMap; while it is null, GetIRData_Bytes skips
        /// its range check.
        /// </summary>
        FrameMapEntry[] _frameMap = null;
        /// <summary>
        /// Number of converted frames kept in _irDataFrameCache.
        /// </summary>
        const int BUFFERSIZE = 10;
        THERMAL_IMAGER_INFO_DATA_GPB _cameraInfo;
        CalibrationInfo _calData;
        /// <summary>
        /// While this is empty, the debug dumps in GetIRData_Bytes and GetGuideCalData are skipped;
        /// a non-empty, existing directory makes them write the raw frames and the calibration
        /// bytes.
        /// </summary>
        string LOCAL_TEST_OUTPUT_DIRECTORY = string.Empty;

        private IRDataFrameCache _irDataFrameCache = new IRDataFrameCache(BUFFERSIZE);
        /// <summary>
        /// Converted frames are cached by index, so a repeat request skips the file read and the
        /// SDK; failed conversions are not cached and are tried again.
        /// </summary>
        public override IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {
            IRDataFrame dataFrame = _irDataFrameCache.findFrame(frameIndex);

            if (dataFrame != null)
            {
                return dataFrame;
            }

            // A null buffer, for a frame past the map, a dropped frame or an unopenable file,
            // makes the conversion throw inside its try, so null comes back and nothing is cached.
            byte[] fileDataBuffer = GetIRData_Bytes(frameIndex);

            dataFrame = ConvertPixelDataToDataFrame(frameIndex, fileDataBuffer);
            if (dataFrame != null)
            {
                _irDataFrameCache.Enqueue_Override(dataFrame);
            }

            return dataFrame;
        }

        private void AdjustForEBT(int calRangeIndex, ref int pixelData, EmissivityBGTempTransmission ebtInfo)
        {
        }

        private void AdjustForEBT(int calRangeIndex, ref int[,] pixelData, EmissivityBGTempTransmission ebtInfo)
        {
        }

        /// <summary>
        /// When asked, nearest-neighbour scaling stretches the frame to the visible-light
        /// picture-in-picture area by repeating source pixels; otherwise the frame is returned at
        /// sensor size.
        /// </summary>
        public int[,] GetEnergyValues(int frameIndex, bool scaledToPIPDimensions, out int irScaleFactor, out int calRangeIndex)
        {
            int[,] retVal = null;

            int[,] energyFrame = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (energyFrame != null)
            {
                AdjustForEBT(calRangeIndex, ref energyFrame, _ebtInfo);

                if (scaledToPIPDimensions)
                {
                    VL_IMAGE_METADATA_VGPB vlFrame = null;
                    vlFrame = GetVLDataFrame(frameIndex);

                    retVal = PixelUtilities.RescaleUsingNearestNeighbor<int>(energyFrame, (int)vlFrame.pipModeAreaWidth, (int)vlFrame.pipModeAreaHeight);
                }
                else
                {
                    retVal = energyFrame;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Region cases, checked in order: both sizes negative, or both equal to the frame, return
        /// the whole frame; both larger rescales the whole frame to the region size and ignores its
        /// position; anything else goes to SelectRegion. Example: for a 160 x 120 frame, a 320 x
        /// 240 region is rescaled, but 320 x 100 goes to SelectRegion.
        /// </summary>
        public int[,] GetEnergyValues(int frameIndex, Rectangle region, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex)
        {
            int[,] retVal = null;

            int[,] pixelData = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (null != pixelData)
            {
                AdjustForEBT(calRangeIndex, ref pixelData, _ebtInfo);

                if (region.Width < 0 && region.Height < 0)
                {
                    // Get them all
                    retVal = pixelData;
                }
                else if (region.Width == pixelData.GetLength(0) && region.Height == pixelData.GetLength(1))
                {
                    // Get them all
                    retVal = pixelData;
                }
                else if (region.Width > pixelData.GetLength(0) && region.Height > pixelData.GetLength(1))
                {
                    // Up scaling requested.

                    // Interpolate values up to requested size
                    pixelData = PixelUtilities.RescaleUsingNearestNeighbor<int>(pixelData, region.Width, region.Height);
                    retVal = pixelData;
                }
                else
                {
                    // Some, but NOT all requested.
                    retVal = PixelUtilities.SelectRegion(pixelData, region);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns int.MaxValue when no frame is available. p indexes [X, Y] as column and row, and
        /// a point outside the frame throws.
        /// </summary>
        public int GetEnergyValue(int frameIndex, Point p, EmissivityBGTempTransmission ebtInfo, out int irScaleFactor, out int calRangeIndex)
        {
            int retVal = int.MaxValue;

            int[,] pixelData = GetEnergyFrame(frameIndex, out irScaleFactor, out calRangeIndex);
            if (null != pixelData)
            {
                int rawValue = pixelData[p.X, p.Y];

                if (null != ebtInfo)
                {
                    AdjustForEBT(calRangeIndex, ref rawValue, ebtInfo);
                }

                retVal = rawValue;
            }

            return retVal;
        }

        public void NotifyEBTChanged()
        {
        }

        /// <summary>
        /// True only when a frame map is available and the index lies within it.
        /// </summary>
        private bool IsInFrameMap(int movieFrameNumber)
        {
            FrameMapEntry[] frameMap = GetFrameMap();
            if (frameMap != null && movieFrameNumber >= 0 && movieFrameNumber < frameMap.Length)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null for a frame past the loaded map, for a map entry with no positive block
        /// position, or when the file cannot be opened; exceptions from opening are swallowed.
        /// </summary>
        public byte[] GetIRData_Bytes(int movieFrameNumber)
        {
            if (_frameMap != null && _frameMap.Length <= movieFrameNumber)
            {
                return null;
            }

            byte[] fileDataBuffer = null;

            if (_is3Reader == null)
            {
                try
                {
                    OpenIS3Reader();
                }
                catch (Exception)
                {
                }
            }

            if (_is3Reader != null)
            {
                MatroskaParser mkvParser = new MatroskaParser();

                // The value is the block's byte position in the MKV file; 0 comes back for any
                // frame the map cannot place.
                long irFrameNumber = getIRDataBlockPosition(movieFrameNumber);

                if (irFrameNumber > 0) // not drop Frames
                {
                    fileDataBuffer = mkvParser.getIRData(_is3Reader, irFrameNumber);
                }
            }

            if (LOCAL_TEST_OUTPUT_DIRECTORY.Length > 0 && Directory.Exists(LOCAL_TEST_OUTPUT_DIRECTORY))
            {
                string filename = "Frame_" + movieFrameNumber.ToString("000000") + ".raw";
                string finalPath = Path.Combine(LOCAL_TEST_OUTPUT_DIRECTORY, filename);

                if (!File.Exists(finalPath))
                {
                    File.WriteAllBytes(finalPath, fileDataBuffer);
                }
            }

            return fileDataBuffer;
        }

        /// <summary>
        /// Opens for reading only; an exception here, such as for a missing file, leaves _is3Reader
        /// null for the caller.
        /// </summary>
        private void OpenIS3Reader()
        {
            if (_is3Reader == null)
            {
                FileStream is3Stream = File.Open(_fileName, FileMode.Open, FileAccess.Read);
                _is3Reader = new BinaryReader(is3Stream);
            }
        }

        /// <summary>
        /// Callers can release the file between reads; the next GetIRData_Bytes opens it again.
        /// </summary>
        public void CloseIS3Reader()
        {
            if (_is3Reader != null)
            {
                _is3Reader.Dispose();
                _is3Reader = null;
            }
        }

        /// <summary>
        /// Static, so all instances of this class serialize their SDK measurement sessions on one
        /// object; thread ids are recorded while inside.
        /// </summary>
        private static Dictionary<int, int> _LockAccessToTemperatureSDK = new Dictionary<int, int>();

        /// <summary>
        /// Starts a measurement session with the calibration data, feeds in the frame's readings,
        /// reads back the converted values, and maps each to temperature times the scale factor.
        /// After a failed start, the returned frame has no pixel data. After an exception, null is returned.
        /// </summary>
        private IRDataFrame ConvertPixelDataToDataFrame(int frameIndex, byte[] fileDataBuffer)
        {
            IRDataFrame_Daytona_IS3 dataFrame = null;

            // Both sizes come from the camera info; the output buffer is sized from them, so they
            // must match what the SDK writes back.
            int height = (int)_cameraInfo.irSensorHeight;
            int width = (int)_cameraInfo.irSensorWidth;

            short[] guideManagedBuffer = new short[height * width];

            int result = -1;

            // The calibration bytes are pinned for the whole session because the SDK reads them
            // through a pointer.
            byte[] guideCalibrationData = GetGuideCalData();
            GCHandle guideCalGcHandle = GCHandle.Alloc(guideCalibrationData, GCHandleType.Pinned);
            IntPtr guideCalUnamangedBuffer = guideCalGcHandle.AddrOfPinnedObject();
            int guideCalBufferLength = guideCalibrationData.Length;

            lock (_LockAccessToTemperatureSDK)
            {
                try
                {
                    // Locked in from above
                    dataFrame = new IRDataFrame_Daytona_IS3();

                    _LockAccessToTemperatureSDK.Add(System.Threading.Thread.CurrentThread.ManagedThreadId, 1);

                    // Starts a session for this sensor size with the calibration bytes. 0 means
                    // success, and from then on the session is stopped on every path.
                    result = GuideApiImport.startMeasureIs3Data(80, (int)_cameraInfo.irSensorWidth, (int)_cameraInfo.irSensorHeight, guideCalUnamangedBuffer, guideCalBufferLength);

                    if (result != 0)
                    {
                        GuideApiImport.stopMeasureIs3Data();
                        Console.WriteLine("Infrared resolution configuration is incorrect");
                        // Returning from inside try still runs finally, which frees the
                        // calibration pin and removes the thread id.
                        return dataFrame;
                    }

                    // Readings are little-endian 16-bit values, and an odd final byte is dropped.
                    // Example: bytes 0x34, 0x12 give 0x1234 = 4660, and 0xFF, 0xFF give -1 after
                    // the cast to short.
                    int count = fileDataBuffer.Length / 2;

                    short[] irFrameData = new short[count];

                    for (int i = 0; i < count; i++)
                    {
                        var low = fileDataBuffer[i * 2] & 0xFF;
                        var high = fileDataBuffer[i * 2 + 1] << 8;
                        var value = (low | high);
                        irFrameData[i] = (short)value;
                    }

                    GCHandle irFrameDataGcHandle = GCHandle.Alloc(irFrameData, GCHandleType.Pinned);
                    IntPtr irFrameDataUnamangedBuffer = irFrameDataGcHandle.AddrOfPinnedObject();

                    // The array only needs to stay pinned while the SDK takes the readings, so it
                    // is freed right after this call.
                    GuideApiImport.refreshIs3IrData(irFrameDataUnamangedBuffer, count);

                    if (irFrameDataGcHandle.IsAllocated)
                    {
                        irFrameDataGcHandle.Free();
                    }

                    GCHandle intBuffer = GCHandle.Alloc(guideManagedBuffer, GCHandleType.Pinned);
                    IntPtr unmanagedBuffer = intBuffer.AddrOfPinnedObject();

                    // Receives the converted frame as height * width 16-bit values, row by row.
                    GuideApiImport.getIs3CurrentFrameData(unmanagedBuffer);

                    Marshal.Copy(unmanagedBuffer, guideManagedBuffer, 0, guideManagedBuffer.Length);

                    int[,] pixelValues = new int[width, height];
                    // Each temperature is multiplied by the frame type's scale factor and rounded
                    // to an integer.
                    float scaleFactor = dataFrame.IRScaleFactor;

                    // Per-frame table from value to scaled temperature, indexed by value + 32768;
                    // int.MaxValue marks an entry not yet converted, so each distinct value costs
                    // one SDK call. Example: value -1 uses index 32767.
                    int[] pixelYTemperatureLookup = new int[65536];
                    for (int i = 0; i < pixelYTemperatureLookup.Length; ++i)
                    {
                        pixelYTemperatureLookup[i] = int.MaxValue;
                    }

                    for (int row = 0; row < height; ++row)
                    {
                        for (int col = 0; col < width; ++col)
                        {
                            // Row-major input is stored as [column, row]. Example: with width 160,
                            // row 2 and col 5 read index 325.
                            short pixelValue = guideManagedBuffer[row * width + col];

                            int rawValue = pixelYTemperatureLookup[pixelValue - (-32768)];
                            if (int.MaxValue == rawValue)
                            {
                                // Rounds to the nearest integer: with a scale factor of 10, 23.46
                                // becomes 235.
                                rawValue = (int)Math.Round(GuideApiImport.getIs3TemperatureByY16(pixelValue) * scaleFactor, 0);
                                pixelYTemperatureLookup[pixelValue - (-32768)] = rawValue;
                            }

                            pixelValues[col, row] = rawValue;
                        }
                    }


                    dataFrame = new IRDataFrame_Daytona_IS3();
                    dataFrame._pixelData = pixelValues;
                    dataFrame.frameIndex = frameIndex;
                    dataFrame.irDataWidth = width;
                    dataFrame.irDataHeight = height;
                    dataFrame._cameraPaletteScaling = null;


                    // Reaching this point means the session started, so it is stopped before the
                    // lock is left.
                    if (result == 0)
                    {
                        GuideApiImport.stopMeasureIs3Data();
                    }

                    if (intBuffer.IsAllocated)
                    {
                        intBuffer.Free();
                    }

                    // Freed here on success; the IsAllocated check in finally then skips a second
                    // Free.
                    if (guideCalGcHandle.IsAllocated)
                    {
                        guideCalGcHandle.Free();
                    }
                }
                catch (Exception)
                {
                    // Stops the session only if it had started, then reports the failure as null.
                    if (result == 0)
                    {
                        GuideApiImport.stopMeasureIs3Data();
                    }
                    dataFrame = null;
                }
                finally
                {
                    if (guideCalGcHandle.IsAllocated)
                    {
                        guideCalGcHandle.Free();
                    }

                    if (_LockAccessToTemperatureSDK.ContainsKey(System.Threading.Thread.CurrentThread.ManagedThreadId))
                    {
                        _LockAccessToTemperatureSDK.Remove(System.Threading.Thread.CurrentThread.ManagedThreadId);
                    }
                }
            }

            return dataFrame;
        }

        /// <summary>
        /// Walks back from frameNumber to the nearest entry of image or untimestamped internal-test
        /// type and returns its index; gives 0 when none is found, the map is missing or
        /// frameNumber is past its end. Example: if entry 5 is another type and entry 4 is an
        /// image, 4 is returned.
        /// </summary>
        private int getIRIndexFrameNumber(int frameNumber)
        {
            int retVal = 0;

            FrameMapEntry[] frameMap = GetFrameMap();
            if (frameMap != null && frameNumber < frameMap.Length)
            {
                while (frameNumber >= 0)
                {
                    FrameMapEntry_Implementation entry = frameMap[frameNumber] as FrameMapEntry_Implementation;
                    if (entry != null)
                    {
                        if (entry.GetFrameType() == (int)FrameMapEntry.FRAME_TYPE.FRAME_TYPE_IMAGE || entry.GetFrameType() == (int)FrameMapEntry.FRAME_TYPE.FRAME_TYPE_INTERNALTEST_UNTIMESTAMPED)
                        {
                            retVal = frameNumber;
                            break;
                        }
                    }
                    frameNumber--;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the entry's block position in the MKV file, or 0 when the map is missing, the
        /// index is past its end or the entry is not a FrameMapEntry_Implementation.
        /// </summary>
        private long getIRDataBlockPosition(int frameNumber)
        {
            long retVal = 0;

            FrameMapEntry[] frameMap = GetFrameMap();
            if (frameMap != null && frameNumber < frameMap.Length)
            {
                FrameMapEntry_Implementation entry = frameMap[frameNumber] as FrameMapEntry_Implementation;
                if (entry != null)
                {
                    retVal = entry.GetBlockPositionInMKVFile();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Caches the map on first success; while the source data lacks MovieFrameData or FrameMap,
        /// null is returned and the lookup runs again on the next call.
        /// </summary>
        public FrameMapEntry[] GetFrameMap()
        {
            if (null != _frameMap)
            {
                return _frameMap;
            }

            if (SourceData.ContainsKey("MovieFrameData"))
            {
                Dictionary<string, object> movieFrameData = (Dictionary<string, object>)SourceData["MovieFrameData"];
                if (movieFrameData.ContainsKey("FrameMap"))
                {
                    _frameMap = (FrameMapEntry[])movieFrameData["FrameMap"];
                }
            }

            return _frameMap;
        }

        /// <summary>
        /// Calibration bytes, cached after the first successful lookup.
        /// </summary>
        byte[] _privateIS3CalData = null;

        /// <summary>
        /// Looks up the MeasureTempSet.gpbenc attachment in the source data's AttachmentsList.
        /// Returns null when it is absent or not a byte array, and in that case the next call looks
        /// again.
        /// </summary>
        private byte[] GetGuideCalData()
        {
            if (_privateIS3CalData == null)
            {
                object temp = null;
                if (_sourceData.TryGetValue("AttachmentsList", out temp))
                {
                    Dictionary<string, object> attachmentsDictionary = temp as Dictionary<string, object>;
                    if (attachmentsDictionary != null)
                    { 
                        if (attachmentsDictionary.TryGetValue("MeasureTempSet.gpbenc", out temp))
                        {
                            _privateIS3CalData = temp as byte[];

                            if (LOCAL_TEST_OUTPUT_DIRECTORY.Length > 0 && Directory.Exists(LOCAL_TEST_OUTPUT_DIRECTORY))
                            {
                                string filename = "IS3CalData.bin";
                                string finalPath = Path.Combine(LOCAL_TEST_OUTPUT_DIRECTORY, filename);

                                // An existing dump is replaced, so the file holds the bytes from
                                // the latest lookup.
                                if (File.Exists(finalPath))
                                {
                                    File.Delete(finalPath);
                                }

                                if (!File.Exists(finalPath))
                                {
                                    File.WriteAllBytes(finalPath, _privateIS3CalData);
                                }
                            }
                        }
                    }
                }
            }

            return _privateIS3CalData;
        }
    }
}
