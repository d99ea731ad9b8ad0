using System.Runtime.CompilerServices;

namespace Selmetra.Thermography.IS2;

/// <summary>
/// Reports the segment type held in _segmentType instead of the fixed USER_ANNOTATIONS type.
/// </summary>
internal class TextDataSegment_UserAnnotations : TextDataSegment
{
	private SegmentType _segmentType;

	public override SegmentType GetSegmentType()
	{
		return _segmentType;
	}
}
