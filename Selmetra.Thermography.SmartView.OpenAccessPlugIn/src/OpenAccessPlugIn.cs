using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.Base.Settings;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.OpenAccessPlugin.Properties;

namespace Selmetra.Thermography.SmartView.OpenAccessPlugIn
{
    /// <summary>
    /// This class imports IR images in several standard and proprietary
    /// file formats used throughout the thermographic industry.
    /// </summary>
    public class OpenAccessPlugIn : IImageLoaderPlugIn
    {
        /// <summary>
        /// Falls back to the current directory when the entry assembly reports an empty location.
        /// </summary>
        private string InstallDir
        {
            get
            {
                string installDir = Assembly.GetEntryAssembly().Location;

                if (installDir.Length == 0)
                {
                    return ".";
                }
                else
                {
                    installDir = Path.GetDirectoryName(installDir);
                    return installDir;
                }
            }
        }

        #region IImageLoaderPlugIn Properties // --------------------------------------

        /// <summary>
        /// Gets the file filter
        /// </summary>
        /// <value>The file filter.</value>
        public static string FileFilter
        {
            // Builds an OpenFileDialog filter of two description|pattern pairs, single images
            // first and videos second; the order and the separators must match what the dialog
            // expects.
            get
            {
                return
                    LanguageLookup.GetString("FILESPEC_DESCRIPTION_IS2_FILES_IS2") +
                        "|" +
                    LanguageLookup.GetString("FILESPEC_FILTERSPEC_IS2") +
                        "|" +
                    LanguageLookup.GetString("PLUGINS_FILE_SELECTION_DESCRIPTION_IR_VIDEO") +
                        "|" +
                    LanguageLookup.GetString("FILESPEC_FILTERSPEC_IS3");
            }
        }

        /// <summary>
        /// Gets the file filter for IR Reference Images
        /// </summary>
        /// <value>The file filter.</value>
        public static string IRReferenceImageFileFilter
        {
            // Limited to the single-image pair, so reference images can never be chosen from video
            // files.
            get
            {
                return
                    LanguageLookup.GetString("FILESPEC_DESCRIPTION_IS2_FILES_IS2") +
                        "|" +
                    LanguageLookup.GetString("FILESPEC_FILTERSPEC_IS2");
            }
        }

        public LanguageLookup Translator
        {
            get
            {
                // Returns a new lookup on every access rather than a shared instance.
                return new LanguageLookup();
            }
        }

        #endregion // IImageLoaderPlugIn Properties ***


        #region IImageLoaderPlugIn ExplicitProperties // ------------------------------

        /// <summary>
        /// Gets the descriptive text to be displayed to the user. ("Zip files in a map", for example)
        /// </summary>
        string IImageLoaderPlugIn.Name
        {
            get { return LanguageLookup.GetString("PLUGINS_NAME_OPENACCESS"); }
        }

        /// <summary>
        /// Should contain information in the format of a filter usable for OpenFileDialog/SaveFileDialog components.
        /// (e.g. "Zip files (.zip)|*.zip")
        /// </summary>
        string IImageLoaderPlugIn.FileFilter
        {
            get { return OpenAccessPlugIn.FileFilter; }
        }

        string IImageLoaderPlugIn.IRReferenceImageFileFilter
        {
            get { return OpenAccessPlugIn.IRReferenceImageFileFilter; }
        }

        string IImageLoaderPlugIn.Description
        {
            get { return LanguageLookup.GetString("PLUGINS_DESCRIPTION_FLEXCAM"); }
        }

        /// <summary>
        /// The version of the plugin
        /// </summary>
        Version IImageLoaderPlugIn.Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        /// <summary>
        /// Gets the type of the image. IsiImage, .Net Image, or DataReferenceImage
        /// </summary>
        /// <value>The type of the image.</value>
        ImageTypes IImageLoaderPlugIn.ImageType
        {
            get { return ImageTypes.IRImage; }
        }
        #endregion


        #region IImageLoaderPlugIn Methods  // ----------------------------------------
        /// <summary>
        /// Gets a value indicating whether the image can be loaded.  This gives the plugin an opportunity to
        /// analyze the parameter and do whatever processing required.  Once that is done, the plugin then indicates whether
        /// the image can be loaded by this plugin.
        /// </summary>
        /// <param name="imageReference">The image to be loaded.</param>
        /// <returns></returns>
        ImageLoadingConfidence IImageLoaderPlugIn.GetConfidenceToLoadImage(object imageReference)
        {
            ImageLoadingConfidence confidence = ImageLoadingConfidence.None;

            string filepath = imageReference as string;

            if (!String.IsNullOrEmpty(filepath))
            {
                IRFileExObject thermogram = new IRFileExObject();
                try
                {
                    // The false argument skips expensive data, keeping this check cheaper than a
                    // full load since the host may call it for many files.
                    if (null != thermogram.Load(
                        filepath,
                        (IDebuggingLogger)null,
                        false   // loadExpensiveData
                        ))
                    // the IRAccess class successfully loaded the thermogram from the file: return High Confidence
                    confidence = ImageLoadingConfidence.HighConfidenceCanLoad;
                }
                catch
                {
                }
            }

            return confidence;
        }

        /// <summary>
        /// Loads an iSiImage when performing calculations on an IS2 image.
        /// </summary>
        /// <param name="imageReference">An valid object that represents a thermal video or image of the IS2 type</param>
        /// <param name="log">The log.</param>
        /// <param name="showProgressBar">if set to <c>true</c> [show progress bar].</param>
        /// <returns>The loaded thermal video or image</returns>
        IsiImage IImageLoaderPlugIn.LoadImage(
            object imageReference,
            IDebuggingLogger log,
            bool showProgressBar)
        {
            IsiImage returnObject = null;

            // Logs only when the plugin area flag and the lifecycle level flag are both set in the
            // log's masks; the same test guards every lifecycle message below.
            if (null != log && ((int)LoggingAreas.SPVPlugins == ((int)LoggingAreas.SPVPlugins & (int)log.LoggingArea)) && ((int)LoggingLevels.LifecycleMessage == ((int)LoggingLevels.LifecycleMessage & (int)log.LoggingLevel)))
            {
                log.LogData.AppendLine("OpenAccessPlugin.LoadImage entered");
            }

            string filepath = imageReference as string;

            if (!string.IsNullOrEmpty(filepath))
            {
                IRFileExObject thermogram = new IRFileExObject();
                try
                {
                    if (null != log && ((int)LoggingAreas.SPVPlugins == ((int)LoggingAreas.SPVPlugins & (int)log.LoggingArea)) && ((int)LoggingLevels.LifecycleMessage == ((int)LoggingLevels.LifecycleMessage & (int)log.LoggingLevel)))
                    {
                        log.LogData.AppendLine("OpenAccessPlugin.LoadImage loading file contents");
                    }

                    // First we need to determine if this is a thermal video or a single frame image,
                    // so just load the file for now (without load the video information)
                    IRLoadable irLoadableObject =
                        thermogram.Load(
                            filepath,
                            6,
                            (IIRBitmapGenerationSettings)null,
                            log,
                            true);

                    // A null result is reported and returned directly so neither the video nor the
                    // image branch runs on missing data.
                    if (irLoadableObject == null)
                    {
                        returnObject = null;
                        if (null != log && ((int)LoggingAreas.SPVPlugins == ((int)LoggingAreas.SPVPlugins & (int)log.LoggingArea)) && ((int)LoggingLevels.LifecycleMessage == ((int)LoggingLevels.LifecycleMessage & (int)log.LoggingLevel)))
                        {
                            log.LogData.AppendLine("OpenAccessPlugin.LoadImage failed to load file contents from: " + filepath);
                        }
                        return null;
                    }

                    // if this is a video...
                    if (null != irLoadableObject && ImageTypes.IRMovie == irLoadableObject.ImageType)
                    {
                        if (null != log && ((int)LoggingAreas.SPVPlugins == ((int)LoggingAreas.SPVPlugins & (int)log.LoggingArea)) && ((int)LoggingLevels.LifecycleMessage == ((int)LoggingLevels.LifecycleMessage & (int)log.LoggingLevel)))
                        {
                            log.LogData.AppendLine("OpenAccessPlugin.LoadImage initializing as a movie");
                        }

                        // For a video, returnObject becomes non-null, which makes the single-frame
                        // branch below skip itself; the two branches depend on that ordering.
                        Selmetra.Thermography.SmartView.Components.IrVideo irVideo = new IrVideo(irLoadableObject);

                        // determine if the Ultra Contrast Palette is being used
                        bool isUltraContrast = irVideo.Palette.UltraContrastRequired;

                        // define the remaining capabilities of this video
                        irVideo.Reportable = false;
                        irVideo.Exportable = true;
                        irVideo.Editable = true;
                        irVideo.ImageInfoAvailable = true;
                        irVideo.Copyable = false;

                        // Graphs are switched off whenever the palette requires Ultra Contrast.
                        if (isUltraContrast)
                        {
                            irVideo.GraphAvailable = false;
                        }
                        else
                        {
                            irVideo.GraphAvailable = true;
                        }

                        irVideo.DataAvailable = true;
                        irVideo.PhotoNotesAvailable = true;

                        returnObject = irVideo;
                        
                        if (null != log && ((int)LoggingAreas.SPVPlugins == ((int)LoggingAreas.SPVPlugins & (int)log.LoggingArea)) && ((int)LoggingLevels.LifecycleMessage == ((int)LoggingLevels.LifecycleMessage & (int)log.LoggingLevel)))
                        {
                            log.LogData.AppendLine("OpenAccessPlugin.LoadImage initialized as a movie");
                        }
                    }

                    // if this isn't a video...
                    if (null == returnObject)
                    {
                        if (null != log && ((int)LoggingAreas.SPVPlugins == ((int)LoggingAreas.SPVPlugins & (int)log.LoggingArea)) && ((int)LoggingLevels.LifecycleMessage == ((int)LoggingLevels.LifecycleMessage & (int)log.LoggingLevel)))
                        {
                            log.LogData.AppendLine("OpenAccessPlugin.LoadImage trying to load as a single-frame image");
                        }

                        // do the load for a single image...
                        OANemesisImage oaNemesisImageObject = new OANemesisImage();
                        oaNemesisImageObject.LoadFile(
                            filepath,
                            irLoadableObject,
                            log
                            );

                        if (null != oaNemesisImageObject.IrImage)
                        {
                            // LoadableObject is pointed at the loaded IR image so later operations
                            // work on that image instead of the probe result from the first load.
                            oaNemesisImageObject.LoadableObject = oaNemesisImageObject.IrImage;

                            // define the capabilities of this IRImage
                            oaNemesisImageObject.Reportable = true;
                            oaNemesisImageObject.Exportable = true;
                            oaNemesisImageObject.Editable = true;
                            oaNemesisImageObject.ImageInfoAvailable = true;
                            oaNemesisImageObject.Copyable = true;

                            // Graphs are also off for JPG images, in addition to the Ultra
                            // Contrast case.
                            if ((oaNemesisImageObject.Palette.UltraContrastRequired) ||
                                (oaNemesisImageObject.ImageType == ImageTypes.JPG))
                            {
                                oaNemesisImageObject.GraphAvailable = false;
                            }
                            else
                            {
                                oaNemesisImageObject.GraphAvailable = true;
                            }

                            oaNemesisImageObject.DataAvailable = true;
                            oaNemesisImageObject.PhotoNotesAvailable = true;

                            returnObject = oaNemesisImageObject;
                            
                            if (null != log && ((int)LoggingAreas.SPVPlugins == ((int)LoggingAreas.SPVPlugins & (int)log.LoggingArea)) && ((int)LoggingLevels.LifecycleMessage == ((int)LoggingLevels.LifecycleMessage & (int)log.LoggingLevel)))
                            {
                                log.LogData.AppendLine("OpenAccessPlugin.LoadImage was able to load as a single-frame image");
                            }
                        }
                        else
                        {
                            if (null != log && ((int)LoggingAreas.SPVPlugins == ((int)LoggingAreas.SPVPlugins & (int)log.LoggingArea)) && ((int)LoggingLevels.LifecycleMessage == ((int)LoggingLevels.LifecycleMessage & (int)log.LoggingLevel)))
                            {
                                log.LogData.AppendLine("OpenAccessPlugin.LoadImage failed to load as a single-frame image");
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    if (null != log && ((int)LoggingAreas.SPVPlugins == ((int)LoggingAreas.SPVPlugins & (int)log.LoggingArea)) && ((int)LoggingLevels.SPVError == ((int)LoggingLevels.SPVError & (int)log.LoggingLevel)))
                    {
                        log.LogData.AppendLine("OpenAccessPlugin.LoadImage caught exception: " + e.Message);
                        log.LogData.AppendLine("\tStacktrace: " + e.StackTrace);
                    }
                }
            }

            if (null != log && ((int)LoggingAreas.SPVPlugins == ((int)LoggingAreas.SPVPlugins & (int)log.LoggingArea)) && ((int)LoggingLevels.LifecycleMessage == ((int)LoggingLevels.LifecycleMessage & (int)log.LoggingLevel)))
            {
                log.LogData.AppendLine("OpenAccessPlugin.LoadImage exiting");
            }

            return returnObject;
        }

        /// <summary>
        /// Imports IRB File
        /// </summary>
        /// <param name="sourceFileName">String specifying the source file name.</param>
        /// <param name="destinationFileName">String specifying the destination file name.</param>
        /// <param name="log">IDebuggingLogger class that handles debugging.</param>
        /// <param name="showProgressBar">Flag indicating whether to show a progress bar.</param>
        /// <returns>Boolean value indicating whether the file imported correctly.</returns>
        bool IImageLoaderPlugIn.ImportIRBFile(
            string sourceFileName,
            ref string destinationFileName,
            IDebuggingLogger log,
            bool showProgressBar)
        {
            if (!String.IsNullOrEmpty(sourceFileName))
            {
                IRFileExObject thermogram = new IRFileExObject();
                try
                {
                    return thermogram.ImportIRBFile(sourceFileName, ref destinationFileName, log, showProgressBar);
                }
                catch(Exception)
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Saves image to specified path.  This must be a path that was obtained previously by
        /// the plugin itself, either by loading the original file or by previously doing
        /// a SaveAs.
        /// </summary>
        /// <param name="image">The image to be written to the file specified.</param>
        /// <param name="log">The log.</param>
        /// <param name="showProgressBar">if set to <c>true</c> [show progress bar].</param>
        void IImageLoaderPlugIn.SaveImage(IsiImage image, IDebuggingLogger log, bool showProgressBar)
        {
        }

        /// <summary>
        /// Saves the image as.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="imageReference">The image reference.</param>
        /// <param name="log">The log.</param>
        /// <param name="showProgressBar">if set to <c>true</c> [show progress bar].</param>
        void IImageLoaderPlugIn.SaveImageAs(IsiImage image, object imageReference, IDebuggingLogger log, bool showProgressBar)
        {
        }

        /// <summary>
        /// Returns a List<IPlugInTool> containing the tools that the plugin exposes.
        /// </summary>
        /// <returns>List<IPlugInTool> containing the tools that the plugin exposes.</returns>
        public List<IPlugInTool> GetPlugInTools()
        {
            // The list always holds exactly one tool, the annotations editor, bound to
            // EditAnnotations.
            List<IPlugInTool> returnList = new List<IPlugInTool>();

            string annotationsTitle = LanguageLookup.GetString("ANNOTATIONS_FILE_EDITOR_ELL");
            string annotationsToolTipText = LanguageLookup.GetString("EDIT_AN_ANNOTATIONS_FILE");

            IPlugInTool annotationsTool = new PlugInTool(annotationsTitle, annotationsToolTipText, Icons.EditAnnotationsToolbarImage, EditAnnotations);

            returnList.Add(annotationsTool);

            return returnList;
        }

        /// <summary>
        /// Null means this plugin offers no download sources.
        /// </summary>
        public List<IDownloadSource> GetDownloadSources()
        {
            return null;
        }

        public void StartFirmwareManager()
        {
        }

        public bool PluginSupportedOnThisOS
        {
            get { return true; }
        }

        /// <summary>
        /// Null means this plugin adds no preference pages.
        /// </summary>
        public List<System.Windows.Forms.Control> GetPlugInPreferencesControls()
        {
            return null;
        }

        /// <summary>
        /// Resolves the folder in order: the saved setting if it exists on disk, else the default
        /// folder under the executable if that fallback is still enabled and exists, else an empty
        /// string. A missing or deleted folder never reaches the editor as a path.
        /// </summary>
        private string AnnotationsFolder
        {
            get
            {
                string annotationsFolder = Settings.Default.AnnotationFilesFolder;

                if (string.IsNullOrEmpty(annotationsFolder) ||
                    !Directory.Exists(annotationsFolder))
                {
                    if (Settings.Default.UseDefaultAnnotationFilesFolder)
                    {
                        annotationsFolder = DefaultAnnotationsFolder;
                    }

                    // This also catches a saved folder that no longer exists while the default
                    // fallback is off, so callers only ever see an existing folder or an empty
                    // string.
                    if (string.IsNullOrEmpty(annotationsFolder) || !Directory.Exists(annotationsFolder)) // if for some reason this setting is empty or doesn't point to an existing directory...
                    {
                        annotationsFolder = "";
                    }
                }

                return annotationsFolder;
            }

            // Every assignment writes the user settings to disk at once, including an empty
            // string.
            set
            {
                Settings.Default.AnnotationFilesFolder = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Built from the executable path, e.g. an executable in C:\App gives C:\App\Annotation
        /// Files; existence is checked by the caller, not here.
        /// </summary>
        private string DefaultAnnotationsFolder
        {
            get
            {
                string annotationsFolder = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Annotation Files");

                return annotationsFolder;
            }
        }

    #endregion // IImageLoaderPlugIn Methods ***

        private void EditAnnotations(object sender, EventArgs e)
        {
            // The editor runs on its own STA thread so its modal dialog does not block the caller;
            // Windows Forms dialogs require a single-threaded apartment, which is why
            // SetApartmentState must be called before Start.
            ThreadStart threadStart = new ThreadStart(() =>
                {
                    AnnotationsEditor annotationsEditor = new AnnotationsEditor();

                    annotationsEditor.AnnotationsFolder = AnnotationsFolder;
                    // Saving any file through the editor turns off the default-folder fallback for
                    // later sessions, so an unusable saved folder then yields an empty string
                    // rather than the install folder.
                    annotationsEditor.FileSaved += new EventHandler(AnnotationsFileSaved);

                    annotationsEditor.ShowDialog();
                    // This runs only after the dialog closes, so whatever folder the user last had
                    // open is written back to the settings and saved, and the next session opens
                    // there.
                    this.AnnotationsFolder = annotationsEditor.AnnotationsFolder;
                }
            );

            Thread thread = new Thread(threadStart);

            thread.SetApartmentState(ApartmentState.STA);
            // A new thread does not take the caller's culture on .NET Framework 4.5, so both
            // cultures are copied here; without this the editor could show text and number formats
            // in the system default language instead of the user's.
            thread.CurrentCulture = System.Globalization.CultureInfo.CurrentCulture;
            thread.CurrentUICulture = System.Globalization.CultureInfo.CurrentUICulture;
            thread.Start();
        }

        /// <summary>
        /// Raised by the editor after a save; persists immediately so the choice survives even if
        /// the host exits without saving settings.
        /// </summary>
        private void AnnotationsFileSaved(object sender, EventArgs e)
        {
            Settings.Default.UseDefaultAnnotationFilesFolder = false;
            Settings.Default.Save();
        }
    }
} // Selmetra.Thermography.SmartView.OpenAccessPlugIn
