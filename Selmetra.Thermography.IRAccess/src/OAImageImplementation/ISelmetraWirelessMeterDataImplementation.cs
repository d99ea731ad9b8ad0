/*
 * Wraps a wireless meter header buffer read from protocol buffer data and exposes its device list
 * and per-frame measurements as read-only objects. New keeps a reference to the buffer without
 * copying it, and the count properties read straight from it. GetDeviceInfoList and
 * GetMeasurementList read no more entries than the smaller of the declared count and the actual
 * array length, and copy each entry into a SelmetraWirelessDeviceInfo_Object or a
 * SelmetraWirelessMeterMeasurement_Object. The device object takes its display name from the
 * device info text. The measurement object turns a fixed-layout measurement string into display
 * form by walking it field by field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Implements class necessary to extract data from protocol buffer
    /// structure assistant
    /// </summary>
    public class SelmetraWirelessMeterData_Implementation : ISelmetraWirelessMeterData
    {
        /// <summary>
        /// Holds a shared reference to the caller's buffer, so later changes to that buffer show up
        /// in every count and list built from it.
        /// </summary>
        private WIRELESS_FWCS_HEADER_VGPB _srcBuffer;
        /// <summary>
        /// Returns null for a null buffer, so every instance it builds holds a non-null buffer,
        /// which the properties and list methods dereference without checking.
        /// </summary>
        public static SelmetraWirelessMeterData_Implementation New(WIRELESS_FWCS_HEADER_VGPB srcData)
        {
            SelmetraWirelessMeterData_Implementation newImpl = null;
            if (srcData != null)
            {
                newImpl = new SelmetraWirelessMeterData_Implementation();
                newImpl.LoadFrom(srcData);
            }
            return newImpl;
        }
        private bool LoadFrom(WIRELESS_FWCS_HEADER_VGPB dataBuffer)
        {
            //it is a reference copy for efficiency
            _srcBuffer = dataBuffer;
            // Always reports success; New does not look at the result.
            return true;
        }
        #region methods from interface ISelmetraWirelessMeterData
        public int DeviceInfoCount
        {
            get
            {
                // This is the count declared in the header, and it can be larger than the number
                // of entries GetDeviceInfoList actually returns.
                return this._srcBuffer.numDevices;
            }
        }
        public int MeasurementCount
        {
            get
            {
                // This is the declared record count; GetMeasurementList may read fewer records
                // than this and returns at most one per device.
                return this._srcBuffer.numRecords;
            }
        }
        #endregion methods from interface ISelmetraWirelessMeterData

        #region methods from interface ISelmetraWirelessMeterData
        public SelmetraWirelessDeviceInfo[] GetDeviceInfoList()
        {
            SelmetraWirelessDeviceInfo_Object[] retList = null;
            int deviceCount = 0;
            // Both the count and the array are checked, so a zero or negative count or a missing
            // array leaves deviceCount at 0.
            if (_srcBuffer.numDevices > 0 && _srcBuffer.deviceInfoArray != null)
            {
                // Clamping to the real array length keeps indexing in range when the header claims
                // more devices than were stored: numDevices 5 with 3 stored entries reads 3.
                deviceCount = Math.Min(_srcBuffer.numDevices, _srcBuffer.deviceInfoArray.Count());
            }
            // With no devices the method returns null, not an empty array.
            if (deviceCount > 0)
            {
                retList = new SelmetraWirelessDeviceInfo_Object[deviceCount];
                for (int ctr1 = 0; ctr1 < deviceCount; ctr1++)
                {
                    // The display save mode is not read from the buffer entry and is passed as 0
                    // for every device.
                    SelmetraWirelessDeviceInfo_Object addMe = new SelmetraWirelessDeviceInfo_Object(_srcBuffer.deviceInfoArray[ctr1].deviceNumber
                                        , _srcBuffer.deviceInfoArray[ctr1].deviceInfo
                                        , _srcBuffer.deviceInfoArray[ctr1].deviceUserString
                                        , 0);
                    retList[ctr1] = addMe;
                }
            }
            return retList;
        }
        /// <summary>
        /// Reads in the device info from header first and then goes thru each measurement records
        /// to extract the lastest measurement for each device.
        /// NOTE: Assumption was made that measurements are saved in time order and thus the last record
        /// in the record list will be the last record in time.
        /// </summary>
        /// <param name="frameNumber"></param>
        /// <returns></returns>
        public SelmetraWirelessMeterMeasurement[] GetMeasurementList(int frameNumber)
        {
            // Keyed by device number, so a later record for the same device replaces an earlier
            // one and only the last qualifying record per device survives.
            Dictionary<int, SelmetraWirelessMeterMeasurement_Object> retList = new Dictionary<int, SelmetraWirelessMeterMeasurement_Object>();
            int recordCount = 0;
            if (_srcBuffer.numRecords > 0 && _srcBuffer.dataRecordArray != null)
            {
                recordCount = Math.Min(_srcBuffer.numRecords, _srcBuffer.dataRecordArray.Count());
            }
            if (recordCount > 0)
            {
                for (int ctr1 = 0; ctr1 < recordCount; ctr1++)
                {
                    // Only records at or before the requested frame count. Example: device 4 has
                    // records at frames 2, 5 and 9 and frameNumber is 6. Frame 9 is skipped and
                    // frame 5 overwrites frame 2, so the frame 5 record is kept.
                    if (_srcBuffer.dataRecordArray[ctr1].frameIndex <= frameNumber)
                    {
                        SelmetraWirelessMeterMeasurement_Object addObj = new SelmetraWirelessMeterMeasurement_Object(_srcBuffer.dataRecordArray[ctr1].deviceNumber
                                                                        , _srcBuffer.dataRecordArray[ctr1].recordOffset_ms
                                                                        , _srcBuffer.dataRecordArray[ctr1].frameIndex
                                                                        , _srcBuffer.dataRecordArray[ctr1].measurement);
                        if (retList.ContainsKey(_srcBuffer.dataRecordArray[ctr1].deviceNumber))
                        {
                            retList[_srcBuffer.dataRecordArray[ctr1].deviceNumber] = addObj;
                        }
                        else
                        {
                            retList.Add(_srcBuffer.dataRecordArray[ctr1].deviceNumber, addObj);
                        }
                    }
                }
            }
            // Gives an empty array, not null, when no record qualifies.
            return retList.Values.ToArray();
        }
        #endregion methods from interface ISelmetraWirelessMeterData
    }
    /// <summary>
    /// implements class necessary to extract singke device info record
    /// </summary>
    public class SelmetraWirelessDeviceInfo_Object : SelmetraWirelessDeviceInfo
    {
        private int _deviceNumber;
        private string _deviceInfo;
        private string _deviceUserString;
        private int _deviceDisplaySaveMode;
        /// <summary>
        /// Stores the values as given. DeviceUserString later splits deviceInfo, so that value
        /// needs to be non-null.
        /// </summary>
        public SelmetraWirelessDeviceInfo_Object(int deviceNumber
                                            , string deviceInfo
                                            , string deviceUserString
                                            , int deviceDisplaySaveMode)
        {
            _deviceNumber = deviceNumber;
            _deviceInfo = deviceInfo;
            _deviceUserString = deviceUserString;
            _deviceDisplaySaveMode = deviceDisplaySaveMode;
        }
        #region real purpose of this class
        public int DeviceNumber
        {
            get
            {
                return _deviceNumber;
            }
        }
        public string DeviceInfo
        {
            get
            {
                return _deviceInfo;
            }
        }
        /// <summary>
        /// The user string stored with a device is not reliable: devices with different
        /// device info can carry the same user string.  The name is therefore taken from
        /// the first comma-separated part of the device info, with the vendor prefix removed.
        /// </summary>
        public string DeviceUserString
        {
            get
            {
                // Split always returns at least one element, so the first comma-separated part is
                // used. For example, "SELMETRA X1,rev" gives "X1".
                string[] extractedStringList = _deviceInfo.Split(new char[] { ',' });
                if (extractedStringList.Length > 0)
                {
                    // Replace removes every occurrence of the prefix text within the first part,
                    // not only a leading one.
                    return extractedStringList[0].Replace("SELMETRA ", "");
                }
                else
                {
                    return this._deviceUserString;
                }
            }
        }
        public int DeviceDisplaySaveMode
        {
            get
            {
                return _deviceDisplaySaveMode;
            }
        }
        #endregion real purpose of this class
    }
    /// <summary>
    /// implements class necessary to extract single measurement record
    /// </summary>
    public class SelmetraWirelessMeterMeasurement_Object : SelmetraWirelessMeterMeasurement
    {
        private int _deviceNumber;
        /// <summary>
        /// Holds the record's recordOffset_ms value, exposed as MSReading.
        /// </summary>
        private int _msReading;
        private int _frameIndex;
        private string _fullMeasurementString;
        public SelmetraWirelessMeterMeasurement_Object(int deviceNumber
                                                , int msReading
                                                , int frameIndex
                                                , string fullMeasurementString)
        {
            _deviceNumber = deviceNumber;
            _msReading = msReading;
            _frameIndex = frameIndex;
            _fullMeasurementString = fullMeasurementString;
        }
        #region real purpose of this class
        public int DeviceNumber
        {
            get
            {
                return _deviceNumber;
            }
        }
        public int MSReading
        {
            get
            {
                return _msReading;
            }
        }
        public int FrameIndex
        {
            get
            {
                return _frameIndex;
            }
        }
        public string FullMeasurementString
        {
            get
            {
                return _fullMeasurementString;
            }
        }
        /// <summary>
        /// Formats the fixed-layout measurement string for display: a leading space,
        /// the value, the unit (DEGC/DEGF become °C/°F), the measurement type,
        /// MIN/MAX and unit modifiers.  A string that does not start with a space
        /// is returned unchanged.
        /// </summary>
        public string PrettifiedMeasurementString
        {
            get
            {
                // The result is built up field by field and stays empty when the measurement
                // string is empty.
                StringBuilder retVal = new StringBuilder();
                if (_fullMeasurementString.Length > 0)
                {
                    // stepCode picks which field one loop pass handles and goes up by one on every
                    // pass. ctr1 is the read position and moves only inside the cases. The loop
                    // stops once ctr1 reaches the end of the string.
                    int stepCode = 0;
                    //0 leading space, 1 digits, 2 unit prefix, 3 unit, 4 MIN/MAX, 5 and 6 unit modifiers
                    for (int ctr1 = 0; ctr1 < _fullMeasurementString.Length; stepCode++)
                    {
                        switch (stepCode) 
                        {
                            case 0 :
                                // continue still runs the loop's stepCode++ but leaves ctr1 at 0,
                                // so step 1 reads the leading space again and copies it.
                                if (_fullMeasurementString[ctr1] == ' ')
                                    continue;
                                else
                                    return _fullMeasurementString;
                            case 1 :
                                // Copies six characters starting at position 0, which are the
                                // leading space and five value characters, then adds a separator;
                                // ctr1 ends at 6.
                                for (int ctr2 = 0; ctr2 < 6; ctr2++)
                                {
                                    retVal.Append(_fullMeasurementString[ctr1]);
                                    ctr1++;
                                }
                                retVal.Append(' ');
                                break;
                            case 2:
                                // Copies the single character at position 6 as is, even when it is
                                // a space.
                                retVal.Append(_fullMeasurementString[ctr1]);
                                ctr1++;
                                break;
                            case 3 :
                                // Case-insensitive match of the four characters at position 7
                                // against DEGF or DEGC.
                                if (String.Compare(_fullMeasurementString, ctr1, "DEGF", 0, 4, true) == 0 ||
                                    String.Compare(_fullMeasurementString, ctr1, "DEGC", 0, 4, true) == 0)
                                {
                                    retVal.Append('°');
                                    // Jumps to the fourth letter so that only F or C follows the
                                    // degree sign; ctr1 is left at 11 after the append.
                                    ctr1 += 3;
                                    retVal.Append(_fullMeasurementString[ctr1]);
                                    ctr1++;
                                }
                                else
                                {
                                    // Any other unit keeps only its non-space characters from the
                                    // four-character field; ctr1 ends at 11 on either branch.
                                    for (int ctr2 = 0; ctr2 < 4; ctr2++)
                                    {
                                        if (_fullMeasurementString[ctr1] != ' ')
                                        {
                                            retVal.Append(_fullMeasurementString[ctr1]);
                                        }
                                        ctr1++;
                                    }
                                }
                                break;
                            case 4 :
                                // Reads the two characters at positions 11 and 12, upper-cases
                                // them and drops spaces, then adds a separator.
                                for (int ctr2 = 0; ctr2 < 2; ctr2++)
                                {
                                    if (_fullMeasurementString[ctr1] != ' ')
                                    {
                                        retVal.Append(Char.ToUpper(_fullMeasurementString[ctr1]));
                                    }
                                    ctr1++;
                                }
                                retVal.Append(' ');
                                break;
                            case 5 :
                                // A one-character modifier at position 13 is followed by a space
                                // only when it is present.
                                if (_fullMeasurementString[ctr1] != ' ')
                                {
                                    retVal.Append(_fullMeasurementString[ctr1]);
                                    retVal.Append(' ');
                                }
                                ctr1++;
                                break;
                            case 6 :
                                // A non-space at position 14 copies two characters, while a space
                                // skips only that one character.
                                if (_fullMeasurementString[ctr1] != ' ')
                                {
                                    for (int ctr2 = 0; ctr2 < 2; ctr2++)
                                    {
                                        retVal.Append(_fullMeasurementString[ctr1]);
                                        ctr1++;
                                    }
                                }
                                else
                                {
                                    ctr1++;
                                }
                                break;
                            default:
                                // Characters past the last field are consumed without output.
                                ctr1++;
                                break;
                        }
                    }
                }
                return retVal.ToString();
            }
        }
        #endregion real purpose of this class
    }
}
