/*
 * Handles images of the FlexCam camera family. On construction it sets up markers and deletes the
 * stored FlexCam thumbnail segment. When saving, it writes no thumbnail back.
 */
using Selmetra.Thermography.AudioLib;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRImage;
using Selmetra.Thermography.IS2;

namespace Selmetra.Thermography.IRAccess1
{
	[System.ComponentModel.DefaultProperty("IRBitmap")]
	internal sealed class IRImageFlexCam : IRImgISI
	{
		#region Interface Implementation fot static IIRCameraFamily

		internal const int FLEXCAM_THUMBNAIL_SIZE_WIDTH			= 56;

		internal const int FLEXCAM_THUMBNAIL_SIZE_HEIGHT		= 44;

		#endregion

		internal IRImageFlexCam(Selmetra.Thermography.IRAccess.IRFile_Base irFile, IRImageBase imageObj,
				IRBitmapGenerationSettings bmpGenerationSettings, bool irCameraBehaviorMode)
					: base(irFile, imageObj, bmpGenerationSettings, irCameraBehaviorMode)
		{
			// Stays false if either setup step throws, so the finally block disposes the partly
			// built base object before the exception propagates.
			bool bContinue = false;
			try
			{
				this.InitMarkers_FlexCam();
				this.RemoveThumbnails();
				bContinue = true;
			}
			finally
			{
				if (!bContinue)
				{
					base.Dispose(true);
				}
			}		
		}
		#region Accessors for members of IIRCameraFamily	

		protected override void RemoveThumbnails()
		{
			int firstIndex = 0;
			// The search starts at index 0, so only the first FlexCam thumbnail segment found is
			// deleted; a nonzero delete status throws.
			DataSegment firstChunk = this._loader.LookupDataSegmentByType(SegmentType.ST_THUMBNAIL_IMAGE_FLEXCAM, 
				ref firstIndex);
			if (null != firstChunk)
			{
				int status = this._loader.DeleteSegment(firstChunk);
				if (0 != status)
					throw new IRAccessLibException();
			}
		}

		/// <summary>
		/// Left empty, so saving never regenerates a thumbnail for this camera family.
		/// </summary>
		protected override void UpdateThumbnails(bool persistingToDisk)
		{
		}

		#endregion

		private static void ThrowInitializationError()
		{
			throw new IRAccessLibException("Failure while initializing object intended for"
				+ " handling FlexCam images: Unexpected internal error occurred.");
		}
	}
}
