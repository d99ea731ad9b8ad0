/*
 * Drives one serial-connected tool with text commands and keeps its identity. OpenConnection
 * creates a SerialPortHelper, opens the port and runs ID, QM and QIMAGELIST; the ID reply becomes
 * the dictionary behind the model, serial-number and firmware-version properties. Every command
 * reaches the port through ComboTool_SerialPort, which reopens the saved port when the helper has
 * been dropped. Each command also holds a lock on that helper, so one command's send,
 * acknowledgement and reply lines never interleave with another's. An acknowledgement of 0 counts
 * as success, and multi-line replies are read until an empty line or an exception.
 */
using Selmetra.Thermography.IRAccess.Language;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Selmetra.Thermography.SmartView.ComboToolPlugIn
{
    public class ComboToolEngine : IDisposable
    {
        /// <summary>
        /// Port given to the last OpenConnection call. It is kept after Dispose or a dropped
        /// helper, so ComboTool_SerialPort and ReopenConnection can open the same port again; while
        /// it is empty, no automatic reopen happens.
        /// </summary>
        public string PortID { get { return _portID; } }
        private string _portID = string.Empty;

        /// <summary>
        /// Keys of the identity dictionary that RemoteCommand_ID fills and the Device properties
        /// read.
        /// </summary>
        const string STRING_ID_MODEL = "Model";
        const string STRING_ID_MANUFACTURER = "Manufacturer";
        const string STRING_ID_DEVICE_SERIAL_NUMBER = "DeviceSerialNumber";
        const string STRING_ID_SOFTWARE_VERSIONS = "SoftwareVersions";
        const string STRING_ID_MANUFACTURER_MODEL = "ManufacturerModel";
        const string STRING_ID_SWUPDATE = "SWUPDATE";

        /// <summary>
        /// Identity from the latest ID query, rebuilt on each open or reopen; null only before the
        /// first one.
        /// </summary>
        Dictionary<string, string> _deviceID;
        bool _updateInProgress;
        SerialPortHelper _sph;
        /// <summary>
        /// While this stays null, each IsFirmwareUpdateNeeded call queries the tool again; a value
        /// stored here would be returned instead of the fresh result.
        /// </summary>
        bool? _isFirmwareUpdateNeeded;
        /// <summary>
        /// Holds manifest text, not a path: IsFirmwareUpdateNeeded passes it unchanged to
        /// RemoteCommand_QMANIFEST as the JSON manifest.
        /// </summary>
        private String _publishedFWManifest = string.Empty;
        /// <summary>
        /// Last QMANIFEST reply seen by IsFirmwareUpdateNeeded; it is reset to empty before each
        /// query, so a failed query leaves no stale text.
        /// </summary>
        private string _manifestCheckResults = string.Empty;
        private bool _FWUpdateRequiresCameraCalibration;
        private bool _devicePowerTooLowToUpdateFW;

        public ComboToolEngine()
        {
        }
        /// <summary>
        /// Creates a helper only when none exists, then opens the port and runs ID, QM and
        /// QIMAGELIST in that order; the QM and image-list replies are read only to consume them.
        /// Because _sph is assigned before the commands run, their access to ComboTool_SerialPort
        /// does not re-enter this method. An exception from the helper's OpenConnection propagates
        /// to the caller; otherwise the result is true.
        /// </summary>
        public bool OpenConnection(string portID)
        {
            _portID = portID;

            if (_sph == null)
            {
                _sph = new SerialPortHelper();
            }

            _sph.OpenConnection(portID);
            _deviceID = RemoteCommand_ID();
            // The key is present only when the first ID field has at least three space-separated
            // words; see RemoteCommand_ID.
            if (_deviceID.ContainsKey(STRING_ID_SWUPDATE))
            {//if a firmware update had failed, there will be a flag that allows us to try flashing again
                _updateInProgress = true; //flag this in case we want to revert to other states
            }
            RemoteCommand_QM();
            RemoteCommand_QIMAGELIST();
            return true;
        }

        /// <summary>
        /// Closes and discards the current helper, ignoring errors from the close, then opens
        /// _portID with a new one and re-reads ID and QM. Unlike OpenConnection, it skips the image
        /// list and does not look at the SWUPDATE key. StartFirmwareUpdateProcess calls it
        /// repeatedly after a reboot until the port reports open.
        /// </summary>
        public bool ReopenConnection()
        {
            if (_sph != null)
            {
                try
                {
                    _sph.CloseConnection();
                }
                catch
                {
                    // ignore
                }
                _sph = null;
            }
            if (_sph == null)
            {
                _sph = new SerialPortHelper();
            }

            _sph.OpenConnection(_portID);
            _deviceID = this.RemoteCommand_ID();
            RemoteCommand_QM();
            return true;
        }

        /// <summary>
        /// Closes and drops the helper but keeps _portID, so a later ComboTool_SerialPort access
        /// opens the port again through OpenConnection.
        /// </summary>
        public void Dispose()
        {
            if (_sph != null)
            {
                _sph.CloseConnection();
                _sph = null;
            }
        }

        public string DeviceModel
        {
            get
            {
                // Model is stored only when the first ID field contains a space; a one-word field
                // lands under ManufacturerModel and the placeholder is returned.
                if ((_deviceID != null) && _deviceID.ContainsKey(STRING_ID_MODEL))
                {
                    return _deviceID[STRING_ID_MODEL];
                }
                else
                {
                    return "Unknown Model";
                }
            }
        }

        public string DeviceSerialNumber
        {
            get
            {
                // Unlike DeviceModel, this does not test _deviceID for null, so it must be read
                // only after a connection has been opened. The serial number is the third comma
                // field of the ID reply.
                if (_deviceID.ContainsKey(STRING_ID_DEVICE_SERIAL_NUMBER))
                {
                    return _deviceID[STRING_ID_DEVICE_SERIAL_NUMBER];
                }
                else
                {
                    return "Unknown Serial Number";
                }
            }
        }

        public string DeviceFWVersion
        {
            get
            {
                // Version text is the second comma field of the ID reply, kept as one string.
                if (_deviceID.ContainsKey(STRING_ID_SOFTWARE_VERSIONS))
                {
                    return _deviceID[STRING_ID_SOFTWARE_VERSIONS];
                }
                else
                {
                    return "Unknown FW Version";
                }
            }
        }

        /// <summary>
        /// Returns the helper that every command uses both for traffic and as its lock object. When
        /// the helper was dropped (by Dispose or STARTUPDATE) and a port is known, reading this
        /// property runs a full OpenConnection, including its ID, QM and image-list commands. With
        /// no helper and no port, it returns null.
        /// </summary>
        public SerialPortHelper ComboTool_SerialPort
        {
            get
            {
                if ((_sph == null) && !string.IsNullOrEmpty(_portID))
                {
                    OpenConnection(_portID);
                }

                return _sph;
            }
        }

        public string FirmwareManifestFile
        {
            get { return this._publishedFWManifest; }
            set { this._publishedFWManifest = value; }
        }

        /// <summary>
        /// For fw updates, set this to true if the fw manifest has requested that a camera calibration be performed
        /// </summary>
        public bool FWUpdateRequiresCameraCalibration
        {
            get { return _FWUpdateRequiresCameraCalibration; }
            set { _FWUpdateRequiresCameraCalibration = value; }
        }

        /// <summary>
        /// Set to true by IsFirmwareUpdateNeeded when the manifest reply mentions insufficient
        /// power; this class never sets it back to false.
        /// </summary>
        public bool DevicePowerTooLowToUpdateFW
        {
            get { return _devicePowerTooLowToUpdateFW; }
            set { _devicePowerTooLowToUpdateFW = value; }
        }

        /// <summary>
        /// Sends the manifest from FirmwareManifestFile with QMANIFEST in the don't-save mode,
        /// raises the calibration and power flags from substrings of the reply, and parses the
        /// reply as a module list. The answer is true when the list has at least one module. Any
        /// exception along the way, such as a reply that is not valid manifest JSON, leaves it
        /// false. Example: a reply whose swmodules array has two entries gives true.
        /// </summary>
        public bool IsFirmwareUpdateNeeded()
        {
            bool bIsFirmwareUpdateNeeded = false;
            if (_isFirmwareUpdateNeeded == null)
            {
                _manifestCheckResults = string.Empty;
                try
                {//failures of this call are ignored
                    _manifestCheckResults = RemoteCommand_QMANIFEST(FirmwareManifestFile, QManifestCommand.ManifestMode.DontSaveManifest);
                    if (_manifestCheckResults.Contains("calibrationRequired"))
                    {
                        FWUpdateRequiresCameraCalibration = true;
                    }
                    if (_manifestCheckResults.Contains("insufficient power"))
                    {
                        DevicePowerTooLowToUpdateFW = true;
                    }
                    ManifestReader mr = new ManifestReader();
                    List<ManifestReader.SWModule> lModules = mr.ReadSWModules(_manifestCheckResults);
                    // Counts modules, not files: one module listing three files adds 1.
                    int totalUpdates = 0;
                    foreach (ManifestReader.SWModule sWModule in lModules)
                    {
                        totalUpdates++;
                        foreach (ManifestReader.ModuleFileInfo mfi in sWModule.files)
                        {
                        }
                    }
                    bIsFirmwareUpdateNeeded = (totalUpdates > 0);
                }
                catch
                {
                }
            }

            // A stored value takes precedence over the result just computed.
            if (_isFirmwareUpdateNeeded != null)
            {
                bIsFirmwareUpdateNeeded = _isFirmwareUpdateNeeded.Value;
            }
            return bIsFirmwareUpdateNeeded;
        }

        /// <summary>
        /// Success comes from the acknowledgement alone; no reply lines are read.
        /// </summary>
        public bool RemoteCommand_DELETE_ALL_IMAGES()
        {
            int bResultCode = -1;
            string command = "DELETE_ALL_IMAGES";

            lock (this.ComboTool_SerialPort)
            {
                ComboTool_SerialPort.SendString(command);

                bResultCode = ComboTool_SerialPort.ReadAck(2000);
            }
            return (bResultCode == 0);
        }

        public string RemoteCommand_DMM(string command)
        {
            string rc = string.Empty;
            lock (this.ComboTool_SerialPort)
            {

            }
            return rc;
        }

        public string RemoteCommand_EXEC(string commandLine)
        {
            string rc = string.Empty;
            lock (this.ComboTool_SerialPort)
            {

            }
            return rc;
        }

        public byte[] RemoteCommand_GETFILE(string filename)
        {
            byte[] rc = null;
            lock (this.ComboTool_SerialPort)
            {

            }
            return rc;
        }
        /// <summary>
        /// Get an image from device by identifier
        /// </summary>
        /// <param name="identifier"></param>
        public byte[] RemoteCommand_GETIMAGE(string identifier)
        {
            byte[] imageBytes = null;
            lock (this.ComboTool_SerialPort)
            {
                // The identifier is wrapped in double quotes on the command line, so identifier
                // abc gives GETIMAGE "abc". The acknowledgement is read but not checked. Reading
                // keeps going while ReadBlock returns null, and the first non-null block is the
                // result; an exception from ReadBlock ends reading with null.
                string commandStr = "GETIMAGE \"" + identifier + "\"";
                ComboTool_SerialPort.SendString(commandStr);
                int response = ComboTool_SerialPort.ReadAck(2000);
                bool receivingAComms = false;
                while (!receivingAComms)
                {
                    byte[] buffer;
                    try
                    {
                        buffer = ComboTool_SerialPort.ReadBlock(5000);
                        if (buffer != null)
                        {
                            imageBytes = buffer;
                            receivingAComms = true;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            }
            return imageBytes;
        }


        /// <summary>
        /// Id - query the instrument model string
        /// </summary>
        public Dictionary<string, string> RemoteCommand_ID()
        {
            Dictionary<string, string> idParts = new Dictionary<string, string>();

            string commandStr = "ID";
            lock (this.ComboTool_SerialPort)
            {
                // C# locks are re-entrant, so taking the same helper's lock again inside
                // SendCommand_StringResponse works. The reply is trimmed of leading NUL, CR and
                // form-feed characters, split on commas, and the first field is split on spaces.
                // Example: Maker X1 U,1.2.3,SN42 gives Manufacturer Maker, Model X1, SWUPDATE U,
                // SoftwareVersions 1.2.3 and DeviceSerialNumber SN42.
                string resultString = this.SendCommand_StringResponse(commandStr).TrimStart('\0', '\r', '\f');
                string[] idat = resultString.Split(',');
                // Split always returns at least one element, so this branch always runs; an empty
                // reply stores an empty ManufacturerModel and no other key.
                if (idat.Length > 0)
                {
                    string mfrmodel = idat[0];
                    string[] sub = mfrmodel.Split(' ');
                    if (sub.Length > 1)
                    {
                        idParts[STRING_ID_MANUFACTURER] = sub[0];
                        idParts[STRING_ID_MODEL] = sub[1];

                        if (sub.Length > 2)
                        {
                            idParts[STRING_ID_SWUPDATE] = sub[2];
                        }
                    }
                    else
                    {
                        idParts[STRING_ID_MANUFACTURER_MODEL] = mfrmodel;

                    }

                    if (idat.Length > 1)
                    {
                        idParts[STRING_ID_SOFTWARE_VERSIONS] = idat[1];
                        if (idat.Length > 2)
                        {
                            idParts[STRING_ID_DEVICE_SERIAL_NUMBER] = idat[2];
                        }
                    }
                }
            }
            return idParts;
        }

        /// <summary>
        /// Sends the command, reads the acknowledgement without checking it, then returns one reply
        /// line. Any exception, including one from reopening the port inside ComboTool_SerialPort,
        /// yields an empty string, from which RemoteCommand_ID builds an identity holding only
        /// ManufacturerModel.
        /// </summary>
        private string SendCommand_StringResponse(string commandStr)
        {
            string rc = string.Empty;
            try
            {
                lock (this.ComboTool_SerialPort)
                {
                    ComboTool_SerialPort.SendString(commandStr);
                    int response = ComboTool_SerialPort.ReadAck(2000);
                    try
                    {
                        rc = this.ComboTool_SerialPort.ReadLineBlocking(2000);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }

            return rc;
        }
        /// <summary>
        /// Instrument version info
        /// </summary>
        public Dictionary<string, string> RemoteCommand_IV()
        {
            Dictionary<string, string> rc = null;

            const string commandStr = "IV";
            lock (this.ComboTool_SerialPort)
            {
                SendCommand_StringResponse(commandStr);
            }
            return rc;
        }
        /// <summary>
        /// Query image list
        /// </summary>
        public List<string> RemoteCommand_QIMAGELIST()
        {
            List<string> rc = new List<string>();

            const string commandStr = "QIMAGELIST";
            lock (this.ComboTool_SerialPort)
            {
                ComboTool_SerialPort.SendString(commandStr);
                int response = ComboTool_SerialPort.ReadAck(2000);
                bool receivingAComms = false;
                while (!receivingAComms)
                {
                    try
                    {
                        // Each line is split on commas and every piece is kept, so lines a,b then
                        // c then an empty line yield [a, b, c]; a trailing comma adds an empty
                        // entry. An exception ends reading and returns what was collected.
                        string imagesString = ComboTool_SerialPort.ReadLineBlocking(1000);
                        if (string.IsNullOrEmpty(imagesString))
                        {
                            receivingAComms = true;
                            break;
                        }
                        string[] images = imagesString.Split(',');
                        foreach (string image in images)
                        {
                            rc.Add(image);
                        }
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            }
            return rc;
        }

        public byte[] RemoteCommand_QLCDBM()
        {
            byte[] rc = null;
            lock (this.ComboTool_SerialPort)
            {

            }
            return rc;
        }
        /// <summary>
        /// Query Manifest data
        /// </summary>
        public string RemoteCommand_QM()
        {
            string rc = string.Empty;
            const string commandStr = "QM";
            lock (this.ComboTool_SerialPort)
            {
                ComboTool_SerialPort.SendString(commandStr);
                int response = ComboTool_SerialPort.ReadAck(2000);
                bool receivingAComms = false;
                while (!receivingAComms)
                {
                    try
                    {
                        // Lines are read only to consume the reply before the next command; none
                        // is stored.
                        string qmResponse = ComboTool_SerialPort.ReadLineBlocking(1000);
                        if (string.IsNullOrEmpty(qmResponse))
                        {
                            receivingAComms = true;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            }
            return rc;
        }

        public string RemoteCommand_QMAC_ADDR()
        {
            string rc = string.Empty;
            lock (this.ComboTool_SerialPort)
            {

            }
            return rc;
        }
        /// <summary>
        /// Query MANIFEST
        /// </summary>
        public string RemoteCommand_QMANIFEST(string jsonManifest, QManifestCommand.ManifestMode partitionMode)
        {//jsonManifest holds the contents of the manifest file published on the firmware server
            string rc = string.Empty;
            // BuildCommandStream builds the whole command from the manifest and mode. It is sent
            // with SendString's second argument set to false, unlike every other command here. One
            // reply line is read only when the acknowledgement is 0; any other acknowledgement
            // gives an empty string, which callers then hand to ManifestReader.
            string commandStr = QManifestCommand.BuildCommandStream(jsonManifest, partitionMode);
            lock (this.ComboTool_SerialPort)
            {
                ComboTool_SerialPort.SendString(commandStr, false);
                if (ComboTool_SerialPort.ReadAck(2000) == 0)
                {
                    return ComboTool_SerialPort.ReadLineBlocking(5000);
                }
            }
            return "";
        }

        public string RemoteCommand_QSETUP(string settingID)
        {
            string rc = string.Empty;
            lock (this.ComboTool_SerialPort)
            {

            }
            return rc;
        }

        public string RemoteCommand_QSN()
        {
            string rc = string.Empty;
            lock (this.ComboTool_SerialPort)
            {

            }
            return rc;
        }
        /// <summary>
        /// Remote display and control reboot
        /// </summary>
        public bool RemoteCommand_REBOOT()
        {
            bool rc = false;

            const string commandStr = "REBOOT";
            lock (this.ComboTool_SerialPort)
            {
                ComboTool_SerialPort.SendString(commandStr);
                int response = ComboTool_SerialPort.ReadAck(2000);
                // Success is the acknowledgement alone; the lines that follow are drained and
                // discarded.
                rc = (response == 0);
                bool receivingAComms = false;
                while (!receivingAComms)
                {
                    try
                    {
                        string respString = ComboTool_SerialPort.ReadLineBlocking(1000);
                        if (string.IsNullOrEmpty(respString))
                        {
                            receivingAComms = true;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            }
            // The port is closed outside the lock but the helper is kept, so
            // StartFirmwareUpdateProcess can poll IsOpen through ComboTool_SerialPort while it
            // calls ReopenConnection.
            ComboTool_SerialPort.CloseConnection();

            return rc;
        }

        public bool RemoteCommand_SETUP(string settingID, string settingValue)
        {
            lock (this.ComboTool_SerialPort)
            {

            }
            return false;
        }

        public bool RemoteCommand_SHUTDOWN()
        {
            lock (this.ComboTool_SerialPort)
            {

            }
            return false;
        }
        /// <summary>
        /// Start Update
        /// </summary>
        public bool RemoteCommand_STARTUPDATE()
        {
            bool rc = false;
            const string commandStr = "STARTUPDATE";
            lock (this.ComboTool_SerialPort)
            {
                ComboTool_SerialPort.SendString(commandStr);
                int response = ComboTool_SerialPort.ReadAck(2000);
                // As with REBOOT, success is the acknowledgement and the rest of the reply is
                // drained.
                rc = (response == 0);
                bool receivingAComms = false;
                while (!receivingAComms)
                {
                    try
                    {
                        string imagesString = ComboTool_SerialPort.ReadLineBlocking(1000);
                        if (string.IsNullOrEmpty(imagesString))
                        {
                            receivingAComms = true;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            }
            ComboTool_SerialPort.CloseConnection();
            // Dropping the helper after closing means the next ComboTool_SerialPort access runs a
            // full OpenConnection on the saved port.
            _sph = null;
            return rc;
        }

        public enum ManifestMode
        {
            DontSaveManifest,
            SaveManifestCopy
        }
    }
}
