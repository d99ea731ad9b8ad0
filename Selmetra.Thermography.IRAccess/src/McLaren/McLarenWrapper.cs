/*
 * Describes a camera reached through McLarenCLIWrapper and wraps the short ASCII commands that
 * query and configure it. FindAvailableMcLarenDevice opens a connection, lets
 * GetStreamingCameraFromDevice turn the RVER 0 and RVER 4 replies into a DEVICE_INFO carried by
 * StreamingCamera_DiscoveredDevice_McLaren, and closes the connection again. The nested Helper
 * class pairs each query with an out value that keeps a default when the read fails, parses
 * replies into RangeLimit, PowerInfo and InternalTempData, and converts between raw 16-bit pixels
 * and Celsius with a sense and level pair. Its set and stream methods send fixed command
 * sequences, and GetPowerInfo switches the camera's range while it runs, so reads that depend on
 * the current range see whichever range it last set. McLarenSingleFrameDataProvider creates one IR
 * frame on first request and caches it.
 */
using System;
using Selmetra.Thermography.IRAccess.Streaming;

using McLaren;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Drawing;

namespace Selmetra.Thermography.IRAccess.McLaren
{
    public class McLarenWrapper
    {
        public static UInt32 ITSSIX_ReadSetupCondition(string lpFileName, byte[] pBuff, ref Int32 piImgWidth, ref Int32 piImgHeight)
        {
            return 0;
        }

        public static UInt32 ITSSIX_ReadImageData(string lpFileName, byte[] pBuff, Int32 iImgWidth, Int32 iImgHeight)
        {
            return 0;
        }

        public static UInt32 ITSSIX_ReadCalibrationData(string lpFileName, byte[] pBuff, Int32 iImgWidth, Int32 iImgHeight)
        {
            return 0;
        }

        public static UInt32 TSSIX_ReadReservedArea(string lpFileName, byte[] pBuff, Int32 iImgWidth, Int32 iImgHeight)
        {
            return 0;
        }

        private static UInt32 ITSSIX_SaveFile(string lpFileName, byte[] pSetupConditionBuff, byte[] pImageDataBuff, byte[] pCalibrationDataBuff, byte[] pReservedAreaBuff, Int32 iImgWidth, Int32 iImgHeight)
        {
            return 0;
        }

        public static UInt32 ITSSVX_ReadInformation(string lpFileName, ref Int32 piFramerate1, ref Int32 piFramerate2, ref Int32 piFrame, ref Int32 piWidth, ref Int32 piHeight)
        {
            return 0;
        }

        public static UInt32 ITSSVX_ReadCalibrationData(string lpFileName, Int32 iFrameNum, byte[] pBuff)
        {
            return 0;
        }

        public static UInt32 ITSSVX_ReadFrameData(string lpFileName, Int32 iFrameNum, byte[] pSetupConditionBuff, byte[] pImageDataBuff)
        {
            return 0;
        }

        public static UInt32 ITSSVX_SaveHeader(string lpFileName, Int32 iFramerate1, Int32 iFramerate2, ref Int32 phFile)
        {
            return 0;
        }

        public static UInt32 ITSSVX_SaveFrameData(Int32 hFile, byte[] pSetupConditionBuff, byte[] pImageDataBuff, byte[] pCalibrationDataBuff)
        {
            return 0;
        }

        public static UInt32 ITSSVX_UpdateHeader(Int32 hFile, Int32 iFrame)
        {
            return 0;
        }

        public static UInt32 ITSSVX_SetSaveImageSize(Int32 iImgWidth, Int32 iImgHeight)
        {
            return 0;
        }

        public static UInt32 ITSSIXFILE_ConvImageData(byte[] pDest, byte[] pSrcImage, byte[] pSrcCondition, Int16 shMode, Int32 iImgWidth, Int32 iImgHeight)
        {
            return 0;
        }

        //Finds the first available Mcl. Disconnects
        public static StreamingCamera_DiscoveredDevice FindAvailableMcLarenDevice()
        {
            // The wrapper is created with a null argument and Open decides whether a device
            // answered; when Open fails no connection is held and null is returned.
            McLarenCLIWrapper wrapper = new McLarenCLIWrapper(null);
            if (wrapper.Open())
            {
                StreamingCamera_DiscoveredDevice mcl = GetStreamingCameraFromDevice(wrapper);
                // Closed before returning even when the description came back null, so the
                // returned object carries only the identity read from the replies, not a
                // connection.
                wrapper.Close();
                return mcl;
            }
            return null;
        }

        /// <summary>
        /// Returns null as soon as either version read fails; a reply that reads but has too few
        /// fields throws instead, because the split array is indexed without a length check.
        /// </summary>
        static public StreamingCamera_DiscoveredDevice GetStreamingCameraFromDevice(McLarenCLIWrapper wrapper)
        {
            byte[] data = null;
            if (!wrapper.ReadMessage("RVER 0", ref data))
                return null;
            string rver0 = Encoding.ASCII.GetString(data);

            byte[] rver4Data = null;
            if (!wrapper.ReadMessage("RVER 4", ref rver4Data))
                return null;
            string rver4 = Encoding.ASCII.GetString(rver4Data);

            // Both replies are trimmed and joined with a comma, so the indices below count across
            // the joined list: if RVER 0 replied A,B and RVER 4 replied C,D, then Name and Model
            // are A, SerialNumber is C and Version is D.
            string concat = (rver0.Trim() + ',' + rver4.Trim());
            string[] arr = concat.Split(',');

            // UserDefinedName, ManufacturingSpecificInformation and ManufacturerName are fixed
            // strings; only name, model, serial and version come from the camera.
            DEVICE_INFO mclDI = new DEVICE_INFO()
            {
                SerialNumber = arr[2],
                UserDefinedName = "McLaren",
                ManufacturingSpecificInformation = "Undefined",
                Name = arr[0],
                ManufacturerName = "Selmetra",
                Version = arr[3],
                Model = arr[0]
            };
            StreamingCamera_DiscoveredDevice_McLaren mcl = new StreamingCamera_DiscoveredDevice_McLaren() { DeviceInfo = mclDI };
            return mcl;
        }

        public enum StreamType
        {
            VL_IR_15HZ,
            IR_30HZ,
            IR_60HZ,
            IR_120HZ
        };

        public static class Helper
        {
            /// <summary>
            /// The Helper methods and FPSRanges use this nested enum, which is a different type
            /// from the McLarenWrapper.StreamType above despite having the same members, so passing
            /// the outer one needs an explicit cast.
            /// </summary>
            public enum StreamType
            {
                VL_IR_15HZ,
                IR_30HZ,
                IR_60HZ,
                IR_120HZ
            };

            /// <summary>
            /// Gives the same frame rate per stream type as GetFrameRate; the two tables are kept
            /// separately.
            /// </summary>
            public static readonly Dictionary<StreamType, int> FPSRanges = new Dictionary<StreamType, int>()
            {
                {StreamType.VL_IR_15HZ, 15 },
                {StreamType.IR_30HZ, 30 },
                {StreamType.IR_60HZ, 60 },
                {StreamType.IR_120HZ, 120 },
            };
            /// <summary>
            /// One temperature range as returned by RRNG: a Celsius lower and upper limit plus a
            /// lower and upper span limit, keyed by a 1-based range number.
            /// </summary>
            public class RangeLimit
            {
                public int Range { get; }
                public double UpperLimitCelsius { get; }

                public double LowerLimitCelsius { get; }

                public double SpanUpperLimit { get; }

                public double SpanLowerLimit { get; }

                public RangeLimit(int range, double lowerLimitCelsius, double upperLimitCelsius, double spanLowerLimit, double spanUpperLimit)
                {
                    Range = range;
                    UpperLimitCelsius = upperLimitCelsius;
                    LowerLimitCelsius = lowerLimitCelsius;
                    SpanUpperLimit = spanUpperLimit;
                    SpanLowerLimit = spanLowerLimit;
                }

                /// <summary>
                /// Parses range limit data: the number of ranges, followed by nine values per range.
                /// </summary>
                public static Dictionary<int, RangeLimit> Parse(byte[] data)
                {
                    // Trim strips leading and trailing whitespace so the first and last fields
                    // parse; only the first eight fields of each group of nine are read, and the
                    // ninth is skipped by the stride.
                    Dictionary<int, RangeLimit> returnMe = new Dictionary<int, RangeLimit>();
                    string[] stringData = Encoding.ASCII.GetString(data).Trim().Split(',');
                    Int32 nranges = Int32.Parse(stringData[0]);
                    for (int i = 0; i < nranges; i++)
                    {
                        // Stride of nine past the count field: range 1 starts at index 1, range 2
                        // at index 10, range 3 at index 19.
                        int newRange = i * 9 + 1;

                        short lHighT = Int16.Parse(stringData[newRange]);
                        UInt16 lLowT = UInt16.Parse(stringData[newRange + 1]);

                        // Each limit is a signed whole part plus an unsigned fraction scaled by
                        // 65535: fields -20 and 32768 give -20 + 0.50001 = -19.49999, so the
                        // fraction always moves the value up, even for a negative whole part.
                        double lLimit = lHighT + (double)lLowT / UInt16.MaxValue;

                        short uHighT = Int16.Parse(stringData[newRange + 2]);
                        UInt16 uLowT = UInt16.Parse(stringData[newRange + 3]);

                        double uLimit = uHighT + (double)uLowT / UInt16.MaxValue;

                        short spanLHighT = Int16.Parse(stringData[newRange + 4]);
                        UInt16 spanLLowT = UInt16.Parse(stringData[newRange + 5]);

                        double spanLLimit = spanLHighT + (double)spanLLowT / UInt16.MaxValue;

                        short spanUHighT = Int16.Parse(stringData[newRange + 6]);
                        UInt16 spanULowT = UInt16.Parse(stringData[newRange + 7]);

                        double spanULimit = spanUHighT + (double)spanULowT / UInt16.MaxValue;

                        // Ranges are numbered from 1 and keyed by that number; a missing field
                        // throws IndexOutOfRangeException and a bad or out-of-range number
                        // FormatException or OverflowException, so no partial dictionary is
                        // returned.
                        RangeLimit rl = new RangeLimit(i + 1, lLimit, uLimit, spanLLimit, spanULimit);
                        returnMe[rl.Range] = rl;

                    }

                    return returnMe;
                }
            }

            /// <summary>
            /// Range data contains cal information.
            /// </summary>
            public class PowerInfo
            {
                public int Range { get; }
                public Size Resolution { get; }

                public double Sense { get; }

                public double Level { get; }

                public PowerInfo(int range, Size resolution, double sense, double level)
                {
                    Range = range;
                    Resolution = resolution;
                    Sense = sense;
                    Level = level;
                }

                /// <summary>
                /// Reads fixed little-endian offsets from the binary RCNJ reply: width from bytes
                /// 128-129, height from 130-131, level from the four bytes at 150 and sense from
                /// the four at 154; it needs at least 158 bytes, which GetPowerInfoForCurrentRange
                /// checks before calling.
                /// </summary>
                public static PowerInfo Parse(byte[] data)
                {
                    // The range number is the sum of bytes 132 and 133 plus one, so two zero bytes
                    // give range 1.
                    int range = data[132] + data[133] + 1;
                    int width = (data[128]) + (data[129] << 8);
                    int height = (data[130]) + (data[131] << 8);

                    Size resolution = new Size(width, height);

                    // The top byte shifted by 24 can set the int's sign bit, so these four bytes
                    // read as a signed 32-bit value before dividing by 65535; bytes FF FF 00 00
                    // give 65535 / 65535 = 1.0.
                    double sense = (data[154] + (data[155] << 8) + (data[156] << 16) + (data[157] << 24)) / (double)UInt16.MaxValue;
                    double level = (data[150] + (data[151] << 8) + (data[152] << 16) + (data[153] << 24)) / (double)UInt16.MaxValue;
                    return new PowerInfo(range, resolution, sense, level);
                }



            }

            public static double Sense = 1;
            public static double Level = 1;

            /// <summary>
            /// Shutter temperature that ExecuteNUC compares the current reading against; starts at
            /// 25.
            /// </summary>
            private static float previousNUCTemp = 25;

            /// <summary>
            /// Calculates temperature from Raw data using the McLaren temperature conversion: T = K*Raw + Kr
            /// </summary>
            /// <param name="raw">16 bit raw value</param>
            /// <param name="sense"></param>
            /// <param name="level"></param>
            public static double CalculateTemperatureFromRaw(Int16 raw, double sense, double level)
            {
                // With sense 0.01 and level 20, a raw value of 1000 gives 1000 * 0.01 + 20 = 30.
                return (raw * sense) + level;
            }
            /// <summary>
            /// Inverse of CalculateTemperatureFromRaw; the cast truncates toward zero, so 30 with
            /// sense 0.03 and level 20 gives 10 / 0.03 = 333.3 and returns 333.
            /// </summary>
            public static short CalculateRawFromTemperatureCelsius(float tempCelsius, double sense, double level)
            {
                return (Int16)((tempCelsius - level) / sense);
            }

            // Utility functions for McLaren Set/Get commands.

            /// <summary>
            /// Reads the emissivity. Use this emissivity value by default.
            /// </summary>
            public static bool GetEmissivity(McLarenCLIWrapper wrapper, out float emissivity)
            {
                // Preset before the read so a failed read still leaves 0.98 in the out value
                // alongside a false return; a reply that is not a number throws FormatException
                // rather than returning false.
                emissivity = 0.98f;
                byte[] data = null;
                bool success = wrapper.ReadMessage("RSTS 5", ref data);
                if (success)
                {
                    // Parsed with the invariant culture, as are the other replies.
                    emissivity = Single.Parse(Encoding.ASCII.GetString(data), CultureInfo.InvariantCulture);
                }

                return success;
            }

            /// <summary>
            /// Background temp refers to what the camera thinks is the background temp.
            /// </summary>
            public static bool GetAmbientTemp(McLarenCLIWrapper wrapper, out float temperature)
            {
                // NaN marks a failed read; the other float getters below use the same convention.
                temperature = Single.NaN;
                byte[] data = null;
                bool success = wrapper.ReadMessage("RTTA", ref data);
                if (success)
                {
                    temperature = Single.Parse(Encoding.ASCII.GetString(data), CultureInfo.InvariantCulture);
                }

                return success;
            }

            public static bool GetFocusDistance(McLarenCLIWrapper wrapper, out float distance)
            {
                distance = Single.NaN;
                byte[] data = null;
                bool success = wrapper.ReadMessage("RACM", ref data);
                if (success)
                {
                    string[] split = Encoding.ASCII.GetString(data).Trim().Split(',');
                    // The distance is the sixth comma-separated field of the RACM reply; fewer
                    // fields throw IndexOutOfRangeException.
                    distance = float.Parse(split[5], CultureInfo.InvariantCulture);
                }
                return success;
            }

            public static bool GetRangeIndex(McLarenCLIWrapper wrapper, out UInt16 index)
            {
                // 0xFFFF marks a failed read; a successful reply is parsed as the current 1-based
                // range number.
                index = 0xFFFF;
                byte[] data = null;
                bool success = wrapper.ReadMessage("RSTS 2", ref data);
                if (success)
                {
                    index = UInt16.Parse(Encoding.ASCII.GetString(data));
                }
                return success;
            }

            public static bool GetRangeLimits(McLarenCLIWrapper wrapper, out Dictionary<int, RangeLimit> rangeLimits)
            {
                // Stays null when the read fails; RangeLimit.Parse throws on a malformed reply
                // rather than returning false.
                rangeLimits = null;
                byte[] data = null;
                bool success = wrapper.ReadMessage("RRNG", ref data);
                if (success)
                {
                    rangeLimits = RangeLimit.Parse(data);
                }
                return success;
            }

            /// <summary>
            /// Visits each of numRanges ranges once, starting at the current one and wrapping: with
            /// numRanges 4 and current range 3, i runs 3 to 6 and the ranges read are 3, 4, 1, 2.
            /// The camera is left on the last range visited, 2 in that example, not the one it
            /// started on.
            /// </summary>
            public static bool GetPowerInfo(McLarenCLIWrapper wrapper, int numRanges, out Dictionary<int, PowerInfo> powerInfoForAllRanges)
            {
                powerInfoForAllRanges = new Dictionary<int, PowerInfo>();

                // Get the current range at first.
                UInt16 initialIndex;
                if (!GetRangeIndex(wrapper, out initialIndex))
                {
                    // The dictionary is already created, so the caller gets an empty one along
                    // with false.
                    return false;
                }

                for (int i = initialIndex; i < initialIndex + numRanges; i++)
                {
                    UInt16 currentIndex = (UInt16)(Wrap(i - 1, numRanges) + 1); // 1-based indexing can't be modulo'd by itself, subtract by 1, then increase by 1.

                    // The first pass reads the range the camera is already on, so no RNGS is sent
                    // for it.
                    if (i != initialIndex)
                        SetRange(wrapper, currentIndex); // Set current range, if it's not default.

                    PowerInfo info;
                    // On failure the ranges already read stay in the out dictionary.
                    if (!GetPowerInfoForCurrentRange(wrapper, out info))
                    {
                        // Error. Could not get data, stop gathering.
                        return false;
                    }
                    powerInfoForAllRanges[currentIndex] = info;
                }
                return true;
            }

            public static bool GetPowerInfoForCurrentRange(McLarenCLIWrapper wrapper, out PowerInfo powerInfo)
            {
                powerInfo = null;
                byte[] data = null;
                bool success = wrapper.ReadMessage("RCNJ", ref data);
                // A failed read or a reply too short for PowerInfo.Parse returns false without parsing.
                success = success && data != null && data.Length >= 158;

                if (success)
                {
                    powerInfo = PowerInfo.Parse(data);
                }


                return success;
            }

            /// <summary>
            /// Modulo that always lands in 0 to n-1 for positive n: C# % keeps the sign of the
            /// dividend, so -1 % 4 is -1, and adding n before the second % gives Wrap(-1, 4) = 3; n
            /// of 0 throws DivideByZeroException.
            /// </summary>
            public static int Wrap(int index, int n)
            {
                return ((index % n) + n) % n;
            }

            //query for stream data

            public static void GetFrameRate(StreamType streamType, out UInt16 fps)
            {
                // 0xFFFF is left for a value outside the four named members, for example an
                // integer cast to StreamType.
                fps = 0xFFFF;
                switch (streamType)
                {
                    case StreamType.VL_IR_15HZ:
                        fps = 15;
                        break;
                    case StreamType.IR_30HZ:
                        fps = 30;
                        break;
                    case StreamType.IR_60HZ:
                        fps = 60;
                        break;
                    case StreamType.IR_120HZ:
                        fps = 120;
                        break;
                }
            }

            public static void GetDimensions(StreamType streamType, out Size dimensions)
            {
                // Defaults to 640x480 for an unnamed value. Height halves as the rate doubles, so
                // 640*480*30, 640*240*60 and 640*120*120 each come to 9,216,000 pixels per second
                // for the three IR-only modes.
                dimensions = new Size(640, 480);
                switch (streamType)
                {
                    case StreamType.VL_IR_15HZ:
                        dimensions = new Size(640, 480);
                        break;
                    case StreamType.IR_30HZ:
                        dimensions = new Size(640, 480);
                        break;
                    case StreamType.IR_60HZ:
                        dimensions = new Size(640, 240);
                        break;
                    case StreamType.IR_120HZ:
                        dimensions = new Size(640, 120);
                        break;
                }
            }

            public static bool GetSpan(McLarenCLIWrapper wrapper, out float span)
            {
                // Maps the span index the camera reports to a span value; the dictionary is
                // rebuilt on every call.
                Dictionary<int, float> spanLookup = new Dictionary<int, float>()
                {
                    {0,0.1f},
                    {1,0.2f},
                    {2,0.3f},
                    {3,0.5f},
                    {4,0.7f},
                    {5,1f},
                    {6,1.5f},
                    {7,2f},
                    {8,3f},
                    {9,5f},
                    {10,7f},
                    {11,10f},
                    {12,15f},
                    {13,20f},
                    {14,30f},
                    {15,50f},
                    {16,70f},
                    {17,100f},
                    {18,150f},
                    {19,200f},
                };
                span = Single.NaN;
                byte[] data = null;
                bool success = wrapper.ReadMessage("RSTS 4", ref data);
                if (success)
                {
                    // A reply of 9 gives 5; an index outside 0 to 19 throws KeyNotFoundException
                    // rather than returning false.
                    span = spanLookup[Int32.Parse(Encoding.ASCII.GetString(data))];
                }
                return success;
            }

            public static bool GetLevel(McLarenCLIWrapper wrapper, out float level)
            {
                level = Single.NaN;
                byte[] data = null;
                bool success = wrapper.ReadMessage("RSTS 3", ref data);
                if (success)
                {
                    level = Single.Parse(Encoding.ASCII.GetString(data), CultureInfo.InvariantCulture);
                }
                return success;
            }

            public static bool GetTempCalData(McLarenCLIWrapper wrapper, out byte[] data)
            {
                byte[] localData = null;
                bool success = wrapper.ReadMessage("RTCD", ref localData);

                // Assigned even on failure, so data is then whatever ReadMessage left in
                // localData, which starts as null.
                data = localData;
                return success;
            }

            public static bool GetVersion(McLarenCLIWrapper wrapper, out string version)
            {
                version = null;
                byte[] data = null;
                // The RVER 4 reply is the one the device description takes its version from.
                bool success = wrapper.ReadMessage("RVER 4", ref data);
                if (success)
                {
                    // Returned as the raw ASCII reply without trimming, unlike the copy
                    // GetStreamingCameraFromDevice trims and splits.
                    version = Encoding.ASCII.GetString(data);
                }

                return success;
            }

            public static bool GetConfigurableRangeOptions(McLarenCLIWrapper wrapper, out ushort config)
            {
                // Zero when the read fails; the reply is parsed as a plain unsigned integer.
                config = 0;
                byte[] data = null;
                bool success = wrapper.ReadMessage("RSTS 9", ref data);
                if (success)
                {
                    config = ushort.Parse(Encoding.ASCII.GetString(data));
                }

                return success;
            }

            public class InternalTempData
            {
                public float Shutter;

                public float Lens;

                public float RadiationShield;

                public float Sensor;

                /// <summary>
                /// Expects at least four comma-separated numbers in the order shutter, lens,
                /// radiation shield, sensor; extra fields are ignored, and null data, a missing
                /// field or a bad number all return null instead of throwing.
                /// </summary>
                public static InternalTempData Parse(byte[] data)
                {
                    try
                    {
                        string[] stringData = Encoding.ASCII.GetString(data).Trim().Split(',');
                        return new InternalTempData()
                        {
                            Shutter = Single.Parse(stringData[0], CultureInfo.InvariantCulture),
                            Lens = Single.Parse(stringData[1], CultureInfo.InvariantCulture),
                            RadiationShield = Single.Parse(stringData[2], CultureInfo.InvariantCulture),
                            Sensor = Single.Parse(stringData[3], CultureInfo.InvariantCulture),

                        };
                    }
                    catch
                    {
                        return null;
                    }
                }
            }

            public static bool GetInternalTemperatures(McLarenCLIWrapper wrapper, out InternalTempData internalTemps)
            {
                internalTemps = null;
                byte[] data = null;
                bool success = wrapper.ReadMessage("RTSD", ref data);
                if (success)
                {
                    // A successful read can still give null here when the reply does not parse, so
                    // callers must check internalTemps as well as the return value; ExecuteNUC
                    // does both.
                    internalTemps = InternalTempData.Parse(data);
                }
                return success;
            }



            /// <summary>
            /// Set commands in McLaren speak. If this is true or false, it means success/fail. If fail, we can definitely say something.
            /// </summary>

            public static bool SetFixedRange(McLarenCLIWrapper wrapper, bool enable)
            {
                // Sends SETT 14,1 to enable and SETT 14,0 to disable.
                string cmd = "SETT 14," + (enable ? "1" : "0");
                return wrapper.SendMessage(cmd);
            }

            public static bool SetRange(McLarenCLIWrapper wrapper, UInt16 range)
            {
                // The range is written as a plain number after RNGS, for example RNGS 3;
                // GetPowerInfo uses this to step through ranges.
                string cmd = string.Format("RNGS {0}", range);
                return wrapper.SendMessage(cmd);
            }

            public static bool SetEmssivity(McLarenCLIWrapper wrapper, double emissivity)
            {
                // Two decimals and the invariant culture keep the separator a point: 0.9 is sent
                // as EMIS 0.90.
                string cmd = "EMIS " + string.Format(CultureInfo.InvariantCulture, "{0:F2}", emissivity);
                return wrapper.SendMessage(cmd);
            }

            public static bool SetBackgroundTemp(McLarenCLIWrapper wrapper, double tempCelsius)
            {
                // One decimal, invariant culture: 23.46 is sent as SBCM 23.5.
                string cmd = "SBCM " + string.Format(CultureInfo.InvariantCulture, "{0:F1}", tempCelsius);
                return wrapper.SendMessage(cmd);
            }

            /// <summary>
            /// Sends EANO only after the internal temperatures are read and parsed; if the read
            /// succeeds but parsing gives null, nothing is sent and the read's true is returned.
            /// </summary>
            public static bool ExecuteNUC(McLarenCLIWrapper wrapper)
            {
                bool sendOK;
                InternalTempData tempData;
                sendOK = GetInternalTemperatures(wrapper, out tempData);
 
                if (tempData != null && sendOK)
                {
                    string cmd = "EANO ";
                    // The argument depends on how far the shutter reading is from previousNUCTemp:
                    // with 25 stored, a reading of 31 differs by 6 and sends EANO 0, while 28
                    // differs by 3 and sends EANO 1; a difference of exactly 5 sends 1.
                    if (Math.Abs(previousNUCTemp - tempData.Shutter) > 5)
                    {
                        cmd += "0";
                    }
                    else
                    {
                        cmd += "1";
                    }
                    sendOK = wrapper.SendMessage(cmd);
                }

                return sendOK;

            }

            public static bool StartupSequence(McLarenCLIWrapper mcLarenWrapper)
            {
                // The single & evaluates both sides, so SSGM 0 is sent even when RUNS fails; the
                // result is true only if both succeed.
                bool retVal = mcLarenWrapper.SendMessage("RUNS")
                    & mcLarenWrapper.SendMessage("SSGM 0"); // send the mode command with the default gain.
                return retVal;
            }

            public static bool ResetStream(McLarenCLIWrapper mcLarenWrapper)
            {
                // Non-short-circuit & sends all five zero commands whatever the earlier ones
                // return; the result is true only if every send succeeded.
                return mcLarenWrapper.SendMessage("STRM 0") &
                       mcLarenWrapper.SendMessage("STMW 0") &
                       mcLarenWrapper.SendMessage("SWDM 0") &
                       mcLarenWrapper.SendMessage("SDSP 0") &
                       mcLarenWrapper.SendMessage("SWDG 0");
            }

            public static bool SetStreamType(McLarenCLIWrapper mcLarenWrapper, StreamType type)
            {
                // Every stream change first sends the ResetStream zeros, and its result is folded
                // into the final one.
                bool retVal = ResetStream(mcLarenWrapper);

                switch (type)
                {
                    case StreamType.VL_IR_15HZ:
                        return retVal & (mcLarenWrapper.SendMessage("STRM 1")); // FSET: w640,h480,FPS.15,PXL6,COUTION3,LSB_PCM,MJPG15
                    case StreamType.IR_30HZ:
                        return retVal & mcLarenWrapper.SendMessage("STRM 4");
                    case StreamType.IR_60HZ:
                        // The 60 Hz and 120 Hz sequences differ only in SWDG 1 or 2 and SWDM 1 or
                        // 2; &= on a bool does not short-circuit, so every command is sent even
                        // after a failure.
                        retVal &= mcLarenWrapper.SendMessage("STRM 2"); // FSET: w640,h240,FPS.60,PXL16,VIDEO210,LSB_H264,H264.20
                        retVal &= mcLarenWrapper.SendMessage("SWDG 1");
                        retVal &= mcLarenWrapper.SendMessage("STRM 2"); // this cmd , twice.
                        retVal &= mcLarenWrapper.SendMessage("SDSP 1");
                        retVal &= mcLarenWrapper.SendMessage("SWDM 1");
                        retVal &= mcLarenWrapper.SendMessage("STMW 1");
                        return retVal;
                    case StreamType.IR_120HZ:
                        retVal &= mcLarenWrapper.SendMessage("STRM 2"); // FSET: w640,h120,FPS.120,PXL16,VIDEO211,LSB_H264,H264.20
                        retVal &= mcLarenWrapper.SendMessage("SWDG 2");
                        retVal &= mcLarenWrapper.SendMessage("STRM 2"); // this cmd , twice.
                        retVal &= mcLarenWrapper.SendMessage("SDSP 1");
                        retVal &= mcLarenWrapper.SendMessage("SWDM 2");
                        retVal &= mcLarenWrapper.SendMessage("STMW 1");
                        return retVal;
                }
                // Reached only for a value outside the named members, which gets just the reset.
                return retVal;
            }
        }

        /// <summary>
        /// A struct, so the DeviceInfo property hands out copies: assigning a field through it does
        /// not compile, and changing the device info means assigning a whole new DEVICE_INFO.
        /// </summary>
        public struct DEVICE_INFO
        {
            public string SerialNumber;
            public string UserDefinedName;
            public string ManufacturingSpecificInformation;
            public string Name;
            public string ManufacturerName;
            public string Version;       // D2.01
            public string Model;	 // Mclaren
        }
        /// <summary>
        /// Exposes the DEVICE_INFO values through both the StreamingCamera_DiscoveredDevice
        /// overrides and the DISCOVERED_DEVICE_INTERFACE members, so the same object serves as its
        /// own discovery info.
        /// </summary>
        public class StreamingCamera_DiscoveredDevice_McLaren : StreamingCamera_DiscoveredDevice, DISCOVERED_DEVICE_INTERFACE
        {
            public DEVICE_INFO DeviceInfo { get; set; }
            public override DISCOVERED_DEVICE_INTERFACE DiscoveryInfo { get { return this; } }
            public override string CameraSerial
            {
                get { return DeviceInfo.SerialNumber; }
            }
            public string SerialNumber
            {
                get
                {

                    return DeviceInfo.SerialNumber;
                }
            }

            public string UserDefinedName
            {
                get
                {
                    return DeviceInfo.Name;
                }
            }

            public string ManufacturerSpecificInformation
            {
                get
                {
                    return DeviceInfo.ManufacturingSpecificInformation;
                }
            }

            public string DeviceVersion
            {
                get
                {
                    return DeviceInfo.Version;
                }
            }

            public string ModelName
            {
                get
                {
                    return DeviceInfo.Model;
                }
            }

            public string ManufacturerName
            {
                get
                {
                    return DeviceInfo.ManufacturerName;
                }
            }

            public byte[] CurrentIP
            {
                get
                {
                    return null;
                }
            }

            public string DeviceIP
            {
                get
                {
                    // GEVCamera copies this into its Location, so a McLaren device shows USB
                    // there.
                    return "USB";
                }
            }
        }
    }






    /// <summary>
    /// Supplies a single IR frame built from the stored header, pixels and dimensions, and owns the
    /// frame it creates, which Dispose releases.
    /// </summary>
    class McLarenSingleFrameDataProvider : SingleFrameDataProvider, IDisposable
    {
        IRDataFrame_McLaren _dataFrame;
        StreamingHeaderHandler.StreamingHeader_McLaren _irHeader;
        Int16[] _pixels;
        Size? _dimensions;
        public void Dispose()
        {
            if (_dataFrame != null)
                _dataFrame.Dispose();
        }

        public IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex)
        {
            // Builds the frame once, on the first call that finds both pixels and dimensions set;
            // later calls return the cached frame whatever frameIndex they pass, and null is
            // returned until both are set.
            if (_dataFrame == null && _pixels != null && _dimensions != null)
            {
                _dataFrame = IRDataFrame_McLaren.New(frameIndex, _irHeader, _pixels, _dimensions.Value);
            }
            return _dataFrame;
        }
    }
}
