/*
 * Reads and writes thermal recordings held in Matroska containers (.mkv or .is3), turning them
 * into a nested, string-keyed state dictionary and back. Deserialize checks the file, then Load
 * opens it with a VideoReader, sorts its tracks by codec ID, decodes the protobuf attachment
 * package (falling back to an older layout), and files each part under the key constants below.
 * Serialize goes the other way: GatherSelmetraIS3Attachment rebuilds one package from those same
 * keys, and SaveToMatroska writes it into a copy of the original file. CopyStateInfo deep-copies
 * such a state for SaveAsRAMFile.
 */
using System.Collections.Generic;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Runtime.Serialization;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using ProtoBuf;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess
{
    /// <summary>
    /// The class has no instance fields. Reading and writing agree only through the key constants
    /// below, so a key renamed or moved to another nesting level on one side stops matching on the
    /// other.
    /// </summary>
    public class MatroskaFileLoader : NGFileLoaderInterface
    {
        public const String ImageProperties_json = "ImageProperties.json";
        /// <summary>
        /// Top-level key for the container's raw attachments, as returned by the VideoReader.
        /// SaveToMatroska needs this entry to find the MeasureTempSet attachment, and it throws if
        /// the entry is missing.
        /// </summary>
        public const String SelmetraAttachmentsList = "AttachmentsList";
        /// <summary>
        /// Load compares this name and the next one case-insensitively. It tries the current
        /// protobuf layout first under either name, so either name may hold either layout.
        /// </summary>
        public const String SelmetraAttachments_gpbenc = "SelmetraAttachments.gpbenc";
        /// <summary>
        /// SaveToMatroska writes the package under this name whenever the MeasureTempSet attachment
        /// is present, even though the bytes it writes are in the current layout.
        /// </summary>
        public const String SelmetraAttachments_old_gpbenc = "SELMETRA_ATTACHMENTS_GPB_OLD";
        /// <summary>
        /// This blob is never decoded here. SaveToMatroska copies it back byte for byte as a second
        /// attachment.
        /// </summary>
        public const String GuideIS3Attachment_gpbenc = "MeasureTempSet.gpbenc";
        public const String PrivateProperties_Xml = "PrivateProperties.xml";

        /// <summary>
        /// Maps to a dictionary whose ImageAnnotations_Xml entry is an XmlDocument. Load creates
        /// the key only when the package carries annotation text.
        /// </summary>
        public const String Annotations = "Annotations";
        public const String CalibrationData_gpbenc = "CalibrationData.gpbenc";
        public const String CameraInfo_gpbenc = "CameraInfo.gpbenc";
        public const String FWCS_gpbenc = "FWCS.gpbenc";
        public const String IRImageInfo_gpbenc = "IRImageInfo.gpbenc";
        public const String Markers_gpbenc = "Markers.gpbenc";
        /// <summary>
        /// Markers maps to Standard and UserDefined. Standard is keyed by the *_gpbenc names below
        /// and holds the bare point or rectangle. UserDefined holds one dictionary per shape group.
        /// </summary>
        public const String Markers = "Markers";
        public const String Standard = "Standard";
        public const String Centerpoint_gpbenc = "Centerpoint.gpbenc";
        public const String Centerbox_gpbenc = "Centerbox.gpbenc";
        public const String Hotpoint_gpbenc = "Hotpoint.gpbenc";
        public const String Coldpoint_gpbenc = "Coldpoint.gpbenc";

        /// <summary>
        /// Load adds a group key only when that group has at least one marker, so readers must not
        /// assume all five groups exist.
        /// </summary>
        public const String UserDefined = "UserDefined";
        public const String PointsGroup = "Points";
        public const String LinesGroup = "Lines";
        public const String RectanglesGroup = "Rectangles";
        public const String EllipsesGroup = "Ellipses";
        public const String PolygonsGroup = "Polygons";

        public const String Palette_gpbenc = "Palette.gpbenc";
        public const String FrameData = "FrameData";

        public const String VLImageInfo_gpbenc = "VLImageInfo.gpbenc";
        public const String TempData_gpbenc = "TempData.gpbenc";
        public const String IRPhotoNotes_gpbenc = "IRPhotoNotes.gpbenc";
        public const String PhotoNotes = "PhotoNotes"; // NOTE: maps to a directory
        public const String Thumbnails_gpbenc = "Thumbnails.gpbenc";
        public const String Thumbnails = "Thumbnails"; // NOTE: maps to a directory
        /// <summary>
        /// MovieFrameData maps to a dictionary with a single FrameMap entry, which is a
        /// FrameMapEntry[] or null.
        /// </summary>
        public const String MovieFrameData = "MovieFrameData";
        public const String FrameMap = "FrameMap";
        public const String FrameIRData = "FrameIRData";
        /// <summary>
        /// Images maps to Main, which holds the IR and visible-light image info objects. Load
        /// creates both levels before it reads the file.
        /// </summary>
        public const String Images = "Images";
        public const String Main = "Main";
        public const String IR_data = "IR.data";
        public const String IRFrames_data = "IRFrames.data";
        public const String ImageAnnotations_Xml = "ImageAnnotations.xml";
        /// <summary>
        /// TrackNumbers holds the four keys that follow, each a one-element int[] with the track
        /// number or null.
        /// </summary>
        public const String TrackNumbers = "TrackNumbers";
        public const String VLTrackNumber = "VLTrackNumber";
        public const String AudioTrackNumber = "AudioTrackNumber";
        public const String IRTrackNumber = "IRTrackNumber";
        public const String PeripheralTrackNumber = "PeripheralTrackNumber";
        public const String GuideCalDataBLOBName = "CalTempDataRex.gpbenc";
        /// <summary>
        /// MIME types for attachments. SaveToMatroska uses Application_proto for both attachments
        /// it writes.
        /// </summary>
        public const String Application_proto = "application/proto";
        public const String Text_xml = "Text/xml";
        public const String Image_jpeg = "image/jpeg";
        /// <summary>
        /// Attachment descriptions. SaveToMatroska gives Selmetra_Attachment_Data to each
        /// attachment it writes.
        /// </summary>
        public const String Selmetra_Image_Properties = "Selmetra Image Properties";
        public const String Selmetra_Attachment_Data = "Selmetra Attachment Data";
        public const String Selmetra_Marker_Information = "Selmetra Marker Information";
        public const String Selmetra_Visual_Light_Image_Metadata = "Selmetra Visual Light Image Metadata";
        public const String Selmetra_P_Data_Header = "Selmetra P Data Header";
        public const String Selmetra_Calibration_Information = "Selmetra Calibration Information";
        public const String Selmetra_Camera_Information = "Selmetra Camera Information";
        public const String Selmetra_Wireless_Device_Data = "Selmetra Wireless Device Data";
        public const String Selmetra_Image_Information = "Selmetra Image Information";
        public const String Selmetra_Palette_Information = "Selmetra Palette Information";
        public const String Selmetra_IRPhotoNotes = "Selmetra IRPhotoNotes";
        public const String Selmetra_Thumbnails = "Selmetra Thumbnails";
        public const String Selmetra_Private_Properties = "Selmetra Private Properties";
        public const String Selmetra_Annotation_Information = "Selmetra Annotation Information";

        /// <summary>
        /// privateState is ignored and DisposeThis has nothing to release, so each call works only
        /// from its arguments and the file on disk.
        /// </summary>
        public MatroskaFileLoader(Dictionary<String, object> privateState)
        {
        }

        public void DisposeThis(Dictionary<String, object> state)
        {
        }

        /// <summary>
        /// Three outcomes the caller must tell apart: an empty dictionary when CanHandleThisFile
        /// rejects the file, null when Load fails part way (Load sets the ref variable to null),
        /// and a filled dictionary otherwise.
        /// </summary>
        public Dictionary<String, object> Deserialize(String fileName, IDebuggingLogger log, bool showProgressBar)
        {
            Dictionary<String, object> dataDictionary = new Dictionary<string, object>();

            // The check opens the file to read its container type as well as testing the
            // extension, so the file is opened once here and again in Load.
            if (CanHandleThisFile(fileName))
            {
                Load(fileName, ref dataDictionary);
            }
            return dataDictionary;
        }

        /// <summary>
        /// Returns false, without touching any file, unless the loadable carries a state
        /// dictionary. The container is read from the loadable's own path and the result written to
        /// fileName. Exceptions from gathering the state are not caught here.
        /// </summary>
        public Boolean Serialize(String fileName, IRLoadable loadable, IDebuggingLogger log, bool showProgressBar)
        {
            Boolean didSave = false;

            StateSerialization stateAwareObject = loadable as StateSerialization;
            if (stateAwareObject != null)
            {
                Dictionary<String, object> state = stateAwareObject.State;
                // The state must contain the AttachmentsList entry that Load creates, because
                // SaveToMatroska indexes it directly.
                didSave = SaveToMatroska(loadable.File.FullPath, fileName, state);
            }

            return didSave;
        }

        /// <summary>
        /// Import of IRB files is not offered by this loader. ImportIRBFile returns null to match.
        /// </summary>
        public static Boolean CanImportIRBFile()
        {
            return false;
        }

        public Dictionary<String, object> ImportIRBFile(String sourceFileName, ref String destinationFileName, IDebuggingLogger log, bool showProgressBar)
        {
            return null;
        }

        /// <summary>
        /// Re-encodes any image as JPEG, whatever its source format. Each save therefore writes
        /// photo-note and thumbnail images as freshly encoded JPEG bytes.
        /// </summary>
        private byte[] imageToByteArray(System.Drawing.Image imageIn)
        {
            byte[] byteArray = null;

            using (MemoryStream ms = new MemoryStream())
            {
                imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                byteArray = ms.ToArray();
            }

            return byteArray;
        }

        private System.Drawing.Image byteArrayToImage(byte[] byteArrayIn)
        {
            Image ImageSource = null;

            using (MemoryStream ms = new MemoryStream(byteArrayIn))
            {
                ImageSource = Image.FromStream(ms);
            }
            return ImageSource;
        }

        /// <summary>
        /// Sorts the container's tracks by the prefix of their CodecID field. For example,
        /// "V_MPEG4/ISO/AVC" counts as visible light, "A_PCM/INT/LIT" as audio, "V_SELMETRA/HUFF"
        /// as IR and "V_SELMETRA/JSON" as peripheral data. Tracks without a CodecID, or with no
        /// matching prefix, are ignored.
        /// </summary>
        public Dictionary<string, object> getTrackNumbers(Dictionary<int, object> trackInfoResult)
        {

            Dictionary<String, object> result = new Dictionary<string, object>();
            int[] vlTrackNumber = null;
            int[] audioTrackNumber = null;
            int[] irTrackNumber = null;
            int[] fwcsTrackNumber = null;
            try
            {
                foreach (int key in trackInfoResult.Keys)
                {
                    // Every value must be a string-to-string dictionary. Any other value becomes
                    // null here, and the next line throws, which the catch below turns into a
                    // rethrown Exception.
                    Dictionary<string, string> fields = trackInfoResult[key] as Dictionary<string, string>;
                    String codecID = null;

                    if (fields.TryGetValue("CodecID", out codecID))
                    {
                        // The prefixes are tested in this order and each track lands in at most
                        // one category. A later track with the same category replaces the number
                        // kept from an earlier one.
                        if (codecID.StartsWith("V_MPEG4"))
                        {
                            vlTrackNumber = new int[1];
                            vlTrackNumber[0] = key;
                        }
                        else
                        if (codecID.StartsWith("A_PCM"))
                        {
                            audioTrackNumber = new int[1];
                            audioTrackNumber[0] = key;
                        }
                        else
                        if (codecID.StartsWith("V_SELMETRA_IR") || codecID.StartsWith("V_SELMETRA/HUFF"))
                        {
                            irTrackNumber = new int[1];
                            irTrackNumber[0] = key;
                        }
                        else
                        if (codecID.StartsWith("V_SELMETRA/JSON"))
                        {
                            fwcsTrackNumber = new int[1];
                            fwcsTrackNumber[0] = key;
                        }
                    }
                }

                // All four keys are always added, with null for a category that had no track. Load
                // relies on this when it indexes VLTrackNumber and IRTrackNumber without
                // TryGetValue.
                result.Add(VLTrackNumber, vlTrackNumber);
                result.Add(AudioTrackNumber, audioTrackNumber);
                result.Add(IRTrackNumber, irTrackNumber);
                result.Add(PeripheralTrackNumber, fwcsTrackNumber);
            }
            catch (Exception e)
            {
                Logger.writeMessage("Exception occurred in method MatroskaFileLoader.getTrackNumbers: " + e.Message);
                // Only the message survives the rethrow, not the original exception type or stack.
                // Inside Load this ends in the outer catch and a null state.
                throw new Exception("Exception occurred in method MatroskaFileLoader.getTrackNumbers: " + e.Message);
            }
            return result;
        }

        /// <summary>
        /// Fills the state dictionary from a recording. When reading fails, the dictionary is set
        /// to null, so Deserialize reports the failure as null.
        /// </summary>
        protected void Load(String fileName, ref Dictionary<String, object> dataDictionary)
        {
            MemoryStream selmetraAttachmentsMemoryStream = null;

            FrameMapEntry[] frameMapArray = null;

            // Images and Main are created before anything is read, so Main exists even when no
            // attachment package is found. The attachment step adds both image info entries to it.
            Dictionary<String, object> imagesDictionary = new Dictionary<string, object>();
            dataDictionary.Add(Images, imagesDictionary);

            Dictionary<String, object> mainDictionary = new Dictionary<string, object>();
            imagesDictionary.Add(Main, mainDictionary);

            VideoReader videoReader = null;

            try
            {
                // Stays open for the whole load and is disposed in the finally block, including on
                // failure.
                videoReader = new VideoReader(fileName);

                Dictionary<int, object> trackNumbers = videoReader.GetTrackNumbers();
                // This copy of the track numbers is what selects which per-track frame maps
                // GetAllFrameMaps returns. A null result leaves the list empty.
                List<int> trackNumberKeys = new List<int>();
                if (trackNumbers != null)
                {
                    foreach (int key in trackNumbers.Keys)
                    {
                        trackNumberKeys.Add(key);
                    }
                }
                // Get all frame maps to figure out which frame map belongs to the thermal track

                Dictionary<string, object> trackNumbersDict = getTrackNumbers(trackNumbers);
                dataDictionary.Add(TrackNumbers, trackNumbersDict);

                // Get all frame maps, we'll filter it out later
                Dictionary<int, FrameMapEntry_Implementation[]> frameLineDictionary = videoReader.GetAllFrameMaps(trackNumberKeys);

                // Kept whole in the state so SaveToMatroska can later pull the MeasureTempSet
                // attachment back out by name.
                Dictionary<String, object> attachmentsList = videoReader.getAttachments();
                dataDictionary.Add(SelmetraAttachmentsList, attachmentsList);

                SELMETRA_ATTACHMENTS_GPB selmetraAttachmentsGPB = null;

                // Set only when the package had to be read in the old layout and that layout
                // carried a frame map. It decides which frame-map list is converted further down.
                bool u3bmpFile = false;
                List<FRAME_MAP_ENTRY_RECORD> oldFrameMap = null;
                foreach (KeyValuePair<String, object> entry in attachmentsList)
                {
                    // Both the current and the old attachment name are matched case-insensitively;
                    // if both are present, the second one found adds the same state keys again and
                    // Dictionary.Add throws, which the outer catch reports as a failed load.
                    if (string.Compare(entry.Key, SelmetraAttachments_gpbenc, true) == 0 || string.Compare(entry.Key, SelmetraAttachments_old_gpbenc, true) == 0)
                    {
                        // The stream is closed right after decoding, and again in the finally
                        // block if an exception left it open; closing a MemoryStream twice is
                        // harmless.
                        selmetraAttachmentsMemoryStream = new MemoryStream((byte[])entry.Value);

                        try
                        {
                            // Any failure of the current-layout decode is taken as a sign of the
                            // old layout. If the old layout also fails, that exception reaches the
                            // outer catch and the whole state becomes null.
                            selmetraAttachmentsGPB = (SELMETRA_ATTACHMENTS_GPB)Serializer.NonGeneric.Deserialize(typeof(SELMETRA_ATTACHMENTS_GPB), selmetraAttachmentsMemoryStream);
                        }
                        catch (Exception)
                        {
                            // The failed first attempt has already consumed part of the stream, so
                            // it must be rewound before the second decode.
                            selmetraAttachmentsMemoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                            SELMETRA_ATTACHMENTS_GPB_OLD oldPackage = (SELMETRA_ATTACHMENTS_GPB_OLD)Serializer.NonGeneric.Deserialize(typeof(SELMETRA_ATTACHMENTS_GPB_OLD), selmetraAttachmentsMemoryStream);
                            ConvertToNewVGPB(oldPackage, out selmetraAttachmentsGPB, out oldFrameMap);
                            if (oldFrameMap != null)
                            {
                                u3bmpFile = true;
                            }
                        }

                        selmetraAttachmentsMemoryStream.Close();

                        // Camera, calibration, marker and FWCS data go at the top level, while the
                        // IR and visible-light image info go under Images/Main.
                        // GatherSelmetraIS3Attachment reads them back from exactly these places.
                        dataDictionary.Add(CameraInfo_gpbenc, selmetraAttachmentsGPB.cameraInfo);

                        mainDictionary.Add(IRImageInfo_gpbenc, selmetraAttachmentsGPB.imageInfo);

                        dataDictionary.Add(CalibrationData_gpbenc, selmetraAttachmentsGPB.calibrationData);

                        Dictionary<string, object> markersDictionary = ProcessMarkerCollection(selmetraAttachmentsGPB.markers);

                        dataDictionary.Add(Markers, markersDictionary);

                        mainDictionary.Add(VLImageInfo_gpbenc, selmetraAttachmentsGPB.vlImageMetadata);

                        dataDictionary.Add(FWCS_gpbenc, selmetraAttachmentsGPB.fwcsHeader);

                        // An empty or missing annotation string leaves the state without an
                        // Annotations key. GatherSelmetraIS3Attachment then writes no annotation
                        // text.
                        if (!String.IsNullOrEmpty(selmetraAttachmentsGPB.annotationsXML))
                        {
                            XmlDocument annotationsXML = new XmlDocument();
                            // With no resolver, LoadXml does not fetch external DTDs or entities
                            // named in the stored text.
                            annotationsXML.XmlResolver = null;
                            annotationsXML.LoadXml(selmetraAttachmentsGPB.annotationsXML);

                            Dictionary<String, object> annotations = new Dictionary<string, object>();
                            dataDictionary.Add(Annotations, annotations);

                            Dictionary<String, XmlDocument> annotationImages = new Dictionary<String, XmlDocument>();
                            // This placeholder dictionary is overwritten two lines down, so the
                            // entry finally holds the XmlDocument that GatherSelmetraIS3Attachment
                            // casts it to.
                            annotations.Add(ImageAnnotations_Xml, annotationImages);

                            annotations[ImageAnnotations_Xml] = annotationsXML;
                        }

                        if (!String.IsNullOrEmpty(selmetraAttachmentsGPB.privatePropertiesXML))
                        {
                            XmlDocument privatePropertiesXML = new XmlDocument();
                            privatePropertiesXML.XmlResolver = null;
                            privatePropertiesXML.LoadXml(selmetraAttachmentsGPB.privatePropertiesXML);
                            dataDictionary.Add(PrivateProperties_Xml, privatePropertiesXML);
                        }

                        // Photo notes and thumbnails are always added, as empty dictionaries when
                        // the package has none.
                        Dictionary<String, object> photoNotes = ProcessIRPhotoNotes(selmetraAttachmentsGPB.irPhotoNotes);
                        dataDictionary.Add(PhotoNotes, photoNotes);

                        Dictionary<String, object> thumbnails = ProcessThumbnails(selmetraAttachmentsGPB.thumbnails);

                        dataDictionary.Add(Thumbnails, thumbnails);

                        // A frame map decoded from the old layout takes precedence. Otherwise the
                        // current layout's entries are used, when present, converted into
                        // FrameMapEntry_Implementation objects in the stored order.
                        if (!u3bmpFile)
                        {
                            if (selmetraAttachmentsGPB.frameMapEntries != null && selmetraAttachmentsGPB.frameMapEntries.Count > 0)
                            {
                                List<FRAME_MAP_ENTRY_RECORD> framemap = selmetraAttachmentsGPB.frameMapEntries;
                                List<FrameMapEntry_Implementation> frameMapCollection = new List<FrameMapEntry_Implementation>();
                                foreach (FRAME_MAP_ENTRY_RECORD entryRec in framemap)
                                {
                                    FrameMapEntry_Implementation entryImpl = new FrameMapEntry_Implementation(entryRec.msReading,
                                        entryRec.frameIndex, entryRec.blockPositionInMKVFile, (Byte)entryRec.frameType);
                                    frameMapCollection.Add(entryImpl);
                                }
                                frameMapArray = frameMapCollection.ToArray();
                            }
                        }
                        else
                        {
                            if (oldFrameMap != null && oldFrameMap.Count > 0)
                            {
                                List<FRAME_MAP_ENTRY_RECORD> framemap = oldFrameMap;
                                List<FrameMapEntry_Implementation> frameMapCollection = new List<FrameMapEntry_Implementation>();
                                foreach (FRAME_MAP_ENTRY_RECORD entryRec in framemap)
                                {
                                    FrameMapEntry_Implementation entryImpl = new FrameMapEntry_Implementation(entryRec.msReading,
                                        entryRec.frameIndex, entryRec.blockPositionInMKVFile, (Byte)entryRec.frameType);
                                    frameMapCollection.Add(entryImpl);
                                }
                                frameMapArray = frameMapCollection.ToArray();
                            }
                        }
                    }
                }

                // Reached when no package was found or its frame-map list was empty. The map then
                // comes from the container's own per-track index.
                if (frameMapArray == null)
                {
                    // -1 marks a missing track, so that category's map stays null unless the
                    // reader reported a track numbered -1.
                    int irTrackNumberAsInt = -1;
                    int vlTrackNumberAsInt = -1;
                    int[] intKeySet = trackNumbersDict[VLTrackNumber] as int[];
                    if (intKeySet != null)
                        vlTrackNumberAsInt = intKeySet[0];
                    intKeySet = trackNumbersDict[IRTrackNumber] as int[];
                    if (intKeySet != null)
                        irTrackNumberAsInt = intKeySet[0];

                    FrameMapEntry[] frameMapVL = null;
                    frameMapArray = null;

                    // now filter all track frame maps for the one belonging to the thermal track and the one for the VL track
                    foreach (int fldKey in frameLineDictionary.Keys)
                    {
                        // The VL test comes first, so if both lookups gave the same number, that
                        // track's map is taken as VL and the IR map stays null.
                        if (vlTrackNumberAsInt == fldKey)
                        {
                            frameMapVL = frameLineDictionary[vlTrackNumberAsInt];
                        }
                        else if (irTrackNumberAsInt == fldKey)
                        {
                            frameMapArray = frameLineDictionary[irTrackNumberAsInt];
                        }
                    }
                    // detect IR and VL frames that have frame map timestamps that are way off
                    // (IR frames at e.g. time 01:28:32.917,
                    // but VL frames (and IR frame map) at or about 00:00:00, with the only last frame at 01:28 
                    // according to the frame index at the end)
                    // A movie without visible frames (an imported IRB sequence) has an empty VL map.
                    if (frameMapVL != null && frameMapArray != null && frameMapVL.Length > 0 && frameMapArray.Length > 0)
                    {
                        // Runs only when the first IR frame-map time is later than the last VL
                        // frame-map time. Example:
                        // VL map 0..5000 ms and IR map starting at 5312917 ms shifts every IR
                        // entry back by 5312917 ms, so the first IR entry falls on the first VL
                        // entry.
                        if (frameMapArray[0].GetMSReading() > frameMapVL[frameMapVL.Length - 1].GetMSReading())
                        {
                            // adjust all IR frame map timestamps
                            // (since it is highly unlikely there were started before the first VL frame
                            int timeDelta = frameMapArray[0].GetMSReading() - frameMapVL[0].GetMSReading();
                            // Entries are shifted in place. The correction runs only on this
                            // fallback path, never on a map that came from the attachment package.
                            for (int i = 0; i < frameMapArray.Length; i++)
                            {
                                frameMapArray[i].AdjustTimestamp(-timeDelta);
                            }
                        }
                    }
                }

                // FrameMap may be null, when neither the package nor the IR track supplied a map.
                // Consumers of MovieFrameData must allow for that.
                Dictionary<String, object> movieFrameDataDictionary = new Dictionary<string, object>();
                movieFrameDataDictionary.Add(FrameMap, frameMapArray);
                dataDictionary.Add(MovieFrameData, movieFrameDataDictionary);

                // The header's stored records are replaced by readings read directly from the file
                // only when it holds no more records than devices. For example, 3 devices with 0
                // records triggers the reload, while 3 devices with 10 records keeps the stored
                // list.
                if (selmetraAttachmentsGPB != null && selmetraAttachmentsGPB.fwcsHeader != null)
                {
                    if (selmetraAttachmentsGPB.fwcsHeader.numRecords <= selmetraAttachmentsGPB.fwcsHeader.numDevices)
                    {
                        MatroskaParser parser = new MatroskaParser();
                        Dictionary<UInt32, byte[]> fwcsDataDict = parser.getFWCSMeterMeasurements(fileName);
                        ProcessFWCSData(fwcsDataDict, ref selmetraAttachmentsGPB);
                    }
                }
            }
            catch (SerializationException se)
            {
                // Both catch blocks discard everything added so far by nulling the caller's
                // variable through the ref parameter. Only a console line records the reason.
                Console.WriteLine("Failed to deserialize. Reason: " + se.Message);
                dataDictionary = null;
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to deserialize. Reason: " + e.Message);
                dataDictionary = null;
            }
            finally
            {
                if (videoReader != null)
                {
                    videoReader.Dispose();
                    videoReader = null;
                }
                if (selmetraAttachmentsMemoryStream != null)
                {
                    selmetraAttachmentsMemoryStream.Close();
                }
            }
        }


        /// <summary>
        /// Copies the old image info field by field into the new type, and carries the other parts
        /// over as they are. The old frame map is handed back separately rather than stored in the
        /// new package, which is why Load reads oldFrameMap instead of the package's list. The
        /// boolean result is always true, and Load ignores it. A null imageInfo in the old package
        /// throws NullReferenceException, which Load's outer catch handles.
        /// </summary>
        private bool ConvertToNewVGPB(SELMETRA_ATTACHMENTS_GPB_OLD oldPackage, out SELMETRA_ATTACHMENTS_GPB newPackage, out List<FRAME_MAP_ENTRY_RECORD> frameMap)
        {
            newPackage = new SELMETRA_ATTACHMENTS_GPB();
            THERMAL_IMAGE_INFO_DATA_VGPB_OLD irImageInfoOld = oldPackage.imageInfo;
            THERMAL_IMAGE_INFO_DATA_VGPB irImageInfoNew = new THERMAL_IMAGE_INFO_DATA_VGPB();

            irImageInfoNew.frameIndex = irImageInfoOld.frameIndex;
            irImageInfoNew.calRangeIndex = irImageInfoOld.calRangeIndex;
            irImageInfoNew.imageDateTime = irImageInfoOld.imageDateTime;
            irImageInfoNew.irDataWidth = irImageInfoOld.irDataWidth;
            irImageInfoNew.irDataHeight = irImageInfoOld.irDataHeight;
            irImageInfoNew.numHeaderRows = irImageInfoOld.numHeaderRows;
            irImageInfoNew.numFooterRows = irImageInfoOld.numFooterRows;
            irImageInfoNew.irDataFormat = irImageInfoOld.irDataFormat;
            irImageInfoNew.irScaleFactor = irImageInfoOld.irScaleFactor;
            irImageInfoNew.capturedEmissivity = irImageInfoOld.capturedEmissivity;
            irImageInfoNew.capturedBackgroundTempC = irImageInfoOld.capturedBackgroundTempC;
            irImageInfoNew.capturedTransmissionFactor = irImageInfoOld.capturedTransmissionFactor;
            irImageInfoNew.basicPresentationFlags = irImageInfoOld.basicPresentationFlags;
            irImageInfoNew.irPaletteSetup = irImageInfoOld.irPaletteSetup;
            irImageInfoNew.irOrientation = irImageInfoOld.irOrientation;
            irImageInfoNew.irDataEncoding = irImageInfoOld.irDataEncoding;
            irImageInfoNew.irFpaTempC = irImageInfoOld.irFpaTempC;
            irImageInfoNew.compassReading = irImageInfoOld.compassReading;
            irImageInfoNew.distanceReading = irImageInfoOld.distanceReading;
            irImageInfoNew.gpsReading = irImageInfoOld.gpsReading;
            irImageInfoNew.cameraPaletteScaling = irImageInfoOld.cameraPaletteScaling;
            irImageInfoNew.airTemperatureAdjustment = irImageInfoOld.airTemperatureAdjustment;
            irImageInfoNew.humidityAdjustment = irImageInfoOld.humidityAdjustment;

            // copy all other fields
            newPackage.annotationsXML = oldPackage.annotationsXML;
            newPackage.audioDataHeader = oldPackage.audioDataHeader;
            newPackage.calibrationData = oldPackage.calibrationData;
            newPackage.cameraInfo = oldPackage.cameraInfo;
            newPackage.cnxReadings = oldPackage.cnxReadings;
            newPackage.firstVideoFrameJPEG = oldPackage.firstVideoFrameJPEG;
            frameMap = oldPackage.frameMapEntries;
            newPackage.fwcsHeader = oldPackage.fwcsHeader;
            newPackage.imageInfo = irImageInfoNew;
            newPackage.irPhotoNotes = oldPackage.irPhotoNotes;
            newPackage.markers = oldPackage.markers;
            newPackage.privatePropertiesXML = oldPackage.privatePropertiesXML;
            newPackage.thumbnails = oldPackage.thumbnails;
            newPackage.vlImageMetadata = oldPackage.vlImageMetadata;
            return true;
        }

        /// <summary>
        /// Empties the header's records before reading any packet, so an empty dictionary leaves
        /// numRecords at 0. Each packet is decoded as a readings message and its readings are
        /// appended in the dictionary's enumeration order, which is not sorted by key. For example,
        /// packets with 2 and 3 readings give numRecords 5. A packet that fails to decode throws
        /// into Load's catch.
        /// </summary>
        private void ProcessFWCSData(Dictionary<uint, byte[]> fwcsDataDict, ref SELMETRA_ATTACHMENTS_GPB selmetraAttachmentsGPB)
        {
            MemoryStream selmetraAttachmentsMemoryStream = null;
            selmetraAttachmentsGPB.fwcsHeader.dataRecordArray.Clear();
            selmetraAttachmentsGPB.fwcsHeader.numRecords = 0;

            foreach (KeyValuePair<uint, byte[]> entry in fwcsDataDict)
            {
                selmetraAttachmentsMemoryStream = new MemoryStream((byte[])entry.Value);
                CNX_READINGS_GPB cnxReadingPerPacket = (CNX_READINGS_GPB)Serializer.NonGeneric.Deserialize(typeof(CNX_READINGS_GPB), selmetraAttachmentsMemoryStream);
                selmetraAttachmentsMemoryStream.Close();

                foreach (WIRELESS_FWCS_DEVICE_DATA_RECORD singleCNXReading in cnxReadingPerPacket.readings)
                {
                    selmetraAttachmentsGPB.fwcsHeader.dataRecordArray.Add(singleCNXReading);
                }
            }

            selmetraAttachmentsGPB.fwcsHeader.numRecords = selmetraAttachmentsGPB.fwcsHeader.dataRecordArray.Count();
        }

        /// <summary>
        /// Builds the Markers sub-tree, which always has Standard and UserDefined keys. When the
        /// recording has no collection, Standard is filled with defaults and UserDefined stays
        /// empty.
        /// </summary>
        private Dictionary<string, object> ProcessMarkerCollection(USER_DEFINED_MARKER_COLLECTION markerCollection)
        {
            Dictionary<string, object> markersDictionary = new Dictionary<string, object>();

            Dictionary<string, object> standardMarkersDictionary = new Dictionary<string, object>();
            Dictionary<string, object> userDefinedMarkersDictionary = new Dictionary<string, object>();

            Dictionary<string, object> pointsDictionary = new Dictionary<string, object>();
            Dictionary<string, object> linesDictionary = new Dictionary<string, object>();
            Dictionary<string, object> rectanglesDictionary = new Dictionary<string, object>();
            Dictionary<string, object> ellipsesDictionary = new Dictionary<string, object>();
            Dictionary<string, object> polygonsDictionary = new Dictionary<string, object>();

            if (markerCollection == null) // NULL marker collection, create with defaults
            {
                standardMarkersDictionary = CreateMarkerDataset_Standard();
            }
            else
            {
                if (markerCollection.centerPoint != null)
                {
                    // Standard entries store the inner point or rectangle, not the wrapper.
                    // GatherSelmetraIS3Attachment wraps them again on save.
                    standardMarkersDictionary.Add(Centerpoint_gpbenc, markerCollection.centerPoint.markerPoint);
                }
                if (markerCollection.centerBox != null)
                {
                    standardMarkersDictionary.Add(Centerbox_gpbenc, markerCollection.centerBox.markerRectangle);
                }
                if (markerCollection.hotPoint != null)
                {
                    standardMarkersDictionary.Add(Hotpoint_gpbenc, markerCollection.hotPoint.markerPoint);
                }
                if (markerCollection.coldPoint != null)
                {
                    standardMarkersDictionary.Add(Coldpoint_gpbenc, markerCollection.coldPoint.markerPoint);
                }

                // User-defined entries store the whole wrapper. They are grouped by the first
                // shape that is set, tested in the order point, line, rectangle, ellipse, polygon.
                // A wrapper with no shape set is skipped.
                foreach (USER_DEFINED_MARKER_WRAPPER userDefinedMarkerWrapper in markerCollection.userDefinedMarkers)
                {
                    if (null != userDefinedMarkerWrapper.markerPoint)
                    {
                        // The key comes from the marker's characteristics. Two markers in the same
                        // group that give the same key make Add throw, which fails the whole load.
                        pointsDictionary.Add(GProtoHelpers.GetMarkerIDKey(userDefinedMarkerWrapper.markerPoint.characteristics), userDefinedMarkerWrapper);
                    }
                    else if (null != userDefinedMarkerWrapper.markerLine)
                    {
                        linesDictionary.Add(GProtoHelpers.GetMarkerIDKey(userDefinedMarkerWrapper.markerLine.characteristics), userDefinedMarkerWrapper);
                    }
                    else if (null != userDefinedMarkerWrapper.markerRectangle)
                    {
                        rectanglesDictionary.Add(GProtoHelpers.GetMarkerIDKey(userDefinedMarkerWrapper.markerRectangle.characteristics), userDefinedMarkerWrapper);
                    }
                    else if (null != userDefinedMarkerWrapper.markerEllipse)
                    {
                        ellipsesDictionary.Add(GProtoHelpers.GetMarkerIDKey(userDefinedMarkerWrapper.markerEllipse.characteristics), userDefinedMarkerWrapper);
                    }
                    else if (null != userDefinedMarkerWrapper.markerPolygon)
                    {
                        polygonsDictionary.Add(GProtoHelpers.GetMarkerIDKey(userDefinedMarkerWrapper.markerPolygon.characteristics), userDefinedMarkerWrapper);
                    }
                }

                // Empty groups are left out, so UserDefined only holds groups that have at least
                // one marker.
                if (pointsDictionary.Count > 0)
                {
                    userDefinedMarkersDictionary.Add(PointsGroup, pointsDictionary);
                }
                if (linesDictionary.Count > 0)
                {
                    userDefinedMarkersDictionary.Add(LinesGroup, linesDictionary);
                }
                if (rectanglesDictionary.Count > 0)
                {
                    userDefinedMarkersDictionary.Add(RectanglesGroup, rectanglesDictionary);
                }
                if (ellipsesDictionary.Count > 0)
                {
                    userDefinedMarkersDictionary.Add(EllipsesGroup, ellipsesDictionary);
                }
                if (polygonsDictionary.Count > 0)
                {
                    userDefinedMarkersDictionary.Add(PolygonsGroup, polygonsDictionary);
                }
            }

            markersDictionary.Add(Standard, standardMarkersDictionary);
            markersDictionary.Add(UserDefined, userDefinedMarkersDictionary);

            return markersDictionary;
        }

        /// <summary>
        /// Notes are keyed "0", "1", ... by their position in the list. Each note maps to a
        /// dictionary of decoded bitmaps, keyed by a name built from the image's size, so the
        /// stored imageName is not used when loading.
        /// </summary>
        private Dictionary<string, object> ProcessIRPhotoNotes(IRPHOTONOTES irPhotoNotes)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            if (irPhotoNotes != null && irPhotoNotes.irPhotoNotes != null)
            {
                int noteId = 0;
                foreach (IRPHOTONOTE irPhotoNote in irPhotoNotes.irPhotoNotes)
                {
                    Dictionary<string, object> photoNote = new Dictionary<string, object>();
                    result.Add(noteId.ToString(), photoNote);
                    foreach (IMAGE_DATA imageData in irPhotoNote.images)
                    {
                        // The stream stays open because a Bitmap built from a stream needs that
                        // stream for the bitmap's lifetime.
                        MemoryStream memstr = new MemoryStream(imageData.imageData);
                        try
                        {
                            // An image that fails to decode is dropped silently, and so is one
                            // whose size key is already in the note, because that Add also throws
                            // inside this try. A note whose images all fail stays as an empty
                            // dictionary.
                            Bitmap bitmap = new Bitmap(memstr);
                            string key = StringUtilities.EncodingSizeIntoFilename(new Size(bitmap.Width, bitmap.Height), ".jpg");
                            photoNote.Add(key, bitmap);
                        }
                        catch (Exception)
                        {
                        }

                    }
                    noteId++;
                }
            }
            return result;
        }

        /// <summary>
        /// Same decoding as ProcessIRPhotoNotes, but into a single flat dictionary keyed by the
        /// size-derived name. Undecodable images and images whose key is already present are
        /// dropped silently.
        /// </summary>
        private Dictionary<string, object> ProcessThumbnails(THUMBNAILS thumbnails)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            if (thumbnails != null && thumbnails.images != null)
            {
                foreach (IMAGE_DATA imageData in thumbnails.images)
                {
                    MemoryStream memstr = new MemoryStream(imageData.imageData);
                    try
                    {
                        Bitmap bitmap = new Bitmap(memstr);
                        string key = StringUtilities.EncodingSizeIntoFilename(new Size(bitmap.Width, bitmap.Height), ".jpg");
                        result.Add(key, bitmap);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Writes a copy of originalFilename to fileName, holding the package rebuilt from state
        /// and, when present, the MeasureTempSet blob. The four lists are parallel: index i of each
        /// describes the same attachment, so they must be extended together. The result is whatever
        /// saveAttachments reports.
        /// </summary>
        protected Boolean SaveToMatroska(String originalFilename, String fileName, Dictionary<String, object> state)
        {
            List<string> extraAttachmentsNames = new List<string>();
            List<string> extraAttachmentsMIMETypes = new List<string>();
            List<string> extraAttachmentsDescriptions = new List<string>();
            List<byte[]> extraAttachments = new List<byte[]>();

            bool gotIS3file = false;
            Object attachmentsIS3;
            // The lookup uses the attachments dictionary's own key comparison. A missing
            // AttachmentsList entry, or one of another type, throws here before anything is
            // written.
            gotIS3file = (state[SelmetraAttachmentsList] as Dictionary<String, object>).TryGetValue(GuideIS3Attachment_gpbenc, out attachmentsIS3);

            SELMETRA_ATTACHMENTS_GPB selmetraAttachmentsGPB = GatherSelmetraIS3Attachment(state);

            byte[] selmetraAttachmentsByteArray = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The package is serialized in the current layout, even when it will be stored
                // under the old attachment name.
                Serializer.NonGeneric.Serialize(memoryStream, selmetraAttachmentsGPB);
                memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                selmetraAttachmentsByteArray = memoryStream.ToArray();
            }

            // Example: an .is3 recording that holds MeasureTempSet.gpbenc is saved with two
            // attachments, SELMETRA_ATTACHMENTS_GPB_OLD holding current-layout bytes and
            // MeasureTempSet.gpbenc unchanged. Load accepts that pair because it tries the current
            // layout under either name.
            if (gotIS3file)
            {
                extraAttachmentsNames.Add(SelmetraAttachments_old_gpbenc);
            }
            else
            {
                extraAttachmentsNames.Add(SelmetraAttachments_gpbenc);
            }
            extraAttachmentsMIMETypes.Add(Application_proto);

            extraAttachmentsDescriptions.Add(Selmetra_Attachment_Data);
            extraAttachments.Add(selmetraAttachmentsByteArray);

            if (gotIS3file)
            {
                extraAttachmentsNames.Add(GuideIS3Attachment_gpbenc);
                extraAttachmentsMIMETypes.Add(Application_proto);

                extraAttachmentsDescriptions.Add(Selmetra_Attachment_Data);
                extraAttachments.Add(attachmentsIS3 as byte[]);
            }    

            MatroskaParser mParser = new MatroskaParser();
            return mParser.saveAttachments(originalFilename, fileName, extraAttachmentsNames, extraAttachmentsMIMETypes, extraAttachmentsDescriptions, extraAttachments);
        }

        /// <summary>
        /// Walks the top-level state keys, comparing them case-insensitively, and fills only the
        /// package parts it recognises. Keys such as TrackNumbers, MovieFrameData and
        /// AttachmentsList are ignored. Values are cast directly, so an entry of the wrong type
        /// throws InvalidCastException out through SaveToMatroska and Serialize.
        /// </summary>
        private SELMETRA_ATTACHMENTS_GPB GatherSelmetraIS3Attachment(Dictionary<string, object> state)
        {
            SELMETRA_ATTACHMENTS_GPB selmetraAttachments = new SELMETRA_ATTACHMENTS_GPB();

            foreach (String key in state.Keys)
            {
                if (String.Compare(key, CameraInfo_gpbenc, true) == 0)
                {
                    selmetraAttachments.cameraInfo = (THERMAL_IMAGER_INFO_DATA_GPB)state[CameraInfo_gpbenc];
                }

                else if (String.Compare(key, CalibrationData_gpbenc, true) == 0)
                {
                    selmetraAttachments.calibrationData = (CALIBRATION_DATA_VGPB)state[CalibrationData_gpbenc];
                }

                else if (String.Compare(key, FWCS_gpbenc, true) == 0)
                {
                    selmetraAttachments.fwcsHeader = (WIRELESS_FWCS_HEADER_VGPB)state[FWCS_gpbenc];
                }

                else if (String.Compare(key, Annotations, true) == 0)
                {
                    // A non-empty Annotations dictionary must contain the ImageAnnotations_Xml
                    // key, or the indexer throws. A value there that is not an XmlDocument is
                    // skipped, leaving the annotation text empty.
                    Dictionary<String, object> annotationsDictionary = state[Annotations] as Dictionary<String, object>;
                    if (annotationsDictionary != null && annotationsDictionary.Count > 0)
                    {
                        XmlDocument annotationsXml = annotationsDictionary[ImageAnnotations_Xml] as XmlDocument;
                        if (annotationsXml != null)
                        {
                            // The document is written as text into a string, which becomes the
                            // annotation string that Load parses back with LoadXml.
                            StringWriter stringWriter = new StringWriter();
                            XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
                            annotationsXml.WriteTo(xmlTextWriter);
                            selmetraAttachments.annotationsXML = stringWriter.ToString();
                        }
                    }
                }

                else if (String.Compare(key, PrivateProperties_Xml, true) == 0)
                {
                    // There is no null check here. An entry that is not an XmlDocument makes
                    // WriteTo throw a NullReferenceException.
                    XmlDocument annotationsXml = state[PrivateProperties_Xml] as XmlDocument;
                    StringWriter stringWriter = new StringWriter();
                    XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
                    annotationsXml.WriteTo(xmlTextWriter);
                    selmetraAttachments.privatePropertiesXML = stringWriter.ToString();
                }

                else if (String.Compare(key, Images, true) == 0)
                {
                    Dictionary<string, Object> images = state[Images] as Dictionary<string, Object>;
                    if (images.ContainsKey(Main))
                    {
                        Dictionary<string, Object> main = images[Main] as Dictionary<string, Object>;

                        foreach (String mainKey in main.Keys)
                        {
                            // Sub-keys under Main are compared case-sensitively, unlike the
                            // top-level keys.
                            if (String.Compare(mainKey, VLImageInfo_gpbenc) == 0)
                            {
                                selmetraAttachments.vlImageMetadata = (VL_IMAGE_METADATA_VGPB)main[mainKey];
                            }

                            else if (String.Compare(mainKey, IRImageInfo_gpbenc) == 0)
                            {
                                selmetraAttachments.imageInfo = (THERMAL_IMAGE_INFO_DATA_VGPB)main[mainKey];
                            }
                        }
                    }
                }

                else if (String.Compare(key, Markers, true) == 0)
                {
                    USER_DEFINED_MARKER_COLLECTION markers = new USER_DEFINED_MARKER_COLLECTION();

                    Dictionary<String, object> markersDictionary = state[Markers] as Dictionary<String, object>;
                    if (markersDictionary.ContainsKey(Standard))
                    {
                        Dictionary<String, object> standardMarkersDictionary = markersDictionary[Standard] as Dictionary<String, object>;

                        foreach (String standardKey in standardMarkersDictionary.Keys)
                        {   // Standard Dictionary contains certain KEYs that are needed in order to 
                            //      properly fill out the protobuf objects

                            if (String.Compare(standardKey, Centerpoint_gpbenc) == 0)
                            {
                                USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
                                // A stored value of the wrong shape type becomes null through the
                                // cast, so the wrapper is saved with no shape set.
                                wrapper.markerPoint = standardMarkersDictionary[standardKey] as USER_DEFINED_MARKER_POINT;

                                markers.centerPoint = wrapper;
                            }

                            else if (String.Compare(standardKey, Centerbox_gpbenc) == 0)
                            {
                                USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
                                wrapper.markerRectangle = standardMarkersDictionary[standardKey] as USER_DEFINED_MARKER_RECTANGLE;

                                markers.centerBox = wrapper;
                            }

                            else if (String.Compare(standardKey, Hotpoint_gpbenc) == 0)
                            {
                                USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
                                wrapper.markerPoint = standardMarkersDictionary[standardKey] as USER_DEFINED_MARKER_POINT;

                                markers.hotPoint = wrapper;
                            }

                            else if (String.Compare(standardKey, Coldpoint_gpbenc) == 0)
                            {
                                USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
                                wrapper.markerPoint = standardMarkersDictionary[standardKey] as USER_DEFINED_MARKER_POINT;

                                markers.coldPoint = wrapper;
                            }
                        }
                    }

                    if (markersDictionary.ContainsKey(UserDefined))
                    {
                        Dictionary<String, object> userDefinedMarkers = markersDictionary[UserDefined] as Dictionary<String, object>;
                        // Under UserDefined, there can be a Group Collection
                        foreach (String userDefinedKey in userDefinedMarkers.Keys)
                        {
                            Dictionary<String, object> markerGroupDictionary = userDefinedMarkers[userDefinedKey] as Dictionary<String, object>;
                            // Each Group collection can contain entries of same type
                            foreach (String markerGroupKey in markerGroupDictionary.Keys)
                            {
                                USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();

                                // Each value is tested against the five shape types. A value that
                                // matches none of them still adds a wrapper with no shape set.
                                if (markerGroupDictionary[markerGroupKey] is USER_DEFINED_MARKER_POINT)
                                {
                                    wrapper.markerPoint = markerGroupDictionary[markerGroupKey] as USER_DEFINED_MARKER_POINT;
                                }
                                else if (markerGroupDictionary[markerGroupKey] is USER_DEFINED_MARKER_POINT_LINE)
                                {
                                    wrapper.markerLine = markerGroupDictionary[markerGroupKey] as USER_DEFINED_MARKER_POINT_LINE;
                                }
                                else if (markerGroupDictionary[markerGroupKey] is USER_DEFINED_MARKER_RECTANGLE)
                                {
                                    wrapper.markerRectangle = markerGroupDictionary[markerGroupKey] as USER_DEFINED_MARKER_RECTANGLE;
                                }
                                else if (markerGroupDictionary[markerGroupKey] is USER_DEFINED_MARKER_POINT_ELLIPSE)
                                {
                                    wrapper.markerEllipse = markerGroupDictionary[markerGroupKey] as USER_DEFINED_MARKER_POINT_ELLIPSE;
                                }
                                else if (markerGroupDictionary[markerGroupKey] is USER_DEFINED_MARKER_POINT_POLYGON)
                                {
                                    wrapper.markerPolygon = markerGroupDictionary[markerGroupKey] as USER_DEFINED_MARKER_POINT_POLYGON;
                                }

                                markers.userDefinedMarkers.Add(wrapper);
                            }
                        }
                    }

                    selmetraAttachments.markers = markers;
                }

                else if (String.Compare(key, PhotoNotes, true) == 0)
                {
                    IRPHOTONOTES irPhotoNotes = new IRPHOTONOTES();

                    Dictionary<String, object> photoNotesDictionary = state[PhotoNotes] as Dictionary<String, object>;
                    // The note keys are not saved, and notes are appended in the dictionary's
                    // enumeration order. Load gives them new keys from "0" by position.
                    foreach (String noteKey in photoNotesDictionary.Keys)
                    {
                        IRPHOTONOTE photoNote = new IRPHOTONOTE();

                        Dictionary<String, object> photoDictionary = photoNotesDictionary[noteKey] as Dictionary<String, object>;
                        foreach (String photoKey in photoDictionary.Keys)
                        {
                            IMAGE_DATA imageData = new IMAGE_DATA();
                            imageData.imageName = photoKey;
                            // Every value must be an Image, or the cast throws. Each image is
                            // re-encoded as JPEG, and the dictionary key becomes its imageName.
                            imageData.imageData = imageToByteArray((Image)photoDictionary[photoKey]);
                            photoNote.images.Add(imageData);
                        }

                        irPhotoNotes.irPhotoNotes.Add(photoNote);
                    }

                    selmetraAttachments.irPhotoNotes = irPhotoNotes;

                }

                else if (String.Compare(key, Thumbnails, true) == 0)
                {
                    THUMBNAILS thumbnails = new THUMBNAILS();

                    Dictionary<String, object> photoDictionary = state[Thumbnails] as Dictionary<String, object>;
                    // Thumbnails are handled like the images of one photo note: key as name, value
                    // re-encoded as JPEG.
                    foreach (String photoKey in photoDictionary.Keys)
                    {
                        IMAGE_DATA imageData = new IMAGE_DATA();
                        imageData.imageName = photoKey;
                        imageData.imageData = imageToByteArray((Image)photoDictionary[photoKey]);
                        thumbnails.images.Add(imageData);
                    }

                    selmetraAttachments.thumbnails = thumbnails;
                }
            }

            return selmetraAttachments;
        }

        /// <summary>
        /// Builds an in-memory copy of a loaded recording. The state is deep-copied so that the new
        /// object and the source do not share the nested dictionaries, documents or protobuf
        /// objects. The loaded object must be an IRImage_Implementation, or the state access throws
        /// NullReferenceException.
        /// </summary>
        public IRLoadable SaveAsRAMFile(IRFileExObject rootObject, IDebuggingLogger log, bool showProgressBar)
        {
            IRLoadable result = null;

            Dictionary<String, object> state = (rootObject.LoadedObject as IRImage_Implementation).State;

            Dictionary<String, object> clonedState = CopyStateInfo(state);

            if (clonedState != null)
            {
                // The copy is loaded under the same path and open flags as the source, but with
                // the cloned state instead of reading the file.
                result = new IRFileExObject().Load(rootObject.FullPath, clonedState, rootObject.OpenFlags, null, log, showProgressBar);
            }

            return result;
        }

        /// <summary>
        /// Copies each entry by the first type test it passes, in the order written. Nested object
        /// dictionaries are copied by recursion. A value that passes none of the tests, including a
        /// null value, is left out of the clone. For example, a TrackNumbers entry that is null
        /// because the file has no audio track is missing from the clone.
        /// </summary>
        public Dictionary<String, object> CopyStateInfo(Dictionary<String, object> originalState)
        {
            Dictionary<String, object> clonedState = new Dictionary<String, object>();
            MemoryStream ms = null;

            Boolean cloned = false;
            foreach (String originalKey in originalState.Keys)
            {
                Object originalVal = originalState[originalKey];
                cloned = false;

                if (!cloned)
                {
                    Dictionary<String, object> dictionary = originalVal as Dictionary<String, object>;
                    if (dictionary != null)
                    {
                        Dictionary<String, object> clonedDict = CopyStateInfo(dictionary);
                        clonedState.Add(originalKey, clonedDict);
                        cloned = true;
                    }
                }

                // Strings cannot be changed, so copying the key/value pairs into a new dictionary
                // is enough.
                if (!cloned) // clone String Dictionary<> items
                {
                    Dictionary<String, String> dictionary = originalVal as Dictionary<String, String>;
                    if (dictionary != null)
                    {
                        Dictionary<String, String> clonedDict = new Dictionary<String, String>();
                        foreach (String key in dictionary.Keys)
                        {
                            clonedDict[key] = dictionary[key];
                        }

                        clonedState.Add(originalKey, clonedDict);
                        cloned = true;
                    }
                }

                if (!cloned) // clone INTs
                {
                    // Copying the array gives the clone track numbers it can change without
                    // affecting the original.
                    int[] trackNumbers = originalVal as int[];
                    if (trackNumbers != null)
                    {
                        int[] clonedTrackNumbers = new int[trackNumbers.Length];
                        Array.Copy(trackNumbers, clonedTrackNumbers, trackNumbers.Length);
                        clonedState.Add(originalKey, clonedTrackNumbers);
                        cloned = true;
                    }
                }

                if (!cloned) // clone BYTEs
                {
                    byte[] bytes = originalVal as byte[];
                    if (bytes != null)
                    {
                        byte[] clonedBytes = new byte[bytes.Length];
                        Array.Copy((byte[])bytes, clonedBytes, bytes.Length);
                        clonedState.Add(originalKey, clonedBytes);
                        cloned = true;
                    }
                }

                // Protobuf objects are copied by serializing them and deserializing into the same
                // runtime type. Every field in the message contract gets an independent value in
                // the clone.
                if (!cloned) // clone ProtoBuf
                {
                    IExtensible item = originalVal as IExtensible;
                    if (item != null)
                    {
                        Type type = item.GetType();

                        ms = new MemoryStream();
                        Serializer.NonGeneric.Serialize(ms, originalVal);
                        ms.Seek(0, System.IO.SeekOrigin.Begin);

                        Object objectNew = Serializer.NonGeneric.Deserialize(type, ms);
                        ms.Close();

                        clonedState.Add(originalKey, objectNew);
                        cloned = true;
                    }
                }

                if (!cloned) // clone MemoryStreams
                {
                    // CopyTo starts at the source stream's current position and leaves that stream
                    // at its end. The new MemoryStream is also left positioned at its end.
                    Stream stream = originalVal as Stream;
                    if (stream != null)
                    {
                        MemoryStream tempStream = new MemoryStream();
                        stream.CopyTo(tempStream);

                        clonedState.Add(originalKey, tempStream);
                        cloned = true;
                    }
                }

                if (!cloned && (originalVal is Bitmap))
                {
                    Bitmap bm = ((Bitmap)originalVal).Clone() as Bitmap;
                    clonedState.Add(originalKey, bm);
                    cloned = true;
                }

                if (!cloned && (originalVal is byte[][]))
                {
                    // Each inner array is copied, so a null inner array throws here.
                    byte[][] byteArray = ((byte[][])originalVal).Select((byte[] s) => s.ToArray()).ToArray();
                    clonedState.Add(originalKey, byteArray);
                    cloned = true;
                }

                if (!cloned && (originalVal is FrameMapEntry[]))
                {
                    FrameMapEntry[] frameMap = (FrameMapEntry[])((FrameMapEntry[])originalVal).Clone(); // we just need to copy the shell.
                    clonedState.Add(originalKey, frameMap);
                    cloned = true;
                }

                // The document is copied by writing it to text and parsing that text into a new
                // XmlDocument.
                if (!cloned && (originalVal is XmlDocument))
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    XmlTextWriter xmlWriter = new XmlTextWriter(new StringWriter(stringBuilder));

                    ((XmlDocument)originalVal).WriteTo(xmlWriter);

                    XmlDocument xmlDocumentNew = new XmlDocument();
                    xmlDocumentNew.LoadXml(stringBuilder.ToString());

                    clonedState.Add(originalKey, xmlDocumentNew);
                    cloned = true;
                }

                if (!cloned && (originalVal is String))
                {
                    // string.Copy gives a separate string instance with the same text.
                    String stringValue = string.Copy(originalVal as String);
                    clonedState.Add(originalKey, stringValue);
                    cloned = true;
                }

                if (!cloned && (originalVal is int))
                {
                    int integerValue = (int)originalVal;
                    clonedState.Add(originalKey, integerValue);
                    cloned = true;
                }

                if (!cloned && (originalVal is TemporaryFileProxy))
                {
                    // The clone holds whatever AddReference returns, rather than a proxy built
                    // here.
                    TemporaryFileProxy newObject = (originalVal as TemporaryFileProxy).AddReference();
                    clonedState.Add(originalKey, newObject);
                    cloned = true;
                }
            }

            return clonedState;
        }

        /// <summary>
        /// Returns three point entries, keyed Centerpoint, Hotpoint and Coldpoint as in a loaded
        /// Standard group, each with a new unique ID and a name set.
        /// </summary>
        private static Dictionary<String, object> CreateMarkerDataset_Standard()
        {
            Dictionary<String, object> dictionary = new Dictionary<string, object>();

            USER_DEFINED_MARKER_WRAPPER centerPoint = CreateMarkerPoint();
            centerPoint.markerPoint.markerPixelIndex.X = 159;
            centerPoint.markerPoint.markerPixelIndex.Y = 119;
            centerPoint.markerPoint.characteristics.markerName = "Centerpoint";

            USER_DEFINED_MARKER_WRAPPER centerRectangle = CreateMarkerRectangle();
            centerRectangle.markerRectangle.markerPixelIndexUL.X = -1;
            centerRectangle.markerRectangle.markerPixelIndexUL.Y = -1;
            centerRectangle.markerRectangle.markerPixelIndexLR.X = -1;
            centerRectangle.markerRectangle.markerPixelIndexLR.Y = -1;
            centerRectangle.markerRectangle.characteristics.markerName = "Centerbox";

            USER_DEFINED_MARKER_WRAPPER hotPoint = CreateMarkerPoint();
            hotPoint.markerPoint.markerPixelIndex.X = -1;
            hotPoint.markerPoint.markerPixelIndex.Y = -1;
            hotPoint.markerPoint.characteristics.markerName = "Hotpoint";

            USER_DEFINED_MARKER_WRAPPER coldPoint = CreateMarkerPoint();
            coldPoint.markerPoint.markerPixelIndex.X = -1;
            coldPoint.markerPoint.markerPixelIndex.Y = -1;
            coldPoint.markerPoint.characteristics.markerName = "Coldpoint";

            dictionary.Add(Centerpoint_gpbenc, centerPoint.markerPoint);
            dictionary.Add(Hotpoint_gpbenc, hotPoint.markerPoint);
            dictionary.Add(Coldpoint_gpbenc, coldPoint.markerPoint);

            return dictionary;
        }

        /// <summary>
        /// Each call creates a new GUID string, so every default marker gets its own
        /// uniqueIDString. The name starts empty, and callers overwrite it.
        /// </summary>
        private static MARKER_COMMON_CHARACTERISTICS CreateMarkerCharacteristics()
        {
            return new MARKER_COMMON_CHARACTERISTICS()
            {
                uniqueIDString = Guid.NewGuid().ToString(),
                useImageEBT = true,
                markerEnabledFlag = true,
                markerName = ""
            };
        }

        /// <summary>
        /// Returns a wrapper whose point, pixel index and characteristics are all allocated, so
        /// callers can set fields such as markerPixelIndex.X straight away.
        /// </summary>
        public static USER_DEFINED_MARKER_WRAPPER CreateMarkerPoint()
        {
            USER_DEFINED_MARKER_WRAPPER result = new USER_DEFINED_MARKER_WRAPPER();
            result.markerPoint = new USER_DEFINED_MARKER_POINT();
            result.markerPoint.markerPixelIndex = new PointStructure();
            result.markerPoint.characteristics = CreateMarkerCharacteristics();
            return result;
        }

        /// <summary>
        /// Both corners and the characteristics are allocated, so the rectangle's fields can be set
        /// without null checks.
        /// </summary>
        private static USER_DEFINED_MARKER_WRAPPER CreateMarkerRectangle()
        {
            USER_DEFINED_MARKER_WRAPPER result = new USER_DEFINED_MARKER_WRAPPER();
            result.markerRectangle = new USER_DEFINED_MARKER_RECTANGLE();
            result.markerRectangle.markerPixelIndexUL = new PointStructure();
            result.markerRectangle.markerPixelIndexLR = new PointStructure();
            result.markerRectangle.characteristics = CreateMarkerCharacteristics();
            return result;
        }

        /// <summary>
        /// The extension test is case-insensitive and runs first, so "clip.mkv" or "scan.IS3" reach
        /// the parser while "clip.avi" is rejected without opening the file. Any exception from the
        /// parser, such as from an unreadable file, gives false.
        /// </summary>
        public static Boolean CanHandleThisFile(String fileName)
        {
            Boolean result = false;
            if (String.Compare(Path.GetExtension(fileName), ".MKV", true) == 0
                || String.Compare(Path.GetExtension(fileName), ".IS3", true) == 0)
            {
                try
                {
                    MatroskaParser mParser = new MatroskaParser();
                    // A file with a valid extension is still refused when the parser reports it as
                    // NotMatroska.
                    if ((mParser.MatroskaFileType(fileName) != MatroskaParser.MatroskaFileTypes.NotMatroska))
                    {
                        result = true;
                    }
                }

                catch
                {
                }
            }
            return result;
        }
    }
}
