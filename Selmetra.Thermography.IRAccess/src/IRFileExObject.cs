/*
 * Opens infrared image and movie files in several container formats, and saves or converts them
 * through one object. Load picks a handler from the file itself: a zip, legacy IS2 or Matroska
 * loader deserializes the file into a keyed dictionary, and IRImage_Implementation rebuilds the
 * image from it. Any other file goes to an internal legacy file object. Either way the result is
 * kept as the loaded object, and the name, path and access properties read from it first. Save,
 * SaveAs and SaveAsRAMFile write through whichever of the loader or legacy object the last Load
 * set up, so a Load must come first. ImportIRBFile converts an IRB file: sequences become a
 * Matroska recording built frame by frame from native reader calls, and single frames go through a
 * temporary zip that is loaded and saved again.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Int32 = System.Int32;
using String = System.String;
using Path = System.IO.Path;
using DateTime = System.DateTime;
using SortedDictionary_DateTime_byte_array = System.Collections.Generic.SortedDictionary<System.DateTime, byte[]>;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.LegacyIS2;


#region IRFileExObject

namespace Selmetra.Thermography.IRAccess
{
    /// <summary>
    /// IRFileExObject opens all supported IR file formats.
    /// This includes Telegen, Zip and Matroska.
    /// The Load function is polymorphic.
    /// </summary>
    public class IRFileExObject : IRFileEx, IDisposable
    {
        /// <summary>
        /// The object returned by the last successful load. Every property reads it before the
        /// legacy object, and a legacy Load stores that object's result here too.
        /// </summary>
        private IRLoadable                  _loadable;
        /// <summary>
        /// Created only on the legacy branch of the file-name Load. It is the fallback for the
        /// properties and for Save, SaveAs and SaveAsRAMFile when no loader is set.
        /// </summary>
        private Selmetra.Thermography.IRAccess1.IRFileExObject_internal _internalFileObject;
        /// <summary>
        /// The format-specific loader chosen by Load or ImportIRBFile. When it is set, Save and
        /// SaveAs serialize through it, and Dispose hands the loaded image's state back to it.
        /// </summary>
        private NGFileLoaderInterface _loader;
        /// <summary>
        /// Assigned only by the dictionary-based Load on its movie branch. There it refers to the
        /// same instance as _loader.
        /// </summary>
        private MatroskaFileLoader _internalMatroskaFileObject;

        public MatroskaFileLoader MatroskaFileLoader
        {
            // Yields null when no loader is set or the loader is a zip or IS2V2 loader. It reads
            // _loader, not _internalMatroskaFileObject.
            get { return _loader as MatroskaFileLoader; }
        }

        /// <summary>
        /// Constructor for IRFileExObject
        /// </summary>
        public IRFileExObject()
        {
        }

        /// <summary>
        /// Implementation of IDisposable interface
        /// </summary>
        public void Dispose()
        {
            // Image state is returned to the loader only when a loader was used. After a legacy
            // load, Dispose only drops the references. A second call does nothing, because _loader
            // is already null by then.
            if(_loader != null)
            {
                IRImage_Implementation ii = LoadedObject as IRImage_Implementation;
                if (ii != null)
                {
                    _loader.DisposeThis(ii.State);
                    ((IDisposable)ii)?.Dispose();
                };
            }
            // With every field cleared, the properties fall back to empty strings or null until
            // Load is called again.
            _loader = null;
            _loadable = null;

            _internalFileObject = null;

            _internalMatroskaFileObject = null;
        }

        /// <summary>
        /// Accesses the Name property of the IRFile object.
        /// </summary>
        public virtual String Name
        {
            get
            {
                // The loaded object is preferred over the legacy object, which is consulted only
                // when nothing was stored in _loadable.
                if (_loadable != null)
                {
                    return (_loadable as IRFileEx).Name;
                }
                else if (_internalFileObject != null)
                {
                    return _internalFileObject.Name;
                }
                // Nothing has been loaded, or the object was disposed.
                return string.Empty;
            }
        }

        /// <summary>
        /// Accesses the NameWithoutExtension property of the IRFile object.
        /// </summary>
        public virtual String NameWithoutExtension
        {
            get
            {
                if (_loadable != null)
                {
                    return (_loadable as IRFileEx).NameWithoutExtension;
                }
                else if (_internalFileObject != null)
                {
                    return _internalFileObject.NameWithoutExtension;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Accesses the FullPath property of the IRFile object.
        /// </summary>
        public virtual String FullPath
        {
            get
            {
                if (_loadable != null)
                {
                    return (_loadable as IRFileEx).FullPath;
                }
                if (_internalFileObject != null)
                {
                    return _internalFileObject.FullPath;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Accesses the Image property of the IRFile object.
        /// </summary>
        public virtual IRLoadable LoadedObject
        {
            // Returns the stored loaded object first. It consults the legacy object only when
            // nothing was stored in _loadable.
            get
            {
                if (_loadable != null)
                {
                    return _loadable;
                }
                if (_internalFileObject != null)
                {
                    return _internalFileObject.LoadedObject;
                }
                return null;
            }
        }

        /// <summary>
        /// This function will load the entire file contents in RAM.
        /// This is different to FileStream where the contents are not cached in RAM.
        /// </summary>
        /// <param name="fileName">Name of the file to load</param>
        /// <param name="log">Object for logging messages</param>
        /// <param name="showProgressBar">Flag to visualize progress</param>
        /// <returns>IRLoadable after successful load, null otherwise</returns>
        [CLSCompliant(false)]
        public virtual IRLoadable Load(String fileName, IDebuggingLogger log, bool showProgressBar)
        {
            // Forwards with open flags 0 and no bitmap generation settings. Those two values only
            // matter on the legacy branch of the full overload.
            return Load(fileName, 0, null, log, showProgressBar);
        }

        /// <summary>
        /// Save the file to disk in the same location it was loaded from.
        /// </summary>
        /// <param name="log">Object for logging messages</param>
        /// <param name="showProgressBar">Flag to visualize progress</param>
        /// <remarks>
        /// You may catch exceptions of the following type resulting from file manipulations:
        /// FileLoadException, IOException, OutOfMemoryException, DirectoryNotFoundException, 
        /// FileNotFoundException, FileNotFoundException.
        /// You may catch exceptions of the following type resulting from logic errors:
        /// ArgumentNullException, ArgumentException, ArgumentOutOfRangeException, 
        /// InvalidOperationException, UnauthorizedAccessException, PathTooLongException, 
        /// DirectoryNotFoundException, UnknownFileTypeException.
        /// Remember to catch all exceptions.
        /// </remarks>
        public virtual void Save(IDebuggingLogger log, bool showProgressBar)
        {
            // Save writes to the path the image was loaded from, so the loaded image's IS3 reader
            // is closed before serializing. When neither a loader nor a legacy object exists, Save
            // returns without doing anything.
            CloseIS3Reader();
            if (_loader != null)
            {
                String fileName = String.Empty;
                // The destination comes from the loaded object's own FullPath when it is an
                // IRFile. Otherwise it comes from the FullPath of the file it refers to.
                if (_loadable is IRFile)
                {
                    fileName = (_loadable as IRFile).FullPath;
                }
                else
                {
                    fileName = _loadable.File.FullPath;
                }

                _loader.Serialize(fileName, _loadable, log, showProgressBar);
            }
            else if (_internalFileObject != null)
            {
                // The legacy object saves itself, using its own path handling.
                _internalFileObject.Save(log, showProgressBar);
            }
        }

        /// <summary>
        /// Save the file to disk to a specified location.
        /// </summary>
        /// <param name="fileName">Full path to the save destination</param>
        /// <param name="log">Object for logging messages</param>
        /// <param name="showProgressBar">Flag to visualize progress</param>
        /// <remarks>
        /// You may catch exceptions of the following type resulting from file manipulations:
        /// FileLoadException, IOException, OutOfMemoryException, DirectoryNotFoundException, 
        /// FileNotFoundException, FileNotFoundException.
        /// You may catch exceptions of the following type resulting from logic errors:
        /// ArgumentNullException, ArgumentException, ArgumentOutOfRangeException, 
        /// InvalidOperationException, UnauthorizedAccessException, PathTooLongException, 
        /// DirectoryNotFoundException, UnknownFileTypeException.
        /// Remember to catch all exceptions.
        /// </remarks>
        public virtual void SaveAs(String fileName, IDebuggingLogger log, bool showProgressBar)
        {
            // Same order of steps as Save, but the given path is used and the loaded object's path
            // is not read.
            CloseIS3Reader();
            if (_loader != null)
            {
                _loader.Serialize(fileName, _loadable, log, showProgressBar);
            }
            else if (_internalFileObject != null)
            {
                _internalFileObject.SaveAs(fileName, log, showProgressBar);
            }
        }

        /// <summary>
        /// Serializes into memory rather than to disk. It tries the loader first, then the legacy
        /// object, then the Matroska field, and returns null when none is set.
        /// </summary>
        public virtual IRLoadable SaveAsRAMFile(IDebuggingLogger log, bool showProgressBar)
        {
            CloseIS3Reader();
            ConvertData();
            if (_loader != null)
            {
                return _loader.SaveAsRAMFile(this, log, showProgressBar);
            }
            if (_internalFileObject != null)
            {
                return _internalFileObject.SaveAsRAMFile(log, showProgressBar);
            }
            if (_internalMatroskaFileObject != null)
            {
                return _internalMatroskaFileObject.SaveAsRAMFile(null, log, showProgressBar);
            }
            return null;
        }

        private void ConvertData()
        {
        }

        /// <summary>
        /// Closes the IS3 reader of the loaded image if it is open.
        /// </summary>
        public void CloseIS3Reader()
        {
            // Does nothing when nothing is loaded or the loaded object is not an
            // IRImage_Implementation, which includes legacy loads.
            IRImage_Implementation ii = _loadable as IRImage_Implementation;
            if (ii != null)
            {
                ii.CloseIS3Reader();
            }
        }

        /// <summary>
        /// Tries the format checks in a fixed order: zip, then legacy IS2, then Matroska, then the
        /// legacy fallback. The first handler that claims the file wins. Exceptions never leave
        /// this method, so a failed load shows up as a null return. _loader may already have been
        /// replaced by then.
        /// </summary>
        public virtual IRLoadable Load(String fileName, 
            Int32 openFlags, IIRBitmapGenerationSettings bmpGenerationSettings, 
            IDebuggingLogger log, bool showProgressBar)
        {
            IRLoadable retVal = null;
            // Trace lines are written only when the log has the DataFileLoading area bit and the
            // LightTracing level bit both set. The same test guards each trace line below.
            if (log != null && ((int)DebugLogArea.DataFileLoading & (int)log.LoggingArea) != 0 && ((int)DebugLogLevels.LightTracing & (int)log.LoggingLevel) != 0)
            {
                log.LogData.AppendLine("IRAccess.IRFileExObject.Load entered");
            }
            try
            {
                //
                // if loading a zipped file
                if (ZipFileLoader.CanHandleThisFile(fileName))
                {
                    // The loader is created without contents. Deserialize then reads the file and
                    // returns the keyed dictionary used below.
                    _loader = new ZipFileLoader(null);
                    if (log != null && ((int)DebugLogArea.DataFileLoading & (int)log.LoggingArea) != 0 && ((int)DebugLogLevels.LightTracing & (int)log.LoggingLevel) != 0)
                    {
                        log.LogData.AppendLine("IRAccess.IRFileExObject.Load deserializing file contents");
                    }
                    Dictionary<String, Object> dict = _loader.Deserialize(fileName, log, showProgressBar);
                    if (log != null && ((int)DebugLogArea.DataFileLoading & (int)log.LoggingArea) != 0 && ((int)DebugLogLevels.LightTracing & (int)log.LoggingLevel) != 0)
                    {
                        log.LogData.AppendLine("IRAccess.IRFileExObject.Load deserialized file contents");
                    }

                    // sanity pass at the frames as they are read from the file, just to check that all file frames are present
                    try
                    {
                        // Checks that all frames are present, using the camera family from the
                        // dictionary's camera info. Any exception from this step, including one
                        // raised while reading the camera info, is only logged, and loading
                        // carries on.
                        ImageEnergySource_Gemini_IS2.DoFrameCorrelation((IR_CAMERA_FAMILY)DictionaryBufferHelpers.GetCameraInfo(dict).cameraFamily,-1, dict );
                    }
                    catch(Exception cause)
                    {
                        if (log != null && ((int)DebugLogArea.DataFileLoading & (int)log.LoggingArea) != 0 && ((int)DebugLogLevels.LightTracing & (int)log.LoggingLevel) != 0)
                        {
                            log.LogData.AppendLine("IRAccess.IRFileExObject.Load error correlating frames: " + cause.Message);
                        }
                    }

                    // Radiometric images are loaded as Telegen IS2 images,
                    // all others as split-vector images.
                    if (dict != null)
                    {
                        // Radiometric contents are rebuilt as IRImage. Everything else is rebuilt
                        // as MAXFileV2_SplitVector. IsRadiometricImage decides which.
                        ImageTypes imageType = ImageTypes.IRImage;
                        if (IsRadiometricImage(dict))
                        {
                            imageType = ImageTypes.IRImage;
                        }
                        else
                        {
                            imageType = ImageTypes.MAXFileV2_SplitVector;
                        }
                        if (log != null && ((int)DebugLogArea.DataFileLoading & (int)log.LoggingArea) != 0 && ((int)DebugLogLevels.LightTracing & (int)log.LoggingLevel) != 0)
                        {
                            log.LogData.AppendLine("IRAccess.IRFileExObject.Load reassembling file contents");
                        }
                        // SetFileObject links the rebuilt image back to this object. When dict is
                        // null, nothing is loaded and retVal stays null.
                        IRImage_Implementation img = IRImage_Implementation.Load(imageType, fileName, 0, dict, log, showProgressBar);
                        img.SetFileObject(this);
                        _loadable = img;
                        retVal = _loadable;
                        if (log != null && ((int)DebugLogArea.DataFileLoading & (int)log.LoggingArea) != 0 && ((int)DebugLogLevels.LightTracing & (int)log.LoggingLevel) != 0)
                        {
                            log.LogData.AppendLine("IRAccess.IRFileExObject.Load reassembled file contents");
                        }
                    }
                }
                //
                // if loading a Romulus legacy IS2 file
                else if (IS2V2FileLoader.CanHandleThisFile(fileName))
                {
                    // Legacy IS2 contents are always rebuilt as a still IRImage, with no
                    // radiometric check.
                    _loader = new IS2V2FileLoader(null);
                    Dictionary<String, Object> dict = _loader.Deserialize(fileName, log, showProgressBar);
                    if (dict != null)
                    {
                        IRImage_Implementation img = IRImage_Implementation.Load(ImageTypes.IRImage, fileName, 0, dict, log, showProgressBar);
                        img.SetFileObject(this);
                        _loadable = img;
                        retVal = _loadable;
                    }
                }
                //
                // if loading a matroska file
                else if (MatroskaFileLoader.CanHandleThisFile(fileName))
                {
                    // Matroska contents are rebuilt as an IRMovie. Only the MatroskaFileLoader
                    // property exposes this loader; _internalMatroskaFileObject is not set here.
                    _loader = new MatroskaFileLoader(null);
                    Dictionary<String, Object> dict = _loader.Deserialize(fileName, log, showProgressBar);
                    if (dict != null)
                    {
                        IRImage_Implementation img = IRImage_Implementation.Load(ImageTypes.IRMovie, fileName, 0, dict, log, showProgressBar);
                        img.SetFileObject(this);
                        _loadable = img;
                        retVal = _loadable;
                    }
                }
                else // if the file is legacy
                {
                    // openFlags and bmpGenerationSettings reach a loader only on this branch. The
                    // other branches ignore them.
                    _internalFileObject = new Selmetra.Thermography.IRAccess1.IRFileExObject_internal();
                    _loadable = _internalFileObject.Load(fileName, openFlags, bmpGenerationSettings, log, showProgressBar);
                    retVal = _loadable;
                }
            }
            catch (Exception cause)
            {
                // Failures are logged under the AppErrors level rather than LightTracing, together
                // with the stack trace.
                if (log != null && ((int)DebugLogArea.DataFileLoading & (int)log.LoggingArea) != 0 && ((int)DebugLogLevels.AppErrors & (int)log.LoggingLevel) != 0)
                {
                    log.LogData.AppendLine("IRAccess.IRFileExObject.Load exception caught: " + cause.Message);
                    log.LogData.AppendLine("\tStacktrace: " + cause.StackTrace);
                }
            }
            if (log != null && ((int)DebugLogArea.DataFileLoading & (int)log.LoggingArea) != 0 && ((int)DebugLogLevels.LightTracing & (int)log.LoggingLevel) != 0)
            {
                log.LogData.AppendLine("IRAccess.IRFileExObject.Load exiting");
            }
            return retVal;
        }

        /// <summary>
        /// Probes the energy source types one after another and returns true on the first that
        /// accepts the contents. The IS3 variants are probed as IRMovie and the rest as IRImage.
        /// False leads Load to use the split-vector type.
        /// </summary>
        private bool IsRadiometricImage(Dictionary<String, Object> imageFileContents)
        {
            bool retVal = false;
            if (ImageEnergySource_Gemini_IS2.CanHandleThis(ImageTypes.IRImage, imageFileContents))
            {
                retVal = true;
            }
            else if (ImageEnergySource_Gemini_IS3.CanHandleThis(ImageTypes.IRMovie, imageFileContents))
            {
                retVal = true;
            }
            else if (ImageEnergySource_Phantom_IS2.CanHandleThis(ImageTypes.IRImage, imageFileContents))
            {
                retVal = true;
            }
            else if (ImageEnergySource_Phantom_IS3.CanHandleThis(ImageTypes.IRMovie, imageFileContents))
            {
                retVal = true;
            }
            else if (ImageEnergySource_Romulus_IS2.CanHandleThis(ImageTypes.IRImage, imageFileContents))
            {
                retVal = true;
            }
            else if (ImageEnergySource_Streaming_IS2.CanHandleThis(ImageTypes.IRImage, imageFileContents))
            {
                retVal = true;
            }
            else if (ImageEnergySource_Rex.CanHandleThis(ImageTypes.IRImage, imageFileContents))
            {
                retVal = true;
            }
            else if (ImageEnergySource_ComboTool.CanHandleThis(ImageTypes.IRImage, imageFileContents))
            {
                // The combo tool's zip IS2 (IR.data with IRImageInfo.json) is served as an IR
                // image too; split-vector contents have no energy source, so it would not open.
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// This function imports an IRB file and saves its contents
        /// in IS2 or IS3 format.
        /// </summary>
        /// <param name="sourceFileName">IRB Source file path</param>
        /// <param name="destinationFileName">Destination file path</param>
        /// <param name="log">IRAccess log, if available</param>
        /// <param name="showProgressBar">UI progress control</param>
        public bool ImportIRBFile(String sourceFileName, ref String destinationFileName, IDebuggingLogger log, bool showProgressBar)
        {
            try
            {
                if (ZipFileLoader.CanImportIRBFile())
                {
                    ZipFileLoader importer = new ZipFileLoader(null);
                    // The importer becomes this object's loader. For a single frame, the Load
                    // below replaces it again with whatever loader opens the temporary file.
                    _loader = importer;
                    Dictionary<String, Object> content = 
                        importer.ImportIRBFile(sourceFileName, 
                            ref destinationFileName, log, 
                            showProgressBar);
                    try
                    {
                        if (content != null)
                        {
                            bool success = false;
                            // A MovieFrameData entry marks the imported contents as a sequence.
                            if (content.ContainsKey("MovieFrameData"))
                            {
                                // this is an IR sequence
                                destinationFileName = Path.ChangeExtension(destinationFileName, ".IS3");
                                // For example, "C:\scan.is2" becomes "C:\scan.IS3" before the
                                // movie is written there.
                                success = WriteMovieFromIRBFrames(content, ref destinationFileName);
                            }
                            else if (content.Count > 0)
                            {
                                // this is a single frame
                                String tmpFileName = destinationFileName + "-tmp";
                                // The frame is zipped to the destination name plus "-tmp", loaded
                                // back through Load so the image is rebuilt, and then written to
                                // the real destination with SaveAs. The finally block removes the
                                // temporary file whether or not this succeeded.
                                ZipFileLoader.SaveToZip(tmpFileName, content, log, showProgressBar);
                                try
                                {
                                    // Load swallows its own failures and returns null. So success
                                    // depends on the return value, and the catch only covers
                                    // SaveAs.
                                    if (Load(tmpFileName, log, showProgressBar) != null)
                                    {
                                        SaveAs(destinationFileName, log, showProgressBar);
                                        success = true;
                                    }
                                }
                                catch
                                {
                                    success = false;
                                }
                                finally
                                {
                                    try
                                    {
                                        if(File.Exists(tmpFileName))
                                        {
                                            File.Delete(tmpFileName);
                                        }
                                    }
                                    catch
                                    {
                                        // do nothing
                                    }
                                }
                            }
                            // An empty dictionary without movie data returns false. A null one
                            // leaves this block and also ends in false.
                            return success;
                        }
                    }
                    finally
                    {
                        // the copies of the IRB file the import made are no longer needed
                        importer.DisposeThis(content);
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached when IRB import is unavailable, when the contents are null, or after any
            // exception.
            return false;
        }

        /// <summary>
        /// Collects the metadata to attach to a converted movie. Camera info and calibration data
        /// come from the top level, image info and visible-light metadata from Images/Main, and
        /// markers from GetMarkers. Missing keys or values of another type leave the matching field
        /// null, because of the as casts. The result is serialized with protobuf-net into a byte
        /// array.
        /// </summary>
        private byte[] GetAttachmentsData(Dictionary<String, Object> irbFileContents)
        {
            byte[] retVal = null;
            ProtocolBuffers.ATTACHMENT_DATA_VGPB attachmentData = new ProtocolBuffers.ATTACHMENT_DATA_VGPB();
            attachmentData.cameraInfo = null;
            if (irbFileContents.ContainsKey("CameraInfo.gpbenc"))
            {
                attachmentData.cameraInfo = irbFileContents["CameraInfo.gpbenc"] as ProtocolBuffers.THERMAL_IMAGER_INFO_DATA_GPB;
            }
            attachmentData.imageInfo = null;
            if (irbFileContents.ContainsKey("Images"))
            {
                // The image info sits two dictionary levels down, under "Images" and then "Main".
                // Each level is null-checked, because an as cast to the wrong type gives null.
                Dictionary<String, Object> subDict = irbFileContents["Images"] as Dictionary<String, Object>;
                if (subDict != null && subDict.ContainsKey("Main"))
                {
                    subDict = subDict["Main"] as Dictionary<String, Object>;
                    if (subDict != null && subDict.ContainsKey("IRImageInfo.gpbenc"))
                    {
                        attachmentData.imageInfo = subDict["IRImageInfo.gpbenc"] as ProtocolBuffers.THERMAL_IMAGE_INFO_DATA_VGPB;
                    }
                    if (subDict != null && subDict.ContainsKey("VLImageInfo.gpbenc"))
                    {
                        attachmentData.vlImageMetadata = subDict["VLImageInfo.gpbenc"] as ProtocolBuffers.VL_IMAGE_METADATA_VGPB;
                    }
                }
            }
            attachmentData.calibrationData = null;
            if (irbFileContents.ContainsKey("CalibrationData.gpbenc"))
            {
                attachmentData.calibrationData = irbFileContents["CalibrationData.gpbenc"] as ProtocolBuffers.CALIBRATION_DATA_VGPB;
            }

            attachmentData.markers = GetMarkers(irbFileContents);

            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, attachmentData);
                retVal = ms.ToArray();
            }
            return retVal;
        }

        /// <summary>
        /// Builds a marker collection from the "Markers" entry. Standard markers are matched by
        /// four fixed key names, and any other standard key is ignored. With no "Markers" entry,
        /// the collection comes back with none of these markers filled in.
        /// </summary>
        private ProtocolBuffers.USER_DEFINED_MARKER_COLLECTION GetMarkers(Dictionary<String, Object> irbFileContents)
        {
            ProtocolBuffers.USER_DEFINED_MARKER_COLLECTION retVal = new ProtocolBuffers.USER_DEFINED_MARKER_COLLECTION();
            if (irbFileContents.ContainsKey("Markers"))
            {
                Dictionary<String, Object> markersDictionary = irbFileContents["Markers"] as Dictionary<String, Object>;
                if (markersDictionary != null && markersDictionary.ContainsKey("Standard"))
                {
                    Dictionary<String, Object> subDict = markersDictionary["Standard"] as Dictionary<String, Object>;
                    if (subDict != null)
                    {
                        foreach (KeyValuePair<String, Object> itemPair in subDict)
                        {
                            switch (itemPair.Key)
                            {
                                // Point-shaped standard markers fill markerPoint, while the center
                                // box fills markerRectangle. Each gets a fresh wrapper, so a
                                // repeated key keeps only the last value seen.
                                case "Centerpoint.gpbenc":
                                    retVal.centerPoint = new ProtocolBuffers.USER_DEFINED_MARKER_WRAPPER();
                                    retVal.centerPoint.markerPoint = itemPair.Value as ProtocolBuffers.USER_DEFINED_MARKER_POINT;
                                    break;
                                case "Centerbox.gpbenc":
                                    retVal.centerBox = new ProtocolBuffers.USER_DEFINED_MARKER_WRAPPER();
                                    retVal.centerBox.markerRectangle = itemPair.Value as ProtocolBuffers.USER_DEFINED_MARKER_RECTANGLE;
                                    break;
                                case "Hotpoint.gpbenc":
                                    retVal.hotPoint = new ProtocolBuffers.USER_DEFINED_MARKER_WRAPPER();
                                    retVal.hotPoint.markerPoint = itemPair.Value as ProtocolBuffers.USER_DEFINED_MARKER_POINT;
                                    break;
                                case "Coldpoint.gpbenc":
                                    retVal.coldPoint = new ProtocolBuffers.USER_DEFINED_MARKER_WRAPPER();
                                    retVal.coldPoint.markerPoint = itemPair.Value as ProtocolBuffers.USER_DEFINED_MARKER_POINT;
                                    break;
                            }
                        }
                    }
                }
                if (markersDictionary != null && markersDictionary.ContainsKey("UserDefined"))
                {
                    Dictionary<String, Object> subDict = markersDictionary["UserDefined"] as Dictionary<String, Object>;
                    if (subDict != null)
                    {
                        // User-defined entries are typed by their value, not their key. The type
                        // tests run in a fixed order and the first match fills the wrapper.
                        foreach (KeyValuePair<String, Object> itemPair in subDict)
                        {
                            ProtocolBuffers.USER_DEFINED_MARKER_WRAPPER markerWrapper = new ProtocolBuffers.USER_DEFINED_MARKER_WRAPPER();
                            if (itemPair.Value as ProtocolBuffers.USER_DEFINED_MARKER_POINT != null)
                            {
                                markerWrapper.markerPoint = itemPair.Value as ProtocolBuffers.USER_DEFINED_MARKER_POINT;
                            }
                            else if (itemPair.Value as ProtocolBuffers.USER_DEFINED_MARKER_POINT_LINE != null)
                            {
                                markerWrapper.markerLine = itemPair.Value as ProtocolBuffers.USER_DEFINED_MARKER_POINT_LINE;
                            }
                            else if (itemPair.Value as ProtocolBuffers.USER_DEFINED_MARKER_RECTANGLE != null)
                            {
                                markerWrapper.markerRectangle = itemPair.Value as ProtocolBuffers.USER_DEFINED_MARKER_RECTANGLE;
                            }
                            else if (itemPair.Value as ProtocolBuffers.USER_DEFINED_MARKER_POINT_ELLIPSE != null)
                            {
                                markerWrapper.markerEllipse = itemPair.Value as ProtocolBuffers.USER_DEFINED_MARKER_POINT_ELLIPSE;
                            }
                            else if (itemPair.Value as ProtocolBuffers.USER_DEFINED_MARKER_POINT_POLYGON != null)
                            {
                                markerWrapper.markerPolygon = itemPair.Value as ProtocolBuffers.USER_DEFINED_MARKER_POINT_POLYGON;
                            }
                            // A wrapper is added for every entry, even when the value matches none
                            // of the tested types and the wrapper stays empty.
                            retVal.userDefinedMarkers.Add(markerWrapper);
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// This function should be called when an irb file has been imported into memory.
        /// Constructs the loaded image using the (previously) imported contents.
        /// </summary>
        public virtual IRLoadable Load(String fileName, Dictionary<String, Object> imageFileContents,
            Int32 openFlags, IIRBitmapGenerationSettings bmpGenerationSettings,
            IDebuggingLogger log, bool showProgressBar)
        {
            IRLoadable retVal = null;
            try
            {
                if (imageFileContents != null)
                {
                    if (imageFileContents.ContainsKey("MovieFrameData"))
                    {
                        _loader = new MatroskaFileLoader(imageFileContents);
                        // The only place this field is set. It refers to the same instance as
                        // _loader.
                        _internalMatroskaFileObject = _loader as MatroskaFileLoader;
                        if (imageFileContents != null)
                        {
                            IRImage_Implementation img = IRImage_Implementation.Load(ImageTypes.IRMovie, fileName, 0, imageFileContents, log, showProgressBar);
                            img.SetFileObject(this);
                            _loadable = img;
                            retVal = _loadable;
                            return retVal;
                        }
                    }
                    else if (imageFileContents.ContainsKey("CalibrationData.Romulus"))
                    {
                        _loader = new IS2V2FileLoader(imageFileContents);
                        if (imageFileContents != null)
                        {
                            IRImage_Implementation img = IRImage_Implementation.Load(ImageTypes.IRImage, fileName, 0, imageFileContents, log, showProgressBar);
                            img.SetFileObject(this);
                            _loadable = img;
                            retVal = _loadable;
                            return retVal;
                        }
                    }
                    else if (imageFileContents.ContainsKey("CalibrationData.Nemesis"))
                    {
                        _loader = new IS2V2FileLoader(imageFileContents);
                        if (imageFileContents != null)
                        {
                            IRImage_Implementation img = IRImage_Implementation.Load(ImageTypes.IRImage, fileName, 0, imageFileContents, log, showProgressBar);
                            img.SetFileObject(this);
                            _loadable = img;
                            retVal = _loadable;
                            return retVal;
                        }
                    }
                    else
                    {
                        _loader = new ZipFileLoader(imageFileContents);
                        if (imageFileContents != null)
                        {
                            IRImage_Implementation img = IRImage_Implementation.Load(ImageTypes.IRImage, fileName, 0, imageFileContents, log, showProgressBar);
                            img.SetFileObject(this);
                            _loadable = img;
                            retVal = _loadable;
                            return retVal;
                        }
                    }
                    return null;
                }
            }
            catch
            {
            }
            return retVal;
        }

        /// <summary>
        /// This function tells weather the file access properties
        /// are readonly. This is a direct function of the OpenFlags property
        /// but may be used if one is unfamiliar with those flags.
        /// </summary>
        public virtual Boolean IsReadOnly
        {
            get
            {
                // A successful Load always sets _loadable, legacy loads included, so the legacy
                // object is read only when _loadable was never set.
                if (_loadable != null)
                {
                    return (_loadable as IRFileEx).IsReadOnly;
                }
                return _internalFileObject.IsReadOnly;
            }
        }


        /// <summary>
        /// This function tells weather the file that is being loaded
        /// is located on a read-only media (CD-ROM or Flash Card).
        /// </summary>
        public virtual Boolean IsOnReadOnlyMedia
        {
            get
            {
                // Uses the same order as IsReadOnly: the loaded object first, then the legacy
                // object.
                if (_loadable != null)
                {
                    return (_loadable as IRFileEx).IsOnReadOnlyMedia;
                }
                return _internalFileObject.IsOnReadOnlyMedia;
            }
        }

        /// <summary>
        /// This getter retrieves the current (or at least the last)
        /// file access open flags. These can be combined bit-wise 
        /// (use the bit-wise or operator) to specify the desired
        /// file access.
        /// </summary>
        public virtual Int32 OpenFlags
        {
            get
            {
                // Uses the same order as IsReadOnly: the loaded object first, then the legacy
                // object.
                if (_loadable != null)
                {
                    return (_loadable as IRFileEx).OpenFlags;
                }
                return _internalFileObject.OpenFlags;
            }
        }

        /// <summary>
        /// Converts an imported IRB sequence into a Matroska recording at destinationFileName. It
        /// returns true only when the source file name entry exists and at least one frame was
        /// written.
        /// </summary>
        private bool WriteMovieFromIRBFrames(Dictionary<String, Object> irbFileContents, ref String destinationFileName)
        {
            bool wasMovieWritten = false;
            StringBuilder stampsLog = null;
            // The source IRB path is held in a TemporaryFileProxy. Its reference count is raised
            // before the native reader opens the file and released once the frames have been read.
            Dictionary<String, Object> imagesDictionary = DictionaryBufferHelpers.GetImagesMainDictionary(irbFileContents);
            String irbFilename = String.Empty;
            if (imagesDictionary.ContainsKey("SourceIRBFileName"))
            {
                TemporaryFileProxy tfp = imagesDictionary["SourceIRBFileName"] as TemporaryFileProxy;
                tfp.AddReference();
                irbFilename = tfp.Filename;
                byte[] visibleLightData = null;
                try
                {
                    // Every frame is written with this one visible-light buffer, read from the
                    // application base directory. If the read fails, the buffer stays null and
                    // null is passed to the recorder.
                    visibleLightData = File.ReadAllBytes(
                        Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TemporaryVisualLightData.BIN"));
                }
                catch
                {
                }
                SortedDictionary_DateTime_byte_array frames = (SortedDictionary_DateTime_byte_array)irbFileContents["MovieFrameData"];

                // get image dimensions
                int destinationIRWidth = 640;
                // Both tracks are fixed at 640 by 480. Nothing below reads the dimensions from the
                // IRB file.
                int destinationIRHeight = 480;
                int destinationVLWidth = 640;
                int destinationVLHeight = 480;

                // initialize videorecorder
                VideoRecorder recorder = new VideoRecorder(true, true, true, true, destinationVLWidth, destinationVLHeight, destinationIRWidth, destinationIRHeight, CompressionScheme.None, 1, 0.0, 16);
                bool foundFirstFrame = false;

                // get file info;
                uint nVideoFrames = 0;
                uint nIrBytesPerImage = 0;
                uint nImagesPerTgrSet = 0;
                uint irDataVersion = 0;
                uint allImagesLength = 0;
                uint reservedLength = 0;

                // The native query fills in the file's frame and size counts. Only
                // nIrBytesPerImage is used afterwards: it is passed to the open and read-next
                // calls.
                int retcode = PhantomWrapper.IRBW_vc3_irb_get_data_length(irbFilename,
                     ref nVideoFrames, ref nIrBytesPerImage, ref nImagesPerTgrSet, ref irDataVersion, ref allImagesLength, ref reservedLength);

                // Frames are read only when the query returned 0 and reported a non-zero frame
                // size. Otherwise no frame is written, and the method returns false after
                // attachments are written and the file is closed.
                if((retcode == 0 /*success*/) && (nIrBytesPerImage != 0))
                {
                    int result = 0;
                    PhantomWrapper.VC_IRB_IRDATA_HEADER_v2 IrHeader;
                    UInt16[] frameSamples = null;
                    Byte[] buffer = null;
                    // The header struct is copied to bytes by marshalling it into an unmanaged
                    // block of its own size and copying that block out. The block is reused for
                    // every frame and freed after the loop.
                    int sizeOfHeader = Marshal.SizeOf(typeof(PhantomWrapper.VC_IRB_IRDATA_HEADER_v2));
                    Byte[] headerBytes = new byte[sizeOfHeader];
                    System.IntPtr intPtr = Marshal.AllocHGlobal(sizeOfHeader);
                    DateTime saveTimeOfFrame = DateTime.Now;
                    System.IntPtr fileHandle = System.IntPtr.Zero;

                    // Opening the sequence already yields the first header and sample array. The
                    // do-while loop therefore handles that frame before the first read-next call,
                    // and it stops at the first non-zero result.
                    System.IntPtr seq = PhantomWrapper.IRBW_vc_irb_sequence_open(irbFilename, out IrHeader, out frameSamples, nIrBytesPerImage, ref fileHandle);
                    UInt32 missedFrames = 0;
                    if (seq != IntPtr.Zero)
                    {
                        UInt16 tempFrame = 0;
                        UInt16 tempHc = 0;
                        do
                        {
                            DateTime frameTime;
                            // ImgTime is an OLE Automation date: whole days since 30 December
                            // 1899, plus the fraction of a day. For example, 45000.25 gives 45000
                            // days after the epoch plus 0.25 × 86,400,000 = 21,600,000 ms, which
                            // is 06:00.
                            double fractionalDay = IrHeader.ImgTime;
                            DateTime oleEpoch = new DateTime(1899, 12, 30);
                            DateTime absoluteDay = oleEpoch.AddDays((Int32)fractionalDay);
                            fractionalDay = fractionalDay - (Int32)fractionalDay;
                            fractionalDay = fractionalDay * (24 * 60 * 60 * 1000);
                            frameTime = absoluteDay.AddMilliseconds(fractionalDay);

                            // A zero frame id is replaced by a running counter. Successive zero-id
                            // frames get 1, 2, 3 and so on, whatever frames lie between them.
                            if (IrHeader.FrameId == 0)
                            {
                                IrHeader.FrameId = ++missedFrames;
                            }

                            // Recording starts on the first frame, with that frame's time as the
                            // movie start.
                            if (!foundFirstFrame)
                            {
                                recorder.IRTrackCompressionScheme[0] = CompressionScheme.Lossless_HighCompression;
                                recorder.StartRecording(
                                    destinationFileName,
                                    frameTime);
                                foundFirstFrame = true;

                                // save the start time of the movie
                                if (stampsLog != null)
                                {
                                    String stampTime = frameTime.Hour.ToString() + ":" + frameTime.Minute.ToString() + ":" + frameTime.Second.ToString() + "." + frameTime.Millisecond.ToString("000");
                                    stampsLog.AppendLine("Movie start time,," + stampTime);
                                }
                            }

                            // When the last sample is 0, it is filled from the last non-zero
                            // values seen, and the second-to-last is filled only if it is 0 too.
                            // Otherwise both values are remembered. For example, a frame ending 7,
                            // 3 stores 7 and 3, and a later frame ending 0, 0 becomes 7, 3. The
                            // sample array needs at least two entries.
                            if (frameSamples[frameSamples.Length - 1] == 0)
                            {
                                frameSamples[frameSamples.Length - 1] = tempHc;
                                if (frameSamples[frameSamples.Length - 2] == 0)
                                    frameSamples[frameSamples.Length - 2] = tempFrame;
                            }
                            else
                            {
                                tempHc = frameSamples[frameSamples.Length - 1];
                                tempFrame = frameSamples[frameSamples.Length - 2];
                            }
                            Marshal.StructureToPtr(IrHeader, intPtr, true);
                            Marshal.Copy(intPtr, headerBytes, 0, sizeOfHeader);
                            if (buffer == null)
                            {
                                // The buffer is sized once from the first frame: header bytes plus
                                // 2 bytes per UInt16 sample. Later frames reuse it, so a longer
                                // frame would make the BlockCopy below throw.
                                buffer = new byte[headerBytes.Length + 2 * frameSamples.Length];
                            }
                            System.Buffer.BlockCopy(headerBytes, 0, buffer, 0, headerBytes.Length);
                            System.Buffer.BlockCopy(frameSamples, 0, buffer, headerBytes.Length, 2 * frameSamples.Length);
                            // The visible-light frame and the IR frame are written to track 0 with
                            // the same timestamp, visible-light first.
                            recorder.WriteVLFrameOfData(0, frameTime, visibleLightData);
                            recorder.WriteIRFrameOfData(0, frameTime, buffer);

                            // save the time of the last frame
                            saveTimeOfFrame = frameTime;

                            // save the frame time base for rendering debug
                            if (stampsLog != null)
                            {
                                String stampTime = frameTime.Hour.ToString() + ":" + frameTime.Minute.ToString() + ":" + frameTime.Second.ToString() + "." + frameTime.Millisecond.ToString("000");
                                stampsLog.AppendLine("IR," + IrHeader.FrameId.ToString() + "," + stampTime);
                            }

                            // Each frame drops its sample array and forces collections before the
                            // next native read, so arrays from earlier frames are not kept across
                            // a long sequence.
                            frameSamples = null;
                            GC.Collect(0);
                            GC.GetTotalMemory(true);
                            result = PhantomWrapper.IRBW_vc_irb_sequence_getnext_irdata(seq, out IrHeader, out frameSamples, nIrBytesPerImage, ref fileHandle);
                        }
                        while (result == 0);
                        // The sequence is closed only when the open call returned a handle.
                        PhantomWrapper.IRBW_vc_irb_sequence_close(seq);
                    }

                    // Recording stops at the last frame's time. If no frame was read,
                    // DateTime.Now, taken before the loop, is used instead.
                    recorder.StopRecording(saveTimeOfFrame);

                    Marshal.FreeHGlobal(intPtr);
                    intPtr = System.IntPtr.Zero;
                    tfp.ReleaseReference();
                }
                // Attachments are written and the Matroska file is closed even when no frame was
                // written.
                byte[] attachment = GetAttachmentsData(irbFileContents);
                recorder.WriteAttachmentsData(attachment);
                recorder.CloseMatroskaFile();
                GC.Collect(0);
                GC.GetTotalMemory(true);
                // The result is true only if at least one frame started the recording.
                wasMovieWritten = foundFirstFrame;
            }
            if (stampsLog != null &&
                Directory.Exists("C:\\temp"))
            {
                // save the log to the local temp folder
                System.IO.File.WriteAllText("c:\\temp\\irbConversionLog.txt", stampsLog.ToString());
            }
            // Returns false without touching the recorder when the images dictionary has no
            // SourceIRBFileName entry.
            return wasMovieWritten;
        }
    }
}
#endregion // IRFileExObject
