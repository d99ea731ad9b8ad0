/*
 * Exposes video files to the host's image-loading plug-in system. GetConfidenceToLoadImage and
 * LoadImage try the same two routes in the same order: first the extension test in Video.OpenFile,
 * then the shared IRFileExObject loader, which is checked for a movie object. LoadImage clears the
 * capability flags on a loaded video and gives it a blank bitmap as its main image. The save calls
 * pass through to the save methods of Video, and the remaining hooks offer nothing.
 */
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.SmartView.Components;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using Selmetra.Thermography.IRAccess.Language;
using System.Windows.Forms;

namespace Selmetra.Thermography.SmartView.VideoPlugIn
{
    class VideoPlugIn : IImageLoaderPlugIn
    {

        #region DEVICE SPECIFIC - NEEDS TO BE CHANGED FOR EACH DEVICE PLUGIN
        /// <summary>
        /// Builds a dialog filter in the Windows Forms "description|pattern;pattern" form from
        /// three localized strings, so the AVI and MKV patterns appear under a single entry.
        /// </summary>
        public static string FileFilter
        {
            get { return LanguageLookup.GetString("PLUGINS_FILE_SELECTION_DESCRIPTION_VIDEO") + "|" + LanguageLookup.GetString("FILESPEC_FILTERSPEC_AVI") + ";" + LanguageLookup.GetString("FILESPEC_FILTERSPEC_MKV"); }
        }
        /// <summary>
        /// Reference images use the same filter.
        /// </summary>
        public static string IRReferenceImageFileFilter
        {
            get { return FileFilter; }
        }
        string IImageLoaderPlugIn.Name
        {
            get { return LanguageLookup.GetString("PLUGINS_NAME_VIDEO"); }
        }
        string IImageLoaderPlugIn.FileFilter
        {
            /*this string used in all File Open/Save dialogs for this device
             */
            get { return FileFilter; }
        }
        string IImageLoaderPlugIn.IRReferenceImageFileFilter
        {
            /*this string used in all File Open/Save dialogs for this device
             */
            get { return IRReferenceImageFileFilter; }
        }
        string IImageLoaderPlugIn.Description
        {
            /*this is used for getting debugging information for the user.
             */
            get { return LanguageLookup.GetString("PLUGINS_DESCRIPTION_VIDEO"); }
        }
        #endregion

        /// <summary>
        /// Reports the version of the assembly that holds this plug-in.
        /// </summary>
        Version IImageLoaderPlugIn.Version
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        ImageTypes IImageLoaderPlugIn.ImageType
        {
            get
            {
                return ImageTypes.IR_VIDEO;
            }
        }

        /// <summary>
        /// Returns Probably for a name Video.OpenFile accepts (the first path of LoadImage), else
        /// only when the shared loader finds a movie object in the file. Any exception or a null
        /// result leaves None.
        /// </summary>
        ImageLoadingConfidence IImageLoaderPlugIn.GetConfidenceToLoadImage(object imageReference)
        {
            ImageLoadingConfidence confidence = ImageLoadingConfidence.None;
            string fileNameToLoad = imageReference as string;
            if (!string.IsNullOrEmpty(fileNameToLoad))
            {
                // A temporary Video runs the same extension test that LoadImage tries first.
                // OpenFile does not require the file to exist, so a missing "clip.avi" still rates
                // Probably.
                Video video = new Video();
                video.OpenFile(fileNameToLoad, null, false);
                if (!string.IsNullOrEmpty(video.FileName))
                {
                    return ImageLoadingConfidence.Probably;
                }
                IRFileExObject extended = new IRFileExObject ();
                try
                {

                    // Any movie object counts here. LoadImage also needs GetFileType to return
                    // VIDEO, so a Probably can still end in a null load.
                    if (null != extended.Load(fileNameToLoad, null, true).MovieObject)
                    {
                        confidence = ImageLoadingConfidence.Probably;
                    }
                }
                catch
                {
                }
            }
            return confidence;
        }

        /// <summary>
        /// Returns null when the reference is not a non-empty string, when neither route yields a
        /// video, or when the shared loader throws.
        /// </summary>
        IsiImage IImageLoaderPlugIn.LoadImage(object imageReference, IDebuggingLogger log, bool showProgressBar)
        {
            string fileNameToLoad = imageReference as string;
            if (!string.IsNullOrEmpty(fileNameToLoad))
            {
                Video image = new Video();
                image.OpenFile(fileNameToLoad, log,showProgressBar);
                if (!String.IsNullOrEmpty(image.FileName))
                {
                    // Every capability flag set here is cleared. A blank bitmap 240 pixels wide
                    // and 320 high becomes MainImage, since Video draws no frame of its own.
                    image.Reportable = false;
                    image.Exportable = false;
                    image.Editable = false;
                    image.ImageInfoAvailable = false;
                    image.Copyable = false;
                    image.GraphAvailable = false;
                    image.DataAvailable = false;
                    image.PhotoNotesAvailable = false;
                    Bitmap bmp = new Bitmap(240, 320);
                    image.MainImage = bmp;
                    return image;
                }

                IRFileExObject extended = new IRFileExObject();
                try
                {
                    IRLoadable results = extended.Load(fileNameToLoad, log, showProgressBar);
                    if (results != null)
                    {
                        IRMovie movie = results.MovieObject as IRMovie;
                        if (null != movie)
                        {
                            if (movie.GetFileType() == FILE_TYPE.VIDEO)
                            {
                                // This Video holds the loader's movie rather than a path, so its
                                // FileName stays empty. The settings that follow repeat those of
                                // the first route exactly.
                                image = new Video (movie);
                                image.Reportable = false;
                                image.Exportable = false;
                                image.Editable = false;
                                image.ImageInfoAvailable = false;
                                image.Copyable = false;
                                image.GraphAvailable = false;
                                image.DataAvailable = false;
                                image.PhotoNotesAvailable = false;
                                Bitmap bmp = new Bitmap (240, 320);
                                image.MainImage = bmp;
                                return image;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        bool IImageLoaderPlugIn.ImportIRBFile(string sourceFileName, ref string destinationFileName, IDebuggingLogger log, bool showProgressBar)
        {
            return false;
        }

        /// <summary>
        /// Images that are not a Video are ignored. For a Video the call reaches SaveFile, whose
        /// body is empty.
        /// </summary>
        void IImageLoaderPlugIn.SaveImage(IsiImage image, IDebuggingLogger log, bool showProgressBar)
        {
            if (image is Video)
            {
                ((Video)image).SaveFile(log, showProgressBar);
            }
        }

        /// <summary>
        /// A null or empty name, or an image that is not a Video, leads to no call.
        /// </summary>
        void IImageLoaderPlugIn.SaveImageAs(IsiImage image, object imageReference, IDebuggingLogger log, bool showProgressBar)
        {
            string fileNameToSaveAs = imageReference as string;
            if (!string.IsNullOrEmpty(fileNameToSaveAs))
            {
                if (image is Video)
                {
                    ((Video)image).SaveFileAs(fileNameToSaveAs, log, showProgressBar);
                }
            }
        }
        #region IImageLoaderPlugIn Members



        /// <summary>
        /// This hook and the two list hooks below return null rather than an empty list when there
        /// are no tools, download sources or preference controls.
        /// </summary>
        public List<IPlugInTool> GetPlugInTools()
        {
            return null;
        }


        #endregion

        #region IPlugin Members

        public bool PluginSupportedOnThisOS
        {
            get
            {
                return true;
            }
        }

        #endregion
        public List<IDownloadSource> GetDownloadSources()
        {
            return null;
        }

        public List<Control> GetPlugInPreferencesControls()
        {
            return null;
        }

        public void StartFirmwareManager()
        {
            return;
        }
    }
}
