using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// What the host asks of every image-loader plug-in. ImageLoader finds the implementations in
    /// the install folder and creates them through their parameterless constructors.
    /// </summary>
    public interface IImageLoaderPlugIn
    {
        /// <summary>Localized display name.</summary>
        string Name { get; }

        /// <summary>File-dialog filter, "description|*.ext1;*.ext2".</summary>
        string FileFilter { get; }

        /// <summary>File-dialog filter used when a reference image is picked.</summary>
        string IRReferenceImageFileFilter { get; }

        string Description { get; }

        Version Version { get; }

        /// <summary>The kind of image the plug-in loads; matched against the mask of ImageLoader.GetFileFilters.</summary>
        ImageTypes ImageType { get; }

        ImageLoadingConfidence GetConfidenceToLoadImage(object imageReference);

        IsiImage LoadImage(object imageReference, IDebuggingLogger log, bool showProgressBar);

        bool ImportIRBFile(string sourceFileName, ref string destinationFileName, IDebuggingLogger log, bool showProgressBar);

        void SaveImage(IsiImage image, IDebuggingLogger log, bool showProgressBar);

        void SaveImageAs(IsiImage image, object imageReference, IDebuggingLogger log, bool showProgressBar);

        /// <summary>Tools for the Tools menu and toolbar; null when there are none.</summary>
        List<IPlugInTool> GetPlugInTools();

        /// <summary>Entries for File ▸ Download and the toolbar; null when there are none.</summary>
        List<IDownloadSource> GetDownloadSources();

        /// <summary>Pages for the Preferences dialog; null when there are none.</summary>
        List<Control> GetPlugInPreferencesControls();

        void StartFirmwareManager();

        bool PluginSupportedOnThisOS { get; }
    }
}
