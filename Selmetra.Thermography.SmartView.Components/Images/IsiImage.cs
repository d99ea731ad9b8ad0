using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// Base of every image the host shows: a main picture, the child images drawn over it (markers,
    /// shapes), what the host may do with it (the capability flags) and its changed state.
    /// </summary>
    public abstract class IsiImage : IDisposable
    {
        private Image mainImage;
        /// <summary>The IRAccess object the image was loaded from (see LoadableObject).</summary>
        protected IRLoadable _loadableObject;
        private ImageTypes imageType;
        private bool dirty;
        private bool allowDirtyChanges = true;
        private float angle;
        private readonly List<IsiImage> childImages = new List<IsiImage>();

        /// <summary>Raised when the image changed in a way that needs redrawing or saving.</summary>
        public event EventHandler IsiImageChanged;

        protected void RaiseImageChangedEvent()
        {
            IsiImageChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Capabilities
        public bool Reportable { get; set; }
        public bool Exportable { get; set; }
        public bool Editable { get; set; }
        public bool ImageInfoAvailable { get; set; }
        public bool Copyable { get; set; }
        public bool GraphAvailable { get; set; }
        public bool DataAvailable { get; set; }
        public bool PhotoNotesAvailable { get; set; }

        /// <summary>Whether the image carries a visible-light control image (photo notes, fusion).</summary>
        public virtual bool SupportsControlImage
        {
            get { return false; }
        }

        public virtual bool Supports3DGraph
        {
            get { return false; }
        }

        public static bool HasControlImage(IsiImage image)
        {
            return image != null && image.SupportsControlImage;
        }

        public static bool HasImageInfo(IsiImage image)
        {
            return image is IImageInfo && image.ImageInfoAvailable;
        }

        /// <summary>Whether the image has a palette scale to show.</summary>
        public static bool HasPalette(IsiImage image)
        {
            return image is IRadiometricPalette || image is ISimplePalette;
        }

        public static bool IsRadiometric(IsiImage image)
        {
            return image is IRadiometric;
        }

        /// <summary>Whether the temperatures of every pixel can be exported (not only those of markers).</summary>
        public static bool PixelFieldIsExportable(IsiImage image)
        {
            ICapabilities capabilities = image as ICapabilities;
            return capabilities != null && capabilities.PixelFieldIsExportable;
        }
        #endregion

        #region Content
        public virtual Image MainImage
        {
            get { return mainImage; }
            set { mainImage = value; }
        }

        /// <summary>The IRAccess object the image was loaded from.</summary>
        public virtual IRLoadable LoadableObject
        {
            get { return _loadableObject; }
            set { _loadableObject = value; }
        }

        /// <summary>The kind of image; until one is set, that of the loadable object.</summary>
        public virtual ImageTypes ImageType
        {
            get
            {
                if (imageType == ImageTypes.InvalidImage && LoadableObject != null)
                    return LoadableObject.ImageType;
                return imageType;
            }
            set { imageType = value; }
        }

        /// <summary>Frame shown from a multi-frame image or movie.</summary>
        public virtual int MovieFrameIndex { get; set; }

        /// <summary>Rotation in degrees (0, 90, 180 or 270) applied when the image is drawn.</summary>
        public virtual float Angle
        {
            get { return angle; }
            set
            {
                if (angle != value)
                {
                    angle = value;
                    RaiseImageChangedEvent();
                }
            }
        }

        /// <summary>Images drawn over this one, in order.</summary>
        public List<IsiImage> ChildImages
        {
            get { return childImages; }
        }

        /// <summary>Makes every child of the type (or a type derived from it) visible.</summary>
        protected void UnhideChildrenOfType(Type type)
        {
            SetVisibleOfChildren(type, true);
        }

        /// <summary>Hides every child of the type (or a type derived from it).</summary>
        protected void HideChildrenOfType(Type type)
        {
            SetVisibleOfChildren(type, false);
        }

        private void SetVisibleOfChildren(Type type, bool visible)
        {
            bool changed = false;
            foreach (IsiImage child in childImages)
            {
                if (type.IsInstanceOfType(child) && child.Visible != visible)
                {
                    child.Visible = visible;
                    changed = true;
                }
            }
            if (changed)
                RaiseImageChangedEvent();
        }

        /// <summary>Localized names of the standard markers.</summary>
        public static string LocalizedCenterPoint
        {
            get { return LanguageLookup.GetString(LanguageLookup.CENTER_POINT); }
        }

        public static string LocalizedCenterBox
        {
            get { return LanguageLookup.GetString(LanguageLookup.CENTER_BOX); }
        }

        public static string LocalizedHot
        {
            get { return LanguageLookup.GetString(LanguageLookup.HOT); }
        }

        public static string LocalizedCold
        {
            get { return LanguageLookup.GetString(LanguageLookup.COLD); }
        }

        public virtual IMAGE_SHARPENING_MODE ImageSharpeningMode { get; set; }

        public virtual bool IsImageSharpeningModeSupported
        {
            get { return false; }
        }

        public virtual string ImageSharpeningModeSettings { get; set; }

        public virtual double VisualLightBrightnessLevel { get; set; }

        public virtual double VisualLightImageSharpnessLevel { get; set; }

        /// <summary>How a fused (infrared over visible) image is drawn; null for images without fusion.</summary>
        public virtual FusionImageDrawingAttributes FusionAttributes
        {
            get { return null; }
        }

        /// <summary>Offset of the infrared image over the visible one as the camera stored it.</summary>
        public virtual Point OriginalFusionOffset
        {
            get { return Point.Empty; }
        }

        /// <summary>Tells the image that its temperatures must be worked out again.</summary>
        public virtual void InvalidateRadiometry()
        {
        }
        #endregion

        #region Changed state
        /// <summary>While false, setting Dirty has no effect.</summary>
        public virtual bool AllowDirtyChanges
        {
            get { return allowDirtyChanges; }
            set { allowDirtyChanges = value; }
        }

        public virtual bool Dirty
        {
            get { return dirty; }
            set
            {
                if (AllowDirtyChanges && dirty != value)
                {
                    dirty = value;
                    if (dirty)
                        RaiseImageChangedEvent();
                }
            }
        }
        #endregion

        #region Copying
        /// <summary>A new, empty image of the same type.</summary>
        public abstract IsiImage NewTypeOfThis();

        /// <summary>
        /// Copies what the base class holds: the capability flags, rotation, frame, a copy of the main
        /// picture and copies of the child images.
        /// </summary>
        public virtual void CopyPropertiesTo(IsiImage newImage, bool showProgressBar)
        {
            newImage.Reportable = Reportable;
            newImage.Exportable = Exportable;
            newImage.Editable = Editable;
            newImage.ImageInfoAvailable = ImageInfoAvailable;
            newImage.Copyable = Copyable;
            newImage.GraphAvailable = GraphAvailable;
            newImage.DataAvailable = DataAvailable;
            newImage.PhotoNotesAvailable = PhotoNotesAvailable;
            newImage.angle = angle;
            newImage.MovieFrameIndex = MovieFrameIndex;
            Image main = MainImage;
            if (main != null)
                newImage.MainImage = (Image)main.Clone();
            newImage.childImages.Clear();
            foreach (IsiImage child in childImages)
                newImage.childImages.Add(child.Clone);
        }

        /// <summary>A deep copy made with NewTypeOfThis and CopyPropertiesTo.</summary>
        public IsiImage Clone
        {
            get
            {
                IsiImage copy = NewTypeOfThis();
                CopyPropertiesTo(copy, false);
                return copy;
            }
        }
        #endregion

        #region Drawing
        /// <summary>Size of the picture as drawn, i.e. after rotation.</summary>
        public Size DrawnSize
        {
            get
            {
                Image main = MainImage;
                if (main == null)
                    return Size.Empty;
                Size size = main.Size;
                return (QuarterTurns(angle) % 2 == 1) ? new Size(size.Height, size.Width) : size;
            }
        }

        /// <summary>Whether the image is drawn (children can be hidden).</summary>
        public bool Visible { get; set; } = true;

        /// <summary>Whether the child images are drawn over this one.</summary>
        public bool ShowChildImages { get; set; } = true;

        /// <summary>
        /// Draws the image, then its visible children over the drawn picture, into rectParent,
        /// turned by angle degrees (whole quarter turns) about the centre of rectParent.
        /// </summary>
        public void Draw(Graphics g, Rectangle rectParent, Size topLevelDrawingSurfaceSize, bool forPrinting, float angle, IsiImage parentImage)
        {
            int quarter = QuarterTurns(angle);
            GraphicsState state = g.Save();
            Rectangle target = rectParent;
            if (quarter != 0)
            {
                g.TranslateTransform(rectParent.X + rectParent.Width / 2f, rectParent.Y + rectParent.Height / 2f);
                g.RotateTransform(quarter * 90f);
                Size size = (quarter % 2 == 1) ? new Size(rectParent.Height, rectParent.Width) : rectParent.Size;
                target = new Rectangle(-size.Width / 2, -size.Height / 2, size.Width, size.Height);
            }
            RenderMe(g, target, topLevelDrawingSurfaceSize, forPrinting, parentImage);
            if (ShowChildImages)
            {
                // Children (markers) are placed relative to the picture as drawn.
                Rectangle childArea = MainImage != null ? GetDrawLocation(target, topLevelDrawingSurfaceSize, forPrinting) : target;
                foreach (IsiImage child in childImages)
                {
                    if (child.Visible)
                        child.Draw(g, childArea, topLevelDrawingSurfaceSize, forPrinting, 0f, this);
                }
            }
            g.Restore(state);
        }

        private static int QuarterTurns(float angle)
        {
            return ((int)Math.Round(angle / 90f) % 4 + 4) % 4;
        }

        /// <summary>Draws the main picture scaled into rectParent.</summary>
        protected virtual void RenderMe(Graphics g, Rectangle rectParent, Size topLevelDrawingSurfaceSize, bool forPrinting, IsiImage parentImage)
        {
            Image main = MainImage;
            if (main != null)
                g.DrawImage(main, GetDrawLocation(rectParent, topLevelDrawingSurfaceSize, forPrinting));
        }

        /// <summary>
        /// Where the main picture goes inside rectParent: scaled to fit with its aspect ratio kept,
        /// centred.
        /// </summary>
        protected Rectangle GetDrawLocation(Rectangle rectParent, Size topLevelDrawingSurfaceSize, bool forPrinting)
        {
            Image main = MainImage;
            if (main == null || main.Width == 0 || main.Height == 0)
                return rectParent;
            double scale = Math.Min((double)rectParent.Width / main.Width, (double)rectParent.Height / main.Height);
            int width = (int)Math.Round(main.Width * scale);
            int height = (int)Math.Round(main.Height * scale);
            return new Rectangle(rectParent.X + (rectParent.Width - width) / 2, rectParent.Y + (rectParent.Height - height) / 2, width, height);
        }

        /// <summary>The image with its children, rotated, at its drawn size.</summary>
        public Bitmap GetCompositeBitmap()
        {
            return GetCompositeBitmap(DrawnSize);
        }

        /// <summary>The image with its children, rotated, scaled into a bitmap of the given size.</summary>
        public Bitmap GetCompositeBitmap(Size size)
        {
            Bitmap bmp = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
            using (Graphics g = Graphics.FromImage(bmp))
            {
                Draw(g, new Rectangle(Point.Empty, bmp.Size), bmp.Size, false, angle, null);
            }
            return bmp;
        }
        #endregion

        #region IDisposable
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the child images. The main picture belongs to the derived class (it may be the
        /// caller's Image), which disposes it when it owns it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (IsiImage child in childImages)
                    child.Dispose();
                childImages.Clear();
            }
        }
        #endregion
    }
}
