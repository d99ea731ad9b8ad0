/*
 * Reads a firmware package zip from memory and unpacks every entry into byte arrays. If the
 * package holds a versions.xml, that file picks which modules apply to the given device type, the
 * device it connects to and the hardware configuration, keyed by module ID. The constructor does
 * all of this, so FirmwareComponents is filled as soon as construction returns. UpdateCamera_Rev3
 * then puts the camera in remote mode, shows an optional splash image, flashes ENGINE NIOS and
 * flashes SOC last. CleanupResource drops the data afterwards, so it must come after the update.
 */
using static Selmetra.Thermography.SmartView.GeminiPlugIn.GeminiCamera;
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using Selmetra.Thermography.SmartView.GeminiPlugIn.Devices;
using System.Xml;
using System.Security.Cryptography;
using System.Xml.Schema;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    public class FirmwareUpdater
    {
        /// <summary>
        /// Element names looked for in versions.xml; the ID and RelevantDevice names are matched
        /// without regard to case, while the root and module names form a case-sensitive XPath
        /// query.
        /// </summary>
        static string firmwarePackageRootNodeName = "FirmwarePackage";
        static string moduleNodeName = "Module";
        static string moduleKeyNodeName = "ID";
        static string moduleVersionValueNodeName = "Version";
        static string moduleFilenameNodeName = "Filename";
        static string relevantDeviceNodeName = "RelevantDevice";

        /// <summary>
        /// Maps each selected module ID to the lowercased zip entry name its bytes came from,
        /// because a module ID and its file name can differ.
        /// </summary>
        private Dictionary<string, string> _zipFileComponentFilenames;

        /// <summary>
        /// Modules chosen for this device, keyed by the ID text from versions.xml;
        /// FirmwareComponents returns it and UpdateCamera_Rev3 walks its keys.
        /// </summary>
        Dictionary<string, byte[]> _firmwareComponents;

        Dictionary<string, byte[]> _allFirmwareComponents;

        /// <summary>
        /// Archive opened from the constructor's stream and kept for the lifetime of the object.
        /// </summary>
        private ZipFile _zipFile;

        /// <summary>
        /// Optional logging callback; when it is null, WriteLine drops messages.
        /// </summary>
        private Action<string> _writeLine;

        private string _filename = string.Empty;

        /// <summary>
        /// Errors from ZipFile.Read and XML parse errors from versions.xml leave the constructor as
        /// exceptions, while errors during entry extraction are swallowed inside LoadZipFile.
        /// </summary>
        public FirmwareUpdater(CoreLibrary_DeviceType deviceType, string hwConfig, MemoryStream firmwareStream,
                               Action<string> writeLine = null)
        {
            _writeLine = writeLine;
            _zipFile = ZipFile.Read(firmwareStream);
            firmwareStream = null;  // let's not risk a memory override exception
            // Forces a generation-0 collection, then a full collection that waits for finalizers
            // through GetTotalMemory(true), before the entries are copied out into new byte
            // arrays.
            GC.Collect(0, GCCollectionMode.Forced);
            GC.GetTotalMemory(true);
            _filename = string.Empty;
            _firmwareComponents = LoadZipFile(deviceType, hwConfig, _zipFile);

        }

        public Dictionary<string, byte[]> FirmwareComponents
        {
            get
            {
                return _firmwareComponents;
            }
        }

        /// <summary>
        /// Any exception thrown by the callback is swallowed, so logging can't interrupt an update
        /// in progress.
        /// </summary>
        public void WriteLine(string message)
        {
            try
            {
                if (_writeLine != null)
                {
                    _writeLine(message);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns false without touching the camera when no module was selected. Only keys named
        /// SOC and ENGINE NIOS (compared in upper case) are flashed; every other key, Splash
        /// included, just advances the progress bar. Upload failures come back as exceptions from
        /// UploadFirmwareToCamera and are not caught here, so they reach the caller instead of a
        /// false result.
        /// </summary>
        public bool UpdateCamera_Rev3(GeminiCamera camera, bool forceAllUpdates,
                                      ProgressIndication indicationInterface)
        {
            if (_firmwareComponents.Count == 0)
            {
                // nothing to do!
                return false;
            }
            bool fResult = true;
            byte[] socData = null;

            GeminiCamera.CameraCommunicationMode initialMode = camera.CameraMode;
            camera.CameraMode = GeminiCamera.CameraCommunicationMode.remote;

            // A module whose ID is exactly "Splash" is never flashed; its bytes go to ShowLCDImage
            // before any upload begins.
            string dictionaryKeyForUpdatingSOC = "Splash";
            byte[] tempFirmwareData = null;
            if (_firmwareComponents.TryGetValue(dictionaryKeyForUpdatingSOC, out tempFirmwareData))
            {
                MemoryStream ms = new System.IO.MemoryStream(tempFirmwareData);
                camera.ShowLCDImage(ms, dictionaryKeyForUpdatingSOC);
                tempFirmwareData = null;
            }

            // Progress is split into Count + 2 equal integer steps. Example: 3 components give 100
            // / 5 = 20, so the loop reaches 60 and the final assignment jumps to 100. With 99 or
            // more components the step is 0 and progress stays at 0 until the end.
            int progressInterval = 100 / (_firmwareComponents.Count + 2);
            indicationInterface.ProgressPercent = 0;
            // doUpdate and the upload parameters are reset for each key, so one key never reuses
            // another key's target or data.
            foreach (string instanceKey in this._firmwareComponents.Keys)
            {
                indicationInterface.ProgressPercent += progressInterval;
                GeminiCamera.FirmwareTarget ft = FirmwareTarget.Unknown;
                int startingBlockInTarget = 0;
                byte[] _binData = null;
                int dataLengthStartingPoint = 0;
                int dataLengthTotal = 0;
                bool doUpdate = false;

                // SOC bytes are only remembered here, which puts the SOC upload after every other
                // component whatever order the dictionary yields its keys in.
                if (!doUpdate && instanceKey.ToUpper().CompareTo("SOC") == 0)
                {
                    try
                    {
                        WriteLine("Reserving SOC update for last");
                        socData = this._firmwareComponents["SOC"];
                    }
                    catch
                    {
                        _binData = null;
                        fResult = false;
                        break;
                    }
                }

                if ((!doUpdate) && instanceKey.ToUpper().CompareTo("ENGINE NIOS") == 0)
                {
                    if (_firmwareComponents.ContainsKey("ENGINE NIOS"))
                    {
                        // then it needs to be uploaded 1st
                        try
                        {
                            WriteLine("Updating ENGINE NIOS");
                            ft = FirmwareTarget.Engine;
                            // The engine image is written whole, starting at block 0 and offset 0.
                            _binData = this._firmwareComponents["ENGINE NIOS"];
                            startingBlockInTarget = 0;
                            dataLengthStartingPoint = 0;
                            dataLengthTotal = _binData.Length;
                            doUpdate = true;
                        }
                        catch
                        {
                            _binData = null;
                            fResult = false;
                            break;
                        }
                    }
                }

                if (doUpdate)
                {
                    UploadFirmwareToCamera(camera, ft, (uint)startingBlockInTarget, _binData, 
                                                dataLengthStartingPoint, dataLengthTotal);
                    _binData = null;
                }
            }

            // determine if the SOC needs to be updated and if so, update it last
            if (socData != null)
            {
                WriteLine("Updating SOC");
                // Casting -1 to uint yields 4294967295 in the default unchecked context; the
                // CameraMainBoard branch of UploadFirmwareToCamera does not use the block number.
                int startingBlockInTarget = -1;
                int dataLengthStartingPoint = 0;
                int dataLengthTotal = socData.Length;
                GeminiCamera.FirmwareTarget ft = FirmwareTarget.CameraMainBoard;

                UploadFirmwareToCamera(camera, ft, (uint)startingBlockInTarget, socData, dataLengthStartingPoint, dataLengthTotal);
                socData = null;

                // A finished SOC upload makes the result true, even if the loop had set it to
                // false.
                fResult = true;
            }

            indicationInterface.ProgressPercent = 100;
            
            return fResult;
        }

        /// <summary>
        /// Picks the flashing call from the target. Engine uses serial flash, or the Cinder640
        /// routine when the camera is a Cinder640BaeCamera. CameraMainBoard replaces the OS image.
        /// Aptina and VLCM are only logged, and any other target does nothing and counts as
        /// success. Every failure comes out as one bare Exception.
        /// </summary>
        private void UploadFirmwareToCamera(GeminiCamera camera,
                                            FirmwareTarget target, uint startingBlockInTarget,
                                            byte[] binData,
                                            int dataLengthStartingPoint, int dataLengthTotal)
        {
            bool fComplete = false;
            long bytesInLastBlock = 0;    

            bytesInLastBlock = binData.Length;
            try
            {
                switch (target)
                {
                    case GeminiCamera.FirmwareTarget.Engine:
                        WriteLine("Installing NIOS firmware...");
                        if (camera.DeviceType != CoreLibrary_DeviceType.Cinder640BaeCamera)
                        {
                            camera.FlashProgram(Mir320Engine.FlashType.Serial, startingBlockInTarget, binData);
                        }
                        else
                        {
                            camera.FlashProgram_Cinder640(target, binData);
                        }
                        break;
                    
                    case GeminiCamera.FirmwareTarget.CameraMainBoard:
                        WriteLine("Installing SOC firmware...");
                        camera.UpdateOsImage(binData);
                        break;

                    case GeminiCamera.FirmwareTarget.Aptina:
                        WriteLine("Not installing Aptina file...");
                        break;

                    case GeminiCamera.FirmwareTarget.VLCM:
                        WriteLine("Not installing VLCM file...");
                        break;

                }
                dataLengthStartingPoint += binData.Length;
                fComplete = true;
            }
            catch (Exception firmwareUploadException)
            {
                // Matched by substring, so any change to that message text changes which failures
                // are counted as success.
                if (firmwareUploadException.Message.Contains("Unexpected result (time out?)"))
                {
                    // then this is the final record being uploaed and the camera is rebooting
                    fComplete = true;       // we assume it succeeded!
                }
                else
                {
                    WriteLine("Uploading firmware got exception '" + firmwareUploadException.Message + "'");
                    fComplete = false;
                }
            }
            if (!fComplete)
            {
                // The new exception carries no message or inner exception; the cause is reported
                // only through the WriteLine call above.
                throw new Exception(); // need to hand exception back
            }
        }

        /// <summary>
        /// Returns 0 when the versions are equal, -1 when v1 is lower and 1 when it is higher,
        /// comparing dot-separated numbers from left to right. Example: "1.10.0" against "1.9.3"
        /// first differs at index 1, and 10 &gt; 9, so the result is 1. The loops run over v1's
        /// parts only, so v2 needs at least as many parts, and extra parts in v2 are ignored: "1.2"
        /// against "1.2.5" gives 0.
        /// </summary>
        public static int CompareVersions(string versionID, string v1, string v2, Action<string> writeLine = null)
        {
            int versionStatus = -1;
            int[] parts1 = GetVersionParts(v1);
            int[] parts2 = GetVersionParts(v2);

            bool fMatch = true;
            for (int i = 0; i < parts1.Length; i++)
            {
                if (parts1[i] != parts2[i])
                {
                    fMatch = false;
                    break;
                }
            }
            if (fMatch)
            {
                versionStatus = 0;
                return versionStatus;
            }

            // Only reached when some part differs, so the first differing part always sets this
            // flag.
            bool fFoundLower = true;
            for (int i = 0; i < parts1.Length; i++)
            {
                if (parts1[i] != parts2[i])
                {
                    fFoundLower = parts1[i] < parts2[i];
                    break;
                }
            }
            if (fFoundLower)
            {
                versionStatus = -1;
                return versionStatus;
            }

            bool fFoundHigher = true;
            for (int i = 0; i < parts1.Length; i++)
            {
                if (parts1[i] != parts2[i])
                {
                    fFoundHigher = parts1[i] > parts2[i];
                    break;
                }
            }
            if (fFoundHigher)
            {
                versionStatus = 1;
                return versionStatus;
            }

            return versionStatus;
        }

        /// <summary>
        /// Int32.Parse throws FormatException on a part that isn't a plain integer, for example
        /// "1.2a", or on the empty part in "1..2".
        /// </summary>
        private static int[] GetVersionParts(string v)
        {
            string[] spl = v.Split(new char[] { '.' });
            int[] parts = new int[spl.Length];
            for (int i = 0; i < spl.Length; i++)
            {
                parts[i] = Int32.Parse(spl[i]);
            }
            return parts;
        }

        /// <summary>
        /// After this, FirmwareComponents returns null, and a later UpdateCamera_Rev3 call would
        /// fail on the null dictionary.
        /// </summary>
        public void CleanupResource()
        {
            if (_zipFileComponentFilenames != null)
            {
                _zipFileComponentFilenames.Clear();
                _zipFileComponentFilenames = null;
            }
            if (_allFirmwareComponents != null)
            {
                _allFirmwareComponents.Clear();
                _allFirmwareComponents = null;
            }
            if (_firmwareComponents != null)
            {
                _firmwareComponents.Clear();
                _firmwareComponents = null;
            }
        }

        /// <summary>
        /// Same as the overload below, but opens the archive from a file path instead of an
        /// already-read ZipFile.
        /// </summary>
        private Dictionary<string, byte[]> LoadZipFile(CoreLibrary_DeviceType deviceType, string hwConfig, string zipFileName)
        {
            ZipFile zipFile = ZipFile.Read(zipFileName);
            return LoadZipFile(deviceType, hwConfig, zipFile);
        }

        /// <summary>
        /// Works in two passes. First every entry is extracted, with versions.xml kept as text and
        /// all others stored as bytes under their lowercased names. Then each Module element is
        /// kept only if a RelevantDevice child matches this device or its connected device under an
        /// applicable hardware configuration. The kept modules are resolved to bytes through their
        /// Filename child. Without a versions.xml the result is empty, and UpdateCamera_Rev3 then
        /// returns false.
        /// </summary>
        private Dictionary<string, byte[]> LoadZipFile(CoreLibrary_DeviceType deviceType, string hwConfig, ZipFile zf)
        {
            // we want to load all of the streams into memory so they can be immediately used
            Dictionary<string, byte[]> allFirmwareComponents = new Dictionary<string, byte[]>();

            // also load the 'config' xml into memory for details on each firmware
            Dictionary<string, Dictionary<string, string>> componentDetails = new Dictionary<string, Dictionary<string, string>>();

            string configurationFileContents = string.Empty;

            // figure out other device that this device connects to
            CoreLibrary_DeviceType auxiliaryConnectedDevice = CoreLibrary_DeviceType.Unknown;
            // Example: a Mir320Engine also accepts modules listed for GeminiCamera. Device types
            // not listed here keep Unknown as their connected device.
            switch (deviceType)
            {
                case CoreLibrary_DeviceType.ProvidenceEngine:
                    auxiliaryConnectedDevice = CoreLibrary_DeviceType.ProvidenceCamera;
                    break;
                case CoreLibrary_DeviceType.Mir320Engine:
                case CoreLibrary_DeviceType.Mir320EngineItar:
                case CoreLibrary_DeviceType.Mir320EngineRev2:
                case CoreLibrary_DeviceType.CinderEngine:
                case CoreLibrary_DeviceType.CinderEngineItar:
                case CoreLibrary_DeviceType.Cinder640BaeEngine:
                case CoreLibrary_DeviceType.Cinder640BaeCamera:
                case CoreLibrary_DeviceType.SecureCinder320Engine:
                case CoreLibrary_DeviceType.SecureCinder320Camera:
                    auxiliaryConnectedDevice = CoreLibrary_DeviceType.GeminiCamera;
                    break;
                case CoreLibrary_DeviceType.AuroraEngine:
                case CoreLibrary_DeviceType.AuroraDebugEngine:
                    auxiliaryConnectedDevice = CoreLibrary_DeviceType.AuroraEngine;
                    break;
            }

            // Errors are swallowed, so entries extracted before a failure are kept and later ones
            // are lost.
            try
            {
                if (zf != null)
                {
                    foreach (ZipEntry ze in zf)
                    {
                        ZipEntry z = ze as ZipEntry;
                        if (z != null)
                        {
                            string innerFileName = z.FileName;
                            {
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    z.Extract(ms);
                                    ms.Seek(0, SeekOrigin.Begin);
                                    // The match is exact and case-sensitive on the full entry
                                    // path, so "Versions.xml" or "pkg/versions.xml" would be
                                    // stored as firmware.
                                    if (innerFileName.CompareTo("versions.xml") == 0)
                                    {
                                        // then get the contents of it
                                        StreamReader sr = new StreamReader(ms);
                                        configurationFileContents = sr.ReadToEnd();
                                    }
                                    else
                                    {
                                        {
                                            // The array is sized from the entry header's
                                            // uncompressed size and filled from the rewound
                                            // stream.
                                            byte[] b = new byte[z.UncompressedSize];
                                            ms.Read(b, 0, (int)z.UncompressedSize);
                                            // Lowercased keys make the later Filename lookup
                                            // case-insensitive; entries whose names differ only in
                                            // case overwrite each other, and the last one wins.
                                            allFirmwareComponents[innerFileName.ToLower()] = b;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // if there is a special configuration file then figure out the requisite firmware files
            if (!string.IsNullOrEmpty(configurationFileContents))
            {
                // Both enum names are uppercased and compared with the uppercased RelevantDevice
                // text.
                string deviceTypeAsString = deviceType.ToString().ToUpper();
                string connectedDeviceTypeAsString = auxiliaryConnectedDevice.ToString().ToUpper();
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(configurationFileContents);
                string query = "/" + firmwarePackageRootNodeName + 
                               "/" + moduleNodeName;
                XmlNodeList modules = doc.SelectNodes(query);
                foreach (XmlNode module in modules)
                {
                    Dictionary<string, string> componentDetailsKeyPairValues = new Dictionary<string, string>();
                    string componentDetailsKey = string.Empty;
                    int numFoundMatches = 0;
                    bool isValidForCamera = false;
                    string relevantDeviceName = string.Empty;
                    // An ID child sets the module key and a RelevantDevice child is tested against
                    // the device. Every other child, such as Filename or Version, is stored under
                    // its exact element name.
                    foreach (XmlNode subNode in module.ChildNodes)
                    {
                        if (subNode.Name.ToUpper().CompareTo(moduleKeyNodeName.ToUpper()) == 0)
                        {
                            componentDetailsKey = subNode.InnerXml;
                        }
                        else if (relevantDeviceNodeName.ToUpper().CompareTo(subNode.Name.ToUpper()) == 0)
                        {
                            // we only need to 'know' about device nodes that are valid for the incoming hw configuration
                            bool validConfigurationNode = false;
                            // A RelevantDevice node applies when no hwConfig was given, when the
                            // node has no attributes, or when its HWConfig attribute equals
                            // hwConfig by culture-sensitive CompareTo. A node that has attributes
                            // but no HWConfig does not apply.
                            if (string.IsNullOrEmpty(hwConfig))
                            {
                                validConfigurationNode = true;
                            }
                            else if (subNode.Attributes.Count == 0)
                            {
                                validConfigurationNode = true;
                            }
                            else
                            {
                                XmlNode hwConfigAttribute = subNode.Attributes.GetNamedItem("HWConfig");
                                if (hwConfigAttribute != null)
                                {
                                    // more than this device is valid for this particular firmware. it could either be 'all devices', 'any camera', etc
                                    if (hwConfig.CompareTo(hwConfigAttribute.Value) == 0)
                                    {
                                        validConfigurationNode = true;
                                    }
                                }
                            }

                            if (validConfigurationNode)
                            {
                                bool fBoostMatchCount = false;
                                relevantDeviceName = subNode.InnerText;
                                // Example: deviceType Mir320Engine with hwConfig "B" and
                                // <RelevantDevice HWConfig="B">GeminiCamera</RelevantDevice>. The
                                // connected name GEMINICAMERA matches and the attribute equals
                                // "B", so the node text is stored and the module is marked valid.
                                // A device name that doesn't match stores nothing for that node.
                                if ((deviceTypeAsString.CompareTo(relevantDeviceName.ToUpper()) == 0) ||
                                    (connectedDeviceTypeAsString.CompareTo(relevantDeviceName.ToUpper()) == 0))
                                {
                                    // it's a possible match so increment the match count and get the corresponding HW config it's valid for
                                    numFoundMatches += 1;
                                    fBoostMatchCount = string.IsNullOrEmpty(hwConfig);
                                    if (!string.IsNullOrEmpty(hwConfig))
                                    {
                                        if (subNode.Attributes.Count == 0)
                                        {
                                            fBoostMatchCount = true;
                                        }
                                        else
                                        {
                                            validConfigurationNode = false;
                                            XmlNode hwConfigAttribute = subNode.Attributes.GetNamedItem("HWConfig");
                                            if (hwConfigAttribute != null)
                                            {
                                                if (hwConfig.CompareTo(hwConfigAttribute.Value) == 0)
                                                {
                                                    fBoostMatchCount = true;
                                                }
                                                else
                                                {
                                                    fBoostMatchCount = false;
                                                }
                                            }
                                        }
                                    }
                                }

                                // One matching RelevantDevice is enough to keep the module; later
                                // matches overwrite the stored "RelevantDevice" value.
                                if (fBoostMatchCount)
                                {
                                    componentDetailsKeyPairValues[subNode.Name] = subNode.InnerXml;
                                    isValidForCamera = true;
                                }
                            }
                            else
                            {
                                // RelevantDevice nodes meant for other hardware configurations are
                                // still recorded, but they never mark the module as valid.
                                componentDetailsKeyPairValues[subNode.Name] = subNode.InnerXml;
                            }
                        }
                        else
                        {
                            componentDetailsKeyPairValues[subNode.Name] = subNode.InnerXml;
                        }
                    }

                    // Modules sharing an ID overwrite each other, and the last valid one wins.
                    if (isValidForCamera)
                    {
                        componentDetails[componentDetailsKey] = componentDetailsKeyPairValues;
                    }
                }
            }

            // we want to remember the internal config xml filenames -- they might not match the fw component names. 
            // in particular, soc u-boot is in a u-boot firmware file
            _zipFileComponentFilenames = new Dictionary<string, string>();

            Dictionary<string, byte[]> firmwareComponents = new Dictionary<string, byte[]>();
            // The lookup key "Filename" is case-sensitive because details are stored under the raw
            // element name. A module without it is dropped silently.
            foreach (string componentToLookForKey in componentDetails.Keys) // the key is just the name of the firmware file
            {
                Dictionary<string, string> keyPairValues = componentDetails[componentToLookForKey];
                string targetFileName = string.Empty;
                keyPairValues.TryGetValue("Filename", out targetFileName);
                if (!string.IsNullOrEmpty(targetFileName))
                {
                    // Filename must name an extracted entry, compared case-insensitively, or this
                    // indexer throws KeyNotFoundException out of the constructor. The same array
                    // instance is shared by both dictionaries.
                    firmwareComponents[componentToLookForKey] = allFirmwareComponents[targetFileName.ToLower()];

                    _zipFileComponentFilenames[componentToLookForKey] = targetFileName.ToLower();
                }
            }

            // return the firmwares that we are looking for
            return firmwareComponents;
        }
    }
}
