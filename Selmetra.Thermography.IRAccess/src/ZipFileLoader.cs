using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Drawing.Imaging;
using Ionic.Zip;
using System.Collections;
using ProtoBuf;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.Streaming;
using DataSegment = Selmetra.Thermography.IRAccess.LegacyIS2.DataSegment;


namespace Selmetra.Thermography.IRAccess
{
    /// <summary>
    /// OpenAccess implementation of a loader and serializer for the IS2 file format.
    /// </summary>
    public class ZipFileLoader :
        NGFileLoaderInterface, 
        IDisposable
    {
        /// <summary>
        /// Indicates if the loader implementation can import native (prefactory) IR radiometric files.
        /// </summary>
        /// <returns>true, if support is enabled</returns>
        public static bool CanImportIRBFile()
        {
            return true;
        }


        private const  int MAX_REASONABLE_COMPONENT_SIZE = 50000000;      // let this thing get to about 50MB


        /// <summary>
        /// Quick conversion of a prefactory IRB file into the later, single component, IRB format
        /// </summary>
        /// <param name="sourceFileName">fully qualified source file name</param>
        /// <param name="destinationFileName">fully qualified destination file name</param>
        /// <returns>true, if successful</returns>
        public static bool QuickConvertIRBFile(string sourceFileName, string destinationFileName)
        {
            bool succeeded = false;

            FileInfo fi = new FileInfo(sourceFileName);

            // Files smaller than MAX_REASONABLE_COMPONENT_SIZE (about 50 MB) are not converted,
            // and the caller falls back to reading the source directly.
            if(fi.Length < MAX_REASONABLE_COMPONENT_SIZE)
                return succeeded;   // false - not multi-component IRB


            // get the data segment lengths of the source IRB file
            uint irp_length = 0;
            uint ir_length = 0;
            uint vis_length = 0;
            uint audio_length = 0;
            uint definitions_length = 0;
            uint frameCount = 0;
            // A return code of 0 means the segment lengths were read. Every length and the frame
            // count come back through the ref arguments, which is why they start at 0.
            int rr = PhantomWrapper.IRBW_vc3_irb_get_data_length(sourceFileName, ref irp_length, ref ir_length, ref vis_length, ref audio_length, ref definitions_length, ref frameCount);
            
            if(rr == 0)
            {
                // make sure that there is an IR segment in the file
                if(ir_length != 0)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Filename: " + sourceFileName);
                    sb.AppendLine("\tIR preview length: " + irp_length.ToString());
                    sb.AppendLine("\tIR length: " + ir_length.ToString());
                    sb.AppendLine("\tVIS length: " + vis_length.ToString());
                    sb.AppendLine("\tAudio length: " + audio_length.ToString());
                    sb.AppendLine("\tDefinitions length: " + definitions_length.ToString());
                    sb.AppendLine("\tFrame count: " + frameCount.ToString());

                    // load the first thermal source image from the file
                    PhantomWrapper.VC_IRB_IRDATA_HEADER_v2 ir_header;
                    ushort[] irdata;
                    // A frame count above one marks a sequence, which is not packed here.
                    // UInt32.MaxValue is excluded from that test, so such a value takes the
                    // single-frame path.
                    if ((frameCount > 1) && (frameCount < UInt32.MaxValue))
                    {
                        succeeded = false;
                    }
                    else
                    {
                        // The IR segment length sizes the read. Only the first frame is loaded.
                        PhantomWrapper.IRBW_vc_irb_get_irdata16(sourceFileName, out ir_header, out irdata, ir_length);

                        // load the first visual source image from the file
                        PhantomWrapper.VC_IRB_VIS_HEADER vis_header;
                        byte[] vis_data;
                        PhantomWrapper.IRBW_vc_irb_get_vis(sourceFileName, out vis_header, out vis_data, vis_length);


                        // special case handling where visual light data was not contained in the originating file by us making up some dummy data to serve as a place holder
                        // make up the VL RGB image data if there wasn't any
                        int vis_bytes = 0;
                        // Files without visible-light data get a black 640x480 RGB24 image, 3
                        // bytes per pixel, 640 * 480 * 3 = 921600 bytes. This gives the writer a
                        // valid placeholder.
                        if (vis_data == null)
                        {
                            vis_header = new PhantomWrapper.VC_IRB_VIS_HEADER();
                            // The header length is set to its own marshalled size, since the
                            // native writer reads the header from this field.
                            vis_header.length = (uint)(Marshal.SizeOf(vis_header));
                            vis_header.version = 1;
                            vis_header.pixelFmt = 1;    // RGB24
                            vis_header.visWidth = 640;
                            vis_header.visHeight = 480;
                            vis_data = new byte[3 * (int)vis_header.visHeight * (int)vis_header.visWidth];
                        }
                        

                        // make sure the when we create a new IRB file below, we don't foobar here ...
                        vis_bytes = vis_data.Length;

                        // if we are here, then we may tear down the old and construct the new
                        if (System.IO.File.Exists(destinationFileName))
                        {
                            try
                            {
                                System.IO.File.Delete(destinationFileName);
                            }
                            catch
                            {
                                // no op
                            }
                        }

                        // create the destination file with the image data that we just pulled from the store
                        PhantomWrapper.vc_irbonline_write_irb_file(destinationFileName, ir_header, irdata, (uint)irdata.Length, vis_header, vis_data, (uint)vis_bytes);
                        succeeded = true;
                    }
                }
            }

            return succeeded;
        }


        /// <summary>
        /// Implementation of a method to import an IRB file.
        /// </summary>
        /// <param name="sourceFileName">fully qualified source IRB filename</param>
        /// <param name="destinationFileName">fully qualified destination IS2 filename</param>
        /// <param name="log">debugging log</param>
        /// <param name="showProgressBar">UI statusbar off/on indicator (if available)</param>
        /// <returns>IS2 like internal dictionary of which a subset may be saved as the resulting IS2 file, n.b. call Dispose on the returned value when finished with it</returns>
        public Dictionary<string, object> ImportIRBFile(string sourceFileName, ref string destinationFileName, IDebuggingLogger log, bool showProgressBar)
        {
            // This instance method only forwards to the static import, so both entry points
            // produce the same state.
            return ImportIRBFile_static(sourceFileName, ref destinationFileName, log, showProgressBar);
        }


        /// <summary>
        /// Implementation of a method to import an IRB file.
        /// </summary>
        /// <param name="sourceFileName">fully qualified source IRB filename</param>
        /// <param name="destinationFileName">fully qualified destination IS2 filename</param>
        /// <param name="log">debugging log</param>
        /// <param name="showProgressBar">UI statusbar off/on indicator (if available)</param>
        /// <returns>IS2 like internal dictionary of which a subset may be saved as the resulting IS2 file, n.b. call Dispose on the returned value when finished with it</returns>
        public static Dictionary<string, object> ImportIRBFile_static(string sourceFileName, ref string destinationFileName, IDebuggingLogger log, bool showProgressBar)
        {
            // The state starts empty. Missing or unreadable segments just give an empty or partly
            // filled dictionary rather than an exception.
            Dictionary<string, object> state = new Dictionary<string, object>();

            // get the data segment lengths of the file
            uint irp_length = 0;
            uint ir_length = 0;
            uint vis_length = 0;
            uint audio_length = 0;
            uint definitions_length = 0;
            uint frameCount = 0;
            int rr = PhantomWrapper.IRBW_vc3_irb_get_data_length(sourceFileName, ref irp_length, ref ir_length, ref vis_length, ref audio_length, ref definitions_length, ref frameCount);
            
            if(rr == 0)
            {
                // make sure that there is an IR segment in the file
                if(ir_length != 0)
                {
                    // The source is copied into a temporary file first, and all later native reads
                    // use that copy. If the copy fails, the later reads use the original path
                    // instead.
                    AddIRBSourceFileToDictionary(sourceFileName, state);

                    Dictionary<string, object> images = DictionaryBufferHelpers.GetImagesMainDictionary(state);

                    // Use of the passed-in "sourceFileName" is protected by the private AddIRBSourceFileToDictionary function above. Determining source pathname
                    // to be used by the rest of the import code
                    string irbfileName = string.Empty;
                    if(images.ContainsKey(@"SourceIRBFileName"))
                    {
                        try
                        {
                            // The key holds a TemporaryFileProxy. If the cast yields null, the
                            // Filename access throws and the original path is used.
                            irbfileName = (images[@"SourceIRBFileName"] as TemporaryFileProxy).Filename;
                        }
                        catch
                        {
                            irbfileName = sourceFileName;
                        }
                    }

                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Filename: " + sourceFileName);
                    sb.AppendLine("\tIR preview length: " + irp_length.ToString());
                    sb.AppendLine("\tIR length: " + ir_length.ToString());
                    sb.AppendLine("\tVIS length: " + vis_length.ToString());
                    sb.AppendLine("\tAudio length: " + audio_length.ToString());
                    sb.AppendLine("\tDefinitions length: " + definitions_length.ToString());
                    sb.AppendLine("\tFrame count: " + frameCount.ToString());

                    string definitions = string.Empty;
                    PhantomWrapper.IRBW_vc_irb_get_definitions(irbfileName, out definitions, definitions_length);

                    // parse the definitions into a dictionary for easy access and sorting
                    Dictionary<string, Dictionary<string, string>> defs_parsed = ParseDefinitions(definitions);


                    // load the first thermal source image from the file
                    PhantomWrapper.VC_IRB_IRDATA_HEADER_v2 ir_header;
                    ushort[] irdata = null;

                    // Sequences (several frames, or a frame count of UInt32.MaxValue) only get a
                    // header read here. The frame data is left for streaming at save time, with a
                    // null placeholder key.
                    if ((frameCount > 1) || (UInt32.MaxValue == frameCount))
                    {
                        /* NOTE: We need to open the sequence file, as done below, to get the correct lengths for the various components in case a calibration update had occurred */
                        IntPtr open_context = IntPtr.Zero;
                        // Opening and closing the sequence reads the header and first frame with
                        // the lengths that apply after a calibration update. The context is closed
                        // at once, because no frames are kept open.
                        PhantomWrapper.IRBW_vc_irb_sequence_close(PhantomWrapper.IRBW_vc_irb_sequence_open(irbfileName, out ir_header, out irdata, ir_length, ref open_context));

                        // otherwise, pull the movie data as a stream from a .seq file during serialization, for now just a common name ... 
                        state.Add(@"MovieFrameData", null);
                    }
                    else
                    {
                        // if this is a physical file, then quick convert it to its packed format 
                        string tempFileName = System.IO.Path.GetTempFileName();
                        if (QuickConvertIRBFile(irbfileName, tempFileName))
                        {
                            // load and merge the image file
                            PhantomWrapper.IRBW_vc_irb_get_irdata16(tempFileName, out ir_header, out irdata, ir_length);

                            // take note of the temp file (it needs to be explicitly deleted when done):
                            // the dictionary keeps a copy of it, which DisposeThis deletes
                            AddIRBSourceFileToDictionary(tempFileName, state);
                        }
                        else
                        {
                            // no quick conversion possible, so just load and merge the image file
                            PhantomWrapper.IRBW_vc_irb_get_irdata16(irbfileName, out ir_header, out irdata, ir_length);
                        }
                        DeleteQuietly(tempFileName);
                    }

                    // fill out the remainder of the camera information 
                    ImportIRBCameraInformation(state, (PhantomWrapper.VC_IRB_IRDATA_HEADER)ir_header);

      
                    // fill out the remainder of the IR image information from the segment header and the defined values
                    ImportIRBImageInformation(state, (PhantomWrapper.VC_IRB_IRDATA_HEADER)ir_header, defs_parsed);


                    // move the markers from the definitions dictionary into their OpenAccess storage locations
                    ImportIRBMarkers(state, (PhantomWrapper.VC_IRB_IRDATA_HEADER)ir_header, defs_parsed);


                    // fill out the calibration information for this image
                    ImportIRBCalibrationData(state, (PhantomWrapper.VC_IRB_IRDATA_HEADER)ir_header);


                    // load the first visual source image from the file
                    PhantomWrapper.VC_IRB_VIS_HEADER vis_header;
                    byte[] vis_data;

                    PhantomWrapper.IRBW_vc_irb_get_vis(irbfileName, out vis_header, out vis_data, vis_length);


                    // save away the visual light photo notes
                    ImportIRBVisualLightInformation(state, (PhantomWrapper.VC_IRB_IRDATA_HEADER)ir_header, vis_header, vis_data, defs_parsed);


                    // save away the IR photo notes
                    ImportIRBPhotoNotes(state, (PhantomWrapper.VC_IRB_IRDATA_HEADER)ir_header, vis_header, vis_data, defs_parsed);


                    // fill in the thumbnails for this image
                    ImportIRBThumbnails(state);


                    // store the audio data, if any
                    if(0 < audio_length)
                    {
                        byte[] audio = null;
                        int rval = PhantomWrapper.vc_irb_get_audio_wavefile(irbfileName, out audio);
                        if(0 == rval)
                        {
                            images["Audio.wav"] = audio;
                        }
                    }
                }
            }

            return state;
        }


        /// <summary>
        /// Parse the definitions component of the IRB file
        /// </summary>
        /// <param name="definitionsString">string from the file</param>
        /// <returns>dictionary with keys representing the section and values the contents in that section</returns>
        private static Dictionary<string, Dictionary<string, string>> ParseDefinitions(string definitionsString)
        {
            // The result is empty when the text is null or empty. Otherwise it always holds an
            // "ungrouped" section for lines that come before the first bracketed header.
            Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();

            if(!String.IsNullOrEmpty(definitionsString))
            {
                // create a place to put ungrouped entries if they are there (as in where there isn't a bracketed group marker line)
                Dictionary<string, string> section = new Dictionary<string, string>();
                sections["ungrouped"] = section;

                // Lines are split on CRLF only, so a file with bare LF line ends is read as one
                // line.
                string[] lines = definitionsString.Split(new String[]{"\r\n"}, StringSplitOptions.RemoveEmptyEntries);

                foreach(string line in lines)
                {
                    // use regex to find section entries
                    Regex section_head = new Regex(@"^\[[0-9A-Z_]*\]", RegexOptions.IgnoreCase);
                    if (section_head.IsMatch(line))
                    {
                        string key = section_head.Match(line).Groups[0].Value;
                        section = new Dictionary<string,string>();
                        // A repeated section header replaces the earlier section of that name.
                        // Later lines then go into the new one.
                        sections[key] = section;
                    }
                    else
                    {
                        try
                        {
                            // Only the first two "=" separated parts are used, so in "a=b=c" the
                            // value is "b". Empty parts are removed, so a line like "key=" has no
                            // value and is skipped by the catch.
                            string[] token = line.Split(new String[] { @"=" }, StringSplitOptions.RemoveEmptyEntries);
                            // A later duplicate key overwrites the earlier value within the same
                            // section.
                            section[token[0]] = token[1];
                        }
                        catch
                        {
                            // no op
                        }
                    }
                }
            }

            return sections;
        }
        
        
        
        /// <summary>
        /// This is an import function for IRB files that computes camera info and stores it into the provided dictionary
        /// </summary>
        /// <param name="sourceDictionary">data container</param>
        /// <param name="irHeader">IRB IR data header block</param>
        private static void ImportIRBCameraInformation(Dictionary<string, object> sourceDictionary, PhantomWrapper.VC_IRB_IRDATA_HEADER irHeader)
        {
            // save away the camera information in its proper manner
            try
            {
                THERMAL_IMAGER_INFO_DATA_GPB camera = null;

                // The key is resolved through the known-element tables, so it is
                // "CameraInfo.gpbenc" rather than the short name.
                string tagName = GetKeyFor(@"CameraInfo");
                if(sourceDictionary.ContainsKey(tagName))
                {
                    // remove the traces of the original dummy
                    sourceDictionary.Remove(tagName);
                }


                // linearize the header
                String familyName = irHeader.CameraName;
                String lensName = irHeader.LensName;
                String lensSpec = irHeader.LensSpec;
                String lensSerial = irHeader.LensSerialNumber;

                camera = new THERMAL_IMAGER_INFO_DATA_GPB();

                camera.companyName32Chars = "Selmetra";
                camera.irEngineSerialNumber32Chars = irHeader.LensSerialNumber;
                camera.cameraFamily = TI_FAMILY.TI_FAMILY_PHANTOM;
                String cameraModelName = @"Selmetra Expert Series Camera";

                // The model is inferred only from sensor width. 1024 and 2048 give model number
                // 1024; every other width gives 660.
                switch (irHeader.ImgWidth)
                {
                    // the high resolution sensor widths belong to the TiX1000, all others to the TiX6x0 models
                    case 1024:
                    case 2048:
                        camera.cameraModelNumber = 1024;
                        cameraModelName = @"Selmetra TiX1000";
                        break;

                    default:
                        camera.cameraModelNumber = 660;
                        cameraModelName = @"Selmetra TiX620/TiX640/TiX660";
                        break;
                }

                camera.cameraCapabilityFlags = 0;

                // The serial field joins the model name and the lens serial, e.g. "Selmetra
                // TiX1000, " followed by that serial.
                camera.cameraSerialNumber32Chars = cameraModelName + @", " + irHeader.LensSerialNumber;
                camera.modelName32Chars = cameraModelName;

                camera.endUserPresentationWidth = 960;                                                              // typical Selmetra value 
                camera.endUserPresentationHeight = 720;                                                             // typical Selmetra value 

                camera.thermalImagerEndianness = ENCODING_ENDIANNESS.T_ENCODING_LITTLE_ENDIAN;                        // typical Selmetra value

                camera.thermalImagerThumbnailWidth = 64;                                                               // typical Selmetra value 
                camera.thermalImagerThumbnailHeight = 64;                                                               // typical Selmetra value 
                camera.thermalImagerThumbnailFormat = THUMBNAIL_DATA_FORMAT.THUMBNAIL_DATA_FORMAT_JPEG;               // typical Selmetra value 

                camera.irSensorHeight = irHeader.ImgHeight;                                                           // typical Selmetra value 
                camera.irSensorWidth = irHeader.ImgWidth;                                                             // typical Selmetra value 

                camera.minimumCenterBoxWidth = 10;                                                                      // typical Selmetra value 
                camera.minimumCenterBoxHeight = 10;                                                                     // typical Selmetra value 

                // The largest centre box is three quarters of the sensor, using integer division
                // first. For a width of 640: 640 / 4 * 3 = 480.
                camera.maximumCenterBoxWidth = camera.irSensorWidth / 4 * 3;                                        // typical Selmetra value 
                camera.maximumCenterBoxHeight = camera.irSensorHeight / 4 * 3;                                      // typical Selmetra value 
                
                camera.centerPointPixelIndex = -1;                                                                      // typical Selmetra value 
                camera.numCenterPointPixels = -1;                                                                       // typical Selmetra value 

                camera.cameraCalibrationDate = new CALIBRATION_DATE();                                                  // typical Selmetra value 
                // -1 in every date field marks the camera calibration date as unknown.
                camera.cameraCalibrationDate.calibrationYear4Digits = -1;                                               // typical Selmetra value 
                camera.cameraCalibrationDate.calibrationMonth = -1;                                                     // typical Selmetra value 
                camera.cameraCalibrationDate.calibrationDay = -1;                                                       // typical Selmetra value 
                camera.cameraCalibrationDate.calibrationRun = -1;                                                       // typical Selmetra value 

                camera.softwareVersion = new VERSION_DATA_VGPB();                                                       // typical Selmetra value 
                camera.softwareVersion.versionMajor = 1;                                                                
                camera.softwareVersion.versionMid = 0;
                camera.softwareVersion.versionMin = 0;

                camera.vlSensorHeight = 480;                                                                            // typical Selmetra value 
                camera.vlSensorWidth = 640;                                                                             // typical Selmetra value 

                // camera.distanceReading remains null

                sourceDictionary.Add(tagName, camera);
            }
            catch
            {
                // do nothing
            }
        }
        

        /// <summary>
        /// Save away estimated calibration data into the IS2-like settings dictionary 
        /// </summary>
        /// <param name="sourceDictionary">data container</param>
        /// <param name="irHeader">IRB IR data header block</param>
        private static void ImportIRBCalibrationData(Dictionary<string, object> sourceDictionary, PhantomWrapper.VC_IRB_IRDATA_HEADER irHeader)
        {
            try
            {
                CALIBRATION_DATA_VGPB calibrationData = null;

                // remove the traces of the original dummy
                string tagName = GetKeyFor(@"CalibrationData");
                if (sourceDictionary.ContainsKey(tagName))
                {
                    sourceDictionary.Remove(tagName);
                }

                // create the calibration data based on the dummy data that we know used to be there
                calibrationData = new CALIBRATION_DATA_VGPB();
                calibrationData.cameraCalibrationDate = new CALIBRATION_DATE();
                // The calibration date is the import day, since the file format carries none.
                calibrationData.cameraCalibrationDate.calibrationYear4Digits = DateTime.Now.Year;
                calibrationData.cameraCalibrationDate.calibrationMonth = DateTime.Now.Month;
                calibrationData.cameraCalibrationDate.calibrationDay = DateTime.Now.Day;
                calibrationData.cameraCalibrationDate.calibrationRun = 1;

                // right now, there only exists the single calibration range 
                CALIBRATION_RANGE_INFO_VGPB cri = new CALIBRATION_RANGE_INFO_VGPB();
                cri.calRangeIndex = 0;
                cri.maxCalRangeIndex = 0;
                // Tmin and Tmax are in Kelvin. Adding -273.15 gives Celsius, e.g. 253.15 K becomes
                // -20 °C.
                cri.calRangeMinTempC = irHeader.Tmin + (-273.15f);
                cri.calRangeMaxTempC = irHeader.Tmax + (-273.15f);
                cri.minDisplayableTempC = cri.calRangeMinTempC;
                // When the range starts above 0 °C, the displayable minimum is lowered to 0.
                if(cri.calRangeMinTempC > 0)
                    cri.minDisplayableTempC = 0f;

                cri.maxDisplayableTempC = cri.calRangeMaxTempC;
                cri.minManualPaletteSpanDegreesC = 0.01f;
                cri.minAutoPaletteSpanDegreesC = 1f;

                // One curve is built per calibration range, and only one range exists here.
                for (int counter = 0; counter < 1; counter++)
                {
                    // right now there is only one set of gain parameters, and they were based on the first calibration range:
                    // u( t_scene ) = p1 * [ ( u_observed - p0 ) / ( L(T_obj,Tc) - G_LS0 ) - p2 ]
                    GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB gc = new GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB();
                    gc.startTempC = 0f;
                    gc.endTempC = cri.calRangeMaxTempC;
                    // The curve is fixed at U0 = U2 = 0 and U1 = 0.1, covering 0 °C up to the
                    // range maximum.
                    gc.U0 = gc.U2 = 0f;
                    gc.U1 = 0.1f;

                    cri.geminiUInverseCurves.Add(gc);
                }

                calibrationData.calRangesInfo.Add(cri);


                // add the data to the source dictionary
                sourceDictionary.Add(tagName, calibrationData);
            }
            catch
            {
                // do nothing
            }
        }


        /// <summary>
        /// Save away the IR image information from the segment header and the definitions into the IS2-like settings dictionary 
        /// </summary>
        /// <param name="sourceDictionary">data container</param>
        /// <param name="irHeader">IRB IR data header block</param>
        /// <param name="definitions">IRB definitions block</param>
        private static void ImportIRBImageInformation(Dictionary<string, object> sourceDictionary, PhantomWrapper.VC_IRB_IRDATA_HEADER irHeader, Dictionary<string, Dictionary<string, string>> definitions)
        {
            try
            {
                Dictionary<string, object> images = DictionaryBufferHelpers.GetImagesMainDictionary(sourceDictionary);
                if (null != images)
                {
                    THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = null;

                    // remove the traces of the original dummy
                    string tagName = GetKeyFor(@"IRImageInfo");
                    if (images.ContainsKey(tagName))
                    {
                        images.Remove(tagName);
                    }

                    imageInfo = new THERMAL_IMAGE_INFO_DATA_VGPB();
                    imageInfo.frameIndex = 0;
                    imageInfo.calRangeIndex = 0;
                    imageInfo.imageDateTime = new THERMAL_IMAGE_DATE_TIME();

                    // the image time is counted in days since 1899-12-30, with the time of day as the fraction
                    double imageTime = irHeader.ImgTime;
                    DateTime baseDate = new DateTime(1899, 12, 30);
                    // Casting to int truncates toward zero. A negative value with a fraction would
                    // therefore not split the same way as the OLE Automation convention.
                    DateTime imageDate = baseDate.AddDays((double)(int)imageTime);
                    imageTime -= (int)imageTime;
                    imageTime *= 86400000.0;
                    DateTime timestamp = imageDate.AddMilliseconds(imageTime);
                    imageInfo.imageDateTime.year4Digits = timestamp.Year;
                    imageInfo.imageDateTime.month = timestamp.Month;
                    imageInfo.imageDateTime.day = timestamp.Day;
                    imageInfo.imageDateTime.millisecondsSinceStartOfTheDay = (int)timestamp.TimeOfDay.TotalMilliseconds;

                    imageInfo.irDataWidth = irHeader.ImgWidth;
                    imageInfo.irDataHeight = irHeader.ImgHeight;
                    imageInfo.numHeaderRows = 0;
                    imageInfo.numFooterRows = 0;
                    imageInfo.irDataFormat = IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_FIXEDPOINTTEMPERATURE;
                    // A scale factor of 100 goes with the fixed-point temperature format. This
                    // implies raw values in hundredths of a degree.
                    imageInfo.irScaleFactor = 100;
                    imageInfo.capturedEmissivity = irHeader.Emissivity;
                    imageInfo.capturedBackgroundTempC = (float)TemperatureMath.ConvertTemperatureUnits((double)irHeader.AmbTemp, TemperatureUnit.Kelvin, TemperatureUnit.Celsius);
                    imageInfo.capturedTransmissionFactor = irHeader.TauP;

                    imageInfo.basicPresentationFlags = new THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB();
                    imageInfo.basicPresentationFlags.presentationTempUnits = TEMP_UNIT.CELSIUS;
                    imageInfo.basicPresentationFlags.showRadiometricAnnotations = true;
                    imageInfo.basicPresentationFlags.irAlphaLevel = 255;
                    imageInfo.basicPresentationFlags.pipMode = 0;

                    imageInfo.irPaletteSetup = new IR_PALETTE_DATA_VGPB();
                    imageInfo.irPaletteSetup.paletteSize = 256;
                    imageInfo.irPaletteSetup.paletteScaleMode = PaletteScaleMode.PSM_FIX_BOTH;
                    imageInfo.irPaletteSetup.paletteSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_OFF;
                    imageInfo.irPaletteSetup.ultraContrastMode = PaletteModeType.LINEAR;

                    // the palette range is given as level and span in Kelvin
                    double paletteMinTempC = TemperatureMath.ConvertTemperatureUnits((double)(irHeader.Level - irHeader.Span / 2f), TemperatureUnit.Kelvin, TemperatureUnit.Celsius);
                    double paletteMaxTempC = TemperatureMath.ConvertTemperatureUnits((double)(irHeader.Level + irHeader.Span / 2f), TemperatureUnit.Kelvin, TemperatureUnit.Celsius);
                    // NaN limits from the header are stored as 0 °C so the protobuf fields hold
                    // numbers.
                    if (!double.IsNaN(paletteMinTempC))
                    {
                        imageInfo.irPaletteSetup.paletteRangeMinTempC = (float)paletteMinTempC;
                    }
                    else
                    {
                        imageInfo.irPaletteSetup.paletteRangeMinTempC = 0f;
                    }
                    if (!double.IsNaN(paletteMaxTempC))
                    {
                        imageInfo.irPaletteSetup.paletteRangeMaxTempC = (float)paletteMaxTempC;
                    }
                    else
                    {
                        imageInfo.irPaletteSetup.paletteRangeMaxTempC = 0f;
                    }

                    // The mapping may change the saturation colour choice, so the current value is
                    // passed by ref and written back.
                    PaletteSaturationColorChoice saturationChoice = imageInfo.irPaletteSetup.paletteSaturationColorsChoice;
                    PaletteSchemes paletteScheme = PhantomWrapper.PhantomPaletteToOpenAccessPalette(irHeader.Palette, ref saturationChoice);
                    imageInfo.irPaletteSetup.paletteSaturationColorsChoice = saturationChoice;
                    imageInfo.irPaletteSetup.paletteScheme = paletteScheme;
                    imageInfo.irPaletteSetup.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_DISABLED;
                    imageInfo.irPaletteSetup.tempAlarmRangeMinTempC = 0f;
                    imageInfo.irPaletteSetup.tempAlarmRangeMaxTempC = 0f;

                    // the object distance is given in meters
                    if (!float.IsNaN(irHeader.ObjDistance))
                    {
                        imageInfo.distanceReading = new DISTANCE_READING();
                        imageInfo.distanceReading.distanceInMillimeters = 1000f * irHeader.ObjDistance;
                    }

                    imageInfo.gpsReading = GetGPS(definitions);
                    imageInfo.humidityAdjustment = GetHumidity(definitions);
                    // A missing humidity reading is stored as 0, the same value GetHumidity uses
                    // when it finds no sensor.
                    if (null == imageInfo.humidityAdjustment)
                    {
                        imageInfo.humidityAdjustment = new HUMIDITY_ADJUSTMENT();
                        imageInfo.humidityAdjustment.humidityAdjustment = 0.0;
                    }

                    imageInfo.airTemperatureAdjustment = new AIR_TEMPERATURE_ADJUSTMENT();
                    imageInfo.airTemperatureAdjustment.airTemperatureAdjustment = TemperatureMath.ConvertTemperatureUnits((double)irHeader.PathTemp, TemperatureUnit.Kelvin, TemperatureUnit.Celsius);

                    images.Add(tagName, imageInfo);
                }
            }
            catch
            {
                // do nothing
            }
        }


        private static GPS_READING GetGPS(Dictionary<string, Dictionary<string, string>> definitions)
        {
            GPS_READING gps = null;

            // check if there is a valid GPS reading in there 
            Dictionary<string, string> gpsDefinitions = null;
            // The section key includes its brackets, as ParseDefinitions stores it.
            if (definitions.TryGetValue(@"[GPS]", out gpsDefinitions) && gpsDefinitions != null)
            {
                string satellites = string.Empty;
                gpsDefinitions.TryGetValue(@"Satellites", out satellites);
                // A GPS reading is produced only when the satellite count text is present and not
                // exactly "0". A value like "00" still counts as present.
                if (null != satellites && satellites.CompareTo("0") != 0)
                {
                    gps = new GPS_READING();
                    gps.gpsReading = GPSUtilities.GetGPSReadingNMEAString(gpsDefinitions);
                    // readingValid is 1 only when an NMEA string could be built from the section.
                    gps.readingValid = null != gps.gpsReading ? 1 : 0;
                }
            }

            return gps;
        }

        private static HUMIDITY_ADJUSTMENT GetHumidity(Dictionary<string, Dictionary<string, string>> definitions)
        {
            HUMIDITY_ADJUSTMENT humidity = null;

            // check if there is a valid humidity reading in there 
            Dictionary<string, string> relhumDefinitions = null;
            if (definitions.TryGetValue(@"[TParam]", out relhumDefinitions) && relhumDefinitions != null)
            {
                string relhum = string.Empty;
                relhumDefinitions.TryGetValue(@"RelHum", out relhum);
                // The text "0" counts as no sensor and gives null. A non-numeric value is parsed
                // as 0 but still yields an object.
                if (null != relhum && relhum.CompareTo("0") != 0)
                {
                    int rhint = 0;
                    try
                    {
                        // TryParse does not throw, so the catch never catches a parse failure. A
                        // bad value just leaves rhint at 0.
                        Int32.TryParse(relhum, out rhint);
                        humidity = new HUMIDITY_ADJUSTMENT();    // construct with 0f, which we interpret as a signal that the camera did not detect the sensor
                        humidity.humidityAdjustment = rhint;
                    }
                    catch
                    {
                        // no op
                    }
                }
            }

            return humidity;
        }


        private static bool IsFusionMergeSupported(Dictionary<string, Dictionary<string, string>> definitions)
        {
            bool retval = false;

            // check if there is an enabled and active merge section in there 
            Dictionary<string, string> mergeDefinitions = null;
            if (definitions.TryGetValue(@"[Merge]", out mergeDefinitions) && mergeDefinitions != null)
            {
                string mergeEnabled = string.Empty;
                string fusionActive = string.Empty;
                mergeDefinitions.TryGetValue(@"Enable", out mergeEnabled);
                // Both flags have to parse as "true"/"false", ignoring case; "1" or "0" parse as
                // false. "Activ" is the key spelling the definitions use.
                mergeDefinitions.TryGetValue(@"Activ", out fusionActive);

                bool fMergeEnabled = false;
                bool bFusionActive = false;
               
                bool.TryParse(mergeEnabled, out fMergeEnabled);
                bool.TryParse(fusionActive, out bFusionActive);
                if(fMergeEnabled && bFusionActive)
                    retval = true;
            }

            return retval;
        }

    
        private static bool GetScalingParams(Dictionary<string, Dictionary<string, string>> definitions,  out double irScaleX, out double irScaleY, out double BMPScaleX, out double BMPScaleY, out double irOffsetX, out double irOffsetY, out double BMPOffsetX, out double BMPOffsetY)
        {
            bool success = true;
            Dictionary<string, string> mergeDefinitions = null;
            // Missing keys keep the identity transform of scale 1 and offset 0. A present but
            // non-numeric value throws from Double.Parse, and the caller's catch swallows it.
            irScaleX = 1.0;
            irScaleY = 1.0;
            BMPScaleX = 1.0;
            BMPScaleY = 1.0;
            irOffsetX = 0.0;
            irOffsetY = 0.0;
            BMPOffsetX = 0.0;
            BMPOffsetY = 0.0;
            // check if there is a merge section in there 
            if (definitions.TryGetValue(@"[Merge]", out mergeDefinitions) && mergeDefinitions != null)
            {
                string tempstr = String.Empty;

                if (mergeDefinitions.TryGetValue("IR_Scale_X", out tempstr))
                {
                    irScaleX = Double.Parse(tempstr);
                }
                if (mergeDefinitions.TryGetValue("IR_Scale_Y", out tempstr))
                {
                    irScaleY = Double.Parse(tempstr);
                }
                if (mergeDefinitions.TryGetValue("BMP_Scale_X", out tempstr))
                {
                    BMPScaleX = Double.Parse(tempstr);
                }
                if (mergeDefinitions.TryGetValue("BMP_Scale_Y", out tempstr))
                {
                    BMPScaleY = Double.Parse(tempstr);
                }
                if (mergeDefinitions.TryGetValue("IR_Offset_X", out tempstr))
                {
                    irOffsetX = Double.Parse(tempstr);
                }
                if (mergeDefinitions.TryGetValue("IR_Offset_Y", out tempstr))
                {
                    irOffsetY = Double.Parse(tempstr);
                }
                if (mergeDefinitions.TryGetValue("BMP_Offset_X", out tempstr))
                {
                    BMPOffsetX = Double.Parse(tempstr);
                }
                if (mergeDefinitions.TryGetValue("BMP_Offset_Y", out tempstr))
                {
                    BMPOffsetY = Double.Parse(tempstr);
                }
            }

            return success;
        }


        /// <summary>
        /// Save away the visual light image information that is unique to this image into the IS2-like settings dictionary 
        /// </summary>
        /// <param name="sourceDictionary">data container</param>
        /// <param name="irHeader">IRB IR data header block</param>
        /// <param name="visHeader">IRB VIS data header block</param>
        /// <param name="visDataArray">IRB VIS data buffer</param>
        /// <param name="definitions">IRB definitions block</param>
        private static void ImportIRBVisualLightInformation(Dictionary<string, object> sourceDictionary, PhantomWrapper.VC_IRB_IRDATA_HEADER irHeader, PhantomWrapper.VC_IRB_VIS_HEADER visHeader, byte[] visDataArray, Dictionary<string, Dictionary<string, string>> definitions)
        {
            try
            {
                Dictionary<string, object> images = DictionaryBufferHelpers.GetImagesMainDictionary(sourceDictionary);
                // Fusion metadata is written only when merging is enabled and active. Otherwise
                // the visible-light image goes to the photo notes instead, so the two imports
                // exclude each other.
                if (null != images && IsFusionMergeSupported(definitions))
                {
                    double irScaleX;
                    double irScaleY;
                    double BMPScaleX;
                    double BMPScaleY;
                    double irOffsetX;
                    double irOffsetY;
                    double BMPOffsetX;
                    double BMPOffsetY;
                    GetScalingParams(definitions, out irScaleX, out irScaleY, out BMPScaleX, out BMPScaleY, out irOffsetX, out irOffsetY, out BMPOffsetX, out BMPOffsetY);

                    VL_IMAGE_METADATA_VGPB vlinfo = new VL_IMAGE_METADATA_VGPB();

                    // First, we want to remove this if it already exists
                    string tagName = GetKeyFor("VLImageInfo");
                    if (images.ContainsKey(tagName))
                    {
                        images.Remove(tagName);
                    }

                    if (null != visDataArray)
                    {
                        // run to and from, however, this also will take care of possible transformations 
                        Bitmap visBitmap = null;
                        // The RGB buffer is converted to a 32-bit bitmap, and the bitmap itself is
                        // stored. SaveToZip later writes it as JPEG.
                        BitmapUtilities.RGB_to_ARGB32(visDataArray, (int)visHeader.visWidth, (int)visHeader.visHeight, out visBitmap);
                        MemoryStream mstream = new MemoryStream();
                        visBitmap.Save(mstream, ImageFormat.Jpeg);
                        byte[] backingarray = mstream.ToArray();

                        // store associated visible light image dictionary 
                        string vlImageTag = StringUtilities.EncodingSizeIntoFilename(new Size((int)visHeader.visWidth, (int)visHeader.visHeight), @".jpg");
                        if (images.ContainsKey(vlImageTag))
                        {
                            images.Remove(vlImageTag);
                        }
                        images.Add(vlImageTag, visBitmap);
                    }

                    // store the metadata 
                    // calculate scaled values:
                    int baseWidth = (int)(visHeader.visWidth * BMPScaleX);
                    int baseHeight= (int)(visHeader.visHeight * BMPScaleY);
                    vlinfo.vlDataWidth = (int)visHeader.visWidth;
                    vlinfo.vlDataHeight = (int)visHeader.visHeight;
                    vlinfo.fovImageWidth = irHeader.ImgWidth;
                    vlinfo.fovImageHeight = irHeader.ImgHeight;
                    vlinfo.fovDataRequired = 1;
                    vlinfo.fovDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG;
                    vlinfo.vlDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG;
                    vlinfo.vlOrientation = DATA_ORIENT.DATA_ORIENT_NO_CHANGE;
                    // -1 marks picture-in-picture geometry as unused, since only full-screen
                    // fusion is described.
                    vlinfo.pipModeAreaWidth = -1;          // don't bother ...
                    vlinfo.pipModeAreaHeight = -1;         // don't bother ...
                    vlinfo.pipModeFOVWindowX = -1;          // don't bother ...
                    vlinfo.pipModeFOVWindowY = -1;          // don't bother ...
                    vlinfo.pipModeFOVWindowWidth = -1;     // don't bother ...
                    vlinfo.pipModeFOVWindowHeight = -1;    // don't bother ...
                    vlinfo.fsModeFOVWindowX = 0;
                    vlinfo.fsModeFOVWindowY = 0;
                    vlinfo.fsModeFOVWindowWidth = baseWidth;
                    vlinfo.fsModeFOVWindowHeight = baseHeight;
                    images.Add(tagName, vlinfo);
                }
            }
            catch
            {
                // do nothing
            }
        }


        /// <summary>
        /// Save away fake thumnail information into the IS2-like settings dictionary 
        /// </summary>
        /// <param name="sourceDictionary">data container</param>
        private static void ImportIRBThumbnails(Dictionary<string, object> sourceDictionary)
        {
            try
            {
                // remove the traces of the original dummy
                string tagName = GetKeyFor(@"Thumbnails");
                if (sourceDictionary.ContainsKey(tagName))
                {
                    sourceDictionary.Remove(tagName);
                }

                Dictionary<string, object> thumbnails = new Dictionary<string, object>();

                // fake thumbnail :)
                Size size = new Size(160, 120);
                Bitmap bmp = new Bitmap(
                    size.Width,
                    size.Height,
                    PixelFormat.Format32bppArgb);

                string thumbName = StringUtilities.EncodingSizeIntoFilename(size, @".jpg");
                thumbnails.Add(thumbName, bmp);

                sourceDictionary.Add(tagName, thumbnails);
            }
            catch
            {
                // do nothing
            }
        }
    
        
        /// <summary>
        /// Save away a visual light image as a single Photo Notes item in its proper place in the IS2-like format 
        /// </summary>
        /// <param name="sourceDictionary">data container</param>
        /// <param name="irHeader">IRB IR data header block</param>
        /// <param name="visHeader">IRB VIS data header block</param>
        /// <param name="visDataArray">IRB VIS data buffer</param>
        /// <param name="definitions">IRB definitions block</param>
        private static void ImportIRBPhotoNotes(Dictionary<string, object> sourceDictionary, PhantomWrapper.VC_IRB_IRDATA_HEADER irHeader, PhantomWrapper.VC_IRB_VIS_HEADER visHeader, byte[] visDataArray, Dictionary<string, Dictionary<string, string>> definitions)
        {
            // remove the traces of the original dummy
            try
            {
                string tagName = GetKeyFor(@"PhotoNotes");
                if (sourceDictionary.ContainsKey(tagName))
                {
                    sourceDictionary.Remove(tagName);
                }

                // Photo notes get the visible-light image only when fusion merging is off.
                if (!IsFusionMergeSupported(definitions))
                {
                    // create a dictionary to store all of the photonotes (we always store one separate visible-light image of the original visible-light image
                    Dictionary<string, object> photonotes = new Dictionary<string, object>();

                    // visual image part
                    // create a dictionary to store the images in the photonotes
                    Bitmap visBitmap = null;
                    // When there is no visible-light data, this conversion gets a null buffer, and
                    // the outer catch leaves photo notes out.
                    BitmapUtilities.RGB_to_ARGB32(visDataArray, (int)visHeader.visWidth, (int)visHeader.visHeight, out visBitmap);
                    MemoryStream mstream = new MemoryStream();
                    visBitmap.Save(mstream, ImageFormat.Jpeg);
                    byte[] backingarray = mstream.ToArray();


                    // store associated visible light image 
                    string key = StringUtilities.EncodingSizeIntoFilename(new Size((int)visHeader.visWidth, (int)visHeader.visHeight), @".jpg");
                    Dictionary<string, object> eachphotonote = new Dictionary<string, object>();
                    eachphotonote.Add(key, visBitmap);
                    // Photo notes are numbered folders, and this single note is "0".
                    photonotes.Add("0", eachphotonote);

                    sourceDictionary.Add(tagName, photonotes);
                }
            }
            catch
            {
                // do nothing
            }

        }


        /// <summary>
        /// Remember the original IRB file as a file reference
        /// </summary>
        /// <param name="sourceFileName">source path name</param>
        /// <param name="sourceDictionary">importing dictionary</param>
        /// <returns>true, if successful</returns>
        private static bool AddIRBSourceFileToDictionary(string sourceFileName, Dictionary<string, object> sourceDictionary)
        {
            // we can return this object in this form to our caller
            bool retval = false;
            
            // save away the import file for re-exporting the original file
            try 
            {
                Dictionary<string, object> images = DictionaryBufferHelpers.GetImagesMainDictionary(sourceDictionary);

                if (null != images)
                {
                    // dummy up a container for it
                    if (images.ContainsKey(@"SourceFile.IRB"))
                    {
                        images.Remove(@"SourceFile.IRB");
                    }

                    // The proxy names a new temporary file. It is registered only after the copy
                    // succeeds; otherwise retval stays false.
                    TemporaryFileProxy fp = TemporaryFileProxy.New(null);
                    try
                    {
                        // Overwrite is allowed because the proxy's file may already exist as an
                        // empty placeholder.
                        System.IO.File.Copy(sourceFileName, fp.Filename, true);
                        retval = true;
                    }
                    catch (Exception)
                    {
                        // no op
                    }
                    if (retval)
                    {
                        if (images.ContainsKey(@"SourceIRBFileName"))
                        {
                            // the copy made earlier is replaced, so its file goes now
                            DeleteTemporaryFile(images[@"SourceIRBFileName"] as TemporaryFileProxy);
                            images.Remove(@"SourceIRBFileName");
                        }
                        images.Add(@"SourceIRBFileName", fp);     // note that this is not a copy of the source filename, but rather a file that we made just for this purpose
                    }
                }
            }
            catch (Exception)
            {
                // no op
            }

            return retval;
        }
        
        
        /// <summary>
        /// Save away the marker information into the IS2-like settings dictionary 
        /// </summary>
        /// <param name="sourceDictionary">data container</param>
        /// <param name="irHeader">IRB IR data header block</param>
        /// <param name="definitions">IRB definitions block</param>
        private static void ImportIRBMarkers(Dictionary<string, object> sourceDictionary, PhantomWrapper.VC_IRB_IRDATA_HEADER irHeader, Dictionary<string, Dictionary<string, string>> definitions)
        {
            // remove the traces of the original dummy
            try
            {
                string tagName = GetKeyFor(@"Markers");
                if (sourceDictionary.ContainsKey(tagName))
                {
                    sourceDictionary.Remove(tagName);
                }

                Dictionary<string, object> markers = new Dictionary<string, object>();
                // The standard markers are generated from the sensor size, not read from the file.
                Dictionary<string, object> standardFixedMarkers = DictionaryBufferHelpers.CreateMarkerDataset_Standard(irHeader.ImgWidth, irHeader.ImgHeight);
                Dictionary<string, object> userDefinedMarkers = CreateMarkerDataset_UserDefined(irHeader, definitions);

                // Add containers to the base markers container, and stuff the default marker sets into the base container
                markers.Add(@"Standard", standardFixedMarkers);
                markers.Add(@"UserDefined", userDefinedMarkers);
                sourceDictionary.Add(tagName, markers);
           
            }
            catch
            {
                // do nothing
            }
        }


        /// <summary>
        /// Definition handling for courtesy copies of markers from prefactory IRB files into OA for the IS2 JPV and RS4 filetypes
        /// </summary>
        /// <param name="irHeader">IRB IR data header block</param>
        /// <param name="definitions">IRB definitions block</param>
        /// <returns>user defined markers grouped by shape, or null if there are none</returns>
        private static Dictionary<string, object> CreateMarkerDataset_UserDefined(PhantomWrapper.VC_IRB_IRDATA_HEADER irHeader, Dictionary<string, Dictionary<string, string>> definitions)
        {
            Dictionary<string, object> myUserDefinedMarkers = null;

            foreach (string key in definitions.Keys)
            {
                // Every section whose bracketed name starts with "[MessDef_" becomes one
                // user-defined marker. With no such section the result is null.
                if (key.StartsWith("[MessDef_"))
                {
                    // construct the group for the markers, but only in the case where we have a valid tag
                    if (null == myUserDefinedMarkers)
                    {
                        // we saw the first MessDef_ entry, so construct the bucket ...
                        myUserDefinedMarkers = new Dictionary<string, object>();
                        // All five shape groups are created up front, so each has a folder even
                        // when it stays empty.
                        myUserDefinedMarkers[@"Points"] = new Dictionary<string, object>();
                        myUserDefinedMarkers[@"Lines"] = new Dictionary<string, object>();
                        myUserDefinedMarkers[@"Rectangles"] = new Dictionary<string, object>();
                        myUserDefinedMarkers[@"Ellipses"] = new Dictionary<string, object>();
                        myUserDefinedMarkers[@"Polygons"] = new Dictionary<string, object>();

                    }


                    // retrieve the definition from the definitions dictionary
                    Dictionary<string,string> definition = definitions[key];
                    string strId = string.Empty;
                    string shape = string.Empty;
                    string caption = string.Empty;
                    string showType = string.Empty;
                    string visibleLabel = string.Empty;
                    string ep = string.Empty;
                    string epvalue = string.Empty;

                    definition.TryGetValue("Ident", out strId);
                    definition.TryGetValue("Shape", out shape);
                    definition.TryGetValue("Caption", out caption);
                    definition.TryGetValue("ShowType", out showType);
                    definition.TryGetValue("VisibleLabel", out visibleLabel);
                    // Missing fields are left null by TryGetValue. Emissivity defaults to 0 and
                    // the label flag to false when absent or unparsable.
                    definition.TryGetValue("Emissivity", out epvalue);
                    
                    double emissivity = 0;
                    if (!string.IsNullOrEmpty(epvalue))
                    {
                        Double.TryParse(epvalue, out emissivity);
                    }
                    bool showViewLabel = false;
                    if (!String.IsNullOrEmpty(visibleLabel))
                    {
                        Boolean.TryParse(visibleLabel, out showViewLabel);
                    }

                    
                    // parse the point (n.b. the points are in the fixed form with x,y followed by a comma, we loop for any points)
                    List<Point> points = new List<Point>();
                    foreach (string fieldKey in definition.Keys)
                    {
                        // Point coordinates come from every key starting with "Pnt", in the
                        // section's enumeration order, not in numeric order.
                        if (fieldKey.StartsWith(@"Pnt"))
                        {
                            definition.TryGetValue(fieldKey, out ep);
                            Point point = new Point(-1, -1);   // a special case representing "not sure yet"
                            if(!string.IsNullOrEmpty(ep))
                            {
                                string[] coords = ep.Split(new Char[] { ',' });
                                // Only values of the exact form "x,y" are kept. An unparsable part
                                // becomes 0, because TryParse writes 0 on failure.
                                if (2 == coords.Length)
                                {
                                    int x = -1;
                                    int y = -1;
                                    Int32.TryParse(coords[0], out x);
                                    Int32.TryParse(coords[1], out y);
                                    point = new Point(x, y);
                                    points.Add(point);
                                }
                            }
                        }
                    }


                    // attempt to fill out the appropriate structure here (only if the components can be constructed)
                    Int32 converted = 0;
                    // The Shape code picks the marker type: 2 point, 3 line, 4 rectangle, 6
                    // ellipse, 5 and 7 polygon. Any other code leaves umw null.
                    Int32.TryParse(shape, out converted);
                    USER_DEFINED_MARKER_WRAPPER umw = null;
                    switch (converted)
                    {
                        case 2:     // point
                            umw = DictionaryBufferHelpers.CreateMarkerPoint();
                            umw.markerPoint.markerPixelIndex.X = points[0].X;
                            umw.markerPoint.markerPixelIndex.Y = points[0].Y;
                            umw.markerPoint.characteristics.markerName = caption;
                            umw.markerPoint.characteristics.markerEnabledFlag = showViewLabel;
                            umw.markerPoint.characteristics.markerEmissivity = (float)emissivity;
                            break;

                        case 4:     // rectangle
                            umw = DictionaryBufferHelpers.CreateMarkerRectangle();
                            umw.markerRectangle.markerPixelIndexUL.X = points[0].X;
                            umw.markerRectangle.markerPixelIndexUL.Y = points[0].Y;
                            umw.markerRectangle.markerPixelIndexLR.X = points[1].X;
                            umw.markerRectangle.markerPixelIndexLR.Y = points[1].Y;
                            umw.markerRectangle.characteristics.markerName = caption;
                            umw.markerRectangle.characteristics.markerEnabledFlag = showViewLabel;
                            umw.markerRectangle.characteristics.markerEmissivity = (float)emissivity;
                            break;

                        case 6:     // ellipse
                            umw = DictionaryBufferHelpers.CreateMarkerEllipse();
                            umw.markerEllipse.markerPixelIndexUL.X = points[0].X;
                            umw.markerEllipse.markerPixelIndexUL.Y = points[0].Y;
                            umw.markerEllipse.markerPixelIndexLR.X = points[1].X;
                            umw.markerEllipse.markerPixelIndexLR.Y = points[1].Y;
                            umw.markerEllipse.characteristics.markerName = caption;
                            umw.markerEllipse.characteristics.markerEnabledFlag = showViewLabel;
                            umw.markerEllipse.characteristics.markerEmissivity = (float)emissivity;
                            break;

                        case 3:     // line
                            umw = DictionaryBufferHelpers.CreateMarkerLine();
                            umw.markerLine.markerPixelIndexStart.X = points[0].X;
                            umw.markerLine.markerPixelIndexStart.Y = points[0].Y;
                            umw.markerLine.markerPixelIndexFinish.X = points[1].X;
                            umw.markerLine.markerPixelIndexFinish.Y = points[1].Y;
                            umw.markerLine.characteristics.markerName = caption;
                            umw.markerLine.characteristics.markerEnabledFlag = showViewLabel;
                            umw.markerLine.characteristics.markerEmissivity = (float)emissivity;
                            break;

                        case 5:     // polyline
                        case 7:     // polygon
                            umw = DictionaryBufferHelpers.CreateMarkerPolygon();
                            umw.markerPolygon.characteristics.markerName = caption;
                            umw.markerPolygon.characteristics.markerEnabledFlag = showViewLabel;
                            umw.markerPolygon.characteristics.markerEmissivity = (float)emissivity;
                            foreach (Point p in points)
                            {
                                PointStructure point = new PointStructure();
                                point.X = p.X;
                                point.Y = p.Y;
                                umw.markerPolygon.markerPixelXIndices.Add(point);
                            }
                            break;
                    };

                    // The definition's caption will be the tagName
                    string markerGroup = GProtoHelpers.GetMarkerGroupName(umw);
                    Dictionary<string, object> marker = null;

                    object groupEntry = null;
                    bool found = myUserDefinedMarkers.TryGetValue(markerGroup, out groupEntry);

                    marker = groupEntry as Dictionary<string, object>;

                    // A group name not among the five prepared ones gets its own new folder.
                    if (!found || marker == null)
                    {
                        marker = new Dictionary<string, object>();
                        myUserDefinedMarkers[markerGroup] = marker;
                    }

                    // Markers are keyed by their id key, so two definitions with the same id make
                    // Add throw. The caller's catch then drops the whole user-defined set.
                    marker.Add(GProtoHelpers.GetMarkerIDKey(GProtoHelpers.GetMarkerCharacteristics(umw)), GProtoHelpers.UnwrapMarker(umw));
                }
            }

            return myUserDefinedMarkers;
        }


        /// <summary>
        /// Resolves a general element name to the actual key name of a known IS2 element, which may be the same as the general name
        /// </summary>
        /// <param name="generalName">general name (or prefix of the name) of the element</param>
        /// <returns>the actual key in the dictionary, or an empty string if no known element starts with the general name</returns>
        public static string GetKeyFor(string generalName)
        {
            string result = string.Empty;
            // Resolution is by prefix, in the order folders, protobuf entries, then other root
            // files; the first match wins. For example, "Markers" resolves to the folder name, and
            // "CameraInfo" to "CameraInfo.gpbenc".
            foreach ( string word in _nestedIS2Elements )
            {
                if (word.StartsWith(generalName))
                {
                    result = word;
                    break;
                }
            }

            // An unknown name gives an empty string. Callers then use that empty string as a
            // dictionary key.
            if(string.IsNullOrEmpty(result))
            {
                foreach ( ZipEntityGPBMapEntry entry in _optionalIS2Elements )
                {
                    if(entry.entityName.StartsWith(generalName))
                    {
                        result = entry.entityName;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(result))
            {
                foreach (string word in _miscIS2Elements)
                {
                    if (word.StartsWith(generalName))
                    {
                        result = word;
                        break;
                    }
                }
            }

            return result;
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1801:ReviewUnusedParameters", Justification = "A FileLoader implementation must have a (possibly null argument) initial state function")]
        public ZipFileLoader(Dictionary<string, object> privateState)
        {
            // no op
        }


        public void Dispose()
        {
            // no op
        }


        /// <summary>
        /// Disposes all of the content of the specified dictionary.
        /// </summary>
        /// <param name="state">FileLoaderInterface state</param>
        private static void DeleteQuietly(string fileName)
        {
            try
            {
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception)
            {
                // no op
            }
        }

        /// <summary>
        /// Deletes the file of a proxy whatever its reference count (a proxy whose count has
        /// dropped to zero has already given its file up).
        /// </summary>
        private static void DeleteTemporaryFile(TemporaryFileProxy proxy)
        {
            try
            {
                if (proxy != null)
                {
                    DeleteQuietly(proxy.Filename);
                }
            }
            catch (Exception)
            {
                // no op
            }
        }

        public void DisposeThis(Dictionary<string, object> state)
        {
            if (state != null)
            {
                foreach (string key in state.Keys)
                {
                    object value = state[key];

                    // Nested dictionaries are walked recursively. Any string value that names an
                    // existing file is deleted, because such files are treated as owned by this
                    // state.
                    if (value is Dictionary<string, object>)
                    {
                        DisposeThis(value as Dictionary<string, object>);
                    }
                    else if (value is TemporaryFileProxy)
                    {
                        // the copies of imported IRB files
                        DeleteTemporaryFile((TemporaryFileProxy)value);
                    }
                    else if (value is string && File.Exists((string)value))
                    {
                        string filename = (string)value;

                        try
                        {
                            File.Delete(filename);
                        }
                        catch (Exception)
                        {
                            // no op
                        }
                    }
                }
                // Only the local parameter is cleared, not the caller's reference.
                state = null;
            }
        }


        /// <summary>
        /// Deserializes an IS2 file to a dictionary
        /// </summary>
        /// <param name="fileName">a fully qualified path to an IS2 file</param>
        /// <param name="log">warning and error encountered during processing</param>
        /// <param name="showProgressBar">center dialog progress bar, input only</param>
        /// <returns>IS2 file's contents</returns>
        public Dictionary<string, object> Deserialize(string fileName, IDebuggingLogger log, bool showProgressBar)
        {
            Dictionary<string, object> dictionary = null;
            if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
            {
                log.LogData.AppendLine("IRAccess.ZipFileLoader.Deserialize(fileName,...) entered");
            }
            // Non-zip files give null without an exception.
            if(CanHandleThisFile(fileName))
            {
                using (ZipFile zf = new ZipFile(fileName))
                {
                    dictionary = (Deserialize(zf, log, showProgressBar));
                }
            }
            if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
            {
                log.LogData.AppendLine("IRAccess.ZipFileLoader.Deserialize(fileName,...) exiting");
            }

            return dictionary;
        }


        /// <summary>
        /// Deserializes an IS2 or IS3 file to a dictionary, as the latter both use the same zip file packing, despite the differences in their contents
        /// </summary>
        /// <param name="stream">binary stream positioned at the beginning of an IS2 or IS3 zip archive</param>
        /// <param name="log">an optional log implementation</param>
        /// <param name="showProgressBar">UI indicator (if controlling a UI)</param>
        /// <returns>the file content as a state dictionary</returns>
        public Dictionary<string, Object> Deserialize(Stream stream, IDebuggingLogger log, bool showProgressBar)
        {
            Dictionary<string, Object> contents = null;
            if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
            {
                log.LogData.AppendLine("IRAccess.ZipFileLoader.Deserialize(strm,...) entered");
            }

            try
            {
                // Read starts at the stream's current position. Any failure, including a zip that
                // cannot be read, gives null.
                using (ZipFile zf = ZipFile.Read(stream))
                {
                    contents = Deserialize(zf, log, showProgressBar);
                }
            }
            catch
            {
                contents = null;
            }
            if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
            {
                log.LogData.AppendLine("IRAccess.ZipFileLoader.Deserialize(strm,...) exiting");
            }
            return contents;
        }


        /// <summary>
        /// Deserializes a zip file (IS2 by default, the format inspired from this single code base, and common across all) to a dictionary
        /// </summary>
        /// <param name="zf">reference to an opened ZipFile object</param>
        /// <param name="log">warning and error encountered during processing</param>
        /// <param name="showProgressBar">center dialog progress bar, input only</param>
        /// <returns>IS2 file's contents</returns>
        public static Dictionary<string, object> Deserialize(ZipFile zf, IDebuggingLogger log, bool showProgressBar)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
            {
                log.LogData.AppendLine("IRAccess.ZipFileLoader.Deserialize(zf,...) entered");
            }
            IEnumerator enm = zf.GetEnumerator();
            while (enm.MoveNext())
            {
                ZipEntry e = enm.Current as ZipEntry;
                
                // This code is here to remove the parent directory that some writers put into the paths of IS2 files: "SELVEVO_..../"
                string fileEntryName = e.FileName;
                // The pattern is a regular expression, so each dot matches any single character.
                // Any "SELVEVO_" prefix with four more characters and a slash is matched, and
                // Regex.Replace strips it wherever it occurs in the entry name.
                string searchPath = @"SELVEVO_..../";

                if(Regex.IsMatch(fileEntryName, searchPath))
                    fileEntryName = Regex.Replace(fileEntryName, searchPath, @"");

                // Create a stream to contain the unzipped bytes 
                // Extract the current zipentry into it.
                Stream outStream = null;
                string tempDeserializeFile = string.Empty;
                long estimatedFileSize = e.UncompressedSize;

                // Entries whose uncompressed size is at most MAX_REASONABLE_COMPONENT_SIZE are
                // extracted into memory; anything larger goes to a temporary file so a big entry
                // does not have to be held in RAM. The temporary file is deleted again at the end
                // of each loop pass.
                if (estimatedFileSize <= MAX_REASONABLE_COMPONENT_SIZE)      // let this thing get to about 50MB
                {
                    outStream = new MemoryStream();
                }
                else
                {
                    tempDeserializeFile = System.IO.Path.GetTempFileName();
                    outStream = new FileStream(tempDeserializeFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);   // always use temporary files for really big data files
                }

                try
                {
                    e.Extract(outStream);
                    // Extract leaves the position at the end of the written data. Every reader
                    // below starts at the current position, so the stream must be rewound first.
                    outStream.Seek(0, SeekOrigin.Begin);
                }
                catch (Exception)
                {
                    if (null != outStream)
                    {
                        outStream.Close();
                    }
                    // One entry that fails to extract aborts the whole archive. The caller gets
                    // null, not a partial dictionary.
                    return null;
                }
                
                // Determine if this is one we descend into
                bool loaded = false;
                char[] separators = @"/".ToCharArray();
                // Only entries with a path separator whose first segment names a known folder are
                // routed into nested dictionaries. Everything else is keyed at the root by its
                // full entry name.
                if(fileEntryName.Contains(separators[0]))
                {
                    string[] top = fileEntryName.Split(separators);
                    foreach (string key in _nestedIS2Elements)
                    {
                        // The folder name is matched case-insensitively, but the nested keys are
                        // created from the path segments exactly as written in the archive.
                        if (0 == string.Compare(key, top[0], true))
                        {
                            // When the nested loader declines an entry, the raw bytes are stored
                            // at the root under the full path name, so the content survives a
                            // later save.
                            if (!HandleNestedElementLoading(ref dictionary, top, outStream, log))
                            {
                                // otherwise, just dump it into its corresponding bin
                                byte[] bytes = new byte[estimatedFileSize];
                                outStream.Read(bytes, 0, (int)estimatedFileSize);
                                string keyName = FixupFileName(fileEntryName);
                                dictionary.Add(keyName, bytes);
                                
                            }

                            loaded = true;
                            break;
                        }
                    }
                }

                if(!loaded)
                {
                    object element = LoadElementFromStream(fileEntryName, outStream, log);
                    if(null != element)
                    {
                        try
                        {
                            string keyName = FixupFileName(fileEntryName);
                            // The indexer is used here, not Add, so a later entry with the same
                            // fixed-up name overwrites an earlier one instead of throwing.
                            dictionary[keyName] = element;
                            loaded = true;
                        }
                        catch
                        {
                            // no op
                        }
                    }
                }

                if (null != outStream)
                {
                    outStream.Close();
                    outStream = null;
                }

                // toss the temporary file to minimize working footprint
                if (!String.IsNullOrEmpty(tempDeserializeFile) && System.IO.File.Exists(tempDeserializeFile))
                {
                    try
                    {
                        System.IO.File.Delete(tempDeserializeFile);
                    }
                    catch
                    {
                        // no op
                    }
                }
            }
            // An archive that yields no entries is reported as null, the same result a failed
            // extraction gives.
            if (0 == dictionary.Count)
            {
                dictionary.Clear();
                dictionary = null;
            }
            if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
            {
                log.LogData.AppendLine("IRAccess.ZipFileLoader.Deserialize(zf,...) exiting");
            }
            return dictionary;
        }

        private static string FixupFileName(string fileEntryName)
        {
            // Special case to interpolate the import name into the dictionary, so that it will get exported into the proper name
            string keyName = fileEntryName;
            // Any entry whose name starts with "Audio.wav" (any casing or suffix) is stored under
            // exactly "Audio.wav". This is the key the IRB import writes and the name SaveToZip
            // exports.
            if (fileEntryName.StartsWith(@"Audio.wav", StringComparison.InvariantCultureIgnoreCase))
            {
                keyName = @"Audio.wav";
            }
            return keyName;
        }

        /// <summary>
        /// This is a helper function for Deserialize which calls a simple recursive routine to place content very specifically
        /// </summary>
        /// <param name="dictionary">target dictionary for containing loaded content</param>
        /// <param name="pathSegments">the Split result of the FileEntry's export name that caused us to call in here</param>
        /// <param name="entryStream">containing readable stream</param>
        /// <param name="log">a debugging logger, if available</param>
        /// <returns>true if loaded, false otherwise</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "There are a multitude of ways that we can deserialize elements, depending on their type")]
        protected static bool HandleNestedElementLoading(ref Dictionary<string, Object> dictionary, string[] pathSegments, Stream entryStream, IDebuggingLogger log)
        {
            bool loaded = false;
            if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
            {
                log.LogData.AppendLine("IRAccess.ZipFileLoader.HandleNestedElementLoading(ref dict<str,obj>,...) entered");
            }

            Dictionary<string, Object> parentDictionary = dictionary;

            // walk/create the dictionary to the penultimate element
            for (int walkingDictionary = 0; walkingDictionary < pathSegments.Length - 1; walkingDictionary++)
            {
                string key = pathSegments[walkingDictionary];
                if (!parentDictionary.ContainsKey(key))
                {
                    Dictionary<string, Object> subDictionary = new Dictionary<string, Object>();
                    string keyName = FixupFileName(key);
                    // A new folder is added under the fixed-up name, but the lookup on the next
                    // pass uses the raw segment. The two only differ for names beginning with
                    // "Audio.wav".
                    parentDictionary.Add(keyName, subDictionary);
                    parentDictionary = subDictionary;
                }
                else
                {
                    parentDictionary = parentDictionary[key] as Dictionary<string, Object>;
                }
            }

            // parentDictionary is now the dictionary which will hold the final key
            if (parentDictionary != null)
            {
                bool hasTwoParents = false;
                object value = null;

                // isolate the key name into a temp string to make this sneak through Lint's Rules as not Culture-Sensitive
                string finalKey = pathSegments[pathSegments.Length - 1];

                if (0 == string.Compare(pathSegments[0], GetKeyFor(@"Markers"), true) && 0 == string.Compare(pathSegments[1], GetKeyFor(@"UserDefined"), true))
                {
                    value = LoadUserDefinedMarker(entryStream, pathSegments[2], log);
                    hasTwoParents = true;
                }


                if (!hasTwoParents)
                {
                    // do this here, because LoadElementFromStream has no way of determining the correct name
                    if (finalKey.CompareTo(@"SourceIRBFileName") == 0)
                    {
                        value = null;
                        hasTwoParents = true;
                    }

                    if (finalKey.CompareTo(@"SourceFile.IRB") == 0)
                    {
                        // The copy buffer is capped at MAX_REASONABLE_COMPONENT_SIZE bytes. Larger
                        // entries are copied in several passes of at most buffer length minus one
                        // bytes each.
                        long estimatedFileSize = entryStream.Length;
                        if (estimatedFileSize > MAX_REASONABLE_COMPONENT_SIZE)      // let this thing get to about 50MB
                            estimatedFileSize = (long)MAX_REASONABLE_COMPONENT_SIZE;
                        byte[] bytes = new byte[estimatedFileSize];
                        TemporaryFileProxy fp = TemporaryFileProxy.New(null);
                        FileStream fw = new FileStream(fp.Filename, FileMode.OpenOrCreate, FileAccess.Write);
                        fw.Position = 0;

                        // The loop ends on the byte count taken from the stream length; the cast
                        // to int limits this to about 2 GB. The entry stream was rewound by the
                        // caller, so the copy starts at the first byte.
                        int bytesRemaining = (int)entryStream.Length;
                        while (0 < bytesRemaining)
                        {
                            int bytesRead = entryStream.Read(bytes, 0, bytes.Length - 1);
                            fw.Write(bytes, 0, bytesRead);
                            bytesRemaining -= bytesRead;
                        }
                        fw.Close();

                        // The raw IRB bytes are kept only as a temporary file behind a proxy,
                        // stored under SourceIRBFileName. SaveToZip writes that file back out as
                        // SourceFile.IRB, which gives the round trip.
                        parentDictionary[@"SourceIRBFileName"] = fp;
                 
                        // takes care of saving the value into the dictionary
                        loaded = true;
                        // This marks the entry as handled, so the generic loader below does not
                        // read the now exhausted stream a second time.
                        hasTwoParents = true;
                    }
                }

                if (!hasTwoParents)
                {
                    value = LoadElementFromStream(finalKey, entryStream, log);
                }

                // the above test also handles the special case of PNG file in Phantom IS2 and IRB for the most part, but it did not provide it's export name properly, which destroyed saving files with Phantom IS2 or IRB containing one
                if (null != value)
                {
                    string keyName = FixupFileName(finalKey);
                    parentDictionary[keyName] = value;
                    loaded = true;
                }
			}

            if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
            {
                log.LogData.AppendLine("IRAccess.ZipFileLoader.HandleNestedElementLoading(ref dict<str,obj>,...) exiting");
            }
            return loaded;
        }


        /// <summary>
        /// Handle creation of the known user defined markers here
        /// </summary>
        /// <param name="entryStream">incoming data stream to deserialize</param>
        /// <param name="markerGroup">name of the marker group</param>
        /// <param name="log">debugging log</param>
        /// <returns>deserialized marker object</returns>
        private static object LoadUserDefinedMarker(Stream entryStream, string markerGroup, IDebuggingLogger log)
        {
            object loadedObject = null;
            if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
            {
                log.LogData.AppendLine("IRAccess.ZipFileLoader.LoadUserDefinedMarker(strm,...) entered");
            }
            
            // protobuf deserialize the user defined markers, which are always wrapped inside the wrapper object for containment
            try
            {
                // The first attempt reads the wrapper type. On failure the stream is rewound and
                // read again as the bare marker type chosen by the folder name.
                entryStream.Seek(0, SeekOrigin.Begin);
                loadedObject = ProtoBuf.Serializer.NonGeneric.Deserialize(typeof(USER_DEFINED_MARKER_WRAPPER), entryStream);
            }
            catch
            {
                // file may have been created by a writer that stores the unwrapped marker types
                try
                {
                    entryStream.Seek(0, SeekOrigin.Begin);
                    // Only the five group names created on import are known here. Any other folder
                    // name leaves the result null, and the caller then keeps the raw bytes.
                    switch (markerGroup)
                    {
                        case @"Points":
                            loadedObject = ProtoBuf.Serializer.NonGeneric.Deserialize(typeof(USER_DEFINED_MARKER_POINT), entryStream);
                            break;
                        case @"Lines":
                            loadedObject = ProtoBuf.Serializer.NonGeneric.Deserialize(typeof(USER_DEFINED_MARKER_POINT_LINE), entryStream);
                            break;
                        case @"Rectangles":
                            loadedObject = ProtoBuf.Serializer.NonGeneric.Deserialize(typeof(USER_DEFINED_MARKER_RECTANGLE), entryStream);
                            break;
                        case @"Ellipses":
                            loadedObject = ProtoBuf.Serializer.NonGeneric.Deserialize(typeof(USER_DEFINED_MARKER_POINT_ELLIPSE), entryStream);
                            break;
                        case @"Polygons":
                            loadedObject = ProtoBuf.Serializer.NonGeneric.Deserialize(typeof(USER_DEFINED_MARKER_POINT_POLYGON), entryStream);
                            break;
                    }
                }
                catch(Exception e)
                {
                    if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
                    {
                        log.LogData.AppendLine("IRAccess.ZipFileLoader.LoadUserDefinedMarker (mg='"+markerGroup.ToString()+"') caught exception: "+e.Message);
                        log.LogData.AppendLine("\tStacktrace: "+e.StackTrace);
                    }
                }
            }

            if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
            {
                log.LogData.AppendLine("IRAccess.ZipFileLoader.LoadUserDefinedMarker(strm,...) exiting");
            }

            return loadedObject;
        }


        /// <summary>
        /// Deserializes a single archive entry according to its file extension
        /// </summary>
        /// <param name="endpointFilename">file name from the zip archive</param>
        /// <param name="inputStream">an input stream which the caller must use appropriately</param>
        /// <param name="log">a debugging logger if available</param>
        /// <returns>deserialized object</returns>
        protected static object LoadElementFromStream(string endpointFilename, Stream inputStream, IDebuggingLogger log)
        {
            object loaded = null;
            if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
            {
                log.LogData.AppendLine("IRAccess.ZipFileLoader.LoadElementFromStream('"+endpointFilename+"',...) entered");
            }
            bool loadSuccess = false;

            // consistently, use an explicit know cast
            Int64 length = (Int64)inputStream.Length;
            string file_extension = System.IO.Path.GetExtension(endpointFilename);  

            // ".gpbenc" entries are only decoded when their bare name matches one of the
            // _optionalIS2Elements names, ignoring case. Any other .gpbenc name falls through to
            // the raw byte copy at the end.
            if (!loadSuccess && string.Compare(@".gpbenc", file_extension, true) == 0)
            {
                // close enough, now resolve it as early as we can
                try
                {
                    foreach (ZipEntityGPBMapEntry entry in _optionalIS2Elements)
                    {
                        if (0 == string.Compare(endpointFilename, entry.entityName, true))
                        {
                            if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
                            {
                                log.LogData.AppendLine("\tLoadElementFromStream deserializing data of type: " + entry.GPBMapEntryType.Name);
                            }

                            try
                            {
                                // protobuf-net reads from the current position up to the end of
                                // the stream, so the caller must hand over a rewound stream.
                                loaded = ProtoBuf.Serializer.NonGeneric.Deserialize(entry.GPBMapEntryType, inputStream);
                            }
                            catch(System.Exception)
                            {
                                //handle the old form of the THERMAL_IMAGE_INFO_DATA_VGPB gracefully 
                                inputStream.Seek(0, SeekOrigin.Begin);
                                // Any decode failure is retried as the older image-info layout and
                                // converted. This also runs for entries that are not image info at
                                // all. If that retry also throws, the outer catch leaves
                                // loadSuccess false, and the entry falls back to raw bytes.
                                loaded = ProtoBuf.Serializer.NonGeneric.Deserialize(typeof(THERMAL_IMAGE_INFO_DATA_VGPB_OLD), inputStream);
                                loaded = ConvertToNewVGPB((THERMAL_IMAGE_INFO_DATA_VGPB_OLD)loaded);
                            }

                            loadSuccess = true;
                            if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
                            {
                                log.LogData.AppendLine("\tLoadElementFromStream deserialized data of type: " + entry.GPBMapEntryType.Name);
                            }
							
                            break;
                        }
                    }
                }
                catch (System.Exception e1)
                {
                    if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
                    {
                        log.LogData.AppendLine("\tLoadElementFromStream gpb deserializing failure: " + e1.Message);
                    }
                }
            }

            // The FusionImage.jpg gets its own handler because of special instance requirements
            if (!loadSuccess)
            {
                if ((0 == string.Compare(@".jpg", file_extension, true)) || (0 == string.Compare(@".png", file_extension, true)))
                {
                    try
                    {
                        // Image files are kept as their encoded bytes, not as Bitmaps. This avoids
                        // holding decoded pixels and keeps the exact file content for re-export.
                        byte[] data = new byte[length];
                        inputStream.Read(data, 0, (int)length);
                        loaded = data;
                        loadSuccess = true;
                    }
                    catch (System.Exception e2)
                    {
                        loaded = null;
                        if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
                        {
                            log.LogData.AppendLine("\tLoadElementFromStream jpg deserializing failure: " + e2.Message);
                        }
                    }
                }
            }

            // The Annotations get their own handler because of special instance requirements
            if (!loadSuccess && (0 == string.Compare(@".xml", file_extension, true)))
            {
                try
                {
                    XmlDocument xml = new XmlDocument();
                    // Clearing the resolver stops the loader from fetching external DTDs or
                    // entities while parsing.
                    xml.XmlResolver = null;
                    xml.Load(inputStream);
                    loaded = xml;
                    loadSuccess = true;
                }
                catch (System.Exception e3)
                {
                    if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
                    {
                        log.LogData.AppendLine("\tLoadElementFromStream xml deserializing failure: " + e3.Message);
                    }
                }
            }

            if (!loadSuccess && (0 == string.Compare(@".json", file_extension, true)))
            {
                try
                {
                    // A StreamReader with encoding detection reads the UTF-16 text that the string
                    // AddEntry writes (it writes Encoding.Unicode).
                    loaded = new System.IO.StreamReader(inputStream, true).ReadToEnd();
                    loadSuccess = true;
                }
                catch (System.Exception e)
                {
                    if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
                    {
                        log.LogData.AppendLine("\tLoadElementFromStream json deserializing failure: " + e.Message);
                    }
                }
            }

            if (!loadSuccess)
            {
                if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
                {
                    log.LogData.AppendLine("\tLoadElementFromStream deserializing binary");
                }
                // The fallback rewinds first, because a failed decoder above may have consumed
                // part of the stream.
                inputStream.Position = 0;
                int sizeOf = (int)inputStream.Length;
                byte[] rawdata = new byte[sizeOf];
                inputStream.Read(rawdata, 0, sizeOf);
                loaded = rawdata;
                if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
                {
                    log.LogData.AppendLine("\tLoadElementFromStream deserialized binary");
                }
            }
            if (null != log && DebugLogArea.DataFileLoading == (log.LoggingArea & DebugLogArea.DataFileLoading) && DebugLogLevels.DeepTracing == (log.LoggingLevel & DebugLogLevels.DeepTracing))
            {
                log.LogData.AppendLine("IRAccess.ZipFileLoader.LoadElementFromStream('"+endpointFilename+"',...) exiting");
            }
            return loaded;
        }


        /// <summary>
        /// Converts older serialized THERMAL_IMAGE_INFO_DATA_VGPB objects to the newer serialized objects, so that an update of objects is not necessary
        /// </summary>
        /// <param name="oldType">object in the old form</param>
        /// <returns>object in the new form</returns>
        protected static THERMAL_IMAGE_INFO_DATA_VGPB ConvertToNewVGPB(THERMAL_IMAGE_INFO_DATA_VGPB_OLD oldType)
        {
            // Fields are copied one by one, so anything new in the current type is left at its
            // default.
            THERMAL_IMAGE_INFO_DATA_VGPB retVal = new THERMAL_IMAGE_INFO_DATA_VGPB();
            retVal.frameIndex = oldType.frameIndex;
            retVal.calRangeIndex = oldType.calRangeIndex;
            retVal.imageDateTime = oldType.imageDateTime;
            retVal.irDataWidth = oldType.irDataWidth;
            retVal.irDataHeight = oldType.irDataHeight;
            retVal.numHeaderRows = oldType.numHeaderRows;
            retVal.numFooterRows = oldType.numFooterRows;
            retVal.irDataFormat = oldType.irDataFormat;
            retVal.irScaleFactor = oldType.irScaleFactor;
            retVal.capturedEmissivity = oldType.capturedEmissivity;
            retVal.capturedBackgroundTempC = oldType.capturedBackgroundTempC;
            retVal.capturedTransmissionFactor = oldType.capturedTransmissionFactor;
            retVal.basicPresentationFlags = oldType.basicPresentationFlags;
            retVal.irPaletteSetup = oldType.irPaletteSetup;
            retVal.irOrientation = oldType.irOrientation;
            retVal.irDataEncoding = oldType.irDataEncoding;
            retVal.irFpaTempC = oldType.irFpaTempC;
            retVal.compassReading = oldType.compassReading;
            retVal.distanceReading = oldType.distanceReading;
            retVal.gpsReading = oldType.gpsReading;
            retVal.cameraPaletteScaling = oldType.cameraPaletteScaling;
            retVal.airTemperatureAdjustment = oldType.airTemperatureAdjustment;
            retVal.humidityAdjustment = oldType.humidityAdjustment;
            return retVal;
        }


        /// <summary>
        /// Create an IS2 file.
        /// </summary>
        /// <param name="fileName">fully qualified filename</param>
        /// <param name="loadable">base class</param>
        /// <param name="log">a debugging logger if availalbe</param>
        /// <param name="showProgressBar">UI indicator for center dialog progress bar</param>
        /// <returns>true, if the file was saved</returns>
        public bool Serialize(string fileName, IRLoadable loadable, IDebuggingLogger log, bool showProgressBar)
        {
            // Only objects that expose their state dictionary can be saved; anything else returns
            // false.
            bool success = false;
            StateSerialization saveItem = loadable as StateSerialization;
            
            if (null != saveItem)
            {
                Dictionary<string, Object> dictionary = null;
                dictionary = saveItem.State;

                // The palette fix-up changes the caller's live state dictionary, not a copy,
                // before writing.
                ConvertData(dictionary, log); // always fix it before putting out into the world.

                success = SaveToZip(fileName, dictionary, log, showProgressBar);
            }
            return success;
        }


        /// <summary>
        /// This is the handler for saving into an IS2 or IS3 ZipFile format 
        /// </summary>
        /// <param name="fileName">output filename</param>
        /// <param name="state">dictionary containing data</param>
        /// <param name="log">a debugging logger if availalbe</param>
        /// <param name="showProgressBar">UI indicator for center dialog progress bar</param>
        /// <returns>true, if all entries were saved</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static bool SaveToZip(string fileName, Dictionary<string, Object> state, IDebuggingLogger log, bool showProgressBar)
        {
            bool retVal = false;
            // A proxy file may be removed once nothing references it. References are taken while
            // the zip is built and released only after zip.Save, because the stream entries are
            // read lazily during the save.
            List<TemporaryFileProxy> temporaryFiles = null;  // keeps the temporary file references alive while the zip file is being saved
            // FileMode.Create truncates an existing file, so a failed save can leave an empty or
            // partial file behind.
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                using (ZipFile zip = new ZipFile())
                {
                    if (null != zip)
                    {
                        try
                        {
                            retVal = SaveToZip(zip, string.Empty, state, out temporaryFiles, log, showProgressBar);
                            // DotNetZip reads the added entry sources at this point, so every
                            // source stream and temporary file must still exist here.
                            zip.Save(fs);
                        }
                        catch
                        {
                            retVal = false;
                        }
                    }
                }
                fs.Close();
            }
            if(null != temporaryFiles)
            {
                foreach (TemporaryFileProxy temporary in temporaryFiles)
                {
                    temporary.ReleaseReference();
                }
                temporaryFiles.Clear();
                temporaryFiles = null;
            }
            return retVal;
        }
        


        /// <summary>
        /// Helper function saving the fully specified dictionary structure into an IS2 file object
        /// </summary>
        /// <param name="zip">common ZipFile object</param>
        /// <param name="pathPrefix">path under evaluation from state dictionary</param>
        /// <param name="state">dictionary object</param>
        /// <param name="temporaryFiles">passing list of temporary files that are being created upon demand</param>
        /// <param name="log">a debugging logger if availalbe</param>
        /// <param name="showProgressBar">be able to control center dialog progress bar</param>
        /// <returns>true, if all entries were saved</returns>
        public static bool SaveToZip(ZipFile zip, string pathPrefix, Dictionary<string, Object> state, out List<TemporaryFileProxy> temporaryFiles, IDebuggingLogger log, bool showProgressBar)
        {
            bool retVal = true;
            MemoryStream ms = null;
            temporaryFiles = new List<TemporaryFileProxy>();
            try
            {
                bool didsomething = false;
                foreach (string key in state.Keys)
                {
                    // Keys starting with "_temp" are never exported. If the value is a path to an
                    // existing file, that file is deleted as a side effect of saving.
                    if(key.StartsWith(@"_temp"))
                    {
                        // no, we never export the temp stuff, and clean up immediately 
                        try
                        {
                            object tempValue = null;
                            state.TryGetValue(key, out tempValue);
                            string tempPath = tempValue as string;
                            if (null != tempPath && !string.IsNullOrEmpty(tempPath) && System.IO.File.Exists(tempPath))
                            {
                                System.IO.File.Delete(tempPath);
                            }
                        }
                        catch
                        {
                            // no op
                        }
                        continue;
                    }

                    object item = state[key];
                    didsomething = false;
                    string exportName = string.Empty;
                    if (string.IsNullOrEmpty(pathPrefix))
                    {
                        exportName = key;
                    }
                    else
                    {
                        // Entry names are built with "/" separators. This matches the split done
                        // in Deserialize, so nested dictionaries round-trip into the same folder
                        // structure.
                        exportName = pathPrefix + @"/" + key;
                    }

                    // dispatch on type of the dictionary element
                    
                    // Streaming header is a special case
                    if (!didsomething && key.StartsWith("Streaming.Header"))
                    {
                        try
                        {
                            object val = null;
                            if (state.TryGetValue(key, out val))
                            {
                                byte[] buffer;
                                if (StreamingHeaderHandler.HeaderToPersistentForm((StreamingHeaderHandler.StreamingHeader)val, out buffer) && buffer.Length > 0)
                                {
                                    AddEntry(zip, exportName, buffer);
                                    didsomething = true;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    // Source IRB file is also special - the interior of the state object for this particular one is automatically deleted as soon as there is no more references
                    if (!didsomething)
                    {
                        // The in-memory SourceFile.IRB key is never written. The IRB content is
                        // exported only through the SourceIRBFileName proxy below.
                        if (key.StartsWith(@"SourceFile.IRB"))
                        {
                            // this one is intentionally skipped, as it is dummied up, but never the original file, so 
                            // isn't of any use to anyone outside of OA!
                            continue;
                        }
                        if (key.StartsWith(@"SourceIRBFileName"))
                        {
                            object filenname = null;
                            if (state.TryGetValue(@"SourceIRBFileName", out filenname) && null != filenname)
                            {
                                TemporaryFileProxy tfp = filenname as TemporaryFileProxy;
                                // The reference added here is released by the top-level SaveToZip
                                // after zip.Save, which keeps the temporary file alive until its
                                // stream has been read.
                                tfp.AddReference();
                                temporaryFiles.Add(tfp);
                                string irbSource = tfp.Filename;

                                if (!string.IsNullOrEmpty(irbSource) && System.IO.File.Exists(irbSource))
                                {
                                    // n.b. temporary fix to support round trip preservation of IRB single file radiometric detail in the stream
                                    System.IO.FileStream tempStream = new System.IO.FileStream(irbSource, FileMode.Open, FileAccess.Read);
                                    // The prefix is prepended even when it is empty, giving
                                    // "/SourceFile.IRB" at the root. On load the leading empty
                                    // segment sends this entry down the nested path.
                                    exportName = pathPrefix + @"/SourceFile.IRB";
                                    AddEntry(zip, exportName, tempStream);
                                    didsomething = true;
                                }
                            }
                        }
                    }

                    // Serializable objects are second, since the default serializer will foobarati upon finding the path name
                    if (!didsomething)
                    {
                        // The order of these checks matters. protobuf objects are tested first
                        // because they may also implement other interfaces below, such as
                        // ISerializable, and must be written in protobuf form.
                        IExtensible serializableObject = item as IExtensible;
                        if (null != serializableObject)
                        {
                            ms = new MemoryStream();
                            ProtoBuf.Serializer.NonGeneric.Serialize(ms, serializableObject);
                            AddEntry(zip, exportName, ms.ToArray());
                            didsomething = true;
                        }
                    }

                    if (!didsomething)
                    {
                        Stream streamableObject = item as Stream;
                        if (null != streamableObject)
                        {
                            ms = new MemoryStream();
                            // CopyTo starts from the stream's current position, so a stream that
                            // was already read exports as empty.
                            streamableObject.CopyTo(ms);
                            AddEntry(zip, exportName, ms.ToArray());
                            didsomething = true;
                        }
                    }

                    if (!didsomething)
                    {
                        Bitmap bmpSave = item as Bitmap;
                        if (null != bmpSave)
                        {
                            ms = new MemoryStream();
                            // Bitmaps are always re-encoded as JPEG, whatever the key's extension
                            // says.
                            bmpSave.Save(ms, ImageFormat.Jpeg);
                            AddEntry(zip, exportName, ms.ToArray());
                            didsomething = true;
                        }
                    }

                    if (!didsomething)
                    {
                        XmlDocument xmlSave = item as XmlDocument;
                        if (null != xmlSave)
                        {
                            try
                            {
                                ms = new MemoryStream();
                                xmlSave.Save(ms);
                                AddEntry(zip, exportName, ms.ToArray());
                                didsomething = true;
                            }
                            catch
                            {
                                // no op
                            }
                        }
                    }

                    if (!didsomething)
                    {
                        string strSave = item as string;
                        if (null != strSave)
                        {
                            try
                            {
                                AddEntry(zip, exportName, strSave);
                                didsomething = true;
                            }
                            catch
                            {
                                // no op
                            }
                        }
                    }

                    if (!didsomething)
                    {
                        byte[] arraySave = item as byte[];
                        if (null != arraySave)
                        {
                            AddEntry(zip, exportName, arraySave);
                            didsomething = true;
                        }
                    }

                    if (!didsomething)
                    {
                        IDictionary iDictionarySave = item as IDictionary;
                        if (null != iDictionarySave)
                        {
                            // Only Dictionary<string, object> recurses into a folder.
                            // Dictionary<string, string> becomes one JSON text entry. Other
                            // IDictionary types fall through to the later cases.
                            Dictionary<string, Object> iDictionarySaveDict = iDictionarySave as Dictionary<string, Object>;
                            if (null != iDictionarySaveDict)
                            {
                                List<TemporaryFileProxy> tempTempContainer = null;
                                // The nested call's return value is ignored, so a failed child
                                // entry does not clear this level's result. Its temporary files
                                // are still collected.
                                SaveToZip(zip, exportName, iDictionarySaveDict, out tempTempContainer, log, showProgressBar);
                                if (null != tempTempContainer)
                                {
                                    temporaryFiles.AddRange(tempTempContainer);
                                    tempTempContainer.Clear();
                                    tempTempContainer = null;
                                }
                                didsomething = true;
                            }
                            else
                            {
                                Dictionary<string, string> iDictionarySaveDictText = iDictionarySave as Dictionary<string, string>;
                                if (null != iDictionarySaveDictText)
                                {
                                    string JSON_String = JSONSerialization.Serialize(iDictionarySaveDictText);
                                    AddEntry(zip, exportName, JSON_String);
                                    didsomething = true;
                                }
                            }
                        }
                    }

                    if (!didsomething)
                    {
                        ICollection iCollectionSave = item as ICollection;
                        if (null != iCollectionSave)
                        {
                            int n = 0;
                            // A plain collection is written as a folder whose entries are named by
                            // position: "0", "1", and so on.
                            Dictionary<string, Object> hash = new Dictionary<string, Object>(iCollectionSave.Count);
                            IEnumerator c = iCollectionSave.GetEnumerator();
                            while (c.MoveNext())
                            {
                                hash.Add(n.ToString(), c.Current);
                                n++;
                            }
                            
                            if(null != hash)
                            {
                                List<TemporaryFileProxy> tempTempContainer = null;
                                SaveToZip(zip, exportName, hash, out tempTempContainer, log, showProgressBar);
                                if (null != tempTempContainer)
                                {
                                    temporaryFiles.AddRange(tempTempContainer);
                                    tempTempContainer.Clear();
                                    tempTempContainer = null;
                                }
                                didsomething = true;
                            }
                        }
                    }
                    if (!didsomething)
                    {
                        ISerializable serializableSave = item as ISerializable;
                        if (null != serializableSave)
                        {
                            BinaryFormatter formatter = new BinaryFormatter();
                            ms = new MemoryStream();
                            formatter.Serialize(ms, serializableSave);
                            AddEntry(zip, exportName, ms.ToArray());
                            didsomething = true;
                        }
                    }

                    if (!didsomething)
                    {
                        // last resort: raw serialization of the object
                        try
                        {
                            // The last fallback is a raw byte copy of the object. Only a failure
                            // here marks the whole save as incomplete.
                            byte[] rawBytes = DataSegment.RawSerialize(item);
                            AddEntry(zip, exportName, rawBytes);
                            didsomething = true;
                        }
                        catch
                        {
                            // no op
                            retVal = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // An exception escaping the loop stops the remaining keys and marks the save as
                // incomplete.
                ms = null;
                retVal = false;
            }
            return retVal;
        }


        /// <summary>
        /// Early beginnings of a file conversion/converter class to handle file format specification conversions
        /// </summary>
        /// <param name="dictionary">state dictionary</param>
        /// <param name="log">debugging logger</param>
        /// <returns>true, if a conversion was applied</returns>
        private bool ConvertData(Dictionary<string, Object> dictionary, IDebuggingLogger log)
        {
            bool retVal = false;

            // The palette fix-up runs only when the image info is also present in its JSON form.
            Dictionary<string, string> image0Info = DictionaryBufferHelpers.GetImageInfo_Json(0, dictionary);
            if (null != image0Info)
            {
                retVal = ConvertData_ComboTool(ref dictionary, log);
            }

            return retVal;
        }


        /// <summary>
        /// A special function that fixes up the non-conforming palettes that the ComboTool seems to generate
        /// </summary>
        /// <param name="dictionary">state dictionary</param>
        /// <param name="log">debugging logger</param>
        /// <returns>true, if the palette entry was fixed up</returns>
        private bool ConvertData_ComboTool(ref Dictionary<string, Object> dictionary, IDebuggingLogger log)
        {
            bool retVal = false;

            Dictionary<string, string> image0Info = DictionaryBufferHelpers.GetImageInfo_Json(0, dictionary);
            if (null != image0Info)
            {
                // The numeric palette scheme from the protobuf image info replaces the "palette"
                // value in the JSON image info. The key is matched ignoring case, and only the
                // first match is changed.
                Int32 paletteType = (Int32)DictionaryBufferHelpers.GetImageInfo(0, dictionary).irPaletteSetup.paletteScheme;
                foreach (string key in image0Info.Keys)
                {
                    if (key.ToLower().CompareTo("palette") == 0)
                    {
                        // The format "0" writes the integer without separators or decimals, e.g. 7
                        // becomes "7".
                        image0Info[key] = paletteType.ToString(@"0");
                        break;
                    }
                }
                DictionaryBufferHelpers.PutImageInfo_Json(0, dictionary, image0Info);
                retVal = true;
            }

            return retVal;
        }
        
        
        /// <summary>
        /// Implementing a set of save as conversion options, but restricted to this particular loader object
        /// </summary>
        /// <param name="rootObject">root object which we are saving to a temporary RAM file first</param>
        /// <param name="log">debugging logger</param>
        /// <param name="showProgressBar">UI if availalbe</param>
        /// <returns>the reloaded object, or null</returns>
        public IRLoadable SaveAsRAMFile(IRFileExObject rootObject, IDebuggingLogger log, bool showProgressBar)
        {
            IRLoadable loadable = null;

            Dictionary<string, Object> deserializedDictionary = (rootObject.LoadedObject as IRImage_Implementation).State;
            ConvertData(deserializedDictionary, log);
            Dictionary<string, Object> loadedDictionary = null;
            // attempting to relax this memory hog into double the storage for quite some time 
            // may be achieved meaningfully by passing the IOStream view of the ZipFile through ...
            Stream memoryStream = null;
            // The estimate picks between a memory buffer and a temporary file for the round trip,
            // using the same 50 MB threshold as extraction.
            Int64 estimatedFileSize = this.GetContentSize(deserializedDictionary);
            string tempDeserializeFile = string.Empty;
            if (estimatedFileSize <= MAX_REASONABLE_COMPONENT_SIZE)      // let this thing get to about 50MB
            {
                memoryStream = new MemoryStream();
            }
            else
            {
                tempDeserializeFile = System.IO.Path.GetTempFileName();
                memoryStream = new FileStream(tempDeserializeFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);   // always use temporary files for really big data files
            }
            
            using (ZipFile zip     = new ZipFile())
            {
                if (null != zip)
                {
                    List<TemporaryFileProxy> temporaryFiles = null;
                    try
                    {
                        SaveToZip(zip, string.Empty, deserializedDictionary, out temporaryFiles, log, showProgressBar);
                        // A failure during build or save leaves a partial or empty stream.
                        // Deserialize below then returns null, and loadable stays null.
                        zip.Save(memoryStream);
                    }
                    catch
                    {
                        loadable = null;
                    }
                    if (null != temporaryFiles)
                    {
                        foreach (TemporaryFileProxy temporary in temporaryFiles)
                        {
                            temporary.ReleaseReference();
                        }
                        temporaryFiles.Clear();
                        temporaryFiles = null;
                    }
                }
            }
            // Rewinding is required because ZipFile.Read starts at the current position.
            memoryStream.Position = 0;
            loadedDictionary = this.Deserialize(memoryStream, log, showProgressBar);
            if (null != loadedDictionary)
            {
                // The reloaded dictionary is wrapped in a new object under the original path and
                // open flags, so the result looks like the file reopened after a save.
                loadable = new IRFileExObject().Load(rootObject.FullPath, loadedDictionary, rootObject.OpenFlags, null, log, showProgressBar);
            }

            // toss the temporary file to minimize working footprint
            if (null != memoryStream)
            {
                memoryStream.Close();
                memoryStream = null;
                if (!String.IsNullOrEmpty(tempDeserializeFile) && System.IO.File.Exists(tempDeserializeFile))
                {
                    try
                    {
                        System.IO.File.Delete(tempDeserializeFile);
                    }
                    catch
                    {
                        // no op
                    }
                }
            }

            return loadable;
        }


        /// <summary>
        /// This is an alternative implementation of CloneSerializableSettingsDictionary that has the property of removing the need for serializable objects to exist in this form, 
        /// hence it would be faster than the previous version, but requires for objects that are the output of streaming semantics to resolve to the whole object when needed 
        /// </summary>
        /// <param name="src">dictionary to clone</param>
        /// <returns>the cloned dictionary</returns>
        protected Dictionary<string, Object> Clone(Dictionary<string, Object> src)
        {
            Dictionary<string, Object> clone = new Dictionary<string, Object>();
            foreach (string key in src.Keys)
            {
                object item = src[key];
                Object copy = null;
                if (item is Dictionary<string, Object>)
                {
                    copy = Clone(item as Dictionary<string, Object>);
                }
                else if(item is byte[])
                {
                    copy = (item as byte[]).Clone();
                }
                else
                {
                    try
                    {
                        // Values the raw round trip cannot copy are left out of the clone rather
                        // than shared.
                        copy = DataSegment.RawDeserialize(DataSegment.RawSerialize(item), 0, item.GetType());
                    }
                    catch
                    {
                    }
                }

                if(null != copy)
                {
                    clone[key] = copy;
                }
            }

            return clone;
        }


        /// <summary>
        /// Clone an arbitrary object (which we may not know the format of)
        /// </summary>
        /// <param name="src">The object that we hope to clone</param>
        /// <returns>A new object of the same class if we can</returns>
        public static Object CloneObject(Object src)
        {
            Object copy = null;
            MemoryStream ms = null;
            bool didsomething = false;

            Type typeOfSrc = src.GetType();

            try
            {
                // dispatch on type of the dictionary element
                object item = src;
                didsomething = false;

                // Serializable objects are second, since the default serializer will foobarati upon finding the path name
                if (!didsomething)
                {
                    IExtensible serializableObject = item as IExtensible;
                    if (null != serializableObject)
                    {
                        try
                        {
                            // DeepClone returns a new graph copied through the protobuf contract.
                            // Members not in the contract are not copied.
                            copy = ProtoBuf.Serializer.NonGeneric.DeepClone(item);
                            didsomething = true;
                        }
                        catch (Exception) 
                        {
	                        // no op
	                    }
                    }
                }

                if (!didsomething)
                {
                    Stream streamableObject = item as Stream;
                    if (null != streamableObject)
                    {
                        ms = new MemoryStream();
                        // The copy starts at the source stream's current position, and the new
                        // stream is left positioned at its end.
                        streamableObject.CopyTo(ms);
                        copy = ms;
                        didsomething = true;
                    }
                }


                if (!didsomething)
                {
                    Bitmap bmpSave = item as Bitmap;
                    if (null != bmpSave)
                    {
                        copy = bmpSave.Clone();
                        didsomething = true;
                    }
                }
                

                if (!didsomething)
                {
                    XmlDocument xmlSave = item as XmlDocument;
                    if (null != xmlSave)
                    {
                        try
                        {
                            copy = xmlSave.Clone();
                            didsomething = true;
                        }
                        catch
                        {
                            // no op
                        }
                    }
                }

                if (!didsomething)
                {
                    String strSave = item as string;
                    if (null != strSave)
                    {
                        try
                        {
                            copy = strSave.Clone();
                            didsomething = true;
                        }
                        catch
                        {
                            // no op
                        }
                    }
                }

                if (!didsomething)
                {
                    byte[] arraySave = item as byte[];
                    if (null != arraySave)
                    {
                        copy = arraySave.Clone();
                        didsomething = true;
                    }
                }

                if (!didsomething)
                {
                    IDictionary iDictionarySave = item as IDictionary;
                    if (null != iDictionarySave)
                    {
                        System.Collections.Generic.Dictionary<string,Object> iDictionarySaveDict = iDictionarySave as Dictionary<string,Object>;
                        Dictionary<string, Object> dict = new Dictionary<string, Object>(); 
                        if(null != iDictionarySaveDict)
                        {
                            foreach(string key in iDictionarySaveDict.Keys)
                            {
                                // Null values are stored unchanged instead of recursing, because
                                // GetType at the top of this method needs a non-null argument.
                                if (null != iDictionarySaveDict[key])
                                {
                                    Object clone = CloneObject(iDictionarySaveDict[key]);  // recurse, check if we can clone this thing ...
                                    dict[key] = clone;
                                }
                                else
                                {
                                    dict[key] = iDictionarySaveDict[key];
                                }
                            }
                            copy = dict;
                            didsomething = true;
                        }
                    }
                }

                if (!didsomething)
                {
                    IList iListSave = item as IList;
                    if (null != iListSave)
                    {
                        // Only List<object> is cloned element by element. Other IList types fall
                        // through to the later cases.
                        System.Collections.Generic.List<Object> iListSaveDict = iListSave as List<Object>;
                        if (null != iListSaveDict)
                        {
                            List<Object> list = new List<Object>();
                            for (int n = 0; n < iListSaveDict.Count; n++)
                            {
                                Object clone = CloneObject(iListSaveDict[n]);  // recurse, check if we can clone this thing ...
                                list.Add(clone);
                            }
                            copy = list;
                            didsomething = true;
                        }
                    }
                }

                if (!didsomething)
                {
                    ISerializable serializableSave = item as ISerializable;
                    if (null != serializableSave)
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        ms = new MemoryStream();
                        formatter.Serialize(ms, serializableSave);
                        ms.Seek(0, SeekOrigin.Begin);
                        // This is a serialize and deserialize round trip through BinaryFormatter,
                        // which yields a separate object graph.
                        copy = formatter.Deserialize(ms);
                        didsomething = true;
                    }
                }


                if (!didsomething)
                {
                    // raw serialization round trip
                    try
                    {
                        copy = DataSegment.RawDeserialize(DataSegment.RawSerialize(item), 0, item.GetType());
                        didsomething = true;
                    }
                    catch
                    {
                        // no op
                        copy = null;
                    }
                }


                if (!didsomething)
                {
                    // last resort: the object's own DeepClone method, if it has one
                    try
                    {
                        // The reflected DeepClone is invoked with the item as its one argument. A
                        // method with a different parameter list makes Invoke throw, and the
                        // result stays null.
                        System.Reflection.MethodInfo mi = item.GetType().GetMethod("DeepClone");
                        if (null != mi)
                        {
                            object[] input = new object[] { item };
                            copy = mi.Invoke(item, input);
                            didsomething = true;
                        }
                    }
                    catch
                    {
                        // no op
                        copy = null;
                    }
                }

            }
            catch (Exception)
            {
                ms = null;
            }
            return copy;
        }


        /// <summary>
        /// Estimate the content size, without copying any part of it around in memory ...
        /// </summary>
        /// <param name="src">state dictionary</param>
        /// <returns>estimated size in bytes</returns>
        protected long GetContentSize(Dictionary<string, Object> src)
        {
            long contentSize = 0;
            foreach (string key in src.Keys)
            {
                object item = src[key];
                if (item is Dictionary<string, Object>)
                {
                    contentSize += GetContentSize(item as Dictionary<string, Object>);
                }
                else if (item is byte[])
                {
                    byte[] bytes = item as byte[];
                    contentSize += bytes.Length;
                }
                else if (item is string && File.Exists((string)item))
                {
                    FileInfo fi = new FileInfo((string)item);
                    contentSize += fi.Length;
                }
                else if (item is string)
                {
                    string str = item as string;
                    // The character count stands in for the byte size. It underestimates the
                    // UTF-16 output by half.
                    contentSize += str.Length;
                }
                else
                {
                    // Other objects are measured by serializing them once, so this estimate costs
                    // time proportional to the content size.
                    byte[] dummy = DataSegment.RawSerialize(item);
                    if (null != dummy)
                    {
                        contentSize += dummy.Length;
                    }
                }
            }

            return contentSize;
        }


        /// <summary>
        /// A static way to ask the loader if it knows how to make sense of a file
        /// </summary>
        /// <param name="filename">fully qualified filename of candidate IS2 or IS3 file</param>
        /// <returns>true if we know how to handle the common archive format</returns>
        public static bool CanHandleThisFile(string filename)
        {
            bool isCandidate = false;
            // Any I/O error, including a missing file or one shorter than two bytes, gives false.
            try
            {
                FileStream fs = File.OpenRead(filename);
                if (null != fs)
                {
                    byte[] sig = new byte[2];
                    fs.Read(sig, 0, sig.Length);
                    fs.Close();
                    // 0x50 0x4B are the first two bytes of every zip local file header. Files
                    // without them are rejected without trying to parse them.
                    if (0x50 == sig[0] && 0x4B == sig[1])
                    {
                        // do the simplest thing possible, and test if the ZipFile.Read
                        using (ZipFile zf = new ZipFile(filename))
                        {
                            try
                            {
                                // if performance matters, dummy down ...
                                isCandidate = true;
                            }
                            catch
                            {
                                isCandidate = false;
                            }
                            finally
                            {
                                // no op
                            }
                        }
                    }
                }
            }
            catch
            {
                // no op
            }

            return isCandidate;
        }
        

        /// <summary>
        /// This function adds the specified entry to the zip file. 
        /// Such a function was necessary due to there currently being no mechanism to set the modified times on the zip entries.
        /// This is worked around via this function.
        /// </summary>
        /// <param name="zip">ZipFile that will have an entry added to it.</param>
        /// <param name="entryName">Name of entry in the zip archive.</param>
        /// <param name="bytes">Array of bytes to be written into the zip archive at the entry name.</param>
        /// <returns>true if successful</returns>
        private static bool AddEntry(ZipFile zip, string entryName, byte[] bytes)
        {
            bool retVal = true;
            try
            {
                ZipEntry ze = zip.AddEntry(entryName, bytes);
                // Setting FileName again keeps the name exactly as given. Stamping ModifiedTime
                // gives every entry the time of saving.
                ze.FileName = entryName;
                ze.ModifiedTime = DateTime.Now;
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }


        /// <summary>
        /// This function adds the specified entry to the zip file. 
        /// Such a function was necessary due to there currently being no mechanism to set the modified times on the zip entries.
        /// This is worked around via this function.
        /// </summary>
        /// <param name="zip">ZipFile that will have an entry added to it.</param>
        /// <param name="entryName">Name of entry in the zip archive.</param>
        /// <param name="content">String for the content of text based zip entries with more informative serialization format, such as JSON_STRING, where Values by name, are now portable</param>
        /// <returns>true if successful</returns>
        private static bool AddEntry(ZipFile zip, string entryName, String content)
        {
            bool retVal = true;
            try
            {
                // Text entries are written as UTF-16 (Encoding.Unicode). The JSON loader relies on
                // byte-order detection to read them back.
                ZipEntry ze = zip.AddEntry(entryName, content, Encoding.Unicode);
                ze.FileName = entryName;
                ze.ModifiedTime = DateTime.Now;
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }


        /// <summary>
        /// This function adds the specified entry to the zip file. 
        /// Such a function was necessary due to there currently being no mechanism to set the modified times on the zip entries.
        /// This is worked around via this function.
        /// </summary>
        /// <param name="zip">ZipFile that will have an entry added to it.</param>
        /// <param name="entryName">Name of entry in the zip archive.</param>
        /// <param name="readStream">Stream to be written into the zip archive at the entry name.</param>
        /// <returns>true if successful</returns>
        private static bool AddEntry(ZipFile zip, string entryName, Stream readStream)
        {
            bool retVal = true;
            try
            {
                // The stream is read only when the zip is saved, so it must stay open until then.
                ZipEntry ze = zip.AddEntry(entryName, readStream);
                ze.FileName = entryName;
                ze.ModifiedTime = DateTime.Now;
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }


        /* Sample construction code for a compressed IS2/IS3 - Zip container file                                            */
        /* Note that this really only exists to be exercised, and not for production. See the actual production code above ! */


        /// <summary>
        /// Sample code to create a sample IS3 container - release enablement and support
        /// </summary>
        /// <param name="filename">filename to create!</param>
        /// <param name="showProgressBar">UI indicator for center dialog progress bar</param>
        /// <returns>always false</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static bool CreateSampleIS2(string filename, bool showProgressBar)
        {
            bool retVal = false;
            Dictionary<string, Object> dictionary = new Dictionary<string, Object>();

            THERMAL_IMAGER_INFO_DATA_GPB cameraInfo = Sample_CreateCameraInfo();
            THERMAL_IMAGE_INFO_DATA_VGPB imageInfo  = Sample_CreateImageInfo();
            IR_PALETTE_DATA_VGPB palette            = Sample_CreatePalette();
            CALIBRATION_DATA_VGPB calData           = Sample_CreateCalData();
            WIRELESS_FWCS_HEADER_VGPB fwcsData      = Sample_CreateFWCSData();
            Bitmap[] thumbnails                     = Sample_CreateThumbnails();
            byte[] pdata                            = Sample_CreatePData(0.0);
            Bitmap fusionImage = null;
            VL_IMAGE_METADATA_VGPB fusionInfo       = Sample_CreateVLImageMetaData(out fusionImage);
            Dictionary<string, Object> markers      = Sample_CreateMarkerDataset();
            Dictionary<string, Object> photonotes   = Sample_CreateIRPhotoNotesImages(3, 1920, 1280);


            dictionary.Add(@"CameraInfo.gpbenc",            cameraInfo);
            dictionary.Add(@"ImageInfo.gpbenc",             imageInfo);
            dictionary.Add(@"Palette.gpbenc",               palette);
            dictionary.Add(@"CalibrationData.gpbenc",       calData);

            Dictionary<string, Object> thumbContainer = new Dictionary<string, Object>();
            foreach (Bitmap thumb in thumbnails)
            {
                // Thumbnail names follow the "<width>x<height>.jpg" pattern, e.g. "32x24.jpg".
                string thumbName = thumb.PhysicalDimension.Width.ToString() + @"x" + thumb.PhysicalDimension.Height.ToString() + @".jpg";
                thumbContainer.Add(thumbName, thumb);
            }
            dictionary.Add(@"Thumbnails",                   thumbContainer);

            Dictionary<string, Object> imagesContainer = new Dictionary<string, Object>();
            imagesContainer.Add(@"Main/FWCS.gpbenc",                fwcsData);
            imagesContainer.Add(@"Main/IR.data",                    pdata);
            imagesContainer.Add(@"Main/VLImageMetaData.gpbenc",     fusionInfo);
            dictionary.Add(@"Images",                               imagesContainer);

            dictionary.Add(@"Markers",                      markers);
            dictionary.Add(@"PhotoNotes",                   photonotes);

            // The save result is not passed on, so this always returns false.
            SaveToZip(filename, dictionary, null, showProgressBar);
            return retVal;
        }


        /// <summary>
        /// This function creates the content of a sample IS2 file
        /// </summary>
        /// <returns>sample state dictionary</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static Dictionary<string, Object> CreateSampleIS2Data()
        {
            Dictionary<string, Object> dictionary = new Dictionary<string, Object>();

            THERMAL_IMAGER_INFO_DATA_GPB cameraInfo = Sample_CreateCameraInfo();
            THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = Sample_CreateImageInfo();
            IR_PALETTE_DATA_VGPB palette = Sample_CreatePalette();
            CALIBRATION_DATA_VGPB calData = Sample_CreateCalData();
            WIRELESS_FWCS_HEADER_VGPB fwcsData = Sample_CreateFWCSData();
            Bitmap[] thumbnails = Sample_CreateThumbnails();
            byte[] pdata = Sample_CreatePData(0.0);
            Bitmap fusionImage = null;
            VL_IMAGE_METADATA_VGPB fusionInfo = Sample_CreateVLImageMetaData(out fusionImage);
            Dictionary<string, Object> markers = Sample_CreateMarkerDataset();
            Dictionary<string, Object> photonotes = Sample_CreateIRPhotoNotesImages(3, 1920, 1280);


            dictionary.Add(@"CameraInfo.gpbenc", cameraInfo);
            dictionary.Add(@"ImageInfo.gpbenc", imageInfo);
            dictionary.Add(@"Palette.gpbenc", palette);
            dictionary.Add(@"CalibrationData.gpbenc", calData);

            Dictionary<string, Object> thumbContainer = new Dictionary<string, Object>();
            foreach (Bitmap thumb in thumbnails)
            {
                string thumbName = thumb.PhysicalDimension.Width.ToString() + @"x" + thumb.PhysicalDimension.Height.ToString() + @".jpg";
                thumbContainer.Add(thumbName, thumb);
            }
            dictionary.Add(@"Thumbnails", thumbContainer);

            Dictionary<string, Object> imagesContainer = new Dictionary<string, Object>();
            imagesContainer.Add(@"Main/FWCS.gpbenc", fwcsData);
            imagesContainer.Add(@"Main/IR.data", pdata);
            imagesContainer.Add(@"Main/VLImageMetaData.gpbenc", fusionInfo);
            dictionary.Add(@"Images", imagesContainer);

            dictionary.Add(@"Markers", markers);
            dictionary.Add(@"PhotoNotes", photonotes);

            return dictionary;
        }


        /// <summary>
        /// Sample method to create a couple of thumbnails.
        /// </summary>
        /// <returns>Array of bitmaps.</returns>
        private static Bitmap[] Sample_CreateThumbnails()
        {
            Bitmap[] b = new Bitmap[3];
            for (int i = 0; i < b.Length; i++)
            {
                b[i] = new Bitmap(32 * (i + 1), 24 * (i + 1), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                Graphics g = Graphics.FromImage(b[i]);
                try
                {
                    Brush brush = Brushes.LightGreen;
                    GraphicsUnit unit = GraphicsUnit.Pixel;
                    RectangleF rf = b[i].GetBounds(ref unit);
                    Rectangle rect = new Rectangle((int)rf.Left, (int)rf.Top, (int)rf.Width, (int)rf.Height);
                    g.FillRectangle(brush, rect);
                }
                finally
                {
                    if (null != g)
                        g.Dispose();
                }
            }
            return b;
        }


        /// <summary>
        /// Sample method to create the Visual Light image's metadata.
        /// </summary>
        /// <returns>VL_IMAGE_METADATA_VGPB object.</returns>
        private static VL_IMAGE_METADATA_VGPB Sample_CreateVLImageMetaData(out Bitmap bmp)
        {
            VL_IMAGE_METADATA_VGPB viMetaData = new VL_IMAGE_METADATA_VGPB();
            viMetaData.vlDataWidth = 640;
            viMetaData.vlDataHeight = 480;
            viMetaData.vlDataFormat = VL_DATA_FORMAT.VL_DATA_FORMAT_JPEG;
            viMetaData.vlOrientation = DATA_ORIENT.DATA_ORIENT_NO_CHANGE;
            viMetaData.fsModeFOVWindowX = 0;
            viMetaData.fsModeFOVWindowY = 0;
            viMetaData.pipModeFOVWindowX = 0;
            viMetaData.pipModeFOVWindowY = 0;
            viMetaData.pipModeAreaWidth = 320;
            viMetaData.pipModeAreaHeight = 240;
            viMetaData.pipModeFOVWindowWidth = 320;
            viMetaData.pipModeFOVWindowHeight = 240;
            viMetaData.fsModeFOVWindowWidth = 640;
            viMetaData.fsModeFOVWindowHeight = 480;
            bmp = CreateVLFusionImage(viMetaData.vlDataWidth, viMetaData.vlDataHeight);
            return viMetaData;
        }


        /// <summary>
        /// Sample method to create a visual light fusion image
        /// </summary>
        /// <returns>a two tone bitmap</returns>
        private static Bitmap CreateVLFusionImage(int width, int height)
        {
            Bitmap b = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.FillRectangle(Brushes.Brown, new Rectangle(0, 0, width, height));
                g.FillRectangle(Brushes.IndianRed, new Rectangle(width / 4, height / 4, width / 2, height / 2));
            }
            return b;
        }


        /// <summary>
        /// Sample method to create the photo images for the photo notes list.
        /// </summary>
        /// <returns>dictionary of named images</returns>
        private static Dictionary<string, Object> Sample_CreateIRPhotoNotesImages(int imageCount, int width, int height)
        {
            Dictionary<string, Object> images = new Dictionary<string, Object>();

            Brush[] palette = new Brush[imageCount * 2];
            Random r = new Random();
            for (int i = 0; i < palette.Length; i++)
            {
                // Taking the value modulo 255 limits each channel to 0 through 254.
                int red = r.Next() % 255;
                int green = r.Next() % 255;
                int blue = r.Next() % 255;
                palette[i] = new SolidBrush(Color.FromArgb(red, green, blue));
            }

            for (int loop = 0; loop < imageCount; loop++)
            {
                Bitmap bmp = new Bitmap(width, height);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.FillRectangle(palette[loop * 2], new Rectangle(0, 0, width, height));
                    g.FillRectangle(palette[(loop * 2) + 1], new Rectangle(width / 4, height / 4, width / 2, height / 2));
                }

                images.Add(loop.ToString() + @".jpg", bmp);
            }

            return images;
        }


        /// <summary>
        /// Sample method to create PData
        /// </summary>
        /// <returns>big endian frame data followed by an empty footer row</returns>
        private static byte[] Sample_CreatePData(double frameIndexScaled)
        {
            int width = 320;
            int height = 240;
            int tc = System.Environment.TickCount;

            MemoryStream ms = new MemoryStream();
            EndianBinaryWriter bw = new EndianBinaryWriter(ms);

            // The array is indexed [width, height] in case 2, but case 3 writes [row, col] with
            // ranges taken from the opposite dimensions. The symmetric fill maps each quadrant
            // onto all four corners.
            ushort[,] frame = new ushort[width, height];
            int i = 3;
            double radius = 100.0;
            double w = frame.GetLength(1);
            double frameHeight = frame.GetLength(0);
            double z = 3.0;
            double pi = (Math.PI * 2);
            
            double val = frameIndexScaled * 100.0;

            // The value is fixed at 3, so only the test pattern is generated.
            switch (i)
            {
                // normal case
                case 2:
                    for (int yy = 0; yy<frame.GetLength(1); yy++)
                        for (int xx = 0; xx<frame.GetLength(0); xx++)
                            {
                            float x = -3f + 6f * ((float)xx / (float)width);
                            float y = -3f + 6f * ((float)yy / (float)height);


                            double r = x*x+y*y;
                            r += val;

                            int h = (int)( (Math.Sin(r) / r + 0.6) * 100 );

                            h *= 25;

                            frame[xx,yy] = (ushort)h;
                            }
                    break;

                // test case
                case 3:
                {
                    int min = 10000, max = -1000;
            
                    for (int xx = 0; xx<frame.GetLength(1)/2.0d; xx++)
                        for (int yy = 0; yy<frame.GetLength(0)/2.0d; yy++)
                            {
                                // The pattern is a radial sine ripple from the corner, repeated in
                                // all four quadrants. The values are scaled to roughly 0 to 2500,
                                // because (sin + 1) * 50 * 25 ≤ 2500.
                                int h = (int)( ( Math.Abs( ( Math.Sin( z * ( Math.Sqrt(xx*xx + yy*yy)/frameHeight / 2 ) * pi + val) + 1) * ( radius / 2) ) ) * 25) ;  
															
                                frame[yy,xx] = (ushort)h;
                                //(x,y) (x,n-y) (m-x,n-y) (m-x,y)
                                frame[yy, (int)w-xx-1] = (ushort)h;
                                frame[(int)frameHeight-yy-1, (int)w-xx-1] = (ushort)h;
                                frame[(int)frameHeight-yy-1, xx] = (ushort)h;

                                if(h < min)
                                    min = h;
                                if(h > max)
                                    max = h;
                            }
                }

                break;
            }


            // The frame is written big-endian, followed by one row of 320 zero samples as an empty
            // footer.
            bw.BigEndian = true;
            bw.Write(frame);

            ushort y2 = 0;
            for (int loop = 0; loop < 320; loop++)
            {
                bw.Write(y2);
            }

            byte[] data = ms.ToArray();

            int tc2 = System.Environment.TickCount;
            
            return data;
        }


        /// <summary>
        /// Sample method to create calibration data.
        /// </summary>
        /// <returns>calibration data with three ranges</returns>
        private static CALIBRATION_DATA_VGPB Sample_CreateCalData()
        {
            CALIBRATION_DATA_VGPB calData = new CALIBRATION_DATA_VGPB();

            CALIBRATION_DATE date = new CALIBRATION_DATE();
            DateTime dt = DateTime.Now;
            date.calibrationYear4Digits = dt.Year;
            date.calibrationMonth = dt.Month;
            date.calibrationDay = dt.Day;
            date.calibrationRun = 1;
            calData.cameraCalibrationDate = date;
            
            calData.cameraCalibrationMethod = TI_CALIBRATION_METHOD.TI_CAL_METHOD_RC_THIEDE_20021114;

            calData.calRangesInfo.Clear();

            // The three ranges span 100 °C each: -20 to 80, 80 to 180, and 180 to 280.
            float tempC = -20f;
            for (int i = 0; i < 3; i++)
            {
                CALIBRATION_RANGE_INFO_VGPB cr = new CALIBRATION_RANGE_INFO_VGPB();
                cr.calRangeIndex = i;
                cr.maxCalRangeIndex = 3;
                cr.calRangeMinTempC = tempC;
                tempC += 100f;
                cr.calRangeMaxTempC = tempC;
                cr.geminiUInverseCurves.Clear();
                
                for (int j = 0; j < 1; j++)
                {
                    GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB gc = new GEMINI_UINVERSE_CURVE_DESCRIPTOR_VGPB();
                    gc.startTempC = 0f;
                    gc.endTempC = tempC;
                    gc.U0 = gc.U2 = gc.U1 = 0f;
                    cr.geminiUInverseCurves.Add(gc);
                }
                calData.calRangesInfo.Add(cr);
            }

            return calData;
        }


        /// <summary>
        /// Sample method to create FWCS data.
        /// </summary>
        /// <returns>FWCS header with one device and one record</returns>
        private static WIRELESS_FWCS_HEADER_VGPB Sample_CreateFWCSData()
        {
            WIRELESS_FWCS_HEADER_VGPB fwcsData = new WIRELESS_FWCS_HEADER_VGPB();
            fwcsData.numDevices = 1;
            fwcsData.numRecords = 1;
            fwcsData.fwcsVersion = @"radio string";

            WIRELESS_FWCS_DEVICE_INFO_VGPB deviceInfo = new WIRELESS_FWCS_DEVICE_INFO_VGPB();
            deviceInfo.deviceDisplaySaveMode = FWCS_WDeviceItemMode.W_DISPLAY_AND_SAVE;
            deviceInfo.deviceInfo = @"device info string";
            deviceInfo.deviceNumber = 0;
            deviceInfo.deviceUserString = @"device user string";
            fwcsData.deviceInfoArray.Add(deviceInfo);

            WIRELESS_FWCS_DEVICE_DATA_RECORD record = new WIRELESS_FWCS_DEVICE_DATA_RECORD();
            record.deviceNumber = 0;
            record.frameIndex = 0;
            record.measurement = @"empty";
            record.recordOffset_ms = 0;
            fwcsData.dataRecordArray.Add(record);

            return fwcsData;
        }


        /// <summary>
        /// Sample method to generate palette information.
        /// </summary>
        /// <returns>sample palette</returns>
        private static IR_PALETTE_DATA_VGPB Sample_CreatePalette()
        {
            IR_PALETTE_DATA_VGPB palette = new IR_PALETTE_DATA_VGPB();
            palette.isothermColorChoice = IsothermColorChoice.ICC_RED;
            palette.isothermColorRGB = 0xff0000;
            palette.minAutoPaletteSpanTempC = 5f;
            palette.minManualPaletteSpanTempC = 1f;
            palette.paletteMaxSaturationColorRGB32 = 0xffffff;
            palette.paletteMinSaturationColorRGB32 = 0;
            palette.paletteRangeMaxTempC = 100f;
            palette.paletteRangeMinTempC = 0f;
            palette.paletteSaturationColorsChoice = PaletteSaturationColorChoice.PSCC_OFF;
            palette.paletteScaleMode = PaletteScaleMode.PSM_AUTO;
            palette.paletteScheme = PaletteSchemes.PALSCHEME_BLUERED;
            palette.paletteSize = 1024;
            palette.tempAlarmMode = TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS;
            palette.tempAlarmRangeMaxTempC = 90f;
            palette.tempAlarmRangeMinTempC = 10f;
            palette.ultraContrastMode = PaletteModeType.LINEAR;
            return palette;
        }


        /// <summary>
        /// Sample method to create the ImageInfo.
        /// </summary>
        /// <returns>sample image info</returns>
        private static THERMAL_IMAGE_INFO_DATA_VGPB Sample_CreateImageInfo()
        {
            THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = new THERMAL_IMAGE_INFO_DATA_VGPB();
            THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB basicInfo = new THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB();
            basicInfo.irAlphaLevel = 0;
            basicInfo.languageCode = 0;
            basicInfo.pipMode = 0;
            basicInfo.presentationTempUnits = TEMP_UNIT.CELSIUS;
            basicInfo.showCompass = true;
            basicInfo.showLogo = false;
            basicInfo.showRadiometricAnnotations = true;
            imageInfo.basicPresentationFlags = basicInfo;
            return imageInfo;
        }


        /// <summary>
        /// Sample code to create the camera info.
        /// </summary>
        /// <returns>sample camera info</returns>
        private static THERMAL_IMAGER_INFO_DATA_GPB Sample_CreateCameraInfo()
        {
            THERMAL_IMAGER_INFO_DATA_GPB cameraInfo = new THERMAL_IMAGER_INFO_DATA_GPB();
            CALIBRATION_DATE calibrationDate = new CALIBRATION_DATE();
            calibrationDate.calibrationYear4Digits = 2012;
            calibrationDate.calibrationMonth = 12;
            calibrationDate.calibrationDay = 3;
            calibrationDate.calibrationRun = 1;
            cameraInfo.cameraCalibrationDate = calibrationDate;
            cameraInfo.cameraCapabilityFlags = 0;
            cameraInfo.cameraFamily = TI_FAMILY.TI_FAMILY_GEMINI;
            cameraInfo.cameraModelNumber = 0;
            cameraInfo.cameraSerialNumber32Chars = @"Ti200-12120001";
            cameraInfo.centerPointPixelIndex = -1;
            cameraInfo.companyName32Chars = @"Selmetra Thermography";
            cameraInfo.irEngineSerialNumber32Chars = @"GemEng-12120001";
            cameraInfo.irSensorHeight = 240;
            cameraInfo.irSensorWidth = 320;
            // The centre box limits are fractions of a 320x240 sensor: maximum 160x120, minimum
            // height 240 / 8 = 30.
            cameraInfo.maximumCenterBoxHeight = cameraInfo.irSensorHeight / 2;
            cameraInfo.maximumCenterBoxWidth = cameraInfo.irSensorWidth / 2;
            cameraInfo.minimumCenterBoxHeight = cameraInfo.irSensorHeight / 8;
            cameraInfo.minimumCenterBoxWidth = cameraInfo.irSensorWidth / 2;
            cameraInfo.numCenterPointPixels = 1;
            VERSION_DATA_VGPB version = new VERSION_DATA_VGPB();
            version.versionMajor = 0;
            version.versionMid = 0;
            version.versionMin = 1;
            cameraInfo.softwareVersion = version;
            cameraInfo.vlSensorHeight = 480;
            cameraInfo.vlSensorWidth = 640;
            return cameraInfo;
        }


        #region marker commands
        /// <summary>
        /// Sample code to construct the ISP0.3 Marker Dataset in a Dictionary.
        /// </summary>
        /// <returns>markers container holding the standard markers</returns>
        private static Dictionary<string, Object> Sample_CreateMarkerDataset()
        {
            Dictionary<string, Object> markers = new Dictionary<string, Object>();
            
            Dictionary<string, Object> markersStandard = CreateMarkerDataset_Standard();
            markers.Add(@"Standard", markersStandard);

            return markers;
        }


        /// <summary>
        /// Sample code generating standard markers
        /// </summary>
        /// <returns>standard markers</returns>
        private static Dictionary<string, Object> CreateMarkerDataset_Standard()
        {
            Dictionary<string, Object> markers = new Dictionary<string, Object>();

            USER_DEFINED_MARKER_WRAPPER markerCenter = DictionaryBufferHelpers.CreateMarkerPoint();
            // The fixed positions assume a 320x240 sensor: the centre at (159, 119), and hot and
            // cold points at a quarter of the height.
            markerCenter.markerPoint.markerPixelIndex.X = 159;
            markerCenter.markerPoint.markerPixelIndex.Y = 119;
            markerCenter.markerPoint.characteristics.markerName = @"Centerpoint";

            USER_DEFINED_MARKER_WRAPPER markerBox = DictionaryBufferHelpers.CreateMarkerRectangle();
            markerBox.markerRectangle.markerPixelIndexUL.X = 120;
            markerBox.markerRectangle.markerPixelIndexUL.Y = 80;
            markerBox.markerRectangle.markerPixelIndexLR.X = 200;
            markerBox.markerRectangle.markerPixelIndexLR.Y = 160;
            markerBox.markerRectangle.characteristics.markerName = @"Centerbox";

            USER_DEFINED_MARKER_WRAPPER markerHot = DictionaryBufferHelpers.CreateMarkerPoint();
            markerHot.markerPoint.markerPixelIndex.X = 79;
            markerHot.markerPoint.markerPixelIndex.Y = 59;
            markerHot.markerPoint.characteristics.markerName = @"Hotpoint";

            USER_DEFINED_MARKER_WRAPPER markerCold = DictionaryBufferHelpers.CreateMarkerPoint();
            markerCold.markerPoint.markerPixelIndex.X = 239;
            markerCold.markerPoint.markerPixelIndex.Y = 59;
            markerCold.markerPoint.characteristics.markerName = @"Coldpoint";

            markers.Add(@"Centerpoint.gpbenc", markerCenter.markerPoint);
            markers.Add(@"Centerbox.gpbenc", markerBox.markerRectangle);
            markers.Add(@"Hotpoint.gpbenc", markerHot.markerPoint);
            markers.Add(@"Coldpoint.gpbenc", markerCold.markerPoint);
            return markers;
        }

        
        /// <summary>
        /// Sample code creating a set of user defined markers
        /// </summary>
        /// <returns>user defined markers</returns>
        private static Dictionary<string, Object> CreateMarkerDataset_UserDefined()
        {
            Dictionary<string, Object> markers = new Dictionary<string, Object>();

            USER_DEFINED_MARKER_WRAPPER markerPoint0 = DictionaryBufferHelpers.CreateMarkerPoint();
            markerPoint0.markerPoint.markerPixelIndex.X = 20;
            markerPoint0.markerPoint.markerPixelIndex.Y = 230;
            markerPoint0.markerPoint.characteristics.markerName="P0";

            USER_DEFINED_MARKER_WRAPPER markerRectangle0 = DictionaryBufferHelpers.CreateMarkerRectangle();
            markerRectangle0.markerRectangle.markerPixelIndexUL.X=40;
            markerRectangle0.markerRectangle.markerPixelIndexUL.Y=200;
            markerRectangle0.markerRectangle.markerPixelIndexLR.X=80;
            markerRectangle0.markerRectangle.markerPixelIndexLR.Y=230;
            markerRectangle0.markerRectangle.characteristics.markerName="R0";

            USER_DEFINED_MARKER_WRAPPER markerEllipse0 = DictionaryBufferHelpers.CreateMarkerEllipse();
            markerEllipse0.markerEllipse.markerPixelIndexUL.X=100;
            markerEllipse0.markerEllipse.markerPixelIndexUL.Y=200;
            markerEllipse0.markerEllipse.markerPixelIndexLR.X=140;
            markerEllipse0.markerEllipse.markerPixelIndexLR.Y=230;
            markerEllipse0.markerEllipse.characteristics.markerName="E0";

            USER_DEFINED_MARKER_WRAPPER markerLine0 = DictionaryBufferHelpers.CreateMarkerLine();
            markerLine0.markerLine.markerPixelIndexStart.X=160;
            markerLine0.markerLine.markerPixelIndexStart.Y=200;
            markerLine0.markerLine.markerPixelIndexFinish.X=200;
            markerLine0.markerLine.markerPixelIndexFinish.Y=230;
            markerLine0.markerLine.characteristics.markerName="L0";

            USER_DEFINED_MARKER_WRAPPER markerPolygon0 = DictionaryBufferHelpers.CreateMarkerPolygon();
            markerPolygon0.markerPolygon.characteristics.markerName="Poly0";

            markers.Add(GProtoHelpers.GetMarkerIDKey(markerPoint0.markerPoint.characteristics), markerPoint0.markerPoint);
            markers.Add(GProtoHelpers.GetMarkerIDKey(markerRectangle0.markerRectangle.characteristics), markerRectangle0.markerRectangle);
            markers.Add(GProtoHelpers.GetMarkerIDKey(markerLine0.markerLine.characteristics), markerLine0.markerLine);
            markers.Add(GProtoHelpers.GetMarkerIDKey(markerEllipse0.markerEllipse.characteristics), markerEllipse0.markerEllipse);
            markers.Add(GProtoHelpers.GetMarkerIDKey(markerPolygon0.markerPolygon.characteristics), markerPolygon0.markerPolygon);

            return markers;
        }
        #endregion


        // This describes the IS3 file format for the foreseeable present
        private struct ZipEntityGPBMapEntry
        {
	        public ZipEntityGPBMapEntry(string _entityName, Type _GPBMapEntryType )
	        {
		        entityName = _entityName;
		        GPBMapEntryType = _GPBMapEntryType;
	        }

	        public string entityName;
	        public Type GPBMapEntryType;
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static ZipEntityGPBMapEntry[] _optionalIS2Elements = new ZipEntityGPBMapEntry[]
        {
            // from IS3_Format_Specification.pdf, v1.0, 20120913
            new ZipEntityGPBMapEntry(@"CameraInfo.gpbenc",          typeof(Selmetra.Thermography.IRAccess.ProtocolBuffers.THERMAL_IMAGER_INFO_DATA_GPB)),
            new ZipEntityGPBMapEntry(@"IRImageInfo.gpbenc",         typeof(Selmetra.Thermography.IRAccess.ProtocolBuffers.THERMAL_IMAGE_INFO_DATA_VGPB)),
            new ZipEntityGPBMapEntry(@"CalibrationData.gpbenc",     typeof(Selmetra.Thermography.IRAccess.ProtocolBuffers.CALIBRATION_DATA_VGPB)),
            new ZipEntityGPBMapEntry(@"FWCS.gpbenc",                typeof(Selmetra.Thermography.IRAccess.ProtocolBuffers.WIRELESS_FWCS_HEADER_VGPB)),
            // n.b. Thumbnails is a jpg video frame namepace/filepath convention

            // from the IS2 file format data schema
            new ZipEntityGPBMapEntry(@"Centerpoint.gpbenc",          typeof(Selmetra.Thermography.IRAccess.ProtocolBuffers.USER_DEFINED_MARKER_POINT)),
            new ZipEntityGPBMapEntry(@"Centerbox.gpbenc",            typeof(Selmetra.Thermography.IRAccess.ProtocolBuffers.USER_DEFINED_MARKER_RECTANGLE)),
            new ZipEntityGPBMapEntry(@"Hotpoint.gpbenc",             typeof(Selmetra.Thermography.IRAccess.ProtocolBuffers.USER_DEFINED_MARKER_POINT)),
            new ZipEntityGPBMapEntry(@"Coldpoint.gpbenc",            typeof(Selmetra.Thermography.IRAccess.ProtocolBuffers.USER_DEFINED_MARKER_POINT)),

            new ZipEntityGPBMapEntry(@"VLImageInfo.gpbenc",			 typeof(Selmetra.Thermography.IRAccess.ProtocolBuffers.VL_IMAGE_METADATA_VGPB)),
        };


        // folders at the nominal root elevation
        private static string[] _nestedIS2Elements = new string[]
		{
            @"Thumbnails",
            @"Images",

            @"PhotoNotes",
            @"IRPhotoNotes",

            // folders inside the Marker directory that are defined on the file format side as root folders
            @"Markers",
            @"Standard",
            @"UserDefined",

            @"Annotations",
		};
    
        // container for other known files at the root of the archive
        private static string[] _miscIS2Elements = new string[]
		{
            @"FusionImage.jpg",
            @"FusionImage.png",

            @"Annotations.xml",
            @"ImageProperties.json",     // this is a JSON_STRING containing a Dictionary<string, string> which corresponds to the contextual variability defined for IS2 and IS3 files
            @"PrivateProperties.xml",
            @"ImageAnnotations.xml",
		};
    }
}
