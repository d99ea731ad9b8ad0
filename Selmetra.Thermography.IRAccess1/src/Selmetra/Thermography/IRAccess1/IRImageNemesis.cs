using System;

using Selmetra.Thermography.AudioLib;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRImage;

namespace Selmetra.Thermography.IRAccess1
{
	/// <summary>
	/// Handler for Nemesis images, which keeps its thumbnails unchanged.
	/// </summary>
	internal sealed class IRImageNemesis : IRImgISI
	{
		internal IRImageNemesis(Selmetra.Thermography.IRAccess.IRFile_Base irFile, IRImageBase imageObj,
			IRBitmapGenerationSettings bmpGenerationSettings, bool irCameraBehaviorMode)
			: base(irFile, imageObj, bmpGenerationSettings, irCameraBehaviorMode)
		{
			bool bContinue = false;
			try
			{
				// Reuses the FlexCam marker setup; the base object is disposed if that setup
				// throws.
				this.InitMarkers_FlexCam();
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

		/// <summary>
		/// Retrieves the audio annotation (if any) from the IR image -- The type of this data is not finalized yet.
		/// </summary>
		/// <exception cref="InvalidOperationException">No IR file has been opened yet.</exception>
		public override Selmetra.Thermography.AudioLib.AudioDataStream AudioAnnotation
		{
			// Both accessors pass straight through to the base audio stream.
			get { return base.GetAudioDataStream(); }
			set { base.SetAudioDataStream(value); }
		}

		protected override void RemoveThumbnails()
		{
			// Nemesis thumbnails are left as they are
		}
	}
}
