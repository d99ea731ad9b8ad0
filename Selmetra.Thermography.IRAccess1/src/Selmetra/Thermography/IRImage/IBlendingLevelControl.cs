/*
 * Declares a contract for checking whether blending level can be adjusted and for reading the
 * level for full IR, full VL and the current image type.
 */
namespace Selmetra.Thermography.IRImage
{
	using System.Runtime.InteropServices;

	internal interface IBlendingLevelControl
	{
		[return: MarshalAs(UnmanagedType.U1)]
		bool IsBlendingLevelAdjustmentSupported();
	
		int GetImageTypeCompatibleBlendingLevelValueForFullIR();
		int GetImageTypeCompatibleBlendingLevelValueForFullVL();
		int GetImageTypeCompatibleBlendingLevelValue();
	
		void SetImageTypeCompatibleBlendingLevelValue (int blendingLevel);
	}
}
