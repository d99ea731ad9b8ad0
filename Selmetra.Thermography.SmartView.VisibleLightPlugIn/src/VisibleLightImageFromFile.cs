using System;
using System.Drawing;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.SmartView.Components;
using System.Diagnostics.CodeAnalysis;


namespace Selmetra.Thermography.SmartView.VisibleLightPlugIn
{
    /// <summary>
    /// Container for one Visible Light Image, loaded from a File.
    /// </summary>
    public class VisibleLightImageFromFile : VisibleLightImage, IIsiImageFile, IDisposable
    {
        /// <summary>
        /// Holds the bitmap decoded from the file. It is drawn directly, while MainImage holds a
        /// separate copy.
        /// </summary>
        private string _fileName;
        private Bitmap _sourceBitmap;

        #region Constructor, Destructor
        /// <summary>
        /// Dispose of the object
        /// </summary>
        void Dispose()
        {
            this.Dispose(true);
            // Don't include the destructor in the finalization queue, because it's already disposed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Ask the base class to dispose of anything that it is maintaining, and then dispose of things
        /// that this class is maintaining.
        /// </summary>
        /// <param name="disposing">dispose of objects held by reference or don't.</param>
        protected override void Dispose(bool disposing)
        {
            // Finalizer calls pass false and touch nothing, since the bitmaps may already have
            // been finalized.
            if (disposing)
            {
                if (_sourceBitmap != null)
                {
                    _sourceBitmap.Dispose();
                    _sourceBitmap = null;
                }
                if (MainImage != null)
                {
                    // MainImage is cleared before the image is disposed, so no reader sees a
                    // disposed image through the property.
                    Image img = MainImage;
                    MainImage = null;
                    img.Dispose();
                }
                _fileName = null;
            }
        }


        /// <summary>
        /// Destructor, just in case there's something left that will cause a memory leak.
        /// Warning: the garbage collector thread may call this since it's in the finalization queue...
        /// </summary>
        ~VisibleLightImageFromFile()
        {
            this.Dispose(false);
        }
        #endregion // Constructor, Destructor
        #region IsiImage overrides

        #region Clone and copying

        /// <summary>
        /// Creates the file-backed type so that copies keep the source bitmap and file name.
        /// </summary>
        public override IsiImage NewTypeOfThis()
        {
            return new VisibleLightImageFromFile();
        }

        /// <summary>
        /// Copy relevant information to an incoming (very possibly of a more derived type) instance
        /// of VisibleLightImage
        /// </summary>
        /// <param name="newImage">The potential VisibleLightImageFromFile that we will be copying
        /// to.  It may not actually be a VisibleLightImageFromFile deep down, in which case we will
        /// copy just the base class information.</param>
        /// <param name="showProgressBar"></param>
        public override void CopyPropertiesTo(IsiImage newImage, bool showProgressBar)
        {
            base.CopyPropertiesTo(newImage, showProgressBar);
            // The target may be a plain VisibleLightImage, in which case only the base-class state
            // is copied. Clone assumes OpenFile succeeded; otherwise both fields are null.
            VisibleLightImageFromFile vlif = newImage as VisibleLightImageFromFile;
            if (vlif != null)
            {
                vlif._sourceBitmap = (Bitmap)this._sourceBitmap.Clone();
                vlif._fileName = (string)this._fileName.Clone();
            }
        }
        #endregion //Clone and copying

        #region Image information

        #region IIsiImageFile file name

        string IIsiImageFile.FileName
        {
            get
            {
                return _fileName;
            }
        }

        #endregion //IIsiImageFile file name
        #endregion //Image information
        #endregion // IsiImage Overrides
        #region IIsiImageFile members
        public string FileFilter
        {
            get { return VisibleLightPlugIn.FileFilter; }
        }

        public void OpenFile(string fileNameToOpen, IDebuggingLogger log, bool showProgressBar)
        {
            // Image.FromFile throws on a missing or undecodable file. A result that is not a
            // Bitmap leaves the fields unset and MainImage empty.
            _sourceBitmap = Image.FromFile(fileNameToOpen) as Bitmap;
            if (_sourceBitmap != null)
            {
                _fileName = fileNameToOpen;
                this.LoadMainImage();
            }
        }

        /// <summary>
        /// Create the main image from the source image
        /// </summary>
        private void LoadMainImage()
        {
            // Copies the pixels into a new bitmap of equal size, one to one. MainImage therefore
            // does not share the source bitmap, and disposing one leaves the other intact. For
            // example, a 640x480 source yields a 640x480 copy.
            Bitmap bmp = new Bitmap(_sourceBitmap.Width, _sourceBitmap.Height);

            Rectangle sourceRect = new Rectangle(0, 0,
                _sourceBitmap.Width, _sourceBitmap.Height);
            Rectangle targetRect = new Rectangle(0, 0,
                _sourceBitmap.Width, _sourceBitmap.Height);


            using (Graphics grDest = Graphics.FromImage(bmp))
            {
                // send the the whole, non-scaled image to the paint object
                grDest.DrawImage(_sourceBitmap,
                    targetRect, sourceRect, GraphicsUnit.Pixel);
            }

            MainImage = bmp;
        }


        /// <summary>
        /// This will draw the original source visible light
        /// bitmap (instead of our rendered MainImage image).
        /// </summary>
        /// <param name="g"></param>
        /// <param name="rectParent"></param>
        /// <param name="topLevelDrawingSurfaceSize"></param>
        /// <param name="forPrinting"></param>
        /// <param name="parentImage"></param>
        protected override void RenderMe(Graphics g, System.Drawing.Rectangle rectParent, Size topLevelDrawingSurfaceSize, bool forPrinting,
            IsiImage parentImage)
        {
            // Draws the source bitmap rather than MainImage, and skips the bicubic setting the
            // base class applies.
            if (_sourceBitmap != null)
            {
                Rectangle location = GetDrawLocation(rectParent, topLevelDrawingSurfaceSize, forPrinting);
                g.DrawImage(_sourceBitmap, location);
            }
        }
        #endregion // IIsiImageFile members



        #region ImageInfo and Visible Comment support
        /// <summary>
        /// Saving does nothing; this plug-in never writes files.
        /// </summary>
        public void SaveFile(IDebuggingLogger log, bool showProgressBar)
        {
        }

        public void SaveFileAs(string newFileName, IDebuggingLogger log, bool showProgressBar)
        {
        }
        #endregion // ImageInfo and Visible Comment support
        #region Dirty
        /// <summary>
        /// Always false, so the host never prompts to save.
        /// </summary>
        public override bool Dirty
        {
            get
            {
                return false;
            }
        }

        public Icon DocumentIcon
        {
            get { return null; }
        }
        #endregion
    }

}
