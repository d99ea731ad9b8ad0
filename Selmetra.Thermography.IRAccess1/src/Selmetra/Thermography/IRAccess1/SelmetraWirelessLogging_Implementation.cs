/*
 * Provides COM-visible value holders for wireless meter devices and measurements, plus a helper
 * that copies records out of an IFWCSData into arrays of those holders. The holder classes only
 * store what they are given. MeterReadingHelper fills them by index from the meter data. For
 * measurements, it first asks the meter data for one frame's readings and releases that selection
 * once the copy is done. Without meter data, the helper reports zero counts and empty arrays.
 */
namespace Selmetra.Thermography.IRAccess1
{
    /// <summary>
    /// COM-visible holder with no class interface; clients reach it only through
    /// SelmetraWirelessDeviceInfo.
    /// </summary>
    [System.Runtime.InteropServices.Guid("E6FE9087-B611-4A2D-A256-049EBDE8749D")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class SelmetraWirelessDeviceInfo_Object : Selmetra.Thermography.IRAccess.SelmetraWirelessDeviceInfo
    {
        private int deviceNumber;
        private string deviceInfo;
        private string deviceUserString;
        private int deviceDisplaySaveMode;

        public SelmetraWirelessDeviceInfo_Object() { }

        public int DeviceNumber
        { get { return deviceNumber; } set { deviceNumber = value; } }

        public string DeviceInfo
        { get { return deviceInfo; } set { deviceInfo = value; } }

        public string DeviceUserString
        { get { return deviceUserString; } set { deviceUserString = value; } }

        public int DeviceDisplaySaveMode
        { get { return deviceDisplaySaveMode; } set { deviceDisplaySaveMode = value; } }
    }


    [System.Runtime.InteropServices.Guid("5F6CEA03-C467-4D72-8C47-0187D86D1BD0")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class SelmetraWirelessMeterMeasurement_Object : Selmetra.Thermography.IRAccess.SelmetraWirelessMeterMeasurement
    {
        private int deviceNumber;
        private int msReading;
        private int frameIndex;
        private string fullMeasurementString;

        public SelmetraWirelessMeterMeasurement_Object() { }

        public int DeviceNumber
        { get { return deviceNumber; } set { deviceNumber = value; } }

        public int MSReading
        { get { return msReading; } set { msReading = value; } }

        public int FrameIndex
        { get { return frameIndex; } set { frameIndex = value; } }

        public string FullMeasurementString
        { get { return fullMeasurementString; } set { fullMeasurementString = value; } }

        /// <summary>
        /// The measurement for display: trimmed, with the DEGC/DEGF units written °C/°F.
        /// </summary>
        public string PrettifiedMeasurementString
        {
            // Null or empty input yields "" rather than null. For example, " 23.5 DEGC " becomes
            // "23.5 °C"; the replacements are case-sensitive, so "degC" is left unchanged.
            get
            {
                if (string.IsNullOrEmpty(fullMeasurementString)) { return string.Empty; }
                return fullMeasurementString.Trim().Replace("DEGC", "\u00B0C").Replace("DEGF", "\u00B0F");
            }
        }
    }


    /// <summary>
    /// Reads device and measurement records from the IFWCSData it was given; with the parameterless
    /// constructor _meterData stays null, so every member falls back to zero or an empty array.
    /// </summary>
    [System.Runtime.InteropServices.Guid("B3AE0EA8-FC89-4B3A-B75A-D1C6E555AEB3")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class MeterReadingHelper : Selmetra.Thermography.IRAccess.ISelmetraWirelessMeterData
    {
        private Selmetra.Thermography.IRData.IFWCSData _meterData;
        /// <summary>
        /// Lists rebuilt on each GetDeviceInfoList and GetMeasurementList call; callers get ToArray
        /// copies, so an array returned earlier is not changed by a later call.
        /// </summary>
        private System.Collections.Generic.List<Selmetra.Thermography.IRAccess.SelmetraWirelessDeviceInfo> _deviceList;
        private System.Collections.Generic.List<Selmetra.Thermography.IRAccess.SelmetraWirelessMeterMeasurement> _readingRecordList;

        public MeterReadingHelper(Selmetra.Thermography.IRData.IFWCSData meterData)
        {
            _meterData = meterData;
        }

        public MeterReadingHelper()
        {
        }

        /// <summary>
        /// Both counts are read from the meter data on each access, with no caching.
        /// MeasurementCount comes from the whole meter data object, not from a frame selection as
        /// in GetMeasurementList.
        /// </summary>
        public int DeviceInfoCount
        {
            get
            {
                Selmetra.Thermography.IRData.IFWCSData meterData = _meterData;
                if (null != meterData)
                {
                    return meterData.GetDeviceCount();
                }

                return 0;
            }
        }

        public int MeasurementCount
        {
            get
            {
                Selmetra.Thermography.IRData.IFWCSData meterData = _meterData;
                if (null != meterData)
                {
                    return meterData.GetRecordCount();
                }

                return 0;
            }
        }

        /// <summary>
        /// The devices of the meter data, rebuilt on every call like GetMeasurementList.
        /// </summary>
        public Selmetra.Thermography.IRAccess.SelmetraWirelessDeviceInfo[] GetDeviceInfoList()
        {
            _deviceList = new System.Collections.Generic.List<Selmetra.Thermography.IRAccess.SelmetraWirelessDeviceInfo>();
            Selmetra.Thermography.IRData.IFWCSData meterData = _meterData;
            if (null != meterData)
            {
                // GetDeviceCount is called on each loop test; each index reads four values into a
                // new holder, so the array keeps device-index order.
                for (int i = 0; i < meterData.GetDeviceCount(); ++i)
                {
                    SelmetraWirelessDeviceInfo_Object info = new SelmetraWirelessDeviceInfo_Object();
                    info.DeviceNumber = meterData.GetDeviceNumber(i);
                    info.DeviceInfo = meterData.GetDeviceInfo(i);
                    info.DeviceUserString = meterData.GetDeviceUserString(i);
                    info.DeviceDisplaySaveMode = meterData.GetDeviceDisplaySaveMode(i);
                    _deviceList.Add(info);
                }
            }
            return _deviceList.ToArray();
        }

        public Selmetra.Thermography.IRAccess.SelmetraWirelessMeterMeasurement[] GetMeasurementList(int frameNumber)
        {
            if (_readingRecordList != null)
            {
                System.IDisposable disposable = _readingRecordList as System.IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            _readingRecordList = new System.Collections.Generic.List<Selmetra.Thermography.IRAccess.SelmetraWirelessMeterMeasurement>();

            Selmetra.Thermography.IRData.IFWCSData mMeterData = _meterData;
            if (null != mMeterData)
            {
                // The selection for frameNumber is wrapped in a MeterDataHandle, so the using
                // block disposes it when the loop ends or throws. The holders copy ints and
                // strings out, so nothing returned refers to the selection.
                using (ClrMarshal.MeterDataHandle selection = new ClrMarshal.MeterDataHandle(mMeterData.SelectReadings(frameNumber, true)))
                {
                    // Record indices run over the selection, not over _meterData; each record
                    // keeps its own frame index from GetRecordFrameIndex.
                    int count = selection.GetHandle().GetRecordCount();
                    for (int i = 0; i < count; ++i)
                    {
                        int frameIndex = selection.GetHandle().GetRecordFrameIndex(i);
                        SelmetraWirelessMeterMeasurement_Object wm
                            = new SelmetraWirelessMeterMeasurement_Object();
                        wm.DeviceNumber = selection.GetHandle().GetRecordDeviceNumber(i);
                        // The millisecond offset is cast to int to fit MSReading.
                        wm.MSReading = (int)selection.GetHandle().GetRecordOffset_ms(i);
                        wm.FrameIndex = frameIndex;
                        wm.FullMeasurementString = selection.GetHandle().GetRecordMeasurement(i);
                        _readingRecordList.Add(wm);
                    }
                }
            }

            return _readingRecordList.ToArray();
        }
    }
}
