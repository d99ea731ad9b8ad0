using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.Base.Settings;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// A radiometric video (IS3) as the host shows it: the IR library's loaded movie, the frame
    /// MovieFrameIndex as main picture, and the palette settings stored in the file.
    /// </summary>
    public class IrVideo : IsiImage, IIsiImageFile
    {
        private readonly Palette palette = new Palette();
        private string fileName = string.Empty;
        private Image frameImage;
        private int frameImageIndex = -1;

        public event EventHandler DirtyChanged;

        public IrVideo()
        {
        }

        public IrVideo(IRLoadable loadable)
        {
            Load(loadable);
        }

        private void Load(IRLoadable loadable)
        {
            LoadableObject = loadable;
            ImageType = loadable.ImageType;
            fileName = string.Empty;
            if (loadable.File != null)
                fileName = string.IsNullOrEmpty(loadable.File.FullPath) ? loadable.File.Name : loadable.File.FullPath;
            ReleaseFrame();

            IRImageRenderingInfo info = RenderingInfo;
            if (info != null && info.Palette != null && info.Palette.Settings != null)
            {
                IRPaletteSettings settings = info.Palette.Settings;
                palette.UltraContrastRequired = settings.IsUltraContrastModeRequired;
                palette.UltraContrastEnabled = settings.UltraContrastMode;
                if (settings.TempRange != null)
                    palette.Range.SetMinMaxValues(TemperatureUnit.Celsius, settings.TempRange.GetLowBoundaryTemp(), settings.TempRange.GetHighBoundaryTemp());
            }
        }

        private IRMovieObject Movie
        {
            get { return LoadableObject == null ? null : (LoadableObject.MovieObject as IRMovieObject ?? LoadableObject as IRMovieObject); }
        }

        private IRImageRenderingInfo RenderingInfo
        {
            get { return LoadableObject == null ? null : (LoadableObject.MovieObject as IRImageRenderingInfo ?? LoadableObject as IRImageRenderingInfo); }
        }

        /// <summary>The palette settings the video is shown with.</summary>
        public Palette Palette
        {
            get { return palette; }
        }

        /// <summary>The frame MovieFrameIndex, drawn by the IR library at the sensor's size.</summary>
        public override Image MainImage
        {
            get
            {
                if (frameImage == null || frameImageIndex != MovieFrameIndex)
                {
                    IRMovieObject movie = Movie;
                    IRImageRenderingInfo info = RenderingInfo;
                    if (movie != null && info != null && info.ImageInfo != null)
                    {
                        Size size = info.ImageInfo.ModelIRSensorSize;
                        ReleaseFrame();
                        frameImage = movie.GetIRBitmap(MovieFrameIndex, size.Width, size.Height, PixelFormat.Format32bppArgb, InterpolationMode.Default);
                        frameImageIndex = MovieFrameIndex;
                    }
                }
                return frameImage ?? base.MainImage;
            }
            set { base.MainImage = value; }
        }

        private void ReleaseFrame()
        {
            if (frameImage != null)
            {
                frameImage.Dispose();
                frameImage = null;
            }
            frameImageIndex = -1;
        }

        public override IsiImage NewTypeOfThis()
        {
            return new IrVideo();
        }

        /// <summary>The copy shares the loaded movie and takes over the palette settings.</summary>
        public override void CopyPropertiesTo(IsiImage newImage, bool showProgressBar)
        {
            IrVideo video = newImage as IrVideo;
            if (video != null && LoadableObject != null)
            {
                video.Load(LoadableObject);
                video.palette.ColorScheme = palette.ColorScheme;
                video.palette.SaturationColorType = palette.SaturationColorType;
                video.palette.SaturationColorLow = palette.SaturationColorLow;
                video.palette.SaturationColorHigh = palette.SaturationColorHigh;
                video.palette.Range.SetMinMaxValues(palette.Range.Min, palette.Range.Max);
            }
            base.CopyPropertiesTo(newImage, showProgressBar);
        }

        #region IIsiImageFile
        public string FileName
        {
            get { return fileName; }
        }

        public string FileFilter
        {
            get { return LanguageLookup.GetString("PLUGINS_FILE_SELECTION_DESCRIPTION_IR_VIDEO") + "|" + LanguageLookup.GetString("FILESPEC_FILTERSPEC_IS3"); }
        }

        public void OpenFile(string fileNameToOpen, IDebuggingLogger log, bool showProgressBar)
        {
            IRLoadable loadable = new IRFileExObject().Load(fileNameToOpen, log, showProgressBar);
            if (loadable != null)
            {
                Load(loadable);
                fileName = fileNameToOpen;
            }
        }

        public void SaveFile(IDebuggingLogger log, bool showProgressBar)
        {
            if (LoadableObject != null && LoadableObject.File != null)
            {
                LoadableObject.File.Save(log, showProgressBar);
                Dirty = false;
            }
        }

        public void SaveFileAs(string newFileName, IDebuggingLogger log, bool showProgressBar)
        {
            if (LoadableObject != null && LoadableObject.File != null)
            {
                LoadableObject.File.SaveAs(newFileName, log, showProgressBar);
                fileName = newFileName;
                Dirty = false;
            }
        }

        public override bool Dirty
        {
            get { return base.Dirty; }
            set
            {
                bool before = base.Dirty;
                base.Dirty = value;
                if (before != base.Dirty)
                    DirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Icon DocumentIcon
        {
            get { return Icons.IRFile; }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseFrame();
                if (LoadableObject != null)
                {
                    LoadableObject.Dispose();
                    LoadableObject = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
