using System.Runtime.CompilerServices;

namespace Selmetra.Thermography.IS2;

/// <summary>
/// Reports the segment type held in _segmentType instead of the fixed USER_ANNOTATIONS type.
/// </summary>
internal class TextDataSegment_UserAnnotations : TextDataSegment
{
	private SegmentType _segmentType;

	// The loader makes it for document annotation text segments.
	public TextDataSegment_UserAnnotations(DemandLoad_Interface loader)
		: base(loader)
	{
		_segmentType = SegmentType.ST_DOCUMENT_ANNOTATION_TEXT;
	}

	public override SegmentType GetSegmentType()
	{
		return _segmentType;
	}
}
