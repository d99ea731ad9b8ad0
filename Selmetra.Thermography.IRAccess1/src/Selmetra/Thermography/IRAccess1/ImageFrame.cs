/*
 * Holds an overlay image together with its position and size within an AVI, exposing them
 * read-only through IImageFrame. The frame owns the image and disposes it when the frame is
 * disposed.
 */
using System;
using System.Drawing;

using Selmetra.Thermography.IRAccess ;

namespace Selmetra.Thermography.IRAccess1
{
	internal class ImageFrame : IImageFrame, IDisposable
	{
            private Image			  _image;
	        private Point			  _location;
	        private Size			  _size ;

        public ImageFrame(Image image, Point location, Size size)
		{
			_image = image ;
			_location = location ;
			_size = size ;
		}

        private void ReleaseImage()
		{
			Image local_image = _image ;

			if (null != local_image)
			{
				((IDisposable)local_image).Dispose();
				// Clearing the field makes a repeated Dispose do nothing.
				_image = null;
			}
		}

        /// <summary>
        /// Returns the owned image itself rather than a copy, and null after Dispose.
        /// </summary>
        public virtual object OverlayImage
        {
            get { return _image; }
        }

		public virtual Point ImageLocationWithinAVI
        {
            get { return _location; }
        }

		public virtual Size SizeWithinAVI
        {
            get { return _size; }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                ReleaseImage() ;
        }

        public void Dispose()
        {
            Dispose(true) ;
            GC.SuppressFinalize(this) ;
        }
	}
}
