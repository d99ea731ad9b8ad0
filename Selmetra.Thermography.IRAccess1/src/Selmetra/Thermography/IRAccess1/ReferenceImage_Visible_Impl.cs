/*
 * Wraps a visible-light image as a ReferenceImage. It owns that image, disposes it on Dispose, and
 * hands callers clones instead of the original.
 */
using System;
using System.Drawing;

using Selmetra.Thermography.IS2 ;
using Selmetra.Thermography.IRAccess ;
using Selmetra.Thermography.IRImage ;
using Selmetra.Thermography.IRData ;

namespace Selmetra.Thermography.IRAccess1
{
	internal class ReferenceImage_Visible_Impl : ReferenceImage_Visible, IDisposable
	{
            protected Image	_image ;

		internal ReferenceImage_Visible_Impl(Image img)
		{
			_image = img ;
		}

        private void ReleaseImage()
		{
            Image local_image = this._image;

            if (null != local_image)
            {
                ((IDisposable)local_image).Dispose() ;
                // Nulling the field makes a repeated Dispose harmless.
                _image = null ;
            }
		}

        public virtual Image GetImage()
        {
            object ret = null ;
            Image local_image = this._image;
            
            // A clone is returned, so the caller's image outlives this object's Dispose. Once
            // disposed, _image is null and GetImage returns null.
            if (null != local_image)
                ret = local_image.Clone() ;
            
            return (Image)ret ;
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
