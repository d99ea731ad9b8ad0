using System;

using Selmetra.Thermography.AudioLib;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRImage;

namespace Selmetra.Thermography.IRAccess1
{
	/// <summary>
	/// Handler for Gladiator images; it keeps its thumbnails and exposes the audio annotation.
	/// </summary>
	internal sealed class IRImageGladiator : IRImgISI
	{
		internal IRImageGladiator(Selmetra.Thermography.IRAccess.IRFile_Base irFile, IRImageBase imageObj,
			IRBitmapGenerationSettings bmpGenerationSettings, bool irCameraBehaviorMode)
			: base(irFile, imageObj, bmpGenerationSettings, irCameraBehaviorMode)
		{
			bool bContinue = false;
			try
			{
				// Gladiator reuses the FlexCam marker setup, and the base object is disposed if
				// that setup throws.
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

		#region Accessors-Mutators for IR's audio annotation -Current Gladiator's implementatiion is kinda redundant

		/// <summary>
		/// Retrieves the audio annotation (if any) from the IR image
		/// The type of this data is not finalized yet
		/// </summary>
		/// <exception cref="InvalidOperationException">No IR file has been opened yet.</exception>
		public override Selmetra.Thermography.AudioLib.AudioDataStream AudioAnnotation
		{
			// Both accessors pass straight through to the base audio stream.
			get { return base.GetAudioDataStream(); }
			set { base.SetAudioDataStream(value); }
		}
		#endregion
	}
}
