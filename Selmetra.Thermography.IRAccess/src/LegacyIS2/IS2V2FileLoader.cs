/*
 * Imports legacy IS2 image files into a nested dictionary state and copies edits from that state
 * back into the file's segment objects. Deserialize reads the whole file, parses the table of
 * contents and segment descriptors, and allocates and loads each segment in list order through
 * AllocateSegment and LoadSegment. It then hands the loaded segments to a Nemesis or Romulus
 * converter chosen by DetectedTIDeviceFamily. The converters build keyed trunks (Markers, Images,
 * PhotoNotes, annotations, private properties) and may add or remove entries in
 * _segmentDescriptors while doing so. Serialize and SaveAsRAMFile first run the reverse copy into
 * those same segments, so _header and _segmentDescriptors must already be set by Deserialize or by
 * the constructor's private state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using System.Xml;
using System.Drawing;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using System.Net;
using System.Drawing.Imaging;
using System.Text;
using Ionic.Zip;
using Newtonsoft.Json;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    public class IS2V2FileLoader : IRAccess.NGFileLoaderInterface, IDisposable
    {
        #region IS2 Enums

        /// <summary>
        /// Numeric file versions as stored in the header; CanHandleThisFile compares the header's
        /// FileVersion with the literal 1 rather than through this enum.
        /// </summary>
        public enum IS2Format_FileVersions
        {
            IS2_FILE_VER1 = (ushort)0x01U,
            IS2_FILE_VER2 = (ushort)0x02U,
            IS2_FILE_VER_PRITARA_HACK = (ushort)0x102U
        };

        /// <summary>
        /// IS2_MAGIC_NUMBER and BIG_ENDIAN_IS2_MAGIC share the value 1, so ToString on a value of 1
        /// can return either name; CanHandleThisFile compares MagicNumber with the literal 2.
        /// </summary>
        public enum IS2Format_MagicNumbers
        {
            IS2_MAGIC_NUMBER = (ushort)0x01U,           //! magic number indicating this is an IS2-format file.
            BIG_ENDIAN_IS2_MAGIC = (ushort)0x01U,           //! Big endian version of magic number    
            LITTLE_ENDIAN_IS2_MAGIC = (ushort)0x02U           //! Little endian version of magic number
        };
        #endregion

        /// <summary>
        /// Parsed table of contents for the loaded file. LittleEndian and DetectedTIDeviceFamily
        /// dereference it, so every member that picks a segment class or byte order needs it set
        /// first, either by Deserialize or by the private-state constructor.
        /// </summary>
        protected IS2V2FileTableOfContents _header;
        /// <summary>
        /// Descriptors in file order, each carrying its loaded SegmentObj. The converters append
        /// new descriptors at the end and DeleteSegment removes entries, so an index taken before a
        /// conversion can point to a different descriptor afterwards.
        /// </summary>
        List<object> _segmentDescriptors;

        /// <summary>
        /// Read only by ConfirmedTIDeviceFamily when the detected family orders below NEMESIS; it
        /// stays 0 unless that property's setter runs.
        /// </summary>
        protected int _confirmedCameraFamily;
        protected uint _flags = 0;

        public static string GetKeyFor(string generalName)
        {
            string result = string.Empty;
            if (result.Length > 0)
                return result;
            return string.Empty;
        }

        protected System.Guid _is2Guid = System.Guid.Empty;
        /// <summary>
        /// Path of the loaded file. Deserialize sets it and it travels in the private state, so a
        /// loader rebuilt from a returned dictionary keeps the same value.
        /// </summary>
        private string _is2Filename = string.Empty;

        /// <summary>
        /// Property names whose text segments are merged into the PrivateProperties XML on load and
        /// written back one segment per property on save. On load a segment key matches a name when
        /// it equals either the name or the GUID string
        /// IRImage_Implementation.PropertyNameStringToGuid returns for it, ignoring case in both
        /// comparisons.
        /// </summary>
        private string[] legacyIS2FilePropertiesList =
        {
            "UserAnnotations",
            "UserAnnotations_Converted",
            "ReferenceImages",
            "Comments",
            "ImageHeader",
            "GraphConfiguration",
            "PresentationSettings"
        };
        /// <summary>
        /// Rebuilds a loader from a dictionary that Deserialize returned. It looks for the nested
        /// IS2V2FileLoader.Private entry and restores only the keys that are present. With a null
        /// dictionary, or one without that entry, _header and _segmentDescriptors stay null and
        /// family-dependent members throw NullReferenceException until Deserialize runs on this
        /// instance.
        /// </summary>
        public IS2V2FileLoader(Dictionary<string, object> privateState)
        {
            if (null != privateState)
            {
                object v = null;
                privateState.TryGetValue("IS2V2FileLoader.Private", out v);
                if (null != v)
                {
                    // The cast throws InvalidCastException when the private entry holds anything
                    // other than a Dictionary<string, object>; the constructor does not catch it,
                    // and the same holds for the three casts below.
                    Dictionary<string, object> stateDictionary = (Dictionary<string, object>)v;

                    if (stateDictionary.TryGetValue("_header", out v))
                        _header = (IS2V2FileTableOfContents)v;

                    if (stateDictionary.TryGetValue("_segmentDescriptors", out v))
                        _segmentDescriptors = (List<object>)v;

                    if (stateDictionary.TryGetValue("_is2Filename", out v))
                        _is2Filename = (string)v;
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {

        }

        public void DisposeThis(Dictionary<string, object> state)
        {

        }
        #endregion

        #region FileLoaderInterface Members


        //This method departs from other legacy loaders and does not call base
        //This is intentional. Its purpose is importing IS2 v2 files in all
        //their complexity into the .ra2seq model and representation.
        //Therefore, returning a compliant dictionary (map) is the aim anyway.

        public Dictionary<string, object> Deserialize(string fileName, IDebuggingLogger log, bool showProgressBar)
        {
            // Returns null in four cases: CanHandleThisFile rejects the file, the table of
            // contents yields no header or descriptors, a step throws (the catch swallows every
            // exception), or the converter returns null. In the last case, as for a DAVINCI
            // header, the assignment of the private state into a null result throws
            // NullReferenceException, and the catch turns that into the null return. On success
            // the result is the converter's dictionary plus the private state entry.
            Dictionary<string, object> result = null;
            if (null != log && 2 == ((int)log.LoggingArea & 2))
            {
                if (2 == ((int)log.LoggingLevel & 1))
                {
                    log.LogData.AppendLine("IRAccess.LegacyIS2.IS2V2FileLoader.Deserialize entered");
                }
            }

            // CanHandleThisFile reads and parses the file once; when it passes, the try block
            // reads and parses it a second time. A rejected file skips the try, so only the log
            // lines, if enabled, are written.
            if (CanHandleThisFile(fileName))
            {
                try
                {
                    // File.ReadAllBytes loads the whole file into memory, which lets LoadSegment
                    // seek to any descriptor's FileOffset in any order without reopening the file.
                    EndianBinaryReader reader = new EndianBinaryReader(File.ReadAllBytes(fileName));

                    List<object> descriptors = null;
                    ErrorCodes err = ErrorCodes.LIB_NO_ERR;
                    // The table-of-contents parse reports its status through err, but only the
                    // null checks on its two outputs decide whether loading continues.
                    IS2V2FileTableOfContents is2f
                        = IS2V2FileTableOfContents.Deserialize(reader, out descriptors, ref err, log);

                    if (null != is2f && null != descriptors)
                    {
                        // The fields are assigned before LoadSegments and the converter because
                        // both read _header, through DetectedTIDeviceFamily and LittleEndian, and
                        // both walk _segmentDescriptors.
                        _header = is2f;
                        _segmentDescriptors = descriptors;
                        _is2Filename = fileName;

                        // LoadSegments stops at the first segment that cannot be allocated or that
                        // reports a negative load size. Later descriptors are left unvisited, and
                        // the returned code in err is not consulted before converting.
                        err = LoadSegments(reader);

                        // The converter may append descriptors (marker, isotherm text, original
                        // temperature segments) and remove the legacy ST_IMAGEINFO descriptor. The
                        // private state saved next therefore refers to the changed list.
                        result = ConvertSegmentsToGPB();

                        // The header and the descriptor list are stored as references to the same
                        // objects the fields hold, so a loader rebuilt from this state works on
                        // the same list instances as this one.
                        Dictionary<string, object> privateState = new Dictionary<string, object>();
                        privateState["_header"] = _header;
                        privateState["_segmentDescriptors"] = _segmentDescriptors;
                        privateState["_is2Filename"] = _is2Filename;

                        // Stored under the one key the constructor looks for, which puts loader
                        // internals inside the same dictionary as the image data.
                        result["IS2V2FileLoader.Private"] = privateState;
                    }
                }

                catch (Exception)
                {
                }
            }

            if (null != log && 2 == ((int)log.LoggingArea & 2))
            {
                if (2 == ((int)log.LoggingLevel & 1))
                {
                    log.LogData.AppendLine("IRAccess.LegacyIS2.IS2V2FileLoader.Deserialize exiting");
                }
            }

            return result;
        }

        /// <summary>
        /// A legacy property holds markup or plain text; text that does not parse as markup is kept as text.
        /// </summary>
        private static void SetMarkupOrText(XmlNode node, string text)
        {
            // Assigning InnerXml parses text as a fragment of child nodes under node. When parsing
            // throws XmlException, the raw string is stored as text instead, and the document
            // escapes it when written. For example, <b>hot</b> becomes a child element, while a
            // text such as x < y fails to parse and ends up as escaped character data.
            try
            {
                node.InnerXml = text;
            }
            catch (XmlException)
            {
                node.InnerText = text;
            }
        }

        /// <summary>
        /// Dispatches on DetectedTIDeviceFamily. Only NEMESIS and ROMULUS have converters, so
        /// DAVINCI, ORION, INVALID and any other value return null, which Deserialize then turns
        /// into a null result.
        /// </summary>
        private Dictionary<string, object> ConvertSegmentsToGPB()
        {
            Dictionary<string, object> result = null;
            switch (DetectedTIDeviceFamily)
            {
                case TI_FAMILY.NEMESIS:
                    result = ConvertSegmentsToGPB_Nemesis();
                    break;

                case TI_FAMILY.ROMULUS:
                    result = ConvertSegmentsToGPB_Romulus();
                    break;

                //Unsupported cases:
                case TI_FAMILY.DAVINCI:
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Save-direction counterpart of ConvertSegmentsToGPB. It returns false and copies nothing
        /// for every family other than NEMESIS and ROMULUS. Both family copies shown return true
        /// once they reach their end.
        /// </summary>
        private bool CopyGPBDataToIS2Segments(Dictionary<string, object> dictionary)
        {
            bool newObjectsWereAdded = false;
            switch (DetectedTIDeviceFamily)
            {
                case TI_FAMILY.NEMESIS:
                    newObjectsWereAdded = CopyGPBDataToIS2Segments_Nemesis(dictionary);
                    break;

                case TI_FAMILY.ROMULUS:
                    newObjectsWereAdded = CopyGPBDataToIS2Segments_Romulus(dictionary);
                    break;

                //Unsupported cases:
                case TI_FAMILY.DAVINCI:
                default:
                    break;
            }
            return newObjectsWereAdded;
        }

        #region FileLoaderInterface_Serialization Methods
        /// <summary>
        /// Treats the stream as a zip archive and delegates the whole parse to
        /// ZipFileLoader.Deserialize. This loader's fields and segment list are not read or
        /// changed. Any exception, including a stream that is not a valid archive, yields null.
        /// </summary>
        public Dictionary<string, object> Deserialize(MemoryStream stream, IDebuggingLogger log, bool showProgressBar)
        {
            Dictionary<string, object> result = null;
            if (null != log && 2 == ((int)log.LoggingArea & 2))
            {
                if (2 == ((int)log.LoggingLevel & 1))
                {

                    log.LogData.AppendLine("IRAccess.ZipFileLoader.Deserialize(stream,...) entered");
                }
            }

            try
            {
                EndianBinaryReader reader = new EndianBinaryReader(stream, System.Text.Encoding.UTF8);

                using (ZipFile zip = Ionic.Zip.ZipFile.Read(stream))
                {
                    // The using block disposes the ZipFile right after ZipFileLoader builds the
                    // dictionary, so the result has to be complete before Read's archive object
                    // goes away.
                    result = ZipFileLoader.Deserialize(zip, log, showProgressBar);
                }

            }
            catch
            {
                result = null;
            }

            if (null != log && 2 == ((int)log.LoggingArea & 2))
            {
                if (2 == ((int)log.LoggingLevel & 1))
                {

                    log.LogData.AppendLine("IRAccess.ZipFileLoader.Deserialize(stream,...) exiting");
                }
            }

            return result;
        }

        private object LoadElementFromStream(string endpointFilename, Stream inputStream)
        {
            return null;
        }


        /// <summary>
        /// Writes the loadable's current state into the IS2 file with a temp-and-swap sequence. The
        /// steps are: copy state into segments, serialize the header and segments into memory,
        /// write fileName-tmp, move the original to fileName-sv, move the temp into place, and
        /// delete the -sv copy. It returns false without touching the disk when loadable is not a
        /// StateSerialization. The steps rely on _header and _segmentDescriptors from an earlier
        /// load.
        /// </summary>
        public bool Serialize(string fileName, IRLoadable loadable, IDebuggingLogger log, bool showProgressBar)
        {
            // success is set to true only after the new file has been moved into place.
            bool success = false;
            // The mask test passes only when area bit 2 is set and bit 1 is clear. For example, an
            // area of 2 gives 2 & 3 = 2 and logs, while an area of 3 gives 3 and does not.
            if (null != log && 2 == ((int)log.LoggingArea & (2 | 1)))
            {
                log.LogData.AppendLine("IRAccess.ZipFileLoader.Serialize(fileName,...) entered");
            }

            // Only a StateSerialization exposes the State dictionary the segment copy reads; any
            // other IRLoadable skips the whole write.
            StateSerialization loadable_ss = loadable as StateSerialization;

            if (null != loadable_ss)
            {
                Dictionary<string, object> dictionary = null;
                dictionary = loadable_ss.State;

                // Pushes edited markers, image metadata, audio, annotations, properties and
                // thumbnails into the segment objects. The boolean result is ignored, so for an
                // unsupported family the existing segments are written unchanged.
                CopyGPBDataToIS2Segments(dictionary);

                // The whole output is built in memory before any file operation. An exception from
                // the header serialize happens outside the try, propagates to the caller, and
                // leaves the existing file and any side files untouched.
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                EndianBinaryWriter writer = new EndianBinaryWriter(stream);
                _header.Serialize(writer, _segmentDescriptors);

                // Side files sit next to the target. For example, C:\data\img.IS2 gets
                // C:\data\img.IS2-tmp and C:\data\img.IS2-sv, so both moves stay within one
                // folder.
                string tmpFilename = fileName + "-tmp";
                string svFilename = fileName + "-sv";
                try
                {
                    // If writing the temp file fails, control jumps to the rollback. There,
                    // deleting a partial temp succeeds or fails quietly, and restoring -sv finds
                    // nothing to move, so the original stays in place.
                    File.WriteAllBytes(tmpFilename, stream.ToArray());
                    try
                    {
                        // Failure here is ignored, for example when fileName does not exist yet or
                        // is locked. In that case no -sv backup is made and the Delete below is
                        // the only attempt to free the name.
                        File.Move(fileName, svFilename);
                    }
                    catch { }
                    try
                    {
                        // After a successful move to -sv there is nothing left to delete, and
                        // File.Delete does not throw for a missing file. This step matters only
                        // when the move failed but deletion succeeds, which leaves no backup to
                        // restore.
                        File.Delete(fileName);
                    }
                    catch { }
                    // File.Move throws if a file still occupies fileName, which sends control to
                    // the rollback before success is set.
                    File.Move(tmpFilename, fileName);
                    // success turns true only after the temp file sits under the final name, and
                    // it is the only gate for deleting the -sv backup below.
                    success = true;
                }
                catch
                {
                    // Rollback steps: remove the temp file, then move the -sv copy back under the
                    // original name. Each step is best-effort because either file may be missing,
                    // depending on how far the sequence got.
                    try
                    {
                        File.Delete(tmpFilename);
                    }
                    catch { }
                    try
                    {
                        File.Move(svFilename, fileName);
                    }
                    catch { }
                }

                // The "-sv" copy is removed only after the swap succeeded.
                try
                {
                    if (success)
                        File.Delete(svFilename);
                }
                catch { }
            }

            if (null != log && 2 == ((int)log.LoggingArea & (2 | 1)))
            {
                log.LogData.AppendLine("IRAccess.ZipFileLoader.Serialize(fileName,...) exiting");
            }

            return success;
        }

        public static bool CanImportIRBFile()
        {
            return false;
        }

        public Dictionary<string, object> ImportIRBFile(string sourceFileName, ref string destinationFileName, IDebuggingLogger log, bool showProgressBar)
        {
            return null;
        }

        /// <summary>
        /// Produces a second, in-memory IRLoadable from rootObject's current state. It syncs the
        /// state into the IS2 segments, copies the dictionary through ZipFileLoader.CloneObject,
        /// and loads the copy with a new IRFileExObject using the original FullPath and OpenFlags.
        /// It returns null when CloneObject does not give back a Dictionary&lt;string, object&gt;.
        /// Because LoadedObject is cast with as, any other type makes the State access throw
        /// NullReferenceException.
        /// </summary>
        public IRLoadable SaveAsRAMFile(IRFileExObject rootObject, IDebuggingLogger log, bool showProgressBar)
        {
            IRLoadable irl = null;

            //First, assure that the current image is up to date with its GPB representations
            Dictionary<string, object> state = (rootObject.LoadedObject as IRImage_Implementation).State;

            // The sync runs before cloning, so the cloned dictionary and the segment objects
            // describe the same edits.
            CopyGPBDataToIS2Segments(state);

            Dictionary<string, object> cloneState = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                cloneState = ZipFileLoader.CloneObject(state) as Dictionary<string, object>;
            }

            if (null != cloneState)
            {
                // The fourth Load argument is passed as null, and the logger and progress flag are
                // forwarded unchanged from this call.
                irl =
                    new IRFileExObject().Load(
                        rootObject.FullPath,
                        cloneState,
                        rootObject.OpenFlags,
                        null,
                        log,
                        showProgressBar);
            }
            return irl;
        }

        /// <summary>
        /// Two-stage test. First the name must match the pattern. Then the content must parse into
        /// a table of contents whose CameraFamily is 3 and which lists at least one
        /// ST_TEMPERATURE_DATA_ROMULUS segment, and the second check below must not clear that. Any
        /// exception, such as a missing or unreadable file, yields false.
        /// </summary>
        public static bool CanHandleThisFile(string filename)
        {
            // The regex is case-sensitive, unanchored at the start, and its dot matches any
            // character. So img.IS2 and imgXS2 both pass, while img.is2 fails.
            string pattern = @".S2$";
            if (!Regex.IsMatch(filename, pattern))
                return false;

            //Now we confirm that the file content is IS2 content
            //of the Romulus family holding temperature data
            bool result = false;
            try
            {
                EndianBinaryReader reader = new EndianBinaryReader(File.ReadAllBytes(filename));
                List<object> descriptors = null;
                ErrorCodes err = ErrorCodes.LIB_NO_ERR;
                // A null logger is passed, so this probe writes no log lines even when Deserialize
                // later logs.
                IS2V2FileTableOfContents is2f = IS2V2FileTableOfContents.Deserialize(reader, out descriptors, ref err, null);
                if (null != descriptors)
                {
                    // Only a header with CameraFamily 3 is scanned for temperature segments; any
                    // other family leaves result false in this block.
                    if (3 == is2f.CameraFamily)
                    {
                        // Every entry is cast to SegmentDescriptor. Null entries pass the cast and
                        // are filtered by the check inside, and the first matching descriptor ends
                        // the scan.
                        foreach (SegmentDescriptor d in descriptors)
                        {
                            if (null != d && SegmentTypes.ST_TEMPERATURE_DATA_ROMULUS == d.SegmentType)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
                // This block can only clear result. It rejects CameraFamily 2, and also a family
                // below 2 when MagicNumber is 2 and FileVersion is 1. A family-3 header with a
                // temperature segment stays true, because neither condition holds for it.
                if (null != descriptors && null != is2f)
                {
                    if (2 == is2f.CameraFamily ||
                        is2f.CameraFamily < 2 && 2 == is2f.MagicNumber && 1 == is2f.FileVersion)
                    {
                        result = false;
                    }
                }
            }
            catch
            {
            }
            return result;
        }
        #endregion
        #endregion

        /// <summary>
        /// Adds a binary entry and stamps it with the current local time. Instead of throwing, it
        /// returns false when the archive refuses the entry, for example when an entry with that
        /// name already exists.
        /// </summary>
        private static bool AddEntry(ZipFile zip, string entryName, byte[] bytes)
        {
            bool success = true;
            try
            {
                ZipEntry ze = zip.AddEntry(entryName, bytes);
                ze.FileName = entryName;
                ze.ModifiedTime = DateTime.Now;
            }
            catch
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Text variant: the content is stored using Encoding.Unicode, which is UTF-16
        /// little-endian. A reader must decode the entry with that encoding rather than UTF-8.
        /// </summary>
        private static bool AddEntry(ZipFile zip, string entryName, string content)
        {
            bool success = true;
            try
            {
                ZipEntry ze = zip.AddEntry(entryName, content, Encoding.Unicode);
                ze.FileName = entryName;
                ze.ModifiedTime = DateTime.Now;
            }
            catch
            {
                success = false;
            }
            return success;
        }

        #region GPB Conversions and Utilities - NEMESIS

        #region Loading from Segments and allowing for renamed segmenting in Nemesis based representation
        /// <summary>
        /// Builds the Nemesis state dictionary in a fixed order. The order is camera info (which
        /// sets irWidth), isotherm settings, markers, image metadata with palette and IR data under
        /// Images/Main, calibration, visible-light image, photo notes, audio, annotations and
        /// private properties. Along the way it normalizes the segment list: it may append isotherm
        /// text and marker segments, and it deletes the legacy ST_IMAGEINFO descriptor after
        /// importing it. Later steps index Images/Main directly, so a file without
        /// ST_SIMPLEIMAGEINFO throws KeyNotFoundException, and Deserialize's catch turns that into
        /// a null result.
        /// </summary>
        private Dictionary<string, object> ConvertSegmentsToGPB_Nemesis()
        {
            // This dictionary becomes the returned state. CopyGPBDataToIS2Segments_Nemesis reads
            // the same keys back, so renaming a key here needs the same change on the save side.
            Dictionary<string, object> reflectedDictionary = new Dictionary<string, object>();

            ErrorCodes err = ErrorCodes.LIB_NO_ERR;


            // Fallback sensor width used when no camera info segment supplies one. It feeds the
            // marker import from simple image info and the visible-light metadata, both of which
            // take a width argument.
            int irWidth = 320;

            #region Deserialize Image Specifications with Key Coverage for Ranges
            // Nemesis camera info is looked up under the ST_CAMERAINFO_GLADIATOR type. For a
            // NEMESIS family, AllocateSegment creates CameraInfoDataSegment_Nemesis for that type,
            // which the cast below expects.
            SegmentDescriptor cameraInfoSegmentDesp =
                FindSegment(SegmentTypes.ST_CAMERAINFO_GLADIATOR);

            if (null != cameraInfoSegmentDesp)
            {
                CameraInfoDataSegment_Nemesis cameraInfoSeg =
                    (CameraInfoDataSegment_Nemesis)cameraInfoSegmentDesp.SegmentObj;

                if (null != cameraInfoSeg)
                {
                    object cameraInfo =
                        cameraInfoSeg.NextGenRepresentation;

                    reflectedDictionary[ZipFileLoader.GetKeyFor("CameraInfo")] = cameraInfo;

                    THERMAL_IMAGER_INFO_DATA_GPB tig = (THERMAL_IMAGER_INFO_DATA_GPB)cameraInfo;
                    if (null != cameraInfo)
                    {
                        // Only the width is carried forward. For example, a 640-wide sensor
                        // replaces the default 320 in the marker import and in
                        // GetNextGenRepresentation for the visible-light image.
                        irWidth = tig.irSensorWidth;
                        int irHeight = tig.irSensorHeight;
                    }
                }
            }
            #endregion

            #region Deserialize Image Settings (boilerplate specifications)
            SegmentDescriptor imageInfoSegmentDesp =
                FindSegment(SegmentTypes.ST_IMAGEINFO);

            // These five strings collect isotherm settings from an existing
            // ST_RADIOMETRICANNOTATION_ISOTHERM text segment, or else from the legacy image info
            // segment. The flag records whether either source supplied them; the palette is
            // updated only when it is true.
            bool radiometricTextDataSegmentFound = false;
            string tempAlarmMode = string.Empty;
            string tempAlarmMinTempC = string.Empty;
            string tempAlarmMaxTempC = string.Empty;
            string isothermColorChoice = string.Empty;
            string isothermColorRGB = string.Empty;

            //Isotherm min, max and color are specified in the text segment keyed ST_RADIOMETRICANNOTATION_ISOTHERM
            var rsd = FindSegments(SegmentTypes.ST_TEXTDATA);
            if (null != rsd)
            {
                foreach (var rs in rsd)
                {
                    TextDataSegment_General gsList = (TextDataSegment_General)rs.SegmentObj;

                    if (null != gsList)
                    {
                        // The comparison is exact and case-sensitive, so a key spelled with
                        // different case is not read as isotherm data.
                        if (0 == gsList.Key.CompareTo("ST_RADIOMETRICANNOTATION_ISOTHERM"))
                        {
                            XmlDocument xmlText = new XmlDocument();
                            //Load the nemesis persisted data structure for isotherm parameters
                            try
                            {
                                // If this parse fails and the HTML-decoded retry also throws, the
                                // second exception is not caught in this method. It ends the whole
                                // conversion, and Deserialize returns null.
                                xmlText.LoadXml(gsList.Text);
                            }
                            catch
                            {
                                //Retry with HTML decoded text when the source is not well formed
                                string htmlDecodedText = System.Net.WebUtility.HtmlDecode(gsList.Text);
                                xmlText.LoadXml(htmlDecodedText);
                            }

                            //Now process the medium to extract the isotherm parameters
                            try
                            {
                                // Only a root element named IsothermData matches, so at most one
                                // node is visited. A missing child element throws
                                // NullReferenceException, which the empty catch absorbs. Strings
                                // already assigned before the failure keep their new values, while
                                // the flag is not set by this node.
                                XmlNodeList imageInfoNodes = xmlText.SelectNodes("/IsothermData");
                                foreach (XmlNode node in imageInfoNodes)
                                {
                                    tempAlarmMode = node["TempAlarmMode"].InnerText;
                                    tempAlarmMinTempC = node["TempAlarmRangeMinTempC"].InnerText;
                                    tempAlarmMaxTempC = node["TempAlarmRangeMaxTempC"].InnerText;
                                    isothermColorChoice = node["IsothermColorChoice"].InnerText;
                                    isothermColorRGB = node["IsothermColorRGB"].InnerText;

                                    radiometricTextDataSegmentFound = true;
                                }
                            }
                            catch
                            {

                            }

                            gsList.CameraFamily = TI_FAMILY.NEMESIS;
                        }
                    }
                }
            }

            // Legacy fallback, used only when no isotherm text segment was parsed. Values come
            // from the ST_IMAGEINFO segment, and are then written into a new text segment under
            // the isotherm key, the key the save path searches for. This must run before the
            // marker section below deletes that segment.
            if (false == radiometricTextDataSegmentFound && null != imageInfoSegmentDesp && null != imageInfoSegmentDesp.SegmentObj)
            {
                IRImageInfoDataSegment_General irImageInfoSeg =
                    (IRImageInfoDataSegment_General)imageInfoSegmentDesp.SegmentObj;

                if (null != irImageInfoSeg)
                {
                    if (true == irImageInfoSeg.IsothermDataFound)
                    {
                        if (true == irImageInfoSeg.IsothermEnabled)
                        {
                            TEMP_ALARM_MODE tempAlarmModeEnum = TEMP_ALARM_MODE.TEMP_ALARM_ISOTHERM;
                            // The enum name is stored as text so the later Enum.Parse into
                            // palette.tempAlarmMode reads back the same value.
                            tempAlarmMode = tempAlarmModeEnum.ToString();
                        }
                        else
                        {
                            TEMP_ALARM_MODE tempAlarmModeEnum = TEMP_ALARM_MODE.TEMP_ALARM_DISABLED;
                            tempAlarmMode = tempAlarmModeEnum.ToString();
                        }

                        // ToString here and float.Parse later both use the current culture, so the
                        // round trip holds within one culture. For example, 35.5 becomes "35,5"
                        // under a comma-decimal culture and parses back to 35.5 there.
                        tempAlarmMinTempC = irImageInfoSeg.IsothermMinTempC.ToString();
                        tempAlarmMaxTempC = irImageInfoSeg.IsothermMaxTempC.ToString();

                        // The colour is kept as decimal text and read back later with Int32.Parse,
                        // so a stored value above Int32.MaxValue would make that later parse
                        // throw.
                        isothermColorRGB = irImageInfoSeg.IsothermColor.ToString();

                        IsothermColorChoice icChoice;
                        // Only exact values are matched: 0x000000 gives ICC_BLACK, 0xFFFFFF gives
                        // ICC_WHITE and 0xFF gives ICC_RED. Anything else, such as 0x00FF00, gives
                        // ICC_CUSTOM, with the raw number kept in isothermColorRGB.
                        if (((uint)0x00000000) == irImageInfoSeg.IsothermColor)
                        {
                            icChoice = IsothermColorChoice.ICC_BLACK;
                            isothermColorChoice = icChoice.ToString();
                        }
                        else if (((uint)0xFFFFFF) == irImageInfoSeg.IsothermColor)
                        {
                            icChoice = IsothermColorChoice.ICC_WHITE;
                            isothermColorChoice = icChoice.ToString();
                        }
                        else if (((uint)0xFF) == irImageInfoSeg.IsothermColor)
                        {
                            icChoice = IsothermColorChoice.ICC_RED;
                            isothermColorChoice = icChoice.ToString();
                        }
                        else
                        {
                            icChoice = IsothermColorChoice.ICC_CUSTOM;
                            isothermColorChoice = icChoice.ToString();
                        }
                        // Values are inserted without XML escaping. Here they are enum names and
                        // numeric strings, so the built text matches the IsothermData layout that
                        // the parse above and the save path both read.
                        StringBuilder newXmlStringBld = new StringBuilder();
                        newXmlStringBld.Append("<IsothermData>");
                        newXmlStringBld.AppendFormat("<TempAlarmMode>{0}</TempAlarmMode>", tempAlarmMode);
                        newXmlStringBld.AppendFormat("<TempAlarmRangeMinTempC>{0}</TempAlarmRangeMinTempC>", tempAlarmMinTempC);
                        newXmlStringBld.AppendFormat("<TempAlarmRangeMaxTempC>{0}</TempAlarmRangeMaxTempC>", tempAlarmMaxTempC);
                        newXmlStringBld.AppendFormat("<IsothermColorChoice>{0}</IsothermColorChoice>", isothermColorChoice);
                        newXmlStringBld.AppendFormat("<IsothermColorRGB>{0}</IsothermColorRGB>", isothermColorRGB);
                        newXmlStringBld.Append("</IsothermData>");

                        // This is the pattern used throughout for adding a segment: create a
                        // descriptor, allocate the object for the current family, attach it, then
                        // append the descriptor to _segmentDescriptors.
                        SegmentDescriptor segDesp =
                            SegmentDescriptor.New(
                                (uint)SegmentTypes.ST_TEXTDATA,
                                0,
                                0);

                        DataSegment ds =
                            AllocateSegment(
                                                SegmentTypes.ST_TEXTDATA,
                                                ref err
                                            );

                        // The new segment gets the same NEMESIS tag that existing isotherm
                        // segments receive in the scan above.
                        ds.CameraFamily = TI_FAMILY.NEMESIS;
                        segDesp.SegmentObj = ds;
                        // Appended after all segments read from the file. The annotation and
                        // property passes below call FindSegments again, so they also see this new
                        // text segment.
                        _segmentDescriptors.Add(segDesp);

                        TextDataSegment_General textDataSeg = (TextDataSegment_General)ds;
                        if (null != textDataSeg)
                        {
                            textDataSeg.Key = "ST_RADIOMETRICANNOTATION_ISOTHERM";
                            textDataSeg.Text = newXmlStringBld.ToString();
                        }

                        radiometricTextDataSegmentFound = true;
                    }
                }
            }
            #endregion

            #region Load and Create Image Markers (and attach to NextGen)
            //2-A: IMAGE MARKERS

            SegmentDescriptor imageMarkerInfoSegmentDesp =
                FindSegment(SegmentTypes.ST_IMAGEMARKERINFO);

            // The simple image info segment is used twice: as the marker source for a newly
            // created marker segment, and later as the image metadata stored under Images/Main.
            SegmentDescriptor simpleImageInfoSegmentDesp =
                FindSegment(SegmentTypes.ST_SIMPLEIMAGEINFO);

            ImageInfoDataSegment_Nemesis imageInfoSeg = null;
            if (null != simpleImageInfoSegmentDesp)
            {
                imageInfoSeg =
                    (ImageInfoDataSegment_Nemesis)simpleImageInfoSegmentDesp.SegmentObj;
            }

            //Marker segment
            ImageMarkerSegment_General imageMarkerInfo = null;
            bool imageMarkerInfoSegExists = false;
            // A file without a marker segment gets one here. The flag is set true only on this
            // branch, meaning the marker segment was just created, and that decides whether
            // markers are built from simple image info below.
            if (null == imageMarkerInfoSegmentDesp)
            {
                imageMarkerInfoSegmentDesp =
                    SegmentDescriptor.New(
                        (uint)SegmentTypes.ST_IMAGEMARKERINFO,
                        0,
                        0);

                _segmentDescriptors.Add(imageMarkerInfoSegmentDesp);

                DataSegment ds =
                    AllocateSegment(
                        SegmentTypes.ST_IMAGEMARKERINFO,
                        ref err
                    );

                imageMarkerInfoSegmentDesp.SegmentObj = ds;
                imageMarkerInfo = ds as ImageMarkerSegment_General;
                imageMarkerInfoSegExists = true;
            }
            else
                imageMarkerInfo = (ImageMarkerSegment_General)imageMarkerInfoSegmentDesp.SegmentObj;

            // Import precedence: a legacy ST_IMAGEINFO segment with a loaded object is imported
            // and then deleted. Only when that segment is absent and the marker segment was just
            // created are markers built from simple image info and irWidth. An existing marker
            // segment without legacy info is used as loaded.
            if (null != imageInfoSegmentDesp)
            {
                if (null != imageInfoSegmentDesp.SegmentObj)
                {
                    // ImportFrom also receives the simple image info object, read through its
                    // descriptor without a null check, so this branch needs both image info
                    // segments in the file.
                    imageMarkerInfo.ImportFrom((IRImageInfoDataSegment_General)imageInfoSegmentDesp.SegmentObj, (ImageInfoDataSegment_Nemesis)simpleImageInfoSegmentDesp.SegmentObj);
                    imageMarkerInfo.CameraFamily = TI_FAMILY.NEMESIS;
                    // DeleteSegment finds the descriptor by its segment object and removes it from
                    // _segmentDescriptors, so a later save no longer includes it. The local is
                    // cleared so nothing below reads the removed descriptor.
                    DeleteSegment(imageInfoSegmentDesp.SegmentObj);
                    imageInfoSegmentDesp = null;
                }
            }
            else
            if (imageMarkerInfoSegExists)
                imageMarkerInfo.ImportFrom(imageInfoSeg, irWidth);

            //Create and add the marker sub-dictionary
            Dictionary<string, object> markersState = new Dictionary<string, object>();

            // Markers use two trunks. Standard holds the four fixed markers by key. UserDefined
            // groups wrappers first by GProtoHelpers.GetMarkerGroupName and then by
            // GetMarkerIDKey. The save path flattens this same shape back into one list.
            Dictionary<string, object> standardMarkers = new Dictionary<string, object>();
            Dictionary<string, object> userDefinedMarkersByGroup = new Dictionary<string, object>();

            #region Populate standard markers
            standardMarkers[ZipFileLoader.GetKeyFor("Centerpoint")] = imageMarkerInfo.NextGenRepresentation.centerPoint;
            standardMarkers[ZipFileLoader.GetKeyFor("Centerbox")] = imageMarkerInfo.NextGenRepresentation.centerBox;
            standardMarkers[ZipFileLoader.GetKeyFor("Hotpoint")] = imageMarkerInfo.NextGenRepresentation.hotPoint;
            standardMarkers[ZipFileLoader.GetKeyFor("Coldpoint")] = imageMarkerInfo.NextGenRepresentation.coldPoint;
            #endregion

            #region populate user defined markers
            // Wrappers whose common characteristics come back null are left out of the state. Two
            // wrappers with the same group and ID key keep only the later one, because the indexer
            // overwrites.
            foreach (USER_DEFINED_MARKER_WRAPPER wrapper in imageMarkerInfo.NextGenRepresentation.userDefinedMarkers)
            {
                MARKER_COMMON_CHARACTERISTICS mcc =
                    GProtoHelpers.GetMarkerCharacteristics(wrapper);

                if (null != mcc)
                {
                    string markerNameKey = GProtoHelpers.GetMarkerGroupName(wrapper);

                    Dictionary<string, object> markersInTheGroup = null;
                    object untyped = null;
                    userDefinedMarkersByGroup.TryGetValue(markerNameKey, out untyped);
                    if (null == untyped)
                    {
                        //Create the new empty group
                        markersInTheGroup = new Dictionary<string, object>();
                        userDefinedMarkersByGroup[markerNameKey] = markersInTheGroup;
                    }
                    else
                        markersInTheGroup = untyped as Dictionary<string, object>;

                    string markerID = GProtoHelpers.GetMarkerIDKey(mcc);

                    // The wrapper itself is stored, not the inner shape object; the save path
                    // tests each value against the individual marker shape types when rebuilding
                    // wrappers.
                    markersInTheGroup[markerID] = wrapper;
                }
            }
            #endregion

            markersState["Standard"] = standardMarkers;
            markersState["UserDefined"] = userDefinedMarkersByGroup;
            reflectedDictionary["Markers"] = markersState;
            #endregion

            #region Load from internal representation into GPB and add file info to segments
            // Palette and IR data are read only inside the simple image info branch below. Within
            // it, both segments must exist, because their SegmentObj is cast and dereferenced
            // without a null check.
            SegmentDescriptor imagePaletteSegment =
                FindSegment(SegmentTypes.ST_PALETTEDATA);

            // ST_PDATA is the segment whose representation supplies irDataWidth, irDataHeight and
            // irDataFormat below. AllocateSegment creates PDataSegment_Nemesis for it only for a
            // NEMESIS family.
            SegmentDescriptor thermalDataSegmentDesp =
                FindSegment(SegmentTypes.ST_PDATA);

            if (null != imageInfoSeg)
            {
                THERMAL_IMAGE_INFO_DATA_VGPB tidv = (THERMAL_IMAGE_INFO_DATA_VGPB)imageInfoSeg.NextGenRepresentation;
                IR_PALETTE_DATA_VGPB palette = (IR_PALETTE_DATA_VGPB)((PaletteDataSegment_Nemesis)imagePaletteSegment.SegmentObj).NextGenRepresentation;

                // The palette takes isotherm values only when a source was found. Each parse
                // reverses a ToString above. Enum.Parse is case-sensitive, so a text segment
                // holding an unknown mode or colour-choice name throws here.
                if (true == radiometricTextDataSegmentFound)
                {
                    palette.tempAlarmMode = (TEMP_ALARM_MODE)Enum.Parse(typeof(TEMP_ALARM_MODE), tempAlarmMode);
                    palette.tempAlarmRangeMinTempC = float.Parse(tempAlarmMinTempC);
                    palette.tempAlarmRangeMaxTempC = float.Parse(tempAlarmMaxTempC);
                    palette.isothermColorChoice = (IsothermColorChoice)Enum.Parse(typeof(IsothermColorChoice), isothermColorChoice);
                    palette.isothermColorRGB = Int32.Parse(isothermColorRGB);
                }
                // The palette is attached to the image metadata, so isotherm values travel in the
                // state inside IRImageInfo's irPaletteSetup, which is where the save path reads
                // them.
                tidv.irPaletteSetup = palette;

                PDataSegment_Nemesis irDataSegment = (PDataSegment_Nemesis)thermalDataSegmentDesp.SegmentObj;

                // The calibration range index is set to 0 and the compass reading is cleared,
                // whatever the image info segment held.
                tidv.calRangeIndex = 0;

                // Dimensions and format are taken from the IR data segment rather than from the
                // image info, so the metadata describes the data stored next to it under
                // IRData.Nemesis.
                tidv.irDataWidth = (int)irDataSegment.NextGenRepresentation.irDataWidth;
                tidv.irDataHeight = (int)irDataSegment.NextGenRepresentation.irDataHeight;
                tidv.irDataFormat = (ProtocolBuffers.IR_DATA_FORMAT)irDataSegment.NextGenRepresentation.irDataFormat;

                tidv.compassReading = null;

                //Add GPB content for top level image type (regular rather than memory array or doll)
                Dictionary<string, object> reflectedImageDictionary = new Dictionary<string, object>();
                Dictionary<string, object> reflectedImagesDictionary = new Dictionary<string, object>();
                // Images/Main is the single image entry. The save path reads IRImageInfo and
                // IRData.Nemesis back from this same sub-dictionary.
                reflectedImageDictionary[ZipFileLoader.GetKeyFor("IRImageInfo")] = tidv;
                reflectedImageDictionary["IRData.Nemesis"] = irDataSegment.NextGenRepresentation;
                reflectedImagesDictionary["Main"] = reflectedImageDictionary;
                reflectedDictionary["Images"] = reflectedImagesDictionary;
            }

            SegmentDescriptor calibrationDataSegDesp =
                FindSegment(SegmentTypes.ST_CALIBRATION_DATA);

            // Calibration data is copied into the state when present.
            // CopyGPBDataToIS2Segments_Nemesis reads no calibration key, so edits to it stay in
            // the state only.
            if (null != calibrationDataSegDesp)
            {
                NEMESIS_CALIBRATION_DATA_V1 cd =
                    ((CalDataSegment_Nemesis)calibrationDataSegDesp.SegmentObj).NextGenRepresentation;

                reflectedDictionary["CalibrationData.Nemesis"] = cd;
            }

            // Direct indexing assumes the image branch above ran. Without simple image info the
            // Images key is missing, and this line throws KeyNotFoundException.
            Dictionary<string, object> currentImageState = ((Dictionary<string, object>)((Dictionary<string, object>)reflectedDictionary["Images"])["Main"]);

            SegmentDescriptor vlDataSegDesp =
                FindSegment(SegmentTypes.ST_VLDATA);
            if (null != vlDataSegDesp)
            {
                VLDataSegment_Nemesis vlSegment =
                    (VLDataSegment_Nemesis)vlDataSegDesp.SegmentObj;
                // The metadata is computed from the segment and irWidth, but it is stored only
                // when a payload image exists. A visible-light segment without an image adds
                // nothing to the state.
                VL_IMAGE_METADATA_VGPB vl_img_metadata =
                    vlSegment.GetNextGenRepresentation(irWidth);

                Image payLoadImage = vlSegment.VL_PayloadImage;
                if (null != payLoadImage)
                {
                    // The visible-light metadata and the size-keyed JPEG sit in Images/Main next
                    // to the IR entries.
                    currentImageState["VLImageInfo.gpbenc"] = vl_img_metadata;

                    int width = payLoadImage.Width;
                    int height = payLoadImage.Height;
                    // The key is the width and height as four-digit uppercase hex numbers. For
                    // example, a 640x480 image gives 028001E0.jpg. A side larger than 0xFFFF would
                    // produce more digits and a longer key.
                    string key = width.ToString("X4") + height.ToString("X4") + ".jpg";

                    currentImageState[key] = vlSegment.VL_PayloadImage;
                }
            }

            #region Add photonotes to dictionary in their own trunk
            // PhotoNotes maps a running index string ("0", "1", and so on) to a one-entry
            // dictionary keyed by the size-encoded image name. The trunk is added even when there
            // are no reference images, and is then empty.
            Dictionary<string, object> refImageDictionaryArray = new Dictionary<string, object>();

            SegmentDescriptor[] segments_refImages =
                FindSegments(SegmentTypes.ST_VLDATA_REFERENCE_IMAGE);

            int j = 0;
            // FindSegments returns an empty array rather than null, so this loop simply does
            // nothing when no reference images exist. Indices follow descriptor order, so the
            // first reference image in the list is "0".
            foreach (SegmentDescriptor desp in segments_refImages)
            {
                VLReferenceImageDataSegment_Romulus segment =
                    (VLReferenceImageDataSegment_Romulus)desp.SegmentObj;
                Image img = segment.VL_PayloadImage;

                int width = img.Width;
                int height = img.Height;
                string key = width.ToString("X4") + height.ToString("X4") + ".jpg";
                Dictionary<string, object> dic_refImage = new Dictionary<string, object>();
                dic_refImage.Add(key, segment.VL_PayloadImage);

                string trunkKeyForImageData = j.ToString();
                refImageDictionaryArray.Add(trunkKeyForImageData, dic_refImage);
                j++;
            }
            // Add is used rather than the indexer. Nothing earlier in this method writes
            // PhotoNotes, so the key is new.
            reflectedDictionary.Add("PhotoNotes", refImageDictionaryArray);
            #endregion

            currentImageState = ((Dictionary<string, object>)((Dictionary<string, object>)reflectedDictionary["Images"])["Main"]);

            SegmentDescriptor segAudioData =
                FindSegment(SegmentTypes.ST_AUDIODATA);
            if (segAudioData != null)
            {
                AudioDataSegment_Nemesis audioSegment =
                    (AudioDataSegment_Nemesis)segAudioData.SegmentObj;
                // The raw wave bytes go under Audio.wav. The save path writes them back, creating
                // an audio segment if the file had none.
                currentImageState["Audio.wav"] = audioSegment.AudioWaveFileData;
            }

            // Two passes over the text segments follow. The first stores the UserAnnotations XML,
            // and the second assembles the PrivateProperties document.
            SegmentDescriptor[] segments_TEXTDATA =
                FindSegments(SegmentTypes.ST_TEXTDATA);

            if (null != segments_TEXTDATA)
            {
                foreach (SegmentDescriptor textDataSegDesp in segments_TEXTDATA)
                {
                    TextDataSegment_General textDataSeg =
                        (TextDataSegment_General)textDataSegDesp.SegmentObj;

                    textDataSeg.CameraFamily = TI_FAMILY.NEMESIS;

                    // The key test that follows uses CompareTo, which is culture-sensitive and
                    // case-sensitive. The save path matches the same key ignoring case.
                    if (null != textDataSeg)
                    {
                        //Annotations content update and (wholesale) content injection
                        if (0 == textDataSeg.Key.CompareTo("UserAnnotations"))
                        {
                            //Create the primary annotations trunk if it does not exist.
                            object v = null;
                            Dictionary<string, object> primaryAnnotationsDictionary = null;

                            string annotationsTrunkKey = ZipFileLoader.GetKeyFor("Annotations");

                            //Load the xml that came from segment encoding

                            XmlDocument xmlText = new XmlDocument();
                            try
                            {
                                xmlText.LoadXml(textDataSeg.Text);
                            }
                            catch
                            {
                                //Retry with HTML decoded text when the source is not well formed
                                string htmlDecodedText = System.Net.WebUtility.HtmlDecode(textDataSeg.Text);
                                xmlText.LoadXml(htmlDecodedText);
                            }

                            // The annotations trunk is created on first use. If the key already
                            // holds something that is not a dictionary, the as-cast gives null and
                            // the loop stops without storing the annotations.
                            reflectedDictionary.TryGetValue(annotationsTrunkKey, out v);
                            if (null != v)
                                primaryAnnotationsDictionary = v as Dictionary<string, object>;
                            else
                            {
                                primaryAnnotationsDictionary = new Dictionary<string, object>();
                                reflectedDictionary.Add(annotationsTrunkKey, primaryAnnotationsDictionary);
                            }

                            if (null == primaryAnnotationsDictionary)
                                break;

                            // Both branches store xmlText under ImageAnnotations.xml; the lookup
                            // only chooses between overwriting an existing entry and adding a new
                            // one.
                            primaryAnnotationsDictionary.TryGetValue("ImageAnnotations.xml", out v);
                            if (null != v)
                            {
                                primaryAnnotationsDictionary["ImageAnnotations.xml"] = xmlText;
                            }
                            else
                            {
                                Dictionary<string, XmlDocument> annotationsArray = new Dictionary<string, XmlDocument>();
                                primaryAnnotationsDictionary.Add("ImageAnnotations.xml", xmlText);
                            }

                            // Only the first UserAnnotations segment is used; the break ends the
                            // scan, and later segments with the same key are ignored.
                            break;
                        }
                    }
                }
            }

            if (null != segments_TEXTDATA)
            {
                // Built lazily: a PrivateProperties root is created the first time a text segment
                // matches a legacy property name. Each further match adds one PropertyNode with a
                // PropertyKeyNode holding the plain name and a PropertyValueNode holding the
                // segment text.
                XmlDocument propertiesList = null;

                //State->"PrivateProperties" -> propertiesList
                string propertyTrunkKey = ZipFileLoader.GetKeyFor("PrivateProperties");

                //There exists the possibility of a single segment updating the "propertyTrunkKey"
                foreach (SegmentDescriptor textDataSegDesp in segments_TEXTDATA)
                {
                    TextDataSegment_General textDataSeg = null;
                    {
                        if (SegmentTypes.ST_TEXTDATA == textDataSegDesp.SegmentType)
                            textDataSeg = (TextDataSegment_General)textDataSegDesp.SegmentObj;

                        if (null != textDataSeg)
                        {
                            textDataSeg.CameraFamily = TI_FAMILY.NEMESIS;
                            // A segment that already holds the whole PrivateProperties document
                            // replaces anything built so far and ends the scan, so later segments
                            // are not merged in. Its text must be well-formed XML, because
                            // assigning InnerXml throws XmlException otherwise.
                            if (0 == textDataSeg.Key.CompareTo(propertyTrunkKey))
                            {
                                XmlDocument propertiesListIn = new XmlDocument();
                                propertiesListIn.InnerXml = textDataSeg.Text;
                                reflectedDictionary[propertyTrunkKey] = propertiesListIn;

                                break;
                            }

                            string propertyItemsRoot = "PrivateProperties";
                            string propertyNode = "PropertyNode";
                            string propertyKeyNode = "PropertyKeyNode";
                            string propertyValueNode = "PropertyValueNode";
                            string xmlSearchString = "/PrivateProperties/PropertyNode/PropertyKeyNode";

                            //Second - we check the guids an spec values
                            foreach (string pName in legacyIS2FilePropertiesList)
                            {
                                // A segment matches a property when its key equals the name or the
                                // name's GUID string, ignoring case. For example, a key of
                                // comments matches Comments.
                                if (0 == string.Compare(IRImage_Implementation.PropertyNameStringToGuid(pName).ToString(), textDataSeg.Key, true)
                                    || 0 == string.Compare(pName, textDataSeg.Key, true))
                                {
                                    if (null == propertiesList)
                                    {
                                        //ADD PRIVATE PROPERTIES TO  REFLECTED STATE
                                        propertiesList = new XmlDocument();

                                        XmlNode newTopLevelChild;
                                        newTopLevelChild = propertiesList.CreateNode(XmlNodeType.Element, propertyItemsRoot, string.Empty/*Namespace*/);
                                        propertiesList.AppendChild(newTopLevelChild);

                                        reflectedDictionary[propertyTrunkKey] = propertiesList;
                                    }

                                    XmlNodeList selectedPropertyKeyNodes = propertiesList.SelectNodes(xmlSearchString);

                                    // The duplicate check compares against stored key text, which
                                    // is always the plain name. So a second segment for the same
                                    // property, keyed by name or by GUID, is skipped, and the
                                    // first segment's text is kept.
                                    bool alreadyInList = false;
                                    foreach (XmlNode existingPropertyKeyNode in selectedPropertyKeyNodes)
                                    {
                                        if (0 == string.Compare(pName, existingPropertyKeyNode.InnerText, true))
                                        {
                                            alreadyInList = true;
                                            break;
                                        }
                                    }

                                    if (!alreadyInList)
                                    {
                                        XmlNodeList topLevelNodeList = propertiesList.SelectNodes("/PrivateProperties");

                                        // The document built above has exactly one root element,
                                        // so this lookup finds the node that new property entries
                                        // are appended to.
                                        if (1 == topLevelNodeList.Count)
                                        {
                                            XmlNode topLevelNode = topLevelNodeList[0];
                                            XmlNode newLevel0Child;
                                            newLevel0Child = propertiesList.CreateNode(XmlNodeType.Element, propertyNode, string.Empty/*Namespace*/);
                                            topLevelNode.AppendChild(newLevel0Child);

                                            XmlNode newLevel1KeyChild;
                                            newLevel1KeyChild = propertiesList.CreateNode(XmlNodeType.Element, propertyKeyNode, string.Empty/*Namespace*/);
                                            // pName comes from the fixed list of plain
                                            // identifiers, so assigning it as InnerXml yields a
                                            // single text node.
                                            newLevel1KeyChild.InnerXml = pName;
                                            newLevel0Child.AppendChild(newLevel1KeyChild);
                                            XmlNode newLevel1ValueChild;
                                            newLevel1ValueChild = propertiesList.CreateNode(XmlNodeType.Element, propertyValueNode, string.Empty/*Namespace*/);
                                            // Property text that is well-formed markup becomes
                                            // child nodes of the value element; anything else is
                                            // stored as escaped text.
                                            SetMarkupOrText(newLevel1ValueChild, textDataSeg.Text);
                                            newLevel0Child.AppendChild(newLevel1ValueChild);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            #endregion

            return reflectedDictionary;
        }

        /// <summary>
        /// Reverse of ConvertSegmentsToGPB_Nemesis. It reads the state trunks and writes them into
        /// segment objects, creating audio, isotherm text, annotation, property and thumbnail
        /// segments when the state has content the file lacks. It expects a marker segment, which
        /// the load conversion creates if missing. A trunk absent from the state leaves its
        /// segments unchanged. It returns true when it reaches the end.
        /// </summary>
        private bool CopyGPBDataToIS2Segments_Nemesis(Dictionary<string, object> dictionary)
        {
            //Write back GPB content into segments
            object entry = null;
            SegmentDescriptor imageMarkerInfoSegmentDesp =
                FindSegment(SegmentTypes.ST_IMAGEMARKERINFO);

            SegmentDescriptor simpleImageInfoSegmentDesp =
                FindSegment(SegmentTypes.ST_SIMPLEIMAGEINFO);

            ImageMarkerSegment_General imageMarkerInfo =
                (ImageMarkerSegment_General)imageMarkerInfoSegmentDesp.SegmentObj;

            //Update the representations with content from the state
            dictionary.TryGetValue(ZipFileLoader.GetKeyFor("Markers"), out entry);
            if (null != entry)
            {
                Dictionary<string, object> markerGroups = entry as Dictionary<string, object>;

                if (null != markerGroups)
                {
                    markerGroups.TryGetValue(ZipFileLoader.GetKeyFor("Standard"), out entry);

                    if (null != entry)
                    {
                        // All four standard keys must be present, or the indexer throws
                        // KeyNotFoundException. A value of the wrong type becomes null through the
                        // as-cast and clears that standard marker.
                        Dictionary<string, object> standardMarkers = entry as Dictionary<string, object>;

                        imageMarkerInfo.NextGenRepresentation.centerPoint =
                            standardMarkers[ZipFileLoader.GetKeyFor("Centerpoint")] as USER_DEFINED_MARKER_POINT;

                        imageMarkerInfo.NextGenRepresentation.centerBox =
                            standardMarkers[ZipFileLoader.GetKeyFor("Centerbox")] as USER_DEFINED_MARKER_RECTANGLE;

                        imageMarkerInfo.NextGenRepresentation.hotPoint =
                            standardMarkers[ZipFileLoader.GetKeyFor("Hotpoint")] as USER_DEFINED_MARKER_POINT;

                        imageMarkerInfo.NextGenRepresentation.coldPoint =
                            standardMarkers[ZipFileLoader.GetKeyFor("Coldpoint")] as USER_DEFINED_MARKER_POINT;
                    }

                    markerGroups.TryGetValue(ZipFileLoader.GetKeyFor("UserDefined"), out entry);

                    if (null != entry)
                    {
                        List<USER_DEFINED_MARKER_WRAPPER> existingList = imageMarkerInfo.NextGenRepresentation.userDefinedMarkers;

                        List<USER_DEFINED_MARKER_WRAPPER> markers = new List<USER_DEFINED_MARKER_WRAPPER>();

                        Dictionary<string, object> markerGroupsArray = entry as Dictionary<string, object>;

                        // Every group is flattened into one list. Group names are not kept, and
                        // the order follows the dictionaries' enumeration. A value that matches
                        // none of the five marker types still adds an empty wrapper.
                        foreach (object groupValue in markerGroupsArray.Values)
                        {
                            foreach (object markerValue in (groupValue as Dictionary<string, object>).Values)
                            {
                                {
                                    USER_DEFINED_MARKER_WRAPPER wrapper =
                                        new USER_DEFINED_MARKER_WRAPPER();

                                    if (markerValue is USER_DEFINED_MARKER_POINT)
                                        wrapper.markerPoint = markerValue as USER_DEFINED_MARKER_POINT;
                                    else if (markerValue is USER_DEFINED_MARKER_POINT_LINE)
                                        wrapper.markerLine = markerValue as USER_DEFINED_MARKER_POINT_LINE;
                                    else if (markerValue is USER_DEFINED_MARKER_RECTANGLE)
                                        wrapper.markerRectangle = markerValue as USER_DEFINED_MARKER_RECTANGLE;
                                    else if (markerValue is USER_DEFINED_MARKER_POINT_ELLIPSE)
                                        wrapper.markerEllipse = markerValue as USER_DEFINED_MARKER_POINT_ELLIPSE;
                                    else if (markerValue is USER_DEFINED_MARKER_POINT_POLYGON)
                                        wrapper.markerPolygon = markerValue as USER_DEFINED_MARKER_POINT_POLYGON;

                                    markers.Add(wrapper);
                                }
                            }
                        }
                        // The list built above is separate from the segment's list, so clearing
                        // and refilling replaces the segment's user markers with exactly those
                        // from the state.
                        imageMarkerInfo.NextGenRepresentation.userDefinedMarkers.Clear();
                        imageMarkerInfo.NextGenRepresentation.userDefinedMarkers.AddRange(markers);
                    }
                }
            }

            Dictionary<string, object> imageData = null;
            THERMAL_IMAGE_INFO_DATA_VGPB imageInfoMetadata = null;

            // Image metadata comes from Images/Main. imageInfoMetadata stays null when IRImageInfo
            // is absent, which skips the palette and isotherm write-back below.
            dictionary.TryGetValue("Images", out entry);
            if (null != entry)
            {
                ((Dictionary<string, object>)entry).TryGetValue("Main", out entry);

                if (null != entry)
                {
                    imageData = (Dictionary<string, object>)entry;

                    imageData.TryGetValue(ZipFileLoader.GetKeyFor("IRImageInfo"), out entry);
                    if (null != entry)
                    {
                        imageInfoMetadata = (THERMAL_IMAGE_INFO_DATA_VGPB)entry;
                    }

                    imageData.TryGetValue(ZipFileLoader.GetKeyFor("VLImageInfo.gpbenc"), out entry);
                    if (null != entry)
                    {
                        VL_IMAGE_METADATA_VGPB vlImageInfoMetadata = (VL_IMAGE_METADATA_VGPB)entry;
                        // A visible-light metadata entry requires an ST_VLDATA segment; without
                        // one FindSegment returns null, and the SegmentObj access throws.
                        VLDataSegment_Nemesis vlDataSegment =
                            (VLDataSegment_Nemesis)(FindSegment(SegmentTypes.ST_VLDATA).SegmentObj);

                        vlDataSegment.UpdateNextGenRepresentation(vlImageInfoMetadata);
                    }

                    imageData.TryGetValue("IRData.Nemesis", out entry);
                    if (null != entry)
                    {
                        P_DATA_V2 irDataMetadata = (P_DATA_V2)entry;
                        // A failed assignment, for example with no ST_PDATA segment in the list,
                        // is swallowed, and the IR data segment keeps what was loaded.
                        try
                        {
                            ((PDataSegment_Nemesis)(FindSegment(SegmentTypes.ST_PDATA).SegmentObj)).NextGenRepresentation = (P_DATA_V2)irDataMetadata;
                        }
                        catch { }
                    }

                    if (imageData.ContainsKey ( "Audio.wav" ) )
                    {
                        AudioDataSegment_Nemesis audioSegment = null;
                        SegmentDescriptor segAudioData =
                            FindSegment(SegmentTypes.ST_AUDIODATA);

                        // Audio can be added to a file that had none. A new descriptor is appended
                        // and its segment is allocated for the current family before the bytes are
                        // stored.
                        if (null == segAudioData)
                        {
                            ErrorCodes error = ErrorCodes.LIB_NO_ERR;

                            segAudioData =
                                SegmentDescriptor.New(
                                    (uint)SegmentTypes.ST_AUDIODATA,
                                    0,
                                    0);

                            _segmentDescriptors.Add(segAudioData);

                            DataSegment ds =
                                AllocateSegment(
                                    SegmentTypes.ST_AUDIODATA,
                                    ref error
                                );

                            segAudioData.SegmentObj = ds;
                            audioSegment = (AudioDataSegment_Nemesis)segAudioData.SegmentObj;
                        }
                        else
                        {
                            audioSegment =
                                (AudioDataSegment_Nemesis)segAudioData.SegmentObj;
                        }

                        if (null != audioSegment)
                        {
                            // The cast expects byte[]. Any other value type under Audio.wav throws
                            // InvalidCastException and ends the copy.
                            audioSegment.AudioWaveFileData = (byte[])imageData["Audio.wav"];
                        }
                    }

                }

                SegmentDescriptor imagePaletteSegment =
                    FindSegment(SegmentTypes.ST_PALETTEDATA);

                // The simple image info representation is assigned even when imageInfoMetadata is
                // null, so a state without IRImageInfo clears that segment's representation.
                if (null != simpleImageInfoSegmentDesp)
                {
                    ((ImageInfoDataSegment_Nemesis)simpleImageInfoSegmentDesp.SegmentObj).NextGenRepresentation = imageInfoMetadata;

                }

                // Palette and isotherm write-back run only when image metadata exists. The palette
                // segment is cast without a check, so it must be present on this path.
                if (null != imageInfoMetadata)
                {
                    PaletteDataSegment_Nemesis palSeg =
                        (PaletteDataSegment_Nemesis)imagePaletteSegment.SegmentObj;

                    IR_PALETTE_DATA_VGPB palette = imageInfoMetadata.irPaletteSetup;

                    palSeg.NextGenRepresentation = palette;


                    // These strings use the same ToString forms that the load path parses, so an
                    // isotherm text segment written here reads back in
                    // ConvertSegmentsToGPB_Nemesis.
                    string tempAlarmMode = palette.tempAlarmMode.ToString();
                    string tempAlarmMinTempC = palette.tempAlarmRangeMinTempC.ToString();
                    string tempAlarmMaxTempC = palette.tempAlarmRangeMaxTempC.ToString();
                    string isothermColorChoice = palette.isothermColorChoice.ToString();
                    string isothermColorRGB = palette.isothermColorRGB.ToString();

                    bool radiometricTextDataSegmentFound = false;
                    SegmentDescriptor[] segments_TEXTDATA =
                        FindSegments(SegmentTypes.ST_TEXTDATA);

                    if (null != segments_TEXTDATA)
                    {
                        foreach (SegmentDescriptor desp in segments_TEXTDATA)
                        {
                            TextDataSegment_General textDataSeg = (TextDataSegment_General)desp.SegmentObj;

                            if (null != textDataSeg)
                            {
                                // Existing isotherm segments are updated in place: the XML is
                                // parsed, the five elements are rewritten, and the result is
                                // serialized back. If an element is missing, the catch leaves the
                                // remaining values unchanged and the flag unset.
                                if (0 == textDataSeg.Key.CompareTo("ST_RADIOMETRICANNOTATION_ISOTHERM"))
                                {
                                    XmlDocument xmlText = new XmlDocument();
                                    //Load the nemesis persisted data structure for isotherm parameters
                                    try
                                    {
                                        xmlText.LoadXml(textDataSeg.Text);
                                    }
                                    catch
                                    {
                                        //Retry with HTML decoded text when the source is not well formed
                                        string htmlDecodedText = System.Net.WebUtility.HtmlDecode(textDataSeg.Text);
                                        xmlText.LoadXml(htmlDecodedText);
                                    }

                                    //Now write the isotherm parameters into the medium
                                    try
                                    {
                                        XmlNodeList imageInfoNodes = xmlText.SelectNodes("/IsothermData");
                                        foreach (XmlNode node in imageInfoNodes)
                                        {
                                            node["TempAlarmMode"].InnerText = tempAlarmMode;
                                            node["TempAlarmRangeMinTempC"].InnerText = tempAlarmMinTempC;
                                            node["TempAlarmRangeMaxTempC"].InnerText = tempAlarmMaxTempC;
                                            node["IsothermColorChoice"].InnerText = isothermColorChoice;
                                            node["IsothermColorRGB"].InnerText = isothermColorRGB;

                                            radiometricTextDataSegmentFound = true;
                                        }
                                    }
                                    catch
                                    {

                                    }

                                    // OuterXml is written back even when the update threw, so a
                                    // text that needed the HTML-decoded retry is replaced by its
                                    // re-serialized form.
                                    textDataSeg.Text = xmlText.OuterXml;

                                    textDataSeg.CameraFamily = TI_FAMILY.NEMESIS;
                                }
                            }
                        }
                    }
                    // A new isotherm segment is created only in TEMP_ALARM_ISOTHERM mode. A
                    // disabled mode with no existing isotherm segment adds nothing.
                    if (false == radiometricTextDataSegmentFound)
                    {
                        if ( TEMP_ALARM_MODE.TEMP_ALARM_ISOTHERM == palette.tempAlarmMode )
                        { 
                            StringBuilder newXmlStringBld = new StringBuilder();
                            newXmlStringBld.Append("<IsothermData>");
                            newXmlStringBld.AppendFormat("<TempAlarmMode>{0}</TempAlarmMode>", tempAlarmMode);
                            newXmlStringBld.AppendFormat("<TempAlarmRangeMinTempC>{0}</TempAlarmRangeMinTempC>", tempAlarmMinTempC);
                            newXmlStringBld.AppendFormat("<TempAlarmRangeMaxTempC>{0}</TempAlarmRangeMaxTempC>", tempAlarmMaxTempC);
                            newXmlStringBld.AppendFormat("<IsothermColorChoice>{0}</IsothermColorChoice>", isothermColorChoice);
                            newXmlStringBld.AppendFormat("<IsothermColorRGB>{0}</IsothermColorRGB>", isothermColorRGB);
                            newXmlStringBld.Append("</IsothermData>");

                            SegmentDescriptor segDesp =
                                SegmentDescriptor.New(
                                    (uint)SegmentTypes.ST_TEXTDATA,
                                    0,
                                    0);

                            ErrorCodes err = ErrorCodes.LIB_NO_ERR;
                            DataSegment ds =
                                AllocateSegment(
                                                    SegmentTypes.ST_TEXTDATA,
                                                    ref err
                                                );

                            ds.CameraFamily = TI_FAMILY.NEMESIS;

                            segDesp.SegmentObj = ds;
                            _segmentDescriptors.Add(segDesp);

                            TextDataSegment_General textDataSeg = (TextDataSegment_General)ds;
                            if (null != textDataSeg)
                            {
                                textDataSeg.Key = "ST_RADIOMETRICANNOTATION_ISOTHERM";
                                textDataSeg.Text = newXmlStringBld.ToString();
                            }

                            radiometricTextDataSegmentFound = true;
                        }
                    }
                }
            }

            #region Annotations
            {
                // UserAnnotations is matched ignoring case and written into the first matching
                // text segment. Otherwise SaveToTextSegment_Nemesis appends a new one. The
                // document's InnerXml becomes the segment text.
                entry = null;
                Dictionary<string, object> annotationSubDictionary = null;
                string annotationsTrunkKey = ZipFileLoader.GetKeyFor("Annotations");

                XmlDocument userAnnotations = null;
                if (dictionary.TryGetValue(annotationsTrunkKey, out entry))
                {
                    {
                        annotationSubDictionary = entry as Dictionary<string, object>;

                        annotationSubDictionary.TryGetValue("ImageAnnotations.xml", out entry);
                        if (null != entry)
                        {
                            userAnnotations = annotationSubDictionary["ImageAnnotations.xml"] as XmlDocument;
                            if (null != userAnnotations)
                            {
                                SegmentDescriptor[] segments_TEXTDATA =
                                     FindSegments(SegmentTypes.ST_TEXTDATA);

                                bool processed = false;
                                TextDataSegment_General textDataSeg = null;
                                foreach (SegmentDescriptor textDataSegDesp in segments_TEXTDATA)
                                {
                                    textDataSeg = (TextDataSegment_General)textDataSegDesp.SegmentObj;

                                    if (null != textDataSeg)
                                    {
                                        if (0 == string.Compare("UserAnnotations", textDataSeg.Key, true))
                                        {
                                            SaveToTextSegment_Nemesis(textDataSeg, "UserAnnotations", userAnnotations.InnerXml);
                                            processed = true;
                                            break;
                                        }
                                    }
                                }

                                if (!processed)
                                {
                                    SaveToTextSegment_Nemesis(null, "UserAnnotations", userAnnotations.InnerXml);
                                }
                            }
                        }
                    }
                }

                // Properties are written in two forms. The whole document goes into the
                // PrivateProperties segment, then each property node keyed by a legacy property's
                // GUID string writes its value's inner XML into a segment named by the plain
                // property name.
                entry = null;
                if (dictionary.TryGetValue(ZipFileLoader.GetKeyFor("PrivateProperties"), out entry))
                {
                    XmlDocument propertiesList = (XmlDocument)entry;
                    if (null != propertiesList)
                    {
                        //Save back the property list (if modified), then the individual components
                        SegmentDescriptor[] segments_TEXTDATA =
                             FindSegments(SegmentTypes.ST_TEXTDATA);

                        bool processed = false;

                        //First, We Save the propertiesList back
                        TextDataSegment_General textDataSeg = null;

                        // If no segment matches, the loop leaves textDataSeg set to the last
                        // segment visited. processed stays false, so the else branch passes null
                        // and a new segment is created rather than overwriting that last one.
                        foreach (SegmentDescriptor textDataSegDesp in segments_TEXTDATA)
                        {
                            textDataSeg = (TextDataSegment_General)textDataSegDesp.SegmentObj;

                            if (null != textDataSeg)
                            {
                                if (0 == string.Compare(ZipFileLoader.GetKeyFor("PrivateProperties"), textDataSeg.Key, true))
                                {
                                    processed = true;
                                    break;
                                }
                            }
                        }

                        if (processed)
                        {
                            SaveToTextSegment_Nemesis(textDataSeg, ZipFileLoader.GetKeyFor("PrivateProperties"), propertiesList.InnerXml);
                        }
                        else
                        {
                            SaveToTextSegment_Nemesis(null, ZipFileLoader.GetKeyFor("PrivateProperties"), propertiesList.InnerXml);
                        }

                        //Second - we check the guids an spec values
                        string xmlSearchString = "/PrivateProperties/PropertyNode/PropertyKeyNode";
                        XmlNodeList selectedPropertyKeyNodes = propertiesList.SelectNodes(xmlSearchString);
                        foreach (XmlNode existingPropertyKeyNode in selectedPropertyKeyNodes)
                        {
                            foreach (string pName in legacyIS2FilePropertiesList)
                            {
                                // Each node's key text is compared, ignoring case, with the GUID
                                // string of every legacy property name. A match selects the plain
                                // name as the target segment key.
                                if (0 == string.Compare(IRImage_Implementation.PropertyNameStringToGuid(pName).ToString(), existingPropertyKeyNode.InnerText, true))
                                {
                                    //Next up, we take the target to be the value node's contents
                                    string newPropertyString =
                                        (existingPropertyKeyNode.ParentNode.SelectSingleNode("./PropertyValueNode")).InnerXml;

                                    string name = pName;

                                    if (null != segments_TEXTDATA)
                                    {
                                        textDataSeg = null;
                                        // This finds the segment whose key equals the name exactly
                                        // and case-sensitively. textDataSeg is reset after each
                                        // non-match, so it is null when nothing matches, and
                                        // SaveToTextSegment_Nemesis then appends a new segment.
                                        foreach (SegmentDescriptor textDataSegDesp in segments_TEXTDATA)
                                        {
                                            if (SegmentTypes.ST_TEXTDATA == textDataSegDesp.SegmentType)
                                                textDataSeg = (TextDataSegment_General)textDataSegDesp.SegmentObj;

                                            if (null != textDataSeg)
                                            {
                                                if (0 == textDataSeg.Key.CompareTo(name))
                                                {
                                                    break;
                                                }
                                                textDataSeg = null;

                                            }
                                        }

                                        SaveToTextSegment_Nemesis(textDataSeg, name, newPropertyString);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region Thumbnails

            // The thumbnail trunk maps size-encoded file names to images. Only the entry whose
            // name matches the thumbnail segment's own size, ignoring case, is copied in, so a
            // thumbnail of any other size leaves the segment unchanged.
            if (dictionary.TryGetValue(ZipFileLoader.GetKeyFor("Thumbnails"), out entry))
            {
                ThumbnailDataSegment_Nemesis thumb = null;
                SegmentDescriptor segThumb =
                    FindSegment(SegmentTypes.ST_THUMBNAILIMAGE);

                if (null == segThumb)
                {
                    ErrorCodes error = ErrorCodes.LIB_NO_ERR;

                    segThumb =
                        SegmentDescriptor.New(
                            (uint)SegmentTypes.ST_THUMBNAILIMAGE,
                            0,
                            0);

                    _segmentDescriptors.Add(segThumb);

                    DataSegment ds =
                        AllocateSegment(
                            SegmentTypes.ST_THUMBNAILIMAGE,
                            ref error
                        );

                    segThumb.SegmentObj = ds;
                    thumb = (ThumbnailDataSegment_Nemesis)segThumb.SegmentObj;
                    thumb.Init(-1, TI_FAMILY.NEMESIS); // will set from Image if Image available
                }
                else
                {
                    thumb = (ThumbnailDataSegment_Nemesis)segThumb.SegmentObj;
                }

                if (null != thumb)
                {
                    // The name is built with StringUtilities.EncodingSizeIntoFilename from
                    // thumb.Size. This is the helper the Romulus load path uses for image keys, so
                    // the names compare in the same format.
                    string thumbDesc = StringUtilities.EncodingSizeIntoFilename(thumb.Size, ".jpg");

                    Dictionary<string, object> images = (Dictionary<string, object>)entry;

                    foreach (string key in images.Keys)
                    {
                        if (0 == String.Compare(key, thumbDesc, true))
                        {
                            // The cast expects a Bitmap. Another Image subtype stored under the
                            // matching key throws InvalidCastException.
                            Bitmap image = (Bitmap)images[key];
                            thumb.PayloadImage = image;
                            break;
                        }
                    }
                }
            }
            #endregion

            return true;
        }
        #endregion

        #region Save to Persistency Layer
        /// <summary>
        /// Writes key and text into txtSeg. When txtSeg is null, it first appends a new ST_TEXTDATA
        /// descriptor and segment. The segment is also tagged NEMESIS. It returns the segment that
        /// was written, so callers can keep updating it.
        /// </summary>
        private TextDataSegment_General SaveToTextSegment_Nemesis(TextDataSegment_General txtSeg, string key, string value)
        {
            if ( null == txtSeg) 
            { 
                SegmentDescriptor segDesp =
                    SegmentDescriptor.New(
                        (uint)SegmentTypes.ST_TEXTDATA,
                        0,
                        0);

                // The descriptor joins the list before its object is allocated and attached; the
                // later save walk skips descriptors whose segment is not initialized.
                _segmentDescriptors.Add(segDesp);

                ErrorCodes error = ErrorCodes.LIB_NO_ERR;
                DataSegment ds =
                    AllocateSegment(
                        SegmentTypes.ST_TEXTDATA,
                        ref error
                    );

                segDesp.SegmentObj = ds;
                txtSeg = ds as TextDataSegment_General;
            }

            if (null != txtSeg)
            {
                txtSeg.Key = key;
                txtSeg.Text = value;
                txtSeg.CameraFamily = TI_FAMILY.NEMESIS;
            }

            return txtSeg;
        }
        #endregion

        /// <summary>
        /// When  the found item meets the predicate criteria, the search may terminate
        /// </summary>
        /// <param name="st"></param>
        /// <returns></returns>
        protected SegmentDescriptor FindSegment(SegmentTypes st)
        {
            // Returns the first descriptor in list order whose SegmentType equals st, or null when
            // none matches. Null entries are skipped. An entry that is not a SegmentDescriptor
            // throws InvalidCastException inside the predicate.
            return (SegmentDescriptor)
                _segmentDescriptors.Find(
                    delegate(object o)
                    {
                        SegmentDescriptor sd = (SegmentDescriptor)o;
                        return null != sd && st == sd.SegmentType;
                    }
                );
        }

        /// <summary>
        ///  Collects every descriptor whose segment type matches
        /// </summary>
        /// <param name="st"></param>
        /// <returns></returns>
        protected SegmentDescriptor[] FindSegments(SegmentTypes st)
        {
            // Returns matches in list order. When nothing matches the result is an empty array,
            // never null, so the callers' null checks on the result do not skip their loops.
            List<SegmentDescriptor> foundSegments = new List<SegmentDescriptor>();
            foreach (SegmentDescriptor d in
                _segmentDescriptors.FindAll(
                    delegate(object o)
                    {
                        SegmentDescriptor sd = (SegmentDescriptor)o;
                        return null != sd && st == sd.SegmentType;
                    }
                )
            )
            {
                foundSegments.Add(d);
            }
            return foundSegments.ToArray();
        }
        #endregion

        #region GPB Conversions and Utilities - ROMULUS

        #region Loading from Segments and allowing for renamed segmenting in Romulus based representation
        /// <summary>
        /// Romulus counterpart of the Nemesis conversion, with the same trunk layout. It adds a
        /// FWCS entry, stores temperature data under IRData.Romulus and IRData.Romulus.Original,
        /// and copies extra capture values into the image metadata. It reads no isotherm text. If
        /// the file has no ST_TEMPERATURE_DATA_ROMULUS_ORIGINAL segment, it creates one and
        /// initializes it from the working temperature segment.
        /// </summary>
        private Dictionary<string, object> ConvertSegmentsToGPB_Romulus()
        {
            Dictionary<string, object> reflectedDictionary = new Dictionary<string, object>();

            ErrorCodes err = ErrorCodes.LIB_NO_ERR;


            // The default width is 120 here instead of 320. Camera info overrides it, and it feeds
            // the marker import and the visible-light metadata as in the Nemesis path.
            int irWidth = 120;

            #region Deserialize Image Specifications with Key Coverage for Ranges
            SegmentDescriptor cameraInfoSegmentDesp =
                FindSegment(SegmentTypes.ST_CAMERAINFO_GLADIATOR);

            if (null != cameraInfoSegmentDesp)
            {
                CameraInfoDataSegment_Romulus cameraInfoSeg =
                    (CameraInfoDataSegment_Romulus)cameraInfoSegmentDesp.SegmentObj;

                if (null != cameraInfoSeg)
                {
                    object cameraInfo =
                        cameraInfoSeg.NextGenRepresentation;

                    reflectedDictionary[ZipFileLoader.GetKeyFor("CameraInfo")] = cameraInfo;

                    THERMAL_IMAGER_INFO_DATA_GPB tig = (THERMAL_IMAGER_INFO_DATA_GPB)cameraInfo;
                    if (null != cameraInfo)
                    {
                        irWidth = tig.irSensorWidth;
                    }
                }
            }
            #endregion

            #region FWCS support
            {
                // FWCS is copied into the state as-is when present.
                // CopyGPBDataToIS2Segments_Romulus reads no FWCS key, so edits to it stay in the
                // state.
                SegmentDescriptor segDesp =
                    FindSegment(SegmentTypes.ST_FWCS);

                if (null != segDesp)
                {
                    FWCSDataSegment_Romulus segment =
                        (FWCSDataSegment_Romulus)segDesp.SegmentObj;
                    if (null != segment)
                    {
                        reflectedDictionary[ZipFileLoader.GetKeyFor("FWCS")] = segment.NextGenRepresentation;
                    }
                }
            }
            #endregion

            #region Deserialize Image Settings (boilerplate information)
            SegmentDescriptor imageMarkerInfoSegmentDesp =
                FindSegment(SegmentTypes.ST_IMAGEMARKERINFO);

            SegmentDescriptor imageInfoSegmentDesp =
                FindSegment(SegmentTypes.ST_IMAGEINFO);

            SegmentDescriptor simpleImageInfoSegmentDesp =
                FindSegment(SegmentTypes.ST_SIMPLEIMAGEINFO);

            ImageInfoDataSegment_Romulus imageInfoSeg = null;
            if (null != simpleImageInfoSegmentDesp)
            {
                imageInfoSeg =
                    (ImageInfoDataSegment_Romulus)simpleImageInfoSegmentDesp.SegmentObj;
            }

            //Convert legacy to the markerinfo segment created here
            ImageMarkerSegment_General imageMarkerInfo = null;
            bool imageMarkerInfoSegExists = false;

            if (null == imageMarkerInfoSegmentDesp)
            {
                imageMarkerInfoSegmentDesp =
                    SegmentDescriptor.New(
                        (uint)SegmentTypes.ST_IMAGEMARKERINFO,
                        0,
                        0);

                // The new marker descriptor is appended before allocation, the same order the
                // Nemesis path uses.
                _segmentDescriptors.Add(imageMarkerInfoSegmentDesp);

                DataSegment ds =
                    AllocateSegment(
                        SegmentTypes.ST_IMAGEMARKERINFO,
                        ref err
                    );

                imageMarkerInfoSegmentDesp.SegmentObj = ds;
                imageMarkerInfo = (ImageMarkerSegment_General)imageMarkerInfoSegmentDesp.SegmentObj;
                imageMarkerInfoSegExists = true;
            }
            else
                imageMarkerInfo = (ImageMarkerSegment_General)imageMarkerInfoSegmentDesp.SegmentObj;

            // Same precedence as the Nemesis path: a loaded legacy ST_IMAGEINFO segment is
            // imported and then deleted, and simple image info is used only for a marker segment
            // created just above. Here the imported marker segment is not tagged with a family.
            if (null != imageInfoSegmentDesp)
            {
                if (null != imageInfoSegmentDesp.SegmentObj)
                {
                    // The simple image info object is read through its descriptor without a null
                    // check, so this branch needs both image info segments.
                    imageMarkerInfo.ImportFrom((IRImageInfoDataSegment_General)imageInfoSegmentDesp.SegmentObj, (ImageInfoDataSegment_Romulus)simpleImageInfoSegmentDesp.SegmentObj);
                    DeleteSegment(imageInfoSegmentDesp.SegmentObj);
                    imageInfoSegmentDesp = null;

                }
            }
            else
            if (imageMarkerInfoSegExists)
            {
                // Markers are built from simple image info and irWidth only for the newly created
                // marker segment; an existing one is left as loaded.
                imageMarkerInfo.ImportFrom(imageInfoSeg, irWidth);
            }


            //Create and add the marker sub-dictionary
            Dictionary<string, object> markersState = new Dictionary<string, object>();

            Dictionary<string, object> standardMarkers = new Dictionary<string, object>();
            Dictionary<string, object> userDefinedMarkersByGroup = new Dictionary<string, object>();

            #region Populate standard markers
            standardMarkers[ZipFileLoader.GetKeyFor("Centerpoint")] = imageMarkerInfo.NextGenRepresentation.centerPoint;
            standardMarkers[ZipFileLoader.GetKeyFor("Centerbox")] = imageMarkerInfo.NextGenRepresentation.centerBox;
            standardMarkers[ZipFileLoader.GetKeyFor("Hotpoint")] = imageMarkerInfo.NextGenRepresentation.hotPoint;
            standardMarkers[ZipFileLoader.GetKeyFor("Coldpoint")] = imageMarkerInfo.NextGenRepresentation.coldPoint;
            #endregion

            #region populate user defined markers
            foreach (USER_DEFINED_MARKER_WRAPPER wrapper in imageMarkerInfo.NextGenRepresentation.userDefinedMarkers)
            {
                MARKER_COMMON_CHARACTERISTICS mcc =
                    GProtoHelpers.GetMarkerCharacteristics(wrapper);

                if (null != mcc)
                {
                    string markerNameKey = GProtoHelpers.GetMarkerGroupName(wrapper);

                    Dictionary<string, object> markersInTheGroup = null;
                    object untyped = null;
                    userDefinedMarkersByGroup.TryGetValue(markerNameKey, out untyped);
                    if (null == untyped)
                    {
                        //Create the new empty group
                        markersInTheGroup = new Dictionary<string, object>();
                        userDefinedMarkersByGroup[markerNameKey] = markersInTheGroup;
                    }
                    else
                        markersInTheGroup = untyped as Dictionary<string, object>;

                    string markerID = GProtoHelpers.GetMarkerIDKey(mcc);

                    markersInTheGroup[markerID] = wrapper;
                }
            }
            #endregion

            markersState["Standard"] = standardMarkers;
            markersState["UserDefined"] = userDefinedMarkersByGroup;
            reflectedDictionary["Markers"] = markersState;
            #endregion

            #region Load from internal representation into GPB and add file info to segments
            SegmentDescriptor imagePaletteSegment =
                FindSegment(SegmentTypes.ST_PALETTEDATA);

            SegmentDescriptor thermalDataSegmentDesp =
                FindSegment(SegmentTypes.ST_TEMPERATURE_DATA_ROMULUS);

            SegmentDescriptor originalThermalDataSegmentDesp =
                FindSegment(SegmentTypes.ST_TEMPERATURE_DATA_ROMULUS_ORIGINAL);

            TDataSegment_Original_Romulus tDsOrig =
                null;

            // The original-temperature segment is reused when the file has one. Otherwise a new
            // one is created from ST_TEMPERATURE_DATA_ROMULUS, which CanHandleThisFile already
            // required before Deserialize loads the file.
            if (null != originalThermalDataSegmentDesp)
            {
                tDsOrig =
                    (TDataSegment_Original_Romulus)originalThermalDataSegmentDesp.SegmentObj;
            }
            else
            {
                err = ErrorCodes.LIB_NO_ERR;
                originalThermalDataSegmentDesp =
                                SegmentDescriptor.New(
                                    (uint)SegmentTypes.ST_TEMPERATURE_DATA_ROMULUS_ORIGINAL,
                                    0,
                                    0);
                _segmentDescriptors.Add(originalThermalDataSegmentDesp);
                DataSegment ds =
                    AllocateSegment(
                                        SegmentTypes.ST_TEMPERATURE_DATA_ROMULUS_ORIGINAL,
                                        ref err
                                    );

                originalThermalDataSegmentDesp.SegmentObj = ds;
                tDsOrig =
                    (TDataSegment_Original_Romulus)originalThermalDataSegmentDesp.SegmentObj;

                // Init receives the working temperature segment. The cast throws if
                // ST_TEMPERATURE_DATA_ROMULUS is absent from the descriptor list.
                tDsOrig.Init((TDataSegment_Romulus)thermalDataSegmentDesp.SegmentObj);
            }

            if (null != imageInfoSeg)
            {
                THERMAL_IMAGE_INFO_DATA_VGPB tidv = (THERMAL_IMAGE_INFO_DATA_VGPB)imageInfoSeg.NextGenRepresentation;
                IR_PALETTE_DATA_VGPB palette = (IR_PALETTE_DATA_VGPB)((PaletteDataSegment_Romulus)imagePaletteSegment.SegmentObj).NextGenRepresentation;
                tidv.irPaletteSetup = palette;



                TDataSegment_Romulus irDataSegment = (TDataSegment_Romulus)thermalDataSegmentDesp.SegmentObj;

                tidv.irDataWidth = (int)irDataSegment.NextGenRepresentation.irDataWidth;
                tidv.irDataHeight = (int)irDataSegment.NextGenRepresentation.irDataHeight;
                tidv.irDataFormat = (ProtocolBuffers.IR_DATA_FORMAT)irDataSegment.NextGenRepresentation.irDataFormat;

                // Romulus temperature headers also carry scale factor, emissivity, background
                // temperature and transmission factor. These are copied into the image metadata
                // with casts to int and float.
                tidv.irScaleFactor = (int)irDataSegment.NextGenRepresentation.irScaleFactor;
                tidv.capturedEmissivity = (float)irDataSegment.NextGenRepresentation.capturedEmissivity;
                tidv.capturedBackgroundTempC = (float)irDataSegment.NextGenRepresentation.capturedBackgroundTempC;
                tidv.capturedTransmissionFactor = (float)irDataSegment.NextGenRepresentation.capturedTransmissionFactor;

                tidv.compassReading = null;

                //Add GPB content for top level image type (regular rather than memory array or doll)
                Dictionary<string, object> reflectedImageDictionary = new Dictionary<string, object>();
                Dictionary<string, object> reflectedImagesDictionary = new Dictionary<string, object>();
                reflectedImageDictionary[ZipFileLoader.GetKeyFor("IRImageInfo")] = tidv;

                reflectedImageDictionary["IRData.Romulus"] =
                    irDataSegment.NextGenRepresentation;

                // The original header is stored beside the working one, and the save path writes
                // each back to its own segment type.
                reflectedImageDictionary["IRData.Romulus.Original"] =
                    tDsOrig.NextGenRepresentation;

                reflectedImagesDictionary["Main"] = reflectedImageDictionary;
                reflectedDictionary["Images"] = reflectedImagesDictionary;
            }

            SegmentDescriptor calibrationDataSegDesp =
                FindSegment(SegmentTypes.ST_CALIBRATION_DATA);

            if (null != calibrationDataSegDesp)
            {
                ROMULUS_CALIBRATION_DATA_V3 cd =
                    ((CalDataSegment_Romulus)calibrationDataSegDesp.SegmentObj).NextGenRepresentation;

                reflectedDictionary["CalibrationData.Romulus"] = cd;
            }

            Dictionary<string, object> currentImageState = ((Dictionary<string, object>)((Dictionary<string, object>)reflectedDictionary["Images"])["Main"]);

            SegmentDescriptor vlDataSegDesp =
                FindSegment(SegmentTypes.ST_VLDATA);
            if (null != vlDataSegDesp)
            {
                VLDataSegment_Romulus vlSegment =
                    (VLDataSegment_Romulus)vlDataSegDesp.SegmentObj;
                VL_IMAGE_METADATA_VGPB vl_img_metadata =
                    vlSegment.GetNextGenRepresentation(irWidth);

                Image payLoadImage = vlSegment.VL_PayloadImage;
                if (null != payLoadImage)
                {
                    currentImageState["VLImageInfo.gpbenc"] = vl_img_metadata;

                    // The key comes from StringUtilities.EncodingSizeIntoFilename, not from the
                    // hex formatting the Nemesis path uses. The same image size may therefore
                    // produce different key text in the two paths.
                    string key = StringUtilities.EncodingSizeIntoFilename(payLoadImage.Size, ".jpg");

                    currentImageState[key] = vlSegment.VL_PayloadImage;
                }
            }

            #region Add photonotes to dictionary in their own trunk
            Dictionary<string, object> refImageDictionaryArray = new Dictionary<string, object>();

            SegmentDescriptor[] segments_refImages =
                FindSegments(SegmentTypes.ST_VLDATA_REFERENCE_IMAGE);

            int j = 0;
            // Reference images are numbered in descriptor order, as in the Nemesis path, and the
            // PhotoNotes trunk is added even when empty.
            foreach (SegmentDescriptor desp in segments_refImages)
            {
                VLReferenceImageDataSegment_Romulus segment =
                    (VLReferenceImageDataSegment_Romulus)desp.SegmentObj;
                Image img = segment.VL_PayloadImage;

                int width = img.Width;
                int height = img.Height;
                string key = StringUtilities.EncodingSizeIntoFilename(new Size(width, height), ".jpg");
                Dictionary<string, object> dic_refImage = new Dictionary<string, object>();
                dic_refImage.Add(key, segment.VL_PayloadImage);

                string trunkKeyForImageData = j.ToString();
                refImageDictionaryArray.Add(trunkKeyForImageData, dic_refImage);
                j++;
            }
            reflectedDictionary.Add("PhotoNotes", refImageDictionaryArray);
            #endregion

            currentImageState = ((Dictionary<string, object>)((Dictionary<string, object>)reflectedDictionary["Images"])["Main"]);


            SegmentDescriptor segAudioData =
                FindSegment(SegmentTypes.ST_AUDIODATA);
            if (segAudioData != null)
            {
                AudioDataSegment_Romulus audioSegment =
                    (AudioDataSegment_Romulus)segAudioData.SegmentObj;
                // Audio bytes go under Audio.wav in Images/Main, where
                // CopyGPBDataToIS2Segments_Romulus reads them back.
                currentImageState["Audio.wav"] = audioSegment.AudioWaveFileData;
            }

            SegmentDescriptor[] segments_TEXTDATA =
                 FindSegments(SegmentTypes.ST_TEXTDATA);

            if (null != segments_TEXTDATA)
            {
                foreach (SegmentDescriptor textDataSegDesp in segments_TEXTDATA)
                {
                    TextDataSegment_General textDataSeg =
                        (TextDataSegment_General)textDataSegDesp.SegmentObj;

                    if (null != textDataSeg)
                    {
                        //Annotations content update and (wholesale) content injection
                        if (0 == textDataSeg.Key.CompareTo("UserAnnotations"))
                        {
                            //Create the primary annotations trunk if it does not exist.
                            object v = null;
                            Dictionary<string, object> primaryAnnotationsDictionary = null;

                            string annotationsTrunkKey = ZipFileLoader.GetKeyFor("Annotations");

                            //Load the xml that came from segment encoding

                            XmlDocument xmlText = new XmlDocument();
                            try
                            {
                                xmlText.LoadXml(textDataSeg.Text);
                            }
                            catch
                            {
                                //Retry with HTML decoded text when the source is not well formed
                                string htmlDecodedText = System.Net.WebUtility.HtmlDecode(textDataSeg.Text);
                                xmlText.LoadXml(htmlDecodedText);
                            }

                            reflectedDictionary.TryGetValue(annotationsTrunkKey, out v);
                            if (null != v)
                                primaryAnnotationsDictionary = v as Dictionary<string, object>;
                            else
                            {
                                primaryAnnotationsDictionary = new Dictionary<string, object>();
                                reflectedDictionary.Add(annotationsTrunkKey, primaryAnnotationsDictionary);
                            }

                            if (null == primaryAnnotationsDictionary)
                                break;

                            primaryAnnotationsDictionary.TryGetValue("ImageAnnotations.xml", out v);
                            if (null != v)
                            {
                                primaryAnnotationsDictionary["ImageAnnotations.xml"] = xmlText;
                            }
                            else
                            {
                                Dictionary<string, XmlDocument> annotationsArray = new Dictionary<string, XmlDocument>();
                                primaryAnnotationsDictionary.Add("ImageAnnotations.xml", xmlText);
                            }

                            break;
                        }
                    }
                }
            }

            // The property pass matches the Nemesis one: a segment holding the whole document wins
            // and stops the scan, and otherwise entries are built lazily per matching legacy
            // property.
            if (null != segments_TEXTDATA)
            {
                XmlDocument propertiesList = null;

                //State->"PrivateProperties" -> propertiesList
                string propertyTrunkKey = ZipFileLoader.GetKeyFor("PrivateProperties");

                //There exists the possibility of a single segment updating the "propertyTrunkKey"
                foreach (SegmentDescriptor textDataSegDesp in segments_TEXTDATA)
                {
                    TextDataSegment_General textDataSeg = null;
                    {
                        if (SegmentTypes.ST_TEXTDATA == textDataSegDesp.SegmentType)
                            textDataSeg = (TextDataSegment_General)textDataSegDesp.SegmentObj;

                        if (null != textDataSeg)
                        {
                            // CompareTo is culture-sensitive and case-sensitive, so only a key
                            // spelled exactly like the PrivateProperties key loads as a whole
                            // document.
                            if (0 == textDataSeg.Key.CompareTo(propertyTrunkKey))
                            {
                                XmlDocument propertiesListIn = new XmlDocument();
                                propertiesListIn.InnerXml = textDataSeg.Text;
                                reflectedDictionary[propertyTrunkKey] = propertiesListIn;

                                break;
                            }

                            string propertyItemsRoot = "PrivateProperties";
                            string propertyNode = "PropertyNode";
                            string propertyKeyNode = "PropertyKeyNode";
                            string propertyValueNode = "PropertyValueNode";
                            string xmlSearchString = "/PrivateProperties/PropertyNode/PropertyKeyNode";

                            //Second - we check the guids an spec values
                            foreach (string pName in legacyIS2FilePropertiesList)
                            {
                                if (0 == string.Compare(IRImage_Implementation.PropertyNameStringToGuid(pName).ToString(), textDataSeg.Key, true)
                                    || 0 == string.Compare(pName, textDataSeg.Key, true))
                                {
                                    if (null == propertiesList)
                                    {
                                        //ADD PRIVATE PROPERTIES TO  REFLECTED STATE
                                        propertiesList = new XmlDocument();

                                        XmlNode newTopLevelChild;
                                        newTopLevelChild = propertiesList.CreateNode(XmlNodeType.Element, propertyItemsRoot, string.Empty/*Namespace*/);
                                        propertiesList.AppendChild(newTopLevelChild);

                                        reflectedDictionary[propertyTrunkKey] = propertiesList;
                                    }

                                    XmlNodeList selectedPropertyKeyNodes = propertiesList.SelectNodes(xmlSearchString);

                                    bool alreadyInList = false;
                                    foreach (XmlNode existingPropertyKeyNode in selectedPropertyKeyNodes)
                                    {
                                        if (0 == string.Compare(pName, existingPropertyKeyNode.InnerText, true))
                                        {
                                            alreadyInList = true;
                                            break;
                                        }
                                    }

                                    if (!alreadyInList)
                                    {
                                        XmlNodeList topLevelNodeList = propertiesList.SelectNodes("/PrivateProperties");

                                        if (1 == topLevelNodeList.Count)
                                        {
                                            XmlNode topLevelNode = topLevelNodeList[0];
                                            XmlNode newLevel0Child;
                                            newLevel0Child = propertiesList.CreateNode(XmlNodeType.Element, propertyNode, string.Empty/*Namespace*/);
                                            topLevelNode.AppendChild(newLevel0Child);

                                            XmlNode newLevel1KeyChild;
                                            newLevel1KeyChild = propertiesList.CreateNode(XmlNodeType.Element, propertyKeyNode, string.Empty/*Namespace*/);
                                            newLevel1KeyChild.InnerXml = pName;
                                            newLevel0Child.AppendChild(newLevel1KeyChild);
                                            XmlNode newLevel1ValueChild;
                                            newLevel1ValueChild = propertiesList.CreateNode(XmlNodeType.Element, propertyValueNode, string.Empty/*Namespace*/);
                                            SetMarkupOrText(newLevel1ValueChild, textDataSeg.Text);
                                            newLevel0Child.AppendChild(newLevel1ValueChild);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            return reflectedDictionary;
        }

        /// <summary>
        /// Romulus reverse copy. It handles markers, audio, annotations, properties and thumbnails
        /// like the Nemesis version, and also writes both temperature headers. It writes no
        /// isotherm text segment, and it uses SaveToTextSegment, which does not change a segment's
        /// family tag. It returns true when it reaches the end.
        /// </summary>
        private bool CopyGPBDataToIS2Segments_Romulus(Dictionary<string, object> dictionary)
        {
            //Write back GPB content into segments
            object entry = null;
            SegmentDescriptor imageMarkerInfoSegmentDesp =
                FindSegment(SegmentTypes.ST_IMAGEMARKERINFO);

            SegmentDescriptor imageInfoSegmentDesp =
                FindSegment(SegmentTypes.ST_IMAGEINFO);

            SegmentDescriptor simpleImageInfoSegmentDesp =
                FindSegment(SegmentTypes.ST_SIMPLEIMAGEINFO);

            Dictionary<string, object> imageData = null;
            THERMAL_IMAGE_INFO_DATA_VGPB imageInfoMetadata = null;

            ImageMarkerSegment_General imageMarkerInfo =
                (ImageMarkerSegment_General)imageMarkerInfoSegmentDesp.SegmentObj;

            //Update the representations with content from the state
            dictionary.TryGetValue(ZipFileLoader.GetKeyFor("Markers"), out entry);
            if (null != entry)
            {
                Dictionary<string, object> markerGroups = entry as Dictionary<string, object>;

                if (null != markerGroups)
                {
                    markerGroups.TryGetValue(ZipFileLoader.GetKeyFor("Standard"), out entry);

                    if (null != entry)
                    {
                        Dictionary<string, object> standardMarkers = entry as Dictionary<string, object>;

                        imageMarkerInfo.NextGenRepresentation.centerPoint =
                            standardMarkers[ZipFileLoader.GetKeyFor("Centerpoint")] as USER_DEFINED_MARKER_POINT;

                        imageMarkerInfo.NextGenRepresentation.centerBox =
                            standardMarkers[ZipFileLoader.GetKeyFor("Centerbox")] as USER_DEFINED_MARKER_RECTANGLE;

                        imageMarkerInfo.NextGenRepresentation.hotPoint =
                            standardMarkers[ZipFileLoader.GetKeyFor("Hotpoint")] as USER_DEFINED_MARKER_POINT;

                        imageMarkerInfo.NextGenRepresentation.coldPoint =
                            standardMarkers[ZipFileLoader.GetKeyFor("Coldpoint")] as USER_DEFINED_MARKER_POINT;
                    }

                    markerGroups.TryGetValue(ZipFileLoader.GetKeyFor("UserDefined"), out entry);

                    if (null != entry)
                    {
                        List<USER_DEFINED_MARKER_WRAPPER> existingList = imageMarkerInfo.NextGenRepresentation.userDefinedMarkers;

                        List<USER_DEFINED_MARKER_WRAPPER> markers = new List<USER_DEFINED_MARKER_WRAPPER>();

                        Dictionary<string, object> markerGroupsArray = entry as Dictionary<string, object>;

                        // Groups are flattened into one wrapper list exactly as in the Nemesis
                        // path. A value that matches no marker shape still yields an empty
                        // wrapper.
                        foreach (object groupValue in markerGroupsArray.Values)
                        {
                            foreach (object markerValue in (groupValue as Dictionary<string, object>).Values)
                            {
                                {
                                    USER_DEFINED_MARKER_WRAPPER wrapper =
                                        new USER_DEFINED_MARKER_WRAPPER();

                                    if (markerValue is USER_DEFINED_MARKER_POINT)
                                        wrapper.markerPoint = markerValue as USER_DEFINED_MARKER_POINT;
                                    else if (markerValue is USER_DEFINED_MARKER_POINT_LINE)
                                        wrapper.markerLine = markerValue as USER_DEFINED_MARKER_POINT_LINE;
                                    else if (markerValue is USER_DEFINED_MARKER_RECTANGLE)
                                        wrapper.markerRectangle = markerValue as USER_DEFINED_MARKER_RECTANGLE;
                                    else if (markerValue is USER_DEFINED_MARKER_POINT_ELLIPSE)
                                        wrapper.markerEllipse = markerValue as USER_DEFINED_MARKER_POINT_ELLIPSE;
                                    else if (markerValue is USER_DEFINED_MARKER_POINT_POLYGON)
                                        wrapper.markerPolygon = markerValue as USER_DEFINED_MARKER_POINT_POLYGON;

                                    markers.Add(wrapper);
                                }
                            }
                        }
                        // The segment's user marker list is cleared and refilled from the state,
                        // dropping markers that the state no longer holds.
                        imageMarkerInfo.NextGenRepresentation.userDefinedMarkers.Clear();
                        imageMarkerInfo.NextGenRepresentation.userDefinedMarkers.AddRange(markers);
                    }
                }
            }

            // Image entries come from Images/Main. Without IRImageInfo, imageInfoMetadata stays
            // null and the palette write-back is skipped.
            dictionary.TryGetValue("Images", out entry);
            if (null != entry)
            {
                ((Dictionary<string, object>)entry).TryGetValue("Main", out entry);

                if (null != entry)
                {
                    imageData = (Dictionary<string, object>)entry;

                    imageData.TryGetValue(ZipFileLoader.GetKeyFor("IRImageInfo"), out entry);
                    if (null != entry)
                    {
                        imageInfoMetadata = (THERMAL_IMAGE_INFO_DATA_VGPB)entry;
                    }

                    imageData.TryGetValue(ZipFileLoader.GetKeyFor("VLImageInfo.gpbenc"), out entry);
                    if (null != entry)
                    {
                        VL_IMAGE_METADATA_VGPB vlImageInfoMetadata = (VL_IMAGE_METADATA_VGPB)entry;
                        VLDataSegment_Romulus vlDataSegment =
                            (VLDataSegment_Romulus)(FindSegment(SegmentTypes.ST_VLDATA).SegmentObj);

                        vlDataSegment.UpdateNextGenRepresentation(vlImageInfoMetadata);
                    }

                    imageData.TryGetValue("IRData.Romulus", out entry);
                    if (null != entry)
                    {
                        // Only the header object is replaced. A missing
                        // ST_TEMPERATURE_DATA_ROMULUS segment makes the assignment throw, the
                        // catch swallows it, and the segment keeps its loaded header.
                        T_DATA_HEADER_V2 irDataMetadata = (T_DATA_HEADER_V2)entry;
                        try
                        {
                            ((TDataSegment_Romulus)(FindSegment(SegmentTypes.ST_TEMPERATURE_DATA_ROMULUS).SegmentObj)).NextGenRepresentation = (T_DATA_HEADER_V2)irDataMetadata;
                        }
                        catch { }
                    }

                    // The original header goes to the ST_TEMPERATURE_DATA_ROMULUS_ORIGINAL segment
                    // through a TDataSegment_Romulus cast. If the lookup or the cast fails, the
                    // catch leaves that segment as loaded.
                    imageData.TryGetValue("IRData.Romulus.Original", out entry);
                    if (null != entry)
                    {
                        try
                        {
                            T_DATA_HEADER_V2 irDataMetadata = (T_DATA_HEADER_V2)entry;
                            ((TDataSegment_Romulus)(FindSegment(SegmentTypes.ST_TEMPERATURE_DATA_ROMULUS_ORIGINAL).SegmentObj)).NextGenRepresentation = (T_DATA_HEADER_V2)irDataMetadata;
                        }
                        catch { }
                    }

                    if (imageData.ContainsKey("Audio.wav"))
                    {
                        AudioDataSegment_Romulus audioSegment = null;
                        SegmentDescriptor segAudioData =
                            FindSegment(SegmentTypes.ST_AUDIODATA);

                        if (null == segAudioData)
                        {
                            ErrorCodes error = ErrorCodes.LIB_NO_ERR;

                            segAudioData =
                                SegmentDescriptor.New(
                                    (uint)SegmentTypes.ST_AUDIODATA,
                                    0,
                                    0);

                            _segmentDescriptors.Add(segAudioData);

                            DataSegment ds =
                                AllocateSegment(
                                    SegmentTypes.ST_AUDIODATA,
                                    ref error
                                );

                            segAudioData.SegmentObj = ds;
                            audioSegment = (AudioDataSegment_Romulus)segAudioData.SegmentObj;
                        }
                        else
                        {
                            audioSegment =
                                (AudioDataSegment_Romulus)segAudioData.SegmentObj;
                        }

                        if (null != audioSegment)
                        {
                            // The cast expects byte[]; any other value under Audio.wav throws
                            // InvalidCastException and ends the copy.
                            audioSegment.AudioWaveFileData = (byte[])imageData["Audio.wav"];
                        }
                    }
                }

                SegmentDescriptor imagePaletteSegment =
                        FindSegment(SegmentTypes.ST_PALETTEDATA);


                // As in the Nemesis path, the simple image info representation is assigned even
                // when imageInfoMetadata is null.
                if (null != simpleImageInfoSegmentDesp)
                {
                    ((ImageInfoDataSegment_Romulus)simpleImageInfoSegmentDesp.SegmentObj).NextGenRepresentation = imageInfoMetadata;
                }

                if (null != imageInfoMetadata)
                {
                    PaletteDataSegment_Romulus palSeg =
                        (PaletteDataSegment_Romulus)imagePaletteSegment.SegmentObj;

                    IR_PALETTE_DATA_VGPB palette = imageInfoMetadata.irPaletteSetup;

                    // Only the palette segment is updated from the metadata; any isotherm values
                    // inside the palette object reach the file only through this segment.
                    palSeg.NextGenRepresentation = palette;                   
                }
            }

            #region Annotations
            {
                entry = null;
                Dictionary<string, object> annotationSubDictionary = null;
                string annotationsTrunkKey = ZipFileLoader.GetKeyFor("Annotations");

                XmlDocument userAnnotations = null;
                if (dictionary.TryGetValue(annotationsTrunkKey, out entry))
                {
                    {
                        annotationSubDictionary = entry as Dictionary<string, object>;

                        annotationSubDictionary.TryGetValue("ImageAnnotations.xml", out entry);
                        if (null != entry)
                        {
                            userAnnotations = annotationSubDictionary["ImageAnnotations.xml"] as XmlDocument;
                            if (null != userAnnotations)
                            {
                                SegmentDescriptor[] segments_TEXTDATA =
                                     FindSegments(SegmentTypes.ST_TEXTDATA);

                                bool processed = false;
                                TextDataSegment_General textDataSeg = null;
                                foreach (SegmentDescriptor textDataSegDesp in segments_TEXTDATA)
                                {
                                    textDataSeg = (TextDataSegment_General)textDataSegDesp.SegmentObj;

                                    if (null != textDataSeg)
                                    {
                                        if (0 == string.Compare("UserAnnotations", textDataSeg.Key, true))
                                        {
                                            // The existing UserAnnotations segment, matched
                                            // ignoring case, is updated; when none exists, the
                                            // call below appends a new text segment.
                                            SaveToTextSegment(textDataSeg, "UserAnnotations", userAnnotations.InnerXml);
                                            processed = true;
                                            break;
                                        }
                                    }
                                }

                                if (!processed)
                                {
                                    SaveToTextSegment(null, "UserAnnotations", userAnnotations.InnerXml);
                                }
                            }
                        }
                    }
                }

                entry = null;
                if (dictionary.TryGetValue(ZipFileLoader.GetKeyFor("PrivateProperties"), out entry))
                {
                    XmlDocument propertiesList = (XmlDocument)entry;
                    if (null != propertiesList)
                    {
                        //Save back the property list (if modified), then the individual components
                        SegmentDescriptor[] segments_TEXTDATA =
                             FindSegments(SegmentTypes.ST_TEXTDATA);

                        bool processed = false;

                        //First, We Save the propertiesList back
                        TextDataSegment_General textDataSeg = null;

                        // If no segment carries the PrivateProperties key, textDataSeg ends as the
                        // last segment visited. processed stays false, so null is passed and a new
                        // segment is created.
                        foreach (SegmentDescriptor textDataSegDesp in segments_TEXTDATA)
                        {
                            textDataSeg = (TextDataSegment_General)textDataSegDesp.SegmentObj;

                            if (null != textDataSeg)
                            {
                                if (0 == string.Compare(ZipFileLoader.GetKeyFor("PrivateProperties"), textDataSeg.Key, true))
                                {
                                    processed = true;
                                    break;
                                }
                            }
                        }

                        if (processed)
                        {
                            SaveToTextSegment(textDataSeg, ZipFileLoader.GetKeyFor("PrivateProperties"), propertiesList.InnerXml);
                        }
                        else
                        {
                            SaveToTextSegment(null, ZipFileLoader.GetKeyFor("PrivateProperties"), propertiesList.InnerXml);
                        }

                        //Second - we check the guids an spec values
                        string xmlSearchString = "/PrivateProperties/PropertyNode/PropertyKeyNode";
                        XmlNodeList selectedPropertyKeyNodes = propertiesList.SelectNodes(xmlSearchString);
                        // Each property node whose key text matches a legacy property's GUID
                        // string, ignoring case, has its value's inner XML written to the segment
                        // named by the plain property name.
                        foreach (XmlNode existingPropertyKeyNode in selectedPropertyKeyNodes)
                        {
                            foreach (string pName in legacyIS2FilePropertiesList)
                            {
                                if (0 == string.Compare(IRImage_Implementation.PropertyNameStringToGuid(pName).ToString(), existingPropertyKeyNode.InnerText, true))
                                {
                                    //Next up, we take the target to be the value node's contents
                                    string newPropertyString =
                                        (existingPropertyKeyNode.ParentNode.SelectSingleNode("./PropertyValueNode")).InnerXml;

                                    string name = pName;

                                    if (null != segments_TEXTDATA)
                                    {
                                        textDataSeg = null;
                                        // textDataSeg is reset after each non-match, so it is null
                                        // when no key equals the name exactly, and
                                        // SaveToTextSegment appends a new segment.
                                        foreach (SegmentDescriptor textDataSegDesp in segments_TEXTDATA)
                                        {
                                            if (SegmentTypes.ST_TEXTDATA == textDataSegDesp.SegmentType)
                                                textDataSeg = (TextDataSegment_General)textDataSegDesp.SegmentObj;

                                            if (null != textDataSeg)
                                            {
                                                if (0 == textDataSeg.Key.CompareTo(name))
                                                {
                                                    break;
                                                }
                                                textDataSeg = null;

                                            }
                                        }

                                        SaveToTextSegment(textDataSeg, name, newPropertyString);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region Thumbnails

            // Thumbnail handling matches the Nemesis version: only the image whose size-encoded
            // name matches the segment's size is copied in.
            if (dictionary.TryGetValue(ZipFileLoader.GetKeyFor("Thumbnails"), out entry))
            {
                ThumbnailDataSegment_Romulus thumb = null;
                SegmentDescriptor segThumb =
                    FindSegment(SegmentTypes.ST_THUMBNAILIMAGE);

                if (null == segThumb)
                {
                    ErrorCodes error = ErrorCodes.LIB_NO_ERR;

                    segThumb =
                        SegmentDescriptor.New(
                            (uint)SegmentTypes.ST_THUMBNAILIMAGE,
                            0,
                            0);

                    _segmentDescriptors.Add(segThumb);

                    DataSegment ds =
                        AllocateSegment(
                            SegmentTypes.ST_THUMBNAILIMAGE,
                            ref error
                        );

                    segThumb.SegmentObj = ds;
                    thumb = (ThumbnailDataSegment_Romulus)segThumb.SegmentObj;
                    // A newly created thumbnail segment is initialized for ROMULUS before its Size
                    // is used to build the lookup name below.
                    thumb.Init(-1, TI_FAMILY.ROMULUS); // will set from Image if Image available
                }
                else
                {
                    thumb = (ThumbnailDataSegment_Romulus)segThumb.SegmentObj;
                }

                if (null != thumb)
                {
                    string thumbDesc = StringUtilities.EncodingSizeIntoFilename(thumb.Size, ".jpg");

                    Dictionary<string, object> images = (Dictionary<string, object>)entry;

                    foreach (string key in images.Keys)
                    {
                        if (0 == String.Compare(key, thumbDesc, true))
                        {
                            Bitmap image = (Bitmap)images[key];
                            thumb.PayloadImage = image;
                            break;
                        }
                    }
                }
            }
            #endregion

            return true;
        }
        #endregion

        #region Save to Persistency Layer

        /// <summary>
        /// Same as SaveToTextSegment_Nemesis except that no family tag is set. A new segment keeps
        /// whatever its constructor gave it, and an existing one keeps its current tag.
        /// </summary>
        private TextDataSegment_General SaveToTextSegment(TextDataSegment_General txtSeg, string key, string value)
        {
            if (null == txtSeg)
            {
                SegmentDescriptor segDesp =
                    SegmentDescriptor.New(
                        (uint)SegmentTypes.ST_TEXTDATA,
                        0,
                        0);

                _segmentDescriptors.Add(segDesp);

                ErrorCodes error = ErrorCodes.LIB_NO_ERR;
                DataSegment ds =
                    AllocateSegment(
                        SegmentTypes.ST_TEXTDATA,
                        ref error
                    );

                segDesp.SegmentObj = ds;
                txtSeg = ds as TextDataSegment_General;
            }

            if (null != txtSeg)
            {
                txtSeg.Key = key;
                txtSeg.Text = value;
            }

            return txtSeg;
        }
        #endregion

        #endregion

        #region Static serialization methods - [methods starting with _ are presently used only for individual tests.  the working class should repeat their implementation inline.  convention identified only AFTER the fact]

        /// <summary>
        /// Attaches a newly allocated segment to the descriptor, or null when allocation produced
        /// nothing or reported an error, and returns that error code. littleEndianSerialization is
        /// not used; byte order comes into play later, when LoadSegment passes the reader's byte
        /// order.
        /// </summary>
        static private ErrorCodes AllocateSegmentForDescriptor(IS2V2FileLoader loader, SegmentDescriptor descriptor, bool littleEndianSerialization)
        {
            ErrorCodes err = ErrorCodes.LIB_NO_ERR;

            DataSegment ds = loader.AllocateSegment(descriptor.SegmentType, ref err);
            if (null != ds && ErrorCodes.LIB_NO_ERR == err)
            {
                descriptor.SegmentObj = ds;
            }
            else
            {
                descriptor.SegmentObj = null;
            }

            return err;
        }

        /// <summary>
        /// Maps a segment type and DetectedTIDeviceFamily to a DataSegment class. error must come
        /// in as LIB_NO_ERR; any other incoming value makes the method return null even after
        /// allocating. ST_NONE and ST_PADDING set LIB_ERR_INVALID_DATA. A type with no class for
        /// the current family, such as ST_PDATA under ROMULUS, returns null without an error. Types
        /// missing from the switch get an UnrecognizedDataSegment.
        /// </summary>
        public DataSegment AllocateSegment(SegmentTypes st, ref ErrorCodes error)
        {
            bool allocateUnrecognized = false;
            DataSegment ds = null;
            TI_FAMILY family = DetectedTIDeviceFamily;
            switch (st)
            {
                case SegmentTypes.ST_NONE:
                case SegmentTypes.ST_PADDING:
                    error = ErrorCodes.LIB_ERR_INVALID_DATA;
                    break;

                case SegmentTypes.ST_CAMERAINFO:
                case SegmentTypes.ST_CAMERAINFO_GLADIATOR:
                    allocateUnrecognized = true;
                    // Camera info falls back to UnrecognizedDataSegment for families other than
                    // ROMULUS and NEMESIS, so a segment object is still produced for those files.
                    if (TI_FAMILY.ROMULUS == family)
                        ds = new CameraInfoDataSegment_Romulus();
                    else if (TI_FAMILY.NEMESIS == family)
                        ds = new CameraInfoDataSegment_Nemesis();
                    else
                        ds = new UnrecognizedDataSegment((uint)st);
                    break;

                case SegmentTypes.ST_FWCS:
                    allocateUnrecognized = true;
                    if (TI_FAMILY.ROMULUS == family)
                        ds = new FWCSDataSegment_Romulus();
                    else
                        ds = new UnrecognizedDataSegment((uint)st);
                    break;

                case SegmentTypes.ST_PDATA:
                    if (TI_FAMILY.NEMESIS == family)
                    {
                        allocateUnrecognized = true;
                        ds = new PDataSegment_Nemesis();
                    }
                    break;

                case SegmentTypes.ST_VLDATA:
                    if (TI_FAMILY.ROMULUS == family)
                    {
                        allocateUnrecognized = true;
                        ds = new VLDataSegment_Romulus();
                    }
                    else if (TI_FAMILY.NEMESIS == family)
                    {
                        allocateUnrecognized = true;
                        ds = new VLDataSegment_Nemesis();
                    }
                    break;

                case SegmentTypes.ST_VLDATA_REFERENCE_IMAGE:
                    if (TI_FAMILY.ROMULUS == family)
                    {
                        allocateUnrecognized = true;
                        ds = new VLReferenceImageDataSegment_Romulus();
                    }
                    break;

                case SegmentTypes.ST_PALETTEDATA:
                    if (TI_FAMILY.ROMULUS == family)
                    {
                        allocateUnrecognized = true;
                        ds = new PaletteDataSegment_Romulus();
                    }
                    else if (TI_FAMILY.NEMESIS == family)
                    {
                        allocateUnrecognized = true;
                        ds = new PaletteDataSegment_Nemesis();
                    }
                    break;

                case SegmentTypes.ST_THUMBNAILIMAGE:
                    if (TI_FAMILY.ROMULUS == family)
                    {
                        allocateUnrecognized = true;
                        ds = new ThumbnailDataSegment_Romulus();
                    }
                    else if (TI_FAMILY.NEMESIS == family)
                    {
                        allocateUnrecognized = true;
                        ds = new ThumbnailDataSegment_Nemesis();
                    }
                    break;

                case SegmentTypes.ST_IMAGEINFO:
                    // ST_IMAGEINFO is allocated for any family whose enum value is at most
                    // ROMULUS's, compared by the enum's numeric order.
                    if (family <= TI_FAMILY.ROMULUS)
                    {
                        allocateUnrecognized = true;
                        ds = new IRImageInfoDataSegment_General();
                    }
                    break;

                case SegmentTypes.ST_SIMPLEIMAGEINFO:
                    if (TI_FAMILY.ROMULUS == family)
                    {
                        allocateUnrecognized = true;
                        ds = new ImageInfoDataSegment_Romulus();
                    }
                    else if (TI_FAMILY.NEMESIS == family)
                    {
                        allocateUnrecognized = true;
                        ds = new ImageInfoDataSegment_Nemesis();
                    }
                    break;

                case SegmentTypes.ST_TEXTDATA:
                    allocateUnrecognized = true;
                    ds = new TextDataSegment_General();
                    break;

                case SegmentTypes.ST_AUDIODATA:
                    if (TI_FAMILY.ROMULUS == family)
                    {
                        allocateUnrecognized = true;
                        ds = new AudioDataSegment_Romulus();
                    }
                    else if (TI_FAMILY.NEMESIS == family)
                    {
                        allocateUnrecognized = true;
                        ds = new AudioDataSegment_Nemesis();
                    }
                    break;

                case SegmentTypes.ST_CALIBRATION_DATA:
                    if (TI_FAMILY.ROMULUS == family)
                    {
                        allocateUnrecognized = true;
                        ds = new CalDataSegment_Romulus();
                    }
                    else if (TI_FAMILY.NEMESIS == family)
                    {
                        allocateUnrecognized = true;
                        ds = new CalDataSegment_Nemesis();
                    }
                    break;

                case SegmentTypes.ST_IMAGEMARKERINFO:
                    if (TI_FAMILY.ROMULUS == family || TI_FAMILY.NEMESIS == family)
                    {
                        allocateUnrecognized = true;
                        ds = new ImageMarkerSegment_General();
                    }
                    break;

                // Temperature segments and the two radiometric annotation types are allocated
                // regardless of family.
                case SegmentTypes.ST_TEMPERATURE_DATA_ROMULUS:
                    allocateUnrecognized = true;
                    ds = new TDataSegment_Romulus();
                    break;

                case SegmentTypes.ST_TEMPERATURE_DATA_ROMULUS_ORIGINAL:
                    allocateUnrecognized = true;
                    ds = new TDataSegment_Original_Romulus();
                    break;

                case SegmentTypes.ST_RADIOMETRICANNOTATION_PALETTE:
                    allocateUnrecognized = true;
                    ds = new ImagePaletteScale_General();
                    break;

                case SegmentTypes.ST_RADIOMETRICANNOTATION_ISOTHERM:
                    allocateUnrecognized = true;
                    ds = new ImageIsothermScale_General();
                    break;

                default:
                    allocateUnrecognized = true;
                    ds = new UnrecognizedDataSegment((uint)st);
                    break;
            }
            // An error set inside the switch discards the object and returns null. A branch that
            // marked allocation as expected but produced no object reports
            // LIB_ERR_NOT_ENOUGH_MEMORY.
            if (ErrorCodes.LIB_NO_ERR != error) { return null; }
            if (allocateUnrecognized && null == ds)
            {
                error = ErrorCodes.LIB_ERR_NOT_ENOUGH_MEMORY;
            }
            return ds;
        }
        #endregion

        #region Serialization classes and routines
        /// <summary>
        /// Byte order of the loaded file, read from the header; it throws NullReferenceException
        /// while _header is null.
        /// </summary>
        protected bool LittleEndian { get { return _header.LittleEndianEncoding; } }

        /// <summary>
        /// Derives the family from the header's CameraFamily and byte order, in this order. A
        /// big-endian header with a family at or above NEMESIS returns the raw family. A family
        /// below NEMESIS gives NEMESIS when little-endian and ORION when big-endian. The ROMULUS
        /// and DAVINCI tests are reached only by little-endian headers whose family is not below
        /// NEMESIS; anything left is INVALID.
        /// </summary>
        public virtual TI_FAMILY DetectedTIDeviceFamily
        {
            get
            {
                if (!_header.LittleEndianEncoding && _header.CameraFamily >= (uint)TI_FAMILY.NEMESIS)
                {
                    return (TI_FAMILY)_header.CameraFamily;
                }

                if (_header.CameraFamily < (uint)TI_FAMILY.NEMESIS && _header.LittleEndianEncoding)
                {
                    return TI_FAMILY.NEMESIS;
                }
                if (_header.CameraFamily < (uint)TI_FAMILY.NEMESIS && !_header.LittleEndianEncoding)
                {
                    return TI_FAMILY.ORION;
                }
                if ((uint)TI_FAMILY.ROMULUS == _header.CameraFamily && _header.LittleEndianEncoding)
                {
                    return TI_FAMILY.ROMULUS;
                }
                if ((uint)TI_FAMILY.DAVINCI == _header.CameraFamily && _header.LittleEndianEncoding)
                {
                    return TI_FAMILY.DAVINCI;
                }

                return TI_FAMILY.INVALID;

            }
        }

        //Falls back to the confirmed camera family when the
        //detected family is below Nemesis
        private TI_FAMILY ConfirmedTIDeviceFamily
        {
            get
            {
                TI_FAMILY deviceFamily = DetectedTIDeviceFamily;

                if (deviceFamily < TI_FAMILY.NEMESIS)
                    return (TI_FAMILY)_confirmedCameraFamily;

                return deviceFamily;
            }
            // The setter stores a value only while the current confirmed family orders at or below
            // ROMULUS; above that, assignments are ignored.
            set
            {
                TI_FAMILY confCamFam = ConfirmedTIDeviceFamily;
                if (confCamFam <= TI_FAMILY.ROMULUS)
                    _confirmedCameraFamily = (int)value;
            }
        }

        private List<SegmentDescriptor> LoadStructure(BinaryReader reader, ref bool littleEndianEncoding,
            ref ushort magicNumber, ref ushort fileVersion, ref int cameraFamily, ref byte[] is2FileSignature, ref byte[] irImageSignature, ref ErrorCodes err)
        {
            return null;
        }

        /// <summary>
        /// Seeks to fileOffset when the stream allows it, reads exactly inFileSize bytes, and lets
        /// the segment parse them with the detected family and the reader's byte order. On success
        /// err is reset to LIB_NO_ERR and the segment's reported size is returned. reloadFlag is
        /// not used.
        /// </summary>
        private int LoadSegment(Selmetra.Thermography.IRAccess.Utilities.EndianBinaryReader reader, DataSegment dataSegment, bool reloadFlag, int fileOffset, int inFileSize,
            ref ErrorCodes err)
        {
            // The seek is skipped when the reader is already at the offset, so segments stored
            // back to back are read without repositioning.
            if (reader.BaseStream.Position != fileOffset && reader.BaseStream.CanSeek)
                reader.BaseStream.Seek(fileOffset, SeekOrigin.Begin);

            byte[] segmentData = reader.ReadBytes(inFileSize);

            if (segmentData.Length < 0)
                return -1;
            // ReadBytes returns fewer bytes at end of stream instead of throwing. For example, a
            // descriptor claiming 4096 bytes where only 1000 remain yields 1000 bytes, sets
            // LIB_ERR_INVALID_DATA and returns -1.
            if (segmentData.Length != inFileSize)
            {
                err = ErrorCodes.LIB_ERR_INVALID_DATA;
                return -1;
            }

            int loadSize = dataSegment.Load(segmentData, DetectedTIDeviceFamily, reader.LittleEndian, ref err);
            if (loadSize < 0)
                return -1;

            err = ErrorCodes.LIB_NO_ERR;
            return loadSize;
        }

        /// <summary>
        /// Allocates and loads descriptors strictly in list order. An empty list returns
        /// LIB_ERR_INVALID_PARAMETER before anything is touched. The loop stops at the first
        /// descriptor whose allocation produced no object or whose load returned a negative size.
        /// The returned code is the last err written.
        /// </summary>
        private ErrorCodes LoadSegments(Selmetra.Thermography.IRAccess.Utilities.EndianBinaryReader reader)
        {
            ErrorCodes err = ErrorCodes.LIB_NO_ERR;
            DataSegment seg = null;

            int loadCount;
            int descriptorsCount = _segmentDescriptors.Count;
            if (descriptorsCount <= 0)
            {
                err = ErrorCodes.LIB_ERR_INVALID_PARAMETER;
                return err;
            }

            for (int iter = 0; iter < descriptorsCount; ++iter)
            {
                SegmentDescriptor descriptor = (SegmentDescriptor)_segmentDescriptors[iter];

                // err is overwritten by each allocation and each load, so an error from an earlier
                // descriptor is lost once a later one succeeds.
                err = AllocateSegmentForDescriptor(this, descriptor, LittleEndian);

                // Descriptors flagged IsUnrecognized still get an allocated object but skip the
                // load, and they never stop the loop.
                if (!descriptor.IsUnrecognized)
                {
                    seg = descriptor.SegmentObj;
                    if (null == seg)
                        break;

                    loadCount = 0;
                    try
                    {
                        // An exception from the load is caught with loadCount still 0, so the loop
                        // continues to the next descriptor rather than stopping.
                        loadCount = LoadSegment(reader, seg, false, descriptor.FileOffset, descriptor.FileSize, ref err);
                    }
                    catch
                    {
                    }

                    if (loadCount < 0)
                        break;
                }
            }
            return err;
        }

        private static int SaveSegment(Selmetra.Thermography.IRAccess.Utilities.EndianBinaryWriter dstWriter, int dstOffset, SegmentDescriptor descriptor, ref ErrorCodes err)
        {
            return -1;
        }

        /// <summary>
        /// Lays segments out after the in-memory segment table. n starts at the table length and
        /// grows by each segment's written size k, while j counts the table entries filled.
        /// Descriptors that are null, InMemoryOnly or whose segment is not Initialized are skipped
        /// without a table entry. lossOfOriginalFile is only reset to false here.
        /// </summary>
        private ErrorCodes SaveSegments(EndianBinaryWriter dstWriter,
            List<SegmentDescriptor> descriptors, Guid originalGuid, ushort magicNumber,
            ushort fileVersion, bool saveDataInLittleEndianFormat, int cameraFamily,
            byte[] is2FileSignature, byte[] irImageSignature, ref bool lossOfOriginalFile)
        {
            ErrorCodes err = ErrorCodes.LIB_NO_ERR;

            int i, k, n, m, j;
            int segmentsForSave = 0;
            SegmentDescriptor desc = null;

            lossOfOriginalFile = false;

            m = descriptors.Count;

            // The table is built first so its length fixes where the first segment's data starts;
            // each segment's size is then recorded into it as segments are written.
            byte[] segTable = CreateInMemorySegmentTable(descriptors, magicNumber, fileVersion, cameraFamily, dstWriter.LittleEndian, ref segmentsForSave, is2FileSignature, irImageSignature, ref err);
            if (null != segTable && 0 < segmentsForSave)
            {
                n = segTable.Length;

                j = 0;

                for (i = 0; i < m; ++i)
                {
                    desc = descriptors[i];
                    // Skipped descriptors take no table slot, so j advances only for segments that
                    // were actually written.
                    if (null == desc || desc.InMemoryOnly)
                    {
                        continue;
                    }

                    if (!desc.SegmentObj.Initialized)
                    {
                        continue;
                    }

                    k = SaveSegment(dstWriter, n, desc, ref err);
                    if (0 > k)
                    {
                        break;
                    }

                    // Overflow guard: if n + k wraps around, it is caught here. For example, n =
                    // 2,147,483,000 and k = 1,000 exceed Int32.MaxValue, wrap to a negative sum,
                    // and set LIB_ERR_INVALID_DATA.
                    if (n + k < 0 || n + k < n)
                    {
                        err = ErrorCodes.LIB_ERR_INVALID_DATA;
                        break;
                    }

                    // The entry at index j records the segment type and its written size k, using
                    // the file version and byte order of the writer.
                    err = UpdateSegmentTableEntry(segTable, j, desc.SegmentType, k, fileVersion, dstWriter.LittleEndian);
                    if (ErrorCodes.LIB_NO_ERR != err)
                    {
                        break;
                    }

                    ++j;

                    n += k;
                }

                if (ErrorCodes.LIB_NO_ERR == err)
                {
                    if (j >= segmentsForSave)
                    {
                        err = ErrorCodes.LIB_ERR_INVALID_STATE;
                    }
                    else
                    {
                        dstWriter.Write(segTable);
                    }
                }
            }

            return err;
        }

        #region PICT to C# Bridge

        /// <summary>
        /// Wraps the bytes in a reader whose byte order follows the given family: little-endian for
        /// NEMESIS and ROMULUS, and big-endian for every other value, including DAVINCI and
        /// INVALID.
        /// </summary>
        public static EndianBinaryReader GetReaderForData(byte[] data, TI_FAMILY cameraFamily)
        {
            EndianBinaryReader result = new EndianBinaryReader(data);
            switch (cameraFamily)
            {
                case TI_FAMILY.NEMESIS:
                case TI_FAMILY.ROMULUS:
                    result.LittleEndian = true;
                    break;

                default:
                    result.BigEndian = true;
                    break;
            }

            return result;
        }

        private DataSegment CreateSegment(SegmentTypes st, ref ErrorCodes err)
        {
            DataSegment result = null;

            SegmentDescriptor sd
                = SegmentDescriptor.New((uint)st, 0, 0);
            if (null == sd)
            {
                err = ErrorCodes.LIB_ERR_NOT_ENOUGH_MEMORY;
                return result;
            }

            err = AllocateSegmentForDescriptor(this, sd, LittleEndian);
            if (ErrorCodes.LIB_NO_ERR != err)
            {
                return result;
            }

            _segmentDescriptors.Add(sd);

            return result;
        }

        /// <summary>
        /// Removes the first descriptor whose SegmentObj equals segment and returns right away, so
        /// the foreach never advances over the list it just changed. It returns
        /// LIB_ERR_INVALID_DATA when no descriptor matches.
        /// </summary>
        private ErrorCodes DeleteSegment(DataSegment segment)
        {
            foreach (SegmentDescriptor s in _segmentDescriptors)
            {
                if (s.SegmentObj.Equals(segment))
                {
                    _segmentDescriptors.Remove(s);
                    return ErrorCodes.LIB_NO_ERR;
                }
            }

            return ErrorCodes.LIB_ERR_INVALID_DATA;
        }

        private ErrorCodes ExcludeSegment(DataSegment segment)
        {
            return ErrorCodes.ERROR_NOT_IMPLEMENTED;
        }

        private static int GetSegmentTableSize(int fileVersion, ushort numSegments)
        {
            return -1;
        }

        private static int GetSegmentTableEntrySize(int fileVersion)
        {
            return -1;
        }

        private static uint GetFileHeaderSize(int fileVersion)
        {
            return uint.MaxValue;
        }

        private static uint GetSegmentTableOffset(int fileVersion)
        {
            return uint.MaxValue;
        }

        private static byte[] CreateInMemorySegmentTable(List<SegmentDescriptor> descriptors,
            ushort magicNumber, ushort fileVersion, int cameraFamily, bool _littleEndian,
            ref int segmentsForSave, byte[] is2FileSignature, byte[] irImageSignature, ref ErrorCodes err)
        {
            return null;
        }

        private static ErrorCodes UpdateSegmentTableEntry(byte[] segmentTableAndFixedHeader, int entryIdx, SegmentTypes st, int segmentFileSize,
            ushort fileVersion, bool _littleEndian)
        {
            return ErrorCodes.ERROR_NOT_IMPLEMENTED;
        }
        #endregion
        #endregion
    }

}
