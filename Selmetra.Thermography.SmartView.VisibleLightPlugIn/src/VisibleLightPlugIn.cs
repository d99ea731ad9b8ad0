using System.Collections.Generic;
using System.Drawing;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.Components;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
namespace Selmetra.Thermography.SmartView.VisibleLightPlugIn
{
	/// <summary>
	/// Registers visible-light loading with the host. It recognises still-image file extensions and
	/// in-memory Image objects.
	/// </summary>
	internal class VisibleLightPlugIn : IImageLoaderPlugIn
	{
        /// <summary>
        /// The file filter for visible light images
        /// </summary>
        public static string FileFilter
        {
            get
            {
                // Builds a file-dialog filter in the form "description|patterns" from localized
                // strings.
                return LanguageLookup.GetString("PLUGINS_FILE_SELECTION_DESCRIPTION_VISIBLE_LIGHT") + "|" + LanguageLookup.GetString("FILESPEC_FILTERSPEC_BMP_DIB_JPG_JPEG_JPE_JFIF_PNG_GIF_TIF_TIFF");
            }
        }

        /// <summary>
        /// The IR Reference File file filter for Visible Light images
        /// </summary>
        public static string IRReferenceImageFileFilter
        {
            get
            {
                // Reference-image selection uses the same extensions as ordinary opening.
                return VisibleLightPlugIn.FileFilter;
            }
        }

        #region IImageLoaderPlugIn
        string IImageLoaderPlugIn.Name
        {
            get
            {
                return LanguageLookup.GetString("PLUGINS_NAME_VISIBLE_LIGHT");
            }
        }

        string IImageLoaderPlugIn.FileFilter
        {
            get { return VisibleLightPlugIn.FileFilter; }
        }

        string IImageLoaderPlugIn.IRReferenceImageFileFilter
        {
            get { return VisibleLightPlugIn.IRReferenceImageFileFilter; }
        }

        string IImageLoaderPlugIn.Description
        {
            get
            {
                return LanguageLookup.GetString("PLUGINS_DESCRIPTION_VISIBLE_LIGHT");
            }
        }

        System.Version IImageLoaderPlugIn.Version
        {
            get
            {
                // Reports this plug-in assembly's own version.
                System.Reflection.Assembly assem = Assembly.GetExecutingAssembly();
                return assem.GetName().Version;
            }
        }

        ImageTypes IImageLoaderPlugIn.ImageType { get { return ImageTypes.VISIBLE_LIGHT_IMAGE; } }

        /// <summary>
        /// Return the confidence we can load the incoming image type.  Too good to be true for our case
        /// </summary>
        /// <param name="imageReference">Strongly assume this is a file name</param>
        /// <returns>A confidence level, where ImageLoadingConfidence.HighConfidenceCanLoad represents
        /// that we really think we can do it.</returns>
        ImageLoadingConfidence IImageLoaderPlugIn.GetConfidenceToLoadImage(object imageReference)
        {
            ImageLoadingConfidence ret = ImageLoadingConfidence.None;

            string filename = imageReference as string;
            if (!string.IsNullOrEmpty(filename))
            {
                // The pattern string is expected to be semicolon-separated wildcards like "*.jpg".
                // Trimming '*' leaves ".jpg", which is what Path.GetExtension returns.
                string[] extensions = LanguageLookup.GetString("FILESPEC_FILTERSPEC_BMP_DIB_JPG_JPEG_JPE_JFIF_PNG_GIF_TIF_TIFF").Split(';');
                string ext = System.IO.Path.GetExtension(filename);

                foreach (string e in extensions)
                {
                    // The comparison ignores case, so "PHOTO.JPG" matches "*.jpg". A name without
                    // an extension gives "", which matches no pattern.
                    if (string.Compare(ext, e.Trim('*'), true) == 0)
                    {
                        ret = ImageLoadingConfidence.HighConfidenceCanLoad;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Return a still image loaded from the incoming file specification (for this plug in
        /// at least).
        /// </summary>
        /// <param name="imageReference">An Image instance or lacking that, a file specification</param>
        /// <param name="showProgressBar">Indicate whether or not a progress bar should be displayed while this is
        /// happening</param>
        /// <returns>null, or a VisibleLightImage or VisibleLightImageFromFile</returns>
        IsiImage IImageLoaderPlugIn.LoadImage(object imageReference, IDebuggingLogger log, bool showProgressBar)
        {
            VisibleLightImage imageToLoad = null;

            // An Image reference is checked first and wrapped without any file. Only a non-empty
            // string is opened as a path. Any other reference returns null.
            Image img = imageReference as Image;
            if (img != null)
            {
                imageToLoad = new VisibleLightImage();
                imageToLoad.LoadImage(img, log, showProgressBar);
            }
            else
            {
                string filename = imageReference as string;
                if (!string.IsNullOrEmpty(filename))
                {
                    VisibleLightImageFromFile vlif = new VisibleLightImageFromFile();
                    // OpenFile may throw, or may leave the image empty. Either way the flags below
                    // are still set on whatever object results.
                    vlif.OpenFile(filename, log, showProgressBar);
                    imageToLoad = vlif;
                    // File images can be reported and copied, but offer no export, editing, info,
                    // graph, data or photo notes.
                    imageToLoad.Reportable = true;
                    imageToLoad.Exportable = false;
                    imageToLoad.Editable = false;
                    imageToLoad.ImageInfoAvailable = false;
                    imageToLoad.Copyable = true;
                    imageToLoad.GraphAvailable = false;
                    imageToLoad.DataAvailable = false;
                    imageToLoad.PhotoNotesAvailable = false;

                }
            }


            return imageToLoad;
        }

        /// <summary>
        /// Importing is not supported and always returns false.
        /// </summary>
        bool IImageLoaderPlugIn.ImportIRBFile(string sourceFileName, ref string destinationFileName, IDebuggingLogger log, bool showProgressBar)
        {
            return false;
        }

        void IImageLoaderPlugIn.SaveImage(IsiImage image, IDebuggingLogger log, bool showProgressBar)
        {
            // Images created from an in-memory Image are not file-backed and are silently skipped.
            VisibleLightImageFromFile vlif = image as VisibleLightImageFromFile;
            if (vlif != null)
                vlif.SaveFile(log, showProgressBar);
        }

        void IImageLoaderPlugIn.SaveImageAs(IsiImage image, object imageReference, IDebuggingLogger log, bool showProgressBar)
        {
            VisibleLightImageFromFile vlif = image as VisibleLightImageFromFile;
            string filename = imageReference as string;
            if (!string.IsNullOrEmpty(filename))
            {
                if (vlif != null)
                    vlif.SaveFileAs(filename, log, showProgressBar);
            }
        }
        /// <summary>
        /// Returns null rather than an empty list, meaning the plug-in has no tools, download
        /// sources or preference controls.
        /// </summary>
        public List<IPlugInTool> GetPlugInTools()
        {
            return null;
        }

        public void StartFirmwareManager()
        {
        }

        /// <summary>
        /// Whether or not the plugin can run on the OS.
        /// </summary>
        public bool PluginSupportedOnThisOS
        {
            get { return true; }
        }

        public List<IDownloadSource> GetDownloadSources()
        {
            return null;
        }

        public List<Control> GetPlugInPreferencesControls()
        {
            return null;
        }
        #endregion // IImageLoaderPlugIn
    }
}
